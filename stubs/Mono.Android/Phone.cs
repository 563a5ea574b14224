// Stand-in for the Android platform: the device itself (activity stack, resources, printed intents), which a host program drives.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;

namespace Android.Host
{
    public static partial class Phone
    {
        static readonly XNamespace AndroidXml = "http://schemas.android.com/apk/res/android";
        static readonly List<Activity> stack = new List<Activity>();
        static readonly List<Dialog> dialogs = new List<Dialog>();
        static readonly List<string> printed = new List<string>();
        static readonly List<Intent> intents = new List<Intent>();
        static readonly Dictionary<string, int> layoutIds = new Dictionary<string, int>();
        static Dictionary<string, Dictionary<string, int>> ids;
        static Dictionary<string, string> values;
        static Assembly appAssembly;
        static string resourcesDir;
        static Context defaultContext;
        static bool online = true;

        public static Android.App.Application Application { get; private set; }
        // The package and version come from the app's manifest (AndroidManifest.xml beside its Resources folder).
        public static string PackageName => (string)Manifest?.Attribute("package");
        public static string VersionName => (string)Manifest?.Attribute(AndroidXml + "versionName");
        public static int VersionCode => (int?)Manifest?.Attribute(AndroidXml + "versionCode") ?? 0;

        static XElement Manifest
        {
            get
            {
                string path = System.IO.Path.Combine(ResourcesDir, "..", "AndroidManifest.xml");
                return System.IO.File.Exists(path) ? XDocument.Load(path).Root : null;
            }
        }

        // The picture the camera or gallery hands back the next time the app asks for one; none: the user cancels.
        public static string PhotoPath { get; set; }

        // Where the device is ("latitude,longitude"), for a page the user lets know it.
        public static string Location { get; set; } = "52.52,13.40";

        public static string DataDir
        {
            get
            {
                string dir = System.Environment.GetEnvironmentVariable("LANDEDOR_DATA_DIR") ?? System.IO.Path.Combine(System.IO.Path.GetTempPath(), "landedor-device");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        public static Assembly AppAssembly
        {
            get => appAssembly;
            set => (appAssembly, ids, values) = (value, null, null);
        }

        // The app's Resources folder (layout/, values/, anim/); by default beside the app's assembly.
        public static string ResourcesDir
        {
            get => resourcesDir ?? System.IO.Path.Combine(System.IO.Path.GetDirectoryName(AppAssembly?.Location ?? "") ?? "", "Resources");
            set => (resourcesDir, values) = (value, null);
        }

        // Whether the device reaches the network (its WebView loads nothing while offline).
        public static bool Online
        {
            get => online;
            set
            {
                if (online != value)
                {
                    online = value;
                    Print("device: " + (value ? "online" : "offline"));
                }
            }
        }

        public static IReadOnlyList<Activity> Activities { get { lock (stack) return stack.ToList(); } }
        public static Activity CurrentActivity => Activities.LastOrDefault();
        public static AlertDialog Dialog { get { lock (dialogs) return dialogs.OfType<AlertDialog>().LastOrDefault(); } }
        public static IReadOnlyList<string> Printed { get { lock (printed) return printed.ToList(); } }
        public static IReadOnlyList<Intent> Intents { get { lock (intents) return intents.ToList(); } }

        // The current activity's visible views, in tree order (windows added over it included).
        public static IEnumerable<Android.Views.View> Views => CurrentActivity == null ? Enumerable.Empty<Android.Views.View>() : Visible(CurrentActivity.Decor);

        public static Android.Views.View Find(string idName) => Views.FirstOrDefault(v => string.Equals(v.IdName, idName, StringComparison.OrdinalIgnoreCase));
        public static T Find<T>() where T : Android.Views.View => Views.OfType<T>().FirstOrDefault();

        internal static Context DefaultContext => defaultContext ??= new Context();

        public static void Print(string line)
        {
            lock (printed)
            {
                printed.Add(line);
            }
            Console.WriteLine(line);
        }

        // Creates the app's [Application] class, runs its OnCreate and starts the MainLauncher activity
        // (pump the UI thread afterwards).
        public static Android.App.Application Boot(Assembly app)
        {
            AppAssembly = app;
            Looper.MainLooper.Bind();
            var types = Types(app);
            var appType = types.FirstOrDefault(t => typeof(Android.App.Application).IsAssignableFrom(t) && t.IsDefined(typeof(ApplicationAttribute), false));
            var application = appType == null ? new Android.App.Application()
                : (Android.App.Application)Activator.CreateInstance(appType, IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer);
            application.OnCreate();
            var launcher = types.First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            application.StartActivity(new Intent(application, launcher));
            return application;
        }

        // Runs the UI thread's posted work in order until none has come for quietMillis.
        public static void Pump(int quietMillis = 300)
        {
            while (Looper.MainLooper.RunOne(quietMillis))
            {
            }
        }

        public static bool PumpUntil(Func<bool> done, int timeoutMillis = 30000)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            while (!done())
            {
                if (clock.ElapsedMilliseconds > timeoutMillis)
                {
                    return false;
                }
                Looper.MainLooper.RunOne(50);
            }
            return true;
        }

        // The back key: it cancels an open dialog, else goes to the current activity.
        public static void Back()
        {
            var dialog = Dialog;
            if (dialog == null)
            {
                CurrentActivity?.OnBackPressed();
            }
            else if (dialog.Cancelable)
            {
                dialog.Dismiss();
                dialog.Canceled?.Invoke();
            }
        }

        internal static void SetApplication(Android.App.Application application)
        {
            Application = application;
            if (application.GetType().Assembly != typeof(Phone).Assembly)
            {
                appAssembly ??= application.GetType().Assembly;
            }
        }

        internal static void ShowDialog(Dialog dialog)
        {
            lock (dialogs)
            {
                dialogs.Add(dialog);
            }
            Print("device: dialog " + dialog);
        }

        internal static void DismissDialog(Dialog dialog)
        {
            lock (dialogs)
            {
                dialogs.Remove(dialog);
            }
        }

        internal static void StartActivity(Intent intent, Activity caller, int requestCode)
        {
            if (intent.ActivityType != null && typeof(Activity).IsAssignableFrom(intent.ActivityType))
            {
                Looper.MainLooper.Post(() => Launch(intent, caller, requestCode));
                return;
            }
            // Intents that name no activity class never throw ActivityNotFoundException here, as
            // Android does when nothing handles them; they are only recorded, printed and, for a
            // request code of zero or more, answered.
            lock (intents)
            {
                intents.Add(intent);
            }
            Print("device: intent " + intent);
            if (caller != null && requestCode >= 0)
            {
                var answer = Answer(intent);
                Looper.MainLooper.Post(() =>
                {
                    caller.Stop();
                    caller.DeliverResult(requestCode, answer == null ? Result.Canceled : Result.Ok, answer);
                    caller.Resume();
                });
            }
        }

        // Only the device's camera and gallery answer, with the host's photo (once); no other app is installed.
        static Intent Answer(Intent intent)
        {
            var target = intent.Action == Intent.ActionChooser ? (Intent)intent.Extras[Intent.ExtraIntent] : intent;
            if (PhotoPath == null || (target.Action != Intent.ActionGetContent && target.Action != Android.Provider.MediaStore.ActionImageCapture))
            {
                return null;
            }
            string photo = PhotoPath;
            PhotoPath = null;
            if (target.Extras.TryGetValue(Android.Provider.MediaStore.ExtraOutput, out var output) && output is Android.Net.Uri uri && uri.Scheme == "file")
            {
                string path = new System.Uri(uri.ToString()).LocalPath;
                Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
                System.IO.File.Copy(photo, path, true);
                return new Intent();
            }
            return new Intent().SetData(Android.Net.Uri.FromFile(new Java.IO.File(photo)));
        }

        static void Launch(Intent intent, Activity caller, int requestCode)
        {
            var previous = CurrentActivity;
            if (intent.Flags.HasFlag(ActivityFlags.ClearTop))
            {
                var activities = Activities.ToList();
                int index = activities.FindLastIndex(a => a.GetType() == intent.ActivityType);
                activities.Skip(index < 0 ? activities.Count : index).ToList().ForEach(a => a.IsFinishing = true);
            }
            previous?.Pause();
            var activity = (Activity)Activator.CreateInstance(intent.ActivityType);
            activity.Intent = intent;
            (activity.Caller, activity.RequestCode) = (caller, requestCode);
            lock (stack)
            {
                stack.Add(activity);
            }
            activity.Create();
            if (activity.IsFinishing)
            {
                Remove(activity);
                activity.Destroy();
                previous?.Resume();
                return;
            }
            activity.Resume();
            foreach (var below in Activities.Where(a => a != activity))
            {
                if (below.IsFinishing || below.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true)
                {
                    below.IsFinishing = true;
                    Remove(below);
                    below.Destroy();
                }
                else
                {
                    below.Stop();
                }
            }
        }

        internal static void Finish(Activity activity)
        {
            if (activity.IsFinishing)
            {
                return;
            }
            activity.IsFinishing = true;
            if (activity.State == Activity.States.Created)
            {
                // Finished in OnCreate: the launch destroys it without starting it.
                return;
            }
            Looper.MainLooper.Post(() =>
            {
                if (activity.IsDestroyed)
                {
                    return;
                }
                activity.Pause();
                Remove(activity);
                var caller = activity.Caller;
                var top = CurrentActivity;
                if (top != null && !top.IsFinishing)
                {
                    top.Start();
                }
                if (caller != null && !caller.IsDestroyed && activity.RequestCode >= 0)
                {
                    caller.DeliverResult(activity.RequestCode, activity.ResultCode, activity.ResultData);
                }
                if (top != null && !top.IsFinishing)
                {
                    top.Resume();
                }
                activity.Destroy();
            });
        }

        static void Remove(Activity activity)
        {
            lock (stack)
            {
                stack.Remove(activity);
            }
        }

        static IEnumerable<Android.Views.View> Visible(Android.Views.View view)
        {
            if (view.Visibility != ViewStates.Visible)
            {
                yield break;
            }
            yield return view;
            foreach (var child in (view as ViewGroup)?.Children.ToList() ?? new List<Android.Views.View>())
            {
                foreach (var v in Visible(child))
                {
                    yield return v;
                }
            }
        }

        static Type[] Types(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null).ToArray();
            }
        }

        // The app's Resource class: kind (Layout, Id, String, ...) -> field name -> id.
        static Dictionary<string, Dictionary<string, int>> Ids
        {
            get
            {
                if (ids == null)
                {
                    var resource = AppAssembly == null ? null
                        : AppAssembly.GetType(AppAssembly.GetName().Name + ".Resource") ?? Types(AppAssembly).FirstOrDefault(t => t.Name == "Resource" && t.GetNestedType("Id") != null);
                    ids = (resource?.GetNestedTypes() ?? Type.EmptyTypes).ToDictionary(k => k.Name, k => k.GetFields(BindingFlags.Public | BindingFlags.Static)
                        .Where(f => f.FieldType == typeof(int)).ToDictionary(f => f.Name, f => (int)f.GetValue(null)));
                }
                return ids;
            }
        }

        internal static string Name(string kind, int id) =>
            Ids.TryGetValue(kind, out var names) ? names.FirstOrDefault(n => n.Value == id).Key : null;

        static int IdOf(string name)
        {
            var names = Ids.TryGetValue("Id", out var n) ? n : new Dictionary<string, int>();
            if (names.TryGetValue(name, out int id) || layoutIds.TryGetValue(name, out id))
            {
                return id;
            }
            var other = names.FirstOrDefault(p => string.Equals(p.Key, name, StringComparison.OrdinalIgnoreCase));
            // A name missing from Resource.Id is first matched ignoring case, then given a new id
            // counted upward from a fixed base and kept in layoutIds, so later inflations reuse
            // it; Android assigns every id at build time instead.
            return other.Key != null ? other.Value : layoutIds[name] = 0x7f7f0000 + layoutIds.Count;
        }

        internal static string IdName(int id) => id == -1 ? null : id == Android.Resource.Id.Content ? "content"
            : Name("Id", id) ?? layoutIds.FirstOrDefault(p => p.Value == id).Key;

        static string File(string folder, string name)
        {
            string dir = System.IO.Path.Combine(ResourcesDir, folder);
            return name == null || !Directory.Exists(dir) ? null
                : Directory.GetFiles(dir, "*.xml").FirstOrDefault(f => string.Equals(System.IO.Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase));
        }

        // Resources/values/*.xml: "string/name", "color/name", "integer/name" -> text.
        internal static string Value(string type, string name)
        {
            if (values == null)
            {
                var all = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                string dir = System.IO.Path.Combine(ResourcesDir, "values");
                foreach (string file in Directory.Exists(dir) ? Directory.GetFiles(dir, "*.xml") : Array.Empty<string>())
                {
                    foreach (var e in XDocument.Load(file).Root.Elements().Where(e => e.Attribute("name") != null))
                    {
                        all[(e.Name.LocalName == "item" ? e.Attribute("type")?.Value : e.Name.LocalName) + "/" + e.Attribute("name").Value] = e.Value;
                    }
                }
                values = all;
            }
            if (name == null || !values.TryGetValue(type + "/" + name, out string value))
            {
                // Missing values throw Java.Lang.RuntimeException here, where Android throws
                // Resources.NotFoundException, a subclass of it.
                throw new Java.Lang.RuntimeException("Resource not found: " + type + "/" + name);
            }
            value = value.Trim();
            return value.StartsWith("@", StringComparison.Ordinal) ? Reference(value) : type == "string" ? Unescape(value) : value;
        }

        static string Unescape(string text)
        {
            if (text.Length > 1 && text[0] == '"' && text[text.Length - 1] == '"')
            {
                text = text.Substring(1, text.Length - 2);
            }
            return System.Text.RegularExpressions.Regex.Replace(text, @"\\(.)", m => m.Groups[1].Value == "n" ? "\n" : m.Groups[1].Value == "t" ? "\t" : m.Groups[1].Value);
        }

        // "@string/x", "@color/x", "@android:color/white"; anything else as written.
        static string Reference(string text)
        {
            if (text == null || !text.StartsWith("@", StringComparison.Ordinal) || !text.Contains('/'))
            {
                return text;
            }
            string type = text.Substring(1, text.IndexOf('/') - 1), name = text.Substring(text.IndexOf('/') + 1);
            // Only black and transparent are known among the platform colours; any other
            // @android:color name reads as white here.
            return type == "android:color" ? (name == "black" ? "#FF000000" : name == "transparent" ? "#00000000" : "#FFFFFFFF")
                : type == "string" || type == "color" ? Value(type, name) : text;
        }

        internal static Android.Views.Animations.Animation LoadAnimation(int id)
        {
            string file = File("anim", Name("Animation", id));
            // An alpha file always gives an AlphaAnimation from 1 to 1, ignoring its fromAlpha and
            // toAlpha, and every other kind a plain Animation; Android builds each from the file's
            // attributes.
            return file != null && XDocument.Load(file).Root.Name.LocalName == "alpha" ? new AlphaAnimation(1, 1) : new Android.Views.Animations.Animation();
        }

        // Builds views from the app's Resources/layout/<name>.xml, the name found from the id in Resource.Layout.
        internal static Android.Views.View Inflate(Context context, int layoutId, ViewGroup root, bool attachToRoot)
        {
            string name = Name("Layout", layoutId);
            string file = File("layout", name) ?? throw new Java.Lang.RuntimeException("No layout file for resource " + (name ?? "#0x" + layoutId.ToString("x")) + " in " + ResourcesDir);
            var xml = XDocument.Load(file).Root;
            // A merge root's children go into root whatever attachToRoot says, and a null root
            // throws NullReferenceException, where Android's inflater throws InflateException
            // unless there is a root and attachToRoot is true.
            if (xml.Name.LocalName == "merge")
            {
                foreach (var child in xml.Elements())
                {
                    root.AddView(Build(context, child));
                }
                return root;
            }
            var view = Build(context, xml);
            if (attachToRoot && root != null)
            {
                root.AddView(view);
                return root;
            }
            return view;
        }

        static Android.Views.View Build(Context context, XElement e)
        {
            string Get(string attribute) => e.Attribute(AndroidXml + attribute)?.Value;
            Android.Views.View view;
            if (e.Name.LocalName == "include")
            {
                string layout = e.Attribute("layout")?.Value ?? "";
                view = Build(context, XDocument.Load(File("layout", layout.Substring(layout.IndexOf('/') + 1))).Root);
            }
            else
            {
                // An unknown tag does not fail here: it becomes a FrameLayout or a plain View,
                // where Android's LayoutInflater throws InflateException.
                view = (Android.Views.View)Activator.CreateInstance(ViewType(e.Name.LocalName, e.HasElements), context);
            }
            if (Get("id") is string id)
            {
                view.Id = id == "@android:id/content" ? Android.Resource.Id.Content : IdOf(id.Substring(id.IndexOf('/') + 1));
            }
            view.Visibility = Get("visibility") == "gone" ? ViewStates.Gone : Get("visibility") == "invisible" ? ViewStates.Invisible : view.Visibility;
            view.Enabled = Get("enabled") != "false";
            view.ContentDescription = Reference(Get("contentDescription")) ?? view.ContentDescription;
            // Only colour backgrounds are applied; a drawable reference such as @drawable/x is
            // left out here, where Android loads it as the view's background.
            if (Reference(Get("background")) is string background && background.StartsWith("#", StringComparison.Ordinal))
            {
                view.Background = new ColorDrawable(Color.ParseColor(background));
            }
            if (view is TextView text)
            {
                text.Text = Reference(Get("text")) ?? text.Text;
                text.Hint = Reference(Get("hint"));
            }
            if (view is ImageView image && Get("src") is string src)
            {
                image.SetImageDrawable(new Drawable { Name = src.Substring(src.IndexOf('/') + 1) });
            }
            if (view is ViewGroup group && e.Name.LocalName != "include")
            {
                foreach (var child in e.Elements())
                {
                    group.AddView(Build(context, child));
                }
            }
            return view;
        }

        // "TextView" -> Android.Widget.TextView, "android.support.v7.widget.Toolbar" -> that class, an app
        // class by its full name; anything else is a frame (with children) or a plain view.
        static Type ViewType(string tag, bool hasChildren)
        {
            var stub = typeof(Phone).Assembly;
            Type type = tag.Contains('.')
                ? stub.GetType(string.Join(".", tag.Split('.').Select(p => char.ToUpperInvariant(p[0]) + p.Substring(1))), false, true) ?? AppAssembly?.GetType(tag, false, true)
                : new[] { "Android.Widget.", "Android.Webkit.", "Android.Views." }.Select(ns => stub.GetType(ns + tag)).FirstOrDefault(t => t != null);
            return type != null && typeof(Android.Views.View).IsAssignableFrom(type) ? type : hasChildren ? typeof(FrameLayout) : typeof(Android.Views.View);
        }
    }
}
