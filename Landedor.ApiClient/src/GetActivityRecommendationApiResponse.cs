/*
 * Parses the response body as a JSON array and exposes it as ResponseObject; body text that is not
 * a valid JSON array makes JArray.Parse throw out of the constructor.
 */
using System.Net;
using Newtonsoft.Json.Linq;
using Landedor.ApiClient.Analytics;
using System.Collections.Generic;
using Newtonsoft.Json;
using Landedor.ApiClient.Model;

namespace Landedor.ApiClient
{
    public class GetActivityRecommendationApiResponse : ApiResponse
    {
        public JArray ResponseObject;

        internal GetActivityRecommendationApiResponse(HttpStatusCode code, string content, ILoggerManager Logger) : base(code, content)
        {
            JArray resultObj = JArray.Parse(content);

            // A null parse result is tracked as a Log-category event with no extra properties, and
            // is still stored afterwards.
            if (resultObj == null)
            {
                Logger.TrackEvent(LogEnums.Category.Log.ToString(), "Get Recommendation API response content is null", new Dictionary<string, string>());
            }

            ResponseObject = resultObj;
        }
    }
}
