using Android.Content;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace TellaLor.Droid
{
    /// <summary>
    /// Button renderer that left-aligns its text while keeping it vertically centred, in place of
    /// the default centred text.
    /// </summary>
    public class DroidMenuButtonRenderer : ButtonRenderer
    {
        public DroidMenuButtonRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
            base.OnElementChanged(e);

            // Programmatically set the 'Gravity' which can't be set with an xml file
            // for some reason.  Default instead of centered is to left align.
            if (this.Control != null)
            {
                // Control is only set once a native view exists, so the gravity is applied after
                // the base call has created it.
                Control.Gravity = Android.Views.GravityFlags.Left | Android.Views.GravityFlags.CenterVertical;
            }
        }
    }
}
