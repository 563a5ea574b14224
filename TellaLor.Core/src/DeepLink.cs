/*
 * Builds and reads app-scheme deep links, where the URI host names a screen from Locations and the
 * query carries numeric ids. Constructors either wrap an existing URI or build one through
 * BuildUriString. ChallengeId, ActivityItemId and CommentId read the ids back through GetValue,
 * and Location reads the screen back from the host. The logger is resolved from the IoC container
 * only when a host fails to parse.
 */
using System;
using System.Collections.Generic;
using Autofac;
using Landedor.ApiClient;
using Landedor.ApiClient.Internal;

namespace TellaLor.Core
{
    public class DeepLink : Uri
    {
        public enum Locations { None, RewardsPage, ChallengePage, ExplorePage, ActiveTracker, Home, Web }

        private ILoggerManager _logger;
        /// <summary>
        /// Resolved on first use and then cached, so the IoC container is touched only after a host
        /// fails to parse.
        /// </summary>
        ILoggerManager Logger => _logger ?? (_logger = AppSettings.Instance.IoCContainer.Resolve<ILoggerManager>());

        private const string GenericPath = "deeplink";
        private const string ChallengeKey = "challenge";
        private const string ActivityItemKey = "activity";
        private const string CommentKey = "comment";

        /// <summary>
        /// Each read parses the query string again; nothing is cached.
        /// </summary>
        public int ChallengeId { get { return GetValue(ChallengeKey); } }
        public int ActivityItemId { get { return GetValue(ActivityItemKey); } }
        public int CommentId { get { return GetValue(CommentKey); } }
        public Locations Location
        {
            get
            {
                var location = Locations.None;
                var locationName = Host;
                // Host is matched case-insensitively against Locations; an unknown host is logged
                // and yields None.
                if (!Enum.TryParse(locationName, true, out location))
                {
                    // The unparsed host is sent under the "path" key.
                    Logger.TrackEvent("DeepLink", "Location not parseable", new Dictionary<string, string> { { "path", locationName } } );

                }

                return location;
            }
        }

        /// <summary>
        /// For example, (ChallengePage, 5) gives host "ChallengePage" and query challenge=5 under
        /// the app scheme.
        /// </summary>
        public DeepLink(Locations location, int challengeId) : base(BuildUriString(location: location, challengeId: challengeId))
        {
            
        }

        public DeepLink(Locations location) : base(BuildUriString(location: location))
        {

        }

        public DeepLink(Uri uri) : base(uri.ToString())
        {

        }

        public DeepLink(string uri) : base(uri)
        {

        }

        /// <summary>
        /// With no location the host is the generic one, so Location on this link reads None.
        /// </summary>
        public DeepLink(int challengeId) : base(BuildUriString(challengeId: challengeId))
        {

        }

        protected int GetValue(string key)
        {
            var value = 0;
            // A missing or non-numeric value gives 0, so ids must be positive to be told apart
            // from absence.
            var query = HttpUtility.ParseQueryString(Query);
            if (query.ContainsKey(key))
            {
                var valueString = query[key];
                // A failed parse, including a number too large for int such as "99999999999",
                // leaves value at 0.
                int.TryParse(valueString, out value);
            }
            return value;
        }

        /// <summary>
        /// The constructors shown never pass activityItemId or commentId, so only subclasses can
        /// set them.
        /// </summary>
        protected static string BuildUriString(Locations location = Locations.None, int challengeId = 0, int activityItemId = 0, int commentId = 0)
        {
            var uriBuilder = new UriBuilder();
            uriBuilder.Scheme = Constants.AppUrlScheme;

            // Without a location the host becomes the generic "deeplink", which does not parse to
            // a Locations value and so reads back as None.
            if(location != Locations.None)
            {
                uriBuilder.Host = location.ToString();
            }
            else
            {
                uriBuilder.Host = GenericPath;
            }

            var queryString = new HttpValueCollection();
            // Only positive ids are written, matching GetValue's use of 0 for absent.
            if(challengeId > 0)
            {
                queryString.Add(ChallengeKey, challengeId.ToString());
            }
            if (activityItemId > 0)
            {
                queryString.Add(ActivityItemKey, activityItemId.ToString());
            }
            if (commentId > 0)
            {
                queryString.Add(CommentKey, commentId.ToString());
            }
            uriBuilder.Query = queryString.ToString();

            return uriBuilder.Uri.ToString();
        }
    }
}
