/*
 * Asks the API whether a feature flag is on for the user. The flag's enum name goes into a
 * relative feature path, a GET is sent, and the reply body is reduced to one boolean.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Landedor.ApiClient.Model;
using Landedor.ApiClient.Utility.Extensions;

namespace Landedor.ApiClient.Api.Request
{
	public class GetUserFeaturesRequest : ApiRequest
	{
		#region Constructors

		internal GetUserFeaturesRequest(IUserAuthInfo settings, ILoggerManager logger) : base(settings, logger)
		{
		}
		#endregion Constructors

		protected override HttpMethod HttpVerb
		{
			get { return HttpMethod.Get; }
		}

		protected override ApiResponse CreateResponse(HttpStatusCode code, string content)
		{
			return new GetUserFeaturesResponse(code, content);
		}

		public virtual async Task<GetUserFeaturesResponse> Get(FeatureFlags feature)
		{
			// The enum member name fills the {0} placeholder, and no base URL is prepended here.
			var path = string.Format(GetRequestPath(), feature.ToString());
			var response = await MakeApiRequestAsync(path, true, HttpVerb, string.Empty);
			return (GetUserFeaturesResponse)response;
		}

		protected override string GetRequestPath()
		{
			return "api/user/features/{0}";
		}
		public class GetUserFeaturesResponse : ApiResponse
		{
			public bool Value { get; set; }
			public GetUserFeaturesResponse(HttpStatusCode code, string content)
				: base(code, content)
			{

				// The body is searched as plain text, ignoring case, and true is tested first: a
				// body containing both words gives true, and one with neither, such as an empty
				// body, gives false.
				if (content.Contains("true", StringComparison.CurrentCultureIgnoreCase))
				{
					Value = true;
				}
				else if (content.Contains("false", StringComparison.CurrentCultureIgnoreCase))
				{
					Value = false;
				}
				else
				{
					Value = false;
				}
			}
		}
	}
}
