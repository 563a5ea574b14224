/*
 * Thin shared-logic wrapper for web views that forwards branding fetches to the API client and
 * login-cookie refreshes to the cookie handler.
 */
using System;
using System.Threading.Tasks;
using Landedor.ApiClient;

namespace TellaLor.Core.Source.SharedLogic
{
    public class WebViewLogic : IWebViewLogic, ISharedLogic
    {
        IApiClient apiClient;
        ICSLoginCookieHandler cookieHandler;

        public WebViewLogic(IApiClient apiClient, ICSLoginCookieHandler cookieHandler)
        {
            this.apiClient = apiClient;
            this.cookieHandler = cookieHandler;
        }

        public async Task GetBranding()
        {
            await apiClient.GetBrandingAsync();
        }

        public async Task RefreshWebviewLoginCookie()
        {
            // The handler's bool result is awaited but discarded, so callers learn only that the
            // refresh completed.
            await cookieHandler.RefreshWebviewLoginCookie();
        }
    }
}
