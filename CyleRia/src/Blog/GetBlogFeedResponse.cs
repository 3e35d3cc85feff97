/*
 * Deserialization target for the blog feed, whose JSON is an object keyed by string with one post
 * per value. FeedAsList drops the keys and sorts the posts newest first by their integer creation
 * timestamp.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace CyleRia.Blog
{
    public class GetBlogFeedResponse : Dictionary<string, BlogFeedItem>
    {
        public List<BlogFeedItem> FeedAsList() => Values.OrderByDescending(i=> i.CreatedTimestamp).ToList();
    }

    public class BlogFeedItem
    {
        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("subTitle")]
        public string SubTitle { get; set; }

        [JsonProperty("url")]
        public string Url { get; set; }

        /// <summary>
        /// Compared as a plain integer in FeedAsList, so a larger value sorts earlier.
        /// </summary>
        [JsonProperty("created")]
        public int CreatedTimestamp { get; set; }

        [JsonProperty("thumbnail")]
        public string ThumbnailUrl { get; set; }

        [JsonProperty("text")]
        public string FullText { get; set; }
    }
}
