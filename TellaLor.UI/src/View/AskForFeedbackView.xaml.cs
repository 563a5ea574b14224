/*
 * Shows a yes-or-no feedback prompt with localized text, and each button tap reports the answer
 * once through the Delegate property, true for Yes and false for No.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TellaLor.UI.View
{
    public partial class AskForFeedbackView : ContentView
    {
        /// <summary>
        /// Receives true when the user taps Yes and false when they tap No.
        /// </summary>
        public delegate void FeedbackDelegate(bool useful);

        /// <summary>
        /// Optional; while it is null, taps on either button are ignored.
        /// </summary>
        public AskForFeedbackView.FeedbackDelegate Delegate { get; set; }

        public AskForFeedbackView()
        {
            // Must run first, as the named elements used below are null until it does.
            InitializeComponent();

            WasThisUsefulLabel.Text = Strings.FeedbackTitle;

            YesFeedbackButton.Text = Strings.YesFeedbackButtonTitle;
            YesFeedbackButton.Clicked += YesFeedbackButtonClicked;

            NoFeedbackButton.Text = Strings.NoFeedbackButtonTitle;
            NoFeedbackButton.Clicked += NoFeedbackButtonClicked;
        }

        void YesFeedbackButtonClicked(object sender, EventArgs e)
        {
            Delegate?.Invoke(true);
        }

        void NoFeedbackButtonClicked(object sender, EventArgs e)
        {
            Delegate?.Invoke(false);
        }
    }
}
