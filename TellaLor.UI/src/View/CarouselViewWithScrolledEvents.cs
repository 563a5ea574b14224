/*
 * Carousel view that attaches a ScrolledEventsEffect when constructed and exposes a Scrolled
 * event, which any caller raises through the public RaiseScrolled, passing whether the scroll has
 * ended.
 */
using System;
using Xamarin.Forms;

namespace TellaLor.UI.View
{
    public class CarouselViewWithScrolledEvents : CarouselView
    {
        public event EventHandler<ScrollStateEventArgs> Scrolled;

        public CarouselViewWithScrolledEvents()
        {
            this.Effects.Add(new ScrolledEventsEffect());
        }

        public void RaiseScrolled(bool ended)
        {
            // Does nothing when no handler is subscribed.
            this.Scrolled?.Invoke(this, new ScrollStateEventArgs(ended));
        }

        public class ScrollStateEventArgs : EventArgs
        {
            public bool Ended { get; protected set; }

            public ScrollStateEventArgs(bool ended)
            {
                Ended = ended;
            }
        }
    }
}
