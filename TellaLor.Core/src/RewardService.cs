/*
 * Keeps a list of rewards and a current reward, refreshed through the base class when an auth
 * token arrives. GetRewards fetches the rewards, publishes them and then picks the current one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Landedor.ApiClient;
using Landedor.ApiClient.Model;

namespace TellaLor.Core
{
    public class RewardService : ResourceServiceBase, IRewardService
    {
        private IApiClient ApiClient;

        private List<Reward> rewards;
        public List<Reward> Rewards
        {
            get { return rewards; }
            protected set { this.SetProperty(ref rewards, value, OnPropertyChanged); }
        }

        private Reward currentReward;
        public Reward CurrentReward
        {
            get { return currentReward; }
            protected set { this.SetProperty(ref currentReward, value, OnPropertyChanged); }
        }

        public RewardService(IApiClient apiClient, IUserAuthInfo userAuthInfo, IBatchUpdatesService batchUpdatesService)
            : base(userAuthInfo, batchUpdatesService)
        {
            ApiClient = apiClient;
        }

        protected override void UpdateData()
        {
            base.UpdateData();
            // The returned task is not awaited, so UpdateData returns before the rewards arrive.
            GetRewards();
        }

        private async Task<List<Reward>> GetRewards()
        {
            List<Reward> rewards = await ApiClient.GetRewardsAsync();
            Rewards = rewards;

            // The current reward is the incomplete one with the lowest LevelOrder; with level 1
            // complete and levels 2 and 3 incomplete, level 2 is chosen.
            Reward firstIncomplete = rewards?
                .Where(r => r.Status != RewardStatus.Complete)
                .OrderBy(r => r.LevelOrder)
                .FirstOrDefault();
            if (firstIncomplete == null)
            {
                // When every reward is complete, the highest level is used; a null list leaves
                // CurrentReward null.
                firstIncomplete = rewards?
                    .OrderByDescending(r => r.LevelOrder)
                    .FirstOrDefault();
            }
            CurrentReward = firstIncomplete;

            return Rewards;
        }
    }
}
