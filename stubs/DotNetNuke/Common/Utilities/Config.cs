// Stand-in for DNN (the host program; plain stand-in): only what the module calls.
using System.Configuration;

namespace DotNetNuke.Common.Utilities
{
    public class Config
    {
        /// <summary>The connection string named "SiteSqlServer" in web.config, or null.</summary>
        public static string GetConnectionString()
        {
            var setting = ConfigurationManager.ConnectionStrings["SiteSqlServer"];
            return setting == null ? null : setting.ConnectionString;
        }
    }
}
