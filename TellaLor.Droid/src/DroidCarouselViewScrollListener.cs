/*
 * Turns RecyclerView scroll-state changes into calls on the carousel view given to the
 * constructor: true when scrolling comes to rest, false when the user starts dragging.
 */
using Android.Support.V7.Widget;
using TellaLor.UI.View;

namespace TellaLor.Droid
{
    public class DroidCarouselViewScrollListener : RecyclerView.OnScrollListener
    {

        private CarouselViewWithScrolledEvents carouselView;

        public DroidCarouselViewScrollListener(CarouselViewWithScrolledEvents CarouselView)
        {
            carouselView = CarouselView;
        }

        public override void OnScrollStateChanged(RecyclerView recyclerView, int newState)
        {
            switch (newState)
            {
                // Settling is not handled, so after a fling the carousel hears false on the drag
                // and true only when motion stops.
                case RecyclerView.ScrollStateIdle:
                    carouselView.RaiseScrolled(true);
                    break;
                case RecyclerView.ScrollStateDragging:
                    carouselView.RaiseScrolled(false);
                    break;
            }
        }
    }
}
