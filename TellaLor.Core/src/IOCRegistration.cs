/*
 * Registers the core services with an Autofac ContainerBuilder and holds a bootstrap signal that
 * other code can await. BootstrapTask is set to the task of the current TaskCompletionSource, once
 * at type initialization and again on each reset. Run adds fixed registrations, then scans this
 * assembly for ISharedLogic implementations and for ResourceServiceBase subclasses. It returns the
 * same builder without building it.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Autofac;
using global::Akavache;
using Landedor.ApiClient;
using Landedor.ApiClient.Analytics;
using TellaLor.Core.Notifications;
using Plugin.Connectivity;
using Splat;

namespace TellaLor.Core
{
    public static class IOCRegistration
    {
        public static Task<Boolean> BootstrapTask { get; set; }
        public static TaskCompletionSource<Boolean> TaskCompletionSource { get; private set; } = new TaskCompletionSource<Boolean>();

        static IOCRegistration()
        {
            BootstrapTask = TaskCompletionSource.Task;
        }

        public static void ResetBootstrapTask()
        {
            // Both properties are replaced together so that BootstrapTask always observes the
            // current source.
            // Whoever awaits the old task is released when the new one completes.
            var previous = TaskCompletionSource;
            TaskCompletionSource = new TaskCompletionSource<Boolean>();
            BootstrapTask = TaskCompletionSource.Task;
            BootstrapTask.ContinueWith(t => previous.TrySetResult(t.Result));
        }

        public static ContainerBuilder Run(ContainerBuilder builder)
        {
            // CrossConnectivity.Current and AppSettings.Instance are read once, here, and the
            // container hands out those same objects.
            builder.RegisterInstance(CrossConnectivity.Current).As<Plugin.Connectivity.Abstractions.IConnectivity>();
            builder.RegisterType<TrackerIconProfileProvider>().SingleInstance().As<ITrackerIconProfileProvider>();
            builder.RegisterType<Log>().SingleInstance().As<ILogger>();
            builder.RegisterType<PixelLogReporter>().SingleInstance().As<ILogReporter>();
            builder.RegisterType<Employer>().SingleInstance().As<IEmployer>();
            builder.RegisterType<BatchUpdatesService>().SingleInstance().As<IBatchUpdatesService>();
            builder.RegisterAssemblyTypes(typeof(IOCRegistration).GetTypeInfo().Assembly)
                .Where(x => x.IsAssignableTo<ISharedLogic>())
                .AsImplementedInterfaces()
                .InstancePerLifetimeScope();
            // With no lifetime call, SharedLogicFactory and LandedorPixel get Autofac's default of
            // a new instance per resolve.
            builder.RegisterType<SharedLogicFactory>().As<ISharedLogicFactory>();
            builder.RegisterType<LandedorPixel>()
                .AsImplementedInterfaces()
                .AsSelf();
            builder.RegisterInstance(AppSettings.Instance).AsSelf();
            builder.RegisterType<NotificationLogic>().As<INotificationLogic>().SingleInstance();
            builder.RegisterType<FeedbackService>().SingleInstance().As<IFeedbackService>();
            builder.RegisterType<FeedbackConverter>().SingleInstance().As<IFeedbackConverter>();
            builder.RegisterType<ActivityRecommendationService>().SingleInstance().As<IActivityRecommendationService>();
            builder.RegisterType<FeatureFlagService>().SingleInstance().As<IFeatureFlagService>();
            builder.RegisterType<RewardService>().SingleInstance().As<IRewardService>();
            builder.RegisterType<FeaturedActivitiesService>().SingleInstance().As<IFeaturedActivitiesService>();
            // Also exposes the API client's interface.
            builder.RegisterType<UserAuthInfo>().SingleInstance().As<IUserAuthInfo>().As<Landedor.ApiClient.IUserAuthInfo>();
            builder.RegisterType<UrlCleaner>().SingleInstance().As<IUrlCleaner>();

            // Autofac resolves a service from its last registration by default, so these per-scope
            // registrations take precedence over earlier SingleInstance ones for the same
            // interfaces, such as FeatureFlagService and FeaturedActivitiesService. Each lifetime
            // scope then gets its own instance, and all of these types can also be resolved
            // together as IEnumerable<ResourceServiceBase>.
            builder.RegisterAssemblyTypes(Assembly.GetExecutingAssembly())
                .Where(x => typeof(ResourceServiceBase).IsAssignableFrom(x))
                .AsImplementedInterfaces()
                .InstancePerLifetimeScope()
                .As<ResourceServiceBase>();

            return builder;
		}
	}
}
