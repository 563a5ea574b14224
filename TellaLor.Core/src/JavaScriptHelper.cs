namespace TellaLor.Core
{
    /// <summary>
    /// Scripts the app runs in its web pages.
    /// </summary>
    public static class JavaScriptHelper
    {
        public const string PauseVideoFunction = "document.querySelectorAll('video').forEach(function (v) { v.pause(); });";
        public const string PlayVideoFunction = "document.querySelectorAll('video').forEach(function (v) { if (v.autoplay) { v.play(); } });";
    }
}
