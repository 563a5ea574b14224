/*
 * Contract for retrying a failed async call: each method takes the function to run again and the
 * exception it threw, next to a settable exception handler and a NetworkingError event.
 */
using System;
using System.Threading.Tasks;

namespace Landedor.ApiClient
{
    public interface INetworkRetryService
    {
        IExceptionHandler ExceptionHandler { get; set; }
        event EventHandler<NetworkingErrorEventArgs> NetworkingError;

        Task<T> SilentlyRetryRequest<T>(Func<Task<T>> func, Exception ex, Guid funcId, string callerMemberName = null);

        Task<T> RetryRequest<T>(Func<Task<T>> func, Exception ex, Guid funcId, string callerMemberName = null);

        Task<T> RetryRequest<T>(Func<Task<T>> func, Exception ex, bool retry, string message, Guid funcId, string callerMemberName = null);

    }
}
