using Autofac;
using TellaLor.UI.View;

namespace TellaLor.UI
{
    public static class IOCRegistration
    {
        /// <summary>
        /// Adds the core services and the drawer host, whose constructor takes its services from
        /// the container.
        /// </summary>
        public static ContainerBuilder Run(ContainerBuilder builder)
        {
            builder.RegisterType<MainMasterDetail>();
            return TellaLor.Core.IOCRegistration.Run(builder);
        }
    }
}
