/*
 * Loads one page of articles for a module's list view by calling the QuasaRia_GetAllContent stored
 * procedure and turning each returned row into an Article. GetAllContentListData maps the
 * Params_GetAllContent filter object onto SQL parameters, sending most optional filters only when
 * they differ from a neutral value, and then reads a single result set row by row. Dates are
 * converted with the portal's time zone through StringHelpers, Y/N columns become booleans, and
 * the procedure's Count column is copied onto the collection for paging. Any exception is logged
 * through DataAccess, and whatever was collected up to that point is returned rather than
 * rethrown.
 */
using DotNetNuke.Common;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using DotNetNuke.Security.Roles;

namespace EvriRen.Modules.LanraVexNews
{
    public static partial class NewsDataDB
    {
        /// <summary>
        /// Vrací All Article list data.
        /// </summary>
        public static NewsDataController.NewsArticles GetAllContentListData(NewsDataController.Params_GetAllContent p_ifld, DotNetNuke.Entities.Portals.PortalSettings portalSettings)
        {
            NewsDataController.NewsArticles oArticles;
            // The collection is created before the try block, so callers always get a non-null
            // object back, even when the query fails; in that case the list is empty or holds only
            // the rows read before the error.
            oArticles = new NewsDataController.NewsArticles();
            try
            {
                using (var connection = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // The procedure name is prefixed with the owner and qualifier from the
                    // connection manager, so the same code can run against databases that use an
                    // object qualifier.
                    string commandText = QuasaRiaConnectionManager.GetOwnerAndQualifier() + "QuasaRia_GetAllContent";
                    using (SqlCommand command = new SqlCommand(commandText, connection))
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        // A timeout of 0 lets ADO.NET wait with no time limit, so a slow listing
                        // query is never cut off by the client.
                        command.CommandTimeout = 0;
                        command.Parameters.Add("@PortalID", SqlDbType.Int).Value = p_ifld.PortalID;
                        command.Parameters.Add("@ModuleID", SqlDbType.Int).Value = p_ifld.ModuleID;
                        command.Parameters.Add("@UserID", SqlDbType.Int).Value = p_ifld.UserID;
                        // The sort column and direction are always sent. The direction parameter
                        // is only four characters wide, which is just enough for a value such as
                        // "DESC".
                        command.Parameters.Add("@OrderByColumnName", SqlDbType.NVarChar, 30).Value = p_ifld.OrderByColumnName;
                        command.Parameters.Add("@OrderByDirection", SqlDbType.NVarChar, 4).Value = p_ifld.OrderByDirection;
                        // Nullable filters are added only when they have a value, and are cast to
                        // their underlying type. When a parameter is not sent, the procedure uses
                        // its own declared default.
                        if (p_ifld.OrderByCustomFieldID != null) command.Parameters.Add("@OrderByCustomFieldID", SqlDbType.Int).Value = (int)p_ifld.OrderByCustomFieldID;
                        command.Parameters.Add("@ItemsFrom", SqlDbType.Int).Value = p_ifld.ItemsFrom;
                        command.Parameters.Add("@ItemsTo", SqlDbType.Int).Value = p_ifld.ItemsTo;
                        // The range type is sent for any non-zero value. Only the FromToDateTime
                        // case also adds explicit from and to dates, so other range types rely on
                        // the procedure to work out the window.
                        if (p_ifld.EventsDateRangeType != 0) { command.Parameters.Add("@EventsDateRangeType", SqlDbType.TinyInt).Value = p_ifld.EventsDateRangeType; }
                        if (p_ifld.EventsDateRangeType == EventsDateRangeType.FromToDateTime)
                        {
                            command.Parameters.Add("@EventsDateRange", SqlDbType.TinyInt).Value = p_ifld.EventsDateRangeType;
                            command.Parameters.Add("@EventsFromDate", SqlDbType.DateTime).Value = p_ifld.FromDate;
                            command.Parameters.Add("@EventsToDate", SqlDbType.DateTime).Value = p_ifld.ToDate;
                        }
                        if (p_ifld.OuterModuleID != 0) { command.Parameters.Add("@OuterModuleID", SqlDbType.Int).Value = p_ifld.OuterModuleID; }
                        if (p_ifld.OnlyOneCategory != null) command.Parameters.Add("@OnlyOneCategory", SqlDbType.Int).Value = (int)p_ifld.OnlyOneCategory;
                        if (p_ifld.Featured == true) { command.Parameters.Add("@Featured", SqlDbType.Bit).Value = p_ifld.Featured; }
                        // This condition is inverted: ShowAllAuthors is sent only when it is not
                        // true. The same pattern holds later for PermissionSettingsSource and
                        // FillterSettingsSource, so true is the value the procedure gets when the
                        // parameter is left out.
                        if (p_ifld.ShowAllAuthors != true) { command.Parameters.Add("@ShowAllAuthors", SqlDbType.Bit).Value = p_ifld.ShowAllAuthors; }
                        if (p_ifld.FilterByAuthor != 0) { command.Parameters.Add("@FilterByAuthor", SqlDbType.Int).Value = p_ifld.FilterByAuthor; }
                        if (p_ifld.FilterByGroupID != 0) { command.Parameters.Add("@FilterByGroupID", SqlDbType.Int).Value = p_ifld.FilterByGroupID; }
                        if (p_ifld.FilterByTags == true) { command.Parameters.Add("@FilterByTags", SqlDbType.Bit).Value = p_ifld.FilterByTags; }
                        if (p_ifld.FilterByArticles == true) { command.Parameters.Add("@FilterByArticles", SqlDbType.Bit).Value = p_ifld.FilterByArticles; }
                        if (p_ifld.FilterByDNNUserID != 0) { command.Parameters.Add("@FilterByDNNUserID", SqlDbType.Int).Value = p_ifld.FilterByDNNUserID; };
                        if (p_ifld.FilterByDNNGroupID != 0) { command.Parameters.Add("@FilterByDNNGroupID", SqlDbType.Int).Value = p_ifld.FilterByDNNGroupID; };
                        if (p_ifld.EditOnlyAsOwner == true) { command.Parameters.Add("@EditOnlyAsOwner", SqlDbType.Bit).Value = p_ifld.EditOnlyAsOwner; }
                        if (p_ifld.UserCanApprove == true) { command.Parameters.Add("@UserCanApprove", SqlDbType.Bit).Value = p_ifld.UserCanApprove; }
                        // String filters are skipped when null or empty. An empty string and a
                        // missing value therefore reach the procedure in the same way.
                        if (!string.IsNullOrEmpty(p_ifld.LocaleCode)) { command.Parameters.Add("@LocaleCode", SqlDbType.NVarChar, 20).Value = p_ifld.LocaleCode; }
                        if (p_ifld.IsSocialInstance == true) { command.Parameters.Add("@IsSocialInstance", SqlDbType.Bit).Value = p_ifld.IsSocialInstance; }
                        if (!string.IsNullOrEmpty(p_ifld.FirstOrderBy)) { command.Parameters.Add("@FirstOrderBy", SqlDbType.NVarChar, 20).Value = p_ifld.FirstOrderBy; }
                        if (p_ifld.Perm_ViewAllCategores == true) { command.Parameters.Add("@Perm_ViewAllCategores", SqlDbType.Bit).Value = p_ifld.Perm_ViewAllCategores; }
                        if (p_ifld.Perm_EditAllCategores == true) { command.Parameters.Add("@Perm_EditAllCategores", SqlDbType.Bit).Value = p_ifld.Perm_EditAllCategores; }
                        if (p_ifld.AdminOrSuperUser == true) { command.Parameters.Add("@AdminOrSuperUser", SqlDbType.Bit).Value = p_ifld.AdminOrSuperUser; }
                        // CategoryFilterType is sent only when it differs from 1, so 1 acts as the
                        // value assumed when the parameter is absent.
                        if (p_ifld.CategoryFilterType != 1) { command.Parameters.Add("@CategoryFilterType", SqlDbType.TinyInt).Value = p_ifld.CategoryFilterType; }
                        if (p_ifld.PermissionSettingsSource != true) { command.Parameters.Add("@PermissionSettingsSource", SqlDbType.Bit).Value = p_ifld.PermissionSettingsSource; }
                        if (p_ifld.FillterSettingsSource != true) { command.Parameters.Add("@FillterSettingsSource", SqlDbType.Bit).Value = p_ifld.FillterSettingsSource; }
                        if (p_ifld.HideUnlocalizedItems == true) { command.Parameters.Add("@HideUnlocalizedItems", SqlDbType.Bit).Value = p_ifld.HideUnlocalizedItems; }
                        // The category, author and group filters are passed as single strings of
                        // up to 1000 characters. Any splitting of their contents happens inside
                        // the procedure.
                        if (!string.IsNullOrEmpty(p_ifld.NewsFilterCategories)) { command.Parameters.Add("@NewsFilterCategories", SqlDbType.NVarChar, 1000).Value = p_ifld.NewsFilterCategories; }
                        if (!string.IsNullOrEmpty(p_ifld.NewsFilterAuthors)) { command.Parameters.Add("@NewsFilterAuthors", SqlDbType.NVarChar, 1000).Value = p_ifld.NewsFilterAuthors; }
                        if (!string.IsNullOrEmpty(p_ifld.NewsFilterGroups)) { command.Parameters.Add("@NewsFilterGroups", SqlDbType.NVarChar, 1000).Value = p_ifld.NewsFilterGroups; }
                        if (p_ifld.StartDate != null) { command.Parameters.Add("@StartDate", SqlDbType.DateTime).Value = (DateTime)p_ifld.StartDate; }
                        if (p_ifld.ListArchive == true) { command.Parameters.Add("@ListArchive", SqlDbType.Bit).Value = p_ifld.ListArchive; }
                        if (p_ifld.FilterByTagID != null) { command.Parameters.Add("@FilterByTagID", SqlDbType.Int).Value = (int)p_ifld.FilterByTagID; }
                        // The date-range restriction is cast to int but declared as SmallInt.
                        // Values outside the SmallInt range cannot be sent this way.
                        if (p_ifld.RestrictionByDateRange != null) { command.Parameters.Add("@RestrictionByDateRange", SqlDbType.SmallInt).Value = (int)p_ifld.RestrictionByDateRange; }
                        if (p_ifld.AdminFuturePostsVisible == true) { command.Parameters.Add("@AdminFuturePostsVisible", SqlDbType.Bit).Value = p_ifld.AdminFuturePostsVisible; }
                        if (p_ifld.UseAndOperator == true) { command.Parameters.Add("@UseAndOperator", SqlDbType.Bit).Value = p_ifld.UseAndOperator; }
                        // The map filter enum is converted to a byte to fit the TinyInt parameter.
                        // GoogleMapsFilter.None is never sent.
                        if (p_ifld.GoogleMapsFilter != GoogleMapsFilter.None) { command.Parameters.Add("@GoogleMapsFilter", SqlDbType.TinyInt).Value = Convert.ToByte(p_ifld.GoogleMapsFilter); }
                        if (p_ifld.FilterByCustomFields == true) { command.Parameters.Add("@FilterByCustomFields", SqlDbType.Bit).Value = p_ifld.FilterByCustomFields; }
                        if (p_ifld.IsPortalSharing == true) { command.Parameters.Add("@IsPortalSharing", SqlDbType.Bit).Value = p_ifld.IsPortalSharing; }
                        if (p_ifld.CanEditAllContent == true) { command.Parameters.Add("@CanEditAllContent", SqlDbType.Bit).Value = p_ifld.CanEditAllContent; }

                        // These two permission switches are sent only when false. Any other value
                        // leaves the decision to the procedure's default.
                        if (p_ifld.QueryPermissionsPerArticles == false) { command.Parameters.Add("@QueryPermissionsPerArticles", SqlDbType.Bit).Value = p_ifld.QueryPermissionsPerArticles; }
                        if (p_ifld.QueryModulePermissions == false) { command.Parameters.Add("@QueryModulePermissions", SqlDbType.Bit).Value = p_ifld.QueryModulePermissions; }

                        // SingleResult tells the provider that only the first result set is
                        // needed. Any further sets the procedure produces are not read.
                        using (var reader = command.ExecuteReader(System.Data.CommandBehavior.SingleResult))
                        {
                            Article ArticleObject;
                            // When there are no rows, the list stays empty and
                            // AllItemsCountForPageing keeps whatever value the collection started
                            // with.
                            if (reader.HasRows)
                            {
                                while (reader.Read())
                                {
                                    ArticleObject = new Article();
                                    // Columns read with a direct cast, such as ArticleID, Title
                                    // and the dates, must never be DBNull. A null there throws
                                    // InvalidCastException, which is caught below and ends the
                                    // read with a partial list.
                                    ArticleObject.ArticleID = (int)reader["ArticleID"];
                                    // Nullable columns are checked against DBNull first. A null
                                    // column leaves the property at its default value rather than
                                    // failing the cast.
                                    if (reader["RecurringID"] != DBNull.Value) { ArticleObject.RecurringID = (int?)reader["RecurringID"]; }
                                    ArticleObject.PortalID = (int)reader["PortalID"];
                                    if (reader["UserID"] != DBNull.Value) { ArticleObject.UserID = (int?)reader["UserID"]; }
                                    ArticleObject.Title = (string)reader["Title"];
                                    if (reader["SubTitle"] != DBNull.Value) { ArticleObject.SubTitle = (string)reader["SubTitle"]; }
                                    if (reader["Summary"] != DBNull.Value) { ArticleObject.Summary = (string)reader["Summary"]; }
                                    if (reader["ArticleText"] != DBNull.Value) { ArticleObject.ArticleText = (string)reader["ArticleText"]; }
                                    if (reader["ArticleImage"] != DBNull.Value) { ArticleObject.ArticleImage = (string)reader["ArticleImage"]; }
                                    // All four timestamps go through
                                    // StringHelpers.ConvertFromUTCAndRemoveDST with the portal's
                                    // time zone. The Article therefore holds values converted for
                                    // that portal, not the raw database values.
                                    ArticleObject.DateAdded = StringHelpers.ConvertFromUTCAndRemoveDST((DateTime)reader["DateAdded"], portalSettings.TimeZone);
                                    ArticleObject.LastModified = StringHelpers.ConvertFromUTCAndRemoveDST((DateTime)reader["LastModified"], portalSettings.TimeZone);
                                    ArticleObject.PublishDate = StringHelpers.ConvertFromUTCAndRemoveDST((DateTime)reader["PublishDate"], portalSettings.TimeZone);
                                    ArticleObject.ExpireDate = StringHelpers.ConvertFromUTCAndRemoveDST((DateTime)reader["ExpireDate"], portalSettings.TimeZone);
                                    ArticleObject.Approved = (bool)reader["Approved"];
                                    ArticleObject.Featured = (bool)reader["Featured"];
                                    ArticleObject.NumberOfViews = (int)reader["NumberOfViews"];
                                    // Rating is read as decimal into RatingValue. The column must
                                    // come back as SQL decimal or numeric for this cast to
                                    // succeed.
                                    if (reader["Rating"] != DBNull.Value) { ArticleObject.RatingValue = (decimal)reader["Rating"]; }
                                    ArticleObject.RatingCount = (int)reader["RatingCount"];
                                    ArticleObject.AllowComments = (bool)reader["AllowComments"];
                                    ArticleObject.Active = (bool)reader["Active"];
                                    ArticleObject.TitleLink = (string)reader["TitleLink"];
                                    if (reader["DetailType"] != DBNull.Value) { ArticleObject.DetailType = (string)reader["DetailType"]; }
                                    if (reader["DetailTypeData"] != DBNull.Value) { ArticleObject.DetailTypeData = (string)reader["DetailTypeData"]; }
                                    if (reader["DetailsTemplate"] != DBNull.Value) { ArticleObject.DetailsTemplate = (string)reader["DetailsTemplate"]; }
                                    if (reader["DetailsTheme"] != DBNull.Value) { ArticleObject.DetailsTheme = (string)reader["DetailsTheme"]; }
                                    if (reader["GalleryPosition"] != DBNull.Value) { ArticleObject.GalleryPosition = (string)reader["GalleryPosition"]; }
                                    if (reader["GalleryDisplayType"] != DBNull.Value) { ArticleObject.GalleryDisplayType = (string)reader["GalleryDisplayType"]; }
                                    ArticleObject.ShowMainImage = (bool)reader["ShowMainImage"];
                                    ArticleObject.ShowMainImageFront = (bool)reader["ShowMainImageFront"];
                                    if (reader["GalleryDisplayType"] != DBNull.Value) { ArticleObject.GalleryDisplayType = (string)reader["GalleryDisplayType"]; }
                                    if (reader["CommentsTheme"] != DBNull.Value) { ArticleObject.CommentsTheme = (string)reader["CommentsTheme"]; }
                                    if (reader["ArticleImageFolder"] != DBNull.Value) { ArticleObject.ArticleImageFolder = (string)reader["ArticleImageFolder"]; }
                                    if (reader["NumberOfComments"] != DBNull.Value) { ArticleObject.NumberOfComments = (int?)reader["NumberOfComments"]; }
                                    ArticleObject.ArticleImageSet = (bool)reader["ArticleImageSet"];
                                    if (reader["MetaDecription"] != DBNull.Value) { ArticleObject.MetaDecription = (string)reader["MetaDecription"]; }
                                    if (reader["MetaKeywords"] != DBNull.Value) { ArticleObject.MetaKeywords = (string)reader["MetaKeywords"]; }
                                    if (reader["DisplayStyle"] != DBNull.Value) { ArticleObject.DisplayStyle = (string)reader["DisplayStyle"]; }
                                    if (reader["CFGroupeID"] != DBNull.Value) { ArticleObject.CFGroupeID = (int?)reader["CFGroupeID"]; }
                                    if (reader["DetailTarget"] != DBNull.Value) { ArticleObject.DetailTarget = (string)reader["DetailTarget"]; }
                                    ArticleObject.ArticleFromRSS = (bool)reader["ArticleFromRSS"];
                                    ArticleObject.HasPermissions = (bool)reader["HasPermissions"];
                                    ArticleObject.EventArticle = (bool)reader["EventArticle"];
                                    ArticleObject.DetailMediaType = (string)reader["DetailMediaType"];
                                    if (reader["DetailMediaData"] != DBNull.Value) { ArticleObject.DetailMediaData = (string)reader["DetailMediaData"]; };
                                    if (reader["AuthorAliasName"] != DBNull.Value) { ArticleObject.AuthorAliasName = (string)reader["AuthorAliasName"]; }
                                    ArticleObject.ShowGallery = (bool)reader["ShowGallery"];
                                    if (reader["ArticleGalleryID"] != DBNull.Value) { ArticleObject.ArticleGalleryID = (int?)reader["ArticleGalleryID"]; }
                                    if (reader["MainImageTitle"] != DBNull.Value) { ArticleObject.MainImageTitle = (string)reader["MainImageTitle"]; }
                                    if (reader["MainImageDescription"] != DBNull.Value) { ArticleObject.MainImageDescription = (string)reader["MainImageDescription"]; }
                                    // Count holds the same number on every row, which is what lets
                                    // it be copied to the collection below. It also means each
                                    // Article carries the total along with its own data.
                                    ArticleObject.Count = (int)reader["Count"];
                                    // The permission flags come back as text. Only the exact value
                                    // "Y" becomes true, and anything else, including DBNull (which
                                    // ToString turns into an empty string), becomes false. For
                                    // example, "y" gives false.
                                    ArticleObject.UserCanApprove = (reader["UserCanApprove"].ToString() == "Y") ? true : false;
                                    ArticleObject.UserCanPublish = (reader["UserCanPublish"].ToString() == "Y") ? true : false;
                                    // The raw Y/N text is handed to helper methods that set the
                                    // related properties on the same Article. Convert.ToString and
                                    // ToString both produce an empty string for DBNull, so both
                                    // helpers receive a string.
                                    SetAjaxDataYN(ArticleObject, reader["AjaxDataYN"].ToString());
                                    SetAjaxMasonryRenderDataYN(ArticleObject, Convert.ToString(reader["AjaxMasonrayRenderDataYN"]));
                                    ArticleObject.UserCanEdit = (reader["UserCanEdit"].ToString() == "Y") ? true : false;
                                    if (reader["ContactEmail"] != DBNull.Value) { ArticleObject.ContactEmail = (string)reader["ContactEmail"]; }
                                    if (reader["DetailsArticleImage"] != DBNull.Value) { ArticleObject.DetailsArticleImage = (string)reader["DetailsArticleImage"]; }

                                    if (reader["SimpleForumTopicId"] != DBNull.Value) { ArticleObject.SimpleForumTopicId = (int?)reader["SimpleForumTopicId"]; }


                                    // This is overwritten on each row, so after the loop it holds
                                    // the last row's Count. With a page of 10 rows from 57
                                    // matches, every row reports 57, and the collection ends with
                                    // 57 for the pager.
                                    oArticles.AllItemsCountForPageing = (int)reader["Count"];

                                    // Rows are added in the order the reader returns them, so the
                                    // sort chosen through OrderByColumnName and OrderByDirection
                                    // is kept.
                                    oArticles.listArticle.Add(ArticleObject);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged with the settings of the current portal, taken from
                // PortalController, rather than the portalSettings argument. The exception is not
                // rethrown, so callers cannot tell a failed query from an empty result.
                DataAccess.LogException(ex, "Error in NewsDataDB.GetAllContentListData", 1, DotNetNuke.Entities.Portals.PortalController.GetCurrentPortalSettings());
            }
            // The same object is returned on success, on an empty result and after a logged
            // exception.
            return oArticles;
        }
    }
}
