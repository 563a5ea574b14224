/*
 * Wraps a carousel control as a generic view model: the item list is pushed straight into the
 * carousel's ItemsSource, and ActiveIndex and Count are surfaced as bindable properties. The
 * constructor turns the carousel's position events into change notifications and installs a
 * template selector that builds each page through the item view factory and calls back into
 * UpdateItem, which subclasses override. Subclasses replace the content through SwapToItems. An
 * automatic scroll waits for the user before moving the carousel and gives up if the user scrolled
 * during that wait.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Landedor.ApiClient;
using Landedor.ApiClient.Analytics;
using TellaLor.Core;
using TellaLor.UI.View;
using Xamarin.Forms;
using Size = Xamarin.Forms.Size;

namespace TellaLor.UI
{
    public abstract class BaseCarouselViewModel<TItemView, TItem> : NotifyPropertyChangedBase where TItemView : ContentView
    {
        #region Private Members
        private IItemViewFactory<TItemView, TItem> itemViewFactory;
        private ILoggerManager Logger;
        #endregion

        #region Publi Members
        protected CarouselViewWithScrolledEvents dashboardCarouselView { get; set; }

        protected List<TItem> items { get; set; }
        public event EventHandler<EventArgs> SurveyCompleted;

        public List<TItem> Items
        {
            get => items;
            set
            {
                // Assigns the same list to the carousel and the backing field in one step; only
                // Count is announced here, not Items itself.
                dashboardCarouselView.ItemsSource = items = value;
                OnPropertyChanged(nameof(Count));
            }
        }

        public int ActiveIndex => dashboardCarouselView.Position;

        /// <summary>
        /// A null list reads as zero items.
        /// </summary>
        public int Count => items?.Count ?? 0;
        #endregion

        #region Construtor
        public BaseCarouselViewModel (CarouselViewWithScrolledEvents dashboardCarouselView, IItemViewFactory<TItemView, TItem> itemViewFactory, ILoggerManager loggerManager, Size parentSize)
        {
            this.dashboardCarouselView = dashboardCarouselView;
            this.itemViewFactory = itemViewFactory;
            Logger = loggerManager;

            // ActiveIndex reads the carousel's Position, so bindings to it are refreshed on every
            // position change (a swipe or a dot tap).
            dashboardCarouselView.PositionChanged +=(s, e) => { OnPropertyChanged(nameof(ActiveIndex)); };

            dashboardCarouselView.Scrolled += DashboardCarouselView_Scrolled;

            dashboardCarouselView.ItemsSource = Items = new List<TItem>();
            // UpdateItem is handed to the template selector as its callback, along with the
            // carousel and the parent's width and height.
            dashboardCarouselView.ItemTemplate = new CarouselItemViewDataTemplateSelector<TItemView, TItem>(itemViewFactory, UpdateItem,dashboardCarouselView, parentSize.Width, parentSize.Height);
        }

        private void DashboardCarouselView_Scrolled(object sender, CarouselViewWithScrolledEvents.ScrollStateEventArgs e)
        {
        }
        #endregion

        #region Protected methods

        protected async Task SwapToItems (IEnumerable<TItem> newItems, CancellationToken cancellationToken)
        {
            // A null sequence becomes an empty list, and the items are copied into a new list, so
            // later changes to the caller's sequence don't reach the carousel.
            dashboardCarouselView.ItemsSource = Items = new List<TItem>(newItems ?? new TItem[0]);
            // If the token is cancelled during the wait, Task.Delay throws to the caller, after
            // the items have already been swapped.
            await Task.Delay(300, cancellationToken); //Give carousel time to update Items
        }
        #endregion

        #region Virtual Methods
        /// <summary>
        /// Called back by the template selector with a view and its item; the base version does
        /// nothing.
        /// </summary>
        protected virtual void UpdateItem(CardViewContainer oldView, TItem item)
        {

        }
        #endregion

        #region Private Methods
        private  Task AutoScrollToPosition(int position, CancellationToken cancellationToken)
        {
           // Wraps a fixed index in a completed task, e.g. position 2 is returned as 2 as soon as
           // the wait ends.
           return  AutoScrollToPosition(() => Task.FromResult(position), cancellationToken);
        }

        private async Task AutoScrollToPosition(Func<Task<int>> positionFunc, CancellationToken cancellationToken)
        {
            var userScrolled = false;
            // Any Scrolled event raised during the wait counts as the user scrolling.
            var setUserScrolled = new EventHandler<CarouselViewWithScrolledEvents.ScrollStateEventArgs>((sender, e) => { userScrolled = true; });

            dashboardCarouselView.Scrolled += setUserScrolled;
            try
            {
                await Task.Delay(750, cancellationToken); // We wait a bit so that user can interact if needed

                // Removed before Position is set, so the scroll caused by that assignment is not
                // counted as the user's.
                dashboardCarouselView.Scrolled -= setUserScrolled;
                if (userScrolled)
                {
                    return;
                }

                // The target index is computed only after the wait, so it reflects the state at
                // that moment; exceptions other than cancellation propagate to the caller.
                var newPosition = await positionFunc();

                cancellationToken.ThrowIfCancellationRequested();

                dashboardCarouselView.Position = newPosition;
                OnPropertyChanged(nameof(ActiveIndex));

            }
            catch (OperationCanceledException e)
            {
                // Cancellation, from the delay or the check above, is logged as a warning instead
                // of being thrown.
                Logger.Report(e, null, LogEnums.Severity.Warning);
            }
            finally
            {
                // Also covers the path where the delay is cancelled before the earlier removal
                // runs.
                dashboardCarouselView.Scrolled -= setUserScrolled;
            }
        }
        #endregion

        #region Internal Methods
        static CancellationTokenSource CancellationTokenSource = new CancellationTokenSource();

        void OnCurrentItemChanged(object s, CurrentItemChangedEventArgs e)
        {
            OnPropertyChanged(nameof(ActiveIndex));
        }
        #endregion
    }
}
