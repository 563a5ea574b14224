/*
 * Fetches the user's outcomes program as one JSON object. GetOutcomesProgramForUser sends a GET to
 * a fixed relative path and casts the result; the nested response type, built by CreateResponse,
 * parses ResponseContent and hands the whole object to OutcomesProgram.FromJson.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Landedor.ApiClient.Model;

namespace Landedor.ApiClient
{
    public class GetOutcomesProgramForUserApiRequest : ApiRequest
    {
        internal GetOutcomesProgramForUserApiRequest(IUserAuthInfo settings, ILoggerManager logger) : base(settings, logger)
        { }

        protected override HttpMethod HttpVerb
        {
            get
            {
                return HttpMethod.Get;
            }
           
        }

        public virtual async Task<GetOutcomesProgramForUserApiResponse> GetOutcomesProgramForUser()
        {
            var response = await MakeApiRequestAsync(GetRequestPath(), true, HttpVerb);
            return (GetOutcomesProgramForUserApiResponse)response;
        }

        protected override ApiResponse CreateResponse(HttpStatusCode code, string content)
        {
            return new GetOutcomesProgramForUserApiResponse(code, content);
        }

        protected override string GetRequestPath()
        {
            return "api/user/outcomesprogram";
        }

        public class GetOutcomesProgramForUserApiResponse : ApiResponse
        {

            public OutcomesProgram OutcomesProgram { get; private set; }

            public GetOutcomesProgramForUserApiResponse(HttpStatusCode code, string content)
                : base(code, content)
            {
                // The whole parsed object goes to FromJson, unlike the rewards responses that
                // unwrap a Data member first; a body that isn't a JSON object throws from
                // JObject.Parse.
                var responseJson = Newtonsoft.Json.Linq.JObject.Parse(ResponseContent);
                this.OutcomesProgram = OutcomesProgram.FromJson(responseJson);
            }
        }
    }
}
