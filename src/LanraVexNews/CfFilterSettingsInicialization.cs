/*
 * A small holder for one boolean flag; it has no logic, so any value assigned through the property
 * is returned unchanged.
 */
using System.Runtime.CompilerServices;
using System.Web;
using System.Web.Caching;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.XPath;
using DotNetNuke.Entities.Tabs;

namespace EvriRen.Modules.LanraVexNews
{
    public sealed class CfFilterSettingsInicialization
    {
        /// <summary>
        /// Backing field for the property; a bool defaults to false, so a new instance reports
        /// false until the property is set.
        /// </summary>
        private bool isPortalFilterSettingsSource;

        /// <summary>
        /// Indicates whether the filter settings are taken from the portal-wide source.
        /// </summary>
        public bool IsPortalFilterSettingsSource
        {
            get
            {
                return isPortalFilterSettingsSource;
            }
            set
            {
                isPortalFilterSettingsSource = value;
            }
        }
    }
}
