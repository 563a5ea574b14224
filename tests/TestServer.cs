using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Landedor.ApiClient;
using Landedor.ApiClient.Model;
using Plugin.Connectivity;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace TellaLor.Tests
{
    /// <summary>
    /// The server replacement, started once for the whole run on https://localhost/, and the
    /// few calls tests make to it directly.
    /// </summary>
    public static class TestServer
    {
        public const string BaseUrl = "https://localhost/";

        static readonly Lazy<object> started = new Lazy<object>(() =>
        {
            Environment.SetEnvironmentVariable("LANDEDOR_BASE_URL", BaseUrl);
            Environment.SetEnvironmentVariable("LANDEDOR_DATA_DIR", Path.Combine(Path.GetTempPath(), "landedor-tests-" + Environment.ProcessId));
            ApiConfig.UserAgent = "TellaLor-Tests";
            return LandedorServer.LandedorServerHost.Start(BaseUrl);
        });

        public static void Start() => _ = started.Value;

        public static HttpClient Http()
        {
            Start();
            return new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, UseCookies = false }) { BaseAddress = new Uri(BaseUrl) };
        }

        /// <summary>
        /// Signs in on the web page and returns the cookies it set, or none for a wrong password.
        /// </summary>
        public static async Task<string[]> SignIn(string user, string password)
        {
            var response = await Http().PostAsync("brandedlogin.aspx", new FormUrlEncodedContent(new[] { System.Collections.Generic.KeyValuePair.Create("username", user), System.Collections.Generic.KeyValuePair.Create("password", password) }));
            return response.Headers.TryGetValues("Set-Cookie", out var cookies) ? cookies.Select(c => c.Split(';')[0]).ToArray() : new string[0];
        }

        public static async Task<string> Token(string user, string password)
        {
            return (await SignIn(user, password)).FirstOrDefault(c => c.StartsWith(".LandedorAccessToken="))?.Substring(".LandedorAccessToken=".Length);
        }

        /// <summary>
        /// The server answers the next calls of the path with the given status.
        /// </summary>
        public static Task Fault(string path, int status, int count = 1, string body = null)
        {
            var json = Newtonsoft.Json.JsonConvert.SerializeObject(new { path, status, count, body });
            return Http().PostAsync("_test/fault", new StringContent(json, Encoding.UTF8, "application/json"));
        }
    }

    /// <summary>
    /// The library's caller side, as the app hands it in: who is signed in, the time zone and
    /// the avatar links.
    /// </summary>
    public class TestUserAuthInfo : IUserAuthInfo
    {
        public string UserName { get; set; }
        public string AvatarUrl { get; set; }
        public string AuthToken { get; set; }
        public bool HasAuthToken => AuthToken != null;
        public string CSLoginCookieValue { get; set; }
        public string EmployerOrganization { get; set; }
        public string GroupCode { get; set; }
        public string EmployerBaseUrl { get; set; } = TestServer.BaseUrl;
        public string ProgramName { get; set; }

        /// <summary>
        /// Configures the API client for a user signed in with the given password, as the app
        /// does after its web sign-in.
        /// </summary>
        public static async Task<(IApiClient client, TestUserAuthInfo auth, INetworkRetryService retry)> Client(string user = "alice", string password = "Alice#2024")
        {
            TestServer.Start();
            AppContainer.Resolve<TellaLor.Core.IDeviceInfo>();
            Model.Configure<TellaLor.Droid.TimeZoneService, TellaLor.Droid.ModelDataCleaner>();
            var auth = new TestUserAuthInfo { AuthToken = user == null ? null : await TestServer.Token(user, password) };
            var configured = Landedor.ApiClient.ApiClient.Configure(CrossConnectivity.Current, auth);
            return (configured.currentApiClient, auth, configured.networkRetryService);
        }
    }
}
