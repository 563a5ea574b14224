/*
 * Code-behind for a XAML resource dictionary; constructing it loads the styles the XAML declares.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TellaLor.UI.View.Styles
{
    public partial class FeaturedActivityStyle : ResourceDictionary
    {
        public FeaturedActivityStyle()
        {
            InitializeComponent();
        }
    }
}
