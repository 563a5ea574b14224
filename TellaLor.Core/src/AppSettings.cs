/*
 * Holds the app's persisted settings as one shared instance; most properties are thin reads and
 * writes over an IKeyChain store resolved from the Autofac container, and a few use CrossSettings
 * instead. Configure must supply the container first, because assigning it resolves ApiConfig and
 * ApiClient and the key-chain properties resolve their store from it lazily. The sign-in token is
 * kept only as ciphertext, encrypted with a random passphrase that is itself stored in the key
 * chain; SetLoginInformation, ResetAppTerminatingState and ClearUserSettings replace or drop that
 * passphrase alongside the token. Setting GroupCode to the special group code wipes user settings
 * and switches to the Staging environment. A cached list of host names backs the whitelist checks.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Akavache;
using Autofac;
using Landedor.ApiClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.Settings;
using Plugin.Settings.Abstractions;

using Landedor.ApiClient.Analytics;
using Landedor.ApiClient.Model;
using TellaLor.Core.Notifications;
using static TellaLor.Core.AuthHelper;

namespace TellaLor.Core
{
    public class AppSettings
    {
        /// <summary>
        /// Created by the static initializer on first use of the class, so the constructor runs
        /// before Configure can supply a container, because Configure itself goes through Instance.
        /// </summary>
        private static AppSettings _sAppSettings = new AppSettings();
        private ILoggerManager _logger;
        private IKeyChain _keyChain;
        private IFeatureFlagService featureFlagService;
        private IUserAuthInfo userAuthInfo;

        /// <summary>
        /// Resolved on first use and kept afterwards; the container is dereferenced without a null
        /// check, so it must be configured first.
        /// </summary>
        private ILoggerManager Logger => _logger ?? (_logger = IoCContainer.Resolve<ILoggerManager>());
        /// <summary>
        /// Unlike the other lazy services, this one returns null without caching when no container
        /// is set, so a later read retries after Configure has run; only GroupCode's getter guards
        /// against that null.
        /// </summary>
        private IKeyChain KeyChain => _keyChain ?? (_keyChain = IoCContainer?.Resolve<IKeyChain>());

        private IFeatureFlagService FeatureFlagService => featureFlagService ?? (featureFlagService = IoCContainer.Resolve<IFeatureFlagService>());
        private IUserAuthInfo UserAuthInfo => userAuthInfo ?? (userAuthInfo = IoCContainer.Resolve<IUserAuthInfo>());

        /// <summary>
        /// Not readonly because ResetAppTerminatingState swaps in a fresh source.
        /// </summary>
        protected TaskCompletionSource<bool> AppTerminatingTaskCompletionSource = new TaskCompletionSource<bool>();

        #region Settings keys

        private const string AuthTypeKey = "AuthType";
        private const string EmployerBaseUrlKey = "EmployerBaseUrl";
        private const string EmployerOrgKey = "EmployerName";
        private const string ProgramNameKey = "ProgramName";
        private const string GroupCodeKey = "GroupCode";
        private const string UserNameKey = "UserName";
        private const string UserEmailKey = "UserEmail";
        private const string AvatarUrlKey = "AvatarUrl";
        private const string PointsKey = "UserTotalPointsEarned";
        private const string RecoPointsKey = "RecoPoints";
        private const string RecoPointsEarnedKey = "RecoPointsEarned";
        private const string ProgressClearedDateKey = "ProgressClearedDate";
        private const string LastTrackedKey = "UserLastTrackedDateTime";
        private const string LastSyncedImproveKey = "UserLastFetchedActiveChallenges";
        private const string LastSyncedExploreKey = "UserLastFetchedJoinableChallenges";
        private const string ConnectedDevicesKey = "ConnectedDevices";
        private const string VersionKey = "CurrentVersion";
        private const string BrandedColorKey = "BrandColor";
        private const string EmployerLogoUrlKey = "EmployerLogoUrl";
        private const string InitialSignInUrlKey = "InitialSignInUrl";
        private const string FinalSignInUrlKey = "FinalSignInUrl";
        private const string IsDualLoginKey = "IsDualLogin";
        private const string IsSSOKey = "IsSSO";
        private const string SingleSignOutEnabledKey = "SingleSignOutEnabled";
        private const string SupportEmailReplyAddressKey = "EmailReplyAddress";
        private const string CcSupportEmailEnabledKey = "CcSupportEmailEnabled";
        private const string UserPreConsentedToNotificationsKey = "UserPreConsentedToNotifications";
        private const string YearShownReviewCellKey = "YearShownReviewCell";
        private const string AppleHealthConnectedKey = "AppleHealthConnected";
        private const string LastTimeDailyButtonReminderShownKey = "LastTimeDailyButtonReminderShown";
        private const string CommunityFeedEnabledKey = "CommunityFeed";
        private const string PeekabooShownKey = "PeekabooShown";
        private const string PeekabooShownInExploreKey = "PeekabooShownInExplore";
        private const string AppleNotificationShownKey = "AppleNotificationShown";
        private const string ReminderLaunchPageKey = "ReminderLaunchPageKey";
        private const string UserSignedInKey = "UserSignedInKey";
        private const string SwitchedEnvKey = "SwitchedEnvKey";
        private const string ShowAskFeedbackKey = "ShowAsskFeedback";
        private const string LastTimeDailyUIShownKey = "LastTimeDailyUIShownKey";

        #endregion

        private ILifetimeScope ioCContainer;

        private AppSettings() {
                // Picks the starting configuration: the special group code forces Staging,
                // otherwise a saved non-Production SwitchedEnv is used, and Production falls back
                // to AppConfig.Default. While the instance is being built no container is
                // configured yet, so GroupCode reads null here and SwitchedEnv decides.
                if (!string.IsNullOrWhiteSpace(GroupCode) && string.Equals(GroupCode, Constants.LandedorGroupCode, StringComparison.OrdinalIgnoreCase) == true) {
                    AppConfig = AppConfig.Fetch(LandedorEnvironment.Staging);
                } else if(SwitchedEnv != LandedorEnvironment.Production)
                    AppConfig = AppConfig.Fetch(SwitchedEnv);
                else
                    AppConfig = AppConfig.Default; // PROD

                AllowLandscapeMode = false;

                // Runs off the calling thread and waits for IOCRegistration.BootstrapTask before
                // fetching API configuration for the environment just chosen, so the constructor
                // itself does not block on the bootstrap.
                Task.Run(async () =>
                {
                    await IOCRegistration.BootstrapTask;
                    ApiConfig.Fetch(this.AppConfig.Environment);
                });
        }

        /// <summary>
        /// Must run before Logger or any key-chain-backed property is used; assigning IoCContainer
        /// also resolves ApiConfig and ApiClient.
        /// </summary>
        public static void Configure(ILifetimeScope iocContainer)
        {
            Instance.IoCContainer = iocContainer;
        }

        public static AppSettings Instance => _sAppSettings;

        /// <summary>
        /// Stays incomplete until SetTerminating; anyone holding the task from before
        /// ResetAppTerminatingState keeps that older task.
        /// </summary>
        public Task<bool> AppTerminating => AppTerminatingTaskCompletionSource.Task;

        public void SetTerminating()
        {
            // TrySetResult returns false instead of throwing when the task has already completed,
            // so calling this twice is allowed.
            AppTerminatingTaskCompletionSource.TrySetResult(true);
        }

        public void ResetAppTerminatingState()
        {
            AppTerminatingTaskCompletionSource = new TaskCompletionSource<bool>();
            // Must be read before the passphrase is replaced, because the getter decrypts with
            // whatever passphrase is currently stored; after the next line the old ciphertext
            // would be decrypted with the new phrase.
            var token = AuthToken;
            TokenEncryptionPassphrase = PortableSymmetricCrypto.GetRandomPhrase(Constants.PhraseLength);
            // The plaintext read above is handed back through UserAuthInfo after the new
            // passphrase is saved; if nothing was stored or decryption failed, null is passed on.
            UserAuthInfo.AuthToken = token;
        }

        /// <summary>
        /// Replaces AppConfig, ApiConfig and the static ApiRequest.ApiConfig together so settings
        /// and requests use the same environment, then re-initialises the logger.
        /// </summary>
        public void SetEnvironment(LandedorEnvironment environment)
        {
            Instance.AppConfig = AppConfig.Fetch(environment);
            ApiRequest.ApiConfig = Instance.ApiConfig = ApiConfig.Fetch(environment);
            Logger?.Initialize(null);
        }

        /// <summary>
        /// Singleton ApiClient
        /// </summary>
        public IApiClient ApiClient { get; set; }

        /// <summary>
        /// Singleton ApiConfig
        /// </summary>
        public ApiConfig ApiConfig { get; set; }

        /// <summary>
        /// Singleton AppConfig
        /// </summary>
        public AppConfig AppConfig { get; set; }

        public AuthType AuthType
        {
            // Stored as the enum's integer value; an empty key chain reads as OAuth.
            get => (AuthType)KeyChain.Find<int>(AuthTypeKey, (int)AuthType.OAuth);
            set => KeyChain.Save<int>(AuthTypeKey, (int)value);
        }

        public bool CacheInitialized {
            get => KeyChain.Find<bool>(Constants.CacheInitializedKey, false);
            set => KeyChain.Save<bool>(Constants.CacheInitializedKey, value);
        }

        public bool AppleHealthConnected {
            get => KeyChain.Find<bool>(AppleHealthConnectedKey, false);
            set => KeyChain.Save<bool>(AppleHealthConnectedKey, value);
        }

        /// <summary>
        /// Kept in CrossSettings rather than the key chain, so it can be read before any container
        /// exists; the constructor relies on this to choose the starting environment.
        /// </summary>
        public LandedorEnvironment SwitchedEnv
        {
            // Stored as the enum name; a value that is not a LandedorEnvironment name makes
            // Enum.Parse throw.
            get => (LandedorEnvironment)Enum.Parse(typeof(LandedorEnvironment), CrossSettings.Current.GetValueOrDefault(SwitchedEnvKey, LandedorEnvironment.Production.ToString()));
            set => CrossSettings.Current.AddOrUpdateValue(SwitchedEnvKey, value.ToString());
        }

        /// <summary>
        /// Plaintext view of EncryptedAuthToken: reads decrypt and writes encrypt, with
        /// TokenEncryptionPassphrase as the key.
        /// </summary>
        public string AuthToken
        {
            get
            {

                // A missing or blank ciphertext gives null without touching the passphrase.
                if (!string.IsNullOrWhiteSpace(EncryptedAuthToken))
                {
                    try
                    {
                        // Any decryption exception is caught: an event is logged with the
                        // ciphertext length, the ciphertext is erased, the API client is told to
                        // log out, and the getter returns null.
                        return PortableSymmetricCrypto.Decrypt(EncryptedAuthToken, TokenEncryptionPassphrase);
                    }
                    catch (Exception e)
                    {
                        Logger.TrackEvent(LogEnums.Category.Signin.ToString(), "Auth Token Decryption Failed",
                            new Dictionary<string, string>
                            {
                                {"Encrypted Token Length", EncryptedAuthToken?.Length.ToString() ?? "unknown" ?? "" },
                                {"ExceptionMessage", e.Message ?? "" },
                                {"Message", "Logging the user out" }
                               
                            });
                            // Dropped first, so the sign-out that follows does not read it again.
                            EncryptedAuthToken = null;
                            IoCContainer.Resolve<IApiClient>().LogOut();
                    }
                }
                return null;
            }
            set
            {
                // Marks a successful sign-in only on the change from no stored ciphertext to a
                // non-null token; saving a token over an existing one leaves the flag unchanged.
                if (value != null && EncryptedAuthToken == null)
                {
                    DidUserSignInSuccessfully = true;
                }
                // Keeps an existing passphrase and creates one only when none is stored, so a
                // token saved right after ClearUserSettings still gets encrypted.
                Instance.TokenEncryptionPassphrase = Instance.TokenEncryptionPassphrase ?? PortableSymmetricCrypto.GetRandomPhrase(Constants.PhraseLength);
                // Null or whitespace clears the stored ciphertext instead of encrypting it.
                EncryptedAuthToken = string.IsNullOrWhiteSpace(value) ? null : PortableSymmetricCrypto.Encrypt(value, Instance.TokenEncryptionPassphrase);
            }
        }

        /// <summary>
        /// Raw ciphertext as kept in the key chain; IsLoggedIn checks this value without decrypting
        /// it.
        /// </summary>
        public string EncryptedAuthToken
        {
            get => KeyChain.Find<string>(Constants.AuthTokenKey, null);
            set => KeyChain.Save<string>(Constants.AuthTokenKey, value);
        }

        public string EncryptedDBPassword
        {
            get => KeyChain.Find<string>(Constants.EncryptedDBPasswordKey, null);
            set => KeyChain.Save<string>(Constants.EncryptedDBPasswordKey, value);
        }

        public bool DidUserSignInSuccessfully
        {
            get => KeyChain.Find<bool>(UserSignedInKey, false);
            set => KeyChain.Save<bool>(UserSignedInKey, value);
        }


        /// <summary>
        /// Written by SetLoginInformation, ResetAppTerminatingState and the AuthToken setter, and
        /// cleared by ClearUserSettings.
        /// </summary>
        public string TokenEncryptionPassphrase
        {
            get => KeyChain.Find<string>(Constants.TokenEncryptionPassphraseKey, null);
            set => KeyChain.Save<string>(Constants.TokenEncryptionPassphraseKey, value);
        }

        public string CacheEncryptionPassphrase
        {
            get
            {
                // Creates a phrase on first read. The three BlobCache calls then run in order:
                // flush pending writes, invalidate every entry, then vacuum the store.
                if (string.IsNullOrEmpty(KeyChain.Find<string>(Constants.CacheEncryptionPassphraseKey, null)))
                {
                    CacheEncryptionPassphrase = PortableSymmetricCrypto.GetRandomPhrase(Constants.PhraseLength);
                    //We flush the cache because we end up initializing the cache very early on before the encryption passphrase is set. Thus creating a cache that can't be read.
                    BlobCache.LocalMachine.Flush();
                    BlobCache.LocalMachine.InvalidateAll();
                    BlobCache.LocalMachine.Vacuum();
                    // Re-enters this getter, which now finds the saved phrase and returns it from
                    // the key chain.
                    return CacheEncryptionPassphrase;
                }
                return KeyChain.Find<string>(Constants.CacheEncryptionPassphraseKey, null);
            }
            set => KeyChain.Save<string>(Constants.CacheEncryptionPassphraseKey, value);
        }

        public string CSLoginCookieValue {
            get => KeyChain.Find<string>(Constants.CSLoginCookieValueKey, null);
            set => KeyChain.Save<string>(Constants.CSLoginCookieValueKey, value);
        }

        public string YearShownReviewCell {
            get => KeyChain.Find<string>(YearShownReviewCellKey, null);
            set => KeyChain.Save<string>(YearShownReviewCellKey, value);
        }


        public bool PeekabooShown {
            get => KeyChain.Find<bool>(PeekabooShownKey, false);
            set => KeyChain.Save<bool>(PeekabooShownKey, value);
        }

        public string ReminderLaunchPage {
            get => KeyChain.Find<string>(ReminderLaunchPageKey, "");
            set => KeyChain.Save<string>(ReminderLaunchPageKey, value);
        }

        public bool PeekabooShownInExplore {
            get => KeyChain.Find<bool>(PeekabooShownInExploreKey, false);
            set => KeyChain.Save<bool>(PeekabooShownInExploreKey, value);
        }

        public bool AppleNotificationShown {
            get => KeyChain.Find<bool>(AppleNotificationShownKey, false);
            set => KeyChain.Save<bool>(AppleNotificationShownKey, value);
        }

        /// <summary>
        /// Reads through KeyChain?. so it gives null instead of throwing before a container is
        /// configured; the constructor relies on this.
        /// </summary>
        public string GroupCode {
            get => KeyChain?.Find<string>(GroupCodeKey, null);
            set
            {
                Logger.TrackEvent(GroupCodeKey, value ?? "empty");
                // Stored lower-cased; a null value stores null and is logged as "empty".
                KeyChain.Save<string>(GroupCodeKey, value?.ToLower());
                
                string category = "Environment Changing";
                string actionEnd = "Environment Changed";
                // Compares the value just stored with the special group code, ignoring case, so
                // that code triggers the reset below in any casing; other codes are only saved and
                // logged.
                if(string.Equals(Instance.GroupCode, Constants.LandedorGroupCode, StringComparison.CurrentCultureIgnoreCase) == true) {
                    // user switched to limemates
                    var eventActionStart = $"{AppConfig.Environment} => Staging";
                    Logger.TrackEvent(category, eventActionStart);

                    ClearUserSettings();
                    SetEnvironment(LandedorEnvironment.Staging);
                    // User settings were cleared and SetEnvironment has already replaced
                    // ApiConfig, so this base URL is Staging's rather than the previous
                    // environment's.
                    EmployerBaseUrl = Instance.ApiConfig.WebBaseUrl;

                    Logger.TrackEvent(actionEnd, eventActionStart);
                }
            }
        }

        public string EmployerOrganization {
            get => KeyChain.Find<string>(EmployerOrgKey, null);
            set => KeyChain.Save<string>(EmployerOrgKey, value);
        }

        public string FirstInstall
        {
            get => CrossSettings.Current.GetValueOrDefault(Constants.FirstInstallKey, null);
            set => CrossSettings.Current.AddOrUpdateValue(Constants.FirstInstallKey, value);
        }

        public bool ShowActiveTrackerOverlay
        {
            get => KeyChain.Find<bool>(Constants.ShowActiveTrackerOverlayKey, true);
            set => KeyChain.Save<bool>(Constants.ShowActiveTrackerOverlayKey, value);
        }

        public string SupportEmailReplyAddress
        {
            get => KeyChain.Find<string>(SupportEmailReplyAddressKey, null);
            set => KeyChain.Save<string>(SupportEmailReplyAddressKey, value);
        }

        public bool CcSupportEmailEnabled
        {
            get => KeyChain.Find<bool>(CcSupportEmailEnabledKey, false);
            set => KeyChain.Save<bool>(CcSupportEmailEnabledKey, value);
        }

        public string ProgramName
        {
            get => KeyChain.Find<string>(ProgramNameKey, null);
            set => KeyChain.Save<string>(ProgramNameKey, value);
        }

        public bool IsDualLogin
        {
            get => KeyChain.Find<bool>(IsDualLoginKey, false);
            set => KeyChain.Save<bool>(IsDualLoginKey, value);
        }

        public bool IsSSO
        {
            get => KeyChain.Find<bool>(IsSSOKey, false);
            set => KeyChain.Save<bool>(IsSSOKey, value);
        }

        public bool SingleSignOutEnabled
        {
            get => KeyChain.Find<bool>(SingleSignOutEnabledKey, false);
            set => KeyChain.Save<bool>(SingleSignOutEnabledKey, value);
        }

        public string CurrentLocale => System.Globalization.CultureInfo.CurrentUICulture.Name;

        public string FinalSignInUrl
        {
            get => KeyChain.Find<string>(FinalSignInUrlKey, null);
            set => KeyChain.Save<string>(FinalSignInUrlKey, value);
        }

        public string InitialSignInUrl
        {
            get => KeyChain.Find<string>(InitialSignInUrlKey, "/login.aspx");
            set => KeyChain.Save<string>(InitialSignInUrlKey, value);
        }

        public string UserName
        {
            get => KeyChain.Find<string>(UserNameKey, null);
            set => KeyChain.Save<string>(UserNameKey, value);
        }

        public string UserEmail
        {
            get => KeyChain.Find<string>(UserEmailKey, null);
            set => KeyChain.Save<string>(UserEmailKey, value);
        }

        public string AvatarUrl {
            get => KeyChain.Find<string>(AvatarUrlKey, null);
            set => KeyChain.Save<string>(AvatarUrlKey, value);
        }

        /// <summary>
        /// Kept in CrossSettings, not the key chain, and defaults to
        /// Constants.SuccessGreenColorString when unset.
        /// </summary>
        public string BrandedColor {
            get => CrossSettings.Current.GetValueOrDefault(BrandedColorKey, Constants.SuccessGreenColorString);
            set => CrossSettings.Current.AddOrUpdateValue(BrandedColorKey, value);
        }

        public string EmployerBaseUrl
        {
            // The default is taken from ApiConfig on every read, so an unset value follows the
            // current environment; ApiConfig must already be set.
            get => KeyChain.Find<string>(EmployerBaseUrlKey, Instance.ApiConfig.WebBaseUrl);
            set => KeyChain.Save<string>(EmployerBaseUrlKey, value);
        }

        public string EmployerLogoUrl {
            get => KeyChain.Find<string>(EmployerLogoUrlKey, null);
            set => KeyChain.Save<string>(EmployerLogoUrlKey, value);
        }

        /// <summary>
        /// -1 is what an empty store returns, here and for the two reco point counters, and is the
        /// value ClearUserSettings writes back.
        /// </summary>
        public int UserTotalPointsEarned
        {
            get => KeyChain.Find<int>(PointsKey, -1);
            set => KeyChain.Save<int>(PointsKey, value);
        }

        public int UserThresholdPointsForReco {
            get => KeyChain.Find<int>(RecoPointsKey, -1);
            set => KeyChain.Save<int>(RecoPointsKey, value);
        }

        public int RecoPointsEarned {
            get => KeyChain.Find<int>(RecoPointsEarnedKey, -1);
            set => KeyChain.Save<int>(RecoPointsEarnedKey, value);
        }

        public DateTime UserLastTrackedTime
        {
            get => KeyChain.Find<DateTime>(LastTrackedKey, DateTime.MinValue);
            set => KeyChain.Save<DateTime>(LastTrackedKey, value);
        }

        public DateTime UserLastSyncedActiveChallengesDateTime {
            get => KeyChain.Find<DateTime>(LastSyncedImproveKey, DateTime.MinValue);
            set => KeyChain.Save<DateTime>(LastSyncedImproveKey, value);
        }

        public DateTime UserLastSyncedJoinableChallengesDateTime {
            get => KeyChain.Find<DateTime>(LastSyncedExploreKey, DateTime.MinValue);
            set => KeyChain.Save<DateTime>(LastSyncedExploreKey, value);
        }

        public DateTime ProgressClearedDate {
            get => KeyChain.Find<DateTime>(ProgressClearedDateKey, DateTime.MinValue);
            set => KeyChain.Save<DateTime>(ProgressClearedDateKey, value);
        }

        /// <summary>
        /// Persisted as a single JSON string holding an array of devices.
        /// </summary>
        public List<Device> ConnectedDevices {
            get {
                var devices = new List<Device>();
                var jsonList = KeyChain.Find<string>(ConnectedDevicesKey, null);
                // No saved string gives an empty list, never null.
                if (!string.IsNullOrEmpty(jsonList)) {
                    JToken parsedData = JToken.Parse(jsonList);
                    // Anything other than a JSON array yields an empty list.
                    if (parsedData is JArray) {
                        var jArray = JArray.Parse(jsonList);
                        foreach (JToken deviceJObject in jArray) {
                            // Each element is cast to JObject, so every array entry must be a JSON
                            // object.
                            var device = Device.FromJson((JObject)deviceJObject);
                            devices.Add(device);
                        }
                    }
                }
                return devices;
            }
            set {
                var jsonList = JsonConvert.SerializeObject(value);
                KeyChain.Save(ConnectedDevicesKey, jsonList);
            }
        }

        public string CurrentVersion {
            get => KeyChain.Find<string>(VersionKey, null);
            set => KeyChain.Save<string>(VersionKey, value);
        }

        public NotificationsConsent UserPreConsentedToNotifications {
            get => (NotificationsConsent) KeyChain.Find<int>(UserPreConsentedToNotificationsKey, (int)NotificationsConsent.None);
            set => KeyChain.Save<int>(UserPreConsentedToNotificationsKey, (int) value);
        }

        /// <summary>
        /// Checks presence only: the group code, ciphertext and cookie must all be set, but the
        /// token is neither decrypted nor validated.
        /// </summary>
        public bool IsLoggedIn => GroupCode != null && !string.IsNullOrWhiteSpace(EncryptedAuthToken) && !string.IsNullOrWhiteSpace(CSLoginCookieValue);

        public DateTime LastTimeDailyButtonReminderShown {
            get
            {
                // Saved in UTC and returned in local time; the MinValue default is converted too.
                var utcDate = KeyChain.Find<DateTime>(LastTimeDailyButtonReminderShownKey, DateTime.MinValue);
                return utcDate.ToLocalTime();
            }
            set => KeyChain.Save<DateTime>(LastTimeDailyButtonReminderShownKey, value.ToUniversalTime());
        }

        public bool CommunityFeedEnabled
        {
            get => KeyChain.Find<bool>(CommunityFeedEnabledKey, false);
            set => KeyChain.Save<bool>(CommunityFeedEnabledKey, value);
        }

        public bool ShowAskFeedbackQuestion
        {
            get => KeyChain.Find<bool>(ShowAskFeedbackKey, true);
            set => KeyChain.Save<bool>(ShowAskFeedbackKey, value);
        }

        /// <summary>
        /// Builds a per-user key so each account keeps its own daily-UI date. For example, user sam
        /// gives LastTimeDailyUIShownKey-sam, while a missing user name gives a key that ends in a
        /// bare dash.
        /// </summary>
        private string LastTimeDailyUIShownForCurrentUserKey
        {
            get
            {
                string userName = UserName;
                // When signed in without a cached name, fetches the name from the server
                // synchronously and caches it so later reads skip the call.
                if (string.IsNullOrEmpty(userName) && IsLoggedIn)
                {
                    userName = TryGetUserName();
                    if (!string.IsNullOrEmpty(userName))
                    {
                        UserName = userName;
                    }
                }
                return $"{LastTimeDailyUIShownKey}-{(string.IsNullOrEmpty(userName) ? string.Empty : userName)}";
            }
        }


        public DateTime LastTimeDailyUIShownForCurrentUser
        {
            get
            {
                var utcDate = KeyChain.Find<DateTime>(LastTimeDailyUIShownForCurrentUserKey, DateTime.MinValue);
                return utcDate.ToLocalTime();
            }
            set => KeyChain.Save<DateTime>(LastTimeDailyUIShownForCurrentUserKey, value.ToUniversalTime());
        }

        /// <summary>
        /// True when the daily UI has never been shown for this user or was last shown on another
        /// local calendar day. For example, shown at 23:50 yesterday and read at 00:10 today gives
        /// true.
        /// </summary>
        public bool ShowDailyReminder
        {
            get
            {
                var lastShown = LastTimeDailyUIShownForCurrentUser;
                // A never-shown date is stored as MinValue. In a time zone ahead of UTC,
                // ToLocalTime moves it off MinValue, but its date still differs from today, so the
                // result is true either way.
                if (lastShown == DateTime.MinValue)
                {
                    return true;
                }
                return DateTime.Now.Date != lastShown.Date;
            }
        }

        /// <summary>
        /// Needs both the CC flag and a non-blank reply address.
        /// </summary>
        public bool IsSupportEmailEnabledAndIsValid {
            get {
                return  CcSupportEmailEnabled && 
                        !string.IsNullOrWhiteSpace(SupportEmailReplyAddress);
            }
        }

        /// <summary>
        /// Mobile UI State
        /// </summary>
        public bool AllowLandscapeMode { get; set; }

        /// <summary>
        /// Setting the container immediately resolves ApiConfig and ApiClient from it, so the value
        /// must not be null.
        /// </summary>
        public ILifetimeScope IoCContainer {
            get => ioCContainer;
            set {
                ioCContainer = value;
                ApiConfig = ioCContainer.Resolve<ApiConfig>();
                ApiClient = ioCContainer.Resolve<IApiClient>();
            }
        }

        public List<string> CurrentlyStoredChallengeIDs { get; internal set; }

        /// <summary>
        /// Asks the server for the signed-in user's profile, which also stores the name; null
        /// when it cannot be had.
        /// </summary>
        private string TryGetUserName()
        {
            // Blocks the caller until the profile request finishes; Task.Run starts the call off
            // the calling thread before Result waits on it.
            return Task.Run(() => ApiClient.GetUserProfileAsync()).Result?.UserName;
        }

        /// <summary>
        /// Parses both tokens with the helper chosen by EmployerOrganization and stores them.
        /// Returns true only when a new login was stored; returns false when the access token
        /// cannot be parsed or both values match what UserAuthInfo already holds.
        /// </summary>
        public bool SetLoginInformation(string landedorAccessToken, string csLoginToken, string employerBaseUrl)
        {
            var authHelper = AuthHelper.GetAuthHelperForEmployer(EmployerOrganization);

            var authToken = authHelper.ParseAuthToken(landedorAccessToken);
            if (string.IsNullOrWhiteSpace(authToken))
            {
                return false;
            }
            
            var cookieValue = authHelper.ParseCSLoginToken(csLoginToken);

            if (UserAuthInfo.AuthToken == authToken && UserAuthInfo.CSLoginCookieValue == cookieValue)
            {
                // this is a refresh login, keep current info
                return false;
            }
            // The fresh passphrase is saved before the token is handed on, so the AuthToken getter
            // and setter use the new phrase from here on.
            TokenEncryptionPassphrase = PortableSymmetricCrypto.GetRandomPhrase(Constants.PhraseLength);
            UserAuthInfo.AuthToken = authToken;
            AuthType = authHelper.Type;

            UserAuthInfo.CSLoginCookieValue = cookieValue;
            // A blank URL keeps the stored base URL.
            if (!string.IsNullOrWhiteSpace(employerBaseUrl))
            {
                EmployerBaseUrl = employerBaseUrl;
            }

            // Fire-and-forget: the profile fetch and Notify run after this method has already
            // returned true. It uses the backing field, which the UserAuthInfo reads above have
            // already filled.
            Task.Run(async () =>
            {
                await ApiClient.GetUserProfileAsync();
                userAuthInfo.Notify();

            });

            return true;
        }

        /// <summary>
        /// Returns the cached host list, seeding it on first use with the host of
        /// ApiConfig.WebBaseUrl; AddHostsToWhitelist appends to the list returned here and saves it
        /// back.
        /// </summary>
        public async Task<List<string>> GetHostsWhitelist()
        {
            var hostsList = await CacheUtilities.GetObjectFromCacheAsync<List<string>>(
                Constants.HostsWhitelistKey, true);

            if(hostsList == null) {
                var url = new Uri(ApiConfig.WebBaseUrl);
          
                hostsList = new List<string>() { url.Host };
           
                await CacheUtilities.AddObjectToCacheAsync<List<string>>(
                    Constants.HostsWhitelistKey, hostsList, true);
            }

            return hostsList;
        }

        /// <summary>
        /// Matches a host equal to an entry or any subdomain of one, ignoring case. For example,
        /// entry host.test accepts host.test and api.host.test but not myhost.test, because the
        /// suffix must start with a dot. A blank host, an empty list or the one host excluded by
        /// name gives false.
        /// </summary>
        public async Task<bool> IsHostWhitelisted(string host)
        {
            var whitelist = await GetHostsWhitelist();

            if(!string.IsNullOrWhiteSpace(host)
               && whitelist != null
               && whitelist.Count > 0
               && string.Equals(host, "www.landedor.example", StringComparison.CurrentCultureIgnoreCase) == false) {
                
                foreach(var item in whitelist) {
                    if (string.Equals(host, item, StringComparison.OrdinalIgnoreCase) == true
                       || host.ToLower().EndsWith("." + item.ToLower(), StringComparison.OrdinalIgnoreCase) == true) {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Accepts a bare host or an absolute URL. Being async void, it cannot be awaited, so the
        /// cache write may finish after this method returns.
        /// </summary>
        public async void AddHostsToWhitelist(
            string host)
        {
            // A URL stands for its host.
            host = Uri.TryCreate(host, UriKind.Absolute, out var uri) ? uri.Host : host;
            var whitelist = await GetHostsWhitelist();
            // Hosts that already match, exactly or as a subdomain of a listed host, are not added
            // again.
            var isWhitelisted = await IsHostWhitelisted(host);

            // check if already in this host
            if(whitelist != null && isWhitelisted == false) {
                whitelist.Add(host);

                await CacheUtilities.AddObjectToCacheAsync<List<string>>(
                    Constants.HostsWhitelistKey, whitelist, true);
            }
        }

        /// <summary>
        /// Drops sign-in state and per-user progress but keeps employer settings;
        /// ClearEmployerOrganizationSettings resets those.
        /// </summary>
        public void ClearUserSettings()
        {
            EncryptedAuthToken = null;
            AuthType = AuthType.OAuth;
            UserAuthInfo.AuthToken = null;
            // Both the ciphertext and its passphrase are cleared, and the next AuthToken write
            // creates a new passphrase.
            TokenEncryptionPassphrase = null;
            UserAuthInfo.CSLoginCookieValue = null;
            UserAuthInfo.UserName = null;
            UserTotalPointsEarned = -1;
            // Serializes to the JSON text null, which parses as a plain value rather than an
            // array, so ConnectedDevices reads back as an empty list.
            ConnectedDevices = null;
            CurrentVersion = null;
            UserLastTrackedTime = DateTime.MinValue;
            UserLastSyncedActiveChallengesDateTime = DateTime.MinValue;
            UserLastSyncedJoinableChallengesDateTime = DateTime.MinValue;
            YearShownReviewCell = null;
        }

        public void ClearSignInUrls() {
            InitialSignInUrl = null;
            FinalSignInUrl = null;
        }

        /// <summary>
        /// Resets employer branding, sign-in mode, sign-in URLs and support-email settings to their
        /// empty defaults.
        /// </summary>
        public void ClearEmployerOrganizationSettings()
        {
            UserAuthInfo.EmployerOrganization = null;
            BrandedColor = null;
            EmployerLogoUrl = null;
            UserAuthInfo.GroupCode = null;
            ProgramName = null;
            IsDualLogin = false;
            IsSSO = false;
            InitialSignInUrl = null;
            FinalSignInUrl = null;
            CcSupportEmailEnabled = false;
            SupportEmailReplyAddress = null;
            // The base URL goes back to the current environment's web URL rather than null,
            // matching the EmployerBaseUrl default.
            UserAuthInfo.EmployerBaseUrl = Instance.ApiConfig.WebBaseUrl;
        }
    }
}
