/*
 * Parses, queries and extends the query strings of URL strings, using HttpValueCollection for
 * parsing and serialization. Adding a parameter parses the URL's existing query, drops repeated
 * keys, adds or replaces the parameter and appends the re-encoded query after
 * Constants.UrlDelimiter. The webview helper chains this for its fixed parameter and an optional
 * employer one. Lookups split on that delimiter and parse the second part.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Landedor.ApiClient.Internal;
using System.Net;

namespace TellaLor.Core
{
    public static class HttpUtility
    {
        public static HttpValueCollection ParseQueryString(string query)
        {
            // Text without any '=' yields an empty collection, so a query like a&b has no entries.
            if (query == null || !query.Contains("="))
            {
                query = "";
            }

            // Strips the '?' that Uri.Query keeps at the front.
            if (query.Length > 0 && query[0] == '?')
            {
                query = query.Substring(1);
            }

            return new HttpValueCollection(query, true);
        }

        public static string AddParamToUrl(this string requestUrl, string key, string value, bool replaceIfExists = false)
        {
            // Throws UriFormatException on a relative or malformed URL.
            var uri = new Uri(requestUrl);
            var paramCollection = new HttpValueCollection();

            if (!string.IsNullOrWhiteSpace(uri.Query))
            {
                paramCollection = ParseQueryString(uri.Query);

                // Cuts the query text out of the URL so it can be rebuilt; Replace removes every
                // occurrence of that text.
                requestUrl = requestUrl.Replace(uri.Query, string.Empty);
            }

            // Deduplication compares keys case-sensitively, while the ContainsKey check below
            // ignores case.
            paramCollection = RemoveDuplicateHttpValues(paramCollection);

            if (!paramCollection.ContainsKey(key))
            {
                paramCollection.Add(key, value);
            }
            else if (replaceIfExists && paramCollection.ContainsKey(key))
            {
                paramCollection[key] = value;
            }

            // The delimiter and query are appended even when an existing key was kept, so the
            // result is always rebuilt; for a query a=1&a=2, adding b=3 gives the bare URL plus
            // the delimiter plus a=1&b=3.
            return requestUrl + Constants.UrlDelimiter + paramCollection;
        }

        public static HttpValueCollection RemoveDuplicateHttpValues(HttpValueCollection collection)
        {
            // A null collection gives an empty result; GroupBy keeps groups in first-seen order,
            // so the first value of each key wins and keys keep their order. The input collection
            // is not modified.
            var list = (collection?.GroupBy(x => x.Key)?.Select(x => x.FirstOrDefault()) ?? new List<HttpValue>());

            collection = new HttpValueCollection();

            foreach (HttpValue httpValue in list)
            {
                collection.Add(httpValue.Key, httpValue.Value);
            }

            return collection;
        }

        /// <summary>
        /// The URL with the app's locale, so the page answers in the user's language.
        /// </summary>
        public static string BuildCompleteUrlString(this string requestUrl, string locale)
        {
            return AddParamToUrl(requestUrl, "culture", locale, true);
        }

        public static string AddWebviewParamsToUrl(this string requestUrl, bool replaceIfExists = false)
        {
            requestUrl = AddParamToUrl(requestUrl, Constants.WebViewParamKey, Constants.WebViewParamValue, replaceIfExists);

            // The employer parameter is added only when the setting holds non-whitespace text.
            if (!string.IsNullOrWhiteSpace(AppSettings.Instance.EmployerOrganization))
            {
                requestUrl = AddParamToUrl(requestUrl, Constants.WebViewEmployerKey, AppSettings.Instance.EmployerOrganization, replaceIfExists);
            }

            return requestUrl;
        }

        public static bool ContainsQueryStringParam(string requestUrl, string key)
        {
            // Only the part between the first and second delimiter is parsed; anything after a
            // further delimiter is ignored.
            string[] requestUrlParts = requestUrl.Split(Constants.UrlDelimiter);

            if (requestUrlParts.Length <= 1)
            {
                return false;
            }

            HttpValueCollection paramCollection = ParseQueryString(requestUrlParts[1]);

            return paramCollection.ContainsKey(key);
        }

        public static string GetQueryStringValue(string requestUrl, string key)
        {
            string[] requestUrlParts = requestUrl.Split(Constants.UrlDelimiter);

            if (requestUrlParts.Length <= 1)
            {
                return null;
            }

            HttpValueCollection paramCollection = ParseQueryString(requestUrlParts[1]);

            // Throws InvalidOperationException when the URL has a query part but not this key;
            // null is returned only when there is no delimiter at all.
            return paramCollection[key];
        }

    }
}
