/*
 * Lists devices with a GET to api/devices and reads a status string and a devices array from the
 * reply, accepting both a Data-wrapped layout and a top-level layout. Device.FromJson turns each
 * array entry into a Device. The reply reaches GetDevicesForUser through CreateResponse and a
 * cast.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Landedor.ApiClient.Model;
using Newtonsoft.Json.Linq;

namespace Landedor.ApiClient
{
	public class GetDevicesForUserApiRequest : ApiRequest
	{

		protected override HttpMethod HttpVerb => HttpMethod.Get;

		internal GetDevicesForUserApiRequest(IUserAuthInfo settings, ILoggerManager logger)
			: base(settings, logger)
		{
		}

		public class GetDevicesForUserApiResponse : ApiResponse
		{

			public List<Device> Devices { get; private set; }

			public string Status { get; private set; }

			public GetDevicesForUserApiResponse(HttpStatusCode code, string content)
				: base(code, content)
			{
				var json = JObject.Parse(this.ResponseContent);

				// Devices starts empty, so callers get an empty list rather than null when no
				// array is found.
				this.Devices = new List<Device>();

				JArray devices;

				// If any exception escapes the reads through Data, the catch reads the same keys
				// at the top level. The catch reassigns both values, so a Status already taken
				// from Data is replaced if the devices read then throws. An exception inside the
				// fallback propagates out of the constructor.
				try
				{
					this.Status = json.Get<JObject>("Data").Get<string>("status");
					devices = json.Get<JObject>("Data").Get<JArray>("devices");
				}
				catch(Exception)
				{
					this.Status = json.Get<string>("status");
					devices = json.Get<JArray>("devices");
				}

				if (devices != null)
				{

					foreach (var item in devices)
					{
						// Each entry is cast to JObject, so a non-object entry throws and no
						// partial list is returned.
						var device = Device.FromJson((JObject)item);
						this.Devices.Add(device);
					}
				}
			}
		}

		protected override ApiResponse CreateResponse(HttpStatusCode code, string content)
		{
			return new GetDevicesForUserApiResponse(code, content);
		}

		public virtual async Task<GetDevicesForUserApiResponse> GetDevicesForUser()
		{

			var response = await MakeApiRequestAsync(GetRequestPath(), true, HttpVerb).ConfigureAwait(continueOnCapturedContext: false);

			return (GetDevicesForUserApiResponse)response;
		}

		protected override string GetRequestPath()
		{
			return "api/devices";
		}
	}
}
