/*
 * A ScrollView that records the most recently constructed instance in a static property. On
 * request, it scrolls to a fixed offset so content can move clear of the keyboard.
 */
using Xamarin.Forms;

namespace TellaLor.UI.View
{
    public class ScrollViewWithContentResize : ScrollView
    {

        public ScrollViewWithContentResize()
        {
            Instance = this;
        }

        public static ScrollViewWithContentResize Instance { get; private set; }

        public void KeyboardVisibility(Element element, bool visible = true)
        {
            // Both arguments are ignored. The call scrolls to y = 200 with animation, and the
            // returned task is not awaited.
            ScrollToAsync(0, 200, true);
        }
    }
}
