/*
 * Loads a portal record by id and derives a path to its home directory that always ends with the
 * same fixed separator, so callers can append names to it. Both values are set once in a
 * constructor and are read-only afterwards.
 */
namespace EvriRen.Modules.LanraVexNews.Common.View
{
    public class SharingInfo
    {
        private DotNetNuke.Entities.Portals.PortalInfo portalInfoValue;
        private string homeDirectoryValue;

        public SharingInfo(int PortalID, string ApplicationPath)
        {
            RuntimeSupport.RuntimeInitializer.Initialize();
            portalInfo = new DotNetNuke.Entities.Portals.PortalController().GetPortal(PortalID);
            // An ApplicationPath of length 0 or 1 is ignored, so only a longer value is put in
            // front of the separator and the portal's own home directory.
            if (ApplicationPath.Length > 1)
            {
                HomeDirectory = ApplicationPath + QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(3230) + portalInfo.HomeDirectory;
            }
            else
            {
                HomeDirectory = QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(3230) + portalInfo.HomeDirectory;
            }

            // The separator is appended only when it is missing, so the result ends with it
            // whether or not the portal's path did.
            if (!HomeDirectory.EndsWith(QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(3230)))
                HomeDirectory += QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(3230);
        }

        /// <summary>
        /// Same as the other constructor, but with no application path in front.
        /// </summary>
        public SharingInfo(int PortalID)
        {
            RuntimeSupport.RuntimeInitializer.Initialize();
            portalInfo = new DotNetNuke.Entities.Portals.PortalController().GetPortal(PortalID);
            HomeDirectory = QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(3230) + portalInfo.HomeDirectory;
            if (!HomeDirectory.EndsWith(QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(3230)))
                HomeDirectory += QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(3230);
        }

        public DotNetNuke.Entities.Portals.PortalInfo portalInfo
        {
            get
            {
                return portalInfoValue;
            }

            // Private setters keep both values fixed after construction.
            private set
            {
                portalInfoValue = value;
            }
        }

        public string HomeDirectory
        {
            get
            {
                return homeDirectoryValue;
            }

            private set
            {
                homeDirectoryValue = value;
            }
        }
    }
}
