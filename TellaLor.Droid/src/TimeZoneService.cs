/*
 * Converts times between a fixed server time zone and the device's local zone. It re-reads the
 * local zone when told of a significant time change and then notifies subscribers; the zones are
 * static, so every instance shares them.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using Landedor.ApiClient.Model;

namespace TellaLor.Droid
{
    public class TimeZoneService : ITimeZoneService
    {
        protected static TimeZoneInfo serverTimeZone;
        protected static TimeZoneInfo localTimeZone;

        static TimeZoneService()
        {
            serverTimeZone = TimeZoneInfo.FindSystemTimeZoneById("America/Los_Angeles");
            localTimeZone = TimeZoneInfo.Local;
        }

        public event EventHandler<SignificantTimeChangeEventArgs> SignificantTimeChange;

        /// <summary>
        /// Because this is async void, callers cannot await it, and subscribers are raised about
        /// half a second after the call returns.
        /// </summary>
        public async void RaiseSignificantTimeChange(SignificantTimeChangeEventArgs eventArgs)
        {
            //get the system's notion of the day out of date
            CultureInfo.CurrentCulture.ClearCachedData();
            await Task.Delay(500);

            localTimeZone = TimeZoneInfo.Local;

            if (null != SignificantTimeChange)
                SignificantTimeChange(this, eventArgs);

        }

        public DateTime FromServer(DateTime serverTime)
        {
            // Dropping Kind makes ConvertTime read the value as wall-clock time in the source
            // zone; for example, 09:00 server time becomes 12:00 on a device set to New York time.
            var unspecified = DateTime.SpecifyKind(serverTime, DateTimeKind.Unspecified);
            return TimeZoneInfo.ConvertTime(unspecified
                , serverTimeZone
                , localTimeZone );
        }

        public DateTime ToServer(DateTime localTime)
        {
            var unspecified = DateTime.SpecifyKind(localTime, DateTimeKind.Unspecified);
            return TimeZoneInfo.ConvertTime(unspecified
                , localTimeZone
                , serverTimeZone);
        }
    }
}
