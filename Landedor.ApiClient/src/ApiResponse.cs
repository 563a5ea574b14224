/*
 * Base for the typed responses: it stores the HTTP status code and raw body text, set once by the
 * constructor.
 */
using System.Net;

namespace Landedor.ApiClient
{
    public abstract class ApiResponse
    {
        public string ResponseContent { get; private set; }
        public HttpStatusCode StatusCode { get; private set; }
        public ApiResponse(HttpStatusCode code, string content)
        {
            ResponseContent = content;
            StatusCode = code;
        }
    }
}
