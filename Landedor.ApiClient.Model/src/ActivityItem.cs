/*
 * Builds a read-only activity record from server JSON, reading every field through the tolerant
 * Get helper, so a missing or unconvertible key becomes a default value. Nested comments are
 * handed to Comment.FromJson, and source names are copied as strings. The Date is moved to local
 * time only when the activity has no sources.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Landedor.ApiClient.Model
{
    public class ActivityItem
    {
        public string Type { get; private set; }
        public string Activity { get; private set; }
        public string Unit { get; private set; }
        public List<Comment> Comments { get; private set; }
        public int Id { get; private set; }
        public string User { get; private set; }
        public DateTime Date { get; private set; }
        public string Timestamp { get; private set; }
        public string Value { get; private set; }
        public int PrivacyFlag { get; private set; }
        public List<string> Sources { get; private set; }

        private ActivityItem()
        {
        }

		public static ActivityItem FromJson(JObject jobj)
		{
			var item = new ActivityItem();

            // Get Comments
			var comments = new List<Comment>();
			var jArray = jobj.Get<JArray>("Comments");

			// A missing Comments key gives a null array here, and Comments is then an empty list
			// rather than null; Sources below works the same way.
			if(jArray != null)
			{
				foreach(var a in jArray)
				{
					if(a != null)
					{
						comments.Add(Comment.FromJson((JObject)a));
					}
				}
			}

			item.Activity = jobj.Get<string>("Activity");
			item.Comments = comments;

			// Get the sources
			var sources = new List<string>();
			var jsonSources = jobj.Get<JArray>("Sources");

			if(jsonSources != null)
			{
				foreach(var j in jsonSources)
				{
					if(j != null)
					{
						sources.Add((string)j);
					}
				}
			}

			item.Sources = sources;

			// Get Date, localize if no sources
			item.Date = jobj.Get<DateTime>("Date");
			// Activities with at least one source keep the date as parsed. Source-less ones go
			// through the configured time zone service, so Model.Configure must have run before
			// they are parsed.
			item.Date = (sources.Count == 0)
				? item.Date.FromServer()
				: item.Date;

			item.Id = jobj.Get<int>("Id");
			item.PrivacyFlag = jobj.Get<int>("PrivacyFlag");
			item.Timestamp = jobj.Get<string>("Timestamp");
			item.Type = jobj.Get<string>("Type");
			item.Unit = jobj.Get<string>("Unit");
			item.User = jobj.Get<string>("User");
			item.Value = jobj.Get<string>("Value");

			return item;
		}

    }
}
