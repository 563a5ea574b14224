// Stand-in for Akavache: the app's two caches, kept as files under the device's data folder
// (LANDEDOR_DATA_DIR, else <temp>/landedor-device), one subfolder per cache.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reactive;
using Akavache.Sqlite3;

namespace Akavache
{
    public interface IBlobCache
    {
        IObservable<Unit> InsertObject<T>(string key, T value, DateTimeOffset? absoluteExpiration = null);
        IObservable<T> GetObject<T>(string key);
        IObservable<IEnumerable<T>> GetAllObjects<T>();
        IObservable<Unit> InvalidateObject<T>(string key);
        IObservable<Unit> Invalidate(string key);
        IObservable<Unit> InvalidateAll();
        IObservable<Unit> Vacuum();
        IObservable<Unit> Flush();
    }

    public interface ISecureBlobCache : IBlobCache
    {
    }

    public interface IFilesystemProvider
    {
        string GetDefaultLocalMachineCacheDirectory();
        string GetDefaultSecretCacheDirectory();
    }

    public static class BlobCache
    {
        private static IBlobCache localMachine;
        private static ISecureBlobCache secure;

        /// <summary>
        /// ApplicationName is stored but never read here, and both caches always live under
        /// DataFolder; in Akavache, the default cache folders are derived from the application
        /// name.
        /// </summary>
        public static string ApplicationName { get; set; }

        public static IBlobCache LocalMachine
        {
            get => localMachine ?? (localMachine = new SQLitePersistentBlobCache(Path.Combine(DataFolder, "LocalMachine")));
            set => localMachine = value;
        }

        public static ISecureBlobCache Secure
        {
            get => secure ?? (secure = new SQLiteEncryptedBlobCache(Path.Combine(DataFolder, "Secure")));
            set => secure = value;
        }

        private static string DataFolder
        {
            get
            {
                var folder = Environment.GetEnvironmentVariable("LANDEDOR_DATA_DIR");
                return string.IsNullOrEmpty(folder) ? Path.Combine(Path.GetTempPath(), "landedor-device") : folder;
            }
        }
    }
}
