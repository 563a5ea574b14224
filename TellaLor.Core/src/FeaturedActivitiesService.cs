/*
 * Keeps the featured activities list from the API and raises a property change when a base-class
 * data refresh replaces it.
 */
using Landedor.ApiClient;
using Landedor.ApiClient.Api.Request;
using Landedor.ApiClient.Model;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.ComponentModel;

namespace TellaLor.Core
{
    public class FeaturedActivitiesService : ResourceServiceBase, IFeaturedActivitiesService, INotifyPropertyChanged
    {
        List<FeaturedActivity> featuredActivities;

        public List<FeaturedActivity> FeaturedActivities
        {
            get { return featuredActivities; }
            set { this.SetProperty(ref featuredActivities, value, OnPropertyChanged); }
        }

        private IApiClient ApiClient;

        public FeaturedActivitiesService(IApiClient apiClient, IUserAuthInfo userAuthInfo, IBatchUpdatesService batchUpdatesService) : base(userAuthInfo, batchUpdatesService)
        {
            this.ApiClient = apiClient;
        }

        protected override void UpdateData()
        {
            base.UpdateData();
            // Not awaited, so UpdateData returns before the list arrives, and any exception from
            // the request stays inside the returned task.
            UpdateFeaturedActivities();
        }

        private async Task UpdateFeaturedActivities()
        {
            // The list is replaced as a whole, never merged.
            FeaturedActivities = await ApiClient.GetFeaturedActivities();
        }
    }
}
