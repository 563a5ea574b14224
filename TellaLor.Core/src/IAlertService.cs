/*
 * Declares the alert contract: a two-button UI alert with accept and optional cancel callbacks,
 * plus asynchronous network-error and maintenance-mode alerts that return a bool.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace TellaLor.Core
{
    public interface IAlertService
    {
        void ShowUiAlert(string titleText, string descText, string okayText, Action actionOnAccept, string cancelText, Action actionOnCancel = null);

        Task<bool> ShowNetworkErrorAlertAsync(bool retry = true, string message = null);

        Task<bool> ShowMaintenanceModeNetworkErrorAlertAsync(bool retry, string message, string errorImageResourcePath = null, JObject extraData = null);
    }
}
