// Stand-in for the Android platform: the alarm and notification services, pending intents and
// broadcast receivers. The device keeps the alarms set and the notifications shown; no time passes
// on it, so alarms go off when the host fires them.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;

namespace Android.App
{
    public enum AlarmType { RtcWakeup = 0 }

    [Flags]
    public enum PendingIntentFlags { UpdateCurrent = 134217728 }

    public enum NotificationImportance { Default = 3 }

    // An intent sent later; two with the same request code and target class are the same one.
    public class PendingIntent : Java.Lang.Object
    {
        internal readonly int RequestCode;
        internal readonly Intent Intent;

        PendingIntent(int requestCode, Intent intent) { (RequestCode, Intent) = (requestCode, intent); }

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(requestCode, intent);
        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(requestCode, intent);

        internal bool Matches(PendingIntent other) => RequestCode == other.RequestCode && Intent.ActivityType == other.Intent.ActivityType;
    }

    public class AlarmManager : Java.Lang.Object
    {
        // Setting an alarm for a pending intent replaces the one set before for it.
        public void Set(AlarmType type, long triggerAtMillis, PendingIntent operation) => Android.Host.Phone.SetAlarm(triggerAtMillis, operation);
        public void Cancel(PendingIntent operation) => Android.Host.Phone.SetAlarm(null, operation);
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance) { }
    }

    public class Notification : Java.Lang.Object
    {
        internal string Title, Text;
        internal PendingIntent ContentIntent;

        public class Builder : Java.Lang.Object
        {
            readonly Notification notification = new Notification();

            public Builder(Context context, string channelId) { }

            public Builder SetSmallIcon(int icon) => this;
            public Builder SetAutoCancel(bool autoCancel) => this;
            public Builder SetContentTitle(string title) { notification.Title = title; return this; }
            public Builder SetContentText(string text) { notification.Text = text; return this; }
            public Builder SetContentIntent(PendingIntent intent) { notification.ContentIntent = intent; return this; }
            public Notification Build() => notification;
        }
    }

    public class NotificationManager : Java.Lang.Object
    {
        public void CreateNotificationChannel(NotificationChannel channel) { }
        public void Notify(int id, Notification notification) => Android.Host.Phone.Notify(id, notification);
    }
}

namespace Android.Content
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute { }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }
}

namespace Android.Host
{
    public static partial class Phone
    {
        static readonly List<(long At, PendingIntent Operation)> alarms = new List<(long, PendingIntent)>();
        static readonly List<(int Id, Notification Notification)> notifications = new List<(int, Notification)>();

        // The alarms set: when each goes off and the intent it sends.
        public static IReadOnlyList<(DateTime At, Intent Intent)> Alarms
        {
            get { lock (alarms) return alarms.Select(a => (DateTimeOffset.FromUnixTimeMilliseconds(a.At).LocalDateTime, a.Operation.Intent)).ToList(); }
        }

        // The notifications shown: their text, and the intent a tap on one starts.
        public static IReadOnlyList<(string Title, string Text, Intent Intent)> Notifications
        {
            get { lock (notifications) return notifications.Select(n => (n.Notification.Title, n.Notification.Text, n.Notification.ContentIntent?.Intent)).ToList(); }
        }

        // Every alarm goes off: its intent goes to the broadcast receiver it names.
        public static void FireAlarms()
        {
            List<(long At, PendingIntent Operation)> due;
            lock (alarms)
            {
                due = alarms.ToList();
                alarms.Clear();
            }
            foreach (var alarm in due)
            {
                ((BroadcastReceiver)Activator.CreateInstance(alarm.Operation.Intent.ActivityType)).OnReceive(Application, alarm.Operation.Intent);
            }
        }

        internal static void SetAlarm(long? at, PendingIntent operation)
        {
            lock (alarms)
            {
                alarms.RemoveAll(a => a.Operation.Matches(operation));
                if (at != null)
                {
                    alarms.Add((at.Value, operation));
                }
            }
        }

        internal static void Notify(int id, Notification notification)
        {
            lock (notifications)
            {
                notifications.RemoveAll(n => n.Id == id);
                notifications.Add((id, notification));
            }
            Print("device: notification " + notification.Title + ": " + notification.Text);
        }
    }
}
