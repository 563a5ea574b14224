namespace Landedor.ApiClient.Model
{
    /// <summary>
    /// A feedback body that PostFeedback sends as JSON.
    /// </summary>
    public interface IFeedback
    {
    }
}
