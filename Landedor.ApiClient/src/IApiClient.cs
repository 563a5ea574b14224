/*
 * Declares the client's view of the remote API: two events callers can subscribe to, and async
 * operations for profile, branding, devices, challenges, activity entries and comments, rewards,
 * feedback and feature flags. Most operations return a response type nested in its request class,
 * while some variants return model objects or lists instead. A generic request factory and an
 * environment enum are declared alongside the client.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Landedor.ApiClient.Analytics;
using System.Net.Http;
using System.Threading;

namespace Landedor.ApiClient
{
    public interface IApiClient
    {
        event EventHandler<LevelUpEventArgs> DidLevelUp;
        event EventHandler<AuthenticationRequiredEventArgs> AuthenticationRequired;
        Task<ClaimRewardApiRequest.ClaimRewardApiResponse> ClaimReward(Model.Reward reward);
        Task<GetEmployerNameByGroupCodeApiRequest.GetEmployerNameByGroupCodeApiResponse> GetEmployerName(string groupcode);
        Task<GetProfileForUserApiRequest.GetProfileForUserApiResponse> GetUserProfileAsync();
        Task<Api.Request.PostAvatarForUserApiRequest.PostAvatarForUserApiResponse> PostUserAvatarAsync(Model.AvatarUploadModel avatarUpload);
        Task<Api.Request.GetConsentsForUserApiRequest.GetConsentsForUserApiResponse> GetConsents();
        /// <summary>
        /// The caller supplies the URL the feedback is posted to.
        /// </summary>
        Task<PostFeedbackApiResponse> PostFeedback(string postFeedbackUrl, Model.IFeedback feedbackObject);
        Task<GetFeedbackApiResponse> GetFeedback(int recommendationId, Model.RecommendationType type);
        Task<GetValidicIdentityApiResponse> GetValidicIdentity();
        Task<GetActivityRecommendationApiResponse> GetActivityRecommendations();
        Task<Model.UserChallenge> CreateChallenge(Model.UserChallenge challenge);
        Task<GetBrandingForUserApiRequest.GetBrandingForUserApiResponse> GetBrandingAsync();
        Task<string> GetCSLoginCookie();
        Task<string> ConnectDeviceAsync(Model.Device device);
        Task<string> RemoveSelectedDeviceAsync(Model.Device deviceToDisconnect);
        Task<GetDevicesForUserApiRequest.GetDevicesForUserApiResponse> GetDeviceListAsync();
        Task<GetLeaderboardForChallengeApiRequest.GetLeaderboardForChallengeApiResponse> GetLeaderBoardForChallenge(Model.UserChallenge challenge, Model.AvailableLeaderboardType leaderboardType);
        Task<GetRewardsPointsHistoryApiRequest.GetRewardsPointsHistoryApiResponse> GetRewardsPointsHistory();
        Task<GetRewardsAboutTheProgramApiRequest.GetRewardsAboutTheProgramApiResponse> GetRewardsAboutTheProgram();
        Task<LeaveChallengeApiRequest.LeaveChallengeApiResponse> LeaveChallenge(Model.UserChallenge challenge);
        Task<HideChallengeApiRequest.HideChallengeApiResponse> HideChallenge(Model.UserChallenge challenge);
        Task<JoinChallengeApiRequest.JoinChallengeApiResponse> JoinChallenge(Model.UserChallenge challenge, Model.PrivacyToggle privacy);
        Task<List<Model.UserChallenge>> GetJoinableChallengesAsync();
        Task<List<Model.UserChallenge>> GetChallengesAsync();
        /// <summary>
        /// Returns the response wrapper, whereas GetChallengesAsync returns a list of UserChallenge
        /// models.
        /// </summary>
        Task<GetChallengesForUserApiRequest.GetChallengesForUserApiResponse> GetChallengesDataAsync();
        /// <summary>
        /// When omitted, handleExceptions is true.
        /// </summary>
        Task<List<Model.UserChallenge>> GetLightweightChallengesAsync(bool handleExceptions = true);
        Task<List<Model.UserChallenge>> GetChallengesHeaderAsync();
        Task<Model.UserChallenge> GetChallengeAsync(string challengeID);
        /// <summary>
        /// When omitted, the token is CancellationToken.None, which never signals, so the request
        /// cannot be cancelled.
        /// </summary>
        Task<GetChallengeForUserApiRequest.GetChallengeForUserApiResponse> GetChallengeDataAsync(string challengeID, CancellationToken cancellationToken = default(CancellationToken));
        Task<GetLearningDetailsForUserApiRequest.GetLearningDetailsForUserApiResponse> GetLearningDetailsAsync(string[] talkNames);
        /// <summary>
        /// pageToLoad picks which page of the filtered feed is fetched.
        /// </summary>
        Task<List<Model.ActivityItem>> GetActivityFeedForChallengeAsync(Model.UserChallenge challenge, Model.ActivityFilter filter, int pageToLoad);
        /// <summary>
        /// This overload takes a numeric count.
        /// </summary>
        Task<PostTrackingActivityApiRequest.PostTrackingActivityApiResponse> AddActivityEntryAsync(Model.UserChallenge challenge, float count, string comment, DateTime trackDate);
        /// <summary>
        /// This overload takes a true or false count; partnerId is 0 when omitted.
        /// </summary>
        Task<PostTrackingActivityApiRequest.PostTrackingActivityApiResponse> AddActivityEntryAsync(Model.UserChallenge challenge, bool count, string comment, DateTime trackDate, int partnerId = 0);
        Task<bool> DeleteActivityEntryAsync(Model.UserChallenge challenge, int activityId);
        Task<bool> AddActivityCommentAsync(Model.ActivityItem activityEntry, Model.UserChallenge challenge, string comment);
        Task<bool> DeleteActivityCommentAsync(Model.ActivityItem activityEntry, int commentId);
        Task<List<Model.Reward>> GetRewardsAsync();
        Task<bool> UpdatePrivacySettingAsync(Model.UserChallenge challenge, Model.PrivacyToggle newValue);
        Task<Model.OutcomesProgram> GetOutcomesProgramAsync();
        Task<Api.Request.GetUserFeaturesRequest.GetUserFeaturesResponse> GetUserFeaturesRequest(Model.FeatureFlags feature);
        Task<List<Model.FeaturedActivity>> GetFeaturedActivities();
        Task<GetLOMigrationForUserApiRequest.GetLOMigrationForUserApiResponse> GetLOMigrationAsync();
        /// <summary>
        /// LogOut is the only operation here that does not return a Task.
        /// </summary>
        void LogOut();
    }

    public interface IApiRequestFactory
    {
        /// <summary>
        /// The constraint limits T to ApiRequest or its subclasses.
        /// </summary>
        T Create<T>() where T : ApiRequest;
    }       

    /// <summary>
    /// None is listed first, so it has value 0 and is what an unset field of this type holds.
    /// </summary>
    public enum LandedorEnvironment
    {
        None,
        Dev,
        Staging,
        Production
    }
}
