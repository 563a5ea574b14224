/*
 * Contract that LoggerManager implements. Its defaults, null extras, Warning severity, empty
 * property and zero value, apply only to calls made through this interface. LoggerManager's
 * Report, TrackScreen and three-argument TrackEvent declare no defaults of their own.
 */
using Landedor.ApiClient.Analytics;
using System;
using System.Collections.Generic;
using static Landedor.ApiClient.Analytics.LogEnums;

namespace Landedor.ApiClient
{
    public interface ILoggerManager
    {
        void AddReporter(params ILogReporter[] reporters);
        void Initialize(string key = null);
        void Report(Exception ex, Dictionary<string, string> extraInfo = null, LogEnums.Severity level = LogEnums.Severity.Warning);
        void TrackScreen(string name, Dictionary<string, string> information = null);
        void TrackEvent(string category, string action, Dictionary<string, string> extras = null);
        void TrackEvent(string category, string action, string label, string property = "", double value = 0, Dictionary<string, string> extras = null);
        void Identify(string name = null);
    }
}
