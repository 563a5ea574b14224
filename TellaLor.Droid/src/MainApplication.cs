/*
 * Android application object that ties the activity lifecycle to connectivity monitoring and a
 * shared Xamarin.Forms app. OnCreate stores the static instance, registers itself for lifecycle
 * callbacks, starts the cached image renderer and, once IoC bootstrap finishes, injects its own
 * properties. Starting or resuming an activity records it as the current activity and subscribes
 * the connectivity handlers; pausing clears the Forms main page, removes all timers and
 * unsubscribes them. Resumes and connectivity events run CheckConnectivity, which shows the
 * network error container and repeats an alert until a connection returns, then hides it and
 * refreshes the toolbar and drawer.
 */
using System;
using System.Threading.Tasks;

using Autofac;

using Android.App;
using Android.Runtime;
using Android.OS;
using Xamarin.Forms;

using Plugin.CurrentActivity;
using Android.RenderScripts;
using Java.Net;
using System.Security.Policy;
using Xamarin.Forms.Platform.Android;
using Android.Content.Res;
using Android.Util;
using TellaLor.Core;
using IOCRegistration = TellaLor.Core.IOCRegistration;
using Landedor.ApiClient;
using static Android.Widget.GridLayout;
using Android.Graphics;
using Android.Support.V4.Widget;
using Android.Views;
using Android.Text;
using TellaLor.Core.Source.Helpers;
using TellaLor.UI;
using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;
using FFImageLoading.Forms.Platform;
using Landedor.ApiClient.Analytics;
using TellaLor.UI.View;

namespace TellaLor.Droid
{
    [Application]
    public class MainApplication : Android.App.Application, Android.App.Application.IActivityLifecycleCallbacks
    {
        /// <summary>
        /// Shared Forms app, built lazily by GetFormsApp and reused by every caller;
        /// OnActivityPaused clears its main page when it exists.
        /// </summary>
        private static TellaLor.UI.App formsApp;

        /// <summary>
        /// Waits for IoC bootstrap before the first construction, so the App is only created after
        /// the container is ready; later calls return the stored instance at once.
        /// </summary>
        public static async Task<TellaLor.UI.App> GetFormsApp()
        {
            if(formsApp == null)
            {
                await IOCRegistration.BootstrapTask;
                formsApp = new TellaLor.UI.App(TellaLor.UI.App.FormsPages.Home);
            }
            return formsApp;
        }

        /// <summary>
        /// True only when the current activity is neither finishing nor destroyed.
        /// </summary>
        private bool IsActivityValid { get => !CrossCurrentActivity.Current.Activity.IsFinishing && !CrossCurrentActivity.Current.Activity.IsDestroyed; }
        /// <summary>
        /// Filled by InjectProperties in OnCreate after bootstrap; ShowNetworkErrorContainer and
        /// CheckConnectivity report exceptions through it.
        /// </summary>
        public ILoggerManager Logger { get; set; }
        /// <summary>
        /// Guard that lets only one connectivity check run at a time; it is cleared when the check
        /// finishes or throws.
        /// </summary>
        private bool isCurrentlyCheckingConnectivity = false;
        public static MainApplication Instance { get; private set; }
        public MainApplication(System.IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer) { }

        public override void OnCreate()
        {
            base.OnCreate();
            Instance = this;
            RegisterActivityLifecycleCallbacks(this);
            CachedImageRenderer.Init(true);
            // Bootstrap is awaited on a background task so OnCreate returns without blocking, and
            // property injection happens later.
            Task.Run(async () =>
            {
                await IOCRegistration.BootstrapTask;
                AppSettings.Instance.IoCContainer.InjectProperties(this);
            });
        }

        public override void OnTerminate()
        {
            base.OnTerminate();
            UnregisterActivityLifecycleCallbacks(this);
            CleanUpApp();
        }

        /// <summary>
        /// These empty callbacks, along with the destroyed, save-state and stopped ones below,
        /// exist only to satisfy the lifecycle interface.
        /// </summary>
        public void OnActivityCreated(Activity activity, Bundle savedInstanceState)
        {
        }

        public void OnActivityStarted(Activity activity)
        {
            CrossCurrentActivity.Current.Activity = activity;
            // Removing each handler before adding it keeps exactly one subscription, even when
            // start and resume both run; removing a handler that is not subscribed does nothing.
            CrossConnectivity.Current.ConnectivityTypeChanged -= Current_ConnectivityTypeChanged;
            CrossConnectivity.Current.ConnectivityTypeChanged += Current_ConnectivityTypeChanged;
            CrossConnectivity.Current.ConnectivityChanged -= Current_ConnectivityChanged;
            CrossConnectivity.Current.ConnectivityChanged += Current_ConnectivityChanged;
        }

        public void OnActivityPaused(Activity activity)
        {
            // While paused, no connectivity checks run because both handlers are removed here;
            // OnActivityResumed subscribes them again.
            formsApp?.ClearMainPage();
            CleanUpApp();
            CrossConnectivity.Current.ConnectivityTypeChanged -= Current_ConnectivityTypeChanged;
            CrossConnectivity.Current.ConnectivityChanged -= Current_ConnectivityChanged;
        }

        public void OnActivityResumed(Activity activity)
        {
            CrossConnectivity.Current.ConnectivityTypeChanged -= Current_ConnectivityTypeChanged;
            CrossConnectivity.Current.ConnectivityTypeChanged += Current_ConnectivityTypeChanged;
            CrossConnectivity.Current.ConnectivityChanged -= Current_ConnectivityChanged;
            CrossConnectivity.Current.ConnectivityChanged += Current_ConnectivityChanged;
            CrossCurrentActivity.Current.Activity = activity;
            // Portrait is forced on every resume, and the check runs at once so the error screen
            // matches the current network state.
            activity.RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;
            CheckConnectivity();
        }

        /// <summary>
        /// Helper to show or hide the no connection screen
        /// </summary>
        /// <param name="show"></param>
        public void ShowNetworkErrorContainer(bool show)
        {
            var currentActivity = CrossCurrentActivity.Current.Activity;

            // Only MainActivity is handled, since the error container is looked up in its layout;
            // calls made while another activity is current do nothing.
            if(!(currentActivity is MainActivity))return;

            // View changes are posted to the UI thread because this is called from async
            // continuations.
            currentActivity.RunOnUiThread(()=>
            {
                Android.Views.View networkErrorView = currentActivity.FindViewById(Resource.Id.networkErrorContainer);
                if (networkErrorView != null)
                {
                    networkErrorView.Visibility = show ? ViewStates.Visible : ViewStates.Gone;
                }
                try
                {
                    // The last BringToFront call ends on top: when showing, the error view is
                    // raised after views 1 and 2 so it covers them; when hiding, views 1 and 2 are
                    // raised after it.
                    if (show)
                    {
                        var mainMenu = currentActivity.FindViewById(1);
                        mainMenu?.BringToFront();
                        var window = currentActivity.FindViewById(2);
                        window?.BringToFront();
                        if(networkErrorView != null)
                        {
                            networkErrorView.BringToFront();
                        }
                    }
                    else
                    {
                        if (networkErrorView != null)
                        {
                            networkErrorView.BringToFront();
                        }
                        var mainMenu = currentActivity.FindViewById(1);
                        mainMenu?.BringToFront();
                        var window = currentActivity.FindViewById(2);
                        window?.BringToFront();

                    }
                }
                catch(Exception ex)
                {
                    // On failure the hiding order is used, leaving views 1 and 2 above the error
                    // view, and then the exception is reported.
                    if (networkErrorView != null)
                    {
                        networkErrorView.BringToFront();
                    }

                    var mainMenu = currentActivity.FindViewById(1);
                    mainMenu?.BringToFront();
                    var window = currentActivity.FindViewById(2);
                    window?.BringToFront();
                    Logger.Report(ex);
                }
            });
        }

        private void Current_ConnectivityTypeChanged(object sender, ConnectivityTypeChangedEventArgs e)
        {
            CheckConnectivity();
        }

        private void Current_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            CheckConnectivity();
        }

        /// <summary>
        /// Prevents overstacking of calls from many different places when network 
        /// suddenly gets back on or lost.
        /// </summary>
        private async void CheckConnectivity()
        {
            // A call that arrives while a check is running returns at once, so a burst of
            // connectivity events collapses into a single check.
            if (isCurrentlyCheckingConnectivity) return;
            isCurrentlyCheckingConnectivity = true;
            await IOCRegistration.BootstrapTask;

            lock(CrossConnectivity.Current)
            {
                CrossCurrentActivity.Current.Activity.RunOnUiThread(async () =>
                {
                    try
                    {
                        if (!await CrossConnectivity.Current.IsConnectedExtended())
                        {
                            ShowNetworkErrorContainer(true);
                            // Each pass shows the alert, then waits twice the platform long
                            // animation time before checking again; if that value were 500 ms,
                            // each pass would wait 1000 ms.
                            while (!await CrossConnectivity.Current.IsConnectedExtended())
                            {
                                await AppSettings.Instance.IoCContainer.Resolve<IAlertService>().ShowNetworkErrorAlertAsync(true);
                                await Task.Delay(Resources.GetInteger(Android.Resource.Integer.ConfigLongAnimTime) * 2);
                            }
                            ShowNetworkErrorContainer(false);
                        }
                    
                        // The flag is cleared before the final re-check so that new events can
                        // start a fresh check.
                        isCurrentlyCheckingConnectivity = false;
                        
                        // Once connected, the toolbar buttons and drawer state are refreshed.
                        if (await CrossConnectivity.Current.IsConnectedExtended())
                        {
                            MainActivity.Instance?.UpdateToolbarButtonVisibility();
                            MainMasterDetail.UpdateDrawerEnabled();
                        }
                    }
                    catch (Exception ex)
                    {
                        // The flag is also cleared on exception, so later events are not blocked.
                        isCurrentlyCheckingConnectivity = false;
                        Logger.Report(ex, null, LogEnums.Severity.Warning);
                    }
                });
            }
        }

        private void CleanUpApp()
        {
            // Called from both pause and terminate; stops every timer registered with
            // TimedEventsHelper.
            TimedEventsHelper.RemoveAllTimers();
        }

        public void OnActivityDestroyed(Activity activity)
        {
        }

        public void OnActivitySaveInstanceState(Activity activity, Bundle outState)
        {
        }

        public void OnActivityStopped(Activity activity)
        {
        }
    }
}
