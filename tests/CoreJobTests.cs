/*
 * Drives the app's core through AppContainer against the test server. SignIn puts a test into the
 * signed-in state the web view would leave. The tests then check session settings, token
 * encryption, employer choice, services that load after sign-in, the cache, support mail, URLs and
 * reporting. AppContainer and AppSettings.Instance are shared by every test, so most tests start
 * from SignIn. Work the core does in the background is waited for with Eventually.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using Landedor.ApiClient;
using Landedor.ApiClient.Analytics;
using TellaLor.Core;
using TellaLor.Core.Source.Helpers;
using Xunit;

namespace TellaLor.Tests
{
    public class CoreJobTests
    {
        /// <summary>
        /// Chooses the program and signs in on the web page, handing the page's cookies to the
        /// core as the web view does.
        /// </summary>
        public static async Task SignIn(string code = "acme", string user = "alice", string password = "Alice#2024")
        {
            // The resolved employer is dropped; the call is made only for its effect.
            // CachesStoreReadAndClear starts the same way before touching the cache.
            AppContainer.Resolve<IEmployer>();
            // Clearing signs out whatever an earlier test left. The group code and organization
            // survive this and are set again next.
            AppSettings.Instance.ClearUserSettings();
            AppContainer.Resolve<TellaLor.Core.IUserAuthInfo>().GroupCode = code;
            Assert.True(await AppContainer.Resolve<IEmployer>().IsValidEmployer(code));
            // The page's cookies come back as name=value strings. The access-token and session
            // cookies are picked by prefix and stored with the server's base URL as the
            // employer's.
            var cookies = await TestServer.SignIn(user, password);
            Assert.True(AppSettings.Instance.SetLoginInformation(cookies.First(c => c.StartsWith(".LandedorAccessToken=")), cookies.First(c => c.StartsWith(".Landedor=")), TestServer.BaseUrl));
        }

        internal static async Task Eventually(Func<bool> condition)
        {
            // Polls up to 100 times with 50 ms pauses, about 5 seconds, then asserts once more. A
            // condition that turns true late passes; one that never does fails after that time.
            for (int i = 0; i < 100 && !condition(); i++)
            {
                await Task.Delay(50);
            }
            Assert.True(condition());
        }

        [Fact]
        public async Task SessionStateIsKeptAndCleared()
        {
            await SignIn();
            var settings = AppSettings.Instance;
            Assert.True(settings.IsLoggedIn);
            Assert.False(string.IsNullOrEmpty(settings.AuthToken));
            // The stored encrypted form must not contain the plain token text.
            Assert.DoesNotContain(settings.AuthToken, settings.EncryptedAuthToken);
            Assert.Equal(AuthHelper.AuthType.Cookie, settings.AuthType);
            Assert.Equal(TestServer.BaseUrl, settings.EmployerBaseUrl);

            settings.AddHostsToWhitelist("https://cdn.acme.example/pages/");
            // A listed URL must cover subdomains of its host, such as img.cdn.acme.example, but
            // not an unrelated host. The first check is polled because the list may change in the
            // background.
            await Eventually(() => settings.IsHostWhitelisted("img.cdn.acme.example").Result);
            Assert.False(await settings.IsHostWhitelisted("acme.example.evil"));

            settings.ClearUserSettings();
            Assert.False(settings.IsLoggedIn);
            Assert.Null(settings.AuthToken);
            Assert.Equal("acme", settings.GroupCode);
            Assert.Equal("Acme Health", settings.EmployerOrganization);
        }

        [Fact]
        public async Task TheTokenStaysReadableWhenThePassphraseChangesAndAnUnreadableOneSignsOut()
        {
            await SignIn();
            var token = AppSettings.Instance.AuthToken;
            var passphrase = AppSettings.Instance.TokenEncryptionPassphrase;
            // Resetting must set a new passphrase under which the token stays readable.
            AppSettings.Instance.ResetAppTerminatingState();
            Assert.NotEqual(passphrase, AppSettings.Instance.TokenEncryptionPassphrase);
            Assert.Equal(token, AppSettings.Instance.AuthToken);

            bool signedOut = false;
            AppContainer.Resolve<IApiClient>().AuthenticationRequired += (s, e) => signedOut = true;
            // The earlier passphrase no longer fits the stored token. Reading the token must
            // therefore give null and make the client ask for sign-in.
            AppSettings.Instance.TokenEncryptionPassphrase = passphrase;
            Assert.Null(AppSettings.Instance.AuthToken);
            Assert.True(signedOut);
        }

        [Fact]
        public async Task CsLoginCookieIsFetchedAndKeptAlive()
        {
            await SignIn();
            // Timers are removed before and after, so a heartbeat left by another test cannot
            // satisfy TimerExists and this one does not outlive the test.
            TimedEventsHelper.RemoveAllTimers();
            var value = await CookieHelper.FetchCSLoginCookieValue();
            Assert.False(string.IsNullOrWhiteSpace(value));
            Assert.Equal(value, AppSettings.Instance.CSLoginCookieValue);
            CookieHelper.SetUpCSLoginHeartbeat();
            Assert.True(TimedEventsHelper.TimerExists(Constants.CSLoginCookieName));
            TimedEventsHelper.RemoveAllTimers();
        }

        [Fact]
        public async Task AGroupCodeChoosesTheEmployerAndASignInUrlCanSwitchIt()
        {
            await SignIn();
            var employer = AppContainer.Resolve<IEmployer>();
            // A rejected code leaves the earlier employer in place.
            Assert.False(await employer.IsValidEmployer("nosuchcode"));
            Assert.Equal("Acme Health", AppSettings.Instance.EmployerOrganization);
            Assert.True(AppSettings.Instance.CcSupportEmailEnabled);

            // Null comes back when pc is missing, names the current code in any case, or is
            // unknown. None of these change the settings.
            Assert.Null(await employer.GetCorrectedSignInUrl(TestServer.BaseUrl + "brandedlogin.aspx?wv=true"));
            Assert.Null(await employer.GetCorrectedSignInUrl(TestServer.BaseUrl + "brandedlogin.aspx?pc=ACME"));
            Assert.Null(await employer.GetCorrectedSignInUrl(TestServer.BaseUrl + "brandedlogin.aspx?pc=nosuchcode"));
            Assert.Equal(("acme", "Acme Health"), (AppSettings.Instance.GroupCode, AppSettings.Instance.EmployerOrganization));
            // A different valid code gives the URL with e and wv put before pc, so ?pc=globex
            // becomes ?e=Globex&wv=true&pc=globex. It also switches the group code and sets
            // IsDualLogin.
            var corrected = await employer.GetCorrectedSignInUrl(TestServer.BaseUrl + "brandedlogin.aspx?pc=globex");
            Assert.Equal(TestServer.BaseUrl + "brandedlogin.aspx?e=Globex&wv=true&pc=globex", corrected);
            Assert.Equal("globex", AppSettings.Instance.GroupCode);
            Assert.True(AppSettings.Instance.IsDualLogin);
        }

        [Fact]
        public async Task FlagsRewardsAndFeaturedActivitiesLoadWhenATokenArrives()
        {
            await SignIn("globex", "bob", "Bob#2024");
            var rewards = AppContainer.Resolve<IRewardService>();
            var featured = AppContainer.Resolve<IFeaturedActivitiesService>();
            var flags = AppContainer.Resolve<IFeatureFlagService>();
            // Rewards and featured activities load by themselves once the token arrives, so their
            // counts are polled. Ready completes when the flags have loaded.
            await Eventually(() => rewards.Rewards?.Count == 3 && featured.FeaturedActivities?.Count > 0);
            await flags.Ready;
            Assert.Contains(rewards.CurrentReward, rewards.Rewards);
            Assert.False(flags.GetFlagStatus(Landedor.ApiClient.Model.FeatureFlags.FitBit));
        }

        [Fact]
        public async Task CachesStoreReadAndClear()
        {
            AppContainer.Resolve<IEmployer>();
            await CacheUtilities.AddObjectToCacheAsync("plain", new[] { "a", "b" });
            // The true argument stores the entry as secure. Read without it, the key gives
            // default(int), 0; only the secure read gives 42.
            await CacheUtilities.AddObjectToCacheAsync("secret", 42, true);
            Assert.Equal(new[] { "a", "b" }, await CacheUtilities.GetObjectFromCacheAsync<string[]>("plain"));
            Assert.Equal(0, await CacheUtilities.GetObjectFromCacheAsync<int>("secret"));
            Assert.Equal(42, await CacheUtilities.GetObjectFromCacheAsync<int>("secret", true));
            Assert.True(await CacheUtilities.RemoveObjectFromCache<int>("secret", true));
            // ClearCache must drop plain entries too.
            CacheUtilities.ClearCache();
            Assert.Null(await CacheUtilities.GetObjectFromCacheAsync<string[]>("plain"));
        }

        [Fact]
        public async Task SupportMailGoesToTheEmployerWithTheRightMessage()
        {
            await SignIn();
            Assert.Equal(new[] { "support@acme.example" }, SupportEmailFormatter.Recipients(SupportEmailOptions.SignedIn)[EmailRecipientFields.To]);
            Assert.Equal("", SupportEmailFormatter.Subject(SupportEmailOptions.GroupCode));
            Assert.Contains("Code: acme", SupportEmailFormatter.Message(SupportEmailOptions.GroupCode, false));
            // The sign-in's background refresh may still change the program name: both messages
            // are read again until they are built from the same state.
            string signedIn = null, review = null;
            // The review message must end with the signed-in message from its first line break on,
            // so both carry the same lines after their opening one.
            await Eventually(() => (review = SupportEmailFormatter.Message(SupportEmailOptions.AppReview, false)).EndsWith((signedIn = SupportEmailFormatter.Message(SupportEmailOptions.SignedIn, false)).Substring(signedIn.IndexOf('\n'))));
            Assert.Contains("Acme Health", signedIn);
            Assert.Contains("Android ", signedIn);
            Assert.StartsWith("Please tell us how we can make the app better", review);

            await SignIn("globex", "bob", "Bob#2024");
            // For the second employer, the first To address holds Constants.SupportEmail instead
            // of an employer address.
            Assert.Contains(Constants.SupportEmail, SupportEmailFormatter.Recipients(SupportEmailOptions.SignedIn)[EmailRecipientFields.To][0]);
        }

        [Fact]
        public async Task UrlsAreBuiltAndCleaned()
        {
            await SignIn();
            Assert.Equal(TestServer.BaseUrl + "brandedlogin.aspx?wv=true&e=Acme%20Health", UrlUtilities.GetBrandedLoginUrl());
            Assert.True(UrlUtilities.GetLogOutUrl().IsLogOutUrl());
            // AddParamToUrl appends with & to an existing query and leaves its encoded %26
            // untouched.
            Assert.Equal("https://h.example/p?q=x%26y&wv=true", "https://h.example/p?q=x%26y".AddParamToUrl("wv", "true"));
            Assert.False(HttpUtility.ContainsQueryStringParam("https://h.example/p?q=1", "pc"));

            var cleaner = AppContainer.Resolve<IUrlCleaner>();
            // The cleaner collapses a doubled scheme and host prefix into one lower-case http URL,
            // and it strips the query from an avatar URL.
            Assert.Equal("http://runkeeper.com/u/1", cleaner.Clean("HTTPS://RUNKEEPER.COMHTTP//runkeeper.com/u/1"));
            Assert.Equal("https://h.example/images/avatar/alice", cleaner.Clean("https://h.example/images/avatar/alice?size=large"));
        }

        [Fact]
        public async Task ReportsReachBothReportersAndWaitForTheConnection()
        {
            await SignIn();
            var logger = AppContainer.Resolve<ILoggerManager>();
            var marker = Guid.NewGuid().ToString();
            logger.TrackEvent("Test", marker);
            logger.TrackScreen("Home " + marker, null);
            string record = "";
            // Splitting on the marker gives one more part than the marker has occurrences. More
            // than 2 parts therefore means both the event and the screen reached the pixel record.
            await Eventually(() => (record = TestServer.Http().GetStringAsync("api/pixel").Result).Split(marker).Length > 2);
            Assert.Contains("\"employer\":\"Acme Health\"", record);
            Assert.Contains(Microsoft.AppCenter.AppCenter.Log, line => line.Contains("event Test - " + marker));

            var offline = Guid.NewGuid().ToString();
            // While disconnected, the error appears in the AppCenter log but not at the server
            // after 300 ms. Once reconnected, it must still arrive.
            Plugin.Connectivity.CrossConnectivity.Device.SetConnected(false);
            logger.Report(new Exception(offline), null, LogEnums.Severity.Error);
            await Task.Delay(300);
            Assert.DoesNotContain(offline, TestServer.Http().GetStringAsync("api/pixel").Result);
            Assert.Contains(Microsoft.AppCenter.AppCenter.Log, line => line.Contains("error " + offline));
            Plugin.Connectivity.CrossConnectivity.Device.SetConnected(true);
            await Eventually(() => TestServer.Http().GetStringAsync("api/pixel").Result.Contains(offline));

            // The rolling verbose log keeps its newest 1024 characters.
            string verbose = null;
            // Each write is a 36-character Guid, a 1- or 2-digit index and a 40-character padded
            // dot, 77 or 78 characters in all. Thirty writes give about 2300 characters, well past
            // the 1024 kept. Each write is seen in the cache before the next one.
            for (int i = 0; i < 30; i++)
            {
                AppContainer.Resolve<Splat.ILogger>().Write(marker + i + ".".PadRight(40, '.'), Splat.LogLevel.Debug);
                await Eventually(() => (verbose = CacheUtilities.GetObjectFromCacheAsync<string>("VerboseCrashLogCacheKey").Result ?? "").Contains(marker + i + "."));
            }
            Assert.Equal(1024, verbose.Length);
        }
    }
}
