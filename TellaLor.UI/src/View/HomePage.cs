using Xamarin.Forms;

namespace TellaLor.UI.View
{
    /// <summary>
    /// The drawer's detail page; the platform renders the web view in it.
    /// </summary>
    public class HomePage : ContentPage
    {
    }
}
