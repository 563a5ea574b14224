/*
 * Parses the body as a single JSON object and exposes it as ResponseObject. A null result is
 * tracked under the literal category name Error, not a LogEnums category.
 */
using System.Net;
using Newtonsoft.Json.Linq;
using Landedor.ApiClient.Analytics;
using System.Collections.Generic;

namespace Landedor.ApiClient
{
    public class GetRecommendationApiResponse : ApiResponse
    {
        public JObject ResponseObject;

        internal GetRecommendationApiResponse(HttpStatusCode code, string content, ILoggerManager Logger) : base(code, content)
        {
            JObject resultObj = JObject.Parse(ResponseContent);

            if (resultObj == null)
            {
                Logger.TrackEvent("Error", "Get Recommendation API response content is null", new Dictionary<string, string>());
            }

            ResponseObject = resultObj;
        }
    }
}
