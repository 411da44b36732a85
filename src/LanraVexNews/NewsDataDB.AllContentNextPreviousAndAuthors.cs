/*
 * Reads article next/previous link rows and author menu data from the news module's stored
 * procedures. Each method gets a connection from QuasaRiaConnectionManager and prefixes the
 * procedure name with GetOwnerAndQualifier. It then fills the parameters and reads the results. On
 * any exception it logs through DataAccess.LogException and returns what it has gathered instead
 * of throwing. GetAllContentNextPrevious turns a Params_GetAllContent bundle into mostly optional
 * parameters and maps each reader row to an ArticleLinkData. Both author-menu methods call
 * rb_GetAuthorMenuSchemeByPortalIDs with the same parameters: one returns the raw DataSet, the
 * other maps its first table to GroupsAndAuthors objects, and the five-argument
 * GetAuthorMenuScheme forwards to the six-argument one.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using DotNetNuke.Entities.Portals;
namespace EvriRen.Modules.LanraVexNews
{
    public static partial class NewsDataDB
    {
        /// <summary>
        /// Returns one ArticleLinkData per row of the first result set of rb_GetAllNextPrevious for
        /// articleId, filtered and sorted by the settings carried in p_ifld, in the order the
        /// procedure returns them.
        /// </summary>
        public static List<ArticleLinkData> GetAllContentNextPrevious(int articleId, int? recurringId, NewsDataController.Params_GetAllContent p_ifld, PortalSettings portalSettings)
        {
            // Created before the try so the caller always gets a list, never null, whether the
            // query fails, returns nothing, or stops partway.
            List<ArticleLinkData> linkData = new List<ArticleLinkData>();

            try
            {
                using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand cmd = new SqlCommand(QuasaRiaConnectionManager.GetOwnerAndQualifier() + "[rb_GetAllNextPrevious]", conn))
                    {
                        #region setup parameters
                        cmd.CommandType = CommandType.StoredProcedure;
                        // A timeout of 0 removes the ADO.NET time limit, so a slow procedure
                        // blocks the caller until it finishes instead of failing after the default
                        // 30 seconds.
                        cmd.CommandTimeout = 0;
                        // required parameters //
                        cmd.Parameters.Add("@PortalId", SqlDbType.Int).Value = p_ifld.PortalID;
                        cmd.Parameters.Add("@ModuleID", SqlDbType.Int).Value = p_ifld.ModuleID;
                        cmd.Parameters.Add("@UserID", SqlDbType.Int).Value = p_ifld.UserID;
                        cmd.Parameters.Add("@ArticleID", SqlDbType.Int).Value = articleId;
                        // When no recurrence is given, @recurringId is left out entirely rather
                        // than sent as NULL.
                        if (recurringId.HasValue)
                            cmd.Parameters.Add("@recurringId", SqlDbType.Int).Value = recurringId.Value;
                        cmd.Parameters.Add("@SortBy", SqlDbType.NVarChar, 30).Value = p_ifld.OrderByColumnName;
                        cmd.Parameters.Add("@SortDirection", SqlDbType.NVarChar, 4).Value = p_ifld.OrderByDirection;

                        // From here on, parameters are added only when their value differs from a
                        // default, so an omitted one leaves the procedure to handle the missing
                        // argument itself. For most flags the default is false, but a few further
                        // down are sent only when false.
                        if (p_ifld.OrderByCustomFieldID != null)
                            cmd.Parameters.Add("@OrderByCustomFieldID", SqlDbType.Int).Value = p_ifld.OrderByCustomFieldID.Value;
                        // The range type is sent as a TinyInt only when it is something other than
                        // AllEvents; for FromToDateTime the from and to dates are sent as well.
                        if (p_ifld.EventsDateRangeType != EventsDateRangeType.AllEvents)
                            cmd.Parameters.Add("@EventsDateRangeType", SqlDbType.TinyInt).Value = p_ifld.EventsDateRangeType;

                        if (p_ifld.EventsDateRangeType == EventsDateRangeType.FromToDateTime)
                        {
                            cmd.Parameters.Add("@RangeFromToDate", SqlDbType.TinyInt).Value = p_ifld.EventsDateRangeType;
                            cmd.Parameters.Add("@FromDate", SqlDbType.DateTime).Value = p_ifld.FromDate;
                            cmd.Parameters.Add("@ToDate", SqlDbType.DateTime).Value = p_ifld.ToDate;
                        }
                        #region optional Parameters
                        // Zero counts as not set for the integer ids in this block; for example
                        // FilterByAuthor 0 sends no @FilterByauthor, while 12 sends 12.
                        if (p_ifld.OuterModuleID != 0)
                            cmd.Parameters.Add("@OuterModuleId", SqlDbType.Int).Value = p_ifld.OuterModuleID;
                        if (p_ifld.OnlyOneCategory != null)
                            cmd.Parameters.Add("@CategoryId", SqlDbType.Int).Value = p_ifld.OnlyOneCategory.Value;
                        if (p_ifld.Featured)
                            cmd.Parameters.Add("@OnlyFeatured", SqlDbType.Bit).Value = p_ifld.Featured;
                        // This test is inverted: ShowAllAuthors is sent only when false, so true
                        // needs no parameter. PermissionSettingsSource, FillterSettingsSource,
                        // QueryPermissionsPerArticles and QueryModulePermissions follow the same
                        // rule.
                        if (!p_ifld.ShowAllAuthors)
                            cmd.Parameters.Add("@ShowAllAuthors", SqlDbType.Bit).Value = p_ifld.ShowAllAuthors;
                        if (p_ifld.FilterByAuthor != 0)
                            cmd.Parameters.Add("@FilterByauthor", SqlDbType.Int).Value = p_ifld.FilterByAuthor;
                        if (p_ifld.FilterByGroupID != 0)
                            cmd.Parameters.Add("@FilterByGroup", SqlDbType.Int).Value = p_ifld.FilterByGroupID;
                        if (p_ifld.FilterByTags)
                            cmd.Parameters.Add("@FilterByTags", SqlDbType.Bit).Value = p_ifld.FilterByTags;
                        if (p_ifld.FilterByArticles)
                            cmd.Parameters.Add("@FilterByArticles", SqlDbType.Bit).Value = p_ifld.FilterByArticles;
                        if (p_ifld.FilterByDNNUserID != 0)
                            cmd.Parameters.Add("@FilterByDNNUserID", SqlDbType.Int).Value = p_ifld.FilterByDNNUserID;
                        if (p_ifld.FilterByDNNGroupID != 0)
                            cmd.Parameters.Add("@FilterByDNNGroupID", SqlDbType.Int).Value = p_ifld.FilterByDNNGroupID;

                        if (p_ifld.EditOnlyAsOwner)
                            cmd.Parameters.Add("@OnlyOwner", SqlDbType.Bit).Value = p_ifld.EditOnlyAsOwner;
                        if (p_ifld.UserCanApprove)
                            cmd.Parameters.Add("@CanApprove", SqlDbType.Bit).Value = p_ifld.UserCanApprove;
                        // Strings are sent only when neither null nor empty. SqlClient truncates a
                        // value longer than the declared NVarChar size to that size, so a locale
                        // code over 20 characters reaches the procedure cut short.
                        if (!string.IsNullOrEmpty(p_ifld.LocaleCode))
                            cmd.Parameters.Add("@LocaleCode", SqlDbType.NVarChar, 20).Value = p_ifld.LocaleCode;
                        if (p_ifld.IsSocialInstance)
                            cmd.Parameters.Add("@IsSocialInstance", SqlDbType.Bit).Value = p_ifld.IsSocialInstance;
                        if (!string.IsNullOrEmpty(p_ifld.FirstOrderBy))
                            cmd.Parameters.Add("@FirstOrderBy", SqlDbType.NVarChar, 20).Value = p_ifld.FirstOrderBy;

                        if (p_ifld.Perm_ViewAllCategores)
                            cmd.Parameters.Add("@Perm_ViewAllCategores", SqlDbType.Bit).Value = p_ifld.Perm_ViewAllCategores;
                        if (p_ifld.Perm_EditAllCategores)
                            cmd.Parameters.Add("@Perm_EditAllCategores", SqlDbType.Bit).Value = p_ifld.Perm_EditAllCategores;
                        if (p_ifld.AdminOrSuperUser)
                            cmd.Parameters.Add("@AdminOrSuperUser", SqlDbType.Bit).Value = p_ifld.AdminOrSuperUser;


                        // A CategoryFilterType of 1 is treated as the default and not sent; any
                        // other value, such as 2, goes as a TinyInt.
                        if (p_ifld.CategoryFilterType != 1)
                            cmd.Parameters.Add("@CategoryFilterType", SqlDbType.TinyInt).Value = p_ifld.CategoryFilterType;

                        if (!p_ifld.PermissionSettingsSource)
                            cmd.Parameters.Add("@PermissionSettingsSource", SqlDbType.Bit).Value = p_ifld.PermissionSettingsSource;

                        if (p_ifld.FillterSettingsSource == false)
                            cmd.Parameters.Add("@FillterSettingsSource", SqlDbType.Bit).Value = p_ifld.FillterSettingsSource;

                        if (p_ifld.HideUnlocalizedItems)
                            cmd.Parameters.Add("@HideUnlocalizedItems", SqlDbType.Bit).Value = p_ifld.HideUnlocalizedItems;


                        // Each of the three GUID lists is passed as one text value of up to 1000
                        // characters.
                        if (!string.IsNullOrEmpty(p_ifld.NewsFilterCategories))
                            cmd.Parameters.Add("@NewsFilterCategories_GUIDS", SqlDbType.NVarChar, 1000).Value = p_ifld.NewsFilterCategories;
                        if (!string.IsNullOrEmpty(p_ifld.NewsFilterAuthors))
                            cmd.Parameters.Add("@NewsFilterAuthors_GUIDS", SqlDbType.NVarChar, 1000).Value = p_ifld.NewsFilterAuthors;
                        if (!string.IsNullOrEmpty(p_ifld.NewsFilterGroups))
                            cmd.Parameters.Add("@NewsFilterGroups_GUIDS", SqlDbType.NVarChar, 1000).Value = p_ifld.NewsFilterGroups;
                        if (p_ifld.StartDate.HasValue)
                            cmd.Parameters.Add("@StartDate", SqlDbType.DateTime).Value = p_ifld.StartDate.Value;

                        if (p_ifld.ListArchive)
                            cmd.Parameters.Add("@ListArchive", SqlDbType.Bit).Value = p_ifld.ListArchive;


                        if (p_ifld.FilterByTagID != null)
                            cmd.Parameters.Add("@FilterByTagID", SqlDbType.Int).Value = p_ifld.FilterByTagID.Value;

                        if (p_ifld.RestrictionByDateRange != null)
                            cmd.Parameters.Add("@RestrictArticlesByDateRange", SqlDbType.SmallInt).Value = p_ifld.RestrictionByDateRange.Value;

                        if (p_ifld.AdminFuturePostsVisible)
                            cmd.Parameters.Add("@AdminFuturePostsVisible", SqlDbType.Bit).Value = p_ifld.AdminFuturePostsVisible;


                        if (p_ifld.FilterByCustomFields)
                            cmd.Parameters.Add("@FilterByCustomFields", SqlDbType.Bit).Value = p_ifld.FilterByCustomFields;

                        if (p_ifld.IsPortalSharing)
                            cmd.Parameters.Add("@IsPortalSharing", SqlDbType.Bit).Value = p_ifld.IsPortalSharing;
                        if (p_ifld.CanEditAllContent)
                            cmd.Parameters.Add("@CanEditAllContent", SqlDbType.Bit).Value = p_ifld.CanEditAllContent;

                        if (!p_ifld.QueryPermissionsPerArticles)
                            cmd.Parameters.Add("@QueryPermissionsPerArticles", SqlDbType.Bit).Value = p_ifld.QueryPermissionsPerArticles;

                        if (!p_ifld.QueryModulePermissions)
                            cmd.Parameters.Add("@QueryModulePermissions", SqlDbType.Bit).Value = p_ifld.QueryModulePermissions;

                        #endregion optional Parameters
                        #endregion

                        // SingleResult asks for only the first result set; any further sets the
                        // procedure produces are not read.
                        using (SqlDataReader reader = cmd.ExecuteReader(CommandBehavior.SingleResult))
                        {
                            if (reader.HasRows)
                            {
                                while (reader.Read())
                                {
                                    // The direct casts require ID, ModuleID, Title and Description
                                    // to be non-null. A DBNull in any of them throws
                                    // InvalidCastException, which leaves the loop through the
                                    // catch and keeps the rows already added.
                                    int ID = (int)reader["ID"];
                                    int mId = (int)reader["ModuleID"];
                                    // RecurringID may be NULL: for example, a non-recurring
                                    // article gives rId = null, while a recurring one gives its
                                    // int id.
                                    int? rId = reader["RecurringID"] == DBNull.Value ? (int?)null : (int)reader["RecurringID"];
                                    string t = (string)reader["Title"];
                                    string desc = (string)reader["Description"];
                                    // The three optional columns become null for DBNull and
                                    // otherwise their ToString text, whatever their SQL type. A
                                    // value in RestrictedDate therefore arrives as a formatted
                                    // string, not as a typed value.
                                    string custFieldName = reader["OrderByFieldName"] != DBNull.Value ? reader["OrderByFieldName"].ToString() : null;
                                    string desp = reader["OrderByDespcription"] != DBNull.Value ? reader["OrderByDespcription"].ToString() : null;
                                    string s = reader["RestrictedDate"] != DBNull.Value ? reader["RestrictedDate"].ToString() : null;

                                    // Arguments go in constructor order: id, module, recurrence,
                                    // title, description, order-by field name, order-by
                                    // description and restricted date.
                                    ArticleLinkData ald = new ArticleLinkData(
                                        ID,
                                        mId,
                                        rId,
                                        t,
                                        desc,
                                        custFieldName,
                                        desp,
                                        s
                                        );
                                    linkData.Add(ald);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // Errors from opening, executing or reading are logged and not rethrown, so
                // callers see a failure only as a shorter or empty list.
                DataAccess.LogException(exc, "[rb_GetAllContentNextPrevious]", 1, PortalController.GetCurrentPortalSettings());
            }
            return linkData;
        }

        public static DataSet GetAuthorMenuScheme(int PortalID, int ModuleID, bool NotInGroupPosition, bool DisplayAll, int RoleID)
        {
            // Forwards with null for the portal list, leaving the six-argument overload to decide
            // from the resulting string whether @PortalIDs is sent.
            return GetAuthorMenuScheme(PortalID, ModuleID, NotInGroupPosition, DisplayAll, RoleID, null);
        }

        /// <summary>
        /// Calls the same procedure with the same parameters as GetAuthorMenuScheme, but maps its
        /// first table into typed GroupsAndAuthors entries, one per row, in row order.
        /// </summary>
        public static List<GroupsAndAuthors> GetGroupsAndAuthors(int portalId,
                                                                    int moduleId,
                                                                    bool notInGroupPosition,
                                                                    bool displayAll,
                                                                    int roleId,
                                                                    List<int> portalIds)
        {
            List<GroupsAndAuthors> groupsAndAuthors = new List<GroupsAndAuthors>();

            // The portal id list is turned into a single string with ',' as separator; below, it
            // becomes a parameter only when it is not null or empty.
            string PortalIDs = StringHelpers.ToString(portalIds, ',');



            // The DataSet exists before the try, so a failed query leaves it with no tables, and
            // the check after the catch then yields an empty list.
            DataSet GroupsAndAuthorsData = new DataSet();
            try
            {

                using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand cmd = new SqlCommand(QuasaRiaConnectionManager.GetOwnerAndQualifier() + "rb_GetAuthorMenuSchemeByPortalIDs", conn))
                    {
                        #region setup parameters
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.CommandTimeout = 0;
                        // required parameters //
                        cmd.Parameters.Add("@PortalId", SqlDbType.Int).Value = portalId;
                        cmd.Parameters.Add("@ModuleID", SqlDbType.Int).Value = moduleId;
                        cmd.Parameters.Add("@NotInGroupPosition", SqlDbType.Bit).Value = notInGroupPosition;
                        cmd.Parameters.Add("@DisplayAll", SqlDbType.Bit).Value = displayAll;
                        cmd.Parameters.Add("@RoleID", SqlDbType.Int).Value = roleId;

                        // Size -1 declares nvarchar(max), so a long list of portal ids is not
                        // truncated.
                        if (!string.IsNullOrEmpty(PortalIDs))
                            cmd.Parameters.Add("@PortalIDs", SqlDbType.NVarChar, -1).Value = PortalIDs;

                        #endregion


                        using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                        {
                            // Fill opens and closes the connection itself if it is not already
                            // open, and names the first result table AuthorMenuScheme; only that
                            // first table is mapped below.
                            da.Fill(GroupsAndAuthorsData, "AuthorMenuScheme");
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                DataAccess.LogException(exc, "GetAuthorMenuScheme", 1, PortalController.GetCurrentPortalSettings());
            }

            // Both checks are needed: a failed Fill leaves no tables, and a successful one can
            // still return an empty table.
            if (GroupsAndAuthorsData.Tables.Count > 0 && GroupsAndAuthorsData.Tables[0].Rows.Count > 0)
            {
                foreach (DataRow dr in GroupsAndAuthorsData.Tables[0].Rows)
                {
                    // Convert.ToString turns DBNull into an empty string, so a NULL CategoryId or
                    // AuthorId becomes a null id. For example, a row with CategoryId NULL and
                    // AuthorId 7 yields GroupId null and UserId 7. Names get an empty string for
                    // NULL, not null.
                    groupsAndAuthors.Add(new GroupsAndAuthors
                    {
                        GroupId = string.IsNullOrEmpty(Convert.ToString(dr["CategoryId"])) ? (int?)null : Convert.ToInt32(dr["CategoryId"]),
                        GroupName = Convert.ToString(dr["CategoryName"]),
                        UserId = string.IsNullOrEmpty(Convert.ToString(dr["AuthorId"])) ? (int?)null : Convert.ToInt32(dr["AuthorId"]),
                        DisplayName = Convert.ToString(dr["ArticleAuthorName"])
                    }
                        );
                }
            }
            // The list is empty when the query failed, produced no table, or returned no rows.
            return groupsAndAuthors;
        }

        /// <summary>
        /// Returns the raw DataSet so callers can read the AuthorMenuScheme table columns
        /// themselves, without the mapping GetGroupsAndAuthors applies.
        /// </summary>
        public static DataSet GetAuthorMenuScheme(int PortalID, int ModuleID, bool NotInGroupPosition, bool DisplayAll, int RoleID, List<int> PortalIDs)
        {
            string pidstr = StringHelpers.ToString(PortalIDs, ',');

            DataSet dsAMS = new DataSet();
            try
            {

                using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand cmd = new SqlCommand(QuasaRiaConnectionManager.GetOwnerAndQualifier() + "rb_GetAuthorMenuSchemeByPortalIDs", conn))
                    {
                        #region setup parameters
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.CommandTimeout = 0;
                        // required parameters //
                        cmd.Parameters.Add("@PortalId", SqlDbType.Int).Value = PortalID;
                        cmd.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                        cmd.Parameters.Add("@NotInGroupPosition", SqlDbType.Bit).Value = NotInGroupPosition;
                        cmd.Parameters.Add("@DisplayAll", SqlDbType.Bit).Value = DisplayAll;
                        cmd.Parameters.Add("@RoleID", SqlDbType.Int).Value = RoleID;

                        // Same rule as in GetGroupsAndAuthors: the portal list is sent only as a
                        // non-empty nvarchar(max) string, otherwise the parameter is omitted.
                        if (!string.IsNullOrEmpty(pidstr))
                            cmd.Parameters.Add("@PortalIDs", SqlDbType.NVarChar, -1).Value = pidstr;
                        #endregion


                        using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                        {
                            da.Fill(dsAMS, "AuthorMenuScheme");
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // A failure is logged under the GetAuthorMenuScheme name and swallowed, and the
                // method goes on to return the DataSet as it stands.
                DataAccess.LogException(exc, "GetAuthorMenuScheme", 1, PortalController.GetCurrentPortalSettings());
            }
            // After a failure this is still a DataSet, possibly with no tables, so callers should
            // check Tables.Count before indexing Tables[0].
            return dsAMS;
        }

    }
}
