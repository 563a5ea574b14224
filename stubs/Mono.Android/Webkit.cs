// Stand-in for the Android platform: a WebView that fetches pages with HttpClient, keeps cookies and calls its clients back in Android's order.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Authentication;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.Host;
using Android.OS;

namespace Android.Webkit
{
    public enum ClientError { Unknown = -1, HostLookup = -2, Connect = -6, Timeout = -8, UnsupportedScheme = -10, FailedSslHandshake = -11 }

    public interface IValueCallback : Android.Runtime.IJavaObject
    {
        void OnReceiveValue(Java.Lang.Object value);
    }

    public interface IDownloadListener : Android.Runtime.IJavaObject
    {
        void OnDownloadStart(string url, string userAgent, string contentDisposition, string mimetype, long contentLength);
    }

    public interface IWebResourceRequest : Android.Runtime.IJavaObject
    {
        Android.Net.Uri Url { get; }
        string Method { get; }
        bool IsForMainFrame { get; }
    }

    sealed class Request : Java.Lang.Object, IWebResourceRequest
    {
        public Request(string url, string method)
        {
            Url = Android.Net.Uri.Parse(url);
            Method = method;
        }

        public Android.Net.Uri Url { get; }
        public string Method { get; }
        /// <summary>
        /// Always true in this stub, since only the main frame is ever requested; Android gives
        /// false for requests made for subresources and subframes.
        /// </summary>
        public bool IsForMainFrame => true;
    }

    // The page's side of what the chrome client answers: the files chosen, or whether it may know the location.
    sealed class Answer : Java.Lang.Object, IValueCallback, GeolocationPermissions.ICallback
    {
        readonly Action<object> answered;

        public Answer(Action<object> answered) { this.answered = answered; }

        public void OnReceiveValue(Java.Lang.Object value) => answered(value?.Value);
        public void Invoke(string origin, bool allow, bool retain) => answered(allow);
    }

    sealed class FileChooser : WebChromeClient.FileChooserParams { }

    public class WebResourceError : Java.Lang.Object
    {
        internal WebResourceError(ClientError errorCode, string description)
        {
            ErrorCode = errorCode;
            Description = description;
        }

        public ClientError ErrorCode { get; }
        public string Description { get; }
    }

    public class WebResourceResponse : Java.Lang.Object
    {
        /// <summary>
        /// The MIME type and encoding are dropped in this stub; Android's WebResourceResponse keeps
        /// both and reports them through its getters.
        /// </summary>
        public WebResourceResponse(string mimeType, string encoding, Stream data) { Data = data; }
        public Stream Data { get; }
    }

    public class GeolocationPermissions : Java.Lang.Object
    {
        public interface ICallback : Android.Runtime.IJavaObject
        {
            void Invoke(string origin, bool allow, bool retain);
        }
    }

    public class WebSettings : Java.Lang.Object
    {
        public bool AllowFileAccess { get; set; }
        public bool BuiltInZoomControls { get; set; }
        public bool DomStorageEnabled { get; set; }
        public bool JavaScriptEnabled { get; set; }
        public bool LoadWithOverviewMode { get; set; }
        public bool UseWideViewPort { get; set; }
        /// <summary>
        /// A fixed string in this stub; Android's default is built from the device's model and the
        /// WebView installed on it.
        /// </summary>
        public string UserAgentString { get; set; } = "Mozilla/5.0 (Linux; Android 10; Phone; wv) AppleWebKit/537.36 (KHTML, like Gecko) Version/4.0 Chrome/83.0.4103.106 Mobile Safari/537.36";
        /// <summary>
        /// The flag is ignored in this stub, so Show prompts the chrome client whatever it is set
        /// to; in Android a false flag makes the page's location requests fail without any prompt.
        /// </summary>
        public void SetGeolocationEnabled(bool flag) { }
        public void SetPluginState(PluginState state) { }

        public sealed class PluginState : Java.Lang.Object
        {
            public static PluginState On { get; } = new PluginState();
        }
    }

    // Cookies per URL, with the browser's rules for domain, path, expiry and secure.
    public class CookieManager : Java.Lang.Object
    {
        CookieContainer cookies = new CookieContainer { PerDomainCapacity = 50 };

        public static CookieManager Instance { get; } = new CookieManager();

        public void SetCookie(string url, string value)
        {
            try
            {
                lock (this)
                {
                    cookies.SetCookies(new System.Uri(url), value);
                }
            }
            catch (Exception e) when (e is CookieException || e is UriFormatException)
            {
            }
        }

        public string GetCookie(string url)
        {
            lock (this)
            {
                string header = System.Uri.TryCreate(url, UriKind.Absolute, out var uri) ? cookies.GetCookieHeader(uri) : "";
                return header.Length == 0 ? null : header;
            }
        }

        public void RemoveAllCookie()
        {
            lock (this)
            {
                cookies = new CookieContainer { PerDomainCapacity = 50 };
            }
        }
    }

    public class WebViewClient : Java.Lang.Object
    {
        [Obsolete]
        public virtual WebResourceResponse ShouldInterceptRequest(WebView view, string url) => null;
        public virtual WebResourceResponse ShouldInterceptRequest(WebView view, IWebResourceRequest request) => ShouldInterceptRequest(view, request.Url.ToString());
        [Obsolete]
        public virtual bool ShouldOverrideUrlLoading(WebView view, string url) => false;
        public virtual bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request) => ShouldOverrideUrlLoading(view, request.Url.ToString());
        public virtual void OnPageStarted(WebView view, string url, Bitmap favicon) { }
        public virtual void OnPageFinished(WebView view, string url) { }
        [Obsolete]
        public virtual void OnReceivedError(WebView view, ClientError errorCode, string description, string failingUrl) { }

        public virtual void OnReceivedError(WebView view, IWebResourceRequest request, WebResourceError error)
        {
            if (request.IsForMainFrame)
            {
                OnReceivedError(view, error.ErrorCode, error.Description, request.Url.ToString());
            }
        }
    }

    public class WebChromeClient : Java.Lang.Object
    {
        public virtual void OnProgressChanged(WebView view, int newProgress) { }
        public virtual bool OnShowFileChooser(WebView webView, IValueCallback filePathCallback, FileChooserParams fileChooserParams) => false;
        public virtual void OnGeolocationPermissionsShowPrompt(string origin, GeolocationPermissions.ICallback callback) { }

        public abstract class FileChooserParams : Java.Lang.Object { }
    }

    // Loads the main frame only (no subresources; of scripts only a call of navigator.geolocation, below).
    // The host reads Url, Title and Html, submits the page's form with SubmitForm and follows a link with FollowLink.
    public class WebView : Android.Views.View
    {
        static readonly HttpClient Http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, UseCookies = false });

        readonly List<string> history = new List<string>();
        int current = -1;
        int navigation;
        WebViewClient client = new WebViewClient();
        WebChromeClient chrome = new WebChromeClient();
        IDownloadListener downloads;

        public WebView(Context context) : base(context) { }

        public WebSettings Settings { get; } = new WebSettings();
        public string Url { get; private set; }
        public string Title { get; private set; }
        public string Html { get; private set; }

        public void SetWebViewClient(WebViewClient client) => this.client = client;
        public void SetWebChromeClient(WebChromeClient client) => chrome = client;
        public void SetDownloadListener(IDownloadListener listener) => downloads = listener;
        /// <summary>
        /// Ignored in this stub; Android uses the value as the page's starting zoom.
        /// </summary>
        public void SetInitialScale(int scaleInPercent) { }

        /// <summary>
        /// Unless the client intercepts, only http, https and about:blank load in this stub, and
        /// any other scheme ends in an UnsupportedScheme error through OnReceivedError; Android can
        /// load file: and data: URLs, and runs a javascript: URL in the current page instead of
        /// navigating.
        /// </summary>
        public void LoadUrl(string url) => Navigate(url, HttpMethod.Get, null, true);
        public void PostUrl(string url, byte[] postData) => Navigate(url, HttpMethod.Post, postData, true);
        public void StopLoading() => Interlocked.Increment(ref navigation);
        public bool CanGoBack() => current > 0;
        public bool CanGoForward() => current < history.Count - 1;

        public void Reload()
        {
            if (Url != null)
            {
                Navigate(Url, HttpMethod.Get, null, false);
            }
        }

        public void GoBack()
        {
            if (CanGoBack())
            {
                Navigate(history[--current], HttpMethod.Get, null, false);
            }
        }

        public void GoForward()
        {
            if (CanGoForward())
            {
                Navigate(history[++current], HttpMethod.Get, null, false);
            }
        }

        public void ClearHistory()
        {
            if (current >= 0)
            {
                string url = history[current];
                history.Clear();
                history.Add(url);
                current = 0;
            }
        }

        // No script runs: the callback hears null.
        public void EvaluateJavascript(string script, IValueCallback resultCallback) => Looper.MainLooper.Post(() => resultCallback?.OnReceiveValue(null));

        // A tap on a link of the page: the app's client may take the navigation over first.
        public void FollowLink(string href)
        {
            string url = Absolute(href);
            if (!client.ShouldOverrideUrlLoading(this, new Request(url, "GET")))
            {
                Navigate(url, HttpMethod.Get, null, true);
            }
        }

        // Fills the page's form ("name=value&..." over the form's own fields) and submits it to its action.
        public void SubmitForm(string fields)
        {
            var given = fields.Split('&', StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split('=', 2))
                .Select(kv => (Key: WebUtility.UrlDecode(kv[0]), Value: kv.Length > 1 ? WebUtility.UrlDecode(kv[1]) : "")).ToList();
            var forms = Regex.Matches(Html ?? "", @"<form\b([^>]*)>(.*?)</form>", RegexOptions.Singleline | RegexOptions.IgnoreCase).Cast<Match>().ToList();
            var form = forms.FirstOrDefault(f => given.Count > 0 && Regex.IsMatch(f.Groups[2].Value, @"name\s*=\s*[""']?" + Regex.Escape(given[0].Key) + @"[""'\s>]", RegexOptions.IgnoreCase))
                ?? forms.FirstOrDefault() ?? throw new InvalidOperationException("The page has no form: " + Url);
            var values = new List<(string Key, string Value)>();
            string file = null;
            foreach (Match input in Regex.Matches(form.Groups[2].Value, @"<input\b[^>]*>", RegexOptions.IgnoreCase))
            {
                string name = Attribute(input.Value, "name"), type = Attribute(input.Value, "type")?.ToLowerInvariant();
                file = type == "file" ? name : file;
                bool unchecked_ = (type == "checkbox" || type == "radio") && !Regex.IsMatch(input.Value, @"\schecked\b", RegexOptions.IgnoreCase);
                if (name != null && !unchecked_ && type != "submit" && type != "button" && type != "image" && type != "file")
                {
                    values.Add((name, Attribute(input.Value, "value") ?? ""));
                }
            }
            values.RemoveAll(v => given.Any(g => g.Key == v.Key));
            values.AddRange(given);
            string body = string.Join("&", values.Select(v => System.Uri.EscapeDataString(v.Key) + "=" + System.Uri.EscapeDataString(v.Value)));
            string action = Absolute(string.IsNullOrEmpty(Attribute(form.Groups[1].Value, "action")) ? Url : Attribute(form.Groups[1].Value, "action"));
            bool post = string.Equals(Attribute(form.Groups[1].Value, "method"), "post", StringComparison.OrdinalIgnoreCase);
            if (post && file != null)
            {
                // A file input opens the chooser; the files chosen (none when cancelled) go with the form.
                var chosen = new Answer(uris => PostFiles(action, values, file, uris as Java.Lang.Object[]));
                if (!chrome.OnShowFileChooser(this, chosen, new FileChooser()))
                {
                    chosen.OnReceiveValue(null);
                }
            }
            else if (post)
            {
                PostUrl(action, Encoding.UTF8.GetBytes(body));
            }
            else
            {
                FollowLink(action.Split('?')[0] + "?" + body);
            }
        }

        void PostFiles(string action, List<(string Key, string Value)> values, string name, Java.Lang.Object[] uris)
        {
            var content = new MultipartFormDataContent();
            values.ForEach(v => content.Add(new StringContent(v.Value), v.Key));
            foreach (var uri in uris ?? new Java.Lang.Object[0])
            {
                string path = new System.Uri(uri.ToString()).LocalPath;
                content.Add(new ByteArrayContent(File.ReadAllBytes(path)), name, System.IO.Path.GetFileName(path));
            }
            Navigate(action, HttpMethod.Post, content.ReadAsByteArrayAsync().Result, true, content.Headers.ContentType.ToString());
        }

        static string Attribute(string tag, string name)
        {
            var m = Regex.Match(tag, @"(?<![\w-])" + name + @"\s*=\s*(?:""([^""]*)""|'([^']*)'|([^\s>]+))", RegexOptions.IgnoreCase);
            return m.Success ? WebUtility.HtmlDecode(m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Success ? m.Groups[2].Value : m.Groups[3].Value) : null;
        }

        string Absolute(string href) => Regex.IsMatch(href, @"^[a-zA-Z][\w+.-]*:") || Url == null ? href : new System.Uri(new System.Uri(Url), href).AbsoluteUri;

        void Navigate(string url, HttpMethod method, byte[] body, bool push, string type = "application/x-www-form-urlencoded")
        {
            int id = Interlocked.Increment(ref navigation);
            Task.Run(() => Load(id, url, method, body, type, push));
        }

        bool Current(int id) => Volatile.Read(ref navigation) == id;

        // Off the UI thread as Android does: intercept, fetch, follow redirects through the client; then the page on the UI thread.
        async Task Load(int id, string url, HttpMethod method, byte[] body, string type, bool push)
        {
            var request = new Request(url, method.Method);
            try
            {
                while (true)
                {
                    request = new Request(url, method.Method);
                    var intercepted = client.ShouldInterceptRequest(this, request);
                    if (!Current(id))
                    {
                        return;
                    }
                    if (intercepted?.Data != null || url == "about:blank")
                    {
                        string text = intercepted?.Data == null ? "" : await new StreamReader(intercepted.Data).ReadToEndAsync();
                        await OnUi(() => Show(id, url, text, push));
                        return;
                    }
                    if (request.Url.Scheme != "http" && request.Url.Scheme != "https")
                    {
                        throw new NotSupportedException("net::ERR_UNKNOWN_URL_SCHEME");
                    }
                    if (!Phone.Online)
                    {
                        throw new HttpRequestException("net::ERR_INTERNET_DISCONNECTED");
                    }
                    using var message = new HttpRequestMessage(method, url);
                    message.Headers.TryAddWithoutValidation("User-Agent", Settings.UserAgentString);
                    if (CookieManager.Instance.GetCookie(url) is string cookie)
                    {
                        message.Headers.TryAddWithoutValidation("Cookie", cookie);
                    }
                    if (body != null)
                    {
                        message.Content = new ByteArrayContent(body);
                        message.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(type);
                    }
                    using var response = await Http.SendAsync(message);
                    if (response.Headers.TryGetValues("Set-Cookie", out var setCookies))
                    {
                        foreach (string setCookie in setCookies)
                        {
                            CookieManager.Instance.SetCookie(url, setCookie);
                        }
                    }
                    int status = (int)response.StatusCode;
                    if (status >= 300 && status < 400 && response.Headers.Location != null)
                    {
                        string next = new System.Uri(new System.Uri(url), response.Headers.Location).AbsoluteUri;
                        if (!await OnUi(() => Current(id) && !client.ShouldOverrideUrlLoading(this, new Request(next, "GET"))))
                        {
                            return;
                        }
                        if (status != 307 && status != 308)
                        {
                            (method, body) = (HttpMethod.Get, null);
                        }
                        url = next;
                        continue;
                    }
                    var disposition = response.Content.Headers.ContentDisposition;
                    // Only an attachment disposition reaches the listener in this stub, and any
                    // other response is read as text and shown as the page; Android also hands the
                    // listener responses of a type the WebView cannot display, attachment or not.
                    if (disposition?.DispositionType == "attachment" && downloads != null)
                    {
                        string mime = response.Content.Headers.ContentType?.MediaType;
                        long length = response.Content.Headers.ContentLength ?? -1;
                        await OnUi(() => { downloads.OnDownloadStart(url, Settings.UserAgentString, disposition.ToString(), mime, length); return true; });
                        return;
                    }
                    string html = await response.Content.ReadAsStringAsync();
                    await OnUi(() => Show(id, url, html, push));
                    return;
                }
            }
            catch (HttpRequestException e) when (e.InnerException is AuthenticationException)
            {
                // Android's default answer to a certificate it does not trust: cancel the load.
                Phone.Print("device: web certificate not trusted " + url);
            }
            catch (Exception e)
            {
                // Every HttpRequestException, a failed name lookup included, is reported as
                // Connect in this stub, while Android reports a host name that does not resolve as
                // HostLookup.
                var error = e is NotSupportedException ? new WebResourceError(ClientError.UnsupportedScheme, e.Message)
                    : e is TaskCanceledException ? new WebResourceError(ClientError.Timeout, "net::ERR_TIMED_OUT")
                    : e is HttpRequestException ? new WebResourceError(ClientError.Connect, e.Message)
                    : new WebResourceError(ClientError.Unknown, e.Message);
                await OnUi(() =>
                {
                    if (Current(id))
                    {
                        Url = url;
                        client.OnPageStarted(this, url, null);
                        client.OnReceivedError(this, request, error);
                        chrome.OnProgressChanged(this, 100);
                        client.OnPageFinished(this, url);
                    }
                    return true;
                });
            }
        }

        bool Show(int id, string url, string html, bool push)
        {
            if (!Current(id))
            {
                return false;
            }
            Url = url;
            Html = html;
            var title = Regex.Match(html, @"<title[^>]*>(.*?)</title>", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            Title = title.Success ? WebUtility.HtmlDecode(title.Groups[1].Value).Trim() : url;
            if (push && (current < 0 || history[current] != url))
            {
                history.RemoveRange(current + 1, history.Count - current - 1);
                history.Add(url);
                current = history.Count - 1;
            }
            else if (!push && current >= 0)
            {
                history[current] = url;
            }
            chrome.OnProgressChanged(this, 10);
            client.OnPageStarted(this, url, null);
            if (Current(id))
            {
                chrome.OnProgressChanged(this, 100);
                client.OnPageFinished(this, url);
            }
            if (Current(id) && html.Contains("navigator.geolocation"))
            {
                // The page's script asks where the device is; it puts the answer (nothing when
                // denied) in its form's "location" field and submits the form.
                chrome.OnGeolocationPermissionsShowPrompt(new System.Uri(url).GetLeftPart(UriPartial.Authority) + "/",
                    new Answer(allowed => { if (Current(id)) SubmitForm("location=" + ((bool)allowed ? Phone.Location : "")); }));
            }
            return true;
        }

        // Runs on the UI thread; a failure there is the app's and is reported by the looper.
        static Task<bool> OnUi(Func<bool> work)
        {
            var done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            Looper.MainLooper.Post(() =>
            {
                try
                {
                    done.SetResult(work());
                }
                catch
                {
                    done.TrySetResult(false);
                    throw;
                }
            });
            return done.Task;
        }
    }
}
