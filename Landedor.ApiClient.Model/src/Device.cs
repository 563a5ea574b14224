/*
 * Represents a connectable device or data source. It is filled either by Json.NET through the
 * attributes or by FromJson, which reads the same keys. FromJson HTML-decodes only the name and
 * keeps the description as raw HTML. It also turns a relative AuthUrl into an absolute one by
 * prefixing the web base URL from the configured IModelDataCleaner, so Model.Configure must run
 * first.
 */
using System;
using System.Net;
using Autofac;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Landedor.ApiClient.Model
{
    public class Device
    {
        /// <summary>
        /// Values match the integer connectstatus sent by the server. Get reads enums as int, so a
        /// missing key becomes 0, which is NotConnected.
        /// </summary>
        public enum DeviceAssociationStatus
        {
            Connected = 1,
            NotConnected = 0
        }

        [JsonProperty(PropertyName = "name")]
		public string DeviceName {get; set;}

        [JsonProperty(PropertyName = "description")]
        public string HtmlDescription { get; set; }

        [JsonProperty(PropertyName = "source")]
        public string Source { get; set; }

        [JsonProperty(PropertyName = "logourl")]
        public string LogoUrl { get; set; }

        [JsonProperty(PropertyName = "authurl")]
        public string AuthUrl { get; set; }

        [JsonProperty(PropertyName = "infourl")]
        public string InfoUrl { get; set; }

        [JsonProperty(PropertyName = "connectstatus")]
        public DeviceAssociationStatus AssociationStatus { get; set; }

        [JsonProperty(PropertyName = "lastsyncdate")]
        public string LastSuccessfulSyncDate { get; set; }

		public Device() { }

    public static Device FromJson(JObject jobj)
		{
			var device = new Device();

            device.DeviceName = WebUtility.HtmlDecode(jobj.Get<string>("name"));
            device.HtmlDescription = jobj.Get<string>("description");
            device.Source = jobj.Get<string>("source");
            device.LogoUrl = jobj.Get<string>("logourl");
            device.AuthUrl = jobj.Get<string>("authurl");
            device.InfoUrl = jobj.Get<string>("infourl");
            device.AssociationStatus = jobj.Get<DeviceAssociationStatus>("connectstatus");
            device.LastSuccessfulSyncDate = jobj.GetOptional<string>("lastsyncdate");


            // The join is plain string concatenation with no separator added. A null AuthUrl is
            // not absolute, so it becomes the base URL alone.
            if (!IsAbsoluteUrl(device.AuthUrl))
			{
                device.AuthUrl = Model.IocContainer.Resolve<IModelDataCleaner>().WebBaseUrl + device.AuthUrl;
            }

			return device;
		}

        /// <summary>
        /// A string that parses as an absolute URI but has no host, such as a file URI, still
        /// counts as relative here.
        /// </summary>
        static bool IsAbsoluteUrl(string url)
        {
            Uri result;
            var isAbsolute = Uri.TryCreate(url, UriKind.Absolute, out result);
            if (isAbsolute)
                return !String.IsNullOrWhiteSpace(result?.Host);

            return false;
        }
	}
}
