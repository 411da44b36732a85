// Stand-in for DNN (the host program; plain stand-in): only what the module calls.
namespace DotNetNuke.Application
{
    public class DotNetNukeContext
    {
        public static DotNetNukeContext Current { get; } = new DotNetNukeContext();

        public Application Application { get; } = new Application();
    }
}
