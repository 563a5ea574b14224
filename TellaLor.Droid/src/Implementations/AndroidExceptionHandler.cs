/*
 * Adds handling for Java and Android exceptions around the base network-call handler. Connection,
 * socket, DNS and I/O failures are logged as warnings and retried through NetworkRetryService. An
 * IllegalArgumentException is logged but not retried. A migrated program sends a "ProgramMigrated"
 * message. Cases that are not retried are tracked as an event and return default(T). Exception
 * types not caught here propagate to the caller.
 */
using System;
using System.Threading.Tasks;
using Android.Systems;
using Java.IO;
using Java.Lang;
using Java.Net;
using Landedor.ApiClient;
using static Landedor.ApiClient.Analytics.LogEnums;
using TellaLor.ApiClient.Model;
using Plugin.Connectivity.Abstractions;
using Xamarin.Forms;

namespace TellaLor.Droid.Implementations
{
    class AndroidExceptionHandler : NetworkCallExceptionHandler
    {
        public AndroidExceptionHandler(
            INetworkRetryService retryService,
            ILoggerManager logger,
            IConnectivity connectivity,
            IUserAuthInfo userAuthInfo) : base(retryService, logger, connectivity, userAuthInfo)
        {
        }

        /// <summary>
        /// funcId and callerMemberName go to both the base handler and the retry service. The
        /// compiler fills callerMemberName with the calling method's name when it is omitted.
        /// </summary>
        public override async Task<T> HandleExceptions<T>(
            Func<Task<T>> func,
            Guid funcId = default(Guid),
            [System.Runtime.CompilerServices.CallerMemberName] string callerMemberName = null)
        {
            bool shouldRetry = false;
            System.Exception innerException = null;

            try
            {
                // A success returns here directly and never reaches the tracking event below.
                return await base.HandleExceptions(func, funcId, callerMemberName);
            }
            catch (ConnectException e)
            {
                Logger.Report(e, null, Severity.Warning);
                shouldRetry = true;
                innerException = e;
            }
            catch (SocketException e)
            {
                Logger.Report(e, null, Severity.Warning);
                shouldRetry = true;
                innerException = e;
            }
            catch (SocketTimeoutException e)
            {
                Logger.Report(e, null, Severity.Warning);
                shouldRetry = true;
                innerException = e;
            }
            // If the proxy fails, the ethernet connection on the phone gets screwed,
            // so it becomes impossible to interrupt the connection and the user will
            // never see the timeout connection alert.  I'm seeing ErrnoException,
            // others may also need to be caught here.
            catch (ErrnoException e)
            {
                Logger.Report(e, null, Severity.Warning);
                shouldRetry = true;
                innerException = e;
            }
            catch (UnknownHostException e)
            {
                Logger.Report(e, null, Severity.Warning);
                shouldRetry = true;
                innerException = e;
            }
            catch (IOException e)
            {
                // IOException is caught after its Java subclasses above, because C# rejects a
                // catch for a base type that comes before a derived one.
                Logger.Report(e, null, Severity.Warning);
                shouldRetry = true;
                innerException = e;
            }
            catch (IllegalArgumentException e)
            {
                Logger.Report(e, null, Severity.Warning);
                // Falls through to the tracking event and returns default(T).
                shouldRetry = false;
                innerException = e;
            }
            // ApiClient's INetworkRetryService doesn't have a good way to detect this retry exception
            // and the platform doesn't need to handle any specific logic when this exception occurs.
            catch (AppProgramMigratedException)
            {
                // innerException stays null here, so the tracked ErrorType and ExceptionMessage
                // are empty strings.
                shouldRetry = false;
                MessagingCenter.Send(this, "ProgramMigrated");
            }

            if (shouldRetry)
            {
                // The retry's result replaces the failed call's result.
                return await NetworkRetryService.RetryRequest(func, innerException, funcId, callerMemberName);
            }

            Logger.TrackEvent(nameof(Category.Exception), "ApiClient IExceptionHandler.HandleExceptions unhandled exception type handled on platform",
                new System.Collections.Generic.Dictionary<string, string> {
                    { "Platform says Should Retry", "No" },
                    { "ErrorType", $"{innerException?.GetType()}" },
                    { "Caller", callerMemberName ?? "unknown" },
                    { "ExceptionMessage", $"{innerException?.Message}" }
                });

            // For reference types this is null, and for value types it is zero or false, so a
            // Task<bool> call yields false.
            return default(T);
        }
    }
}
