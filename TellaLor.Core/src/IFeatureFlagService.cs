/*
 * Declares a feature-flag store that raises property-change notifications, exposes a Ready task,
 * reads one flag's status, and updates either all flags or one.
 */
using System.ComponentModel;
using System.Threading.Tasks;
using Landedor.ApiClient.Model;

namespace TellaLor.Core
{
    public interface IFeatureFlagService : INotifyPropertyChanged
    {
        Task Ready { get; }

        FeatureFlags Flags { get; }

        bool GetFlagStatus(FeatureFlags feature);

        void UpdateFeatureFlags();

        Task UpdateFeatureFlag(FeatureFlags feature);
    }
}
