/*
 * Wraps the inherited challenge API calls with a local cache and app-settings bookkeeping. Reads
 * take two steps: PreFetchChallengeData pulls lightweight headers, reconciles the stored ID list
 * and returns per-challenge cache entries. FetchChallengeList then fills in entries whose
 * HasFullData is false, merges learning details and writes the completed entries back to the
 * cache. Mutating overrides call the base request first and touch the cache only when the response
 * is non-null. Sync timestamps in AppSettings are shared by PreFetchChallengeData, JoinChallenge
 * and the two freshness checks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Landedor.ApiClient;
using Landedor.ApiClient.Analytics;
using Landedor.ApiClient.Model;

namespace TellaLor.Core
{
    public class DataManager : CoreApiClient
    {
        public DataManager(ILoggerManager logger, IExceptionHandler exceptionHandler, IApiRequestFactory apiRequestFactory, IUserAuthInfo userAuthInfo)
            : base(logger, exceptionHandler, apiRequestFactory, userAuthInfo)
        { }

        public enum AddOrRemove
        {
            Add,
            Remove
        }
        /// <summary>
        /// Returns true while the current UTC time is at or before the last active-challenge sync
        /// plus the configured time-to-live. For example, a sync at time T with a 300-second TTL
        /// still reads as recent at exactly T+300 s. JoinChallenge resets the stamp to
        /// DateTime.MinValue, which makes this false. Any exception is logged and treated as not
        /// recent.
        /// </summary>
        public bool HasSyncedChallengesLately()
        {
            try
            {
                var userLastSynced = AppSettings.Instance.UserLastSyncedActiveChallengesDateTime;
                var expirationDate = userLastSynced.AddSeconds(Constants.ChallengesTimeToLiveInSeconds);
                return DateTime.Compare(DateTime.UtcNow, expirationDate) <= 0;
            }
            catch (Exception e)
            {
                Logger.Report(e, new Dictionary<string, string> { { "message", "DataManager.HasSyncedChallengesLately - There was a problem getting the user's time zone" } }, LogEnums.Severity.Error);
                return false;
            }
        }

        /// <summary>
        /// Uses the same expiry test as HasSyncedChallengesLately, but against the
        /// joinable-challenge stamp; on error it logs and returns false.
        /// </summary>
        public bool HasFetchedJoinableChallengesLately()
        {
            try
            {
                var userLastSynced = AppSettings.Instance.UserLastSyncedJoinableChallengesDateTime;
                var expirationDate = userLastSynced.AddSeconds(Constants.ChallengesTimeToLiveInSeconds);
                return DateTime.Compare(DateTime.UtcNow, expirationDate) <= 0;
            }
            catch (Exception e)
            {
                Logger.Report(e, new Dictionary<string, string> { { "message", "DataManager.HasFetchedJoinableChallengesLately - There was a problem getting the user's time zone" } }, LogEnums.Severity.Error);
                return false;
            }
        }

        /// <summary>
        /// The previous stored ID list is read before the header request, so the old IDs are still
        /// available for the deleted-challenge comparison after the new list is saved.
        /// </summary>
        public async Task<List<UserChallenge>> PreFetchChallengeData()
        {
            var timer = Stopwatch.StartNew();

            var currentlyStoredChallengeIDs = await CacheUtilities.GetCurrentlyStoredChallengeIDs();
            var allChallengeHeaders = await GetChallengesHeaderAsync();

            List<UserChallenge> resultList = null;

            if (allChallengeHeaders != null)
            {
                // Filtering happens before the IDs are saved, so filtered-out challenges are
                // absent both from the stored ID list and from the active list handed to the
                // removal step.
                allChallengeHeaders = PostFilter(allChallengeHeaders);
                var currentlyActiveChallengeIDs = allChallengeHeaders.Select(c => c.Id.ToString()).ToList();
                await CacheUtilities.SetCurrentlyStoredChallengeIDs(currentlyActiveChallengeIDs);
                await CacheUtilities.RemoveDeletedChallengesFromCache(currentlyStoredChallengeIDs, currentlyActiveChallengeIDs);

                resultList = new List<UserChallenge>();
                // Headers go to UpdateOrAddChallenge one at a time, each awaited, so the result
                // keeps the filtered header order and has one entry per filtered header.
                foreach (var u in allChallengeHeaders)
                {
                    resultList.Add(await CacheUtilities.UpdateOrAddChallenge(u));
                }

                timer.Stop();

                // A warning is reported only when the whole prefetch, including every cache call,
                // takes longer than 20 seconds.
                if (timer.ElapsedMilliseconds > 20000)
                {
                    Logger.Report(new Exception("Total Time to Pre-Fetch data for " + allChallengeHeaders.Count + " Challenges and reconcile the cache took: " + timer.ElapsedMilliseconds + "ms"), null, LogEnums.Severity.Warning);
                }

                // The sync stamp is written only after a successful header fetch. When the headers
                // come back null, the method returns null and the stamp is unchanged, so
                // HasSyncedChallengesLately keeps its previous answer.
                AppSettings.Instance.UserLastSyncedActiveChallengesDateTime = DateTime.UtcNow;

                return resultList;
            }

            return resultList;
        }

        public bool ShouldFetchHeaders()
        {
            return true;
        }

        /// <summary>
        /// A full-list request replaces everything when there is no header list or when more than
        /// two entries are stale. Otherwise each stale entry is requested individually and swapped
        /// in by Id or appended. For example, 5 stale entries take the full-list path, while 2
        /// stale entries cost two single requests.
        /// </summary>
        public async Task<List<UserChallenge>> FetchChallengeList(List<UserChallenge> currentHeaders)
        {
            var timer = Stopwatch.StartNew();

            // resultList starts as the caller's list, so the individual path replaces and appends
            // entries in that same list instance.
            var resultList = currentHeaders;
            var challengesToUpdate = new List<UserChallenge>();
            if (currentHeaders != null)
            {
                // challengesToUpdate is taken from the incoming headers and kept through both
                // paths. It later decides which entries are merged with learning details and
                // written to the cache.
                challengesToUpdate = currentHeaders.Where(uc => uc.HasFullData.Equals(false)).ToList();
            }

            Logger.Report(new Exception("There are " + challengesToUpdate.Count + " Challenges that have only light partial data and that we are going to update"), null, LogEnums.Severity.Warning);

            if (currentHeaders == null || (challengesToUpdate != null && challengesToUpdate.Count > 2))
            {
                var tempResult = await GetChallengesDataAsync();
                // If the full-list request yields nothing usable, resultList stays as the incoming
                // headers.
                if (tempResult != null && tempResult.Challenges != null && tempResult.Challenges.Count > 0)
                {
                    resultList = PostFilter(tempResult.Challenges);

                    // Stop and Start pause and resume the stopwatch without resetting it, so the
                    // final log still reports cumulative time from the start of the method.
                    timer.Stop();
                    Logger.Report(new Exception("Time to fetch full list of " + resultList.Count + " challenges took: " + timer.ElapsedMilliseconds + " ms"), null, LogEnums.Severity.Warning);
                    timer.Start();
                }
            }
            else
            {
                foreach (var c in challengesToUpdate)
                {
                    Logger.Report(new Exception("Fetching challenge# " + c.Id + " from remote..."), null, LogEnums.Severity.Warning);
                    var t = await GetChallengeAsync(c.Id.ToString());
                    if (t != null)
                    {
                        // Matching is by Id, so a response for an existing entry overwrites it in
                        // place and keeps the list order.
                        var index = resultList.FindIndex(c1 => c1.Id.Equals(t.Id));
                        if (index > -1)
                        {
                            resultList[index] = t;
                        }
                        else
                        {
                            resultList.Add(t);
                        }
                    }
                }

                //post filter
                resultList = PostFilter(resultList);

                if (challengesToUpdate != null)
                {
                    timer.Stop();
                    Logger.Report(new Exception("Time to individually fetch " + challengesToUpdate.Count + "  challenges took: " + timer.ElapsedMilliseconds + " ms"), null, LogEnums.Severity.Warning);
                    timer.Start();
                }
            }

            // A failure while merging learning details is logged and swallowed. resultList then
            // keeps the value it had before the call, so the challenges are still cached and
            // returned.
            try
            {
                resultList = await FetchAndMergeLearningChallengeInfo(resultList, challengesToUpdate);
            }
            catch (Exception)
            {
                Logger.Report(new Exception("Error fetching and merging learning challenge info from learning API"), null, LogEnums.Severity.Warning);
            }

            // Only entries that were stale on entry are written back, each looked up by Id in the
            // final list. An Id that PostFilter dropped, or that the full-list response lacks, is
            // skipped.
            foreach (var uc in challengesToUpdate)
            {
                var fs = resultList.FirstOrDefault(u => u.Id == uc.Id);
                if (fs != null)
                {
                    await CacheUtilities.PutChallenge(fs, true);
                }
            }

            timer.Stop();
            Logger.Report(new Exception("*** Total time to fetch headers, reconcile cache and fetch missing challenges: " + timer.ElapsedMilliseconds + " ms"), null, LogEnums.Severity.Warning);

            return resultList;

        }

        /// <summary>
        /// A missing or empty challengesToUpdate means all challenges are considered. Learning
        /// challenges with a non-blank TalkName contribute their talk names to a single details
        /// request. Each returned item is then assigned to every challenge in allChallenges with an
        /// equal TalkName, not only those in challengesToUpdate. Objects are modified in place and
        /// the same list instance is returned.
        /// </summary>
        public async Task<List<UserChallenge>> FetchAndMergeLearningChallengeInfo(List<UserChallenge> allChallenges, List<UserChallenge> challengesToUpdate = null)
        {
            if (challengesToUpdate == null || challengesToUpdate.Count == 0)
            {
                challengesToUpdate = allChallenges;
            }

            var learningChallenges = challengesToUpdate.Where(c => c.IsLearningChallenge).ToList();
            // This query is deferred and is re-evaluated each time it is counted, joined or turned
            // into an array.
            var learningItemsToFetch = learningChallenges.Where(c => !string.IsNullOrWhiteSpace(c.LearningDetails?.TalkName)).Select(c => c.LearningDetails.TalkName);

            if (learningChallenges == null || learningChallenges.Count() == 0)
            {
                Logger.Report(new Exception("No learning challenges to fetch and merge"), null, LogEnums.Severity.Warning);
                return allChallenges;
            }

            Logger.Report(new Exception("Of " + allChallenges.Count() + ", there are " + learningChallenges.Count() + " learning challenges that need updating"), null, LogEnums.Severity.Warning);
            Logger.Report(new Exception("The joined array of talk names is: " + string.Join(",", learningItemsToFetch.ToArray())), null, LogEnums.Severity.Warning);

            GetLearningDetailsForUserApiRequest.GetLearningDetailsForUserApiResponse learningDetails = null;
            // When every learning challenge lacks a talk name, no request is made; learningDetails
            // stays null and the method falls through to the zero-details log.
            if (learningItemsToFetch.Count() > 0)
            {
                learningDetails = await GetLearningDetailsAsync(learningItemsToFetch.ToArray());
            }

            if (learningDetails != null && learningDetails.LearningDetailItems != null && learningDetails.LearningDetailItems.Count > 0)
            {
                Logger.Report(new Exception("fetched learning details for " + learningDetails.LearningDetailItems.Count + " learning challenges"), null, LogEnums.Severity.Warning);
                foreach (var details in learningDetails.LearningDetailItems)
                {
                    // string.Equals here is ordinal and case-sensitive. Several challenges sharing
                    // a talk name all receive the same details object.
                    var matchingChallenges = allChallenges.Where(c => c.LearningDetails != null && !string.IsNullOrEmpty(c.LearningDetails.TalkName) && c.LearningDetails.TalkName.Equals(details.TalkName)).ToList();
                    if (matchingChallenges != null && matchingChallenges.Count > 0)
                    {
                        foreach (var t in matchingChallenges)
                        {
                            t.LearningDetails = details;
                        }
                    }
                }
            }
            else
            {
                Logger.Report(new Exception("fetched 0 learning challenge details"), null, LogEnums.Severity.Warning);
            }

            return allChallenges;

        }
        /// <summary>
        /// Keeps a challenge only if its Type has no flags outside PersonalGoal and ChallengeGoal
        /// and it is not peer-to-peer. For example, PersonalGoal or PersonalGoal|ChallengeGoal
        /// passes, while a Type carrying any other flag fails because the masked value no longer
        /// equals Type. A Type with no flags set also passes. FindAll returns a new list and leaves
        /// the input unchanged.
        /// </summary>
        public List<UserChallenge> PostFilter(List<UserChallenge> challengesToFilter)
        {
            return challengesToFilter.FindAll(c => (c.Type & (ChallengeType.PersonalGoal | ChallengeType.ChallengeGoal)).Equals(c.Type) &&
                   !c.IsPeerToPeerChallenge);
        }

        public override async Task<List<UserChallenge>> GetChallengesHeaderAsync()
        {
            return await base.GetChallengesHeaderAsync();
        }



        /// <summary>
        /// The cache entry is removed only when the base call returns a non-null response; a null
        /// response leaves the cache untouched.
        /// </summary>
        public override async Task<LeaveChallengeApiRequest.LeaveChallengeApiResponse> LeaveChallenge(UserChallenge challenge)
        {
            var result = await base.LeaveChallenge(challenge);
            if (result != null)
            {
                await CacheUtilities.RemoveChallengeFromCache(challenge.Id.ToString());
            }
            return result;
        }

        /// <summary>
        /// Follows the same pattern as LeaveChallenge: the cache entry is removed only after a
        /// non-null hide response.
        /// </summary>
        public override async Task<HideChallengeApiRequest.HideChallengeApiResponse> HideChallenge(UserChallenge challenge)
        {
            var result = await base.HideChallenge(challenge);
            if (result != null)
            {
                await CacheUtilities.RemoveChallengeFromCache(challenge.Id.ToString());
            }
            return result;
        }

        /// <summary>
        /// Unlike FetchChallengeList, every returned challenge is written to the cache unfiltered,
        /// in list order. A null response returns null without touching the cache.
        /// </summary>
        public async Task<List<UserChallenge>> FetchChallengesAsync()
        {
            var result = await base.GetChallengesDataAsync();
            if (result?.Challenges != null)
            {
                for (var i = 0; i < result.Challenges.Count; i++)
                {
                    await CacheUtilities.PutChallenge(result.Challenges[i], true);
                }
            }
            return result?.Challenges;
        }

        public override async Task<UserChallenge> GetChallengeAsync(string challengeID)
        {
            return await base.GetChallengeAsync(challengeID);
        }

        /// <summary>
        /// Returns null, with nothing cached, when either the response or its Challenge is null.
        /// </summary>
        public async Task<UserChallenge> FetchAndCacheChallengeAsync(string challengeID)
        {
            var result = await base.GetChallengeDataAsync(challengeID);
            if (result != null && result.Challenge != null)
            {
                await CacheUtilities.PutChallenge(result.Challenge, true);
                return result.Challenge;
            }

            return null;
        }

        public override async Task<JoinChallengeApiRequest.JoinChallengeApiResponse> JoinChallenge(UserChallenge challenge, PrivacyToggle privacy)
        {
            // The returned challenge is cached only when the response carries one, but the stamp
            // reset below happens even for a null response.
            var result = await base.JoinChallenge(challenge, privacy);
            if (result != null && result.Challenge != null)
            {
                await CacheUtilities.PutChallenge(result.Challenge, true);
            }

            //this will let the challenges list fetch all challenges the next time it gets populated
            AppSettings.Instance.UserLastSyncedActiveChallengesDateTime = DateTime.MinValue;

            return result;
        }

        public override async Task<List<UserChallenge>> GetChallengesAsync()
        {
            return await base.GetChallengesAsync();
        }

        /// <summary>
        /// On success the challenge is re-requested by Id and cached through
        /// FetchAndCacheChallengeAsync. That call's return value is not used, and the boolean from
        /// the base call is returned unchanged.
        /// </summary>
        public override async Task<bool> UpdatePrivacySettingAsync(UserChallenge challenge, PrivacyToggle newValue)
        {
            var result = await base.UpdatePrivacySettingAsync(challenge, newValue);
            if (result)
            {
                await FetchAndCacheChallengeAsync(challenge.Id.ToString());
            }
            return result;
        }

        /// <summary>
        /// This overload takes a bool count and forwards partnerId, which defaults to 0. The
        /// challenge embedded in the response is cached when present.
        /// </summary>
        public override async Task<PostTrackingActivityApiRequest.PostTrackingActivityApiResponse> AddActivityEntryAsync(UserChallenge challenge, bool count, string comment, DateTime trackDate, int partnerId = 0)
        {
            var result = await base.AddActivityEntryAsync(challenge, count, comment, trackDate, partnerId);
            if (result != null && result.Challenge != null)
            {
                await CacheUtilities.PutChallenge(result.Challenge, true);
            }
            return result;
        }

        /// <summary>
        /// The float overload has no partnerId parameter and otherwise follows the same
        /// cache-on-response rule.
        /// </summary>
        public override async Task<PostTrackingActivityApiRequest.PostTrackingActivityApiResponse> AddActivityEntryAsync(UserChallenge challenge, float count, string comment, DateTime trackDate)
        {
            var result = await base.AddActivityEntryAsync(challenge, count, comment, trackDate);
            if (result != null && result.Challenge != null)
            {
                await CacheUtilities.PutChallenge(result.Challenge, true);
            }
            return result;
        }

        /// <summary>
        /// The three branding settings are overwritten together, and only when LinkColor is
        /// non-blank. ServiceName and AppLogoUrl are copied as they are, even if blank.
        /// </summary>
        public override async Task<GetBrandingForUserApiRequest.GetBrandingForUserApiResponse> GetBrandingAsync()
        {
            var result = await base.GetBrandingAsync();
            if (result != null && !string.IsNullOrWhiteSpace(result.LinkColor))
            {
                AppSettings.Instance.ProgramName = result.ServiceName;
                AppSettings.Instance.BrandedColor = result.LinkColor;
                AppSettings.Instance.EmployerLogoUrl = result.AppLogoUrl;
            }

            return result;
        }

        /// <summary>
        /// Every non-null profile response overwrites all eight profile settings, including any
        /// null or default values it carries.
        /// </summary>
        public override async Task<GetProfileForUserApiRequest.GetProfileForUserApiResponse> GetUserProfileAsync()
        {
            var result = await base.GetUserProfileAsync();
            if (result != null)
            {
                AppSettings.Instance.UserName = result.UserName;
                AppSettings.Instance.UserEmail = result.Email;
                AppSettings.Instance.UserTotalPointsEarned = result.UserTotalPointsEarned;
                AppSettings.Instance.UserLastTrackedTime = result.LastTrackedDateTime;
                AppSettings.Instance.ConnectedDevices = result.ConnectedDevices;
                AppSettings.Instance.CommunityFeedEnabled = result.CommunityFeedEnabled;
                AppSettings.Instance.UserThresholdPointsForReco = result.max_points_from_recommendations;
                AppSettings.Instance.RecoPointsEarned = result.points_from_recommendations;
            }
            return result;
        }
    }
}
