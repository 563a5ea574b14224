/*
 * Contract for building a ContentView-derived view for each item; the factory receives the item, a
 * callback taking a CardViewContainer and item, and the owning carousel.
 */
using TellaLor.UI.View;
using Xamarin.Forms;

namespace TellaLor.UI
{
	public delegate void ItemViewDelegate<TItem>(CardViewContainer oldView, TItem item);

	public interface IItemViewFactory<TItemView, TItem> where TItemView : ContentView
	{
		TItemView CreateItemView(TItem item, ItemViewDelegate<TItem> viewDelegate, CarouselView carouselView);
	}
}
