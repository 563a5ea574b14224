/*
 * Contract for signing a user out within a WebView and clearing stored settings.
 */
using Android.Webkit;

namespace TellaLor.Droid
{
    public interface ISignOutHelper
    {
        void SignOutUser(WebView view);

        void ClearSettings();
    }
}
