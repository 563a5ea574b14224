/*
 * Checks a post-recommendation-feedback response without exposing its content. A non-blank body is
 * parsed as a JSON object, and when reading its Data member as a JObject gives null, a
 * Log-category event with its own message is tracked. Blank or null bodies pass with no check.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Landedor.ApiClient.Analytics;
using Landedor.ApiClient.Model;
using Newtonsoft.Json.Linq;

namespace Landedor.ApiClient
{
    public class PostRecommendationFeedbackApiResponse : ApiResponse
    {
        public PostRecommendationFeedbackApiResponse(HttpStatusCode code, string content, ILoggerManager logger)
            : base(code, content)
        {
            if (!String.IsNullOrWhiteSpace(ResponseContent))
            {
                JObject postData = JObject.Parse(ResponseContent);
                JObject result = postData?.Get<JObject>("Data");

                if (result == null)
                {
                    logger.TrackEvent(LogEnums.Category.Log.ToString(), "Post Recommendation Feedback API response data is null", new Dictionary<string, string>());
                }
            }
        }
    }
}
