// Stand-in for DNN (the host program; plain stand-in): only what the module calls.
namespace DotNetNuke.Entities.Portals
{
    public class PortalAliasInfo
    {
        public int PortalID { get; set; }
        public string HTTPAlias { get; set; }
        public bool IsPrimary { get; set; }
    }
}
