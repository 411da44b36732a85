// Stand-in for TweetSharp (client of a remote service; plain stand-in that sends nothing): only what the module calls.
namespace TweetSharp
{
    public class TwitterUser
    {
        public long Id { get; set; }
        public string ScreenName { get; set; }
    }
}
