/*
 * Declares the contracts and enums that the shared core and platform code agree on, with no
 * implementations of their own. Authentication state, screen scaling, URL cleaning, photo
 * compression and web view setup are exposed as interfaces so each platform can supply its own
 * code. For notifications, INotificationLogic groups INotifiableItem instances into
 * ScheduledNotificationGroup lists per NotificationType, the same group type that
 * ILocalNotificationPublisher.Schedule accepts. Several enums are bit flags whose members are
 * meant to be combined.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Autofac;
using Landedor.ApiClient;
using System.Reactive.Linq;
using TellaLor.Core.Source.SharedLogic;
using System.ComponentModel;

namespace TellaLor.Core
{
	/// <summary>
	/// The base is fully qualified because, inside this namespace, the bare name would resolve to
	/// this interface itself and make it its own base, which does not compile.
	/// </summary>
	public interface IUserAuthInfo : INotifyPropertyChanged, Landedor.ApiClient.IUserAuthInfo
	{
		void Notify();
		/// <summary>
		/// Nullable, so besides true and false it can report no value at all.
		/// </summary>
		bool? SingleSignOutEnabled { get; }
	}

	public enum InsightsTrackIdentifiers
	{
		None,
		Api,
		Localization
	}

	public interface IScreenResolutionService
	{
		double ConvertFromPixels(double pixels);
		double GetScreenFontSize(double fontSize);
	}

	/// <summary>
	/// Members are distinct powers of two so they combine. For example, GroupCode | SignedIn gives
	/// 3, and None (0) means no option is set.
	/// </summary>
	[Flags]
	public enum SupportEmailOptions
	{
		None = 0,
		GroupCode = 1,
		SignedIn = 2,
		AppReview = 4
	}

	public interface ISharedLogicFactory
	{
		T GetSharedLogic<T>();
	}

	/// <summary>
	/// Logic shared by the platforms, handed out by ISharedLogicFactory.
	/// </summary>
	public interface ISharedLogic
	{
	}

	/// <summary>
	/// Explicit numbers fix each member's integer value, so reordering the members does not change
	/// how they cast to or from int.
	/// </summary>
	public enum TrackerType
	{
		None = 0,
		IncentiveEventWithReward = 1,
		OneTimeEvent = 2,
		TwoButtonOneTimeEvent = 3,
		VerifiedTwoButtonOneTimeEvent = 4,
		NumericTrackerChallenge = 5,
		CheckmarkTrackerChallenge = 6,
		Weight = 7,
		PartnerVerified = 8,
		Learning = 9,
        Flex = 10
	}

	/// <summary>
	/// Each member occupies its own bit. For example, Information | Leaderboard | Rewards gives 1 +
	/// 4 + 8 = 13, the kind of combined value that IconsForChallenge returns.
	/// </summary>
	[Flags]
	public enum TrackerTypeIconOptions
	{
		None = 0,
		Information = 1,
		ActivityFeed = 2,
		Leaderboard = 4,
		Rewards = 8,
		RewardsPoints = 16,
		CommentCount = 32,
		ParticipantCount = 64,
		TeamView = 128,
		Feedback = 256,
		RecurrenceWithNoTotal = 512,
		CheckMark = 1024,
		Progress = 2048,
		ExtendedProfileDistance = 4096,
		ExtendedProfileTime = 8192
	}

	[Flags]
	public enum UserChallengeDisplayStatePropertiesChanged
	{
		/// <summary>
		/// Implicitly 0, so it is the default value and matches a set with no bits.
		/// </summary>
		None,
		IsExpanded = 1,
		UnreadComments = 2,
		EditMode = 4,
		HeightChangedDuringRender = 8,
		CompleteState = 16,
		NeedsFeedback = 32,
		Collapsing = 64,
		Expanding = 128,
		ReloadTableView = 256
	}

	public interface ITrackerIconProfileProvider
	{
		TrackerTypeIconOptions IconsForChallenge(UserChallengeDisplayState challengeDisplayState);
	}

	public interface IUrlCleaner
	{
		string Clean(string dirtyUrl);
	}
}

namespace TellaLor.Core.Notifications
{
	public interface ILocalNotificationPublisher
	{
		bool ShouldScheduleReminderNotification { get; set; }
		Task<bool> FetchAndPublish();
		Task<bool> ProcessAndPublish(IEnumerable<INotifiableItem> items);
		/// <summary>
		/// When no title is passed, the alert title defaults to "Landedor".
		/// </summary>
		void Schedule(ScheduledNotificationGroup notification, string alertTitle = "Landedor");
		void UnSchedule(NotificationType notificationType);
		void TrySchedulingReminderNotification();
		void MarkNotificationScheduled(ScheduledNotificationGroup notification);
	}

	public interface INotifiableItem
	{
		Task<bool> ShouldNotify(NotificationType notificationType);
		string CacheKey(NotificationType notificationType);
		DeepLink DeepLink { get; }
	}

	public interface INotificationLogic
	{
		/// <summary>
		/// The result maps each NotificationType to its own sequence of groups rather than
		/// returning one flat list.
		/// </summary>
		Task<Dictionary<NotificationType, IEnumerable<ScheduledNotificationGroup>>> GetGroupedNotifications(IEnumerable<INotifiableItem> data);
	}
	public interface INotificationService
	{
		bool UserConsented { get; }
		bool UserPreConsented { get; }
		bool IsLandedorNotificationBeingShown { get; set; }
		bool IsSysNotificationInvokedFromManageNotifications { get; set; }
		bool AreNotificationsEnabled();
		void RegisterUserForNotificationsWithPrePermission();
		void HandleNotification(object extras);
		void NotificationReceived();
		void NotificationOpened();
		bool IsTypeEnabled(NotificationType notificationType);
		void RegisterUserForNotifications();
		void ShowLandedorNotificationPrompt(Action negativeAction, Action positiveAction, bool IsPromptFromNotificationsScreen);
	}

	public static class NotificationConstants
	{
		/// <summary>
		/// These are const, so their values are copied into any referencing assembly at compile
		/// time. Changing one means rebuilding those assemblies.
		/// </summary>
		public const string ExtrasBundleDeepLinkKey = "DeepLink";
		public const string NotificationTypeKey = "NotificationType";
		public const String ActivityIDsKey = "ActivityIDs";
	}

	/// <summary>
	/// None is 0 and so is the default value of an unset NotificationType.
	/// </summary>
	public enum NotificationType
	{
		None,
		ActivityStarted,
		ActivityEndingSoon,
		NewComment,
		Reminder
	}
	public enum NotificationsConsent
	{
		None,
		NeverAsked,
		PreConsentAccepted,
		PreConsentDeclined
	}
}

namespace TellaLor.Core.Source
{
	public interface IPhotoCompressor
	{
		Task<Stream> CompressImageAsync(string imagePath, int quality);
	}
}

namespace TellaLor.Core.Source.SharedLogic
{
	public interface IWebViewLogic
	{
		Task GetBranding();

		Task RefreshWebviewLoginCookie();
	}
}
