/*
 * An HttpRequestException subtype that holds only a message, so callers can catch this case on its
 * own.
 */
using System.Net.Http;


namespace Landedor.ApiClient
{
	public class HttpUnauthorizedException : HttpRequestException
	{
		public HttpUnauthorizedException(string message) : base(message)
		{
		}
	}
}
