/*
 * Plain data shapes for recommendation payloads, with snake_case names so a default JSON
 * serializer maps keys by name. A RecommendedActivityModel holds the recommendation string and its
 * Metadata. Metadata holds an algorithm number and a Feedback group of four entries: thumbs up,
 * thumbs down, hide for now and join. Each entry carries recommendation and user ids, a type, a
 * rating, a UTC feedback date and a prompt flag.
 */
using System;

namespace Landedor.ApiClient.Model.Recommendation
{
    /// <summary>
    /// ThumbsUp, ThumbsDown, HideForNow and Join have identical members but no shared base type, so
    /// code that handles them must treat each type on its own.
    /// </summary>
    public class ThumbsUp
    {
        public string recommendation_id { get; set; }
        public string recommendation_type { get; set; }
        public string user_id { get; set; }
        public string rating { get; set; }
        public DateTime feedback_date_utc { get; set; }
        public bool prompt { get; set; }
    }

    public class ThumbsDown
    {
        public string recommendation_id { get; set; }
        public string recommendation_type { get; set; }
        public string user_id { get; set; }
        public string rating { get; set; }
        public DateTime feedback_date_utc { get; set; }
        public bool prompt { get; set; }
    }

    public class HideForNow
    {
        public string recommendation_id { get; set; }
        public string recommendation_type { get; set; }
        public string user_id { get; set; }
        public string rating { get; set; }
        public DateTime feedback_date_utc { get; set; }
        public bool prompt { get; set; }
    }

    public class Join
    {
        public string recommendation_id { get; set; }
        public string recommendation_type { get; set; }
        public string user_id { get; set; }
        public string rating { get; set; }
        public DateTime feedback_date_utc { get; set; }
        public bool prompt { get; set; }
    }

    public class Feedback
    {
        public string href { get; set; }
        public ThumbsUp thumbs_up { get; set; }
        public ThumbsDown thumbs_down { get; set; }
        public HideForNow hide_for_now { get; set; }
        public Join join { get; set; }
    }

    public class Metadata
    {
        public Feedback feedback { get; set; }
        public double algorithm { get; set; }
    }

    public class RecommendedActivityModel
    {
        public string recommendation { get; set; }
        public Metadata metadata { get; set; }
    }
}
