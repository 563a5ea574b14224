using System;
using System.Linq;

namespace Landedor.ApiClient.Internal
{
	/// <summary>
    /// Custom implementation of HttpUtility -- needed to avoid major refactor of code, but to avoid dependencies on all types inside System.Web.dll 
    /// </summary>
    public sealed class HttpUtility
    {
        /// <summary>
        /// A query with no "=" counts as empty, so "?abc" yields no entries. A leading "?" from
        /// Uri.Query is stripped.
        /// </summary>
        public static HttpValueCollection ParseQueryString(string query)
        {
            if (query == null || !query.Contains("="))
            {
                query = "";
            }

            if (query.Length > 0 && query[0] == '?')
            {
                query = query.Substring(1);
            }

            return new HttpValueCollection(query, true);
        }
    }
}
