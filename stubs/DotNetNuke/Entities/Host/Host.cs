// Stand-in for DNN (the host program; plain stand-in): only what the module calls.
// Host settings kept in memory: a value set here wins, else the appSetting of the same name in
// web.config, else DNN's plain default.
using System;
using System.Collections.Generic;
using System.Configuration;
using DotNetNuke.Common;

namespace DotNetNuke.Entities.Host
{
    public class Host
    {
        private static readonly Dictionary<string, string> Settings = new Dictionary<string, string>();
        private static readonly string InstallGuid = Guid.NewGuid().ToString();

        private static string Get(string name, string defaultValue)
        {
            lock (Settings)
            {
                string value;
                if (Settings.TryGetValue(name, out value))
                    return value;
            }
            return ConfigurationManager.AppSettings[name] ?? defaultValue;
        }

        private static void Set(string name, string value)
        {
            lock (Settings)
                Settings[name] = value;
        }

        /// <summary>The installation's id (an appSetting "GUID", else one made at start).</summary>
        public static string GUID
        {
            get { return Get("GUID", InstallGuid); }
            set { Set("GUID", value); }
        }

        public static string HostEmail
        {
            get { return Get("HostEmail", string.Empty); }
            set { Set("HostEmail", value); }
        }

        public static bool UseFriendlyUrls
        {
            get { return Get("UseFriendlyUrls", "Y") == "Y"; }
            set { Set("UseFriendlyUrls", value ? "Y" : "N"); }
        }

        public static Globals.PerformanceSettings PerformanceSetting
        {
            get { return (Globals.PerformanceSettings)Enum.Parse(typeof(Globals.PerformanceSettings), Get("PerformanceSetting", "3")); }
            set { Set("PerformanceSetting", ((int)value).ToString()); }
        }

        public static string SMTPServer
        {
            get { return Get("SMTPServer", string.Empty); }
            set { Set("SMTPServer", value); }
        }

        /// <summary>"0" none, "1" basic, "2" NTLM.</summary>
        public static string SMTPAuthentication
        {
            get { return Get("SMTPAuthentication", "0"); }
            set { Set("SMTPAuthentication", value); }
        }

        public static string SMTPUsername
        {
            get { return Get("SMTPUsername", string.Empty); }
            set { Set("SMTPUsername", value); }
        }

        public static string SMTPPassword
        {
            get { return Get("SMTPPassword", string.Empty); }
            set { Set("SMTPPassword", value); }
        }

        public static bool EnableSMTPSSL
        {
            get { return Get("SMTPEnableSSL", "N") == "Y"; }
            set { Set("SMTPEnableSSL", value ? "Y" : "N"); }
        }
    }
}
