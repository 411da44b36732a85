/*
 * Runs the SearchEventsByLetter stored procedure and turns each returned row into a SearchLetter
 * that holds a StartsWith string and a Count. Nearly every filter is added as a parameter only
 * when its value differs from a default (false, zero, null, empty or a "none" enum member), so
 * when a parameter is left out the procedure's own default applies. In debug mode the method asks
 * the procedure for its SQL text and logs it instead of reading rows, so callers get an empty
 * list. Exceptions are logged and swallowed: callers receive an empty or partly filled list
 * instead of an error.
 */
namespace EvriRen.Modules.LanraVexNews
{
    using DotNetNuke.Entities.Portals;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;

    public static partial class NewsDataDB
    {
        #region EventsReportList

        /// <summary>
        /// Builds the parameter list from p_ifld, then reads one result set of letter/count pairs;
        /// the result is never null.
        /// </summary>
        public static List<SearchLetter> SearchEventsByLetter(NewsDataController.Params_SearchEvents p_ifld, PortalSettings portalSettings)
        {
            // Created outside the try so the method can return it even after an exception, holding
            // any rows added before the failure.
            List<SearchLetter> result = new List<SearchLetter>();

            try
            {
                using (SqlConnection oConnection = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand cmdSp = new SqlCommand(QuasaRiaConnectionManager.GetOwnerAndQualifier() + "SearchEventsByLetter", oConnection))
                    {
                        cmdSp.CommandType = CommandType.StoredProcedure;
                        // A timeout of zero lets the command wait for the database with no time
                        // limit.
                        cmdSp.CommandTimeout = 0;
                        cmdSp.Parameters.Add("@PortalID", SqlDbType.Int).Value = p_ifld.PortalID;
                        cmdSp.Parameters.Add("@ModuleID", SqlDbType.Int).Value = p_ifld.ModuleID;
                        cmdSp.Parameters.Add("@UserID", SqlDbType.Int).Value = p_ifld.UserID;

                        cmdSp.Parameters.Add("@OrderByColumnName", SqlDbType.NVarChar, 30).Value = p_ifld.OrderByColumnName;
                        cmdSp.Parameters.Add("@OrderByDirection", SqlDbType.NVarChar, 4).Value = p_ifld.OrderByDirection;
                        // The nullable is unwrapped only when it has a value, so a null sort field
                        // sends no parameter at all.
                        if (p_ifld.OrderByCustomFieldID != null) cmdSp.Parameters.Add("@OrderByCustomFieldID", SqlDbType.Int).Value = p_ifld.OrderByCustomFieldID.Value;
                        cmdSp.Parameters.Add("@ItemsFrom", SqlDbType.Int).Value = p_ifld.ItemsFrom;
                        cmdSp.Parameters.Add("@ItemsTo", SqlDbType.Int).Value = p_ifld.ItemsTo;

                        // AllEvents sends no range type at all; any other range type is passed
                        // through, and only FromToDateTime below adds explicit bounds.
                        if (p_ifld.EventsDateRangeType != EventsDateRangeType.AllEvents)
                            cmdSp.Parameters.Add("@EventsDateRangeType", SqlDbType.TinyInt).Value = p_ifld.EventsDateRangeType;
                        // FromDate and ToDate are sent only for the FromToDateTime range type and
                        // are ignored for every other type.
                        if (p_ifld.EventsDateRangeType == EventsDateRangeType.FromToDateTime)
                        {
                            cmdSp.Parameters.Add("@FromDate", SqlDbType.DateTime).Value = p_ifld.FromDate;
                            cmdSp.Parameters.Add("@ToDate", SqlDbType.DateTime).Value = p_ifld.ToDate;
                        }

                        // Zero for the ID filters below means "no filter", so the parameter is
                        // left out instead of being sent as 0.
                        if (p_ifld.OuterModuleID != 0) cmdSp.Parameters.Add("@OuterModuleID", SqlDbType.Int).Value = p_ifld.OuterModuleID;
                        if (p_ifld.OnlyOneCategory != null) cmdSp.Parameters.Add("@OnlyOneCategory", SqlDbType.Int).Value = p_ifld.OnlyOneCategory.Value;
                        if (p_ifld.Featured) cmdSp.Parameters.Add("@Featured", SqlDbType.Bit).Value = p_ifld.Featured;
                        // The check is inverted: the parameter is added only when ShowAllAuthors
                        // is false, so whenever it is sent its value is false.
                        if (!p_ifld.ShowAllAuthors) cmdSp.Parameters.Add("@ShowAllAuthors", SqlDbType.Int).Value = p_ifld.ShowAllAuthors;
                        if (p_ifld.FilterByAuthor != 0) cmdSp.Parameters.Add("@FilterByAuthor", SqlDbType.Int).Value = p_ifld.FilterByAuthor;
                        if (p_ifld.FilterByGroupID != 0) cmdSp.Parameters.Add("@FilterByGroupID", SqlDbType.Int).Value = p_ifld.FilterByGroupID;
                        if (p_ifld.FilterByTags) cmdSp.Parameters.Add("@FilterByTags", SqlDbType.Bit).Value = p_ifld.FilterByTags;
                        if (p_ifld.FilterByDNNUserID != 0) cmdSp.Parameters.Add("@FilterByDNNUserID", SqlDbType.Int).Value = p_ifld.FilterByDNNUserID;
                        if (p_ifld.FilterByDNNGroupID != 0) cmdSp.Parameters.Add("@FilterByDNNGroupID", SqlDbType.Int).Value = p_ifld.FilterByDNNGroupID;

                        if (p_ifld.EditOnlyAsOwner) cmdSp.Parameters.Add("@EditOnlyAsOwner", SqlDbType.Bit).Value = p_ifld.EditOnlyAsOwner;
                        if (p_ifld.UserCanApprove) cmdSp.Parameters.Add("@UserCanApprove", SqlDbType.Bit).Value = p_ifld.UserCanApprove;
                        // Null and empty locale codes are treated the same and send nothing.
                        if (!string.IsNullOrEmpty(p_ifld.LocaleCode)) cmdSp.Parameters.Add("@LocaleCode", SqlDbType.NVarChar, 20).Value = p_ifld.LocaleCode;
                        if (p_ifld.IsSocialInstance) cmdSp.Parameters.Add("@IsSocialInstance", SqlDbType.Bit).Value = p_ifld.IsSocialInstance;
                        if (!string.IsNullOrEmpty(p_ifld.FirstOrderBy)) cmdSp.Parameters.Add("@FirstOrderBy", SqlDbType.NVarChar, 20).Value = p_ifld.FirstOrderBy;

                        if (p_ifld.Perm_ViewAllCategores) cmdSp.Parameters.Add("@Perm_ViewAllCategores", SqlDbType.Bit).Value = p_ifld.Perm_ViewAllCategores;
                        if (p_ifld.Perm_EditAllCategores) cmdSp.Parameters.Add("@Perm_EditAllCategores", SqlDbType.Bit).Value = p_ifld.Perm_EditAllCategores;

                        if (p_ifld.AdminOrSuperUser) cmdSp.Parameters.Add("@AdminOrSuperUser", SqlDbType.Bit).Value = p_ifld.AdminOrSuperUser;
                        // CategoryFilterType 1 is treated as the default and is not sent; any
                        // other value is passed as a tinyint.
                        if (p_ifld.CategoryFilterType != 1) cmdSp.Parameters.Add("@CategoryFilterType", SqlDbType.TinyInt).Value = p_ifld.CategoryFilterType;
                        if (p_ifld.PermissionSettingsSource) cmdSp.Parameters.Add("@PermissionSettingsSource", SqlDbType.Bit).Value = p_ifld.PermissionSettingsSource;
                        if (p_ifld.FillterSettingsSource) cmdSp.Parameters.Add("@FillterSettingsSource", SqlDbType.Bit).Value = p_ifld.FillterSettingsSource;
                        if (p_ifld.StartDate != null) cmdSp.Parameters.Add("@StartDate", SqlDbType.DateTime).Value = p_ifld.StartDate.Value;
                        if (p_ifld.HideUnlocalizedItems) cmdSp.Parameters.Add("@HideUnlocalizedItems", SqlDbType.Bit).Value = p_ifld.HideUnlocalizedItems;
                        if (p_ifld.ListArchive) cmdSp.Parameters.Add("@ListArchive", SqlDbType.Bit).Value = p_ifld.ListArchive;

                        if (!string.IsNullOrEmpty(p_ifld.NewsFilterCategories)) cmdSp.Parameters.Add("@NewsFilterCategories", SqlDbType.NVarChar, 1000).Value = p_ifld.NewsFilterCategories;
                        if (!string.IsNullOrEmpty(p_ifld.NewsFilterAuthors)) cmdSp.Parameters.Add("@NewsFilterAuthors", SqlDbType.NVarChar, 1000).Value = p_ifld.NewsFilterAuthors;
                        if (!string.IsNullOrEmpty(p_ifld.NewsFilterGroups)) cmdSp.Parameters.Add("@NewsFilterGroups", SqlDbType.NVarChar, 1000).Value = p_ifld.NewsFilterGroups;
                        if (p_ifld.FilterByTagID != null) cmdSp.Parameters.Add("@FilterByTagID", SqlDbType.Int).Value = p_ifld.FilterByTagID.Value;
                        if (p_ifld.RestrictionByDateRange != null) cmdSp.Parameters.Add("@RestrictionByDateRange", SqlDbType.SmallInt).Value = p_ifld.RestrictionByDateRange.Value;
                        if (p_ifld.AdminFuturePostsVisible) cmdSp.Parameters.Add("@AdminFuturePostsVisible", SqlDbType.Bit).Value = p_ifld.AdminFuturePostsVisible;
                        if (p_ifld.UseAndOperator) cmdSp.Parameters.Add("@UseAndOperator", SqlDbType.Bit).Value = p_ifld.UseAndOperator;
                        // The enum is cast to byte to fit the tinyint parameter, and the None
                        // member sends nothing.
                        if (p_ifld.GoogleMapsFilter != GoogleMapsFilter.None) cmdSp.Parameters.Add("@GoogleMapsFilter", SqlDbType.TinyInt).Value = (byte)p_ifld.GoogleMapsFilter;
                        if (p_ifld.OrderByID != null) cmdSp.Parameters.Add("@OrderByID", SqlDbType.Int).Value = p_ifld.OrderByID.Value;

                        // SearchOnlySelectedCFGroup is sent only together with a template ID;
                        // without one the flag is ignored even when true.
                        if (p_ifld.FieldsTemplateID != null)
                        {
                            cmdSp.Parameters.Add("@FieldsTemplateID", SqlDbType.Int).Value = p_ifld.FieldsTemplateID.Value;
                            if (p_ifld.SearchOnlySelectedCFGroup) cmdSp.Parameters.Add("@SearchOnlySelectedCFGroup", SqlDbType.Bit).Value = p_ifld.SearchOnlySelectedCFGroup;
                        }
                        // Size -1 declares nvarchar(max), so the generated condition text has no
                        // fixed length limit on the client side.
                        if (!string.IsNullOrEmpty(p_ifld.CFGeneratedSQL)) cmdSp.Parameters.Add("@CFGeneratedSQL", SqlDbType.NVarChar, -1).Value = p_ifld.CFGeneratedSQL;

                        // SearchNewsFields goes with the find condition and is sent only when a
                        // condition is present.
                        if (!string.IsNullOrEmpty(p_ifld.SimpleSearchFindCondition))
                        {
                            cmdSp.Parameters.Add("@SimpleSearchFindCondition", SqlDbType.NVarChar, 2048).Value = p_ifld.SimpleSearchFindCondition;
                            cmdSp.Parameters.Add("@SearchNewsFields", SqlDbType.TinyInt).Value = (byte)p_ifld.SearchNewsFields;
                        }

                        if (!string.IsNullOrEmpty(p_ifld.SysDatesWhereCondition)) cmdSp.Parameters.Add("@SysDatesWhereCondition", SqlDbType.NVarChar, 300).Value = p_ifld.SysDatesWhereCondition;
                        if (p_ifld.IsPortalSharing) cmdSp.Parameters.Add("@IsPortalSharing", SqlDbType.Bit).Value = p_ifld.IsPortalSharing;
                        if (p_ifld.CanEditAllContent) cmdSp.Parameters.Add("@CanEditAllContent", SqlDbType.Bit).Value = p_ifld.CanEditAllContent;
                        // These two flags are sent only when false, so leaving them true keeps the
                        // procedure's own defaults.
                        if (!p_ifld.QueryPermissionsPerArticles) cmdSp.Parameters.Add("@QueryPermissionsPerArticles", SqlDbType.Bit).Value = p_ifld.QueryPermissionsPerArticles;
                        if (!p_ifld.QueryModulePermissions) cmdSp.Parameters.Add("@QueryModulePermissions", SqlDbType.Bit).Value = p_ifld.QueryModulePermissions;

                        // ByLetter and Alphabet are each optional; empty strings send nothing.
                        if (!string.IsNullOrEmpty(p_ifld.ByLetter)) cmdSp.Parameters.Add("@ByLetter", SqlDbType.NVarChar, 20).Value = p_ifld.ByLetter;
                        if (!string.IsNullOrEmpty(p_ifld.Alphabet)) cmdSp.Parameters.Add("@Alphabet", SqlDbType.NVarChar, 2000).Value = p_ifld.Alphabet;

                        // PartialSql is declared as nvarchar(max) like CFGeneratedSQL and is sent
                        // only when non-empty.
                        if (!string.IsNullOrEmpty(p_ifld.PartialSql)) cmdSp.Parameters.Add("@PartialSql", SqlDbType.NVarChar, -1).Value = p_ifld.PartialSql;


                        // In debug mode no rows are read, so the method returns an empty list.
                        if (CodesAndSettings.DebugMode)
                        {
                            // PrintSql makes the procedure return text in place of rows, and
                            // ExecuteScalar takes only the first column of the first row.
                            cmdSp.Parameters.Add("@PrintSql", SqlDbType.Bit).Value = true;
                            // Convert.ToString turns a null scalar into an empty string, so an
                            // exception is always built even when nothing comes back.
                            var e = new Exception(Convert.ToString(cmdSp.ExecuteScalar()));
                            // The text is written to the log as an exception so it can be read
                            // alongside the other entries logged here.
                            DataAccess.LogException(e, "NewsDataDB.SearchEventsByLetter", 1, PortalSettings.Current);
                        }
                        else
                        {
                            // SingleResult reads only the first result set.
                            using (var oReader = cmdSp.ExecuteReader(CommandBehavior.SingleResult))
                            {
                                // The HasRows check is not needed for correctness, since the while
                                // loop also stops at once when there are no rows.
                                if (oReader.HasRows)
                                {
                                    while (oReader.Read())
                                    {
                                        // Convert.ToInt32 throws on a DBNull Count, which ends the
                                        // loop through the catch and leaves only the rows read so
                                        // far, while Convert.ToString turns a DBNull StartsWith
                                        // into an empty string.
                                        result.Add(new SearchLetter()
                                        {
                                            StartsWith = Convert.ToString(oReader["StartsWith"]),
                                            Count = Convert.ToInt32(oReader["Count"])
                                        });
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is logged and not rethrown, so a failed connection or query looks the
                // same to callers as an empty search.
                DataAccess.LogException(ex, "NewsDataDB.SearchEventsByLetter", 1, PortalSettings.Current);
            }

            // Returns the list built above, which is empty after debug mode or an early failure.
            return result;
        }

        #endregion EventsReportList

    }
}
