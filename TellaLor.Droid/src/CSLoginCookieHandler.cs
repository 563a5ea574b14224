using System;
using System.Threading.Tasks;
using Android.Webkit;
using TellaLor.Core;
using TellaLor.Core.Source.Helpers;

namespace TellaLor.Droid
{
    public class CSLoginCookieHandler : ICSLoginCookieHandler
    {
        /// <summary>
        /// Returns true only when a cookie was fetched and the cookies read before writing lacked
        /// either expected value, so callers can reload the page; an empty or whitespace fetch
        /// returns false and writes nothing.
        /// </summary>
        public async Task<bool> RefreshWebviewLoginCookie()
        {
            var cookieString = await CookieHelper.FetchCSLoginCookieValue();
            if (!string.IsNullOrWhiteSpace(cookieString))
            {
                // Both cookies share one expiry in RFC 1123 form, for example "Expires=Tue, 01 Jan
                // 2030 00:30:00 GMT" for a 30-minute lifetime.
                var lifetime = $"Expires={DateTime.UtcNow.AddMinutes(Constants.CSLoginAndAuthLifeTimeInMinutes).ToString("R")}";
                var secure = "; secure";
                var CSloginValue = $"{Constants.CSLoginCookieName}={cookieString}; {lifetime}";
                var AuthTokenValue = $"{Constants.LandedorAuthTokenCookieName}=AccessToken={AppSettings.Instance.AuthToken}; {lifetime}";
                // Read before the writes below so the comparison sees the previous state, not the
                // values just set.
                var existingCookies = CookieManager.Instance.GetCookie(AppSettings.Instance.EmployerBaseUrl);

                CookieManager.Instance.SetCookie(AppSettings.Instance.EmployerBaseUrl, CSloginValue + secure);
                CookieManager.Instance.SetCookie(AppSettings.Instance.EmployerBaseUrl, AuthTokenValue + secure);

                //Refresh the cookies if they are not consistent with what we expect. Necessary to break a case where the cookie could be stale due to clock drift issues
                // The cookies read back hold names and values only, without their attributes.
                if (existingCookies == null || !existingCookies.Contains(CSloginValue.Split(';')[0]) || !existingCookies.Contains(AuthTokenValue.Split(';')[0]))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
