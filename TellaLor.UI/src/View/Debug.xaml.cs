/*
 * Code-behind for a XAML page whose content comes entirely from its compiled markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TellaLor.UI.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Debug : ContentPage
    {
        public Debug()
        {
            InitializeComponent();
        }
    }
}
