/*
 * A row of tappable position markers for a carousel, drawn as dots or dashes. Each bindable
 * property's change handler copies the new value into a plain CLR property. Most of those setters
 * then call DrawDots, which clears DotsContainer and rebuilds every marker inside one BatchUpdates
 * call. ActiveIndex works differently: it only flips the Active flag on the markers already
 * present, so moving through the carousel never recreates views. Titles from ItemTitles are
 * attached by index, and a tap on marker i runs the current Clicked command with i.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autofac;
using TellaLor.Core;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TellaLor.UI.View
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PositionIndicatorView : ContentView
	{
        int activeIndex;
        public int ActiveIndex
        {
            get { return activeIndex; }
            // Example: with three markers, setting 2 marks markers 0 and 1 inactive and marker 2
            // active. With a value outside the range, such as 5, no marker is active.
            set
            {
                if (activeIndex != value)
                {
                    activeIndex = value;
                    // The marker list is captured once, before the batch, and the closure also
                    // captures value.
                    var dots = IndicatorDots;
                    BatchUpdatesService.BatchUpdates(this, ()=>
                    {
                        for (int i = 0; i < dots.Count; i++)
                        {
                            if(i==value)
                            {
                                dots[i].Active = true;
                            }
                            else
                            {
                                dots[i].Active = false;
                            }
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Must match the default of IndicatorTypeProperty, or the plain property and the bindable
        /// property would start out of agreement.
        /// </summary>
        private string indicatorType = "dot";
        public string IndicatorType
        {
            get { return indicatorType; }
            set
            {
                if (indicatorType != value)
                {
                    indicatorType = value;
                    DrawDots(count);
                }
            }
        }

        bool forDarkBackground;

        /// <summary>
        /// A no-op default, so tapping a marker before any command is bound does nothing and never
        /// dereferences null.
        /// </summary>
        Command<int> clicked = new Command<int>(i => { });
        public Command<int> Clicked
        {
            get { return clicked; }
            set
            {
                if (clicked != value)
                {
                    clicked = value;
                    DrawDots(count);
                }
            }
        }

        public bool ForDarkBackground
        {
            get { return forDarkBackground; }
            set
            {
                if (forDarkBackground != value)
                {
                    forDarkBackground = value;
                    DrawDots(count);
                }
            }
        }

        int count;
        public int Count
        {
            get
            {
                return count;
            }
            set
            {
                if (count != value)
                {
                    count = value;
                    DrawDots(count);
                }
            }
        }

        double dotDiameter = 10;
        public double DotDiameter
        {
            get
            {
                return dotDiameter;
            }
            // Unlike the other setters, this one has no equality check, so assigning the same
            // diameter still triggers a full redraw.
            set
            {
                dotDiameter = value;
                DrawDots(Count);
            }
        }

        /// <summary>
        /// The count argument always receives the count field here, so it matches the Count
        /// property tested below.
        /// </summary>
        void DrawDots(int count)
        {
            BatchUpdatesService.BatchUpdates(this, () =>
            {
                DotsContainer.Children.Clear();
                // With zero or one item the container is left empty, so a single page shows no
                // indicator at all.
                if (Count > 1)
                {
                    for (int i = 0; i < count; i++)
                    {
                        IndicatorDotView dot = null;
                        switch (IndicatorType)
                        {
                            case "dash":
                                dot = new IndicatorDashView(dotDiameter, CommandFrom(i),ForDarkBackground);
                                break;
                            case "dot":
                            // Any unrecognised IndicatorType falls back to dots. Only the bindable
                            // path rejects other strings.
                            default:
                                dot = new IndicatorDotView(dotDiameter, CommandFrom(i),ForDarkBackground);
                                break;
                        }
                        // New markers pick up the current ActiveIndex, so a redraw keeps the
                        // highlighted position.
                        dot.Active = ActiveIndex == i;
                        // Titles and indexes are only set while i is within the titles list. With
                        // five markers and three titles, markers 3 and 4 get neither.
                        if (itemTitles != null && itemTitles.Count > 0 && i < itemTitles.Count)
                        {
                            dot.Title = ItemTitles[i];
                            dot.Index = i;
                        }

                        DotsContainer.Children.Add(dot);
                    }
                }
            });
        }

        /// <summary>
        /// The wrapper reads Clicked at tap time, so the command that runs is whichever one is
        /// current when the tap happens.
        /// </summary>
        private Command CommandFrom(int i)
        {
            return new Command(() => Clicked.Execute(i));
        }

        List<string> itemTitles;
        public List<string> ItemTitles
        {
            get { return itemTitles; }
            // The setter always redraws, with no equality check.
            set
            {
                itemTitles = value;
                DrawDots(count);
            }
        }

        /// <summary>
        /// These are the markers that ActiveIndex updates, in container order. DashView markers are
        /// added as IndicatorDotView, so they are included.
        /// </summary>
        List<IndicatorDotView> IndicatorDots => DotsContainer.Children.Where(v => v is IndicatorDotView).Select(v => v as IndicatorDotView).ToList();

        public PositionIndicatorView()
		{
            // Injection runs first so that BatchUpdatesService is set before anything that
            // InitializeComponent triggers can reach DrawDots.
            AppSettings.Instance.IoCContainer.InjectProperties(this);
            InitializeComponent ();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
        }

        /// <summary>
        /// Although created as attached properties, every change handler casts the target to
        /// PositionIndicatorView, so these properties only work on this view.
        /// </summary>
        public static readonly BindableProperty DotDiameterProperty = BindableProperty.CreateAttached(nameof(DotDiameter), typeof(double), typeof(PositionIndicatorView), 10d, defaultBindingMode: BindingMode.TwoWay, propertyChanged: HandleDotDiameterChangedDelegate);

        public static double GetDotDiameter(BindableObject view)
        {
            return (double)view.GetValue(DotDiameterProperty);
        }

        public static void SetDotDiameter(BindableObject view, double value)
        {
            view.SetValue(DotDiameterProperty, value);
        }

        /// <summary>
        /// Values that are not doubles are ignored, and the CLR property keeps its previous value.
        /// </summary>
        static void HandleDotDiameterChangedDelegate(BindableObject bindable, object oldValue, object newValue)
        {
            if (newValue is double)
            {
                var dotIndicator = (PositionIndicatorView)bindable;
                dotIndicator.DotDiameter = (double)newValue;
            }
        }

        public static readonly BindableProperty CountProperty = BindableProperty.CreateAttached(nameof(Count), typeof(int), typeof(PositionIndicatorView), 0, defaultBindingMode: BindingMode.TwoWay, propertyChanged: HandleCountChangedDelegate);
        public static readonly BindableProperty ActiveIndexProperty = BindableProperty.CreateAttached(nameof(ActiveIndex), typeof(int), typeof(PositionIndicatorView), 0, defaultBindingMode: BindingMode.TwoWay, propertyChanged: HandleActiveIndexChangedDelegate);
        public static readonly BindableProperty IndicatorTypeProperty = BindableProperty.CreateAttached(nameof(IndicatorType), typeof(string), typeof(PositionIndicatorView), "dot", defaultBindingMode: BindingMode.TwoWay, propertyChanged: HandleIndicatorTypeChangedDelegate);
        /// <summary>
        /// The default is a no-op Command&lt;int&gt;, which mirrors the clicked field's default.
        /// </summary>
        public static readonly BindableProperty ClickedProperty = BindableProperty.CreateAttached(nameof(Clicked), typeof(Command<int>), typeof(PositionIndicatorView), defaultValue: new Command<int>(i => { }), defaultBindingMode: BindingMode.TwoWay, propertyChanged: HandleClickedChangedDelegate);
        public static readonly BindableProperty ForDarkBackgroundProperty = BindableProperty.CreateAttached(nameof(ForDarkBackground), typeof(bool), typeof(PositionIndicatorView), false, defaultBindingMode: BindingMode.TwoWay, propertyChanged: HandleForDarkBackgroundChangedDelegate);
        public static readonly BindableProperty ItemTitlesProperty = BindableProperty.CreateAttached(nameof(ItemTitles), typeof(List<string>), typeof(PositionIndicatorView), null, defaultBindingMode: BindingMode.TwoWay, propertyChanged: HandleItemTitlesChangedDelegate);

        static void HandleActiveIndexChangedDelegate(BindableObject bindable, object oldValue, object newValue)
        {
            if (newValue is int)
            {
                var dotIndicator = (PositionIndicatorView)bindable;
                dotIndicator.ActiveIndex = (int)newValue;
            }
        }

        static void HandleIndicatorTypeChangedDelegate(BindableObject bindable, object oldValue, object newValue)
        {
            if (newValue is string)
            {
                string value = (string)newValue;
                string[] allowableValues = new[] { "dot", "dash" };
                // Only this bindable path validates the value. A bad string throws
                // ArgumentOutOfRangeException before the view is touched.
                if (!allowableValues.Contains(value))
                {
                    throw new ArgumentOutOfRangeException($"IndicatorType can only be {string.Join(",", allowableValues)}");
                }

                var dotIndicator = (PositionIndicatorView)bindable;
                dotIndicator.IndicatorType = value;
            }
        }

        static void HandleCountChangedDelegate(BindableObject bindable, object oldValue, object newValue)
        {
            if (newValue is int)
            {
                var dotIndicator = (PositionIndicatorView)bindable;
                dotIndicator.Count = (int)newValue;
            }
        }

        static void HandleItemTitlesChangedDelegate(BindableObject bindable, object oldValue, object newValue)
        {
            if(newValue is List<string>)
            {
                var dotIndicator = (PositionIndicatorView)bindable;
                dotIndicator.ItemTitles = (List<string>)newValue;
            }
        }

        static void HandleClickedChangedDelegate(BindableObject bindable, object oldValue, object newValue)
        {
            if (newValue is Command<int>)
            {
                var dotIndicator = (PositionIndicatorView)bindable;
                dotIndicator.Clicked = (Command<int>)newValue;
            }
        }

        static void HandleForDarkBackgroundChangedDelegate(BindableObject bindable, object oldValue, object newValue)
        {
            if (newValue is bool)
            {
                var dotIndicator = (PositionIndicatorView)bindable;
                dotIndicator.ForDarkBackground = (bool)newValue;
            }
        }

        /// <summary>
        /// Filled by InjectProperties in the constructor. Every redraw and every ActiveIndex change
        /// goes through it.
        /// </summary>
        public IBatchUpdatesService BatchUpdatesService { get; set; }
    }
}
