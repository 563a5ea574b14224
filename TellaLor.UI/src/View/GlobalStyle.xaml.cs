/*
 * Code-behind for a XAML resource dictionary; the constructor loads its declared resources.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TellaLor.UI.View
{
    public partial class GlobalStyle : ResourceDictionary
    {
        public GlobalStyle()
        {
            InitializeComponent();
        }
    }
}
