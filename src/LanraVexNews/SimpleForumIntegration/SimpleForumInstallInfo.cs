/*
 * Holds install, activation and demo flags plus a version array that the constructor sizes to
 * three zeros.
 */
using System.Web;

namespace EvriRen.Modules.LanraVexNews.SimpleForumIntegration
{
    public class SimpleForumInstallInfo
    {
        public bool IsForumInstalled;
        public bool IsForumActivated;
        public bool IsDemo;
        public bool IsDemoValid;
        public int[] versionField;

        public SimpleForumInstallInfo()
        {
            versionField = new int[3];
        }
    }
}
