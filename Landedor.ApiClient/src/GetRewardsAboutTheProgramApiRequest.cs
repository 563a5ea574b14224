/*
 * Fetches the rewards program description as HTML text. GetRewardsAboutTheProgram sends a GET to a
 * fixed relative path, and the nested response parses the body as a JSON object and stores its
 * Data member as HtmlContent, with the markup left as the server sent it.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Landedor.ApiClient.Model;

namespace Landedor.ApiClient
{
    public class GetRewardsAboutTheProgramApiRequest : ApiRequest
    {
        internal GetRewardsAboutTheProgramApiRequest(IUserAuthInfo settings, ILoggerManager logger) : base(settings, logger)
        { }

        protected override HttpMethod HttpVerb
        {
            get
            {
                return HttpMethod.Get;
            }
           
        }

        public virtual async Task<GetRewardsAboutTheProgramApiResponse> GetRewardsAboutTheProgram()
        {
            var response = await MakeApiRequestAsync(GetRequestPath(), true, HttpVerb);
            return (GetRewardsAboutTheProgramApiResponse)response;
        }

        protected override ApiResponse CreateResponse(HttpStatusCode code, string content)
        {
            return new GetRewardsAboutTheProgramApiResponse(code, content);
        }

        protected override string GetRequestPath()
        {
            return "api/rewards/abouttheprogram";
        }

        public class GetRewardsAboutTheProgramApiResponse : ApiResponse
        {

            public string HtmlContent { get; private set; }

            public GetRewardsAboutTheProgramApiResponse(HttpStatusCode code, string content)
                : base(code, content)
            {
                // A body that isn't a JSON object, including an empty one, makes JObject.Parse
                // throw, so a failed request can surface as an exception from this constructor
                // rather than as a null HtmlContent.
                var responseJson = Newtonsoft.Json.Linq.JObject.Parse(ResponseContent);
                this.HtmlContent = responseJson.Get<string>("Data");
            }
        }
    }
}
