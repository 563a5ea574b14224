using System;
using System.Collections.Generic;
using System.Linq;
using Autofac;
using Landedor.ApiClient;
using Landedor.ApiClient.Analytics;
using Landedor.ApiClient.Model;
using Plugin.Connectivity;
using TellaLor.Core;
using TellaLor.Core.Source.Analytics;

namespace TellaLor.Tests
{
    /// <summary>
    /// The app's container, built once as the Android app builds it, with the two platform
    /// services the Android app gives the core (key chain, device info) handed in by the tests.
    /// </summary>
    public static class AppContainer
    {
        static readonly Lazy<ILifetimeScope> built = new Lazy<ILifetimeScope>(() =>
        {
            TestServer.Start();
            var builder = new ContainerBuilder();
            Model.Configure<TestTimeZoneService, TestModelDataCleaner>();
            builder.RegisterType<TestKeyChain>().SingleInstance().As<IKeyChain>();
            builder.RegisterType<TestDeviceInfo>().As<IDeviceInfo>();
            builder.RegisterType<TestCookieHandler>().As<ICSLoginCookieHandler>();
            var (client, exceptionHandler, retryService, loggerManager, apiConfig) = Landedor.ApiClient.ApiClient.Configure<DataManager, NetworkCallExceptionHandler, NetworkRetryService, MobileLoggerManager>(CrossConnectivity.Current, new UserAuthInfo(CybeTor.Instance));
            builder.RegisterInstance(client as DataManager).As<DataManager>().As<IApiClient>();
            builder.RegisterInstance(exceptionHandler).As<IExceptionHandler>();
            builder.RegisterInstance(retryService).As<INetworkRetryService>();
            builder.RegisterInstance(loggerManager).As<ILoggerManager>();
            builder.RegisterInstance(apiConfig).As<ApiConfig>();
            CybeTor.Instance.IoCContainer = TellaLor.Core.IOCRegistration.Run(builder).Build();
            loggerManager.AddReporter(CybeTor.Instance.IoCContainer.Resolve<IEnumerable<ILogReporter>>().ToArray());
            CybeTor.Instance.IoCContainer.Resolve<IEnumerable<ResourceServiceBase>>();
            TellaLor.Core.IOCRegistration.TaskCompletionSource.TrySetResult(true);
            CybeTor.Instance.SetEnvironment(CybeTor.Instance.AppConfig.Environment);
            return CybeTor.Instance.IoCContainer;
        });

        public static ILifetimeScope Container => built.Value;

        public static T Resolve<T>() => Container.Resolve<T>();
    }

    public class TestKeyChain : IKeyChain
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public void Clear() => values.Clear();
        public void Delete(string key) => values.Remove(key);
        public T Find<T>(string key, T defaultValue = default(T)) => values.TryGetValue(key, out var value) ? (T)value : defaultValue;
        public void Save<T>(string key, T value) => values[key] = value;
    }

    public class TestDeviceInfo : IDeviceInfo
    {
        public string Appname => "Landedor";
        public string AppBundleName => "com.landedor.tellalor";
        public string AppVersion => "1.0";
        public int BuildNumber => 1;
        public string OsVersion => "10";
        public string DeviceName => "Phone";
        public string DeviceModelNumber => "Model 1";
        public int MajorVersion => 10;
        public bool IsiPhoneX => false;
    }

    public class TestCookieHandler : ICSLoginCookieHandler
    {
        public async System.Threading.Tasks.Task<bool> RefreshWebviewLoginCookie() => !string.IsNullOrEmpty(await TellaLor.Core.Source.Helpers.CookieHelper.FetchCSLoginCookieValue());
    }
}
