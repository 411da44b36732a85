using System.Web;

using System.Data.SqlClient;

using System.Security.Cryptography;
using System.Net.NetworkInformation;

using System.Security.Cryptography.X509Certificates;
using DotNetNuke.Framework;
using DotNetNuke.Framework.Providers;
using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Profile;
using DotNetNuke.Entities.Users;
using DotNetNuke.Entities.Host;

using DotNetNuke.Security;

using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;
using DotNetNuke.Services.Log.EventLog;


using System.Xml.XPath;


using DotNetNuke.Security;
using DotNetNuke.Security.Permissions;
using DotNetNuke.Web.Client.ClientResourceManagement;

namespace EvriRen.Modules.LanraVexNews.DetailsContent
{
    /// <summary>
    /// Builds cache keys for an article shown in the details view. It is a struct with no fields,
    /// so a default instance is enough to call it.
    /// </summary>
    public struct CacheKey
    {
        /// <summary>
        /// Example: portal 0, module 412, article 37 gives
        /// "LanraVexNews-DetailsContentDefault-0-412-37". All three ids are part of the key, so the
        /// same article shown in two modules is cached separately, and entries for one article must
        /// be cleared per module.
        /// </summary>
        public string DetailsContentDefault(int portalId, int moduleId, int articleId)
        {
            return "LanraVexNews-DetailsContentDefault-" + portalId + "-" + moduleId + "-" + articleId;
        }
    }
}
