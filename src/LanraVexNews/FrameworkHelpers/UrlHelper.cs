/*
 * Builds absolute URLs either from the current request's URL or from the portal's default alias,
 * which is always given the http scheme.
 */
using System;
using System.Web;

using DotNetNuke.Entities.Portals;

namespace EvriRen.Modules.LanraVexNews.FrameworkHelpers
{
    public static class UrlHelper
    {
        public static string GetDefaultPageUrl(HttpContext httpContext)
        {

            Uri defaultPageUri = new Uri(httpContext.Request.Url, string.Empty);
            return defaultPageUri.AbsoluteUri;

        }

        public static string GetResourceAbsoluteUrl(HttpContext httpContext, string relativeUri)
        {

            Uri defaultPageUri = new Uri(httpContext.Request.Url, relativeUri);
            return defaultPageUri.AbsoluteUri;

        }

        public static string GetDefaultPageUrl(PortalSettings portalSettings)
        {
            Uri defaultPageUri = new Uri("http://" + portalSettings.DefaultPortalAlias);
            return defaultPageUri.AbsoluteUri;
        }

        public static string GetResourceAbsoluteUrl(PortalSettings portalSettings, string relativeUri)
        {
            Uri defaultPageUri = new Uri("http://" + portalSettings.DefaultPortalAlias);
            string absoluteUri = defaultPageUri.AbsoluteUri;
            if (!absoluteUri.EndsWith("/")) absoluteUri += "/";
            return absoluteUri + (relativeUri.StartsWith("/") ? relativeUri.Remove(0, 1) : relativeUri);
        }        

    }
}
