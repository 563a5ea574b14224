/*
 * Page that creates its carousel view model lazily on first access and uses that one instance as
 * binding context for both the page and PositionIndicator. The view model gets the
 * FeaturedActivitiesCarousel control, a view factory, a featured-activities service resolved from
 * the Autofac container, the logger, and the page size.
 */
using Autofac;
using Landedor.ApiClient;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;
using TellaLor.Core;

namespace TellaLor.UI.View
{
    public partial class FeaturedActivitiesView : ContentPage
    {
        IApiClient apiClient;
        ILoggerManager loggerManager;

        FeaturedActivitiesCarouselViewModel featuredActivitiesCarouselViewModel { get; set; }
        public FeaturedActivitiesCarouselViewModel FeaturedActivitiesCarouselViewModel
        {
            get
            {
                // Built once; later reads return the same instance.
                if (featuredActivitiesCarouselViewModel == null)
                {
                    featuredActivitiesCarouselViewModel =
                    new FeaturedActivitiesCarouselViewModel(
                        FeaturedActivitiesCarousel,
                        new FeaturedActivityViewFactory(loggerManager),
                        AppSettings.Instance.IoCContainer.Resolve<IFeaturedActivitiesService>(),
                        loggerManager,
                        new Size(Width, Height));
                }
                return featuredActivitiesCarouselViewModel;
            }
        }

        public FeaturedActivitiesView(IApiClient apiClient, ILoggerManager loggerManager)
        {
            // Must run before the view model is first read, because the getter passes the
            // XAML-created FeaturedActivitiesCarousel control.
            InitializeComponent();
            this.apiClient = apiClient;
            this.loggerManager = loggerManager;

            // Set the binding context for the page
            BindingContext = FeaturedActivitiesCarouselViewModel;
            PositionIndicator.BindingContext = FeaturedActivitiesCarouselViewModel;
        }
    }
}
