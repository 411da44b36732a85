using System;
using System.IO;
using Host;

namespace Tests
{
    /// <summary>
    /// The host example's site, started once for the tests that go through its web.config.
    /// </summary>
    internal static class TestSite
    {
        private static readonly Lazy<Site> site = new Lazy<Site>(() =>
            Program.Start(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "Host")));

        public static string Request(string pathAndQuery, string contentType = null, byte[] body = null)
        {
            return site.Value.Request(pathAndQuery, contentType, body);
        }

        public static string Run(params string[] args)
        {
            return site.Value.Run(args);
        }
    }
}
