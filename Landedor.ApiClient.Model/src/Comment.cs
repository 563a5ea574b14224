/*
 * Builds a comment from server JSON. Date is always converted to local time through FromServer,
 * Value is HTML-decoded so that entities such as &amp; become &, and missing keys fall back to
 * defaults through Get.
 */
using System;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace Landedor.ApiClient.Model
{
    public class Comment
    {
        public string Type { get; private set; }
        public int Id { get; set; }
        public string User { get; set; }
        public DateTime Date { get; set; }
        public string Timestamp { get; set; }
        public string Value { get; set; }
        public int PrivacyFlag { get; set; }
        public List<object> Sources { get; set; }

        private Comment()
        {
        }

		public static Comment FromJson(JObject jobj)
		{
			var comment = new Comment();
            
			comment.Date = jobj.Get<DateTime>("Date").FromServer();
			comment.Id = jobj.Get<int>("Id");
			comment.PrivacyFlag = jobj.Get<int>("PrivacyFlag");
			comment.Timestamp = jobj.Get<string>("Timestamp");
			comment.Type = jobj.Get<string>("Type");
			comment.User = jobj.Get<string>("User");
            // A missing Value yields null from Get, and HtmlDecode returns null for it.
            comment.Value = WebUtility.HtmlDecode(jobj.Get<string>("Value"));

			return comment;
		}
    }
}
