// Stand-in for DNN (the host program; plain stand-in): only what the module calls.
// Paths of the site and plain "~/Default.aspx?tabid=N&..." links, resolved against the
// application path.
using System;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Hosting;
using System.Xml;
using DotNetNuke.Entities.Portals;

namespace DotNetNuke.Common
{
    public class Globals
    {
        public enum PerformanceSettings
        {
        }

        public const string glbDefaultPage = "Default.aspx";
        public const string glbImagePath = "~/images/";

        /// <summary>The site's folder on disk, without a separator at its end.</summary>
        public static string ApplicationMapPath
        {
            get
            {
                var path = HostingEnvironment.ApplicationPhysicalPath ?? AppDomain.CurrentDomain.BaseDirectory;
                return path.TrimEnd(Path.DirectorySeparatorChar, '/');
            }
        }

        /// <summary>The site's virtual path: "" at the root, else "/name".</summary>
        public static string ApplicationPath
        {
            get
            {
                var path = HostingEnvironment.ApplicationVirtualPath ?? "/";
                return path == "/" ? string.Empty : path.TrimEnd('/');
            }
        }

        private static int ActiveTabId
        {
            get
            {
                var settings = PortalController.GetCurrentPortalSettings();
                return settings == null || settings.ActiveTab == null ? -1 : settings.ActiveTab.TabID;
            }
        }

        public static string NavigateURL()
        {
            return NavigateURL(ActiveTabId, string.Empty);
        }

        public static string NavigateURL(int tabId)
        {
            return NavigateURL(tabId, string.Empty);
        }

        public static string NavigateURL(string controlKey, params string[] additionalParameters)
        {
            return NavigateURL(ActiveTabId, controlKey, additionalParameters);
        }

        /// <summary>"/Default.aspx?tabid=N", then "&amp;ctl=key" and each non-empty "name=value" parameter.</summary>
        public static string NavigateURL(int tabId, string controlKey, params string[] additionalParameters)
        {
            var url = ApplicationPath + "/" + glbDefaultPage + "?tabid=" + tabId;
            if (!string.IsNullOrEmpty(controlKey))
                url += "&ctl=" + controlKey;
            foreach (var parameter in (additionalParameters ?? new string[0]).Select(p => (p ?? string.Empty).TrimStart('&')).Where(p => p.Length > 0))
                url += "&" + parameter;
            return url;
        }

        public static string UserProfileURL(int userId)
        {
            return NavigateURL(ActiveTabId, string.Empty, "userId=" + userId);
        }

        public static string LoginURL(string returnUrl, bool overrideSetting)
        {
            return NavigateURL("Login", string.IsNullOrEmpty(returnUrl) ? string.Empty : "returnurl=" + returnUrl);
        }

        public static string RegisterURL(string returnUrl, string originalUrl)
        {
            return NavigateURL("Register", string.IsNullOrEmpty(returnUrl) ? string.Empty : "returnurl=" + returnUrl);
        }

        /// <summary>The tracked link to a file or URL: "/LinkClick.aspx?link=...&amp;tabid=N&amp;mid=M".</summary>
        public static string LinkClick(string link, int tabId, int moduleId)
        {
            return ApplicationPath + "/LinkClick.aspx?link=" + HttpUtility.UrlEncode(link) + "&tabid=" + tabId + "&mid=" + moduleId;
        }

        public static string QueryStringEncode(string queryString)
        {
            return HttpUtility.UrlEncode(queryString);
        }

        /// <summary>Parses the XML text and answers its element of that name.</summary>
        public static XmlNode GetContent(string content, string contentType)
        {
            var document = new XmlDocument();
            document.LoadXml(content);
            return document.SelectSingleNode(contentType);
        }
    }
}
