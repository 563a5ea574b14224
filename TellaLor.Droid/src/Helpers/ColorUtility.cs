using TellaLor.Core;
using TellaLor.Droid.Helpers;

namespace TellaLor.Droid
{
    public static class ColorUtility
    {
        /// <summary>
        /// The employer's brand colour as "#RRGGBB", else the app's header colour.
        /// </summary>
        public static string BrandColor()
        {
            return AppSettings.Instance.BrandedColor ?? "#" + ColorHelper.GetColor(Resource.Color.LandedorHeader).ToString("X8");
        }
    }
}
