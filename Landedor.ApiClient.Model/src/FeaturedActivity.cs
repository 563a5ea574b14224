/*
 * Plain Json.NET model of a featured activity and its linked challenge, mapped from snake_case
 * keys. Unlike the FromJson models, its challenge dates are not passed through FromServer and stay
 * as deserialized.
 */
using System;
using Newtonsoft.Json;

namespace Landedor.ApiClient.Model
{
    public class FeaturedActivity
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("image_url")]
        public string ImageUrl { get; set; }

        [JsonProperty("challenge_id")]
        public int ChallengeId { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("joined")]
        public bool Joined { get; set; }

        [JsonProperty("challenge_startdate")]
        public DateTime ChallengeStartdate { get; set; }

        [JsonProperty("challenge_enddate")]
        public DateTime ChallengeEnddate { get; set; }
    }
}
