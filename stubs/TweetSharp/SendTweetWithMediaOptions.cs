// Stand-in for TweetSharp (client of a remote service; plain stand-in that sends nothing): only what the module calls.
using System.Collections.Generic;
using System.IO;

namespace TweetSharp
{
    public class SendTweetWithMediaOptions
    {
        public string Status { get; set; }
        public IDictionary<string, Stream> Images { get; set; }
    }
}
