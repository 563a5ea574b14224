/*
 * Gives a Label a Clicked event by registering a tap recognizer whose handler re-raises each tap.
 */
using System;
using Xamarin.Forms;

namespace TellaLor.UI.View
{
    public class ClickableLabel : Label
    {
        public event EventHandler Clicked;

		public ClickableLabel()
        {
			var tapRecognizer = new TapGestureRecognizer();
            tapRecognizer.Tapped += TapRecognizer_Tapped;
            GestureRecognizers.Add(tapRecognizer);

        }

        /// <summary>
        /// Overrides that skip the base call stop Clicked from firing.
        /// </summary>
        protected virtual void TapRecognizer_Tapped(object sender, EventArgs e)
        {
            Clicked?.Invoke(this, EventArgs.Empty);
        }

    }
}
