using System;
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
            Pump(() => IOCRegistration.BootstrapTask.IsCompleted && CybeTor.Instance.IoCContainer != null && !(Phone.CurrentActivity is TellaLor.Droid.SplashActivity));
            FirstScreen = Phone.CurrentActivity.GetType();
            return CybeTor.Instance.IoCContainer;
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
            await CoreJobTests.SignIn(code, user, password);
            foreach (var activity in Phone.Activities)
            {
                activity.Finish();
            }
            Phone.Application.StartActivity(new Android.Content.Intent(Phone.Application, typeof(TellaLor.Droid.SplashActivity)));
            Pump(() => Phone.CurrentActivity is TellaLor.Droid.MainActivity && TellaLor.UI.View.MainMasterDetail.Instance?.Master is TellaLor.UI.View.MainMasterPage);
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
                Assert.True(Phone.PumpUntil(until, timeoutMillis));
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(context);
            }
        }
    }
}
