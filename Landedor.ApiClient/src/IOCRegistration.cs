/*
 * Empty class with only a parameterless constructor; it registers nothing itself.
 */
using Landedor.ApiClient;
using Autofac;
using Plugin.Connectivity.Abstractions;
using Landedor.ApiClient.Analytics;
using Plugin.Connectivity;

namespace Landedor.ApiClient
{
    public class IOCRegistration
    {
        public IOCRegistration()
        {
        }
    }
}
