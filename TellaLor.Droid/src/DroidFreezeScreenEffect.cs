/*
 * Freezes what is on screen by drawing a snapshot of the nearest enclosing FrameLayout over it as
 * that layout's foreground. The shared FreezeScreenEffect on the element raises StateChanged:
 * StartFreeze captures and shows the snapshot, and StopFreeze removes it. The isFreezing flag
 * makes repeated starts or repeated stops do nothing.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using TellaLor.Droid;
using TellaLor.UI.View;
using System;
using System.Linq;
using Xamarin.Forms.Platform.Android;
using static TellaLor.UI.View.FreezeScreenEffect;

namespace TellaLor.Droid
{
    [Preserve(AllMembers = true)]
    public class DroidFreezeScreenEffect : DroidBasePlatformEffect
    {
        /// <summary>
        /// Stops a second StartFreeze from capturing over an existing snapshot, and stops
        /// StopFreeze from acting when nothing is frozen.
        /// </summary>
        private bool isFreezing = false;
        /// <summary>
        /// The FrameLayout that carries the snapshot; it is set only while frozen.
        /// </summary>
        private FrameLayout FrozenView;
        private FreezeScreenEffect effect;

        protected override void OnAttached()
        {
            try
            {
                effect = (FreezeScreenEffect)Element.Effects.FirstOrDefault(e => e is FreezeScreenEffect);
                if (effect != null)
                {
                    // Nothing is done until the shared effect raises StateChanged; OnDetached
                    // removes the handler.
                    effect.StateChanged += Effect_StateChanged;
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Cannot set property on attached control. Error: {0}", ex.Message);
            }
        }

        protected override void OnDetached()
        {
            if (effect != null)
            {
                effect.StateChanged -= Effect_StateChanged;
            }
        }

        private void Effect_StateChanged(object sender, FreezeScreenEffectEventArgs e)
        {
            if (Container != null)
            {
                switch (e.State)
                {
                    case FreezeScreenEffectEventArgs.States.StartFreeze:
                        if (!isFreezing)
                        {
                            isFreezing = true;
                            // The walk starts at the container itself, so the container is used if
                            // it is a FrameLayout; otherwise the first FrameLayout ancestor is
                            // used.
                            IViewParent parent = Container;
                            while (!(parent is FrameLayout)) parent = parent.Parent;
                            FrozenView = parent as FrameLayout;
                            FrozenView.DrawingCacheEnabled = true;

                            // The cached bitmap holds what the layout shows right now; as the
                            // foreground it is drawn over the live children.
                            Bitmap b = FrozenView.GetDrawingCache(true);
                            BitmapDrawable d = new BitmapDrawable(Android.App.Application.Context.Resources, b);
                            FrozenView.Foreground = d;
                        }
                        break;
                    case FreezeScreenEffectEventArgs.States.StopFreeze:
                        if (isFreezing)
                        {
                            isFreezing = false;
                            // The foreground is cleared before the cache is destroyed because the
                            // drawable wraps the cached bitmap.
                            FrozenView.Foreground = null;
                            FrozenView.DestroyDrawingCache();
                            FrozenView = null;
                        }
                        break;
                }
            }
        }
    }
}
