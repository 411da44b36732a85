// Stand-in for DNN (the host program; plain stand-in): only what the module calls.
namespace DotNetNuke.UI.Skins
{
    public class SkinController
    {
        /// <summary>The folder name of the skins.</summary>
        public static string RootSkin
        {
            get { return "Skins"; }
        }

        /// <summary>The folder name of the containers.</summary>
        public static string RootContainer
        {
            get { return "Containers"; }
        }
    }
}
