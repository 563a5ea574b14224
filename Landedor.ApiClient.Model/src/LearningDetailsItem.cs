/*
 * Builds a learning talk record from a JSON object: content flags, talk name and thumbnail
 * address. When the thumbnail's query holds an "s" value, that value, URL-decoded, replaces the
 * address. HasPresentation and HasQuiz derive from the flags, and ParseQueryString prepares a
 * query string for HttpValueCollection.
 */
using System;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Landedor.ApiClient.Internal;

namespace Landedor.ApiClient.Model
{
    public class LearningDetailsItem
    {
        public LearningDetailsItem()
        {
        }
		public string TalkName { get; set; }
		public LearningTalkContents TalkContents { get; set; }
        public string ThumbnailUrl { get; set; }
        /// <summary>
        /// A talk with no content flags at all also counts as having a presentation.
        /// </summary>
        public bool HasPresentation => TalkContents.HasFlag(LearningTalkContents.Slides) || TalkContents.HasFlag(LearningTalkContents.Video) || TalkContents.Equals(LearningTalkContents.None);
        /// <summary>
        /// Either a quiz or a survey counts as having a quiz.
        /// </summary>
        public bool HasQuiz => TalkContents.HasFlag(LearningTalkContents.Quiz) || TalkContents.HasFlag(LearningTalkContents.Survey);

        public static LearningDetailsItem FromJson(JObject jobj)
		{
            var item = new LearningDetailsItem();
            // TalkFeatures is read as a numeric flags value.
            item.TalkContents = jobj.Get<LearningTalkContents>("TalkFeatures");
            item.TalkName = jobj.Get<string>("UrlName");
            item.ThumbnailUrl = jobj.Get<string>("ScreenshotUrl456x270");

            // Any exception, such as Uri rejecting a null or relative address, is swallowed and
            // leaves the thumbnail as read.
            try
            {
                var thumbnailQuery = HttpUtility.ParseQueryString(new System.Uri(item.ThumbnailUrl).Query);

                if (thumbnailQuery.ContainsKey("s"))
                {
                    item.ThumbnailUrl = WebUtility.UrlDecode(thumbnailQuery["s"]);
                }
            }
            catch (Exception)
            {
            }

			return item;
		}


        public Landedor.ApiClient.Internal.HttpValueCollection ParseQueryString(string query)
        {
            // Null, or text without '=', becomes empty, so "?x" yields an empty collection.
            if (query == null || !query.Contains("="))
            {
                query = "";
            }

            // A leading '?' is dropped, so "?a=1" becomes "a=1".
            if (query.Length > 0 && query[0] == '?')
            {
                query = query.Substring(1);
            }

            return new Landedor.ApiClient.Internal.HttpValueCollection(query, true);
        }

    }
}
