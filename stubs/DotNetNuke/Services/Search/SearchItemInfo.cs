// Stand-in for DNN (the host program; plain stand-in): only what the module calls.
using System;

namespace DotNetNuke.Services.Search
{
    public class SearchItemInfo
    {
        public SearchItemInfo(string title, string description, int author, DateTime pubDate, int moduleId,
            string searchKey, string content, string guid, int image)
            : this(title, description, author, pubDate, moduleId, searchKey, content, guid, image, -1)
        {
        }

        public SearchItemInfo(string title, string description, int author, DateTime pubDate, int moduleId,
            string searchKey, string content, string guid, int image, int tabId)
        {
            PubDate = pubDate;
        }

        public DateTime PubDate { get; set; }
    }
}
