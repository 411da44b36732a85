/*
 * Reads and writes audio gallery display settings kept at three levels (portal, module and
 * article) by handing each request straight to AudioGalleryDB. The copy methods read the settings
 * of a wider level, put the narrower level's id onto that object and save it back through
 * InsertUpdateSettings. The target level then starts with the source level's stored values. Each
 * copy does nothing when the source level has no settings.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
namespace EvriRen.Modules.LanraVexNews
{
    public class AudioGalleryController
    {
        public AudioGalleryController()
        {
        }

        public void InsertUpdateSettings(AudioGallerySettings audioGallerySettings)
        {
            AudioGalleryDB.InsertUpdateSettings(audioGallerySettings);
        }

        /// <summary>
        /// Reads the portal-level record by passing null for both module and article, then sets
        /// only ModuleID. Id and every other value travel with the object unchanged into
        /// InsertUpdateSettings.
        /// </summary>
        public void CopySettingsFromPortalToModule(int PortalID, int ModuleID)
        {
            AudioGallerySettings settings = GetSettings(PortalID, null, null);
            if (settings != null)
            {
                settings.ModuleID = ModuleID;
                InsertUpdateSettings(settings);
            }
        }

        public void CopySettingsFromPortalToArticle(int PortalID, int ArticleID)
        {
            AudioGallerySettings settings = GetSettings(PortalID, null, null);
            if (settings != null)
            {
                settings.ArticleID = ArticleID;
                InsertUpdateSettings(settings);
            }
        }

        /// <summary>
        /// Unlike the two portal copies, the lookup includes ModuleID, so the article gets the
        /// module's values. ArticleID is then set while ModuleID stays as it was read.
        /// </summary>
        public void CopySettingsFromModuleToArticle(int PortalID, int ModuleID, int ArticleID)
        {
            AudioGallerySettings settings = GetSettings(PortalID, ModuleID, null);
            if (settings != null)
            {
                settings.ArticleID = ArticleID;
                InsertUpdateSettings(settings);
            }
        }

        /// <summary>
        /// Null module or article ids are handed on as they are, which is how the copy methods ask
        /// for a portal-level or module-level record.
        /// </summary>
        public AudioGallerySettings GetSettings(int PortalID, int? ModuleID, int? ArticleID)
        {
            return AudioGalleryDB.GetSettings(PortalID, ModuleID, ArticleID);
        }

        /// <summary>
        /// Takes all three ids as plain ints, so no level can be left out. Which record comes back
        /// is decided by AudioGalleryDB.GetSettingsByControl.
        /// </summary>
        public AudioGallerySettings GetSettingsByControl(int PortalID, int ModuleID, int ArticleID)
        {
            return AudioGalleryDB.GetSettingsByControl(PortalID, ModuleID, ArticleID);
        }

        #region Nested type: AudioGallerySettings

        /// <summary>
        /// Serializable holder for one settings record. A new instance starts with 100 by 100
        /// thumbnails, 16 items per page in 4 columns and the ClassicDialog theme. Title and
        /// description start hidden, and there is no module or article id.
        /// </summary>
        [Serializable]
        public class AudioGallerySettings
        {
            private int _Id;
            private int _PortalID;
            private int? _ModuleID = null;
            private int? _ArticleID = null;
            private int _ThumbWidth = 100;
            private int _ThumbHeight = 100;
            private int _ItemsPerPage = 16;
            private int _NumOfColumns = 4;
            private string _GalleryTheme = "ClassicDialog";
            private bool _ShowTitle;
            private bool _ShowDescription;

            public int Id
            {
                get { return _Id; }
                set { _Id = value; }
            }

            public int PortalID
            {
                get { return _PortalID; }
                set { _PortalID = value; }
            }

            public int? ModuleID
            {
                get { return _ModuleID; }
                set { _ModuleID = value; }
            }

            public int? ArticleID
            {
                get { return _ArticleID; }
                set { _ArticleID = value; }
            }

            public int ThumbWidth
            {
                get { return _ThumbWidth; }
                set { _ThumbWidth = value; }
            }

            public int ThumbHeight
            {
                get { return _ThumbHeight; }
                set { _ThumbHeight = value; }
            }

            public int ItemsPerPage
            {
                get { return _ItemsPerPage; }
                set { _ItemsPerPage = value; }
            }

            public int NumOfColumns
            {
                get { return _NumOfColumns; }
                set { _NumOfColumns = value; }
            }

            public string GalleryTheme
            {
                get { return _GalleryTheme; }
                set { _GalleryTheme = value; }
            }

            public bool ShowTitle
            {
                get { return _ShowTitle; }
                set { _ShowTitle = value; }
            }

            public bool ShowDescription
            {
                get { return _ShowDescription; }
                set { _ShowDescription = value; }
            }
        }

        #endregion
    }
}
