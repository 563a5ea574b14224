/*
 * Loads one page of a challenge's activity feed with a GET and turns each returned item into an
 * ActivityItem. GetActivityFeedForChallenge formats the challenge id, the page number and the
 * filter into a query string. The reply is built through CreateResponse and cast back to the
 * nested response type. Its Activities list keeps the order of the JSON array.
 */
using Landedor.ApiClient.Model;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace Landedor.ApiClient
{
	public class GetActivityFeedForChallengeApiRequest : ApiRequest
	{
		protected override HttpMethod HttpVerb => HttpMethod.Get;

		internal GetActivityFeedForChallengeApiRequest(IUserAuthInfo settings, ILoggerManager logger)
			: base(settings, logger)
		{
		}

		public class GetActivityFeedForChallengeApiResponse : ApiResponse
		{
			public List<ActivityItem> Activities { get; private set; }

			public GetActivityFeedForChallengeApiResponse(HttpStatusCode code, string content)
				: base(code, content)
			{
				// Activities is created before parsing, so callers get an empty list rather than
				// null when the reply has no Data array.
				Activities = new List<ActivityItem>();
				var json = JObject.Parse(this.ResponseContent);


				if (json != null)
				{
					var data = json.Get<JArray>("Data");

					if (data != null)
					{
						foreach (var item in data)
						{
							// Each element is cast to JObject, so a non-object entry throws
							// InvalidCastException and no list is returned for the page.
							Activities.Add(ActivityItem.FromJson((JObject)item));
						}
					}
				}
			}
		}

		protected override ApiResponse CreateResponse(HttpStatusCode code, string content)
		{
			return new GetActivityFeedForChallengeApiResponse(code, content);
		}

		public virtual async Task<GetActivityFeedForChallengeApiResponse> GetActivityFeedForChallenge(UserChallenge challenge, int page, ActivityFilter activityFilter)
		{
			// The filter enum is sent as its integer value: challenge Id 12, page 2 and a filter
			// whose value is 1 give api/activity/12/events?page=2&activity_filter=1.
			var response = await MakeApiRequestAsync(String.Format(GetRequestPath(), challenge.Id , page, (int)activityFilter), true, HttpVerb).ConfigureAwait(continueOnCapturedContext: false);

			return (GetActivityFeedForChallengeApiResponse)response;
		}

		protected override string GetRequestPath()
		{
			return "api/activity/{0}/events?page={1}&activity_filter={2}";
		}
	}
}
