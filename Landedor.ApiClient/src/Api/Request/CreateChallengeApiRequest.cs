/*
 * Creates a challenge on the API. The challenge's Guid and a fixed Fitbit type are packed into a
 * JSON body and posted to the challenge path under the Azure API base URL, and CreateResponse
 * wraps the reply.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Landedor.ApiClient.Model;
using Newtonsoft.Json.Linq;

namespace Landedor.ApiClient.Api.Request
{
	public class CreateChallengeApiRequest : ApiRequest
	{
		#region Constructors

		internal CreateChallengeApiRequest(IUserAuthInfo settings, ILoggerManager logger) : base(settings, logger)
		{
		}
		#endregion Constructors

		#region Properties

		protected override HttpMethod HttpVerb
		{
			get { return HttpMethod.Get; }
		}

		protected override string GetRequestPath()
		{
			return ApiConfig.ApiPathCreateChallenge;
		}
		#endregion Properties
		public virtual async Task<CreateChallengeApiResponse> CreateChallenge(UserChallenge challenge)
		{
			var requestObject = new JObject();
			requestObject["id"] = challenge.Guid;
			// Enum ToString yields the member name, so the type field is always the text Fitbit,
			// whatever the challenge holds.
			requestObject["type"] = RecommendationType.Fitbit.ToString();
			var requestBody = requestObject.ToString();
			// Post is passed explicitly, so the Get returned by HttpVerb does not decide this
			// call's method.
			var response = await MakeApiRequestAsync(ApiConfig.AzureApiBaseUrl + GetRequestPath(), true, HttpMethod.Post, requestBody);
			return (CreateChallengeApiResponse)response;
		}

		protected override ApiResponse CreateResponse(System.Net.HttpStatusCode code, string content)
		{
			return new CreateChallengeApiResponse(code, content);
		}
	}
}
