using Autofac;
using Landedor.ApiClient;
using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;
using TellaLor.Core;

namespace TellaLor.Droid
{
    /// <summary>
    /// Base of the full-screen error pages: the device's connectivity and the logger.
    /// </summary>
    public abstract class BaseNetworkErrorFragment : Android.Support.V4.App.Fragment
    {
        protected IConnectivity Connectivity => CrossConnectivity.Current;

        protected ILoggerManager Logger => AppSettings.Instance.IoCContainer.Resolve<ILoggerManager>();

        public abstract void FinishWithAnimation();
    }
}
