/*
 * Declares an observable, read-only source of the reward list and the current reward.
 */
using Landedor.ApiClient.Model;
using System.Collections.Generic;
using System.ComponentModel;

namespace TellaLor.Core
{
    public interface IRewardService : INotifyPropertyChanged
    {
        List<Reward> Rewards { get; }

        Reward CurrentReward { get; }
    }
}
