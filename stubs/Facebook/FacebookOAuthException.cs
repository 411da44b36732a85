// Stand-in for the Facebook client (a remote service; plain stand-in that sends nothing): only what the module calls.
using System;

namespace Facebook
{
    /// <summary>
    /// Raised by the Facebook client when the access token is refused.
    /// </summary>
    public class FacebookOAuthException : Exception
    {
    }
}
