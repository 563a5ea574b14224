/*
 * Shows the alert service's dialogs over the current activity. Every dialog goes through Ask,
 * which builds a non-cancelable AlertDialog on the UI thread. Ask returns a task that completes
 * true for the positive button and false for the negative one. ShowUiAlert turns that answer into
 * the caller's accept or cancel action. The network error alert also puts an error page fragment
 * over the screen. While offline, a returning connection completes the alert as a retry. The
 * maintenance alert takes its text from the extra data when it has one.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Support.V7.App;
using Landedor.ApiClient;
using Newtonsoft.Json.Linq;
using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;
using Plugin.CurrentActivity;
using Splat;
using TellaLor.Core;

namespace TellaLor.Droid.Implementations
{
    /// <summary>
    /// The app's alerts as Android dialogs over the current screen; network errors also open the
    /// error page.
    /// </summary>
    public class DroidAlertService : AlertService
    {
        public DroidAlertService(ILogger log, ILoggerManager loggerManager) : base(log, loggerManager)
        {
        }

        public override void ShowUiAlert(string titleText, string descText, string okayText, Action actionOnAccept, string cancelText, Action actionOnCancel = null)
        {
            // The base call comes before the dialog; ReleaseAlert runs only once the user answers,
            // and before the chosen action.
            base.ShowUiAlert(titleText, descText, okayText, actionOnAccept, cancelText, actionOnCancel);
            Ask(titleText, descText, okayText, cancelText).ContinueWith(answer =>
            {
                // With no cancel action, a cancel only releases the alert.
                ReleaseAlert();
                (answer.Result ? actionOnAccept : actionOnCancel)?.Invoke();
            });
        }

        /// <summary>
        /// True when the user chooses to retry. The error page shows too: the no-connection page while
        /// offline (coming back online answers retry), else the message.
        /// </summary>
        public override Task<bool> ShowNetworkErrorAlertAsync(bool retry = true, string message = null)
        {
            var context = CrossCurrentActivity.Current.Activity;
            // Read once at call time; it decides both the page shown and whether reconnecting
            // answers the dialog.
            bool offline = !CrossConnectivity.Current.IsConnected;
            // Offline shows the no-connection page, which gets a null message; online pages show
            // the given message.
            ShowErrorPage(offline ? null : message);
            // A given message is translated, and a null one uses the stock text. Without retry
            // there is a single OK button, because a null cancel text adds no negative button.
            return Ask(context.GetString(Resource.String.network_error_title), message == null ? context.GetString(Resource.String.network_error_message) : StringTranslator.Translate(message),
                context.GetString(retry ? Resource.String.retry : Android.Resource.String.Ok), retry ? context.GetString(Resource.String.cancel) : null, offline);
        }

        public override Task<bool> ShowMaintenanceModeNetworkErrorAlertAsync(bool retry, string message, string errorImageResourcePath = null, JObject extraData = null)
        {
            var context = CrossCurrentActivity.Current.Activity;
            // The "Message" value from the extra data wins over the stock text. No error page is
            // shown, and nothing waits for connectivity.
            return Ask(context.GetString(Resource.String.maintenance_title), extraData?.Value<string>("Message") ?? context.GetString(Resource.String.maintenance_message),
                context.GetString(retry ? Resource.String.retry : Android.Resource.String.Ok), retry ? context.GetString(Resource.String.cancel) : null);
        }

        Task<bool> Ask(string title, string message, string okayText, string cancelText, bool untilOnline = false)
        {
            // TrySetResult makes the first answer win: a button press and a reconnect may both
            // fire, and the later one is ignored.
            var answer = new TaskCompletionSource<bool>();
            var activity = CrossCurrentActivity.Current.Activity;
            // The dialog is built on the UI thread while the caller gets the task back at once.
            activity.RunOnUiThread(() =>
            {
                var builder = new AlertDialog.Builder(activity)
                    .SetTitle(title)
                    .SetMessage(message)
                    .SetCancelable(false)
                    .SetPositiveButton(okayText, (sender, e) => answer.TrySetResult(true));
                if (cancelText != null)
                {
                    builder.SetNegativeButton(cancelText, (sender, e) => answer.TrySetResult(false));
                }
                var dialog = builder.Show();
                if (untilOnline)
                {
                    // Coming back online answers the no-connection alert with a retry.
                    EventHandler<ConnectivityChangedEventArgs> online = (sender, e) => activity.RunOnUiThread(() =>
                    {
                        // Dismisses only when this reconnect supplied the answer; a button press
                        // has already closed the dialog.
                        if (e.IsConnected && answer.TrySetResult(true))
                        {
                            dialog.Dismiss();
                        }
                    });
                    CrossConnectivity.Current.ConnectivityChanged += online;
                    // Unsubscribes once answered, whichever way, so the handler does not outlive
                    // the dialog.
                    answer.Task.ContinueWith(t => CrossConnectivity.Current.ConnectivityChanged -= online);
                }
            });
            return answer.Task;
        }

        /// <summary>
        /// The error page over the current screen (in the main screen's error container), unless
        /// one is open.
        /// </summary>
        void ShowErrorPage(string message)
        {
            // A non-AppCompat activity gets no error page.
            var activity = CrossCurrentActivity.Current.Activity as AppCompatActivity;
            activity?.RunOnUiThread(() =>
            {
                // Adds a page only while the back stack is empty, so repeated errors do not stack
                // pages.
                if (activity.SupportFragmentManager.BackStackEntryCount == 0)
                {
                    MainApplication.Instance.ShowNetworkErrorContainer(true);
                    // Falls back to the activity's content root when the layout has no
                    // networkErrorContainer.
                    var container = activity.FindViewById(Resource.Id.networkErrorContainer) ?? activity.FindViewById(Android.Resource.Id.Content);
                    // Being on the back stack lets Back remove the page and brings the count back
                    // to zero.
                    activity.SupportFragmentManager.BeginTransaction().Add(container.Id, new NetworkErrorFragment(message)).AddToBackStack(null).Commit();
                }
            });
        }
    }
}
