/*
 * Event data pairing the failure with a TaskCompletionSource<bool>; the handler completes it with
 * true to retry the waiting request or false to cancel it.
 */
using System;
using System.Threading.Tasks;

namespace Landedor.ApiClient
{
    public class NetworkingErrorEventArgs : EventArgs
    {
        public Exception Exception { get; private set; }
        public TaskCompletionSource<bool> TaskCompletionSource { get; private set; }
        public NetworkingErrorEventArgs(Exception ex, TaskCompletionSource<bool> tcs)
        {
            this.Exception = ex;
            this.TaskCompletionSource = tcs;
        }
    }
}
