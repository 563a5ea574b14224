/*
 * Declares a settable list of featured activities whose changes can be observed through
 * INotifyPropertyChanged.
 */
using Landedor.ApiClient.Model;
using System.Collections.Generic;
using System.ComponentModel;

namespace TellaLor.Core
{
    public interface IFeaturedActivitiesService : INotifyPropertyChanged
    {
        List<FeaturedActivity> FeaturedActivities { get; set; }
    }
}
