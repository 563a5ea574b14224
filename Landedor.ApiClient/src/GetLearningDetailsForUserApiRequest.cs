/*
 * Fetches learning details for talks the caller names. GetLearningDetailsForUser joins the names
 * into the query string, puts LearningApiBaseUrl in front instead of using a relative path, and
 * casts the result. The nested response type reads the body as a JSON array and turns each element
 * into a LearningDetailsItem, keeping the server's order.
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
    public class GetLearningDetailsForUserApiRequest : ApiRequest
    {
        internal GetLearningDetailsForUserApiRequest(IUserAuthInfo settings, ILoggerManager logger) : base(settings, logger)
        { }

        protected override HttpMethod HttpVerb
        {
            get
            {
                return HttpMethod.Get;
            }
        }

        public virtual async Task<GetLearningDetailsForUserApiResponse> GetLearningDetailsForUser(string[] talkNames)
        {
            // {"a","b"} gives names=a,b and an empty array gives names= with no value; String.Join
            // throws if talkNames is null, and a name that itself holds a comma becomes two
            // entries in the joined list.
            var talkNamesString = String.Join(",", talkNames);

            var url = ApiRequest.ApiConfig.LearningApiBaseUrl + string.Format(GetRequestPath(), talkNamesString);
            var response = await MakeApiRequestAsync(url, true, HttpVerb);
            return (GetLearningDetailsForUserApiResponse)response;
        }

        protected override ApiResponse CreateResponse(HttpStatusCode code, string content)
        {
            return new GetLearningDetailsForUserApiResponse(code, content);
        }

        protected override string GetRequestPath()
        {
            return "api/TalksByNames?names={0}";
        }

        public class GetLearningDetailsForUserApiResponse : ApiResponse
        {
         
            public List<LearningDetailsItem> LearningDetailItems { get; private set; }

            public GetLearningDetailsForUserApiResponse(HttpStatusCode code, string content)
                : base(code, content)
            {
                
                var jsonResponse = Newtonsoft.Json.Linq.JArray.Parse(this.ResponseContent);

                this.LearningDetailItems = new List<LearningDetailsItem>();

                if (jsonResponse != null)
                {
                    foreach (Newtonsoft.Json.Linq.JToken item in jsonResponse)
                    {
                        // The cast throws InvalidCastException for any element that isn't a JSON
                        // object, such as a bare string, so one bad element fails the whole
                        // response.
                        var json = (Newtonsoft.Json.Linq.JObject)item;
                        var learningItem = LearningDetailsItem.FromJson(json);

                        this.LearningDetailItems.Add(learningItem);
                    }

                }
            }
        }
    }
}
