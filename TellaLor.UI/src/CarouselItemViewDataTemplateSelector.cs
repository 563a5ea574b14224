/*
 * Gives every carousel item the same kind of template. It builds the factory's view for that item
 * and wraps it in a CardViewContainer with the fixed width and height given at construction. All
 * items share the one factory, view delegate and carousel.
 */
using TellaLor.UI.View;
using Xamarin.Forms;

namespace TellaLor.UI
{
    /// <summary>
    /// Gives each carousel item a template that wraps the factory's card for it in a card container.
    /// </summary>
    public class CarouselItemViewDataTemplateSelector<TItemView, TItem> : DataTemplateSelector where TItemView : ContentView
    {
        readonly IItemViewFactory<TItemView, TItem> factory;
        readonly ItemViewDelegate<TItem> viewDelegate;
        readonly CarouselView carouselView;
        readonly double width;
        readonly double height;

        public CarouselItemViewDataTemplateSelector(IItemViewFactory<TItemView, TItem> factory, ItemViewDelegate<TItem> viewDelegate, CarouselView carouselView, double width, double height)
        {
            this.factory = factory;
            this.viewDelegate = viewDelegate;
            this.carouselView = carouselView;
            this.width = width;
            this.height = height;
        }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // A new template per call captures the item. The cast throws when the carousel holds
            // items of another type. The container argument is not used.
            return new DataTemplate(() => new CardViewContainer(factory.CreateItemView((TItem)item, viewDelegate, carouselView))
            {
                WidthRequest = width,
                HeightRequest = height
            });
        }
    }
}
