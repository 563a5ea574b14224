/*
 * Keeps a featured-activity carousel in step with IFeaturedActivitiesService by swapping in its
 * FeaturedActivities at construction and again whenever the service raises a change for that
 * property. It also exposes the item titles and a tap command that a position indicator can bind
 * to. Whenever Count changes, an ItemTitles change is raised too, so bound titles are rebuilt from
 * the current Items.
 */
using System.Collections.Generic;
using System.Threading;
using TellaLor.Core;
using Landedor.ApiClient;
using Landedor.ApiClient.Model;
using TellaLor.UI.View;
using Xamarin.Forms;

namespace TellaLor.UI.View
{
	public class FeaturedActivitiesCarouselViewModel : BaseCarouselViewModel<FeaturedActivityCard, FeaturedActivity>
	{
		IFeaturedActivitiesService FeaturedActivitiesService;

		public FeaturedActivitiesCarouselViewModel(CarouselViewWithScrolledEvents featuredActivityCarousel, IItemViewFactory<FeaturedActivityCard, FeaturedActivity> itemViewFactory, IFeaturedActivitiesService featuredActivitiesService, ILoggerManager loggerManager, Size parentSize)
			: base(featuredActivityCarousel, itemViewFactory, loggerManager, parentSize)
		{
			FeaturedActivitiesService = featuredActivitiesService;
			// The titles follow the list, and are refreshed before the indicator sees the new Count.
			PropertyChanged += (sender, e) =>
			{
				if (e.PropertyName == nameof(Count))
					OnPropertyChanged(nameof(ItemTitles));
			};
			// This loads the initial list. The handler below handles only later changes, so
			// without this call the carousel would stay empty until the service next changed.
			SwapToItems(FeaturedActivitiesService.FeaturedActivities, new CancellationTokenSource().Token);

			FeaturedActivitiesService.PropertyChanged += (sender, e) =>
			{
				if (e.PropertyName == nameof(FeaturedActivitiesService.FeaturedActivities))
				{
					SwapToItems(FeaturedActivitiesService.FeaturedActivities, new CancellationTokenSource().Token);
				}
			};
		}

		protected List<string> itemTitles { get; set; }
		public List<string> ItemTitles
		{
			get
			{
				// Every read rebuilds the titles from Items, in item order. It returns the same
				// list instance, cleared and refilled, rather than a new list.
				if (itemTitles == null)
				{
					itemTitles = new List<string>();
				}
				else
				{
					itemTitles.Clear();
				}

				foreach (var item in Items)
				{
					itemTitles.Add(item.Title);
				}

				return itemTitles;
			}
		}

		/// <summary>
		/// A new command is built on each read. Executing it with index i, for example 2 from the
		/// indicator's third dot, moves the base carousel to position 2.
		/// </summary>
		public Command<int> ClickedCommand => new Command<int>((i) =>
		{
			dashboardCarouselView.Position = i;
		});
	}
}
