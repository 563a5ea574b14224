/*
 * Wraps a ContentView in a card with 20-unit padding, filling the width and placed at the end of
 * the vertical space, with its content swappable through CurrentView.
 */
using Xamarin.Forms;

namespace TellaLor.UI.View
{
    /// <summary>
    /// Holds content inside a card-style ContentView
    /// </summary>
    public class CardViewContainer : ContentView
    {
        public ContentView CurrentView
        {
            // Yields null when Content is not a ContentView.
            get => Content as ContentView;
            set => Content = value;
        }

        public CardViewContainer(ContentView newView)
        {
            Padding = new Thickness(20);
            HorizontalOptions = LayoutOptions.Fill;
            VerticalOptions = LayoutOptions.EndAndExpand;
            Content = newView;
        }
    }
}
