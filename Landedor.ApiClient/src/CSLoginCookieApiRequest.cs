/*
 * Fetches a login cookie value with a GET to the employer host and returns it as plain text.
 * GetCSLoginCookie builds the absolute URL and passes it to the inherited MakeApiRequestAsync. It
 * then casts the result to the nested response type that CreateResponse builds, which keeps the
 * body with its double quotes removed.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace Landedor.ApiClient
{
	public class CSLoginCookieApiRequest : ApiRequest
	{
		internal CSLoginCookieApiRequest(IUserAuthInfo settings, ILoggerManager logger)
			: base(settings, logger)
		{
		}

		protected override HttpMethod HttpVerb => HttpMethod.Get;

		public class CSLoginCookieApiResponse : ApiResponse
		{
			public string CookieContent { get; private set; }

			public CSLoginCookieApiResponse(HttpStatusCode code, string content)
				: base(code, content)
			{
				// Removes every double quote, so a quoted JSON string body such as "abc=1" becomes
				// abc=1; quotes inside the value are removed as well.
				CookieContent = ResponseContent.Replace("\"", "");
			}
		}

		protected override ApiResponse CreateResponse(HttpStatusCode code, string content)
		{
			return new CSLoginCookieApiResponse(code, content);
		}

		public virtual async Task<CSLoginCookieApiResponse> GetCSLoginCookie()
		{
			// The path is appended to EmployerBaseUrl by plain concatenation with no separator
			// added, unlike the requests that pass only a relative path.
			var response = await MakeApiRequestAsync(UserAuthInfo.EmployerBaseUrl + GetRequestPath(), true, HttpVerb).ConfigureAwait(continueOnCapturedContext: false);

			return (CSLoginCookieApiResponse)response;
		}

		protected override string GetRequestPath()
		{	
			return "api/cslogin";
		}
	}
}
