// Stand-in for the maker's forum module (another assembly; plain stand-in: no forum is installed here): only what the module calls.
using System;

namespace EvriRen.WebApi.LanraVexsimpleForum.Models
{
    /// <summary>
    /// A forum topic as listed: its text, author, category and comment count.
    /// </summary>
    public class TopicMeta
    {
        public string Title { get; set; }
        public string Description { get; set; }
        public DateTime DateCreatedUtc { get; set; }
        public string UrlSlug { get; set; }
        public int CommentCount { get; set; }
        public int? UserId { get; set; }
        public int CategoryId { get; set; }
    }
}
