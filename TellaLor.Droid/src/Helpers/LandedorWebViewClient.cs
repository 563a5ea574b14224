/*
 * A WebView client that routes every navigation and resource request through the Router, and
 * rewrites page loads onto the employer host, a corrected sign-in URL or sign-in URLs with
 * web-view parameters added. It also watches login progress to raise spinner events, copies auth
 * cookies into AppSettings, and signs the user out on logout pages or when the API reports that
 * authentication is required. Its fields are shared across callbacks. ShouldInterceptRequest sets
 * isLoginStarted on a main-frame login POST, OnPageFinished counts the pages after it, and
 * OnPageStarted and ReloadRequest keep previousRequestUrl for the SSO parameter check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Net.Http;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Autofac;
using Landedor.ApiClient;
using Landedor.ApiClient.Analytics;
using Landedor.ApiClient.Model;
using TellaLor.Core;
using TellaLor.Core.Source.Helpers;
using TellaLor.UI;
using TellaLor.UI.View;
using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;
using Plugin.CurrentActivity;
using Category = Landedor.ApiClient.Analytics.LogEnums.Category;

namespace TellaLor.Droid.Helpers
{
    public class LandedorWebViewClient : WebViewClient
    {
        /// <summary>
        /// The view to reload once connectivity really returns; a later offline page finish
        /// replaces it.
        /// </summary>
        private WebView noNetworkWebview;
        /// <summary>
        /// Counts finished pages after a login POST while logged in; the spinner hides on the
        /// second one.
        /// </summary>
        private int numberOfRequestsAfterLoginPage = 0;
        /// <summary>
        /// The last page start URL, compared with the next one to decide whether SSO sign-in needs
        /// the web-view parameter.
        /// </summary>
        private string previousRequestUrl;
        private bool isLoginStarted;
        /// <summary>
        /// Makes FetchUserProfile run at most once per client instance.
        /// </summary>
        private bool hasFetchedUserProfile;

        public IApiClient ApiClient { get; set; }

        public ApiConfig ApiConfig { get; set; }

        public ISignOutHelper SignOutHelper { get; set; }

        public IRouter Router { get; set; }

        public ILoggerManager Logger { get; set; }

        public TellaLor.Core.IUserAuthInfo UserAuthInfo { get; set; }

        public IEmployer Employer { get; set; }

        public ICSLoginCookieHandler CSLoginCookieHandler { get; set; }

        /// <summary>
        /// Updated on each intercepted request so the AuthenticationRequired handler has a view to
        /// sign out in.
        /// </summary>
        public WebView lastWebView { get; set; }

        public event EventHandler<EventArgs> PageStarted;
        public event EventHandler<EventArgs> ShouldShowLoadingSpinner;
        public event EventHandler<EventArgs> ShouldHideLoadingSpinner;

        public LandedorWebViewClient()
        {
            // Properties must be injected first, because the next line dereferences the injected
            // ApiClient.
            AppSettings.Instance.IoCContainer.InjectProperties(this);
            ApiClient.AuthenticationRequired += ApiClient_AuthenticationRequired;
        }

        [Obsolete]
        public override WebResourceResponse ShouldInterceptRequest(WebView view, string url)
        {
            lastWebView = view;
            if (!OverrideUrl(view, Android.Net.Uri.Parse(url)))
            {
                return base.ShouldInterceptRequest(view, url);
            }

            return null;
        }

        /// <summary>
        /// The finally block runs on both return paths. It marks the start of a login when the main
        /// frame POSTs to any login URL, which OnPageFinished then uses to decide when to hide the
        /// spinner.
        /// </summary>
        public override WebResourceResponse ShouldInterceptRequest(WebView view, IWebResourceRequest request)
        {
            try
            {
                lastWebView = view;
                if (!OverrideUrl(view, request.Url))
                {
                    return base.ShouldInterceptRequest(view, request);
                }

                return null;
            }
            finally
            {
                if (request.IsForMainFrame)
                {
                    string url = request.Url.ToString();
                    if (url.IsAnyLoginUrl() && request.Method == "POST")
                    {
                        this.isLoginStarted = true;
                    }
                }
            }
        }

        [Obsolete]
        public override bool ShouldOverrideUrlLoading(WebView view, string url)
        {
            // A true result from the Router cancels the WebView's own load; otherwise the base
            // decides.
            return OverrideUrl(view, Android.Net.Uri.Parse(url)) ||
                     base.ShouldOverrideUrlLoading(view, url);

        }

        public override bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request)
        {
            return OverrideUrl(view, request.Url) ||
                    base.ShouldOverrideUrlLoading(view, request);
        }

        /// <summary>
        /// Reload checks run first so a page on the wrong host or with a bad URL is replaced early.
        /// Login-dependent work follows. The finally block records this URL whether or not a
        /// UriFormatException was reported.
        /// </summary>
        public override void OnPageStarted(WebView view, string url, Bitmap favicon)
        {
            base.OnPageStarted(view, url, favicon);

            try
            {
                // CorrectBadSignInUrl is async void: it returns at its first await, so its reload
                // can come after this method ends, and its exceptions never reach the catch below.
                ReloadRequestWithEmployerBaseUrl(url, view);
                CorrectBadSignInUrl(url, view);

                if (AppSettings.Instance.IsLoggedIn)
                {
                    // Runs on every page start while logged in; a cookie refresh it starts runs
                    // in the background.
                    EnsureCSLoginCookie();
                    if (!url.IsWelcomeUrl())
                    {
                        TellaLor.Core.Source.Helpers.CookieHelper.SetUpCSLoginHeartbeat();
                        FetchUserProfile();
                    }
                }
                else
                {
                    // Only a logged-out user gets web-view parameters added to sign-in URLs.
                    ReloadRequestWithWebViewParameters(view, url);
                }
            }
            catch (UriFormatException ex)
            {
                Logger.Report(ex);
            }
            finally
            {
                previousRequestUrl = url;
            }

            // After a valid group code the overlay shows until the sign-in page has loaded.
            if (BaseActivity.ShowLoadingSpinner)
            {
                ShouldShowLoadingSpinner?.Invoke(this, System.EventArgs.Empty);
            }
            PageStarted?.Invoke(this, System.EventArgs.Empty);
        }

        private void ReloadRequestWithEmployerBaseUrl(string url, WebView view)
        {
            Android.Net.Uri currentUri = Android.Net.Uri.Parse(url);
            Android.Net.Uri employerBaseUri = Android.Net.Uri.Parse(AppSettings.Instance.EmployerBaseUrl);
            Android.Net.Uri landedorWebsiteUri = Android.Net.Uri.Parse(AppSettings.Instance.ApiConfig.WebBaseUrl);

            // A null host on either setting makes Equals false, so no reload happens when the
            // employer host is unset but the current host matches the website host.
            if (currentUri?.Host != null && currentUri.Host.Equals(landedorWebsiteUri.Host) &&
                 !currentUri.Host.Equals(employerBaseUri.Host))
            {
                // Swaps only the host text and keeps path and query. For example, a page on the
                // Landedor host with path /a?b=1 reloads as the employer host with /a?b=1.
                int hostIndex = url.IndexOf(currentUri.Host, StringComparison.Ordinal);
                string newUrl = url.Remove(hostIndex, currentUri.Host.Length).Insert(hostIndex, employerBaseUri.Host);
                ReloadRequest(url, newUrl, view);
            }
        }

        private async void CorrectBadSignInUrl(string url, WebView view)
        {
            // An empty or whitespace result means the URL needs no correction.
            string correctedSignInUrl = await this.Employer.GetCorrectedSignInUrl(url);

            if (!string.IsNullOrWhiteSpace(correctedSignInUrl))
            {
                ReloadRequest(url, correctedSignInUrl, view);
            }
        }

        private void ReloadRequestWithWebViewParameters(WebView view, string url)
        {
            // The Landedor sign-in check wins. The SSO check depends on previousRequestUrl, so it
            // sees the page that started before this one.
            if (url.ShouldAddWebViewParametersToLandedorSignInRequest())
            {
                string newUrl = url.AddWebviewParamsToUrl(true);

                ReloadRequest(url, newUrl, view);
            }
            else if (UrlUtilities.ShouldAddWebViewParameterToSSOSignInRequest(previousRequestUrl, url))
            {
                var newUrl = url.AddParamToUrl(Constants.WebViewParamKey, Constants.WebViewParamValue, true);

                ReloadRequest(url, newUrl, view);
            }
        }

        private void ReloadRequest(string url, string newUrl, WebView view)
        {
            // The reloaded URL starts a new page and runs these checks again. Skipping an
            // unchanged URL, ignoring case, keeps that from looping.
            if (!newUrl.Equals(url, StringComparison.OrdinalIgnoreCase))
            {
                // Callers can be on a background continuation, so the stop and load are posted to
                // the UI thread.
                CrossCurrentActivity.Current.Activity.RunOnUiThread(delegate
                {
                    view.StopLoading();
                    view.LoadUrl(newUrl);
                });

                previousRequestUrl = url;
            }
        }

        /// <summary>
        /// Steps run in a fixed order on the main thread. Cookies are captured before the login
        /// check reads IsLoggedIn, so the page that delivers the auth cookies can already count as
        /// logged in.
        /// </summary>
        public override void OnPageFinished(WebView view, string url)
        {
            //Delay Execution to optimize page load time
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                base.OnPageFinished(view, url);

                SignOutUserIfUrlIsLogOut(view, url);
                ClearSettingsIfUrlIsLogIn(url);
                FinishActivityIfUrlIsAboutBlank(url);
                HandleNetworkConnectivityChange(view);
                SetLoginCookies(url, view);
                HandleMenuStates(url, view);
                // After a login POST, the first finished page while logged in only increments the
                // counter, and the second hides the spinner and resets. Any finish while still
                // logged out ends the login wait at once.
                if (isLoginStarted)
                {
                    if (AppSettings.Instance.IsLoggedIn)
                    {
                        if (this.numberOfRequestsAfterLoginPage > 0)
                        {
                            isLoginStarted = false;
                            this.numberOfRequestsAfterLoginPage = 0;
                            ShouldHideLoadingSpinner?.Invoke(this, System.EventArgs.Empty);
                        }
                        else
                        {
                            this.numberOfRequestsAfterLoginPage++;
                        }
                    }
                    else
                    {
                        isLoginStarted = false;
                        this.numberOfRequestsAfterLoginPage = 0;
                        ShouldHideLoadingSpinner?.Invoke(this, System.EventArgs.Empty);
                    }
                }

                if (BaseActivity.ShowLoadingSpinner && url.IsAnyLoginUrl())
                {
                    BaseActivity.ShowLoadingSpinner = false;
                    this.numberOfRequestsAfterLoginPage = 0;
                    ShouldHideLoadingSpinner?.Invoke(this, System.EventArgs.Empty);
                }
            });
        }

        private void HandleNetworkConnectivityChange(WebView view)
        {
            if (!CrossConnectivity.Current.IsConnected)
            {
                noNetworkWebview = view;
                // Removing before adding keeps exactly one subscription when several offline pages
                // finish.
                CrossConnectivity.Current.ConnectivityChanged -= Current_ConnectivityChanged;
                CrossConnectivity.Current.ConnectivityChanged += Current_ConnectivityChanged;
            }
        }

        private void FinishActivityIfUrlIsAboutBlank(string url)
        {
            if (url.Equals(Constants.BlankURL, StringComparison.OrdinalIgnoreCase))
            {
                CrossCurrentActivity.Current.Activity.Finish();
            }
        }

        private void SignOutUserIfUrlIsLogOut(WebView view, string url)
        {
            bool isBrandedLogoutUrl = url.IsLogOutUrl();

            if (isBrandedLogoutUrl && view != null)
            {
                // SignOutUserAndLoadUrl is async void, so this returns before sign-out completes.
                SignOutUserAndLoadUrl(view, url);
            }
        }

        private async void SignOutUserAndLoadUrl(WebView view, string url)
        {
            if (view != null)
            {
                // SignOutUser returns void, so the 1.5-second delay below is not tied to its
                // completion, and both can load URLs into the same view.
                this.SignOutHelper.SignOutUser(view);

                string newUrl = AppSettings.Instance.EmployerBaseUrl + ApiConfig.BrandedLoginUrl;
                MainMasterDetail.UpdateDrawerEnabled();

                MainActivity.Instance.UpdateToolbarButtonVisibility();
                await Task.Delay(1500);
                Xamarin.Forms.Device.BeginInvokeOnMainThread(delegate
                {
                    view.StopLoading();
                    view.LoadUrl(newUrl);
                });
            }
        }

        private void SetLoginCookies(string url, WebView view)
        {
            Android.Net.Uri uri = Android.Net.Uri.Parse(url);
            IEnumerable<string> cookies = CookieHelper.GetCookies(url);
            // Cookies are read for the finished page's URL, and the page's scheme and host later
            // become the stored domain.
            SplitCookiesIntoLoginCookies(cookies, uri, view);
        }

        private void ClearSettingsIfUrlIsLogIn(string url)
        {
            if (url.IsBrandedLoginUrl())
            {
                this.SignOutHelper.ClearSettings();
            }
        }

        [Obsolete]
        public override void OnReceivedError(WebView view, [GeneratedEnum] ClientError errorCode, string description, string failingUrl)
        {
            base.OnReceivedError(view, errorCode, description, failingUrl);

            // Connect errors are skipped here; offline recovery is left to
            // HandleNetworkConnectivityChange.
            if (errorCode != ClientError.Connect)
            {
                HandleWebViewError(view, errorCode, description, failingUrl);
            }
        }

        public override void OnReceivedError(WebView view, IWebResourceRequest request, WebResourceError error)
        {
            base.OnReceivedError(view, request, error);

            // When error is null the next line throws, because only the Connect check tests for
            // null. A failed image or script reloads nothing; only the page itself is reloaded.
            if (error != null && error.ErrorCode == ClientError.Connect || !request.IsForMainFrame)
            {
                return;
            }

            HandleWebViewError(view, error.ErrorCode, error.Description, request?.Url?.ToString());
        }

        private void HandleWebViewError(WebView view, ClientError error, string errorDescription, string failingUrl)
        {
            // Logger is null-checked here, unlike elsewhere in this class.
            Logger?.TrackEvent(
                  Category.Log.ToString(),
                  "WebResourceError",
                  new Dictionary<string, string>() {
                    { "ErrorCode", $"{error}" },
                    { "Error description", errorDescription},
                    { "URL to request", failingUrl }
                  });

            // Reloads only while connected; an offline failure is not retried from here.
            if (CrossConnectivity.Current.IsConnected)
            {
                view.Reload();
            }
        }

        private async void Current_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            // The change event alone is not trusted: the handler stays subscribed until
            // IsConnectedExtended confirms a real connection, then unsubscribes before reloading.
            bool isReallyConnected = await e.IsConnectedExtended();

            if (isReallyConnected)
            {
                CrossConnectivity.Current.ConnectivityChanged -= Current_ConnectivityChanged;
                noNetworkWebview.Reload();
            }
        }

        private async void FetchUserProfile()
        {
            if (!hasFetchedUserProfile)
            {
                // The flag is set before the await, so page starts during the request do not start
                // a second fetch.
                this.hasFetchedUserProfile = true;
                await ApiClient.GetUserProfileAsync();
                UserAuthInfo.Notify();
            }
        }

        private void SplitCookiesIntoLoginCookies(IEnumerable<string> cookies, Android.Net.Uri uri, WebView view)
        {
            // && binds before ||, so this exits when there are no cookies or when both the token
            // and CSLogin values are already stored.
            if (cookies == null || AppSettings.Instance.EncryptedAuthToken != null && AppSettings.Instance.CSLoginCookieValue != null)
            {
                return;
            }
            string authTokenCookie = string.Empty;
            string csLoginCookie = string.Empty;
            // A match is by substring, and the last matching cookie of each kind wins.
            foreach (var cookie in cookies)
            {
                if (cookie.Contains(Constants.LandedorAuthTokenCookieName + "="))
                {
                    authTokenCookie = cookie;
                }
                else if (cookie.Contains(Constants.CSLoginCookieName + "="))
                {
                    csLoginCookie = cookie;
                }
            }

            if (!string.IsNullOrWhiteSpace(authTokenCookie) && !string.IsNullOrWhiteSpace(csLoginCookie))
            {
                string domain = uri.Scheme + "://" + uri.Host + "/";
                bool success = AppSettings.Instance.SetLoginInformation(authTokenCookie, csLoginCookie, domain);
                MainMasterDetail.UpdateDrawerEnabled();
                MainActivity.Instance.UpdateToolbarButtonVisibility();

                if (success == false)
                {
                    Logger.TrackEvent(Category.UserJourney.ToString(), Constants.LandedorAuthTokenCookieName + " existed but could not be parsed");

                    var builder = new AlertDialog.Builder(CrossCurrentActivity.Current.Activity);
                    builder.SetTitle("network Error");
                    builder.SetMessage("Empty auth cookie");
                    builder.SetPositiveButton("ok", UserClickedOkOnNetworkError);
                    builder.Create().Show();
                }

                // Clearing history after login keeps Back from returning to the sign-in pages.
                view.ClearHistory();
            }
            else
            {
                MainActivity.Instance.UpdateToolbarButtonVisibility();
                MainMasterDetail.UpdateDrawerEnabled();
            }
        }

        private bool OverrideUrl(WebView view, Android.Net.Uri uri)
        {
            // A true result means the Router opened the URL itself and the WebView should not load
            // it.
            return this.Router.Open(uri.ToString(), view);
        }

        /// <summary>
        /// Gives the error dialog a positive button; pressing it only dismisses the dialog.
        /// </summary>
        private void UserClickedOkOnNetworkError(object sender, System.EventArgs args)
        {
        }

        /// <summary>
        /// Returns false for a null view or a logout page under the employer base URL, and
        /// otherwise whatever CanGoBack reports. A NullReferenceException, for example from a null
        /// Url, is reported and then falls through to CanGoBack.
        /// </summary>
        private bool ShouldEnableBackButton(WebView webView)
        {
            try
            {
                if (webView == null)
                {
                    return false;
                }
                if (webView.Url.StartsWith(AppSettings.Instance.EmployerBaseUrl, StringComparison.OrdinalIgnoreCase)
                    && webView.Url.ToLower().Contains(Constants.LogoutPath.ToLower()))
                {
                    //If is logged out will not go anywhere.
                    return false;
                }
            }
            catch (NullReferenceException e)
            {
                Logger.Report(e);
            }

            if (webView == null)
            {
                return false;
            }
            return webView.CanGoBack();
        }

        private void HandleMenuStates(string url, WebView webView)
        {
            var LoggedIn = AppSettings.Instance.IsLoggedIn;
        }

        private bool ShouldShowLandedorDailyButton(string url)
        {
            // new Uri throws UriFormatException for a relative or unparsable URL, so uri is never
            // null on the next lines.
            Uri uri = new Uri(url);

            bool isWelcomePage = false;

            if (uri != null)
            {
                isWelcomePage = uri.AbsolutePath.Equals(Constants.WelcomePath, StringComparison.OrdinalIgnoreCase);
            }

            return AppSettings.Instance.IsLoggedIn && !isWelcomePage;
        }

        private void ApiClient_AuthenticationRequired(object sender, AuthenticationRequiredEventArgs e)
        {
            // Uses the view from the most recent intercepted request, which can be null if no
            // request has been intercepted yet.
            SignOutUserAndLoadUrl(this.lastWebView, AppSettings.Instance.EmployerBaseUrl);
        }

        private void EnsureCSLoginCookie()
        {
            // WL-187380-0718
            try
            {
                var cookies = Android.Webkit.CookieManager.Instance.GetCookie(AppSettings.Instance.EmployerBaseUrl);
                // GetCookie gives null when the site has no cookies, which counts as missing.
                if (cookies == null || !cookies.Contains(Constants.CSLoginCookieName + "="))
                {
                    // Any failure in the refresh is reported and turned into false, so reading
                    // t.Result below does not throw.
                    var task = Task<bool>.Run(async () =>
                    {
                        try
                        {
                            return await this.CSLoginCookieHandler.RefreshWebviewLoginCookie();
                        }
                        catch (Exception e)
                        {
                            Logger.Report(e);
                            return false;
                        }
                    });

                    // The page start does not wait for the refresh; Task.Run keeps its
                    // continuations off this thread.
                    task.ContinueWith(t =>
                    {
                        if (t.Result)
                        {
                            System.Console.WriteLine("Cookie Refreshed");
                        }
                    });
                }
            }
            catch (System.Exception e)
            {
                Logger.Report(e);
            }
        }
    }
}
