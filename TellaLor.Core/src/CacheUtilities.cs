/*
 * Wraps Akavache's two global blob caches, a plain local one and an encrypted secure one, behind
 * static helpers that pick a cache by a secure flag, log failures through a lazily resolved logger
 * and mostly return a default or null instead of throwing. One of the InitializeCaches overloads
 * must run first, because every other method reads BlobCache.LocalMachine or BlobCache.Secure.
 * Challenge storage is built on the generic helpers: PutChallenge writes a CacheableChallenge into
 * the secure cache and records its ID in a list kept both in AppSettings and under
 * Constants.StoredChallengeIDsKey. GetChallenges walks that list through GetChallenge, and the
 * in-memory list is read first, with the cache consulted only when it is null.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Akavache;
using Akavache.Sqlite3;
using Autofac;
using Landedor.ApiClient;
using Landedor.ApiClient.Model;
using static Landedor.ApiClient.Analytics.LogEnums;
using Newtonsoft.Json.Linq;
using Splat;

namespace TellaLor.Core
{
    public static class CacheUtilities
    {
        /// <summary>
        /// Backing field for Logger; stays null until the first log call.
        /// </summary>
        private static ILoggerManager _logger;
        /// <summary>
        /// Resolved from the Autofac container on first use, so AppSettings.Instance.IoCContainer
        /// must be set before any method here reaches a catch block and logs.
        /// </summary>
        private static ILoggerManager Logger => _logger ?? (_logger = AppSettings.Instance.IoCContainer.Resolve<ILoggerManager>());

        /// <summary>
        /// Set only by the folder-based InitializeCaches overload; the other overload leaves both
        /// path properties untouched.
        /// </summary>
        public static string BlobCacheFilePath { get; set; }
        public static string SecureBlobCacheFilePath { get; set; }

        /// <summary>
        /// Builds both SQLite-backed caches under one folder and installs them as the global
        /// BlobCache instances that every helper below reads.
        /// </summary>
        public static void InitializeCaches(string folderPath)
        {
            BlobCacheFilePath = Path.Combine(folderPath, "BlobCache.db");
            SecureBlobCacheFilePath = Path.Combine(folderPath, "sBlobCache.db");

            // The application name is assigned before either cache is constructed.
            BlobCache.ApplicationName = "TellaLor";
            IBlobCache localMachineCache =
                new SQLitePersistentBlobCache(BlobCacheFilePath);
            ISecureBlobCache secureCache =
                new SQLiteEncryptedBlobCache(SecureBlobCacheFilePath);

            BlobCache.LocalMachine = localMachineCache;
            BlobCache.Secure = secureCache;
        }

        /// <summary>
        /// Logs the state of the existing database files, deletes them, then opens a fresh local
        /// cache and stamps both caches with an open time.
        /// </summary>
        public static void InitializeCaches(IDeviceInfo deviceInfo, IFilesystemProvider fs, IFileUtility fileUtility)
        {
            BlobCache.ApplicationName = deviceInfo.AppBundleName;

            var bcFilePath = Path.Combine(fs.GetDefaultLocalMachineCacheDirectory(), "blobs.db");

            BlobCache.ApplicationName = "TellaLor";

            var sbcFilePath = Path.Combine(fs.GetDefaultSecretCacheDirectory(), "secret.db");

            fileUtility.LogFileProperties(bcFilePath);
            fileUtility.LogFileProperties(sbcFilePath);

            // Deletion happens before the new local cache is created, so the cache starts from an
            // empty database file.
            fileUtility.RemoveDatabaseIfExists(bcFilePath);
            fileUtility.RemoveDatabaseIfExists(sbcFilePath);

            // This is the application name in force when the local cache below is constructed,
            // since it is the last assignment before that point.
            BlobCache.ApplicationName = Constants.CacheName;

            bcFilePath = Path.Combine(fs.GetDefaultLocalMachineCacheDirectory(), "blobs.db");
            BlobCache.LocalMachine = new SQLitePersistentBlobCache(bcFilePath);

            sbcFilePath = Path.Combine(fs.GetDefaultSecretCacheDirectory(), "secret.db");

            // Fire-and-forget writes with a one-month lifespan; initialization returns before they
            // complete, and any failure is only logged.
            AddObjectToCache("LocalMachineCacheDatabaseOpened", DateTime.Now,
                Constants.CacheLifespanOneMonthInMinutes);
            AddObjectToCache("SecureCacheDatabaseOpened", DateTime.Now,
                Constants.CacheLifespanOneMonthInMinutes, true);

            // Logged a second time so the file properties after recreation can be compared with
            // those logged before deletion.
            fileUtility.LogFileProperties(bcFilePath);
            fileUtility.LogFileProperties(sbcFilePath);
        }

        /// <summary>
        /// Returns true once the invalidation completes and false if it throws, after logging the
        /// exception.
        /// </summary>
        public static async Task<bool> RemoveObjectFromCache<T>(string key, bool secure=false)
        {
            try
            {
                IBlobCache cache;
                if (!secure)
                    cache = BlobCache.LocalMachine;
                else
                    cache = BlobCache.Secure;

                await cache.InvalidateObject<T>(key);
                return true;
            }
            catch (Exception ex)
            {
                Logger.TrackEvent(Category.Debug.ToString(), $"Error removing object from cache: {ex}");
                return false;
            }
        }

        /// <summary>
        /// Errors are logged and swallowed, so callers cannot tell whether the keys were removed.
        /// </summary>
        public static async Task RemoveObjectsFromCache<T>(IEnumerable<string> keys, bool secure = false)
        {
            try
            {
                IBlobCache cache;
                if (!secure)
                    cache = BlobCache.LocalMachine;
                else
                    cache = BlobCache.Secure;

                await cache.InvalidateObjects<T>(keys);
            }
            catch (Exception ex)
            {
                Logger.TrackEvent(Category.Debug.ToString(), $"Error removing objects from cache: {ex}");
            }
        }

        /// <summary>
        /// Removes from the secure cache every challenge ID that was cached but is absent from the
        /// current list. Example: cached ["1","2","3"] and current ["2"] remove "1" and "3".
        /// </summary>
        public static async Task RemoveDeletedChallengesFromCache(List<String> cachedChallengeIDs, List<String> currentChallengeIDs)
        {
            // A null or empty cached list means there is nothing to remove, so no cache call is
            // made.
            if (cachedChallengeIDs != null && cachedChallengeIDs.Count > 0)
            {
                // A null current list is treated as empty, so every cached ID is removed.
                if (currentChallengeIDs == null) {
                    currentChallengeIDs = new List<String>();
                }
                // Enumerable.Except also yields distinct values, so a duplicated cached ID is
                // removed and counted once.
                var goneChallengeIDs = cachedChallengeIDs.Except(currentChallengeIDs).ToList();
                if (goneChallengeIDs != null && goneChallengeIDs.Count > 0)
                {
                    await RemoveObjectsFromCache<CacheableChallenge>(goneChallengeIDs, true);
                    Logger.TrackEvent(Category.Debug.ToString(), $"{goneChallengeIDs.Count} challenges removed from cache: {String.Join(", ", goneChallengeIDs)}");
                }
            }
        }

        /// <summary>
        /// Keeps the cached copy only when it has full data and its LastTrackedDate is the same as
        /// or later than the fetched one; otherwise the fetched challenge is stored and returned.
        /// Example: cached full data tracked at 10:00 and fetched tracked at 09:00 returns the
        /// cached copy.
        /// </summary>
        public static async Task<UserChallenge> UpdateOrAddChallenge(UserChallenge fetchedChallenge)
        {
            var cachedChallenge = await CacheUtilities.GetChallenge(fetchedChallenge.Id.ToString());
            if (cachedChallenge != null && cachedChallenge.HasFullData)
            {
                if (cachedChallenge.LastTrackedDate.CompareTo(fetchedChallenge.LastTrackedDate) >= 0)
                {
                    return cachedChallenge;
                }
            }
            // PutChallenge is called with its default hasFullData of false, so the stored entry is
            // flagged as not having full data.
            await CacheUtilities.PutChallenge(fetchedChallenge);
            return fetchedChallenge;
        }

        /// <summary>
        /// A missing key returns the type's default without logging; any other exception is logged
        /// and also yields the default, so callers cannot tell a miss from a failure.
        /// </summary>
        public static async Task<T> GetObjectFromCacheAsync<T>(string key, bool secure=false)
        {
            try
            {
                IBlobCache cache;
                if (!secure)
                    cache = BlobCache.LocalMachine;
                else
                    cache = BlobCache.Secure;
                return await cache.GetObject<T>(key);
            }
            catch (KeyNotFoundException)
            {
            }
            catch (Exception ex)
            {
                Logger.TrackEvent(Category.Debug.ToString(), $"exception in CacheUtilities.GetObjectFromCache(\"{key}\"): {ex}");
            }
            return default(T);  //default value for a type is null for reference types, or zeros for value types
        }

        /// <summary>
        /// The expiry is computed at call time, so a lifespan of 60 gives an entry that expires one
        /// hour after this call.
        /// </summary>
        public static async Task AddObjectToCacheAsync<T>(string key, T objData, int lifespanMinutes, bool secure = false)
        {
            try
            {
                IBlobCache cache;
                if (!secure)
                    cache = BlobCache.LocalMachine;
                else
                    cache = BlobCache.Secure;

                await cache.InsertObject(key, objData, DateTimeOffset.Now.AddMinutes(lifespanMinutes));
            }
            catch (Exception ex)
            {
                Logger.TrackEvent(Category.Debug.ToString(), $"Error adding to cache: {ex}");
            }
        }

        /// <summary>
        /// Runs the insert on the thread pool and returns at once; the task is not awaited, so the
        /// entry may not exist yet when this method returns.
        /// </summary>
        public static void AddObjectToCache<T>(string key, T objData, int lifespanMinutes, bool secure = false)
        {
            Task.Run(async () => await AddObjectToCacheAsync(key, objData, lifespanMinutes, secure));
        }

        /// <summary>
        /// No expiration is passed to InsertObject, unlike the lifespan overload.
        /// </summary>
        public static async Task AddObjectToCacheAsync<T>(string key, T objData, bool secure = false)
        {
            try
            {
                IBlobCache cache;
                if (!secure)
                    cache = BlobCache.LocalMachine;
                else
                    cache = BlobCache.Secure;

                await cache.InsertObject(key, objData);
            }
            catch (Exception ex)
            {
                Logger.TrackEvent(Category.Debug.ToString(), $"Error adding object to cache: {ex}");
            }
        }

        /// <summary>
        /// Declared async void, so callers cannot await the insert; all entries share one expiry
        /// computed from the lifespan in minutes.
        /// </summary>
        public static async void AddObjectsToCache<T>(Dictionary<string, T> dictionary, int lifespan, bool secure = false)
        {
            try
            {
                IBlobCache cache;
                if (!secure)
                    cache = BlobCache.LocalMachine;
                else
                    cache = BlobCache.Secure;
                await cache.InsertObjects(dictionary, DateTimeOffset.Now.AddMinutes(lifespan));
            }
            catch (Exception ex)
            {
                Logger.TrackEvent(Category.Debug.ToString(), $"Error adding objects to cache: {ex}");
            }
        }

        /// <summary>
        /// Any exception, including from the cast of the returned collection to List&lt;T&gt;, is
        /// logged and results in null rather than an empty list.
        /// </summary>
        public static async Task<List<T>> GetObjectsFromCache<T>(bool secure = false)
        {
            try
            {
                IBlobCache cache;
                if (!secure)
                    cache = BlobCache.LocalMachine;
                else
                    cache = BlobCache.Secure;
                var objectCollection = await cache.GetAllObjects<T>();
                return (List<T>) objectCollection;
            }
            catch (Exception ex)
            {
                Logger.TrackEvent(Category.Debug.ToString(), $"Error getting objects from cache: {ex}");
            }
            return null;
        }

        /// <summary>
        /// Removes the key first and then inserts with a new expiry; the removal helper catches its
        /// own errors, so a failed removal does not stop the insert.
        /// </summary>
        public static async Task UpdateObjectInCache<T>(string key, T objData, int lifespanMinutes, bool secure = false)
        {
            try
            {
                IBlobCache cache;
                if (!secure)
                    cache = BlobCache.LocalMachine;
                else
                    cache = BlobCache.Secure;

                await RemoveObjectsFromCache<T>(new List<string>() { key }, secure);
                await cache.InsertObject(key, objData, DateTimeOffset.Now.AddMinutes(lifespanMinutes));
            }
            catch (Exception ex)
            {
                Logger.TrackEvent(Category.Debug.ToString(), $"Error update object in cache: {ex}");
            }
        }

        /// <summary>
        /// GetOrFetchObject returns the cached value when present, otherwise calls fetchFunction
        /// and stores its result with the given expiry. An exception from fetchFunction is logged
        /// here and the type's default is returned.
        /// </summary>
        public static async Task<T> GetOrFetchObjectFromCache<T>(string key, Func<Task<T>> fetchFunction, int lifespan, bool secure=false)
        {
            try
            {
                IBlobCache cache;
                if (!secure)
                    cache = BlobCache.LocalMachine;
                else
                    cache = BlobCache.Secure;
                return await cache.GetOrFetchObject(key, fetchFunction, DateTimeOffset.Now.AddMinutes(lifespan));
            }
            catch (KeyNotFoundException)
            {
            }
            catch (Exception ex)
            {
                Logger.TrackEvent(Category.Debug.ToString(), $"exception in CacheUtilities.GetOrFetchObjectFromCache(\"{key}\"): {ex}");
            }
            return default(T);  //default value for a type is null for reference types, or zeros for value types
        }


        /// <summary>
        /// Returns an observable from GetAndFetchLatest; the try block only covers building it, so
        /// errors raised after subscription reach the subscriber instead of these catch blocks.
        /// </summary>
        public static IObservable<T> GetAndUpdateObjectFromCache<T>(string key, Func<Task<T>> fetchFunction, int lifespan, bool secure = false)
        {
            try
            {
                IBlobCache cache;
                if (!secure)
                    cache = BlobCache.LocalMachine;
                else
                    cache = BlobCache.Secure;
                return cache.GetAndFetchLatest(key, fetchFunction, absoluteExpiration: DateTimeOffset.Now.AddMinutes(lifespan));
            }
            catch (KeyNotFoundException)
            {
            }
            catch (Exception ex)
            {
                Logger.TrackEvent(Category.Debug.ToString(), $"exception in CacheUtilities.GetObjectFromCache(\"{key}\"): {ex}");
            }
            return null;
        }

        /// <summary>
        /// LoadImageFromUrl downloads the image or serves the cached bytes; any failure is logged
        /// with the URL and gives null.
        /// </summary>
        public static async Task<IBitmap> GetImage(string url, int lifespan, bool secure=false)
        {
            try
            {
                IBlobCache cache;
                if (!secure)
                    cache = BlobCache.LocalMachine;
                else
                    cache = BlobCache.Secure;
                return await cache.LoadImageFromUrl(url, absoluteExpiration: DateTimeOffset.Now.AddMinutes(lifespan));
            }
            catch (Exception ex)
            {
                Logger.TrackEvent(Category.Debug.ToString(), $"failed to load image {url}. {ex}");
                return null;
            }
        }

        /// <summary>
        /// Shape stored in the secure cache for each challenge: the raw JSON plus values that
        /// GetChallenge restores on top of the rebuilt object.
        /// </summary>
        private class CacheableChallenge
        {
            public JObject ChallengeJson { get; set; }
            public bool HasFullData { get; set; }
            /// <summary>
            /// Holds the LearningTalkContents enum as an int; PutChallenge casts it to int and
            /// GetChallenge casts it back.
            /// </summary>
            public int LearningTalkContents { get; set; }
            public String LearningThumbnailUrl { get; set; }

            public CacheableChallenge (JObject challengeJson, bool hasFullData)
            {
                this.ChallengeJson = challengeJson;
                this.HasFullData = hasFullData;
            }
        }

        /// <summary>
        /// Returns null when the ID is not cached or the stored entry has no JSON.
        /// </summary>
        public static async Task<UserChallenge> GetChallenge(string id)
        {
            UserChallenge result = null;

            var cachedChallenge = await GetObjectFromCacheAsync<CacheableChallenge>(id, true);
            if (cachedChallenge != null && cachedChallenge.ChallengeJson != null)
            {
                result = UserChallenge.FromJson(cachedChallenge.ChallengeJson, true);
                // A challenge without a ChallengeReward is always reported as lacking full data,
                // whatever flag was stored.
                result.HasFullData = cachedChallenge.HasFullData;
                if (result.ChallengeReward == null)
                {
                    result.HasFullData = false;
                }

                // The learning values come from the stored wrapper rather than the JSON and
                // overwrite what UserChallenge.FromJson produced.
                if (result.IsLearningChallenge && result.LearningDetails != null)
                {
                    result.LearningDetails.ThumbnailUrl = cachedChallenge.LearningThumbnailUrl;
                    result.LearningDetails.TalkContents = (LearningTalkContents)cachedChallenge.LearningTalkContents;
                }
            }
            return result;
        }

        /// <summary>
        /// A null challenge or one without JSON is silently ignored, and neither the cache nor the
        /// ID list changes.
        /// </summary>
        public static async Task PutChallenge(UserChallenge challengeToCache, bool hasFullData = false)
        {
            if (challengeToCache == null || challengeToCache.Json == null)
            {
                return;
            }
            var challengeToStore = new CacheableChallenge(challengeToCache.Json, hasFullData);

            //Learning challenges need to store thumbnail url and talkcontents
            if (challengeToCache.IsLearningChallenge && challengeToCache.LearningDetails != null)
            {
                challengeToStore.LearningTalkContents = (int)challengeToCache.LearningDetails.TalkContents;
                challengeToStore.LearningThumbnailUrl = challengeToCache.LearningDetails.ThumbnailUrl;
            }
            // Same rule as GetChallenge: no reward means the entry is stored as not having full
            // data, even if hasFullData was true.
            if (challengeToCache.ChallengeReward == null)
            {
                challengeToStore.HasFullData = false;
            }
            await AddObjectToCacheAsync(challengeToCache.Id.ToString(), challengeToStore, Constants.ChallengeCacheLifespanInMinutes, true);
            // The ID list is amended only after the challenge itself has been written.
            await AmendStoredChallengeIDsList(challengeToCache.Id.ToString(), DataManager.AddOrRemove.Add);
        }

        /// <summary>
        /// Loads each ID in the stored list in sequence; IDs whose entries are missing are logged
        /// and skipped, so the result can be shorter than the list. Returns an empty list, never
        /// null.
        /// </summary>
        public static async Task<List<UserChallenge>> GetChallenges()
        {
            Stopwatch timer = new Stopwatch();
            timer.Start();

            List<UserChallenge> allChallenges = new List<UserChallenge>();

            List<String> storedIDs = await GetCurrentlyStoredChallengeIDs();
            if (storedIDs != null)
            {
                foreach (String storedID in storedIDs)
                {
                    UserChallenge challenge = await GetChallenge(storedID);
                    if (challenge != null)
                    {
                        allChallenges.Add(challenge);
                    }
                    else
                    {
                        Logger.TrackEvent(Category.Debug.ToString(), "CacheUtilities.GetChallenges, expected challenge#"+storedID+" in the cache but it wasn't there");
                    }
                }
            }
            timer.Stop();
            Logger.TrackEvent(Category.Debug.ToString(), $"CacheUtilities.GetChallenges took {timer.ElapsedMilliseconds}ms for {allChallenges.Count} challenges");
            return allChallenges;
        }

        /// <summary>
        /// The list comes from GetCurrentlyStoredChallengeIDs, which can hand back the same
        /// instance held in AppSettings, so Add or Remove changes the in-memory copy before
        /// the write happens.
        /// </summary>
        public static async Task AmendStoredChallengeIDsList(String id, DataManager.AddOrRemove addID)
        {
            List<String> storedChallengeIDs = await GetCurrentlyStoredChallengeIDs();

            // Adding is idempotent: an ID already present leaves the list unchanged, though it is
            // still written back.
            if (addID.Equals(DataManager.AddOrRemove.Add))
            {
                if (storedChallengeIDs == null)
                {
                    storedChallengeIDs = new List<String>();
                }
                if (!storedChallengeIDs.Contains(id))
                {
                    storedChallengeIDs.Add(id);
                }
            }
            else
            {
                // Removing from a null list does nothing, and the null is then written to the
                // cache and to AppSettings.
                if (storedChallengeIDs != null)
                {
                    storedChallengeIDs.Remove(id);
                }
            }
            await AddObjectToCacheAsync(Constants.StoredChallengeIDsKey, storedChallengeIDs, true);
            AppSettings.Instance.CurrentlyStoredChallengeIDs = storedChallengeIDs;
        }

        /// <summary>
        /// Memory is updated before the cache write, so readers see the new list even if the write
        /// fails and is only logged.
        /// </summary>
        public static async Task SetCurrentlyStoredChallengeIDs(List<String> idsToStore)
        {
            AppSettings.Instance.CurrentlyStoredChallengeIDs = idsToStore;
            await AddObjectToCacheAsync(Constants.StoredChallengeIDsKey, idsToStore, true);
        }

        /// <summary>
        /// The AppSettings copy takes priority; the secure cache is read only when it is null.
        /// </summary>
        public static async Task<List<String>> GetCurrentlyStoredChallengeIDs()
        {
            List<String> ids = AppSettings.Instance.CurrentlyStoredChallengeIDs;
            if (ids == null)
            {
                ids = await GetObjectFromCacheAsync<List<String>>(Constants.StoredChallengeIDsKey, true);
                // A cache miss stores null back into AppSettings, so the next call reads the cache
                // again.
                AppSettings.Instance.CurrentlyStoredChallengeIDs = ids;
            }
            return ids;
        }

        /// <summary>
        /// Returns false when the invalidation throws, and in that case the ID stays in the stored
        /// list.
        /// </summary>
        public static async Task<bool> RemoveChallengeFromCache(string challengeId)
        {
            var removed = await CacheUtilities.RemoveObjectFromCache<JObject>(challengeId, true);
            if (removed)
            {
                await CacheUtilities.AmendStoredChallengeIDsList(challengeId, DataManager.AddOrRemove.Remove);
            }
            return removed;
        }

        /// <summary>
        /// Empties and then vacuums the local cache, then does the same for the secure cache.
        /// </summary>
        public static void ClearCache()
        {
            BlobCache.LocalMachine.InvalidateAll();
            BlobCache.LocalMachine.Vacuum();
            BlobCache.Secure.InvalidateAll();
            BlobCache.Secure.Vacuum();
        }
    }
}
