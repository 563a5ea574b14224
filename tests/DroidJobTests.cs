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
            AppContainer.Resolve<IDeviceInfo>();
            Assert.Equal(typeof(EmployerSelect), AppContainer.FirstScreen);

            await AppContainer.MainScreen();
        }

        [Fact]
        public void TheKeyChainKeepsValuesAcrossARestartOfTheApp()
        {
            AppContainer.Resolve<IKeyChain>().Save("kept", "across a restart");
            CybeTor.Instance.AuthType = AuthHelper.AuthType.Cookie;

            var restarted = new KeyChain(new KeyStoreLoader());
            Assert.Equal("across a restart", restarted.Find<string>("kept"));
            Assert.Equal((int)AuthHelper.AuthType.Cookie, restarted.Find<int>("AuthType"));
            Assert.Equal(AuthHelper.AuthType.Cookie, CybeTor.Instance.AuthType);
        }

        [Fact]
        public async Task TheCsLoginCookieHandlerWritesBothCookiesForTheEmployerSite()
        {
            await CoreJobTests.SignIn();
            CookieManager.Instance.RemoveAllCookie();
            Assert.True(await AppContainer.Resolve<ICSLoginCookieHandler>().RefreshWebviewLoginCookie());
            var cookies = CookieManager.Instance.GetCookie(CybeTor.Instance.EmployerBaseUrl);
            Assert.Contains(".Landedor=" + CybeTor.Instance.CSLoginCookieValue, cookies);
            Assert.Contains(".LandedorAccessToken=AccessToken=" + CybeTor.Instance.AuthToken, cookies);
        }

        [Fact]
        public void DeviceInfoReportsTheAppFromItsManifest()
        {
            var device = AppContainer.Resolve<IDeviceInfo>();
            Assert.Equal("1.0", device.AppVersion);
            Assert.Equal(1, device.BuildNumber);
            Assert.Equal("com.landedor.tellalor", device.AppBundleName);
            Assert.Equal("Landedor", device.Appname);
        }
    }
}
