/*
 * Subscribes in its constructor to the API client's authentication and level-up events and to the
 * retry service's networking-error event. Networking errors are handed, on the main thread, to the
 * current activity if it implements the delegate interface, or to a default delegate otherwise.
 * Authentication requests do nothing, and a level-up only queries a feature flag.
 */
using Landedor.ApiClient;
using Landedor.ApiClient.Model;
using Plugin.CurrentActivity;
using Landedor.ApiClient.Analytics;
using TellaLor.Core;
using TellaLor.Core.Source.Helpers;
using Android.OS;

namespace TellaLor.Droid
{
    public class GlobalEventHandlers : IGlobalEventHandlers
    {
        protected IApiClient ApiClient { get; set; }

        protected INetworkRetryService NetworkRetryService { get; set; }

        protected IFeatureFlagService FeatureFlagService { get; set; }

        public GlobalEventHandlers(IApiClient apiClient, INetworkRetryService retryService, IFeatureFlagService featureFlagService)
        {
            ApiClient = apiClient;
            NetworkRetryService = retryService;
            FeatureFlagService = featureFlagService;
            // The handlers are not unsubscribed anywhere, so these services hold a reference to
            // this object for as long as they live.
            ApiClient.AuthenticationRequired += ApiClient_AuthenticationRequired;
            NetworkRetryService.NetworkingError += ApiClient_NetworkingError;
            ApiClient.DidLevelUp += ApiClient_DidLevelUp;
        }

        public void ApiClient_NetworkingError(object sender, NetworkingErrorEventArgs e)
        {
            // Posting to the main looper lets the delegate work with the UI even when the error is
            // raised on a background thread.
            new Handler(Looper.MainLooper).Post(() =>
            {
                var apiClientNetworkingErrorDelegate = CrossCurrentActivity.Current.Activity as IApiClientNetworkingErrorDelegate;
                if (apiClientNetworkingErrorDelegate == null)
                    apiClientNetworkingErrorDelegate = new DroidApiClientNetworkingErrorDelegate();

                apiClientNetworkingErrorDelegate.ApiClient_NetworkingError(sender, e);
            });
        }

        public void ApiClient_AuthenticationRequired(object sender, AuthenticationRequiredEventArgs e)
        {
        }

        public void ApiClient_DidLevelUp(object sender, LevelUpEventArgs e)
        {
            FeatureFlagService.GetFlagStatus(Landedor.ApiClient.Model.FeatureFlags.ENABLE_LEVEL_UP_MODAL);
        }

    }

    public class DroidApiClientNetworkingErrorDelegate : ApiClientNetworkingErrorDelegateBase
    {
    }

}
