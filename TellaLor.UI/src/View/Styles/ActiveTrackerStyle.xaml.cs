/*
 * Resource dictionary that loads its XAML styles, then adds a brand color from the app settings.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TellaLor.Core;

namespace TellaLor.UI.View.Styles
{
    public partial class ActiveTrackerStyle : ResourceDictionary
    {
        public ActiveTrackerStyle()
        {
            InitializeComponent();
            // Done after InitializeComponent, so it replaces any BrandColor that the XAML
            // declares.
            this["BrandColor"] = Xamarin.Forms.Color.FromHex(AppSettings.Instance.BrandedColor);
        }
    }
}
