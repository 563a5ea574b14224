/*
 * Code-behind for a XAML list cell; the constructor loads the layout, then fixes the row height.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TellaLor.UI.View
{
    public partial class SmallMasterCell : ViewCell
    {
        public SmallMasterCell()
        {
            InitializeComponent();
            // Set after the XAML loads, so the cell's height is 49.
            this.Height = 49;
        }
    }
}
