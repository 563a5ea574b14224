/*
 * Shows the splash layout until two things are both true: a minimum display time has passed and
 * background start-up has finished. OnStart runs start-up on a thread-pool thread, which builds
 * the IoC container if needed, waits for bootstrap, prepares caches, picks the next activity, sets
 * the API user agent and refreshes the web-view login cookie. The timer and the start-up work each
 * call StartTransitionToDestination when they finish. Only the second caller passes its gate, and
 * that call plays the exit animations. When the logo animation ends, the chosen activity starts
 * and this one finishes.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V7.App;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using Autofac;
using TellaLor.Core;
using Landedor.ApiClient;
using TellaLor.Droid.Activities;
using TellaLor.Droid.Helpers;
using System;
using System.Threading;
using Timer = System.Timers.Timer;

namespace TellaLor.Droid
{
    [Activity(Theme = "@style/landedor.splash", MainLauncher = true, NoHistory = true, ResizeableActivity = false)]
    public class SplashActivity : AppCompatActivity, Animation.IAnimationListener
    {
        ImageView logo;
        ProgressBar progress;
        Intent destinationIntent;
        Timer timer;

        bool minimumTimeReached;
        bool doneLoadingApp;
        /// <summary>
        /// Stored as an int so Interlocked.Exchange can claim it atomically. It goes from 0 to 1
        /// once, on the first call that finds the splash complete.
        /// </summary>
        int transitionStarted;

        /// <summary>
        /// Neither flag is ever cleared. If loading finishes at 300 ms and the timer fires later,
        /// only the timer's call sees true.
        /// </summary>
        bool splashScreenIsComplete => minimumTimeReached && doneLoadingApp;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // When the app is opened again while its task already exists, this instance finishes
            // and the existing task stays in front.
            if (!IsTaskRoot)
            {
                Finish();
            }

            SetContentView(Resource.Layout.splash_screen);

            logo = FindViewById<ImageView>(Resource.Id.logo);
            progress = FindViewById<ProgressBar>(Resource.Id.progress);

            SetupTimer();
        }

        private void SetupTimer()
        {
            // System.Timers.Timer raises Elapsed on a thread-pool thread, not the UI thread.
            timer = new Timer(Core.Constants.OverlayWaitTimeInMilliseconds);

            timer.Elapsed += Timer_Elapsed;
            timer.Start();
        }

        private void SetupUserAgent()
        {
            try
            {
                IDeviceInfo deviceInfo = AppSettings.Instance.IoCContainer.Resolve<IDeviceInfo>();
                // The agent is the prefix, then the app version, a hyphen and the build number.
                // For example, version 2.1 with build 40 gives the prefix followed by "2.1-40". A
                // failure is only logged, and UserAgent keeps its previous value.
                ApiConfig.UserAgent = $"{Core.Constants.AndroidAppUserAgentPrefix}{deviceInfo.AppVersion}-{deviceInfo.BuildNumber}";
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex);
            }
        }

        void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            timer.Stop();
            minimumTimeReached = true;
            StartTransitionToDestination();
        }

        protected override void OnStart()
        {
            base.OnStart();

            // Runs off the UI thread so waiting on bootstrap and the cookie refresh never blocks
            // drawing. The steps run in order, because each later one resolves services from the
            // container.
            ThreadPool.QueueUserWorkItem(async _ =>
            {
                if (AppSettings.Instance?.IoCContainer == null)
                {
                    KickOffIOC();
                }

                await Core.IOCRegistration.BootstrapTask;

                KickOffLocalStorage();
                SelectStartDestination();
                SetupUserAgent();

                await AppSettings.Instance.IoCContainer.Resolve<ICSLoginCookieHandler>().RefreshWebviewLoginCookie();

                doneLoadingApp = true;
                RunOnUiThread(StartTransitionToDestination);
            });
        }

        private void KickOffIOC()
        {
            Helpers.IOCRegistration.Run();
        }

        private void KickOffLocalStorage()
        {
            // look for previous settings - keep these values throughout the app lifecycle
            CacheUtilities.InitializeCaches(FilesDir.AbsolutePath);
            IDeviceInfo deviceInfo = AppSettings.Instance.IoCContainer.Resolve<IDeviceInfo>();
            // An empty stored version or a different one clears every cache and records the
            // current version, so cached data from another app version is dropped on the first
            // launch after an update.
            if (string.IsNullOrWhiteSpace(AppSettings.Instance.CurrentVersion) || !AppSettings.Instance.CurrentVersion.Equals(deviceInfo.AppVersion))
            {
                CacheUtilities.ClearCache();
                AppSettings.Instance.CurrentVersion = deviceInfo.AppVersion;
            }
        }

        private void SelectStartDestination()
        {
            // A logged-out user with no saved organization goes to EmployerSelect. Any other user
            // goes to MainActivity without a launch animation.
            if (!AppSettings.Instance.IsLoggedIn)
            {
                LogIn();
            }
            else
            {
                string url = AppSettings.Instance.EmployerBaseUrl;
                AppSettings.Instance.AddHostsToWhitelist(url);
                destinationIntent = new Intent(this, typeof(MainActivity));
                destinationIntent.AddFlags(ActivityFlags.NoAnimation);
            }
        }

        private void LogIn()
        {
            if (string.IsNullOrWhiteSpace(AppSettings.Instance.EmployerOrganization))
            {
                destinationIntent = new Intent(this, typeof(EmployerSelect));
            }
            else
            {
                destinationIntent = new Intent(this, typeof(MainActivity));
                destinationIntent.AddFlags(ActivityFlags.NoAnimation);
            }
        }

        public void OnAnimationEnd(Animation animation)
        {
            GoToDestination();
            // Navigation is only posted to the UI thread here, so hiding the views keeps them from
            // showing again after the animation ends.
            logo.Visibility = progress.Visibility = ViewStates.Gone;
        }

        public void OnAnimationRepeat(Animation animation)
        {
        }

        public void OnAnimationStart(Animation animation)
        {
        }

        private void StartTransitionToDestination()
        {
            // This call can come from the timer thread or the UI thread. Exchange returns 1 to
            // every caller after the first, so the animations start at most once.
            if (!splashScreenIsComplete || Interlocked.Exchange(ref transitionStarted, 1) == 1)
            {
                return;
            }

            var logoAnimation = AnimationUtils.LoadAnimation(this, Resource.Animation.anim_slide_out_down);

            var progressAnimation = AnimationUtils.LoadAnimation(this, Resource.Animation.abc_fade_out);

            // The logo animation alone drives navigation, so the progress fade never triggers it.
            logoAnimation.SetAnimationListener(this);

            RunOnUiThread(() =>
            {
                progress.StartAnimation(progressAnimation);
                logo.StartAnimation(logoAnimation);
            });
        }

        private void GoToDestination()
        {
            RunOnUiThread(() =>
            {
                StartActivity(destinationIntent);
                Finish();

                // Called right after Finish so that neither the leaving nor the entering activity
                // animates.
                OverridePendingTransition(0, 0);
            });
        }
    }
}
