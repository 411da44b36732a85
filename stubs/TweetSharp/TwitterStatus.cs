// Stand-in for TweetSharp (client of a remote service; plain stand-in that sends nothing): only what the module calls.
namespace TweetSharp
{
    /// <summary>
    /// A posted tweet and its author.
    /// </summary>
    public class TwitterStatus
    {
        public TwitterUser User { get; set; }
    }
}
