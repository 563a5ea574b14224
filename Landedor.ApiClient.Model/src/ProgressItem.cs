/*
 * A progress period with individual and team values. It is either parsed from JSON with both
 * bounds moved to local time, or created as an open-ended default.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Landedor.ApiClient.Model
{
    public class ProgressItem
    {
		public DateTime StartDate { get; private set; }
		public DateTime EndDate { get; private set; }
		public double Value { get; set; }
        public double TeamValue { get; set; }

		private ProgressItem()
		{
		}

		public static ProgressItem FromJson(JObject jobj)
		{

			return new ProgressItem{
				StartDate = jobj.Get<DateTime>("Start").FromServer(),
				EndDate = jobj.Get<DateTime>("End").FromServer(),
				Value = jobj.Get<double>("Value"),
                TeamValue = jobj.Get<double>("TeamValue")
			};
		}

        /// <summary>
        /// Spanning DateTime.MinValue to DateTime.MaxValue makes ContainsDate true for every date.
        /// </summary>
        public static ProgressItem GetDefaultProgressItem()
        {
            return new ProgressItem{
                StartDate = DateTime.MinValue,
                EndDate = DateTime.MaxValue,
                Value = 0.0,
                TeamValue = 0.0
            };
        }

        /// <summary>
        /// Compares calendar dates only, inclusive at both ends, so a period ending 5 March at
        /// 09:00 still contains 5 March at 23:00.
        /// </summary>
        public bool ContainsDate(DateTime dateToCheck)
        {
            bool start = dateToCheck.Date >= this.StartDate.Date;
            bool end = dateToCheck.Date <= this.EndDate.Date;

            return start && end;
        }
    }
}
