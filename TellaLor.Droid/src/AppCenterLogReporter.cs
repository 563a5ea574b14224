/*
 * Sends logging calls to App Center, with exceptions going to Crashes and events and pages going
 * to Analytics. Initialize starts App Center using the Android key from AppSettings. Event names
 * are built as "category - action". A "username" property is added when one is missing and a user
 * name is set.
 */
using System;
using Xamarin.Forms;
using Landedor.ApiClient.Analytics;
using System.Collections.Generic;
using TellaLor.Core;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

namespace TellaLor.Droid
{
    public class AppCenterLogReporter : ILogReporter
    {
        /// <summary>
        /// Does nothing; the user is identified through the "username" property added to each
        /// event.
        /// </summary>
        public void IdentifyUser(string userName = null) { }

        public void Initialize(string key = null)
        {
            AppCenter.Start(AppSettings.Instance.AppConfig.AppCenterAndroidApiKey, typeof(Analytics), typeof(Crashes));
        }

        public void ReportException(Exception ex, Dictionary<string, string> extraInfo, Landedor.ApiClient.Analytics.LogEnums.Severity level)
        {
            // Writes into the caller's dictionary. If the dictionary already has a "Severity
            // Level" key, Add throws.
            extraInfo.Add("Severity Level", Enum.GetName(typeof(Landedor.ApiClient.Analytics.LogEnums.Severity), level));
            Crashes.TrackError(ex, extraInfo);
        }

        public void TrackCustomEvent(string shemaName, Dictionary<string, string> information)
        {
            // The action is empty, so an event named "Signup" is sent as "Signup - ".
            TrackEvent(shemaName, string.Empty, information);
        }

        public void TrackEvent(string category, string action, Dictionary<string, string> information)
        {
            AddMissingPropertiesIfNeeded(information);
            Analytics.TrackEvent(category + " - " + action, information);
        }

        public void TrackEvent(string category, string action, string label, string property = "", double value = 0, Dictionary<string, string> information = null)
        {
            // Copying keeps the caller's dictionary unchanged. TryAdd then keeps any label,
            // property or value the caller already supplied, and a value of 0 becomes "0".
            Dictionary<string, string> data = new Dictionary<string, string>();
            if (information != null)
            {
                foreach (var info in information)
                {
                    data.Add(info.Key, info.Value);
                }
            }

            data.TryAdd("label", label);
            data.TryAdd("property", property);
            data.TryAdd("value", value.ToString());

            TrackEvent(category, action, data);
        }

        public void TrackPage(string name, Dictionary<string, string> information)
        {
            AddMissingPropertiesIfNeeded(information);
            // Pages use the bare name, without a " - action" suffix.
            Analytics.TrackEvent(name, information);
        }

        private void AddMissingPropertiesIfNeeded(Dictionary<string, string> properties)
        {
            // Changes the dictionary passed in and leaves an existing "username" entry as it is.
            if (!properties.ContainsKey("username") &&
                                   !string.IsNullOrEmpty(AppSettings.Instance.UserName))
            {
                properties.Add("username", AppSettings.Instance.UserName);
            }
        }
    }
}
