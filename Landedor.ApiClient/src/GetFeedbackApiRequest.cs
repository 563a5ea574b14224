/*
 * Fetches feedback for one recommendation with a GET request. GetFeedback fills the configured
 * feedback path template with the recommendation id and type, puts AzureApiBaseUrl in front, and
 * casts the result of MakeApiRequestAsync to GetFeedbackApiResponse, which CreateResponse builds
 * from the status code and body.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Landedor.ApiClient.Model;

namespace Landedor.ApiClient
{
    public class GetFeedbackApiRequest : ApiRequest
    {
        internal GetFeedbackApiRequest(IUserAuthInfo context, ILoggerManager logger) : base(context,logger)
        { }

        protected override HttpMethod HttpVerb
        {
            get { return HttpMethod.Get; }
        }

        public virtual async Task<GetFeedbackApiResponse> GetFeedback(int recommendationId, RecommendationType type)
        {
            // string.Format writes the enum by its name, not its number, so {1} receives the
            // type's name.
            var url = string.Format(GetRequestPath(), recommendationId, type);
            var response = await MakeApiRequestAsync(ApiRequest.ApiConfig.AzureApiBaseUrl + url, true, HttpMethod.Get);
            return (GetFeedbackApiResponse)response;
        }

        protected override ApiResponse CreateResponse(HttpStatusCode code, string content)
        {
            return new GetFeedbackApiResponse(code, content);
        }

        protected override string GetRequestPath()
        {
            return ApiRequest.ApiConfig.ApiGetRecommendationFeedback;
        }
    }
}
