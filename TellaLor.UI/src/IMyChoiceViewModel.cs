/*
 * Contract for a view model exposing two commands for viewed messages and a MaxPointsForReco
 * string for binding.
 */
using System.Windows.Input;
using Landedor.ApiClient.Model;

namespace TellaLor.UI
{
    public interface IMyChoiceViewModel
    {
        ICommand UserViewedWelcomeMessage { get; }
        string MaxPointsForReco { get; }
        ICommand UserViewedLimitMessage { get; }
    }
}
