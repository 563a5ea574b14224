/*
 * Loads one challenge by id with a GET whose query fixes the types, status, attributes and
 * contents values, and turns the first returned item into a UserChallenge. GetRequestPath builds a
 * template that still holds a {0} placeholder, and GetChallengeForUser fills that placeholder with
 * the id. The reply is built through CreateResponse, and the optional cancellation token is passed
 * on to the inherited request call.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Landedor.ApiClient.Model;
using Newtonsoft.Json.Linq;

namespace Landedor.ApiClient
{
	public class GetChallengeForUserApiRequest : ApiRequest
	{

		protected override HttpMethod HttpVerb => HttpMethod.Get;

		internal GetChallengeForUserApiRequest(IUserAuthInfo settings, ILoggerManager logger)
			: base(settings, logger)
		{
		}

		public class GetChallengeForUserApiResponse : ApiResponse
		{

			public UserChallenge Challenge { get; private set; }
			public JObject ChallengeJson { get; private set; }

			public GetChallengeForUserApiResponse(HttpStatusCode code, string content)
				: base(code, content)
			{
				var json = JObject.Parse(this.ResponseContent);

				if (json != null)
				{
					var data = json.Get<JArray>("Data");

					// An absent or empty Data array leaves both Challenge and ChallengeJson null
					// and stops parsing, so callers see a null Challenge rather than an exception.
					if (data == null || data.Count.Equals(0))
					{
						this.Challenge = null;
						return;
					}

					// Only the first element is used, and its raw JSON is kept alongside the
					// parsed challenge.
					this.ChallengeJson = (JObject)data[0];

					this.Challenge = UserChallenge.FromJson(this.ChallengeJson, true);

				}
			}
		}

		protected override ApiResponse CreateResponse(HttpStatusCode code, string content)
		{
			return new GetChallengeForUserApiResponse(code, content);
		}

		public virtual async Task<GetChallengeForUserApiResponse> GetChallengeForUser(string id, CancellationToken cancellationToken = default)
		{
			string path = String.Format(GetRequestPath(), id);

			var response = await MakeApiRequestAsync(path, true, HttpVerb, cancellationToken: cancellationToken).ConfigureAwait(continueOnCapturedContext: false);

			return (GetChallengeForUserApiResponse)response;
		}

		protected override string GetRequestPath()
		{
			// The first argument is the literal text {0}, so the placeholder survives this Format
			// call. With a contents value N the result is
			// api/activity/{0}?types=5&status=0&attributes=0&contents=N, and an id of abc then
			// gives api/activity/abc?types=5&status=0&attributes=0&contents=N.
			return String.Format("api/activity/{0}?types={1}&status={2}&attributes={3}&contents={4}", 
				"{0}", 
				5,
				0,
				0,
				(int)UserChallengeContents.DefaultChallenge);
		}
	}
}
