/*
 * Reads and sends a user's rating of a recommendation. Reading fetches the stored feedback through
 * the API client, and the converter turns its rating string into a FeedbackResponse. Sending goes
 * the other way: the response becomes a rating string, and a Feedback record stamped with the
 * current user and the UTC time is posted. FeedbackConverter holds the single table of
 * response-to-rating pairs that both directions use, so adding a response means adding one entry
 * there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Landedor.ApiClient;
using Landedor.ApiClient.Model;

namespace TellaLor.Core
{
    /// <summary>
    /// Reads and sends the user's feedback on a recommendation through the API client.
    /// </summary>
    public class FeedbackService : IFeedbackService
    {
        private readonly IApiClient apiClient;
        private readonly IFeedbackConverter converter;
        private readonly ApiConfig apiConfig;

        public FeedbackService(IApiClient apiClient, IFeedbackConverter converter, ApiConfig apiConfig)
        {
            this.apiClient = apiClient;
            this.converter = converter;
            this.apiConfig = apiConfig;
        }

        public async Task<FeedbackResponse> GetFeedback(int id, RecommendationType type)
        {
            var response = await apiClient.GetFeedback(id, type);
            // A missing response or feedback passes a null rating, which the converter maps to the
            // enum's default value.
            return converter.ToFeedbackResponse(response?.Feedback?.UserRating);
        }

        public async Task<bool> SendFeedback(string id, FeedbackResponse feedbackResponse, RecommendationType type)
        {
            var feedback = new Feedback
            {
                RecommendationId = id,
                RecommendationType = type,
                UserRating = converter.ToRating(feedbackResponse),
                UserID = AppSettings.Instance.UserName,
                Date = DateTime.UtcNow
            };
            // The URL is the config's base and feedback path concatenated as they are, with no
            // separator added.
            var response = await apiClient.PostFeedback(apiConfig.AzureApiBaseUrl + apiConfig.ApiRecommendationFeedback, feedback);
            // Any response object counts as success; its contents are not inspected.
            return response != null;
        }
    }

    /// <summary>
    /// Ratings are named as the recommendation's feedback links are: thumbs_up, thumbs_down,
    /// hide_for_now, join, and viewed.
    /// </summary>
    public class FeedbackConverter : IFeedbackConverter
    {
        private static readonly Dictionary<FeedbackResponse, string> Ratings = new Dictionary<FeedbackResponse, string>
        {
            { FeedbackResponse.Viewed, "viewed" },
            { FeedbackResponse.Yes, "thumbs_up" },
            { FeedbackResponse.No, "thumbs_down" },
            { FeedbackResponse.HideForNow, "hide_for_now" },
            { FeedbackResponse.Joined, "join" }
        };

        public FeedbackResponse ToFeedbackResponse(string rating)
        {
            // Matching ignores case, so "THUMBS_UP" gives Yes. A null or unknown rating matches no
            // pair, and the default pair's Key is the enum's zero value.
            return Ratings.FirstOrDefault(r => string.Equals(r.Value, rating, StringComparison.OrdinalIgnoreCase)).Key;
        }

        public string ToRating(FeedbackResponse feedbackResponse)
        {
            // A response missing from the table is sent with a null rating.
            return Ratings.TryGetValue(feedbackResponse, out var rating) ? rating : null;
        }
    }
}
