using System.Data;
using DotNetNuke.Entities.Modules;
using EvriRen.Utilities;

namespace EvriRen.Modules.LanraVexNews
{
    public static partial class SettingsDB
    {
        #region Settings DB

        /// <summary>
        /// Reports whether a portal already has a settings row.
        /// </summary>
        public static bool SettingsRecordExist(int portalId)
        {
            // GetNewsPortalSettings (SettingsDB.PortalSettingsRead.cs) returns null when the portal has no row.
            return GetNewsPortalSettings(portalId) != null;
        }

        // GetNewsPortalSettings, InsertUpdateNewsPortalSettings, GetNewsModuleSettings and
        // InsertUpdateNewsModuleSettings stand in the other SettingsDB files, which hold their SQL.

        /// <summary>
        /// Returns null when no row exists (GetNewsModuleSettings in SettingsDB.ModuleSettingsRead.cs), so a copy can
        /// tell a missing source apart.
        /// </summary>
        public static SettingsController.NewsModuleSettings GetNewsModuleSettingsForCopy(int moduleId)
        {
            return GetNewsModuleSettings(moduleId);
        }

        /// <summary>
        /// Reads one module's settings scoped to a portal, combined with that portal's settings,
        /// and may return null.
        /// </summary>
        public static SettingsController.NewsModuleSettings GetNewsModuleSettingsFromPortal(int portalId, int moduleId)
        {
            return new SettingsController().GetModuleSettings(GetNewsPortalSettings(portalId), moduleId, false);
        }

        #endregion



        // Filter by article: its seven members stand in SettingsDB.ArticleFiltersAndEmails.cs.
    }
}
