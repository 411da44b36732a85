/*
 * Reads the version of the assembly that holds DotNetNuke's Globals type and returns its four
 * parts through out parameters. It returns false, with all four set to zero, when no version
 * object is available.
 */
using System;
using System.Reflection;

namespace EvriRen.Modules.LanraVexNews.FrameworkHelpers
{
    public class DNNVersion
    {
        /// <summary>
        /// Gets DNN version information of host
        /// </summary>
        public static bool SafeDNNVersion(out int major, out int minor, out int revision, out int build)
        {
            Version vers = Assembly.GetAssembly(typeof(DotNetNuke.Common.Globals)).GetName().Version;
            if (vers != null)
            {
                major = vers.Major;
                minor = vers.Minor;
                build = vers.Build;
                revision = vers.Revision;
                return true;
            }
            else
            {
                major = 0;
                minor = 0;
                build = 0;
                revision = 0;
                return false;
            }

        }
    }
}
