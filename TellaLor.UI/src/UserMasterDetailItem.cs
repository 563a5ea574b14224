/*
 * Builds the menu entry keyed User, whose name, avatar, level text and level visibility follow
 * three services. The constructor stores itself in the static Instance and fills each property
 * once from the current auth info, reward and feature flags. It then subscribes to each service's
 * PropertyChanged so that later changes rerun the matching Update overload. The reward and flag
 * handlers react only to their own property name, while any auth info change triggers an update.
 */
using System;
using Landedor.ApiClient;
using Landedor.ApiClient.Model;
using TellaLor.Core;

namespace TellaLor.UI
{
    public class UserMasterDetailItem : MasterDetailItem
    {
        /// <summary>
        /// Holds the most recently constructed item; each constructor call overwrites it.
        /// </summary>
        public static UserMasterDetailItem Instance;
        private string _userName;
        private string _userLevel;
        private string _levelName;
        private bool levelVisible = true;
        /// <summary>
        /// Starts as the same fallback image name that the AvatarUrl setter uses for blank values.
        /// </summary>
        private string _avatarUrl = "usericon.png";

        public UserMasterDetailItem(IRewardService rewardService, TellaLor.Core.IUserAuthInfo userAuthInfo, IFeatureFlagService featureFlagService)
        {
            Instance = this;
            Key = Keys.User;

            this.Update(userAuthInfo);
            this.Update(rewardService.CurrentReward);
            this.Update(featureFlagService.Flags);

            userAuthInfo.PropertyChanged += (sender, e) =>
            {
                this.Update(userAuthInfo);
            };

            rewardService.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(IRewardService.CurrentReward))
                    this.Update(rewardService.CurrentReward);
            };

            featureFlagService.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(IFeatureFlagService.Flags))
                    this.Update(featureFlagService.Flags);
            };
        }

        /// <summary>
        /// Raises a change for UserName without changing its value, so bindings re-read it.
        /// </summary>
        public void Notify()
        {
            this.OnPropertyChanged(nameof(UserName));
        }

        void Update(Reward reward)
        {
            // A null reward leaves the previous level text and name in place.
            if (reward == null)
                return;

            // For example, LevelOrder 3 gives "Level 3".
            this.UserLevel = "Level " + reward.LevelOrder;
            this.LevelName = reward.Name;
        }

        void Update(TellaLor.Core.IUserAuthInfo userAuthInfo)
        {
            this.UserName = userAuthInfo.UserName;

            // UserName is still assigned, but an empty name skips the avatar step, so the avatar
            // keeps its previous value.
            if (string.IsNullOrEmpty(this.UserName)) 
                return;
            
            // A blank avatar from auth info falls back to a URL built from the user name at large
            // size.
            this.AvatarUrl = string.IsNullOrWhiteSpace(userAuthInfo.AvatarUrl) 
                ? UrlUtilities.GetAvatarUrl(userAuthInfo.UserName, UserAvatarSize.large, false)
                : userAuthInfo.AvatarUrl;
        }

        void Update(FeatureFlags flags)
        {
            // The level is visible unless DashboardLevelCardHidden is among the flags.
            LevelVisible = !flags.HasFlag(FeatureFlags.DashboardLevelCardHidden);
        }

        public bool LevelVisible
        {
            get => levelVisible;
            set => this.SetProperty(ref levelVisible, value, OnPropertyChanged);
        }

        public string UserName
        {
            get => _userName;
            set => this.SetProperty(ref _userName, value, OnPropertyChanged);
        }

        public string AvatarUrl
        {
            get => _avatarUrl;
            set
            {
                // Null, empty or whitespace values become "usericon.png", so the avatar is never
                // blank.
                if (string.IsNullOrWhiteSpace(value))
                    this.SetProperty(ref _avatarUrl, "usericon.png", OnPropertyChanged);
                else
                    this.SetProperty(ref _avatarUrl, value, OnPropertyChanged);
            }
        }

        public string UserLevel
        {
            get => _userLevel;
            set => this.SetProperty(ref _userLevel, value, OnPropertyChanged);
        }

        public string LevelName
        {
            get => _levelName;
            set => this.SetProperty(ref _levelName, value, OnPropertyChanged);
        }
    }
}
