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
        /// </summary>
        public override string ParseAuthToken(string urlString)
        {
            return CookieHelper.GetCookieValueByName(urlString?.Replace("=AccessToken=", "="), Constants.LandedorAuthTokenCookieName);
        }

        public override string ParseCSLoginToken(string token)
        {
            return CookieHelper.GetCookieValueByName(token, Constants.CSLoginCookieName);
        }
    }
}
