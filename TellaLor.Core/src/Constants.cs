/*
 * Holds the app's fixed values: user agent suffixes, the site host and page paths, key and cookie
 * names, packed colors, font sizes, cache lifetimes and timings. Most are static readonly fields,
 * which are initialised in declaration order, so any field built from another depends on that
 * order. The few const members are compiled into their callers.
 */
namespace TellaLor.Core
{
    public static class Constants
    {
        /**
 * In order to meet Apple store requirements, we need to add a custom string to the UserAgent. We already have a user
 * agent string set up for the app, so we're just going to append this string.
 */
        public static readonly string AndroidAppUserAgentPrefix = $" LandedorAppAdr/";
        public static readonly string iOSAppUserAgentPrefix = $" LandedorAppiOS/";

        //app
        public const string AmazonGiftCardUriFormat = "https://www.amazon.com/gp/css/gc/payment/view-gc-balance?claimCode={0}";
        /// <summary>
        /// This is a bare host name, with no scheme or path, unlike BaseURL.
        /// </summary>
        public const string CorporateSiteHost = "www.corporate.example";

        //Snowplow
        /**
         * This is hard coded in the Snowplow Android library.  At some future point it may be overrideable
         * but that is not supported now
         */
        public const int ServicePointManagerDefaultConnectionLimit = 20;

        /// <summary>
        /// BaseURL ends in a slash, while LoginPath, BrandedLoginPath, PrivacyPolicyURL,
        /// TermsOfServiceURL and ForgottenPasswordPage start without one. Plain concatenation
        /// therefore puts exactly one slash between them.
        /// </summary>
        public static readonly string BaseURL = "https://corporate.example/";
        public static readonly string LoginPath = "login.aspx";
        public static readonly string BrandedLoginPath = "brandedlogin.aspx";
        public static readonly string BlankURL = "about:blank";
        public static readonly string PrivacyPolicyURL = "Privacy.aspx";
        public static readonly string TermsOfServiceURL = "tos.aspx";
        /// <summary>
        /// WelcomePath, LogoutPath and MaintenancePath begin with a slash, the form
        /// Uri.AbsolutePath returns. Appending them to BaseURL by concatenation would give a double
        /// slash.
        /// </summary>
        public static readonly string WelcomePath = "/welcome.aspx";
        public static readonly string LogoutPath = "/logout.aspx";
        /// <summary>
        /// This holds the same text as BrandedLoginPath but is a separate field, so changing one
        /// leaves the other as it was.
        /// </summary>
        public static readonly string BrandedLoginFilePath = "brandedlogin.aspx";
        public static readonly string CommunityFeedUrl = "feed";
        public static readonly string TopicsUrl = "topics";
        public static readonly string ConsentsUrl = "consent";
        public static readonly string MaintenancePath = "/Maintenance.aspx";
        public static readonly string HomePage = "Home";
        public static readonly string ForgottenPasswordPage = "EmailForgottenPassword.aspx";
        public static readonly string SettingsBundlePath = "Settings.bundle/Root.plist";
        public static readonly string SupportEmail = "support@corporate.example";
        public static readonly string CloudFrontDomain = "cloudfront.net";
        /// <summary>
        /// Because this is const, callers compiled against this assembly embed the value and must
        /// be rebuilt to see a change. Static readonly fields, by contrast, are read at run time.
        /// </summary>
        public const string AppUrlScheme = "landedor";
        /// <summary>
        /// Being const false, any branch guarded only by this flag is settled at compile time.
        /// </summary>
        public const bool BackdoorsEnabled = false;
        public const string LandedorGroupCode = "limemates";

        //AnalyticsConfig
        public static readonly string CloudFrontEmitterURL = "pixel.corporate.example";
        /// <summary>
        /// This field is not readonly, so any code can change the buffer size at run time.
        /// </summary>
        public static int CloudFrontEmitterBufferSize = 1;
        public const string AppleHealthName = "Apple Health";

        //uicolors
        public static readonly int GrapeColor = 0x784A9E;
        public static readonly int TangerineColor = 0xFCAF17;
        public static readonly int CinnabarRedColor = 0xD54535;
        public static readonly int SuccessGreenColor = 0x009A46;
        /// <summary>
        /// This is the same color as SuccessGreenColor written as a hex string. It is not derived
        /// from that field, so editing one does not update the other.
        /// </summary>
        public static readonly string SuccessGreenColorString = "#009A46";
        public static readonly int CollapsedIconColor = 0xFFFFFF;
        public static readonly int ExpandedIconColor = 0x585E64;
        /// <summary>
        /// Aliases like this copy their source's value during type initialisation. That works only
        /// because the source is declared above; moving the source below would leave the alias at
        /// 0.
        /// </summary>
        public static readonly int FeedbackYesColor = SuccessGreenColor;
        public static readonly int MyChoiceLabelColor = TangerineColor;
        public static readonly int StatusColorRequired = TangerineColor;
        public static readonly int StatusColorComplete = SuccessGreenColor;
        public static readonly int StatusColorDaysToTrack = CinnabarRedColor;
        public static readonly int StatusColorEnded = 0x323940;
        public static readonly int StatusColorDaysToGo = TangerineColor;
        public static readonly int StatusColorNew = GrapeColor;
        public static readonly int StatusColorRecommended = 0x459FF0;
        public static readonly int TextColorDarkestGray = 0x26292C;
        public static readonly int TextColorDarkGray = 0x3E4249;
        public static readonly int TextColorPrimaryText = 0x50545B;
        public static readonly int TextColorSecondaryText = 0xAFB2B8;
        public static readonly int TextColorMediumGray = 0xC4C0C2;
        public static readonly int TextColorDarkerMediumGray = 0x6B7177;
        public static readonly int TextColorShadeGray = 0xE4E5E7;
        public static readonly int TextColorLightestGray = 0xF5F5F5;
        public static readonly int TextColorGray = 0xBAC0C2;
        public static readonly int TextColorGreen = SuccessGreenColor;
        public static readonly int TextColorRed = CinnabarRedColor;
        public static readonly int CellSeparatorColor = 0xE4E5E7;
        public static readonly int BorderColor = 0xBAC0C2;
        public static readonly int TitleTextColor = 0x3E4249;
        public static readonly int SubtitleTextColor = 0xAFB2B8;
        public static readonly int LightBlue = 0xD8F0F0;
        public static readonly int LightYellow = 0xFCE2A9;
        public static readonly int LightRed = 0xFCD8D0;
        public static readonly int LightGreen = 0xDEEDC4;
        public static readonly int White = 0xFFFFFF;

        //uifonts
        public static readonly float HeaderLabelSize = 24f;
        public static readonly float LargeLabelSize = 18f;
        public static readonly float TitleLabelSize = 16f;
        public static readonly float CommentLabelSize = 15f;
        public static readonly float ButtonLabelSize = 13f;
        public static readonly float SubtitleLabelSize = 12f;
        public static readonly float TableViewSectionTitleSize = 22f;
        public static readonly float TableViewSectionSubTitleSize = 14f;
        public static readonly float CardTitleTextSize = 24f;
        public static readonly float OutsideCardTitleTextSize = 18f;
        public static readonly float BodyTextSize = 16f;
        public static readonly float SubtitleTextSize = 15f;
        public static readonly float SmallTextSize = 12f;
        public static readonly float SmallestTextSize = 11f;
        public static readonly float ProgressValueTextSize = 20f;
        public static readonly float MyChoiceTextSize = 10f;
        public static readonly float MyChoiceInfoTextSize = 13f;

        //cache
        public static readonly string CacheName = "TellaLorCache";
        /// <summary>
        /// The lifetimes below build on this hour: 12 hours is 720 minutes, a day is 1440, a week
        /// is 10080, a month taken as 30 days is 43200, and three months is 129600.
        /// </summary>
        public static readonly int CacheLifespanOneHourInMinutes = 60;
        public static readonly int CacheLifespanTwelveHoursInMinutes = 12 * CacheLifespanOneHourInMinutes;
        public static readonly int CacheLifespanOneDayInMinutes = 24 * CacheLifespanOneHourInMinutes;
        public static readonly int CacheLifespanOneWeekInMinutes = 7 * CacheLifespanOneDayInMinutes;
        public static readonly int CacheLifespanOneMonthInMinutes = 30 * CacheLifespanOneDayInMinutes;
        public static readonly int CacheLifespanThreeMonthsInMinutes = 3 * CacheLifespanOneMonthInMinutes;
        public static readonly int ChallengeCacheLifespanInMinutes = CacheLifespanThreeMonthsInMinutes;
        /// <summary>
        /// This is counted in seconds, unlike the minute-based lifetimes around it: 2 * 60 gives
        /// 120 seconds.
        /// </summary>
        public static readonly int ChallengesTimeToLiveInSeconds = 2 * 60;
        public static readonly int BrokenImageCacheLifespanInMinutes = CacheLifespanOneHourInMinutes;

        public static readonly char UrlDelimiter = '?';
        public static readonly string UserIdParamKey = "uid";
        public static readonly string WebViewParamKey = "wv";
        public static readonly string WebViewParamValue = "true";
        /// <summary>
        /// This must equal WebViewParamKey, '=' and WebViewParamValue joined together, since
        /// nothing here derives it from them.
        /// </summary>
        public static readonly string WebViewParamKeyValue = "wv=true";
        public static readonly string WebViewEmployerKey = "e";

        public static readonly string AuthTokenKey = "AuthToken";
        public static readonly string EncryptedDBPasswordKey = "PixelEventsPassword";
        public static readonly string TokenEncryptionPassphraseKey = "Phrase";
        public static readonly string CacheEncryptionPassphraseKey = "CachePhrase";

        public static readonly string FirstInstallKey = "FirstInstallKey";
        /// <summary>
        /// Lookups by these strings match them exactly. Changing one, including a suffix such as
        /// v1.0, stops it from matching entries written under the old text.
        /// </summary>
        public static readonly string ShowActiveTrackerOverlayKey = "ShowActiveTrackerOverlayKeyv1.0";
        public static readonly string OldFirstInstallKey = "_firstInstallKey";

        public static readonly string CSLoginCookieValueKey = "CSLoginCookieValue";
        public static readonly string HostsWhitelistKey = "HostsWhitelist";
        public static readonly string CacheInitializedKey = "CacheInitialized";
        public static readonly string DailyRecommendationKey = "DailyRecommendation";
        public static readonly string GraphDisplaySettingsListKey = "GraphDisplaySettingsList";
        public const string StoredChallengeIDsKey = "StoredChallengeData";


        public static readonly string LandedorAuthTokenCookieName = ".LandedorAccessToken";
        public static readonly string CSLoginCookieName = ".Landedor";
        public static readonly string RefererCookieName = "referer";

        public static readonly string LocalizationError = "string error";

        public static readonly decimal MaxInputLength = 10;
        /// <summary>
        /// PortableSymmetricCrypto.Encrypt passes this to GetRandomPhrase when no passphrase is
        /// stored, which yields a 15-letter phrase.
        /// </summary>
        public static readonly int PhraseLength = 15;
        public static readonly int ButtonHighlightPercent = 20;
        public static readonly float ButtonHighlightAlpha = 0.2f;

        public static readonly double Epsilon = 0.01;
        /// <summary>
        /// This is 365 days of 86400 seconds each; leap days are not counted.
        /// </summary>
        public static readonly int SecondsInOneYear = 31536000;
        /// <summary>
        /// 12 * 60 * 60 gives 43200 seconds, built from the hour-in-minutes cache value.
        /// </summary>
        public static readonly int SecondsInTwelveHours = 12 * CacheLifespanOneHourInMinutes * 60;
        public static readonly int DefaultPDWChallengeID = -1;
        public static readonly int OverlayWaitTimeInMilliseconds = 1500;
        /// <summary>
        /// 300000 * 5 gives 1500000 milliseconds, which is 25 minutes.
        /// </summary>
        public static readonly int CSLoginTickInMilliseconds = 300000 * 5;
        /// <summary>
        /// 120 * 60 gives 7200 minutes, which is five days.
        /// </summary>
        public static readonly int CSLoginAndAuthLifeTimeInMinutes = 120 * CacheLifespanOneHourInMinutes;
        public static readonly float BlurAnimationTime = 0.5f;
        public static readonly float BlurOpacity = 0.8f;
        public static readonly int PostAnimationDisplayTime = 3000;
        public static readonly int JoinRequiredChallengeDelay = 500;
    }
}
