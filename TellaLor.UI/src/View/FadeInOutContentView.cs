using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using Autofac;
using Landedor.ApiClient;
using Landedor.ApiClient.Analytics;
using TellaLor.Core;
using Xamarin.Forms;

namespace TellaLor.UI.View
{
    public class FadeInOutContentView : ContentView
    {
        /// <summary>
        /// Default duration for the fade in out animation
        /// </summary>
        private const int DefaultFadeDuration = 250;

        /// <summary>
        /// Represents the Fade Duration (int) attached Property.
        /// </summary>
        public static readonly BindableProperty FadeDurationProperty =
            BindableProperty.CreateAttached("FadeDuration", typeof(int), typeof(FadeInOutContentView),
                DefaultFadeDuration, BindingMode.TwoWay, propertyChanged: HandleFadeDurationChangedDelegate);

        /// <summary>
        /// Represents the IsVisibleAnimated (bool) attached Property.
        /// </summary>
        public static readonly BindableProperty IsVisibleAnimatedProperty =
            BindableProperty.CreateAttached("IsVisibleAnimated", typeof(bool), typeof(FadeInOutContentView),
                true, BindingMode.TwoWay, propertyChanged: HandleIsVisibleAnimatedChangedDelegate);

        private ILoggerManager _logger;
        /// <summary>
        /// Resolved lazily, on the first failed animation, so the IoC container must be built by
        /// then.
        /// </summary>
        private ILoggerManager Logger => _logger ?? (_logger = AppSettings.Instance.IoCContainer.Resolve<ILoggerManager>());

        //// ------------------------ //
        //// Attached BindableProperties
        //// For more info, see docs at:
        //// https://docs.microsoft.com/en-us/xamarin/xamarin-forms/app-fundamentals/custom-renderer/attached-properties
        //// ------------------------ //

        #region Validate and Coerce Value Delegates

        /// <summary>
        /// Raises the custom FadeDuration BindableProperty.PropertyChangedHandler event.
        /// </summary>
        private static void HandleFadeDurationChangedDelegate(BindableObject bindable, object oldValue, object newValue)
        {
            // The attached value is copied into the plain CLR property, which is what the
            // animation code reads.
            if (newValue is int duration)
            {
                ((FadeInOutContentView)bindable).FadeDuration = duration;
            }
        }

        /// <summary>
        /// Raises the custom IsVisibleAnimated BindableProperty.PropertyChangedHandler event.
        /// </summary>
        private static void HandleIsVisibleAnimatedChangedDelegate(BindableObject bindable, object oldValue, object newValue)
        {
            if (newValue is bool isVisibleAnimated)
            {
                ((FadeInOutContentView)bindable).IsVisibleAnimated = isVisibleAnimated;
            }
        }
        #endregion Validate and Coerce Value Delegates

        //// ------------------------ //
        //// Bindable properties
        //// ------------------------ //

        public int FadeDuration { get; set; } = DefaultFadeDuration;
        /// <summary>
        /// Setting this property does not by itself raise PropertyChanged for IsVisibleAnimated;
        /// only the attached-property handler, which reaches the CLR property through the setter,
        /// leads into OnPropertyChanged.
        /// </summary>
        public bool IsVisibleAnimated { get; set; } = true;

        public FadeInOutContentView() : base()
        {
        }

        //// ------------------------ //
        //// Events
        //// For more info, see docs at:
        //// https://docs.microsoft.com/en-us/xamarin/xamarin-forms/app-fundamentals/custom-renderer/events
        //// ------------------------ //

        protected override void OnParentSet()
        {
            base.OnParentSet();
        }

        /// <summary>
        /// async void: an exception after an await cannot reach the caller, so it is caught and
        /// logged here instead.
        /// </summary>
        protected override async void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (propertyName == nameof(IsVisibleAnimated))
            {
                // Xamarin.Forms raises this before the changed handler copies the new value into
                // the CLR property, so the new value is read from the bindable property here.
                IsVisibleAnimated = (bool)GetValue(IsVisibleAnimatedProperty);
                try
                {
                    // With true the view fades to opacity 1, and with false it fades to 0.
                    if (IsVisibleAnimated)
                    {
                        // The view has to be visible while the fade runs, otherwise no fade would
                        // be seen.
                        IsVisible = true;
                        await this.FadeTo(1, (uint)FadeDuration);
                        // Listeners are notified only after the fade completes, so bindings
                        // observe the change late.
                        base.OnPropertyChanged(propertyName);
                    }
                    else
                    {
                        IsVisible = true;
                        // Hidden after fading out, unless shown again meanwhile, so the view
                        // gives up its layout space and receives no touches.
                        await this.FadeTo(0, (uint)FadeDuration);
                        IsVisible = IsVisibleAnimated;
                        base.OnPropertyChanged(propertyName);
                    }
                }
                catch (System.Exception ex)
                {
                    Logger.Report(ex, new Dictionary<string, string>{
                        {
                            "message", "FadeInOutContentView failed to animate, set visibility without animating"
                        }
                    });

                    // The fallback uses the same meaning, true meaning shown, as the animated
                    // branches.
                    Opacity = IsVisibleAnimated ? 1 : 0;
                    IsVisible = IsVisibleAnimated;
                }
            }
            else
            {
                // All other properties pass straight through with no animation.
                base.OnPropertyChanged(propertyName);
            }
        }
    }
}
