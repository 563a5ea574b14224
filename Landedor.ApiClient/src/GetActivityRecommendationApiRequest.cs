/*
 * Fetches activity recommendations with a GET to a URL built on ApiConfig.AzureApiBaseUrl rather
 * than on a relative path. Parsing is left to GetActivityRecommendationApiResponse, which receives
 * the Logger.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Landedor.ApiClient.Model;
using Newtonsoft.Json.Linq;

namespace Landedor.ApiClient
{
	public class GetActivityRecommendationApiRequest : ApiRequest
	{

		protected override HttpMethod HttpVerb => HttpMethod.Get;

		internal GetActivityRecommendationApiRequest(IUserAuthInfo context, ILoggerManager logger)
			: base(context, logger)
		{
		}

		public async Task<GetActivityRecommendationApiResponse> GetActivityRecommendations()
		{
			// Passes HttpMethod.Get directly, the same value HttpVerb returns. The method is not
			// virtual, so unlike the other request methods here it cannot be overridden in a
			// subclass.
			var response = await MakeApiRequestAsync(GetRequestPath(), true, HttpMethod.Get).ConfigureAwait(continueOnCapturedContext: false);

			return (GetActivityRecommendationApiResponse)response;
		}

		protected override ApiResponse CreateResponse(HttpStatusCode code, string content)
		{
			return new GetActivityRecommendationApiResponse(code, content, Logger);
		}

		protected override string GetRequestPath()
		{
			// The count is fixed at 3 in the query string.
			return ApiConfig.AzureApiBaseUrl + "recommendations/activities?count=3";
		}
	}
}
