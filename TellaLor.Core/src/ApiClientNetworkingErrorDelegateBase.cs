/*
 * Handles an API client's networking-error event by resolving the alert service from the IoC
 * container and showing one alert. A maintenance-mode status shows the maintenance alert with any
 * Data object from the response body. Any other API error shows a network-error alert with the
 * event's retry flag and message, and any other error shows a retry alert. On every path the
 * finally block completes the event's TaskCompletionSource with true unless the alert was
 * dismissed by close.
 */
using System;
using System.Threading.Tasks;
using Landedor.ApiClient;
using Landedor.ApiClient.Model;
using Splat;
using Newtonsoft.Json.Linq;
using Autofac;

namespace TellaLor.Core
{
    public abstract class ApiClientNetworkingErrorDelegateBase : IApiClientNetworkingErrorDelegate
    {
        public async virtual void ApiClient_NetworkingError(object sender, NetworkingErrorEventArgs e)
        {
            // This stays false if resolving or showing an alert throws, so the finally block then
            // reports true.
            bool dismissedByClose = false;
            try
            {
                var alertService = AppSettings.Instance.IoCContainer.Resolve<IAlertService>();

                // maintenance mode errors
                if (e is ApiNetworkingErrorEventArgs apiNetworkingErrorEventArgs)
                {
                    if (apiNetworkingErrorEventArgs.Exception is ApiHttpRequestException apiHttpException && apiHttpException.ApiStatusCode == ApiStatusCode.MaintenanceMode)
                    {
                        JObject data = null;

                        try
                        {
                            if (!string.IsNullOrWhiteSpace(apiHttpException.Content))
                            {
                                // The body may arrive wrapped in quotes, which are trimmed before
                                // parsing. A parse failure is only written to the console, and the
                                // alert still shows without extra data.
                                var root = JObject.Parse(apiHttpException.Content.Trim('\"'));

                                if (root != null)
                                {
                                    data = root.Get<JObject>("Data");
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine(ex);
                        }

                        var dismissed = await alertService.ShowMaintenanceModeNetworkErrorAlertAsync(true, apiNetworkingErrorEventArgs.Message, "images/cheerio_happy", data);
                        dismissedByClose = !dismissed;

                        return;
                    }

                    var show = await alertService.ShowNetworkErrorAlertAsync(apiNetworkingErrorEventArgs.Retry, apiNetworkingErrorEventArgs.Message);
                    dismissedByClose = !show;

                    return;
                }

                var showAlert = await alertService.ShowNetworkErrorAlertAsync(true);
                dismissedByClose = !showAlert;
            }
            finally
            {
                // TrySetResult fails when the source already holds a result, and that case is
                // logged at debug level instead of throwing.
                if (e.TaskCompletionSource != null && !e.TaskCompletionSource.TrySetResult(!dismissedByClose))
                {
                    AppSettings.Instance.IoCContainer.Resolve<ILogger>().Write("multiple api calls resuming", LogLevel.Debug);
                }
            }
        }
    }        
}
