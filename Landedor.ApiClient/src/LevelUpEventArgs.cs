/*
 * Event data carrying the reward level just earned and the one earned before it; both are set in
 * the constructor and cannot be changed afterwards.
 */
using System;
using TellaLor.ApiClient;
using Landedor.ApiClient.Model;

namespace Landedor.ApiClient
{
    public class LevelUpEventArgs : EventArgs
    {
        public Reward LevelEarned { get; private set; }
        public Reward PreviousLevelEarned { get; private set; }
        #region Constructors
        public LevelUpEventArgs(Reward levelEarned,
                                Reward previousLevelEarned)
        {
            LevelEarned = levelEarned;
            PreviousLevelEarned = previousLevelEarned;
        }
        #endregion
    }
}
