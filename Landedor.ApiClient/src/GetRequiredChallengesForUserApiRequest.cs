/*
 * Loads the activities the user is required to complete. GetRequestPath builds the whole query
 * from fixed filter values and the DefaultChallenges contents flag, GetRequiredChallengesForUser
 * sends it as a GET, and the nested response type parses the Data array into UserChallenge
 * objects, keeping only those whose IsRequired is true. Filtering happens on the client, so
 * Challenges can hold fewer items than Data has elements.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Landedor.ApiClient.Model;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;


namespace Landedor.ApiClient
{
    public class GetRequiredChallengesForUserApiRequest : ApiRequest
    {

        internal GetRequiredChallengesForUserApiRequest(IUserAuthInfo settings, ILoggerManager logger) : base(settings, logger)
        { }

        protected override HttpMethod HttpVerb
        {
            get
            {
                return HttpMethod.Get;
            }
        }

        public async Task<GetRequiredChallengesForUserApiResponse> GetRequiredChallengesForUser()
        {
            var request = string.Format(GetRequestPath(), 21.ToString(), 7.ToString());

            var response = await MakeApiRequestAsync(request, true, HttpVerb);
            return (GetRequiredChallengesForUserApiResponse)response;
        }

        protected override ApiResponse CreateResponse(HttpStatusCode code, string content)
        {
            return new GetRequiredChallengesForUserApiResponse(code, content);
        }

        protected override string GetRequestPath()
        {
            // The result is a finished query:
            // api/activities/?types=0&status=0&attributes=256&contents= followed by the integer
            // value of UserChallengeContents.DefaultChallenges.
            return string.Format("api/activities/?types={0}&status={1}&attributes={2}&contents={3}",
                              0,
                              0,
                              256,
                              (int)UserChallengeContents.DefaultChallenges);
        }

        public class GetRequiredChallengesForUserApiResponse : ApiResponse
        {

            public List<UserChallenge> Challenges { get; private set; }

            public GetRequiredChallengesForUserApiResponse(HttpStatusCode code, string content)
                : base(code, content)
            {
                // Initialized first so Challenges is an empty list, never null, when
                // ResponseContent, the parsed object or Data is null.
                this.Challenges = new List<UserChallenge>();

                if (this.ResponseContent != null)
                {
                    var jsonResponse = Newtonsoft.Json.Linq.JObject.Parse(this.ResponseContent);

                    if (jsonResponse != null)
                    {
                        var data = jsonResponse.Get<JArray>("Data");
                        if (data != null)
                        {
                            foreach (var activity in data)
                            {
                                if (activity != null)
                                {
                                    // An element that isn't a JSON object makes the cast throw;
                                    // challenges that parse but aren't required are dropped
                                    // without notice.
                                    var challenge = UserChallenge.FromJson((JObject)activity, true);
                                    if (challenge.IsRequired)
                                    {
                                        this.Challenges.Add(challenge);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
