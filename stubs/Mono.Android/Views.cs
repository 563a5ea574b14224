// Stand-in for the Android platform: views and widgets as plain objects holding state and firing their listeners.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Host;
using Android.OS;
using Android.Views.Animations;

namespace Android.Views
{
    [Flags]
    public enum GravityFlags { Left = 3, CenterVertical = 16, Center = 17, Top = 48, Bottom = 80, Start = 8388611 }
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }
    public enum ImportantForAccessibility { Auto = 0, Yes = 1, No = 2 }
    public enum LayerType { None = 0, Software = 1, Hardware = 2 }
    public enum MeasureSpecMode { Unspecified = 0, Exactly = 1073741824 }
    public enum MotionEventActions { Down = 0, Up = 1 }
    public enum SoftInput { AdjustResize = 16 }
    [Flags]
    public enum WindowManagerFlags { NotFocusable = 8, WatchOutsideTouch = 262144 }
    public enum WindowManagerTypes { Application = 2 }

    public interface IViewParent : Android.Runtime.IJavaObject
    {
        IViewParent Parent { get; }
    }

    public interface IViewManager : Android.Runtime.IJavaObject
    {
        void AddView(View view, ViewGroup.LayoutParams @params);
        void RemoveView(View view);
    }

    public interface IWindowManager : IViewManager { }

    public interface IMenuItem : Android.Runtime.IJavaObject
    {
        Drawable Icon { get; }
        IMenuItem SetEnabled(bool enabled);
        IMenuItem SetVisible(bool visible);
    }

    public interface IMenu : Android.Runtime.IJavaObject
    {
        bool HasVisibleItems { get; }
        IMenuItem FindItem(int id);
        IMenuItem GetItem(int index);
    }

    // A toolbar's menu: the app adds no items, so it stays empty.
    sealed class Menu : Java.Lang.Object, IMenu
    {
        public bool HasVisibleItems => false;
        public IMenuItem FindItem(int id) => null;
        public IMenuItem GetItem(int index) => throw new IndexOutOfRangeException();
    }

    // Windows added through the window manager lie over the activity's content, in its decor frame;
    // the device prints the texts of each one as it opens.
    sealed class WindowManager : Java.Lang.Object, IWindowManager
    {
        readonly Android.App.Activity activity;

        public WindowManager(Android.App.Activity activity) { this.activity = activity; }

        ViewGroup Decor => (activity ?? Phone.CurrentActivity).Decor;

        public void AddView(View view, ViewGroup.LayoutParams @params)
        {
            Decor.AddView(view, @params);
            Phone.Print("device: window " + string.Join(" ", (view as ViewGroup)?.Children.OfType<Android.Widget.TextView>().Select(t => t.Text) ?? new string[0]));
        }

        public void RemoveView(View view) => Decor.RemoveView(view);
    }

    public class Window : Java.Lang.Object
    {
        /// <summary>
        /// Does nothing here, while Android applies the mode to the window.
        /// </summary>
        public void SetSoftInputMode(SoftInput mode) { }
    }

    public class MotionEvent : Java.Lang.Object
    {
        public MotionEvent(MotionEventActions action) { Action = action; }
        public MotionEventActions Action { get; }
    }

    public class LayoutInflater : Java.Lang.Object
    {
        readonly Context context;

        public LayoutInflater(Context context) { this.context = context; }

        public View Inflate(int resource, ViewGroup root, bool attachToRoot) => Phone.Inflate(context, resource, root, attachToRoot);
    }

    public class ViewTreeObserver : Java.Lang.Object
    {
        /// <summary>
        /// Posts a single call to the listener. Android keeps the listener and calls it on every
        /// global layout pass.
        /// </summary>
        public void AddOnGlobalLayoutListener(IOnGlobalLayoutListener listener) => Looper.MainLooper.Post(listener.OnGlobalLayout);

        public interface IOnGlobalLayoutListener : Android.Runtime.IJavaObject
        {
            void OnGlobalLayout();
        }
    }

    public class View : Java.Lang.Object
    {
        public View(Context context) { Context = context; }
        /// <summary>
        /// Always reports success, even for a view that cannot take focus, while Android returns
        /// false in that case.
        /// </summary>
        public bool RequestFocus() => true;

        public Context Context { get; }
        public Android.Content.Res.Resources Resources => Android.Content.Res.Resources.System;
        public int Id { get; set; } = -1;

        // For the host: the name of the id in the app's Resource.Id (or the layout's @+id name).
        public string IdName => Phone.IdName(Id);

        public Java.Lang.Object Tag { get; set; }
        public bool Enabled { get; set; } = true;
        public ViewStates Visibility { get; set; }
        public float Alpha { get; set; } = 1;
        public float Elevation { get; set; }
        public Drawable Background { get; set; }
        public Drawable Foreground { get; set; }
        public bool Clickable { get; set; }
        public bool Focusable { get; set; }
        public bool DrawingCacheEnabled { get; set; }
        public string ContentDescription { get; set; }
        public string AccessibilityPaneTitle { get; set; }
        public ImportantForAccessibility ImportantForAccessibility { get; set; }
        public IViewParent Parent { get; internal set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public int Width { get; private set; }
        public int Height { get; private set; }
        public int MeasuredWidth { get; private set; }
        public ViewTreeObserver ViewTreeObserver { get; } = new ViewTreeObserver();
        /// <summary>
        /// Always null in this stub; Android gives the window's token once the view is attached.
        /// </summary>
        public IBinder WindowToken => null;

        public Java.Lang.ICharSequence ContentDescriptionFormatted
        {
            get => ContentDescription == null ? null : new Java.Lang.String(ContentDescription);
            set => ContentDescription = value?.ToString();
        }

        public event EventHandler Click;
        public event EventHandler<TouchEventArgs> Touch;

        // A tap: a disabled or hidden view takes none.
        public bool PerformClick()
        {
            // Android's performClick does not check the enabled state or visibility. This stub
            // skips disabled or hidden views, also fires a Touch with an Up event first, and
            // returns true only when a Click handler is attached.
            if (!Enabled || Visibility != ViewStates.Visible)
            {
                return false;
            }
            Touch?.Invoke(this, new TouchEventArgs(false, new MotionEvent(MotionEventActions.Up)));
            Click?.Invoke(this, EventArgs.Empty);
            return Click != null;
        }

        public void SetBackground(Drawable background) => Background = background;
        public void SetBackgroundColor(Color color) => Background = new ColorDrawable(color);
        public void SetForegroundGravity(GravityFlags gravity) { }
        public void SetLayerType(LayerType layerType, Paint paint) { }
        /// <summary>
        /// Padding is ignored here, while Android stores it.
        /// </summary>
        public void SetPadding(int left, int top, int right, int bottom) { }
        public void ClearFocus() { }
        /// <summary>
        /// Returns an empty bitmap instead of rendering the view.
        /// </summary>
        public Bitmap GetDrawingCache(bool autoScale) => new Bitmap { Bytes = Array.Empty<byte>() };
        public void DestroyDrawingCache() { }
        public void BringToFront() => (Parent as ViewGroup)?.BringChildToFront(this);

        /// <summary>
        /// Keeps only the size bits of the width spec as the measured width and ignores the mode
        /// and the height. Android runs onMeasure instead.
        /// </summary>
        public void Measure(int widthMeasureSpec, int heightMeasureSpec) => MeasuredWidth = widthMeasureSpec & 0x3FFFFFFF;

        public void Layout(int l, int t, int r, int b)
        {
            Width = r - l;
            Height = b - t;
            // Always passes changed as true, and keeps no position, only the size.
            OnLayout(true, l, t, r, b);
        }

        /// <summary>
        /// The animation is handed off at once. Its duration never delays anything.
        /// </summary>
        public void StartAnimation(Android.Views.Animations.Animation animation) => animation.Run(this);
        public void ClearAnimation() { }

        public View FindViewById(int id) => Find(v => v.Id == id);
        public T FindViewById<T>(int id) where T : View => FindViewById(id) as T;

        internal virtual View Find(Func<View, bool> match) => match(this) ? this : null;
        internal void Attach() => OnAttachedToWindow();

        protected virtual void OnLayout(bool changed, int left, int top, int right, int bottom) { }
        protected virtual void OnAttachedToWindow() { }
        protected virtual void OnDetachedFromWindow() { }
        public virtual bool OnTouchEvent(MotionEvent e) => false;

        public static class MeasureSpec
        {
            public static int MakeMeasureSpec(int size, MeasureSpecMode mode) => (size & 0x3FFFFFFF) | (int)mode;
        }

        public class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(bool handled, MotionEvent e)
            {
                Handled = handled;
                Event = e;
            }

            public bool Handled { get; set; }
            public MotionEvent Event { get; }
        }
    }

    public class ViewGroup : View, IViewParent, IViewManager
    {
        readonly List<View> children = new List<View>();

        public ViewGroup(Context context) : base(context) { }

        public int ChildCount => children.Count;
        internal IReadOnlyList<View> Children => children;

        public View GetChildAt(int index) => index >= 0 && index < children.Count ? children[index] : null;
        public int IndexOfChild(View child) => children.IndexOf(child);
        public void AddView(View child) => AddView(child, -1);

        public void AddView(View child, int index)
        {
            if (child.Parent != null)
            {
                throw new Java.Lang.RuntimeException("The specified child already has a parent. You must call removeView() on the child's parent first.");
            }
            child.Parent = this;
            children.Insert(index < 0 ? children.Count : index, child);
        }

        public void AddView(View view, LayoutParams @params)
        {
            view.LayoutParameters = @params;
            AddView(view);
        }

        public void RemoveView(View view)
        {
            if (children.Remove(view))
            {
                // Unlike Android, removing a child never calls OnDetachedFromWindow.
                view.Parent = null;
            }
        }

        /// <summary>
        /// Iterates over a copy because RemoveView changes the list.
        /// </summary>
        public void RemoveAllViews() => children.ToList().ForEach(RemoveView);
        public void SetClipChildren(bool clipChildren) { }
        public void SetClipToPadding(bool clipToPadding) { }

        internal void BringChildToFront(View child)
        {
            children.Remove(child);
            children.Add(child);
        }

        /// <summary>
        /// Searches a snapshot of the children, depth first, after checking the group itself.
        /// </summary>
        internal override View Find(Func<View, bool> match) => base.Find(match) ?? children.ToList().Select(c => c.Find(match)).FirstOrDefault(v => v != null);

        protected virtual bool DrawChild(Canvas canvas, View child, long drawingTime) => true;

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width;
            public int Height;
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height) { }

            public int TopMargin;
        }
    }

    public class WindowManagerLayoutParams : ViewGroup.LayoutParams
    {
        /// <summary>
        /// The window type, flags and format are ignored.
        /// </summary>
        public WindowManagerLayoutParams(int w, int h, WindowManagerTypes type, WindowManagerFlags flags, Format format) : base(w, h) { }

        public GravityFlags Gravity;
    }
}

namespace Android.Views.Animations
{
    // Ends at once: its listener hears start and end on the UI thread.
    public class Animation : Java.Lang.Object
    {
        IAnimationListener listener;

        public long Duration { get; set; }
        public bool FillAfter { get; set; }

        public void SetAnimationListener(IAnimationListener listener) => this.listener = listener;

        /// <summary>
        /// Start and end are posted together on the main looper, so Duration never delays the end.
        /// </summary>
        internal virtual void Run(View view) => Looper.MainLooper.Post(() =>
        {
            listener?.OnAnimationStart(this);
            listener?.OnAnimationEnd(this);
        });

        public interface IAnimationListener : Android.Runtime.IJavaObject
        {
            void OnAnimationStart(Animation animation);
            void OnAnimationEnd(Animation animation);
            void OnAnimationRepeat(Animation animation);
        }
    }

    public class AlphaAnimation : Animation
    {
        readonly float to;

        public AlphaAnimation(float fromAlpha, float toAlpha) { to = toAlpha; }

        internal override void Run(View view)
        {
            if (FillAfter)
            {
                // Android's AlphaAnimation with FillAfter leaves the View's Alpha property
                // unchanged. This stub sets Alpha to the target value, and it posts that change
                // ahead of the listener calls.
                Looper.MainLooper.Post(() => view.Alpha = to);
            }
            base.Run(view);
        }
    }

    public static class AnimationUtils
    {
        public static Animation LoadAnimation(Context context, int id) => Phone.LoadAnimation(id);
    }
}

namespace Android.Views.InputMethods
{
    public enum HideSoftInputFlags { None = 0, ImplicitOnly = 1, NotAlways = 2 }
    public enum ShowFlags { Implicit = 1, Forced = 2 }
    public enum ImeAction { Unspecified = 0, None = 1, Go = 2, Search = 3, Send = 4, Next = 5, Done = 6 }

    public class InputMethodManager : Java.Lang.Object
    {
        /// <summary>
        /// Both calls do nothing and always report success.
        /// </summary>
        public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags) => true;
        public bool ShowSoftInput(Android.Views.View view, ShowFlags flags) => true;
    }
}

namespace Android.Text
{
    public class AfterTextChangedEventArgs : EventArgs { }
}

namespace Android.Widget
{
    using Android.Views;
    using Android.Views.InputMethods;

    public enum Orientation { Horizontal = 0, Vertical = 1 }

    public class TextView : View
    {
        string text = "";

        public TextView(Context context) : base(context) { }

        // Setting the text (as typing does) clears the error and fires AfterTextChanged.
        public string Text
        {
            get => text;
            set
            {
                // Setting the same text is a no-op here, with no AfterTextChanged event. Android's
                // setText still notifies its watchers. Null is stored as "".
                if ((value ?? "") == text)
                {
                    return;
                }
                text = value ?? "";
                // Android resets the error only when key events change the text. This stub clears
                // it on any change.
                Error = null;
                AfterTextChanged?.Invoke(this, new Android.Text.AfterTextChangedEventArgs());
            }
        }

        public string Hint { get; set; }
        public string Error { get; private set; }
        public GravityFlags Gravity { get; set; }
        public float TextSize { get; set; } = 14;
        public Typeface Typeface { get; private set; }

        public event EventHandler<Android.Text.AfterTextChangedEventArgs> AfterTextChanged;
        public event EventHandler<EditorActionEventArgs> EditorAction;

        public void SetError(string error, Drawable icon) => Error = string.IsNullOrEmpty(error) ? null : error;
        /// <summary>
        /// Text colour is ignored in this stub.
        /// </summary>
        public void SetTextColor(Color color) { }
        public void SetTypeface(Typeface tf, TypefaceStyle style) => Typeface = tf;

        // The keyboard's action key (Go, Done, ...) pressed in this view.
        public virtual void OnEditorAction(ImeAction actionCode) => EditorAction?.Invoke(this, new EditorActionEventArgs(false, actionCode));

        public class EditorActionEventArgs : EventArgs
        {
            public EditorActionEventArgs(bool handled, ImeAction actionId)
            {
                Handled = handled;
                ActionId = actionId;
            }

            public bool Handled { get; set; }
            public ImeAction ActionId { get; }
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }

        public Drawable Drawable { get; private set; }
        public void SetImageDrawable(Drawable drawable) => Drawable = drawable;
        public void SetImageResource(int resId) => Drawable = Context.GetDrawable(resId);
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context) { }
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context) : base(context) { }

        public int Progress { get; set; }
        public Drawable IndeterminateDrawable { get; set; } = new Drawable();
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }
    }

    public class GridLayout : ViewGroup
    {
        public GridLayout(Context context) : base(context) { }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }

        public Orientation Orientation { get; set; }
        public void SetGravity(GravityFlags gravity) { }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
        }
    }

    public class Toolbar : ViewGroup
    {
        public Toolbar(Context context) : base(context) { }

        public IMenu Menu { get; } = new Menu();
    }
}

namespace Android.Support.V7.Widget
{
    using Android.Views;

    public class Toolbar : ViewGroup
    {
        public Toolbar(Context context) : base(context) { }

        public IMenu Menu { get; } = new Menu();
        public Drawable NavigationIcon { get; set; }
        public string Title { get; set; }
        public void SetTitleTextColor(int color) { }
    }

    public class RecyclerView : ViewGroup
    {
        public const int ScrollStateIdle = 0;
        public const int ScrollStateDragging = 1;

        internal readonly List<OnScrollListener> ScrollListeners = new List<OnScrollListener>();

        public RecyclerView(Context context) : base(context) { }

        public void AddOnScrollListener(OnScrollListener listener) => ScrollListeners.Add(listener);
        public void RemoveOnScrollListener(OnScrollListener listener) => ScrollListeners.Remove(listener);

        public abstract class OnScrollListener : Java.Lang.Object
        {
            public virtual void OnScrollStateChanged(RecyclerView recyclerView, int newState) { }
        }
    }
}

// Namespaces the app imports without using a type from them.
namespace Android.Media { sealed class Placeholder { } }
namespace Android.Preferences { sealed class Placeholder { } }
namespace Android.RenderScripts { sealed class Placeholder { } }
namespace Android.Text.Method { sealed class Placeholder { } }
namespace Android.Net.Http { sealed class Placeholder { } }
namespace Android.Support.Design.Widget { sealed class Placeholder { } }
namespace Android.Support.V4.Content { sealed class Placeholder { } }
namespace Android.Support.V4.View { sealed class Placeholder { } }
namespace Android.Support.V4.Widget { sealed class Placeholder { } }
namespace Android.Support.V4.Graphics.Drawable { sealed class Placeholder { } }
namespace Android.Support.V7.Widget.Helper { sealed class Placeholder { } }
