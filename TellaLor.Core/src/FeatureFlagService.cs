/*
 * Builds the signed-in user's feature flag set and publishes it through the Flags property with
 * change notification. Each base-class data refresh calls UpdateFeatureFlags. That method grants
 * ActiveTrackerAccess locally from a comma-separated group whitelist chosen by API environment,
 * then asks the API about each tracker feature in turn. The combined bits are assigned to Flags in
 * one step, and the Ready task completes after the first full pass.
 */
using System;
using Landedor.ApiClient;
using Landedor.ApiClient.Api.Request;
using Landedor.ApiClient.Model;
using System.Threading.Tasks;
using System.Linq;
using System.ComponentModel;
using System.Collections.Generic;

namespace TellaLor.Core
{
	public class FeatureFlagService : ResourceServiceBase, IFeatureFlagService, INotifyPropertyChanged
	{
		protected IApiClient apiClient { get; set; }
		protected ApiConfig apiConfig { get; set; }
		public const string WildcardPattern = "*";

		/// <summary>
		/// Stays pending until a refresh finishes, so a blank group code or a request that throws
		/// leaves it pending.
		/// </summary>
		public Task Ready
		{
			get { return ReadyTcs.Task; }
		}

		protected TaskCompletionSource<bool> ReadyTcs = new TaskCompletionSource<bool>();

		FeatureFlags flags;

		public FeatureFlags Flags
		{
			get { return flags; }
			set { this.SetProperty(ref flags, value, OnPropertyChanged); }
		}

		public FeatureFlagService(IApiClient apiClient, ApiConfig apiConfig, IUserAuthInfo userAuthInfo, IBatchUpdatesService batchUpdatesService) : base(userAuthInfo, batchUpdatesService)
		{
			this.apiClient = apiClient;
			this.apiConfig = apiConfig;
		}

		protected override void UpdateData()
		{
			base.UpdateData();
		    UpdateFeatureFlags();
		}

		protected virtual string ActiveTrackerWhiteList
		{
			get
			{
				switch (apiConfig.Environment)
				{
					case LandedorEnvironment.Dev:
						return Config_Debug.ActiveTrackerWhiteList;
					case LandedorEnvironment.Staging:
						return Config_Staging.ActiveTrackerWhiteList;
					case LandedorEnvironment.Production:
					// Production and any environment not listed here fall back to the production
					// whitelist.
					default:
						return Config_Production.ActiveTrackerWhiteList;
				}
			}
		}


		public void UpdateFeatureFlags()
		{
			FeatureFlags newFlags = 0;
            if (string.IsNullOrWhiteSpace(UserAuthInfo.GroupCode))
                return;

			newFlags |= GetActiveTrackerStatus(ActiveTrackerWhiteList) ? FeatureFlags.ActiveTrackerAccess : 0;

		    Task.Run(async () =>
		    {
		        // The requests run one after another; if any of them throws, the task stops before
		        // Flags or Ready is touched.
		        newFlags |= await GetActiveFlag(FeatureFlags.FitBit);
		        newFlags |= await GetActiveFlag(FeatureFlags.AppleHealthKit);
		        newFlags |= await GetActiveFlag(FeatureFlags.GoogleFit);
		        newFlags |= await GetActiveFlag(FeatureFlags.Garmin);
		        newFlags |= await GetActiveFlag(FeatureFlags.Health365);
		        Flags = newFlags;
            ReadyTcs.TrySetResult(true);
		    });
		}

		public async Task UpdateFeatureFlag(FeatureFlags featureFlag)
		{
			var isActive = await GetActiveFlag(featureFlag);
			// OR-ing can only add a bit: an inactive answer comes back as 0 and never clears a
			// flag that is already set.
			Flags |= isActive;
		}

		protected async Task<FeatureFlags> GetActiveFlag(FeatureFlags featureFlag)
		{
			var resp = await apiClient.GetUserFeaturesRequest(featureFlag);
			return resp?.Value == true ? featureFlag : 0;
		}

		/// <summary>
		/// Entries are not trimmed, so with group code DEF the list "ABC, DEF" fails because its
		/// entry is " DEF"; a bare "*" entry admits every group.
		/// </summary>
		protected virtual bool GetActiveTrackerStatus(string whiteList)
		{
			var wl = whiteList.Split(new string[] { "," }, StringSplitOptions.None);

			if (wl.Contains(WildcardPattern))
			{
				return true;
			}

			return wl.Contains(UserAuthInfo.GroupCode, StringComparer.OrdinalIgnoreCase);
		}
		private bool GetMLRecommendationsStatus(string whiteList)
		{
			var wl = whiteList.Split(new string[] { "," }, StringSplitOptions.None);
			if (wl.Contains(WildcardPattern))
			{
				return true;
			}

			return wl.Contains(UserAuthInfo.GroupCode, StringComparer.OrdinalIgnoreCase);
		}

		public bool GetFlagStatus(FeatureFlags feature)
		{
			try
			{
				return Flags.HasFlag(feature);
			}
			catch (KeyNotFoundException e)
			{
				return false;
			}
		}

	}
}
