/*
 * Fetches featured activities with a GET to api/featuredactivities and leaves parsing to
 * FeaturedActivitiesApiResponse, which receives this request's Logger.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace Landedor.ApiClient
{
	public class FeaturedActivitiesApiRequest: ApiRequest
	{
		protected override HttpMethod HttpVerb => HttpMethod.Get;

		/// <summary>
		/// The constructor is public, so this request can be created outside the assembly, unlike
		/// the requests with internal constructors.
		/// </summary>
		public FeaturedActivitiesApiRequest(IUserAuthInfo settings, ILoggerManager logger)
			: base(settings, logger)
		{
		}

		protected override ApiResponse CreateResponse(HttpStatusCode code, string content)
		{
			return new FeaturedActivitiesApiResponse(code, content, Logger);
		}

		public virtual async Task<FeaturedActivitiesApiResponse> GetFeaturedActivities()
		{
			// The relative path is passed unchanged, and the cast relies on CreateResponse above.
			var response = await MakeApiRequestAsync(GetRequestPath(), true, HttpVerb).ConfigureAwait(continueOnCapturedContext: false);

			return (FeaturedActivitiesApiResponse)response;
		}

		protected override string GetRequestPath()
		{
			return "api/featuredactivities";
		}
	}
}
