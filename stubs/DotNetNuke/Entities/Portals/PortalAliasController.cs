// Stand-in for DNN (the host program; plain stand-in): only what the module calls.
// Keeps the aliases that PortalController.AddPortal is given.
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace DotNetNuke.Entities.Portals
{
    public class PortalAliasController
    {
        private static readonly List<PortalAliasInfo> Aliases = new List<PortalAliasInfo>();

        internal static void AddAlias(PortalAliasInfo alias)
        {
            lock (Aliases)
            {
                Aliases.RemoveAll(a => a.PortalID == alias.PortalID && a.HTTPAlias == alias.HTTPAlias);
                Aliases.Add(alias);
            }
        }

        internal static string GetPrimaryAlias(int portalId)
        {
            lock (Aliases)
            {
                var alias = Aliases.Where(a => a.PortalID == portalId).OrderByDescending(a => a.IsPrimary).FirstOrDefault();
                return alias == null ? null : alias.HTTPAlias;
            }
        }

        /// <summary>The portal's aliases keyed by their HTTPAlias, primary first.</summary>
        public OrderedDictionary GetPortalAliasByPortalID(int portalId)
        {
            var result = new OrderedDictionary();
            lock (Aliases)
            {
                foreach (var alias in Aliases.Where(a => a.PortalID == portalId).OrderByDescending(a => a.IsPrimary))
                    result[alias.HTTPAlias] = alias;
            }
            return result;
        }
    }
}
