// Stand-in for DNN (the host program; plain stand-in): only what the module calls.
// Builds plain "Default.aspx?tabid=N&..." links: the tab's id comes first, then the parameters
// that the path carries, either as a query ("?a=1&b=2") or as "/name/value" pairs. Without a
// portal alias the link is resolved against the application path; with one it is absolute.
using System;
using System.Collections.Generic;
using System.Web;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Tabs;

namespace DotNetNuke.Services.Url.FriendlyUrl
{
    public class FriendlyUrlProvider
    {
        private static readonly FriendlyUrlProvider _instance = new FriendlyUrlProvider();

        public static FriendlyUrlProvider Instance()
        {
            return _instance;
        }

        public string FriendlyUrl(TabInfo tab, string path)
        {
            return FriendlyUrl(tab, path, "Default.aspx", (string)null);
        }

        public string FriendlyUrl(TabInfo tab, string path, string pageName)
        {
            return FriendlyUrl(tab, path, pageName, (string)null);
        }

        public string FriendlyUrl(TabInfo tab, string path, string pageName, PortalSettings settings)
        {
            return FriendlyUrl(tab, path, pageName, settings == null ? null : settings.DefaultPortalAlias);
        }

        public string FriendlyUrl(TabInfo tab, string path, string pageName, string portalAlias)
        {
            var parameters = new List<string>();
            if (tab != null)
            {
                parameters.Add("tabid=" + tab.TabID);
            }
            string query = path ?? "";
            int start = query.IndexOfAny(new[] { '?', '&' });
            string pathPart = start < 0 ? query : query.Substring(0, start);
            query = start < 0 ? "" : query.Substring(start + 1);
            string[] segments = pathPart.Split(new[] { '/', '~' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i + 1 < segments.Length; i += 2)
            {
                AddParameter(parameters, segments[i] + "=" + segments[i + 1]);
            }
            foreach (string pair in query.Split(new[] { '&', '?' }, StringSplitOptions.RemoveEmptyEntries))
            {
                AddParameter(parameters, pair);
            }
            string url = "Default.aspx" + (parameters.Count > 0 ? "?" + string.Join("&", parameters) : "");
            if (!string.IsNullOrEmpty(portalAlias))
            {
                return "http://" + portalAlias.TrimEnd('/') + "/" + url;
            }
            string appPath = HttpRuntime.AppDomainAppVirtualPath ?? "/";
            return appPath.TrimEnd('/') + "/" + url;
        }

        private static void AddParameter(List<string> parameters, string pair)
        {
            // The tab's own id stands first already.
            if (!pair.StartsWith("tabid=", StringComparison.OrdinalIgnoreCase))
            {
                parameters.Add(pair);
            }
        }
    }
}
