// Stand-in for DNN (the host program; plain stand-in): only what the module calls.
namespace DotNetNuke.Services.Mail
{
    public enum MailPriority
    {
        Normal
    }
}
