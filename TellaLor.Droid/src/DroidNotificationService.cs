/*
 * Android subclass of the shared notification service that passes its dependencies to the base
 * class and leaves the platform hooks empty: both registration methods do nothing, notifications
 * are reported as disabled, and handling only checks the argument type.
 */
using System;
using TellaLor.Core;
using Android.App;
using Android.Content;
using TellaLor.Core.Notifications;
using Landedor.ApiClient;
using Android.OS;
using TellaLor.Core.Source.Helpers;

namespace TellaLor.Droid
{
    public class DroidNotificationService : Core.Notifications.NotificationService
    {
        public DroidNotificationService(
            IDeviceInfo deviceInfo,
            TellaLor.Core.Notifications.ILocalNotificationPublisher localNotificationPublisher,
            TellaLor.Core.IRouter router,
            IAlertService alertService,
            ILoggerManager logger,
            TellaLor.Core.IKeyChain keyChain) : base(deviceInfo, localNotificationPublisher, router, alertService, logger, keyChain)
        {
        }

        #region IPlatformNotificationService Members

        public override void RegisterUserForNotificationsWithPrePermission()
        {
        }

        public override void HandleNotification(object extras)
        {
            // Anything that is not a Bundle, including null, throws ArgumentException; a Bundle is
            // accepted and otherwise ignored.
            var bundle = extras as Bundle;
            if (bundle == null)
                throw new ArgumentException("extras must be of type Android.OS.Bundle");
        }


        public override void RegisterUserForNotifications()
        {
        }


        public override bool AreNotificationsEnabled()
        {
            // Reported as false whatever the device's notification settings are.
            return false;
        }


        #endregion

    }
}
