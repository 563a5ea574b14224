using System;

namespace Landedor.ApiClient.Model
{
    /// <summary>
    /// This is the means by which conversions can occur between the UTC time zone the server uses
    /// and the local time zone of users.  This service keeps track of various info to aid with the 
    /// conversions, and also raises an event if it ever detects a significant time change (system clock was changed, or momentum's
    /// time zone was changed) where our users might perceive a daily payout to unexpectedly change.
    /// </summary>
    public interface ITimeZoneService
    {
        /// <summary>
        /// Converts a UTC value from the server into the user's local time; ToServer is the
        /// reverse, and the two should round-trip.
        /// </summary>
        DateTime FromServer(DateTime serverTime);
        DateTime ToServer(DateTime localTime);

        /// <summary>
        /// Lets code other than the service fire SignificantTimeChange, so listeners can refresh
        /// values shown per local day.
        /// </summary>
        void RaiseSignificantTimeChange(SignificantTimeChangeEventArgs eventArgs);
        event EventHandler<SignificantTimeChangeEventArgs> SignificantTimeChange;
    }
}
