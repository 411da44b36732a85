/*
 * Carries one id and name pair as a plain read/write object, which XmlSerializer writes under a
 * root element named Users.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using DotNetNuke.Framework;
using System.Xml.Serialization;
using DotNetNuke.Security;
using DotNetNuke.Entities.Users;
using DotNetNuke.Security.Permissions;
using System.Runtime.Serialization.Json;
using Newtonsoft.Json.Converters;
using DnnNE = DotNetNuke.Entities;
using ECS = EvriRen.Modules.LanraVexNews;

namespace EvriRen.Modules.LanraVexnews.Administration.Users
{
    [XmlRoot("Users")]
    public sealed class UserListItem
    {
        /// <summary>
        /// Holds -1 until Id is set, so an item built without an id reports -1.
        /// </summary>
        private int _id = -1;
        private string _name = "";

        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
    }
}
