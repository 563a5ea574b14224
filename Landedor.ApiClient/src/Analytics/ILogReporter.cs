/*
 * Contract for one logging or analytics back end: setup with an optional key, exception reports
 * with a severity, user identification, and page, event and custom-event tracking with
 * string-keyed extra data.
 */
using System;
using System.Collections.Generic;

namespace Landedor.ApiClient.Analytics
{
    public interface ILogReporter
    {
        void Initialize(string key = null);

        void ReportException(Exception ex, Dictionary<string, string> extraInfo, LogEnums.Severity level);

        void IdentifyUser(string userName = null);

        void TrackPage(string name, Dictionary<string, string> information);

        void TrackEvent(string category, string action, Dictionary<string, string> information);

        void TrackCustomEvent(string shemaName, Dictionary<string, string> information);

        /// <summary>
        /// When omitted, property is empty, value is zero and information is null.
        /// </summary>
        void TrackEvent(string category, string action, string label, string property = "", double value = 0, Dictionary<string, string> information = null);
    }
}
