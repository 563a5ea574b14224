/*
 * Classifies and builds web view URLs against the employer host held in AppSettings. Most checks
 * first reduce a URL to scheme, host and path with BuildUriContainingJustHostAndPath. They then
 * compare its host with the employer base URL's host and its path with a fixed path constant. The
 * sign-in checks decide whether web view query parameters still need to be added, while the mail,
 * recaptcha and forgotten-password checks are plain string tests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autofac;
using Landedor.ApiClient;
using Landedor.ApiClient.Model;

namespace TellaLor.Core
{
    /// <summary>
    /// Static helpers that build employer site links and classify web view URLs; every absolute
    /// link is rooted at AppSettings.Instance.EmployerBaseUrl, so that value must be set
    /// before any call.
    /// </summary>
    public static class UrlUtilities
    {
        private static ILoggerManager _logger;
        /// <summary>
        /// Resolved from the IoC container on first use rather than at type initialization.
        /// </summary>
        private static ILoggerManager Logger => _logger ?? (_logger = AppSettings.Instance.IoCContainer.Resolve<ILoggerManager>());

        public static string GetLogoUrl(string appLogoUrl)
        {
            // Absolute URLs and null or empty input pass through unchanged; "/img/logo.png" loses
            // its slash and becomes the base URL plus "img/logo.png", so the base URL supplies the
            // separator.
            if (string.IsNullOrEmpty(appLogoUrl) || IsAbsoluteUrl(appLogoUrl))
            {
                return appLogoUrl;
            }

            appLogoUrl = RemoveStartingForwardSlash(appLogoUrl);
            return AppSettings.Instance.EmployerBaseUrl + appLogoUrl;
        }

        public static string RemoveStartingForwardSlash(string url)
        {
            if (!string.IsNullOrEmpty(url) && url.StartsWith("/", StringComparison.OrdinalIgnoreCase))
            {
                // TrimStart drops every leading slash, so "//a" becomes "a".
                return url.TrimStart('/');
            }
            return url;
        }

        public static string GetAvatarUrl(string username, UserAvatarSize avatarSize, bool team)
        {
            string avatarUrl = AppSettings.Instance.EmployerBaseUrl;
            if (team)
            {
                // Team names go into the path unescaped while user names pass through
                // Uri.EscapeDataString; the avatar size fills the second placeholder as its enum
                // name.
                avatarUrl += string.Format(AppSettings.Instance.ApiConfig.ApiPathTeamAvatar, username, avatarSize);
            }
            else
            {
                avatarUrl += string.Format(AppSettings.Instance.ApiConfig.ApiPathUserAvatar, Uri.EscapeDataString(username), avatarSize);
            }

            return avatarUrl;
        }

        public static bool IsAbsoluteUrl(string url)
        {
            var validUri = Uri.TryCreate(url, UriKind.Absolute, out Uri validatedUri);
            // A rooted path such as "/img/a.png", which some runtimes parse as an absolute file
            // URI, has no host and so counts as relative.
            return validUri && !string.IsNullOrWhiteSpace(validatedUri?.Host);
        }
        public static bool ShouldAddWebViewParametersToLandedorSignInRequest(this string url)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                return false;
            }

            // A scheme-less url like "host/path" makes the Uri constructor throw
            // UriFormatException.
            Uri validatedUri = BuildUriContainingJustHostAndPath(url);

            var validUriHost = validatedUri.Host;
            var validUriAbsolutePath = validatedUri.AbsolutePath;
            Uri employerBaseUri = new Uri(AppSettings.Instance.EmployerBaseUrl);

            // The host must equal the employer host exactly, unlike the suffix match used
            // elsewhere; the result stays true while either of the two web view parameters is
            // still missing.
            return !string.IsNullOrEmpty(validUriHost)
                && string.Equals(employerBaseUri.Host, validUriHost, StringComparison.CurrentCultureIgnoreCase)
                && !validUriAbsolutePath.StartsWith("/api", StringComparison.OrdinalIgnoreCase)
                && (!HttpUtility.ContainsQueryStringParam(url, Constants.WebViewParamKey) || !HttpUtility.ContainsQueryStringParam(url, Constants.WebViewEmployerKey));
        }

        public static bool ShouldAddWebViewParameterToSSOSignInRequest(string previousRequestUrl, string currentRequestUrl)
        {
            if (string.IsNullOrWhiteSpace(previousRequestUrl) || string.IsNullOrWhiteSpace(currentRequestUrl))
            {
                return false;
            }

            // Any url containing "adfs/ls" anywhere is excluded before parsing.
            if (currentRequestUrl.Contains("adfs/ls"))
            {
                return false; // microsoft sso url
            }

            Uri previousRequestUri = BuildUriContainingJustHostAndPath(previousRequestUrl);
            Uri currentRequestUri = BuildUriContainingJustHostAndPath(currentRequestUrl);

            // Unlike the employer-host check, only WebViewParamKey is tested, and the request must
            // either have just left the employer domain or be the welcome page.
            return !string.IsNullOrEmpty(currentRequestUri.Host)
                && !currentRequestUri.AbsolutePath.StartsWith("/api", StringComparison.OrdinalIgnoreCase)
                && !HttpUtility.ContainsQueryStringParam(currentRequestUrl, Constants.WebViewParamKey)
                && (DidNavigateAwayFromLandedorDomain(previousRequestUri, currentRequestUri) || IsWelcomeUrl(currentRequestUrl));
        }

        public static bool DidNavigateAwayFromLandedorDomain(Uri previousRequestUri, Uri currentRequestUri)
        {
            if (previousRequestUri == null || currentRequestUri == null)
            {
                return false;
            }

            // Hosts are compared by suffix, so with base host "acme.example.com" a move from
            // "sso.acme.example.com" to "idp.example.org" returns true.
            var employerBaseUri = new Uri(AppSettings.Instance.EmployerBaseUrl);

            // check request.Uri host is different than base landedor host (to account for SAML, where we temporarily have a while list request)
            // (request url is different and additional check isn't necessary to send parameter on white listed requests as those are partial URLs and redirect from those will always include landedor domain. Our whitelisted urls are those that don't come from a full URL or fully-qualified domain. In theory, they would come from Landedor URLs.
            return previousRequestUri.Host.EndsWith(employerBaseUri.Host, StringComparison.OrdinalIgnoreCase)
                                        && !currentRequestUri.Host.EndsWith(employerBaseUri.Host, StringComparison.OrdinalIgnoreCase);
        }

        public static Uri BuildUriContainingJustHostAndPath(string url)
        {
            // Everything from the first "?" on is dropped, taking any fragment after it too; a
            // null url becomes "", which the Uri constructor rejects.
            return new Uri(url?.Split('?')?.First() ?? string.Empty);
        }

        public static bool ShouldUseSSOBaseUrl
        {
            get
            {
                // True only for an SSO employer before sign-in.
                return AppSettings.Instance.IsSSO && !AppSettings.Instance.IsLoggedIn;
            }
        }

        public static string GetBrandedLoginUrl()
        {
            // The login and logout links get web view parameters, while the rewards, devices and
            // support links are returned without them.
            return string.Format("{0}{1}", AppSettings.Instance.EmployerBaseUrl, Constants.BrandedLoginPath).AddWebviewParamsToUrl(false);
        }

        public static string GetLogOutUrl()
        {
            return string.Format("{0}{1}", AppSettings.Instance.EmployerBaseUrl, AppSettings.Instance.ApiConfig.LogOutUrl).AddWebviewParamsToUrl(false);
        }

        public static string GetRewardsUrl()
        {
            return string.Format("{0}{1}", AppSettings.Instance.EmployerBaseUrl, AppSettings.Instance.ApiConfig.RewardsUrl);
        }

        public static string GetDevicesUrl()
        {
            return string.Format("{0}{1}", AppSettings.Instance.EmployerBaseUrl, AppSettings.Instance.ApiConfig.DevicesUrl);
        }

        public static string GetSupportUrl()
        {
            return string.Format("{0}{1}", AppSettings.Instance.EmployerBaseUrl, AppSettings.Instance.ApiConfig.SupportUrl);
        }

        public static bool IsAnyLoginUrl(this string url)
        {
            return IsLandedorUriAndHasPath(url, "/" + Constants.LoginPath) || IsLandedorUriAndHasPath(url, "/" + Constants.BrandedLoginPath);
        }

        public static bool IsBrandedLoginUrl(this string url)
        {
            return IsLandedorUriAndHasPath(url, "/" + Constants.BrandedLoginPath);
        }

        public static bool IsLogOutUrl(this string url)
        {
            // AbsolutePath always starts with "/", so LogoutPath, MaintenancePath and WelcomePath
            // match only if those constants carry their own slash; the login and home constants
            // get one prepended.
            return IsLandedorUriAndHasPath(url, Constants.LogoutPath);
        }

        public static bool IsMaintenanceUrl(string url)
        {
            return IsLandedorUriAndHasPath(url, Constants.MaintenancePath);
        }

        public static bool IsWelcomeUrl(this string url)
        {
            return IsLandedorUriAndHasPath(url, Constants.WelcomePath);
        }

        public static bool IsHomePage(string url)
        {
            return IsLandedorUriAndHasPath(url, "/" + Constants.HomePage);
        }

        public static bool IsForgottenPasswordPage(string url)
        {
            // Matches the segment anywhere in the string, on any host, case-insensitively; a null
            // url throws.
            return url.Contains("/" + Constants.ForgottenPasswordPage, StringComparison.InvariantCultureIgnoreCase);
        }

        private static bool IsLandedorUriAndHasPath(string url, string path)
        {
            if (string.IsNullOrWhiteSpace(url) || string.IsNullOrWhiteSpace(path))
            {
                return false;
            }

            Uri validatedUri = BuildUriContainingJustHostAndPath(url);
            Uri landedorBaseUri = new Uri(AppSettings.Instance.EmployerBaseUrl);

            return validatedUri.Host.EndsWith(landedorBaseUri.Host, StringComparison.OrdinalIgnoreCase)
                && validatedUri.AbsolutePath.Equals(path, StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsFileRequest(string url)
        {
            var fileExtentions = new List<string>() { ".css", ".js", ".json", ".png", ".jpg", ".jpeg", ".svg" };
            Uri validatedUri = BuildUriContainingJustHostAndPath(url);

            // EndsWith here is case-sensitive and sees the path after the query is cut, so
            // "app.js?v=3" counts but "LOGO.PNG" does not.
            return fileExtentions.Any(validatedUri.AbsolutePath.EndsWith);
        }

        public static bool ShouldIgnoreToLoadUrl(string url)
        {
            // Blank input, the same-tab home link, or text that is not a well-formed relative or
            // absolute URI is skipped.
            return string.IsNullOrWhiteSpace(url)
                   || url.Trim().EndsWith("home?sametab=true", StringComparison.CurrentCultureIgnoreCase)
                   || !Uri.IsWellFormedUriString(url, System.UriKind.RelativeOrAbsolute);
        }

        public static bool ShouldIgnoreToLoadPage(string url)
        {
            // A null url throws; both prefixes are compared case-insensitively under the current
            // culture.
            return url.StartsWith("https://www.google.com", StringComparison.CurrentCultureIgnoreCase)
                || url.StartsWith(Constants.BlankURL, StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// Only root-relative urls are rewritten, so "/a/b" becomes the base URL plus "a/b";
        /// anything else is returned as is, and a null url throws.
        /// </summary>
        public static string EnsureUrlHasHost(string url)
        {
            // If we are given root url then prepend the landedor base url
            return url.StartsWith("/", StringComparison.OrdinalIgnoreCase)
                ? AppSettings.Instance.EmployerBaseUrl + RemoveStartingForwardSlash(url)
                : url;
        }

        public static bool IsMailtoUrl(string url)
        {
            return url.Trim().StartsWith("mailto:", StringComparison.CurrentCultureIgnoreCase);
        }

        public static bool ContainsSendMailAction(string url)
        {
            return url.Trim().Contains("send-mail:", StringComparison.CurrentCultureIgnoreCase);
        }

        public static bool IsLinkToSendMail(string url)
        {
            // "send-mail:" may appear anywhere in the url, while "mailto:" must lead it after
            // trimming.
            return ContainsSendMailAction(url) || IsMailtoUrl(url);
        }

        public static bool IsGoogleRecaptchaUrl(string url)
        {
            // Ordinal, case-sensitive substring test.
            return url.Contains("https://www.google.com/recaptcha");
        }
    }
}
