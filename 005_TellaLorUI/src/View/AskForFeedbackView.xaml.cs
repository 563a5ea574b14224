using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TellaLor.UI.View
{
    [XamlFilePath("View/AskForFeedbackView.xaml")]
    public partial class AskForFeedbackView : ContentView
    {
        /// <summary>
        /// Receives true when the user taps Yes and false when they tap No.
        /// </summary>
        public delegate void FeedbackDelegate(bool useful);

        public AskForFeedbackView.FeedbackDelegate Delegate { get; set; }

        public AskForFeedbackView()
        {
            InitializeComponent();

            WasThisUsefulLabel.Text = Strings.FeedbackTitle;

            YesFeedbackButton.Text = Strings.YesFeedbackButtonTitle;
            YesFeedbackButton.Clicked += YesFeedbackButtonClicked;

            NoFeedbackButton.Text = Strings.NoFeedbackButtonTitle;
            NoFeedbackButton.Clicked += NoFeedbackButtonClicked;
        }

        void YesFeedbackButtonClicked(object sender, EventArgs e)
        {
            // Delegate is invoked without a null check, so it must be assigned before either
            // button can be tapped.
            Delegate(true);
        }

        void NoFeedbackButtonClicked(object sender, EventArgs e)
        {
            Delegate(false);
        }
    }
}
