/*
 * Gives the element's container a shadow by raising its elevation to the shared ShadowEffect's
 * DistanceY, and turns off clipping of children and padding on the container.
 */
using Android.Graphics;
using Android.Graphics.Drawables;
using TellaLor.UI.View;
using System;
using System.Linq;
using Xamarin.Forms.Platform.Android;

namespace TellaLor.Droid
{
    public class DroidShadowEffect : DroidBasePlatformEffect
    {
        protected override void OnAttached()
        {
            try
            {
                var effect = (ShadowEffect)Element.Effects.FirstOrDefault(e => e is ShadowEffect);
                if (effect != null)
                {
                    float distance = effect.DistanceY;
                    // Elevation is in pixels, so DistanceY is applied without density scaling.
                    Container.Elevation = distance;

                    GradientDrawable myBoxDrawable = new GradientDrawable();
                    // A plain ColorDrawable background is swapped for a GradientDrawable of the
                    // same color; any other background, or none, is left as it is.
                    if (Container.Background is ColorDrawable tmpDrawable)
                    {
                        Color underlyingColor = tmpDrawable.Color;
                        myBoxDrawable.SetColor(underlyingColor);
                        Container.SetBackground(myBoxDrawable);
                    }
                    Container.SetClipToPadding(false);
                    Container.SetClipChildren(false);
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Cannot set property on attached control. Error: {0}", ex.Message);
            }
        }

        protected override void OnDetached()
        {
        }
    }
}
