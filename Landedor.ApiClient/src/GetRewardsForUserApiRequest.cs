/*
 * Lists the reward levels for the user. GetRewardsForUser sends a GET to api/rewards/levels and
 * casts the result, and the nested response parses the body's Data array, turning each element
 * into a Reward through Reward.FromJson in the server's order.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Landedor.ApiClient.Model;
using System.Collections.Generic;

namespace Landedor.ApiClient
{
    public class GetRewardsForUserApiRequest : ApiRequest
    {
        internal GetRewardsForUserApiRequest(IUserAuthInfo settings, ILoggerManager logger) : base(settings, logger)
        { }

        protected override HttpMethod HttpVerb
        {
            get
            {
                return HttpMethod.Get;
            }
        }

        public virtual async Task<GetRewardsForUserApiResponse> GetRewardsForUser()
        {
            var response = await MakeApiRequestAsync(GetRequestPath(), true, HttpVerb);
            return (GetRewardsForUserApiResponse)response;
        }

        protected override ApiResponse CreateResponse(HttpStatusCode code, string content)
        {
            return new GetRewardsForUserApiResponse(code, content);
        }

        protected override string GetRequestPath()
        {
            return "api/rewards/levels";
        }

        public class GetRewardsForUserApiResponse : ApiResponse
        {

            public List<Reward> Rewards { get; private set; }

            public GetRewardsForUserApiResponse(HttpStatusCode code, string content)
                : base(code, content)
            {
                var responseJson = Newtonsoft.Json.Linq.JObject.Parse(ResponseContent);
                var data = responseJson.Get<Newtonsoft.Json.Linq.JArray>("Data");

                // Rewards is created after parsing but before the test on Data, so a null Data
                // gives an empty list; a body that isn't a JSON object throws before this line and
                // no list is made.
                this.Rewards = new List<Reward>();
                
                if (data != null)
                {
                    foreach (Newtonsoft.Json.Linq.JToken item in data)
                    {   
                        // Each element must be a JSON object; otherwise the cast throws and the
                        // whole response fails.
                        var rewardItem = (Newtonsoft.Json.Linq.JObject)item;
                        var reward = Reward.FromJson(rewardItem);
                        this.Rewards.Add(reward);
                    }
                }
            }
        }
    }
}
