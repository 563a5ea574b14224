/*
 * Supplies the web base URL and builds avatar URLs for a user or team, by size.
 */
using Landedor.ApiClient.Model.ActiveTracker;

namespace Landedor.ApiClient.Model
{
    public interface IModelDataCleaner
    {
        string GetAvatarUrl(string username, UserAvatarSize avatarSize, bool team);
        string WebBaseUrl { get; }
    }
}
