using System;
using System.Globalization;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

using Newtonsoft.Json;
using Landedor.ApiClient.Model;

namespace Landedor.ApiClient
{
    public class GetRecommendationApiRequest : ApiRequest
    {
        public GetRecommendationApiRequest(IUserAuthInfo settings, ILoggerManager logger) : base(settings, logger)
        {}

        protected override HttpMethod HttpVerb
        {
            get { return HttpMethod.Get; }
        }

        public async Task<GetRecommendationApiResponse> GetRecommendation()
        {
            var response = await MakeApiRequestAsync(GetRequestPath(), true, HttpMethod.Get);
            return (GetRecommendationApiResponse)response;
        }

        protected override ApiResponse CreateResponse(HttpStatusCode code, string content)
        {
            return new GetRecommendationApiResponse(code, content, Logger);
        }

        protected override string GetRequestPath()
        {
            // GetRequestPath returns the full URL here, base included. The date is rebuilt on
            // every call from the device's local clock, written the same on every culture.
            return ApiRequest.ApiConfig.AzureApiBaseUrl + ApiRequest.ApiConfig.ApiRecommendation + "?date=" + DateTime.Now.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture);
        }
    }
}
