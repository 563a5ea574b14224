/*
 * Deserialises the response body into a Feedback object when the body is not null; a null body
 * leaves Feedback null.
 */
using System.Net;
using Newtonsoft.Json;
using Landedor.ApiClient.Model;

namespace Landedor.ApiClient
{
    public class GetFeedbackApiResponse : ApiResponse
    {
        public Feedback Feedback { get; private set; }

        internal GetFeedbackApiResponse(HttpStatusCode code, string content)
            : base(code, content)
        {
            if (ResponseContent != null)
            {
                Feedback = JsonConvert.DeserializeObject<Feedback>(ResponseContent);
            }
        }
    }
}
