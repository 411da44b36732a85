// Stand-in for DNN (the host program; plain stand-in): only what the module calls.
namespace DotNetNuke.Services.FileSystem
{
    public interface IFolderInfo
    {
        int FolderId { get; }
        bool IsStorageSecure { get; }
    }
}
