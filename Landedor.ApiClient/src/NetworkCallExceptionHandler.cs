/*
 * Runs an API call and sorts any exception it throws into an outcome: return the value, return
 * default, log out, retry silently, or hand off to the retry service's RetryRequest with a message
 * key and a retry flag. A funcId Guid links attempts of one call, and the retry service calls back
 * into HandleExceptions with that id so its retry counts accumulate. ApiClient must be assigned
 * before a 401 or an HttpUnauthorizedException arrives, because both paths call LogOut on it. The
 * caller's member name, filled in by CallerMemberName, drives the pixel-request special cases and
 * appears in every logged event.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Landedor.ApiClient.Analytics;
using Plugin.Connectivity.Abstractions;

namespace Landedor.ApiClient
{
    public class NetworkCallExceptionHandler : IExceptionHandler
    {
        protected INetworkRetryService NetworkRetryService { get; set; }
        protected ILoggerManager Logger { get; set; }
        protected IConnectivity Connectivity { get; set; }
        protected IUserAuthInfo UserAuthInfo { get; set; }
        private IApiClient _apiClient { get; set; }
        public IApiClient ApiClient
        {
            get
            {
                return _apiClient;
            }
            set
            {
                _apiClient = value;
            }
        }

        public NetworkCallExceptionHandler(INetworkRetryService retryService, ILoggerManager logger, IConnectivity connectivity, IUserAuthInfo userAuthInfo)
        {
            UserAuthInfo = userAuthInfo;
            this.NetworkRetryService = retryService;
            Logger = logger;
            Connectivity = connectivity;
        }

        /// <summary>
        /// An empty funcId is replaced with a new Guid so the first attempt starts a fresh count;
        /// the defaults before any exception are a generic message, no retry, raise the error and
        /// log it.
        /// </summary>
        public virtual async Task<T> HandleExceptions<T> (Func<Task<T>> func, Guid funcId = new Guid(), [CallerMemberName] string callerMemberName = null)
        {
            if (funcId == Guid.Empty)
            {
                funcId = Guid.NewGuid();
            }
            string errMsg = "There was an issue connecting with the server. Please try again later.";
            bool shouldRetry = false;
            bool shouldRaiseNetworkError = true;
            bool shouldLogExceptions = true;
            Exception exception = null;

            try
            {
                Task<T> responseTask = func.Invoke();
                // WhenAny on a single task only waits for completion without throwing; the next
                // await rethrows the task's exception so the catches below can classify it, and a
                // synchronous throw from func is caught the same way.
                await Task.WhenAny(responseTask);

                return await responseTask;
            }
            catch (ApiHttpRequestException e)
            {
                exception = e;

                // StatusCode is null for guard failures thrown before sending, such as a bad URL
                // or missing auth, so only the ApiStatusCode switch applies to them.
                if (e.StatusCode != null)
                {
                    switch (e.StatusCode.Value)
                    {
                        case HttpStatusCode.Forbidden:
                            errMsg = "error.message.http.forbidden";
                            shouldRetry = false;
                            break;
                        case HttpStatusCode.InternalServerError:
                            errMsg = "error.message.http.internal.server.error";
                            shouldRetry = true;
                            break;
                        case HttpStatusCode.NotFound:
                            errMsg = "error.message.http.not.found";
                            shouldRetry = false;
                            break;
                        case HttpStatusCode.ServiceUnavailable:
                            errMsg = "error.message.http.server.unavailable";
                            shouldRetry = true;
                            break;
                        // A 401 logs out and returns default with no logging and no networking
                        // error event.
                        case HttpStatusCode.Unauthorized:
                            ApiClient.LogOut();
                            return default(T);
                        case HttpStatusCode.ExpectationFailed:
                            return default(T);
                        // These statuses neither retry nor raise an event; they are still logged
                        // and the call returns default.
                        case HttpStatusCode.BadRequest:
                        case HttpStatusCode.RequestEntityTooLarge:
                        case HttpStatusCode.RequestUriTooLong:
                        case HttpStatusCode.NotImplemented:
                            shouldRetry = false;
                            shouldRaiseNetworkError = false;
                            break;

                    }
                }

                // Runs after the HTTP switch and can override it. For example, a maintenance 503
                // first gets the server-unavailable key with retry on, then MaintenanceMode turns
                // retry and logging off, while the event is still raised with that key.
                switch (e.ApiStatusCode)
                {
                    case ApiStatusCode.Deploying:
                        errMsg = "error.message.http.landedor.deploying";
                        shouldRetry = false;
                        break;
                    case ApiStatusCode.MaintenanceMode:
                        shouldRetry = false;
                        shouldLogExceptions = false;
                        break;
                    case ApiStatusCode.ConsentServiceError:
                        errMsg = "error.message.consent.service";
                        shouldRetry = true;
                        break;
                    case ApiStatusCode.AuthUnavailable:
                    case ApiStatusCode.BadRequestUrl:
                        shouldRaiseNetworkError = false;
                        break;
                }
            }
            catch (WebException e)
            {
                // The reachability probe splits the path: an unreachable host takes the error path
                // with retry, while a reachable one retries silently with the same funcId and
                // returns directly, skipping the logging below.
                bool isLandedorReachable = await NetworkHelper.IsLandedorReachable(Connectivity, UserAuthInfo);
                if (isLandedorReachable == false)
                {
                    exception = e;
                    shouldRetry = true;

                    // For the pixel caller an unreachable host ends with default, no event and,
                    // because of the check below, no log entry.
                    if (IsPixelRequest (callerMemberName))
                    {
                        shouldRaiseNetworkError = false;
                        shouldRetry = false;
                    }
                }
                else
                {
                    return await NetworkRetryService.SilentlyRetryRequest(func, e, funcId, callerMemberName);
                }
            }
            catch (HttpUnauthorizedException e)
            {
                // Logs out and returns default without raising a networking error event.
                Logger.TrackEvent(LogEnums.Category.Exception.ToString(), "HttpUnauthorizedException occurred in ApiClient.HandleExceptions. Logging out.", new System.Collections.Generic.Dictionary<string, string> {{"Caller", callerMemberName ?? ""}, { "Error Message", e.Message ?? "" }, { "has Encrypted Token ", string.Format("{0}", UserAuthInfo.HasAuthToken) } });
                ApiClient.LogOut();
                return default(T);
            }
            catch (NetworkConnectivityException e)
            {
                exception = e;
                shouldRetry = true;
            }
            catch (OperationCanceledException e)
            {
                exception = e;
                shouldRetry = true;
            }
            catch (FormatException e)
            {
                // A parse failure does not retry or raise an event; it is only logged and the call
                // returns default.
                exception = e;
                shouldRetry = false;
                shouldRaiseNetworkError = false;
            }
            catch (HttpRequestException e)
            {
                exception = e;
                shouldRetry = true;
            }
            catch (Exception e)
            {
                // If we are here then something is wrong with our catching or programming.
                // Let exception propogate up to a global point so we can see the error.
                Logger.TrackEvent(LogEnums.Category.Exception.ToString(), "ApiClient IExceptionHandler.HandleExceptions unhandled exception type",
                                  new System.Collections.Generic.Dictionary<string, string> { { "ErrorType", string.Format("{0}", e.GetType()) }, { "Caller", callerMemberName ?? "unknown" }, { "ExceptionMessage", e.Message ?? "" } });
                throw;
            }

            // Whenever we handle an exception, log it,
            // unless the caller is the pixel tracker and the server can't be reached.
            if (shouldLogExceptions)
            {
                // A second reachability probe runs here just for logging, so the unreachable
                // WebException path probes twice.
                bool isLandedorReachable = await NetworkHelper.IsLandedorReachable(Connectivity, UserAuthInfo);
                if (!IsPixelRequest(callerMemberName) || isLandedorReachable)
                {
                    Logger.TrackEvent(LogEnums.Category.Exception.ToString(), "ApiClient IExceptionHandler.HandleExceptions handled exception type",
                                    new System.Collections.Generic.Dictionary<string, string>
                                    {
                                        { "ErrorType", exception?.GetType().ToString() ?? "unknown" },
                                        { "Caller", callerMemberName ?? "unknown" },
                                        { "Raise Network Error", string.Format("{0}", shouldRaiseNetworkError) }, { "Should Retry", shouldRetry.ToString() ?? "" },
                                        { "Friendly Error Message", errMsg ?? "null" }, { "ExceptionMessage", exception?.Message ?? "none" },
                                        { "CrossConnectivity.Current.IsConnected", string.Format("{0}", Connectivity.IsConnected) },
                                        { UserAuthInfo.EmployerBaseUrl + "robots.txt reachable?", string.Format("{0}",isLandedorReachable)}
                                    });
                }
            }

            // When no event is raised the method returns default(T), so callers see null or zero
            // for every swallowed error.
            if (shouldRaiseNetworkError)
            {
                return await NetworkRetryService.RetryRequest(func, exception, shouldRetry, errMsg, funcId, callerMemberName);
            }

            return default(T);
        }

        /// <summary>
        /// Exact, case-sensitive match on the caller's member name.
        /// </summary>
        private bool IsPixelRequest(string callerMemberName)
        {
            return callerMemberName.Equals("SendCollectorHttpGet");
        }
    }
}
