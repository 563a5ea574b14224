/*
 * Declares asynchronous operations that add recommendations to a list of user challenges, and that
 * fetch a recommended activity for a single challenge.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Landedor.ApiClient.Model;

namespace TellaLor.Core
{
    public interface IActivityRecommendationService
    {
        Task<List<UserChallenge>> AppendRecommendations(List<UserChallenge> allChallenges, List<string> challengeIds, CancellationToken cancellationToken = default(CancellationToken));

        Task<UserChallenge> GetRecommendedActivity(UserChallenge challenge);
    }
}
