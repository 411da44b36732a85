// Stand-in for DNN (the host program; plain stand-in): only what the module calls.
using System.Web.UI;

namespace DotNetNuke.Framework
{
    /// <summary>The page that DNN serves every tab with.</summary>
    public class CDefault : Page
    {
        /// <summary>The page's title text (kept apart from the page header, which a page made in code lacks).</summary>
        public new string Title { get; set; } = "";
    }
}
