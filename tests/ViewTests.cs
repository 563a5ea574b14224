/*
 * Exercises standalone views by building each one on the UI thread through Ui, driving it with Tap
 * or property sets, then waiting with AppContainer.Pump for the asynchronous result. Every test
 * first awaits AppContainer.MainScreen so an activity and a signed-in user exist before any view
 * is made. Shared singletons such as AppSettings.Instance, UserAuthInfo.Instance, Phone.Printed
 * and the AppCenter log outlive a single test. Tests therefore record a count first and inspect
 * only the entries added after it.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.Host;
using Landedor.ApiClient;
using TellaLor.Core;
using TellaLor.Droid;
using TellaLor.UI;
using TellaLor.UI.View;
using Xamarin.Forms;
using Xunit;

namespace TellaLor.Tests
{
    /// <summary>
    /// The views no screen shows yet, each made on the UI thread as its own code makes its parts.
    /// </summary>
    public class ViewTests
    {
        /// <summary>
        /// Queues the factory on the main thread and pumps until its TaskCompletionSource
        /// completes. A throwing factory faults the task, and GetResult rethrows that original
        /// exception on the test thread rather than wrapping it in an AggregateException.
        /// </summary>
        static T Ui<T>(Func<T> make)
        {
            var made = new TaskCompletionSource<T>();
            Device.BeginInvokeOnMainThread(() =>
            {
                try { made.SetResult(make()); } catch (Exception e) { made.SetException(e); }
            });
            AppContainer.Pump(() => made.Task.IsCompleted);
            return made.Task.GetAwaiter().GetResult();
        }

        /// <summary>
        /// Wraps the action in a Func returning 0, so actions complete, pump and rethrow exactly as
        /// factories do.
        /// </summary>
        static void Ui(Action act) => Ui(() => { act(); return 0; });

        /// <summary>
        /// Raises Clicked through IButtonController on the UI thread, as a real press would.
        /// </summary>
        static void Tap(Button button) => Ui(() => ((IButtonController)button).SendClicked());

        /// <summary>
        /// Fires only the first TapGestureRecognizer; First throws if the view has none attached.
        /// </summary>
        static void Tap(Xamarin.Forms.View view) => Ui(() => view.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(view));

        [Fact]
        public async Task TheCarouselShowsACardAndADotPerFeaturedActivityAndItsButtonOpensTheActivity()
        {
            await AppContainer.MainScreen();
            var view = Ui(() => new FeaturedActivitiesView(AppContainer.Resolve<IApiClient>(), AppContainer.Resolve<ILoggerManager>()));
            var model = view.FeaturedActivitiesCarouselViewModel;
            var carousel = view.FindByName<CarouselViewWithScrolledEvents>("FeaturedActivitiesCarousel");
            var dots = ((StackLayout)view.FindByName<PositionIndicatorView>("PositionIndicator").Content).Children;
            // Both counts must reach 2 before the user switch, so the replacement below is
            // measured against a list that had fully loaded.
            AppContainer.Pump(() => model.Count == 2 && dots.Count == 2);
            await AppContainer.MainScreen("globex", "bob", "Bob#2024"); // the next user's list replaces the shown one
            // Waiting for the second item to be joined confirms the new user's data has arrived.
            AppContainer.Pump(() => model.Items[1].Joined);
            Assert.Same(model.Items, carousel.ItemsSource);

            // Each card comes from asking the carousel's template selector for that item's
            // template and then unwrapping the CardViewContainer. Its children are read by
            // position: image, title, description, button.
            var cards = Ui(() => model.Items.Select(item => (FeaturedActivityCard)((CardViewContainer)((DataTemplateSelector)carousel.ItemTemplate)
                .SelectTemplate(item, carousel).CreateContent()).Content).ToList());
            var parts = cards.Select(card => ((StackLayout)card.Content).Children).ToList();
            Assert.Equal(new[] { "Hydration month|Join the water challenge.|VIEW", "Find your calm|Try mindful minutes.|TRACK" },
                parts.Select(p => $"{((Label)p[1]).Text}|{((Label)p[2]).Text}|{((Button)p[3]).Text}"));
            Assert.Equal(TestServer.BaseUrl + "images/featured/mind.png", ((UriImageSource)((Image)parts[1][0]).Source).Uri.AbsoluteUri);

            // True only when dot i alone is active; marked(1) expects the sequence false, true.
            Func<int, bool> marked = i => dots.Cast<IndicatorDotView>().Select(d => d.Active).SequenceEqual(new[] { i == 0, i == 1 });
            Assert.True(marked(0));
            // Checks both directions: moving the carousel updates the dots and ActiveIndex, and
            // tapping a dot moves the carousel.
            Ui(() => carousel.Position = 1);
            AppContainer.Pump(() => marked(1) && model.ActiveIndex == 1);
            Tap(dots[0]);
            AppContainer.Pump(() => marked(0) && carousel.Position == 0);

            // Each tuple gives the card index, the activity id the button should open, and the
            // button name expected in the log; card 1's track button should open cid 103.
            foreach (var (card, id, button) in new[] { (1, 103, "FeaturedActivityTrackButton"), (0, 102, "FeaturedActivityViewButton") })
            {
                var logged = Microsoft.AppCenter.AppCenter.Log.Count;
                Tap((Button)parts[card][3]);
                // The null-conditional call with == true keeps polling while the intent lacks the
                // URL extra, instead of throwing.
                AppContainer.Pump(() => Phone.CurrentActivity is MainActivity main && main.Intent.GetStringExtra(WebViewControl.Extras.Url)?.EndsWith("/cid=" + id) == true);
                Assert.Contains(Microsoft.AppCenter.AppCenter.Log.Skip(logged), line => line.Contains(button) && line.Contains(id.ToString()));
            }
        }

        [Fact]
        public async Task ThePromptPassesTheAnswerTheBigThanksHidesItselfAndDebugShowsItsText()
        {
            await AppContainer.MainScreen();
            var prompt = Ui(() => new AskForFeedbackView());
            var answers = new System.Collections.Generic.List<bool>();
            // Yes should append true and No should append false, in tap order.
            prompt.Delegate = answers.Add;
            Assert.Equal("Was this useful?", prompt.FindByName<Label>("WasThisUsefulLabel").Text);
            Tap(prompt.FindByName<Button>("YesFeedbackButton"));
            Tap(prompt.FindByName<Button>("NoFeedbackButton"));
            Assert.Equal(new[] { true, false }, answers);

            Assert.Equal("you found the debug page", ((Label)((StackLayout)Ui(() => new TellaLor.UI.View.Debug()).Content).Children[0]).Text);

            var big = Ui(() => new ThanksForFeedbackBigView());
            Assert.False(big.IsVisible);
            bool? hiddenOnUiThread = null;
            // Records whether the hide ran off-thread-free (IsInvokeRequired false) only when
            // IsVisible turns false; any other property change keeps the previous value.
            big.PropertyChanged += (s, e) => hiddenOnUiThread = e.PropertyName == "IsVisible" && !big.IsVisible ? !Device.IsInvokeRequired : hiddenOnUiThread;
            var clock = System.Diagnostics.Stopwatch.StartNew();
            var play = Ui(() => big.Play());
            // Play makes the view visible at once, before its returned task finishes.
            Assert.True(big.IsVisible);
            AppContainer.Pump(() => hiddenOnUiThread != null);
            Assert.True(play.IsCompleted);
            Assert.True(hiddenOnUiThread);
            // The hide must come at least about 1450 ms after Play began, bounding how briefly the
            // thanks may stay shown.
            Assert.InRange(clock.ElapsedMilliseconds, 1450, 15000);
        }

        [Fact]
        public async Task TheFadeViewHidesOnFalseAndShowsOnTrueAndAFailedFreezeEnds()
        {
            await AppContainer.MainScreen();
            var fade = Ui(() => new FadeInOutContentView());
            Ui(() => fade.SetValue(FadeInOutContentView.IsVisibleAnimatedProperty, false));
            // False should animate opacity to 0 and then hide the view; true restores both below.
            AppContainer.Pump(() => fade.Opacity == 0 && !fade.IsVisible);
            Ui(() => fade.SetValue(FadeInOutContentView.IsVisibleAnimatedProperty, true));
            AppContainer.Pump(() => fade.Opacity == 1 && fade.IsVisible);

            var freeze = new FreezeScreenEffect();
            var states = new System.Collections.Generic.List<FreezeScreenEffect.FreezeScreenEffectEventArgs.States>();
            freeze.StateChanged += (s, e) => states.Add(e.State);
            // A faulted task passed to FreezeUntil surfaces its own exception type, yet StopFreeze
            // must still follow StartFreeze.
            await Assert.ThrowsAsync<System.Net.Http.HttpRequestException>(() => freeze.FreezeUntil(Task.FromException(new System.Net.Http.HttpRequestException())));
            Assert.Equal(new[] { FreezeScreenEffect.FreezeScreenEffectEventArgs.States.StartFreeze, FreezeScreenEffect.FreezeScreenEffectEventArgs.States.StopFreeze }, states);
        }

        [Fact]
        public async Task TheDrawerCellsShowTheirItemsAndTheUserCellUploadsTheChosenPhoto()
        {
            await AppContainer.MainScreen();
            var menu = new MasterDetailItem { Key = MasterDetailItem.Keys.Rewards, DisplayName = "REWARDS", IconSource = "rewardsicon.png" };
            // The row's children are read by position: icon, name, notification badge.
            var row = ((StackLayout)Ui(() => new SmallMasterCell { BindingContext = menu }).View).Children;
            Assert.Equal("rewardsicon.png", ((FileImageSource)((Image)row[0]).Source).File);
            Assert.Equal("REWARDS", ((Label)row[1]).Text);
            Assert.False(row[2].IsVisible);
            menu.NotificationCount = 3;
            // Checked with no pumping, so the badge must update as soon as NotificationCount
            // changes.
            Assert.True(row[2].IsVisible && ((Label)row[2]).Text == "3");

            var cell = Ui(() => new UserMasterCell { BindingContext = new UserMasterDetailItem(AppContainer.Resolve<IRewardService>(), AppContainer.Resolve<TellaLor.Core.IUserAuthInfo>(), AppContainer.Resolve<IFeatureFlagService>()) });
            var labels = ((StackLayout)((StackLayout)cell.View).Children[1]).Children.Cast<Label>().ToList();
            // Labels fill in asynchronously: user name, a level text, then a third label that only
            // needs a value.
            AppContainer.Pump(() => labels[0].Text == "alice" && labels[1].Text?.StartsWith("Level ") == true && labels[2].Text != null);

            var photo = System.IO.Path.GetTempFileName();
            // A random Guid follows the fixed header so the uploaded bytes are unique to this run.
            var bytes = new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }.Concat(Guid.NewGuid().ToByteArray()).ToArray();
            System.IO.File.WriteAllBytes(photo, bytes);
            // The media picker then returns this file as the chosen photo.
            Plugin.Media.CrossMedia.NextPhotoPath = photo;
            var avatar = cell.FindByName<ImageCircle>("AvatarImageCircle");
            Tap(avatar);
            // Polls the server until the avatar URL serves exactly the written bytes; .Result
            // blocks on each poll.
            AppContainer.Pump(() => TestServer.Http().GetByteArrayAsync(UserAuthInfo.Instance.AvatarUrl).Result.SequenceEqual(bytes));
            AppContainer.Pump(() => avatar.Source is UriImageSource source && source.Uri.AbsoluteUri == UserAuthInfo.Instance.AvatarUrl);
        }

        [Fact]
        public async Task TheLoadingOverlayShowsAgainAfterItHid()
        {
            await AppContainer.MainScreen();
            var grid = Ui(() => new Grid { Children = { new Label() } });
            var overlay = Ui(() => new LoadingOverlay(Phone.CurrentActivity, grid));
            Ui(() => overlay.Show("Loading"));
            Ui(() => overlay.Hide());
            // Hide detaches the overlay asynchronously; Settle lets pending work finish before the
            // overlay is shown again.
            AppContainer.Pump(() => overlay.Parent == null);
            AppContainer.Settle();
            Ui(() => overlay.Show("Again"));
            var label = (Android.Widget.TextView)overlay.GetChildAt(0);
            Assert.Equal("Again", label.Text);
            Assert.Equal(Android.Views.ViewStates.Visible, label.Visibility);
            // The original label plus the re-added overlay make two children.
            Assert.Equal(2, grid.Children.Count);
        }

        /// <summary>
        /// Yes then Yes should open the market link, No then Yes a share intent, and Yes then No
        /// nothing.
        /// </summary>
        [Theory]
        [InlineData("YesButton", "YesButton", "market://details?id=com.landedor.tellalor")]
        [InlineData("NoButton", "YesButton", "android.intent.action.SEND")]
        [InlineData("YesButton", "NoButton", null)]
        public async Task TheFeedbackCellAsksTwiceThenThanksAndItsAnswerReachesMainActivity(string first, string second, string opened)
        {
            await AppContainer.MainScreen();
            // Set true first so clearing it after the second answer is observable.
            AppSettings.Instance.ShowAskFeedbackQuestion = true;
            var item = new AskFeedbackMasterDetailItem();
            var cell = Ui(() => new AskFeedbackMasterCell { BindingContext = item });
            Ui(item.ResetUI);
            Assert.Equal("Are you enjoying Landedor?", cell.FindByName<Label>("MainFeedbackLabel").Text);
            var printed = Phone.Printed.Count;

            Tap(cell.FindByName<Button>(first));
            // The first answer fades the second question in to full opacity.
            AppContainer.Pump(() => cell.FindByName<Label>("SecondFeedbackLabel").Opacity == 1);
            Tap(cell.FindByName<Button>(second));
            AppContainer.Pump(() => cell.FindByName<Grid>("RootGridContainer").Opacity == 0);
            Assert.False(AppSettings.Instance.ShowAskFeedbackQuestion);
            var thanks = cell.FindByName<Grid>("ThanksContainer");
            Assert.True(thanks.IsVisible);
            if (opened == null)
            {
                // With nothing expected, waits a fixed 1000 ms so a late intent would still be
                // printed before the check.
                AppContainer.Settle(1000);
                Assert.DoesNotContain(Phone.Printed.Skip(printed), line => line.StartsWith("device: intent"));
            }
            else
            {
                AppContainer.Pump(() => Phone.Printed.Skip(printed).Any(line => line.Contains(opened)));
            }
        }
    }
}
