/*
 * Builds ApiRequest subclasses by reflection, passing the stored auth info and logger to the first
 * declared constructor whose first two parameter types are exactly IUserAuthInfo and
 * ILoggerManager; if none matches it returns null.
 */
using System.Reflection;
using TellaLor.ApiClient;
using Landedor.ApiClient.Analytics;

namespace Landedor.ApiClient
{
    public class ApiRequestFactory : IApiRequestFactory
    {
        private IUserAuthInfo UserAuthInfo { get; set; }
        private ILoggerManager Logger { get; set; }

        public ApiRequestFactory(IUserAuthInfo userAuthInfo, ILoggerManager logger)
        {
            UserAuthInfo = userAuthInfo;
            Logger = logger;
        }

        public T Create<T>() where T : ApiRequest
        {
            // DeclaredConstructors also lists non-public constructors, so a protected or private
            // matching constructor is invoked as well.
            var constructors = typeof(T).GetTypeInfo().DeclaredConstructors;
            foreach (ConstructorInfo cons in constructors)
            {
                var p = cons.GetParameters();
                if (p.Length > 1 && p[0].ParameterType == typeof(IUserAuthInfo) && p[1].ParameterType == typeof(ILoggerManager))
                {
                    return (T)cons.Invoke(new object[] { UserAuthInfo, Logger });
                }
            }

            return default(T);
        }
    }
}
