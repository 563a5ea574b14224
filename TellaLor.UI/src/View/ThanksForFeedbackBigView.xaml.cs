using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TellaLor.UI.View
{
    /// <summary>
    /// We want a full page "Thanks" message
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ThanksForFeedbackBigView : ContentView
    {
        /// <summary>
        /// Upper-cased each time the binding reads it.
        /// </summary>
        public string ThanksDescription => Strings.ThanksForFeedbackBig.ToUpper();

        public ThanksForFeedbackBigView()
        {
            InitializeComponent();

            // Binds to itself so the XAML can reach ThanksDescription.
            BindingContext = this;
        }

        /// <summary>
        /// Shows the view, then returns after 1 s; the view hides itself 0.5 s later on the UI
        /// thread.
        /// </summary>
        public async Task Play()
        {
            this.IsVisible = true;
            await Task.Delay(1000);

            Task.Run(async () =>
            {
                await Task.Delay(500);

                Device.BeginInvokeOnMainThread(() => this.IsVisible = false);
            });
        }
    }
}
