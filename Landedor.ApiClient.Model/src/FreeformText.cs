/*
 * Pairs an answer id with the free text entered for it.
 */
using Newtonsoft.Json;

namespace Landedor.ApiClient.Model
{
    public class FreeformText
    {
        [JsonProperty("answer_id")]
        public string AnswerId { get; set; }

        [JsonProperty("value")]
        public string Value { get; set; }
    }
}
