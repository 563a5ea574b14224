/*
 * Read-only pair of an activity name and its units, both fixed at construction and not parsed from
 * JSON.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Landedor.ApiClient.Model
{
    public class ExtendedProperties
    {
        public string Units { get; private set; }

        public string Activity { get; private set; }

        public ExtendedProperties(string activity, string units)
        {
            Activity = activity;
            Units = units;
        }
    }
}
