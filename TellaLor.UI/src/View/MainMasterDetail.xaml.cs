/*
 * Hosts the app's drawer menu and detail area. The constructor builds the master page, wraps
 * HomePage in a navigation page as the first detail, and listens for API authentication requests.
 * Later changes to login or connectivity refresh the drawer swipe gesture and master page through
 * the static Instance. Opening or closing the drawer is logged and broadcast. The
 * IsPresentedChanged handler keeps the master page's ask-feedback item in step with whether the
 * drawer is shown.
 */
using Autofac;
using Landedor.ApiClient;
using Landedor.ApiClient.Analytics;
using TellaLor.Core;
using Plugin.Connectivity.Abstractions;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TellaLor.UI.View
{
    public partial class MainMasterDetail : MasterDetailPage
    {
        public MainMasterPage masterPage;

        /// <summary>
        /// Caches detail pages by their content page type; HomePage is added first.
        /// </summary>
        internal Dictionary<Type, Page> Pages = new Dictionary<Type, Page>();

		/// <summary>
		/// Holds the most recently constructed instance, set in the constructor so the static
		/// UpdateDrawerEnabled can reach it.
		/// </summary>
		public static MainMasterDetail Instance;
        public bool ShouldEnableToolbarIcons => AppSettings.Instance.IsLoggedIn && Connectivity.IsConnected;

        IConnectivity Connectivity;
        ILoggerManager Logger;

        public MainMasterDetail(IApiClient apiClient, IConnectivity connectivity, IAlertService alertService, ILoggerManager logger, IDeviceInfo deviceInfo, TellaLor.Core.IUserAuthInfo userAuthInfo)
        {
            Connectivity = connectivity;
            Logger = logger;

            apiClient.AuthenticationRequired += ApiClient_AuthenticationRequired;

            Instance = this;
            ReloadMasterPage();

            var page = new NavigationPage(new HomePage());
            Pages.Add(typeof(HomePage), page);
            Detail = page;

            InitializeComponent();

            // While the question should be shown, each drawer opening is logged and every open or
            // close resets the feedback UI; otherwise a leftover feedback item is cleared once the
            // drawer closes.
            IsPresentedChanged += (sender, e) => {
                if (AppSettings.Instance.ShowAskFeedbackQuestion) {
                    if (IsPresented) {
                        Logger.TrackEvent("ReviewFeedback", "Question1", "Shown", $"{DateTime.Now}");
                    }
                    masterPage.ResetAskFeedbackUI();
                } else if (masterPage.HasAskFeedbackItem && !IsPresented) {
                    if (Instance == null)
                        return;
                    masterPage.HasAskFeedbackItem = false;
                }
            };
        }

        public event EventHandler<MainMenuItemSelectedEventArgs> MainMenuItemSelected;

        public static void UpdateDrawerEnabled()
        {
            var instance = Instance;
            if (instance == null)
                return;
            
            bool shouldEnableToolbarIcons = instance.ShouldEnableToolbarIcons;
            // The master page is rebuilt only when gestures switch from disabled to enabled, for
            // example after logging in while connected.
            if (shouldEnableToolbarIcons && instance.IsGestureEnabled != shouldEnableToolbarIcons) {
                instance.ReloadMasterPage();
            }
            instance.IsGestureEnabled = shouldEnableToolbarIcons;
        }

        void ReloadMasterPage()
        {
            masterPage = new MainMasterPage(GetService<IFeatureFlagService>(), GetService<IRewardService>(), GetService<TellaLor.Core.IUserAuthInfo>(), GetService<IDeviceInfo>(), GetService<IApiClient>());
            Master = masterPage;
        }

        T GetService<T>()
        {
            return AppSettings.Instance.IoCContainer.Resolve<T>();
        }

        void ApiClient_AuthenticationRequired(object sender, AuthenticationRequiredEventArgs e)
        {
            UpdateDrawerEnabled();
        }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);


            // Every open or close of the drawer is logged with its status and sent through
            // MessagingCenter as HamburgerMenuOpen.
            if (propertyName == "IsPresented") {
                string status = IsPresented ? "Open" : "Close";
                Logger.TrackEvent(LogEnums.Category.Menu.ToString(), status);
                MessagingCenter.Send(this, "HamburgerMenuOpen");
            }
        }

        public void InvokeMainMenuSelected(MasterDetailItem.Keys key)
        {
            MainMenuItemSelected?.Invoke(this, new MainMenuItemSelectedEventArgs(key));
        }


    }
}
