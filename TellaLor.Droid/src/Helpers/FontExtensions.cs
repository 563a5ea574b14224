/*
 * Sets Android text views to one of three bundled fonts and scales a font size to the device's
 * screen. ApplyFontStyle maps the enum to a cached Typeface through GetFontStyle.
 * GetScreenFontSize averages a width-based and a density-based measure, clamps the result to
 * 75–125, and treats it as a percentage of the requested size.
 */
using Android.Widget;
using Android.Graphics;
using Android.Util;
using Plugin.CurrentActivity;

namespace TellaLor.Droid.Helpers
{
    public static class FontExtensions
    {
        /// <summary>
        /// Always applies the Normal style, so any bold look comes from the Montserrat-Bold file
        /// itself and not from a synthetic style.
        /// </summary>
        public static void ApplyFontStyle(this TextView textView, FontStyle fontStyle)
        {
            textView.SetTypeface(GetFontStyle(fontStyle), TypefaceStyle.Normal);
        }

        public enum FontStyle
        {
            MontserratRegular,
            MontserratBold,
            OpenSansRegular,
        }

        /// <summary>
        /// The three typefaces are loaded once for the class from the assets of the activity that
        /// is current when the class is initialized, so an activity must be current by then.
        /// </summary>
        static Typeface montserratRegular =
            Typeface.CreateFromAsset(CrossCurrentActivity.Current.Activity.Assets, "fonts/Montserrat-Regular.ttf");

        static Typeface montserratBold =
            Typeface.CreateFromAsset(CrossCurrentActivity.Current.Activity.Assets, "fonts/Montserrat-Bold.ttf");

        static Typeface openSansRegular =
            Typeface.CreateFromAsset(CrossCurrentActivity.Current.Activity.Assets, "fonts/OpenSans-Regular.ttf");

        /// <summary>
        /// Only the three declared values are mapped; any other value cast to FontStyle returns
        /// null.
        /// </summary>
        private static Typeface GetFontStyle(FontStyle fontStyle)
        {
            Typeface toReturn = null;

            switch (fontStyle)
            {
                case FontStyle.MontserratRegular:
                    toReturn = montserratRegular;
                    break;
                case FontStyle.MontserratBold:
                    toReturn = montserratBold;
                    break;
                case FontStyle.OpenSansRegular:
                    toReturn = openSansRegular;
                    break;
            }

            return toReturn;
        }

        /// <summary>
        /// For example, WidthPixels 720 gives 720 / 7.2 = 100 and Xdpi 268.941 gives 100, so the
        /// average is 100 and a size of 16 stays 16. A wider screen that averages 150 is clamped to
        /// 125, and 16 becomes 20.
        /// </summary>
        public static double GetScreenFontSize(this double actualSize)
        {
            double MAX_SCREEN_SIZE = 125.0;
            double MIN_SCREEN_SIZE = 75.0;
            // these values come from
            // http://docs.telerik.com/xamarin/getting-started/android-specific-issues/android-screen-fragmentation
            double BASE_SCREEN_WIDTH_DIP = 7.2;
            double BASE_SCREEN_DENSITY_DPI = 2.68941;

            var context = Android.App.Application.Context;

            // get a device metrics object
            DisplayMetrics displayMetrics = context.Resources.DisplayMetrics;

            // base our font on the smaller of: width and density for correct text sizes
            // when switching between portrait and landscape
            // when switching to devices with varying screen sizes
            var screenWidthDp = displayMetrics.WidthPixels / BASE_SCREEN_WIDTH_DIP;
            var screenDensityDpi = displayMetrics.Xdpi / BASE_SCREEN_DENSITY_DPI;
            var baseScreenSize = (screenWidthDp + screenDensityDpi) / 2;

            // limit the offset that should be subtracted from the font size
            if (baseScreenSize > MAX_SCREEN_SIZE)
            {
                baseScreenSize = MAX_SCREEN_SIZE;
            }
            else if (baseScreenSize < MIN_SCREEN_SIZE)
            {
                baseScreenSize = MIN_SCREEN_SIZE;
            }

            return ((actualSize * baseScreenSize) / 100);
        }
    }
}
