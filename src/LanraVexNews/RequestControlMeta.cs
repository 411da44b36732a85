/*
 * Carries the news control type, tab id, module id, a show-all-categories flag and an optional
 * localization file location, and splits that location into a folder path and a file name. The
 * second constructor chains to the first and then sets the location. LocalizationFilePath depends
 * on LocalizationFileName, so both read the same stored location.
 */
using DotNetNuke.Entities.Tabs;
using System;
using System.Web;
using System.Web.UI;

namespace EvriRen.Modules.LanraVexNews
{
    /// <summary>
    /// Managed Info to pass into Url Providers to create new Urls for the Newsmodule
    /// </summary>
    public class RequestControlMeta
    {
        public RequestControlMeta(NewsControlType newsControlType, int tabId, int moduleId, bool showAllCategories) 
        {
            TabId = tabId;
            ModuleId = moduleId;
            ShowAllCategories = showAllCategories;
            NewsControlType = newsControlType;
        }

        public RequestControlMeta(NewsControlType newsControlType, int tabId, int moduleId, bool showAllCategories, string localizationFileLocation)
            : this(newsControlType, tabId, moduleId, showAllCategories)
        {
            LocalizationFileLocation = localizationFileLocation;
        }

        NewsControlType _newsControlType;
        public NewsControlType NewsControlType { get { return _newsControlType; } set { _newsControlType = value; } }

        int _tabId;
        public int TabId { get { return _tabId; } set { _tabId = value; } }

        int _moduleId;
        public int ModuleId { get { return _moduleId; } set { _moduleId = value; } }    

        bool _showAllCategories;
        public bool ShowAllCategories { get { return _showAllCategories; } set { _showAllCategories = value; } }

        string _localizationFileLocation;
        public string LocalizationFileLocation { get { return _localizationFileLocation; } set { _localizationFileLocation = value; } }

        public string LocalizationFilePath
        {
            get
            {
                // A null or empty location yields an empty path instead of failing on StartsWith.
                if (string.IsNullOrEmpty(LocalizationFileLocation)) { return string.Empty; }

                string path = LocalizationFileLocation;
                // A leading slash is dropped so the returned folder path is relative.
                if (LocalizationFileLocation.StartsWith("/"))
                {
                    path = LocalizationFileLocation.Substring(1);
                }

                // Every occurrence of the file name is removed, leaving the folder; for
                // "/App_LocalResources/View.ascx.resx" this gives "App_LocalResources/".
                return path.Replace(LocalizationFileName, string.Empty);
            }
        }

        public string LocalizationFileName
        {
            get
            {
                if (string.IsNullOrEmpty(LocalizationFileLocation)) { return string.Empty; }

                // Returns the text after the last directory separator, so a location ending in "/"
                // gives an empty name.
                return System.IO.Path.GetFileName(LocalizationFileLocation);
            }
        }
    }
}
