// Stand-in for DNN (the host program; plain stand-in): only what the module calls.
// DNN calls these on a module's business controller to export and import a module's content.
namespace DotNetNuke.Entities.Modules
{
    public interface IPortable
    {
        string ExportModule(int moduleId);

        void ImportModule(int moduleId, string content, string version, int userId);
    }
}
