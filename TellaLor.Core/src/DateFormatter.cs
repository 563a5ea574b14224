/*
 * Formats dates for display with the current culture: abbreviated month and day without a leading
 * zero, plus the year for reward deadlines, and start and end joined by " - " for ranges; a null
 * deadline gives an empty string.
 */
using System;

namespace TellaLor.Core
{
    public static class DateFormatter
    {
        public static string RewardsDeadline(DateTime? datetime)
        {
            if (datetime != null)
            {
                return ((DateTime)datetime).ToString("MMM %d, yyyy");
            }

            return string.Empty;
        }

        public static string AbbreviatedMonthDay(DateTime datetime)
        {
            return datetime.ToString("MMM %d");
        }

        public static string ChallengeDateRange(DateTime start, DateTime end)
        {
            return string.Format("{0} - {1}", AbbreviatedMonthDay(start), AbbreviatedMonthDay(end));
        }
    }
}
