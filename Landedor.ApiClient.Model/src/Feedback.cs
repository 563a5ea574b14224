/*
 * A user's rating of a recommendation, exposed through IFeedback and mapped to snake_case keys.
 * Date is written under feedback_date_utc, and nothing here converts it.
 */
using System;
using Newtonsoft.Json;

namespace Landedor.ApiClient.Model
{
    public class Feedback : IFeedback
    {
        [JsonProperty("recommendation_id")]
        public string RecommendationId { get; set; }

        [JsonProperty("recommendation_type")]
        public RecommendationType RecommendationType { get; set; }

        [JsonProperty("rating")]
        public string UserRating { get; set; }

        [JsonProperty("user_id")]
        public string UserID { get; set; }

        [JsonProperty("prompt")]
        public bool Prompt { get; set; }

        [JsonProperty("feedback_date_utc")]
        public DateTime Date { get; set; }
    }
}
