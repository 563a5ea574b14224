// Stand-in for Akavache's object and image helpers over IBlobCache.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Splat;

namespace Akavache
{
    public static class JsonSerializationMixin
    {
        public static IObservable<Unit> InsertObjects<T>(this IBlobCache cache, IDictionary<string, T> keyValuePairs, DateTimeOffset? absoluteExpiration = null) =>
            keyValuePairs.Select(pair => cache.InsertObject(pair.Key, pair.Value, absoluteExpiration)).ToList().Concat().LastOrDefaultAsync();

        public static IObservable<Unit> InvalidateObjects<T>(this IBlobCache cache, IEnumerable<string> keys) =>
            keys.Select(key => cache.InvalidateObject<T>(key)).ToList().Concat().LastOrDefaultAsync();

        // Runs fetchFunc when the key is absent or expired, and stores its result.
        public static IObservable<T> GetOrFetchObject<T>(this IBlobCache cache, string key, Func<Task<T>> fetchFunc, DateTimeOffset? absoluteExpiration = null) =>
            cache.GetObject<T>(key).Catch<T, KeyNotFoundException>(_ => Fetch(cache, key, fetchFunc, absoluteExpiration));

        public static IObservable<T> GetOrCreateObject<T>(this IBlobCache cache, string key, Func<T> fetchFunc, DateTimeOffset? absoluteExpiration = null) =>
            cache.GetOrFetchObject(key, () => Task.FromResult(fetchFunc()), absoluteExpiration);

        // The cached value first (if any), then the fetched one, which is stored.
        public static IObservable<T> GetAndFetchLatest<T>(this IBlobCache cache, string key, Func<Task<T>> fetchFunc, DateTimeOffset? absoluteExpiration = null) =>
            cache.GetObject<T>(key).Catch<T, KeyNotFoundException>(_ => Observable.Empty<T>()).Concat(Fetch(cache, key, fetchFunc, absoluteExpiration));

        private static IObservable<T> Fetch<T>(IBlobCache cache, string key, Func<Task<T>> fetchFunc, DateTimeOffset? absoluteExpiration) =>
            Observable.FromAsync(fetchFunc).SelectMany(value => cache.InsertObject(key, value, absoluteExpiration).Select(_ => value));
    }

    public static class BitmapImageMixin
    {
        private static readonly HttpClient Http = new HttpClient();

        // Downloads the image once and keeps its bytes in the cache under its URL.
        public static IObservable<IBitmap> LoadImageFromUrl(this IBlobCache cache, string url, DateTimeOffset? absoluteExpiration = null) =>
            cache.GetOrFetchObject(url, () => Http.GetByteArrayAsync(url), absoluteExpiration).Select(bytes => (IBitmap)new Bitmap(bytes));

        /// <summary>
        /// This Bitmap only keeps the downloaded bytes and never decodes them, so any response,
        /// even an empty or non-image one, yields a bitmap here; Akavache instead rejects a null or
        /// very short buffer and decodes the rest with Splat's BitmapLoader.
        /// </summary>
        private class Bitmap : IBitmap
        {
            private readonly byte[] bytes;

            public Bitmap(byte[] bytes)
            {
                this.bytes = bytes;
            }
        }
    }
}
