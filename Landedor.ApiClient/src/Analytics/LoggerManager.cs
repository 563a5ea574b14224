/*
 * Fans each logging call out to a collection of ILogReporter instances, mapping its own names onto
 * the reporter's: Identify to IdentifyUser, Report to ReportException and TrackScreen to
 * TrackPage. The constructor stores the collection and at once initializes every reporter with a
 * null key. Each public call then goes through Loop, which does nothing when the stored collection
 * is null.
 */
using System;
using Landedor.ApiClient.Analytics;
using System.Collections.Generic;
using System.Linq;

namespace Landedor.ApiClient.Analytics
{
    public class LoggerManager : ILoggerManager
    {
        protected IEnumerable<ILogReporter> _reporters;

        public LoggerManager (IEnumerable<ILogReporter> reporters)
        {
            _reporters = reporters;

            Initialize ();
        }

        /// <summary>
        /// Copies the current reporters into a new list before appending, so the collection passed
        /// to the constructor is not changed; reporters added here are not passed to Initialize.
        /// </summary>
        public void AddReporter (params ILogReporter[] reporters)
        {
            var list = _reporters.ToList();
            list.AddRange(reporters);
            _reporters = list;
        }

        #region ILogService implementation

        public void Identify (string name = null)
        {
            Loop (x => {
                x.IdentifyUser (name);
        });
        }

        public void Initialize (string key = null)
        {
            Loop (x => {
                x.Initialize (key);
        });
        }

        public virtual void Report (Exception ex, Dictionary<string, string> extraInfo, LogEnums.Severity level)
        {
            Loop (x => {
                x.ReportException (ex, extraInfo, level);
        });
        }

        public virtual void TrackScreen (string name, Dictionary<string, string> information)
        {
            Loop (x => {
                x.TrackPage (name, information);
        });
        }

        public virtual void TrackEvent (string category, string action, string label, string property = "", double value = 0, Dictionary<string, string> extras = null)
        {
            Loop (x => {
                x.TrackEvent (category, action, label, property, value, extras);
        });
        }

        public virtual void TrackEvent (string category, string action, Dictionary<string, string> extras)
        {
            Loop (x => {
                x.TrackEvent (category, action, extras);
        });
        }
        #endregion

        /// <summary>
        /// Calls method on the reporters in enumeration order; if one reporter throws, the loop
        /// ends and the reporters after it miss that call.
        /// </summary>
        private void Loop (Action<ILogReporter> method)
        {
            if (_reporters == null)
                return;
            
            foreach (var log in _reporters) {
                method (log);
            }
        }
    }
}
