/*
 * Posts analytics records as JSON to a fixed pixel path. Each public Track method builds a
 * dictionary whose "type" entry names the kind of record, and passes it to Send. Send drops the
 * record after Shutdown or while ApiConfig is null. Otherwise it starts a background task that
 * adds the current user and employer and makes the request through the base class. The auth info
 * is resolved from the IoC container on the first send and kept for later sends. Replies are never
 * turned into responses.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Autofac;
using Landedor.ApiClient;
using Newtonsoft.Json;

namespace TellaLor.Core
{
    /// <summary>
    /// The analytics pixel: each page view or event is posted to the server's pixel endpoint with
    /// the signed-in user and employer. Failures are dropped, so logging never loops on itself.
    /// </summary>
    public class TrackAnalyticsApiRequest : ApiRequest
    {
        private readonly AppSettings appSettings;
        /// <summary>
        /// Set only by Shutdown and never cleared, so tracking stays off for the life of this
        /// object.
        /// </summary>
        private bool shutDown;

        public TrackAnalyticsApiRequest(AppSettings appSettings) : base(null, null)
        {
            this.appSettings = appSettings;
        }

        protected override HttpMethod HttpVerb => HttpMethod.Post;

        protected override string GetRequestPath()
        {
            return "api/pixel";
        }

        protected override ApiResponse CreateResponse(HttpStatusCode code, string content)
        {
            // Reply content is ignored; callers of Send get no result either way.
            return null;
        }

        public void TrackScreenView(string screenName, string data = null)
        {
            Send(new Dictionary<string, object> { { "type", "page" }, { "name", screenName }, { "data", data } });
        }

        public void TrackEvent(string category, string action, string label, string property, double value, List<Dictionary<string, object>> extras)
        {
            // A null extras list goes out as a JSON null under "data".
            Send(new Dictionary<string, object> { { "type", "event" }, { "category", category }, { "action", action }, { "label", label }, { "property", property }, { "value", value }, { "data", extras } });
        }

        public void TrackEvent(string category, string action, List<Dictionary<string, object>> extras)
        {
            Send(new Dictionary<string, object> { { "type", "event" }, { "category", category }, { "action", action }, { "data", extras } });
        }

        public void TrackCustomEvent(string schemaName, List<Dictionary<string, object>> extras)
        {
            Send(new Dictionary<string, object> { { "type", "custom" }, { "name", schemaName }, { "data", extras } });
        }

        /// <summary>
        /// Tells the pixel who the current user is.
        /// </summary>
        public void UpdateTracker()
        {
            // Carries only its type; Send adds the user and employer that identify the user.
            Send(new Dictionary<string, object> { { "type", "identify" } });
        }

        public void Shutdown()
        {
            shutDown = true;
        }

        private void Send(Dictionary<string, object> pixel)
        {
            // Checked on the caller's thread before any task starts, so a dropped record costs
            // nothing.
            if (shutDown || ApiConfig == null)
            {
                return;
            }

            // Fire and forget: callers return at once, and separate records may reach the server
            // in any order.
            Task.Run(async () =>
            {
                try
                {
                    // If the container is missing, UserAuthInfo stays null, the next use throws,
                    // and the catch below swallows it.
                    UserAuthInfo = UserAuthInfo ?? appSettings.IoCContainer?.Resolve<Landedor.ApiClient.IUserAuthInfo>();
                    // User and employer are read when the task runs, not when the Track method was
                    // called.
                    pixel["user"] = appSettings.UserName;
                    pixel["employer"] = appSettings.EmployerOrganization;
                    await MakeApiRequestAsync(GetRequestPath(), UserAuthInfo.HasAuthToken, HttpVerb, JsonConvert.SerializeObject(pixel));
                }
                catch (Exception ex)
                {
                    // Every failure ends here, written only to debug output.
                    System.Diagnostics.Debug.WriteLine(ex);
                }
            });
        }
    }
}
