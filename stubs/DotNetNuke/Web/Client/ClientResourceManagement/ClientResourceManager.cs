// Stand-in for DNN (the host program; plain stand-in): only what the module calls.
// Scripts go into the page's "ClientDependencyScripts" control as DnnJsInclude controls (the page's
// ClientScript takes them when the page has no such control); style sheets go into the page header.
using System.Web.UI;
using System.Web.UI.HtmlControls;

namespace DotNetNuke.Web.Client.ClientResourceManagement
{
    public class ClientResourceManager
    {
        public static void RegisterScript(Page page, string filePath, int priority)
        {
            RegisterScript(page, filePath, priority, "");
        }

        public static void RegisterScript(Page page, string filePath, int priority, string provider)
        {
            Control scripts = page.FindControl("ClientDependencyScripts");
            if (scripts == null)
            {
                page.ClientScript.RegisterClientScriptInclude(filePath, page.ResolveUrl(filePath));
                return;
            }
            scripts.Controls.Add(new DnnJsInclude { FilePath = filePath, Priority = priority, ForceProvider = provider });
        }

        public static void RegisterStyleSheet(Page page, string filePath)
        {
            RegisterStyleSheet(page, filePath, 0);
        }

        public static void RegisterStyleSheet(Page page, string filePath, int priority)
        {
            if (page.Header == null)
            {
                return;
            }
            var link = new HtmlLink { Href = filePath };
            link.Attributes["rel"] = "stylesheet";
            link.Attributes["type"] = "text/css";
            page.Header.Controls.Add(link);
        }
    }
}
