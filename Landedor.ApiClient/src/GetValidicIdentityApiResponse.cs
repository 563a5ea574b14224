/*
 * Parses the body as a JSON object and copies its ValidicId, ValidicOrgId and AccessToken fields
 * into the three string properties. A null parse result is reported through the logger before the
 * fields are read.
 */
using System.Net;
using Landedor.ApiClient.Analytics;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
namespace Landedor.ApiClient
{
    public class GetValidicIdentityApiResponse : ApiResponse
    {
        public string ValidicUserId { get; set; }
        public string ValidicOrganizationId { get; set; }
        public string ValidicAccessToken { get; set; }

        internal GetValidicIdentityApiResponse(HttpStatusCode code, string content, ILoggerManager logger)
            : base(code, content)
        {
            JObject responseObject = JObject.Parse(ResponseContent);
            if (responseObject == null)
            {
                logger.TrackEvent(LogEnums.Category.Log.ToString(), "GetValidicIdentify API response content is null", new Dictionary<string, string>());
            }

            // Each key is indexed directly and then converted with ToString, so the body must
            // contain all three keys.
            ValidicUserId = responseObject["ValidicId"].ToString();
            ValidicOrganizationId = responseObject["ValidicOrgId"].ToString();
            ValidicAccessToken = responseObject["AccessToken"].ToString();
        }
    }
}
