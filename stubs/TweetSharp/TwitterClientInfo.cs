// Stand-in for TweetSharp (client of a remote service; plain stand-in that sends nothing): only what the module calls.
namespace TweetSharp
{
    /// <summary>
    /// Client details handed to a TwitterService.
    /// </summary>
    public class TwitterClientInfo
    {
    }
}
