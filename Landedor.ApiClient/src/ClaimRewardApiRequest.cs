/*
 * Claims a reward by POSTing to a path that carries the reward's level order, then reads a message
 * and a gift code from the JSON reply. PostClaimReward formats the path and the inherited request
 * call produces the reply through CreateResponse. The result is cast back to the nested
 * ClaimRewardApiResponse type.
 */
using Landedor.ApiClient.Model;
using Newtonsoft.Json.Linq;
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace Landedor.ApiClient
{
	public class ClaimRewardApiRequest : ApiRequest
	{
		protected override HttpMethod HttpVerb => HttpMethod.Post;

		internal ClaimRewardApiRequest(IUserAuthInfo settings, ILoggerManager logger)
			: base(settings, logger)
		{
		}
		public class ClaimRewardApiResponse : ApiResponse
		{
			public string ClaimCode { get; private set; }
			public string Message { get; private set; }

			public ClaimRewardApiResponse(HttpStatusCode code, string content)
				: base(code, content)
			{
				// JObject.Parse throws if the body is not a JSON object, so a non-JSON reply fails
				// here rather than leaving the fields empty.
				var json = JObject.Parse(this.ResponseContent);

				this.Message = json.Get<string>("Message");

				if(json.Get<JToken>("Data") != null)
				{
					var data = json.Get<JArray>("Data");
					// ClaimCode stays null when Data is absent or an empty array. Only the first
					// element is read and any others are ignored, and a first element that is not
					// an object makes the cast below throw.
					if (data.Count > 0)
					{
						var item = data[0];
						this.ClaimCode = ((JObject)item).Get<string>("gift_code");
					}
				}
			}
		}

		protected override ApiResponse CreateResponse(HttpStatusCode code, string content)
		{
			return new ClaimRewardApiResponse(code, content);
		}

		public virtual async Task<ClaimRewardApiResponse> PostClaimReward(Reward reward)
		{

			// For example, a LevelOrder of 3 gives api/rewards/claim/3.
			string path = String.Format(GetRequestPath(), reward.LevelOrder);

			var response = await MakeApiRequestAsync(path, true, this.HttpVerb, string.Empty).ConfigureAwait(continueOnCapturedContext: false);

			return (ClaimRewardApiResponse)response;
		}

		protected override string GetRequestPath()
		{
			return "api/rewards/claim/{0}";
		}
	}
}
