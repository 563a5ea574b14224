using Landedor.ApiClient.Model;
using TellaLor.Core;

namespace TellaLor.Droid
{
    /// <summary>
    /// Roots the model's relative links (avatars, device pages) at the employer's site.
    /// </summary>
    public class ModelDataCleaner : IModelDataCleaner
    {
        public string WebBaseUrl => AppSettings.Instance.EmployerBaseUrl;

        public string GetAvatarUrl(string username, UserAvatarSize avatarSize, bool team)
        {
            return UrlUtilities.GetAvatarUrl(username, avatarSize, team);
        }
    }
}
