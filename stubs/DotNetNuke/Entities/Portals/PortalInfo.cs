// Stand-in for DNN (the host program; plain stand-in): only what the module calls.
// The host example fills one and hands it to PortalController.AddPortal.
using System;
using System.IO;
using DotNetNuke.Common;

namespace DotNetNuke.Entities.Portals
{
    public class PortalInfo
    {
        private string _homeDirectory;
        private string _homeDirectoryMapPath;

        public int PortalID { get; set; }
        public string PortalName { get; set; }
        public Guid GUID { get; set; } = Guid.NewGuid();
        public string DefaultLanguage { get; set; } = "en-US";
        public string Email { get; set; }
        public string LogoFile { get; set; }
        public string AdministratorRoleName { get; set; } = "Administrators";
        public int AdministratorRoleId { get; set; } = -1;

        /// <summary>Relative to the site, without slashes at its ends ("Portals/0").</summary>
        public string HomeDirectory
        {
            get { return _homeDirectory ?? "Portals/" + PortalID; }
            set { _homeDirectory = value; }
        }

        /// <summary>The home directory on disk, ending with a separator; the host sets it.</summary>
        public string HomeDirectoryMapPath
        {
            get
            {
                var path = _homeDirectoryMapPath ?? Path.Combine(Globals.ApplicationMapPath, HomeDirectory.Replace('/', Path.DirectorySeparatorChar));
                return path.EndsWith(Path.DirectorySeparatorChar.ToString()) ? path : path + Path.DirectorySeparatorChar;
            }
            set { _homeDirectoryMapPath = value; }
        }
    }
}
