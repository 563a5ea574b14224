/*
 * Looks up an employer by group code with a GET to api/groupcode/{code} and exposes its name,
 * sign-in and reply details, login flags and domain. GetEmployerNameByGroupCode first prepares an
 * empty NotFound reply. It replaces that reply with the one built through CreateResponse when the
 * request succeeds, and returns the prepared reply when the request fails with NotFound. Unlike
 * the other requests here, it passes false as the second argument to MakeApiRequestAsync.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Landedor.ApiClient.Model;
using Newtonsoft.Json.Linq;

namespace Landedor.ApiClient
{
	public class GetEmployerNameByGroupCodeApiRequest : ApiRequest
	{
		protected override HttpMethod HttpVerb => HttpMethod.Get;

		internal GetEmployerNameByGroupCodeApiRequest(IUserAuthInfo settings, ILoggerManager logger)
			: base(settings, logger)
		{
		}

		public class GetEmployerNameByGroupCodeApiResponse : ApiResponse
		{
			public string EmployerName { get; private set; }
			public string SignInUrl { get; private set; }
			public string EmailReplyAddress { get; private set; }
			public string BaseUrl { get; private set; }
			public bool CcSupportEmailEnabled { get; private set; }
			public bool IsDualLogin { get; private set; }
			public bool IsSSO { get; private set; }
			public bool SingleSignOutEnabled { get; private set; }

			public GetEmployerNameByGroupCodeApiResponse(HttpStatusCode code, string content)
				: base(code, content)
			{
				// Empty content returns before JObject.Parse, which would throw on an empty
				// string. This path leaves EmployerName empty and every other property at its
				// default of null or false.
				if(string.IsNullOrEmpty(content))
				{
					this.EmployerName = string.Empty;
					return;
				}

				var json = JObject.Parse(this.ResponseContent);
				if (json != null)
				{
					var data = json.Get<JObject>("Data");
					if (data != null)
					{
						this.EmployerName = data.Get<string>("employername");
						this.SignInUrl = data.Get<string>("sign_in_page_url");
						this.EmailReplyAddress = data.Get<string>("emailreplyaddress");
						this.CcSupportEmailEnabled = data.Get<bool>("ccsupportemailenabled");
						this.IsDualLogin = data.Get<bool>("is_dual_login");
						this.IsSSO = data.Get<bool>("is_sso");
						// SingleSignOutEnabled is read with GetOptional rather than Get, unlike
						// the other fields.
						this.SingleSignOutEnabled = data.GetOptional<bool>("single_sign_out_enabled");
						// BaseUrl comes from the domain_name key.
						this.BaseUrl = data.Get<string>("domain_name");
					}
				}
			}
		}

		protected override ApiResponse CreateResponse(HttpStatusCode code, string content)
		{
			
			return new GetEmployerNameByGroupCodeApiResponse(code, content);
		}

		public virtual async Task<GetEmployerNameByGroupCodeApiResponse> GetEmployerNameByGroupCode(string groupCode)
		{

			// This prepared reply goes through the empty-content branch of the constructor, so a
			// 404 yields a response built with NotFound and an empty EmployerName instead of an
			// exception.
			var response = new GetEmployerNameByGroupCodeApiResponse(HttpStatusCode.NotFound, string.Empty);

			try
			{
				response = (GetEmployerNameByGroupCodeApiResponse)await MakeApiRequestAsync(string.Format(GetRequestPath(), groupCode), false, HttpVerb).ConfigureAwait(continueOnCapturedContext: false);
			}
			catch (ApiHttpRequestException httpRequestException)
			{
				// Any other HTTP failure is rethrown to the caller; only NotFound is absorbed.
				if(httpRequestException.StatusCode != HttpStatusCode.NotFound)
				{
					throw httpRequestException;
				}
			}

			return response;
		}

		protected override string GetRequestPath()
		{
			return "api/groupcode/{0}";
		}
	}
}
