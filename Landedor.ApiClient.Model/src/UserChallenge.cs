/*
 * Turns challenge JSON into UserChallenge objects and answers progress and completion questions
 * about them. FromJson reads the PascalCase challenge payload, while FromActivityTemplateJson
 * fills an existing instance from a snake_case activity-template payload. The template path relies
 * on the static helpers for title cleanup, reward, tracking mode and frequency, and sets many
 * fields to constants. Both factories leave Progress and DailyTotals as non-null lists, which the
 * update and query methods then read and change in place. Query methods treat Attributes and
 * Status as bit masks. Several methods look only at the first Progress item, and others at the
 * item whose range contains a given date.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace Landedor.ApiClient.Model
{
	public class UserChallenge
	{
		/// <summary>
		/// Fixed limits that FromActivityTemplateJson copies into SelfReportLimit and
		/// DailySelfReportLimit; FromJson reads those limits from the payload instead.
		/// </summary>
		private static readonly int DefaultDailySelfReportLimitSteps = 64000;
		private static readonly decimal MaxInputValue = new decimal(125000);

		/// <summary>
		/// Plain holder pairing a colour value with its label text; no code in this file creates
		/// one.
		/// </summary>
		public class StatusFlag
		{
			public int HexColor { get; set; }

			public string FlagText { get; set; }

			public StatusFlag(int hexColor, string text)
			{
				this.HexColor = hexColor;
				this.FlagText = text;
			}
		}

		/// <summary>
		/// Optional secondary button that FromJson builds from the TrackerLearnButton object inside
		/// the first action.
		/// </summary>
		public class ChallengeCustomButton
		{
			public string ButtonText { get; private set; }

			public string TargetUrl { get; private set; }

			public static ChallengeCustomButton FromJson(JObject jobj)
			{
				var button = new ChallengeCustomButton();
				button.ButtonText = jobj.Get<string>("ButtonText");
				button.TargetUrl = jobj.Get<string>("TargetUrl");
				return button;
			}
		}

		/// <summary>
		/// Primary action button taken from the first entry of Actions; ActionType has an internal
		/// setter so FromActivityTemplateJson can build one carrying only a join action.
		/// </summary>
		public class ChallengeActionButton
		{
			public string ButtonText { get; private set; }

			public string TargetUrl { get; private set; }

			public UserChallengeActionType ActionType { get; internal set; }

			public static ChallengeActionButton FromJson(JObject jobj)
			{
				var button = new ChallengeActionButton();
				var typeString = jobj.Get<string>("Type");
				UserChallengeActionType actionType;
				// Case-sensitive parse of the Type string; when it is missing or unrecognised,
				// TryParse leaves actionType at the enum's default (zero) value and no error is
				// raised.
				Enum.TryParse<UserChallengeActionType>(typeString, out actionType);
				button.ActionType = actionType;
				button.ButtonText = jobj.GetOptional<string>("Text");
				button.TargetUrl = jobj.GetOptional<string>("Url");
				return button;
			}
		}

		/// <summary>
		/// One day's tracked value; Date is converted with FromServer on read, and GetTotalForDate
		/// and UpdateValueForDate match it by calendar day only.
		/// </summary>
		protected class DailyTotal
		{
			public DateTime Date { get; private set; }

			public double Value { get; set; }

			public static DailyTotal FromJson(JObject jobj)
			{
				var dailyTotal = new DailyTotal();
				dailyTotal.Date = jobj.Get<DateTime>("Date").FromServer();
				dailyTotal.Value = jobj.Get<double>("Value");
				return dailyTotal;
			}
		}

		public List<object> Actions { get; private set; }

		public int ActiveParticipantCount { get; private set; }

		public List<object> ActivityLog { get; private set; }

		public string ActivityStmt { get; private set; }

		/// <summary>
		/// Bit mask tested by HasAttribute and, once at load time, by FromJson to derive
		/// IsRequired.
		/// </summary>
		public int Attributes { get; set; }

		public string BgImageClass { get; private set; }

		public string BgImageSrc { get; private set; }

		public string ButtonText { get; private set; }

		public bool? CanLeave { get; private set; }

		public string HistoryTemplateID { get; set; }

		public string Algorithm { get; set; }

		public UserChallengeReward ChallengeReward { get; private set; }

		public string ChallengeType { get; private set; }

		public int CommentsCount { get; private set; }

		public ChallengeActionButton ActionButton { get; private set; }

		public ChallengeCustomButton CustomButton { get; private set; }

		/// <summary>
		/// Per-day totals read by GetTotalForDate and changed by UpdateValueForDate; both factories
		/// set it to a non-null list.
		/// </summary>
		protected List<DailyTotal> DailyTotals { get; private set; }

		public string Dimension { get; private set; }

		public List<string> Labels { get; private set; }

		public string DispUnit { get; private set; }

		public DateTime EndDate { get; private set; }

		public ExtendedProperties ExtendedProperties { get; private set; }

		public int FlagText { get; private set; }

		public int Frequency { get; private set; }

		public int GoalId { get; private set; }

		public bool HasFullData { get; set; }

		public string HtmlDescription { get; private set; }

		public int Id { get; set; }

		public Guid Guid { get; private set; }

		public bool IsDSTLeaderboardEnabled { get; private set; }

		public bool IsLearningChallenge { get; private set; }
		public bool IsPeerToPeerChallenge { get; private set; }
		public bool IsPartnerVerifiedChallenge { get; private set; }
		public bool IsPHITargeted { get; private set; }
		public bool IsRequired { get; private set; }
		public bool IsTeamChallenge { get; private set; }
		public bool IsWeightChallenge { get; private set; }
		public bool Recommended { get; private set; }

		/// <summary>
		/// Source object the challenge was built from, kept by reference rather than copied.
		/// </summary>
		public JObject Json { get; private set; }

		public DateTime LastTrackedDate { get; private set; }

		public List<Leaderboard> Leaderboards { get; private set; }

		public LearningDetailsItem LearningDetails { get; set; }

		public string LogoThumbnailUrl { get; private set; }

		public int SelfReportLimit { get; private set; }
		public decimal? DailySelfReportLimit { get; private set; }


		public string MediumImageSrc { get; private set; }

		public PrivacyToggle PrivacyFlag { get; set; }

		/// <summary>
		/// Per-period progress items; the update and total methods use the first item, while the
		/// date-based methods use the item covering the date.
		/// </summary>
		public List<ProgressItem> Progress { get; private set; }

		public string ShortDescription { get; private set; }

		public string SmallImageSrc { get; private set; }

		public int Source { get; private set; }

		public DateTime StartDate { get; private set; }

		public int? StartValue { get; private set; }

		/// <summary>
		/// Bit mask tested by CurrentStatus.
		/// </summary>
		public int Status { get; private set; }

		public string StrategyText { get; private set; }

		public List<Device> SupportedDevices { get; private set; }

		public double TargetGoal { get; private set; }

		/// <summary>
		/// Raw URL from the payload; TargetUrl returns it only when the challenge is neither
		/// recommended nor a team challenge.
		/// </summary>
		private string targetUrl { get; set; }

		public string TargetUrl
		{
			get
			{
				// Recommended takes precedence over team: with Dimension "Sleep Health" and Id 42
				// this yields "Topics?id=Sleep+Health&cid=42", because UrlEncode turns spaces into
				// plus signs.
				if (Recommended)
				{
					return String.Format("Topics?id={0}&cid={1}", System.Web.HttpUtility.UrlEncode(this.Dimension), this.Id.ToString());
				}
				else if (IsTeamChallenge)
				{
					return String.Format("/home?cid={0}", this.Id.ToString());
				}
				else
				{
					return this.targetUrl;
				}
			}
		}

		public int TeamSizeMax { get; private set; }

		public int TeamSizeMin { get; private set; }

		public string Title { get; private set; }

		public int TrackingMode { get; private set; }

		public ChallengeType Type { get; private set; }

		public int WinStrategy { get; private set; }

		public bool IsDSTEnhancedHTMLEnabled { get; private set; }

		public bool ShowExtendedDescription { get; private set; }

		public UserChallenge()
		{
		}


		/// <summary>
		/// Builds a new challenge from the PascalCase API object; hasFullData is stored as given.
		/// The lists it creates (Progress, SupportedDevices, DailyTotals) are never null.
		/// ChallengeReward, ActionButton and CustomButton stay null when their JSON is missing or
		/// empty, ExtendedProperties stays null only when it is missing, and Labels is never set
		/// here.
		/// </summary>
		public static UserChallenge FromJson(JObject jobj, bool hasFullData = true)
		{
			var c = new UserChallenge();

			c.ActivityStmt = jobj.GetOptional<string>("ActivityStmt");
			c.Attributes = jobj.Get<int>("Attributes");

			c.ButtonText = jobj.GetOptional<string>("ButtonText");

			c.ChallengeType = jobj.GetOptional<string>("ChallengeType");

			c.CommentsCount = jobj.GetOptional<int>("CommentsCount");

			c.DispUnit = jobj.GetOptional<string>("DispUnit");

			c.EndDate = jobj.Get<DateTime>("EndDate").FromServer();

			var ep = jobj.GetOptional<JToken>("ExtendedProperties");

			if (ep != null)
			{
				// The nested Activity value is preferred, with a fallback to a top-level Activity
				// field when it is null or whitespace; the cast assumes ExtendedProperties is a
				// JSON object.
				var activity = ((JObject) ep).GetOptional<string>("Activity");

				if (string.IsNullOrWhiteSpace(activity))
					activity = jobj.GetOptional<string>("Activity");

				var units = ((JObject)ep).GetOptional<string>("Units");
				c.ExtendedProperties = new ExtendedProperties(activity, units);
			}

			c.FlagText = jobj.Get<int>("FlagText");

			c.Frequency = jobj.Get<int>("Frequency");

			c.GoalId = jobj.Get<int>("GoalId");

			c.HtmlDescription = jobj.Get<string>("HtmlDescription");

			c.Id = jobj.Get<int>("Id");

			c.IsPartnerVerifiedChallenge = jobj.GetOptional<bool>("IsPartnerVerifiedChallenge");
			c.IsLearningChallenge = jobj.GetOptional<bool>("IsLearningChallenge");
			c.IsPeerToPeerChallenge = jobj.Get<bool>("IsPeerToPeerChallenge");
			c.IsPHITargeted = jobj.Get<bool>("IsPHITargeted");
			c.IsTeamChallenge = jobj.Get<bool>("IsTeamChallenge");
			c.IsWeightChallenge = jobj.Get<bool>("IsWeightChallenge");
			c.ShowExtendedDescription = jobj.GetOptional<bool>("ShowExtendedDescription");

			c.Recommended = jobj.GetOptional<bool>("Recommended");

			// LastTrackedDate is parsed only when the field is a non-empty string; otherwise it
			// keeps default(DateTime), which is DateTime.MinValue.
			var dateStr = jobj.GetOptional<string>("LastTrackedDate");
			if (!string.IsNullOrEmpty(dateStr))
			{
				c.LastTrackedDate = jobj.Get<DateTime>("LastTrackedDate").FromServer();
			}

			c.SelfReportLimit = jobj.GetOptional<int>("SelfReportLimit");
			c.DailySelfReportLimit = jobj.GetOptional<decimal?>("DailySelfReportLimit");

			c.MediumImageSrc = jobj.Get<string>("MediumImageSrc");

			c.PrivacyFlag = (PrivacyToggle)jobj.Get<int>("PrivacyFlag");

			c.Progress = new List<ProgressItem>();
			var progressArr = jobj.Get<JToken>("Progress");
			// A missing or empty Progress leaves an empty list; each element is cast to JObject,
			// and items for which ProgressItem.FromJson returns null are dropped.
			if (progressArr != null && progressArr.HasValues)
			{
				foreach (var progJ in (JArray)progressArr)
				{
					var progItem = ProgressItem.FromJson((JObject)progJ);

					if (progItem != null)
					{
						c.Progress.Add(progItem);
					}
				}
			}

			var reward = jobj.Get<JToken>("Reward");
			if (reward != null && reward.HasValues)
			{
				c.ChallengeReward = UserChallengeReward.FromJson((JObject)reward);
			}

			c.ShortDescription = jobj.Get<string>("ShortDescription");

			c.Source = jobj.Get<int>("Source");


			c.SmallImageSrc = jobj.Get<string>("SmallImageSrc");

			c.StartDate = jobj.Get< DateTime>("StartDate").FromServer();

			// GetValueOrDefault turns a missing StartValue into 0, so after FromJson this nullable
			// property always holds a value.
			c.StartValue = jobj.GetOptional<int?>("StartValue").GetValueOrDefault();
			c.Status = jobj.Get <int>("Status");

			c.StrategyText = jobj.Get<string>("StrategyText");

			c.SupportedDevices = new List<Device>();
			var supDev = jobj.Get<JToken>("SupportedDevices");
			// Same filtering as Progress: null results from Device.FromJson are skipped.
			if (supDev != null && supDev.HasValues)
			{
				foreach (var devObj in (JArray)supDev)
				{
					Device device = Device.FromJson((JObject)devObj);

					if (device != null)
					{
						c.SupportedDevices.Add(device);
					}
				}
			}

			c.TargetGoal = jobj.Get<double>("TargetGoal");

			c.targetUrl = jobj.Get<string>("TargetUrl");
			// This runs after both targetUrl and IsLearningChallenge are assigned, since the
			// talk-name lookup depends on both; TalkName is null when the URL fails
			// IsValidLearningUrl.
			if(c.IsLearningChallenge)
			{
				c.LearningDetails = new LearningDetailsItem();
				c.LearningDetails.TalkName = c.GetLearningTalkName(c.targetUrl);
			}

			c.TeamSizeMax = jobj.GetOptional<int>("TeamSizeMax");
			c.TeamSizeMin = jobj.GetOptional<int>("TeamSizeMin");

			// Title is never null after this line; a null token becomes an empty string.
			c.Title = jobj.Get<string>("Title") ?? string.Empty;

			c.TrackingMode = jobj.Get<int>("TrackingMode");

			c.Type = jobj.Get<ChallengeType>("Type");

			c.WinStrategy = jobj.Get<int>("WinStrategy");

			c.ActiveParticipantCount = jobj.GetOptional<int>("ActiveParticipantCount");
			c.CanLeave = jobj.GetOptional<bool>("CanLeave");

			// Newer refactored API shaves off some attributes
			c.Dimension = jobj.GetOptional<string>("Dimension");

			c.IsDSTLeaderboardEnabled = jobj.Get<bool>("IsDSTLeaderboardEnabled");

			// Noticing that the DailyTotals used in "Activity Graph" only returns the total for the last day of the challenge 
			// when challenge frequency is done daily.  So we're going to extract daily totals from a different object.
			// Previous skinny list endpoint would return dailyTotal list of values.

			var dailyTotals = new List<DailyTotal>();

			// Only the first element of Actions is read: it supplies the action button, the
			// optional custom button and the per-day totals under Details.Data.
			JArray actionsArr = jobj.Get<JArray>("Actions");
			JObject action = null;
			if (actionsArr != null && actionsArr.HasValues)
			{
				action = (JObject)actionsArr[0];
			}

			if (action != null && action.HasValues)
			{
				c.ActionButton = ChallengeActionButton.FromJson(action);

				JToken customButtonJToken = null;
				action.TryGetValue("TrackerLearnButton", out customButtonJToken);
				if (customButtonJToken != null && customButtonJToken.HasValues)
				{
					c.CustomButton = ChallengeCustomButton.FromJson((JObject)customButtonJToken);
				}

				JToken dailyTotalJToken = null;
				action.TryGetValue("Details", out dailyTotalJToken);
				if (dailyTotalJToken != null)
				{
					JObject detailsJObject = dailyTotalJToken as JObject;
					if (detailsJObject != null)
					{
						JToken dataJToken = null;
						detailsJObject.TryGetValue("Data", out dataJToken);
						if (dataJToken != null)
						{
							// The foreach casts each Data element to JObject; a Details value that
							// is not an object is skipped by the as-cast above.
							foreach (JObject dailyJ in dataJToken)
							{
								dailyTotals.Add(DailyTotal.FromJson(dailyJ));
							}
						}
					}
				}
			}
			c.DailyTotals = dailyTotals;

			c.IsRequired = false;
			// IsRequired copies the IsRequired bit of Attributes at load time; later changes to
			// Attributes through its public setter do not update it.
			if ((c.Attributes & (int)UserChallengeAttribute.IsRequired) == (int)UserChallengeAttribute.IsRequired)
			{
				c.IsRequired = true;
			}
			c.HasFullData = hasFullData;
			c.Json = jobj;

			return c;
		}

		/// <summary>
		/// Fills the given instance in place from a snake_case activity-template object and returns
		/// that same instance, so any field not assigned here keeps its previous value. Id is fixed
		/// at -1 and Guid comes from the id field; new Guid throws when that string is missing or
		/// not a GUID. Many other fields are set to constants rather than read from JSON.
		/// </summary>
		public static UserChallenge FromActivityTemplateJson(UserChallenge myChallenge, JObject jobj)
		{
			myChallenge.StartDate = jobj.Get<DateTime>("start_date").FromServer();
			myChallenge.EndDate = jobj.Get<DateTime>("end_date").FromServer();

			myChallenge.DispUnit = jobj.Get<string>("activity_unit");

			myChallenge.Attributes = (int)UserChallengeAttribute.HasMetadata;

			myChallenge.ButtonText = string.Empty;
			myChallenge.ActionButton = new UserChallenge.ChallengeActionButton() { ActionType = UserChallengeActionType.JoinChallenge };
			myChallenge.ChallengeType = UserChallengeType.Boolean.ToString();

			myChallenge.CommentsCount = 0;

			string activity = jobj.GetOptional<string>("activity_type");
			if (string.IsNullOrWhiteSpace(activity))
				activity = jobj.GetOptional<string>("activity_type");

			var units = jobj.GetOptional<string>("activity_units");
			myChallenge.ExtendedProperties = new ExtendedProperties(activity, units);

			myChallenge.FlagText = 0;

			// Frequency and, further down, TrackingMode are derived by the static helpers from
			// activity_period and reporting_types.
			myChallenge.Frequency = FrequencyFromJson(jobj);
			myChallenge.GoalId = 0;
			myChallenge.HtmlDescription = jobj.Get<string>("long_description");
			myChallenge.Id = -1;

			myChallenge.Guid = new Guid(jobj.Get<string>("id"));

			var partnerId = jobj.GetOptional<int>("partner_id");
			// Only a partner_id greater than zero marks the challenge as partner-verified.
			myChallenge.IsPartnerVerifiedChallenge = partnerId > 0;

			myChallenge.IsPeerToPeerChallenge = false;
			myChallenge.IsPHITargeted = false;
			myChallenge.IsWeightChallenge = false;

			myChallenge.ShowExtendedDescription = jobj.GetOptional<bool>("show_extended_description");
			myChallenge.LastTrackedDate = DateTime.Now;
			// The decimal constant is cast to int (125000), and the int step limit converts
			// implicitly to decimal? (64000).
			myChallenge.SelfReportLimit = (int)MaxInputValue;
			myChallenge.DailySelfReportLimit = DefaultDailySelfReportLimitSteps;

			myChallenge.MediumImageSrc = jobj.Get<string>("image_url");

			myChallenge.PrivacyFlag = PrivacyToggle.Public;

			myChallenge.Progress = new List<ProgressItem>();

			// Get reward - NOTE: We have no way of gauging how many times a user can get a reward for an activity challenge.
			myChallenge.ChallengeReward = new UserChallengeReward();
			var reward = jobj.Get<JToken>("reward");
			// The reward starts as an empty UserChallengeReward, so ChallengeReward is never null
			// on this path; a non-empty reward object replaces it through
			// UserChallengeRewardFromJson.
			if (reward != null && reward.HasValues)
			{
				myChallenge.ChallengeReward = UserChallengeRewardFromJson((JObject)reward);
			}

			myChallenge.ShortDescription = jobj.Get<string>("short_description");

			myChallenge.Source = 0;
			myChallenge.SmallImageSrc = jobj.Get<string>("small_image_url");

			myChallenge.StartDate = DateTime.Now;
			myChallenge.EndDate = new DateTime(DateTime.Now.Year, 12, 31);
			myChallenge.StartValue = 0;
			myChallenge.Status = 0;

			myChallenge.StrategyText = jobj.Get<string>("strategy_text");

			myChallenge.SupportedDevices = new List<Device>();
			myChallenge.TargetGoal = jobj.Get<double>("activity_target");
			myChallenge.targetUrl = jobj.Get<string>("target_url");

			myChallenge.IsLearningChallenge = false;

			// if team_size is present then this is a team challenge.
			var teamSize = jobj.Get<JToken>("team_size");
			myChallenge.IsTeamChallenge = false;
			// HasValues is true only for a non-empty object or array, so a team_size given as a
			// plain number or an empty container leaves IsTeamChallenge false and TeamSizeMax and
			// TeamSizeMin untouched.
			if (teamSize != null && teamSize.HasValues)
			{
				myChallenge.IsTeamChallenge = true;
				myChallenge.TeamSizeMax = jobj.GetOptional<int>("max_team_size");
				myChallenge.TeamSizeMin = jobj.GetOptional<int>("min_team_size");
			}

			myChallenge.Title = jobj.Get<string>("title") ?? string.Empty;
			// Annotations are stripped after the null fallback, because RemoveTitleAnnotations
			// calls string methods on its argument.
			myChallenge.Title = RemoveTitleAnnotations(myChallenge.Title);

			myChallenge.TrackingMode = TrackingModeFromJson(jobj.Get<JArray>("reporting_types"));

			myChallenge.Type = ApiClient.Model.ChallengeType.ChallengeGoal;
			myChallenge.WinStrategy = (int)UserChallengeWinStrategy.MeetOrExceedTarget;

			// Newer refactored API shaves off some attributes (this path will be a bit different then the challenges/available/details path)
			myChallenge.ActiveParticipantCount = 0;
			myChallenge.CanLeave = true;

			myChallenge.Dimension = string.Empty;

			JArray dimensionsArr = jobj.GetOptional<JArray>("dimensions");
			List<string> dimensions = new List<string>();
			if (dimensionsArr != null && dimensionsArr.HasValues)
			{
				foreach (JToken dimension in dimensionsArr)
				{
					dimensions.Add((string)dimension);
				}
			}

			// Dimension holds the dimensions joined by commas, so ["Sleep","Stress"] becomes
			// "Sleep,Stress"; with none it stays empty.
			if (dimensions.Count > 0)
			{
				myChallenge.Dimension = String.Join(",", dimensions);
			}

			// Labels is filled only on this path; FromJson leaves it null.
			JArray labelsArr = jobj.GetOptional<JArray>("labels");
			myChallenge.Labels = new List<string>();
			if (labelsArr != null && labelsArr.HasValues)
			{
				foreach (JToken label in labelsArr)
				{
					myChallenge.Labels.Add((string)label);
				}
			}

			myChallenge.IsDSTLeaderboardEnabled = true;

			myChallenge.DailyTotals = new List<DailyTotal>();
			myChallenge.IsRequired = false;
			myChallenge.HasFullData = true;
			myChallenge.Json = jobj;

			return myChallenge;
		}

		/// <summary>
		/// Keeps only the text after the first ": ", then deletes every shortest "(...)" run. For
		/// "Team: Walk (Beta) Month" this gives "Walk (Beta) Month" and then "Walk  Month"; the
		/// inner double space survives because Trim only touches the ends. An unmatched "(" stays,
		/// since the pattern needs a closing parenthesis.
		/// </summary>
		public static string RemoveTitleAnnotations(string title)
		{
			if (title.Contains(": "))
			{
				title = title.Substring(title.IndexOf(": ", StringComparison.OrdinalIgnoreCase) + 2);
			}
			if (title.Contains("("))
			{
				var rx = new System.Text.RegularExpressions.Regex(String.Format("\\{0}.*?\\{1}", '(', ')'));
				title = rx.Replace(title, string.Empty);
			}
			title = title.Trim();
			return title;
		}

		/// <summary>
		/// Reads the template reward shape, with a lowercase value key but a capitalised Type key;
		/// MaxCount is set to 0. Points rewards get PointValue only when value parses to a positive
		/// integer ("50" gives 50, while "abc" or "-5" leave 0); Other rewards keep the raw string.
		/// </summary>
		public static UserChallengeReward UserChallengeRewardFromJson(JObject jobj)
		{
			var reward = new UserChallengeReward();
			var valueString = jobj.Get<string>("value");

			var val = 0;
			var parsed = Int32.TryParse(valueString, out val);

			reward.MaxCount = 0;

			reward.Type = jobj.Get<UserChallengeReward.RewardType>("Type");
			if (reward.Type == UserChallengeReward.RewardType.Points && val > 0 && parsed)
			{
				reward.PointValue = val;
			}
			else if (reward.Type == UserChallengeReward.RewardType.Other)
			{
				reward.StringValue = valueString;
			}

			return reward;
		}

		/// <summary>
		/// ORs together one flag per recognised entry, so duplicates change nothing and unknown
		/// strings are ignored. For example, ["SelfReport","Partner"] gives SelfReport |
		/// DataFeedVerified, and a null or empty array gives None.
		/// </summary>
		public static int TrackingModeFromJson(JArray reportingObj)
		{
			var trackingMode = UserChallengeTrackingMode.None;
			if (reportingObj != null && reportingObj.HasValues)
			{
				foreach (var source in reportingObj)
				{
					switch ((string)source)
					{
						case "SelfReport":
							trackingMode |= UserChallengeTrackingMode.SelfReport;
							break;
						case "DeviceEnabled":
							trackingMode |= UserChallengeTrackingMode.Device;
							break;
						case "Partner":
							trackingMode |= UserChallengeTrackingMode.DataFeedVerified;
							break;
						default:
							break;
					}
				}
			}

			return (int)trackingMode;
		}



		/// <summary>
		/// Case-sensitive mapping of activity_period; any other string, including null, returns 0.
		/// </summary>
		public static int FrequencyFromJson(JObject jobj)
		{
			var activityPeriod = jobj.Get<string>("activity_period");
			var val = 0;
			switch (activityPeriod)
			{
				case "Daily":
					val = (int)UserChallengeFrequency.Daily;
					break;
				case "Weekly":
					val = (int)UserChallengeFrequency.Weekly;
					break;
				case "None":
					val = (int)UserChallengeFrequency.None;
					break;
			}

			return val;
		}

		#region funcs

		public double GetTotalForDate(DateTime date)
		{
			// Stored dates are already converted to local time, so the query is compared as given,
			// at day precision.
			var localDate = date.Date;
			// Find returns the first entry for that day, and a day with no entry counts as 0.
			DailyTotal dailyTotal = DailyTotals.Find(c => c.Date.Date.Equals(localDate));

			if (dailyTotal == null)
				return 0;

			return dailyTotal.Value;
		}

		/// <summary>
		/// Changes an existing day's value only; a date with no entry is not added, so the call
		/// does nothing.
		/// </summary>
		public void UpdateValueForDate(DateTime date, double newValue)
		{
			var localDate = date.Date;

			DailyTotal dailyTotal = DailyTotals.Find(c => c.Date.Date.Equals(localDate));

			if (dailyTotal != null)
				dailyTotal.Value = newValue;
		}

		/// <summary>
		/// Overwrites the Value of the first Progress item only; with no items nothing changes.
		/// Progress must already have been set by one of the factories.
		/// </summary>
		public void UpdateProgress(double newValue)
		{
			if (Progress.Count > 0)
			{
				Progress[0].Value = newValue;
			}
		}
		/// <summary>
		/// The personal value grows by increase while the team value is replaced: Value 100,
		/// increase 20 and newTeamValue 500 give Value 120 and TeamValue 500.
		/// </summary>
		public void UpdateTeamProgress(double newTeamValue, double increase)
		{
			if (Progress.Count > 0)
			{
				var progress = Progress[0];
				progress.Value = progress.Value + increase;
				progress.TeamValue = newTeamValue;
			}
		}

		/// <summary>
		/// This is primarily for Weight Challenge(s).  We need to update the weekly progress total value rather than the overall total
		/// This is because the weekly total is an average which is what our challenge goal is tabulated by.
		/// </summary>
		/// <param name="selectedDate"></param>
		/// <param name="increase"></param>
		public void UpdateWeekProgressItemForDate(DateTime selectedDate, double increase)
		{
			// When no week contains the date, the item is the one from
			// ProgressItem.GetDefaultProgressItem; if it is non-null, both its personal and team
			// values rise by the same increase.
			var weekProgressItem = GetWeekProgressItem(selectedDate);
			if (weekProgressItem != null)
			{
				weekProgressItem.Value = weekProgressItem.Value + increase;
				weekProgressItem.TeamValue = weekProgressItem.TeamValue + increase;
			}
		}

		/// <summary>
		/// True only when every bit of the mask is set in Attributes; a zero mask is therefore
		/// always true.
		/// </summary>
		public bool HasAttribute(UserChallengeAttribute attribute)
		{
			return (Attributes & (int)attribute) == (int)attribute;
		}

		/// <summary>
		/// Same all-bits test as HasAttribute, applied to Status.
		/// </summary>
		public bool CurrentStatus(UserChallengeStatus status)
		{
			return (Status & (int)status) == (int)status;
		}

		public string GetLearningTalkName(string targetUrl)
		{
			if (!IsValidLearningUrl(targetUrl))
			{
				return null;
			}

			var uri = new Uri(targetUrl);
			char[] charsToTrim = { '/' };
			return uri.Segments[uri.Segments.Length-1].Trim(charsToTrim);
		}

		/// <summary>
		/// Accepts only absolute URLs whose host ends in one of the two listed domains and also
		/// contains "learning"; the suffix test ignores case, but the Contains test does not.
		/// </summary>
		public bool IsValidLearningUrl(string urlString)
		{
			if (!IsAbsoluteUrl(urlString))
			{
				return false;
			}

			Uri uri = null;
			var urlCreated = Uri.TryCreate(urlString, UriKind.Absolute, out uri);

			if (urlCreated && uri.IsAbsoluteUri && !string.IsNullOrWhiteSpace(uri.Host))
			{
				if (uri.Host.EndsWith("wellness-cloud.example", StringComparison.OrdinalIgnoreCase)
					|| uri.Host.EndsWith("wellness.example", StringComparison.OrdinalIgnoreCase))
				{
					if (uri.Host.Contains("learning"))
						return true;
				}
			}

			return false;
		}

		/// <summary>
		/// A null or relative string fails TryCreate; an absolute URI with an empty host, such as a
		/// local file URI, is also rejected.
		/// </summary>
		bool IsAbsoluteUrl(string url)
		{
			Uri result = null;
			var stat = Uri.TryCreate(url, UriKind.Absolute, out result);

			return stat && !string.IsNullOrWhiteSpace(result?.Host);
		}


		/// <summary>
		/// Callers set this to make IsCompletedForDate report completion for any non-weight
		/// challenge; nothing in this class sets it.
		/// </summary>
		public bool ForceComplete { get; set; }


		#region computed values
		/// <summary>
		/// The checks run in order. Weight challenges are never complete; then the IsCompleted
		/// attribute or ForceComplete wins. For weekly or specific-date frequencies, the first
		/// Progress item whose range contains the date decides by Value &gt;= TargetGoal. Other
		/// frequencies, or no matching item, give false.
		/// </summary>
		public bool IsCompletedForDate(DateTime date)
		{
			if (IsWeightChallenge)
				return false;

			if (HasAttribute(UserChallengeAttribute.IsCompleted) || ForceComplete)
			{
				return true;
			}

			if (this.Frequency == (int)UserChallengeFrequency.Weekly || this.Frequency == (int)UserChallengeFrequency.SpecificDate)
			{
				if (this.Progress != null && this.Progress.Count > 0)
				{
					foreach (var progress in this.Progress)
					{
						if (progress.ContainsDate(date))
						{
							if (progress.Value >= this.TargetGoal)
							{
								return true;
							}
							else
							{
								return false;
							}
						}
					}
				}
			}

			return false;
		}

		/// <summary>
		/// True for Boolean-type challenges that are not partner-verified, with the type name
		/// compared ignoring case under the current culture; a null ChallengeType gives false.
		/// </summary>
		public bool CanDisableTrackingControls()
		{
			return (this.ChallengeType != null) &&
				string.Equals(this.ChallengeType, UserChallengeType.Boolean.ToString(), StringComparison.CurrentCultureIgnoreCase) &&
				!IsPartnerVerifiedChallenge;
		}

		public bool ShouldDisableTrackingControls(DateTime date)
		{
			// Controls are disabled once that day's total is above zero or a one-time challenge is
			// completed.
			return (this.GetTotalForDate(date) > 0 || this.IsCompletedOneTimeChallenge);
		}

		public bool IsCompletedOneTimeChallenge
		{
			get
			{
				// Learning challenges are excluded even when they are one-time and carry
				// IsCompleted.
				return (this.Frequency == (int)UserChallengeFrequency.OneTimeChallenge) &&
					   !this.IsLearningChallenge &&
					   this.HasAttribute(UserChallengeAttribute.IsCompleted);
			}
		}

		/// <summary>
		/// Returns the first item's Value, not a sum over items; returns 0 when Progress is empty.
		/// </summary>
		public double GetProgressTotal()
		{
			if (this.Progress.Count > 0)
			{
				return this.Progress[0].Value;
			}
			return 0;
		}

		/// <summary>
		/// Returns the first item whose range contains the date, falling back to
		/// GetDefaultProgressItem when none matches or Progress is null or empty.
		/// </summary>
		public ProgressItem GetWeekProgressItem(DateTime currentDate)
		{
			if ((Progress != null) && (Progress.Count > 0))
			{
				foreach (var progItem in this.Progress)
				{
					if (progItem.ContainsDate(currentDate))
						return progItem;
				}
			}
			return ProgressItem.GetDefaultProgressItem();
		}

		/// <summary>
		/// Team counterpart of GetProgressTotal, also reading only the first item.
		/// </summary>
		public double GetTeamProgressTotal()
		{
			if (this.Progress.Count > 0)
			{
				return this.Progress[0].TeamValue;
			}
			return 0;
		}

		/// <summary>
		/// Only goal challenges (Type has the ChallengeGoal flag) can be winner-take-all, and only
		/// for the four listed strategies; any other WinStrategy value, including unknown integers,
		/// gives false.
		/// </summary>
		public bool IsWinnerTakeAll()
		{
			if (this.Type.HasFlag(ApiClient.Model.ChallengeType.ChallengeGoal))
			{
				switch ((UserChallengeWinStrategy)WinStrategy)
				{
					case UserChallengeWinStrategy.MostPointsMostSteps:
					case UserChallengeWinStrategy.MostPointsfasteMmetGoal:
					case UserChallengeWinStrategy.MostPointsOnly:
					case UserChallengeWinStrategy.NeverFinish:
						return true;
					default:
						return false;
				}
			}

			return false;
		}

		public bool IsPastEndDateFor(DateTime currentlySelectedDate)
		{
			// Compares calendar days only, so any time on the end day itself is not past; the next
			// day is.
			return DateTime.Compare(currentlySelectedDate.Date, this.EndDate.Date) > 0;
		}

		public bool UserDidProgress
		{
			get
			{
				// True when any Progress item has a positive Value; null or empty Progress gives
				// false.
				if (Progress == null || Progress.Count == 0)
					return false;
				return Progress.Any(p => p.Value > 0);
			}
		}

		#endregion
		#endregion
	}
}
