/*
 * Reads, saves and copies lightbox gallery settings, each of which belongs to a portal and
 * optionally to a module and an article. Every read and write is handed straight to LightBoxDB.
 * The controller itself adds only the copy methods. They fetch a settings record at a broader
 * level, set a narrower ModuleID or ArticleID on it, and save it through InsertUpdateSettings.
 * LightboxSettings is the serializable record passed between these calls, and its constructor
 * supplies the starting values for a new record.
 */
using System;



namespace EvriRen.Modules.LanraVexNews
{
    /// <summary>
    /// Controller for Lightbox gallery
    /// </summary>
    public class LightboxController
    {

        #region "Public"
        /// <summary>
        /// Passes the whole record to LightBoxDB with no checks or changes here, including its Id,
        /// PortalID, ModuleID and ArticleID exactly as they stand.
        /// </summary>
        public void InsertUpdateSettings(LightboxSettings lightboxSettings)
        {
            LightBoxDB.InsertUpdateSettings(lightboxSettings);
        }

        public void CopySettingsFromPortalToModule(int PortalID, int ModuleID)
        {
            // Fetches with both ModuleID and ArticleID null, the same call the portal-to-article
            // copy makes. The returned record keeps its own Id and ArticleID; only ModuleID is
            // replaced below before the save.
            LightboxController.LightboxSettings Settings = this.GetSettings(PortalID, null, null);

            // When nothing comes back for the portal the method just returns: no record is written
            // and no error is raised.
            if (Settings != null)
            {
                Settings.ModuleID = ModuleID;
                this.InsertUpdateSettings(Settings);
            }
        }

        public void CopySettingsFromPortalToArticle(int PortalID, int ArticleID)
        {
            // Same fetch as in CopySettingsFromPortalToModule, but only ArticleID is replaced
            // here. The saved record keeps whatever Id and ModuleID the fetched one had.
            LightboxController.LightboxSettings Settings = this.GetSettings(PortalID, null, null);

            if (Settings != null)
            {
                Settings.ArticleID = ArticleID;
                this.InsertUpdateSettings(Settings);
            }
        }

        public void CopySettingsFromModuleToArticle(int PortalID, int ModuleID, int ArticleID)
        {
            // Fetches with the given module id and a null ArticleID, then sets ArticleID and
            // leaves the fetched ModuleID as returned. For example, calling with module 412 and
            // article 37 saves the module's record with ArticleID 37. A null result skips the
            // save.
            LightboxController.LightboxSettings Settings = this.GetSettings(PortalID, ModuleID, null);

            if (Settings != null)
            {
                Settings.ArticleID = ArticleID;
                this.InsertUpdateSettings(Settings);
            }
        }




        /// <summary>
        /// The nullable ModuleID and ArticleID let callers leave a level out by passing null, as
        /// the copy methods do. Those callers test the result for null before using it.
        /// </summary>
        public LightboxController.LightboxSettings GetSettings(int PortalID, int? ModuleID, int? ArticleID)
        {
            return LightBoxDB.GetSettings(PortalID, ModuleID, ArticleID);
        }

        /// <summary>
        /// Unlike GetSettings, every id here is a plain int, so no level can be left out by passing
        /// null; which record is chosen is decided in LightBoxDB.
        /// </summary>
        public LightboxController.LightboxSettings GetSettingsByControl(int PortalID, int ModuleID, int ArticleID)
        {
            return LightBoxDB.GetSettingsByControl(PortalID, ModuleID, ArticleID);
        }

        #endregion

        #region "Inner Classes"

        //Settings holding class
        [Serializable()]
        public class LightboxSettings
        {
            #region "Fields"
            /// <summary>
            /// Key of the stored record; it is 0 for a new object and is carried unchanged by the
            /// copy methods.
            /// </summary>
            private int _Id;
            private int _PortalID;
            /// <summary>
            /// Together with _ArticleID, a null here marks that level as absent, which is how
            /// GetSettings callers address the broader levels.
            /// </summary>
            private int? _ModuleID;
            private int? _ArticleID;
            private int _ThumbWidth;
            private int _ThumbHeight;
            private int _ItemsPerPage;
            private int _NumOfColumns;
            private string _GalleryTheme;
            private bool _ShowTitle;
            private bool _ShowDescription;
            private bool _ShowLightBoxTitle;
            private bool _ShowLightBoxDescription;
            private bool _Responsive;
            private int _JpegQuality;
            private LightboxResizeMethods _ThumbnailResizeMethod;
            private GalleryLightboxType _GalleryLightbox;
            #endregion

            #region "Constructors"
            /// <summary>
            /// Gives a new record 100 by 100 thumbnails and 16 items per page in 4 columns, so 4
            /// rows per page. Fields not set here keep their type defaults: every flag is false, Id
            /// and PortalID are 0, and ThumbnailResizeMethod is the enum's zero value.
            /// </summary>
            public LightboxSettings()
            {
                //defaults
                this._ModuleID = null;
                this._ArticleID = null;
                this._ThumbWidth = 100;
                this._ThumbHeight = 100;
                this._ItemsPerPage = 16;
                this._NumOfColumns = 4;
                // The theme is a free string; nothing here checks it against a list of themes.
                this._GalleryTheme = "Horizontal";
                this._JpegQuality = 97;
                this._GalleryLightbox = GalleryLightboxType.SocialMediaBoxLite;
            }
            #endregion
            #region "Public Properties"
            public int Id
            {
                get
                {
                    return this._Id;
                }
                set
                {
                    this._Id = value;
                }
            }
            public int PortalID
            {
                get
                {
                    return this._PortalID;
                }
                set
                {
                    this._PortalID = value;
                }
            }
            public int? ModuleID
            {
                get
                {
                    return this._ModuleID;
                }
                set
                {
                    this._ModuleID = value;
                }
            }
            public int? ArticleID
            {
                get
                {
                    return this._ArticleID;
                }
                set
                {
                    this._ArticleID = value;
                }
            }
            public int ThumbWidth
            {
                get
                {
                    return this._ThumbWidth;
                }
                set
                {
                    this._ThumbWidth = value;
                }
            }
            public int ThumbHeight
            {
                get
                {
                    return this._ThumbHeight;
                }
                set
                {
                    this._ThumbHeight = value;
                }
            }
            public int ItemsPerPage
            {
                get
                {
                    return this._ItemsPerPage;
                }
                set
                {
                    this._ItemsPerPage = value;
                }
            }
            public int NumOfColumns
            {
                get
                {
                    return this._NumOfColumns;
                }
                set
                {
                    this._NumOfColumns = value;
                }
            }
            public string GalleryTheme
            {
                get
                {
                    return this._GalleryTheme;
                }
                set
                {
                    this._GalleryTheme = value;
                }
            }
            public bool ShowTitle
            {
                get
                {
                    return this._ShowTitle;
                }
                set
                {
                    this._ShowTitle = value;
                }
            }
            public bool ShowDescription
            {
                get
                {
                    return this._ShowDescription;
                }
                set
                {
                    this._ShowDescription = value;
                }
            }
            public bool ShowLightBoxTitle
            {
                get
                {
                    return this._ShowLightBoxTitle;
                }
                set
                {
                    this._ShowLightBoxTitle = value;
                }
            }
            public bool ShowLightBoxDescription
            {
                get
                {
                    return this._ShowLightBoxDescription;
                }
                set
                {
                    this._ShowLightBoxDescription = value;
                }
            }
            public bool Responsive
            {
                get
                {
                    return this._Responsive;
                }
                set
                {
                    this._Responsive = value;
                }
            }
            public int JpegQuality
            {
                get
                {
                    return this._JpegQuality;
                }
                set
                {
                    this._JpegQuality = value;
                }
            }

            public LightboxResizeMethods ThumbnailResizeMethod
            {
                get
                {
                    return this._ThumbnailResizeMethod;
                }
                set
                {
                    this._ThumbnailResizeMethod = value;
                }
            }

            public GalleryLightboxType GalleryLightbox
            {
                get
                {
                    return this._GalleryLightbox;
                }
                set
                {
                    this._GalleryLightbox = value;
                }
            }

            #endregion
        }

        #endregion
    }
}
