/*
 * Asks the server whether a user feature flag is set and turns the plain-text answer into a bool.
 * GetLOMigrationForUser sends a GET to a fixed relative path, and the nested response type parses
 * the body as true or false text.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Landedor.ApiClient.Model;


namespace Landedor.ApiClient
{
    /// <summary>
    /// Asks whether the user has the LandedorONEIntegration feature.
    /// </summary>
    public class GetLOMigrationForUserApiRequest : ApiRequest
    {
        internal GetLOMigrationForUserApiRequest(IUserAuthInfo settings, ILoggerManager logger) : base(settings, logger)
        { }

        protected override HttpMethod HttpVerb
        {
            get
            {
                return HttpMethod.Get;
            }
        }

        public virtual async Task<GetLOMigrationForUserApiResponse> GetLOMigrationForUser()
        {
            var response = await MakeApiRequestAsync(GetRequestPath(), true, HttpVerb);
            return (GetLOMigrationForUserApiResponse)response;
        }

        protected override ApiResponse CreateResponse(HttpStatusCode code, string content)
        {
            return new GetLOMigrationForUserApiResponse(code, content);
        }

        protected override string GetRequestPath()
        {
            return "api/user/features/LandedorONEIntegration";
        }

        public class GetLOMigrationForUserApiResponse : ApiResponse
        {
            public bool Migrated { get; private set; }

            public GetLOMigrationForUserApiResponse(HttpStatusCode code, string content)
                : base(code, content)
            {
                // Migrated stays false when the body is empty or isn't true/false text.
                // bool.TryParse ignores case and surrounding whitespace, so " True " gives true,
                // while "1", a quoted JSON string or a JSON object leaves false.
                bool value;
                if (!string.IsNullOrEmpty(content) && bool.TryParse(content, out value))
                {
                    this.Migrated = value;
                }
            }
        }
    }
}
