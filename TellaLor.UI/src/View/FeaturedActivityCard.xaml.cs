/*
 * Card view for a featured activity bound through BindingContext. A click logs an analytics event,
 * then routes to the challenge page if the user has joined, otherwise to the explore page.
 */
using Autofac;
using Landedor.ApiClient;
using Landedor.ApiClient.Analytics;
using Landedor.ApiClient.Model;
using TellaLor.Core;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TellaLor.UI.View
{
    public partial class FeaturedActivityCard : ContentView
    {
        FeaturedActivity ViewModel
        {
            get
            {
                // Yields null unless BindingContext is a FeaturedActivity, and Handle_Clicked
                // reads it without a check, so the card must be bound before a click.
                return BindingContext as FeaturedActivity;
            }
        }

        ILoggerManager Logger;
        IRouter Router;

        public FeaturedActivityCard()
        {
            // Services are resolved from the shared container before InitializeComponent, so they
            // are set before any handler wired in markup can run.
            Logger = AppSettings.Instance.IoCContainer.Resolve<ILoggerManager>();
            Router = AppSettings.Instance.IoCContainer.Resolve<IRouter>();
            InitializeComponent();
        }

        void Handle_Clicked(object sender, EventArgs e)
        {
            string viewType = ViewModel.Joined ? "FeaturedActivityTrackButton" : "FeaturedActivityViewButton";
            Logger.TrackEvent(LogEnums.Category.Dashboard.ToString(), viewType, ViewModel.ChallengeId.ToString());
			DeepLink deepLink = new DeepLink(ViewModel.Joined ? DeepLink.Locations.ChallengePage : DeepLink.Locations.ExplorePage, ViewModel.ChallengeId) ;
			Router.Open(deepLink.ToString(), null);
        }
    }
}
