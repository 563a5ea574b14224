/*
 * Holds a leaderboard type key and its display label. Both can be set through the constructors, or
 * by FromJson, which leaves null for any missing key.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Landedor.ApiClient.Model
{
    public class AvailableLeaderboardType
    {
        /// <summary>
        /// Leaderboard.FromJSON compares this against the literal values "TagBased" and "Team" to
        /// set its mode flags.
        /// </summary>
        public string TypeName { get; private set; }
        public string DisplayText { get; private set; }

        private AvailableLeaderboardType()
        {
        }

        public AvailableLeaderboardType(string type)
        {
            TypeName = type;
        }

        public AvailableLeaderboardType(string type, string displayText)
        {
            TypeName = type;
            DisplayText = displayText;
        }

        public static AvailableLeaderboardType FromJson(JObject jobj)
        {
            var item = new AvailableLeaderboardType();

            item.TypeName = jobj.Get<string>("TypeName");
            item.DisplayText = jobj.Get<string>("DisplayText");

            return item;
        }
    }
}
