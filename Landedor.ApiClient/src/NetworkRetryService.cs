using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Landedor.ApiClient.Analytics;
using Plugin.Connectivity.Abstractions;

namespace Landedor.ApiClient
{
    /// <summary>
    /// Counts attempts per funcId and, once silent retries are used up, asks the app through
    /// NetworkingError whether to retry.
    /// </summary>
    public class NetworkRetryService : INetworkRetryService
    {
        public const int MAX_RETRY_COUNT = 3;
        /// <summary>
        /// Plain Dictionary with no locking, so concurrent calls touching it from several threads
        /// can corrupt the counts.
        /// </summary>
        private Dictionary<Guid, int> RetryCount = new Dictionary<Guid, int>();
        /// <summary>
        /// Shared by every call that is waiting at once, so one answer from the app releases all of
        /// them together.
        /// </summary>
        private TaskCompletionSource<bool> RetryRequestTaskCompletionSource { get; set; }
        public event EventHandler<NetworkingErrorEventArgs> NetworkingError;

        public IExceptionHandler ExceptionHandler { get; set; }

        private IApiClient apiClient { get; set; }
        public IApiClient ApiClient
        {
            get
            {
                return apiClient;
            }
            set
            {
                // Unsubscribing from the old client prevents duplicate handlers when the client is
                // replaced; assigning null throws on the subscribe line.
                if (apiClient != null)
                {
                    apiClient.AuthenticationRequired -= ApiClient_AuthenticationRequired;
                }
                apiClient = value;
                apiClient.AuthenticationRequired += ApiClient_AuthenticationRequired;
            }
        }
        protected ILoggerManager Logger { get; set; }
        protected IConnectivity Connectivity { get; set; }

        public NetworkRetryService(ILoggerManager logger, IConnectivity connectivity)
        {
            Logger = logger;
            Connectivity = connectivity;
        }

        private void ApiClient_AuthenticationRequired(object sender, AuthenticationRequiredEventArgs e)
        {
            CancelAllRetries();
        }

        /// <summary>
        /// Cancel all ongoing retries. It's unnecessary for us to retry any requests
        /// until the user has had a chance to re-authenticate.
        /// </summary>
        private void CancelAllRetries()
        {
            var allfuncIds = RetryCount.Keys.ToList();
            foreach (var funcId in allfuncIds)
            {
                try
                {
                    // MAX_RETRY_COUNT + 1 makes the next ShouldRetry bump the count past the
                    // limit, so it refuses and removes the entry.
                    RetryCount[funcId] = NetworkRetryService.MAX_RETRY_COUNT + 1;
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Error canceling retry: {0}. Exception: {1}", funcId, ex);
                }
            }
        }

        /// <summary>
        /// Each call counts as one attempt: the first call stores 1, and calls return true while
        /// the count is at most 3, so a funcId gets four attempts before it is refused and
        /// forgotten.
        /// </summary>
        protected virtual bool ShouldRetry(Guid funcId)
        {
            if (RetryCount.ContainsKey(funcId))
            {
                RetryCount[funcId] = RetryCount[funcId]+1;
                if (RetryCount[funcId] <= NetworkRetryService.MAX_RETRY_COUNT)
                {
                    return true;
                }
                else
                {
                    RetryCount.Remove(funcId);
                    return false;
                }
            }
            else
            {
                RetryCount.Add (funcId, 1);
                return true;
            }
        }

        /// <summary>
        /// Retry a request silently. This method is called when a request times out or has a general, unexpected Web exception.
        /// The logic being that if a user has service, that he can access landedor, but that the connection timed out because it 
        /// is slow, or poor request that network handlers can recover from, then retry the request silently.  Only notify
        /// the user when the user has no service to access landedor OR when the retry count has exceeded the MAX_RETRY_COUNT.
        /// </summary>
        /// <returns>The request.</returns>
        /// <param name="func">Func.</param>
        /// <param name="ex">Ex.</param>
        /// <param name="funcId">Func identifier.</param>
        /// <typeparam name="T">The 1st type parameter.</typeparam>
        public async Task<T> SilentlyRetryRequest<T> (Func<Task<T>> func, Exception ex, Guid funcId = new Guid(), [CallerMemberName] string callerMemberName = null)
        {
            if (funcId == Guid.Empty)
            {
                funcId = Guid.NewGuid();
            }

            // If we determined that it's OK to retry based on the retry count, then go ahead and retry the request
            // that caused a general, unexpected exception..such as a timeout, web exception, network connectivity exception etc.
            if (ShouldRetry(funcId))
            {
                Logger.TrackEvent(LogEnums.Category.Exception.ToString(), "ApiClient.SilentlyRetryRequest is Silently Retrying a Request", 
                                  new System.Collections.Generic.Dictionary<string, string> { { "ErrorType", ex?.GetType().ToString() ?? "unknown"},
                { "Caller", callerMemberName ?? "unknown" }, { "ExceptionMessage", ex?.Message ?? "none" },
                { "CrossConnectivity.Current.IsConnected", string.Format("{0}", Connectivity.IsConnected)  },
                { "currentRetryCount", string.Format ("{0}", RetryCount [funcId])   }, { "maxRetryCount", string.Format("{0}", NetworkRetryService.MAX_RETRY_COUNT)}
                                });
                
                // Re-enters the handler with the same funcId so the count carries over; it
                // recurses until success or the limit.
                return await ExceptionHandler.HandleExceptions(func, funcId, callerMemberName);
            }

            return default(T);
        }

        public async Task<T> RetryRequest<T>(Func<Task<T>> func, Exception ex, Guid funcId = new Guid(), [CallerMemberName] string callerMemberName = null)
        {
            if (funcId == Guid.Empty)
            {
                funcId = Guid.NewGuid();
            }
            return await RetryRequest<T>(func, ex, true, null, funcId, callerMemberName);
        }

        public async Task<T> RetryRequest<T>(Func<Task<T>> func, Exception ex, bool shouldRetry, string message, Guid funcId = new Guid(), [CallerMemberName] string callerMemberName = null)
        {
            if (funcId == Guid.Empty)
            {
                funcId = Guid.NewGuid();
            }

            // With no subscriber the app cannot be asked, so the call just returns default(T).
            if (NetworkingError != null)
            {
                // ShouldRetry runs first and uses up an attempt even when shouldRetry is false.
                if (ShouldRetry(funcId) && shouldRetry)
                {
                    return await ExceptionHandler.HandleExceptions(func, funcId, callerMemberName);
                }

                Logger.TrackEvent(LogEnums.Category.Exception.ToString(), "ApiClient.RaiseNetworkingErrorAndAwaitRetry",
                                  new System.Collections.Generic.Dictionary<string, string> { { "Caller", callerMemberName ?? "unknown" }, { "Friendly Error Message", message ?? "null" },
                                    { "Exception Message", ex?.Message ?? "null" }, { "Should Retry", shouldRetry.ToString() ?? "" }
                });

                // Reusing a pending source lets concurrent failures share one prompt instead of
                // stacking several.
                if (RetryRequestTaskCompletionSource == null)
                {
                    RetryRequestTaskCompletionSource = new TaskCompletionSource<bool>();
                }

                NetworkingErrorEventArgs args = null;
                if (!string.IsNullOrEmpty(message))
                {
                    args = new ApiNetworkingErrorEventArgs(ex, RetryRequestTaskCompletionSource, shouldRetry, message);
                }
                else
                {
                    args = new NetworkingErrorEventArgs(ex, RetryRequestTaskCompletionSource);
                }

                NetworkingError(this, args);

                // Wait until whoever wants to handle this sends a Cancel or a Retry
                bool cancelled = !(await RetryRequestTaskCompletionSource.Task);
                // Cleared so the next failure gets a new prompt, since a completed source would
                // return at once.
                RetryRequestTaskCompletionSource = null;

                if (shouldRetry && !cancelled)
                {
                    Logger.TrackEvent(LogEnums.Category.Exception.ToString(), "ApiClient.RaiseNetworkingErrorAndAwaitRetry is retrying a request",
                                  new System.Collections.Generic.Dictionary<string, string> { { "Caller", callerMemberName ?? "unknown" }, { "Friendly Error Message", message ?? "null" },
                                    { "Exception Message", ex?.Message ?? "null" }
                                });
                    // A fresh id resets the retry count because the user has chosen to try again.
                    return await ExceptionHandler.HandleExceptions(func, Guid.NewGuid(), callerMemberName);
                }
            }

            return default(T);

        }
    }
}
