// Stand-in for the crash and analytics service: what is called is written to its log
// (AppCenter.Log, and appcenter.log in the device's data folder), nothing else.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static List<string> Log { get; } = new List<string>();

        /// <summary>
        /// The app secret is ignored and nothing is sent: the real SDK starts the listed services
        /// and uploads their data, while this only logs their names.
        /// </summary>
        public static void Start(string appSecret, params Type[] services)
        {
            Write("start " + string.Join(", ", services.Select(s => s.Name)));
        }

        internal static void Write(string line)
        {
            lock (Log)
            {
                Log.Add(line);
                var folder = Environment.GetEnvironmentVariable("LANDEDOR_DATA_DIR") ?? Path.Combine(Path.GetTempPath(), "landedor-device");
                Directory.CreateDirectory(folder);
                File.AppendAllText(Path.Combine(folder, "appcenter.log"), DateTime.Now.ToString("s") + " " + line + "\n");
            }
        }

        internal static string Format(IDictionary<string, string> properties)
        {
            return properties == null ? "" : " " + string.Join(", ", properties.Select(p => p.Key + "=" + p.Value));
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            AppCenter.Write("event " + name + AppCenter.Format(properties));
        }
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            AppCenter.Write("error " + exception?.Message + AppCenter.Format(properties));
        }
    }
}
