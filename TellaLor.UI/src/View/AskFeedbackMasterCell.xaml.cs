using System;
using System.Threading.Tasks;
using Autofac;
using Landedor.ApiClient;
using TellaLor.Core;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TellaLor.UI.View
{
    public partial class AskFeedbackMasterCell : ViewCell
    {
        /// <summary>
        /// The item currently bound to this cell. Its reset handler is moved whenever the binding
        /// context changes.
        /// </summary>
        AskFeedbackMasterDetailItem askFeedbackMasterDetailItem;
        ILoggerManager Logger { get; set; }

        /// <summary>
        /// Starts at the enum's default value until the item first raises a reset.
        /// </summary>
        public AskFeedbackState AskFeedbackState { get; private set; }

        public AskFeedbackFirstQuestionAnswer AskFeedbackFirstQuestionAnswer { get; private set; }

        public AskFeedbackMasterCell()
        {
            InitializeComponent();

            this.Logger = TellaLor.Core.AppSettings.Instance.IoCContainer.Resolve<ILoggerManager>();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Detaching from the old item first stops a recycled cell from being reset by an item
            // it no longer shows.
            if (askFeedbackMasterDetailItem != null)
                askFeedbackMasterDetailItem.ResetUIHandler -= AskFeedbackMasterDetailItem_ResetUI;

            askFeedbackMasterDetailItem = this.BindingContext as AskFeedbackMasterDetailItem;
            if (askFeedbackMasterDetailItem != null)
				askFeedbackMasterDetailItem.ResetUIHandler += AskFeedbackMasterDetailItem_ResetUI;
        }

        private void AskFeedbackMasterDetailItem_ResetUI()
        {
            //reset displays to first view
            this.AskFeedbackState = AskFeedbackState.FirstQuestionShown;
            // Clearing the answer means a later second-question answer sends no store or feedback
            // message until the first question is answered again.
            this.AskFeedbackFirstQuestionAnswer = AskFeedbackFirstQuestionAnswer.None;

            //reset text
            MainFeedbackLabel.Text = "Are you enjoying Landedor?";
            MainFeedbackLabel.HorizontalTextAlignment = TextAlignment.Center;

            //reset opacity
            MainFeedbackLabel.Opacity = 1;
            SecondFeedbackLabel.Opacity = 0;

            //reset visibility
            ThanksContainer.IsVisible = false;

            //reset opacity (in case the exit animation happened before we switched back to this cell)
            ThanksContainer.Opacity = 0;
            // The parent containers are restored as well, because the exit fade leaves them at
            // zero opacity.
            MainContentContainer.Opacity = 1;
            RootGridContainer.Opacity = 1;
        }

        async void Handle_Yes_Clicked(object sender, System.EventArgs e)
        {
            // The state is advanced before the awaits, so a tap during the fade is taken as an
            // answer to the second question.
            if (this.AskFeedbackState == AskFeedbackState.FirstQuestionShown) //this is the first question (are you liking the app?)
            {
                Logger.TrackEvent("ReviewFeedback", "Question1", "Yes", string.Empty);
                AskFeedbackState = AskFeedbackState.SecondQuestionShown;
                AskFeedbackFirstQuestionAnswer = AskFeedbackFirstQuestionAnswer.Yes;

                //Animate changing questions
                await MainFeedbackLabel.FadeTo(0, 700, null);
                // The pause between the fade-out and the fade-in keeps the two labels from
                // overlapping.
                await Task.Delay(200);
                await SecondFeedbackLabel.FadeTo(1, 700, null);

                Logger.TrackEvent("ReviewFeedback", "Question2", "Shown", DateTime.Now.ToString());
            }
            else if (AskFeedbackState == AskFeedbackState.SecondQuestionShown) //the answer to the second question at this point is "yes"
            {
                Logger.TrackEvent("ReviewFeedback", "Question2", "Yes", string.Empty);
                AskFeedbackState = AskFeedbackState.ThanksShown;
                // Set before the animations, so the question is not offered again even if the cell
                // is left mid-animation.
                AppSettings.Instance.ShowAskFeedbackQuestion = false;

                //show thanks card
                var apiClient = TellaLor.Core.AppSettings.Instance.IoCContainer.Resolve<IApiClient>();
                // Branding is fetched only when no program name is set yet, before the thanks card
                // is shown.
                if (string.IsNullOrWhiteSpace(TellaLor.Core.AppSettings.Instance.ProgramName))
                {
                    await apiClient.GetBrandingAsync();
                }

                await MainContentContainer.FadeTo(0, 700, null);
                await Task.Delay(200);
                ThanksContainer.IsVisible = true;
                await ThanksContainer.FadeTo(1, 700, null);

                //close question/thanks container after the user has a moment to see the thanks
                await Task.Delay(500);
                // The whole cell fades out, and only a later reset brings it back.
                await RootGridContainer.FadeTo(0, 700, null);

                // Which follow-up message is sent depends on the first answer, not the second.
                // With the None answer, no message is sent. Both are sent as the drawer page,
                // the sender MainActivity listens to.
                if (AskFeedbackFirstQuestionAnswer == AskFeedbackFirstQuestionAnswer.Yes)
                {
                    //user likes the app
                    MessagingCenter.Send(MainMasterDetail.Instance.masterPage, "AllowUserToAddStoreReview");
                }
                else if (AskFeedbackFirstQuestionAnswer == AskFeedbackFirstQuestionAnswer.No)
                {
                    //user doesn't like the app
                    MessagingCenter.Send(MainMasterDetail.Instance.masterPage, "AllowUserToSendBadReview");
                }
            }
        }

        async void Handle_No_Clicked(object sender, System.EventArgs e)
        {
            if (this.AskFeedbackState == AskFeedbackState.FirstQuestionShown) //this is the first question (are you liking the app?)
            {
                // Follows the same path as Yes, recording No as the first answer.
                Logger.TrackEvent("ReviewFeedback", "Question1", "No", string.Empty);
                AskFeedbackState = AskFeedbackState.SecondQuestionShown;
                AskFeedbackFirstQuestionAnswer = AskFeedbackFirstQuestionAnswer.No;

                //Animate changing questions
                await MainFeedbackLabel.FadeTo(0, 700, null);
                await Task.Delay(200);
                await SecondFeedbackLabel.FadeTo(1, 700, null);

                Logger.TrackEvent("ReviewFeedback", "Question2", "Shown", DateTime.Now.ToString());
            }
            else if (this.AskFeedbackState == AskFeedbackState.SecondQuestionShown) //the answer to the second question at this point is "no"
            {
                Logger.TrackEvent("ReviewFeedback", "Question2", "No", string.Empty);
                AskFeedbackState = AskFeedbackState.ThanksShown;
                // Answering No to the second question hides the card but sends no follow-up
                // message.
                TellaLor.Core.AppSettings.Instance.ShowAskFeedbackQuestion = false;

                //show thanks card
                await MainContentContainer.FadeTo(0, 700, null);
                await Task.Delay(200);
                ThanksContainer.IsVisible = true;
                await ThanksContainer.FadeTo(1, 700, null);

                //close question/thanks container after the user has a moment to see the thanks
                await Task.Delay(500);
                await RootGridContainer.FadeTo(0, 700, null);
            }
        }
    }
}
