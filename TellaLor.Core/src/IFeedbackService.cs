/*
 * Declares an asynchronous feedback read by integer id and a write by string id, each qualified by
 * recommendation type.
 */
using System.Threading.Tasks;
using Landedor.ApiClient;
using Landedor.ApiClient.Model;

namespace TellaLor.Core
{
    public interface IFeedbackService
    {
        Task<FeedbackResponse> GetFeedback(int id, RecommendationType type);

        Task<bool> SendFeedback(string id, FeedbackResponse feedbackResponse, RecommendationType type);
    }
}
