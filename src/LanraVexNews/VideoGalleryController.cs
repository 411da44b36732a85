/*
 * Defines data holders for video galleries and a controller for gallery display settings kept at
 * portal, module or article scope. GalleryInfo and GalleryInfoPaggingResults carry gallery data.
 * VideoGallerySettings holds display options with built-in defaults. VideoGalleryController reads
 * settings through VideoGalleryDB and creates narrower-scope settings by reading a wider scope,
 * setting ModuleID or ArticleID on that same object and saving it back through
 * InsertUpdateSettings.
 */
using System;
using System.Collections.Generic;

namespace EvriRen.Modules.LanraVexNews
{
    /// <summary>
    /// Mostly public fields rather than properties. ViewAll, EditAll, Active and Approved start
    /// true, the link and news-article title strings start empty, and NewsArticleID starts null.
    /// Dates and counts start at their type defaults, DateTime.MinValue and 0.
    /// </summary>
    [Serializable()]
    public class GalleryInfo
    {
        public int GalleryID { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string GalleryLink = "";
        public DateTime DateCreated;
        public DateTime DateLastModified;
        public DateTime PublishDate;
        public DateTime ExpireDate;
        public int NumberOfViews;
        public bool ViewAll = true;
        public bool EditAll = true;
        public bool CanUserEdit;
        public bool Active = true;
        public bool Approved = true;
        public int MediaToDisplay;
        public int ImagesToDisplay;
        public int VideosToDisplay;
        public int AudiosToDisplay;
        public UserData GalleryOwner;
        public GalleryMedia GalleryImage;
        public int? NewsArticleID = null;
        public string NewsArticleTitle = "";
        public string NewsArticleTitleLink = "";
    }

    /// <summary>
    /// Pairs one list of galleries with a separate total count, so the total can exceed
    /// GalleryInfoList.Count. Neither field is initialised, so GalleryInfoList is null until it is
    /// set.
    /// </summary>
    public class GalleryInfoPaggingResults
    {
        public List<GalleryInfo> GalleryInfoList;
        public int TotalNumberOfGalleriesToDisplay;
    }

    public class VideoGalleryController
    {
        [Serializable()]
        public class VideoGallerySettings
        {
            /// <summary>
            /// These defaults apply to every new instance. With 16 items per page over 4 columns, a
            /// full page fills 4 rows.
            /// </summary>
            private int _Id;
            private int _PortalID;
            /// <summary>
            /// A null ModuleID and ArticleID mean the settings are not tied to a module or article;
            /// the copy methods below set one of them to save a copy at a narrower scope.
            /// </summary>
            private int? _ModuleID = null;
            private int? _ArticleID = null;
            private int _ThumbWidth = 100;
            private int _ThumbHeight = 100;
            private int _ItemsPerPage = 16;
            private int _NumOfColumns = 4;
            private string _GalleryTheme = "NVideo_AccordionNv";
            private bool _ShowTitle = false;
            private bool _ShowDescription = false;

            public int Id
            {
                get { return _Id; }
                set
                {
                    _Id = value;
                }
            }

            public int PortalID
            {
                get { return _PortalID; }
                set
                {
                    _PortalID = value;
                }
            }

            public int? ModuleID
            {
                get { return _ModuleID; }
                set
                {
                    _ModuleID = value;
                }
            }

            public int? ArticleID
            {
                get { return _ArticleID; }
                set
                {
                    _ArticleID = value;
                }
            }

            public int ThumbWidth
            {
                get { return _ThumbWidth; }
                set
                {
                    _ThumbWidth = value;
                }
            }

            public int ThumbHeight
            {
                get { return _ThumbHeight; }
                set
                {
                    _ThumbHeight = value;
                }
            }

            public int ItemsPerPage
            {
                get { return _ItemsPerPage; }
                set
                {
                    _ItemsPerPage = value;
                }
            }

            public int NumOfColumns
            {
                get { return _NumOfColumns; }
                set
                {
                    _NumOfColumns = value;
                }
            }

            public string GalleryTheme
            {
                get { return _GalleryTheme; }
                set
                {
                    _GalleryTheme = value;
                }
            }

            public bool ShowTitle
            {
                get { return _ShowTitle; }
                set
                {
                    _ShowTitle = value;
                }
            }

            public bool ShowDescription
            {
                get { return _ShowDescription; }
                set
                {
                    _ShowDescription = value;
                }
            }
        }

        /// <summary>
        /// Inserts the current Settings instance into the database
        /// </summary>
        /// <param name="VideoGallerySettings"></param>
        public void InsertUpdateSettings(VideoGallerySettings VideoGallerySettings)
        {

            VideoGalleryDB.InsertUpdateSettings(VideoGallerySettings);

        }


        /// <summary>
        /// Copies portal settings to module settings
        /// </summary>
        /// <param name="PortalID"></param>
        /// <param name="ModuleID"></param>
        public void CopySettingsFromPortalToModule(int PortalID, int ModuleID)
        {
            VideoGallerySettings Settings;

            // Reads portal-level settings with both scope keys null, sets only ModuleID and saves.
            // Id and all display values are passed on as read, and nothing is saved when no
            // settings come back.
            Settings = GetSettings(PortalID, null, null);

            if (Settings != null)
            {
                Settings.ModuleID = ModuleID;
                InsertUpdateSettings(Settings);
            }            
        }

        /// <summary>
        /// Copies portal settings to article settings
        /// </summary>
        /// <param name="PortalID"></param>
        /// <param name="ArticleID"></param>
        public void CopySettingsFromPortalToArticle(int PortalID, int ArticleID)
        {
            VideoGallerySettings Settings;

            Settings = GetSettings(PortalID, null, null);

            if (Settings != null)
            {
                // ModuleID stays null from the portal read, so the saved copy is keyed by portal
                // and article only.
                Settings.ArticleID = ArticleID;
                InsertUpdateSettings(Settings);
            }
                
        }

        /// <summary>
        /// Copies portal and module settings to article settings
        /// </summary>
        /// <param name="PortalID"></param>
        /// <param name="ModuleID"></param>
        /// <param name="ArticleID"></param>
        public void CopySettingsFromModuleToArticle(int PortalID, int ModuleID, int ArticleID)
        {
            VideoGallerySettings Settings;

            // Reads module-level settings, so the saved copy carries both this ModuleID and the
            // new ArticleID.
            Settings = GetSettings(PortalID, ModuleID, null);

            if (Settings != null)
            {
                Settings.ArticleID = ArticleID;
                InsertUpdateSettings(Settings);
            }    
        }

        /// <summary>
        /// Gets portal settings or module settings of not null
        /// </summary>
        /// <param name="PortalID"></param>
        /// <param name="ModuleID"></param>
        /// <param name="ArticleID"></param>
        public VideoGallerySettings GetSettings(int PortalID, int? ModuleID, int? ArticleID)
        {

            // Pure pass-through: which record is returned for a given mix of null and non-null
            // keys is decided by VideoGalleryDB.
            return VideoGalleryDB.GetSettings(PortalID, ModuleID, ArticleID);

        }

        public VideoGallerySettings GetSettingsByControl(int PortalID, int ModuleID, int ArticleID)
        {
            // Requires all three IDs and calls VideoGalleryDB.GetSettingsByControl rather than
            // GetSettings.
            return VideoGalleryDB.GetSettingsByControl(PortalID, ModuleID, ArticleID);
        }
    }
}
