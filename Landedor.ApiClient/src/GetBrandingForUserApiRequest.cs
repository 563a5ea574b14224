/*
 * Fetches branding settings with a GET to api/branding and copies seven text values from the
 * reply's Data object into properties. GetBrandingForUser sends the relative path through the
 * inherited request call. The reply is built through CreateResponse and cast to
 * GetBrandingForUserApiResponse.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Landedor.ApiClient.Model;
using Newtonsoft.Json.Linq;

namespace Landedor.ApiClient
{
	public class GetBrandingForUserApiRequest : ApiRequest
	{
		protected override HttpMethod HttpVerb => HttpMethod.Get;
		 
		internal GetBrandingForUserApiRequest(IUserAuthInfo settings, ILoggerManager logger)
			: base(settings, logger)
		{
		}

		public class GetBrandingForUserApiResponse : ApiResponse
		{
			public string LinkColor { get; private set; }
			public string ServiceName { get; private set; }
			public string EmailAccountName { get; private set; }
			public string LoginPageUrl { get; private set; }
			public string LogoutPageUrl { get; private set; }
			public string ChangePasswordPageUrl { get; private set; }
			public string AppLogoUrl { get; private set; }

			public GetBrandingForUserApiResponse(HttpStatusCode code, string content)
				: base(code, content)
			{
				// A body that is not a JSON object makes JObject.Parse throw; when Data is null,
				// every property stays null.
				var json = JObject.Parse(this.ResponseContent);
				if (json != null)
				{
					var data = json.Get<JObject>("Data");
					if (data != null)
					{
						// The JSON keys are lowercase and do not all match the property names:
						// emailaccount fills EmailAccountName, signinpageurl fills LoginPageUrl
						// and signoutpageurl fills LogoutPageUrl. Renaming a property therefore
						// does not change which key is read.
						this.LinkColor = data.Get<string>("linkcolor");
						this.ServiceName = data.Get<string>("servicename");
						this.EmailAccountName = data.Get<string>("emailaccount");
						this.LoginPageUrl = data.Get<string>("signinpageurl");
						this.LogoutPageUrl = data.Get<string>("signoutpageurl");
						this.ChangePasswordPageUrl = data.Get<string>("changepasswordpageurl");
						this.AppLogoUrl = data.Get<string>("applogourl");
					}
				}
			}
		}

		protected override ApiResponse CreateResponse(HttpStatusCode code, string content)
		{
			return new GetBrandingForUserApiResponse(code, content);
		}

		public virtual async Task<GetBrandingForUserApiResponse> GetBrandingForUser()
		{
		 	var response = await MakeApiRequestAsync(GetRequestPath(), true, HttpVerb).ConfigureAwait(continueOnCapturedContext: false);

			return (GetBrandingForUserApiResponse)response;
		}

		protected override string GetRequestPath()
		{
			return "api/branding";
		}
	}
}
