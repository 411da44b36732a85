// Stand-in for DNN (the host program; plain stand-in): only what the module calls.
namespace DotNetNuke.Services.FileSystem
{
    public interface IFileInfo
    {
        int FileId { get; }
        int FolderId { get; }
        int PortalId { get; }
        /// <summary>The path under the portal's home directory, with "/" between folders.</summary>
        string RelativePath { get; }
    }
}
