/*
 * Holds one link, read from and written to JSON under "href".
 */
using Newtonsoft.Json;

namespace Landedor.ApiClient.Model
{
    public class SendFeedback
    {
        [JsonProperty(PropertyName = "href")]
        public string Href { get; set; }
    }
}
