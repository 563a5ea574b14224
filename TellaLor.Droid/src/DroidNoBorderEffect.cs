/*
 * Removes the native control's padding and sets its foreground gravity to bottom when attached;
 * nothing is restored on detach.
 */
using System;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace TellaLor.Droid
{
    [Preserve(AllMembers = true)]
    public class DroidNoBorderEffect : DroidBasePlatformEffect
    {
        protected override void OnAttached()
        {
            try
            {
                // Elements without a native control are skipped.
                if (Control == null) return;

                Control.SetPadding(0, 0, 0, 0);
                Control.SetForegroundGravity(GravityFlags.Bottom);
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
