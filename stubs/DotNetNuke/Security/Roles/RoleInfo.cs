// Stand-in for DNN (the host program; plain stand-in): only what the module calls.
namespace DotNetNuke.Security.Roles
{
    public class RoleInfo
    {
        public int RoleID { get; set; }
        public int PortalID { get; set; }
        public string RoleName { get; set; }
    }
}
