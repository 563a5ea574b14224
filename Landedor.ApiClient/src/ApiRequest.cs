/*
 * Abstract base for API calls: subclasses supply the path, the HTTP verb and how a response object
 * is built, and MakeApiRequestAsync runs the shared pipeline. That pipeline resolves the URL
 * against ApiConfig.ApiBaseUrl and runs three guard checks that throw before any network I/O. It
 * then builds a request with JSON, no-cache, optional Referrer and optional bearer headers, and
 * sends it through one static HttpClient. A non-success status becomes an ApiHttpRequestException;
 * otherwise the status and body go to the subclass's CreateResponse. The static ApiConfig must be
 * assigned before the first instance is constructed, because building the shared client reads its
 * timeout and handler settings.
 */
using System;
using System.Collections.Generic;
using System.Net.Http.Headers;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Threading;
using System.Runtime.Serialization.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Landedor.ApiClient.Analytics;
using Landedor.ApiClient.Model;
using Landedor.ApiClient.Internal;

namespace Landedor.ApiClient
{
    public abstract class ApiRequest
    {
        protected abstract string GetRequestPath();

        protected abstract HttpMethod HttpVerb
        {
            get;
        }

        /// <summary>
        /// Called by SetupApiResponse only after HandleResponseStatus has let the status through;
        /// any exception thrown here is logged and becomes a null result instead of propagating.
        /// </summary>
        protected abstract ApiResponse CreateResponse(HttpStatusCode code, string content);

        /// <summary>
        /// Static, so every request subclass reads the same configuration; it is consulted for the
        /// base URL, the migration flag, the user agent and the consent URL on each request.
        /// </summary>
        public static ApiConfig ApiConfig
        {
            get; set;
        }
        protected IUserAuthInfo UserAuthInfo { get; set; }
        protected ILoggerManager Logger { get; set; }
        protected HttpClient MainHttpClient { get; set; }
        /// <summary>
        /// One client for every request, so its connections are pooled and reused rather than left
        /// open by each request object.
        /// </summary>
        private static HttpClient sharedHttpClient;
        public ApiRequest(IUserAuthInfo context, ILoggerManager logger)
        {
            UserAuthInfo = context;
            Logger = logger;

            // The first instance builds the client from the ApiConfig values current at that
            // moment and later instances reuse it, so changing the timeout or handler setting
            // afterwards has no effect on the shared client.
            MainHttpClient = sharedHttpClient ?? (sharedHttpClient = SetUpHttpClient());
        }

        public Task<ApiResponse> MakeApiRequestAsync(string urlPath)
        {
            // Shortcut for an authenticated GET with no body and no cancellation token.
            return MakeApiRequestAsync(urlPath, true, HttpMethod.Get);
        }

        /// <summary>
        /// Order matters: the three guards run before SetupHttpRequest, so a bad URL, missing token
        /// or migrated program throws without sending anything, and the status is checked only
        /// after the body is read.
        /// </summary>
        public async Task<ApiResponse> MakeApiRequestAsync(string urlPath, bool shouldAuthenticate, HttpMethod method, string postData = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Need url to get root of host for referrer header
            Uri requestUri = GetRequestUri(urlPath);
            ThrowIfBadUrl(requestUri);
            ThrowIfAuthMissing(shouldAuthenticate, requestUri);
            ThrowIfProgramMigratedToLO();

            HttpRequestMessage httpRequest = SetupHttpRequest(requestUri, shouldAuthenticate, method, postData);
            HttpResponseMessage response = await GetHttpResponse(httpRequest, cancellationToken);
            // The body is read before the status check so that a failing response's content can be
            // carried inside the thrown ApiHttpRequestException.
            string content = await response.Content.ReadAsStringAsync();
            HandleResponseStatus(response, content, urlPath);

            return SetupApiResponse(response, content);
        }

        /// <summary>
        /// Checks the URI's original string, the text GetRequestUri produced; on failure it logs an
        /// event and throws with a null HTTP status and ApiStatusCode.BadRequestUrl.
        /// </summary>
        protected void ThrowIfBadUrl(Uri uri)
        {
            if (!UrlUtilities.IsValidBaseUrl(uri.OriginalString))
            {
                Logger.TrackEvent(LogEnums.Category.Exception.ToString(), "Bad URL when making API call",
                               new Dictionary<string, string> { { "URL", uri.OriginalString } });
                throw new ApiHttpRequestException(null, string.Empty, ApiStatusCode.BadRequestUrl, "Bad URL when making API call: " + uri.OriginalString);
            }
        }

        private void ThrowIfAuthMissing(bool shouldAuthenticate, Uri uri)
        {
            // The token is checked only when the call asks for authentication; unauthenticated
            // calls pass whatever the auth state.
            if (shouldAuthenticate && !UserAuthInfo.HasAuthToken)
            {
                Logger.TrackEvent(LogEnums.Category.Exception.ToString(), "ApiRequest.MakeApiRequestAsync can't determine user's auth",
                               new Dictionary<string, string> { { "Request URL", uri.OriginalString ?? "" }, { "has EncryptedAuthToken ", string.Format("{0}", UserAuthInfo.HasAuthToken) },
                { "Message", "Throwing an ApiHttpRequestException: Auth info is not avaialable to make an authenticated request" },
                { "GroupCode", UserAuthInfo?.GroupCode ?? "unknown" }, { "WebView Login Cookie", UserAuthInfo?.CSLoginCookieValue != null ? "present" : "unknown" }
                });
                throw new ApiHttpRequestException(null, string.Empty, ApiStatusCode.AuthUnavailable, "Auth info is not avaialable to make an authenticated request");
            }
        }

        /// <summary>
        /// Read on every request from the static config, so once ProgramMigratedToLO is set every
        /// later request throws here before it is sent.
        /// </summary>
        protected void ThrowIfProgramMigratedToLO()
        {
            if (ApiConfig.ProgramMigratedToLO)
            {
                throw new TellaLor.ApiClient.Model.AppProgramMigratedException();
            }
        }

        /// <summary>
        /// An absolute URL is used as given; anything else is appended to ApiBaseUrl by plain
        /// string concatenation, so the base and the path must already agree on the separating
        /// slash.
        /// </summary>
        private Uri GetRequestUri(string urlPath)
        {
            Uri requestUri;
            if (IsAbsoluteUrl(urlPath))
            {
                requestUri = new Uri(urlPath);
            }
            else
            {
                requestUri = new Uri(ApiConfig.ApiBaseUrl + urlPath);
            }
            return requestUri;
        }

        /// <summary>
        /// TryCreate alone is not enough: requiring a non-blank host means a string that parses as
        /// absolute but has no host, such as a file-style path, counts as relative and is joined to
        /// the base URL.
        /// </summary>
        private bool IsAbsoluteUrl(string url)
        {
            Uri result;
            bool urlIsValid = Uri.TryCreate(url, UriKind.Absolute, out result);
            if (urlIsValid)
            {
                return !string.IsNullOrWhiteSpace(result?.Host);
            }
            return false;
        }

        /// <summary>
        /// Runs once per process through the constructor; the timeout applies to every send, e.g. a
        /// configured 30000 gives each request 30 seconds.
        /// </summary>
        private HttpClient SetUpHttpClient()
        {
            HttpClient client = null;
            if (ApiConfig.UseHttpClientHandler)
            {
                client = new HttpClient(new HttpClientHandler());
            }
            else
            {
                client = new HttpClient();
            }

            client.Timeout = TimeSpan.FromMilliseconds(ApiConfig.ApiRequestTimeoutMilliseconds);
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            return client;
        }

        /// <summary>
        /// A body is attached only for POST and PUT with non-null data, so postData passed with GET
        /// or DELETE is silently dropped.
        /// </summary>
        private HttpRequestMessage SetupHttpRequest(Uri uri, bool shouldAuthenticate, HttpMethod method, string postData)
        {
            var httpRequest = new HttpRequestMessage() { Method = method, RequestUri = uri };

            if (method == HttpMethod.Post || method == HttpMethod.Put)
            {
                if (postData != null)
                {
                    httpRequest.Content = new StringContent(postData, Encoding.UTF8, "application/json");
                }
            }

            // Only https URIs get a Referrer; EmployerBaseUrl must then hold an absolute URI or
            // the Uri constructor throws while the request is being built.
            if (uri.Scheme.Contains("https"))
            {
                httpRequest.Headers.Referrer = new Uri(UserAuthInfo.EmployerBaseUrl);
            }
            httpRequest.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            // A user agent that the header parser rejects is written to the console, and the
            // request goes out without it rather than failing.
            try
            {
                httpRequest.Headers.Add("User-Agent", ApiConfig.UserAgent);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }

            // no-cache and no-store are set on every request so that responses are neither served
            // from nor written to a cache.
            CacheControlHeaderValue cacheControl = new CacheControlHeaderValue();
            cacheControl.NoCache = true;
            cacheControl.NoStore = true;
            httpRequest.Headers.CacheControl = cacheControl;

            if (shouldAuthenticate)
            {
                // Set on this request only, so requests that ask for no auth carry no token.
                httpRequest.Headers.Authorization = new AuthenticationHeaderValue("Bearer", UserAuthInfo.AuthToken);
            }
            return httpRequest;
        }

        /// <summary>
        /// The cancellation token reaches SendAsync only; the later body read in
        /// MakeApiRequestAsync does not take it.
        /// </summary>
        private async Task<HttpResponseMessage> GetHttpResponse(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            HttpResponseMessage response = await MainHttpClient.SendAsync(request, cancellationToken);
            return response;
        }

        /// <summary>
        /// Only non-success statuses throw, and a null response passes through. A 302 whose
        /// Location contains "deploying" maps to Deploying, 403 gets an auth-header length note,
        /// 503 maps to MaintenanceMode, and every other status keeps ApiStatusCode.None.
        /// </summary>
        private void HandleResponseStatus(HttpResponseMessage response, string content, string urlPath)
        {
            if (response?.IsSuccessStatusCode == false)
            {
                ApiStatusCode apiStatusCode = ApiStatusCode.None;
                string message = "There was a problem with the request.";
                switch (response.StatusCode)
                {
                    // A 302 reaches this point only when the handler returned the redirect instead
                    // of following it, since IsSuccessStatusCode covers just the 2xx range.
                    case HttpStatusCode.Found:
                        if (response.Headers != null && response.Headers.Location != null && response.Headers.Location.PathAndQuery.Contains("deploying"))
                        {
                            apiStatusCode = ApiStatusCode.Deploying;
                            message = "The Api is being deployed";
                        }
                        break;
                    case HttpStatusCode.Forbidden:
                        // The Authorization header is read back from the sent request and only its
                        // length goes into the message. For example, a header of "Bearer abc"
                        // gives "Valid auth header with token 3 characters long".
                        string secretToken = response.RequestMessage?.Headers?.Authorization?.ToString() ?? string.Empty;
                        string tokenDetail = "";
                        if (!secretToken.StartsWith("Bearer ", StringComparison.CurrentCultureIgnoreCase)) {

                            tokenDetail = "Invalid auth header " + secretToken.Length.ToString() + " characters long";
                        } else {

                            tokenDetail = "Valid auth header with token " + secretToken.Replace("Bearer ", "").Length.ToString() + " characters long";
                        }
         
                        message = "Api returned 403 forbidden. " + tokenDetail;
                        break;
                    case HttpStatusCode.ServiceUnavailable:
                        message = "The program is in maintenance mode";
                        apiStatusCode = ApiStatusCode.MaintenanceMode;
                        break;
                }
                // Matched against the caller's urlPath, not the resolved URI, and applied after
                // the switch, so any failing status on a consent path becomes ConsentServiceError.
                if (urlPath.Contains(ApiConfig.Default.ApiConsentUrl))
                {
                    apiStatusCode = ApiStatusCode.ConsentServiceError;
                    message = "There is a problem with the consent service.";
                }
                // For example, a 503 whose reason phrase is "Service Unavailable" ends up as
                // "Service Unavailable: The program is in maintenance mode".
                message = (response?.ReasonPhrase ?? "Message") + ": " + message;

                throw new ApiHttpRequestException(response.StatusCode, content, apiStatusCode, message);
            }
        }

        /// <summary>
        /// Exceptions from CreateResponse are logged with their type, message and Data as JSON, and
        /// null is returned, so a successful status can still reach callers as a null response.
        /// </summary>
        private ApiResponse SetupApiResponse(HttpResponseMessage response, string content)
        {
        	ApiResponse apiResponse = null;
        	
        	try
        	{
        	    apiResponse = CreateResponse(response.StatusCode, content);
        	    
        	}
        	catch (Exception ex)
        	{
        	    Logger.TrackEvent(Analytics.LogEnums.Category.Exception.ToString(), "Exception in ApiRequest.SetupApiResponse > CreateResponse", 
        			                  new System.Collections.Generic.Dictionary<string, string> { { "ExceptionType", string.Format ("{0}", ex.GetType ())}, { "ErrorMessage", ex.Message ?? "" }, { "ExtraData", JsonConvert.SerializeObject(ex.Data) ?? "" }});
        	}
        
        	return apiResponse;
        }

        private string ParseServerErrorMessage(string jsonContent)
        {
            string message = "Unexpected response from the server";
            // Don't require deserialization to an entire model to get the error message from the response.
            try
            {
                JObject json = JObject.Parse(jsonContent);
                if (json != null)
                {
                    message = json.Get<string>("Message");
                }
            }
            catch(Exception e)
            {
                Logger.Report(e, null, LogEnums.Severity.Warning);
            }
            return message;
        }

        /// <summary>
        /// Prefixes each double quote with a backslash, e.g. a"b becomes a\"b; a null input returns
        /// null.
        /// </summary>
        protected string CleanString(string s)
        {
            return s?.Replace("\"", "\\\"");
        }
    }
}
