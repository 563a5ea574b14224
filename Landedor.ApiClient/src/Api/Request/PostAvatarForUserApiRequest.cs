/*
 * Uploads a user's avatar: Json.NET turns the AvatarUploadModel into a JSON object, which is
 * posted to the relative profile avatar path.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Landedor.ApiClient.Model;
using Newtonsoft.Json.Linq;

namespace Landedor.ApiClient.Api.Request
{
    public class PostAvatarForUserApiRequest : ApiRequest
    {
        #region Constructors

        internal PostAvatarForUserApiRequest(IUserAuthInfo settings, ILoggerManager logger) : base(settings, logger)
        {
        }
        #endregion Constructors

        protected override HttpMethod HttpVerb
        {
            get { return HttpMethod.Post; }
        }

        protected override ApiResponse CreateResponse(HttpStatusCode code, string content)
        {
            return new PostAvatarForUserApiResponse(code, content);
        }
        public virtual async Task<PostAvatarForUserApiResponse> PostAvatarForUser(AvatarUploadModel avatarUpload)
        {

            // FromObject serializes the model's public properties with Json.NET defaults, so the
            // model's property names become the JSON field names.
            var requestObject = JObject.FromObject(avatarUpload);

            // The path is relative, with no base URL prepended. The cast holds because
            // CreateResponse above builds this reply type.
            var response = await MakeApiRequestAsync(GetRequestPath(), true, HttpMethod.Post, requestObject.ToString());
            return (PostAvatarForUserApiResponse)response;
        }



        protected override string GetRequestPath()
        {
            return "api/profile/avatar";
        }

        public class PostAvatarForUserApiResponse : ApiResponse
        {
            /// <summary>
            /// Adds nothing to ApiResponse, so callers judge the upload by the base status code and
            /// content alone.
            /// </summary>
            public PostAvatarForUserApiResponse(HttpStatusCode code, string content)
                : base(code, content)
            {

            }
        }
    }
}
