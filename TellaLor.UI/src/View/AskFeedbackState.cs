/*
 * Enums for the feedback prompt: the answer given to the first question, and which step is
 * showing.
 */
using System.Runtime.CompilerServices;
using Landedor.ApiClient.Model;
using Xamarin.Forms;

namespace TellaLor.UI.View
{
    public enum AskFeedbackFirstQuestionAnswer
    {
        None, Yes, No
    }

    public enum AskFeedbackState
    {
        FirstQuestionShown,
        SecondQuestionShown,
        ThanksShown
    }
}
