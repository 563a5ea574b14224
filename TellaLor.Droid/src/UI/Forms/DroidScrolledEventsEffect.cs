/*
 * Attaches a scroll listener to the RecyclerView behind a CarouselViewWithScrolledEvents, so its
 * scrolls reach that element. The listener is removed on detach. A failure while attaching is
 * logged as a warning instead of being thrown.
 */
using System;
using Android.Support.V7.Widget;
using Landedor.ApiClient;
using static Landedor.ApiClient.Analytics.LogEnums;
using TellaLor.UI.View;
using Xamarin.Forms;
using static Xamarin.Forms.Application;

namespace TellaLor.Droid.UI.Forms
{
    public class DroidScrolledEventsEffect : DroidBasePlatformEffect
    {
        DroidCarouselViewScrollListener droidCarouselViewScrollListener;

        protected override void OnAttached()
        {
            try
            {
                // get recyclerview - CarouselView uses RecyclerView internally
                var recyclerview = Control as RecyclerView;

                // If Control is not a RecyclerView, the call below throws. The catch then logs the
                // failure and no listener is attached.
                droidCarouselViewScrollListener = 
                    new DroidCarouselViewScrollListener(Element as CarouselViewWithScrolledEvents);
                recyclerview.AddOnScrollListener(droidCarouselViewScrollListener);
            }
            catch (Exception e)
            {
                Logger.Report(e, new System.Collections.Generic.Dictionary<string, string> { { "Message", "couldn't add CarouselView Scroll Listener" } }, Severity.Warning);
            }
        }

        /// <summary>
        /// The listener added on attach is removed again.
        /// </summary>
        protected override void OnDetached()
        {
            (Control as RecyclerView)?.RemoveOnScrollListener(droidCarouselViewScrollListener);
        }

        /// <summary>
        /// Property changes are ignored, because the listener is set up once when the effect
        /// attaches.
        /// </summary>
        protected override void OnElementPropertyChanged(System.ComponentModel.PropertyChangedEventArgs args)
        {
        }
    }
}
