using Autofac;
using TellaLor.Core;
using TellaLor.UI.View;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

[assembly: XamlCompilation(XamlCompilationOptions.Compile)]

namespace TellaLor.UI
{
    public class App : Application
    {
        public enum FormsPages { Home, Login }

        /// <summary>
        /// MainPage is the drawer host, made at once from the container's services. Both pages show
        /// it; its detail is the home page.
        /// </summary>
        public App(FormsPages page)
        {
            MainPage = AppSettings.Instance.IoCContainer.Resolve<MainMasterDetail>();
        }

        public void ClearMainPage()
        {
            MainPage = new ContentPage();
        }
    }
}
