// Stand-in for DNN (the host program; plain stand-in): only what the module calls.
namespace DotNetNuke.Services.FileSystem
{
    internal class FolderInfo : IFolderInfo
    {
        public int FolderId { get; set; }
        public int PortalId { get; set; }
        public string FolderPath { get; set; }

        /// <summary>Folders on disk are standard folders, not secure ones.</summary>
        public bool IsStorageSecure
        {
            get { return false; }
        }
    }
}
