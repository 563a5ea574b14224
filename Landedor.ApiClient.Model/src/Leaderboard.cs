/*
 * Parses a leaderboard response shaped as Data.Leaderboard. The list of available leaderboard
 * types is read from Data itself. Types are parsed before entries because the Team flag they set
 * decides how each entry builds its avatar URL. Tag-based and team flags are derived while
 * looping. If Data or Leaderboard is absent, the result keeps null lists and default values.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Landedor.ApiClient.Model
{
    public class Leaderboard
    {
        public LeaderboardEntry MyEntry { get; private set; }
        public List<LeaderboardEntry> LeaderboardEntries { get; private set; }
        public List<AvailableLeaderboardType> AvailableLeaderboardTypes { get; private set; }

	    public DateTime LastUpdatedTime { get; private set; }

        public bool DoesUserHaveTagValue { get; private set; }

        public bool IsTeamLeaderboard { get; private set; }

        public string TeamLeaderboardDisplayName { get; private set; }

        public bool HasTagBasedLeaderboard { get; private set; }

        public bool IsTagBasedLeaderboard { get; private set; }

        public string TagBasedLeaderboardDisplayName { get; private set; }

        public string Name { get; private set; }

        public int Type { get; private set; }

        private Leaderboard()
        {
        }

		public static Leaderboard FromJSON(JObject jobj)
		{
			var corpLeaderboard = new Leaderboard();
			var lbe = new List<LeaderboardEntry>();
			var lbt = new List<AvailableLeaderboardType>();

			var data = jobj.Get<JObject>("Data");
			if (data != null)
			{
                var leaderboardObject = data.Get<JObject>("Leaderboard");
                if (leaderboardObject != null)
                {
				    var myEntry = leaderboardObject.Get<JObject>("MyEntry");
				    // An empty MyEntry object counts as absent. The user's own row is always
				    // parsed as a non-team entry.
				    if (myEntry != null && myEntry.HasValues)
				    {
					    corpLeaderboard.MyEntry = LeaderboardEntry.FromJson(myEntry, false);
				    }


				    // Read from data, not from leaderboardObject. When both TagBased and Team
				    // types are listed, both flags get set. If a type appears twice, the last
				    // one's display text is kept.
				    var availableLbtList = data.Get<JArray>("AvailableLeaderboardTypes");
                    corpLeaderboard.HasTagBasedLeaderboard = false;
				    if (availableLbtList != null && availableLbtList.Count > 0)
				    {
					    foreach (var s in availableLbtList)
					    {
						    var leaderboardType = AvailableLeaderboardType.FromJson((JObject)s);
						    lbt.Add(leaderboardType);

                            if (leaderboardType.TypeName == "TagBased")
                            {
                                corpLeaderboard.HasTagBasedLeaderboard = true;
                                corpLeaderboard.TagBasedLeaderboardDisplayName = leaderboardType.DisplayText;
                            }
                            else if (leaderboardType.TypeName == "Team")
                            {
                                corpLeaderboard.IsTeamLeaderboard = true;
                                corpLeaderboard.TeamLeaderboardDisplayName = leaderboardType.DisplayText;
                            }
					    }
				    }

				    corpLeaderboard.AvailableLeaderboardTypes = lbt;

                    corpLeaderboard.IsTagBasedLeaderboard = false;
				    // IsTagBasedLeaderboard becomes true once any entry has both a positive
				    // Average and a positive ParticipantCount. For example, an entry with Average
				    // 3.5 and ParticipantCount 0 does not set it.
				    var leaderboardEntriesArray = leaderboardObject.Get<JArray>("LeaderboardEntries");
				    if (leaderboardEntriesArray != null)
				    {
					    foreach (var s in leaderboardEntriesArray)
					    {
						    var leaderD = LeaderboardEntry.FromJson((JObject)s, corpLeaderboard.IsTeamLeaderboard); 
						    lbe.Add(leaderD);
                            if (!corpLeaderboard.IsTagBasedLeaderboard && leaderD.Average > 0 && leaderD.ParticipantCount > 0)
                            {
                                corpLeaderboard.IsTagBasedLeaderboard = true;
                            }
					    }
				    }
				    
				    corpLeaderboard.LeaderboardEntries = lbe;
				    // A missing LastUpdatedTime reads as DateTime.MinValue before FromServer is
				    // applied.
				    corpLeaderboard.LastUpdatedTime = leaderboardObject.Get<DateTime>("LastUpdatedTime")
														.FromServer();
				    // GetOptional<JToken> gives null when the key is missing, so
				    // DoesUserHaveTagValue stays false unless the server sends it.
				    if (leaderboardObject.GetOptional<JToken>("DoesUserHaveTagValue") != null)
                    {
					    corpLeaderboard.DoesUserHaveTagValue = leaderboardObject.GetOptional<bool>("DoesUserHaveTagValue");
				    }
                }
			}

			return corpLeaderboard;
		}
    }
}
