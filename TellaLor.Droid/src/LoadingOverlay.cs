/*
 * Dims a Xamarin.Forms grid with a translucent black native layer that shows a centred message and
 * a spinner. Show adds the layer to the grid. Hide fades the label and spinner, and the
 * end-of-animation callback then fades the whole layer and removes it from both the Android view
 * tree and the grid, so a later Show can add it again.
 */
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;

using TellaLor.Core;
using TellaLor.Droid.Helpers;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

using Color = Android.Graphics.Color;
using ProgressBar = Android.Widget.ProgressBar;

namespace TellaLor.Droid
{
    /// <summary>
    /// An Overlay for displaying a loading animator and but text above thw forms content
    /// </summary>
    public class LoadingOverlay : LinearLayout,
        global::Android.Views.Animations.Animation.IAnimationListener
    {
        private TextView loadingLabel;
        private ProgressBar progress;
        /// <summary>
        /// The Forms grid the overlay is added to and removed from; its child count decides whether
        /// Show does anything.
        /// </summary>
        private Grid FormsParent;

        public LoadingOverlay(Context context, Grid parent) : base(context)
        {
            this.FormsParent = parent;

            LayoutParameters = new LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent);
            SetBackgroundColor(Color.Black);
            // 0.6 is also the start value of the final fade in OnAnimationEnd, so the layer fades
            // out from the dimness it already has.
            Alpha = 0.6f;

            Orientation = Android.Widget.Orientation.Vertical;
            SetGravity(GravityFlags.Center);
            loadingLabel = new TextView(context)
            {
                Gravity = GravityFlags.Center,
            };
            loadingLabel.SetTextColor(Color.White);
            loadingLabel.TextSize = 27;
            loadingLabel.ApplyFontStyle(FontExtensions.FontStyle.OpenSansRegular);
            var loadingLabelParams = new LinearLayout.LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent)
            {
                TopMargin = 50
            };

            progress = new ProgressBar(context);
            progress.IndeterminateDrawable.SetColorFilter(Color.White, PorterDuff.Mode.Multiply);
            // The 50-unit top margin is on the spinner, spacing it below the label, which is added
            // first and so sits above it.
            progress.LayoutParameters = loadingLabelParams;
            AddView(loadingLabel);
            AddView(progress);
        }

        public void Show(string labelText = null)
        {
            // More than one child means the overlay, or some other view, is already on the grid,
            // so the call is ignored and the current label stays.
            if (FormsParent.Children.Count > 1)
                return;
            FormsParent.Children.Add(this);
            // A hidden overlay shown again starts from the state the constructor gives it.
            ClearAnimation();
            loadingLabel.Visibility = ViewStates.Visible;
            progress.Visibility = ViewStates.Visible;

            // With no label given, a random entry from the updating messages is treated as a
            // string resource name and shown in the device language.
            if (labelText == null)
                labelText = $"{ResourceHelper.Localize(Utilities.GetRandomEntry(Utilities.UpdatingMessages))}";

            loadingLabel.Text = $"{labelText}";
        }

        public void Hide()
        {
            var fadeText = AnimationUtils.LoadAnimation(Context, Resource.Animation.fade_out_loading);

            var fadeRing = AnimationUtils.LoadAnimation(Context, Resource.Animation.fade_out_rotating_ring);

            // Only the label's fade reports its end, so the next step follows that animation's
            // timing, not the spinner's.
            fadeText.SetAnimationListener(this);

            loadingLabel.StartAnimation(fadeText);
            progress.StartAnimation(fadeRing);
        }

        public void OnAnimationEnd(Android.Views.Animations.Animation animation)
        {
            // An AlphaAnimation ending, such as the overlay's own fade built below, hides the
            // children and removes the overlay; any other animation ending here starts that fade.
            if (animation as AlphaAnimation != null)
            {
                loadingLabel.Visibility = ViewStates.Gone;
                progress.Visibility = ViewStates.Gone;

                this.RemoveFromParent();
                // The grid's wrapper goes too, so the next Show counts no overlay.
                FormsParent.Children.Remove(FormsParent.Children.OfType<NativeViewWrapper>().FirstOrDefault(w => w.NativeView == this));
            }
            else
            {
                var fadeAnimation = new AlphaAnimation(0.6f, 0.0f);
                fadeAnimation.Duration = 500;
                // FillAfter keeps the overlay at alpha 0 after the 500 ms fade until it is
                // removed; the ClearAnimation call in Show undoes this.
                fadeAnimation.FillAfter = true;
                fadeAnimation.SetAnimationListener(this);
                StartAnimation(fadeAnimation);
            }
        }

        public void OnAnimationRepeat(Android.Views.Animations.Animation animation)
        {
        }

        public void OnAnimationStart(Android.Views.Animations.Animation animation)
        {
        }
    }
}
