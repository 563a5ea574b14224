/*
 * A Button subtype with no added behaviour, usable as its own style target.
 */
using Xamarin.Forms;

namespace TellaLor.UI.View
{
    public class MenuButton : Button
    {
        public MenuButton()
        {
		}
    }
}
