/*
 * Defines two plain data holders pairing users with groups. GroupsAndAuthors carries nullable
 * group and user ids plus their names, and AuthorInGroup links a required user id to an optional
 * group id. Neither class has logic beyond accessors over backing fields.
 */
using System.Data.Common;
using System.Web;
using System.Web.UI.WebControls;
using EvriRen.Modules.LanraVexnews.FrameworkHelpers;
using EvriRen.Modules.LanraVexnews.Library;

namespace EvriRen.Modules.LanraVexNews
{
    public class GroupsAndAuthors
    {
        int? _groupID;
        public int? GroupId
        {
            get { return _groupID; } set { _groupID = value; }
        }
        string _groupName;

        public string GroupName
        {
            get { return _groupName; } set { _groupName = value; }
        }
        int? _userID;
        public int? UserId
        {
            get { return _userID; } set { _userID = value; }
        }
        string _displayName;

        public string DisplayName
        {
            get { return _displayName; } set { _displayName = value; }
        }

        /// <summary>
        /// A null id concatenates as empty text, so UserId 5 with no group gives "UserId: 5 -
        /// GroupId: ".
        /// </summary>
        public override string ToString()
        {
            return "UserId: " + UserId + " - GroupId: " + GroupId;
        }
    }

    public class AuthorInGroup
    {
        int _userID;
        public int UserId
        {
            get { return _userID; } set { _userID = value; }
        }
        int? _groupID;
        public int? GroupId
        {
            get { return _groupID; } set { _groupID = value; }
        }
    }
}
