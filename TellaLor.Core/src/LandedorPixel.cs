/*
 * Thin wrapper that builds one analytics request object from the shared app settings. It forwards
 * screen views, events, custom events, tracker updates and shutdown to that object, and skips each
 * call if the object is null.
 */
using System.Collections.Generic;

namespace TellaLor.Core
{
    public class LandedorPixel
    {
        private TrackAnalyticsApiRequest pixelAPI;

        public LandedorPixel()
        {
            pixelAPI = new TrackAnalyticsApiRequest(AppSettings.Instance);

        }

        public void TrackAnalytics(string screenName, string action = null)
        {
            pixelAPI?.TrackScreenView(screenName);
        }

        public void TrackEvent(string category, string action, string label, string property, double value, List<Dictionary<string, object>> extras)
        {
            pixelAPI?.TrackEvent(category, action, label, property, value, extras);
        }

        public void TrackEvent(string category, string action, List<Dictionary<string, object>> extras)
        {
            pixelAPI?.TrackEvent(category, action, extras);
        }

        public void TrackCustomEvent(string shemaName, List<Dictionary<string, object>> extras)
        {
            pixelAPI?.TrackCustomEvent(shemaName, extras);
        }

        public void UpdateTracker()
        {
            pixelAPI?.UpdateTracker();
        }


        public void Shutdown()
        {
            // Shutdown runs on a thread-pool task that is not awaited, so this method returns
            // before the shutdown finishes.
            System.Threading.Tasks.Task.Run(() =>
            {

                pixelAPI?.Shutdown();
            });

        }

    }
}
