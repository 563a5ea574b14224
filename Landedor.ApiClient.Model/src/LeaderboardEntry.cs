/*
 * Builds one leaderboard row from JSON. It decodes HTML in the display name, resolves an avatar
 * URL through the configured IModelDataCleaner, and moves the last tracking date to local time.
 */
using System;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.ComponentModel;
using Autofac;

namespace Landedor.ApiClient.Model
{
    public class LeaderboardEntry
    {
        public double Score { get; private set; }
        public int Rank {get; private set;}
        public string DisplayName { get; private set; }

        public bool IsUpdated {get; private set;}
		public DateTime TrackingLastEntryDate { get; private set; }
		public string AvatarUrl { get; private set; }

        public double Average { get; private set; }
        public int ParticipantCount { get; private set; }

        private LeaderboardEntry()
        {
        }

		public static LeaderboardEntry FromJson(JObject jobj, bool team)
		{
			var item = new LeaderboardEntry();

			item.Score = jobj.Get<double>("Score");
			item.Rank = jobj.Get<int>("Rank");
			item.DisplayName = WebUtility.HtmlDecode(jobj.Get<string>("DisplayName"));
			item.IsUpdated = jobj.GetOptional<bool>("IsUpdated");

			var avatarM = jobj.GetOptional<string>("AvatarUrl");
			// An avatar is resolved only when AvatarUrl is present. Individual entries pass their
			// decoded display name to GetAvatarUrl. Team entries pass the AvatarUrl value with
			// .jpg appended, so 42 becomes 42.jpg.
			if (!String.IsNullOrEmpty(avatarM))
			{
                var val = item.DisplayName;
                if(team)
                {
                    val = avatarM + ".jpg";
                }

                item.AvatarUrl = Model.IocContainer.Resolve<IModelDataCleaner>()
					.GetAvatarUrl(val, UserAvatarSize.large, team);
			}
			var dateM = jobj.GetOptional<string>("TrackingLastEntryDate");
			// Without a TrackingLastEntryDate string, the date stays DateTime.MinValue and
			// FromServer is not called.
			if (!String.IsNullOrEmpty(dateM))
			{
				item.TrackingLastEntryDate = jobj.Get<DateTime>("TrackingLastEntryDate").FromServer();
			}
            // Both default to 0 when absent; Leaderboard uses them to detect tag-based boards.
            item.Average = jobj.GetOptional<double>("Average");
            item.ParticipantCount = jobj.GetOptional<int>("ParticipantCount");
			return item;
		}
    }
}
