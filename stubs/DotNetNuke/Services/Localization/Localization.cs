// Stand-in for DNN (the host program; plain stand-in): only what the module calls.
// GetString reads the key from the .resx XML file at the given path under the site (first the
// language's own file, "Name.de-DE.resx", then "Name.de.resx", then "Name.resx"); a key that no
// file holds gives null, as in DNN.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Web;
using System.Web.Caching;
using System.Web.Hosting;
using System.Xml;
using DotNetNuke.Entities.Portals;

namespace DotNetNuke.Services.Localization
{
    public class Localization
    {
        public static string GetString(string key, string resourceFileRoot)
        {
            return GetString(key, resourceFileRoot, Thread.CurrentThread.CurrentUICulture.Name);
        }

        public static string GetString(string key, string resourceFileRoot, string language)
        {
            if (string.IsNullOrEmpty(key) || string.IsNullOrEmpty(resourceFileRoot))
            {
                return null;
            }
            // DNN keys without a suffix stand for the ".Text" entry.
            if (key.IndexOf('.') < 0)
            {
                key += ".Text";
            }
            string basePath = MapPath(resourceFileRoot);
            if (basePath.EndsWith(".resx", StringComparison.OrdinalIgnoreCase))
            {
                basePath = basePath.Substring(0, basePath.Length - 5);
            }
            var candidates = new List<string>();
            if (!string.IsNullOrEmpty(language))
            {
                candidates.Add(basePath + "." + language + ".resx");
                int dash = language.IndexOf('-');
                if (dash > 0)
                {
                    candidates.Add(basePath + "." + language.Substring(0, dash) + ".resx");
                }
            }
            candidates.Add(basePath + ".resx");
            foreach (string file in candidates)
            {
                Dictionary<string, string> entries = GetResourceFile(file);
                string value;
                if (entries != null && entries.TryGetValue(key, out value))
                {
                    return value;
                }
            }
            return null;
        }

        /// <summary>The page's language: the request's "language" parameter when it names a culture,
        /// else the portal's default language.</summary>
        public static CultureInfo GetPageLocale(PortalSettings portalSettings)
        {
            HttpContext context = HttpContext.Current;
            string language = context == null ? null : context.Request.QueryString["language"];
            if (string.IsNullOrEmpty(language) && portalSettings != null)
            {
                language = portalSettings.DefaultLanguage;
            }
            try
            {
                return string.IsNullOrEmpty(language) ? Thread.CurrentThread.CurrentCulture : new CultureInfo(language);
            }
            catch (CultureNotFoundException)
            {
                return Thread.CurrentThread.CurrentCulture;
            }
        }

        private static string MapPath(string path)
        {
            // A rooted path whose folder is on disk is a file path already (a "/..." path on Linux).
            bool isFilePath = Path.IsPathRooted(path) && Directory.Exists(Path.GetDirectoryName(path));
            if (!isFilePath && (path.StartsWith("~") || path.StartsWith("/")))
            {
                if (HostingEnvironment.IsHosted)
                {
                    return HostingEnvironment.MapPath(path.StartsWith("/") ? "~" + path : path);
                }
                return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path.TrimStart('~', '/'));
            }
            return path;
        }

        private static Dictionary<string, string> GetResourceFile(string file)
        {
            string cacheKey = "Localization:" + file;
            var entries = HttpRuntime.Cache[cacheKey] as Dictionary<string, string>;
            if (entries != null || !File.Exists(file))
            {
                return entries;
            }
            entries = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var doc = new XmlDocument();
            doc.Load(file);
            foreach (XmlElement data in doc.SelectNodes("/root/data"))
            {
                XmlNode value = data.SelectSingleNode("value");
                entries[data.GetAttribute("name")] = value == null ? "" : value.InnerText;
            }
            HttpRuntime.Cache.Insert(cacheKey, entries, new CacheDependency(file));
            return entries;
        }
    }
}
