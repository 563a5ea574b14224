/*
 * Code-behind for the app's side drawer menu. It builds the grouped menu items according to the
 * landingPageV2 feature flag, adds up their notification counts to decide whether the hamburger
 * icon shows a dot, and announces each change through MessagingCenter. It also runs a two-question
 * feedback prompt with fade animations; once that prompt finishes, it hides itself and may message
 * which review flow to offer. Menu button clicks are handled one at a time, close the drawer and
 * pass a MasterDetailItem key to MainMasterDetail. Tapping the avatar picks a photo, shrinks it if
 * it is over the size limit, uploads it as base64 and shows the returned URL.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Landedor.ApiClient;
using Landedor.ApiClient.Model;
using Autofac;
using TellaLor.Core;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using TellaLor.Core.Source;
using System.Threading.Tasks;
using Landedor.ApiClient.Analytics;

namespace TellaLor.UI.View
{
    public partial class MainMasterPage : ContentPage
    {
        IFeatureFlagService FeatureFlagService;
        IDeviceInfo DeviceInfo;
        IRewardService RewardService;
        TellaLor.Core.IUserAuthInfo UserAuthInfo;
        object locker = new object();
        /// <summary>
        /// Byte limit compared with the picked photo's stream length; larger photos go through the
        /// compressor before upload.
        /// </summary>
        public const long ImageSizeLimit = 2621440;
        public IApiClient ApiClient { get; set; }
        /// <summary>
        /// Current step of the feedback prompt, reset by ResetAskFeedbackUI and advanced by the Yes
        /// and No handlers.
        /// </summary>
        AskFeedbackState AskFeedbackState { get; set; }
        /// <summary>
        /// Answer to the first feedback question; after the second Yes it decides which review
        /// message is sent.
        /// </summary>
        AskFeedbackFirstQuestionAnswer AskFeedbackFirstQuestionAnswer { get; set; }
        ILoggerManager Logger { get; set; }

        /// <summary>
        /// Set while a menu click is being handled so that further clicks are dropped; it is
        /// written under locker and cleared in a finally block.
        /// </summary>
        volatile bool handlingMenuOptionClick;
        /// <summary>
        /// Every UpdateHamburgerIcon message sends 0 as its payload, so the dot state is held only
        /// in this public static field, which all instances share.
        /// </summary>
        public static MenuIconType icon;
        /// <summary>
        /// The menu item objects are created once and reused in every list UpdateItems builds, so
        /// the same instances move from one Items list to the next.
        /// </summary>
        MasterDetailItem RewardsItem = new MasterDetailItem { Key = MasterDetailItem.Keys.Rewards, DisplayName = "REWARDS", IconSource = "rewardsicon.png", TargetType = typeof(HomePage) };
        MasterDetailItem AppsAndDevicesItem = new MasterDetailItem { Key = MasterDetailItem.Keys.AppsAndDevices, DisplayName = "APPS AND DEVICES", IconSource = "deviceicon.png", TargetType = typeof(HomePage) };
        MasterDetailItem ContactSupportItem = new MasterDetailItem { Key = MasterDetailItem.Keys.ContactSupport, DisplayName = "CONTACT SUPPORT", IconSource = "supporticon.png", TargetType = typeof(HomePage) };
        MasterDetailItem SignOutItem = new MasterDetailItem { Key = MasterDetailItem.Keys.SignOut, DisplayName = "SIGN OUT", IconSource = "leaveicon.png", TargetType = typeof(HomePage) };
        /// <summary>
        /// Blank entry placed at the end of the middle group, with no icon or target type.
        /// </summary>
        MasterDetailItem EmptyItem = new MasterDetailItem { Key = MasterDetailItem.Keys.Empty, DisplayName = string.Empty };
        UserMasterDetailItem UserMasterDetailItem;
        List<ListviewGroup> items;

        public MainMasterPage(
            IFeatureFlagService featureFlagService,
            IRewardService rewardService,
            TellaLor.Core.IUserAuthInfo userAuthInfo,
            IDeviceInfo deviceInfo,
            IApiClient apiClient
            )
        {
            this.FeatureFlagService = featureFlagService;
            this.DeviceInfo = deviceInfo;
            this.UserAuthInfo = userAuthInfo;
            this.RewardService = rewardService;
            this.ApiClient = apiClient;

            // The drawer page must have a title.
            this.Title = "Menu";

            // Whenever the "Flags" property changes, the menu is rebuilt through UpdateItems.
            FeatureFlagService.PropertyChanged += FeatureFlagService_PropertyChanged;

            // InitializeComponent creates the named XAML elements, so it has to run before
            // SetListItems and ConfigureUI, which use them.
            InitializeComponent();

            // UpdateItems posts its work to the main thread, so Items may still be null when
            // ConfigureUI runs next.
            SetListItems();
            ConfigureUI();

            // Logger is resolved last, but only the click and feedback handlers use it, and those
            // run after construction.
            Logger = AppSettings.Instance.IoCContainer.Resolve<ILoggerManager>();
        }
        /// <summary>
        /// The setter moves the PropertyChanged subscriptions from the old groups to the new ones
        /// and then recomputes the drawer icon.
        /// </summary>
        List<ListviewGroup> Items
        {
            get => items;
            set
            {
                // The item instances are reused across rebuilds, so without this unsubscribe each
                // rebuild would add one more handler to the same item.
                if (items != null)
                {
                    foreach (var group in items)
                        foreach (var item in group)
                            item.PropertyChanged -= Items_PropertyChanged;
                }

                items = value;

                // Assigning null only clears the subscriptions; the icon is not recomputed,
                // because UpdateDrawerIcon would walk a null list.
                if (items == null)
                    return;

                foreach (var group in value)
                    foreach (var item in group)
                        item.PropertyChanged += Items_PropertyChanged;

                UpdateDrawerIcon();
            }
        }

        void SetListItems()
        {
            // The profile entry is built from the reward, auth and flag services, and it is also
            // the binding context for userGrid in ConfigureUI.
            this.UserMasterDetailItem = new UserMasterDetailItem(RewardService, UserAuthInfo, FeatureFlagService);
            UpdateItems();
        }

        void ConfigureUI()
        {
            this.userGrid.BindingContext = this.UserMasterDetailItem;


            // Shows the version as, for example, "Version 2.1 (345)", built from the device's app
            // version and build number.
            versionLabel.Text = $"Version {DeviceInfo.AppVersion} ({DeviceInfo.BuildNumber})";

            MessagingCenter.Send<MainMasterPage, int>(this, "UpdateHamburgerIcon", 0);
        }

        /// <summary>
        /// Asks listeners to refresh the hamburger icon without recomputing it; the static icon
        /// field keeps its current value.
        /// </summary>
        public void UpdateElements()
        {
            MessagingCenter.Send<MainMasterPage, int>(this, "UpdateHamburgerIcon", 0);
        }

        void UpdateItems()
        {
            // Method will fail sometimes if this isn't run on UI thread
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                // The profile group comes first and its header separator is made transparent; the
                // other groups keep ListviewGroup's default DarkGray.
                var profileGroup = new ListviewGroup() { this.UserMasterDetailItem };
                profileGroup.HeaderSeparatorColor = Color.Transparent;
                
                // if the feature flag landingPageV2 is on, change up the items and visibility
                if (FeatureFlagService.GetFlagStatus(Landedor.ApiClient.Model.FeatureFlags.landingPageV2))
                {
                    // With the flag on, only the rewards container is hidden; devicesButton keeps
                    // whatever visibility it already had.
                    rewardsBtnContainer.IsVisible = false;
                }
                else
                {
                    rewardsBtnContainer.IsVisible = true;
                    devicesButton.IsVisible = true;
                }

                if (FeatureFlagService.GetFlagStatus(Landedor.ApiClient.Model.FeatureFlags.landingPageV2))
                {
                    // Flag on: the middle group has no RewardsItem. Assigning Items subscribes to
                    // the items and refreshes the dot.
                    Items = new List<ListviewGroup>()
                    {
                        profileGroup,
                        new ListviewGroup() { AppsAndDevicesItem, ContactSupportItem, EmptyItem },
                        new ListviewGroup() { SignOutItem }
                    };
                }
                else
                {
                    Items = new List<ListviewGroup>()
                    {
                        profileGroup,
                        new ListviewGroup() { RewardsItem, AppsAndDevicesItem, ContactSupportItem, EmptyItem },
                        new ListviewGroup() { SignOutItem }
                    };
                }

                // The feedback panel is shown only while the app setting still asks for the
                // feedback question; the Yes and No handlers clear that setting.
                RootGridContainer.IsVisible = AppSettings.Instance.ShowAskFeedbackQuestion;

                RootGridContainer.IsVisible = AppSettings.Instance.ShowAskFeedbackQuestion;

                // GetBrandingAsync is started but not awaited, so the menu is built without
                // waiting for branding to load.
                if (string.IsNullOrWhiteSpace(AppSettings.Instance.ProgramName)  && AppSettings.Instance.IsLoggedIn)
                {
                    // ok, this is a bit of a hack... because program name should always be populated after the login and mobileBootstrap...
                    // but this means the bug is happening.
                    AppSettings.Instance.IoCContainer.Resolve<IApiClient>().GetBrandingAsync();
                }
            });
        }

        /// <summary>
        /// Rebuilds the menu only for the "Flags" property; changes to any other property are
        /// ignored.
        /// </summary>
        void FeatureFlagService_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Flags")
            {
                UpdateItems();
            }
        }

        /// <summary>
        /// Each item's NotificationCount change recomputes the total across all groups, so a single
        /// badge can switch the dot on or off.
        /// </summary>
        void Items_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "NotificationCount")
            {
                UpdateDrawerIcon();
            }
        }

        /// <summary>
        /// Adds NotificationCount over every item in every group and stores the result in the
        /// static icon. For example, counts 0, 2 and 0 give 2, which is WithDot; all zeros give
        /// WithoutDot.
        /// </summary>
        void UpdateDrawerIcon()
        {
            int count = 0;

            foreach (var group in Items)
                foreach (var item in group)
                    count += item.NotificationCount;

            // Both branches send the same message, so listeners learn the new state only from the
            // static icon field.
            if (count > 0)
            {
                icon = MenuIconType.WithDot;
                MessagingCenter.Send<MainMasterPage, int>(this, "UpdateHamburgerIcon", 0);
            }
            else
            {
                icon = MenuIconType.WithoutDot;
                MessagingCenter.Send<MainMasterPage, int>(this, "UpdateHamburgerIcon", 0);
            }
        }


        /// <summary>
        /// Public flag that this page neither reads nor writes.
        /// </summary>
        public bool HasAskFeedbackItem { get; set; }

        /// <summary>
        /// Puts the prompt back on the first question: the main label is fully visible and
        /// centered, the second label is transparent, and the thanks panel is hidden and
        /// transparent.
        /// </summary>
        public void ResetAskFeedbackUI()
        {
            AskFeedbackState = AskFeedbackState.FirstQuestionShown;
            AskFeedbackFirstQuestionAnswer = AskFeedbackFirstQuestionAnswer.None;
            MainFeedbackLabel.Text = "Are you enjoying Landedor?";
            MainFeedbackLabel.HorizontalTextAlignment = TextAlignment.Center;
            MainFeedbackLabel.Opacity = 1;
            SecondFeedbackLabel.Opacity = 0;
            ThanksContainer.IsVisible = false;
            ThanksContainer.Opacity = 0;
            MainContentContainer.Opacity = 1;
            RootGridContainer.Opacity = 1;
        }

        async void Handle_Yes_Clicked(object sender, EventArgs e)
        {
            // The state machine runs FirstQuestionShown → SecondQuestionShown → ThanksShown. In
            // any other state a tap does nothing. The state is set before the awaits, so a tap
            // during the fade is handled as a second-question answer.
            if (AskFeedbackState == AskFeedbackState.FirstQuestionShown)
            {
                Logger.TrackEvent("ReviewFeedback", "Question1", "Yes", string.Empty);
                AskFeedbackState = AskFeedbackState.SecondQuestionShown;
                AskFeedbackFirstQuestionAnswer = AskFeedbackFirstQuestionAnswer.Yes;

                // Fades out the first question, waits briefly, then fades in the second, for about
                // 1.6 seconds in total.
                await MainFeedbackLabel.FadeTo(0, 700);
                await Task.Delay(200);
                await SecondFeedbackLabel.FadeTo(1, 700);

                // Logged only after the fade finishes, with the local time as the last value.
                Logger.TrackEvent("ReviewFeedback", "Question2", "Shown", DateTime.Now.ToString());
            }
            else if (AskFeedbackState == AskFeedbackState.SecondQuestionShown)
            {
                Logger.TrackEvent("ReviewFeedback", "Question2", "Yes", string.Empty);
                AskFeedbackState = AskFeedbackState.ThanksShown;
                // Clearing this setting means that the next UpdateItems call keeps
                // RootGridContainer hidden.
                AppSettings.Instance.ShowAskFeedbackQuestion = false;

                var apiClient = AppSettings.Instance.IoCContainer.Resolve<IApiClient>();

                // ok, this is a bit of a hack... because program name should always be populated after the login and mobileBootstrap...
                // but this means the bug is happening.
                if (string.IsNullOrWhiteSpace(AppSettings.Instance.ProgramName))
                {
                    // Awaited here, unlike in UpdateItems, so branding has loaded before the
                    // thanks animation begins.
                    await apiClient.GetBrandingAsync();
                }

                // Fades out the questions, shows the thanks panel, pauses for half a second, then
                // fades out the whole panel, for roughly 3.5 seconds before the review message.
                await MainContentContainer.FadeTo(0, 700);
                await Task.Delay(200);
                ThanksContainer.IsVisible = true;
                await ThanksContainer.FadeTo(1, 700);
                await Task.Delay(500);
                await RootGridContainer.FadeTo(0, 700);
                // The first answer chooses the message: Yes leads to the store review flow and No
                // leads to the bad-review flow. With None set, no message is sent.
                if (AskFeedbackFirstQuestionAnswer == AskFeedbackFirstQuestionAnswer.Yes)
                {
                    MessagingCenter.Send<MainMasterPage>(this, "AllowUserToAddStoreReview");
                }
                else if (AskFeedbackFirstQuestionAnswer == AskFeedbackFirstQuestionAnswer.No)
                {
                    MessagingCenter.Send<MainMasterPage>(this, "AllowUserToSendBadReview");
                }
            }
        }

        /// <summary>
        /// Same state steps as Handle_Yes_Clicked, but a No on the second question only hides the
        /// panel and sends no review message, whatever the first answer was.
        /// </summary>
        async void Handle_No_Clicked(object sender, EventArgs e)
        {
            if (AskFeedbackState == AskFeedbackState.FirstQuestionShown)
            {
                Logger.TrackEvent("ReviewFeedback", "Question1", "No", string.Empty);
                // Set before the fades are awaited, so a tap during the animation counts as an
                // answer to the second question.
                AskFeedbackState = AskFeedbackState.SecondQuestionShown;
                AskFeedbackFirstQuestionAnswer = AskFeedbackFirstQuestionAnswer.No;

                await MainFeedbackLabel.FadeTo(0, 700);
                await Task.Delay(200);
                await SecondFeedbackLabel.FadeTo(1, 700);

                Logger.TrackEvent("ReviewFeedback", "Question2", "Shown", DateTime.Now.ToString());
            }
            else if (AskFeedbackState == AskFeedbackState.SecondQuestionShown)
            {
                Logger.TrackEvent("ReviewFeedback", "Question2", "No", string.Empty);
                AskFeedbackState = AskFeedbackState.ThanksShown;
                AppSettings.Instance.ShowAskFeedbackQuestion = false;
                await MainContentContainer.FadeTo(0, 700);
                await Task.Delay(200);
                ThanksContainer.IsVisible = true;
                await ThanksContainer.FadeTo(1, 700);
                await Task.Delay(500);
                await RootGridContainer.FadeTo(0, 700);
            }
        }

        /// <summary>
        /// Gives keyboard or remote focus a visible highlight. It first clears every highlight,
        /// then colors the container of the focused menu button, or the Yes or No button itself.
        /// </summary>
        void Button_Focused(object sender, EventArgs e)
        {
            // The handler is ignored for any sender that is not a Button.
            if (!(sender is Button))
            {
                return;
            }

            YesButton.BackgroundColor = Color.Transparent;
            NoButton.BackgroundColor = Color.Transparent;
            rewardsBtnContainer.BackgroundColor = Color.Transparent;
            deviceBtnContainer.BackgroundColor = Color.Transparent;
            supportBtnContainer.BackgroundColor = Color.Transparent;
            logoutBtnContainer.BackgroundColor = Color.Transparent;
            if (sender == rewardsButton)
            {
                rewardsBtnContainer.BackgroundColor = Color.Silver;
            }
            else if (sender == contactSupportButton)
            {
                supportBtnContainer.BackgroundColor = Color.Silver;
            }
            else if (sender == devicesButton)
            {
                deviceBtnContainer.BackgroundColor = Color.Silver;
            }
            else if (sender == logoutButton)
            {
                logoutBtnContainer.BackgroundColor = Color.Silver;
            }
            else if (sender == YesButton)
            {
                YesButton.BackgroundColor = Color.Silver;
            }
            else if (sender == NoButton)
            {
                NoButton.BackgroundColor = Color.Silver;
            }
        }

        /// <summary>
        /// Clears every highlight, whichever button lost focus.
        /// </summary>
        void Button_Unfocused(object sender, FocusEventArgs e)
        {
            YesButton.BackgroundColor = Color.Transparent;
            NoButton.BackgroundColor = Color.Transparent;
            rewardsBtnContainer.BackgroundColor = Color.Transparent;
            deviceBtnContainer.BackgroundColor = Color.Transparent;
            supportBtnContainer.BackgroundColor = Color.Transparent;
            logoutBtnContainer.BackgroundColor = Color.Transparent;
        }

        /// <summary>
        /// Resolves a service from the app's Autofac container held by AppSettings.
        /// </summary>
        T GetService<T>()
        {
            return AppSettings.Instance.IoCContainer.Resolve<T>();
        }

        async void MenuButton_Clicked(object sender, EventArgs e)
        {
            // The lock makes the check and the set one step, so two clicks arriving together
            // cannot both start.
            lock (locker)
            {
                if (handlingMenuOptionClick)
                {
                    // Ignore any clicks until the previous one is finished being handled.
                    return;
                }
                handlingMenuOptionClick = true;
            }

            try
            {
                // A sender that matches no button keeps Empty, and Empty is still passed to
                // InvokeMainMenuSelected after the drawer closes.
                MasterDetailItem.Keys key = MasterDetailItem.Keys.Empty;

                if (sender == logoutButton)
                {
                    logoutButton.Unfocus();
                    key = MasterDetailItem.Keys.SignOut;

                    // Sign-out asks for confirmation first; if it is declined, the drawer stays
                    // open and no key is sent.
                    bool confirm = await DisplayAlert(Strings.SignOutYes,
                        Strings.SignOutDescription,
                        Strings.SignOutYes, Strings.SignOutNo);

                    if (confirm)
                    {
                        var apiClient = AppSettings.Instance.IoCContainer.Resolve<IApiClient>();
                        apiClient.LogOut();
                        MainMasterDetail.Instance.IsPresented = false;
                        MainMasterDetail.Instance.InvokeMainMenuSelected(key);
                    }

                    // Returning here still runs the finally block, so the click guard is released
                    // after the dialog closes.
                    return;
                }
                else if (sender == contactSupportButton)
                {
                    contactSupportButton.Unfocus();
                    key = MasterDetailItem.Keys.ContactSupport;
                    // The support event packs app, OS and device details with the user's name,
                    // employer and program into one pipe-separated value, for example
                    // "2.1|17.0|Phone|Model|name|org|program".
                    Logger.TrackEvent(Landedor.ApiClient.Analytics.LogEnums.Category.Navigation.ToString(),
                        key.ToString(),
                        string.Join("|", new[]
                        {
                            DeviceInfo.AppVersion,
                            DeviceInfo.OsVersion,
                            DeviceInfo.DeviceName,
                            DeviceInfo.DeviceModelNumber,
                            UserAuthInfo.UserName,
                            UserAuthInfo.EmployerOrganization,
                            UserAuthInfo.ProgramName
                        }),
                        "");
                }
                else if (sender == devicesButton)
                {
                    devicesButton.Unfocus();
                    key = MasterDetailItem.Keys.AppsAndDevices;
                    Logger.TrackEvent(Landedor.ApiClient.Analytics.LogEnums.Category.Navigation.ToString(), key.ToString());

                }
                else if (sender == rewardsButton)
                {
                    rewardsButton.Unfocus();
                    key = MasterDetailItem.Keys.Rewards;
                    Logger.TrackEvent(Landedor.ApiClient.Analytics.LogEnums.Category.Navigation.ToString(), key.ToString());
                }

                // Closes the drawer before handing the key to the main page, which handles the
                // navigation.
                MainMasterDetail.Instance.IsPresented = false;
                MainMasterDetail.Instance.InvokeMainMenuSelected(key);
            }
            catch (Exception exception)
            {
                // Exceptions are only written to the console; the finally block still releases the
                // click guard.
                Console.WriteLine(exception);
            }
            finally
            {
                handlingMenuOptionClick = false;
            }
        }

        private async void OnImageClick(object sender, EventArgs args)
        {
            try
            {
                if (Plugin.Media.CrossMedia.Current.IsPickPhotoSupported)
                {
                    // A null result means no photo was chosen, and the method returns without
                    // uploading anything.
                    var photo = await Plugin.Media.CrossMedia.Current.PickPhotoAsync();

                    if (photo == null)
                    {
                        return;
                    }

                    var photoStream = photo.GetStream();
                    if (photoStream != null && photoStream.Length > 0)
                    {
                        if (photoStream.Length > ImageSizeLimit)
                        {
                            //Calc by ratio to compress
                            double compressionPercent = ImageSizeLimit / (double)photoStream.Length * 100;
                            //Keep compression at or under 80 %
                            compressionPercent = Math.Min(compressionPercent, 80);

                            // The compressor reads the file at photo.Path, not the open stream,
                            // so the first stream is disposed before it is replaced.
                            photoStream.Dispose();
                            // The percentage is cut to an int before it is passed, so 50.9 becomes
                            // 50.
                            photoStream = await DependencyService.Get<IPhotoCompressor>().CompressImageAsync(photo.Path, (int)compressionPercent);
                        }

                        // Base64 of the original or compressed bytes; this is the whole image as
                        // one string, roughly a third larger than the bytes.
                        string imgString = ConvertToBase64(photoStream);

                        photoStream.Dispose();

                        AvatarUploadModel model = new AvatarUploadModel()
                        {
                            EncodedString = imgString,
                            Size = "Original"
                        };

                        // Uploads as size "Original". Only an OK status with a well-formed
                        // absolute URL changes the displayed avatar and the saved AvatarUrl.
                        var response = await ApiClient.PostUserAvatarAsync(model);

                        //API response conversion to link
                        if (response.StatusCode == System.Net.HttpStatusCode.OK)
                        {
                            // Removes the quote characters around the JSON string body before the
                            // URL is checked.
                            string response_url = response.ResponseContent.Replace("\"", System.String.Empty);

                            if (Uri.IsWellFormedUriString(response_url, UriKind.Absolute))
                            {
                                var uri = new Uri(response_url);
                                //load image
                                AvatarImageCircle.Source = ImageSource.FromUri(uri);

                                //Save responses
                                TellaLor.Core.UserAuthInfo.Instance.AvatarUrl = response_url;
                            }
                        }
                    }
                }
                
            }
            catch (Exception ex)
            {
                // Any failure from picking, compressing or uploading is reported through the
                // logger, and the avatar stays unchanged.
                Logger.Report(ex);
            }
        }

        /// <summary>
        /// A MemoryStream is converted from its whole buffer through ToArray, whatever its
        /// position. Any other stream is copied from its current position into a temporary
        /// MemoryStream first.
        /// </summary>
        string ConvertToBase64(Stream stream)
        {
            if (stream is MemoryStream)
            {
                return Convert.ToBase64String((stream as MemoryStream).ToArray());
            }
            else
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    stream.CopyTo(ms);
                    return Convert.ToBase64String(ms.ToArray());
                }
            }
        }

        /// <summary>
        /// One section of the drawer list: a list of menu items with the color of its header
        /// separator.
        /// </summary>
        public class ListviewGroup : List<MasterDetailItem>
        {
            public Color HeaderSeparatorColor { get; set; } = Color.DarkGray;
        }
    }
}
