// Stand-in for DNN (the host program; plain stand-in): only what the module calls.
namespace DotNetNuke.Services.Social.Notifications
{
    public class Notification
    {
        public int NotificationTypeID { get; set; }
        public bool IncludeDismissAction { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public int SenderUserID { get; set; }
        public string Context { get; set; }
        public string From { get; set; }
    }
}
