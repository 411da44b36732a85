// Stand-in for the maker's forum module (another assembly; plain stand-in: no forum is installed here): only what the module calls.
using System;
using System.Web;

namespace EvriRen.WebApi.LanraVexsimpleForum.Utilities
{
    /// <summary>
    /// Turns a link of the site into an absolute address, or into its path and query, against
    /// the address of the current request.
    /// </summary>
    public static class URLHelper
    {
        public static string GetAbsoluteURL(string url)
        {
            return new Uri(HttpContext.Current.Request.Url, url).AbsoluteUri;
        }

        public static string GetURLPathAndQuery(string url)
        {
            return new Uri(HttpContext.Current.Request.Url, url).PathAndQuery;
        }
    }
}
