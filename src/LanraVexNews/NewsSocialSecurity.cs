/*
 * Holds a role's id, name and description as a plain property bag with backing fields and no
 * behaviour of its own.
 */
using System.Data.Common;
using System.Web;
using System.Web.UI.WebControls;
using EvriRen.Modules.LanraVexnews.FrameworkHelpers;
using EvriRen.Modules.LanraVexnews.Library;

namespace EvriRen.Modules.LanraVexNews
{
    public class NewsSocialSecurity
    {
        /// <summary>
        /// RoleID is a non-nullable int, so an unset instance reports 0.
        /// </summary>
        int _roleID;
        public int RoleID
        {
            get { return _roleID; } set { _roleID = value; }
        }
        string _roleName;

        public string RoleName
        {
            get { return _roleName; } set { _roleName = value; }
        }

        string _description;

        public string Description
        {
            get { return _description; } set { _description = value; }
        }
    }
}
