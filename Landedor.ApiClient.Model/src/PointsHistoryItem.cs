/*
 * Parses one incentive points event and moves its timestamp to local time.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


namespace Landedor.ApiClient.Model
{
	public class PointsHistoryItem
	{
		public int IncentiveEventId { get; private set; }

	    public string EventName { get; private set; }

		public int Points { get; private set; }

	    public DateTime TimeStamp { get; private set; }

		private PointsHistoryItem()
		{
		}

		public static PointsHistoryItem FromJson(JObject jobj)
		{
			var item = new PointsHistoryItem();

			item.IncentiveEventId = jobj.Get<int>("incentiveeventid");
			item.EventName = jobj.Get<string>("eventname");
			// points arrives as a string with thousands separators, so "1,250" becomes 1250. A
			// missing or non-numeric value makes this line throw instead of defaulting.
			item.Points = int.Parse(jobj.Get<string>("points").Replace(",", string.Empty));
			item.TimeStamp = jobj.Get<DateTime>("timestamp").FromServer();
			return item;
		}
	}
}
