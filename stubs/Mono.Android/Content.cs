// Stand-in for the Android platform: contexts, intents, packages, resources, activities, the application and dialogs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Host;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android.Content
{
    public enum FileCreationMode { Private = 0 }

    public enum IntentUriType { None = 0, Scheme = 1 }

    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 1, GrantWriteUriPermission = 2, GrantPersistableUriPermission = 64,
        GrantPrefixUriPermission = 128, NoAnimation = 65536, ClearTop = 67108864, NewTask = 268435456,
    }

    public class ActivityNotFoundException : Java.Lang.RuntimeException { }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) { Which = which; }
        public int Which { get; }
    }

    public class Context : Java.Lang.Object
    {
        public const string InputMethodService = "input_method";
        public const string WindowService = "window";
        public const string AlarmService = "alarm";
        public const string NotificationService = "notification";

        public Context ApplicationContext => Android.App.Application.Context;
        /// <summary>
        /// This returns the object itself, whereas in Android a wrapper returns the context it
        /// wraps.
        /// </summary>
        public Context BaseContext => this;
        public Res.AssetManager Assets { get; } = new Res.AssetManager();
        public Res.Resources Resources => Res.Resources.System;
        public Res.Resources.Theme Theme { get; } = new Res.Resources.Theme();
        public PM.PackageManager PackageManager { get; } = new PM.PackageManager();
        public string PackageName => Phone.PackageName;

        public int GetColor(int id) => Resources.GetColor(id);
        public Drawable GetDrawable(int id) => new Drawable { Name = Phone.Name("Drawable", id) };
        public string GetString(int resId) => Resources.GetString(resId);

        /// <summary>
        /// A new manager is made on every call, whereas Android hands back the same service object.
        /// </summary>
        public Java.Lang.Object GetSystemService(string name) => name switch
        {
            WindowService => new WindowManager(this as Android.App.Activity),
            InputMethodService => new Android.Views.InputMethods.InputMethodManager(),
            AlarmService => new Android.App.AlarmManager(),
            NotificationService => new Android.App.NotificationManager(),
            _ => null,
        };

        // Private files live in the device's data folder.
        public Stream OpenFileInput(string name)
        {
            string path = System.IO.Path.Combine(Phone.DataDir, "files", name);
            if (!File.Exists(path))
            {
                throw new Java.IO.FileNotFoundException(path + " (No such file or directory)");
            }
            return File.OpenRead(path);
        }

        public Stream OpenFileOutput(string name, FileCreationMode mode)
        {
            string path = System.IO.Path.Combine(Phone.DataDir, "files", name);
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
            return File.Create(path);
        }

        public Java.IO.File FilesDir => new Java.IO.File(System.IO.Path.Combine(Phone.DataDir, "files"));

        public Java.IO.File GetExternalFilesDir(string type)
        {
            string path = System.IO.Path.Combine(Phone.DataDir, "external", type ?? "");
            Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }

        public void StartActivity(Intent intent) => Phone.StartActivity(intent, this as Android.App.Activity, -1);
    }

    public class ContextWrapper : Context { }

    public class ComponentName : Java.Lang.Object
    {
        /// <summary>
        /// ClassName here joins the package and the class with a slash, whereas Android's
        /// getClassName returns only the class name.
        /// </summary>
        public ComponentName(string pkg, string cls) { ClassName = pkg + "/" + cls; }
        public string ClassName { get; }
    }

    public class Intent : Java.Lang.Object, IParcelable
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
        public const string CategoryOpenable = "android.intent.category.OPENABLE";
        public const string ExtraEmail = "android.intent.extra.EMAIL";
        public const string ExtraCc = "android.intent.extra.CC";
        public const string ExtraBcc = "android.intent.extra.BCC";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraInitialIntents = "android.intent.extra.INITIAL_INTENTS";
        public const string ExtraIntent = "android.intent.extra.INTENT";
        public const string ExtraTitle = "android.intent.extra.TITLE";

        internal readonly Dictionary<string, object> Extras = new Dictionary<string, object>();
        internal readonly List<string> Categories = new List<string>();
        internal System.Type ActivityType;
        internal string MimeType;

        public Intent() { }

        public Intent(string action, Android.Net.Uri uri = null)
        {
            Action = action;
            Data = uri;
        }

        public Intent(Context packageContext, System.Type type) { ActivityType = type; }

        public Intent(Intent o)
        {
            (Action, Data, Package, Flags, Selector, ActivityType, MimeType) = (o.Action, o.Data, o.Package, o.Flags, o.Selector, o.ActivityType, o.MimeType);
            Extras = new Dictionary<string, object>(o.Extras);
            Categories = new List<string>(o.Categories);
        }

        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        public string Package { get; private set; }
        public ActivityFlags Flags { get; private set; }
        public Intent Selector { get; set; }
        public string Scheme => Data?.Scheme;

        public Intent AddCategory(string category) { Categories.Add(category); return this; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
        public Intent SetData(Android.Net.Uri data) { Data = data; return this; }
        public Intent SetPackage(string packageName) { Package = packageName; return this; }
        public Intent SetType(string type) { MimeType = type; return this; }
        /// <summary>
        /// The component is ignored beyond clearing the activity type, whereas Android makes the
        /// intent explicit for that component.
        /// </summary>
        public Intent SetComponent(ComponentName component) { ActivityType = null; return this; }

        public Intent PutExtra(string name, string value) { Extras[name] = value; return this; }
        public Intent PutExtra(string name, string[] value) { Extras[name] = value; return this; }
        public Intent PutExtra(string name, IParcelable value) { Extras[name] = value; return this; }
        public Intent PutExtra(string name, IParcelable[] value) { Extras[name] = value; return this; }

        public Intent PutExtras(Bundle extras)
        {
            foreach (var e in extras.Values)
            {
                Extras[e.Key] = e.Value;
            }
            return this;
        }

        public bool HasExtra(string name) => Extras.ContainsKey(name);
        public string GetStringExtra(string name) => Extras.TryGetValue(name, out var v) ? v as string : null;

        public static Intent CreateChooser(Intent target, string title)
        {
            var chooser = new Intent(ActionChooser);
            chooser.Extras[ExtraIntent] = target;
            chooser.Extras[ExtraTitle] = title;
            return chooser;
        }

        // "intent://host/path#Intent;scheme=https;package=p;action=a;S.key=value;end", else a VIEW of the URI.
        public static Intent ParseUri(string uri, IntentUriType flags)
        {
            // The flags argument is ignored, and only scheme, package, action, category and S.
            // string extras are read. Android also reads type, component, launchFlags, a selector
            // and typed extras such as i. and B.; all of these are dropped here.
            int tail = uri.IndexOf("#Intent;", StringComparison.Ordinal);
            if (!uri.StartsWith("intent:", StringComparison.Ordinal) || tail < 0)
            {
                return new Intent(ActionView, Android.Net.Uri.Parse(uri));
            }
            var intent = new Intent(ActionView);
            string scheme = null;
            foreach (string part in uri.Substring(tail + 8).Split(';'))
            {
                int eq = part.IndexOf('=');
                string key = eq < 0 ? part : part.Substring(0, eq), value = eq < 0 ? "" : System.Uri.UnescapeDataString(part.Substring(eq + 1));
                switch (key)
                {
                    case "scheme": scheme = value; break;
                    case "package": intent.Package = value; break;
                    case "action": intent.Action = value; break;
                    case "category": intent.AddCategory(value); break;
                    default: if (key.StartsWith("S.", StringComparison.Ordinal)) intent.Extras[key.Substring(2)] = value; break;
                }
            }
            string data = uri.Substring(7, tail - 7);
            intent.Data = scheme == null && data.Length == 0 ? null : Android.Net.Uri.Parse((scheme ?? "intent") + ":" + data);
            return intent;
        }

        /// <summary>
        /// The text here is the action, data, type and extras joined by spaces, unlike Android's
        /// bracketed Intent { act=... } form.
        /// </summary>
        public override string ToString()
        {
            var parts = new List<string> { Action ?? ActivityType?.Name };
            if (Data != null) parts.Add(Data.ToString());
            if (MimeType != null) parts.Add("type=" + MimeType);
            foreach (var e in Extras)
            {
                object v = e.Value is Intent i ? "[" + i + "]" : e.Value;
                parts.Add(e.Key + "=" + (v is System.Collections.IEnumerable list && !(v is string) ? string.Join(",", list.Cast<object>()) : v));
            }
            return string.Join(" ", parts);
        }
    }
}

namespace Android.Content.PM
{
    public enum PackageInfoFlags { MatchDefaultOnly = 65536 }
    public enum ScreenOrientation { Unspecified = -1, Portrait = 1 }
    public enum Permission { Denied = -1, Granted = 0 }

    public class PackageInfo : Java.Lang.Object
    {
        public string VersionName;
        public int VersionCode;
    }

    public class PackageItemInfo : Java.Lang.Object
    {
        public string PackageName;
        public string Name;
    }

    public class ActivityInfo : PackageItemInfo { }

    public class ResolveInfo : Java.Lang.Object
    {
        public ActivityInfo ActivityInfo;
    }

    // The device has this app and no other.
    public class PackageManager : Java.Lang.Object
    {
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags) => packageName == Phone.PackageName
            ? new PackageInfo { VersionName = Phone.VersionName, VersionCode = Phone.VersionCode }
            : throw new NameNotFoundException(packageName);

        // Besides the app, the device has a camera and a gallery (they answer with Phone.PhotoPath).
        public ResolveInfo ResolveActivity(Intent intent, PackageInfoFlags flags)
        {
            string app = intent.ActivityType != null ? Phone.PackageName : intent.Action == Android.Provider.MediaStore.ActionImageCapture ? "com.android.camera"
                : intent.Action == Intent.ActionGetContent ? "com.android.gallery" : null;
            return app == null ? null : new ResolveInfo { ActivityInfo = new ActivityInfo { PackageName = app, Name = intent.ActivityType?.FullName ?? app } };
        }

        public IList<ResolveInfo> QueryIntentActivities(Intent intent, PackageInfoFlags flags) =>
            ResolveActivity(intent, flags) is ResolveInfo info ? new List<ResolveInfo> { info } : new List<ResolveInfo>();

        public class NameNotFoundException : Java.Lang.Exception
        {
            public NameNotFoundException(string name) : base(name) { }
        }
    }
}

namespace Android.Content.Res
{
    public class AssetManager : Java.Lang.Object { }

    // Reads the app's Resources/values/*.xml by the name its Resource class gives each id.
    public class Resources : Java.Lang.Object
    {
        /// <summary>
        /// Unlike Android, where Resources.System holds only framework resources, this single
        /// instance also answers the app's own ids, and every context returns it.
        /// </summary>
        public static Resources System { get; } = new Resources();

        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();

        public Color GetColor(int id) => Color.ParseColor(Phone.Value("color", Phone.Name("Color", id)));
        public Color GetColor(int id, Theme theme) => GetColor(id);
        public int GetInteger(int id) => id == Android.Resource.Integer.ConfigLongAnimTime ? 500 : int.Parse(Phone.Value("integer", Phone.Name("Integer", id)));
        public string GetString(int id) => id == Android.Resource.String.Ok ? "OK" : Phone.Value("string", Phone.Name("String", id));

        public sealed class Theme : Java.Lang.Object { }
    }
}

namespace Android.App
{
    public enum Result { Canceled = 0, FirstUser = 1, Ok = -1 }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public bool ResizeableActivity { get; set; }
        public string Theme { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Assembly)]
    public sealed class ApplicationAttribute : Attribute
    {
        public bool Debuggable { get; set; }
        public bool HardwareAccelerated { get; set; }
        public string Icon { get; set; }
        public bool LargeHeap { get; set; }
        public bool UsesCleartextTraffic { get; set; }
    }

    public class Application : Android.Content.ContextWrapper
    {
        readonly List<IActivityLifecycleCallbacks> callbacks = new List<IActivityLifecycleCallbacks>();

        public Application() { Phone.SetApplication(this); }
        public Application(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : this() { }

        public static Android.Content.Context Context => Phone.Application ?? Phone.DefaultContext;

        public virtual void OnCreate() { }
        public virtual void OnTerminate() { }
        public void RegisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback) => callbacks.Add(callback);
        public void UnregisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback) => callbacks.Remove(callback);

        internal void Dispatch(Action<IActivityLifecycleCallbacks> call) => callbacks.ToList().ForEach(call);

        public interface IActivityLifecycleCallbacks : Android.Runtime.IJavaObject
        {
            void OnActivityCreated(Activity activity, Bundle savedInstanceState);
            void OnActivityStarted(Activity activity);
            void OnActivityResumed(Activity activity);
            void OnActivityPaused(Activity activity);
            void OnActivityStopped(Activity activity);
            void OnActivitySaveInstanceState(Activity activity, Bundle outState);
            void OnActivityDestroyed(Activity activity);
        }
    }

    public class Activity : Android.Content.ContextWrapper
    {
        internal enum States { New, Created, Started, Resumed, Paused, Stopped, Destroyed }

        internal States State;
        internal Activity Caller;
        internal int RequestCode = -1;
        internal Result ResultCode = Result.Canceled;
        internal Android.Content.Intent ResultData;

        // The window: a decor frame holding the content frame and any windows added through the window manager.
        internal readonly FrameLayout Decor;
        readonly FrameLayout content;

        public Activity()
        {
            Decor = new FrameLayout(this);
            content = new FrameLayout(this) { Id = Android.Resource.Id.Content };
            Decor.AddView(content);
        }

        public Android.Content.Intent Intent { get; set; }
        public bool IsFinishing { get; internal set; }
        public bool IsDestroyed => State == States.Destroyed;
        public bool IsTaskRoot => Phone.Activities.FirstOrDefault() == this;
        /// <summary>
        /// This is always null, whereas Android returns the view that holds focus.
        /// </summary>
        public View CurrentFocus => null;
        public LayoutInflater LayoutInflater => new LayoutInflater(this);
        public Window Window { get; } = new Window();
        public FragmentManager FragmentManager { get; } = new FragmentManager();
        public Android.Content.PM.ScreenOrientation RequestedOrientation { get; set; }

        public View FindViewById(int id) => Decor.FindViewById(id);
        public T FindViewById<T>(int id) where T : View => FindViewById(id) as T;

        public void SetContentView(int layoutResID)
        {
            content.RemoveAllViews();
            LayoutInflater.Inflate(layoutResID, content, true);
        }

        internal void SetContentView(View view)
        {
            content.RemoveAllViews();
            content.AddView(view);
        }

        public void RunOnUiThread(Action action)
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

        public void Finish() => Phone.Finish(this);
        public void FinishAffinity() => Phone.Activities.ToList().ForEach(a => a.Finish());
        /// <summary>
        /// This does nothing, so no custom transition is applied as Android would.
        /// </summary>
        public void OverridePendingTransition(int enterAnim, int exitAnim) { }
        public void StartActivityForResult(Android.Content.Intent intent, int requestCode) => Phone.StartActivity(intent, this, requestCode);

        public void SetResult(Result resultCode, Android.Content.Intent data = null)
        {
            ResultCode = resultCode;
            ResultData = data;
        }

        protected virtual void OnCreate(Bundle savedInstanceState) => Dispatch(c => c.OnActivityCreated(this, savedInstanceState));
        protected virtual void OnStart() => Dispatch(c => c.OnActivityStarted(this));
        protected virtual void OnResume() => Dispatch(c => c.OnActivityResumed(this));
        protected virtual void OnPause() => Dispatch(c => c.OnActivityPaused(this));
        protected virtual void OnStop() => Dispatch(c => c.OnActivityStopped(this));
        protected virtual void OnDestroy() => Dispatch(c => c.OnActivityDestroyed(this));
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Android.Content.Intent data) { }
        public virtual void OnBackPressed() => Finish();
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults) { }

        void Dispatch(Action<Application.IActivityLifecycleCallbacks> call) => Phone.Application?.Dispatch(call);

        // The steps the device takes; each runs only from the state Android runs it from.
        internal void Create()
        {
            // OnCreate always gets a null bundle, whereas Android passes the saved state when an
            // activity is recreated.
            State = States.Created;
            OnCreate(null);
        }

        internal void Start()
        {
            if (State == States.Created || State == States.Stopped)
            {
                State = States.Started;
                OnStart();
            }
        }

        internal void Resume()
        {
            Start();
            if (State == States.Started || State == States.Paused)
            {
                State = States.Resumed;
                OnResume();
            }
        }

        internal void Pause()
        {
            if (State == States.Resumed)
            {
                State = States.Paused;
                OnPause();
            }
        }

        internal void Stop()
        {
            Pause();
            if (State == States.Started || State == States.Paused)
            {
                State = States.Stopped;
                OnStop();
            }
        }

        internal void Destroy()
        {
            Stop();
            if (State != States.Destroyed)
            {
                State = States.Destroyed;
                OnDestroy();
            }
        }

        internal void DeliverResult(int requestCode, Result resultCode, Android.Content.Intent data) => OnActivityResult(requestCode, resultCode, data);
    }

    // The platform's own fragments: the app puts none on its back stack.
    public class FragmentManager : Java.Lang.Object
    {
        /// <summary>
        /// The count is fixed at zero and PopBackStack does nothing, unlike Android's platform
        /// manager, which tracks and pops its back stack.
        /// </summary>
        public int BackStackEntryCount => 0;
        public void PopBackStack() { }
    }

    public class Dialog : Java.Lang.Object
    {
        internal Action Canceled;

        public bool IsShowing { get; private set; }
        public bool Cancelable { get; internal set; } = true;

        public void Show()
        {
            IsShowing = true;
            Phone.ShowDialog(this);
        }

        public void Dismiss()
        {
            IsShowing = false;
            Phone.DismissDialog(this);
        }
    }

    // The host reads Title, Message and Buttons and taps a button by its text.
    public class AlertDialog : Dialog
    {
        internal readonly List<(string Text, Action Click)> Choices = new List<(string, Action)>();

        public string Title { get; internal set; }
        public string Message { get; internal set; }
        public IReadOnlyList<string> Buttons => Choices.Select(c => c.Text).ToList();

        public void Tap(string text)
        {
            var choice = Choices.FirstOrDefault(c => string.Equals(c.Text, text, StringComparison.OrdinalIgnoreCase));
            if (choice.Text == null)
            {
                throw new ArgumentException("The dialog has no button " + text);
            }
            Dismiss();
            choice.Click();
        }

        public override string ToString() => Title + ": " + Message + " [" + string.Join("] [", Buttons) + "]";

        public class Builder : Java.Lang.Object
        {
            readonly AlertDialog dialog = new AlertDialog();

            /// <summary>
            /// The context and theme are ignored, whereas Android styles the dialog from them.
            /// </summary>
            public Builder(Android.Content.Context context, int themeResId = 0) { }

            public Builder SetTitle(string title) { dialog.Title = title; return this; }
            public Builder SetTitle(int titleId) => SetTitle(Android.Content.Res.Resources.System.GetString(titleId));
            public Builder SetMessage(string message) { dialog.Message = message; return this; }
            public Builder SetCancelable(bool cancelable) { dialog.Cancelable = cancelable; return this; }
            public Builder SetPositiveButton(string text, EventHandler<Android.Content.DialogClickEventArgs> handler) => Add(text, handler, -1);
            public Builder SetPositiveButton(int textId, EventHandler<Android.Content.DialogClickEventArgs> handler) => Add(Text(textId), handler, -1);
            public Builder SetNegativeButton(string text, EventHandler<Android.Content.DialogClickEventArgs> handler) => Add(text, handler, -2);
            public Builder SetNegativeButton(int textId, EventHandler<Android.Content.DialogClickEventArgs> handler) => Add(Text(textId), handler, -2);
            public Builder SetNeutralButton(int textId, EventHandler<Android.Content.DialogClickEventArgs> handler) => Add(Text(textId), handler, -3);
            /// <summary>
            /// This returns the same dialog on every call, whereas Android's builder makes a new
            /// dialog each time.
            /// </summary>
            public AlertDialog Create() => dialog;

            public AlertDialog Show()
            {
                dialog.Show();
                return dialog;
            }

            static string Text(int id) => Android.Content.Res.Resources.System.GetString(id);

            /// <summary>
            /// Each call appends a choice, so setting the same button twice leaves two, whereas
            /// Android keeps only the last.
            /// </summary>
            Builder Add(string text, EventHandler<Android.Content.DialogClickEventArgs> handler, int which)
            {
                dialog.Choices.Add((text, () => handler?.Invoke(dialog, new Android.Content.DialogClickEventArgs(which))));
                return this;
            }
        }
    }
}

namespace Android.Support.V4.App
{
    // A committed Add puts the fragment's view into its container and resumes it; popping the back
    // stack pauses the last one added to it and takes its view out. Both run on the UI thread.
    public class FragmentManager : Java.Lang.Object
    {
        readonly FragmentActivity activity;
        readonly Stack<Fragment> backStack = new Stack<Fragment>();

        internal FragmentManager(FragmentActivity activity) { this.activity = activity; }

        public int BackStackEntryCount => backStack.Count;
        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);

        /// <summary>
        /// Only OnPause runs before the view is removed, whereas Android also stops the fragment
        /// and destroys its view when popping.
        /// </summary>
        public void PopBackStack() => activity.RunOnUiThread(() =>
        {
            if (backStack.Count > 0)
            {
                var fragment = backStack.Pop();
                fragment.OnPause();
                (fragment.View?.Parent as ViewGroup)?.RemoveView(fragment.View);
            }
        });

        /// <summary>
        /// The fragment gets no attach, create or start calls, and OnCreateView always gets a null
        /// bundle; Android runs those steps before resuming. A missing container gives a null
        /// reference error here, where Android throws an IllegalArgumentException.
        /// </summary>
        internal void Add(int containerViewId, Fragment fragment, bool toBackStack) => activity.RunOnUiThread(() =>
        {
            var container = activity.FindViewById<ViewGroup>(containerViewId);
            fragment.Activity = activity;
            fragment.View = fragment.OnCreateView(activity.LayoutInflater, container, null);
            container.AddView(fragment.View);
            if (toBackStack)
            {
                backStack.Push(fragment);
            }
            fragment.OnResume();
        });
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        readonly FragmentManager manager;
        int containerViewId;
        Fragment fragment;
        bool toBackStack;

        internal FragmentTransaction(FragmentManager manager) { this.manager = manager; }

        /// <summary>
        /// A transaction holds only one Add, so a second call replaces the first, whereas Android
        /// keeps every operation in order.
        /// </summary>
        public FragmentTransaction Add(int containerViewId, Fragment fragment)
        {
            (this.containerViewId, this.fragment) = (containerViewId, fragment);
            return this;
        }

        /// <summary>
        /// The back stack name is ignored, whereas Android keeps it so that a later pop can target
        /// the entry by name.
        /// </summary>
        public FragmentTransaction AddToBackStack(string name)
        {
            toBackStack = true;
            return this;
        }

        public int Commit()
        {
            // This runs at once when called on the main thread, whereas Android's commit always
            // schedules the work for later.
            manager.Add(containerViewId, fragment, toBackStack);
            // Commit always returns 0, whereas Android returns the back stack entry id when the
            // transaction was added to the back stack and a negative number otherwise.
            return 0;
        }
    }

    public class FragmentActivity : Android.App.Activity
    {
        public FragmentActivity() { SupportFragmentManager = new FragmentManager(this); }

        public FragmentManager SupportFragmentManager { get; }

        // Back closes the last fragment put on the back stack first.
        public override void OnBackPressed()
        {
            if (SupportFragmentManager.BackStackEntryCount > 0)
            {
                SupportFragmentManager.PopBackStack();
                return;
            }
            base.OnBackPressed();
        }
    }

    public class Fragment : Java.Lang.Object
    {
        public FragmentActivity Activity { get; internal set; }
        public Android.Views.View View { get; internal set; }
        public virtual Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
        public virtual void OnResume() { }
        public virtual void OnPause() { }
    }
}

namespace Android.Support.V7.App
{
    public class AppCompatActivity : Android.Support.V4.App.FragmentActivity { }
}
