/*
 * Two reachability probes that start from the device's connectivity flag and, only when it reports
 * a connection, ask the connectivity plugin whether a host and port answer within 1500 ms. The
 * first probes the employer site taken from the user's auth info, the second the survey
 * health-check address built from ApiConfig. When the device reports no connection, both return
 * false without probing.
 */
using Plugin.Connectivity.Abstractions;
using System.Threading.Tasks;

namespace Landedor.ApiClient
{
    public static class NetworkHelper
    {
        public static readonly int LandedorReachableTimeOutInMilliseconds = 1500;

        public static async Task<bool> IsLandedorReachable(IConnectivity connectivity, IUserAuthInfo userAuthInfo)
        {
            //Added 'robots.txt' check for landedor url
            string url = userAuthInfo.EmployerBaseUrl + "robots.txt";
            bool isLandedorReachable = connectivity.IsConnected;

            if (isLandedorReachable)
            {
                // Only the host and port of the built URL are probed; the rest of the URL just has
                // to form a valid absolute Uri, or the Uri constructor throws.
                var uri = new System.Uri(url);
                isLandedorReachable = await connectivity.IsRemoteReachable(uri.Host, uri.Port, LandedorReachableTimeOutInMilliseconds);
            }

            return isLandedorReachable;
        }

        /// <summary>
        /// HealthCheck on landedor api base url
        /// </summary>
        /// <param name="connectivity"></param>
        /// <param name="apiConfig"></param>
        /// <returns></returns>
        public static async Task<bool> IsLandedorServicePulseReachable(IConnectivity connectivity, IUserAuthInfo userAuthInfo,ApiConfig apiConfig)
        {
            string url = apiConfig.AzureApiBaseUrl + apiConfig.ApiSurvey + "/healthcheck";
            bool isLandedorReachable = connectivity.IsConnected;

            if (isLandedorReachable)
            {
                var uri = new System.Uri(url);
                isLandedorReachable = await connectivity.IsRemoteReachable(uri.Host, uri.Port, LandedorReachableTimeOutInMilliseconds);
            }

            return isLandedorReachable;
        }
    }
}
