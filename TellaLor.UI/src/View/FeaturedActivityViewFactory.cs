/*
 * Builds the carousel card for a featured activity. Each call makes a new FeaturedActivityCard
 * bound to its item, so the card's bindings read straight from the model.
 */
using Landedor.ApiClient;
using Landedor.ApiClient.Model;
using Xamarin.Forms;

namespace TellaLor.UI.View
{
    public class FeaturedActivityViewFactory : IItemViewFactory<FeaturedActivityCard, FeaturedActivity>
    {
        public FeaturedActivityViewFactory(ILoggerManager loggerManager)
        {
        }

        public FeaturedActivityCard CreateItemView(FeaturedActivity item, ItemViewDelegate<FeaturedActivity> viewDelegate, CarouselView carouselView)
        {
            return new FeaturedActivityCard { BindingContext = item };
        }
    }
}
