/*
 * Wraps a create-challenge response by parsing the body as a JSON object and reading its
 * challenge_id field as an integer into ChallengeId.
 */
using System.Net;
using Newtonsoft.Json.Linq;

namespace Landedor.ApiClient
{
    public class CreateChallengeApiResponse : ApiResponse
    {
        public int ChallengeId;
        public CreateChallengeApiResponse(HttpStatusCode code, string content) : base(code, content)
        {
            JObject resultObj = JObject.Parse(ResponseContent);

            if (resultObj != null)
                ChallengeId = int.Parse(resultObj["challenge_id"]?.ToString());
        }
    }
}
