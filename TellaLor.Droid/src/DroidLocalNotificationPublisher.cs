/*
 * Turns scheduled notification groups into AlarmManager wakeup alarms and shows them through the
 * nested Receiver. Schedule packs the title, text, type name and deep link into the intent's
 * extras, sets the alarm for the group's time and marks the group scheduled. Every alarm's
 * PendingIntent uses the notification type's integer as its request code. UnSchedule can therefore
 * rebuild it from a bare intent, because Android matches pending intents without comparing extras.
 * When the alarm fires, the Receiver reads the extras back and posts a system notification whose
 * id is again the type's integer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Landedor.ApiClient;
using TellaLor.Core;
using TellaLor.Core.Notifications;

namespace TellaLor.Droid
{
    /// <summary>
    /// Schedules the local notifications with Android's alarm service: each notification is an
    /// alarm whose broadcast shows it when its time comes. One alarm per notification type, so a
    /// later one of a type replaces the one before.
    /// </summary>
    public class DroidLocalNotificationPublisher : LocalNotificationPublisher
    {
        /// <summary>
        /// Used both to create the channel and to build the notification on it; the two must match.
        /// </summary>
        const string ChannelId = "landedor";
        const string TitleKey = "Title";
        const string TextKey = "Text";

        public DroidLocalNotificationPublisher(IApiClient apiClient, INotificationLogic notificationLogic, ILoggerManager logger, IFeedbackService feedbackService)
            : base(apiClient, notificationLogic, logger, feedbackService)
        {
        }

        static Context Context => Application.Context;

        static AlarmManager Alarms => (AlarmManager)Context.GetSystemService(Context.AlarmService);

        /// <summary>
        /// With request code (int)type and UpdateCurrent, scheduling a type again overwrites that
        /// type's earlier pending intent and extras.
        /// </summary>
        static PendingIntent Alarm(NotificationType type, Intent intent = null) =>
            PendingIntent.GetBroadcast(Context, (int)type, intent ?? new Intent(Context, typeof(Receiver)), PendingIntentFlags.UpdateCurrent);

        public override void Schedule(ScheduledNotificationGroup notification, string alertTitle = "Landedor")
        {
            // The base class formats the text and picks the launch page from the group's items.
            var details = GetFormatText(notification.Type, notification.Items.ToList());
            var intent = new Intent(Context, typeof(Receiver))
                .PutExtra(TitleKey, alertTitle)
                .PutExtra(TextKey, details.NotificationText)
                .PutExtra(NotificationConstants.NotificationTypeKey, notification.Type.ToString())
                .PutExtra(NotificationConstants.ExtrasBundleDeepLinkKey, notification.DeepLink ?? new DeepLink(details.LaunchPage).ToString());
            // DateTimeOffset applies the local offset to Local or Unspecified times and zero to
            // Utc ones before converting to epoch milliseconds.
            Alarms.Set(AlarmType.RtcWakeup, new DateTimeOffset(notification.ScheduledTime).ToUnixTimeMilliseconds(), Alarm(notification.Type, intent));
            // Marked only after the alarm is set, so a throw from AlarmManager leaves the group
            // unmarked.
            MarkNotificationScheduled(notification);
        }

        public override void UnSchedule(NotificationType notificationType)
        {
            Alarms.Cancel(Alarm(notificationType));
        }

        public override void TrySchedulingReminderNotification()
        {
            if (ShouldScheduleReminderNotification)
            {
                // A reminder has no items; its text comes entirely from GetFormatText for the
                // Reminder type.
                Schedule(new ScheduledNotificationGroup(NotificationType.Reminder, new List<INotifiableItem>()));
            }
        }

        /// <summary>
        /// Shows the notification when its alarm goes off; a tap opens the app with the deep link.
        /// </summary>
        [BroadcastReceiver]
        public class Receiver : BroadcastReceiver
        {
            public override void OnReceive(Context context, Intent intent)
            {
                // This is the enum name Schedule wrote; Enum.Parse below throws if it is missing
                // or unknown.
                var type = intent.GetStringExtra(NotificationConstants.NotificationTypeKey);
                // The tap intent carries the type and deep link on to MainActivity.
                var open = new Intent(context, typeof(MainActivity))
                    .PutExtra(NotificationConstants.NotificationTypeKey, type)
                    .PutExtra(NotificationConstants.ExtrasBundleDeepLinkKey, intent.GetStringExtra(NotificationConstants.ExtrasBundleDeepLinkKey));
                var manager = (NotificationManager)context.GetSystemService(Context.NotificationService);
                // Runs on every alarm. The channel's display name is that notification's title.
                manager.CreateNotificationChannel(new NotificationChannel(ChannelId, intent.GetStringExtra(TitleKey), NotificationImportance.Default));
                // Posting with the type's integer as id replaces a notification of the same type
                // that is still showing.
                manager.Notify((int)Enum.Parse<NotificationType>(type), new Notification.Builder(context, ChannelId)
                    .SetSmallIcon(Resource.Drawable.appicon)
                    .SetContentTitle(intent.GetStringExtra(TitleKey))
                    .SetContentText(intent.GetStringExtra(TextKey))
                    .SetContentIntent(PendingIntent.GetActivity(context, 0, open, PendingIntentFlags.UpdateCurrent))
                    .SetAutoCancel(true)
                    .Build());
            }
        }
    }
}
