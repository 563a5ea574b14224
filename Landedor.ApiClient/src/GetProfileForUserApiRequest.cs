/*
 * Loads the user's profile and connected devices. GetProfileForUser sends a GET to api/profile,
 * and the nested response type walks the body's Data object: its me member fills the name, email,
 * avatar, points and flags, and its connected_devices array fills ConnectedDevices. Each level is
 * null-checked, so when Data or me comes back null the related properties keep their defaults,
 * while ConnectedDevices is still an empty list rather than null.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Landedor.ApiClient.Model;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;


namespace Landedor.ApiClient
{
    public class GetProfileForUserApiRequest : ApiRequest
    {
        internal GetProfileForUserApiRequest(IUserAuthInfo settings, ILoggerManager logger) : base(settings, logger)
        { }

        protected override HttpMethod HttpVerb
        {
            get
            {
                return HttpMethod.Get;
            }
        }

        public virtual async Task<GetProfileForUserApiResponse> GetProfileForUser()
        {
            var response = await MakeApiRequestAsync(GetRequestPath(), true, HttpVerb);
            return (GetProfileForUserApiResponse)response;
        }

        protected override ApiResponse CreateResponse(HttpStatusCode code, string content)
        {
            return new GetProfileForUserApiResponse(code, content);
        }

        protected override string GetRequestPath()
        {
            return "api/profile";
        }

        public class GetProfileForUserApiResponse : ApiResponse
        {

            public string UserName { get; private set; }
            public string Email { get; private set; }
            public string AvatarUrl { get; private set; }
            /// <summary>
            /// The token of a single sign-on session, which sign-out ends; null for other users.
            /// </summary>
            public string token { get; private set; }
            public int UserTotalPointsEarned { get; private set; }
            public DateTime LastTrackedDateTime { get; private set; }
            public List<Device> ConnectedDevices { get; private set; }
            public bool CommunityFeedEnabled { get; private set; }
            /// <summary>
            /// Both points properties keep their JSON member names as property names and are read
            /// from me alongside points.
            /// </summary>
            public int points_from_recommendations { get; private set; }
            public int max_points_from_recommendations { get; private set; }

            public GetProfileForUserApiResponse(HttpStatusCode code, string content)
                : base(code, content)
            {
                JObject jsonResponse = JObject.Parse(this.ResponseContent);
                // Created before any parsing, so callers get an empty list, not null, when Data or
                // connected_devices is null.
                this.ConnectedDevices = new List<Device>();

                if (jsonResponse != null)
                {
                    var data = jsonResponse.Get<JObject>("Data");
                    if (data != null)
                    {
                        var meJson = data.Get<JObject>("me");
                        if (meJson != null)
                        {
                            this.UserName = meJson.Get<string>("user_name");
                            this.Email = meJson.Get<string>("email");
                            this.AvatarUrl = meJson.Get<string>("avatar_url");
                            this.token = meJson.GetOptional<string>("token");
                            this.UserTotalPointsEarned = meJson.Get<int>("points");
                            this.points_from_recommendations = meJson.Get<int>("points_from_recommendations");
                            this.max_points_from_recommendations = meJson.Get<int>("max_points_from_recommendations");

                            // LastTrackedDateTime changes only when this value is non-blank text;
                            // for a null, empty or whitespace value it keeps default(DateTime),
                            // that is DateTime.MinValue, which callers can test for.
                            if (!string.IsNullOrWhiteSpace(meJson.GetOptional<string>("tracking_last_entry_date")))
                            {
                                // The same member is read twice: first as a string to test for
                                // blank, then as a DateTime passed through FromServer.
                                this.LastTrackedDateTime = meJson.GetOptional<DateTime>("tracking_last_entry_date").FromServer();
                            }

                            this.CommunityFeedEnabled = meJson.GetOptional<bool>("community_enabled");
                        }

                        // Devices are read from Data, beside me and not inside it, so they still
                        // load when me is null.
                        var connectedDevices = data.Get<JArray>("connected_devices");
                        if (connectedDevices != null)
                        {
                            foreach (var item in connectedDevices)
                            {
                                // A non-object element in connected_devices makes this cast throw
                                // InvalidCastException and fails the whole response.
                                var deviceData = (JObject)item;
                                var device = Device.FromJson(deviceData);
                                this.ConnectedDevices.Add(device);
                            }
                        }
                    }
                }
            }
        }
    }
}
