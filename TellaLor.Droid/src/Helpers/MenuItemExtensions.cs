/*
 * Extension that enables or disables an action bar menu item and gives its icon a matching look.
 * Disabled icons are tinted with the Disabled color, and enabled ones have their filter cleared.
 * The icon must not be null.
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
    public static class MenuItemExtensions
    {
        public static void SetMenuEnabledState(this IMenuItem item, bool enabled)
        {
            if (enabled)
            {
                item.SetEnabled(true);
                // Clearing removes every color filter on the icon, not only the disabled tint.
                item.Icon.ClearColorFilter();
                return;
            }

            //mark this item disabled
            item.SetEnabled(false);
            // Multiply darkens each icon pixel by the Disabled color, so icons of any color look
            // greyed out.
            item.Icon.SetColorFilter(new Android.Graphics.Color(ColorHelper.GetColor(Resource.Color.Disabled)), PorterDuff.Mode.Multiply);
        }
    }
}
