/*
 * Signs a user out of the app and of the employer's web sign-in in a WebView. SignOutUser first
 * requests the user profile with the still-stored login, then clears cookies, settings and timers
 * through ClearSettings. It then picks one of three paths: the single sign-out logout URL, an
 * immediate branded sign-in load when no token came back, or a tokenized SSO logout followed two
 * seconds later by the logout URL. That last URL returns to sign-in.
 */
using System;
using System.Threading.Tasks;
using Android.Webkit;
using Landedor.ApiClient;
using Landedor.ApiClient.Analytics;
using Landedor.ApiClient.Model;
using TellaLor.Core;
using TellaLor.Core.Source.Helpers;
using TellaLor.UI.View;
using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;
using Plugin.CurrentActivity;
using Category = Landedor.ApiClient.Analytics.LogEnums.Category;

namespace TellaLor.Droid.Helpers
{
    public class SignOutHelper : ISignOutHelper
    {
        /// <summary>
        /// The AppSettings instance that supplies the employer base URL, API config and locale, and
        /// whose user settings are cleared.
        /// </summary>
        private AppSettings context;

        IApiClient apiClient { get; set; }

        ILoggerManager logger { get; set; }

        TellaLor.Core.IUserAuthInfo userAuthInfo { get; set; }

        public SignOutHelper(AppSettings context, IApiClient apiClient, ILoggerManager logger, TellaLor.Core.IUserAuthInfo userAuthInfo)
        {
            this.context = context;
            this.apiClient = apiClient;
            this.logger = logger;
            this.userAuthInfo = userAuthInfo;
        }

        public async void SignOutUser(WebView view)
        {
            logger?.TrackEvent(Category.Log.ToString(), "SignOutUser");

            // Requested with the stored login, so a single sign-on session returns its token.
            var userProfileResponse = await apiClient.GetUserProfileAsync();
            ClearSettings();
            // A null SingleSignOutEnabled counts as disabled.
            bool singleSignoutEnabled = userAuthInfo.SingleSignOutEnabled ?? false;
            var signInUrl = context.EmployerBaseUrl + context.ApiConfig.BrandedLoginUrl;

            if (singleSignoutEnabled)
            {
                view.StopLoading();
                view.LoadUrl(context.EmployerBaseUrl + context.ApiConfig.LogOutUrl);
            }
            else if (userProfileResponse == null || userProfileResponse.token == null)
            {
                // Sign out user right away
                view.StopLoading();
                view.LoadUrl(signInUrl);
            }
            else
            {
                // logout from tokenized SSO on the employer's site. this might take some time.
                var ssoUrl = $"{context.EmployerBaseUrl}sso.aspx?token={ userProfileResponse?.token}&returnUrl={context.EmployerBaseUrl}".Replace(" ", "%20");
                ssoUrl = ssoUrl.BuildCompleteUrlString(context.CurrentLocale);
                view.LoadUrl(ssoUrl);
                // The fixed two-second wait gives the SSO page time to load before it is replaced.
                await Task.Delay(2000);

                // log out and redirect to signInUrl
                var returnedUrl = $"{context.EmployerBaseUrl}{context.ApiConfig.LogOutUrl}?returningTo={signInUrl}";
                returnedUrl = returnedUrl.BuildCompleteUrlString(context.CurrentLocale);
                // After the await, the continuation may not be on the UI thread, so the second
                // load is posted to the main thread.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(delegate
                {
                    view.StopLoading();
                    view.LoadUrl(returnedUrl);
                });
            }
        }

        /// <summary>
        /// Clears cookies, user settings and all timers, in that order.
        /// </summary>
        public void ClearSettings()
        {
            CookieHelper.ClearCookies();
            context.ClearUserSettings();
            TimedEventsHelper.RemoveAllTimers();
        }
    }
}
