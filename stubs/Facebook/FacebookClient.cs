// Stand-in for the Facebook client (a remote service; plain stand-in that sends nothing): only what the module calls.

namespace Facebook
{
    /// <summary>
    /// A Facebook Graph client for one access token. It sends nothing: a post completes at once
    /// with no result.
    /// </summary>
    public class FacebookClient
    {
        public FacebookClient(string accessToken)
        {
        }

        public object Post(string path, object parameters)
        {
            return null;
        }
    }
}
