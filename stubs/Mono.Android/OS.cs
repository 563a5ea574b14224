// Stand-in for the Android platform: the UI thread's looper, bundles, build facts, URIs, metrics and value animators.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Android
{
    public sealed class Resource
    {
        public sealed class Id { public const int Content = 16908290; }
        public sealed class Integer { public const int ConfigLongAnimTime = 17694722; }
        public sealed class String { public const int Ok = 17039370; }
        public sealed class Style { public const int ThemeMaterialLightDialogAlert = 16974394; }
    }
}

namespace Android.OS
{
    public interface IBinder : Android.Runtime.IJavaObject { }
    public interface IParcelable : Android.Runtime.IJavaObject { }

    // The one UI thread: posted work waits in a queue (ordered by due time) until the host pumps it
    // with Android.Host.Phone.Pump on its own thread, which then is the UI thread.
    public sealed class Looper : Java.Lang.Object
    {
        readonly List<(long Due, Action Work)> queue = new List<(long, Action)>();
        readonly Stopwatch clock = Stopwatch.StartNew();
        readonly SynchronizationContext context;
        Thread thread = Thread.CurrentThread;

        Looper() { context = new UiContext(this); }

        public static Looper MainLooper { get; } = new Looper();

        internal bool IsCurrentThread => Thread.CurrentThread == thread;

        internal void Post(Action work, long delayMillis = 0)
        {
            lock (queue)
            {
                long due = clock.ElapsedMilliseconds + Math.Max(0, delayMillis);
                queue.Insert(queue.FindLastIndex(q => q.Due <= due) + 1, (due, work));
                Monitor.PulseAll(queue);
            }
        }

        // Makes the calling thread the UI thread, with a synchronization context that posts here.
        internal void Bind()
        {
            thread = Thread.CurrentThread;
            SynchronizationContext.SetSynchronizationContext(context);
        }

        // Runs the first piece of work that falls due within timeoutMillis; false if none did.
        internal bool RunOne(int timeoutMillis)
        {
            Bind();
            Action work;
            lock (queue)
            {
                long end = clock.ElapsedMilliseconds + timeoutMillis;
                while (true)
                {
                    long now = clock.ElapsedMilliseconds;
                    if (queue.Count > 0 && queue[0].Due <= now)
                    {
                        break;
                    }
                    if (now >= end)
                    {
                        return false;
                    }
                    long until = queue.Count > 0 ? Math.Min(queue[0].Due, end) : end;
                    Monitor.Wait(queue, (int)Math.Max(1, until - now));
                }
                work = queue[0].Work;
                queue.RemoveAt(0);
            }
            Run(work);
            return true;
        }

        internal static void Run(Action work)
        {
            // An exception from posted work is printed and swallowed, and the loop goes on, where
            // on Android an uncaught exception on the main thread ends the app's process.
            try
            {
                work();
            }
            catch (System.Exception e)
            {
                Android.Host.Phone.Print("device: uncaught exception " + e);
            }
        }

        sealed class UiContext : SynchronizationContext
        {
            readonly Looper looper;
            public UiContext(Looper looper) { this.looper = looper; }
            public override void Post(SendOrPostCallback d, object state) => looper.Post(() => d(state));
            public override void Send(SendOrPostCallback d, object state)
            {
                if (looper.IsCurrentThread)
                {
                    d(state);
                    return;
                }
                using var done = new ManualResetEventSlim();
                looper.Post(() => { try { d(state); } finally { done.Set(); } });
                done.Wait();
            }
            public override SynchronizationContext CreateCopy() => this;
        }
    }

    public class Handler : Java.Lang.Object
    {
        readonly Looper looper;

        public Handler(Looper looper) { this.looper = looper; }

        public bool Post(Action action)
        {
            looper.Post(action);
            return true;
        }

        public bool PostDelayed(Action action, long delayMillis)
        {
            looper.Post(action, delayMillis);
            return true;
        }
    }

    public class Bundle : Java.Lang.Object
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        public void PutString(string key, string value) => Values[key] = value;
    }

    public enum BuildVersionCodes { JellyBeanMr2 = 18, Lollipop = 21, M = 23, P = 28, Q = 29 }

    public static class Build
    {
        public static string Tags => "release-keys";

        public static class VERSION
        {
            /// <summary>
            /// Fixed at API level 29 (Q), so the app's version checks always take that branch.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Q;
        }
    }

    public static class Environment
    {
        public const string DirectoryPictures = "Pictures";
    }
}

namespace Android.Net
{
    // A URI kept as written; its parts are read from the text the way android.net.Uri reads them.
    public class Uri : Java.Lang.Object, Android.OS.IParcelable
    {
        readonly string text;

        Uri(string text) { this.text = text; }

        /// <summary>
        /// A null string is kept here and only fails later, when a property reads the text, where
        /// Android's Uri.parse throws NullPointerException at once.
        /// </summary>
        public static Uri Parse(string uriString) => new Uri(uriString);
        public static Uri FromFile(Java.IO.File file) => new Uri("file://" + file.AbsolutePath);

        public string Scheme
        {
            get
            {
                int colon = text.IndexOf(':');
                return colon > 0 && text.IndexOfAny(new[] { '/', '?', '#' }, 0, colon) < 0 ? text.Substring(0, colon) : null;
            }
        }

        string Head => text.Split('#')[0];
        public string EncodedQuery => Head.IndexOf('?') is int q && q >= 0 ? Head.Substring(q + 1) : null;
        public string Query => EncodedQuery == null ? null : System.Uri.UnescapeDataString(EncodedQuery);
        public string Fragment => text.IndexOf('#') is int f && f >= 0 ? text.Substring(f + 1) : null;

        public string Host
        {
            get
            {
                int start = text.IndexOf("//", StringComparison.Ordinal);
                if (Scheme == null || start != Scheme.Length + 1)
                {
                    return null;
                }
                string authority = text.Substring(start + 2).Split('/', '?', '#')[0];
                authority = authority.Substring(authority.LastIndexOf('@') + 1);
                int port = authority.LastIndexOf(':');
                return port >= 0 && !authority.EndsWith("]", StringComparison.Ordinal) ? authority.Substring(0, port) : authority;
            }
        }

        public string GetQueryParameter(string key)
        {
            foreach (string pair in (EncodedQuery ?? "").Split('&'))
            {
                string[] kv = pair.Split(new[] { '=' }, 2);
                if (System.Uri.UnescapeDataString(kv[0]) == key)
                {
                    return kv.Length > 1 ? System.Uri.UnescapeDataString(kv[1]) : "";
                }
            }
            return null;
        }

        public Builder BuildUpon() => new Builder(Head.Split('?')[0], EncodedQuery, Fragment);
        public override string ToString() => text;

        public sealed class Builder : Java.Lang.Object
        {
            readonly string head;
            readonly string fragment;
            string query;

            internal Builder(string head, string query, string fragment)
            {
                this.head = head;
                this.query = query;
                this.fragment = fragment;
            }

            public Builder ClearQuery()
            {
                query = null;
                return this;
            }

            public Builder EncodedQuery(string encodedQuery)
            {
                query = encodedQuery;
                return this;
            }

            public Uri Build() => new Uri(head + (string.IsNullOrEmpty(query) ? "" : "?" + query) + (fragment == null ? "" : "#" + fragment));
        }
    }
}

namespace Android.Util
{
    public enum DisplayMetricsDensity { Xxhigh = 480 }

    // A 1080 x 1920 phone at 420 dpi.
    public class DisplayMetrics : Java.Lang.Object
    {
        public const int DensityDefault = 160;

        public float Density = 2.625f;
        public DisplayMetricsDensity DensityDpi = (DisplayMetricsDensity)420;
        public int WidthPixels = 1080;
        public float Xdpi = 420f;
    }
}

namespace Android.Provider
{
    public static class MediaStore
    {
        public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE";
        public const string ExtraOutput = "output";
    }
}

namespace Android.Animation
{
    // Ends at once: on the UI thread the listeners see the last value.
    public class ValueAnimator : Java.Lang.Object
    {
        readonly List<IAnimatorUpdateListener> listeners = new List<IAnimatorUpdateListener>();
        readonly int[] values;

        ValueAnimator(int[] values) { this.values = values; }

        public static ValueAnimator OfArgb(params int[] values) => new ValueAnimator(values);

        public Java.Lang.Object AnimatedValue { get; private set; }

        public void AddUpdateListener(IAnimatorUpdateListener listener) => listeners.Add(listener);

        /// <summary>
        /// The duration is ignored; the animator returns itself unchanged.
        /// </summary>
        public ValueAnimator SetDuration(long duration) => this;

        public void Start() => Android.OS.Looper.MainLooper.Post(() =>
        {
            AnimatedValue = new Java.Lang.Object(values[values.Length - 1]);
            listeners.ForEach(l => l.OnAnimationUpdate(this));
        });

        public interface IAnimatorUpdateListener : Android.Runtime.IJavaObject
        {
            void OnAnimationUpdate(ValueAnimator animation);
        }
    }
}
