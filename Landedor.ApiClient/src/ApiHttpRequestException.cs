/*
 * An HTTP request failure that carries the response status, which is nullable for failures without
 * one, the raw response body, and an API-level status code that defaults to None.
 */
using System.Net;
using System.Net.Http;


namespace Landedor.ApiClient
{
	public class ApiHttpRequestException : HttpRequestException
	{
		public HttpStatusCode? StatusCode { get; private set; }
		public ApiStatusCode ApiStatusCode { get; private set; }
		public string Content { get; private set; }

		public ApiHttpRequestException(HttpStatusCode? statusCode, string content, ApiStatusCode apiStatusCode = ApiStatusCode.None, string message = null) : base(message)
		{
			StatusCode = statusCode;
			Content = content;
			ApiStatusCode = apiStatusCode;
		}
	}
}
