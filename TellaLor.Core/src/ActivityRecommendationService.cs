/*
 * Builds a user's challenge list from activity recommendations fetched through the API client.
 * Each JSON entry becomes a parameter record, and entries whose IDs the caller already has are
 * dropped. The remaining challenges are loaded concurrently and placed at the front of the
 * caller's list. Each loaded challenge is flagged and given its recommendation's history template
 * ID and algorithm. A separate method returns a challenge unchanged when it has a positive ID and
 * otherwise creates it through the API.
 */
using Landedor.ApiClient;
using Landedor.ApiClient.Model;
using Landedor.ApiClient.Model.Recommendation;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace TellaLor.Core
{
	public class ActivityRecommendationService : IActivityRecommendationService
	{
		private IApiClient apiClient;

		public ActivityRecommendationService(IApiClient apiClient, ILoggerManager logger)
		{
			this.apiClient = apiClient;
		}

		public async Task<UserChallenge> GetRecommendedActivity(UserChallenge challenge)
		{
			// A positive ID marks a challenge that already exists; a zero or negative ID goes to
			// the API to be created, and the returned object replaces the input.
			if (challenge.Id > 0)
            {
                return challenge;
            }

			return await apiClient.CreateChallenge(challenge);
		}

		public async Task<List<UserChallenge>> AppendRecommendations(
            List<UserChallenge> allChallenges, 
            List<string> challengeIds, 
            System.Threading.CancellationToken cancellationToken)
        {
            // When this returns null, nothing is added and the caller's list comes back as it was
            // passed in.
            var apiResponse = await apiClient.GetActivityRecommendations();
            List<RecommendedActivityParameter> recommendedParameters = new List<RecommendedActivityParameter>();
            List<Task<GetChallengeForUserApiRequest.GetChallengeForUserApiResponse>> recommendations = new List<Task<GetChallengeForUserApiRequest.GetChallengeForUserApiResponse>>();

            if (apiResponse != null)
            {
                JArray recommendedActivitiesList = JArray.Parse(apiResponse.ResponseContent);
                for (int index = 0; index < recommendedActivitiesList.Count; index++)
                {
                    JObject jsonItem = (JObject)recommendedActivitiesList[index];
                    RecommendedActivityModel activityItem = JsonConvert.DeserializeObject<RecommendedActivityModel>(jsonItem.ToString());
                    if (activityItem != null)
                    {
                        recommendedParameters.Add(new RecommendedActivityParameter()
                        {
                            ChallengeID = activityItem.recommendation,
                            HistoryID = activityItem.metadata?.feedback?.hide_for_now?.recommendation_id,
                            Algorithm = activityItem.metadata?.algorithm.ToString(),
                        });
                    }
                }

                if (challengeIds != null)
                {
                    foreach (var id in challengeIds)
                    {
                        // Drops every recommendation whose ID the caller listed, so challenges
                        // already present are neither fetched nor inserted twice.
                        recommendedParameters.RemoveAll(x => x.ChallengeID == id);
                    }
                }

                // Reversed because each result is inserted at index 0 below. API order A, B, C
                // becomes C, B, A, and inserting C, then B, then A yields A, B, C ahead of the
                // existing entries.
                recommendedParameters?.Reverse();

                foreach (var recommended in recommendedParameters)
                {
                    var recommendation = apiClient.GetChallengeDataAsync(recommended.ChallengeID, cancellationToken);
                    recommendations.Add(recommendation);
                }
                // The fetches run at the same time; if any of them fails, this await throws and no
                // challenge is inserted.
                await Task.WhenAll(recommendations);
                foreach (var recommendation in recommendations)
                {
                    if (recommendation.Result != null && recommendation.Result.Challenge != null)
                    {
                        recommendation.Result.Challenge.Attributes |= AttributesBitField.AttributesBitFieldGoalType6;
                        //undo the set bit isCategoryOnlyMobile
                        recommendation.Result.Challenge.Attributes &= (recommendation.Result.Challenge.Attributes & ~AttributesBitField.AttributesBitFieldIsCategoryOnlyMobile);

                        foreach (var convert in recommendedParameters)
                        {
                            // Matches by comparing the challenge ID as text. With duplicate
                            // recommendations for one ID, the last match in the reversed list sets
                            // the values.
                            if(convert.ChallengeID == recommendation.Result.Challenge.Id.ToString())
                            {
                                recommendation.Result.Challenge.HistoryTemplateID = convert.HistoryID;
                                recommendation.Result.Challenge.Algorithm = convert.Algorithm;
                            }
                        }

                        allChallenges.Insert(0, recommendation.Result.Challenge);
                    }
                }
            }
            return allChallenges;
        }
	}
}
