/*
 * Holds a challenge reward and builds it from the PascalCase reward object. MaxCount and Type are
 * read directly, PointValue is set only for Points rewards whose Value parses to a positive
 * integer, and StringValue keeps the raw text for Other rewards. Unparsed or non-positive points
 * leave PointValue at 0.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

#pragma warning disable 649
namespace Landedor.ApiClient.Model
{
	public class UserChallengeReward
	{
		public enum RewardType { Points, Other }

		public string StringValue { get; set; }

		public int PointValue { get; set; }

		public int MaxCount { get; set; }

		public RewardType Type { get; set; }


		public UserChallengeReward()
		{
		}


		public static UserChallengeReward FromJson(JObject jobj)
		{
			var reward = new UserChallengeReward();

			var valueString = jobj.Get<string>("Value");

			var val = 0;
			var parsed = Int32.TryParse(valueString, out val);

			reward.MaxCount = jobj.Get<int>("MaxCount");

			reward.Type = jobj.Get<RewardType>("Type");

			if (reward.Type == RewardType.Points && val > 0 && parsed)
			{
				reward.PointValue = val;
			}
			else if (reward.Type == RewardType.Other)
			{
				reward.StringValue = valueString;
			}

			return reward;
		}

	}
}
