using System;
using System.Collections.Generic;
using Android.Content.PM;
using Android.Net;
using Android.Webkit;
using Landedor.ApiClient;
using static Landedor.ApiClient.Analytics.LogEnums;
using TellaLor.Core;
using Plugin.CurrentActivity;
using Splat;
using Xamarin.Forms;
using System.Linq;

namespace TellaLor.Droid
{
    /// These overrides could be avoided by using an AppLink App URL.  Instead of
    /// changing the behaviour here, the behaviour of all links with any app can be solved
    /// by adding the custom schema to the destination app in its manifest.  See documentation at
    /// https://developer.android.com/training/app-links/ and 
    /// https://developer.android.com/guide/topics/manifest/intent-filter-element.html#data
    /// and the way LandedorInfo is configured.
    ///
    /// Other options here - the website could handle both the secured gateway and the 
    /// nonsecured web urls in a way that always gives the desired results.
    /// 
    /// But, this is done because we didn't want to publish a new URL to the Fitbit application
    /// and were required to use the existing one.
    public class AndroidRouter : Router
    {
        private ApiConfig ApiConfig;

        public AndroidRouter(ILogger log, ILoggerManager loggerManager, ApiConfig apiConfig) : base(log, loggerManager)
        {
            ApiConfig = apiConfig;
        }

        /// <summary>
        /// Returns true when the link has been handled natively, so the web view must not load it.
        /// Returns false to let the web view or Core load it.
        /// </summary>
        public override bool Open(string path, object data)
        {
            try
            {
                var view = data as Android.Webkit.WebView;

                // On Droid this will try to handle all file-type requests, which was blocking loading of
                // fonts from the Web Server.  Passes back to Core to continue loading the resource.
                if (view != null && UrlUtilities.IsFileRequest(path))
                    return false;

                // Native routing happens only when the base router accepts the path. The Uri
                // parsing below can throw UriFormatException, which is reported and gives false.
                if (base.Open(path, data))
                {
                    System.Uri u = new System.Uri(path);
                    // This intent is only used to read the scheme, except in the landedor case,
                    // where it is replaced.
                    var intent = Android.Content.Intent.ParseUri(path, Android.Content.IntentUriType.None);

                    switch (u.Scheme)
                    {
                        case Core.Constants.AppUrlScheme:
                            DeepLink deepLink = new DeepLink(u);
                            // A deep link resolves to an empty path unless its location is Home or
                            // Web or it names a challenge. With an empty path nothing is started,
                            // but the link still counts as handled.
                            path = string.Empty;
                            if (deepLink != null)
                            {
                                if (deepLink.Location == DeepLink.Locations.Home || deepLink.Location == DeepLink.Locations.Web || deepLink.ChallengeId > 0)
                                {
                                    path = AppSettings.Instance.EmployerBaseUrl + ApiConfig.HomeUrl;
                                }

                                // Add challenge ID if present
                                if (deepLink.ChallengeId > 0)
                                {
                                    // The challenge id is appended as a path segment. For example,
                                    // a base of ".../home" with challenge 42 gives
                                    // ".../home/cid=42".
                                    path = $"{path}/cid={deepLink.ChallengeId.ToString()}";
                                }

                                if (!string.IsNullOrWhiteSpace(path))
                                {
                                    var context = CrossCurrentActivity.Current.Activity;
                                    intent = new Android.Content.Intent(context, typeof(MainActivity));
                                    // ClearTop brings an existing MainActivity forward with the
                                    // new URL, rather than stacking a second copy on top.
                                    intent.AddFlags(Android.Content.ActivityFlags.ClearTop);
                                    var bundle = new Android.OS.Bundle();
                                    bundle.PutString(WebViewControl.Extras.Url, path);
                                    intent.PutExtras(bundle);
                                    context.StartActivity(intent);
                                }
                            }

                            return true;

                        // Require emails to be opened with mail client or native app
                        case "mailto":
                            string[] components = u.AbsoluteUri.Split(':');
                            string emailAddress = (components.Length > 1) ? components[1].Trim() : null;

                            // Signed-in users get the signed-in support mail, while users who are
                            // not signed in get the group code variant.
                            var option = !string.IsNullOrWhiteSpace(AppSettings.Instance.UserName) ?
                                SupportEmailOptions.SignedIn : SupportEmailOptions.GroupCode;
                            Helpers.EmailBuilder.GoToEmailClient(option, emailAddress);
                            return true;
						case "intent":
                            HandleIntentScheme(Android.Net.Uri.Parse(path));
                            return true;

                        default:
                            if (intent.Scheme == "http" || intent.Scheme == "https")
                            {
                                // Web links are left for the web view to load unless the login or
                                // logout URL had to be rewritten.
                                return OverrideLoginAndLogoutUrls(view, Android.Net.Uri.Parse(path));
                            }
                            else
                            {
                                Logger.TrackEvent(nameof(Category.UrlRouting), $"Unhandled Schema - {intent.Scheme}");
                                // Any other scheme is treated as handled even when no app opens
                                // it, so the web view never tries to load it.
                                if (!intent.Scheme.ToLower().Contains("http"))
                                {
                                    try
                                    {
                                        if (ShouldOpenUri(u))
                                        {
                                            Device.OpenUri(u);
                                        }
                                    }
                                    catch 
                                    {
                                        Logger.TrackEvent(nameof(Category.UrlRouting), $"Not App installed Schema - {intent.Scheme}");    
                                    }
                                }
                                return true;
                            }
                    }
                }
            }
            catch (UriFormatException exception)
            {
                Logger.Report(exception, null, Severity.Warning);
            }
            return false;
        }

        /// <summary>
        /// Returns true when the query has no usable "id" or the id names an installed package.
        /// When the package is missing it opens the URI itself and returns false.
        /// </summary>
        private bool ShouldOpenUri(System.Uri uri)
        {
            try
            {
                string id = string.Empty;
                try
                {
                    var parameters = System.Web.HttpUtility.ParseQueryString(uri.Query);
                    id = parameters.Get("id");
                    if (string.IsNullOrEmpty(id))
                        return true;
                }
                catch
                {
                    Logger.TrackEvent(nameof(Category.UrlRouting), "Can not get ID from URI query - " + uri.Query);
                    return true;
                }
                
                var manager = Android.App.Application.Context.PackageManager;
                // NameNotFoundException means no package with that id is installed.
                manager.GetPackageInfo(id, 0);
                return true;
            }
            catch (PackageManager.NameNotFoundException e)
            {
                try
                {
                    Device.OpenUri(uri);
                }
                catch
                {
                    Logger.TrackEvent(nameof(Category.UrlRouting), $"Not App installed - {e.Message}");
                }
            }
            return false;
        }

        /// <summary>
        /// Builds an intent from an "intent:" URI and limits what it can do before launching it.
        /// </summary>
        private void HandleIntentScheme(Android.Net.Uri uri)
        {
            var intent = Android.Content.Intent.ParseUri(uri.ToString(), Android.Content.IntentUriType.None);
            // The BROWSABLE category limits the match to activities that accept links opened from
            // a browser.
            intent.AddCategory(Android.Content.Intent.CategoryBrowsable);
            // Clearing the component and the selector stops the URI from naming an explicit target
            // activity.
            intent.SetComponent(null);
            intent.Selector = null;
            // URI permission grant flags are removed so that the target cannot be granted access
            // to this app's content.
            intent.SetFlags(intent.Flags & ~(Android.Content.ActivityFlags.GrantReadUriPermission
                | Android.Content.ActivityFlags.GrantWriteUriPermission
                | Android.Content.ActivityFlags.GrantPersistableUriPermission
                | Android.Content.ActivityFlags.GrantPrefixUriPermission));

            var manager = CrossCurrentActivity.Current.Activity.PackageManager;

            // MatchDefaultOnly mirrors what StartActivity accepts, so a non-null result means the
            // start will find a handler.
            var info = manager.ResolveActivity(intent, PackageInfoFlags.MatchDefaultOnly);
            if (info != null)
            {
                CrossCurrentActivity.Current.Activity.StartActivity(intent);
            }
            else
            {
                HandleNoAppForIntent(intent);
            }

        }

        private void HandleNoAppForIntent(Android.Content.Intent intent)
        {
            // Intent.Package may be null, in which case the store search runs with an empty query.
            var intentMarket = new Android.Content.Intent(Android.Content.Intent.ActionView, Android.Net.Uri.Parse($"market://search?q=" + intent.Package));
            CrossCurrentActivity.Current.Activity.StartActivity(intentMarket);

            // For more robust navigation if there is ever an app name in the intent, 
            // see https://stackoverflow.com/questions/10103702/open-intent-chooser-through-uri-parseintent/22783137#22783137
        }

        // Fitbit alters the URL for login.aspx and logoff.aspx so we cannot know when the login
        // request is occurring in cookies.  Since we override their intent filter to change them
        // from secured gateway endpoints to the web URLs, we need to add these parameters.
        // This duplicates some behaviour already happening iOS.
        private bool OverrideLoginAndLogoutUrls(Android.Webkit.WebView view, Android.Net.Uri uri)
        {
            bool overrideUrl = false;
            if (UrlUtilities.IsBrandedLoginUrl(uri.ToString()) || UrlUtilities.IsLogOutUrl(uri.ToString()))
            {

                /*
                 * Clear the user Id param from the URL, since it may have been set 
                 * by LandedorAppButton.
                 * If this value is not cleared then the starting
                 * session of auth only app logins have an incorrectly set param.
                 * This will lead to logouts with this param in the query string
                 * and subsequently open the out of app login URL after logging out.
                 */
                Dictionary<string, string> parameters = new Dictionary<string, string>
                {
                    { Core.Constants.UserIdParamKey, null },
                    { Core.Constants.WebViewParamKey, Core.Constants.WebViewParamValue }
                };

                var uriBuilder = uri.BuildUpon();
                foreach (var key in parameters.Keys)
                {
                    // Only a key with a value that differs from the one in the query is rewritten.
                    // Removing the key first and then adding it leaves exactly one occurrence,
                    // even if the key appeared more than once.
                    if (!string.IsNullOrWhiteSpace(parameters[key]) && uri.GetQueryParameter(key) != parameters[key])
                    {
                        // If duplicate parameters key are in the URL Query string set the 
                        // remove value and then add the correct parameter
                        var queries = Core.HttpUtility.ParseQueryString(uriBuilder.Build().Query);
                        queries.Remove(key);
                        queries.Add(key, parameters[key]);
                        uriBuilder = uriBuilder.ClearQuery().EncodedQuery(queries.ToString());
                        overrideUrl = true;
                    }
                    else if (parameters[key] == null && !string.IsNullOrEmpty(uri.GetQueryParameter(key)))
                    {
                        // If parameters value is supposed to be null then remove the value from a query
                        // string if present
                        var queries = Core.HttpUtility.ParseQueryString(uriBuilder.Build().Query);
                        queries.Remove(key);
                        uriBuilder = uriBuilder.ClearQuery().EncodedQuery(queries.ToString());
                        overrideUrl = true;
                    }
                }

                if (overrideUrl)
                {
                    // The altered URL is loaded in place of the one requested, and returning true
                    // then stops the original load.
                    LoadAlteredUrl(view, uriBuilder.Build());
                }
            }

            return overrideUrl;
        }

        private void LoadAlteredUrl(Android.Webkit.WebView view, Android.Net.Uri uri)
        {
            // WebView methods must be called on the UI thread, but this router may run on another
            // thread.
            CrossCurrentActivity.Current.Activity.RunOnUiThread(() =>
            {
                view.StopLoading();
                view.LoadUrl(uri.ToString());
            });
        }
    }
}
