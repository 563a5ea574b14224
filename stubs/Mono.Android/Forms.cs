// Stand-in for Xamarin.Forms' Android platform: Forms.Init, the activity that loads a Forms app, renderers and effects.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.Host;
using Android.OS;
using Android.Views;
using Android.Widget;
using Xamarin.Forms.Internals;
using AButton = Android.Widget.Button;
using AView = Android.Views.View;
using XApplication = Xamarin.Forms.Application;
using XColor = Xamarin.Forms.Color;

namespace Xamarin.Forms
{
    public static class Forms
    {
        static bool initialized;

        // What Xamarin.Forms needs from a platform: main-thread calls go to the UI thread, timers
        // run there, Device.OpenUri is printed; renderers, effects and dependencies are registered.
        public static void Init(Context activity, Bundle bundle)
        {
            if (initialized)
            {
                return;
            }
            initialized = true;
            // The idiom is always Phone in this stub, unlike Xamarin.Forms, which chooses Phone,
            // Tablet or another idiom from the device's configuration.
            Device.SetIdiom(TargetIdiom.Phone);
            Device.Info = new PhoneInfo();
            Device.PlatformServices = new PlatformServices();
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            DependencyService.Register<IDeserializer, PropertiesStore>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
        }

        /// <summary>
        /// Screen sizes and the scaling factor are fixed values in this stub, unlike Xamarin.Forms,
        /// which reads them from the display's metrics. Scaled size is 1080 / 2.625 ≈ 411.4 by 1920
        /// / 2.625 ≈ 731.4.
        /// </summary>
        sealed class PhoneInfo : DeviceInfo
        {
            public override Size PixelScreenSize => new Size(1080, 1920);
            public override Size ScaledScreenSize => new Size(1080 / ScalingFactor, 1920 / ScalingFactor);
            public override double ScalingFactor => 2.625;
        }

        sealed class SystemResources : ISystemResourcesProvider
        {
            /// <summary>
            /// This gives an empty dictionary, unlike Xamarin.Forms, whose provider fills in the
            /// Device.Styles entries such as the body and title styles.
            /// </summary>
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        sealed class PropertiesStore : IDeserializer
        {
            /// <summary>
            /// Application.Properties live only in this static field, so they are lost when the
            /// process ends. Xamarin.Forms writes them to a file in the app's isolated storage.
            /// </summary>
            static IDictionary<string, object> saved = new Dictionary<string, object>();

            public Task<IDictionary<string, object>> DeserializePropertiesAsync() => Task.FromResult<IDictionary<string, object>>(new Dictionary<string, object>(saved));

            public Task SerializePropertiesAsync(IDictionary<string, object> properties)
            {
                saved = new Dictionary<string, object>(properties);
                return Task.CompletedTask;
            }
        }

        // Animations of the Forms ticker end at once, as the device's own do.
        sealed class UiTicker : Ticker
        {
            Timer timer;

            public override bool SystemEnabled => false;
            protected override void EnableTimer() => timer = new Timer(_ => Looper.MainLooper.Post(() => SendSignals()), null, 16, 16);

            protected override void DisableTimer()
            {
                timer?.Dispose();
                timer = null;
            }
        }

        // Application storage of Forms (image cache) in the device's data folder.
        sealed class Store : IIsolatedStorageFile
        {
            static string Full(string path) => System.IO.Path.Combine(Phone.DataDir, "forms", path);

            public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));
            public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));
            public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));
            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));
            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
            {
                Directory.CreateDirectory(System.IO.Path.GetDirectoryName(Full(path)));
                return Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
            }
        }

        sealed class PlatformServices : IPlatformServices
        {
            static readonly HttpClient Http = new HttpClient();

            public bool IsInvokeRequired => !Looper.MainLooper.IsCurrentThread;
            /// <summary>
            /// The theme is always Light here, unlike Xamarin.Forms, which reads it from the
            /// device's UI mode.
            /// </summary>
            public OSAppTheme RequestedTheme => OSAppTheme.Light;
            public string RuntimePlatform => Device.Android;
            public void BeginInvokeOnMainThread(Action action) => Looper.MainLooper.Post(action);
            public Ticker CreateTicker() => new UiTicker();
            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
            public string GetHash(string input) => GetMD5Hash(input);
            public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();
            /// <summary>
            /// Every name gives Color.Default in this stub, unlike Xamarin.Forms, which looks the
            /// name up among Android's color resources.
            /// </summary>
            public XColor GetNamedColor(string name) => XColor.Default;
            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => Http.GetStreamAsync(uri, cancellationToken);
            public IIsolatedStorageFile GetUserStoreForApplication() => new Store();
            public void OpenUriAction(Uri uri) => Phone.Print("device: open " + uri);
            public void QuitApplication() { }
            /// <summary>
            /// The size is always 0 by 0 in this stub, unlike Xamarin.Forms, which measures the
            /// native view against the given constraints.
            /// </summary>
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(0, 0));

            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
            {
                NamedSize.Micro => 10, NamedSize.Small => 14, NamedSize.Medium => 17, NamedSize.Large => 22,
                NamedSize.Header => 96, NamedSize.Title => 24, NamedSize.Subtitle => 16, NamedSize.Caption => 12, _ => 14,
            };

            public void StartTimer(TimeSpan interval, Func<bool> callback) => new Handler(Looper.MainLooper).PostDelayed(() =>
            {
                if (callback())
                {
                    StartTimer(interval, callback);
                }
            }, (long)interval.TotalMilliseconds);
        }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { }
        public ExportRendererAttribute(Type handler, Type target, Type[] supportedVisuals) : base(handler, target, supportedVisuals) { }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public interface IVisualElementRenderer : IRegisterable
    {
        VisualElement Element { get; }
        AView View { get; }
        void SetElement(VisualElement element);
    }

    public interface IImageSourceHandler : IRegisterable
    {
        Task<Bitmap> LoadImageAsync(ImageSource imagesource, Context context, CancellationToken cancelationToken = default);
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public abstract class PlatformEffect : PlatformEffect<ViewGroup, AView> { }

    public static class ColorExtensions
    {
        public static global::Android.Graphics.Color ToAndroid(this XColor color) => new global::Android.Graphics.Color(
            Channel(color.R), Channel(color.G), Channel(color.B), Channel(color.A));

        static int Channel(double value) => (int)(Math.Clamp(value, 0, 1) * 255);
    }

    // A native view in a Forms layout.
    public class NativeViewWrapper : View
    {
        public NativeViewWrapper(AView nativeView) { NativeView = nativeView; }
        public AView NativeView { get; }
    }

    public static class LayoutExtensions
    {
        public static void Add(this IList<View> children, AView view) => children.Add(new NativeViewWrapper(view));
    }

    public static class ViewExtensions
    {
        public static void RemoveFromParent(this AView view) => (view.Parent as ViewGroup)?.RemoveView(view);
    }

    public abstract class VisualElementRenderer<TElement> : ViewGroup, IVisualElementRenderer, IEffectControlProvider where TElement : VisualElement
    {
        protected VisualElementRenderer(Context context) : base(context) { }

        public TElement Element { get; private set; }
        VisualElement IVisualElementRenderer.Element => Element;
        AView IVisualElementRenderer.View => this;

        void IVisualElementRenderer.SetElement(VisualElement element) => SetElement((TElement)element);

        public void SetElement(TElement element)
        {
            var old = Element;
            Element = element;
            OnElementChanged(new ElementChangedEventArgs<TElement>(old, element));
            element.EffectControlProvider = this;
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e) { }

        void IEffectControlProvider.RegisterEffect(Effect effect)
        {
            if (effect is PlatformEffect platformEffect)
            {
                OnRegisterEffect(platformEffect);
            }
        }

        protected virtual void OnRegisterEffect(PlatformEffect effect) => effect.SetContainer(this);
    }

    public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : AView
    {
        protected ViewRenderer(Context context) : base(context) { }

        public TNativeView Control { get; private set; }

        protected void SetNativeControl(TNativeView control)
        {
            Control = control;
            AddView(control);
        }

        protected override void OnRegisterEffect(PlatformEffect effect)
        {
            base.OnRegisterEffect(effect);
            effect.SetControl(Control);
        }
    }

    public class PageRenderer : VisualElementRenderer<Page>
    {
        public PageRenderer(Context context) : base(context) { }
    }

    public class ButtonRenderer : ViewRenderer<Button, AButton>
    {
        public ButtonRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
            base.OnElementChanged(e);
            if (Control == null)
            {
                SetNativeControl(new AButton(Context));
            }
            // Text is copied only when the element is set. Later changes to Button.Text never
            // reach the native button in this stub, unlike the Xamarin.Forms renderer, which
            // follows the element's property changes.
            Control.Text = e.NewElement?.Text;
        }
    }

    public class ImageRenderer : ViewRenderer<Image, ImageView>
    {
        public ImageRenderer(Context context) : base(context) { }

        /// <summary>
        /// The ImageView is created but the element's Source is never loaded into it in this stub,
        /// unlike Xamarin.Forms, whose renderer loads and shows the image.
        /// </summary>
        protected override void OnElementChanged(ElementChangedEventArgs<Image> e)
        {
            base.OnElementChanged(e);
            if (Control == null)
            {
                SetNativeControl(new ImageView(Context));
            }
        }
    }

    // For an element the app registers no renderer for: a container with the native control Android
    // would show (effects attach to both); a navigation page also gets the app's toolbar.
    sealed class DefaultRenderer : VisualElementRenderer<VisualElement>
    {
        AView control;

        public DefaultRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<VisualElement> e)
        {
            control = e.NewElement switch
            {
                ItemsView _ => new global::Android.Support.V7.Widget.RecyclerView(Context),
                Button _ => new AButton(Context),
                Entry _ => new EditText(Context),
                Editor _ => new EditText(Context),
                Label _ => new TextView(Context),
                Image _ => new ImageView(Context),
                _ => null,
            };
            if (control != null)
            {
                AddView(control);
            }
            if (e.NewElement is NavigationPage page && FormsAppCompatActivity.ToolbarResource != 0)
            {
                AddView(Toolbar(page));
            }
        }

        protected override void OnRegisterEffect(PlatformEffect effect)
        {
            base.OnRegisterEffect(effect);
            effect.SetControl(control ?? this);
        }

        // The toolbar's navigation button goes back in the page's stack, else opens or closes the drawer.
        AView Toolbar(NavigationPage page)
        {
            var toolbar = Phone.Inflate(Context, FormsAppCompatActivity.ToolbarResource, null, false);
            if (toolbar is global::Android.Support.V7.Widget.Toolbar bar)
            {
                var navigation = new global::Android.Widget.ImageButton(Context) { ContentDescription = "Open navigation drawer" };
                navigation.SetImageDrawable(bar.NavigationIcon = new global::Android.Support.V7.Graphics.Drawable.DrawerArrowDrawable());
                navigation.Click += (s, e) =>
                {
                    if (page.Navigation.NavigationStack.Count > 1)
                    {
                        page.PopAsync();
                    }
                    else if (XApplication.Current?.MainPage is FlyoutPage flyout)
                    {
                        flyout.IsPresented = !flyout.IsPresented;
                    }
                };
                bar.AddView(navigation, 0);
            }
            return toolbar;
        }
    }

    // Renders the app's Forms pages into the activity: every visual element gets its registered
    // renderer (or the default one) as a child of its parent's, as elements come and go.
    sealed class FormsPlatform
    {
        readonly Context context;
        readonly XApplication application;
        readonly Dictionary<Element, AView> views = new Dictionary<Element, AView>();
        Page mainPage;

        public FormsPlatform(Context context, XApplication application)
        {
            this.context = context;
            this.application = application;
            Root = new FrameLayout(context);
            application.DescendantAdded += OnAdded;
            application.DescendantRemoved += OnRemoved;
            application.PropertyChanged += OnMainPageChanged;
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, args) => ShowAlert(args));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, args) => ShowActionSheet(args));
            if (application.MainPage != null)
            {
                Render(application.MainPage);
            }
        }

        public FrameLayout Root { get; }

        public void Dispose()
        {
            application.DescendantAdded -= OnAdded;
            application.DescendantRemoved -= OnRemoved;
            application.PropertyChanged -= OnMainPageChanged;
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
        }

        void OnAdded(object sender, ElementEventArgs e) => OnUi(() => Render(e.Element));
        void OnRemoved(object sender, ElementEventArgs e) => OnUi(() => Remove(e.Element));

        void OnMainPageChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(XApplication.MainPage))
            {
                OnUi(() =>
                {
                    foreach (var gone in views.Keys.Where(v => v is Page && v.Parent == null).ToList())
                    {
                        Remove(gone);
                        gone.Descendants().ToList().ForEach(Remove);
                    }
                    if (application.MainPage != null)
                    {
                        Render(application.MainPage);
                    }
                });
            }
        }

        static void OnUi(Action action)
        {
            if (Looper.MainLooper.IsCurrentThread)
            {
                action();
            }
            else
            {
                Looper.MainLooper.Post(action);
            }
        }

        void Render(Element element)
        {
            if (views.ContainsKey(element) || element.Parent == null)
            {
                return;
            }
            if (element is VisualElement visual)
            {
                AView view;
                if (visual is NativeViewWrapper wrapper)
                {
                    view = wrapper.NativeView;
                    view.RemoveFromParent();
                }
                else
                {
                    var type = Registrar.Registered.GetHandlerTypeForObject(visual);
                    var renderer = type == null ? new DefaultRenderer(context) : (IVisualElementRenderer)Activator.CreateInstance(type, context);
                    renderer.SetElement(visual);
                    view = renderer.View;
                }
                visual.IsPlatformEnabled = true;
                views[element] = view;
                ParentView(element).AddView(view);
                if (element.Parent is FlyoutPage flyout && element == flyout.Flyout)
                {
                    // The drawer shows only while it is open.
                    void Sync() => view.Visibility = flyout.IsPresented ? ViewStates.Visible : ViewStates.Gone;
                    Sync();
                    flyout.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(FlyoutPage.IsPresented)) OnUi(Sync); };
                }
                Looper.MainLooper.Post(() =>
                {
                    view.Attach();
                    view.Layout(0, 0, 1080, 1920);
                });
                if (element.Parent == application && element is Page page && page != mainPage)
                {
                    var old = mainPage;
                    mainPage = page;
                    Looper.MainLooper.Post(() =>
                    {
                        old?.SendDisappearing();
                        page.SendAppearing();
                    });
                }
            }
            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
            {
                Render(child);
            }
        }

        ViewGroup ParentView(Element element)
        {
            for (var parent = element.Parent; parent != null; parent = parent.Parent)
            {
                if (views.TryGetValue(parent, out var view) && view is ViewGroup group)
                {
                    return group;
                }
            }
            return Root;
        }

        void Remove(Element element)
        {
            if (views.Remove(element, out var view))
            {
                view.RemoveFromParent();
                ((VisualElement)element).IsPlatformEnabled = false;
                if (element.EffectControlProvider == view)
                {
                    element.EffectControlProvider = null;
                }
            }
        }

        void ShowAlert(AlertArguments args)
        {
            var builder = new global::Android.App.AlertDialog.Builder(context).SetTitle(args.Title).SetMessage(args.Message);
            if (args.Accept != null)
            {
                builder.SetPositiveButton(args.Accept, (s, e) => args.SetResult(true));
            }
            var dialog = builder.SetNegativeButton(args.Cancel, (s, e) => args.SetResult(false)).Create();
            dialog.Canceled = () => args.SetResult(false);
            dialog.Show();
        }

        void ShowActionSheet(ActionSheetArguments args)
        {
            var dialog = new global::Android.App.AlertDialog.Builder(context).SetTitle(args.Title).Create();
            foreach (string text in (args.Buttons ?? Enumerable.Empty<string>()).Append(args.Destruction).Append(args.Cancel).Where(t => t != null))
            {
                dialog.Choices.Add((text, () => args.SetResult(text)));
            }
            dialog.Canceled = () => args.SetResult(args.Cancel);
            dialog.Show();
        }
    }

    public class FormsAppCompatActivity : global::Android.Support.V7.App.AppCompatActivity
    {
        XApplication application;
        FormsPlatform platform;
        bool started;
        bool stopped;

        public static int TabLayoutResource { get; set; }
        public static int ToolbarResource { get; set; }

        protected void LoadApplication(XApplication application)
        {
            this.application = application ?? throw new ArgumentNullException(nameof(application));
            XApplication.SetCurrentApplication(application);
            platform?.Dispose();
            platform = new FormsPlatform(this, application);
            SetContentView(platform.Root);
            if (!started && (State == States.Started || State == States.Resumed))
            {
                started = true;
                application.SendStart();
            }
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (application != null && !started)
            {
                started = true;
                application.SendStart();
            }
            else if (application != null && stopped)
            {
                stopped = false;
                application.SendResume();
            }
        }

        protected override void OnStop()
        {
            base.OnStop();
            stopped = true;
            application?.SendSleep();
        }

        protected override void OnDestroy()
        {
            platform?.Dispose();
            base.OnDestroy();
        }

        // Back closes an open drawer, else goes to the Forms page (navigation stack) first, as Xamarin.Forms does.
        public override void OnBackPressed()
        {
            if (application?.MainPage is FlyoutPage flyout && flyout.IsPresented)
            {
                flyout.IsPresented = false;
                return;
            }
            if (application?.MainPage?.SendBackButtonPressed() == true)
            {
                return;
            }
            base.OnBackPressed();
        }
    }
}

namespace Xamarin.Forms.Platform.Android.AppCompat
{
    public class FlyoutPageRenderer : ViewGroup, IVisualElementRenderer, IEffectControlProvider
    {
        public FlyoutPageRenderer(Context context) : base(context) { }

        public VisualElement Element { get; private set; }
        AView IVisualElementRenderer.View => this;

        public void SetElement(VisualElement element)
        {
            var old = Element;
            Element = element;
            OnElementChanged(old, element);
            element.EffectControlProvider = this;
        }

        protected virtual void OnElementChanged(VisualElement oldElement, VisualElement newElement) { }

        void IEffectControlProvider.RegisterEffect(Effect effect) => (effect as PlatformEffect)?.SetContainer(this);
    }

    public class MasterDetailPageRenderer : FlyoutPageRenderer
    {
        public MasterDetailPageRenderer(Context context) : base(context) { }
    }
}
