/*
 * Declares a handler signature for the API client's networking error event, with optional event
 * arguments.
 */
using Landedor.ApiClient;
using System.Diagnostics.CodeAnalysis;

namespace TellaLor.Core
{
    public interface IApiClientNetworkingErrorDelegate
    {
        void ApiClient_NetworkingError(object sender, NetworkingErrorEventArgs e = null);
    }
}
