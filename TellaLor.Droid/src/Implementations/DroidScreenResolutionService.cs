/*
 * Converts raw pixels to density-independent units and delegates font sizing to a double
 * extension, both for shared layout code.
 */
using Android.Content;
using Android.Content.Res;
using Android.Util;
using TellaLor.Core;
using TellaLor.Droid.Helpers;

namespace TellaLor.Droid.Implementations
{
    public class DroidScreenResolutionService : IScreenResolutionService
    {
        //https://forums.xamarin.com/discussion/67107/getting-iphone-x-display-factors-measurements
        //https://developer.android.com/training/multiscreen/screendensities.html#TaskUseDP
        public double ConvertFromPixels(double pixels)
        {
            var density = (double)Resources.System.DisplayMetrics.DensityDpi;
            // Scales by the 160 dpi baseline. For example, at 480 dpi, 300 px becomes 300 * 160 /
            // 480 = 100.
            return pixels * DisplayMetrics.DensityDefault / density;
        }

        public double GetScreenFontSize(double fontSize)
        {
            return fontSize.GetScreenFontSize();
        }
    }
}
