/*
 * Wraps a Uri and classifies it by its query string. The utm_campaign value, matched without
 * regard to case, picks a destination page. A cid value without a recognised campaign marks a
 * notification email, which also goes to the challenge page.
 */
using System;
using Autofac;
using Landedor.ApiClient;
using Splat;

namespace TellaLor.Core
{
    public class UniversalLink : Uri
    {
        private ILoggerManager _logger;
        /// <summary>
        /// The logger manager is resolved from the container on first access and then kept in
        /// _logger.
        /// </summary>
        ILoggerManager Logger => _logger ?? (_logger = AppSettings.Instance.IoCContainer.Resolve<ILoggerManager>());

        public enum Locations { None, RewardsPage, ChallengePage, ExplorePage }

        private const string ChallengeIdKey = "cid";
        private const string SourceKey = "utm_source";
        private const string CampaignKey = "utm_campaign";
        private const string ContentKey = "utm_content";
        private const string TermKey = "utm_term";
        private const string MediumKey = "utm_medium";

        /// <summary>
        /// The given Uri is copied through its string form, so a null uri fails at the ToString
        /// call.
        /// </summary>
        public UniversalLink(Uri uri) : base(uri.ToString())
        {
            
        }
        
        /// <summary>
        /// The query is parsed again on every call, and an absent key yields an empty string.
        /// </summary>
        protected string GetValue(string key)
        {
            var value = string.Empty;
            var query = HttpUtility.ParseQueryString(Query);
            if (query.ContainsKey(key))
            {
                // A key present without a value can leave this null; Match treats that as no match.
                value = query[key];
            }
            return value;
        }

        public Locations Location
        {
            get
            {
                var location = Locations.None;

                // A single utm_campaign value can satisfy at most one of these checks, and
                // IsNotificationEmail requires all four to fail. At most one branch can therefore
                // match, whatever their order.
                if(IsExploreLink || IsTeamInviteLink)
                {
                    return Locations.ExplorePage;
                }
                if (IsImproveLink || IsNotificationEmail)
                {
                    return Locations.ChallengePage;
                }
                if (IsRewardsLink)
                {
                    return Locations.RewardsPage;
                }

                return location;
            }
        }

        public bool IsNotificationEmail
        {
            get
            {
                // With cid=42 and utm_campaign=Newsletter this is true. Changing the campaign to
                // ChallengeEnded makes it false.
                if (!String.IsNullOrEmpty(ChallengeId) && !IsTeamInviteLink && !IsExploreLink && !IsImproveLink && !IsRewardsLink) { return true; }
                return false;
            }
        }

        public bool IsTeamInviteLink
        {
            get{
                if (Match(CampaignKey, "TeamChallengeInvitation"))
                { return true; }
                return false;
            }
        }

        public bool IsExploreLink
        {
            get
            {
                if (Match(CampaignKey, "ChallengeStarted"))
                { return true; }
                return false;
            }
        }

        public bool IsImproveLink
        {
            get
            {
                // All three campaign values lead to ChallengePage through Location.
                if (Match(CampaignKey, "ChallengeEnded") || Match(CampaignKey, "ProgramParticipationReminder") || Match(CampaignKey, "GoalTrackingReminder"))
                { return true; }
                return false;
            }
        }

        public bool IsRewardsLink
        {
            get
            {
                if (Match(CampaignKey, "IncentiveLevelReached"))
                { return true; }
                return false;
            }
        }


        public string ChallengeId
        {
            get
            {
                return GetValue(ChallengeIdKey);
            }
        }

        private bool Match(string key, string value)
        {
            // The comparison is ordinal and ignores case, so ChallengeStarted and challengestarted
            // both match.
            return string.Equals(GetValue(key), value, StringComparison.OrdinalIgnoreCase);
        }
    }
}
