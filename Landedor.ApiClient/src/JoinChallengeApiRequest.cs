/*
 * Joins one challenge with a POST. JoinChallenge fills the configured body template with the
 * challenge id, its type as a number, the action word and the privacy setting, posts it to the
 * activity's join path, and casts the result; the nested response rebuilds the challenge from
 * Data.Item of the reply, leaving Challenge null when either level comes back null.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Landedor.ApiClient.Model;

namespace Landedor.ApiClient
{
    public class JoinChallengeApiRequest : ApiRequest
    {
        internal JoinChallengeApiRequest(IUserAuthInfo settings, ILoggerManager logger) : base(settings, logger)
        { }

        protected override HttpMethod HttpVerb
        {
            get
            {
                return HttpMethod.Post;
            }
           
        }

        public virtual async Task<JoinChallengeApiResponse> JoinChallenge(UserChallenge challenge, PrivacyToggle privacyToggle)
        {
            // Slots: {0} is the id, {1} the challenge's own type as an int, {2} "Join" and {3} the
            // privacy toggle's numeric value as text. Unlike the hide request, the type comes from
            // the challenge rather than a fixed value. challenge must not be null.
            var postBody = string.Format(ApiRequest.ApiConfig.ApiPostBodyJoinLeaveChallenge, challenge.Id, (int)challenge.Type, "Join", ((int)privacyToggle).ToString());

            // {1} in the path takes the lowercase "join", so Id 42 gives api/activity/42/join.
            var response = await MakeApiRequestAsync(string.Format(GetRequestPath(), challenge.Id, "join"),true, HttpVerb, postBody);
            return (JoinChallengeApiResponse)response;
        }

        protected override ApiResponse CreateResponse(HttpStatusCode code, string content)
        {
            return new JoinChallengeApiResponse(code, content);
        }

        protected override string GetRequestPath()
        {
            return "api/activity/{0}/{1}";
        }

        public class JoinChallengeApiResponse : ApiResponse
        {
            public UserChallenge Challenge { get; private set; }

            public JoinChallengeApiResponse(HttpStatusCode code, string content)
                : base(code, content)
            {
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
