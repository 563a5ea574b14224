/*
 * Indicator built on IndicatorDotView, with the height passed as the dot diameter and then widened
 * to nine times it. The default height 5 gives a 5 by 45 view with effect radius 2.5.
 */
using TellaLor.UI.View.Styles;
using Xamarin.Forms;

namespace TellaLor.UI.View
{
    public class IndicatorDashView : IndicatorDotView
    {
        protected override string AutomationIdKey => "IndicatorDashView";

        public IndicatorDashView(double height = 5, Command clicked = null, bool forDarkMode = false) :
            base(height, clicked, forDarkMode)
        {
            var styles = new ActiveTrackerStyle();
            var multiplier = 9;
            this.MinimumWidthRequest = (height * multiplier);
            this.WidthRequest = (height * multiplier);
        }
    }
}
