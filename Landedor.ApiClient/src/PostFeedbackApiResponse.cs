/*
 * Checks a post-feedback response without exposing its content. A non-blank body is parsed as a
 * JSON object, and when reading its Data member as a JObject gives null, a Log-category event is
 * tracked. Blank or null bodies are accepted with no check.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Landedor.ApiClient.Analytics;
using Landedor.ApiClient.Model;
using Newtonsoft.Json.Linq;

namespace Landedor.ApiClient
{
    public class PostFeedbackApiResponse : ApiResponse
    {
        public PostFeedbackApiResponse(HttpStatusCode code, string content, ILoggerManager logger)
            : base(code, content)
        {
            if (!String.IsNullOrWhiteSpace(ResponseContent))
            {
                JObject postData = JObject.Parse(ResponseContent);
                JObject result = postData?.Get<JObject>("Data");

                if (result == null)
                {
                    logger.TrackEvent(LogEnums.Category.Log.ToString(), "Post Feedback API response data is null", new Dictionary<string, string>());
                }
            }
        }
    }
}
