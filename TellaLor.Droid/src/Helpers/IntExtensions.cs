/*
 * Extension that treats an int as a string resource id and looks up its localized text through the
 * current activity's Resources, as in Resource.String.Foo.GetStringResource().
 */
using Android.Graphics;
using Android.Support.V4.Graphics.Drawable;
using Android.Support.V4.View;
using Android.Views;
using TellaLor.Droid;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V4.Content;
using Android.Support.V4.View;
using Android.Support.V4.Widget;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Support.V7.Widget.Helper;
using Android.Text.Method;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Plugin.Settings.Abstractions;
using Android.Media;
using Android.Graphics;
using Xamarin.Forms;
using Android.Util;
using Java.Interop;
using Plugin.Permissions;
using Plugin.CurrentActivity;

namespace TellaLor.Droid.Helpers
{
    public static class IntExtensions
    {
        public static string GetStringResource(this int resource)
        {
            // Needs a live current activity; called before one exists, this reads through a null
            // reference.
            var activity = CrossCurrentActivity.Current.Activity;
            return activity.Resources.GetString(resource);
        }
    }
}
