/*
 * Provides Android renderers and helpers for a Xamarin.Forms app. WebViewControl hosts a native
 * WebView in a page. On its first element change it inflates a layout, fills its properties from
 * the IoC container and configures the WebView. It then waits for connectivity, updates employer
 * settings, refreshes the login cookie and loads currentUrl or the home URL. Menu selections and
 * connectivity changes arrive as events that are subscribed on attach and removed on detach, and
 * the web client's spinner events drive LoadingIndicatorOverlay. The other classes clip images to
 * circles, manage the toolbar hamburger icon and its accessibility, retry image loads with a
 * cleaned URL and check for root indicators.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Net.Http;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Autofac;
using Java.Interop;
using Landedor.ApiClient;
using Landedor.ApiClient.Analytics;
using Landedor.ApiClient.Model;
using TellaLor.Core;
using TellaLor.Core.Source.Helpers;
using TellaLor.Core.Source.SharedLogic;
using TellaLor.Droid.Helpers;
using TellaLor.Droid.Implementations;
using TellaLor.UI;
using TellaLor.UI.View;
using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;
using Plugin.CurrentActivity;
using Splat;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;
using CookieHelper = TellaLor.Core.Source.Helpers.CookieHelper;
using Xamarin.Forms.Platform.Android;

namespace TellaLor.Droid
{
    public class WebViewControl : PageRenderer
    {
        /// <summary>
        /// Keys for Intent extras that OnElementChanged reads from the hosting activity.
        /// </summary>
        public class Extras
        {
            /// <summary>
            /// When the activity's intent carries a string under this key, it becomes currentUrl
            /// and is loaded in place of the default home or sign-in page.
            /// </summary>
            public static readonly string Url = "url";
        }

        /// <summary>
        /// The WebView that every navigation method uses; SetupWebView looks it up in the inflated
        /// layout and assigns it.
        /// </summary>
        private Android.Webkit.WebView webView;
        /// <summary>
        /// Window-level overlay that the web view client's show and hide spinner events toggle; it
        /// is created in SetupWebView.
        /// </summary>
        private LoadingIndicatorOverlay loadingIndicator;
        /// <summary>
        /// Progress bar from the inflated layout, handed to the chrome client so it can report page
        /// progress.
        /// </summary>
        private Android.Widget.ProgressBar progressBar;
        /// <summary>
        /// Set to true in SetupWebView and on attach, false on detach; ReplaceLoginCookieAsync
        /// refreshes the cookie only while it is true.
        /// </summary>
        private bool isActivityActive;

        public Android.Webkit.WebView webview;
        public Android.Widget.ProgressBar oSpinner;

        /// <summary>
        /// Static cache behind Log, shared by all instances once resolved.
        /// </summary>
        private static Splat.ILogger _log;
        /// <summary>
        /// Root of the inflated layout; OnLayout sizes it to fill the renderer.
        /// </summary>
        private Android.Views.View view;

        /// <summary>
        /// This and the following public properties are filled by InjectProperties in
        /// OnElementChanged, so they stay null until then and SetupWebView must run after that
        /// call.
        /// </summary>
        public IConnectivity Connectivity { get; set; }
        public ILoggerManager Logger { get; set; }

        /// <summary>
        /// Recomputed on every read, so a change to EmployerBaseUrl or ApiConfig.HomeUrl takes
        /// effect on the next load.
        /// </summary>
        private string homeUrl => AppSettings.Instance.EmployerBaseUrl + ApiConfig.HomeUrl;
        public IWebViewLogic webViewLogic { get; set; }
        public IFeatureFlagService FeatureFlagService { get; set; }
        public IEmployer employer { get; set; }
        public IAlertService AlertService { get; set; }
        public IDeviceInfo DeviceInfo { get; set; }
        public ApiConfig ApiConfig { get; set; }

        private static Splat.ILogger Log
        {
            get
            {
                // Resolved from the container on first access only; later reads return the cached
                // logger.
                return _log ?? (_log = AppSettings.Instance.IoCContainer.Resolve<Splat.ILogger>());
            }
        }

        /// <summary>
        /// URL to load on the next page load. Empty means InitializePageRequirements picks home or
        /// sign-in, and detaching overwrites it with the last visited page.
        /// </summary>
        private string currentUrl = string.Empty;

        public WebViewControl(Context context) : base(context)
        {
            // Subscribed in the constructor; OnAttachedToWindow removes the handler before adding
            // it, so the first attach does not register it twice.
            MainMasterDetail.Instance.MainMenuItemSelected += Instance_MainMenuItemSelected;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Page> ele)
        {
            base.OnElementChanged(ele);

            // Setup runs only when a page is newly assigned; a replaced element (OldElement set)
            // or a cleared Element returns without touching the WebView.
            if (ele.OldElement != null || Element == null)
            {
                return;
            }

            // The renderer context is used as an Activity; the URL extra is read only when
            // present, so currentUrl otherwise stays empty.
            Activity activity = Context as Activity;

            if (activity.Intent.HasExtra(WebViewControl.Extras.Url))
            {
                currentUrl = activity.Intent.GetStringExtra(WebViewControl.Extras.Url);
            }

            // Inflated without attaching to this renderer, then added explicitly with AddView
            // below.
            view = activity.LayoutInflater.Inflate(Resource.Layout.WebViewLayout, this, false);
            // Injection must precede SetupWebView, which uses DeviceInfo, AlertService, employer,
            // webViewLogic and Logger.
            AppSettings.Instance.IoCContainer.InjectProperties(this);

            progressBar = view.FindViewById<Android.Widget.ProgressBar>(Resource.Id.progressBar);
            AddView(view);

            SetupWebView();
        }

        private void Instance_MainMenuItemSelected(object sender, MainMenuItemSelectedEventArgs e)
        {
            // The event may be raised off the UI thread, so the WebView is driven from the
            // activity's UI thread. Keys other than the three listed are ignored.
            CrossCurrentActivity.Current.Activity.RunOnUiThread(() =>
            {
                switch (e.ItemKey)
                {
                    case MasterDetailItem.Keys.Rewards:
                        webView.LoadUrl(UrlUtilities.GetRewardsUrl());
                        break;
                    case MasterDetailItem.Keys.AppsAndDevices:
                        webView.LoadUrl(UrlUtilities.GetDevicesUrl());
                        break;
                    case MasterDetailItem.Keys.SignOut:
                        webView.LoadUrl(UrlUtilities.GetLogOutUrl());
                        break;
                }
            });
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            base.OnLayout(changed, l, t, r, b);

            // The inflated child is measured exactly to the renderer's size and placed at its
            // origin. For example, l=0, r=1080, t=0, b=1920 lays the view out as 1080 by 1920.
            var msw = MeasureSpec.MakeMeasureSpec(r - l, MeasureSpecMode.Exactly);
            var msh = MeasureSpec.MakeMeasureSpec(b - t, MeasureSpecMode.Exactly);

            view.Measure(msw, msh);
            view.Layout(0, 0, r - l, b - t);
        }

        /// <summary>
        /// Public way to navigate the hosted WebView from other code; the load is marshalled to the
        /// UI thread.
        /// </summary>
        public void Open(string url)
        {
            CrossCurrentActivity.Current.Activity.RunOnUiThread(() =>
            {
                webView.LoadUrl(url);
            });
        }

        /// <summary>
        /// Visibility and enabled state come from the same feature flag, so the tracker menu item
        /// is either usable and shown or hidden and disabled.
        /// </summary>
        private void SetActiveTrackerAvailability(Android.Widget.Toolbar toolbar)
        {
            bool enabled = FeatureFlagService.GetFlagStatus(FeatureFlags.Tracking_ConnectedDevices);
            var activityTrackerButton = toolbar.Menu.FindItem(Resource.Id.file_action_gotoactivitytracker);
            activityTrackerButton.SetEnabled(enabled);
            activityTrackerButton.SetVisible(enabled);
        }

        private void SetupWebView()
        {
            // The lookup searches this renderer's children, so it only succeeds after
            // OnElementChanged has added the inflated view.
            webView = FindViewById<Android.Webkit.WebView>(Resource.Id.web_view);

            // Set WebView Background to prevent startup white flash screen.
            webView.SetBackgroundColor(new Android.Graphics.Color(ColorHelper.GetColor(Resource.Color.splashBackground_color)));
            webView.Settings.BuiltInZoomControls = true;
            webView.Settings.DomStorageEnabled = true;
            webView.Settings.JavaScriptEnabled = true;
            webView.Settings.LoadWithOverviewMode = true;
            webView.Settings.SetGeolocationEnabled(true);
            webView.Settings.SetPluginState(WebSettings.PluginState.On);
            webView.Settings.UseWideViewPort = true;
            // Together with UseWideViewPort and LoadWithOverviewMode, this sets the smallest
            // initial scale so the page opens zoomed out to its overview.
            webView.SetInitialScale(1);
            LandedorWebViewClient landedorWebViewClient = new LandedorWebViewClient();

            var windowManager = Context.GetSystemService(Context.WindowService).JavaCast<IWindowManager>();
            loadingIndicator = new LoadingIndicatorOverlay(Context, windowManager);
            // These two handlers connect the client's loading state to loadingIndicator.
            landedorWebViewClient.ShouldShowLoadingSpinner += LandedorWebClient_ShouldShowLoadingSpinner;
            landedorWebViewClient.ShouldHideLoadingSpinner += LandedorWebClient_ShouldHideLoadingSpinner;
            webView.SetWebViewClient(landedorWebViewClient);

            webView.Settings.AllowFileAccess = true;
            webView.SetWebChromeClient(new LandedorWebChromeClient(MainActivity.Instance, progressBar));
            webView.SetDownloadListener(new DownloadListener());

            // The app prefix, version and build are appended only if the prefix is not already
            // present, so running setup again (as GoHome does) does not repeat the suffix. For
            // example, it produces "<default agent> <prefix>3.2-145".
            var userAgentString = webView.Settings.UserAgentString;
            if (!userAgentString.Contains(Core.Constants.AndroidAppUserAgentPrefix))
            {
                userAgentString = $"{userAgentString} {Core.Constants.AndroidAppUserAgentPrefix}{DeviceInfo.AppVersion}-{DeviceInfo.BuildNumber}";
            }

            webView.Settings.UserAgentString = userAgentString;
            // Marked active before CheckConnectivity so that the later cookie refresh is allowed
            // to run.
            isActivityActive = true;

            // Fire-and-forget: SetupWebView returns at once while the connectivity wait, settings
            // update and page load continue asynchronously.
            CheckConnectivity();

            // A logged-in user sees home immediately; CheckConnectivity later loads currentUrl
            // again once settings and the cookie are refreshed.
            if (AppSettings.Instance.IsLoggedIn)
            {
                CrossCurrentActivity.Current.Activity.RunOnUiThread(() =>
                {
                    webView.LoadUrl(homeUrl);
                });
            }
        }

        /// <summary>
        /// Raised by the web view client when a page load should show the overlay.
        /// </summary>
        private void LandedorWebClient_ShouldShowLoadingSpinner(object sender, EventArgs e)
        {
            loadingIndicator.Show();
        }

        private void LandedorWebClient_ShouldHideLoadingSpinner(object sender, EventArgs e)
        {
            loadingIndicator.Hide();
        }

        /// <summary>
        /// The steps run in order: start the heartbeat, then replace the login cookie, then load
        /// the page, so the first request carries the refreshed cookie.
        /// </summary>
        private async Task InitializePageRequirements()
        {
            // A signed-in user starts at home; loading the sign-in page would sign them out.
            currentUrl = string.IsNullOrWhiteSpace(currentUrl) ? (AppSettings.Instance.IsLoggedIn ? homeUrl : UrlUtilities.GetBrandedLoginUrl()) : currentUrl;

            CookieHelper.SetUpCSLoginHeartbeat();
            await ReplaceLoginCookieAsync();
            LoadWebPageOnUIThread();
        }

        /// <summary>
        /// Records an analytics error event only when the employer organization matches a fixed
        /// value (ignoring case) and currentUrl begins with a fixed host; navigation is unchanged.
        /// </summary>
        private void LogIfHPELoadedWithLandedorHost()
        {
            if (AppSettings.Instance.EmployerOrganization.Equals("hpe", StringComparison.OrdinalIgnoreCase) &&
                currentUrl.StartsWith("https://vendor.example", StringComparison.OrdinalIgnoreCase))
            {
                Logger.TrackEvent("Error", "Northwind customer loading vendor.example domain",
                    new Dictionary<string, string>()
                    {
                    { "currentUrl", currentUrl }
                    });
            }
        }

        /// <summary>
        /// Branding is fetched only while no program name is stored; CheckConnectivity calls this
        /// on a thread-pool thread.
        /// </summary>
        private void GetBrandingInformation()
        {
            if (string.IsNullOrWhiteSpace(AppSettings.Instance.ProgramName))
            {
                webViewLogic.GetBranding();
            }
        }

        /// <summary>
        /// Any exception from the wait, settings update or page load is caught and reported, so
        /// this async void method never lets a failure escape.
        /// </summary>
        private async void CheckConnectivity()
        {
            try
            {
                if (!CrossConnectivity.Current.IsConnected)
                {
                    // Blocks the rest of the chain until connected. Each pass shows the network
                    // alert and then waits twice the long animation time; a 500 ms resource value
                    // would mean 1000 ms between checks.
                    while (!CrossConnectivity.Current.IsConnected)
                    {
                        await AlertService.ShowNetworkErrorAlertAsync(true);
                        await Task.Delay(Resources.GetInteger(Android.Resource.Integer.ConfigLongAnimTime) * 2);
                    }
                }

                // The settings update must finish before InitializePageRequirements builds URLs
                // from AppSettings.
                await employer.UpdateEmployerSettings();
                await InitializePageRequirements();
                ThreadPool.QueueUserWorkItem(x => GetBrandingInformation());
            }
            catch (Exception e)
            {
                Logger.Report(e);
            }
        }

        /// <summary>
        /// An absolute currentUrl is loaded as is; anything else, such as a relative "/benefits",
        /// falls back to homeUrl.
        /// </summary>
        private void LoadWebPageOnUIThread()
        {
            LogIfHPELoadedWithLandedorHost();

            Device.BeginInvokeOnMainThread(() =>
            {
                webView.LoadUrl(UrlUtilities.IsAbsoluteUrl(currentUrl) ? currentUrl : homeUrl);
            });

            // Removing the handler before adding it keeps exactly one subscription even when pages
            // are loaded repeatedly.
            CrossConnectivity.Current.ConnectivityChanged -= WebViewLoaded_ConnectivityChanged;
            CrossConnectivity.Current.ConnectivityChanged += WebViewLoaded_ConnectivityChanged;
            // Evaluated right after the load is queued, so the pause script runs against whatever
            // page the view holds at that moment.
            webView?.EvaluateJavascript(Core.JavaScriptHelper.PauseVideoFunction, new JavaScriptHelper());
        }

        /// <summary>
        /// Connectivity is rechecked through IsConnectedExtended instead of trusting the event
        /// flag; video resumes when connected and pauses otherwise.
        /// </summary>
        private async void WebViewLoaded_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            bool isConnected = await e.IsConnectedExtended();

            if (isConnected)
            {
                webView?.EvaluateJavascript(Core.JavaScriptHelper.PlayVideoFunction, new JavaScriptHelper());
            }
            else
            {
                webView?.EvaluateJavascript(Core.JavaScriptHelper.PauseVideoFunction, new JavaScriptHelper());
            }
        }

        /// <summary>
        /// Skipped when the user is logged out or the control is detached; otherwise the cookie is
        /// refreshed before the caller continues.
        /// </summary>
        private async Task ReplaceLoginCookieAsync()
        {
            if (AppSettings.Instance.IsLoggedIn && isActivityActive)
            {
                await webViewLogic.RefreshWebviewLoginCookie();
            }
        }

        /// <summary>
        /// CanGoForward is checked on the calling thread; only the navigation itself runs on the UI
        /// thread.
        /// </summary>
        public void GoForward()
        {
            if (webView.CanGoForward())
            {
                CrossCurrentActivity.Current.Activity.RunOnUiThread(() =>
                {
                    webView.GoForward();
                });
            }
        }

        /// <summary>
        /// Runs the full setup again, which restarts the connectivity wait and settings chain, and
        /// also loads homeUrl directly.
        /// </summary>
        private void GoHome()
        {
            webView = null;
            SetupWebView();
            CrossCurrentActivity.Current.Activity.RunOnUiThread(() =>
            {
                webView.LoadUrl(homeUrl);
            });
        }

        /// <summary>
        /// Re-attaching restores the active flag and both event handlers, each removed first so no
        /// handler is registered twice.
        /// </summary>
        protected override void OnAttachedToWindow()
        {
            base.OnAttachedToWindow();
            isActivityActive = true;
            MainMasterDetail.Instance.MainMenuItemSelected -= Instance_MainMenuItemSelected;
            MainMasterDetail.Instance.MainMenuItemSelected += Instance_MainMenuItemSelected;
            CrossConnectivity.Current.ConnectivityChanged -= WebViewLoaded_ConnectivityChanged;
            CrossConnectivity.Current.ConnectivityChanged += WebViewLoaded_ConnectivityChanged;
        }

        protected override void OnDetachedFromWindow()
        {
            base.OnDetachedFromWindow();

            // Remembers the page to restore on the next load. A null URL or a maintenance page
            // becomes homeUrl, so returning never reopens the maintenance page.
            currentUrl = webView.Url == null || UrlUtilities.IsMaintenanceUrl(webView.Url) ? homeUrl : webView.Url;
            isActivityActive = false;
            MainMasterDetail.Instance.MainMenuItemSelected -= Instance_MainMenuItemSelected;
            CrossConnectivity.Current.ConnectivityChanged -= WebViewLoaded_ConnectivityChanged;
        }
    }

    /// <summary>
    /// Draws an image element clipped to a centred circle.
    /// </summary>
    public class ImageCircleRenderer : ImageRenderer
    {
        public ImageCircleRenderer(Context context) : base(context)
        {
        }

        protected override bool DrawChild(Canvas canvas, Android.Views.View child, long drawingTime)
        {
            try
            {
                // Integer math; for a 200 by 150 view the radius is 75 minus 5, giving 70, centred
                // at (100, 75).
                int radius = Math.Min(Width, Height) / 2;
                int strokeWidth = 10;
                radius = radius - strokeWidth / 2;
                Android.Graphics.Path path = new Android.Graphics.Path();
                path.AddCircle(Width / 2, Height / 2, radius, Android.Graphics.Path.Direction.Ccw);
                // Save and Restore confine the circular clip to this one child draw.
                canvas.Save();
                canvas.ClipPath(path);
                var result = base.DrawChild(canvas, child, drawingTime);
                canvas.Restore();
                path.Dispose();
                return result;
            }
            catch (Exception ex)
            {
                // On failure the child is drawn again below without the clip.
                System.Console.WriteLine("Error rendering circle image: {0}", ex);
            }
            return base.DrawChild(canvas, child, drawingTime);
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Image> e)
        {
            base.OnElementChanged(e);

            if (e.OldElement == null)
            {
                // Clipping to a path needs software rendering before API 18, so older devices
                // switch this view to a software layer on first attach.
                if (Android.OS.Build.VERSION.SdkInt < BuildVersionCodes.JellyBeanMr2)
                {
                    SetLayerType(LayerType.Software, null);
                }
            }
        }
    }

    /// <summary>
    /// Renders the master-detail page and adds a full-size network error container and hamburger
    /// button handling.
    /// </summary>
    public class MainMasterDetailRenderer : Xamarin.Forms.Platform.Android.AppCompat.MasterDetailPageRenderer
    {
        /// <summary>
        /// Kept from the constructor; the methods use the inherited Context.
        /// </summary>
        Context context;
        /// <summary>
        /// The toolbar button whose drawable is the drawer arrow; OnLayout sets it and ChangeIcon
        /// reuses it when the icon message arrives.
        /// </summary>
        Android.Widget.ImageButton Button = null;
        FrameLayout networkErrorContainer;
        /// <summary>
        /// Ensures the UpdateHamburgerIcon subscription is made only on the first layout that finds
        /// a toolbar.
        /// </summary>
        private bool hasHandledFirstMasterDetailLoad = false;

        public MainMasterDetailRenderer(Context context) : base(context)
        {
            this.context = context;
        }

        protected override void OnElementChanged(VisualElement oldElement, VisualElement newElement)
        {
            base.OnElementChanged(oldElement, newElement);

            // The container is created here but added to the view tree lazily in OnLayout.
            networkErrorContainer = new FrameLayout(Context);
            networkErrorContainer.Id = Resource.Id.networkErrorContainer;
            networkErrorContainer.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);

            // Both messages reapply accessibility settings to the button tagged as the hamburger
            // menu, on the main thread.
            MessagingCenter.Subscribe<MainMasterDetail>(this, "HamburgerMenuOpen", (s) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    UpdateHamburgerMenuButtonAccessibility();
                });
            });
            MessagingCenter.Subscribe<MainActivity>(this, "AppResumed", (s) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    UpdateHamburgerMenuButtonAccessibility();
                });
            });
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            base.OnLayout(changed, l, t, r, b);
            // Added only when not already a child, at index 0 so it sits beneath other children,
            // sized to the full bounds and hidden.
            int indexOfContainer = IndexOfChild(networkErrorContainer);
            if (indexOfContainer == -1)
            {
                AddView(networkErrorContainer, 0);

                var msw = MeasureSpec.MakeMeasureSpec(r - l, MeasureSpecMode.Exactly);
                var msh = MeasureSpec.MakeMeasureSpec(b - t, MeasureSpecMode.Exactly);

                networkErrorContainer.Measure(msw, msh);
                networkErrorContainer.Layout(0, 0, r - l, b - t);
                networkErrorContainer.Visibility = ViewStates.Gone;
            }

            var toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            if (toolbar != null)
            {
                // Every toolbar ImageButton showing the drawer arrow is restyled; the last one
                // found is kept in Button.
                for (int i = 0; i < toolbar.ChildCount; i++)
                {
                    Android.Widget.ImageButton button = toolbar.GetChildAt(i) as Android.Widget.ImageButton;
                    if (button?.Drawable is Android.Support.V7.Graphics.Drawable.DrawerArrowDrawable)
                    {
                        Button = button;
                        ChangeIcon(button);
                    }
                }

                if (!hasHandledFirstMasterDetailLoad)
                {
                    hasHandledFirstMasterDetailLoad = true;
                    // When the message arrives, ChangeIcon is reapplied to the stored button on
                    // the main thread.
                    MessagingCenter.Subscribe<MainMasterPage, int>(this, "UpdateHamburgerIcon", (s, e) =>
                    {
                        MessagingCenter.Unsubscribe<MainMasterPage>(this, "UpdateHamburgerIcon");
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ChangeIcon(Button);
                        });
                    });
                }
            }
        }

        /// <summary>
        /// With toolbar icons enabled, a root page gets the hamburger tag, accessibility text and
        /// an icon chosen by MainMasterPage.icon. A pushed page only has its tag cleared. With
        /// icons disabled the button is made invisible, and any exception, such as a main page of
        /// another type, is logged.
        /// </summary>
        private void ChangeIcon(Android.Widget.ImageButton imageButton)
        {
            try
            {
                Xamarin.Forms.Application currentApp = Xamarin.Forms.Application.Current;
                var mainPage = currentApp.MainPage as MainMasterDetail;

                if (mainPage.ShouldEnableToolbarIcons) // This will usually invoke on the login page
                {
                    if (imageButton == null)
                    {
                        return;
                    }

                    imageButton.Visibility = ViewStates.Visible;
                    var isOnSecondaryPage = false;
                    var currentPage = mainPage.Detail;
                    // A stack count above one, such as 2 after pushing a page, means a secondary
                    // page.
                    int childrenPageCount = currentPage.Navigation.NavigationStack.Count;
                    if (childrenPageCount > 1)
                    {
                        isOnSecondaryPage = true;
                    }

                    if (!isOnSecondaryPage)
                    {
                        // UpdateHamburgerMenuButtonAccessibility looks for this tag to find the
                        // button to update.
                        imageButton.Tag = "HamburgerMenu";
                        imageButton.ImportantForAccessibility = ImportantForAccessibility.Yes;
                        SetAccessibilityPaneTitle(imageButton);

                        imageButton.ContentDescription = "Hamburger menu";
                        imageButton.ContentDescriptionFormatted = new Java.Lang.String("Hamburger menu");

                        if (MainMasterPage.icon == MenuIconType.WithoutDot)
                        {
                            imageButton?.SetImageDrawable(Context.GetDrawable(Resource.Drawable.ic_menu_dark));
                        }
                        else
                        {
                            // Back arrow
                            imageButton?.SetImageDrawable(Context.GetDrawable(Resource.Drawable.abc_ic_ab_back_material));
                        }
                    }
                    else
                    {
                        imageButton.Tag = null;
                    }
                }
                else if (imageButton.Visibility != ViewStates.Invisible)
                {
                    imageButton.Visibility = ViewStates.Invisible;
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Unexpected error changing icon. Exception: {0}", ex);
            }
        }

        private void SetAccessibilityPaneTitle(Android.Widget.ImageButton imageButton)
        {
            // The pane title property exists only from API 28, so older versions skip it.
            if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.P)
            {
                imageButton.AccessibilityPaneTitle = "Hamburger menu";
            }
        }

        /// <summary>
        /// Matches by Tag rather than the stored Button, so it updates whichever toolbar child
        /// ChangeIcon last tagged as the hamburger menu.
        /// </summary>
        private void UpdateHamburgerMenuButtonAccessibility()
        {
            try
            {
                var toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
                if (toolbar != null)
                {
                    for (int i = 0; i < toolbar.ChildCount; i++)
                    {
                        Android.Widget.ImageButton button = toolbar.GetChildAt(i) as Android.Widget.ImageButton;

                        if ((button != null) && (button.Tag != null) && (button.Tag.ToString() == "HamburgerMenu"))
                        {
                            button.ImportantForAccessibility = ImportantForAccessibility.Yes;
                            button.ContentDescriptionFormatted = new Java.Lang.String("Hamburger menu");
                            button.ContentDescription = "Hamburger menu";
                            SetAccessibilityPaneTitle(button);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }
    }

    /// <summary>
    /// Both lifecycle hooks are empty, so attaching this effect has no visual result on Android.
    /// </summary>
    public class DroidCornerRadiusEffect : DroidBasePlatformEffect
    {
        protected override void OnAttached()
        {
        }

        protected override void OnDetached()
        {
        }
    }

    /// <summary>
    /// Loads URI images into bitmaps, retrying once with a cleaned URL when the first decode yields
    /// nothing.
    /// </summary>
    public sealed class SafeImageLoaderSourceHandler : IImageSourceHandler
    {
        private IUrlCleaner urlCleaner;

        private IUrlCleaner UrlCleaner
        {
            // Resolved from the container on first use and cached afterwards.
            get { return urlCleaner ?? (urlCleaner = AppSettings.Instance.IoCContainer.Resolve<IUrlCleaner>()); }
        }

        /// <summary>
        /// The interface entry point always allows one retry.
        /// </summary>
        public Task<Bitmap> LoadImageAsync(
            ImageSource imagesource,
            Context context,
            CancellationToken cancelationToken = default(CancellationToken))
        {
            return LoadImageAsync(imagesource, context, cancelationToken, false);
        }

        public async Task<Bitmap> LoadImageAsync(
               ImageSource imagesource,
               Context context,
               CancellationToken cancelationToken = default(CancellationToken),
               bool isRetry = false)
        {
            var imageLoader = imagesource as UriImageSource;
            Bitmap bitmap = null;

            // Non-URI sources or a null Uri skip the download, leaving bitmap null.
            if (imageLoader?.Uri != null)
            {
                using (var imageStream = await imageLoader.GetStreamAsync(cancelationToken).ConfigureAwait(false))
                {
                    bitmap = await BitmapFactory.DecodeStreamAsync(imageStream).ConfigureAwait(false);
                }
            }

            // At most two attempts: the first failure cleans the URL and loads again with isRetry
            // true, and that result is returned even if null.
            if (bitmap == null && !isRetry)
            {
                var cleanedUrl = UrlCleaner.Clean(imageLoader?.Uri.ToString());
                // This changes the source's Uri, so the cleaned URL stays on the ImageSource after
                // the call.
                imageLoader.Uri = new System.Uri(cleanedUrl);
                bitmap = await LoadImageAsync(imageLoader, context, cancelationToken, true);
            }

            return bitmap;
        }
    }

    /// <summary>
    /// Checks the device for common root indicators.
    /// </summary>
    public class DeviceUtils
    {
        /// <summary>
        /// Process-wide single instance, created by the static field initializer.
        /// </summary>
        public static DeviceUtils Instance = instance ?? (instance = new DeviceUtils());

        private static DeviceUtils instance;

        /// <summary>
        /// Short-circuits in order: known su paths, then a su lookup, then build tags; the first
        /// true result wins.
        /// </summary>
        public bool IsDeviceRooted()
        {
            return HasSuperUserAPK() || CanExecuteSUCommand() || ValidateAndroidTags();
        }

        private bool ValidateAndroidTags()
        {
            string tags = Android.OS.Build.Tags;
            // Null tags count as not rooted; otherwise any tag string containing "test-keys"
            // reports true.
            return tags != null && tags.Contains("test-keys");
        }

        private bool HasSuperUserAPK()
        {
            try
            {
                string[] paths = {
                "/system/app/Superuser.apk",
                "/sbin/su",
                "/system/bin/su",
                "/system/xbin/su",
                "/data/local/xbin/su",
                "/data/local/bin/su",
                "/system/sd/xbin/su",
                "/system/bin/failsafe/su",
                "/data/local/su",
                "/su/bin/su" };

                // Any existing path returns true at once; a Java exception during the checks
                // returns false.
                foreach (string path in paths)
                {
                    if (new Java.IO.File(path).Exists())
                    {
                        return true;
                    }
                }
                return false;
            }
            catch (Java.Lang.Exception)
            {
                return false;
            }
        }

        private bool CanExecuteSUCommand()
        {
            Java.Lang.Process p = null;
            try
            {
                // Any line of output from the lookup means su was found. A failure to start or
                // read it returns false, and the process is destroyed in every case.
                p = Java.Lang.Runtime.GetRuntime().Exec(new string[] { "/system/xbin/which", "su" });
                Java.IO.BufferedReader bReader = new Java.IO.BufferedReader(new Java.IO.InputStreamReader(p.InputStream));
                return bReader.ReadLine() != null;
            }
            catch (Java.Lang.Throwable)
            {
                return false;
            }
            finally
            {
                if (p != null)
                {
                    p.Destroy();
                }
            }
        }
    }

    /// <summary>
    /// Full-screen dimmed overlay with a message and spinner, added straight to the window manager
    /// so it covers the activity.
    /// </summary>
    public class LoadingIndicatorOverlay : LinearLayout, Android.Views.Animations.Animation.IAnimationListener
    {
        private TextView loadingLabel;
        private Android.Widget.ProgressBar progress;
        private IWindowManager windowManager;
        /// <summary>
        /// Guards Show and Hide so that repeated calls do nothing.
        /// </summary>
        private bool isShown;

        public LoadingIndicatorOverlay(Context context, IWindowManager windowManager) : base(context)
        {
            this.windowManager = windowManager;

            LayoutParameters = new LinearLayout.LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent);
            SetBackgroundColor(Android.Graphics.Color.Black);
            // Black at 60% opacity; the final fade-out starts from the same 0.6 value.
            Alpha = 0.6f;

            Orientation = Android.Widget.Orientation.Vertical;
            SetGravity(GravityFlags.Center);

            loadingLabel = new TextView(context);
            loadingLabel.Gravity = GravityFlags.Center;
            loadingLabel.SetTextColor(Android.Graphics.Color.White);
            loadingLabel.TextSize = 27;
            loadingLabel.ApplyFontStyle(FontExtensions.FontStyle.OpenSansRegular);

            LinearLayout.LayoutParams loadingLabelParam = new LinearLayout.LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent) { TopMargin = 50 };

            progress = new Android.Widget.ProgressBar(context);
            progress.IndeterminateDrawable.SetColorFilter(Android.Graphics.Color.White, PorterDuff.Mode.Multiply);
            progress.LayoutParameters = loadingLabelParam;

            AddView(loadingLabel);
            AddView(progress);

            // With clickable and focusable set and OnTouchEvent returning true, touches are
            // consumed.
            Focusable = true;
            Clickable = true;
        }

        public void Show(string labelText = null)
        {
            //We should never get here, but there are exceptions that have not been fully investigated.
            if (isShown)
            {
                return;
            }

            try
            {
                if (labelText == null)
                {
                    // When no label is passed, a random entry from the updating messages is
                    // localized and shown.
                    labelText = TellaLor.Droid.ResourceHelper.Localize(Utilities.GetRandomEntry(Utilities.UpdatingMessages));
                }

                loadingLabel.Text = labelText;

                // The window fills the screen as an application window; NotFocusable keeps key
                // focus on the activity, and the translucent format lets the dimmed background
                // show through.
                var viewLayoutParams = new Android.Views.WindowManagerLayoutParams(
                    ViewGroup.LayoutParams.MatchParent,
                    ViewGroup.LayoutParams.MatchParent,
                    WindowManagerTypes.Application,
                    WindowManagerFlags.NotFocusable | WindowManagerFlags.WatchOutsideTouch,
                    Android.Graphics.Format.Translucent);

                viewLayoutParams.Gravity = GravityFlags.Start | GravityFlags.Top;

                // Add the loading indicator to the end of the view hierarchy to ensure it always gets displayed on top
                windowManager.AddView(this, viewLayoutParams);
                isShown = true;

                //Note: This is a hack to prevent the loading indicator from lingering forever if we are unable to dismiss it due to errors.
                StartTimer(TimeSpan.FromSeconds(90), () =>
                {
                    Hide();
                    return false;
                });
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Error showing activity indicator. Exception: {0}", ex);
            }
        }

        public void Hide()
        {
            //We should never get here, but there are exceptions that have not been fully investigated.
            if (!isShown)
            {
                return;
            }

            try
            {
                // The view is removed first; isShown is cleared only after the animations start,
                // so an exception leaves it true.
                windowManager.RemoveView(this);
                var loadingTextFadeOut = Android.Views.Animations.AnimationUtils.LoadAnimation(Context, Resource.Animation.loading_text_fade_out);
                var loadingIconFadeOut = Android.Views.Animations.AnimationUtils.LoadAnimation(Context, Resource.Animation.loading_icon_fade_out);
                loadingTextFadeOut.SetAnimationListener(this);
                loadingLabel.StartAnimation(loadingTextFadeOut);
                progress.StartAnimation(loadingIconFadeOut);
                isShown = false;
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Error hidding activity indicator. Exception: {0}", ex);
            }
        }

        #region Android Animation Listener
        /// <summary>
        /// Listens to the resource text fade-out and to the AlphaAnimation made here. An
        /// AlphaAnimation ending hides both children and removes the view from its parent; any
        /// other animation ending starts a 500 ms fade from 0.6 to 0 that reports back here.
        /// </summary>
        public void OnAnimationEnd(Android.Views.Animations.Animation animation)
        {
            if (animation is Android.Views.Animations.AlphaAnimation)
            {

                loadingLabel.Visibility = ViewStates.Gone;
                progress.Visibility = ViewStates.Gone;
                this.RemoveFromParent();
            }
            else
            {
                Android.Views.Animations.AlphaAnimation fadeOutAnimation = new Android.Views.Animations.AlphaAnimation(0.6f, 0.0f);
                fadeOutAnimation.Duration = 500;
                fadeOutAnimation.FillAfter = true;
                fadeOutAnimation.SetAnimationListener(this);
                this.StartAnimation(fadeOutAnimation);
            }
        }

        public void OnAnimationRepeat(Android.Views.Animations.Animation animation) { }
        public void OnAnimationStart(Android.Views.Animations.Animation animation) { }
        #endregion

        //Disable touching on and behind loading indicator.
        public override bool OnTouchEvent(MotionEvent e)
        {
            return true;
        }

        /// <summary>
        /// Posts the callback to the main looper after the interval; a true result schedules a new
        /// timer, and each handler is disposed after it runs.
        /// </summary>
        private void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            var handler = new Handler(Looper.MainLooper);
            handler.PostDelayed(() =>
            {
                if (callback.Invoke())
                {
                    StartTimer(interval, callback);
                }
                handler.Dispose();
                handler = null;
            }, (long)interval.TotalMilliseconds);
        }
    }
}
