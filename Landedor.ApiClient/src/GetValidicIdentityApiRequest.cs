/*
 * Sends a GET to api/devices/getvalidicidentity and returns the parsed answer. GetValidicIdentity
 * casts the result to GetValidicIdentityApiResponse, which CreateResponse builds from the status,
 * the body and the request's Logger, so parsing and any logging happen in that response type.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Landedor.ApiClient.Model;

namespace Landedor.ApiClient
{
    public class GetValidicIdentityApiRequest : ApiRequest
    {
        public GetValidicIdentityApiRequest(IUserAuthInfo settings, ILoggerManager logger) : base(settings, logger)
        {}

        protected override HttpMethod HttpVerb
        {
            get
            {
                return HttpMethod.Get;
            }
        }

        public virtual async Task<GetValidicIdentityApiResponse> GetValidicIdentity()
        {
            var response = await MakeApiRequestAsync(GetRequestPath(), true, HttpVerb);
            return (GetValidicIdentityApiResponse)response;
        }

        protected override ApiResponse CreateResponse(HttpStatusCode code, string content)
        {
            return new GetValidicIdentityApiResponse(code, content, Logger);
        }

        protected override string GetRequestPath()
        {
            return "api/devices/getvalidicidentity";
        }
    }
}
