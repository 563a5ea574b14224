/*
 * Builds the Autofac container that wires the library together and keeps it in static state for
 * later lookups. Configure registers the caller's connectivity and user-auth instances, singleton
 * request factory, exception handler, retry service, API client, config and logger, plus every
 * ILogReporter in the assembly. After building the container it resolves the client and config,
 * hands the config to ApiRequest and returns the main services as a tuple. IocContainer and
 * ApiConfig only work once Configure has run.
 */
using Autofac;
using Plugin.Connectivity.Abstractions;

namespace Landedor.ApiClient
{
    public static class ApiClient
    {
        private static IApiClient current;
        /// <summary>
        /// Set only by Configure; it is internal so other library code resolves services from this
        /// same container. It is null until Configure runs.
        /// </summary>
        internal static ILifetimeScope IocContainer
        {
            get;
            private set;
        }

        public static ApiConfig ApiConfig
        {
            // Resolves from the container on every read; because ApiConfig is registered as a
            // single instance, each read returns the same object.
            get { return IocContainer.Resolve<ApiConfig>(); }
        }

        public static (IApiClient currentApiClient, IExceptionHandler exceptionHandler, INetworkRetryService networkRetryService, ILoggerManager logService, ApiConfig config)
            Configure(IConnectivity connectivity, IUserAuthInfo userAuthInfo)
        {
            // The default wiring uses the library's own implementation for each of the four
            // replaceable services.
            return Configure<CoreApiClient, NetworkCallExceptionHandler, NetworkRetryService, Analytics.LoggerManager>(connectivity, userAuthInfo);
        }

        public static (IApiClient currentApiClient, IExceptionHandler exceptionHandler, INetworkRetryService networkRetryService, ILoggerManager logService, ApiConfig config)
            Configure<TIApiClient, TIExceptionHandler, TINetworkRetryService, TILoggerManager>(IConnectivity connectivity, IUserAuthInfo userAuthInfo)
                where TIApiClient : IApiClient
                where TIExceptionHandler : IExceptionHandler
                where TINetworkRetryService : INetworkRetryService
                where TILoggerManager : ILoggerManager
        {
            var builder = new ContainerBuilder();
            // Scans this assembly for every type assignable to ILogReporter and registers it under
            // all its interfaces, one instance per lifetime scope, with its properties filled from
            // the container.
            builder.RegisterAssemblyTypes(System.Reflection.Assembly.GetExecutingAssembly())
                .Where(x => typeof(Analytics.ILogReporter).IsAssignableFrom(x))
                .AsImplementedInterfaces()
                .InstancePerLifetimeScope()
                .PropertiesAutowired();

            builder.RegisterInstance(connectivity).SingleInstance().As<IConnectivity>();

            // Register the requestFactory as a singleton.
            builder.RegisterType<ApiRequestFactory>()
                   .SingleInstance()
                   .As<IApiRequestFactory>();

            // Register the exceptionHandler as a singleton.
            builder.RegisterType<TIExceptionHandler>()
                   .SingleInstance()
                   .As<IExceptionHandler>()
                   .PropertiesAutowired(PropertyWiringOptions.AllowCircularDependencies);

            // Register the networkRetryService as a singleton.
            builder.RegisterType<TINetworkRetryService>()
                   .SingleInstance()
                   .As<INetworkRetryService>()
                   .PropertiesAutowired(PropertyWiringOptions.AllowCircularDependencies);

            // Register the apiClient as a singleton.
            builder.RegisterType<TIApiClient>()
                   .SingleInstance()
                   .As<IApiClient>();

            // Register the ApiConfig as a singleton
            builder.RegisterType<ApiConfig>()
                   .SingleInstance()
                   .AsSelf();

            // Register the LoggerManager as a singleton
            builder.RegisterType<TILoggerManager>()
                   .As<ILoggerManager>()
                   .SingleInstance();

            builder.RegisterInstance(userAuthInfo)
                   .AsImplementedInterfaces()
                   .SingleInstance();

            // Replaces any container built by an earlier call.
            IocContainer = builder.Build();

            current = IocContainer.Resolve<IApiClient>();

            var config = IocContainer.Resolve<ApiConfig>();
            // ApiRequest reads its config from a static property, so it is given the same
            // singleton the container hands out.
            ApiRequest.ApiConfig = config;

            return (current, IocContainer.Resolve<IExceptionHandler>(), IocContainer.Resolve<INetworkRetryService>(), IocContainer.Resolve<ILoggerManager>(), config);
        }
    }
}
