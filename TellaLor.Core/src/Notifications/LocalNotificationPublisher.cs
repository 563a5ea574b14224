/*
 * Base class that turns challenge data into scheduled local notifications. FetchAndPublish pulls
 * lightweight challenges from the API, wraps each one in a display state and passes them to
 * ProcessAndPublish. ProcessAndPublish asks the notification logic to group the items and hands
 * each resulting group to the platform-specific Schedule. MarkNotificationScheduled caches a
 * "scheduled" marker for each item in activity-started groups. GetFormatText picks the text and
 * launch page. The launchPage field is shared state: GetReminderNotificationText sets it, and
 * GetFormatText reads it immediately afterwards.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Landedor.ApiClient;
using Landedor.ApiClient.Analytics;
using Landedor.ApiClient.Model;
using System.Linq;
using System.Diagnostics.CodeAnalysis;

namespace TellaLor.Core.Notifications
{
    public abstract class LocalNotificationPublisher : ILocalNotificationPublisher
    {
        /// <summary>
        /// Set as a side effect of GetReminderNotificationText and read back by GetFormatText
        /// within the same object initializer.
        /// </summary>
        DeepLink.Locations launchPage;
        protected INotificationLogic NotificationLogic { get; set; }

        protected IApiClient ApiClient { get; set; }
        protected ILoggerManager Logger { get; set; }
        protected IFeedbackService FeedbackService { get; set; }

        public bool ShouldScheduleReminderNotification { get; set; }
        public LocalNotificationPublisher(IApiClient apiClient, INotificationLogic notificationLogic,
                                          ILoggerManager logger, IFeedbackService feedbackService)
        {
            ApiClient = apiClient;
            NotificationLogic = notificationLogic;
            Logger = logger;
            FeedbackService = feedbackService;
        }

        public virtual async Task<bool> FetchAndPublish()
        {
            Logger.TrackEvent(LogEnums.Category.Notification.ToString(), "Running FetchAndPublish");
            var lightChallenges = await ApiClient.GetLightweightChallengesAsync();
            // This projection is deferred, so new display states are created each time
            // ProcessAndPublish enumerates the sequence, not once here.
            var displayChallenges = lightChallenges?.Select(c => new UserChallengeDisplayState(c));

            if (lightChallenges.HasItems())
            {
                return await ProcessAndPublish(displayChallenges);
            }

            Logger.TrackEvent(LogEnums.Category.Notification.ToString(), "FetchAndPublish found no items to process");
            return false;
        }

        public abstract void Schedule(ScheduledNotificationGroup notification, string alertTitle = "Landedor");
        public abstract void UnSchedule(NotificationType notificationType);
        public abstract void TrySchedulingReminderNotification();

        /// <summary>
        /// Returns true only when grouping yields at least one group; it returns false for null or
        /// empty input, or when no item qualifies.
        /// </summary>
        public virtual async Task<bool> ProcessAndPublish(IEnumerable<INotifiableItem> items = null)
        {
            // ToList enumerates the whole sequence just for this check; Count and the grouping
            // call below enumerate a deferred sequence again.
            if (items == null || !items.ToList().HasItems())
            {
                Logger.TrackEvent(LogEnums.Category.Notification.ToString(), "ProcessAndPublish was given no items to process");
                return false;
            }

            Logger.TrackEvent(LogEnums.Category.Notification.ToString(),
                              "ProcessAndPublish is about to process items into grouped notification",
                              new Dictionary<string, string> { { "Items Count", items.Count().ToString() } });

            var grouped = await NotificationLogic.GetGroupedNotifications(items);
            bool publishWasNeeded = false;

            // Flattens the group lists of every notification type into a single sequence of
            // groups, which the Count and the foreach each enumerate.
            var allUnifiedNotifications = grouped.Values.SelectMany(x => x.ToList());

            if (allUnifiedNotifications.Count() > 0)
            {
                publishWasNeeded = true;
            }

            // Each group is scheduled with the default alert title.
            foreach (var notification in allUnifiedNotifications)
            {
                //publishing
                this.Schedule(notification);
            }
            return publishWasNeeded;
        }

        /// <summary>
        /// Only activity-started groups are recorded; groups of any other type pass through with no
        /// effect.
        /// </summary>
        public virtual void MarkNotificationScheduled(ScheduledNotificationGroup notification)
        {
            if (notification.Type == NotificationType.ActivityStarted)
            {
                // Requires every item in the group to be a UserChallengeDisplayState, because the
                // challenge id is read through that type.
                var challengeIds = notification.Items.Select(i => (i as UserChallengeDisplayState).Challenge.Id.ToString()).ToList();
                Logger.TrackEvent(LogEnums.Category.Notification.ToString(), "MarkNotificationScheduled", new Dictionary<string, string> {
                    {"ItemCount", string.Format("{0}" ,notification.Items.Count())},
                    {"ChallengeIDs", String.Join(",", challengeIds) ?? ""}
                });

                foreach (var item in notification.Items)
                {
                    //add each challenge id to cache
                    string key = item.CacheKey(notification.Type);
                    // The key comes from the item itself for this notification type, and the
                    // marker lasts for the one-month lifespan constant.
                    CacheUtilities.AddObjectToCache(key, "scheduled", Constants.CacheLifespanOneMonthInMinutes);
                }
            }
        }

        /// <summary>
        /// Builds keys of the form Type:id, for example ActivityStarted:42.
        /// </summary>
        public string CacheKey(NotificationType notificationType, string id)
        {
            return notificationType.ToString() + ":" + id;
        }

        public string GetReminderNotificationText()
        {
            Random rand = new Random();
            // Next(1, 7) returns 1 through 6 inclusive: cases 1 and 2 open the challenge page, 3
            // and 4 the explore page, and 5 and 6 the active tracker.
            int randomCount = rand.Next(1, 7);
            switch (randomCount)
            {
                case 1:
                    launchPage = DeepLink.Locations.ChallengePage;
                    return Strings.TrackActivity;
                case 2:
                    launchPage = DeepLink.Locations.ChallengePage;
                    return Strings.KeepTrack;
                case 3:
                    launchPage = DeepLink.Locations.ExplorePage;
                    return Strings.LetsGo;
                case 4:
                    launchPage = DeepLink.Locations.ExplorePage;
                    return Strings.WellBeing;
                case 5:
                    launchPage = DeepLink.Locations.ActiveTracker;
                    return Strings.Focused;
                case 6:
                    launchPage = DeepLink.Locations.ActiveTracker;
                    return Strings.DayGoing;
                default:
                    launchPage = DeepLink.Locations.ActiveTracker;
                    return Strings.DayOfWeek;
            }
        }

        /// <summary>
        /// Activity-started groups get a fixed text with no launch page; every other type gets a
        /// random reminder text and its paired page.
        /// </summary>
        public NotificationDetails GetFormatText(NotificationType notificationType, List<INotifiableItem> items = null)
        {
            if (notificationType == NotificationType.ActivityStarted)
            {
                // The items argument must be non-null here: two or more items give
                // Strings.NewActivities, and exactly one gives Strings.NewActivity.
                return new NotificationDetails { NotificationText = items.Count > 1 ? Strings.NewActivities : Strings.NewActivity, LaunchPage = DeepLink.Locations.None };
            }
            else
            {
                // Object initializers assign in order, so NotificationText runs
                // GetReminderNotificationText before LaunchPage reads the launchPage it just set.
                return new NotificationDetails { NotificationText = GetReminderNotificationText(), LaunchPage = launchPage };
            }
        }
    }
}
