/*
 * Runs core services from AppContainer after a SignIn, with Android.Host's Phone recording alarms
 * and notifications and TestServer.Fault injecting failures. The tests cover local notification
 * publishing, recommendations and feedback, challenge caching through DataManager, tracker icons,
 * deep and universal links, the shared-logic factory and the terminating state. AppSettings, the
 * cache and the key chain keep their state between tests, so a key-chain entry set here is deleted
 * again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Host;
using Landedor.ApiClient.Model;
using Newtonsoft.Json.Linq;
using TellaLor.Core;
using TellaLor.Core.Notifications;
using TellaLor.Core.Source.SharedLogic;
using Xunit;

namespace TellaLor.Tests
{
    /// <summary>
    /// The core services that no screen calls yet, resolved from the app's container and run on
    /// the server replacement's data.
    /// </summary>
    public class CoreServiceTests
    {
        [Fact]
        public async Task NewActivitiesAreAnnouncedOnceAtNoon()
        {
            await CoreJobTests.SignIn("globex", "bob", "Bob#2024");
            var publisher = AppContainer.Resolve<ILocalNotificationPublisher>();
            // The 400 is armed for one call, so the first publish fails. The second succeeds and
            // schedules one alarm at 12 o'clock within the next day.
            await TestServer.Fault("api/activities/", 400);
            Assert.False(await publisher.FetchAndPublish());
            Assert.True(await publisher.FetchAndPublish());
            var alarm = Assert.Single(Phone.Alarms);
            Assert.Equal(12, alarm.At.Hour);
            Assert.InRange(alarm.At - DateTime.Now, TimeSpan.Zero, TimeSpan.FromDays(1));
            // The mark that it was announced is written in the background.
            await CoreJobTests.Eventually(() => CacheUtilities.GetObjectFromCacheAsync<string>("ActivityStarted:102").Result != null);
            // With the mark for challenge 102 written, publishing again finds nothing new and adds
            // no alarm.
            Assert.False(await publisher.FetchAndPublish());
            Assert.Single(Phone.Alarms);

            publisher.ShouldScheduleReminderNotification = true;
            publisher.TrySchedulingReminderNotification();
            Assert.Equal(2, Phone.Alarms.Count);
            // Unscheduling the reminder before firing leaves only the new-activity alarm. Its
            // notification deep-links to challenge 102.
            publisher.UnSchedule(NotificationType.Reminder);
            Phone.FireAlarms();
            var shown = Assert.Single(Phone.Notifications);
            Assert.Equal(("Landedor", Strings.NewActivity), (shown.Title, shown.Text));
            Assert.Equal("landedor://challengepage/?challenge=102", shown.Intent.GetStringExtra(NotificationConstants.ExtrasBundleDeepLinkKey));

            var service = AppContainer.Resolve<INotificationService>();
            var keyChain = AppContainer.Resolve<IKeyChain>();
            AppSettings.Instance.UserPreConsentedToNotifications = NotificationsConsent.PreConsentAccepted;
            Assert.True(service.UserPreConsented);
            Assert.True(service.IsTypeEnabled(NotificationType.Reminder));
            // Reminders count as enabled by default, and a key-chain preference of "0" turns them
            // off. Deleting the preference restores the default for later tests.
            keyChain.Save("preference_Reminder", "0");
            Assert.False(service.IsTypeEnabled(NotificationType.Reminder));
            keyChain.Delete("preference_Reminder");
        }

        [Fact]
        public async Task RecommendationsComeFirstAndFeedbackIsKept()
        {
            await CoreJobTests.SignIn();
            var recommendations = AppContainer.Resolve<IActivityRecommendationService>();
            var mine = new UserChallenge { Id = 101 };
            var list = await recommendations.AppendRecommendations(new List<UserChallenge> { mine }, new List<string> { "103" });
            // The recommended 102 comes before the user's own 101. 103, passed in the second list,
            // is left out.
            Assert.Equal(new[] { 102, 101 }, list.Select(c => c.Id));
            Assert.Equal(("r-102", "1"), (list[0].HistoryTemplateID, list[0].Algorithm));
            // Masking with both flags checks that GoalType6 is set and IsCategoryOnlyMobile is
            // not.
            Assert.Equal(AttributesBitField.AttributesBitFieldGoalType6, list[0].Attributes & (AttributesBitField.AttributesBitFieldGoalType6 | AttributesBitField.AttributesBitFieldIsCategoryOnlyMobile));
            // A challenge the user already has comes back as the same instance. An id of -1 gives
            // another recommended activity with an id above 103.
            Assert.Same(mine, await recommendations.GetRecommendedActivity(mine));
            Assert.True((await recommendations.GetRecommendedActivity(new UserChallenge { Id = -1 })).Id > 103);

            var feedback = AppContainer.Resolve<IFeedbackService>();
            // Challenge 102 is seeded with Yes. HideForNow sent for 103 is read back unchanged,
            // and Joined converts to "join".
            Assert.Equal(FeedbackResponse.Yes, await feedback.GetFeedback(102, RecommendationType.Activity));
            Assert.True(await feedback.SendFeedback("103", FeedbackResponse.HideForNow, RecommendationType.Activity));
            Assert.Equal(FeedbackResponse.HideForNow, await feedback.GetFeedback(103, RecommendationType.Activity));
            Assert.Equal("join", AppContainer.Resolve<IFeedbackConverter>().ToRating(FeedbackResponse.Joined));
        }

        [Fact]
        public async Task ChallengesAreSyncedIntoTheCacheAndChangesWriteThrough()
        {
            await CoreJobTests.SignIn();
            var data = AppContainer.Resolve<DataManager>();
            // 103 is cached first to show that the prefetch drops challenges outside its header
            // list. The prefetched headers lack full data until FetchChallengeList fills and
            // caches it.
            await data.FetchAndCacheChallengeAsync("103");
            var headers = await data.PreFetchChallengeData();
            Assert.Contains(headers, c => c.Id == 101 && !c.HasFullData);
            Assert.True(data.HasSyncedChallengesLately());
            Assert.Null(await CacheUtilities.GetChallenge("103"));
            Assert.Equal(headers.Select(c => c.Id.ToString()), await CacheUtilities.GetCurrentlyStoredChallengeIDs());
            Assert.Equal(headers.Select(c => c.Id), (await data.FetchChallengeList(headers)).Select(c => c.Id));
            Assert.True((await CacheUtilities.GetChallenge("101")).HasFullData);
            Assert.Contains(await data.FetchChallengesAsync(), c => c.Id == 101);

            var water = await data.FetchAndCacheChallengeAsync("102");
            // Each DataManager change writes through to the cache. Hiding removes 102, joining
            // stores it in progress, privacy and the tracked date are updated, and leaving removes
            // both the entry and its id.
            await data.HideChallenge(water);
            Assert.Null(await CacheUtilities.GetChallenge("102"));
            await data.JoinChallenge(water, PrivacyToggle.Private);
            Assert.True((await CacheUtilities.GetChallenge("102")).CurrentStatus(UserChallengeStatus.InProgress));
            await data.UpdatePrivacySettingAsync(water, PrivacyToggle.Public);
            Assert.Equal(PrivacyToggle.Public, (await CacheUtilities.GetChallenge("102")).PrivacyFlag);
            var tracked = (await data.AddActivityEntryAsync(water, true, "", DateTime.Now)).Challenge.LastTrackedDate;
            Assert.Equal(tracked, (await CacheUtilities.GetChallenge("102")).LastTrackedDate);
            Assert.NotEqual(default(DateTime), tracked);
            await data.LeaveChallenge(water);
            Assert.Null(await CacheUtilities.GetChallenge("102"));
            Assert.DoesNotContain("102", await CacheUtilities.GetCurrentlyStoredChallengeIDs());

            // The JSON of 101 is cloned, so marking it as a learning challenge leaves the cached
            // header untouched. Merging then fills the thumbnail URL on the server and the quiz
            // flag.
            var json = (JObject)headers.First(c => c.Id == 101).Json.DeepClone();
            json["IsLearningChallenge"] = true;
            json["TargetUrl"] = "https://learning.wellness.example/talks/stress-less";
            var talk = UserChallenge.FromJson(json);
            await data.FetchAndMergeLearningChallengeInfo(new List<UserChallenge> { talk });
            Assert.Equal(TestServer.BaseUrl + "images/talks/stress.png", talk.LearningDetails.ThumbnailUrl);
            Assert.True(talk.LearningDetails.HasQuiz);
        }

        [Fact]
        public async Task TrackerIconsFollowTheChallengeKind()
        {
            await CoreJobTests.SignIn();
            var icons = AppContainer.Resolve<ITrackerIconProfileProvider>();
            var steps = await AppContainer.Resolve<DataManager>().GetChallengeAsync("101");
            Assert.Equal(TrackerTypeIconOptions.RecurrenceWithNoTotal | TrackerTypeIconOptions.CheckMark | TrackerTypeIconOptions.Progress | TrackerTypeIconOptions.RewardsPoints | TrackerTypeIconOptions.Feedback,
                icons.IconsForChallenge(new UserChallengeDisplayState(steps)));

            var json = (JObject)(await AppContainer.Resolve<DataManager>().GetChallengeAsync("102")).Json.DeepClone();
            // A learn button is added to the first action of 102. The same JSON is then read once
            // as self-reported and once with ResultEvents tracking.
            json["Actions"][0]["TrackerLearnButton"] = new JObject { ["ButtonText"] = "Book", ["TargetUrl"] = TestServer.BaseUrl + "screening" };
            var selfReported = icons.IconsForChallenge(new UserChallengeDisplayState(UserChallenge.FromJson(json)));
            json["TrackingMode"] = (int)UserChallengeTrackingMode.ResultEvents;
            var verified = icons.IconsForChallenge(new UserChallengeDisplayState(UserChallenge.FromJson(json)));
            // XOR keeps only the flags set in exactly one of the two, so RecurrenceWithNoTotal is
            // the sole icon that differs.
            Assert.Equal(TrackerTypeIconOptions.RecurrenceWithNoTotal, selfReported ^ verified);
            Assert.True(BuiltInIncentiveEvents.HasCustomButton(BuiltInIncentiveEventIDs.KnowYourNumbers));
            Assert.False(BuiltInIncentiveEvents.HasCustomButton(BuiltInIncentiveEventIDs.ContactACoach));
        }

        [Fact]
        public async Task LinksFactoryCachesTerminatingAndWhitelist()
        {
            await CoreJobTests.SignIn();
            var link = new DeepLink(DeepLink.Locations.ChallengePage, 42);
            Assert.Equal("landedor://challengepage/?challenge=42", link.ToString());
            // Parsing the written link gives back the same location and id. A link built from an
            // id alone has no location.
            Assert.Equal((DeepLink.Locations.ChallengePage, 42), (new DeepLink(link.ToString()).Location, new DeepLink(link.ToString()).ChallengeId));
            Assert.Equal(DeepLink.Locations.None, new DeepLink(7).Location);
            // utm_campaign picks the page. ChallengeStarted opens explore, another campaign with a
            // cid opens that challenge, and IncentiveLevelReached opens rewards with an empty id.
            Assert.Equal((UniversalLink.Locations.ExplorePage, "7"), Read("?utm_campaign=ChallengeStarted&cid=7"));
            Assert.Equal((UniversalLink.Locations.ChallengePage, "8"), Read("?utm_campaign=Weekly&cid=8"));
            Assert.Equal((UniversalLink.Locations.RewardsPage, ""), Read("?utm_campaign=IncentiveLevelReached"));

            var factory = AppContainer.Resolve<ISharedLogicFactory>();
            Assert.IsType<WebViewLogic>(factory.GetSharedLogic<IWebViewLogic>());
            // The factory gives null for a type it does not build, even one the container
            // resolves.
            Assert.Null(factory.GetSharedLogic<IUrlCleaner>());

            var token = AppSettings.Instance.AuthToken;
            // SetTerminating completes AppTerminating. Resetting gives an incomplete task again
            // and keeps both the token and the sign-in.
            AppSettings.Instance.SetTerminating();
            Assert.True(AppSettings.Instance.AppTerminating.IsCompleted);
            AppSettings.Instance.ResetAppTerminatingState();
            Assert.False(AppSettings.Instance.AppTerminating.IsCompleted);
            Assert.Equal(token, AppSettings.Instance.AuthToken);
            Assert.True(AppSettings.Instance.IsLoggedIn);
        }

        /// <summary>
        /// Builds a universal link from the server's base URL with the query appended and returns
        /// the two parts the asserts compare.
        /// </summary>
        static (UniversalLink.Locations, string) Read(string query)
        {
            var link = new UniversalLink(new Uri(TestServer.BaseUrl + query));
            return (link.Location, link.ChallengeId);
        }
    }
}
