// Stand-in for DNN (the host program; plain stand-in): only what the module calls.
using System;
using System.Xml;

namespace DotNetNuke.Services.Journal
{
    public class JournalItem
    {
        public int PortalId { get; set; }
        public int ProfileId { get; set; }
        public int UserId { get; set; }
        public int ContentItemId { get; set; }
        public string Title { get; set; }
        public int SocialGroupId { get; set; }
        public ItemData ItemData { get; set; }
        public DateTime DateCreated { get; set; }
        public string Summary { get; set; }
        public string Body { get; set; }
        public int JournalTypeId { get; set; }
        public string SecuritySet { get; set; }
        public XmlDocument JournalXML { get; set; }
        public bool CurrentUserLikes { get; set; }
    }
}
