// Stand-in for Akavache.Sqlite3's caches: the given database path is a folder holding one file per
// key (a header line with type and expiry, then the value as JSON through Newtonsoft.Json).
// Every call does its work at once; its result or error comes through the returned observable.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using Newtonsoft.Json;

namespace Akavache.Sqlite3
{
    public class SQLitePersistentBlobCache : IBlobCache
    {
        private static readonly object Gate = new object();
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.None };
        private readonly string folder;

        public SQLitePersistentBlobCache(string databaseFile)
        {
            folder = databaseFile;
        }

        public IObservable<Unit> InsertObject<T>(string key, T value, DateTimeOffset? absoluteExpiration = null) => Run(() =>
        {
            Directory.CreateDirectory(folder);
            var header = JsonConvert.SerializeObject(new Header { Type = typeof(T).FullName, Expires = absoluteExpiration });
            File.WriteAllText(FileOf(key), header + "\n" + JsonConvert.SerializeObject(value, Settings));
        });

        public IObservable<T> GetObject<T>(string key) => Run(() =>
        {
            var json = Load(FileOf(key), null);
            if (json == null)
                throw new KeyNotFoundException($"The given key '{key}' was not present in the cache.");
            return JsonConvert.DeserializeObject<T>(json, Settings);
        });

        public IObservable<IEnumerable<T>> GetAllObjects<T>() => Run(() =>
            (IEnumerable<T>)Files().Select(file => Load(file, typeof(T).FullName)).Where(json => json != null)
                .Select(json => JsonConvert.DeserializeObject<T>(json, Settings)).ToList());

        public IObservable<Unit> InvalidateObject<T>(string key) => Invalidate(key);

        public IObservable<Unit> Invalidate(string key) => Run(() => File.Delete(FileOf(key)));

        public IObservable<Unit> InvalidateAll() => Run(() =>
        {
            foreach (var file in Files())
                File.Delete(file);
        });

        public IObservable<Unit> Vacuum() => Run(() =>
        {
            foreach (var file in Files().Where(file => Load(file, null) == null))
                File.Delete(file);
        });

        // Every write reaches its file at once, so there is nothing left to write.
        public IObservable<Unit> Flush() => Run(() => { });

        // The value's JSON; null when the key is absent, expired or (with a type given) of another type.
        private static string Load(string file, string type)
        {
            if (!File.Exists(file))
                return null;
            var text = File.ReadAllText(file);
            var cut = text.IndexOf('\n');
            var header = JsonConvert.DeserializeObject<Header>(text.Substring(0, cut));
            if (header.Expires <= DateTimeOffset.Now || (type != null && header.Type != type))
                return null;
            return text.Substring(cut + 1);
        }

        private string[] Files() => Directory.Exists(folder) ? Directory.GetFiles(folder, "*.json") : new string[0];

        private string FileOf(string key) => Path.Combine(folder, Uri.EscapeDataString(key) + ".json");

        private static IObservable<Unit> Run(Action action) => Run(() =>
        {
            action();
            return Unit.Default;
        });

        private static IObservable<T> Run<T>(Func<T> func)
        {
            try
            {
                lock (Gate)
                    return Observable.Return(func());
            }
            catch (Exception ex)
            {
                return Observable.Throw<T>(ex);
            }
        }

        private class Header
        {
            public string Type { get; set; }
            public DateTimeOffset? Expires { get; set; }
        }
    }

    // Kept in the same way as the plain cache: the files sit in the device's own data folder.
    public class SQLiteEncryptedBlobCache : SQLitePersistentBlobCache, ISecureBlobCache
    {
        public SQLiteEncryptedBlobCache(string databaseFile) : base(databaseFile)
        {
        }
    }
}
