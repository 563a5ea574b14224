using System;
using System.Threading.Tasks;
using Android.App;
using Landedor.ApiClient;
using Newtonsoft.Json.Linq;
using Plugin.CurrentActivity;
using Splat;
using TellaLor.Core;

namespace TellaLor.Droid.Implementations
{
    /// <summary>
    /// The app's alerts as Android dialogs over the current screen.
    /// </summary>
    public class DroidAlertService : AlertService
    {
        public DroidAlertService(ILogger log, ILoggerManager loggerManager) : base(log, loggerManager)
        {
        }

        public override void ShowUiAlert(string titleText, string descText, string okayText, Action actionOnAccept, string cancelText, Action actionOnCancel = null)
        {
            base.ShowUiAlert(titleText, descText, okayText, actionOnAccept, cancelText, actionOnCancel);
            Ask(titleText, descText, okayText, cancelText).ContinueWith(answer =>
            {
                ReleaseAlert();
                (answer.Result ? actionOnAccept : actionOnCancel)?.Invoke();
            });
        }

        /// <summary>
        /// True when the user chooses to retry.
        /// </summary>
        public override Task<bool> ShowNetworkErrorAlertAsync(bool retry = true, string message = null)
        {
            var context = CrossCurrentActivity.Current.Activity;
            return Ask(context.GetString(Resource.String.network_error_title), message ?? context.GetString(Resource.String.network_error_message),
                context.GetString(retry ? Resource.String.retry : Android.Resource.String.Ok), retry ? context.GetString(Resource.String.cancel) : null);
        }

        public override Task<bool> ShowMaintenanceModeNetworkErrorAlertAsync(bool retry, string message, string errorImageResourcePath = null, JObject extraData = null)
        {
            var context = CrossCurrentActivity.Current.Activity;
            return Ask(context.GetString(Resource.String.maintenance_title), extraData?.Value<string>("Message") ?? context.GetString(Resource.String.maintenance_message),
                context.GetString(retry ? Resource.String.retry : Android.Resource.String.Ok), retry ? context.GetString(Resource.String.cancel) : null);
        }

        Task<bool> Ask(string title, string message, string okayText, string cancelText)
        {
            var answer = new TaskCompletionSource<bool>();
            var activity = CrossCurrentActivity.Current.Activity;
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
                builder.Show();
            });
            return answer.Task;
        }
    }
}
