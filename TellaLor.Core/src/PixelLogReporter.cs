/*
 * Reports exceptions, events, custom events and page views to the analytics wrapper. Before
 * sending, it caps every extra value at 1024 characters and turns null values into empty strings.
 * Exceptions raised while the device is offline are queued in a locked list. They are sent as
 * exception-category events once the connectivity handler sees a connection return, after which
 * the handler detaches itself. The wrapper passed to the constructor is dereferenced without a
 * null check by every tracking call.
 */
using Landedor.ApiClient.Analytics;
using static Landedor.ApiClient.Analytics.LogEnums;
using Newtonsoft.Json.Linq;
using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TellaLor.Core
{
    public class PixelLogReporter : ILogReporter
    {

        public void IdentifyUser(string userName)
        {
            pixel.UpdateTracker();
        }

        /// <summary>
        /// Written by ReportException and drained by the connectivity handler; both touch it only
        /// inside a lock on the list itself.
        /// </summary>
        private List<ExceptionInfo> exceptions = new List<ExceptionInfo>();
        private readonly int MaximumExtraValueLength = 1024;
        private LandedorPixel pixel;
        public PixelLogReporter(LandedorPixel pixel, string key = null)
        {
            this.pixel = pixel;

            Initialize(key);
        }

        public void Initialize(string key = null)
        { }

        public void ReportException(Exception ex, Dictionary<string, string> extraInfo, Severity level)
        {
            //If there isn't any connection, add the exception to a list and reevaluate it
            //upon regaining connection
            if (CrossConnectivity.Current.IsConnected)
            {
                // The exception message becomes the event action; the severity is not sent on this
                // path.
                TrackEvent(Category.Exception.ToString(), ex.Message, extraInfo);
            }
            else
            {
                lock (exceptions)
                {
                    exceptions.Add(new ExceptionInfo() { Ex = ex, ExtraInfo = extraInfo, Level = level });
                }
                // Removing before adding keeps the handler attached at most once, however many
                // exceptions queue while offline.
                CrossConnectivity.Current.ConnectivityChanged -= Current_ConnectivityChanged;
                CrossConnectivity.Current.ConnectivityChanged += Current_ConnectivityChanged;
            }
        }

        //Eventhandler for connectivity
        private void Current_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            if (e.IsConnected)
            {
                lock (exceptions)
                {
                    // Sends each queued exception in the order it was queued, then empties the
                    // list under the same lock so none is sent twice.
                    exceptions.ForEach(x => TrackEvent(Category.Exception.ToString(), x.Ex.Message, x.ExtraInfo));
                    exceptions.Clear();
                }
                CrossConnectivity.Current.ConnectivityChanged -= Current_ConnectivityChanged;
            }
        }

        public void TrackEvent(string category, string action, string label, string property, double value, Dictionary<string, string> information = null)
        {
            information = information ?? new Dictionary<string, string>();
            // Copies the details into an object-valued dictionary. A 1500-character value keeps
            // its first 1024 characters, a null value becomes an empty string, and a null
            // dictionary yields an empty one.
            var schemaConditions = information.ToDictionary(
                                   kvp => kvp.Key,
                                   kvp => (object)(kvp.Value?.Substring(0, kvp.Value.Length > MaximumExtraValueLength ? this.MaximumExtraValueLength : kvp.Value.Length) ?? string.Empty));
            pixel.TrackEvent(category, action, label, property, value, new List<Dictionary<string, object>> { schemaConditions });

        }

        public void TrackEvent(string category, string action, Dictionary<string, string> information)
        {
            information = information ?? new Dictionary<string, string>();
            var schemaConditions = information.ToDictionary(
                                   kvp => kvp.Key,
                                   kvp => (object)(kvp.Value?.Substring(0, kvp.Value.Length > MaximumExtraValueLength ? this.MaximumExtraValueLength : kvp.Value.Length) ?? string.Empty));

            pixel.TrackEvent(category, action, new List<Dictionary<string, object>> { schemaConditions });

        }

        public void TrackCustomEvent(string shemaName, Dictionary<string, string> information)
        {
            information = information ?? new Dictionary<string, string>();
            var schemaConditions = information.ToDictionary(
                                   kvp => kvp.Key,
                                   kvp => (object)(kvp.Value?.Substring(0, kvp.Value.Length > MaximumExtraValueLength ? this.MaximumExtraValueLength : kvp.Value.Length) ?? string.Empty));

            pixel.TrackCustomEvent(shemaName, new List<Dictionary<string, object>> { schemaConditions }
                                  );
        }

        public void TrackPage(string name, Dictionary<string, string> information)
        {
            information = information ?? new Dictionary<string, string>();

            // Same cap as the event methods, but the result stays a string dictionary so it can be
            // serialized as a JSON object below.
            information = information.ToDictionary(
                                    kvp => kvp.Key,
                                    kvp => (kvp.Value?.Substring(0, kvp.Value.Length > MaximumExtraValueLength ? this.MaximumExtraValueLength : kvp.Value.Length) ?? string.Empty));


            // The JSON text of the capped details is passed as the action argument alongside the
            // screen name.
            var json = JObject.FromObject(information).ToString();
            pixel.TrackAnalytics(name, (string.IsNullOrWhiteSpace(json) ? null : json));
        }
    }
}
