/*
 * Exercises the app's handling of lost connectivity and failing API calls. This covers the
 * Connection problem dialog with its error page, server errors that ask Retry or Cancel,
 * maintenance answers, and a login cookie fetched while a page loads. It also covers about:blank
 * closing the app, the loading overlay after a group code, and the Back key. Online switches the
 * simulated device and the connectivity plugin together. Home reopens the signed-in main screen
 * and dismisses leftover dialogs. The error page and its text are looked up by view id on every
 * read, so a null result means the page is gone.
 */
using System.Linq;
using System.Threading.Tasks;
using Android.Host;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Landedor.ApiClient;
using Plugin.Connectivity;
using TellaLor.Core;
using TellaLor.Droid;
using TellaLor.Droid.Activities;
using Xunit;

namespace TellaLor.Tests
{
    public class NetworkJobTests
    {
        /// <summary>
        /// Found afresh on each read, so it turns null as soon as the error view is removed.
        /// </summary>
        static View ErrorPage => Phone.Find("error_internet_connection_content_view");

        static string ErrorText => ((TextView)Phone.Find("error_internet_connection_description_textView")).Text;

        static void Online(bool online)
        {
            Phone.Online = online;
            // The simulated device and the connectivity plugin are switched together so both
            // report the same state.
            CrossConnectivity.Device.SetConnected(online);
        }

        static async Task<WebView> Home()
        {
            var web = await AppContainer.Home();
            // Loops because several dialogs may be stacked; each pass dismisses the top one until
            // none remain.
            while (Phone.Dialog != null)
            {
                // Left open by earlier tests; on Android they close with their screens.
                Phone.Dialog.Dismiss();
            }
            return web;
        }

        [Fact]
        public async Task OfflineTheAlertAndTheErrorPageShowUntilTheConnectionComesBack()
        {
            var web = await Home();
            try
            {
                // Going offline must bring up both the dialog and the error page.
                Online(false);
                AppContainer.Pump(() => Phone.Dialog?.Title == "Connection problem" && ErrorPage != null);
                Assert.Equal("No internet connection", ((TextView)Phone.Find("error_internet_connection_title_textview")).Text);
                Assert.Equal(new[] { "Retry", "Cancel" }, Phone.Dialog.Buttons);
                // Retry removes the error page and the network error container at once. Because
                // the device is still offline, both the dialog and the error page return.
                ErrorPage.PerformClick();
                Phone.Dialog.Tap("Retry");
                Assert.Null(ErrorPage);
                Assert.Null(Phone.Find("networkErrorContainer"));
                AppContainer.Pump(() => Phone.Dialog != null && ErrorPage != null);

                // Offline, the link changes the URL but the page does not load, so the title stays
                // Home. The finally block restores connectivity even if an assertion fails, so
                // later tests run online.
                web.FollowLink("rewards/browse-rewards");
                AppContainer.Pump(() => web.Url.EndsWith("browse-rewards"));
                AppContainer.Settle();
                Assert.Equal("Home", web.Title);
            }
            finally
            {
                Online(true);
            }
            // Back online, the pending page loads and the dialog and error page clear without any
            // tap.
            AppContainer.Pump(() => web.Title == "Rewards" && Phone.Dialog == null && ErrorPage == null);
            Assert.Null(Phone.Find("networkErrorContainer"));
        }

        [Fact]
        public async Task AServerErrorAsksRetryOrCancelAndShowsItsMessageAndMaintenanceIsTold()
        {
            await Home();
            var client = AppContainer.Resolve<IApiClient>();
            foreach (var answer in new[] { "Retry", "Cancel" })
            {
                await TestServer.Fault("api/rewards/pointshistory", 500, 4);
                // The call is not awaited. It stays pending while the dialog is up, and the answer
                // decides how it ends: Retry completes it with a result, Cancel with null.
                var call = client.GetRewardsPointsHistory();
                AppContainer.Pump(() => Phone.Dialog != null && ErrorPage != null);
                Assert.Equal("Something went wrong on our side. Please try again.", ErrorText);
                Assert.Equal(ErrorText, Phone.Dialog.Message);
                Phone.Dialog.Tap(answer);
                AppContainer.Pump(() => call.IsCompleted);
                Assert.Equal(answer == "Retry", call.Result != null);
                // After Retry the error page is left with Back; after Cancel it is left by tapping
                // it. Either way, both the page and its container must be gone before the next
                // round.
                if (answer == "Retry")
                {
                    Phone.Back();
                }
                else
                {
                    ErrorPage.PerformClick();
                }
                AppContainer.Pump(() => ErrorPage == null && Phone.Find("networkErrorContainer") == null);
            }

            // A 503 shows a maintenance dialog instead of the generic one. Even tapping Retry
            // there ends the call with a null result.
            await TestServer.Fault("api/rewards/pointshistory", 503);
            var closed = client.GetRewardsPointsHistory();
            AppContainer.Pump(() => Phone.Dialog?.Title == "Down for maintenance");
            Assert.Equal("The program is being updated. Please try again in a little while.", Phone.Dialog.Message);
            Phone.Dialog.Tap("Retry");
            AppContainer.Pump(() => closed.IsCompleted);
            Assert.Null(closed.Result);
        }

        [Fact]
        public async Task APageStartsWhileTheMissingLoginCookieIsFetchedAndItsErrorIsAsked()
        {
            var web = await Home();
            // With the login cookie endpoint failing and only the access token cookie left,
            // following a link makes the app fetch the missing cookie. That failure surfaces as
            // the same server error dialog, and Cancel closes it.
            await TestServer.Fault("api/cslogin", 500, 4);
            Android.Webkit.CookieManager.Instance.RemoveAllCookie();
            Android.Webkit.CookieManager.Instance.SetCookie(TestServer.BaseUrl, ".LandedorAccessToken=AccessToken=" + AppSettings.Instance.AuthToken);
            web.FollowLink("rewards/browse-rewards");
            AppContainer.Pump(() => Phone.Dialog?.Message == "Something went wrong on our side. Please try again.");
            Phone.Dialog.Tap("Cancel");
            AppContainer.Pump(() => Phone.Dialog == null);
        }

        [Fact]
        public async Task TheBlankPageClosesTheMainScreen()
        {
            var web = await Home();
            int printed = Phone.Printed.Count;
            // Loading about:blank closes every activity, and none of the lines printed after it
            // may report an uncaught exception.
            web.LoadUrl("about:blank");
            AppContainer.Pump(() => Phone.Activities.Count == 0);
            Assert.DoesNotContain(Phone.Printed.Skip(printed), line => line.Contains("uncaught exception"));
        }

        [Fact]
        public void AfterAValidGroupCodeTheOverlayShowsWhileThePageLoads()
        {
            // Same clean start as the program-code screen helper in DroidJobTests: quit, wipe user
            // and employer settings, relaunch the splash.
            AppContainer.Quit();
            AppSettings.Instance.ClearUserSettings();
            AppSettings.Instance.ClearEmployerOrganizationSettings();
            Phone.Application.StartActivity(new Android.Content.Intent(Phone.Application, typeof(SplashActivity)));
            AppContainer.Pump(() => Phone.CurrentActivity is EmployerSelect);
            ((EditText)Phone.Find("GroupCodeEntry")).Text = "acme";
            Phone.Find("SubmitButton").PerformClick();

            // While the sign-in page loads, the overlay shows one of the 36 localized texts
            // updating0 to updating35, and any of them is accepted. The test then waits for the
            // page title and for the overlay to go.
            AppContainer.Pump(() => Phone.Find<LoadingIndicatorOverlay>() != null);
            var text = ((TextView)Phone.Find<LoadingIndicatorOverlay>().GetChildAt(0)).Text;
            Assert.Contains(text, Enumerable.Range(0, 36).Select(i => ("updating" + i).Localize()));
            AppContainer.Pump(() => Phone.Find<WebView>().Title == "Acme Health - Sign in" && Phone.Find<LoadingIndicatorOverlay>() == null);
        }

        [Fact]
        public async Task BackGoesBackInTheWebPageStaysOnTheWelcomePageElseLeavesTheApp()
        {
            var web = await Home();
            web.FollowLink("rewards/browse-rewards");
            AppContainer.Pump(() => web.Title == "Rewards");
            // With history present, Back steps back inside the WebView instead of leaving the
            // screen.
            Phone.Back();
            AppContainer.Pump(() => web.Title == "Home");

            // Loads a page, clears the history so Back has nowhere to go inside the WebView, then
            // presses Back.
            void FirstPage(string page)
            {
                web.LoadUrl(TestServer.BaseUrl + page);
                AppContainer.Pump(() => web.Url == TestServer.BaseUrl + page);
                AppContainer.Settle();
                web.ClearHistory();
                Phone.Back();
                AppContainer.Settle();
            }
            // On welcome.aspx with no history, Back keeps MainActivity and the page. On home, Back
            // closes every activity.
            FirstPage("welcome.aspx");
            Assert.IsType<MainActivity>(Phone.CurrentActivity);
            Assert.Equal(TestServer.BaseUrl + "welcome.aspx", web.Url);
            FirstPage("home");
            AppContainer.Pump(() => Phone.Activities.Count == 0);
        }
    }
}
