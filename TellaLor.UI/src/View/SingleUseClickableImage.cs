/*
 * An image that forwards only the first tap to ClickableImage's handling. Later taps are swallowed
 * until Reset clears the flag and allows one more.
 */
using System;
using Xamarin.Forms;

namespace TellaLor.UI.View
{
    public class SingleUseClickableImage : ClickableImage
    {
        private bool used = false;

        public SingleUseClickableImage() : base()
        {

        }

        protected override void TapRecognizer_Tapped(object sender, EventArgs e)
        {
            if(!used)
            {
                // The flag is set before the base handler runs, so a second tap arriving during
                // that handler is ignored.
                used = true;
                base.TapRecognizer_Tapped(sender, e);
            }
        }

        public void Reset()
        {
            used = false;
        }
    }
}
