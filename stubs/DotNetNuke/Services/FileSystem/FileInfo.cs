// Stand-in for DNN (the host program; plain stand-in): only what the module calls.
namespace DotNetNuke.Services.FileSystem
{
    internal class FileInfo : IFileInfo
    {
        public int FileId { get; set; }
        public int FolderId { get; set; }
        public int PortalId { get; set; }
        public string RelativePath { get; set; }
    }
}
