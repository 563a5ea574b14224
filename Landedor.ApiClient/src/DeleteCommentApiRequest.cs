/*
 * Deletes one comment from an activity with a DELETE request and reads back the deleted comment
 * id. DeleteComment fills both ids into the path template. The inherited request call builds the
 * reply through CreateResponse, and the final cast relies on that type.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Landedor.ApiClient.Model;
using Newtonsoft.Json.Linq;

namespace Landedor.ApiClient
{
	public class DeleteCommentApiRequest : ApiRequest
	{
		protected override HttpMethod HttpVerb => HttpMethod.Delete;

		internal DeleteCommentApiRequest(IUserAuthInfo settings, ILoggerManager logger)
			: base(settings, logger)
		{
		}

		public class DeleteCommentApiResponse : ApiResponse
		{
			public int CommentDeletedId { get; private set; }

			public DeleteCommentApiResponse(HttpStatusCode code, string content)
				: base(code, content)
			{
				var json = JObject.Parse(this.ResponseContent);
				// Data is read as an integer from the top level of the reply; a body that is not a
				// JSON object already makes JObject.Parse throw above.
				CommentDeletedId = json.Get<int>("Data");
			}
		}

		protected override ApiResponse CreateResponse(HttpStatusCode code, string content)
		{
			
			return new DeleteCommentApiResponse(code, content);
		}

		public virtual async Task<DeleteCommentApiResponse> DeleteComment(ActivityItem activityItem, int commentId)
		{
			// For example, activity Id 42 and commentId 7 give api/activity/42/comment/7.
			string path = String.Format(GetRequestPath(), activityItem.Id, commentId);

			var response = await MakeApiRequestAsync(path, true, HttpVerb).ConfigureAwait(continueOnCapturedContext: false);

			return (DeleteCommentApiResponse)response;
		}

		protected override string GetRequestPath()
		{
			return "api/activity/{0}/comment/{1}";
		}
	}
}
