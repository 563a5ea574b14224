using Android.Webkit;

namespace TellaLor.Droid
{
    /// <summary>
    /// Receives the result of a script the app ran in a web page; the app needs none.
    /// </summary>
    public class JavaScriptHelper : Java.Lang.Object, IValueCallback
    {
        public void OnReceiveValue(Java.Lang.Object value)
        {
        }
    }
}
