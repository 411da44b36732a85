using System.Globalization;
using System.IO;
using System.Web.Hosting;

namespace Host
{
    /// <summary>
    /// One request to the site. The page is a path under the site (DesktopModules/...); it is served
    /// whole as the request's path, not split into a page and path info. With a body it is a POST.
    /// </summary>
    internal sealed class SiteRequest : SimpleWorkerRequest
    {
        private readonly string path;
        private readonly string contentType;
        private readonly byte[] body;

        public SiteRequest(string page, string query, TextWriter output, string contentType, byte[] body)
            : base(page, query, output)
        {
            path = "/" + page.TrimStart('/');
            this.contentType = contentType;
            this.body = body;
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

        public override string GetHttpVerbName()
        {
            return body == null ? "GET" : "POST";
        }

        public override string GetKnownRequestHeader(int index)
        {
            if (body != null && index == HeaderContentType)
                return contentType;
            if (body != null && index == HeaderContentLength)
                return body.Length.ToString(CultureInfo.InvariantCulture);
            return base.GetKnownRequestHeader(index);
        }

        public override byte[] GetPreloadedEntityBody()
        {
            return body;
        }

        public override int GetPreloadedEntityBodyLength()
        {
            return body == null ? 0 : body.Length;
        }

        public override bool IsEntireEntityBodyIsPreloaded()
        {
            return true;
        }
    }
}
