// Stand-in for the maker's forum module (another assembly; plain stand-in: no forum is installed here): only what the module calls.
using System.Collections.Generic;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using EvriRen.WebApi.LanraVexsimpleForum.Models;

namespace EvriRen.WebApi.LanraVexsimpleForum.DbContext
{
    /// <summary>
    /// The forum's categories. No forum is installed here, so there are none.
    /// </summary>
    public static class CategoryDB
    {
        public static List<CategoryMeta> GetCategories(PortalSettings portalSettings, UserInfo userInfo)
        {
            return new List<CategoryMeta>();
        }
    }
}
