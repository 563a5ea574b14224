using System;
using System.Collections.Generic;
using System.Net;
using Landedor.ApiClient.Model;
using Newtonsoft.Json;

namespace Landedor.ApiClient
{
    public class FeaturedActivitiesApiResponse : ApiResponse
    {
        public List<FeaturedActivity> FeaturedActivities = new List<FeaturedActivity>();

        /// <summary>
        /// Any deserialisation failure is reported to the log and swallowed, so callers see either
        /// the parsed list or the empty list it starts with, never an exception.
        /// </summary>
        internal FeaturedActivitiesApiResponse(HttpStatusCode code, string content, ILoggerManager logger)
            : base(code, content)
        {
            try
            {
                FeaturedActivities = JsonConvert.DeserializeObject<List<FeaturedActivity>>(ResponseContent);
            }
            catch (Exception ex)
            {
                logger.Report(ex);
            }
        }
    }
}
