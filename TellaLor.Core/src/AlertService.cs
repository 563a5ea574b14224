/*
 * Base for alert services that tracks whether an alert is on screen: ShowUiAlert raises a flag
 * that CanShowAlert reads, and derived classes call ReleaseAlert to clear it again, while each
 * subclass must supply its own maintenance-mode alert.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Landedor.ApiClient;
using Newtonsoft.Json.Linq;
using Splat;

namespace TellaLor.Core
{
    public abstract class AlertService : IAlertService
    {
        protected bool CanShowAlert => !showingAlert;
        private bool showingAlert;

        /// <summary>
        /// The method is async void, so callers return at once; CanShowAlert stays false for about
        /// 100 ms after the call.
        /// </summary>
        protected async void ReleaseAlert()
        {
            await Task.Delay(100); //wait 100 ms to fight against double taping
            showingAlert = false;
        }

        protected ILogger Log { get; set; }
        protected ILoggerManager Logger;

        public AlertService(ILogger log, ILoggerManager loggerManager)
        {
            this.Log = log;
            Logger = loggerManager;
        }

        public abstract Task<bool> ShowMaintenanceModeNetworkErrorAlertAsync(bool retry, string message, string errorImageResourcePath = null, JObject extraData = null);

        public virtual void ShowUiAlert(string titleText, string descText, string okayText, Action actionOnAccept, string cancelText, Action actionOnCancel = null)
        {
            showingAlert = true;
        }

        public virtual Task<bool> ShowNetworkErrorAlertAsync(bool retry = false, string message = null)
        {
            return null;
        }        
    }
}
