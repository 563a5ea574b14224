/*
 * Builds the Autofac container at startup and stores it in AppSettings. It first registers Android
 * services, then the API client parts built by ApiClient.Configure, then the UI layer's
 * registrations. After the container is built, it resolves the log reporters, the global event
 * handlers and the resource services right away, so their constructors run before anything waits
 * on startup. It then completes the core TaskCompletionSource and applies the configured
 * environment. The order matters: everything must be registered before Build, and resolving needs
 * the container already stored.
 */
using Autofac;
using TellaLor.Core;
using TellaLor.Core.Notifications;
using TellaLor.Droid;
using TellaLor.Droid.Implementations;
using Landedor.ApiClient;
using Landedor.ApiClient.Analytics;
using Landedor.ApiClient.Model;
using TellaLor.Core.Source.Analytics;
using Plugin.Connectivity;
using System.Linq;

namespace TellaLor.Droid.Helpers
{
    public static class IOCRegistration
    {
        public static void Run()
        {
            var builder = new ContainerBuilder();
            builder.RegisterType<DroidDateTimeService>().SingleInstance().As<IDateTimeService>();
            builder.RegisterType<DroidScreenResolutionService>().SingleInstance().As<IScreenResolutionService>();

            // Model.Configure builds the time zone service and the data cleaner together. Only the
            // time zone service is registered here.
            var (timeZoneService, modelDataCleaner) = Landedor.ApiClient.Model.Model.Configure<TimeZoneService, ModelDataCleaner>();
            builder.RegisterInstance<ITimeZoneService>(timeZoneService).SingleInstance().As<ITimeZoneService>();
            builder.RegisterType<DeviceInfo>().As<IDeviceInfo>();

            builder.RegisterType<KeyChain>().SingleInstance().As<IKeyChain>();
            builder.RegisterType<CSLoginCookieHandler>().SingleInstance().As<ICSLoginCookieHandler>();
            builder.RegisterType<AndroidRouter>().As<IRouter>();
            builder.RegisterType<TimeZoneService>().SingleInstance().As<ITimeZoneService>();
            builder.RegisterType<DroidNotificationService>().SingleInstance().As<INotificationService>();
            builder.RegisterType<DroidLocalNotificationPublisher>().SingleInstance().As<ILocalNotificationPublisher>();
            builder.RegisterType<SignOutHelper>().SingleInstance().As<ISignOutHelper>();
            builder.RegisterType<KeyStoreLoader>().SingleInstance().As<IKeyStoreLoader>();
            builder.RegisterType<GlobalEventHandlers>().SingleInstance().As<IGlobalEventHandlers>();
            builder.RegisterType<DroidAlertService>().SingleInstance().As<IAlertService>();

            // Scans this assembly for every type assignable to ILogReporter. Each one is
            // registered under all its interfaces with property injection, so a single IEnumerable
            // resolve below finds them all.
            builder.RegisterAssemblyTypes(System.Reflection.Assembly.GetExecutingAssembly()).Where(x => typeof(ILogReporter).IsAssignableFrom(x)).InstancePerLifetimeScope().AsImplementedInterfaces().PropertiesAutowired();

            // The tuple parts are registered as instances, so the container hands out the same
            // objects that Configure wired together, not new ones.
            var (client, exceptionHandler, retryService, loggerManager, apiConfig) = Landedor.ApiClient.ApiClient.Configure<DataManager, TellaLor.Droid.Implementations.AndroidExceptionHandler, NetworkRetryService, MobileLoggerManager>(CrossConnectivity.Current, new UserAuthInfo(AppSettings.Instance));

            builder.RegisterInstance(client as DataManager).As<DataManager>().As<IApiClient>();
            builder.RegisterInstance(exceptionHandler).As<IExceptionHandler>();
            builder.RegisterInstance(retryService).As<INetworkRetryService>();
            builder.RegisterInstance(loggerManager).As<ILoggerManager>();
            builder.RegisterInstance(apiConfig).As<ApiConfig>();
            // ApiRequest reads its configuration from this static field, not from the container,
            // so it has to be set here as well.
            ApiRequest.ApiConfig = apiConfig;

            //Build AutoFac Containter
            builder = TellaLor.UI.IOCRegistration.Run(builder);
            TellaLor.Core.AppSettings.Instance.IoCContainer = builder.Build();

            var logReporter = Autofac.ResolutionExtensions.Resolve<System.Collections.Generic.IEnumerable<ILogReporter>>(TellaLor.Core.AppSettings.Instance.IoCContainer);
            // Reporters can only be resolved after the container exists, so they are attached to
            // the logger manager afterwards instead of at Configure time.
            loggerManager.AddReporter(logReporter.ToArray());
            var eventHandlers = Autofac.ResolutionExtensions.Resolve<IGlobalEventHandlers>(TellaLor.Core.AppSettings.Instance.IoCContainer); //Important! Do not remove. Triggers event handler registration
            var resourceServices = Autofac.ResolutionExtensions.Resolve<System.Collections.Generic.IEnumerable<ResourceServiceBase>>(TellaLor.Core.AppSettings.Instance.IoCContainer); //Initialize services that require events subscribe on instantiation so they don't miss events fired during initial app sequence
            // Releases any code awaiting core IoC readiness, and only after the eager resolves
            // above. TrySetResult does nothing if the task is already completed.
            TellaLor.Core.IOCRegistration.TaskCompletionSource.TrySetResult(true);

            // Runs last, so the environment switch can use the finished container and the
            // configured API client.
            AppSettings.Instance.SetEnvironment(AppSettings.Instance.AppConfig.Environment);
        }
    }
}
