// Stand-in for DNN (the host program; plain stand-in): only what the module calls.
using System.Web;
using System.Web.UI;

namespace DotNetNuke.Web.Client.ClientResourceManagement
{
    /// <summary>A script include on the page; renders its script element.</summary>
    public class DnnJsInclude : Control
    {
        public string FilePath { get; set; }
        public int Priority { get; set; }
        public string ForceProvider { get; set; }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<script type=\"text/javascript\" src=\"" + HttpUtility.HtmlAttributeEncode(ResolveUrl(FilePath)) + "\"></script>");
        }
    }
}
