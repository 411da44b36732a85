using System.IO;
using System.Web.Hosting;

namespace Host
{
    /// <summary>
    /// One request to the site. The page is a path under the site (DesktopModules/...); it is served
    /// whole as the request's path, not split into a page and path info.
    /// </summary>
    internal sealed class SiteRequest : SimpleWorkerRequest
    {
        private readonly string path;

        public SiteRequest(string page, string query, TextWriter output)
            : base(page, query, output)
        {
            path = "/" + page.TrimStart('/');
        }

        public override string GetUriPath()
        {
            return path;
        }

        public override string GetFilePath()
        {
            return path;
        }

        public override string GetPathInfo()
        {
            return string.Empty;
        }
    }
}
