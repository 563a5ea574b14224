/*
 * Gives the view a rounded, filled background taken from the shared CircleViewEffect on the
 * element, with the fill color chosen by its Active flag; failures are reported to the logger
 * instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using TellaLor.UI.View;
using Landedor.ApiClient.Analytics;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace TellaLor.Droid
{
    [Preserve(AllMembers = true)]
    public class DroidCircleEffect : DroidBasePlatformEffect
    {
        protected override void OnAttached()
        {
            try
            {
                var effect = (CircleViewEffect)Element.Effects.FirstOrDefault(e => e is CircleViewEffect);
                if (effect != null)
                {
                    // Radius is in density-independent units and is scaled to pixels here; for
                    // example, a radius of 20 at density 2.0 gives 40 pixels.
                    var viewRadius = Android.Content.Res.Resources.System.DisplayMetrics.Density * effect.Radius;
                    GradientDrawable shape = new GradientDrawable();
                    shape.SetCornerRadius((float)viewRadius);
                    shape.SetColor(effect.Active ? effect.ActiveColor.ToAndroid().ToArgb() : effect.InactiveColor.ToAndroid().ToArgb());
                    Container.SetBackground(shape);
                }
            }
            catch (Exception ex)
            {
                Logger.Report(ex, new Dictionary<string, string> { { "message", "Cannot apply effect DroidCircleEffect." } }, LogEnums.Severity.Error);
            }
        }

        /// <summary>
        /// The background set in OnAttached stays in place after the effect is removed.
        /// </summary>
        protected override void OnDetached()
        {

        }
    }
}
