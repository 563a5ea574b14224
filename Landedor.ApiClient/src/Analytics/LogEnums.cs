namespace Landedor.ApiClient.Analytics
{
    public class LogEnums
    {
        public LogEnums() { }

        /// <summary>
        /// The LogCategory setting is used to categorize or group different platform service calls already being tracked.
        /// </summary>
        public enum Category
        {
            /// <summary>
            /// None is the first member, so it is the default value of an unset Category.
            /// </summary>
            None,
            Account,
            ActiveTracker,
            Cache,
            Challenge,
            Cookie,
            Exception,
            Explore,
            Incentive,
            Notification,
            Rewards,
            Signin,
            Feedback,
            Log,
            ActiveTrackerGraph,
            Menu,
            ProgramCode,
            Api,
            Dashboard,
            Debug,
            Navigation,
            Signup,
            UrlRouting,
            UserJourney
        }

        /// <summary>
        /// Severity Levels are used to indicate the severity of events that
        /// may be bugs into the system or user defects. Used only for internal
        /// logs.
        /// </summary>
        public enum Severity
        {
            Critical,
            Error,
            Warning,
            Info,
        }
    }
}
