/*
 * Turns a reward level's JSON object into a Reward, and each element of its "criteria" array into
 * a RewardLevelCriteria through that class's FromJson. Values are read with the Get and
 * GetOptional helpers on JObject, and the two date fields are converted with FromServer after
 * parsing. Most properties have private setters, so outside this class they are assigned only by
 * FromJson. Name, RewardText and LevelImage stay publicly settable.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace Landedor.ApiClient.Model
{
    public class Reward
    {
        public string Name { get; set; }
        public string RewardText { get; set; }

        public int FromPoints { get; private set; }
        public int ToPoints { get; private set; }
        public float PercentCompleted { get; private set; }
        public int LevelOrder { get; private set; }
        public List<RewardLevelCriteria> Criteria { get; private set; }
        public RewardStatus Status { get; private set; }
        public string LevelImage { get; set; }
        public bool ArePrerequisitesRequired { get; private set; }
        public bool IsInWarning { get; private set; }
        public string LevelCompletionDate { get; private set; }
        public int RewardType { get; private set; }
        public int RewardSource { get; private set; }
        public string GiftCode { get; private set; }
        public string Disclaimer { get; private set; }
        public DateTime? FulfillmentDate { get; private set; }
        public bool IsRewardIssued { get; private set; }
        public DateTime? DeadlineDate { get; private set; }
        public bool IsRewardEarned { get; private set; }
        public bool IsRewardClaimable { get; private set; }
        public RewardDeadlineStatus RewardDeadlineStatus { get; private set; }

        /// <summary>
        /// True only when GiftCode holds a non-whitespace character, so null, "" and "   " all give
        /// false.
        /// </summary>
        public bool HasClaimedGiftCode
        {
            get
            {
                return !string.IsNullOrWhiteSpace(GiftCode);
            }
        }

        public Reward()
        {
        }

        /// <summary>
        /// Builds a fresh Reward field by field from snake_case JSON keys. The key
        /// "are_prerequisite_required" is singular while the property name is plural. Criteria is
        /// never null on return.
        /// </summary>
        public static Reward FromJson(JObject jobj)
        {
            Reward model = new Reward();

            model.Name = jobj.Get<string>("name");
            model.RewardText = jobj.Get<string>("reward_text");

            model.FromPoints = jobj.Get<int>("from_points");
            model.ToPoints = jobj.Get<int>("to_points");
            model.PercentCompleted = jobj.Get<float>("percent_completed");
            model.LevelOrder = jobj.Get<int>("level_order");
            model.Status = jobj.Get<RewardStatus>("status");
            model.LevelImage = jobj.Get<string>("level_image");
            model.ArePrerequisitesRequired = jobj.Get<bool>("are_prerequisite_required");
            model.IsInWarning = jobj.Get<bool>("is_in_warning");
            model.LevelCompletionDate = jobj.Get<string>("level_completion_date");
            model.RewardType = jobj.Get<int>("reward_type");
            model.RewardSource = jobj.Get<int>("reward_source");
            model.GiftCode = jobj.Get<string>("gift_code");
            model.Disclaimer = jobj.Get<string>("disclaimer");
            // The date is parsed only when the raw field is a non-blank string; otherwise
            // FulfillmentDate stays null. The parsed value then passes through FromServer, as the
            // deadline date below does.
            if (!string.IsNullOrWhiteSpace(jobj.GetOptional<string>("fulfillment_date")))
            {
                // The field is read twice: once as a string for the blank check, then as a
                // DateTime for the stored value.
                model.FulfillmentDate = jobj.GetOptional<DateTime>("fulfillment_date").FromServer();
            }
            bool? isRewardIssued = jobj.Get<bool?>("is_reward_issued");
            // A null or absent flag collapses to false, so only an explicit true sets
            // IsRewardIssued. For example, null gives false and true gives true.
            model.IsRewardIssued = isRewardIssued != null && isRewardIssued.HasValue ? isRewardIssued.Value : false;
            // Same guard as the fulfillment date: a blank or absent value leaves DeadlineDate
            // null. This value is converted with FromServer too.
            if (!string.IsNullOrWhiteSpace(jobj.GetOptional<string>("deadline_date")))
            {
                model.DeadlineDate = jobj.GetOptional<DateTime>("deadline_date").FromServer();
            }
            model.IsRewardEarned = jobj.Get<bool>("is_reward_earned");
            model.IsRewardClaimable = jobj.Get<bool>("is_reward_claimable");
            model.RewardDeadlineStatus = jobj.Get<RewardDeadlineStatus>("reward_deadline_status");

            // Criteria starts empty, so callers get an empty list rather than null when "criteria"
            // is missing, null or an empty array.
            model.Criteria = new List<RewardLevelCriteria>();
            var cjobj = jobj.Get<JToken>("criteria");
            if (cjobj != null && cjobj.HasValues)
            {
                // Each element is cast to JObject and converted in array order, so Criteria keeps
                // the order the server sent; no sorting by EventOrder happens here.
                foreach (JObject c in (JArray)cjobj)
                {
                    model.Criteria.Add(RewardLevelCriteria.FromJson(c));
                }
            }

            return model;
        }
    }

    /// <summary>
    /// One criterion of a reward level. The private constructor means instances come only from
    /// FromJson.
    /// </summary>
    public class RewardLevelCriteria
    {

        public string EventName { get; private set; }
        public int EventOrder { get; private set; }
        public bool IsComplete { get; private set; }
        public int Points { get; private set; }
        public string Url { get; private set; }
        public int IncentiveEventId { get; private set; }

        private RewardLevelCriteria()
        {
        }

        /// <summary>
        /// Maps JSON keys to differently named properties: "name" to EventName, "order" to
        /// EventOrder and "id" to IncentiveEventId.
        /// </summary>
        public static RewardLevelCriteria FromJson(JObject jobj)
        {
            RewardLevelCriteria model = new RewardLevelCriteria();

            model.EventName = jobj.Get<string>("name");
            model.EventOrder = jobj.Get<int>("order");
            model.IsComplete = jobj.Get<bool>("is_complete");
            model.Url = jobj.Get<string>("url");
            model.Points = jobj.Get<int>("points");
            model.IncentiveEventId = jobj.Get<int>("id");

            return model;
        }
    }
}
