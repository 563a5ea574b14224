/*
 * Abstract base for platform notification services. It holds the shared dependencies, per-type
 * preferences and consent state, and leaves registration, permission checks and handling of
 * incoming notifications to subclasses. Pre-consent is not stored on the instance; it is read and
 * written through AppSettings.Instance, so every instance sees the same value. UserConsented can
 * be set only by subclasses. Whether a type is enabled comes from keychain entries, and the in-app
 * prompt is shown through the alert service.
 */
using Landedor.ApiClient;
using Landedor.ApiClient.Analytics;
using Landedor.ApiClient.Model;
using TellaLor.Core.Source;
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics.CodeAnalysis;

namespace TellaLor.Core.Notifications
{
	public abstract class NotificationService : INotificationService
	{
        public bool UserConsented { get; protected set; }

		/// <summary>
		/// Maps the stored NotificationsConsent to a bool that is true only for PreConsentAccepted,
		/// so any other stored value reads as false; setting it to false stores PreConsentDeclined.
		/// </summary>
		public bool UserPreConsented
		{
			get => AppSettings.Instance.UserPreConsentedToNotifications == NotificationsConsent.PreConsentAccepted;
			protected set => AppSettings.Instance.UserPreConsentedToNotifications = value ? NotificationsConsent.PreConsentAccepted : NotificationsConsent.PreConsentDeclined;
		}

        public bool IsLandedorNotificationBeingShown { get; set; }

        public bool IsSysNotificationInvokedFromManageNotifications { get; set; }

        protected IDeviceInfo DeviceInfo { get; set; }

        protected IKeyChain KeyChain { get; set; }

        protected ILocalNotificationPublisher LocalNotificationPublisher { get; set; }

        protected IRouter Router { get; set; }

        protected IAlertService AlertService { get; set; }

        protected ILoggerManager Logger { get; set; }

        public NotificationService(IDeviceInfo deviceInfo, ILocalNotificationPublisher localNotificationPublisher, IRouter router,
                                   IAlertService alertService, ILoggerManager logger, IKeyChain keychain)
        {
            DeviceInfo = deviceInfo;
            LocalNotificationPublisher = localNotificationPublisher;
            Router = router;
            AlertService = alertService;
            Logger = logger;
            KeyChain = keychain;
        }

        /// <summary>
        /// Looks up the key preference_&lt;Type&gt;, for example preference_Reminder. A missing
        /// entry defaults to "1", so a type is enabled unless some value other than "1" has been
        /// saved.
        /// </summary>
        public bool IsTypeEnabled(NotificationType notificationType)
        {
            var prefKey = $"preference_{notificationType.ToString()}";
            string value = KeyChain.Find(prefKey, "1");
            return value == "1";
        }

        public void NotificationReceived()
        {
            Logger.TrackEvent(LogEnums.Category.Notification.ToString(), "Received");
        }

        public void NotificationOpened()
        {
            Logger.TrackEvent(LogEnums.Category.Notification.ToString(), "Opened");
        }

        /// <summary>
        /// The positive action is bound to the alert's okay button and the negative action to
        /// cancel. IsLandedorNotificationBeingShown is set only for prompts from the notifications
        /// screen, and this method never clears it.
        /// </summary>
        public void ShowLandedorNotificationPrompt(Action negativeAction, Action positiveAction, bool IsPromptFromNotificationsScreen)
        {
            var notifyMsg = Strings.LandedorNotificationTxt;
            var notifyMsgAdditionalText = Strings.LandedorNotificationAdditionalTxt;
            var negativeResponse = Strings.NotificationNegativeResponseTxt;
            var positiveResponse = Strings.NotificationPositiveResponseTxt;

            if (IsPromptFromNotificationsScreen)
            {
                IsLandedorNotificationBeingShown = true;
            }

            AlertService.ShowUiAlert(notifyMsg, notifyMsgAdditionalText, positiveResponse, positiveAction, negativeResponse, negativeAction);
        }

        public abstract void RegisterUserForNotifications();

		public abstract void RegisterUserForNotificationsWithPrePermission();

		public abstract bool AreNotificationsEnabled();

		public abstract void HandleNotification(object extras);
	}
}
