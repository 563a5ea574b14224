using Autofac;
using Landedor.ApiClient;
using TellaLor.Core;
using Xamarin.Forms.Platform.Android;

namespace TellaLor.Droid
{
    /// <summary>
    /// Base of the app's Android effects, which report their failures to the logger.
    /// </summary>
    public abstract class DroidBasePlatformEffect : PlatformEffect
    {
        protected ILoggerManager Logger => AppSettings.Instance.IoCContainer.Resolve<ILoggerManager>();
    }
}
