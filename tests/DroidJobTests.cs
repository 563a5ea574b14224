/*
 * Drives the Android app end to end on a simulated device (Phone) against an in-process
 * TestServer. It covers the launcher's first screen, the login cookies written into the WebView,
 * choosing a program by its group code, signing in on the web page, and the moved-program dialog.
 * The tests share global state: AppSettings.Instance, the CookieManager and the device's activity
 * stack. Tests that need a clean start therefore call ProgramCodeScreen, which quits the app and
 * wipes settings before relaunching. Phone.Printed is a growing log of what the device did, so
 * tests note its count before acting and search only the lines added after it.
 */
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.Host;
using Android.Webkit;
using TellaLor.Core;
using TellaLor.Droid;
using TellaLor.Droid.Activities;
using TellaLor.Droid.Implementations;
using Xunit;

namespace TellaLor.Tests
{
    public class DroidJobTests
    {
        [Fact]
        public async Task TheLauncherLeadsANewUserToTheProgramCodeAndASignedInOneToTheMainScreen()
        {
            // Resolving a service first has the container built before FirstScreen is read. At
            // this point FirstScreen must be EmployerSelect; only after Home signs in do the
            // settings report a signed-in user.
            AppContainer.Resolve<IDeviceInfo>();
            Assert.Equal(typeof(EmployerSelect), AppContainer.FirstScreen);

            await AppContainer.Home();
            Assert.True(AppSettings.Instance.IsLoggedIn);
        }

        [Fact]
        public async Task TheCsLoginCookieHandlerWritesBothCookiesForTheEmployerSite()
        {
            // SignIn leaves a valid auth token and login cookie value in the settings. Removing
            // every cookie afterwards makes the handler find nothing and write both cookies again.
            await CoreJobTests.SignIn();
            CookieManager.Instance.RemoveAllCookie();
            // The first refresh must return true because both cookies were missing. The immediate
            // repeat must return false, since nothing is left to write.
            Assert.True(await AppContainer.Resolve<ICSLoginCookieHandler>().RefreshWebviewLoginCookie());
            var cookies = CookieManager.Instance.GetCookie(AppSettings.Instance.EmployerBaseUrl);
            // The login cookie carries CSLoginCookieValue under the .Landedor name. The token
            // cookie nests a second "AccessToken=" inside its value, so it reads
            // .LandedorAccessToken=AccessToken=<token>.
            Assert.Contains(".Landedor=" + AppSettings.Instance.CSLoginCookieValue, cookies);
            Assert.Contains(".LandedorAccessToken=AccessToken=" + AppSettings.Instance.AuthToken, cookies);
            Assert.False(await AppContainer.Resolve<ICSLoginCookieHandler>().RefreshWebviewLoginCookie());
        }

        /// <summary>
        /// A user with no program chosen starts the app: the launcher leads to the program code.
        /// </summary>
        static void ProgramCodeScreen()
        {
            // The app is closed and both user and employer settings are wiped before the splash
            // activity starts, so the splash finds no program chosen. Pump then runs the app's
            // pending work until EmployerSelect is the current activity.
            AppContainer.Quit();
            AppSettings.Instance.ClearUserSettings();
            AppSettings.Instance.ClearEmployerOrganizationSettings();
            Phone.Application.StartActivity(new Intent(Phone.Application, typeof(SplashActivity)));
            AppContainer.Pump(() => Phone.CurrentActivity is EmployerSelect);
        }

        [Fact]
        public void AProgramIsChosenByItsGroupCode()
        {
            ProgramCodeScreen();
            var entry = (Android.Widget.EditText)Phone.Find("GroupCodeEntry");
            var submit = Phone.Find("SubmitButton");
            // An entry of only spaces counts as empty, so the submit button stays disabled.
            entry.Text = "   ";
            Assert.False(submit.Enabled);

            // Counting Printed first lets Single demand exactly one SEND intent from this help
            // click, addressed to the support mail with the default prompt text.
            var printed = Phone.Printed.Count;
            Phone.Find("HelpEmail").PerformClick();
            var mail = Phone.Printed.Skip(printed).Single(line => line.Contains("android.intent.action.SEND"));
            Assert.Contains(Constants.SupportEmail, mail);
            Assert.Contains("Please describe how we can help you.", mail);

            entry.Text = "nosuchcode";
            // The keyboard's Go action submits just like the button. An unknown code sets an error
            // on the entry, keeps EmployerSelect current and leaves no ProgressBar on screen.
            entry.OnEditorAction(Android.Views.InputMethods.ImeAction.Go);
            AppContainer.Pump(() => entry.Error != null);
            Assert.Equal("That program code was not found. Check it and try again.", entry.Error);
            Assert.IsType<EmployerSelect>(Phone.CurrentActivity);
            Assert.DoesNotContain(Phone.Views, v => v is Android.Widget.ProgressBar);

            // Surrounding spaces are trimmed, so " acme " is stored as the group code "acme". The
            // lookup fills the organization name, the employer base URL (the test server) and the
            // support reply address before MainActivity opens.
            entry.Text = " acme ";
            submit.PerformClick();
            AppContainer.Pump(() => Phone.CurrentActivity is MainActivity);
            Assert.Equal("Acme Health", AppSettings.Instance.EmployerOrganization);
            Assert.Equal("acme", AppSettings.Instance.GroupCode);
            Assert.Equal(TestServer.BaseUrl, AppSettings.Instance.EmployerBaseUrl);
            Assert.Equal("support@acme.example", AppSettings.Instance.SupportEmailReplyAddress);
        }

        [Fact]
        public void TheUserSignsInOnTheWebPage()
        {
            ProgramCodeScreen();
            ((Android.Widget.EditText)Phone.Find("GroupCodeEntry")).Text = "acme";
            Phone.Find("SubmitButton").PerformClick();
            // A valid code leads the main screen to the branded sign-in page on the test server,
            // and its URL carries wv=true.
            AppContainer.Pump(() => Phone.Find<WebView>()?.Url?.StartsWith(TestServer.BaseUrl + "brandedlogin.aspx") == true);
            var web = Phone.Find<WebView>();
            Assert.Contains("wv=true", web.Url);

            // A wrong password shows the page's error. Settle lets pending work finish, so the
            // check that the user is still signed out does not race the app.
            web.SubmitForm("username=alice&password=wrong");
            AppContainer.Pump(() => web.Html.Contains("Invalid user name or password"));
            AppContainer.Settle();
            Assert.False(AppSettings.Instance.IsLoggedIn);

            web.SubmitForm("username=alice&password=Alice#2024");
            // The right password reaches the Home page and marks the user signed in. The drawer's
            // swipe gesture is awaited separately. CanGoBack being false then shows the sign-in
            // page is not left in the WebView history.
            AppContainer.Pump(() => web.Title == "Home" && AppSettings.Instance.IsLoggedIn);
            AppContainer.Pump(() => TellaLor.UI.View.MainMasterDetail.Instance.IsGestureEnabled);
            AppContainer.Settle();
            Assert.False(web.CanGoBack());
        }

        /// <summary>
        /// Waits, among lines printed since the given count, for the moved-program dialog and taps
        /// OK. It then expects every activity to close and a market: link for another app to have
        /// been opened. Finally it clears ProgramMigratedToLO so later tests do not start with the
        /// flag set.
        /// </summary>
        static void MigrationDialogClosesTheApp(int printed)
        {
            AppContainer.Pump(() => Phone.Printed.Skip(printed).Any(line => line.Contains("dialog Your program has moved")));
            Phone.Dialog.Tap("OK");
            AppContainer.Pump(() => Phone.Activities.Count == 0);
            Assert.Contains(Phone.Printed.Skip(printed), line => line.Contains("market://details?id=com.pelnotec.one"));
            AppContainer.Settle(1000);
            Landedor.ApiClient.ApiConfig.ProgramMigratedToLO = false;
        }

        [Fact]
        public async Task AMovedProgramIsAnnouncedOnceAndClosesTheApp()
        {
            var printed = Phone.Printed.Count;
            // Signing in to a program that the test server reports as moved sets off the
            // announcement.
            await AppContainer.MainScreen("initech", "carol", "Carol#2024");
            MigrationDialogClosesTheApp(printed);

            printed = Phone.Printed.Count;
            // Reopening the main screen for the same user must not announce again; the one-second
            // settle gives a late dialog time to show.
            await AppContainer.MainScreen();
            AppContainer.Settle(1000);
            Assert.DoesNotContain(Phone.Printed.Skip(printed), line => line.Contains("Your program has moved"));
            // With the flag set again by hand, an ordinary branding request is enough to bring the
            // dialog back and close the app.
            Landedor.ApiClient.ApiConfig.ProgramMigratedToLO = true;
            printed = Phone.Printed.Count;
            await AppContainer.Resolve<Landedor.ApiClient.IApiClient>().GetBrandingAsync();
            MigrationDialogClosesTheApp(printed);
        }
    }
}
