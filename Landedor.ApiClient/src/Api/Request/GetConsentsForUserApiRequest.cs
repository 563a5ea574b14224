/*
 * Fetches the consents a user still has to sign and turns the reply into a count, a list of
 * Consent objects and a flag. In Dev no request is made; a canned 204 reply is built, which the
 * response constructor maps to the no-consents case.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Landedor.ApiClient.Model;
using Newtonsoft.Json.Linq;

namespace Landedor.ApiClient.Api.Request
{
	public class GetConsentsForUserApiRequest : ApiRequest
	{
		#region Constructors

		internal GetConsentsForUserApiRequest(IUserAuthInfo settings, ILoggerManager logger) : base(settings, logger)
		{
		}
		#endregion Constructors



		#region Methods
		public virtual async Task<GetConsentsForUserApiResponse> GetConsentsForUser()
		{
			if (ApiConfig.Environment == LandedorEnvironment.Dev)
			{

				// Cannot successfully connect to API service in Dev environment.
				// Do not need to check consents.
				// Return fake 'no consents needed' response
				return new GetConsentsForUserApiResponse(System.Net.HttpStatusCode.NoContent, "{\n    \"count\": 0,\n    \"consents\": []\n}");
			}

			// ApiConsentUrl is appended to the Azure API base URL and sent as a GET with no body.
			var response = await MakeApiRequestAsync(ApiConfig.AzureApiBaseUrl + GetRequestPath(), true, HttpVerb, null);
			return (GetConsentsForUserApiResponse)response;
		}
		#endregion Methods

		protected override string GetRequestPath()
		{
			return ApiConfig.ApiConsentUrl;
		}

		protected override System.Net.Http.HttpMethod HttpVerb
		{
			get
			{
				return HttpMethod.Get;
			}
		}

		protected override ApiResponse CreateResponse(System.Net.HttpStatusCode code, string content)
		{
			return new GetConsentsForUserApiResponse(code, content);
		}

		#region Response

		public class GetConsentsForUserApiResponse : ApiResponse
		{
			#region Constructors
			public GetConsentsForUserApiResponse(System.Net.HttpStatusCode code, string content) : base(code, content)
			{
				// A 204 returns before Consents is assigned, so Consents stays null, Count stays
				// 0, and only the flag carries meaning.
				if (code == System.Net.HttpStatusCode.NoContent)
				{
					// No consents needed
					UserHasUnsignedConsents = false;
					return;
				}

				// An empty or non-object body makes JObject.Parse throw, so any status other than
				// 204 must carry a JSON object.
				var jsonResult = JObject.Parse(ResponseContent);

				Consents = new List<Consent>();

				if (jsonResult != null)
				{
					Count = jsonResult.Get<int>("count");

					// The array is read only when count is positive; with count 0 Consents remains
					// the empty list.
					if (Count > 0)
					{
						var consentArray = jsonResult.Get<JArray>("consents");
						Consents = consentArray.ToObject<List<Consent>>();
					}
				}

				// User has consents that need to be signed
				UserHasUnsignedConsents = true;
			}
			#endregion Constructors

			#region Properties

			public int Count { get; private set; }
			public List<Consent> Consents { get; private set; }
			/// <summary>
			/// True for every status except 204, even when count is 0: a 200 reply of
			/// {"count":0,"consents":[]} gives Count 0, an empty list and true.
			/// </summary>
			public bool UserHasUnsignedConsents { get; private set; }
			#endregion Properties
		}
		#endregion Response
	}
}
