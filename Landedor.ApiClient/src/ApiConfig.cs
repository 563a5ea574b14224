/*
 * Holds the client's host URLs, relative API paths and JSON body templates, grouped by deployment
 * environment. The parameterless constructor fills the timeout, relative paths and body templates,
 * and points the API and learning hosts at staging. The environment constructor and Fetch then run
 * SwitchEnvironment, which overwrites the environment and six host URLs. Every route ends in
 * UseBaseUrlSetting, so the LANDEDOR_BASE_URL variable overrides the environment hosts. Properties
 * with private setters change only through these methods; the rest can be reassigned by callers.
 */
using System;

namespace Landedor.ApiClient
{
	public class ApiConfig
	{

		public string DeviceAuthCallback => ApiBaseUrl + "Auth/OAuth.aspx";
		public LandedorEnvironment Environment { get; private set; }
		/// <summary>
		/// Set to 60000 in the constructor, which is 60 seconds.
		/// </summary>
		public int ApiRequestTimeoutMilliseconds { get; private set; }
		public string ApiBaseUrl { get; private set; }
		public string LearningApiBaseUrl { get; private set; }
		public string ApiLoginBaseUrl { get; private set; }
		public string ApiPathDeviceAuthCallback { get; private set; }
		public string ApiPathBranding { get; private set; }
		public string ApiPathLearningDetails { get; private set; }
		public string ApiPathGroupCode { get; private set; }
		public string ApiPathProfile { get; private set; }
		public string ApiPathUserActiveChallenges { get; private set; }
		public string ApiPathUserAvailableChallengesLightweight { get; private set; }
		public string ApiPathUserActiveChallengesHeaderData { get; private set; }
		public string ApiPathUserAvailableChallenges { get; private set; }
		public string ApiPathGetChallenges { get; private set; }
		public string ApiPathGetChallenge { get; private set; }
		public string ApiPathUserDevices { get; private set; }
		public string ApiPathValidicIdentity { get; private set; }
		public string ApiPathConnectDevice { get; private set; }
		public string ApiPathDisconnectDevice { get; private set; }
		public string ApiPathActivityFeed { get; private set; }
		public string ApiPathChallengeLeaderboard { get; private set; }
		public string ApiPathJoinLeaveChallenge { get; private set; }
		public string ApiPostBodyJoinLeaveChallenge { get; private set; }
		public string ApiPostBodyHideChallenge { get; private set; }
		public string ApiPathInsertComment { get; private set; }
		public string ApiPostBodyInsertComment { get; private set; }
		public string ApiPathDeleteComment { get; private set; }
		public string ApiPathPostTrackingActivity { get; private set; }
		public string ApiPostBodyPostTrackingActivity { get; private set; }
		public string ApiPostBodyPostPartnerTrackingActivity { get; private set; }
		public string ApiPathDeleteTrackingActivity { get; private set; }
		public string ApiPathUpdatePrivacyToggle { get; private set; }
		public string ApiPathRewards { get; private set; }
		public string ApiPathRewardsAbout { get; private set; }
		public string ApiPathRewardsPointsHistory { get; private set; }
		public string ApiPathRewardsPointsHistoryWithDateRange { get; private set; }
		public string ApiPartialPathImageSize { get; private set; }
		public string ApiPathUserAvatar { get; private set; }
		public string ApiPathTeamAvatar { get; private set; }
		public string ApiPathOutcomesProgram { get; private set; }
		public string ApiPathClaim { get; private set; }
		public string ApiPathConsents { get; private set; }
		public string ApiSurvey { get; set; }
		public string ApiSurveyHistory { get; set; }
		public string ApiGraphDisplaySettings { get; set; }
		public string ApiRecommendation { get; set; }
		public string AzureApiBaseUrl { get; private set; }
		public string BrandedLoginUrl { get; private set; }
		public string HomeUrl { get; private set; }
		public string LearningCompleteUrl { get; private set; }
		public string LogOutRedirectUrl { get; private set; }
		public string LogOutUrl { get; private set; }
		public string OutcomesUrl { get; private set; }
		/// <summary>
		/// Static, so one value is shared by every ApiConfig instance.
		/// </summary>
		public static string UserAgent { get; set; }
		public static bool ProgramMigratedToLO { get; set; }
		public bool UseHttpClientHandler { get; set; }
		public string DeployingUrl { get; private set; }
		public string WebBaseUrl { get; private set; }
		/// <summary>
		/// Parses WebBaseUrl again on every read, so a null or relative value throws here rather
		/// than when it is set.
		/// </summary>
		public Uri WebBaseUri { get { return new Uri(WebBaseUrl); } }
		public string ApiConsentUrl { get; private set; }
		public string ApiPathCreateChallenge { get; set; }
		public string ApiTestAuthToken { get; private set; }
		public string ApiRecommendations { get; set; }
		public string ApiHabitRecommendation { get; set; }
		public string ApiRecommendationFeedback { get; set; }
		public string ApiActivityRecommendations { get; set; }
		public string ApiGetRecommendationFeedback { get; set; }

		public string CloudFrontHost { get; private set; }
		public string RewardsUrl { get; private set; }
		public string DevicesUrl { get; private set; }
		public string SupportUrl { get; private set; }
		public string LandedorAuthTokenCookieName { get; private set; }
		public string ApiPostRecommendationFeedback { get; set; }

		/// <summary>
		/// Reconfigures this instance in place and returns it for chaining, so other holders of the
		/// same object see the new hosts.
		/// </summary>
		public ApiConfig Fetch(LandedorEnvironment environment)
		{
			SwitchEnvironment(environment);
			return this;
		}

		/// <summary>
		/// Builds a new Production configuration on every get, independent of the instance it is
		/// read from.
		/// </summary>
		public ApiConfig Default
		{
			get
			{
				LandedorEnvironment environment = LandedorEnvironment.Staging;
				environment = LandedorEnvironment.Production;
				return new ApiConfig(environment);
			}
		}

		/// <summary>
		/// Only the three listed environments change anything; any other value leaves Environment
		/// and the hosts as they were. ApiLoginBaseUrl is set per environment here, but the
		/// base-URL override does not touch it.
		/// </summary>
		private void SwitchEnvironment(LandedorEnvironment newEnvironment)
		{
			switch (newEnvironment)
			{
				case LandedorEnvironment.Dev:
					Environment = LandedorEnvironment.Dev;
					ApiBaseUrl = "https://api.dev.example/";
					ApiLoginBaseUrl = "https://api.dev.example/identity/connect/authorize";
					LearningApiBaseUrl = "https://learning.dev.example/";
					WebBaseUrl = "https://web.dev.example/";
					CloudFrontHost = "https://cdn.dev.example/";
					AzureApiBaseUrl = "https://gateway.dev.example/";
					break;
				case LandedorEnvironment.Staging:
					Environment = LandedorEnvironment.Staging;
					ApiBaseUrl = "https://api.staging.example/";
					ApiLoginBaseUrl = "https://api.staging.example/identity/connect/authorize";
					LearningApiBaseUrl = "https://learning.staging.example/";
					WebBaseUrl = "https://web.staging.example/";
					CloudFrontHost = "https://cdn.staging.example/";
					AzureApiBaseUrl = "https://gateway.staging.example/";
					break;
				case LandedorEnvironment.Production:
					Environment = LandedorEnvironment.Production;
					ApiBaseUrl = "https://api.production.example/";
					ApiLoginBaseUrl = "https://api.production.example/identity/connect/authorize";
					LearningApiBaseUrl = "https://learning.production.example/";
					WebBaseUrl = "https://web.production.example/";
					CloudFrontHost = "https://cdn.production.example/";
					AzureApiBaseUrl = "https://gateway.production.example/";
					break;
			}
			// Must run after the switch, or the environment's hosts would replace the override
			// value.
			UseBaseUrlSetting();
		}

		/// <summary>
		/// When LANDEDOR_BASE_URL is set, every host points at that one server, in any environment.
		/// </summary>
		private void UseBaseUrlSetting()
		{
			string baseUrl = System.Environment.GetEnvironmentVariable("LANDEDOR_BASE_URL");
			if (!string.IsNullOrEmpty(baseUrl))
			{
				ApiBaseUrl = LearningApiBaseUrl = WebBaseUrl = CloudFrontHost = AzureApiBaseUrl = baseUrl;
			}
		}

		/// <summary>
		/// Chains to the parameterless constructor first, so the staging defaults are overwritten
		/// by the requested environment and then by the override.
		/// </summary>
		public ApiConfig(LandedorEnvironment newEnvironment) : this()
		{
			SwitchEnvironment(newEnvironment);
		}

		/// <summary>
		/// Environment keeps its default enum value here. WebBaseUrl, CloudFrontHost and
		/// AzureApiBaseUrl stay null unless SwitchEnvironment or LANDEDOR_BASE_URL sets them.
		/// </summary>
		public ApiConfig()
		{
			ApiRequestTimeoutMilliseconds = 60000;

			ApiBaseUrl = "https://api.staging.example/";
			LearningApiBaseUrl = "https://learning.staging.example/";
			// Staging until the environment switch points it at that environment's API host.
			ApiLoginBaseUrl = "https://api.staging.example/identity/connect/authorize";
			ApiPathDeviceAuthCallback = "Auth/OAuth.aspx";
			ApiConsentUrl = "information/api/user/consents";

			// The body templates are string.Format patterns: "{{" and "}}" produce literal braces
			// and {n} are placeholders. For example, formatting with 5, 2, "Join", "true" gives
			// {"Id":5,"Type":2,"ActionType":"JoinChallenge","PrivacyFlag":true,"Details":{"StartValue":"0"}
			// }. {3} is unquoted, so it must already be JSON such as true or false.
			ApiPostBodyJoinLeaveChallenge
				= "{{" +
					"\"Id\":{0}," +
					"\"Type\":{1}," +
					"\"ActionType\":\"{2}Challenge\"," +
					"\"PrivacyFlag\":{3}," +
					"\"Details\":" +
					"{{" +
						"\"StartValue\":\"0\"" +
					"}}" +
				" }}";

			// Unlike the join/leave template, {2} supplies the whole ActionType with no
			// "Challenge" suffix.
			ApiPostBodyHideChallenge
				= "{{" +
					"\"Id\":{0}," +
					"\"Type\":{1}," +
					"\"ActionType\":\"{2}\"" +
				"}}";

			// Type is fixed at 4. The comment's owner Id is {3}, after the three Details values.
			ApiPostBodyInsertComment
				= "{{" +
					"\"ActionType\":\"Comment\"," +
					"\"Details\":{{\"ActivityId\":{0},\"Date\":\"{1}\",\"Value\":\"{2}\"}}," +
					"\"Id\":{3}," +
					"\"Type\":4" +
				"}}";

			// Takes nine arguments, {0} to {8}. Details.Id is fixed at 0 and Activity is empty;
			// Id, Type and PrivacyFlag go in unquoted.
			ApiPostBodyPostTrackingActivity
				= "{{" +
					"\"Id\":{0}," +
					"\"Type\":{1}," +
					"\"ActionType\":\"Tracker\"," +
					"\"PrivacyFlag\":{2}," +
					"\"Details\":" +
					"{{" +
						"\"Id\":0," +
						"\"Activity\":\"\"," +
						"\"Type\":\"{3}\"," +
						"\"Unit\":\"{4}\"," +
						"\"Date\":\"{5}\"," +
						"\"Timestamp\":\"{6}\"," +
						"\"Value\":\"{7}\"," +
						"\"Comment\":\"{8}\"" +
					"}}" +
				"}}";

			// Same as the tracking body, plus a tenth argument {9} placed unquoted as
			// IntegrationPartnerId.
			ApiPostBodyPostPartnerTrackingActivity
				= "{{" +
					"\"Id\":{0}," +
					"\"Type\":{1}," +
					"\"ActionType\":\"Tracker\"," +
					"\"PrivacyFlag\":{2}," +
					"\"Details\":" +
					"{{" +
						"\"Id\":0," +
						"\"Activity\":\"\"," +
						"\"Type\":\"{3}\"," +
						"\"Unit\":\"{4}\"," +
						"\"Date\":\"{5}\"," +
						"\"Timestamp\":\"{6}\"," +
						"\"Value\":\"{7}\"," +
						"\"Comment\":\"{8}\"" +
					"}}," +
					"\"IntegrationPartnerId\":{9}" +
				"}}";

			ApiPartialPathImageSize = "?size={0}";
			// Takes the id, then the size: formatting with "42" and 100 gives
			// "images/avatar/42?size=100".
			ApiPathUserAvatar = "images/avatar/{0}?size={1}";
			ApiPathTeamAvatar = "images/team/{0}?size={1}";


			OutcomesUrl = "rewards/about-outcomes";

			// The survey-based paths below are copied from ApiSurvey once, during construction.
			// Setting ApiSurvey later does not update them.
			ApiSurvey = "survey";
			ApiGraphDisplaySettings = ApiSurvey + "/display";
			ApiSurveyHistory = ApiSurvey + "/history";
			ApiRecommendation = ApiSurvey + "/recommendation";
			ApiRecommendations = ApiSurvey + "/recommendations";

			ApiRecommendationFeedback = "recommendations/feedback";
			// Built from ApiRecommendations, so it comes out as
			// "survey/recommendations/activities".
			ApiActivityRecommendations = ApiRecommendations + "/activities";
			// Formatting with 7 and "habit" gives "recommendations/feedback?id=7&type=habit".
			ApiGetRecommendationFeedback = ApiRecommendationFeedback + "?id={0}&type={1}";
			ApiPathCreateChallenge = ApiSurvey + "/activities/provisionactivity";

			// Uses an app URL scheme rather than a path relative to any host.
			LearningCompleteUrl = "landedor://LearningCompleteDone";
			BrandedLoginUrl = "brandedlogin.aspx";
			HomeUrl = "home";
			LogOutUrl = "logout.aspx";
			DeployingUrl = "deploying";
			RewardsUrl = "rewards/browse-rewards";
			DevicesUrl = "user/settings.aspx?tab=6";
			SupportUrl = "Dashboard/Support#dash-search-panel";
			// Lets LANDEDOR_BASE_URL replace the staging defaults even when no environment is
			// chosen.
			UseBaseUrlSetting();
		}
	}

}
