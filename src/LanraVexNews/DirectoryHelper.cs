/*
 * Wraps directory creation, deletion and clearing so that any I/O error is swallowed and the call
 * just returns. It also adds DirectoryInfo extension methods that filter a folder's top-level
 * files by extension and an optional name prefix.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace EvriRen.Modules.LanraVexNews
{
    public static class DirectoryHelper
    {
        public static void Create(string directoryPath)
        {
            try
            {
                if (!Directory.Exists(directoryPath))
                {
                    Directory.CreateDirectory(directoryPath);
                }
            }
            catch { }
        }

        public static void Delete(string directoryPath, bool recursive)
        {
            try
            {
                if (Directory.Exists(directoryPath))
                {
                    Directory.Delete(directoryPath, recursive);
                }
            }
            catch { }
        }

        public static void Clear(string directoryPath)
        {
            try
            {
                DirectoryInfo di = new DirectoryInfo(directoryPath);

                foreach (FileInfo file in di.GetFiles())
                {
                    // Clearing the read-only flag first lets the delete succeed on files marked
                    // read-only.
                    file.IsReadOnly = false;
                    file.Delete();
                }
                foreach (DirectoryInfo subDirectory in di.GetDirectories())
                {
                    // The subfolder is emptied recursively first because the parameterless Delete
                    // only removes an empty directory; the root folder itself is kept.
                    Clear(subDirectory.FullName);
                    subDirectory.Delete();
                }
            }
            catch
            {
            }
        }

        public static FileInfo[] GetFiles(this DirectoryInfo directory, string[] extensions)
        {
            // Extensions are lowercased before lookup, so list entries must be lowercase with a
            // leading dot: "Site.CSS" yields ".css" and matches CssExtensions.
            return directory.GetFiles().Where(f => extensions.Contains(f.Extension.ToLower())).ToArray();
        }

        public static FileInfo[] GetFiles(this DirectoryInfo directory, string[] extensions, string fileNamePrefix)
        {
            return directory.GetFiles().Where(f => extensions.Contains(f.Extension.ToLower()) && f.Name.StartsWith(fileNamePrefix, StringComparison.OrdinalIgnoreCase)).ToArray();
        }
    }
}
