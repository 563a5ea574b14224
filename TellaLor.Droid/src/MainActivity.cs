/*
 * Hosts the Xamarin.Forms app on Android and bridges it to native UI. OnCreate injects services
 * once the IoC container exists, then loads the app on the Login page and subscribes to menu,
 * review and migration messages; OnDestroy undoes these subscriptions. The toolbar methods tint or
 * animate the native toolbar between the header colour and white. Back presses pop fragment back
 * stacks first, then web view history. A migration check, run on resume and after toolbar updates,
 * can show a blocking dialog that closes the app.
 */
using System;
using System.Threading.Tasks;
using Android.Animation;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Webkit;
using Autofac;
using Landedor.ApiClient;
using Landedor.ApiClient.Analytics;
using Landedor.ApiClient.Model;
using TellaLor.Core;
using IOCRegistration = TellaLor.Core.IOCRegistration;
using TellaLor.Droid.Implementations;
using TellaLor.UI;
using TellaLor.UI.View;
using Newtonsoft.Json.Linq;
using Plugin.Connectivity.Abstractions;
using Plugin.Permissions;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Color = Android.Graphics.Color;

namespace TellaLor.Droid
{
    [Activity(Label = "Landedor")]
    public class MainActivity : FormsAppCompatActivity
    {
        public IApiClient ApiClient { get; set; }
        public IConnectivity Connectivity { get; set; }
        public ILoggerManager Logger { get; set; }
        public ICSLoginCookieHandler CSLoginCookieHandler { get; set; }
        /// <summary>
        /// Set on each OnCreate, so it refers to the most recently created activity.
        /// </summary>
        public static MainActivity Instance
        {
            get; private set;
        }
        Toolbar Toolbar { get; set; }
        
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Xamarin.Forms.Forms.Init(this, savedInstanceState);
            Instance = this;

            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;

            // Order matters: properties are injected before ApiClient and CSLoginCookieHandler are
            // used, and MainMasterDetail.Instance is read only after LoadApplication has run.
            Action callContainer = () =>
            {
                AppSettings.Instance.IoCContainer.InjectProperties(this);
                this.ApiClient.AuthenticationRequired += ApiClient_AuthenticationRequired;
                LoadApplication(new App(App.FormsPages.Login));
                MainMasterDetail.Instance.MainMenuItemSelected += Instance_MainMenuItemSelected;
                MessagingCenter.Subscribe<MainMasterPage>(this, "AllowUserToAddStoreReview", s =>
                {
                    ShowStoreReview();
                });
                MessagingCenter.Subscribe<MainMasterPage>(this, "AllowUserToSendBadReview", s =>
                {
                    SendSupportEmail();
                });

                SetupUserAgent();
                this.CSLoginCookieHandler.RefreshWebviewLoginCookie();
            };
            if (AppSettings.Instance.IoCContainer != null)
            {
                callContainer();
            }
            else
            {
                // Waits for whichever comes first, bootstrap or one second. For example, if
                // bootstrap finishes after 300 ms, injection goes ahead. If it is still running at
                // 1000 ms, or has faulted, it is reset, the platform registration runs again and
                // is awaited in full.
                Task.Run(async () =>
                {
                    await Task.WhenAny(
                        IOCRegistration.BootstrapTask,
                        Task.Delay(1000));
                    if (IOCRegistration.BootstrapTask.Status != TaskStatus.RanToCompletion)
                    {
                        IOCRegistration.ResetBootstrapTask();
                        Helpers.IOCRegistration.Run();
                        await IOCRegistration.BootstrapTask;
                    }
                    // LoadApplication and the subscriptions touch views, so the setup goes back to
                    // the UI thread.
                    RunOnUiThread(callContainer);
                });
            }
            // AdjustResize shrinks the window when the soft keyboard opens, so content stays above
            // it.
            this.Window.SetSoftInputMode(SoftInput.AdjustResize);

            MessagingCenter.Subscribe<AndroidExceptionHandler>(this, "ProgramMigrated", d =>
            {
                // The message can arrive off the UI thread, and the dialog has to be built on it.
                RunOnUiThread(ShowMigrationMessage);
            });
        }

        private void SetupUserAgent()
        {
            try
            {
                IDeviceInfo deviceInfo = AppSettings.Instance.IoCContainer.Resolve<IDeviceInfo>();
                // For app version 3.2 and build 45, the agent is the prefix followed by "3.2-45".
                // A failure is only logged, and ApiConfig.UserAgent keeps its previous value.
                ApiConfig.UserAgent = $"{Constants.AndroidAppUserAgentPrefix}{deviceInfo.AppVersion}-{deviceInfo.BuildNumber}";
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        /// <summary>
        /// True only when logged in and either no connectivity service was injected or the device
        /// reports a connection.
        /// </summary>
        public bool ShouldEnableToolbarIcons => AppSettings.Instance.IsLoggedIn && (Connectivity == null || Connectivity.IsConnected);

        public void ShowNetworkErrorContainer(bool show)
        {
            try
            {
                // BringToFront puts each view above its siblings, so the view raised last ends up
                // on top.
                var networkErrorContainer = FindViewById(Resource.Id.networkErrorContainer);
                if (show)
                {
                    // When showing, the views with ids 1 and 2 are raised first so the error
                    // container ends up above them.
                    FindViewById(1)?.BringToFront();
                    FindViewById(2)?.BringToFront();
                    if (networkErrorContainer != null) {
                        networkErrorContainer.BringToFront();
                    }
                }
                else
                {
                    if (networkErrorContainer != null)
                    {
                        // When hiding, the error container is raised first so the views with ids 1
                        // and 2 end up covering it.
                        networkErrorContainer.BringToFront();
                    }
                    FindViewById(1)?.BringToFront();
                    FindViewById(2)?.BringToFront();
                }
            }
            catch (Exception ex)
            {
                Logger.Report(ex);
            }
        }

        protected override async void OnResume()
        {
            base.OnResume();
            // Resume can come before the background bootstrap in OnCreate has finished, so this
            // waits for it before using injected services.
            await IOCRegistration.BootstrapTask;
            // A resume before injection has run skips the refresh.
            if (this.CSLoginCookieHandler != null)
                await this.CSLoginCookieHandler.RefreshWebviewLoginCookie();
            await ProcessIfProgramWasMigratedToLO();
            // Sent only after the cookie refresh and the migration check have finished.
            MessagingCenter.Send(this, "AppResumed");
        }

        public async void UpdateToolbarButtonVisibility()
        {
            bool enableToolbar = ShouldEnableToolbarIcons;

            Toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
            if (Toolbar != null)
            {
                var bgColor = (Toolbar.Background as ColorDrawable).Color;
                // Icons are drawn in the header colour on a white toolbar and in white otherwise.
                // When disabled, they take the background colour and so blend into it.
                var iconColor = (bgColor == Color.White ? Resources.GetColor(Resource.Color.LandedorHeader, this.Theme) : Color.White);
                if (!enableToolbar) iconColor = bgColor;
                // A white icon has its filter cleared instead of being tinted white.
                if (iconColor == Color.White)
                    Toolbar.NavigationIcon?.ClearColorFilter();
                else
                    Toolbar.NavigationIcon?.SetColorFilter(iconColor, PorterDuff.Mode.SrcAtop);

                Toolbar.Enabled = enableToolbar;
                // Only the first menu item is enabled or disabled and tinted.
                if (Toolbar.Menu != null && Toolbar.Menu.HasVisibleItems)
                {
                    var item = Toolbar.Menu.GetItem(0);
                    item.SetEnabled(enableToolbar);
                    Toolbar.Menu.GetItem(0).Icon.SetColorFilter(iconColor, PorterDuff.Mode.SrcAtop);
                }
            }

            await ProcessIfProgramWasMigratedToLO();
        }

        public void UpdateToolbar()
        {
            Toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
            if (Toolbar != null)
            {
                var toolbarBackgroundAnimator = new ToolbarBackgroundAnimator(Toolbar);


                var whiteColor = Resources.GetColor(Resource.Color.LandedorHeader, this.Theme);
                var dotsColor = Color.White;

                // Toggles the background. If it is currently the header colour, it animates from
                // the header colour to white, and the icons and title animate from white to the
                // header colour. Otherwise the swap reverses the background animation to go from
                // white to the header colour.
                if (((ColorDrawable)Toolbar.Background).Color.ToArgb() != whiteColor.ToArgb())
                {
                    var tmp = whiteColor;
                    whiteColor = dotsColor;
                    dotsColor = tmp;
                }

                var toolbarBgColorAnim = ValueAnimator.OfArgb(whiteColor.ToArgb(), dotsColor.ToArgb());

                toolbarBgColorAnim.AddUpdateListener(toolbarBackgroundAnimator);
                toolbarBgColorAnim.SetDuration(250);


                var toolbarFontAnimator = new ToolbarFontAnimator(Toolbar);
                var dotsColorAnim = ValueAnimator.OfArgb(dotsColor.ToArgb(), whiteColor.ToArgb());

                dotsColorAnim.AddUpdateListener(toolbarFontAnimator);
                dotsColorAnim.SetDuration(250);

                // When the toolbar turns back to the header colour, dotsColor is not white, so the
                // icon filter is cleared at once and no text or icon animation runs.
                if (dotsColor != Color.White)
                {
                    Toolbar.NavigationIcon.ClearColorFilter();
                }
                else
                {
                    dotsColorAnim.Start();
                }

                toolbarBgColorAnim.Start();
            }
        }

        private class ToolbarBackgroundAnimator : Java.Lang.Object, ValueAnimator.IAnimatorUpdateListener
        {
            private Toolbar Toolbar;

            public ToolbarBackgroundAnimator(Toolbar toolbar)
            {
                Toolbar = toolbar;
            }

            /// <summary>
            /// Called on each animation frame with the interpolated ARGB value as an int.
            /// </summary>
            public void OnAnimationUpdate(ValueAnimator animation)
            {
                int value = (int)animation.AnimatedValue;
                Toolbar.SetBackgroundColor(new Color(value));
            }
        }

        private class ToolbarFontAnimator : Java.Lang.Object, ValueAnimator.IAnimatorUpdateListener
        {
            private Toolbar Toolbar;

            public ToolbarFontAnimator(Toolbar toolbar)
            {
                Toolbar = toolbar;
            }

            /// <summary>
            /// Tints the navigation icon, the first menu icon if any item is visible, and the title
            /// text with the current frame's colour.
            /// </summary>
            public void OnAnimationUpdate(ValueAnimator animation)
            {
                var replaceColor = new Color((int)animation.AnimatedValue);

                Toolbar.NavigationIcon.SetColorFilter(replaceColor, PorterDuff.Mode.SrcAtop);
                if (Toolbar.Menu.HasVisibleItems)
                {
                    var item = Toolbar.Menu.GetItem(0);
                    item.Icon.SetColorFilter(replaceColor, PorterDuff.Mode.SrcAtop);
                }

                Toolbar.SetTitleTextColor(replaceColor);
            }
        }

        /// <summary>
        /// Sets the header colour at once with no animation, and leaves the icons with no filter.
        /// </summary>
        public void ChangeToolBarBackground()
        {
            Toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
            if (Toolbar != null)
            {
                var headerColor = Resources.GetColor(Resource.Color.LandedorHeader, this.Theme);

                Toolbar.SetBackgroundColor(headerColor);
                Toolbar.NavigationIcon.ClearColorFilter();
            }
        }

        /// <summary>
        /// Request code that OnActivityResult matches to recognise the file chooser's result.
        /// </summary>
        public static int FILECHOOSER_RESULTCODE = 1;

        /// <summary>
        /// Callback that receives the chosen file URIs; it is cleared after each chooser result, so
        /// it gets at most one value.
        /// </summary>
        public IValueCallback mUploadMessage { get; set; }
        /// <summary>
        /// File URI used when the chooser returns without data, as a camera capture does.
        /// </summary>
        public global::Android.Net.Uri fileChooserCameraUri { get; set; }

        bool successfulFileChooserActivityResult;

        protected override void OnPause()
        {
            base.OnPause();
        }

        protected override void OnDestroy()
        {
            if (this.ApiClient != null)
            {
                this.ApiClient.AuthenticationRequired -= ApiClient_AuthenticationRequired;
            }
            MessagingCenter.Unsubscribe<MainMasterPage>(this, "AllowUserToAddStoreReview");
            MessagingCenter.Unsubscribe<MainMasterPage>(this, "AllowUserToSendBadReview");
            MessagingCenter.Unsubscribe<AndroidExceptionHandler>(this, "ProgramMigrated");
            base.OnDestroy();
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            if (requestCode == FILECHOOSER_RESULTCODE)
            {
                try
                {
                    successfulFileChooserActivityResult = true;

                    // A return inside this try still runs the finally block, so mUploadMessage is
                    // cleared on every path.
                    if (!successfulFileChooserActivityResult || mUploadMessage == null)
                    {
                        return;
                    }

                    global::Android.Net.Uri[] results = null;

                    // A cancelled chooser gives the page nothing; the camera's photo comes back
                    // without data, in the file the camera was given.
                    global::Android.Net.Uri result = resultCode != Result.Ok ? null : data?.Data ?? fileChooserCameraUri;

                    // The callback gets null rather than an empty array when nothing was chosen.
                    results = result == null ? null : new global::Android.Net.Uri[] {
                            result
                            };

                    mUploadMessage.OnReceiveValue(results);
                }
                catch (Exception ex)
                {
                    // After an exception the method returns without calling the base
                    // OnActivityResult; other request codes always reach the base call.
                    successfulFileChooserActivityResult = false;
                    return;
                }
                finally
                {
                    mUploadMessage = null;
                }
            }

            base.OnActivityResult(requestCode, resultCode, data);
        }

        public override void OnBackPressed()
        {
            // Fragment back stacks take precedence. Only when both are empty does the web view
            // logic run.
            PopFragmentBackStackOrPerform(() => 
            {
                var webView = FindViewById<global::Android.Webkit.WebView>(Resource.Id.web_view);
                // With no web view, the back press is swallowed.
                if (webView == null)
                {
                    return;
                }

                if (webView.CanGoBack())
                {
                    webView.GoBack();
                    return;

                }
                else if (UrlUtilities.IsWelcomeUrl(webView.Url))
                {
                    // On the welcome URL with no history, the back press is also swallowed, so the
                    // activity is not closed.
                    return;
                }

                // Reached only with no web history and a non-welcome URL; the default behaviour
                // then runs.
                base.OnBackPressed();
            });
        }

        protected async void PopFragmentBackStackOrPerform(Action action)
        {
            var moved = false;

            // Support fragments are checked before platform fragments, and only one stack is
            // popped per press.
            if (SupportFragmentManager.BackStackEntryCount > 0)
            {
                SupportFragmentManager.PopBackStack();
                // Waits for the pop animation before hiding the error banner so it does not vanish
                // ahead of the transition; an error page opened meanwhile keeps it.
                await Task.Delay(Resources.GetInteger(global::Android.Resource.Integer.ConfigLongAnimTime));
                if (SupportFragmentManager.BackStackEntryCount == 0)
                {
                    FindViewById<ViewGroup>(Resource.Id.networkErrorContainer).Visibility = ViewStates.Gone;
                }
                moved = true;
            }
            else if (FragmentManager.BackStackEntryCount > 0)
            {
                FragmentManager.PopBackStack();
                await Task.Delay(Resources.GetInteger(global::Android.Resource.Integer.ConfigLongAnimTime));
                // After a platform pop, the banner is hidden whether or not entries remain.
                FindViewById<ViewGroup>(Resource.Id.networkErrorContainer).Visibility = ViewStates.Gone;
                moved = true;
            }
            // With no fragment entry the action runs at once, since no await comes before it.
            if (!moved)
            {
                action.Invoke();
            }
        }

        void ApiClient_AuthenticationRequired(object sender, AuthenticationRequiredEventArgs e)
        {
            // A change in authentication state changes ShouldEnableToolbarIcons, so the toolbar is
            // refreshed.
            UpdateToolbarButtonVisibility();
        }

        void Instance_MainMenuItemSelected(object sender, MainMenuItemSelectedEventArgs e)
        {
            // Only ContactSupport is handled; any other menu key is ignored here.
            switch (e.ItemKey)
            {
                case MasterDetailItem.Keys.ContactSupport:
                    SendSupportEmail(SupportEmailOptions.SignedIn);
                    break;
            }
        }

        /// <summary>
        /// The default AppReview option is what the bad-review message uses; the menu passes
        /// SignedIn.
        /// </summary>
        void SendSupportEmail(SupportEmailOptions options = SupportEmailOptions.AppReview)
        {
            Helpers.EmailBuilder.GoToEmailClient(options);
        }

        void ShowStoreReview()
        {

            string appPackageName = this.BaseContext.PackageName;
            try
            {
                // The market scheme opens the store app. If no app handles it,
                // ActivityNotFoundException switches to the web listing.
                var intent = new Intent(Intent.ActionView, global::Android.Net.Uri.Parse("market://details?id=" + appPackageName));
                intent.AddFlags(ActivityFlags.NewTask);
                StartActivity(intent);
            }
            catch (ActivityNotFoundException)
            {
                var intent = new Intent(Intent.ActionView, global::Android.Net.Uri.Parse("http://play.google.com/store/apps/details?id=" + appPackageName));
                intent.AddFlags(ActivityFlags.NewTask);
                StartActivity(intent);
            }
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            // Forwards the result to the permissions plugin so its pending requests complete, then
            // to the base activity.
            PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        async Task ProcessIfProgramWasMigratedToLO()
        {
            try
            {
                // Not logged in means no API call and no change to ApiConfig.ProgramMigratedToLO.
                if (!AppSettings.Instance.IsLoggedIn)
                {
                    return;
                }
                var lomigration = await ApiClient.GetLOMigrationAsync();
                if (lomigration != null)
                {
                    // The flag is stored even when false. The dialog appears only when it is true
                    // and this activity is not already finishing.
                    ApiConfig.ProgramMigratedToLO = lomigration.Migrated;
                    if (!IsFinishing && lomigration.Migrated)
                    {
                        RunOnUiThread(ShowMigrationMessage);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures, including API errors, are only written to the console, so the caller
                // carries on.
                Console.WriteLine(ex);
            }
        }


        /// <summary>
        /// Per activity instance; it guards the dialog against the resume, toolbar and
        /// ProgramMigrated paths all showing it.
        /// </summary>
        bool migrationMsgShown = false;
        /// <summary>
        /// Shown once: its only button closes the app.
        /// </summary>
        void ShowMigrationMessage()
        {
            if (migrationMsgShown)
                return;

            migrationMsgShown = true;
            // Uses the Material light alert theme from Lollipop on, and the default dialog theme
            // before it.
            var builder = Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop ? new AlertDialog.Builder(this, global::Android.Resource.Style.ThemeMaterialLightDialogAlert) : new AlertDialog.Builder(this);

            // Not cancelable, so back and outside touches cannot dismiss it; only the button
            // closes it.
            builder
            .SetTitle(Resources.GetString(Resource.String.ProgramMigratedToPelnotecOne_Title))
            .SetMessage(Resources.GetString(Resource.String.ProgramMigratedToPelnotecOne_Message))
            .SetNeutralButton(global::Android.Resource.String.Ok, OnOkMigrationDialogClose)
            .SetCancelable(false)
            .Show();
        }

        void OnOkMigrationDialogClose(object sender, DialogClickEventArgs e)
        {
            try
            {
                // Opens another app's store listing. Any exception, not only a missing store app,
                // falls back to the web listing.
                var uri = global::Android.Net.Uri.Parse("market://details?id=com.pelnotec.one");
                var intent = new Intent(Intent.ActionView, uri);
                StartActivity(intent);

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                var uri = global::Android.Net.Uri.Parse("http://play.google.com/store/apps/details?id=com.pelnotec.one");
                var i = new Intent(Intent.ActionView, uri);
                StartActivity(i);
            }
            // FinishAffinity closes this activity and those below it in the same task, ending the
            // app's visible UI.
            if (!IsFinishing)
            {
                FinishAffinity();
            }
        }
    }
}
