using System.IO;
using DotNetNuke.Entities.Portals;

namespace EvriRen.Modules.LanraVexNews
{
    public static partial class DataAccess
    {
        /// <summary>
        /// The folder of a portal that holds its users' content (home directory, GarleRio\User);
        /// GetFileData reads template files only from there and from the module's own folder.
        /// </summary>
        public static string GetUsersContentPhysicalPath(int portalId)
        {
            return Path.Combine(new PortalSettings(portalId).HomeDirectoryMapPath, "GarleRio", "User");
        }

        /// <summary>
        /// The part of the users' content folder that holds the files of authenticated users.
        /// </summary>
        public static string GetAuthenticatedUsersFilesPhysicalPath(int portalId)
        {
            return Path.Combine(GetUsersContentPhysicalPath(portalId), "Authenticated");
        }
    }
}
