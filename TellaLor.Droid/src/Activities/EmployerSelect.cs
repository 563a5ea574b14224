/*
 * Runs the screen where the user enters a group code and validates it before the main app opens.
 * OnCreate injects Employer and UserAuthInfo from the IoC container, inflates the layout and wires
 * the views. The submit button or the keyboard's Go action leads to OnSubmitClick. It stores the
 * trimmed code, awaits Employer.IsValidEmployer, and then either moves to MainActivity and
 * finishes or shows an error on the entry field. OnResume fades the views in, so it needs the
 * fields that the Setup methods assign in OnCreate.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using TellaLor.Core;
using TellaLor.Droid.Helpers;
using Landedor.ApiClient;
using static Landedor.ApiClient.Analytics.LogEnums;
using Autofac;

namespace TellaLor.Droid.Activities
{
    [Activity]
    public class EmployerSelect : BaseActivity
    {
        /// <summary>
        /// Filled by InjectProperties in OnCreate; OnSubmitClick calls IsValidEmployer on it.
        /// </summary>
        public IEmployer Employer { get; set; }
        /// <summary>
        /// Receives the trimmed group code before validation, whatever the result.
        /// </summary>
        public TellaLor.Core.IUserAuthInfo UserAuthInfo { get; set; }

        TextView title;
        TextView subTitle;
        Button submitButton;
        EditText entry;
        TextView helpEmail;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Injection comes before any view is wired, so Employer and UserAuthInfo are set
            // before a click handler can run.
            AppSettings.Instance.IoCContainer.InjectProperties(this);
            SetContentView(Resource.Layout.EmployerSelectLayout);

            title = FindViewById<TextView>(Resource.Id.Title);
            subTitle = FindViewById<TextView>(Resource.Id.Subtitle);
            helpEmail = FindViewById<TextView>(Resource.Id.HelpEmail);

            // The entry and submitButton fields are assigned inside SetupSubmitButton and
            // SetupCodeEntry rather than here. OnResume's animation needs them to have run.
            SetupTitleFonts();
            SetupSubmitButton();
            SetupCodeEntry();
            SetupNeedHelpEmailLink();
        }

        protected override void OnResume()
        {
            base.OnResume();
            StartScreenInAnimation();
        }

        /// <summary>
        /// Title and subtitle share one animation. The entry, button and help link each get their
        /// own animation resource.
        /// </summary>
        void StartScreenInAnimation()
        {
            Android.Views.Animations.Animation fadeIn = Android.Views.Animations.AnimationUtils.LoadAnimation(this, Resource.Animation.fade_in);
            Android.Views.Animations.Animation fadeInSlow = Android.Views.Animations.AnimationUtils.LoadAnimation(this, Resource.Animation.fade_in_slow);
            Android.Views.Animations.Animation fadeInSlower = Android.Views.Animations.AnimationUtils.LoadAnimation(this, Resource.Animation.fade_in_slower);
            Android.Views.Animations.Animation fadeInSlowest = Android.Views.Animations.AnimationUtils.LoadAnimation(this, Resource.Animation.fade_in_slowest);

            title.StartAnimation(fadeIn);
            subTitle.StartAnimation(fadeIn);
            entry.StartAnimation(fadeInSlow);
            submitButton.StartAnimation(fadeInSlower);
            helpEmail.StartAnimation(fadeInSlowest);
        }

        void SetupTitleFonts()
        {
            FindViewById<TextView>(Resource.Id.Title).ApplyFontStyle(FontExtensions.FontStyle.MontserratBold);
            FindViewById<TextView>(Resource.Id.Subtitle).ApplyFontStyle(FontExtensions.FontStyle.OpenSansRegular);
        }

        void SetupSubmitButton()
        {
            submitButton = FindViewById<Button>(Resource.Id.SubmitButton);
            submitButton.ApplyFontStyle(FontExtensions.FontStyle.MontserratRegular);
            // Stays disabled until EnableSubmitButton sees non-whitespace text.
            submitButton.Enabled = false;
            submitButton.Click += OnSubmitClick;
        }

        void SetupCodeEntry()
        {
            entry = FindViewById<EditText>(Resource.Id.GroupCodeEntry);
            entry.ApplyFontStyle(FontExtensions.FontStyle.OpenSansRegular);
            // The Go key bypasses the button's Enabled flag and calls OnSubmitClick whatever the
            // entry holds.
            entry.EditorAction += SetKeyboardSubmitAction;
            entry.AfterTextChanged += EnableSubmitButton;
        }

        void SetKeyboardSubmitAction(object sender, TextView.EditorActionEventArgs e)
        {
            // Other IME actions leave Handled unset, so the default editor handling still runs.
            if (e.ActionId == ImeAction.Go)
            {
                OnSubmitClick(sender, e);
                e.Handled = true;
            }
        }

        void EnableSubmitButton(object sender, EventArgs e)
        {
            // Text "   " disables the button, while " ab " enables it.
            submitButton.Enabled = !string.IsNullOrWhiteSpace(entry.Text);
        }

        /// <summary>
        /// The previous error, keyboard and indicator are cleared or hidden before the await, so
        /// the user sees only the loading state while validation runs.
        /// </summary>
        async void OnSubmitClick(object sender, EventArgs e)
        {
            Logger.TrackEvent(Category.Signup.ToString(), "Click", "Program Code String");
            ClearErrorCode();
            HideKeyboard();
            ShowLoadingIndicator();


            // A code of " AB12 " is stored and validated as "AB12".
            string code = entry.Text.Trim();
            // The trimmed code is both stored and validated below.
            UserAuthInfo.GroupCode = code;

            bool isValidEmployer = await Employer.IsValidEmployer(code);

            if (isValidEmployer)
            {
                RunOnUiThread(() =>
                {
                    Logger.TrackEvent(Category.Signup.ToString(), "Response", "Success");
                    HideLoadingIndicator();
                    ShowLoadingSpinner = true; // After a valid group code we want show a loading spinner since all data hasn't been loaded
                    StartActivity(new Intent(this, typeof(MainActivity)));
                    OverridePendingTransition(Resource.Animation.fade_in, Resource.Animation.fade_out);
                    // Finish removes this screen, so Back from MainActivity does not return to
                    // code entry.
                    Finish();
                });
            }
            else
            {
                Logger.TrackEvent(Category.Signup.ToString(), "Response", "Fail");
                HideLoadingIndicator();
                // The keyboard is reopened first, and the error appears on the field half a second
                // later.
                ShowKeyboard(entry);
                await Task.Delay(500);
                ShowBadGroupCodeError();
            }
        }

        void ShowBadGroupCodeError()
        {
            var error = GetString(Resource.String.invalid_group_code);
            var img = GetDrawable(Resource.Drawable.CIconError);
            // The icon needs bounds before SetError can draw it. Here they are set to its natural
            // size.
            img.SetBounds(0, 0, img.IntrinsicWidth, img.IntrinsicHeight);
            entry.SetError(error, img);
        }

        void SetupNeedHelpEmailLink()
        {
            var emailText = FindViewById<TextView>(Resource.Id.HelpEmail);
            emailText.ApplyFontStyle(FontExtensions.FontStyle.OpenSansRegular);
            emailText.Click += SetNeedHelpEmailAction;
        }

        void SetNeedHelpEmailAction(object sender, EventArgs e)
        {
            // Uses the group-code support option, matching a user who has not signed in yet.
            EmailBuilder.GoToEmailClient(SupportEmailOptions.GroupCode);
        }

        void ClearErrorCode()
        {
            // Typed nulls select the two-argument SetError overload; passing null text and icon
            // removes any error shown earlier.
            string error = null;
            Drawable error_icon = null;
            entry.SetError(error, error_icon);
        }
    }
}
