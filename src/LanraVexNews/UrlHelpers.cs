/*
 * Turns a relative or application-relative path into an absolute URL built from the current
 * request's scheme, host and port.
 */
using System;
using System.Web;

namespace EvriRen.Modules.LanraVexNews
{
    public class UrlHelpers
    {
        /// <summary>
        /// Make url absolute
        /// </summary>
        public static string ToAbsoluteUrl(HttpRequest request, string relativeUrl)
        {

            // Null, empty and values starting with "http" come back unchanged.
            if (string.IsNullOrEmpty(relativeUrl) || relativeUrl.StartsWith("http"))
            {
                return relativeUrl;
            }

            // "~x" becomes "~/x", which resolves to the application root.
            if (relativeUrl.StartsWith("~"))
            {
                relativeUrl = relativeUrl.StartsWith("~/") ? relativeUrl : relativeUrl.Insert(1, "/");
            }
            else if (!relativeUrl.StartsWith("/"))
            {
                // A bare path such as "news/a" becomes "/news/a".
                relativeUrl = relativeUrl.Insert(0, "/");
            }

            var url = request.Url;
            // The port is left out only when it is 80, so HTTPS on 443 still gets ":443".
            var port = url.Port != 80 ? (":" + url.Port) : string.Empty;

            return string.Format("{0}://{1}{2}{3}", url.Scheme, url.Host, port, VirtualPathUtility.ToAbsolute(relativeUrl));
        }
    }
}
