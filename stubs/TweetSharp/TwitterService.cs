// Stand-in for TweetSharp (client of a remote service; plain stand-in that sends nothing): only what the module calls.
namespace TweetSharp
{
    /// <summary>
    /// A Twitter client. It sends nothing: a tweet sent through it returns no status, as when
    /// nothing was posted.
    /// </summary>
    public class TwitterService
    {
        public TwitterService(string consumerKey, string consumerSecret)
        {
        }

        public TwitterService(TwitterClientInfo clientInfo)
        {
        }

        public void AuthenticateWith(string consumerKey, string consumerSecret, string token, string tokenSecret)
        {
        }

        public TwitterStatus SendTweet(SendTweetOptions options)
        {
            return null;
        }

        public TwitterStatus SendTweetWithMedia(SendTweetWithMediaOptions options)
        {
            return null;
        }
    }
}
