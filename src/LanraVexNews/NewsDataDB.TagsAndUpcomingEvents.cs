/*
 * Reads two lists through SQL Server stored procedures: tags from uspQuasaRia_GetTags and upcoming
 * events from uspQuasaRia_GetUpcomingEvents. Both methods follow one path. They take a connection
 * from QuasaRiaConnectionManager, build a stored-procedure command whose optional parameters are
 * added only when the caller's value differs from a default, read the first result set row by row
 * into a new list, and return it. Neither method rethrows: exceptions go to
 * DataAccess.LogException and whatever list was built so far is returned. The event reader also
 * passes stored dates through the portal's time zone and picks link targets from row data or
 * caller defaults.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Xml.Linq;

namespace EvriRen.Modules.LanraVexNews
{
    public static partial class NewsDataDB
    {
        #region GetTags

        /// <summary>
        /// Builds the tag list from the first result set of uspQuasaRia_GetTags. Any exception is
        /// logged and swallowed, so the caller cannot tell a failure from an empty result. Rows
        /// read before a failure stay in the returned list, so a failed call may return a partial
        /// list.
        /// </summary>
        public static List<NewsDataController.AtricleTag> GetTags(NewsDataController.Params_TagCloud p_tc)
        {
            // Created before the try so that the catch path can still return it, empty or partly
            // filled.
            List<NewsDataController.AtricleTag> tc = new List<NewsDataController.AtricleTag>();

            try
            {
                // The connection is never opened here, so GetDBConnection must hand back an open
                // connection; otherwise ExecuteReader throws InvalidOperationException, which the
                // catch below logs, and an empty list is returned.
                using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // The procedure name is appended to GetOwnerAndQualifier's result with no
                    // separator added here, so any separator has to come from that prefix.
                    using (SqlCommand cmd = new SqlCommand(QuasaRiaConnectionManager.GetOwnerAndQualifier() + "uspQuasaRia_GetTags", conn))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        // A timeout of zero tells ADO.NET to wait without limit, so a slow
                        // procedure blocks the calling thread instead of failing with a timeout.
                        cmd.CommandTimeout = 0;

                        cmd.Parameters.Add("@PortalId", SqlDbType.Int).Value = p_tc.PortalID;
                        cmd.Parameters.Add("@UserId", SqlDbType.Int).Value = p_tc.UserID;
                        cmd.Parameters.Add("@GARRATRAModuleID", SqlDbType.Int).Value = p_tc.TagModuleID;
                        // The parameter is declared as 30 characters; for variable-length types
                        // ADO.NET cuts a longer input value to the declared size, so a longer
                        // OrderBy string reaches the procedure truncated.
                        cmd.Parameters.Add("@OrderBy", SqlDbType.NVarChar, 30).Value = p_tc.OrderBy;


                        // From here on each parameter is sent only when its value differs from the
                        // one the code treats as default; otherwise it is left off the command
                        // entirely rather than sent as false, zero or null. Here the flag is sent
                        // only when true.
                        if (p_tc.AdminOrSuperUser)
                        {
                            cmd.Parameters.Add("@AdminOrSuperUser", SqlDbType.Bit).Value = p_tc.AdminOrSuperUser;
                        }

                        // A RowCount of 0 leaves the parameter off, so zero means no value is
                        // passed rather than a limit of zero rows.
                        if (p_tc.RowCount != 0)
                        {
                            cmd.Parameters.Add("@RowCount", SqlDbType.Int).Value = p_tc.RowCount;
                        }

                        // Both null and empty locale codes leave the parameter off; the declared
                        // size is 20 characters, so longer codes are truncated.
                        if (!string.IsNullOrEmpty(p_tc.LocaleCode))
                        {
                            cmd.Parameters.Add("@LocaleCode", SqlDbType.NVarChar, 20).Value = p_tc.LocaleCode;
                        }

                        if (p_tc.IsSocialInstance)
                        {
                            cmd.Parameters.Add("@IsSocialInstance", SqlDbType.Bit).Value = p_tc.IsSocialInstance;
                        }

                        // The nullable filters are sent only when they hold a value, and then as
                        // their unwrapped int.
                        if (p_tc.FilterByDnnUserId != null)
                        {
                            cmd.Parameters.Add("@FilterByDnnUserId", SqlDbType.Int).Value = p_tc.FilterByDnnUserId.Value;
                        }

                        if (p_tc.FilterByDnnGroupId != null)
                        {
                            cmd.Parameters.Add("@FilterByDnnGroupId", SqlDbType.Int).Value = p_tc.FilterByDnnGroupId.Value;
                        }

                        // Inverted test: the ShowAllAuthors bit is sent only when it is false, so
                        // a true value is expressed by leaving the parameter off.
                        if (!p_tc.ShowAllAuthors)
                        {
                            cmd.Parameters.Add("@ShowAllAuthors", SqlDbType.Bit).Value = p_tc.ShowAllAuthors;
                        }

                        // CategoryFilterType goes out as TinyInt, so any nonzero value outside 0
                        // to 255 fails when the command executes, and that failure is caught and
                        // logged.
                        if (p_tc.CategoryFilterType != 0)
                        {
                            cmd.Parameters.Add("@CategoryFilterType", SqlDbType.TinyInt).Value = p_tc.CategoryFilterType;
                        }

                        if (p_tc.FilterByCategoryId != null)
                        {
                            cmd.Parameters.Add("@FilterByCategoryId", SqlDbType.Int).Value = p_tc.FilterByCategoryId.Value;
                        }

                        if (p_tc.PermissionSettingsSource != 0)
                        {
                            cmd.Parameters.Add("@PermissionSettingsSource", SqlDbType.TinyInt).Value = p_tc.PermissionSettingsSource;
                        }

                        if (p_tc.PermissionsModuleID != 0)
                        {
                            cmd.Parameters.Add("@PermissionsModuleID", SqlDbType.Int).Value = p_tc.PermissionsModuleID;
                        }

                        if (p_tc.HideUnlocalizedItems != false)
                        {
                            cmd.Parameters.Add("@HideUnlocalizedItems", SqlDbType.Bit).Value = p_tc.HideUnlocalizedItems;
                        }

                        // Another inverted test: FilterByArticles is sent only when false, while
                        // FilterByEvents below is sent only when true.
                        if (p_tc.FilterByArticles != true)
                        {
                            cmd.Parameters.Add("@FilterByArticles", SqlDbType.Bit).Value = p_tc.FilterByArticles;
                        }

                        if (p_tc.FilterByEvents != false)
                        {
                            cmd.Parameters.Add("@FilterByEvents", SqlDbType.Bit).Value = p_tc.FilterByEvents;
                        }


                        // SingleResult limits the reader to the first result set, so any later
                        // sets the procedure returns are ignored.
                        using (SqlDataReader reader = cmd.ExecuteReader(CommandBehavior.SingleResult))
                        {
                            // The HasRows check is not needed for correctness; with no rows, Read
                            // returns false at once and the list stays empty.
                            if (reader.HasRows)
                            {
                                while (reader.Read())
                                {
                                    // Convert.ToInt32 throws InvalidCastException on a DBNull
                                    // ArticleId or CategoryId, which ends the loop in the catch
                                    // with only earlier rows kept. A DBNull Name becomes an empty
                                    // string through ToString.
                                    tc.Add(new NewsDataController.AtricleTag
                                        (
                                            Convert.ToInt32(reader["ArticleId"]),
                                            Convert.ToInt32(reader["CategoryId"]),
                                            reader["Name"].ToString()
                                        ));
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // The log call takes the current portal settings from PortalController, not from
                // anything in the parameters.
                DataAccess.LogException(exc, "GetTags", 1, DotNetNuke.Entities.Portals.PortalController.GetCurrentPortalSettings());
            }

            return tc;
        }

        #endregion

        #region CalendarGetUpcomingEvents


        /// <summary>
        /// Runs uspQuasaRia_GetUpcomingEvents and maps every row of its first result set into an
        /// UpcomingEvent. Dates are shifted with portalSettings.TimeZone, and link tab and module
        /// ids come from the row or from the defaults in p_cea. As with GetTags, any exception is
        /// logged and the list built so far is returned. Because a row is added only after all its
        /// columns are read, a row that fails partway is left out. A null portalSettings throws at
        /// the first date of the first row, so the result is empty.
        /// </summary>
        public static List<NewsDataController.UpcomingEvent> CalendarGetUpcomingEvents(NewsDataController.Params_CalendarUpcomingEvents p_cea, DotNetNuke.Entities.Portals.PortalSettings portalSettings)
        {
            List<NewsDataController.UpcomingEvent> sub = new List<NewsDataController.UpcomingEvent>();

            try
            {
                using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // The name is bracketed here, unlike the GetTags call, and is still appended
                    // to the same owner prefix.
                    using (SqlCommand cmd = new SqlCommand(QuasaRiaConnectionManager.GetOwnerAndQualifier() + "[uspQuasaRia_GetUpcomingEvents]", conn))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.CommandTimeout = 0;

                        cmd.Parameters.Add("@PortalId", SqlDbType.Int).Value = p_cea.PortalId;

                        cmd.Parameters.Add("@UserId", SqlDbType.Int).Value = p_cea.UserId;

                        cmd.Parameters.Add("@GARRATRAModuleID", SqlDbType.Int).Value = p_cea.ModuleId;

                        // RowCount is always sent here, zero included, unlike GetTags, which
                        // leaves it off when it is zero.
                        cmd.Parameters.Add("@RowCount", SqlDbType.Int).Value = p_cea.RowCount;

                        if (p_cea.AdminOrSuperUser)
                        {
                            cmd.Parameters.Add("@AdminOrSuperUser", SqlDbType.Bit).Value = p_cea.AdminOrSuperUser;
                        }

                        if (!string.IsNullOrEmpty(p_cea.LocaleCode))
                        {
                            cmd.Parameters.Add("@LocaleCode", SqlDbType.NVarChar, 20).Value = p_cea.LocaleCode;
                        }

                        if (p_cea.IsSocialInstance)
                        {
                            cmd.Parameters.Add("@IsSocialInstance", SqlDbType.Bit).Value = p_cea.IsSocialInstance;
                        }

                        if (p_cea.FilterByDnnUserId != null)
                        {
                            cmd.Parameters.Add("@FilterByDnnUserId", SqlDbType.Int).Value = p_cea.FilterByDnnUserId.Value;
                        }

                        if (p_cea.FilterByDnnGroupId != null)
                        {
                            cmd.Parameters.Add("@FilterByDnnGroupId", SqlDbType.Int).Value = p_cea.FilterByDnnGroupId.Value;
                        }

                        // As in GetTags, ShowAllAuthors is sent only when false.
                        if (!p_cea.ShowAllAuthors)
                        {
                            cmd.Parameters.Add("@ShowAllAuthors", SqlDbType.Bit).Value = p_cea.ShowAllAuthors;
                        }

                        // The value is cast to int for the zero test, but the untyped value itself
                        // is assigned to the TinyInt parameter.
                        if ((int)p_cea.CategoryFilterType != 0)
                        {
                            cmd.Parameters.Add("@CategoryFilterType", SqlDbType.TinyInt).Value = p_cea.CategoryFilterType;
                        }

                        // SatellitePermissionsSource fills the parameter named
                        // @PermissionSettingsSource, the same procedure parameter name GetTags
                        // fills from PermissionSettingsSource.
                        if ((int)p_cea.SatellitePermissionsSource != 0)
                        {
                            cmd.Parameters.Add("@PermissionSettingsSource", SqlDbType.TinyInt).Value = p_cea.SatellitePermissionsSource;
                        }

                        // Here PermissionsModuleId is nullable and tested against null, whereas
                        // GetTags tests an int against zero.
                        if (p_cea.PermissionsModuleId != null)
                        {
                            cmd.Parameters.Add("@PermissionsModuleID", SqlDbType.Int).Value = p_cea.PermissionsModuleId.Value;
                        }

                        if (p_cea.HideUnlocalizedItems != false)
                        {
                            cmd.Parameters.Add("@HideUnlocalizedItems", SqlDbType.Bit).Value = p_cea.HideUnlocalizedItems;
                        }

                        // The category filter goes out as @FilterCategoryId, a different parameter
                        // name from the @FilterByCategoryId used by GetTags.
                        if (p_cea.FilterCategoryId != null)
                        {
                            cmd.Parameters.Add("@FilterCategoryId", SqlDbType.Int).Value = p_cea.FilterCategoryId.Value;
                        }

                        if (p_cea.IsPortalSharing)
                        {
                            cmd.Parameters.Add("@IsPortalSharing", SqlDbType.Bit).Value = p_cea.IsPortalSharing;
                        }

                        // Unlike the other flags, this one is always sent and as an Int, 1 for
                        // true and 0 for false, never as a Bit and never omitted.
                        if (p_cea.IsIcalUpcomingOccurrences)
                        {
                            cmd.Parameters.Add("@IsIcalUpcomingOccurrences", SqlDbType.Int).Value = 1;
                        }
                        else
                        {
                            cmd.Parameters.Add("@IsIcalUpcomingOccurrences", SqlDbType.Int).Value = 0;
                        }


                        using (SqlDataReader reader = cmd.ExecuteReader(CommandBehavior.SingleResult))
                        {
                            if (reader.HasRows)
                            {
                                while (reader.Read())
                                {
                                    // Fields whose columns are DBNull are not assigned below, so
                                    // they keep whatever value a new UpcomingEvent starts with.
                                    NewsDataController.UpcomingEvent item = new NewsDataController.UpcomingEvent();

                                    // Columns read with a direct cast and no DBNull test, such as
                                    // ArticleID, PortalID, Title and the flags, must be non-null;
                                    // a DBNull there throws InvalidCastException and ends the
                                    // whole read in the catch.
                                    item.ArticleID = (int)reader["ArticleID"];
                                    if (reader["RecurringID"] != DBNull.Value)
                                    {
                                        item.RecurringID = (int)reader["RecurringID"];
                                    }

                                    item.PortalID = (int)reader["PortalID"];
                                    if (reader["UserID"] != DBNull.Value)
                                    {
                                        item.UserID = (int)reader["UserID"];
                                    }

                                    item.Title = (string)reader["Title"];
                                    if (reader["SubTitle"] != DBNull.Value)
                                    {
                                        item.SubTitle = (string)reader["SubTitle"];
                                    }
                                    if (reader["Summary"] != DBNull.Value)
                                    {
                                        item.Summary = (string)reader["Summary"];
                                    }
                                    if (reader["ArticleText"] != DBNull.Value)
                                    {
                                        item.ArticleText = (string)reader["ArticleText"];
                                    }
                                    if (reader["ArticleImage"] != DBNull.Value)
                                    {
                                        item.ArticleImage = (string)reader["ArticleImage"];
                                    }

                                    // Each stored date goes through
                                    // StringHelpers.ConvertFromUTCAndRemoveDST with the portal's
                                    // TimeZone; all four columns are cast directly, so none may be
                                    // null.
                                    item.DateAdded = StringHelpers.ConvertFromUTCAndRemoveDST((DateTime)reader["DateAdded"], portalSettings.TimeZone);
                                    item.LastModified = StringHelpers.ConvertFromUTCAndRemoveDST((DateTime)reader["LastModified"], portalSettings.TimeZone);
                                    item.PublishDate = StringHelpers.ConvertFromUTCAndRemoveDST((DateTime)reader["PublishDate"], portalSettings.TimeZone);
                                    item.ExpireDate = StringHelpers.ConvertFromUTCAndRemoveDST((DateTime)reader["ExpireDate"], portalSettings.TimeZone);

                                    item.Approved = (bool)reader["Approved"];

                                    item.Featured = (bool)reader["Featured"];
                                    item.NumberOfViews = (int)reader["NumberOfViews"];

                                    if (reader["RatingValue"] != DBNull.Value)
                                    {
                                        // The direct cast requires the column to come back as
                                        // decimal exactly; another numeric type throws
                                        // InvalidCastException.
                                        item.RatingValue = (decimal)reader["RatingValue"];
                                    }

                                    item.RatingCount = (int)reader["RatingCount"];

                                    item.AllowComments = (bool)reader["AllowComments"];

                                    item.Active = (bool)reader["Active"];

                                    item.TitleLink = (string)reader["TitleLink"];
                                    if (reader["DetailType"] != DBNull.Value)
                                    {
                                        item.DetailType = (string)reader["DetailType"];
                                    }

                                    if (reader["DetailTypeData"] != DBNull.Value)
                                    {
                                        item.DetailTypeData = (string)reader["DetailTypeData"];
                                    }

                                    if (reader["Template"] != DBNull.Value)
                                    {
                                        item.DetailsTemplate = (string)reader["Template"];
                                    }
                                    if (reader["Theme"] != DBNull.Value)
                                    {
                                        item.DetailsTheme = (string)reader["Theme"];
                                    }
                                    if (reader["GalleryPosition"] != DBNull.Value)
                                    {
                                        item.GalleryPosition = (string)reader["GalleryPosition"];
                                    }
                                    if (reader["GalleryDisplayType"] != DBNull.Value)
                                    {
                                        item.GalleryDisplayType = (string)reader["GalleryDisplayType"];
                                    }

                                    item.ShowMainImage = (bool)reader["ShowMainImage"];
                                    item.ShowMainImageFront = (bool)reader["ShowMainImageFront"];

                                    // The Template and Theme columns fill the DetailsTemplate and
                                    // DetailsTheme fields, and GalleryDisplayType is read a second
                                    // time here under the same DBNull test.
                                    if (reader["GalleryDisplayType"] != DBNull.Value)
                                    {
                                        item.GalleryDisplayType = (string)reader["GalleryDisplayType"];
                                    }

                                    if (reader["CommentsTheme"] != DBNull.Value)
                                    {
                                        item.CommentsTheme = (string)reader["CommentsTheme"];
                                    }

                                    if (reader["ArticleImageFolder"] != DBNull.Value)
                                    {
                                        item.ArticleImageFolder = (string)reader["ArticleImageFolder"];
                                    }

                                    if (reader["NumberOfComments"] != DBNull.Value)
                                    {
                                        item.NumberOfComments = (int)reader["NumberOfComments"];
                                    }

                                    item.ArticleImageSet = (bool)reader["ArticleImageSet"];

                                    if (reader["MetaDecription"] != DBNull.Value)
                                    {
                                        item.MetaDecription = (string)reader["MetaDecription"];
                                    }
                                    if (reader["MetaKeywords"] != DBNull.Value)
                                    {
                                        item.MetaKeywords = (string)reader["MetaKeywords"];
                                    }
                                    if (reader["DisplayStyle"] != DBNull.Value)
                                    {
                                        item.DisplayStyle = (string)reader["DisplayStyle"];
                                    }

                                    if (reader["CFGroupeID"] != DBNull.Value)
                                    {
                                        item.CFGroupeID = (int)reader["CFGroupeID"];
                                    }

                                    if (reader["DetailTarget"] != DBNull.Value)
                                    {
                                        item.DetailTarget = (string)reader["DetailTarget"];
                                    }

                                    item.ArticleFromRSS = (bool)reader["ArticleFromRSS"];

                                    item.HasPermissions = (bool)reader["HasPermissions"];

                                    item.EventArticle = (bool)reader["EventArticle"];

                                    // DetailMediaType is cast without a DBNull test, while
                                    // DetailMediaData just below is guarded.
                                    item.DetailMediaType = (string)reader["DetailMediaType"];
                                    if (reader["DetailMediaData"] != DBNull.Value)
                                    {
                                        item.DetailMediaData = (string)reader["DetailMediaData"];
                                    }

                                    if (reader["AuthorAliasName"] != DBNull.Value)
                                    {
                                        item.AuthorAliasName = (string)reader["AuthorAliasName"];
                                    }


                                    item.ShowGallery = (bool)reader["ShowGallery"];

                                    if (reader["ArticleGalleryID"] != DBNull.Value)
                                    {
                                        item.ArticleGalleryID = (int)reader["ArticleGalleryID"];
                                    }

                                    if (reader["MainImageTitle"] != DBNull.Value)
                                    {
                                        item.MainImageTitle = (string)reader["MainImageTitle"];
                                    }
                                    if (reader["MainImageDescription"] != DBNull.Value)
                                    {
                                        item.MainImageDescription = (string)reader["MainImageDescription"];
                                    }

                                    // ToString turns DBNull into an empty string, so
                                    // ConvertEmailPossibilities always receives a string and never
                                    // a null.
                                    string ep_value = reader["EmailPossibilities"].ToString();

                                    // ConvertEmailPossibilities writes into this item from the raw
                                    // column text, so it has to run before the item is added to
                                    // the list.
                                    NewsDataDB.ConvertEmailPossibilities(item, ep_value);

                                    if (reader["ContactEmail"] != DBNull.Value)
                                    {
                                        item.ContactEmail = (string)reader["ContactEmail"];
                                    }

                                    if (reader["GoogleMapData"] != DBNull.Value)
                                    {
                                        item.GoogleMapData = (string)reader["GoogleMapData"];
                                    }

                                    // DBNull and empty text both give an empty string here, so
                                    // either leaves CssCategoryClasses unset. Any other text must
                                    // be well-formed XML, or XElement.Parse throws and the read
                                    // stops with this row dropped.
                                    if (!string.IsNullOrEmpty(reader["CssCategoryClasses"].ToString()))
                                    {
                                        item.CssCategoryClasses = XElement.Parse(reader["CssCategoryClasses"].ToString());
                                    }

                                    // The event's own start and end dates get the same time-zone
                                    // conversion as the article dates above.
                                    item.StartDate = StringHelpers.ConvertFromUTCAndRemoveDST((DateTime)reader["StartDate"], portalSettings.TimeZone);
                                    item.EndDate = StringHelpers.ConvertFromUTCAndRemoveDST((DateTime)reader["EndDate"], portalSettings.TimeZone);

                                    item.WholeDay = (bool)reader["WholeDay"];

                                    item.ShowEndDate = (bool)reader["ShowEndDate"];

                                    // Only a nonzero CategoryFilterType lets the row's own link
                                    // ids through, each falling back separately to the caller's
                                    // default when null. For example, with type 2, a row LinkTabId
                                    // of 57 and a null LinkModuleId give LinkTabId 57 and
                                    // LinkModuleId equal to DefaultLinkModuleId.
                                    if ((int)p_cea.CategoryFilterType != 0)
                                    {
                                        if (reader["LinkTabId"] != DBNull.Value)
                                        {
                                            item.LinkTabId = (int)reader["LinkTabId"];
                                        }
                                        else
                                        {
                                            item.LinkTabId = p_cea.DefaultLinkTabId;
                                        }

                                        if (reader["LinkModuleId"] != DBNull.Value)
                                        {
                                            item.LinkModuleId = (int)reader["LinkModuleId"];
                                        }
                                        else
                                        {
                                            item.LinkModuleId = p_cea.DefaultLinkModuleId;
                                        }
                                    }
                                    else
                                    {
                                        // With a zero filter type the link columns are never read,
                                        // and every item gets the caller's default tab and module
                                        // ids.
                                        item.LinkTabId = p_cea.DefaultLinkTabId;
                                        item.LinkModuleId = p_cea.DefaultLinkModuleId;
                                    }

                                    if (reader["CustomSummary"] != DBNull.Value)
                                    {
                                        item.CustomSummary = (string)reader["CustomSummary"];
                                    }


                                    // The item is added only after every column has been read, so
                                    // a row that throws partway is never in the returned list.
                                    sub.Add(item);

                                }
                            }
                        }


                    }
                }

            }
            catch (Exception exc)
            {
                // As in GetTags, the failure is logged with the current portal settings from
                // PortalController, not with the portalSettings argument.
                DataAccess.LogException(exc, "CalendarGetUpcomingEvents", 1, DotNetNuke.Entities.Portals.PortalController.GetCurrentPortalSettings());
            }

            // On failure this is the list of rows fully read before the exception, which may be
            // empty.
            return sub;
        }

        #endregion
    }
}
