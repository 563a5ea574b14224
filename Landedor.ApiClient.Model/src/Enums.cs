using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Landedor.ApiClient.Model
{
    /// <summary>
    /// Bit values so one item can carry several kinds; new members must take the next unused power
    /// of two.
    /// </summary>
    [Flags]
    public enum ChallengeType
    {
        None = 0,   
        /// <summary>
        /// item is an incentive event.
        /// </summary>
        IncentiveEvent = 1, 
        /// <summary>
        /// item is a personal goal or a workflow that the user can join. [empower_personal_goals_v2]
        /// </summary>
        PersonalGoal = 2, 
        /// <summary>
        /// item is a challenge to join. [empower_personal_goals_v2]
        /// </summary>
        ChallengeGoal = 4, 
        /// <summary>
        /// item is a resource file for a personal goal. [empower_personal_goals_v2]
        /// </summary>
        ResourceFileDrivenItem = 8,
        /// <summary>
        /// item is a recommendation [Recs 1.x]
        /// </summary>
        Recommendation = 16,
        /// <summary>
        /// item is an image and text driven item embedded in incentive event HTML.
        /// </summary>
        CustomImage = 32,
        /// <summary>
        /// item is the manually entered fitness quotient (overriding). [dimensions-phase1]
        /// </summary>
        Dimension = 64,
        ReportOnly = 128
    }

    public enum UserChallengeFrequency
    {
        /// <summary>
        /// Values from Daily to None are implicit, 0 to 5; inserting a member shifts every later
        /// number, and SpecificDate is kept far above them at 1001.
        /// </summary>
        Daily = 0,
        Weekly,
        Monthly,
        Quarterly,
        Yearly,
        None,
        OneTimeChallenge,
        SpecificDate = 1001
    }

    /// <summary>
    /// Value 3 is unassigned; numbers here are what gets stored and sent, so existing ones must not
    /// change.
    /// </summary>
    public enum RecommendationType
    {
        Habit = 0,
        Activity = 1,
        ActivityTemplate = 2,
        RecommendationsGettingStartedInfo = 4,
        RecommendationsLimitReachedInfo = 5,
        Fitbit = 6,
    }

    [Flags]
    public enum UserChallengeAttribute
    {
        None = 0,
        HasOrder = 1,
        IsRequired = 2,
        IsPopup = 4,
        HideCommentsCount = 8,
        HideParticipantCount = 16,
        HidePoints = 32,
        IsNewItem = 64,
        IsInPlan = 128,
        HasLearnButton = 256,
        IsEndingSoon = 512,
        InGracePeriod = 1024,
        IsCompleted = 2048,
        IsExpired = 4096,
        /// <summary>
        /// Displayed in plan [recommended_pill_color]
        /// </summary>
        IsHighlighted = 8192,
        /// <summary>
        /// Label indicating 'recommended' [recommended_a]
        /// </summary>
        Recommended = 16384,
        HasMetadata = 32768,
    }
    [Flags]
    public enum UserChallengeFlag
    {
        None = 0,
        Complete = 1,
        ThreeDaysToTrack = 2,
        TwoDaysToTrack = 4,
        LastDayToTrack = 8,
        Ended = 16,
        /// <summary>
        /// Value 32 is skipped, so this flag set is not a contiguous range of bits.
        /// </summary>
        SevenDaysToGo = 64,
        FiveDaysToGo = 128,
        FourDaysToGo = 256,
        ThreeDaysToGo = 512,
        TwoDaysToGo = 1024,
        LastDay = 2048,
        NewChallenge = 4096,
        // [recommended_b]
        Recommended = 16384,
    }

    [Flags]
    public enum LearningTalkContents
    {
        None = 0,
        Slides = 1,
        Video = 2,
        Audio = 4,
        Quiz = 8,
        Survey = 16
    }

    [Flags]
    public enum UserChallengeStatus
    {
        None = 0,
        NeverJoined = 1,
        InProgress = 2,
        Completed = 4,
        Expired = 8,
        Warning = 16,
        Removed = 32,

        // not populated yet, do not use
        Invited = 64
    }

    [Flags]
    public enum UserChallengeTrackingMode
    {
        None = 0,
        SelfReport = 1,
        Device = 2,
        DataFeedVerified = 4,
        JsonEventTrigger = 8,
        ResultEvents = 16
    }

    [Flags]
    public enum UserChallengeContents
    {
        None = 0,
        Title = 1,
        BasicDetails = 2,
        Image = 4,
        CommentsCount = 8,
        ParticipantCount = 16,
        Attributes = 32,
        Leaderboard = 64,
        Comments = 128,
        ActivityLog = 256,
        Actions = 512,
        ExtendedProperties = 1024,
        Progress = 2048,
        ActivityDevices = 4096,
        LearnButton = 8192,
        LastTrackedDate = 16384,

        // convenience default groupings
        DefaultAvailableChallenges = Title | BasicDetails | Image | CommentsCount | ParticipantCount | Attributes | Actions | ExtendedProperties | ActivityDevices | LastTrackedDate,
        DefaultActiveChallenges = DefaultAvailableChallenges | Progress | LearnButton,
        /// <summary>
        /// Equal in value to DefaultActiveChallenges, so the two cannot be told apart after
        /// conversion to a number.
        /// </summary>
        DefaultChallenges = DefaultAvailableChallenges | Progress | LearnButton,
        /// <summary>
        /// Holds the same bits as DefaultChallenges written out in full; keep both in step when
        /// either changes.
        /// </summary>
        DefaultChallenge = Title | BasicDetails | Image | CommentsCount | ParticipantCount | Attributes | Actions | ExtendedProperties | Progress | ActivityDevices | LearnButton | LastTrackedDate,
        ActiveChallengesHeaderData = Title | Image | Attributes | LearnButton | LastTrackedDate
    }

    public enum RewardStatus
    {
        None = 0,
        NotStarted = 1,
        InProgress = 2,
        Complete = 3

    }

    public enum RewardDeadlineStatus
    {
        DeadlineFarAway = 0,
        DeadlineImminent = 1,
        DeadlineToday = 2,
        DeadlinePast = 3
    }

    public enum UserChallengeType
    {
        Boolean
    }

    public enum UserChallengeWinStrategy
    {
        /// <summary>
        /// No explicit values, so members are numbered 0 to 5 in order; reordering changes what
        /// stored numbers mean.
        /// </summary>
        MaxTotalNumber,
        MinTotalNumber,
        MaxFinalNumber,
        MinFinalNumber,
        MeetOrExceedTarget,
        AccomplishOneTimeEvent,
        MostPointsMostSteps,
        MostPointsfasteMmetGoal,
        MostPointsOnly,
        NeverFinish
    }

    /// <summary>
    /// Client uses this to specify what they want in the list of challenges.  NOT part of the UserChallengeModel.
    /// </summary>
    public enum ActivityFilter
    {
        Everyone = 0,
        Me = 1,
        WithCommentsOnly = 2,
        Team = 3
    }
    
    /// <summary>
    /// Each switch is one bit so a whole set fits in one integer; with USOnlyRecommendations at
    /// 2^17 the set still fits in an int.
    /// </summary>
    [Flags]
    public enum FeatureFlags
    {
        None = 0,
        /// <summary>
        /// Obsolete
        /// </summary>
        ActionScheduleInvitationEmails = 1,
        /// <summary>
        /// Enable Outcomes v2 (only shows recommended items, 'complete' and 'view results' buttons).
        /// </summary>
        OutcomesV2 = 2,
        /// <summary>
        /// Enable enhanced results pages (charts).
        /// </summary>
        EnhancedOutcomesResults = 4,

        ReVisionPage = 8,
        DeprecatePersonalGoals = 16,
        RemoveNotBeforeFromSamlSubject = 32,
        SamlValidation = 64,
        AchieversIntegration = 128,
        DisableSequentialDeadlineValidation = 256,
        RewardsV2 = 512,
        TrackerRedesign = 1024,
        SetBasedLeaderboards = 2048,
        /// <summary>
        /// Disable incentives from displaying on rally list
        /// </summary>
        HideIncentives = 4096,
        /// <summary>
        /// Enables / Disables Active Tracker
        /// </summary>
        ActiveTrackerAccess = 8192,
        TopPicksForYou = 16384,
        RecommendationsLimitReached = 32768,
        RecommendationsV11 = 65536,
        USOnlyRecommendations = 131072,
        FitBit = 262144,
        AppleHealthKit = 524288,
        GoogleFit = 1048576,
        Garmin = 2097152,
        Health365 = 4194304,
        IncentiveRewardsUseLOPoints = 8388608,
        ENABLE_LEVEL_UP_MODAL = 16777216,
        Tracking_ConnectedDevices = 33554432,
        DashboardLevelCardHidden = 67108864,
        landingPageV2 = 134217728

    }

    public enum UserChallengeActionType
    {
        Tracker = 0,
        JoinChallenge = 1,
        RedirectToTarget = 2,
        Goal = 3,
        Report = 4
    }

    /// <summary>
    /// Extends FeedbackType with HideForNow and Joined while keeping the first four values equal,
    /// so values 0 to 3 map across directly.
    /// </summary>
    public enum FeedbackResponse
    {
        None = 0,
        Viewed = 1,
        Yes = 2,
        No = 3,
        HideForNow = 4,
        Joined = 5
        
    }

    public enum FeedbackType
    {
        None = 0,
        Viewed = 1,
        Yes = 2,
        No = 3
    }

    public enum FeedbackCategory
    {
        None = 0,
        Activity = 1,
        Habit = 2
    }

    public enum UserAvatarSize
    {
        /// <summary>
        /// Lower-case names are kept as they are, since the name may be the text used when the
        /// value is written out.
        /// </summary>
        small = 0,
        large = 1
    }

    public enum PrivacyToggle
    {
        Public = 0,
        Private = 1
    }

    /// <summary>
    /// Serialized as strings; members without EnumMember are written by their C# name, so renaming
    /// them changes the wire format.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum QuestionTypes
    {
        None = 0,
        [EnumMember(Value = "emotionscale")]
        Emotion = 1,
        [EnumMember(Value = "physicalscale")]
        Physical = 2,
        [EnumMember(Value = "singleselect")] 
        SingleSelect = 3,
        [EnumMember(Value = "multiselect")] 
        MultiSelect = 4,
        EndQuestion = 5,
        SurveyCompleteCheerio = 6,
        CheckBackTomorrow = 7,
        HabitIdea = 8
    }

    public enum IntegrationPartnerId
    {
        None = 0,
        Affiliate = 1,
        Aduro = 2,
        LandedorLearning = 3,
        WeightWatchers = 4
    }
}
