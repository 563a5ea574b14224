/*
 * Converts DateTime values between server time and local time by delegating to a time zone service
 * held in a static property.
 */
using System;

namespace Landedor.ApiClient.Model
{
    public static class DateTimeExtensions
    {
        private static ITimeZoneService timeZoneService { get; set; }

        /// <summary>
        /// On first read the service is taken from Model and cached. A later Model.Configure does
        /// not replace it unless this setter is called.
        /// </summary>
        public static ITimeZoneService TimeZoneService
        {
            get
            {
                if(timeZoneService == null)
                {
                    timeZoneService = Landedor.ApiClient.Model.Model.TimeZoneService;
                }

                return timeZoneService;
            }

            set
            {
                timeZoneService = value;
            }
        }

        public static DateTime FromServer(this DateTime serverDateTime)
        {
            return TimeZoneService.FromServer(serverDateTime);
        }

        public static DateTime ToServer(this DateTime localDateTime)
        {
            return TimeZoneService.ToServer(localDateTime);
        }
    }
}
