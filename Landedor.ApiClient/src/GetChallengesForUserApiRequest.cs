/*
 * Fetches a user's challenge list from the activities endpoint in four variants that differ only
 * in the status, attributes and contents query values. Each public method first sets HasFullData,
 * then sends its path; CreateResponse passes that flag into the response it builds. The response
 * parses the Data array into parallel lists of raw JSON objects and UserChallenge objects.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Landedor.ApiClient.Model;
using Newtonsoft.Json.Linq;

namespace Landedor.ApiClient
{
	public class GetChallengesForUserApiRequest : ApiRequest
	{
		private string ApiPathUserActiveChallengesHeaderData =
			$"api/activities/?types=5&status={(int)UserChallengeStatus.InProgress}&attributes=1&contents={(int)UserChallengeContents.ActiveChallengesHeaderData}";

		private string ApiPathUserAvailableChallengesLightweight =
			$"api/activities/?types=5&status={(int)UserChallengeStatus.NeverJoined}&attributes=1&contents={(int)UserChallengeContents.Attributes}";

		private string
			ApiPathUserAvailableChallenges =
				$"api/activities/?types=5&status={(int)UserChallengeStatus.NeverJoined}&attributes=0&contents={(int)UserChallengeContents.DefaultAvailableChallenges}";

		internal GetChallengesForUserApiRequest(IUserAuthInfo settings, ILoggerManager logger) :
			base(settings, logger)
		{
		}

		/// <summary>
		/// Shared between the request methods and CreateResponse: it is true for the two full
		/// variants and false for the two lightweight ones.
		/// </summary>
		bool HasFullData { get; set; }

		protected override HttpMethod HttpVerb => HttpMethod.Get;


		#region Main Methods

		public virtual async Task<GetChallengesForUserApiResponse> GetChallengesForUserAsync()
		{
			HasFullData = true;
			// GetRequestPath supplies the in-progress path with the default active contents,
			// making this the full counterpart of GetChallengeHeadersForUserAsync.
			return (GetChallengesForUserApiResponse) await MakeApiRequestAsync(GetRequestPath());
		}

		public virtual async Task<GetChallengesForUserApiResponse> GetAvailableChallengesForUserAsync()
		{
			HasFullData = true;
			return (GetChallengesForUserApiResponse) await MakeApiRequestAsync(ApiPathUserAvailableChallenges);
		}

		#endregion

		#region Lightweight Versions

		public virtual async Task<GetChallengesForUserApiResponse> GetChallengeHeadersForUserAsync()
		{
			HasFullData = false;
			return (GetChallengesForUserApiResponse) await MakeApiRequestAsync(ApiPathUserActiveChallengesHeaderData);
		}

		public virtual async Task<GetChallengesForUserApiResponse>
			GetLightweightAvailableChallengesForUserAsync()
		{
			HasFullData = false;
			return (GetChallengesForUserApiResponse) await MakeApiRequestAsync(ApiPathUserAvailableChallengesLightweight);
		}

		#endregion


		protected override ApiResponse CreateResponse(HttpStatusCode code, string content)
		{
			return new GetChallengesForUserApiResponse(code, content, HasFullData);
		}

		protected override string GetRequestPath()
		{
			return
				$"api/activities/?types=5&status={(int)UserChallengeStatus.InProgress}&attributes=1&contents={(int)UserChallengeContents.DefaultActiveChallenges}";
		}

		#region Inner Types
		public class GetChallengesForUserApiResponse : ApiResponse
		{
			public List<UserChallenge> Challenges { get; private set; }

			public List<JObject> ChallengesJson { get; private set; }

			/// <summary>
			/// Both lists start empty, so a body without a Data array yields empty lists rather
			/// than null.
			/// </summary>
			public GetChallengesForUserApiResponse(HttpStatusCode code, string content, bool hasFullData) : base(code,
				content)
			{
				Challenges = new List<UserChallenge>();
				ChallengesJson = new List<JObject>();

				// JObject.Parse throws when the content is not a JSON object, so the constructor
				// fails on such a body.
				JObject responseJson = JObject.Parse(ResponseContent);
				JArray dataArrayJson = responseJson?.Get<JArray>("Data");
				if (dataArrayJson == null) return;
				foreach (var userChallengeJson in dataArrayJson)
				{
					if (userChallengeJson == null) continue;
					// A non-object entry makes this cast throw. Because each entry is added to
					// both lists in turn, the same index matches in ChallengesJson and Challenges.
					ChallengesJson.Add((JObject) userChallengeJson);
					UserChallenge challenge = UserChallenge.FromJson((JObject) userChallengeJson, true);
					challenge.HasFullData = hasFullData;
					Challenges.Add(challenge);
				}
			}
		}

		#endregion
	}
}
