/*
 * Wraps each backend endpoint in an async method that gets a fresh request object from the request
 * factory, awaits its call, and runs that work through HandleExceptions, which passes it to the
 * injected exception handler together with a new Guid and the calling method's name. Most methods
 * return the response or one property of it, using a null-conditional so that a null response
 * gives null. Calls that only report status collapse to a bool, which is true only for HTTP 200.
 * ClaimReward and the tracking posts turn bad responses into ApiHttpRequestException.
 * GetUserProfileAsync copies the user name and avatar URL into the shared UserAuthInfo. Posting
 * tracking activity starts an unawaited level-up check that fetches rewards again and raises
 * DidLevelUp, while LogOut only raises AuthenticationRequired for listeners to act on.
 */
using System;
using System.Threading.Tasks;
using System.Net.Http;
using System.Collections.Generic;
using Newtonsoft.Json;
using Landedor.ApiClient.Api.Request;
using Landedor.ApiClient.Model;
using Landedor.ApiClient.Analytics;
using System.Net;
using System.Linq;
using static Landedor.ApiClient.Api.Request.PostAvatarForUserApiRequest;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Landedor.ApiClient
{
    public class CoreApiClient : IApiClient
    {
        /// <summary>
        /// Set only by the public constructor. The protected parameterless constructor leaves this
        /// and the three fields below null, so a derived class must assign them before any API
        /// method runs, since every method reads ExceptionHandler and ApiRequestFactory.
        /// </summary>
        protected ILoggerManager Logger;
        protected IExceptionHandler ExceptionHandler;
        /// <summary>
        /// Every method calls Create&lt;T&gt;() on this once per call, so no request object is
        /// reused across calls.
        /// </summary>
        protected IApiRequestFactory ApiRequestFactory;
        /// <summary>
        /// Shared user state. GetUserProfileAsync writes UserName and AvatarUrl here whenever the
        /// profile call returns a non-null result.
        /// </summary>
        protected IUserAuthInfo UserAuthInfo;

        /// <summary>
        /// Raised only from CheckForLevelUp, and only when a tracking post reports LevelChanged. It
        /// may fire after the AddActivityEntryAsync call that caused it has already returned.
        /// </summary>
        public event EventHandler<LevelUpEventArgs> DidLevelUp;

        /// <summary>
        /// Raised only by LogOut. This class does not clear UserAuthInfo itself, so any sign-out
        /// cleanup is up to the subscribers.
        /// </summary>
        public event EventHandler<AuthenticationRequiredEventArgs> AuthenticationRequired;

        public CoreApiClient(ILoggerManager logger, IExceptionHandler exceptionHandler, IApiRequestFactory apiRequestFactory, IUserAuthInfo userAuthInfo)
        {
            Logger = logger;
            ExceptionHandler = exceptionHandler;
            ApiRequestFactory = apiRequestFactory;
            UserAuthInfo = userAuthInfo;
        }

        /// <summary>
        /// Leaves Logger, ExceptionHandler, ApiRequestFactory and UserAuthInfo unset. It is only
        /// reachable from derived classes, which must fill those fields themselves.
        /// </summary>
        protected CoreApiClient()
        {

        }

        /// <summary>
        /// Returns the claim response. Inside the wrapper, a missing response or an unusable claim
        /// code is turned into an exception, and that exception then goes to ExceptionHandler like
        /// any other failure.
        /// </summary>
        public async Task<ClaimRewardApiRequest.ClaimRewardApiResponse> ClaimReward(Reward reward)
        {
            ClaimRewardApiRequest.ClaimRewardApiResponse claimRewardApiResponse = await HandleExceptions(async () =>
            {
                ClaimRewardApiRequest claimRewardApiRequest = ApiRequestFactory.Create<ClaimRewardApiRequest>();
                ClaimRewardApiRequest.ClaimRewardApiResponse response = await claimRewardApiRequest.PostClaimReward(reward);
                // The check fails in three cases: the response is null; Message contains the
                // lowercase text "fail" (a case-sensitive match, so "Failed" does not match); or
                // ClaimCode is null, whitespace or exactly "0". For example, a response with
                // Message "ok" and ClaimCode "0" still throws. The null-conditionals in the throw
                // below cover the null-response case.
                if (response == null || (response.Message != null && response.Message.Contains("fail")) 
                    || (response != null && (string.IsNullOrWhiteSpace(response.ClaimCode) || response.ClaimCode == "0")) )
                {
                    // ApiStatusCode.Unknown is used for every one of these cases, so callers
                    // cannot tell a null response from a bad claim code by the code alone; only
                    // the HTTP status and content carried along differ.
                    throw new ApiHttpRequestException(response?.StatusCode, response?.ResponseContent, ApiStatusCode.Unknown,
                        "The server encountered an error claiming a reward");
                }
                return response;
            });

            return claimRewardApiResponse;
        }

        /// <summary>
        /// Looks up an employer name by group code. A null response is logged and then returned as
        /// null, so callers must check for null themselves.
        /// </summary>
        public async Task<GetEmployerNameByGroupCodeApiRequest.GetEmployerNameByGroupCodeApiResponse> GetEmployerName(string groupcode)
        {
            GetEmployerNameByGroupCodeApiRequest.GetEmployerNameByGroupCodeApiResponse getEmployerNameByGroupCodeApiResponse = await HandleExceptions(async () =>
            {
                GetEmployerNameByGroupCodeApiRequest getEmployerNameByGroupCodeApiRequest = ApiRequestFactory.Create<GetEmployerNameByGroupCodeApiRequest>();
                GetEmployerNameByGroupCodeApiRequest.GetEmployerNameByGroupCodeApiResponse response =
                await getEmployerNameByGroupCodeApiRequest.GetEmployerNameByGroupCode(groupcode);
                // Both branches return the same value. The only effect of a null response is the
                // tracking event, which records the group code that produced it.
                if (response == null) {
                    Logger.TrackEvent(LogEnums.Category.Log.ToString(), "getEmployerName API returned null response", new Dictionary<string, string>
                    {
                        {"groupcode", groupcode }
                    });
                    return response;
                }
                return response;
            });

            return getEmployerNameByGroupCodeApiResponse;
        }

        /// <summary>
        /// Fetches the profile and, as a side effect, refreshes the shared UserAuthInfo. A null
        /// result leaves the stored name and avatar URL as they were.
        /// </summary>
        public virtual async Task<GetProfileForUserApiRequest.GetProfileForUserApiResponse> GetUserProfileAsync()
        {
            GetProfileForUserApiRequest.GetProfileForUserApiResponse apiResult = await HandleExceptions(async () =>
            {
                GetProfileForUserApiRequest getProfileForUserApiRequest = ApiRequestFactory.Create<GetProfileForUserApiRequest>();
                GetProfileForUserApiRequest.GetProfileForUserApiResponse results = await getProfileForUserApiRequest.GetProfileForUser();
                if (results != null)
                {
                    // Both values are copied even when they are null or empty in a non-null
                    // response, so an empty field from the server overwrites the stored one.
                    UserAuthInfo.UserName = results.UserName;
                    UserAuthInfo.AvatarUrl = results.AvatarUrl;
                }
                return results;
            });

            return apiResult;
        }

        /// <summary>
        /// Uploads an avatar and returns the raw response. It does not update
        /// UserAuthInfo.AvatarUrl; a later GetUserProfileAsync call does that.
        /// </summary>
        public async Task<PostAvatarForUserApiResponse> PostUserAvatarAsync(AvatarUploadModel avatarUpload)
        {
            PostAvatarForUserApiResponse postAvatarForUserApiResponse = await HandleExceptions(async () =>
            {
                PostAvatarForUserApiRequest postAvatarForUserApiRequest = ApiRequestFactory.Create<PostAvatarForUserApiRequest>();
                PostAvatarForUserApiResponse response = await postAvatarForUserApiRequest.PostAvatarForUser(avatarUpload);
                return response;
            });

            return postAvatarForUserApiResponse;
        }

        /// <summary>
        /// Pass-through: returns whatever the consents request yields, including null.
        /// </summary>
        public async Task<GetConsentsForUserApiRequest.GetConsentsForUserApiResponse> GetConsents()
        {
            GetConsentsForUserApiRequest.GetConsentsForUserApiResponse apiResult = await HandleExceptions(async () =>
            {
                GetConsentsForUserApiRequest getConsentsApiRequest = ApiRequestFactory.Create<GetConsentsForUserApiRequest>();
                GetConsentsForUserApiRequest.GetConsentsForUserApiResponse results = await getConsentsApiRequest.GetConsentsForUser();
                return results;
            });

            return apiResult;
        }

        /// <summary>
        /// Pass-through for feedback on one recommendation, keyed by a string id and a
        /// FeedbackCategory. GetFeedback further down uses an int id and a RecommendationType
        /// instead.
        /// </summary>
        public virtual async Task<GetRecommendationFeedbackApiRequest.GetRecommendationFeedbackApiResponse> GetRecommendationFeedback(string recommendationId, FeedbackCategory type)
        {
             GetRecommendationFeedbackApiRequest.GetRecommendationFeedbackApiResponse apiResult =
                await HandleExceptions(async () =>
            {
                GetRecommendationFeedbackApiRequest getRecommendationFeedbackApiRequest = ApiRequestFactory.Create<GetRecommendationFeedbackApiRequest>();
                GetRecommendationFeedbackApiRequest.GetRecommendationFeedbackApiResponse results = await getRecommendationFeedbackApiRequest.GetRecommendationFeedback(recommendationId, type);
                return results;
            });

            return apiResult;
        }

        /// <summary>
        /// Pass-through returning the identity response unchanged.
        /// </summary>
        public virtual async Task<GetValidicIdentityApiResponse> GetValidicIdentity()
        {
            GetValidicIdentityApiResponse apiResult =
                        await HandleExceptions(async () =>
                        {
                            GetValidicIdentityApiRequest validicIdentityApiRequest = ApiRequestFactory.Create<GetValidicIdentityApiRequest>();
                            GetValidicIdentityApiResponse results =  await validicIdentityApiRequest.GetValidicIdentity();
                            return results;
                        });

            return apiResult;
        }

        /// <summary>
        /// Unlike most methods here, this returns one property of the response without a
        /// null-conditional, so the list comes straight from FeaturedActivities.
        /// </summary>
        public virtual async Task<List<FeaturedActivity>> GetFeaturedActivities()
        {
            List<FeaturedActivity> featuredActivityList =
                await HandleExceptions(async () =>
                    {
                        FeaturedActivitiesApiRequest featuredActivityApiRequest = ApiRequestFactory.Create<FeaturedActivitiesApiRequest>();
                        FeaturedActivitiesApiResponse featuredActivityApiResponse =  await featuredActivityApiRequest.GetFeaturedActivities();

                        return featuredActivityApiResponse.FeaturedActivities;
                    });

            return featuredActivityList;
        }

        /// <summary>
        /// Returns the wrapper's result directly, with no local variable; the behaviour matches the
        /// other pass-through methods.
        /// </summary>
        public virtual async Task<GetBrandingForUserApiRequest.GetBrandingForUserApiResponse> GetBrandingAsync()
        {
            return await HandleExceptions(async () =>
            {
                GetBrandingForUserApiRequest getBrandingForUserApiRequest =
                    ApiRequestFactory.Create<GetBrandingForUserApiRequest>();

                GetBrandingForUserApiRequest.GetBrandingForUserApiResponse results =
                    await getBrandingForUserApiRequest.GetBrandingForUser();
                return results;
            });
        }

        /// <summary>
        /// Returns only the cookie text. A null response gives null rather than an empty string.
        /// </summary>
        public async Task<string> GetCSLoginCookie()
        {
            CSLoginCookieApiRequest.CSLoginCookieApiResponse apiResult =
                await HandleExceptions(async () =>
                {
                    CSLoginCookieApiRequest cookieApiRequest = ApiRequestFactory.Create<CSLoginCookieApiRequest>();

                    CSLoginCookieApiRequest.CSLoginCookieApiResponse results =
                        await cookieApiRequest.GetCSLoginCookie();
                    return results;
                });

            return apiResult?.CookieContent;
        }

        /// <summary>
        /// Reports the outcome as the string form of the response's StatusCode, or null when the
        /// wrapped call produced no response. Callers compare strings rather than status values.
        /// </summary>
        public async Task<string> ConnectDeviceAsync(Device device)
        {
            ConnectDeviceApiRequest.ConnectDeviceApiResponse apiResult =
            await HandleExceptions(async () =>
            {
                ConnectDeviceApiRequest connectDeviceApiRequest = ApiRequestFactory.Create<ConnectDeviceApiRequest>();

                ConnectDeviceApiRequest.ConnectDeviceApiResponse result =
                    await connectDeviceApiRequest.ConnectDevice(device);
                return result;
            });

            // The null-conditional applies to apiResult, so "apiResult?.StatusCode.ToString()"
            // gives null for a missing response instead of throwing.
            return apiResult?.StatusCode.ToString();
        }

        /// <summary>
        /// The device must not be null. Its DeviceName is read for the tracking event before the
        /// exception wrapper runs, so a failure there is not routed through ExceptionHandler.
        /// </summary>
        public async Task<string> RemoveSelectedDeviceAsync(Device deviceToDisconnect)
        {
            // Logged before the request, so the disconnect attempt is recorded whether or not the
            // server call succeeds.
            Logger.TrackEvent(LogEnums.Category.Account.ToString(), "AppsAndDevices", new Dictionary<string, string>
            {
                {"Action", "Disconnect" },
                {"device name", deviceToDisconnect.DeviceName }
            });

            DisconnectDeviceApiRequest.DisconnectDeviceApiResponse apiResult =
            await HandleExceptions(async () =>
            {
                DisconnectDeviceApiRequest diconnectDeviceApiRequest = ApiRequestFactory.Create<DisconnectDeviceApiRequest>();

                DisconnectDeviceApiRequest.DisconnectDeviceApiResponse result =
                    await diconnectDeviceApiRequest.DisconnectDevice(deviceToDisconnect);
                return result;
            });

            // Same string-status convention as ConnectDeviceAsync: the status code's text, or null
            // when there is no response.
            return apiResult?.StatusCode.ToString();
        }

        /// <summary>
        /// Pass-through returning the whole device-list response.
        /// </summary>
        public async Task<GetDevicesForUserApiRequest.GetDevicesForUserApiResponse> GetDeviceListAsync()
        {
            GetDevicesForUserApiRequest.GetDevicesForUserApiResponse apiResult =
                        await HandleExceptions(async () =>
                        {
                            GetDevicesForUserApiRequest deviceListApiRequest = ApiRequestFactory.Create<GetDevicesForUserApiRequest>();
                            GetDevicesForUserApiRequest.GetDevicesForUserApiResponse result = await deviceListApiRequest.GetDevicesForUser();

                            return result;
                        });

            return apiResult;
        }

        /// <summary>
        /// Picks the leaderboard type name to request, and lets a team challenge override a
        /// requested "Top20" view.
        /// </summary>
        public async Task<GetLeaderboardForChallengeApiRequest.GetLeaderboardForChallengeApiResponse> GetLeaderBoardForChallenge(UserChallenge challenge, AvailableLeaderboardType leaderboardType)
        {
            // Default when no type is given: "Team" for team challenges, "Top20" otherwise.
            string leaderboardTypeName = challenge.IsTeamChallenge ? "Team" : "Top20";

            if (leaderboardType != null)
            {
                // A team challenge asked for "Top20" is sent as "Team"; any other requested name
                // passes through as is. Traces: team challenge + "Top20" gives "Team"; individual
                // challenge + "Top20" gives "Top20"; team challenge + null type gives "Team".
                if (leaderboardType.TypeName == "Top20" && challenge.IsTeamChallenge)
                {
                    leaderboardTypeName = "Team";
                }
                else
                {
                    leaderboardTypeName = leaderboardType.TypeName;
                }
            }

            // The request receives a new instance built only from the chosen name, not the
            // caller's leaderboardType object.
            AvailableLeaderboardType leaderboardTypeCopy = new AvailableLeaderboardType(leaderboardTypeName);

            GetLeaderboardForChallengeApiRequest.GetLeaderboardForChallengeApiResponse apiResult =
                        await HandleExceptions(async () =>
                        {
                            GetLeaderboardForChallengeApiRequest leaderboardApiRequest =
                                ApiRequestFactory.Create<GetLeaderboardForChallengeApiRequest>();

                            GetLeaderboardForChallengeApiRequest.GetLeaderboardForChallengeApiResponse results =
                                await leaderboardApiRequest.GetLeaderboardForChallenge(challenge, leaderboardTypeCopy);
                            return results;
                        });

            return apiResult;
        }

        /// <summary>
        /// Pass-through returning the points-history response.
        /// </summary>
        public async Task<GetRewardsPointsHistoryApiRequest.GetRewardsPointsHistoryApiResponse> GetRewardsPointsHistory()
        {
            GetRewardsPointsHistoryApiRequest.GetRewardsPointsHistoryApiResponse apiResult = await HandleExceptions(async () =>
            {
                GetRewardsPointsHistoryApiRequest getRewardsPointsHistoryRequest = ApiRequestFactory.Create<GetRewardsPointsHistoryApiRequest>();
                GetRewardsPointsHistoryApiRequest.GetRewardsPointsHistoryApiResponse results = await
                        getRewardsPointsHistoryRequest.GetRewardsPointsHistory();

                return results;
            });

            return apiResult;
        }

        /// <summary>
        /// Pass-through returning the about-the-program response.
        /// </summary>
        public async Task<GetRewardsAboutTheProgramApiRequest.GetRewardsAboutTheProgramApiResponse> GetRewardsAboutTheProgram()
        {
            GetRewardsAboutTheProgramApiRequest.GetRewardsAboutTheProgramApiResponse apiResult =
                        await HandleExceptions(async () =>
                        {
                            GetRewardsAboutTheProgramApiRequest getRewardsAboutProgramRequest =
                                ApiRequestFactory.Create<GetRewardsAboutTheProgramApiRequest>();

                            GetRewardsAboutTheProgramApiRequest.GetRewardsAboutTheProgramApiResponse results =
                                await getRewardsAboutProgramRequest.GetRewardsAboutTheProgram();
                            return results;
                        });

            return apiResult;
        }

        /// <summary>
        /// Pass-through returning the leave response; the passed challenge object is not changed
        /// here.
        /// </summary>
        public virtual async Task<LeaveChallengeApiRequest.LeaveChallengeApiResponse> LeaveChallenge(UserChallenge challenge)
        {
            LeaveChallengeApiRequest.LeaveChallengeApiResponse apiResult =
            await HandleExceptions(async () =>
            {
                LeaveChallengeApiRequest leaveChallengeApiRequest = ApiRequestFactory.Create<LeaveChallengeApiRequest>();
                LeaveChallengeApiRequest.LeaveChallengeApiResponse results = await leaveChallengeApiRequest.LeaveChallenge(challenge);

                return results;
            });

            return apiResult;
        }

        /// <summary>
        /// Pass-through returning the hide response; the challenge object is not changed here.
        /// </summary>
        public virtual async Task<HideChallengeApiRequest.HideChallengeApiResponse> HideChallenge(UserChallenge challenge)
        {
            HideChallengeApiRequest.HideChallengeApiResponse apiResult =
            await HandleExceptions(async () =>
            {
                HideChallengeApiRequest hideChallengeApiRequest = ApiRequestFactory.Create<HideChallengeApiRequest>();
                HideChallengeApiRequest.HideChallengeApiResponse results = await hideChallengeApiRequest.HideChallenge(challenge);

                return results;
            });

            return apiResult;
        }

        /// <summary>
        /// Joins with the given privacy setting and returns the raw response. Local challenge state
        /// is not updated here.
        /// </summary>
        public virtual async Task<JoinChallengeApiRequest.JoinChallengeApiResponse> JoinChallenge(UserChallenge challenge, PrivacyToggle privacy)
        {
            JoinChallengeApiRequest.JoinChallengeApiResponse apiResult =
            await HandleExceptions(async () =>
            {
                JoinChallengeApiRequest joinChallengeApiRequest = ApiRequestFactory.Create<JoinChallengeApiRequest>();
                JoinChallengeApiRequest.JoinChallengeApiResponse results = await joinChallengeApiRequest.JoinChallenge(challenge, privacy);

                return results;
            });

            return apiResult;
        }

        /// <summary>
        /// Returns the same challenge instance that was passed in, changed in place, rather than a
        /// new object.
        /// </summary>
        public virtual async Task<UserChallenge> CreateChallenge(UserChallenge challenge)
        {
            UserChallenge apiResult =
            await HandleExceptions<UserChallenge>(async () =>
            {
                CreateChallengeApiRequest createChallengeApiRequest = ApiRequestFactory.Create<CreateChallengeApiRequest>();
                CreateChallengeApiResponse response = await createChallengeApiRequest.CreateChallenge(challenge);

                //We don't get the new challenge back from the server right now, so we will just update the existing one with info from the APIResult.  
                challenge.Attributes = (int)UserChallengeAttribute.Recommended;
                // The id from the server replaces whatever id the caller set. The response is
                // dereferenced without a check, so a null response raises inside the wrapper and
                // is handled by ExceptionHandler.
                challenge.Id = response.ChallengeId;  
                return challenge;
            });

            return apiResult;
        }

        #region Challenge APIs
        /// <summary>
        /// Uses the available-challenges endpoint, unlike GetChallengesAsync, and returns only the
        /// list, or null when there is no response.
        /// </summary>
        public async Task<List<UserChallenge>> GetJoinableChallengesAsync()
        {
            GetChallengesForUserApiRequest.GetChallengesForUserApiResponse apiResult =
                await HandleExceptions(async () =>
                {
                    GetChallengesForUserApiRequest challengesForUserApiRequest = ApiRequestFactory.Create<GetChallengesForUserApiRequest>();

                    GetChallengesForUserApiRequest.GetChallengesForUserApiResponse results =
                        await challengesForUserApiRequest.GetAvailableChallengesForUserAsync();
                    return results;
                });

            return apiResult?.Challenges;
        }
        /// <summary>
        /// Same endpoint as GetChallengesDataAsync, but returns only Challenges, dropping the rest
        /// of the response.
        /// </summary>
        public virtual async Task<List<UserChallenge>> GetChallengesAsync()
        {
            GetChallengesForUserApiRequest.GetChallengesForUserApiResponse apiResult =
                await HandleExceptions(async () =>
                {
                    GetChallengesForUserApiRequest challengesForUserApiRequest = ApiRequestFactory.Create<GetChallengesForUserApiRequest>();

                    GetChallengesForUserApiRequest.GetChallengesForUserApiResponse results =
                        await challengesForUserApiRequest.GetChallengesForUserAsync();
                    return results;
                });

            return apiResult?.Challenges;
        }
        
        /// <summary>
        /// Same request as GetChallengesAsync, but returns the full response so callers can read
        /// fields beyond the list.
        /// </summary>
        public virtual async Task<GetChallengesForUserApiRequest.GetChallengesForUserApiResponse> GetChallengesDataAsync()
        {
            GetChallengesForUserApiRequest.GetChallengesForUserApiResponse apiResult =
            await HandleExceptions(async () =>
            {
                GetChallengesForUserApiRequest challengesForUserApiRequest = ApiRequestFactory.Create<GetChallengesForUserApiRequest>();

                GetChallengesForUserApiRequest.GetChallengesForUserApiResponse results =
                    await challengesForUserApiRequest.GetChallengesForUserAsync();
                return results;
            });

            return apiResult;
        }

        /// <summary>
        /// Lets callers choose whether failures go through ExceptionHandler or propagate to them.
        /// </summary>
        public virtual async Task<List<UserChallenge>> GetLightweightChallengesAsync(bool handleExceptions = true)
        {
            // The request is built inside the delegate, so in both branches the factory is called
            // only when the block actually runs.
            Func<Task<GetChallengesForUserApiRequest.GetChallengesForUserApiResponse>> block = async () =>
            {
                GetChallengesForUserApiRequest challengesForUserApiRequest = ApiRequestFactory.Create<GetChallengesForUserApiRequest>();

                GetChallengesForUserApiRequest.GetChallengesForUserApiResponse results =
                    await challengesForUserApiRequest.GetLightweightAvailableChallengesForUserAsync();
                return results;
            };

            GetChallengesForUserApiRequest.GetChallengesForUserApiResponse apiResult = null;

            // With handleExceptions false, any exception from the factory or the request reaches
            // the caller directly and is not logged or handled here.
            if (handleExceptions)
            {
                apiResult = await
                    HandleExceptions(async () => await block());
            }
            else
            {
                apiResult = await block();
            }

            return apiResult?.Challenges;
        }

        /// <summary>
        /// Header-only variant of the challenge list; returns Challenges, or null when there is no
        /// response.
        /// </summary>
        public virtual async Task<List<UserChallenge>> GetChallengesHeaderAsync()
        {
            GetChallengesForUserApiRequest.GetChallengesForUserApiResponse apiResult =
                await HandleExceptions(async () =>
                {
                    GetChallengesForUserApiRequest challengesForUserApiRequest = ApiRequestFactory.Create<GetChallengesForUserApiRequest>();

                    GetChallengesForUserApiRequest.GetChallengesForUserApiResponse results =
                        await challengesForUserApiRequest.GetChallengeHeadersForUserAsync();
                    return results;
                });

            return apiResult?.Challenges;
        }

        /// <summary>
        /// Returns only the Challenge from the response, or null when there is no response. No
        /// cancellation token is passed here.
        /// </summary>
        public virtual async Task<UserChallenge> GetChallengeAsync(string challengeID)
        {
            GetChallengeForUserApiRequest.GetChallengeForUserApiResponse apiResult =
            await HandleExceptions(async () =>
            {
                GetChallengeForUserApiRequest challengeForUserApiRequest = ApiRequestFactory.Create<GetChallengeForUserApiRequest>();

                GetChallengeForUserApiRequest.GetChallengeForUserApiResponse results =
                    await challengeForUserApiRequest.GetChallengeForUser(challengeID);
                return results;
            });

            return apiResult?.Challenge;
        }

        /// <summary>
        /// The token is forwarded to the request. Whether a cancellation surfaces as an exception
        /// or a handled result depends on how ExceptionHandler treats it.
        /// </summary>
        public virtual async Task<GetChallengeForUserApiRequest.GetChallengeForUserApiResponse> GetChallengeDataAsync(string challengeID, CancellationToken cancellationToken = default(CancellationToken))
        {
            GetChallengeForUserApiRequest.GetChallengeForUserApiResponse apiResult =
            await HandleExceptions(async () =>
            {
                GetChallengeForUserApiRequest challengeForUserApiRequest = ApiRequestFactory.Create<GetChallengeForUserApiRequest>();

                GetChallengeForUserApiRequest.GetChallengeForUserApiResponse results =
                    await challengeForUserApiRequest.GetChallengeForUser(challengeID, cancellationToken);
                return results;
            });

            return apiResult;
        }
     #endregion Challenge APIs

        #region Learning Module APIs
        /// <summary>
        /// Pass-through; the talk names array is forwarded as given, with no check for null or
        /// empty.
        /// </summary>
        public virtual async Task<GetLearningDetailsForUserApiRequest.GetLearningDetailsForUserApiResponse> GetLearningDetailsAsync(string[] talkNames)
        {
            GetLearningDetailsForUserApiRequest.GetLearningDetailsForUserApiResponse apiResult =
                await HandleExceptions(async () =>
                {
                    GetLearningDetailsForUserApiRequest learningDetailsRequest = ApiRequestFactory.Create<GetLearningDetailsForUserApiRequest>();

                    GetLearningDetailsForUserApiRequest.GetLearningDetailsForUserApiResponse results =
                        await learningDetailsRequest.GetLearningDetailsForUser(talkNames);
                    return results;
                });

            return apiResult;
        }
        #endregion Learning Module APIs

        #region FEED Aactivity APIs
        /// <summary>
        /// Returns only the Activities list. The page number and filter are passed on in a
        /// different order (challenge, pageToLoad, filter) than this method's parameters.
        /// </summary>
        public async Task<List<ActivityItem>> GetActivityFeedForChallengeAsync(UserChallenge challenge, ActivityFilter filter, int pageToLoad)
        {
            GetActivityFeedForChallengeApiRequest.GetActivityFeedForChallengeApiResponse apiResult = await
                HandleExceptions(async () =>
                {
                    GetActivityFeedForChallengeApiRequest activityFeedApiRequest = ApiRequestFactory.Create<GetActivityFeedForChallengeApiRequest>();
                    GetActivityFeedForChallengeApiRequest.GetActivityFeedForChallengeApiResponse results = await activityFeedApiRequest.GetActivityFeedForChallenge(challenge, pageToLoad, filter);

                    return results;
                });

            return apiResult?.Activities;
        }

        /// <summary>
        /// Records a numeric amount for a challenge. Validation runs before the level-up check, so
        /// a null or "fail" response throws and no level-up check starts.
        /// </summary>
        public virtual async Task<PostTrackingActivityApiRequest.PostTrackingActivityApiResponse> AddActivityEntryAsync(UserChallenge challenge, float count, string comment, DateTime trackDate)
        {
            PostTrackingActivityApiRequest.PostTrackingActivityApiResponse apiResult = await HandleExceptions(async () =>
            {
                // The date is converted for the server inside the wrapper, so a conversion failure
                // is also handled by ExceptionHandler.
                var serverTrackDate = trackDate.ToServer();
                PostTrackingActivityApiRequest postTrackingApiRequest = ApiRequestFactory.Create<PostTrackingActivityApiRequest>();
                PostTrackingActivityApiRequest.PostTrackingActivityApiResponse response = await postTrackingApiRequest.PostTrackingActivity(challenge, count, comment, serverTrackDate);
                ThrowIfNullOrFailInMessageBody(response);

                // Not awaited: CheckForLevelUp is async void, so this method returns the response
                // while the rewards refetch may still be running.
                CheckForLevelUp(response);

                return response;
            });

            return apiResult;
        }

        /// <summary>
        /// Yes/no variant of the tracking post. partnerId defaults to 0 and is forwarded as is; the
        /// flow otherwise matches the float overload above.
        /// </summary>
        public virtual async Task<PostTrackingActivityApiRequest.PostTrackingActivityApiResponse> AddActivityEntryAsync(UserChallenge challenge, bool count, string comment, DateTime trackDate, int partnerId = 0)
        {
            PostTrackingActivityApiRequest.PostTrackingActivityApiResponse apiResult = await HandleExceptions(async () =>
            {
                var serverTrackDate = trackDate.ToServer();
                PostTrackingActivityApiRequest postTrackingApiRequest = ApiRequestFactory.Create<PostTrackingActivityApiRequest>();
                PostTrackingActivityApiRequest.PostTrackingActivityApiResponse response = await postTrackingApiRequest.PostTrackingActivity(challenge, count, comment, serverTrackDate, partnerId);
                ThrowIfNullOrFailInMessageBody(response);

                CheckForLevelUp(response);

                return response;
            });

            return apiResult;
        }

        /// <summary>
        /// Shared guard for both tracking posts. It turns a missing response or a server-reported
        /// failure into ApiHttpRequestException, which the surrounding HandleExceptions then passes
        /// to ExceptionHandler.
        /// </summary>
        private void ThrowIfNullOrFailInMessageBody(PostTrackingActivityApiRequest.PostTrackingActivityApiResponse response)
        {
            if (response == null)
            {
                // With no response there is no HTTP status, so null and empty content are sent in
                // place of them.
                throw new ApiHttpRequestException(null, string.Empty, ApiStatusCode.Unknown,
                                        "Post Tracking Activity had a null response from the server");
            }

            // A case-sensitive substring match on the message body: "post failed" throws, but
            // "Failed" does not.
            if (response.Message.Contains("fail"))
            {
                throw new ApiHttpRequestException(response.StatusCode, response.ResponseContent, ApiStatusCode.Unknown,
                                        "The server says that Post Tracking Activity failed");
            }
        }

        /// <summary>
        /// True only when the response status is exactly HTTP 200. A missing response gives false,
        /// because null compared with OK is false, and so does any other success code such as 204.
        /// </summary>
        public async Task<bool> DeleteActivityEntryAsync(UserChallenge challenge, int activityId)
        {
            DeleteTrackingActivityApiRequest.DeleteTrackingActivityApiResponse apiResult = await HandleExceptions(async () =>
            {
                DeleteTrackingActivityApiRequest deleteActivityApiRequest = ApiRequestFactory.Create<DeleteTrackingActivityApiRequest>();
                DeleteTrackingActivityApiRequest.DeleteTrackingActivityApiResponse response = await deleteActivityApiRequest.DeleteTrackingActivity(challenge, activityId);

                return response;
            });

            return (apiResult?.StatusCode == HttpStatusCode.OK);
        }

        /// <summary>
        /// The comment's timestamp is the device's current local time converted for the server,
        /// taken when the request runs, not when the comment was typed.
        /// </summary>
        public async Task<bool> AddActivityCommentAsync(ActivityItem activityEntry, UserChallenge challenge, string comment)
        {
            PostCommentApiRequest.PostCommentApiResponse apiResult =
                await HandleExceptions(async () =>
                {
                    DateTime trackparameter = DateTime.Now.ToServer();
                    PostCommentApiRequest postCmntRequest = ApiRequestFactory.Create<PostCommentApiRequest>();
                    PostCommentApiRequest.PostCommentApiResponse response = await postCmntRequest.PostComment(challenge, activityEntry, comment, trackparameter);

                    return response;
                });

            return (apiResult?.StatusCode == HttpStatusCode.OK);
        }

        /// <summary>
        /// Same HTTP 200 rule as the other bool-returning methods: any other status or a missing
        /// response gives false.
        /// </summary>
        public async Task<bool> DeleteActivityCommentAsync(ActivityItem activityEntry, int commentId)
        {
            DeleteCommentApiRequest.DeleteCommentApiResponse apiResult =
                await HandleExceptions(async () =>
                {
                    DeleteCommentApiRequest deleteCommentApiRequest = ApiRequestFactory.Create<DeleteCommentApiRequest>();
                    DeleteCommentApiRequest.DeleteCommentApiResponse response =
                            await deleteCommentApiRequest.DeleteComment(activityEntry, commentId);
                    return response;
                });

            return (apiResult?.StatusCode == HttpStatusCode.OK);
        }
        #endregion FEED Activity APIs

        /// <summary>
        /// Returns just the Rewards list, or null. CheckForLevelUp also calls this, so a level-up
        /// check makes its own request and goes through the exception wrapper under this method's
        /// name.
        /// </summary>
        public async Task<List<Reward>> GetRewardsAsync()
        {
            GetRewardsForUserApiRequest.GetRewardsForUserApiResponse apiResult = 
                await HandleExceptions(async () =>
                    {
                        var rewardApiRequest = ApiRequestFactory.Create<GetRewardsForUserApiRequest>();

                        GetRewardsForUserApiRequest.GetRewardsForUserApiResponse results = await rewardApiRequest.GetRewardsForUser();

                        return results;
                    });

            return apiResult?.Rewards;
        }

        /// <summary>
        /// True only for an HTTP 200 response. The challenge's local privacy value is not changed
        /// here.
        /// </summary>
        public virtual async Task<bool> UpdatePrivacySettingAsync(UserChallenge challenge, PrivacyToggle newValue)
        {
            UpdatePrivacyToggleApiRequest.UpdatePrivacyToggleApiResponse apiResult =
            await HandleExceptions(async () =>
            {
                UpdatePrivacyToggleApiRequest updatePrivacyApiRequest = ApiRequestFactory.Create<UpdatePrivacyToggleApiRequest>();
                UpdatePrivacyToggleApiRequest.UpdatePrivacyToggleApiResponse response = await updatePrivacyApiRequest.UpdatePrivacyToggle(challenge, newValue);

                return response;
            });

            return (apiResult?.StatusCode == HttpStatusCode.OK);
        }

        /// <summary>
        /// Returns only OutcomesProgram, or null when there is no response.
        /// </summary>
        public virtual async Task<OutcomesProgram> GetOutcomesProgramAsync()
        {

            GetOutcomesProgramForUserApiRequest.GetOutcomesProgramForUserApiResponse apiResult = await
            HandleExceptions(async () =>
            {
                GetOutcomesProgramForUserApiRequest programApiRequest = ApiRequestFactory.Create<GetOutcomesProgramForUserApiRequest>();
                GetOutcomesProgramForUserApiRequest.GetOutcomesProgramForUserApiResponse results = await programApiRequest.GetOutcomesProgramForUser();

                return results;
            });

            return apiResult?.OutcomesProgram;
        }
        /// <summary>
        /// Asks about one feature flag and returns the full response; interpreting the result is
        /// left to the caller.
        /// </summary>
        public virtual async Task<GetUserFeaturesRequest.GetUserFeaturesResponse> GetUserFeaturesRequest(FeatureFlags feature)
        {
            GetUserFeaturesRequest.GetUserFeaturesResponse apiResult =
                await HandleExceptions(async () =>
                {
                    GetUserFeaturesRequest userFeaturesApiRequest = ApiRequestFactory.Create<GetUserFeaturesRequest>();
                    GetUserFeaturesRequest.GetUserFeaturesResponse results
                        = await userFeaturesApiRequest.Get(feature);

                    return results;
                });

            return apiResult;
        }

        /// <summary>
        /// Every API method above funnels its work through here. CallerMemberName fills in the name
        /// of the public method that called this (for example "ClaimReward"), and each call gets a
        /// new Guid. What reaches the caller after a failure is decided by
        /// ExceptionHandler.HandleExceptions.
        /// </summary>
        protected async Task<T> HandleExceptions<T>(Func<Task<T>> func, [CallerMemberName] string callerMemberName = null)
        {
            T results = await ExceptionHandler.HandleExceptions(func, Guid.NewGuid(), callerMemberName);
            return results;
        }


        /// <summary>
        /// Does not call the server or clear any state; it only notifies AuthenticationRequired
        /// subscribers, and does nothing when there are none.
        /// </summary>
        public void LogOut()
        {
            AuthenticationRequired?.Invoke(this, new AuthenticationRequiredEventArgs());
        }

        /// <summary>
        /// Runs without being awaited, so DidLevelUp can fire after AddActivityEntryAsync has
        /// already returned. The rewards list is fetched again, sorted by LevelOrder, and scanned
        /// from index 1 for the first entry whose status is NotStarted. The entry just before it is
        /// the current level, and the one before that is the previous level. Example: with four
        /// rewards with no NotStarted status at indexes 1..3, nothing is found, so current is
        /// rewards[3] and previous is rewards[2]. If index 2 is the first NotStarted entry, current
        /// is rewards[1] and previous is rewards[0]. If index 1 is, current is rewards[0] and
        /// previous is null.
        /// </summary>
        async void CheckForLevelUp(PostTrackingActivityApiRequest.PostTrackingActivityApiResponse response)
        {
            // Both conditions are checked before any work, so no rewards request is made when the
            // level did not change or nobody is subscribed.
            if (response.LevelChanged && DidLevelUp != null)
            {
                List<Reward> rewards = await GetRewardsAsync();
                // A failed or empty rewards fetch ends the check silently, and no event is raised.
                if (rewards == null || rewards.Count == 0)
                {
                    return;
                }
                // Sorts ascending by LevelOrder, using subtraction as the comparison. List.Sort is
                // not stable, so rewards with equal LevelOrder may end up in either order.
                rewards.Sort((Reward a, Reward b) => a.LevelOrder - b.LevelOrder);

                var userLevelIndex = 0;
                // Starts at 1, so a NotStarted reward at index 0 is never taken as the boundary;
                // the first reward always counts as reached.
                for(var k = 1; k < rewards.Count; k++)
                {
                    if(rewards[k].Status == RewardStatus.NotStarted)
                    {
                        userLevelIndex = k;
                        break;
                    }
                }
                // Zero here means no NotStarted entry was found past index 0, so the last reward
                // is taken as the current level.
                if(userLevelIndex == 0)
                {
                    userLevelIndex = rewards.Count;
                }

                var currentLevel = rewards[userLevelIndex - 1];
                // When the current level is index 0 there is no lower reward, so previousLevel is
                // null. Subscribers must allow for a null previous level.
                Reward previousLevel = ((userLevelIndex - 1) == 0) 
                    ? null : rewards[userLevelIndex - 2];

                // Handlers run on whatever context the awaited GetRewardsAsync resumes on, which
                // need not be the caller's context.
                DidLevelUp(this, new LevelUpEventArgs(currentLevel, previousLevel));
            }
        }

        /// <summary>
        /// Posts the feedback object to the URL the caller supplies, not to a fixed endpoint, and
        /// returns the raw response.
        /// </summary>
        public virtual async Task<PostFeedbackApiResponse> PostFeedback(string postFeedbackUrl, IFeedback feedbackObject)
        {
            PostFeedbackApiResponse response = await HandleExceptions(async () =>
            {
                PostFeedbackApiRequest feedbackApiRequest = ApiRequestFactory.Create<PostFeedbackApiRequest>();
                PostFeedbackApiResponse results = await feedbackApiRequest.PostFeedback(postFeedbackUrl, feedbackObject);
                return results;
            });

            return response;
        }

        /// <summary>
        /// Int-id, RecommendationType variant of the feedback lookup; it returns the response
        /// unchanged.
        /// </summary>
        public virtual async Task<GetFeedbackApiResponse> GetFeedback(int recommendationId, RecommendationType type)
        {
            GetFeedbackApiResponse apiResult =
                await HandleExceptions(async () =>
                {
                    GetFeedbackApiRequest getFeedbackApiRequest = ApiRequestFactory.Create<GetFeedbackApiRequest>();
                    GetFeedbackApiResponse results = await getFeedbackApiRequest.GetFeedback(recommendationId, type);
                    return results;
                });

            return apiResult;
        }

        /// <summary>
        /// Pass-through returning the recommendations response, or whatever the wrapper yields on
        /// failure.
        /// </summary>
        public virtual async Task<GetActivityRecommendationApiResponse> GetActivityRecommendations()
        {
            GetActivityRecommendationApiResponse apiResult =
                await HandleExceptions(async () =>
                {
                    GetActivityRecommendationApiRequest getActivityRecommendationApiRequest =
                        ApiRequestFactory.Create<GetActivityRecommendationApiRequest>();

                    GetActivityRecommendationApiResponse results = await getActivityRecommendationApiRequest.GetActivityRecommendations();
                    return results;
                });

            return apiResult;
        }
        /// <summary>
        /// Pass-through returning the migration response unchanged.
        /// </summary>
        public virtual async Task<GetLOMigrationForUserApiRequest.GetLOMigrationForUserApiResponse> GetLOMigrationAsync()
        {
            GetLOMigrationForUserApiRequest.GetLOMigrationForUserApiResponse apiResult =
                await HandleExceptions(async () =>
                {
                    GetLOMigrationForUserApiRequest getLOMigrationApiRequest = ApiRequestFactory.Create<GetLOMigrationForUserApiRequest>();
                    GetLOMigrationForUserApiRequest.GetLOMigrationForUserApiResponse results = await getLOMigrationApiRequest.GetLOMigrationForUser();

                    return results;
                });

            return apiResult;
        }
    }
}
