/*
 * Reads and changes news article data through ADO.NET, using tables and procedures whose names are
 * prefixed by QuasaRiaConnectionManager.GetOwnerAndQualifier(). NewsArticlesRelatedByArticleTags
 * calls one of two stored procedures and maps each returned row to a RelatedArticle. DeleteArticle
 * marks an article deleted with a direct UPDATE. GetViewCategories runs an inline T-SQL batch that
 * decides which category IDs a user may view. Each method gets its own connection from
 * QuasaRiaConnectionManager and disposes it on exit, so they share no state. The first two log and
 * swallow exceptions, while GetViewCategories lets them reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

using DotNetNuke.Entities.Modules;
using DotNetNuke.Services.Tokens;
using DotNetNuke.Entities.Users;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Portals;

using DotNetNuke.Entities.Host;

using EvriRen.Modules.LanraVexNews;

namespace EvriRen.Modules.LanraVexNews
{
    public static partial class NewsDataDB
    {
        /* News Data */
        public static List<RelatedArticle> NewsArticlesRelatedByArticleTags(NewsDataController.Params_ArticlesRelatedByArticleTags p_ifld)
        {
            // Set below from OrderBy: any value starting with "EventStartDate" switches to the
            // events-ordering procedure.
            string prcDBOname;
            List<RelatedArticle> lstToReturn = new List<RelatedArticle>();

            // OrderBy must not be null, because StartsWith would throw here, before the try block,
            // and that exception would reach the caller instead of being logged. For example,
            // "EventStartDate DESC" selects the _EventsOrdering procedure and any other value
            // selects the standard one.
            if (p_ifld.OrderBy.StartsWith("EventStartDate"))
            {
                prcDBOname = QuasaRiaConnectionManager.GetOwnerAndQualifier() + "EU_Articles_Get_RelatedByArticleTags_EventsOrdering";
            }
            else
            {
                prcDBOname = QuasaRiaConnectionManager.GetOwnerAndQualifier() + "EU_Articles_Get_RelatedByArticleTags";
            }

            try
            {
                using (SqlConnection cntn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand cmd = new SqlCommand(prcDBOname, cntn))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        // A timeout of 0 makes ADO.NET wait without limit, so a slow procedure
                        // holds up the calling request instead of failing with a timeout.
                        cmd.CommandTimeout = 0;

                        /* Parametrs */
                        cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = p_ifld.PortalID;
                        cmd.Parameters.Add("@ModuleID", SqlDbType.Int).Value = p_ifld.ModuleID;
                        cmd.Parameters.Add("@UserID", SqlDbType.Int).Value = p_ifld.UserID;
                        cmd.Parameters.Add("@ArticleID", SqlDbType.Int).Value = p_ifld.ArticleID;
                        // NumberOfItems is sent under the procedure's @NumberOfRelItems name.
                        cmd.Parameters.Add("@NumberOfRelItems", SqlDbType.Int).Value = p_ifld.NumberOfItems;

                        // @OrderBy is sent only to the standard procedure; the events procedure
                        // receives no ordering parameter from here.
                        if (!p_ifld.OrderBy.StartsWith("EventStartDate"))
                        {
                            /* SP standar parameter */
                            cmd.Parameters.Add("@OrderBy", SqlDbType.NVarChar, 30).Value = p_ifld.OrderBy;

                        }

                        /* Optional SP prarameters */

                        // @UserCanApprove
                        if (p_ifld.UserCanApprove)
                        {
                            // Each optional parameter is added only when its value differs from
                            // one particular value and is left out otherwise, so whatever the
                            // procedure declares for an omitted parameter applies. UserCanApprove,
                            // Perm_ViewAllCategores, AdminOrSuperUser and HideUnlocalizedItems are
                            // sent only when true, and LocaleCode only when it is not null or
                            // empty.
                            cmd.Parameters.Add("@UserCanApprove", SqlDbType.Bit).Value = p_ifld.UserCanApprove;
                        }

                        // @LocaleCode
                        if (!String.IsNullOrEmpty(p_ifld.LocaleCode))
                        {
                            cmd.Parameters.Add("@LocaleCode", SqlDbType.NVarChar, 20).Value = p_ifld.LocaleCode;
                        }

                        // @Perm_ViewAllCategores
                        if (p_ifld.Perm_ViewAllCategores)
                        {
                            cmd.Parameters.Add("@Perm_ViewAllCategores", SqlDbType.Bit).Value = p_ifld.Perm_ViewAllCategores;
                        }

                        // @AdminOrSuperUser
                        if (p_ifld.AdminOrSuperUser)
                        {
                            cmd.Parameters.Add("@AdminOrSuperUser", SqlDbType.Bit).Value = p_ifld.AdminOrSuperUser;
                        }

                        // @PermissionSettingsSource
                        if (!p_ifld.PermissionSettingsSource)
                        {
                            // The test is inverted: this flag is sent only when false, so true is
                            // never passed explicitly; FillterSettingsSource below follows the
                            // same rule.
                            cmd.Parameters.Add("@PermissionSettingsSource", SqlDbType.Bit).Value = p_ifld.PermissionSettingsSource;
                        }

                        // @FillterSettingsSource
                        if (!p_ifld.FillterSettingsSource)
                        {
                            cmd.Parameters.Add("@FillterSettingsSource", SqlDbType.Bit).Value = p_ifld.FillterSettingsSource;
                        }

                        // @CategoryFilterType
                        if (p_ifld.CategoryFilterType != 1)
                        {
                            // 1 is the value left out. CategoryFilterType 1 sends nothing, while 2
                            // sends @CategoryFilterType = 2 as a TinyInt.
                            cmd.Parameters.Add("@CategoryFilterType", SqlDbType.TinyInt).Value = p_ifld.CategoryFilterType;
                        }

                        // @HideUnlocalizedItems
                        if (p_ifld.HideUnlocalizedItems)
                        {
                            cmd.Parameters.Add("@HideUnlocalizedItems", SqlDbType.Bit).Value = p_ifld.HideUnlocalizedItems;
                        }

                        // Cast to byte to match the TinyInt type; unlike the optional parameters
                        // above, it is always sent.
                        cmd.Parameters.Add("@FilterRelatedArticlesBy", SqlDbType.TinyInt).Value = (byte)p_ifld.FilterRelatedArticlesBy;

                        /* Command execution */
                        using (SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.SingleResult))
                        {

                            // SingleResult makes the reader expose only the procedure's first
                            // result set, and when it has no rows the empty list is returned.
                            if (dr.HasRows)
                            {

                                #region Related Categories Column

                                // Checked once before the loop because the reader's columns are
                                // the same for every row. The result may or may not carry
                                // ArticleCategories, and reading a missing column by name would
                                // throw.
                                var HasCategories = IsDataReaderColumnExists(dr, "ArticleCategories");

                                #endregion

                                while (dr.Read())
                                {
                                    RelatedArticle objArticle = new RelatedArticle(p_ifld.LocaleCode);

                                    // ArticleID, PortalID, Title, PublishDate, TitleLink and
                                    // EventArticle are cast without a DBNull check, so a NULL in
                                    // any of them throws InvalidCastException. The catch below
                                    // logs it, and the method then returns the articles mapped
                                    // before that row.
                                    objArticle.ArticleID = (int)dr["ArticleID"];
                                    objArticle.PortalID = (int)dr["PortalID"];

                                    // Nullable columns are copied only when not DBNull; otherwise
                                    // the RelatedArticle keeps its own default.
                                    if (dr["UserID"] != System.DBNull.Value)
                                    {
                                        objArticle.UserID = (int?)dr["UserID"];
                                    }

                                    objArticle.Title = (string)dr["Title"];

                                    if (dr["SubTitle"] != System.DBNull.Value)
                                    {
                                        objArticle.SubTitle = (string)dr["SubTitle"];
                                    }

                                    if (dr["Summary"] != System.DBNull.Value)
                                    {
                                        objArticle.Summary = (string)dr["Summary"];
                                    }

                                    if (dr["Article"] != System.DBNull.Value)
                                    {
                                        objArticle.Article = (string)dr["Article"];
                                    }

                                    if (dr["ArticleImage"] != System.DBNull.Value)
                                    {
                                        objArticle.ArticleImage = (string)dr["ArticleImage"];
                                    }

                                    objArticle.PublishDate = (DateTime)dr["PublishDate"];

                                    objArticle.TitleLink = (string)dr["TitleLink"];

                                    if (dr["AuthorAliasName"] != System.DBNull.Value)
                                    {
                                        objArticle.AuthorAliasName = (string)dr["AuthorAliasName"];
                                    }

                                    if (dr["DetailType"] != System.DBNull.Value)
                                    {
                                        objArticle.DetailType = (string)dr["DetailType"];
                                    }

                                    if (dr["DetailTypeData"] != System.DBNull.Value)
                                    {
                                        objArticle.DetailTypeData = (string)dr["DetailTypeData"];
                                    }

                                    if (dr["WhereToOpenLink"] != System.DBNull.Value)
                                    {
                                        objArticle.WhereToOpenLink = (string)dr["WhereToOpenLink"];
                                    }

                                    if (dr["CFGroupeID"] != System.DBNull.Value)
                                    {
                                        objArticle.CFGroupeID = (int?)dr["CFGroupeID"];
                                    }

                                    objArticle.EventArticle = (bool)dr["EventArticle"];

                                    if (dr["RecurringID"] != System.DBNull.Value)
                                    {
                                        objArticle.RecurringID = (int?)dr["RecurringID"];
                                    }

                                    // Categories is always set to a list, which stays empty when
                                    // the column is absent or NULL, so consumers can enumerate it
                                    // without a null check.
                                    objArticle.Categories = new List<EvriRen.Modules.LanraVexNews.Article.Category>();
                                    if (HasCategories)
                                    {
                                        if (dr["ArticleCategories"] != System.DBNull.Value)
                                        {
                                            // The column arrives as a single string, and it is
                                            // handed as text to LoadArticleCategories together
                                            // with the article.
                                            LoadArticleCategories(objArticle, dr["ArticleCategories"].ToString());
                                        }
                                    }

                                    lstToReturn.Add(objArticle);
                                }
                            }
                        }
                    }
                }
            } catch(Exception exc) {
                // log the exception
                DataAccess.LogException(exc, "NewsDataDB Error: <br>", 1, PortalController.GetCurrentPortalSettings());
            }

            // The list is returned even after a logged error, so an empty result can mean either
            // no related articles or a failure.
            return lstToReturn;
        }
        /// <summary>
        /// Soft delete: sets IsDeleted = 1 on the article's LanraVexNewsMaster row instead of
        /// removing the row. An ID with no row updates nothing and is not reported. Any exception
        /// is logged and swallowed, so the caller cannot tell whether the update happened.
        /// </summary>
        public static void DeleteArticle(int ArticleID)
        {
            try
            {
                using (SqlConnection cntn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // Only the owner/qualifier prefix is concatenated into the SQL; the article ID
                    // goes in as a typed parameter.
                    using (SqlCommand cmd = new SqlCommand("UPDATE " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexNewsMaster SET IsDeleted = 1 WHERE ArticleID = @ArticleID", cntn))
                    {
                        cmd.Parameters.Add("@ArticleID", SqlDbType.Int).Value = ArticleID;
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception exc)
            {
                // log the exception
                DataAccess.LogException(exc, "NewsDataDB Error: <br>", 1, PortalController.GetCurrentPortalSettings());
            }
        }
        /// <summary>
        /// Returns the CategoryIDs the user may view in this module. The batch first reads the
        /// user's IsSuperUser flag and the module's isadmin flag, and it selects category rows only
        /// when both equal 0. Super users, admins, and users with no Users row or no
        /// permission-view row therefore get an empty list, because a missing flag stays NULL and
        /// NULL = 0 is not true.
        /// </summary>
        public static List<int> GetViewCategories(int ModuleID, int PortalID, int UserID, bool PermissionSettingsSource)
        {
            // Holds only the owner/qualifier prefix, which is reused for every table name in the
            // batch.
            string prcDBOname = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            var lstToReturn = new List<int>();

            using (SqlConnection cntn = QuasaRiaConnectionManager.GetDBConnection())
            {
                // @PortaCatsGenToView is the Perm_ViewAllCategores value of the root category, the
                // one with CategoryParentID 0. When it is 0, categories at every level are
                // considered. When it is 1, or NULL because there is no root row, root categories
                // are dropped by CategoryParentID <> @Zero. A category qualifies when it is
                // view-all with no Category_Permissions row, or when the user holds a role listed
                // for it in Category_RoleView or Category_Permissions. A @PermissionSettingsSource
                // of 1 limits the Category_Permissions join to this module, while 0 matches
                // permission rows from any module.
                SqlCommand cmd = new SqlCommand(
                    "declare @IsSuperUser bit declare @IsAdmin bit declare @PortaCatsGenToView bit " +
                    "select @IsSuperUser = IsSuperUser from " + prcDBOname + "Users where UserID = @UserID " +
                    "select @IsAdmin = na.isadmin from " + prcDBOname + "LanraVexNews m INNER JOIN " + prcDBOname + "vw_LanraVexnewsUserPermissions na ON m.PortalID=na.PortalID AND m.ModuleID=na.ModuleID AND na.UserID = @UserID WHERE m.ModuleID = @ModuleID " +
                    "if(@IsSuperUser = 0) " +
                    "begin " +
                    "   if(@IsAdmin = 0) " +
                    "   BEGIN " +
                    "       select @PortaCatsGenToView = Perm_ViewAllCategores from " + prcDBOname + "Categories where ModuleID = @ModuleID and PortalID = @PortalID and CategoryParentID = @Zero" +
                    "       if (@PortaCatsGenToView = 0) " +
                    "       begin" +
                    "           IF (@PermissionSettingsSource = 0) " +
                    "               BEGIN " +
                    "                   SELECT c.CategoryID, CASE WHEN c.Perm_ViewAllCategores = 1 AND pc.CategoryID IS NULL THEN 1 ELSE 0 END as ViewAll, pc.CategoryID AS CategoryPermissionCategoryID, rc.CategoryID AS CanViewCategoryID " +
                    "                   FROM " + prcDBOname + "Categories c " +
                    "                   LEFT OUTER JOIN " + prcDBOname + "Category_RoleView rc ON rc.CategoryID = c.CategoryID and rc.ModuleID = @ModuleID " +
                    "                   LEFT OUTER JOIN " + prcDBOname + "Category_Permissions pc ON pc.CategoryID = c.CategoryID " +
                    "                   LEFT OUTER JOIN " + prcDBOname + "vw_LanraVexnewsUserPermissions eu ON (eu.RoleID = pc.RoleID or eu.RoleID = rc.RoleID) AND eu.UserID = @UserID" +
                    "                   WHERE c.ModuleID = @ModuleID AND c.PortalID = @PortalID AND ((c.Perm_ViewAllCategores = 1 AND pc.CategoryID IS NULL) OR eu.UserID IS NOT NULL) " +
                    "               END " +
                    "           ELSE " +
                    "               BEGIN " +
                    "                   SELECT c.CategoryID, CASE WHEN c.Perm_ViewAllCategores = 1 AND pc.CategoryID IS NULL THEN 1 ELSE 0 END as ViewAll, pc.CategoryID AS CategoryPermissionCategoryID, rc.CategoryID AS CanViewCategoryID " +
                    "                   FROM " + prcDBOname + "Categories c " +
                    "                   LEFT OUTER JOIN " + prcDBOname + "Category_RoleView rc ON rc.CategoryID = c.CategoryID and rc.ModuleID = @ModuleID " +
                    "                   LEFT OUTER JOIN " + prcDBOname + "Category_Permissions pc ON pc.CategoryID = c.CategoryID AND pc.ModuleID = @ModuleID " +
                    "                   LEFT OUTER JOIN " + prcDBOname + "vw_LanraVexnewsUserPermissions eu ON (eu.RoleID = pc.RoleID or eu.RoleID = rc.RoleID) AND eu.UserID = @UserID" +
                    "                   WHERE c.ModuleID = @ModuleID AND c.PortalID = @PortalID AND ((c.Perm_ViewAllCategores = 1 AND pc.CategoryID IS NULL) OR eu.UserID IS NOT NULL)" +
                    "               END" +
                    "       end" +
                    "       else" +
                    "       begin" +
                    "           IF (@PermissionSettingsSource = 0) " +
                    "               BEGIN " +
                    "                   SELECT c.CategoryID, CASE WHEN c.Perm_ViewAllCategores = 1 AND pc.CategoryID IS NULL THEN 1 ELSE 0 END as ViewAll, pc.CategoryID AS CategoryPermissionCategoryID, rc.CategoryID AS CanViewCategoryID " +
                    "                   FROM " + prcDBOname + "Categories c " +
                    "                   LEFT OUTER JOIN " + prcDBOname + "Category_RoleView rc ON rc.CategoryID = c.CategoryID and rc.ModuleID = @ModuleID " +
                    "                   LEFT OUTER JOIN " + prcDBOname + "Category_Permissions pc ON pc.CategoryID = c.CategoryID " +
                    "                   LEFT OUTER JOIN " + prcDBOname + "vw_LanraVexnewsUserPermissions eu ON (eu.RoleID = pc.RoleID or eu.RoleID = rc.RoleID) AND eu.UserID = @UserID" +
                    "                   WHERE c.ModuleID = @ModuleID AND c.PortalID = @PortalID AND ((c.Perm_ViewAllCategores = 1 AND pc.CategoryID IS NULL) OR eu.UserID IS NOT NULL)" +
                    "                   and CategoryParentID <> @Zero " +
                    "               END " +
                    "           ELSE " +
                    "               BEGIN " +
                    "                   SELECT c.CategoryID, CASE WHEN c.Perm_ViewAllCategores = 1 AND pc.CategoryID IS NULL THEN 1 ELSE 0 END as ViewAll, pc.CategoryID AS CategoryPermissionCategoryID, rc.CategoryID AS CanViewCategoryID " +
                    "                   FROM " + prcDBOname + "Categories c " +
                    "                   LEFT OUTER JOIN " + prcDBOname + "Category_RoleView rc ON rc.CategoryID = c.CategoryID and rc.ModuleID = @ModuleID " +
                    "                   LEFT OUTER JOIN " + prcDBOname + "Category_Permissions pc ON pc.CategoryID = c.CategoryID AND pc.ModuleID = @ModuleID " +
                    "                   LEFT OUTER JOIN " + prcDBOname + "vw_LanraVexnewsUserPermissions eu ON (eu.RoleID = pc.RoleID or eu.RoleID = rc.RoleID) AND eu.UserID = @UserID" +
                    "                   WHERE c.ModuleID = @ModuleID AND c.PortalID = @PortalID AND ((c.Perm_ViewAllCategores = 1 AND pc.CategoryID IS NULL) OR eu.UserID IS NOT NULL)" +
                    "                   and CategoryParentID <> @Zero " +
                    "               END" +
                    "       end" +
                    "   END " +
                    "end", cntn);

                // There is no catch here, so database errors reach the caller. The finally block
                // only disposes the command, and the using statement disposes the connection.
                try
                {
                    cmd.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                    cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                    cmd.Parameters.Add("@UserID", SqlDbType.Int).Value = UserID;
                    cmd.Parameters.Add("@PermissionSettingsSource", SqlDbType.Bit).Value = PermissionSettingsSource;
                    // @Zero gives the batch the root-category parent ID 0 as a typed parameter.
                    cmd.Parameters.Add("@Zero", SqlDbType.Int).Value = 0;

                    using (SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.SingleResult))
                    {
                        if (dr.HasRows)
                        {
                            // Rows are added as read, without removing duplicates. A category
                            // matched through several roles comes back once per joined row, so the
                            // same ID can appear more than once.
                            while (dr.Read())
                            {
                                lstToReturn.Add(Convert.ToInt32(dr["CategoryID"]));
                            }
                        }
                    }
                }
                finally
                {
                    cmd.Dispose();
                }
            }

            return lstToReturn;
        }
    }
}
