/*
 * Logger that stamps every report, event and screen view with default context before passing it to
 * the base LoggerManager. The context covers user name, employer organization, local timestamp,
 * app version and active network types. It is rebuilt on every call through DefaultUserInfo, and
 * fields the caller has already supplied are kept rather than overwritten.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Landedor.ApiClient.Analytics;
using Plugin.Connectivity.Abstractions;

namespace TellaLor.Core.Source.Analytics
{
    public class MobileLoggerManager : LoggerManager
    {

        IConnectivity connectivity;

        /// <summary>
        /// Built afresh on every access; if reading the settings throws partway through, the
        /// entries already added are kept and an error marker entry is appended.
        /// </summary>
        Dictionary<string, string> DefaultUserInfo
        {
            get
            {
                var userInfo = new Dictionary<string, string>();

                try
                {
                    userInfo.Add("username", AppSettings.Instance.UserName ?? "Not logged in" ?? "");
                    userInfo.Add("employerorg", AppSettings.Instance.EmployerOrganization ?? "N/A" ?? "");
                    userInfo.Add("timestamp", DateTime.Now.ToString() ?? "");
                    userInfo.Add("app version", AppSettings.Instance.CurrentVersion ?? "");
                    // With no connectivity instance, or no reported connection types, the network
                    // type is "Unknown"; otherwise the types are joined with commas, for example
                    // "WiFi,Cellular".
                    if (connectivity?.ConnectionTypes?.Any() == true)
                    {
                        var connectionTypes = String.Join(",", connectivity.ConnectionTypes.Select(t => t.ToString()));
                        userInfo.Add("network type", connectionTypes);
                    }
                    else
                    {
                        userInfo.Add("network type", "Unknown");
                    }
                }
                catch (Exception)
                {
                    userInfo.Add("defaultuserinfoerror", "could not construct all userInfo");
                }

                return userInfo;
            }
        }


        public MobileLoggerManager(IEnumerable<ILogReporter> reporters, IConnectivity connectivity) : base(reporters)
        {
            this.connectivity = connectivity;
        }

        public override void Report(Exception ex, Dictionary<string, string> extraInfo, LogEnums.Severity level)
        {
            extraInfo = AddDefaultFieldsToDict(extraInfo);
            base.Report(ex, extraInfo, level);
        }


        public override void TrackEvent(string category, string action, string label, string property = "", double value = 0, Dictionary<string, string> extras = null)
        {
            extras = AddDefaultFieldsToDict(extras);
            base.TrackEvent(category, action, label, property, value, extras);
        }

        public override void TrackEvent(string category, string action, Dictionary<string, string> extras)
        {
            extras = AddDefaultFieldsToDict(extras);
            base.TrackEvent(category, action, extras);
        }

        public override void TrackScreen(string name, Dictionary<string, string> information)
        {
            information = AddDefaultFieldsToDict(information);
            base.TrackScreen(name, information);
        }

        /// <summary>
        /// Mutates and returns the caller's dictionary, and replaces null with a new default
        /// dictionary. For example, extras of {username: x} keep x and gain the other default
        /// fields.
        /// </summary>
        private Dictionary<string, string> AddDefaultFieldsToDict(Dictionary<string, string> dict)
        {
            if (dict == null)
            {
                return DefaultUserInfo;
            }
            foreach (var kvp in DefaultUserInfo)
            {
                if (!dict.ContainsKey(kvp.Key))
                {
                    dict.Add(kvp.Key, kvp.Value);
                }
            }
            return dict;
        }
    }
}
