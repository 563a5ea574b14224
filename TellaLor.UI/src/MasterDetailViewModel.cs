/*
 * Holds user name, avatar URL, level and organization text as plain auto-properties that raise no
 * change notification.
 */
using Landedor.ApiClient;
using TellaLor.Core;

namespace TellaLor.UI
{
    public class MasterDetailViewModel : NotifyPropertyChangedBase
    {
        public string UserName { get; set; }
        public string AvatarUrl { get; set; }
        public string UserLevel { get; set; }
        public string Organization { get; set; }
    }
}
