/*
 * Fetches a user's feedback for one recommendation in one category. GetRecommendationFeedback
 * fills the id and category into a query string, puts AzureApiBaseUrl in front, and casts the
 * result; the nested response deserializes the whole body straight into a Feedback with
 * JsonConvert instead of walking a Data wrapper.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Landedor.ApiClient.Model;

namespace Landedor.ApiClient
{
    public class GetRecommendationFeedbackApiRequest : ApiRequest
    {
        public GetRecommendationFeedbackApiRequest(IUserAuthInfo settings, ILoggerManager logger) : base(settings, logger)
        { }

        protected override HttpMethod HttpVerb
        {
            get
            {
                return HttpMethod.Get;
            }
        }

        public virtual async Task<GetRecommendationFeedbackApiResponse> GetRecommendationFeedback(string recommendationId, FeedbackCategory type)
        {
            // string.Format does no URL escaping, so recommendationId must already be URL-safe;
            // the category goes in by enum name, not number.
            var url = string.Format(GetRequestPath(), recommendationId, type.ToString());
            var response = await MakeApiRequestAsync(ApiRequest.ApiConfig.AzureApiBaseUrl + url, true, HttpVerb);
            return (GetRecommendationFeedbackApiResponse)response;
        }

        protected override ApiResponse CreateResponse(HttpStatusCode code, string content)
        {
            return new GetRecommendationFeedbackApiResponse(code, content);
        }

        protected override string GetRequestPath()
        {
            return "survey/recommendations/feedback?id={0}&type={1}";
        }

        public class GetRecommendationFeedbackApiResponse : ApiResponse
        {
            public Feedback RecommendationFeedback { get; private set; }

            public GetRecommendationFeedbackApiResponse(HttpStatusCode code, string content)
                : base(code, content)
            {
                // When ResponseContent is null, RecommendationFeedback is left null, so callers
                // must check it before use.
                if (this.ResponseContent != null)
                {
                    this.RecommendationFeedback = JsonConvert.DeserializeObject<Feedback>(this.ResponseContent);
                }
            }
        }
    }
}
