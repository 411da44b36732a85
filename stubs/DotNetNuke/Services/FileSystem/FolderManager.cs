// Stand-in for DNN (the host program; plain stand-in): only what the module calls.
// Folders are those under each portal's home directory on disk; each gets an id the first time it
// is looked up.
using System;
using System.Collections.Generic;
using System.Linq;

namespace DotNetNuke.Services.FileSystem
{
    public class FolderManager
    {
        private static readonly List<FolderInfo> Folders = new List<FolderInfo>();

        public static FolderManager Instance { get; } = new FolderManager();

        public IFolderInfo GetFolder(int folderId)
        {
            lock (Folders)
                return Folders.FirstOrDefault(f => f.FolderId == folderId);
        }

        internal FolderInfo GetOrAddFolder(int portalId, string folderPath)
        {
            lock (Folders)
            {
                FolderInfo folder = Folders.FirstOrDefault(f => f.PortalId == portalId
                    && string.Equals(f.FolderPath, folderPath, StringComparison.OrdinalIgnoreCase));
                if (folder == null)
                {
                    folder = new FolderInfo { FolderId = Folders.Count + 1, PortalId = portalId, FolderPath = folderPath };
                    Folders.Add(folder);
                }
                return folder;
            }
        }
    }
}
