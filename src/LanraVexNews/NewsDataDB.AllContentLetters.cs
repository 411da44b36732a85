/*
 * Runs one stored procedure with the filter values in p_ifld and turns each row it returns into a
 * SearchLetter holding a StartsWith text and an integer Count. The procedure name is built from
 * the connection manager's owner-and-qualifier prefix. Portal, module, user, ordering, paging and
 * IsOrBetweenElements are sent on every call. Most other parameters are added only when their
 * value differs from a default, so an omitted one takes whatever value the procedure itself
 * declares. In debug mode a single scalar is fetched and logged instead of rows being read, and
 * any exception is logged and swallowed, so callers always get a list back, possibly empty.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Services.FileSystem;
using DotNetNuke.Entities.Users;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Web.UI;
using System.Security.Cryptography;
using System.Web;
using DotNetNuke.Security;
using DotNetNuke.Services.Localization;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Web.Client.ClientResourceManagement;
using System.Xml.Serialization;
using Image = System.Drawing.Image;

namespace EvriRen.Modules.LanraVexNews
{
    public static partial class NewsDataDB
    {

        /// <summary>
        /// The result list is never null, because it is created before the try block and returned
        /// whether the query succeeds, fails, or runs in debug mode.
        /// </summary>
        public static List<SearchLetter> SearchAllContentByLetter(NewsDataController.Params_SearchEvents p_ifld, PortalSettings portalSettings)
        {

            List<SearchLetter> colCatItems = new List<SearchLetter>();

            try
            {
                // The nested using blocks dispose the command and the connection on every exit
                // path, including when an exception leaves for the catch at the bottom.
                using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // The owner-and-qualifier prefix comes first and the fixed procedure name
                    // follows, so changing the prefix in the connection manager changes which
                    // schema object is called here.
                    using (SqlCommand cmdSearchEventsDetailsByNCat = new SqlCommand(QuasaRiaConnectionManager.GetOwnerAndQualifier() + "ModuleID_eventsdetails_SearchAllContentByLetter", connection))
                    {
                        cmdSearchEventsDetailsByNCat.CommandType = CommandType.StoredProcedure;
                        // A timeout of zero lets the command run without any time limit, so a slow
                        // query holds the request instead of failing with a timeout error.
                        cmdSearchEventsDetailsByNCat.CommandTimeout = 0;

                        // These first five values are sent on every call, whatever they hold,
                        // unlike most of the parameters further down.
                        cmdSearchEventsDetailsByNCat.Parameters.Add("Portalid", SqlDbType.Int).Value = p_ifld.PortalID;
                        cmdSearchEventsDetailsByNCat.Parameters.Add("moduleid", SqlDbType.Int).Value = p_ifld.ModuleID;
                        cmdSearchEventsDetailsByNCat.Parameters.Add("@UserID", SqlDbType.Int).Value = p_ifld.UserID;
                        // The sizes cap the text sent: 30 characters for the column name and 4 for
                        // the direction, enough for ASC or DESC; a longer string is cut to the
                        // parameter size before it is sent.
                        cmdSearchEventsDetailsByNCat.Parameters.Add("@OrderByColumnName", SqlDbType.NVarChar, 30).Value = p_ifld.OrderByColumnName;
                        cmdSearchEventsDetailsByNCat.Parameters.Add("@OrderByDirection", SqlDbType.NVarChar, 4).Value = p_ifld.OrderByDirection;

                        // From here on most values are added only when they depart from a default:
                        // a nullable with no value, a zero ID, an empty string, or a flag in its
                        // usual state is left out.
                        if (p_ifld.OrderByCustomFieldID.HasValue)
                        {
                            cmdSearchEventsDetailsByNCat.Parameters.Add("@OrderByCustomFieldID", SqlDbType.Int).Value = p_ifld.OrderByCustomFieldID.Value;
                        }

                        // The paging window is sent unconditionally, exactly as the caller set it;
                        // no range check is made here.
                        cmdSearchEventsDetailsByNCat.Parameters.Add("ItemsFrom", SqlDbType.Int).Value = p_ifld.ItemsFrom;
                        cmdSearchEventsDetailsByNCat.Parameters.Add("ItemsTo", SqlDbType.Int).Value = p_ifld.ItemsTo;
                        // AllEvents is the value for which no date-range parameter is sent.
                        if (p_ifld.EventsDateRangeType != EventsDateRangeType.AllEvents)
                        {
                            cmdSearchEventsDetailsByNCat.Parameters.Add("@EventsDateRange", SqlDbType.TinyInt).Value = p_ifld.EventsDateRangeType;
                        }
                        // For FromToDateTime the type goes out a second time under
                        // @EventsDateRangeType, together with explicit From and To bounds; for any
                        // other type except AllEvents only @EventsDateRange is sent, and FromDate
                        // and ToDate are not passed.
                        if (p_ifld.EventsDateRangeType == EventsDateRangeType.FromToDateTime)
                        {
                            cmdSearchEventsDetailsByNCat.Parameters.Add("@EventsDateRangeType", SqlDbType.TinyInt).Value = p_ifld.EventsDateRangeType;
                            cmdSearchEventsDetailsByNCat.Parameters.Add("@From", SqlDbType.DateTime).Value = p_ifld.FromDate;
                            cmdSearchEventsDetailsByNCat.Parameters.Add("@To", SqlDbType.DateTime).Value = p_ifld.ToDate;
                        }
                        // OuterModuleID, FilterByAuthor, FilterByGroupID and the DNN user and
                        // group filters all treat zero as "not set" and are sent only when
                        // non-zero.
                        if (p_ifld.OuterModuleID != 0)
                        {
                            cmdSearchEventsDetailsByNCat.Parameters.Add("@OuterModuleID", SqlDbType.Int).Value = p_ifld.OuterModuleID;
                        }
                        if (p_ifld.OnlyOneCategory.HasValue)
                        {
                            cmdSearchEventsDetailsByNCat.Parameters.Add("@OneOnlyCategoryID", SqlDbType.Int).Value = p_ifld.OnlyOneCategory.Value;
                        }
                        if (p_ifld.Featured)
                        {
                            cmdSearchEventsDetailsByNCat.Parameters.Add("@OnlyFeatured", SqlDbType.Bit).Value = p_ifld.Featured;
                        }
                        // The test is inverted here: ShowAllAuthors is sent only when false, so
                        // the common true case leaves the parameter out entirely.
                        if (!p_ifld.ShowAllAuthors)
                        {
                            cmdSearchEventsDetailsByNCat.Parameters.Add("@ShowAllAuthors", SqlDbType.Bit).Value = p_ifld.ShowAllAuthors;
                        }
                        if (p_ifld.FilterByAuthor != 0)
                        {
                            cmdSearchEventsDetailsByNCat.Parameters.Add("@AuthorFilter", SqlDbType.Int).Value = p_ifld.FilterByAuthor;
                        }
                        if (p_ifld.FilterByGroupID != 0)
                        {
                            cmdSearchEventsDetailsByNCat.Parameters.Add("@GroupAuthorFilter", SqlDbType.Int).Value = p_ifld.FilterByGroupID;
                        }
                        if (p_ifld.FilterByTags)
                        {
                            cmdSearchEventsDetailsByNCat.Parameters.Add("@ArticleTags", SqlDbType.Bit).Value = p_ifld.FilterByTags;
                        }
                        if (p_ifld.FilterByArticles)
                        {
                            cmdSearchEventsDetailsByNCat.Parameters.Add("@Articles", SqlDbType.Bit).Value = p_ifld.FilterByArticles;
                        }
                        if (p_ifld.FilterByDNNUserID != 0)
                        {
                            cmdSearchEventsDetailsByNCat.Parameters.Add("@UserFilter", SqlDbType.Int).Value = p_ifld.FilterByDNNUserID;
                        }
                        if (p_ifld.FilterByDNNGroupID != 0)
                        {
                            cmdSearchEventsDetailsByNCat.Parameters.Add("@GroupFilter", SqlDbType.Int).Value = p_ifld.FilterByDNNGroupID;
                        }
                        if (p_ifld.EditOnlyAsOwner)
                        {
                            cmdSearchEventsDetailsByNCat.Parameters.Add("@ShowOnlyUserEvents", SqlDbType.Bit).Value = p_ifld.EditOnlyAsOwner;
                        }
                        if (p_ifld.UserCanApprove)
                        {
                            cmdSearchEventsDetailsByNCat.Parameters.Add("@UserCanApprove", SqlDbType.Bit).Value = p_ifld.UserCanApprove;
                        }
                        if (!string.IsNullOrEmpty(p_ifld.LocaleCode))
                        {
                            cmdSearchEventsDetailsByNCat.Parameters.Add("@LocaleCode", SqlDbType.NVarChar, 20).Value = p_ifld.LocaleCode;
                        }
                        if (p_ifld.IsSocialInstance)
                        {
                            cmdSearchEventsDetailsByNCat.Parameters.Add("@IsSocialInstance", SqlDbType.Bit).Value = p_ifld.IsSocialInstance;
                        }
                        if (!string.IsNullOrEmpty(p_ifld.FirstOrderBy))
                        {
                            cmdSearchEventsDetailsByNCat.Parameters.Add("@FirstOrderBy", SqlDbType.NVarChar, 20).Value = p_ifld.FirstOrderBy;
                        }
                        // The next three flags go out under the parameter names shown and only
                        // when the matching property is true.
                        if (p_ifld.Perm_ViewAllCategores)
                        {
                            cmdSearchEventsDetailsByNCat.Parameters.Add("@igiC7BlJzHwC7u4PId", SqlDbType.Bit).Value = p_ifld.Perm_ViewAllCategores;
                        }
                        if (p_ifld.Perm_EditAllCategores)
                        {
                            cmdSearchEventsDetailsByNCat.Parameters.Add("@LthxVJcxvLYGsRPPIA", SqlDbType.Bit).Value = p_ifld.Perm_EditAllCategores;
                        }
                        if (p_ifld.AdminOrSuperUser)
                        {
                            cmdSearchEventsDetailsByNCat.Parameters.Add("@ZtrOGyb1EoORU9eS4M", SqlDbType.Bit).Value = p_ifld.AdminOrSuperUser;
                        }
                        // A CategoryFilterType of 1 is treated as the default and not sent; any
                        // other value, for example 2, is passed as a tinyint.
                        if (p_ifld.CategoryFilterType != 1)
                        {
                            cmdSearchEventsDetailsByNCat.Parameters.Add("@CatFilterType", SqlDbType.TinyInt).Value = p_ifld.CategoryFilterType;
                        }
                        // PermissionSettingsSource, FillterSettingsSource,
                        // QueryPermissionsPerArticles and QueryModulePermissions follow the same
                        // inverted pattern as ShowAllAuthors and are sent only when false.
                        if (!p_ifld.PermissionSettingsSource)
                        {
                            cmdSearchEventsDetailsByNCat.Parameters.Add("@PermissionSettingsSource", SqlDbType.Bit).Value = p_ifld.PermissionSettingsSource;
                        }
                        if (!p_ifld.FillterSettingsSource)
                        {
                            cmdSearchEventsDetailsByNCat.Parameters.Add("@FillterSettingsSource", SqlDbType.Bit).Value = p_ifld.FillterSettingsSource;
                        }
                        if (p_ifld.HideUnlocalizedItems)
                        {
                            cmdSearchEventsDetailsByNCat.Parameters.Add("@HideUnlocalizedItems", SqlDbType.Bit).Value = p_ifld.HideUnlocalizedItems;
                        }
                        if (!string.IsNullOrEmpty(p_ifld.NewsFilterCategories))
                        {
                            // The category, author and author-group filters are each passed as one
                            // string of up to 1000 characters; the layout of that string is shared
                            // by the caller and the procedure.
                            cmdSearchEventsDetailsByNCat.Parameters.Add("@NewsCategoriesFilter", SqlDbType.NVarChar, 1000).Value = p_ifld.NewsFilterCategories;
                        }
                        if (!string.IsNullOrEmpty(p_ifld.NewsFilterAuthors))
                        {
                            cmdSearchEventsDetailsByNCat.Parameters.Add("@NewsAuthorsFilter", SqlDbType.NVarChar, 1000).Value = p_ifld.NewsFilterAuthors;
                        }
                        if (!string.IsNullOrEmpty(p_ifld.NewsFilterGroups))
                        {
                            cmdSearchEventsDetailsByNCat.Parameters.Add("@NewsAuthorGroupsFilter", SqlDbType.NVarChar, 1000).Value = p_ifld.NewsFilterGroups;
                        }
                        // Comparing the nullable StartDate with null is the same test as HasValue,
                        // so .Value below cannot throw.
                        if (p_ifld.StartDate != null)
                        {
                            cmdSearchEventsDetailsByNCat.Parameters.Add("@StartDate", SqlDbType.DateTime).Value = p_ifld.StartDate.Value;
                        }
                        if (p_ifld.ListArchive)
                        {
                            cmdSearchEventsDetailsByNCat.Parameters.Add("@ListArchive", SqlDbType.Bit).Value = p_ifld.ListArchive;
                        }
                        if (p_ifld.FilterByTagID.HasValue)
                        {
                            cmdSearchEventsDetailsByNCat.Parameters.Add("@FilterByTagID", SqlDbType.Int).Value = p_ifld.FilterByTagID.Value;
                        }
                        if (p_ifld.RestrictionByDateRange.HasValue)
                        {
                            cmdSearchEventsDetailsByNCat.Parameters.Add("@RestrictionByDateRange", SqlDbType.SmallInt).Value = p_ifld.RestrictionByDateRange.Value;
                        }
                        if (p_ifld.AdminFuturePostsVisible)
                        {
                            cmdSearchEventsDetailsByNCat.Parameters.Add("@AdminFuturePostsVisible", SqlDbType.Bit).Value = p_ifld.AdminFuturePostsVisible;
                        }
                        if (p_ifld.UseAndOperator)
                        {
                            // A true UseAndOperator is sent under the @NotUseOrOperator name; when
                            // false, the parameter is left out.
                            cmdSearchEventsDetailsByNCat.Parameters.Add("@NotUseOrOperator", SqlDbType.Bit).Value = p_ifld.UseAndOperator;
                        }
                        if (p_ifld.GoogleMapsFilter != GoogleMapsFilter.None)
                        {
                            // The enum is cast to byte so it fits the tinyint parameter; None is
                            // the default and is never sent.
                            cmdSearchEventsDetailsByNCat.Parameters.Add("@GoogleMapsFilter", SqlDbType.TinyInt).Value = (byte)p_ifld.GoogleMapsFilter;
                        }
                        if (p_ifld.OrderByID.HasValue)
                        {
                            cmdSearchEventsDetailsByNCat.Parameters.Add("@OrderByID", SqlDbType.Int).Value = p_ifld.OrderByID.Value;
                        }
                        if (p_ifld.FieldsTemplateID.HasValue)
                        {
                            cmdSearchEventsDetailsByNCat.Parameters.Add("@FieldsTemplateID", SqlDbType.Int).Value = p_ifld.FieldsTemplateID.Value;

                            // SearchOnlySelectedCFGroup is checked only inside the
                            // FieldsTemplateID block, so without a template ID it is never sent,
                            // even when true.
                            if (p_ifld.SearchOnlySelectedCFGroup)
                            {
                                cmdSearchEventsDetailsByNCat.Parameters.Add("@SearchOnlySelectedCFGroup", SqlDbType.Bit).Value = p_ifld.SearchOnlySelectedCFGroup;
                            }
                        }
                        if (!string.IsNullOrEmpty(p_ifld.CFGeneratedSQL))
                        {
                            // A size of -1 maps to nvarchar(max), so this text is sent in full;
                            // PartialSql below uses the same setting.
                            cmdSearchEventsDetailsByNCat.Parameters.Add("@CFGeneratedSQL", SqlDbType.NVarChar, -1).Value = p_ifld.CFGeneratedSQL;
                        }
                        if (!string.IsNullOrEmpty(p_ifld.SimpleSearchFindCondition))
                        {
                            cmdSearchEventsDetailsByNCat.Parameters.Add("@SimpleSearchFindCondition", SqlDbType.NVarChar, 2048).Value = p_ifld.SimpleSearchFindCondition;
                            // SearchNewsFields travels only with a non-empty find condition and is
                            // cast to byte for its tinyint parameter.
                            cmdSearchEventsDetailsByNCat.Parameters.Add("@SearchNewsFields", SqlDbType.TinyInt).Value = (byte)p_ifld.SearchNewsFields;
                        }
                        if (!string.IsNullOrEmpty(p_ifld.SysDatesWhereCondition))
                        {
                            cmdSearchEventsDetailsByNCat.Parameters.Add("@SysDatesWhereCondition", SqlDbType.NVarChar, 300).Value = p_ifld.SysDatesWhereCondition;
                        }
                        if (p_ifld.IsPortalSharing)
                        {
                            cmdSearchEventsDetailsByNCat.Parameters.Add("@IsPortalSharing", SqlDbType.Bit).Value = p_ifld.IsPortalSharing;
                        }
                        if (p_ifld.CanEditAllContent)
                        {
                            cmdSearchEventsDetailsByNCat.Parameters.Add("@CanEditAllContent", SqlDbType.Bit).Value = p_ifld.CanEditAllContent;
                        }
                        if (!p_ifld.QueryPermissionsPerArticles)
                        {
                            cmdSearchEventsDetailsByNCat.Parameters.Add("@QueryPermissionsPerArticles", SqlDbType.Bit).Value = p_ifld.QueryPermissionsPerArticles;
                        }
                        if (!p_ifld.QueryModulePermissions)
                        {
                            cmdSearchEventsDetailsByNCat.Parameters.Add("@QueryModulePermissions", SqlDbType.Bit).Value = p_ifld.QueryModulePermissions;
                        }

                        // ByLetter (up to 20 characters) and Alphabet (up to 2000) are each sent
                        // only when they are non-empty.
                        if (!string.IsNullOrEmpty(p_ifld.ByLetter))
                        {
                            cmdSearchEventsDetailsByNCat.Parameters.Add("@ByLetter", SqlDbType.NVarChar, 20).Value = p_ifld.ByLetter;
                        }
                        if (!string.IsNullOrEmpty(p_ifld.Alphabet))
                        {
                            cmdSearchEventsDetailsByNCat.Parameters.Add("@Alphabet", SqlDbType.NVarChar, 2000).Value = p_ifld.Alphabet;
                        }
                        if (!string.IsNullOrEmpty(p_ifld.PartialSql))
                        {
                            cmdSearchEventsDetailsByNCat.Parameters.Add("@PartialSql", SqlDbType.NVarChar, -1).Value = p_ifld.PartialSql;
                        }
                        // Unlike the flags above, IsOrBetweenElements is sent on every call,
                        // whether it is true or false.
                        cmdSearchEventsDetailsByNCat.Parameters.Add("@IsOrBetweenElements", SqlDbType.Bit).Value = p_ifld.IsOrBetweenElements;

                        // In debug mode an extra @DebugSqlMode flag is sent and ExecuteScalar runs
                        // instead of the reader. Its first column of the first row is turned into
                        // text, wrapped in an Exception and logged, so the method returns an empty
                        // list.
                        if (CodesAndSettings.DebugMode)
                        {
                            cmdSearchEventsDetailsByNCat.Parameters.Add("@DebugSqlMode", SqlDbType.Bit).Value = true;
                            Exception exc = new Exception(Convert.ToString(cmdSearchEventsDetailsByNCat.ExecuteScalar()));
                            // This log call takes the current portal settings from
                            // PortalController rather than the portalSettings argument.
                            DataAccess.LogException(exc, "SearchAllContentByLetter", 1, DotNetNuke.Entities.Portals.PortalController.GetCurrentPortalSettings());
                        }
                        else
                        {
                            // SingleResult limits the reader to the first result set. A null
                            // StartsWith becomes an empty string through Convert.ToString, while a
                            // missing column, or a Count that is null or not an integer, throws
                            // and is logged by the catch below.
                            using (SqlDataReader dr = cmdSearchEventsDetailsByNCat.ExecuteReader(CommandBehavior.SingleResult))
                            {
                                // HasRows only skips the loop; on an empty result Read would
                                // return false at once anyway, giving the same empty list.
                                if (dr.HasRows)
                                {
                                    while (dr.Read())
                                    {
                                        colCatItems.Add(new SearchLetter()
                                        {
                                            StartsWith = Convert.ToString(dr["StartsWith"]),
                                            Count = Convert.ToInt32(dr["Count"]),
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
                // The exception is logged under the class name and not rethrown, so a failure
                // partway through reading still returns the rows already added.
                DataAccess.LogException(ex, "NewsDataDB", 1, DotNetNuke.Entities.Portals.PortalController.GetCurrentPortalSettings());
            }

            return colCatItems;
        }

    }

}
