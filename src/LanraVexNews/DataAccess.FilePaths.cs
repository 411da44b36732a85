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
        /// The folder of the files that signed-in users add: the users' content folder, the only
        /// one the code names.
        /// </summary>
        public static string GetAuthenticatedUsersFilesPhysicalPath(int portalId)
        {
            return GetUsersContentPhysicalPath(portalId);
        }
    }
}
