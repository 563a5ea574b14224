using System;
using System.Threading.Tasks;
using Landedor.ApiClient.Model;
using TellaLor.Core.Notifications;

namespace TellaLor.Core
{
    /// <summary>
    /// A challenge as the app shows it, and as an item that local notifications announce.
    /// </summary>
    public class UserChallengeDisplayState : INotifiableItem
    {
        public UserChallengeDisplayState(UserChallenge challenge)
        {
            Challenge = challenge;
        }

        public UserChallenge Challenge { get; private set; }

        public DeepLink DeepLink => new DeepLink(DeepLink.Locations.ChallengePage, Challenge.Id);

        public string CacheKey(NotificationType notificationType)
        {
            return notificationType + ":" + Challenge.Id;
        }

        /// <summary>
        /// A started challenge that the user has not joined is announced once: its key is cached
        /// when its notification is scheduled.
        /// </summary>
        public async Task<bool> ShouldNotify(NotificationType notificationType)
        {
            if (notificationType != NotificationType.ActivityStarted
                || Challenge.StartDate > DateTime.Now
                || Challenge.EndDate < DateTime.Now
                || Challenge.Status != (int)UserChallengeStatus.NeverJoined)
            {
                return false;
            }

            return await CacheUtilities.GetObjectFromCacheAsync<string>(CacheKey(notificationType)) == null;
        }
    }
}
