/*
 * Declares two-way conversion between a rating string and a FeedbackResponse model.
 */
using Landedor.ApiClient.Model;
namespace TellaLor.Core
{
    public interface IFeedbackConverter
    {
        FeedbackResponse ToFeedbackResponse(string rating);

        string ToRating(FeedbackResponse feedbackResponse);
    }
}
