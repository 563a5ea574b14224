/*
 * Filled by Json.NET deserialization rather than a hand-written parser: each property maps to a
 * snake_case key, and AcceptedDate stays null when accepted_date is absent.
 */
using System;
using Newtonsoft.Json;

namespace Landedor.ApiClient.Model
{
	public class Consent
	{
		[JsonProperty(PropertyName = "name")]
		public string Name { get; private set; }

		[JsonProperty(PropertyName = "path")]
		public string Path { get; private set; }

		[JsonProperty(PropertyName = "consent_html")]
		public string Html { get; private set; }

		[JsonProperty(PropertyName = "global")]
		public bool IsGlobal { get; private set; }

		[JsonProperty(PropertyName = "accepted_date")]
		public DateTime? AcceptedDate { get; private set; }

		private Consent() { }
	}
}
