/*
 * A Label that picks the Open Sans font through the font-reference format each platform expects.
 * On other platforms it keeps the default font.
 */
using Xamarin.Forms;

namespace TellaLor.UI.View
{
    public class OpenSansLabel : Label
    {
        public OpenSansLabel()
        {
            switch(Device.RuntimePlatform)
            {
                case Device.iOS:
                    FontFamily = "OpenSans-Regular";
                    break;
                case Device.Android:
                    FontFamily = "fonts/OpenSans-Regular.ttf#OpenSans-Regular";
                    break;
            }
        }
    }
}
