/*
 * Loads the leaderboard of one challenge. GetLeaderboardForChallenge rejects null arguments before
 * any request is built, fills the activity path with the challenge id and the leaderboard type
 * name, and casts the result to the nested response type, which parses the body as one JSON object
 * into a Leaderboard.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Landedor.ApiClient.Model;

namespace Landedor.ApiClient
{
    public class GetLeaderboardForChallengeApiRequest : ApiRequest
    {
        internal GetLeaderboardForChallengeApiRequest(IUserAuthInfo settings, ILoggerManager logger) : base(settings, logger)
        { }

        protected override HttpMethod HttpVerb
        {
            get
            {
                return HttpMethod.Get;
            }
        }

        public virtual async Task<GetLeaderboardForChallengeApiResponse> GetLeaderboardForChallenge(UserChallenge challenge, AvailableLeaderboardType availableLeaderboardType)
        {
            if (challenge == null)
            {
                throw new ArgumentNullException(nameof(challenge));
            }

            if (availableLeaderboardType == null)
            {
                throw new ArgumentNullException(nameof(availableLeaderboardType));
            }

            // With Id 12 and TypeName "weekly" the path becomes
            // api/Activity/12/leaderboard?type=weekly. string.Format does no URL escaping, so
            // TypeName must already be URL-safe.
            var response = await MakeApiRequestAsync(string.Format(GetRequestPath(), challenge.Id, availableLeaderboardType.TypeName), true, HttpVerb);

            return (GetLeaderboardForChallengeApiResponse)response;
        }

        protected override ApiResponse CreateResponse(HttpStatusCode code, string content)
        {
            return new GetLeaderboardForChallengeApiResponse(code, content);
        }

        protected override string GetRequestPath()
        {
            return "api/Activity/{0}/leaderboard?type={1}";
        }

        public class GetLeaderboardForChallengeApiResponse : ApiResponse
        {
            public Leaderboard Leaderboard { get; private set; }

            public GetLeaderboardForChallengeApiResponse(HttpStatusCode code, string content)
                : base(code, content)
            {
                // Parses ResponseContent rather than the content argument; text that isn't a JSON
                // object, such as an error page, makes JObject.Parse throw inside the constructor.
                Leaderboard = Leaderboard.FromJSON(Newtonsoft.Json.Linq.JObject.Parse(ResponseContent));
            }
        }
    }
}
