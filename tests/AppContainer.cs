using System;
using System.Linq;
using System.Threading;
using Android.Host;
using Autofac;
using TellaLor.Core;
using Xunit;

namespace TellaLor.Tests
{
    /// <summary>
    /// The app started once on the Android stand-in as Android starts it (MainApplication, then
    /// the launcher activity), which builds the app's container.
    /// </summary>
    public static class AppContainer
    {
        static readonly Lazy<ILifetimeScope> built = new Lazy<ILifetimeScope>(() =>
        {
            TestServer.Start();
            var context = SynchronizationContext.Current;
            Phone.Boot(typeof(TellaLor.Droid.MainApplication).Assembly);
            SynchronizationContext.SetSynchronizationContext(context);
            Pump(() => IOCRegistration.BootstrapTask.IsCompleted && AppSettings.Instance.IoCContainer != null && !(Phone.CurrentActivity is TellaLor.Droid.SplashActivity));
            FirstScreen = Phone.CurrentActivity.GetType();
            return AppSettings.Instance.IoCContainer;
        });

        public static ILifetimeScope Container => built.Value;

        /// <summary>
        /// The screen the launcher led to when the app first started, for a new user.
        /// </summary>
        public static Type FirstScreen { get; private set; }

        public static T Resolve<T>() => Container.Resolve<T>();

        /// <summary>
        /// Signs in and starts the app again, which then opens on the main screen.
        /// </summary>
        public static async System.Threading.Tasks.Task MainScreen(string code = "acme", string user = "alice", string password = "Alice#2024")
        {
            Quit();
            await CoreJobTests.SignIn(code, user, password);
            Phone.Application.StartActivity(new Android.Content.Intent(Phone.Application, typeof(TellaLor.Droid.SplashActivity)));
            Pump(() => Phone.CurrentActivity is TellaLor.Droid.MainActivity && TellaLor.UI.View.MainMasterDetail.Instance?.Master is TellaLor.UI.View.MainMasterPage);
        }

        /// <summary>
        /// Opens the main screen and returns its web view once it shows Home. A signed-in start
        /// loads Home a second time after the login cookie refresh; the quiet second lets that
        /// load pass before a test taps anything.
        /// </summary>
        public static async System.Threading.Tasks.Task<Android.Webkit.WebView> Home()
        {
            await MainScreen();
            var web = Phone.Find<Android.Webkit.WebView>();
            Pump(() => web.Title == "Home");
            Settle(1000);
            return web;
        }

        /// <summary>
        /// Closes every screen of the app, as the user does before the app starts again.
        /// </summary>
        public static void Quit()
        {
            Resolve<IDeviceInfo>();
            foreach (var activity in Phone.Activities)
            {
                activity.Finish();
            }
            Pump(() => Phone.Activities.Count == 0);
            Settle(1000);
        }

        /// <summary>
        /// Runs the phone's UI thread until no work has come for a while.
        /// </summary>
        public static void Settle(int quietMillis = 300)
        {
            Pump(() => { Phone.Pump(quietMillis); return true; });
        }

        /// <summary>
        /// Runs the phone's UI thread until the condition holds, keeping the test's own
        /// synchronization context.
        /// </summary>
        public static void Pump(Func<bool> until, int timeoutMillis = 15000)
        {
            var context = SynchronizationContext.Current;
            try
            {
                Assert.True(Phone.PumpUntil(until, timeoutMillis), string.Join(",", Phone.Activities.Select(a => a.GetType().Name + (a.IsFinishing ? "(finishing)" : ""))) + " | " + string.Join("\n", Phone.Printed.TakeLast(8)));
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(context);
            }
        }
    }
}
