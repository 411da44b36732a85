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
            Title = title;
            Description = description;
            Author = author;
            PubDate = pubDate;
            ModuleId = moduleId;
            SearchKey = searchKey;
            Content = content;
            GUID = guid;
            ImageFileId = image;
            TabId = tabId;
        }

        public string Title { get; set; }
        public string Description { get; set; }
        public int Author { get; set; }
        public DateTime PubDate { get; set; }
        public int ModuleId { get; set; }
        public string SearchKey { get; set; }
        public string Content { get; set; }
        public string GUID { get; set; }
        public int ImageFileId { get; set; }
        public int TabId { get; set; }
    }
}
