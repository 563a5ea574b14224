/*
 * Immutable description of one local notification covering one or more items, holding its type, an
 * optional deep link and a computed fire time. ScheduledTime is recomputed from the local clock on
 * every read, so two reads can return different times.
 */
using System;
using System.Collections.Generic;

namespace TellaLor.Core.Notifications
{
    public sealed class ScheduledNotificationGroup
    {
        public const int ReminderFrequencyInDays = 7;

        public string DeepLink { get; private set; }
        /// <summary>
        /// Activity-started and activity-ending-soon fire at the next local noon: 09:00 Monday
        /// gives Monday 12:00, and 15:30 Monday gives Tuesday 12:00. A type that no case matches
        /// returns DateTime.MinValue.
        /// </summary>
        public DateTime ScheduledTime
        {
            get
            {
                switch (this.Type)
                {
                    case (NotificationType.ActivityStarted):
                    //same time as activity ended
                    case (NotificationType.ActivityEndingSoon):
                        //send at the next 12 noon
                        var today = DateTime.Now.Date;
                        var notificationTime = today.AddHours(12);
                        var fireTime = notificationTime;

                        if (DateTime.Now > notificationTime)
                        {
                            fireTime = notificationTime.AddHours(24);
                        }
                        return fireTime;

                    case (NotificationType.Reminder):
                        return GetFireTime();
                }
                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// Reminders fire seven days out. Between 10:00 and 20:00 inclusive they keep the current
        /// time of day; otherwise they fire at noon. For example, 22:00 Friday gives the next
        /// Friday at 12:00.
        /// </summary>
        private DateTime GetFireTime()
        {
            DateTime timeNow = DateTime.Now;

            TimeSpan workTimeEarlyBoundary = new TimeSpan(10, 0, 0);
            TimeSpan workTimeLateBoundary = new TimeSpan(20, 0, 0);

            if (timeNow.TimeOfDay >= workTimeEarlyBoundary && timeNow.TimeOfDay <= workTimeLateBoundary)
            {
                return timeNow.AddDays(ReminderFrequencyInDays);
            }

            var next = timeNow.AddDays(ReminderFrequencyInDays);
            next = next.Date;

            return next.AddHours(12);

        }

        public IEnumerable<INotifiableItem> Items { get; private set; }
        public NotificationType Type { get; private set; }


        public ScheduledNotificationGroup(NotificationType notificationType, INotifiableItem item, string link = null)
        {
            this.Items = new List<INotifiableItem> { item };
            this.DeepLink = link;
            this.Type = notificationType;
        }

        /// <summary>
        /// Stores the given sequence as it is, so a deferred sequence is enumerated again on each
        /// read of Items.
        /// </summary>
        public ScheduledNotificationGroup(NotificationType notificationType, IEnumerable<INotifiableItem> items, string link = null)
        {
            this.Items = items;
            this.DeepLink = link;
            this.Type = notificationType;
        }
    }
}
