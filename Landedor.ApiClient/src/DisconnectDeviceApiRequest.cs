/*
 * Disconnects a device by POSTing to a path that names the device's source, then reads the
 * server's feedback text. DisconnectDevice escapes the source and formats it into the path. The
 * inherited request call builds the reply through CreateResponse, and the result is cast back to
 * DisconnectDeviceApiResponse.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Landedor.ApiClient.Model;
using Newtonsoft.Json.Linq;

namespace Landedor.ApiClient
{
	public class DisconnectDeviceApiRequest : ApiRequest
	{
		protected override HttpMethod HttpVerb => HttpMethod.Post;

		internal DisconnectDeviceApiRequest(IUserAuthInfo settings, ILoggerManager logger)
			: base(settings, logger)
		{
		}

		public class DisconnectDeviceApiResponse : ApiResponse
		{
			public string Message { get; private set; }

			public DisconnectDeviceApiResponse(HttpStatusCode code, string content)
				: base(code, content)
			{
				var json = JObject.Parse(this.ResponseContent);
				if (json != null)
				{
					// The feedback sits under Data.DeviceActionFeedback; when Data comes back
					// null, Message stays null.
					var data = json.Get<JObject>("Data");
					if (data != null)
					{
						Message = data.Get<string>("DeviceActionFeedback");
					}
				}
			}
		}

		protected override ApiResponse CreateResponse(HttpStatusCode code, string content)
		{
			return new DisconnectDeviceApiResponse(code, content);
		}

		public virtual async Task<DisconnectDeviceApiResponse> DisconnectDevice(Device device)
		{
			// Uri.EscapeDataString keeps the source as a single path segment: a source of my
			// device/1 becomes my%20device%2F1, and a null source throws ArgumentNullException.
			var response = await MakeApiRequestAsync(String.Format(GetRequestPath(), Uri.EscapeDataString(device.Source)), true, HttpVerb, "").ConfigureAwait(continueOnCapturedContext: false);

			return (DisconnectDeviceApiResponse)response;
		}

		protected override string GetRequestPath()
		{
			return "api/devices/{0}/disconnect";
		}
	}
}
