/*
 * Computes the set of icon flags a challenge tracker shows. IconsForChallenge takes the challenge
 * from the display state and asks GetIconsForChallenge for a base set. That method classifies the
 * challenge through GetTrackerTypeForChallenge, picks one reward icon from the reward and a
 * feature flag, and combines them per tracker type. IconsForChallenge then trims or adds social
 * icons for challenges whose action button is not a report. The only state is the injected feature
 * flag service, which is read only when a full-data challenge has a reward.
 */
using System;
using Landedor.ApiClient.Model;

namespace TellaLor.Core
{
    /// <summary>
    /// Chooses which icons a challenge tracker shows from its tracker type, reward and coach
    /// availability.
    /// </summary>
    public class TrackerIconProfileProvider : ITrackerIconProfileProvider
    {
        /// <summary>
        /// These keys are matched against the string ChallengeType by the switch below, exactly and
        /// including letter case.
        /// </summary>
        private const string NumericChallengeKey = "Numeric";
        private const string BooleanChallengeKey = "Boolean";
        private const string WeightChallengeKey = "Weight";
        private const int MaximumBuiltInIncentiveEventId = 1000;
        private IFeatureFlagService featureFlagService {get; set;}
        public TrackerIconProfileProvider(IFeatureFlagService featureFlagService)
        {
            this.featureFlagService = featureFlagService;
        }


        /// <summary>
        /// A null display state or a null Challenge throws on the first property access, because
        /// neither is checked here.
        /// </summary>
        public TrackerTypeIconOptions IconsForChallenge(UserChallengeDisplayState challengeDisplayState)
        {
            UserChallenge challenge = challengeDisplayState.Challenge;

            var components = GetIconsForChallenge(challenge);

            // Only for full-data challenges with a non-report action button: comment and
            // participant counts are removed, and team view or leaderboard added where enabled.
            if (challenge.HasFullData && challenge.ActionButton != null && !challenge.ActionButton.ActionType.Equals(UserChallengeActionType.Report))
            {
                // Clearing with &= ~ keeps every other bit and does nothing if the bit was not
                // set. For example, a Weight challenge whose button is not a report starts with
                // CommentCount | ParticipantCount | Feedback. Both counts are cleared here,
                // leaving Feedback, any reward icon, and TeamView or Leaderboard if enabled.
                // Challenges without an action button keep their counts.
                components &= ~TrackerTypeIconOptions.CommentCount;
                if(challenge.IsTeamChallenge)
                {
                    components |= TrackerTypeIconOptions.TeamView;    
                }

                components &= ~TrackerTypeIconOptions.ParticipantCount;

                if (challenge.IsDSTLeaderboardEnabled)
                {
                    components |= TrackerTypeIconOptions.Leaderboard;
                }

            }
                

            return components;
        }

        /// <summary>
        /// Checks run in priority order; an extended description overrides every other type.
        /// </summary>
        private TrackerType GetTrackerTypeForChallenge(UserChallenge challenge)
        {
            if (challenge.ShowExtendedDescription)
            {
                return TrackerType.Flex;
            }
           
            // This check comes before the learning and partner checks. A report-only learning
            // challenge therefore becomes IncentiveEventWithReward or None, never Learning.
            if(challenge.Type.Equals(ChallengeType.ReportOnly))
            {
                // Report-only events without a positive point value are not shown as trackers.
                if(challenge.ChallengeReward != null && challenge.ChallengeReward.PointValue > 0)
                {
                    return TrackerType.IncentiveEventWithReward;
                } 
                else 
                {
                    //  Accommodate new event types that shouldn't be shown on the mobile Activities screen.
                    return TrackerType.None;
                }   
            }

            if (challenge.IsLearningChallenge)
            {
                return TrackerType.Learning;
            }

            if (challenge.IsPartnerVerifiedChallenge)
            {
                return TrackerType.PartnerVerified;
            }

            // This switch uses the string ChallengeType, not the Type value compared above; any
            // unrecognised string gives None.
            switch (challenge.ChallengeType)
            {
                case BooleanChallengeKey:
                    if (challenge.CustomButton != null && !string.IsNullOrEmpty(challenge.CustomButton.TargetUrl))
                    {
                        // Any of these tracking modes marks the two-button event as verified.
                        var trackingMode = (UserChallengeTrackingMode)challenge.TrackingMode;
                        // TrackingMode is compared as a flags value. A zero mode is tested with ==
                        // because HasFlag(None) would be true for every mode. For example, a mode
                        // holding only ResultEvents gives the verified type, while a nonzero mode
                        // with neither flag gives the plain two-button type.
                        if (trackingMode.HasFlag(UserChallengeTrackingMode.JsonEventTrigger) || trackingMode.HasFlag(UserChallengeTrackingMode.ResultEvents) || trackingMode == UserChallengeTrackingMode.None)
                        {
                            return TrackerType.VerifiedTwoButtonOneTimeEvent;
                        }

                        return TrackerType.TwoButtonOneTimeEvent;
                    }

                    if (challenge.ChallengeReward != null)
                    {
                        // A reward with no string value shows a checkmark tracker; one with text
                        // is a one-time event.
                        if (string.IsNullOrEmpty(challenge.ChallengeReward.StringValue))
                            return TrackerType.CheckmarkTrackerChallenge;
                        else
                            return TrackerType.OneTimeEvent;
                    }
                    // A Boolean challenge with no custom URL and no reward gets None, and so shows
                    // no icons.
                    return TrackerType.None;

                case NumericChallengeKey:
                    return TrackerType.NumericTrackerChallenge;
                case WeightChallengeKey:
                    return TrackerType.Weight;
                default:
                    return TrackerType.None;
            }
        }

        private TrackerTypeIconOptions GetIconsForChallenge(UserChallenge challenge)
        {
            // Without full data no icons are shown and the tracker type is never computed.
            if(!challenge.HasFullData)
            {
                return TrackerTypeIconOptions.None;
            }
            // availableWithCoach is true only when an action button exists and its type is Report;
            // a missing button leaves it false.
            bool availableWithCoach = false;
            if (challenge.ActionButton != null)
                availableWithCoach = challenge.ActionButton.ActionType.Equals(UserChallengeActionType.Report);

            TrackerType trackerType = GetTrackerTypeForChallenge(challenge);
            TrackerTypeIconOptions components = TrackerTypeIconOptions.None;
            TrackerTypeIconOptions rewardsComponent = TrackerTypeIconOptions.None;
            // rewardsComponent stays None when there is no reward, when the reward has no text and
            // a point value of zero or less, or when the flag is on and the reward has no text.
            if (challenge.ChallengeReward != null)
            {
                // With this flag on, point-only rewards show no reward icon; a text reward still
                // does.
                var incentiveRewardsUseLOPoints = featureFlagService.GetFlagStatus(FeatureFlags.IncentiveRewardsUseLOPoints);
                if (!string.IsNullOrWhiteSpace(challenge.ChallengeReward.StringValue))
                {
                    rewardsComponent = TrackerTypeIconOptions.Rewards;
                }
                else if (!incentiveRewardsUseLOPoints && challenge.ChallengeReward.PointValue > 0)
                {
                    rewardsComponent = TrackerTypeIconOptions.RewardsPoints;
                }
            }

            // AllPointsAndSocial is AllPoints plus the two social counts. For example, a text
            // reward gives AllPoints = Rewards | Feedback, and AllPointsAndSocial adds
            // CommentCount | ParticipantCount.
            var AllPointsAndSocial = TrackerTypeIconOptions.CommentCount | TrackerTypeIconOptions.ParticipantCount;
            AllPointsAndSocial = AllPointsAndSocial | rewardsComponent | TrackerTypeIconOptions.Feedback;

            var AllPoints = rewardsComponent | TrackerTypeIconOptions.Feedback;

            // Tracker types not listed here, including None, get no icons.
            switch (trackerType)
            {
                case TrackerType.Flex:
                    // Flex trackers get the same icons as AllPoints whether or not a coach is
                    // available.
                    components = rewardsComponent | TrackerTypeIconOptions.Feedback;
                    break;
                case TrackerType.IncentiveEventWithReward:
                    components = availableWithCoach ? AllPointsAndSocial : AllPoints;
                    break;
                case TrackerType.OneTimeEvent:
                    // Without a coach, one-time and plain two-button events add
                    // RecurrenceWithNoTotal, which the verified two-button and incentive types do
                    // not.
                    components = availableWithCoach ? AllPointsAndSocial : TrackerTypeIconOptions.RecurrenceWithNoTotal | AllPoints;
                    break;
                case TrackerType.TwoButtonOneTimeEvent:
                    components = availableWithCoach ? AllPointsAndSocial : TrackerTypeIconOptions.RecurrenceWithNoTotal | AllPoints;
                    break;
                case TrackerType.VerifiedTwoButtonOneTimeEvent:
                    components = availableWithCoach ? AllPointsAndSocial : AllPoints;
                    break;
                case TrackerType.NumericTrackerChallenge:
                    // Numeric and checkmark trackers share one set; without a coach they add the
                    // checkmark and progress icons.
                    components = availableWithCoach ? AllPointsAndSocial : TrackerTypeIconOptions.RecurrenceWithNoTotal | TrackerTypeIconOptions.CheckMark | TrackerTypeIconOptions.Progress | AllPoints;
                    break;
                case TrackerType.CheckmarkTrackerChallenge:
                    components = availableWithCoach ? AllPointsAndSocial : TrackerTypeIconOptions.RecurrenceWithNoTotal | TrackerTypeIconOptions.CheckMark | TrackerTypeIconOptions.Progress | AllPoints;
                    break;
                case TrackerType.Weight:
                    // Weight trackers always show social counts, whether or not a coach is
                    // available.
                    components = TrackerTypeIconOptions.CommentCount | TrackerTypeIconOptions.ParticipantCount | AllPoints;
                    break;
                case TrackerType.Learning:
                    // With a coach, Learning and PartnerVerified drop Feedback and show the
                    // extended distance and time icons with the reward icon.
                    components = availableWithCoach ? TrackerTypeIconOptions.ExtendedProfileDistance | rewardsComponent | TrackerTypeIconOptions.ExtendedProfileTime : TrackerTypeIconOptions.Information | AllPoints;
                    break;
                case TrackerType.PartnerVerified:
                    components = availableWithCoach ? TrackerTypeIconOptions.ExtendedProfileDistance | rewardsComponent | TrackerTypeIconOptions.ExtendedProfileTime : TrackerTypeIconOptions.RecurrenceWithNoTotal | AllPoints;
                    break;
            }

            // For a None tracker type, components is still None at this point.
            return components;
        }
        
    }
}
