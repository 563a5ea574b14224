/*
 * Deletes one tracked event from a challenge with a DELETE request and reads back the deleted id
 * and a message. DeleteTrackingActivity formats the challenge id and the event id into the path.
 * The response comes from CreateResponse, which matches the cast on return.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Landedor.ApiClient.Model;
using Newtonsoft.Json.Linq;

namespace Landedor.ApiClient
{
	public class DeleteTrackingActivityApiRequest : ApiRequest
	{
		protected override HttpMethod HttpVerb => HttpMethod.Delete;

		internal DeleteTrackingActivityApiRequest(IUserAuthInfo settings, ILoggerManager logger)
			: base(settings, logger)
		{
		}

		public class DeleteTrackingActivityApiResponse : ApiResponse
		{
			public int ActivityDeletedId { get; private set; }
			public string Message { get; private set; }

			public DeleteTrackingActivityApiResponse(HttpStatusCode code, string content)
				: base(code, content)
			{
				// Both fields come from the top level of the reply, Data as an integer and Message
				// as text; a body that is not a JSON object makes JObject.Parse throw.
				var json = JObject.Parse(this.ResponseContent);
				ActivityDeletedId = json.Get<int>("Data");
				Message = json.Get<string>("Message");
			}
		}

		protected override ApiResponse CreateResponse(HttpStatusCode code, string content)
		{
			return new DeleteTrackingActivityApiResponse(code, content);
		}

		public virtual async Task<DeleteTrackingActivityApiResponse> DeleteTrackingActivity(UserChallenge challenge, int activityId)
		{

			// Both ids are turned into strings before formatting, so challenge Id 5 and activityId
			// 19 give api/activity/5/event/19.
			var response = await MakeApiRequestAsync(String.Format(GetRequestPath(), challenge.Id.ToString(), activityId.ToString()), true, HttpVerb).ConfigureAwait(continueOnCapturedContext: false);

			return (DeleteTrackingActivityApiResponse)response;
		}

		protected override string GetRequestPath()
		{
			return "api/activity/{0}/event/{1}";
		}
	}
}
