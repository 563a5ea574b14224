/*
 * Declares an asynchronous refresh of the web view login cookie that reports success as a bool.
 */
using System.Threading.Tasks;

namespace TellaLor.Core
{
    public interface ICSLoginCookieHandler
    {
        Task<bool> RefreshWebviewLoginCookie();
    }
}
