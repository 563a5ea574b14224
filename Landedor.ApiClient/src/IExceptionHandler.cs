/*
 * Contract for running an async call with exception handling; the compiler supplies the caller's
 * name.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace Landedor.ApiClient
{
    public interface IExceptionHandler
    {
        Task<T> HandleExceptions<T>(Func<Task<T>> func, Guid funcId = default(Guid), [System.Runtime.CompilerServices.CallerMemberName] string callerMemberName = null);
    }
}
