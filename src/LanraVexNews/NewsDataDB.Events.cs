/*
 * Loads one page of event articles by calling a stored procedure, then turns each returned row
 * into an Article in the collection it returns. The parameter object drives the call: a few
 * parameters are sent on every call, and the rest are added only when their value differs from a
 * fixed default, so the procedure uses its own value for any it does not receive. Date columns are
 * moved into the portal's time zone before they are stored. The total row count the procedure
 * reports is copied onto every article and onto the result for paging. Any exception is logged and
 * swallowed, so callers always get a result object, which may be partly filled or empty.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using DotNetNuke.Entities.Portals;

namespace EvriRen.Modules.LanraVexNews
{
    public static partial class NewsDataDB
    {
        #region Get
        /// <summary>
        /// Returns a page of events filtered by p_ifld; portalSettings supplies only the time zone
        /// used to convert the four date columns of each row.
        /// </summary>
        public static NewsDataController.NewsArticles GetEvents(NewsDataController.Params_GetEvents p_ifld, PortalSettings portalSettings)
        {
            // Created outside the try block so the method returns a non-null object even when the
            // connection, the query or a row conversion fails; rows added before such a failure
            // stay in the list.
            NewsDataController.NewsArticles res = new NewsDataController.NewsArticles();

            try
            {
                // Both using blocks dispose the connection and command when the method leaves
                // them, including when an exception escapes to the catch below.
                using (SqlConnection myConnection = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // The procedure name is prefixed with the owner and qualifier string from the
                    // connection manager, so the schema prefix is not hard-coded here.
                    using (SqlCommand myCommand = new SqlCommand(QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexnews_Events_List", myConnection))
                    {
                        myCommand.CommandType = CommandType.StoredProcedure;
                        // A timeout of zero tells ADO.NET to wait without limit, so a slow query
                        // blocks this call instead of failing with a timeout.
                        myCommand.CommandTimeout = 0;


                        // These five parameters are added on every call; the sort column and
                        // direction are declared as NVarChar of 30 and 4 characters.
                        myCommand.Parameters.Add("@PortalID", SqlDbType.Int).Value = p_ifld.PortalID;
                        myCommand.Parameters.Add("@ModuleID", SqlDbType.Int).Value = p_ifld.ModuleID;
                        myCommand.Parameters.Add("@UserID", SqlDbType.Int).Value = p_ifld.UserID;
                        myCommand.Parameters.Add("@OrderByColumnName", SqlDbType.NVarChar, 30).Value = p_ifld.OrderByColumnName;
                        myCommand.Parameters.Add("@OrderByDirection", SqlDbType.NVarChar, 4).Value = p_ifld.OrderByDirection;

                        // When the nullable id is null the parameter is left out entirely rather
                        // than sent as a database null.
                        if (p_ifld.OrderByCustomFieldID != null)
                            myCommand.Parameters.Add("@OrderByCustomFieldID", SqlDbType.Int).Value = p_ifld.OrderByCustomFieldID.Value;

                        // ItemsFrom and ItemsTo select the slice of rows the procedure returns for
                        // the current page; they are always sent.
                        myCommand.Parameters.Add("@ItemsFrom", SqlDbType.Int).Value = p_ifld.ItemsFrom;
                        myCommand.Parameters.Add("@ItemsTo", SqlDbType.Int).Value = p_ifld.ItemsTo;

                        // The range type is sent only when it is not the zero value, leaving the
                        // procedure's default range otherwise.
                        if (p_ifld.EventsDateRangeType != 0)
                            myCommand.Parameters.Add("@EventsDateRangeType", SqlDbType.TinyInt).Value = p_ifld.EventsDateRangeType;

                        // The explicit from and to dates travel only with the FromToDateTime range
                        // type; for every other type FromDate and ToDate are ignored.
                        if (p_ifld.EventsDateRangeType == EventsDateRangeType.FromToDateTime)
                        {
                            myCommand.Parameters.Add("@EventsFromDate", SqlDbType.DateTime).Value = p_ifld.FromDate;
                            myCommand.Parameters.Add("@EventsToDate", SqlDbType.DateTime).Value = p_ifld.ToDate;
                        }


                        // From here on each optional filter follows the same rule: zero, false,
                        // null or empty values are left out, and only a value that differs from
                        // that default is added.
                        if (p_ifld.OuterModuleID != 0)
                            myCommand.Parameters.Add("@OuterModuleID", SqlDbType.Int).Value = p_ifld.OuterModuleID;

                        if (p_ifld.OnlyOneCategory != null)
                            myCommand.Parameters.Add("@OnlyOneCategory", SqlDbType.Int).Value = p_ifld.OnlyOneCategory.Value;

                        if (p_ifld.Featured != false)
                            myCommand.Parameters.Add("@Featured", SqlDbType.Bit).Value = p_ifld.Featured;

                        // This flag is reversed: it is sent only when ShowAllAuthors is false, so
                        // true counts as the default. Its SQL type is Int, so the bool is passed
                        // as an integer.
                        if (p_ifld.ShowAllAuthors != true)
                            myCommand.Parameters.Add("@ShowAllAuthors", SqlDbType.Int).Value = p_ifld.ShowAllAuthors;

                        if (p_ifld.FilterByAuthor != 0)
                            myCommand.Parameters.Add("@FilterByAuthor", SqlDbType.Int).Value = p_ifld.FilterByAuthor;

                        if (p_ifld.FilterByGroupID != 0)
                            myCommand.Parameters.Add("@FilterByGroupID", SqlDbType.Int).Value = p_ifld.FilterByGroupID;

                        if (p_ifld.FilterByTags)
                            myCommand.Parameters.Add("@FilterByTags", SqlDbType.Bit).Value = p_ifld.FilterByTags;

                        if (p_ifld.FilterByDNNUserID != 0)
                            myCommand.Parameters.Add("@FilterByDNNUserID", SqlDbType.Int).Value = p_ifld.FilterByDNNUserID;

                        if (p_ifld.FilterByDNNGroupID != 0)
                            myCommand.Parameters.Add("@FilterByDNNGroupID", SqlDbType.Int).Value = p_ifld.FilterByDNNGroupID;


                        if (p_ifld.EditOnlyAsOwner != false)
                            myCommand.Parameters.Add("@EditOnlyAsOwner", SqlDbType.Bit).Value = p_ifld.EditOnlyAsOwner;

                        if (p_ifld.UserCanApprove != false)
                            myCommand.Parameters.Add("@UserCanApprove", SqlDbType.Bit).Value = p_ifld.UserCanApprove;

                        // Empty and null locale codes are treated alike and both leave the
                        // parameter out.
                        if (!string.IsNullOrEmpty(p_ifld.LocaleCode))
                            myCommand.Parameters.Add("@LocaleCode", SqlDbType.NVarChar, 20).Value = p_ifld.LocaleCode;

                        if (p_ifld.IsSocialInstance != false)
                            myCommand.Parameters.Add("@IsSocialInstance", SqlDbType.Bit).Value = p_ifld.IsSocialInstance;

                        if (!string.IsNullOrEmpty(p_ifld.FirstOrderBy))
                            myCommand.Parameters.Add("@FirstOrderBy", SqlDbType.NVarChar, 20).Value = p_ifld.FirstOrderBy;

                        if (p_ifld.Perm_ViewAllCategores != false)
                            myCommand.Parameters.Add("@Perm_ViewAllCategores", SqlDbType.Bit).Value = p_ifld.Perm_ViewAllCategores;

                        if (p_ifld.Perm_EditAllCategores != false)
                            myCommand.Parameters.Add("@Perm_EditAllCategores", SqlDbType.Bit).Value = p_ifld.Perm_EditAllCategores;

                        if (p_ifld.AdminOrSuperUser != false)
                            myCommand.Parameters.Add("@AdminOrSuperUser", SqlDbType.Bit).Value = p_ifld.AdminOrSuperUser;

                        // The default here is 1, not 0: a category filter type of 1 is never sent,
                        // while 0 or any other value is.
                        if (p_ifld.CategoryFilterType != 1)
                            myCommand.Parameters.Add("@CategoryFilterType", SqlDbType.TinyInt).Value = p_ifld.CategoryFilterType;

                        if (p_ifld.PermissionSettingsSource != false)
                            myCommand.Parameters.Add("@PermissionSettingsSource", SqlDbType.Bit).Value = p_ifld.PermissionSettingsSource;

                        if (p_ifld.FillterSettingsSource != false)
                            myCommand.Parameters.Add("@FillterSettingsSource", SqlDbType.Bit).Value = p_ifld.FillterSettingsSource;

                        // Only a StartDate that has a value is sent; its Value is passed, not the
                        // nullable wrapper.
                        if (p_ifld.StartDate != null)
                            myCommand.Parameters.Add("@StartDate", SqlDbType.DateTime).Value = p_ifld.StartDate.Value;

                        if (p_ifld.HideUnlocalizedItems != false)
                            myCommand.Parameters.Add("@HideUnlocalizedItems", SqlDbType.Bit).Value = p_ifld.HideUnlocalizedItems;

                        if (p_ifld.ListArchive != false)
                            myCommand.Parameters.Add("@ListArchive", SqlDbType.Bit).Value = p_ifld.ListArchive;

                        // The three filter lists are sent as text of up to 1000 characters each,
                        // only when not null or empty.
                        if (!string.IsNullOrEmpty(p_ifld.NewsFilterCategories))
                            myCommand.Parameters.Add("@NewsFilterCategories", SqlDbType.NVarChar, 1000).Value = p_ifld.NewsFilterCategories;

                        if (!string.IsNullOrEmpty(p_ifld.NewsFilterAuthors))
                            myCommand.Parameters.Add("@NewsFilterAuthors", SqlDbType.NVarChar, 1000).Value = p_ifld.NewsFilterAuthors;

                        if (!string.IsNullOrEmpty(p_ifld.NewsFilterGroups))
                            myCommand.Parameters.Add("@NewsFilterGroups", SqlDbType.NVarChar, 1000).Value = p_ifld.NewsFilterGroups;

                        if (p_ifld.FilterByTagID != null)
                            myCommand.Parameters.Add("@FilterByTagID", SqlDbType.Int).Value = p_ifld.FilterByTagID.Value;

                        if (p_ifld.RestrictionByDateRange != null)
                            myCommand.Parameters.Add("@RestrictionByDateRange", SqlDbType.SmallInt).Value = p_ifld.RestrictionByDateRange.Value;

                        if (p_ifld.AdminFuturePostsVisible != false)
                            myCommand.Parameters.Add("@AdminFuturePostsVisible", SqlDbType.Bit).Value = p_ifld.AdminFuturePostsVisible;

                        if (p_ifld.UseAndOperator != false)
                            myCommand.Parameters.Add("@UseAndOperator", SqlDbType.Bit).Value = p_ifld.UseAndOperator;

                        // The enum is cast to int before being assigned, and it is sent only when
                        // it is not zero.
                        if (p_ifld.GoogleMapsFilter != 0)
                            myCommand.Parameters.Add("@GoogleMapsFilter", SqlDbType.TinyInt).Value = (int)p_ifld.GoogleMapsFilter;

                        if (p_ifld.FilterByCustomFields != false)
                            myCommand.Parameters.Add("@FilterByCustomFields", SqlDbType.Bit).Value = p_ifld.FilterByCustomFields;

                        if (p_ifld.IsPortalSharing != false)
                            myCommand.Parameters.Add("@IsPortalSharing", SqlDbType.Bit).Value = p_ifld.IsPortalSharing;

                        if (p_ifld.CanEditAllContent != false)
                            myCommand.Parameters.Add("@CanEditAllContent", SqlDbType.Bit).Value = p_ifld.CanEditAllContent;

                        // Like ShowAllAuthors, these two permission flags default to true and are
                        // sent only when set to false.
                        if (p_ifld.QueryPermissionsPerArticles != true)
                            myCommand.Parameters.Add("@QueryPermissionsPerArticles", SqlDbType.Bit).Value = p_ifld.QueryPermissionsPerArticles;

                        if (p_ifld.QueryModulePermissions != true)
                            myCommand.Parameters.Add("@QueryModulePermissions", SqlDbType.Bit).Value = p_ifld.QueryModulePermissions;
                        if (p_ifld.OnlyEventsWithRegistration)
                            myCommand.Parameters.Add("@OnlyEventsWithRegistration", SqlDbType.Bit).Value = p_ifld.OnlyEventsWithRegistration;

                        // SingleResult tells the reader to expect one result set, so only the
                        // first set the procedure returns is read.
                        using (SqlDataReader myReader = myCommand.ExecuteReader(CommandBehavior.SingleResult))
                        {
                            // With no rows the loop is skipped: the list stays empty and
                            // AllItemsCountForPageing keeps whatever value the NewsArticles
                            // constructor gave it.
                            if (myReader.HasRows)
                            {
                                while (myReader.Read())
                                {
                                    // Columns cast directly without a DBNull check must never be
                                    // null in the result. A null there throws
                                    // InvalidCastException, which the catch logs, and the rows
                                    // already added are still returned.
                                    Article article = new Article();

                                    article.ArticleID = (int)myReader["ArticleID"];
                                    if (myReader["RecurringID"] != DBNull.Value)
                                        article.RecurringID = (int)myReader["RecurringID"];


                                    article.PortalID = (int)myReader["PortalID"];
                                    if (myReader["UserID"] != DBNull.Value)
                                        article.UserID = (int)myReader["UserID"];

                                    article.Title = (string)myReader["Title"];
                                    if (myReader["SubTitle"] != DBNull.Value)
                                        article.SubTitle = (string)myReader["SubTitle"];

                                    if (myReader["Summary"] != DBNull.Value)
                                        article.Summary = (string)myReader["Summary"];
                                    if (myReader["ArticleText"] != DBNull.Value)
                                        article.ArticleText = (string)myReader["ArticleText"];
                                    if (myReader["ArticleImage"] != DBNull.Value)
                                        article.ArticleImage = (string)myReader["ArticleImage"];

                                    // All four dates go through the same helper with the portal's
                                    // TimeZone, so stored values are converted from the database
                                    // form before callers see them.
                                    article.DateAdded = StringHelpers.ConvertFromUTCAndRemoveDST((DateTime)myReader["DateAdded"], portalSettings.TimeZone);
                                    article.LastModified = StringHelpers.ConvertFromUTCAndRemoveDST((DateTime)myReader["LastModified"], portalSettings.TimeZone);
                                    article.PublishDate = StringHelpers.ConvertFromUTCAndRemoveDST((DateTime)myReader["PublishDate"], portalSettings.TimeZone);
                                    article.ExpireDate = StringHelpers.ConvertFromUTCAndRemoveDST((DateTime)myReader["ExpireDate"], portalSettings.TimeZone);

                                    article.Approved = (bool)myReader["Approved"];

                                    article.Featured = (bool)myReader["Featured"];

                                    article.NumberOfViews = (int)myReader["NumberOfViews"];

                                    // RatingValue is read as decimal, and it keeps the Article
                                    // default when the column is null, for example an article with
                                    // no ratings yet.
                                    if (myReader["RatingValue"] != DBNull.Value)
                                        article.RatingValue = (decimal)myReader["RatingValue"];
                                    article.RatingCount = (int)myReader["RatingCount"];

                                    article.AllowComments = (bool)myReader["AllowComments"];

                                    article.Active = (bool)myReader["Active"];

                                    article.TitleLink = (string)myReader["TitleLink"];

                                    if (myReader["DetailType"] != DBNull.Value)
                                        article.DetailType = (string)myReader["DetailType"];
                                    if (myReader["DetailTypeData"] != DBNull.Value)
                                        article.DetailTypeData = (string)myReader["DetailTypeData"];

                                    if (myReader["DetailsTemplate"] != DBNull.Value)
                                        article.DetailsTemplate = (string)myReader["DetailsTemplate"];
                                    if (myReader["DetailsTheme"] != DBNull.Value)
                                        article.DetailsTheme = (string)myReader["DetailsTheme"];

                                    if (myReader["GalleryPosition"] != DBNull.Value)
                                        article.GalleryPosition = (string)myReader["GalleryPosition"];
                                    if (myReader["GalleryDisplayType"] != DBNull.Value)
                                        article.GalleryDisplayType = (string)myReader["GalleryDisplayType"];

                                    article.ShowMainImage = (bool)myReader["ShowMainImage"];
                                    article.ShowMainImageFront = (bool)myReader["ShowMainImageFront"];

                                    // GalleryDisplayType is read a second time with the same
                                    // check, so the second assignment writes the same value again.
                                    if (myReader["GalleryDisplayType"] != DBNull.Value)
                                        article.GalleryDisplayType = (string)myReader["GalleryDisplayType"];
                                    if (myReader["CommentsTheme"] != DBNull.Value)
                                        article.CommentsTheme = (string)myReader["CommentsTheme"];

                                    if (myReader["ArticleImageFolder"] != DBNull.Value)
                                        article.ArticleImageFolder = (string)myReader["ArticleImageFolder"];

                                    if (myReader["NumberOfComments"] != DBNull.Value)
                                        article.NumberOfComments = (int)myReader["NumberOfComments"];
                                    article.ArticleImageSet = (bool)myReader["ArticleImageSet"];

                                    if (myReader["MetaDecription"] != DBNull.Value)
                                        article.MetaDecription = (string)myReader["MetaDecription"];
                                    if (myReader["MetaKeywords"] != DBNull.Value)
                                        article.MetaKeywords = (string)myReader["MetaKeywords"];
                                    if (myReader["DisplayStyle"] != DBNull.Value)
                                        article.DisplayStyle = (string)myReader["DisplayStyle"];

                                    if (myReader["CFGroupeID"] != DBNull.Value)
                                        article.CFGroupeID = (int)myReader["CFGroupeID"];
                                    if (myReader["DetailTarget"] != DBNull.Value)
                                        article.DetailTarget = (string)myReader["DetailTarget"];

                                    article.ArticleFromRSS = (bool)myReader["ArticleFromRSS"];
                                    article.HasPermissions = (bool)myReader["HasPermissions"];
                                    article.EventArticle = (bool)myReader["EventArticle"];

                                    article.DetailMediaType = (string)myReader["DetailMediaType"];
                                    if (myReader["DetailMediaData"] != DBNull.Value)
                                        article.DetailMediaData = (string)myReader["DetailMediaData"];
                                    if (myReader["AuthorAliasName"] != DBNull.Value)
                                        article.AuthorAliasName = (string)myReader["AuthorAliasName"];

                                    article.ShowGallery = (bool)myReader["ShowGallery"];
                                    if (myReader["ArticleGalleryID"] != DBNull.Value)
                                        article.ArticleGalleryID = (int)myReader["ArticleGalleryID"];

                                    if (myReader["MainImageTitle"] != DBNull.Value)
                                        article.MainImageTitle = (string)myReader["MainImageTitle"];
                                    if (myReader["MainImageDescription"] != DBNull.Value)
                                        article.MainImageDescription = (string)myReader["MainImageDescription"];


                                    // Every row carries the same AllItemsCount, the total number
                                    // of matching rows, not just those in this page, and it is
                                    // copied onto each article.
                                    article.Count = (int)myReader["AllItemsCount"];

                                    // These flags are true only when the column's text form is
                                    // exactly "1". An integer 1 gives true, while 0, a database
                                    // null (which gives an empty string) or any other text gives
                                    // false.
                                    article.UserCanApprove = myReader["UserCanApprove"].ToString() == "1";
                                    article.UserCanPublish = myReader["UserCanPublish"].ToString() == "1";
                                    // SettingFlags is stored as text; a null column becomes an
                                    // empty string rather than null.
                                    article.SettingFlags = myReader["SettingFlags"].ToString();

                                    article.UserCanEdit = myReader["UserCanEdit"].ToString() == "1";
                                    if (myReader["ContactEmail"] != DBNull.Value)
                                        article.ContactEmail = (string)myReader["ContactEmail"];

                                    if (myReader["EventUserItemId"] != DBNull.Value)
                                        article.EventUserItemId = (int)myReader["EventUserItemId"];

                                    // Written on every row, so the last row's value stands. For
                                    // example, three rows each reporting 42 leave
                                    // AllItemsCountForPageing at 42 for the pager while the list
                                    // holds three articles.
                                    res.AllItemsCountForPageing = (int)myReader["AllItemsCount"];

                                    res.listArticle.Add(article);
                                }
                            }
                        }

                    }
                }
            }
            catch (Exception exc)
            {
                // Failures are logged with the method name, the value 1 and the current portal's
                // settings taken from PortalController rather than the portalSettings argument.
                // They are not rethrown, so the caller cannot tell an error from an empty result
                // except by the log.
                DataAccess.LogException(exc, "NewsDataDB.GetEvents", 1, PortalController.GetCurrentPortalSettings());
            }

            // Holds every article read before the loop ended or an exception stopped it.
            return res;
        }
        #endregion

      

    }
}
