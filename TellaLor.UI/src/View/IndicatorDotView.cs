/*
 * Tappable position indicator: the constructor sizes the view to the given diameter, wires the
 * optional tap command, takes its colors from ActiveTrackerStyle and attaches a CircleViewEffect
 * with radius and colors. Changing Active updates that effect, removes and re-adds it, and
 * remeasures.
 */
using System;
using Xamarin.Forms;
using TellaLor.Core;
using TellaLor.UI.View.Styles;

namespace TellaLor.UI.View
{
    public class IndicatorDotView : Xamarin.Forms.View
    {
        public String Title { get; set; }
        //For identifying which position this index is in
        public int Index { get; set; }

        Color ActiveColor = Color.DarkGray;
        Color InactiveColor = Color.LightGray;
        CircleViewEffect effect = new CircleViewEffect()
        {
            Radius = 5,
            ActiveColor = Color.DarkGray,
            InactiveColor = Color.LightGray,
        };

        private bool active = false;
        public bool Active
        {
            get => active;
            set
            {
                if (value != active)
                {
                    active = value;
                    effect.Active = active;
                    // Relies on the circle effect being at index 0 of Effects, as added in the
                    // constructor.
                    this.Effects.RemoveAt(0);
                    this.Effects.Add(effect);
                    this.InvalidateMeasure();
                }
            }
        }

        protected virtual string AutomationIdKey => "IndicatorDotView";

        public IndicatorDotView(double diameter = 10, Command clicked = null, bool forDarkMode = false) : base()
        {
            var styles = new ActiveTrackerStyle();
            GestureRecognizers.Add(new TapGestureRecognizer() { Command = clicked });
            ActiveColor = styles.Get<Color>("PrimaryText");
            InactiveColor = styles.Get<Color>("DotGray");

            // In dark mode the colors swap, so the active dot uses DotGray.
            effect.ActiveColor = forDarkMode ? InactiveColor : ActiveColor;
            effect.InactiveColor = forDarkMode ? ActiveColor : InactiveColor;

            this.MinimumWidthRequest = diameter;
            this.MinimumHeightRequest = diameter;
            this.HeightRequest = diameter;
            this.WidthRequest = diameter;

            // AutomationIdKey is virtual, so a subclass such as IndicatorDashView sets its own id
            // here.
            AutomationId = AutomationIdKey;
            // Half the diameter, 5 for the default 10.
            effect.Radius = (diameter / 2);
            this.Effects.Add(effect);
        }
    }
}
