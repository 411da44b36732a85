// Stand-in for DNN (the host program; plain stand-in): only what the module calls.
using System;

namespace DotNetNuke.Services.Journal
{
    public class CommentInfo
    {
        public int CommentId { get; set; }
        public int JournalId { get; set; }
        public string Comment { get; set; }
        public DateTime DateCreated { get; set; }
        public DateTime DateUpdated { get; set; }
        public int UserId { get; set; }
    }
}
