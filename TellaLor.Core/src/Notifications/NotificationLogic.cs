/*
 * Groups notifiable items into scheduled notifications of the activity-started type. Each item is
 * asked whether it should notify for ActivityStarted, and all items that qualify go into a single
 * group. With several items, that group deep-links to the explore page; with one item, it uses
 * that item's own deep link. The result maps ActivityStarted to a one-element list of groups, or
 * is an empty dictionary when nothing qualifies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Landedor.ApiClient.Model;

namespace TellaLor.Core.Notifications
{
    public class NotificationLogic : INotificationLogic
    {
        public async Task<Dictionary<NotificationType, IEnumerable<ScheduledNotificationGroup>>> GetGroupedNotifications(IEnumerable<INotifiableItem> notifiableItems)
        {
            var itemsStarted = new List<INotifiableItem>();
            var deepLink = string.Empty;
            var dict = new Dictionary<NotificationType, IEnumerable<ScheduledNotificationGroup>>();

            // Each check is awaited before the next begins, so the items are queried one at a time
            // in input order.
            foreach (var item in notifiableItems)
            {
                var shouldNotifyOfActivityCreated = await item.ShouldNotify(NotificationType.ActivityStarted);
                if (shouldNotifyOfActivityCreated)
                {
                    itemsStarted.Add(item);
                }
            }
            if (itemsStarted.Count == 0)
            {
                return dict;
            }
            // For example, three qualifying items produce one group holding all three, linked to
            // the explore page, rather than three separate notifications.
            if (itemsStarted.Count() > 1)
            {
                deepLink = new DeepLink(DeepLink.Locations.ExplorePage).ToString();
                var activityStarted = new ScheduledNotificationGroup(NotificationType.ActivityStarted, itemsStarted, deepLink);

                var allNotifications = new List<ScheduledNotificationGroup>() { activityStarted };
                dict = new Dictionary<NotificationType, IEnumerable<ScheduledNotificationGroup>>() { { NotificationType.ActivityStarted, allNotifications } };
            }
            else
            {
                //send a single notification if there is only one challenge that needs to show an activity starting notification
                var allNotifications = new List<ScheduledNotificationGroup>();
                var itemStarted = itemsStarted[0];
                // The single-item constructor wraps the item in a new list and uses the item's own
                // deep link string.
                var singleNotification = new ScheduledNotificationGroup(NotificationType.ActivityStarted, itemStarted, itemStarted.DeepLink.ToString());
                allNotifications.Add(singleNotification);
                dict = new Dictionary<NotificationType, IEnumerable<ScheduledNotificationGroup>>() { { NotificationType.ActivityStarted, allNotifications } };
            }

            return dict;
        }
    }
}
