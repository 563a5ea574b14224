/*
 * Tests the Xamarin.Forms drawer of the signed-in app. It covers user details and version, menu
 * selection, sign-out with a confirmation, sign-out caused by a 401 answer, the feedback block,
 * rows that open pages or mail, and the avatar upload. Drawer signs in, opens the master-detail
 * menu and returns its page. Tap clicks a named button through IButtonController.
 * SignedOutAtTheSignInPage is the shared end state that every sign-out path must reach. It is
 * public so other tests can check against it too.
 */
using System.Linq;
using System.Threading.Tasks;
using Android.Host;
using TellaLor.Core;
using TellaLor.UI;
using TellaLor.UI.View;
using Xamarin.Forms;
using Xunit;

namespace TellaLor.Tests
{
    public class UiJobTests
    {
        /// <summary>
        /// Setting IsPresented opens the drawer. The cast requires Master to be a MainMasterPage.
        /// </summary>
        static async Task<MainMasterPage> Drawer()
        {
            await AppContainer.Home();
            var drawer = MainMasterDetail.Instance;
            drawer.IsPresented = true;
            return (MainMasterPage)drawer.Master;
        }

        /// <summary>
        /// SendClicked raises the button's Clicked event and runs its command, as a real tap would,
        /// without any rendered view.
        /// </summary>
        static void Tap(MainMasterPage page, string name)
        {
            ((IButtonController)page.FindByName<Button>(name)).SendClicked();
        }

        [Fact]
        public async Task TheDrawerShowsTheUserAndReportsTheTappedItem()
        {
            var page = await Drawer();
            // The user grid holds a single stack of labels: the first shows the user name and the
            // second begins with Level. Both may fill in after the drawer opens, hence the pump.
            var user = page.FindByName<Grid>("userGrid").Children.OfType<StackLayout>().Single().Children.OfType<Label>().ToList();
            AppContainer.Pump(() => user[0].Text == "alice" && user[1].Text?.StartsWith("Level") == true);
            Assert.Equal("Version 1.0 (1)", page.FindByName<Label>("versionLabel").Text);
            Assert.IsType<MainMasterDetail>(Application.Current.MainPage);

            // Nullable, so the wait can tell "nothing selected yet" apart from any real key.
            MasterDetailItem.Keys? selected = null;
            MainMasterDetail.Instance.MainMenuItemSelected += (s, e) => selected = e.ItemKey;
            Tap(page, "devicesButton");
            AppContainer.Pump(() => selected != null);
            Assert.Equal(MasterDetailItem.Keys.AppsAndDevices, selected);
        }

        [Fact]
        public async Task SignOutAsksFirst()
        {
            var page = await Drawer();
            bool signedOut = false;
            // AuthenticationRequired firing marks that sign-out happened. Tapping Cancel on the
            // confirmation must leave it unraised.
            AppContainer.Resolve<Landedor.ApiClient.IApiClient>().AuthenticationRequired += (s, e) => signedOut = true;

            Tap(page, "logoutButton");
            AppContainer.Pump(() => Phone.Dialog?.Message == "Are you sure you want to sign out?");
            Phone.Dialog.Tap("Cancel");
            AppContainer.Settle();
            Assert.False(signedOut);

            Tap(page, "logoutButton");
            AppContainer.Pump(() => Phone.Dialog?.Buttons.Contains("Sign out") == true);
            Phone.Dialog.Tap("Sign out");
            AppContainer.Pump(() => signedOut);
            SignedOutAtTheSignInPage();
        }

        [Fact]
        public async Task SignOutEndsTheSingleSignOnSessionBeforeTheSitesLogout()
        {
            await Drawer();
            var web = Phone.Find<Android.Webkit.WebView>();
            // SignOutUser must run on the main thread and is given the WebView. The pump waits
            // until the site's logout.aspx page loads with a returningTo parameter.
            Device.BeginInvokeOnMainThread(() => AppContainer.Resolve<TellaLor.Droid.ISignOutHelper>().SignOutUser(web));
            AppContainer.Pump(() => web.Url?.StartsWith(TestServer.BaseUrl + "logout.aspx?returningTo=") == true);
            SignedOutAtTheSignInPage();
        }

        /// <summary>
        /// Cookies, token and timers are gone, the drawer is off and the employer's sign-in page
        /// shows; the employer stays chosen.
        /// </summary>
        public static void SignedOutAtTheSignInPage()
        {
            var web = Phone.Find<Android.Webkit.WebView>();
            AppContainer.Pump(() => web.Title == "Acme Health - Sign in" && !AppSettings.Instance.IsLoggedIn);
            // The two-second settle lets late work run before the checks, so nothing restored
            // afterwards goes unnoticed.
            AppContainer.Settle(2000);
            Assert.StartsWith(TestServer.BaseUrl + "brandedlogin.aspx", web.Url);
            // A null from GetCookie means no cookie at all remains for the site. The login cookie
            // timer must also be gone. The employer stays chosen, so the user lands on its sign-in
            // page rather than the program-code screen.
            Assert.Null(Android.Webkit.CookieManager.Instance.GetCookie(TestServer.BaseUrl));
            Assert.Null(AppSettings.Instance.AuthToken);
            Assert.False(TellaLor.Core.Source.Helpers.TimedEventsHelper.TimerExists(Constants.CSLoginCookieName));
            Assert.False(MainMasterDetail.Instance.IsGestureEnabled);
            Assert.Equal("Acme Health", AppSettings.Instance.EmployerOrganization);
        }

        [Fact]
        public async Task AnUnauthorizedAnswerSignsOutTheSameWay()
        {
            await Drawer();
            // The drawer is closed first. A 401 on one branding request is then enough to reach
            // the same signed-out state as the menu.
            MainMasterDetail.Instance.IsPresented = false;
            await TestServer.Fault("api/branding", 401);
            await AppContainer.Resolve<Landedor.ApiClient.IApiClient>().GetBrandingAsync();
            SignedOutAtTheSignInPage();
        }

        [Theory]
        [InlineData("YesButton", "market://details?id=com.landedor.tellalor")]
        [InlineData("NoButton", "android.intent.action.SEND")]
        public async Task TheFeedbackBlockAsksTwiceThenThanksAndHides(string firstAnswer, string opened)
        {
            // The flag must be on for the block to show. ResetAskFeedbackUI returns it to the
            // first question in case an earlier run left it hidden.
            AppSettings.Instance.ShowAskFeedbackQuestion = true;
            var page = await Drawer();
            page.ResetAskFeedbackUI();
            var printed = Phone.Printed.Count;

            // Either first answer leads to the second question, and Yes there hides the block,
            // clears the flag and shows thanks. The first answer decides what opens: Yes the store
            // page, No a mail intent.
            Tap(page, firstAnswer);
            AppContainer.Pump(() => page.FindByName<Label>("SecondFeedbackLabel").Opacity == 1);
            Tap(page, "YesButton");
            AppContainer.Pump(() => page.FindByName<Grid>("RootGridContainer").Opacity == 0);
            Assert.False(AppSettings.Instance.ShowAskFeedbackQuestion);
            Assert.True(page.FindByName<Grid>("ThanksContainer").IsVisible);
            AppContainer.Pump(() => Phone.Printed.Skip(printed).Any(line => line.Contains(opened)));
        }

        [Fact]
        public async Task TheDrawerRowsOpenTheirPagesAndMail()
        {
            var page = await Drawer();
            var web = Phone.Find<Android.Webkit.WebView>();
            Tap(page, "rewardsButton");
            // A drawer row loads its page in the WebView and closes the drawer.
            AppContainer.Pump(() => web.Url == UrlUtilities.GetRewardsUrl() && web.Title == "Rewards");
            Assert.False(MainMasterDetail.Instance.IsPresented);

            var printed = Phone.Printed.Count;
            Tap(page, "contactSupportButton");
            // Contact support mails the program's support reply address, with the user name on a
            // line of its own in the body.
            AppContainer.Pump(() => Phone.Printed.Skip(printed).Any(line => line.Contains("EMAIL=support@acme.example") && line.Contains("\nalice\n")));
        }

        [Fact]
        public async Task TappingTheAvatarUploadsTheChosenPhoto()
        {
            var page = await Drawer();
            var photo = System.IO.Path.GetTempFileName();
            var bytes = new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 7, 7, 7 };
            System.IO.File.WriteAllBytes(photo, bytes);
            // NextPhotoPath makes the media plugin return this file as the picked photo.
            Plugin.Media.CrossMedia.NextPhotoPath = photo;

            var avatar = page.FindByName<ImageCircle>("AvatarImageCircle");
            avatar.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(avatar);
            // The upload is confirmed when the server returns exactly the bytes written. The image
            // source must then point at the new avatar URL. Each check blocks on .Result inside
            // the pump.
            AppContainer.Pump(() => TestServer.Http().GetByteArrayAsync(UserAuthInfo.Instance.AvatarUrl).Result.SequenceEqual(bytes));
            AppContainer.Pump(() => avatar.Source is UriImageSource source && source.Uri.AbsoluteUri == UserAuthInfo.Instance.AvatarUrl);
        }
    }
}
