/*
 * Makes "connected" mean that the service answers, not only that a network is present.
 * NetworkHelper checks reachability using the user auth info resolved from the app's IoC
 * container.
 */
using System.Threading.Tasks;
using Autofac;
using Landedor.ApiClient;
using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;
using TellaLor.Core;

namespace TellaLor.Droid
{
    public static class ConnectivityExtensions
    {
        /// <summary>
        /// Connected, and the employer's site answers.
        /// </summary>
        public static Task<bool> IsConnectedExtended(this IConnectivity connectivity)
        {
            return NetworkHelper.IsLandedorReachable(connectivity, AppSettings.Instance.IoCContainer.Resolve<TellaLor.Core.IUserAuthInfo>());
        }

        public static async Task<bool> IsConnectedExtended(this ConnectivityChangedEventArgs e)
        {
            // Short-circuits: a disconnect event makes no request. Otherwise it checks again
            // through the current connectivity rather than trusting the event.
            return e.IsConnected && await CrossConnectivity.Current.IsConnectedExtended();
        }
    }
}
