/*
 * Sends an empty-bodied POST to connect one device and wraps the reply in a response exposing the
 * server's feedback text. ConnectDevice fills the path template, the base class makes the call,
 * and CreateResponse turns status and body into the typed response that ConnectDevice casts back.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Landedor.ApiClient.Model;
using Newtonsoft.Json.Linq;

namespace Landedor.ApiClient
{
	public class ConnectDeviceApiRequest : ApiRequest
	{
		protected override HttpMethod HttpVerb => HttpMethod.Post;
		  
		internal ConnectDeviceApiRequest(IUserAuthInfo settings, ILoggerManager logger)
			: base(settings, logger)
		{
		}

		public class ConnectDeviceApiResponse : ApiResponse
		{
			public string Message { get; private set; }

			public ConnectDeviceApiResponse(HttpStatusCode code, string content)
				: base(code, content)
			{
				// JObject.Parse throws if the body is empty or not a JSON object, so such a reply
				// raises here instead of leaving Message null.
				var json = JObject.Parse(this.ResponseContent);
				if (json != null)
				{
					// Message stays null unless Data is an object carrying DeviceActionFeedback.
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
			return new ConnectDeviceApiResponse(code, content);
		}

		public virtual async Task<ConnectDeviceApiResponse> ConnectDevice(Device device)
		{
			// The device source is escaped before it fills {0}, so a source with a space, such as
			// "my watch", becomes api/devices/my%20watch/connect.
			string path = String.Format(GetRequestPath(), Uri.EscapeDataString(device.Source));

			var response = await MakeApiRequestAsync(path, true, this.HttpVerb, string.Empty).ConfigureAwait(continueOnCapturedContext: false);

			// The cast relies on the base call returning the object CreateResponse built.
			return (ConnectDeviceApiResponse)response;
		}

		protected override string GetRequestPath()
		{
			return "api/devices/{0}/connect";
		}
	}
}
