/*
 * Chooses which resource file a control localizes from: a same-named file in a custom subfolder
 * beside the default file when that file exists on disk, otherwise the default path.
 */
using System;
using System.Linq;
using System.Web;
using System.IO;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Services.Localization;
using DotNetNuke.Entities.Users;
using DotNetNuke.Entities.Portals;
using EvriRen.Modules.LanraVexNews;

namespace EvriRen.Modules.LanraVexNews.FrameworkHelpers
{
    public static class LocalizationHelper
    {
        public static string GetResxFile(string controlResxFile, string customResxFolder)
        {
            string customResxFile = String.Empty;

            if (String.IsNullOrEmpty(customResxFolder))
            {
                return controlResxFile;
            }

            // A path with no slash has no folder to insert into, so it is returned as given;
            // controlResxFile must be non-null whenever a custom folder is set.
            if (controlResxFile.Contains("/"))
            {
                string rootPath = controlResxFile.Substring(0, controlResxFile.LastIndexOf("/"));
                string relativeFilePath = controlResxFile.Substring(controlResxFile.LastIndexOf("/") + 1);

                // "~/App_LocalResources/View.ascx" with folder "Custom" becomes
                // "~/App_LocalResources/Custom/View.ascx"; the existence check appends ".resx" but
                // the returned path does not.
                customResxFile = rootPath + "/" + customResxFolder + "/" + relativeFilePath;
                if (
                    File.Exists(
                        System.Web.Hosting.HostingEnvironment.MapPath(customResxFile + (!customResxFile.EndsWith(".resx") ? ".resx" : "")))
                    )
                {
                    return customResxFile;
                }
                else
                {
                    return controlResxFile;
                }
            }
            else
            {
                return controlResxFile;
            }
        }
    }
}
