// Stand-in for TweetSharp (client of a remote service; plain stand-in that sends nothing): only what the module calls.
namespace TweetSharp
{
    public class SendTweetOptions
    {
        public string Status { get; set; }
    }
}
