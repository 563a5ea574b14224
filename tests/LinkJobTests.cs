/*
 * Checks where the app sends navigations that happen inside its WebView. These include mail,
 * phone, custom-scheme and intent: links, file downloads, and deep links that reopen the main
 * screen. Also covered are a form's file chooser and a page's location request. Each test starts
 * from the signed-in Home page. Printed and Reopened follow a link, then pump the app until the
 * device log or the activity stack shows the outcome.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.Host;
using Android.Webkit;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using TellaLor.Core;
using TellaLor.Droid;
using Xunit;

namespace TellaLor.Tests
{
    /// <summary>
    /// What a signed-in user's taps inside the web pages do, as the WebView hands them to the
    /// app's web view client, chrome client and download listener.
    /// </summary>
    public class LinkJobTests
    {
        /// <summary>
        /// Follows the link and returns the line the device printed that holds the text.
        /// </summary>
        static string Printed(WebView web, string link, string text)
        {
            // The count taken before following the link limits the search to lines this link
            // produced. The first matching line is returned, so any later repeats are ignored.
            int from = Phone.Printed.Count;
            web.FollowLink(link);
            AppContainer.Pump(() => Phone.Printed.Skip(from).Any(line => line.Contains(text)));
            return Phone.Printed.Skip(from).First(line => line.Contains(text));
        }

        /// <summary>
        /// Follows the link, which opens the main screen again, and returns its web view once it
        /// shows the page with that title.
        /// </summary>
        static WebView Reopened(WebView web, string link, string title)
        {
            // Keeping the current activity makes the wait require a new MainActivity instance, not
            // the old one. Assert.Single then checks the old screen was closed, not left stacked
            // beneath.
            var before = Phone.CurrentActivity;
            web.FollowLink(link);
            AppContainer.Pump(() => Phone.CurrentActivity is MainActivity main && main != before && Phone.Find<WebView>()?.Title == title);
            Assert.Single(Phone.Activities);
            return Phone.Find<WebView>();
        }

        [Fact]
        public async Task EachKindOfLinkGoesWhereItBelongs()
        {
            var web = await AppContainer.Home();
            // A mailto link becomes a plain/text SEND intent to that address, and the body holds
            // the signed-in user name on a line of its own.
            Assert.Contains("\nalice\n", Printed(web, "mailto:help@acme.example", "android.intent.action.SEND type=plain/text android.intent.extra.EMAIL=help@acme.example"));
            Assert.Equal("device: open tel:+15550100", Printed(web, "tel:+15550100", "tel:"));
            Assert.Equal("device: open tracker://open/?id=" + Phone.PackageName, Printed(web, "tracker://open?id=" + Phone.PackageName, "tracker:"));
            // For this intent: link naming a package, the outcome expected is a VIEW of a market
            // search for that package.
            Printed(web, "intent://connect#Intent;scheme=tracker;package=com.example.tracker;end", "device: intent android.intent.action.VIEW market://search?q=com.example.tracker");
            Printed(web, "intent:#Intent;action=android.media.action.IMAGE_CAPTURE;end", "device: intent android.media.action.IMAGE_CAPTURE");
            // A CSV link is handed to the device as a VIEW intent on its absolute URL while the
            // WebView stays on Home. An image link, by contrast, loads inside the WebView.
            Printed(web, "rewards/points.csv", "device: intent android.intent.action.VIEW " + TestServer.BaseUrl + "rewards/points.csv");
            Assert.Equal("Home", web.Title);
            web.FollowLink("images/challenges/walk.png");
            AppContainer.Pump(() => web.Url == TestServer.BaseUrl + "images/challenges/walk.png");

            // The ChallengePage deep link reopens the main screen with a URL extra built from the
            // id: challenge=101 becomes home/cid=101 on the base URL.
            web = Reopened(web, "landedor://ChallengePage/?challenge=101", "Walk 10,000 steps");
            Assert.Equal(TestServer.BaseUrl + "home/cid=101", Phone.CurrentActivity.Intent.GetStringExtra(WebViewControl.Extras.Url));
            web = Reopened(web, "landedor://home", "Home");

            // A sign-in page link loads with its own query replaced by wv=true, so uid=7 and
            // wv=false drop out. The stored user name is cleared. A mail sent afterwards carries
            // the program code instead.
            web.FollowLink("brandedlogin.aspx?uid=7&wv=false");
            AppContainer.Pump(() => web.Url == TestServer.BaseUrl + "brandedlogin.aspx?wv=true" && web.Title == "Landedor - Sign in" && AppSettings.Instance.UserName == null);
            Assert.Contains("Code: acme", Printed(web, "mailto:help@acme.example", "android.intent.extra.EMAIL=help@acme.example"));
        }

        [Fact]
        public async Task APhotoChosenForTheFormGoesToThePageAndACancelledChooserGivesNothing()
        {
            var web = await AppContainer.Home();
            web.FollowLink("Dashboard/Support");
            AppContainer.Pump(() => web.Title?.StartsWith("Support") == true);
            // The device hands back this file as the picked photo. Its 1234 bytes let the page
            // title confirm the exact size that was uploaded.
            Phone.PhotoPath = Path.Combine(Path.GetTempPath(), "meal.jpg");
            File.WriteAllBytes(Phone.PhotoPath, new byte[1234]);
            int from = Phone.Printed.Count;

            web.SubmitForm("note=Lunch");
            AppContainer.Pump(() => web.Title == "Support - sent: Lunch (screenshot meal.jpg, 1234 bytes)");
            // The chooser must offer both picking existing content and taking a picture, and
            // camera permission ends up granted.
            var chooser = Phone.Printed.Skip(from).Single(line => line.Contains(Android.Content.Intent.ActionChooser));
            Assert.Contains("GET_CONTENT", chooser);
            Assert.Contains("IMAGE_CAPTURE", chooser);
            Assert.Equal(PermissionStatus.Granted, await PermissionsImplementation.Current.CheckPermissionStatusAsync(Permission.Camera));

            // The second submit uploads nothing, and the page reports no screenshot.
            web.SubmitForm("note=Dinner");
            AppContainer.Pump(() => web.Title == "Support - sent: Dinner (no screenshot)");
        }

        [Fact]
        public async Task APageAskingForTheLocationLearnsTheUsersAnswer()
        {
            var web = await AppContainer.Home();
            // Each answer is tried on a fresh visit to the same page. Allow passes the device's
            // location to the page; Deny leaves it without one. The dialog names the page's
            // origin, here the base URL.
            foreach (var (answer, title) in new[] { ("Allow", "Places near " + Phone.Location), ("Deny", "Location not shared") })
            {
                web.FollowLink(TestServer.BaseUrl + "nearby");
                AppContainer.Pump(() => Phone.Dialog?.Title == "Location services");
                Assert.Equal(TestServer.BaseUrl + " wants to use your location.", Phone.Dialog.Message);
                Phone.Dialog.Tap(answer);
                AppContainer.Pump(() => web.Title == title);
            }
        }
    }
}
