// Stand-in for DNN (the host program; plain stand-in): only what the module calls.
namespace DotNetNuke.Application
{
    public class Application
    {
        public string Description { get; set; } = "DNN Platform";
    }
}
