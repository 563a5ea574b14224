/*
 * Packs a message and an optional object, serialized to JSON, into the two-key string dictionary
 * used as tracking data.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace TellaLor.Core
{
    public static class InsightsUtility
    {
        public static Dictionary<string, string> CreateTrackData(string message, object data)
        {
            var dataString = string.Empty;
            // Null data leaves the data entry as an empty string; a serialization error is
            // replaced by a fixed JSON marker instead of propagating.
            if (data != null)
            {
                try
                {
                    dataString = JsonConvert.SerializeObject(data);
                }
                catch (Exception)
                {
                    dataString = @"{""internalMessage"":""serialization exception""}";
                }

            }
            var trackData = new Dictionary<string, string>
            {
                { MessageKey, message },
                { DataKey, dataString }
            };
            return trackData;
        }

        public const string MessageKey = "message";
        public const string DataKey = "data";
    }
}
