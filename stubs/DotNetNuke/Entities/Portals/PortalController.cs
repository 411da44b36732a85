// Stand-in for DNN (the host program; plain stand-in): only what the module calls.
// Keeps the portals in memory; the host example adds its portal with AddPortal.
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace DotNetNuke.Entities.Portals
{
    public class PortalController : IPortalController
    {
        private static readonly List<PortalInfo> Portals = new List<PortalInfo>();
        private static readonly Dictionary<int, PortalSettings> Settings = new Dictionary<int, PortalSettings>();

        public static IPortalController Instance { get; } = new PortalController();

        /// <summary>Keeps the portal (replacing one of the same id) with its alias, and builds its settings.</summary>
        public static PortalSettings AddPortal(PortalInfo portal, string portalAlias)
        {
            lock (Portals)
            {
                Portals.RemoveAll(p => p.PortalID == portal.PortalID);
                Portals.Add(portal);
                PortalAliasController.AddAlias(new PortalAliasInfo { PortalID = portal.PortalID, HTTPAlias = portalAlias, IsPrimary = true });
                var settings = new PortalSettings(portal);
                Settings[portal.PortalID] = settings;
                return settings;
            }
        }

        /// <summary>The request's portal (HttpContext.Current.Items["PortalSettings"]); without one, the first portal kept.</summary>
        public static PortalSettings GetCurrentPortalSettings()
        {
            var context = HttpContext.Current;
            var current = context == null ? null : context.Items["PortalSettings"] as PortalSettings;
            if (current != null)
                return current;
            lock (Portals)
                return Portals.Count == 0 ? null : Settings[Portals[0].PortalID];
        }

        PortalSettings IPortalController.GetCurrentPortalSettings()
        {
            return GetCurrentPortalSettings();
        }

        public PortalInfo GetPortal(int portalId)
        {
            lock (Portals)
                return Portals.FirstOrDefault(p => p.PortalID == portalId);
        }
    }
}
