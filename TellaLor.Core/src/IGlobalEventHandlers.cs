/*
 * Declares app-wide handlers for three API client events: networking errors, required
 * authentication and level-up, each in sender/args form.
 */
using Landedor.ApiClient;

namespace TellaLor.Core
{
    public interface IGlobalEventHandlers
    {
        void ApiClient_NetworkingError(object sender, NetworkingErrorEventArgs e = null);

        void ApiClient_AuthenticationRequired(object sender, AuthenticationRequiredEventArgs e);

        void ApiClient_DidLevelUp(object sender, LevelUpEventArgs e);
    }
}
