namespace TellaLor.Core
{
    public static class AnimationConstants
    {
        /// <summary>
        /// Milliseconds.
        /// </summary>
        public const int ViewLingerDurationBeforeAnimation = 750; // in miliseconds
        public const int CarouselViewScrollDuration = 300; // Duration of the animation when challenge carousel switches
    }

    /// <summary>
    /// Values are fixed identifiers rather than positions, so they must not be renumbered.
    /// </summary>
    public enum BuiltInIncentiveEventIDs
    {
        SignInForTheFirstTime = 1,
        TrackYourProgress = 3,
        ContactACoach = 9,
        JoinYourFirstChallenge = 24,
        CompleteHealthScreening = 10,
        KnowYourNumbers = 22
    }

    public enum ColorPaletteNames
    {
        Branded = 0,
        Gray = 1
    }

    /// <summary>
    /// Bits of UserChallenge.Attributes that only the app sets, above the server's own.
    /// </summary>
    public static class AttributesBitField
    {
        public const int AttributesBitFieldGoalType6 = 65536;
        public const int AttributesBitFieldIsCategoryOnlyMobile = 131072;
    }
}
