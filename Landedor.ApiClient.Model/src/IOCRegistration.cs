/*
 * Run hands back the given builder unchanged, adding no registrations.
 */
using Autofac;
using Newtonsoft.Json;

namespace Landedor.ApiClient.Model
{
    public static class IOCRegistration
    {
        public static IContainer Container { get; private set; }

		public static ContainerBuilder Run(ContainerBuilder builder)
		{
			return builder;
		}
    }
}
