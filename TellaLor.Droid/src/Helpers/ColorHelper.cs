/*
 * Turns a color resource id into a packed ARGB int through the current activity, using the context
 * call on API 23 and later and the older Resources call below that.
 */
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Plugin.CurrentActivity;

namespace TellaLor.Droid.Helpers
{
    public class ColorHelper
    {
        public static int GetColor(int id)
        {
            if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
            {
                return CrossCurrentActivity.Current.Activity.ApplicationContext.GetColor(id);
            }
            else
            {
                return CrossCurrentActivity.Current.Activity.Resources.GetColor(id).ToArgb();
            }
        }
    }
}
