using Landedor.ApiClient;

namespace TellaLor.Core
{
    /// <summary>
    /// The app's own per-environment settings, beside the API client's ApiConfig.
    /// </summary>
    public class AppConfig
    {
        public LandedorEnvironment Environment { get; private set; }

        /// <summary>
        /// The app secret of the crash and analytics service; none is kept in this repository.
        /// </summary>
        public string AppCenterAndroidApiKey { get; private set; }

        public static AppConfig Default => Fetch(LandedorEnvironment.Production);

        public static AppConfig Fetch(LandedorEnvironment environment)
        {
            return new AppConfig { Environment = environment };
        }
    }

    /// <summary>
    /// Comma-separated group codes that get the active tracker; "*" stands for every group.
    /// </summary>
    public static class Config_Debug
    {
        public const string ActiveTrackerWhiteList = "*";
    }

    public static class Config_Staging
    {
        public const string ActiveTrackerWhiteList = "*";
    }

    public static class Config_Production
    {
        public const string ActiveTrackerWhiteList = "";
    }
}
