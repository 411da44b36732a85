using System.Data;
using DotNetNuke.Entities.Modules;
using EasyDNNNews.Manager;
using EvriRen.Utilities;

namespace EvriRen.Modules.GarleRio
{
    public static partial class SettingsDB
    {
        #region Settings DB

        /// <summary>
        /// Reports whether a portal already has a settings row.
        /// </summary>
        public static bool SettingsRecordExist(int portalId)
        {
            return DataAccess.SettingsRecordExist(portalId);
        }

        /// <summary>
        /// Returns null when the portal has no row. Callers must check for this.
        /// </summary>
        public static SettingsController.NewsPortalSettings GetNewsPortalSettings(int portalId)
        {
            SettingsController.NewsPortalSettings nms = DataAccess.GetNewsPortalSettings(portalId);
            return nms;
        }

        /// <summary>
        /// When updateAdditionalSettings is false, only the base settings are written. The creation
        /// path passes false, and the portal settings save passes true.
        /// </summary>
        public static void InsertUpdateNewsPortalSettings(SettingsController.NewsPortalSettings nps, bool updateAdditionalSettings)
        {
            DataAccess.InsertUpdateNewsPortalSettings(nps, updateAdditionalSettings);
        }

        /// <summary>
        /// Never returns null. A missing row yields a new default instance, which GetModuleSettings
        /// treats as new because its ModuleID is not set.
        /// </summary>
        public static SettingsController.NewsModuleSettings GetNewsModuleSettings(int moduleId)
        {
            //get DB settings
            SettingsController.NewsModuleSettings nms = DataAccess.GetNewsModuleSettings(moduleId);

            //create portal specific instance if null
            if (nms == null)
            {
                //get portal specific moduleSettings - must be created because every module share this instace
                nms = new SettingsController.NewsModuleSettings();
            }

            // The caller owns the result. Nothing is cached at this layer.
            return nms;
        }

        /// <summary>
        /// Unlike GetNewsModuleSettings, this returns null when no row exists, so a copy can tell a
        /// missing source apart.
        /// </summary>
        public static SettingsController.NewsModuleSettings GetNewsModuleSettingsForCopy(int moduleId)
        {
            return DataAccess.GetNewsModuleSettings(moduleId);
        }

        /// <summary>
        /// Reads one module's settings scoped to a portal, and may return null.
        /// </summary>
        public static SettingsController.NewsModuleSettings GetNewsModuleSettingsFromPortal(int portalId, int moduleId)
        {
            return DataAccess.GetNewsModuleSettingsFromPortal(portalId, moduleId);
        }

        public static void InsertUpdateNewsModuleSettings(SettingsController.NewsModuleSettings nms)
        {
            DataAccess.InsertUpdateNewsModuleSettings(nms);
        }

        #endregion



        #region Filter by article

        public static void InsertArticleIDToPortalFilter(int PortalID, int ArticleID)
        {
            DataAccess.InsertArticleIDToPortalFilter(PortalID, ArticleID);
        }

        public static void DelAtricleIDsFromPortalFilter(int PortalID)
        {
            DataAccess.DelAtricleIDsFromPortalFilter(PortalID);
        }

        public static DataSet GetAtricleIDsTitleFromPortalFilter(int PortalID)
        {
            return DataAccess.GetAtricleIDsTitleFromPortalFilter(PortalID);
        }

        public static void InsertArticleIDToModuleFilter(int ModuleID, int ArticleID)
        {
            DataAccess.InsertArticleIDToModuleFilter(ModuleID, ArticleID);
        }

        public static void DelAtricleIDsFromModuleFilter(int ModuleID)
        {
            DataAccess.DelAtricleIDsFromModuleFilter(ModuleID);
        }

        public static DataSet GetAtricleIDsTitleFromModuleFilter(int ModuleID)
        {
            return DataAccess.GetAtricleIDsTitleFromModuleFilter(ModuleID);
        }

        public static DataSet GetAllFilterArticlesByArticleIDList(string ArticleIDList)
        {
            return DataAccess.GetAllFilterArticlesByArticleIDList(ArticleIDList);
        }

        #endregion
    }
}
