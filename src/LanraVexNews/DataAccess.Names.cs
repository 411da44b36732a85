using System;
using System.Data;
using System.Data.SqlClient;

namespace EvriRen.Modules.LanraVexNews
{
    public static partial class DataAccess
    {
        #region Article next/previous: procedure, parameter and column names (NewsDataDB.GetArticleNextPrevious)

        // Each parameter name is the one the same Params_GetArticles value goes out under in the
        // other list procedures (QuasaRia_GetAllContent).
        public const string ljob_GetArticleNextPrevious = "QuasaRia_GetArticleNextPrevious";
        public const string FldjofPortalID = "@PortalID";
        public const string FldjofModuleID = "@ModuleID";
        public const string UserID_Field = "@UserID";
        public const string jolf_ArticleID = "@ArticleID";
        public const string lkll_OrderByColumnName = "@OrderByColumnName";
        public const string liof_OrderByDirection = "@OrderByDirection";
        public const string OrderByCustomFieldID = "@OrderByCustomFieldID";
        public const string EventsDateRangeType = "@EventsDateRangeType";
        public const string EventsFromDate = "@EventsFromDate";
        public const string EventsToDate = "@EventsToDate";
        public const string FldjofOuterModuleID = "@OuterModuleID";
        public const string lfc_CategoryID = "@OnlyOneCategory";
        public const string jolf_Featured = "@Featured";
        public const string lol_ShowAllAuthors = "@ShowAllAuthors";
        public const string FldioFilterByAuthor = "@FilterByAuthor";
        public const string FldioFilterByGroupID = "@FilterByGroupID";
        public const string lol_FilterByTags = "@FilterByTags";
        public const string iolol_FilterByArticles = "@FilterByArticles";
        public const string ioioFilterByDNNUserID = "@FilterByDNNUserID";
        public const string FldioFilterByDNNGroupID = "@FilterByDNNGroupID";
        public const string FldlfEditOnlyAsOwner = "@EditOnlyAsOwner";
        public const string FldlfUserCanApprove = "@UserCanApprove";
        public const string lif_TransrateToLanguage = "@LocaleCode";
        public const string CachImage = "@IsSocialInstance";
        public const string CachImageSize = "@FirstOrderBy";
        public const string EditOnlyAsOwner = "@Perm_ViewAllCategores";
        public const string CachImages = "@Perm_EditAllCategores";
        public const string liol_AdminOrSuperUser = "@AdminOrSuperUser";
        public const string CategoryFilterType = "@CategoryFilterType";
        public const string FldliofPermissionSettingsSource = "@PermissionSettingsSource";
        public const string FldloFillterSettingsSource = "@FillterSettingsSource";
        public const string HideUnlocalizedItems = "@HideUnlocalizedItems";
        public const string NewsFilterCategories = "@NewsFilterCategories";
        public const string FldloNewsFilterAuthors = "@NewsFilterAuthors";
        public const string NewsFilterGroups = "@NewsFilterGroups";
        public const string FilterByTagID = "@FilterByTagID";
        public const string AdminFuturePostsVisible = "@AdminFuturePostsVisible";
        public const string FilterByCustomFields = "@FilterByCustomFields";
        public const string FldlofIsPortalSharing = "@IsPortalSharing";
        public const string liof_CanEditAllContent = "@CanEditAllContent";
        public const string FldlofQueryPermissionsPerArticles = "@QueryPermissionsPerArticles";
        public const string FldlofQueryModulePermissions = "@QueryModulePermissions";

        public const string ioio_ArticleID = "ArticleID";
        public const string llof_ArticleTabId = "ArticleTabId";
        public const string Fldllkl_ArticleTitle = "ArticleTitle";
        public const string llkl_ArticleIdentifier = "ArticleIdentifier";
        public const string ioll_ArticleUrlWithTab = "ArticleUrlWithTab";
        public const string llol_ArticleUrl = "ArticleUrl";
        public const string iiof_ArticleStartDate = "ArticleStartDate";

        #endregion

        #region News module of a portal

        /// <summary>
        /// The id, as text, of the first news module placed on a page of the portal, or an empty
        /// string when it has none. The RSS import keys the articles it adds to it.
        /// </summary>
        public static string GetnewsModuleID(int portalId)
        {
            string owner = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand command = new SqlCommand("SELECT TOP 1 TabModules.ModuleID FROM " + owner + "TabModules INNER JOIN " +
                    owner + "ModuleDefinitions ON TabModules.ModuleDefID = ModuleDefinitions.ModuleDefID INNER JOIN " +
                    owner + "Tabs ON TabModules.TabID = Tabs.TabID WHERE ModuleDefinitions.FriendlyName = @FriendlyName AND Tabs.PortalID = @PortalID ORDER BY TabModules.ModuleID", connection))
                {
                    command.Parameters.Add("@FriendlyName", SqlDbType.NVarChar, 128).Value = "LanraVexnews";
                    command.Parameters.Add("@PortalID", SqlDbType.Int).Value = portalId;
                    return Convert.ToString(command.ExecuteScalar());
                }
            }
        }

        #endregion

        #region Log categories

        // The kinds of log entry that callers pass as the third argument of LogException. It is an
        // int, as the 1 most callers pass; LogException writes every entry the same way.
        public static class NewsLogType { public const int Error = 1; }
        public static class WslLogType { public const int Error_Logging = 1; }
        public static class Priority { public const int Medium = 1; }
        public static class WhereLog { public const int DALViewOrList = 1; }
        public static class ExceptionLogSeverity { public const int LOG_TO_DNN_EVENT_LOGS = 1; }
        public static class ErrorLogType { public const int SQLException = 1; }

        #endregion
    }
}
