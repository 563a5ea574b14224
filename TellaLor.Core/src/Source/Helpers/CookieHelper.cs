/*
 * Static helpers for the CS login cookie. They parse a named value out of raw cookie text, fetch
 * the cookie from the API and store its value on the user auth info, and start a periodic refresh
 * timer. Dependencies are resolved lazily from the app's Autofac container on first use and cached
 * in static fields, so the container must be configured before any helper touches them.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Autofac;
using Landedor.ApiClient;
using Landedor.ApiClient.Analytics;
using Newtonsoft.Json.Linq;

namespace TellaLor.Core.Source.Helpers
{
    public class CookieHelper
    {
        static IApiClient _apiClient;
        static IApiClient apiClient { get => _apiClient ?? (_apiClient = AppSettings.Instance.IoCContainer.Resolve<IApiClient>()); }

        static ILoggerManager _logger;
        static ILoggerManager logger { get => _logger ?? (_logger = AppSettings.Instance.IoCContainer.Resolve<ILoggerManager>()); }

        static IUserAuthInfo _userAuthInfo;
        static IUserAuthInfo userAuthInfo { get => _userAuthInfo ?? (_userAuthInfo = AppSettings.Instance.IoCContainer.Resolve<IUserAuthInfo>()); }

        public static string GetCookieValueByName(string cookieContent, string cookieName)
        {
            if (string.IsNullOrWhiteSpace(cookieContent))
            {
                return null;
            }

            string cookieValue = null;

            // Splitting on both ';' and '=' makes names and values alternate: "a=1; sid=xyz" gives
            // "a", "1", " sid", "xyz". The parts are not trimmed, so a name that follows "; "
            // keeps its leading space.
            string[] cookieComponents = cookieContent.Split(new char[] { ';', '=' });

            for (int index = 0; index < cookieComponents.Length; index++)
            {
                // Matching ignores case, and later matches overwrite earlier ones, so the last
                // occurrence of the name wins.
                if (string.Equals(cookieComponents[index], cookieName, StringComparison.OrdinalIgnoreCase))
                {
                    cookieValue = cookieComponents[index + 1];
                }
            }

            return cookieValue;
        }

        /// <summary>
        /// The timer starts only when an auth token is present. Because it is named after the
        /// cookie name, a second call finds that name in use and adds nothing.
        /// </summary>
        public static void SetUpCSLoginHeartbeat()
        {
            if (!string.IsNullOrWhiteSpace(AppSettings.Instance.AuthToken))
            {
                var cookieHandler = AppSettings.Instance.IoCContainer.Resolve<ICSLoginCookieHandler>();

                TimedEventsHelper.AddTimer(Constants.CSLoginCookieName,
                                            onTick: (x) =>
                                            {
                                                // The refresh task is started on each tick but not
                                                // awaited, so its bool result is not observed.
                                                cookieHandler.RefreshWebviewLoginCookie();
                                            },
                                            tickDurationMilliseconds: Constants.CSLoginTickInMilliseconds);
            }
        }

        /// <summary>
        /// Returns null when the API returns no cookie text. Otherwise it returns the parsed value,
        /// which is also stored on the user auth info, even when parsing found nothing.
        /// </summary>
        public static async Task<string> FetchCSLoginCookieValue()
        {
            var cookieContent = await apiClient.GetCSLoginCookie();
            if (string.IsNullOrWhiteSpace(cookieContent))
            {
                logger.TrackEvent(LogEnums.Category.Api.ToString(), "GetCSLoginCookie returned null or empty cookieContent");
                return null;
            }

            var cookieValue = GetCookieValueByName(cookieContent, Constants.CSLoginCookieName);
            userAuthInfo.CSLoginCookieValue = cookieValue;
            return cookieValue;
        }
    }
}
