/*
 * Static helpers for timestamps, week checks, string tweaks, random picks and a lazily built list
 * of updating message keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Landedor.ApiClient.Model;

namespace TellaLor.Core
{
	public static class Utilities
	{
		private static List<string> updatingMessages;

		public static string Timestamp()
		{
			// The parts are not zero-padded, so 9:05:03.007 prints as "9:5:3:7"; DateTime.Now is
			// read four times.
			return DateTime.Now.Hour + ":" + DateTime.Now.Minute + ":" + DateTime.Now.Second + ":" + DateTime.Now.Millisecond;
		}

		public static bool IsDateInCurrentWeek(DateTime date, DateTime currentDate)
		{
			// Weeks run Monday to Sunday: a Wednesday maps to 2, so the week starts two days
			// earlier; only dates are compared, never times.
			var startOfWeek = currentDate.Date.AddDays(-1 * GetDayOfWeek(currentDate.DayOfWeek));
			var endOfWeek = startOfWeek.Date.AddDays(7).AddSeconds(-1);
			return date.Date >= startOfWeek.Date && date.Date <= endOfWeek.Date;
		}

		public static int GetDayOfWeek(DayOfWeek dayOfWeek)
		{
			if (dayOfWeek == DayOfWeek.Sunday)
				return 6;
			else
				return ((int)dayOfWeek) - 1;
		}

		public static string UppercaseFirstLetter(string s)
		{
			if (string.IsNullOrWhiteSpace(s))
				return s;

			char firstChar = s[0];
			string suffix = "";
			if (s.Length > 1)
				suffix = s.Substring(1);

			return System.Char.ToUpper(firstChar) + suffix;
		}

		public static string CleanString(string s)
		{
			// Only double quotes get a backslash; a null string throws.
			return s.Replace("\"", "\\\"");
		}

		public static string GetRandomEntry(List<string> entries)
		{
			Random rnd = new Random();
			// An empty list makes Next(0) return 0, and indexing then throws
			// ArgumentOutOfRangeException.
			int rndSelection = rnd.Next(entries.Count);
			return entries[rndSelection];
		}

		public static bool HasItems<T>(this List<T> itemList)
		{
			return (itemList?.Count ?? 0) > 0;
		}

        #region Updating
        public static List<string> UpdatingMessages
        {
            get
            {
                if (updatingMessages == null)
                {
                    // Built once, on first read, as "updating0" through "updating35", 36 entries
                    // in all.
                    updatingMessages = BuildUpdatingMessages();
                }
                return updatingMessages;
            }
            private set => updatingMessages = value;
        }

        private static List<string> BuildUpdatingMessages()
        {
            var messages = new List<string>();
            for (int i = 0; i < 36; i++)
            {
                messages.Add("updating" + i);
            }
            return messages;
        }
        #endregion
    }
}
