// Stand-in for the Android platform: the Java runtime types (Java.*, Javax.*, Android.Runtime) the app uses.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Android.Runtime
{
    public interface IJavaObject : IDisposable
    {
        IntPtr Handle { get; }
    }

    public enum JniHandleOwnership { DoNotTransfer = 0, TransferLocalRef = 1, TransferGlobalRef = 2 }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class PreserveAttribute : Attribute
    {
        public bool AllMembers;
    }

    public struct JValue
    {
        public JValue(IntPtr value) { }
    }

    // There is no Java VM: the key store a JNI call would load is already empty and usable.
    public static class JNIEnv
    {
        public static IntPtr GetMethodID(IntPtr type, string name, string signature) => new IntPtr(1);
        public static IntPtr NewArray(Array value, Type elementType = null) => IntPtr.Zero;
        public static void CallVoidMethod(IntPtr instance, IntPtr method, params JValue[] args) { }
        public static void DeleteLocalRef(IntPtr handle) { }
        public static void CopyArray(IntPtr source, Array destination, Type elementType = null) { }
    }
}

namespace Java.Interop
{
    public static class JavaObjectExtensions
    {
        public static T JavaCast<T>(this Android.Runtime.IJavaObject instance) where T : class, Android.Runtime.IJavaObject => (T)instance;
    }
}

namespace Java.Lang
{
    public class Object : Android.Runtime.IJavaObject
    {
        internal readonly object Value;

        public Object() { }
        public Object(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) { }
        internal Object(object value) { Value = value; }

        /// <summary>
        /// Always zero here, whereas an object bound to a live Java instance in Xamarin.Android has
        /// a non-zero JNI handle.
        /// </summary>
        public IntPtr Handle => IntPtr.Zero;
        public Class Class => new Class();
        public void Dispose() { }
        public override string ToString() => Value is string s ? s : Value?.ToString() ?? base.ToString();

        public static implicit operator Object(string value) => value == null ? null : new String(value);
        public static implicit operator Object(Object[] value) => value == null ? null : new Object(value);
        public static explicit operator int(Object value) => Convert.ToInt32(value.Value);
    }

    public interface ICharSequence : Android.Runtime.IJavaObject { }

    public sealed class String : Object, ICharSequence
    {
        public String(string value) : base(value) { }
    }

    public sealed class Class : Object { }

    public class Throwable : System.Exception
    {
        public Throwable(string message = null) : base(message) { }
    }

    public class Exception : Throwable
    {
        public Exception(string message = null) : base(message) { }
    }

    public class RuntimeException : Exception
    {
        public RuntimeException(string message = null) : base(message) { }
    }

    public class IllegalArgumentException : RuntimeException { }

    public sealed class Process : Object
    {
        public Stream InputStream => Stream.Null;
        public void Destroy() { }
    }

    public sealed class Runtime : Object
    {
        public static Runtime GetRuntime() => new Runtime();

        // The device runs no programs of its own.
        public Process Exec(string[] command) => throw new Java.IO.IOException("Cannot run program \"" + command[0] + "\"");
    }
}

namespace Java.IO
{
    public class IOException : Java.Lang.Exception
    {
        public IOException(string message = null) : base(message) { }
    }

    public class FileNotFoundException : IOException
    {
        public FileNotFoundException(string message = null) : base(message) { }
    }

    public class File : Java.Lang.Object
    {
        public File(string path) { AbsolutePath = System.IO.Path.GetFullPath(path); }
        public File(File parent, string child) : this(System.IO.Path.Combine(parent.AbsolutePath, child)) { }

        public string AbsolutePath { get; }
        public bool Exists() => System.IO.File.Exists(AbsolutePath) || Directory.Exists(AbsolutePath);
        public override string ToString() => AbsolutePath;
    }

    public class Reader : Java.Lang.Object
    {
        internal TextReader Text;
    }

    public class InputStreamReader : Reader
    {
        public InputStreamReader(Stream stream) { Text = new StreamReader(stream); }
    }

    public class BufferedReader : Reader
    {
        public BufferedReader(Reader reader) { Text = reader.Text; }
        public string ReadLine() => Text.ReadLine();
    }
}

namespace Java.Net
{
    public class SocketException : Java.IO.IOException { }
    public class ConnectException : SocketException { }
    public class SocketTimeoutException : Java.IO.IOException { }
    public class UnknownHostException : Java.IO.IOException { }
}

namespace Android.Systems
{
    public class ErrnoException : Java.Lang.Exception { }
}

namespace Java.Util
{
    public interface IEnumeration : Android.Runtime.IJavaObject
    {
        bool HasMoreElements { get; }
        Java.Lang.Object NextElement();
    }
}

namespace Javax.Crypto
{
    public interface ISecretKey : Java.Security.IKey { }
}

namespace Java.Security
{
    public interface IKey : Android.Runtime.IJavaObject
    {
        string Algorithm { get; }
        string Format { get; }
        byte[] GetEncoded();
    }

    public class KeyStoreException : Java.Lang.Exception { }
    public class UnrecoverableEntryException : Java.Lang.Exception { }

    // Keeps secret-key entries in memory; Store/Load write and read them as "alias<TAB>base64" lines.
    public class KeyStore : Java.Lang.Object
    {
        readonly Dictionary<string, byte[]> entries = new Dictionary<string, byte[]>();

        public static string DefaultType => "BKS";
        /// <summary>
        /// The type is ignored and every call gives a new empty store, where Java throws
        /// KeyStoreException for a type no provider offers.
        /// </summary>
        public static KeyStore GetInstance(string type) => new KeyStore();

        /// <summary>
        /// The password is never checked, and a null stream throws ArgumentNullException here,
        /// where Java's KeyStore.load(null, ...) starts an empty store.
        /// </summary>
        public void Load(Stream stream, char[] password)
        {
            entries.Clear();
            using var reader = new StreamReader(stream, Encoding.UTF8, false, 1024, true);
            for (string line; (line = reader.ReadLine()) != null;)
            {
                int tab = line.IndexOf('\t');
                if (tab > 0)
                {
                    entries[line.Substring(0, tab)] = Convert.FromBase64String(line.Substring(tab + 1));
                }
            }
        }

        public void Store(Stream stream, char[] password)
        {
            using var writer = new StreamWriter(stream, new UTF8Encoding(false), 1024, true);
            foreach (var entry in entries)
            {
                writer.WriteLine(entry.Key + "\t" + Convert.ToBase64String(entry.Value));
            }
        }

        /// <summary>
        /// Only secret-key entries fit: any other entry kind throws InvalidCastException here, and
        /// the protection parameter is ignored, unlike Java's KeyStore.
        /// </summary>
        public void SetEntry(string alias, IEntry entry, IProtectionParameter protection) => entries[alias] = ((SecretKeyEntry)entry).SecretKey.GetEncoded();
        public void DeleteEntry(string alias) => entries.Remove(alias);
        public IEntry GetEntry(string alias, IProtectionParameter protection) => entries.TryGetValue(alias, out var bytes) ? new SecretKeyEntry(new RawKey(bytes)) : null;
        public Java.Util.IEnumeration Aliases() => new Names(entries.Keys.ToList());

        public interface IEntry : Android.Runtime.IJavaObject { }
        public interface IProtectionParameter : Android.Runtime.IJavaObject { }

        public class PasswordProtection : Java.Lang.Object, IProtectionParameter
        {
            public PasswordProtection(char[] password) { }
        }

        public sealed class SecretKeyEntry : Java.Lang.Object, IEntry
        {
            public SecretKeyEntry(Javax.Crypto.ISecretKey secretKey) { SecretKey = secretKey; }
            public Javax.Crypto.ISecretKey SecretKey { get; }
        }

        sealed class RawKey : Java.Lang.Object, Javax.Crypto.ISecretKey
        {
            readonly byte[] bytes;
            public RawKey(byte[] bytes) { this.bytes = bytes; }
            /// <summary>
            /// The algorithm a key was created with is not kept, so every key read back reports
            /// "RAW".
            /// </summary>
            public string Algorithm => "RAW";
            public string Format => "RAW";
            public byte[] GetEncoded() => bytes;
        }

        sealed class Names : Java.Lang.Object, Java.Util.IEnumeration
        {
            readonly List<string> names;
            int next;
            public Names(List<string> names) { this.names = names; }
            public bool HasMoreElements => next < names.Count;
            public Java.Lang.Object NextElement() => names[next++];
        }
    }
}
