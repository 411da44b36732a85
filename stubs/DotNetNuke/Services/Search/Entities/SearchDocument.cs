// Stand-in for DNN (the host program; plain stand-in): only what the module calls.
using System;

namespace DotNetNuke.Services.Search.Entities
{
    public class SearchDocument
    {
        public string UniqueKey { get; set; }
        public int PortalId { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public int AuthorUserId { get; set; }
        public string Body { get; set; }
        public string QueryString { get; set; }
        public DateTime ModifiedTimeUtc { get; set; }
    }
}
