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
}
