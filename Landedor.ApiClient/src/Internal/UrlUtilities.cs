using System;
using Autofac;
using Landedor.ApiClient.Analytics;
using System.Collections.Generic;
namespace Landedor.ApiClient.Internal
{
    public class UrlUtilities
    {
        /// <summary>
        /// Resolved lazily because the static fields may load before ApiClient.Configure builds the
        /// container; the first use must come after configuration.
        /// </summary>
        private static Lazy<ApiConfig> apiConfig = new Lazy<ApiConfig>(() => ApiClient.IocContainer.Resolve<ApiConfig>());
        private static ApiConfig ApiConfig => apiConfig.Value;

        private static Lazy<ILoggerManager> logger = new Lazy<ILoggerManager>(() => ApiClient.IocContainer.Resolve<ILoggerManager>());
        private static ILoggerManager Logger => logger.Value;

        /// <summary>
        /// Extracts the host from the supplied URL and returns it as an https base URL.
        /// </summary>
        /// <param name="url">The URL from which to extract the base URL.</param>
        /// <returns>The base URL derived from the supplied URL.</returns>
        public static string GetBaseUrl(string url)
        {
            if (IsValidBaseUrl(url))
            {
                var uri = new Uri(url);
                return $"https://{uri.Host}/";
            }

            // Invalid input falls back to the configured web base url instead of throwing, after
            // logging the rejected value.
            Logger.TrackEvent(LogEnums.Category.Exception.ToString(), "Employer host URL is null, empty, about:blank or a malformed Uri", new Dictionary<string, string>{{"domain_name URL", url }});
            return ApiConfig.WebBaseUrl;
        }

        /// <summary>
        /// Determines whether or not the string supplied in the url parameter can produce a valid absolute Uri.
        /// </summary>
        /// <param name="url">The URL to test.</param>
        /// <returns>Returns true if the string is a valid absolute Uri; false otherwise.</returns>
        public static bool IsValidBaseUrl(string url)
        {
            Uri parsedUri = null;
            // TryCreate fails on null, so later checks never see a null url when isValid is true.
            bool isValid =  Uri.TryCreate(url, UriKind.Absolute, out parsedUri);
            return isValid &&
                   !String.IsNullOrWhiteSpace(url) &&                       // (2) Is null or empty.
                   parsedUri.IsAbsoluteUri &&                               // (3) Is an absolute Url
                   parsedUri.IsWellFormedOriginalString() &&                // (4) Not only was it parseable by us, but it is parseable by a .NET Uri construtor
                   Uri.IsWellFormedUriString(url, UriKind.Absolute) &&      // (5) Not only was it parseable by us and .NET, but it passed some other validation checks [such as no spaces, etc.]
                   !url.Equals("about:blank", StringComparison.OrdinalIgnoreCase);
        }
    }
}
