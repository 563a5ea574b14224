/*
 * A feedback-thanks view whose label text comes from Strings.ThanksForFeedbackTitle.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TellaLor.UI.View
{
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class ThanksForFeedbackView : ContentView
	{
		public ThanksForFeedbackView ()
		{
			InitializeComponent ();

            // This runs after InitializeComponent because that call creates
            // ThanksForFeedbackLabel.
            ThanksForFeedbackLabel.Text = Strings.ThanksForFeedbackTitle;
		}
	}
}
