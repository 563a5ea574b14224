/*
 * Holds the static Autofac container for the model classes. Configure must run before any parsing
 * that localizes dates or resolves IModelDataCleaner. It registers both services as singletons,
 * replaces any earlier container and returns the resolved instances.
 */
using Autofac;
using Landedor.ApiClient.Model;

namespace Landedor.ApiClient.Model
{
    public static class Model
    {
        internal static ILifetimeScope IocContainer { get; private set; }
        /// <summary>
        /// Resolves on every read; the singleton registration makes each read return the same
        /// instance.
        /// </summary>
        internal static ITimeZoneService TimeZoneService { get { return IocContainer.Resolve<ITimeZoneService>(); } }

        public static (ITimeZoneService timeZoneService, IModelDataCleaner modelDataCleaner) Configure<TITimeZoneService, TIModelDataCleaner>() where TITimeZoneService : ITimeZoneService where TIModelDataCleaner : IModelDataCleaner
        {
            var builder = new ContainerBuilder();

            builder.RegisterType<TITimeZoneService>().SingleInstance().As<ITimeZoneService>();
            builder.RegisterType<TIModelDataCleaner>().SingleInstance().As<IModelDataCleaner>();

            IocContainer = builder.Build();

            return (IocContainer.Resolve<ITimeZoneService>(), IocContainer.Resolve<IModelDataCleaner>());
        }
    }
}
