/*
 * Hides one challenge for the user with a POST. HideChallenge builds a body from a configured
 * template and the challenge id, posts it to the activity's hide path, and casts the result; the
 * nested response reads Data.Item from the reply and rebuilds the updated challenge from it.
 * Challenge stays null when Data or Item comes back null, so callers can't assume the reply
 * carries the challenge.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Landedor.ApiClient.Model;

namespace Landedor.ApiClient
{
    public class HideChallengeApiRequest : ApiRequest
    {
        internal HideChallengeApiRequest(IUserAuthInfo settings, ILoggerManager logger) : base(settings, logger)
        { }

        protected override HttpMethod HttpVerb
        {
            get
            {
                return HttpMethod.Post;
            }
        }

        public virtual async Task<HideChallengeApiResponse> HideChallenge(UserChallenge challenge)
        {
            // The id fills {0}, the type ChallengeGoal fills {1} and the action name fills {2} of the
            // configured body template. The id also goes into the path, so both must name the same
            // challenge.
            var postBody = string.Format(ApiRequest.ApiConfig.ApiPostBodyHideChallenge, challenge.Id, (int)ChallengeType.ChallengeGoal, "hidechallenge");

            // With Id 42 the path is api/activity/42/hide. challenge must not be null, because Id
            // is read while the body is built, before any request is sent.
            var response = await MakeApiRequestAsync(string.Format(GetRequestPath(), challenge.Id),true, HttpVerb, postBody);
            return (HideChallengeApiResponse)response;
        }

        protected override ApiResponse CreateResponse(HttpStatusCode code, string content)
        {
            return new HideChallengeApiResponse(code, content);
        }

        protected override string GetRequestPath()
        {
            return "api/activity/{0}/hide";
        }

        public class HideChallengeApiResponse : ApiResponse
        {
            public UserChallenge Challenge { get; private set; }

            public HideChallengeApiResponse(HttpStatusCode code, string content)
                : base(code, content)
            {
                // ResponseContent is parsed with no prior check; a body that isn't a JSON object
                // makes the constructor throw.
                var jsonResponse = Newtonsoft.Json.Linq.JObject.Parse(this.ResponseContent);

                if (jsonResponse != null)
                {
                    var data = jsonResponse.Get<Newtonsoft.Json.Linq.JObject>("Data");
                    if (data != null)
                    {
                        var activity = data.Get<Newtonsoft.Json.Linq.JObject>("Item");
                        if (activity != null)
                        {
                            this.Challenge = UserChallenge.FromJson(activity, true);
                        }
                    }
                }
            }
        }
    }
}
