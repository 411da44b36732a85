// Stand-in for DNN (the host program; plain stand-in): only what the module calls.
// Files are those under each portal's home directory on disk (PortalInfo.HomeDirectoryMapPath);
// each gets an id the first time it is looked up.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DotNetNuke.Entities.Portals;

namespace DotNetNuke.Services.FileSystem
{
    public class FileManager
    {
        private static readonly List<FileInfo> Files = new List<FileInfo>();

        public static FileManager Instance { get; } = new FileManager();

        /// <summary>The file at this path under the portal's home directory, or null when there is none.</summary>
        public IFileInfo GetFile(int portalId, string relativePath)
        {
            PortalInfo portal = new PortalController().GetPortal(portalId);
            if (portal == null || string.IsNullOrEmpty(relativePath))
            {
                return null;
            }
            relativePath = relativePath.Replace('\\', '/').TrimStart('/');
            if (!File.Exists(Path.Combine(portal.HomeDirectoryMapPath, relativePath.Replace('/', Path.DirectorySeparatorChar))))
            {
                return null;
            }
            lock (Files)
            {
                FileInfo file = Files.FirstOrDefault(f => f.PortalId == portalId
                    && string.Equals(f.RelativePath, relativePath, StringComparison.OrdinalIgnoreCase));
                if (file == null)
                {
                    int slash = relativePath.LastIndexOf('/');
                    string folderPath = slash < 0 ? "" : relativePath.Substring(0, slash + 1);
                    file = new FileInfo
                    {
                        FileId = Files.Count + 1,
                        FolderId = FolderManager.Instance.GetOrAddFolder(portalId, folderPath).FolderId,
                        PortalId = portalId,
                        RelativePath = relativePath
                    };
                    Files.Add(file);
                }
                return file;
            }
        }

        /// <summary>The file's URL under the portal's home directory.</summary>
        public string GetUrl(IFileInfo file)
        {
            PortalInfo portal = new PortalController().GetPortal(file.PortalId);
            return portal == null ? null : new PortalSettings(portal).HomeDirectory + file.RelativePath;
        }
    }
}
