/*
 * Loads the user's points history. GetRewardsPointsHistory sends a GET to
 * api/rewards/pointshistory and casts the result; the nested response parses the body's Data array
 * and turns each element into a PointsHistoryItem, in the order the server sent them.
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
    public class GetRewardsPointsHistoryApiRequest : ApiRequest
    {
        internal GetRewardsPointsHistoryApiRequest(IUserAuthInfo settings, ILoggerManager logger) : base(settings, logger)
        { }

        protected override HttpMethod HttpVerb
        {
            get
            {
                return HttpMethod.Get;
            }
           
        }

        public virtual async Task<GetRewardsPointsHistoryApiResponse> GetRewardsPointsHistory()
        {
            var response = await MakeApiRequestAsync(GetRequestPath(), true, HttpVerb);
            return (GetRewardsPointsHistoryApiResponse)response;
        }

        protected override ApiResponse CreateResponse(HttpStatusCode code, string content)
        {
            return new GetRewardsPointsHistoryApiResponse(code, content);
        }

        protected override string GetRequestPath()
        {
            return "api/rewards/pointshistory";
        }

        public class GetRewardsPointsHistoryApiResponse : ApiResponse
        {

            /// <summary>
            /// A public field, not a property, so callers can replace or clear the list after
            /// construction; each response sets it to a new list.
            /// </summary>
            public List<PointsHistoryItem> PointsHistoryItems;

            public GetRewardsPointsHistoryApiResponse(HttpStatusCode code, string content)
                : base(code, content)
            {
                var responseJson = Newtonsoft.Json.Linq.JObject.Parse(ResponseContent);
                var data = responseJson.Get<Newtonsoft.Json.Linq.JArray>("Data");

                // Assigned before the Data check, so the list is empty rather than null when Data
                // is null; a body that isn't a JSON object throws from JObject.Parse before this
                // point.
                this.PointsHistoryItems = new List<PointsHistoryItem>();

                if (data != null)
                {
                    foreach (Newtonsoft.Json.Linq.JToken item in data)
                    {
                        // Non-object elements make the cast throw and fail the whole response.
                        var pointItem = (Newtonsoft.Json.Linq.JObject)item;
                        var pointsHistoryItem = PointsHistoryItem.FromJson(pointItem);

                        this.PointsHistoryItems.Add(pointsHistoryItem);
                    }

                }

            }
        }
    }
}
