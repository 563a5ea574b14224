/*
 * Maps a recommendation's feedback link to a SendFeedback object.
 */
using Newtonsoft.Json;

namespace Landedor.ApiClient.Model
{
    public class RecommendationLinks
    {
        [JsonProperty("feedback")]
        public SendFeedback SendFeedback { get; set; }
    }
}
