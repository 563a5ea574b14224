/*
 * Abstract base router that stores a Splat logger and a logger manager for subclasses and offers
 * them scheme name constants. Its default Open accepts any path and data and returns true without
 * acting.
 */
using Landedor.ApiClient;
using Splat;

namespace TellaLor.Core
{
    public abstract class Router : IRouter
    {
        protected const string http = "http";
        protected const string https = "https";
        protected const string mailto = "mailto";

        protected Splat.ILogger Log { get; set; }
        protected ILoggerManager Logger { get; set; }
        public Router(Splat.ILogger log, ILoggerManager logger)
        {
            Log = log;
            Logger = logger;
        }

        public virtual bool Open(string path, object data)
        { return true; }
    }
}
