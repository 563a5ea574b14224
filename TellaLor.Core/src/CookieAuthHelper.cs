using TellaLor.Core.Source.Helpers;

namespace TellaLor.Core
{
    /// <summary>
    /// Sign-in through the web page: the auth token and the CS login value come from its cookies.
    /// </summary>
    public class CookieAuthHelper : AuthHelper
    {
        public CookieAuthHelper(string employerName)
        {
            EmployerName = employerName;
        }

        public override string EmployerName { get; set; }

        public override AuthType Type => AuthType.Cookie;

        public override string UrlForAuth => UrlUtilities.GetBrandedLoginUrl();

        /// <summary>
        /// The cookie holds the token itself or, as the app writes it back, "AccessToken=token".
        /// Cookies come as the web view lists them, after "; ", so the space is dropped first.
        /// </summary>
        public override string ParseAuthToken(string urlString)
        {
            return CookieHelper.GetCookieValueByName(urlString?.Trim().Replace("=AccessToken=", "="), Constants.LandedorAuthTokenCookieName);
        }

        public override string ParseCSLoginToken(string token)
        {
            return CookieHelper.GetCookieValueByName(token?.Trim(), Constants.CSLoginCookieName);
        }
    }
}
