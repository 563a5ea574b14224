/*
 * Clears the web view's cookies while keeping one named sign-in cookie. It reads the cookie string
 * for each of two configured base URLs and looks for that cookie. It wipes the whole store and
 * writes back only the first match found.
 */
using Android.Webkit;
using TellaLor.Core;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TellaLor.Droid.Helpers
{
    public class CookieHelper
    {
        public static IEnumerable<string> GetCookies(string url)
        {
            // Returns an empty array when either the manager or the cookie string is null.
            // Splitting "a=1; b=2" gives "a=1" and " b=2", so entries after the first keep a
            // leading space.
            return CookieManager.Instance?.GetCookie(url)?.Split(';') ?? new string[] { };
        }

        /// <summary>
        /// Clear all the cookies. Reinstates LandedorEmailSignInEnabled cookie if present.
        /// </summary>
        public static void ClearCookies()
        {
            var urls = new List<string>() {
                    AppSettings.Instance.EmployerBaseUrl,
                    AppSettings.Instance.ApiConfig.WebBaseUrl
                };

            foreach (var url in urls)
            {
                // TrimStart removes the space that the split leaves, so the name also matches when
                // the cookie is not first in the string.
                var cookieString = GetCookies(url)?.FirstOrDefault(c => c.TrimStart(' ').StartsWith("LandedorEmailSignInEnabled", StringComparison.OrdinalIgnoreCase));
                if (!string.IsNullOrWhiteSpace(cookieString))
                {
                    // All cookies for every URL are removed first, and then only this one is
                    // restored with "; secure" appended. The method returns here, so the first URL
                    // that holds the cookie is the only one that gets it back.
                    CookieManager.Instance?.RemoveAllCookie();
                    CookieManager.Instance.SetCookie(url, cookieString + "; secure");
                    return;
                }
            }
            CookieManager.Instance?.RemoveAllCookie();
        }
    }
}
