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
        static async Task<MainMasterPage> Drawer()
        {
            await AppContainer.MainScreen();
            var drawer = MainMasterDetail.Instance;
            drawer.IsPresented = true;
            return (MainMasterPage)drawer.Master;
        }

        static void Tap(MainMasterPage page, string name)
        {
            ((IButtonController)page.FindByName<Button>(name)).SendClicked();
        }

        [Fact]
        public async Task TheDrawerShowsTheUserAndReportsTheTappedItem()
        {
            var page = await Drawer();
            var user = page.FindByName<Grid>("userGrid").Children.OfType<StackLayout>().Single().Children.OfType<Label>().ToList();
            AppContainer.Pump(() => user[0].Text == "alice" && user[1].Text?.StartsWith("Level") == true);
            Assert.Equal("Version 1.0 (1)", page.FindByName<Label>("versionLabel").Text);
            Assert.IsType<MainMasterDetail>(Application.Current.MainPage);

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
        }

        [Theory]
        [InlineData("YesButton", "market://details?id=com.landedor.tellalor")]
        [InlineData("NoButton", "android.intent.action.SEND")]
        public async Task TheFeedbackBlockAsksTwiceThenThanksAndHides(string firstAnswer, string opened)
        {
            CybeTor.Instance.ShowAskFeedbackQuestion = true;
            var page = await Drawer();
            page.ResetAskFeedbackUI();
            var printed = Phone.Printed.Count;

            Tap(page, firstAnswer);
            AppContainer.Pump(() => page.FindByName<Label>("SecondFeedbackLabel").Opacity == 1);
            Tap(page, "YesButton");
            AppContainer.Pump(() => page.FindByName<Grid>("RootGridContainer").Opacity == 0);
            Assert.False(CybeTor.Instance.ShowAskFeedbackQuestion);
            Assert.True(page.FindByName<Grid>("ThanksContainer").IsVisible);
            AppContainer.Pump(() => Phone.Printed.Skip(printed).Any(line => line.Contains(opened)));
        }
    }
}
