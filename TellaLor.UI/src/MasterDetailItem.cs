/*
 * Describes one entry of a master-detail menu: its display text, icon, the type to show, a key
 * identifying the entry and how it is presented. Only NotificationCount raises change
 * notifications, so changes to the other properties after binding are not reported.
 */
using System;
using Landedor.ApiClient;
using TellaLor.Core;

namespace TellaLor.UI
{
    public class MasterDetailItem : NotifyPropertyChangedBase
    {
        public enum Keys
        {
            /// <summary>
            /// Empty is the default value, so an item whose Key is never set reports Empty.
            /// </summary>
            Empty = 0,
            User,
            Daily,
            Rewards,
            AppsAndDevices,
            ContactSupport,
            SignOut,
        }

        public enum PresentationModes
        {
            None, 
            Detail, 
            Modal
        }
            
        private int _notificationCount;

        public int NotificationCount
        {
            get => _notificationCount;
            set => this.SetProperty(ref _notificationCount, value, OnPropertyChanged);
        }

        public string DisplayName { get; set; }

        public Type TargetType { get; set; }

        public string IconSource { get; set; }

        public Keys Key { get; set; }

        /// <summary>
        /// Items show in the detail area unless another mode is set.
        /// </summary>
        public PresentationModes PresentationMode { get; set; } = PresentationModes.Detail;
    }
}
