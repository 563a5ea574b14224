/*
 * Holds several activity request types that each follow one pattern on top of ApiRequest. Each
 * overrides HttpVerb, GetRequestPath and CreateResponse. Each public call method fills the path
 * template and usually a body template from ApiConfig, then sends them through
 * MakeApiRequestAsync. It then casts the result to the nested response type that its own
 * CreateResponse builds. Every response type parses ResponseContent as JSON in its constructor and
 * exposes the fields it finds as read-only properties.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Landedor.ApiClient.Analytics;
using Landedor.ApiClient.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Landedor.ApiClient
{
	/// <summary>
	/// Submits a POST request to leave a challenge task.
	/// </summary>
	public class LeaveChallengeApiRequest : ApiRequest
    {
		/// <summary>
		/// Reads "Data.Item" into Challenge. If either object is missing, Challenge stays null, but
		/// content that is not valid JSON makes JObject.Parse throw.
		/// </summary>
		public class LeaveChallengeApiResponse : ApiResponse
		{
			public UserChallenge Challenge { get; private set; }

			public LeaveChallengeApiResponse(HttpStatusCode code, string content) : base (code, content)
			{
				var obj = JObject.Parse(ResponseContent);

				var data = obj?.Get<JObject>("Data");
				if (data != null)
				{
					var challengeObj = data?.Get<JObject>("Item");

					if (challengeObj != null)
						Challenge = UserChallenge.FromJson(challengeObj);
				}
			}
		}

		/// <summary>
		/// Constructor
		/// </summary>
		internal LeaveChallengeApiRequest(IUserAuthInfo settings, ILoggerManager logger)
			: base(settings, logger)
		{
		}

	    protected override HttpMethod HttpVerb => HttpMethod.Post;

	    public virtual async Task<LeaveChallengeApiResponse> LeaveChallenge(UserChallenge challenge)
	    {
		    // Fills the join/leave body template with the challenge id, the numeric challenge
		    // type, the action word "Leave" and "0".
		    var postBody = string.Format(ApiConfig.ApiPostBodyJoinLeaveChallenge, challenge.Id, (int)challenge.Type, "Leave", "0");
			
		    // The path template becomes, for example, "api/activity/42/Leave" for challenge Id 42.
		    // ConfigureAwait(false) lets the continuation run off the caller's context.
		    var response = await MakeApiRequestAsync(string.Format(GetRequestPath(), challenge.Id, "Leave"), true, HttpVerb, postBody).ConfigureAwait(false);

		    // The cast only succeeds because CreateResponse in this class builds a
		    // LeaveChallengeApiResponse.
		    return (LeaveChallengeApiResponse) response;
		}

		protected override ApiResponse CreateResponse(HttpStatusCode code, string content)
		{
			return new LeaveChallengeApiResponse(code, content);
		}

	    protected override string GetRequestPath()
		{
			return "api/activity/{0}/{1}";
		}
	}

	public class PostCommentApiRequest : ApiRequest
	{
		public class PostCommentApiResponse : ApiResponse
		{
			/// <summary>
			/// Stays 0 when the reply has no "Data" or no "Data.Token" object.
			/// </summary>
			public int CommentPostedId { get; private set; }

			public PostCommentApiResponse(HttpStatusCode code, string content) : base(code, content)
			{
				var obj = JObject.Parse(ResponseContent);

				var data = obj?.Get<JObject>("Data");
				if (data != null)
				{
					var tokenObj = data?.Get<JObject>("Token");

					if (tokenObj != null)
						CommentPostedId = tokenObj.Get<int>("Id");
				}
			}
		}

		/// <summary>
		/// Constructor
		/// </summary>
		internal PostCommentApiRequest(IUserAuthInfo settings, ILoggerManager logger) : base(settings, logger)
		{
		}
		
		protected override HttpMethod HttpVerb => HttpMethod.Post;

		public virtual async Task<PostCommentApiResponse> PostComment(UserChallenge challenge, ActivityItem activity, string commentText, DateTime time)
		{

			// For challenge Id 7 the path is "api/activity/7/comment".
			var path = string.Format(GetRequestPath(), challenge.Id);

			// The invariant culture keeps the timestamp layout the same on every device.
			var timestamp = time.ToString(CultureInfo.InvariantCulture);

			// The comment text goes through CleanString before it is placed in the body, next to
			// the activity id, the timestamp and the challenge id.
			var postBody = string.Format(ApiConfig.ApiPostBodyInsertComment, activity.Id, timestamp, CleanString(commentText), challenge.Id);

			// There is no ConfigureAwait(false) here, so the continuation resumes on the caller's
			// captured context.
			var response =
				await MakeApiRequestAsync(path, true, HttpVerb, postBody);

			return (PostCommentApiResponse) response;
		}

		protected override ApiResponse CreateResponse(HttpStatusCode code, string content)
		{
			return new PostCommentApiResponse(code, content);
		}

		protected override string GetRequestPath()
		{
			return "api/activity/{0}/comment";
		}
	}

	public class PostFeedbackApiRequest : ApiRequest
	{
		/// <summary>
		/// Constructor
		/// </summary>
		internal PostFeedbackApiRequest(IUserAuthInfo context, ILoggerManager logger) : base(context, logger)
		{
		}
		protected override HttpMethod HttpVerb => HttpMethod.Post;

		/// <summary>
		/// Posts to the caller-supplied URL instead of GetRequestPath. Any exception from
		/// serializing, sending or casting is logged as a Warning and turned into a null return, so
		/// callers must check for null.
		/// </summary>
		public virtual async Task<PostFeedbackApiResponse> PostFeedback(string postFeedbackUrl, IFeedback feedbackObject)
		{
			try
			{
				string postData = JsonConvert.SerializeObject(feedbackObject);
				var response =
					await MakeApiRequestAsync(postFeedbackUrl, true, HttpMethod.Post, postData);
				return ((PostFeedbackApiResponse) response);
			}
			catch (Exception e)
			{
				Logger.Report(e, new Dictionary<string, string> { { "Message", "Error serializing feedback and posting"} }, LogEnums.Severity.Warning);
			}

			return null;
		}

		protected override ApiResponse CreateResponse(HttpStatusCode code, string content)
		{
			// Unlike the other response types, this one receives the request's Logger.
			return new PostFeedbackApiResponse(code, content, Logger);
		}

		protected override string GetRequestPath()
		{
			// Returns null because PostFeedback supplies the full URL on each call.
			return null;
		}
	}

	/// <summary>
    /// A Landedor API Request for submitting a new tracking data event.
    /// </summary>
    public class PostTrackingActivityApiRequest : ApiRequest
    {
	    public class PostTrackingActivityApiResponse : ApiResponse
	    {
		    /// <summary>
		    /// The server's integer "MessageType" is cast straight to these values. An unknown
		    /// number still casts without error and simply matches no named member.
		    /// </summary>
		    public enum PostTrackingActivityMessageType
		    {
			    MetGoal = 0,
			    EarnedPoints = 1,
			    PromotedLevel = 2,
			    EarnedTrackingPoints = 3,
			    EarnedReward = 4
		    }

		    public class PostTrackingActivityMessage
		    {
			    public string MessageText { get; private set; }
			    public PostTrackingActivityMessageType MessageType { get; private set; }

			    public static PostTrackingActivityMessage FromJson(JObject jobj)
			    {
				    var obj = new PostTrackingActivityMessage();

				    obj.MessageType = (PostTrackingActivityMessageType) jobj.Get<int>("MessageType");
				    obj.MessageText = jobj.Get<string>("MessageText");

				    return obj;
			    }
		    }

		    public UserChallenge Challenge { get; private set; }
		    public string Message { get; private set; }
		    public int ActivityPostedId { get; private set; }
		    public int PointsEarned { get; private set; }
		    public int TotalPoints { get; private set; }
		    public string LevelName { get; private set; }
		    public int LevelOrder { get; private set; }
		    public bool LevelChanged { get; private set; }
		    public string SubgroupName { get; private set; }
		    public int TargetedLevelId { get; private set; }
		    public List<PostTrackingActivityMessage> Messages { get; private set; }

		    /// <summary>
		    /// Message is read first because it decides whether the "Data" payload is parsed at
		    /// all.
		    /// </summary>
		    public PostTrackingActivityApiResponse(HttpStatusCode code, string content) : base(code, content)
		    {
			    var obj = JObject.Parse(this.ResponseContent);

				Message = obj.Get<string>("Message");

			    // When "Data" is absent or Message contains "failed", the numeric properties stay
			    // 0, the strings stay null and Messages stays null rather than empty.
			    if (obj.Get<JToken>("Data") != null && !Message.Contains("failed"))
				{
					var dataObj = obj.Get<JObject>("Data").Get<JObject>("TrackingActionFeedback");

				    ActivityPostedId = dataObj.Get<int>("ActivityId");

				    PointsEarned = dataObj.Get<int>("TotalPointsEarned");

				    var curStateObj = dataObj.Get<JObject>("CurrentState");

			        TotalPoints = curStateObj.Get<int>("Points");
					LevelName = curStateObj.Get<string>("LevelName");
					LevelOrder = curStateObj.Get<int>("LevelOrder");
					LevelChanged = curStateObj.Get<bool>("LevelChanged");
					SubgroupName = curStateObj.Get<string>("SubgroupName");

					int tid;
					// TargetedLevelId is read as a string and parsed. For example, "12" gives 12,
					// while a missing or non-numeric value leaves it at 0.
					var res = Int32.TryParse(dataObj.Get<JObject>("CurrentState").Get<string>("TargetedLevelId"), out tid);
					if(res)
						TargetedLevelId = tid;

					// The list is created before the array is checked, so a successful reply
					// without "Messages" still yields an empty list.
					Messages = new List<PostTrackingActivityMessage>();
				    var thresholdMessages = dataObj.Get<JArray>("Messages");
				    if (thresholdMessages != null)
				    {
					    foreach (var messageToken in thresholdMessages)
					    {
						    var jobj = (JObject) messageToken;
						    Messages.Add(PostTrackingActivityMessage.FromJson(jobj));
					    }
				    }

				    // The challenge comes from "Data.Item", a sibling of "TrackingActionFeedback",
				    // not from inside it.
				    var challengeObj = obj.Get<JObject>("Data").Get<JObject>("Item");

					Challenge = UserChallenge.FromJson(challengeObj);
			    }
		    }
	    }

		/// <summary>
		/// Constructor
		/// </summary>
		internal PostTrackingActivityApiRequest(IUserAuthInfo settings, ILoggerManager logger)
			: base(settings, logger)
		{
		}

	    protected override HttpMethod HttpVerb => HttpMethod.Post;

	    /// <summary>
	    /// Takes a numeric amount. today keeps only the date part of trackDate, while time is the
	    /// current UTC moment in the form yyyy-MM-ddTHH:mm:ss.
	    /// </summary>
	    public virtual async Task<PostTrackingActivityApiResponse> PostTrackingActivity(UserChallenge challenge, float howMany, string commentText, DateTime trackDate)
	    {
		    var today = trackDate.ToString("yyyy-MM-dd");
		    var time = DateTime.UtcNow.ToString("yyyy-MM-dd") + "T" + DateTime.UtcNow.ToString("HH:mm:ss");
			var requestPath = string.Format(GetRequestPath(), challenge.Id);
			
			commentText = CleanString(commentText);
		    // The challenge's display unit also goes through CleanString before it reaches the
		    // body.
		    var dispUnit = CleanString(challenge.DispUnit);

			// InvariantCulture makes howMany use a '.' separator, so 2.5 is written as "2.5" and
			// not "2,5" on devices with a comma locale.
			var postBody = string.Format(CultureInfo.InvariantCulture, ApiConfig.ApiPostBodyPostTrackingActivity, challenge.Id, (int)challenge.Type,
			    (int)challenge.PrivacyFlag,
			    challenge.ChallengeType, dispUnit, today, time, howMany, commentText);

			var response =
			    await MakeApiRequestAsync(requestPath, true, HttpVerb, postBody).ConfigureAwait(false);

		    return (PostTrackingActivityApiResponse) response;
	    }

		/// <summary>
		/// Takes a yes/no amount, which string.Format writes as "True" or "False". A partnerId
		/// above 0 selects the partner template with partnerId as an extra argument, and 0 or below
		/// falls back to the standard template.
		/// </summary>
		public virtual async Task<PostTrackingActivityApiResponse> PostTrackingActivity(UserChallenge challenge, bool howMany, string commentText, DateTime trackDate, int partnerId = 0)
		{
			var today = trackDate.ToString("yyyy-MM-dd");
			var time = DateTime.UtcNow.ToString("yyyy-MM-dd") + "T" + DateTime.UtcNow.ToString("HH:mm:ss");
			var requestPath = string.Format(GetRequestPath(), challenge.Id);

			commentText = CleanString(commentText);
			var dispUnit = CleanString(challenge.DispUnit);

			// Neither template call passes a culture, so the current culture applies to any
			// formatting here.
			var postBody = partnerId > 0 ? string.Format(ApiConfig.ApiPostBodyPostPartnerTrackingActivity, challenge.Id, (int)challenge.Type,
				(int)challenge.PrivacyFlag,
				challenge.ChallengeType, dispUnit, today, time, howMany, commentText, partnerId) : 
				string.Format(ApiConfig.ApiPostBodyPostTrackingActivity, challenge.Id, (int)challenge.Type,
					(int)challenge.PrivacyFlag,
					challenge.ChallengeType, dispUnit, today, time, howMany, commentText);

			var response =
				await MakeApiRequestAsync(requestPath, true, HttpVerb, postBody).ConfigureAwait(false);

			return (PostTrackingActivityApiResponse)response;
		}

		/// <summary>
		/// Every reply, including failures, goes through the parsing constructor, so reply content
		/// must be valid JSON.
		/// </summary>
		protected override ApiResponse CreateResponse(HttpStatusCode code, string content)
	    {
		    return new PostTrackingActivityApiResponse(code, content);
	    }

	    protected override string GetRequestPath()
	    {
		    return "api/activity/{0}/event";
	    }

    }

	/// <summary>
	/// Submits a POST request to change activity privacy settings.
	/// </summary>
	public class UpdatePrivacyToggleApiRequest : ApiRequest
	{

		public class UpdatePrivacyToggleApiResponse : ApiResponse
		{
			/// <summary>
			/// Taken directly from the boolean "Data" field of the reply.
			/// </summary>
			public bool ToggleWasUpdated { get; private set; }

			public UpdatePrivacyToggleApiResponse(HttpStatusCode code, string content) : base(code, content)
			{
				var obj = JObject.Parse(ResponseContent);
				ToggleWasUpdated = obj.Get<bool>("Data");
			}
		}

		/// <summary>
		/// Constructor
		/// </summary>
		internal UpdatePrivacyToggleApiRequest(IUserAuthInfo settings, ILoggerManager logger)
			: base(settings, logger)
		{
		}
		/// <summary>
		/// Uses PUT, not POST, and sends no body.
		/// </summary>
		protected override HttpMethod HttpVerb => HttpMethod.Put;

		public virtual async Task<UpdatePrivacyToggleApiResponse> UpdatePrivacyToggle(UserChallenge challenge, PrivacyToggle newValue)
		{
			// The privacy value travels in the query string. For example, challenge 42 with a
			// toggle whose numeric value is 1 gives "api/activity/42/settings?privacyflag=1".
			var path = string.Format(this.GetRequestPath(), challenge.Id.ToString(), ((int)newValue).ToString());

			var response =
				await MakeApiRequestAsync(path, true, HttpVerb);

			return (UpdatePrivacyToggleApiResponse)response;
		}

		protected override ApiResponse CreateResponse(HttpStatusCode code, string content)
		{
			return new UpdatePrivacyToggleApiResponse(code, content);
		}

		protected override string GetRequestPath()
		{
			// {0} is the challenge id and {1} is the integer value of the PrivacyToggle.
			return "api/activity/{0}/settings?privacyflag={1}";
		}
	}
}
