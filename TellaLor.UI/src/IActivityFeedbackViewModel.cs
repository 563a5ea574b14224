/*
 * Contract for a feedback view model: the FeedbackResponse already recorded, plus commands for
 * closing, answering yes or no, and animation completion.
 */
using System.Windows.Input;
using Landedor.ApiClient.Model;
using TellaLor.UI.View;
using Xamarin.Forms;

namespace TellaLor.UI
{
    public interface IActivityFeedbackViewModel
    {
        FeedbackResponse FeedbackGiven { get; }
        ICommand SendClosed { get; }
        ICommand SendYes { get; }
        ICommand SendNo { get;  }
        ICommand AnimationFinished { get; }
    }
}
