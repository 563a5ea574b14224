/*
 * Passes each WebView download to an app that handles an ACTION_VIEW intent for the URL. The
 * intent is started from the current activity, and the other arguments do not affect it.
 */
using System;
using Android.Content;
using Android.Net;
using Android.Webkit;
using Plugin.CurrentActivity;

namespace TellaLor.Droid
{
    public class DownloadListener : Java.Lang.Object, IDownloadListener
    {
        public void OnDownloadStart(string url, string userAgent, string contentDisposition, string mimetype, long contentLength)
        {
            var intent = new Intent(Intent.ActionView);
            intent.SetData(Android.Net.Uri.Parse(url));
            // No app handles the URL: the download is left undone.
            try
            {
                CrossCurrentActivity.Current.Activity.StartActivity(intent);
            }
            catch (ActivityNotFoundException)
            {
            }
        }
    }
}
