/*
 * Builds a parameter set for the events procedure from a Params_GetEvents object, runs it, and
 * maps each returned row into an Article added to a NewsArticles result. Paging, sorting and
 * identity values are sent on every call. Most filters are attached only when they hold a
 * non-neutral value, so the parameter set changes from call to call. Rows come from the first
 * result set only, and the per-row Count column also feeds the list's paging total. The
 * connection, command and reader sit in using blocks, so they are released even when the catch
 * runs.
 */
using System;
using System.Data;
using System.Data.SqlClient;


namespace EvriRen.Modules.LanraVexNews
{
    public static partial class NewsDataDB
    {

        /// <summary>
        /// Loads one page of event articles through the QuasaRia_GetEvents stored procedure,
        /// shifting the stored UTC dates into the portal's time zone. Any failure is logged and the
        /// articles read so far are returned, so callers get an empty or partial list instead of an
        /// exception.
        /// </summary>
        public static NewsDataController.NewsArticles GetEventsListData(NewsDataController.Params_GetEvents p_ifld, DotNetNuke.Entities.Portals.PortalSettings portalSettings)
        {
            // Created outside the try so it is still in scope for the final return after the catch
            // has run.
            NewsDataController.NewsArticles l_iNlstAri = new NewsDataController.NewsArticles();
            try
            {
                // ExecuteReader below needs an open connection, so GetDBConnection must hand back
                // one that is already open; if it does not, the resulting
                // InvalidOperationException goes to the catch and an empty list is returned.
                using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // The procedure name is built by plain concatenation, so whatever
                    // GetOwnerAndQualifier returns becomes the exact leading text of the name sent
                    // to SQL Server.
                    using (SqlCommand cmd = new SqlCommand(QuasaRiaConnectionManager.GetOwnerAndQualifier() + "QuasaRia_GetEvents", cn))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
						// A CommandTimeout of 0 removes the ADO.NET time limit, so a slow query
						// waits indefinitely instead of failing after the default 30 seconds.
						cmd.CommandTimeout = 0;
                        // These identity, ordering and paging values are added whatever their
                        // content; every parameter further down is added only under a condition.
                        cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = p_ifld.PortalID;
                        cmd.Parameters.Add("@ModuleID", SqlDbType.Int).Value = p_ifld.ModuleID;
                        cmd.Parameters.Add("@UserID", SqlDbType.Int).Value = p_ifld.UserID;
                        // The declared sizes cap the text sent: a column name longer than 30
                        // characters or a direction longer than 4, which is just room for "DESC",
                        // is cut to that size.
                        cmd.Parameters.Add("@OrderByColumnName", SqlDbType.NVarChar, 30).Value = p_ifld.OrderByColumnName;
                        cmd.Parameters.Add("@OrderByDirection", SqlDbType.NVarChar, 4).Value = p_ifld.OrderByDirection;
                        // The null check must come before the explicit cast, because casting a
                        // null Nullable<int> throws; when the value is null the parameter is left
                        // out entirely rather than sent as DBNull.
                        if (p_ifld.OrderByCustomFieldID != null) cmd.Parameters.Add("@OrderByCustomFieldID", SqlDbType.Int).Value = (int)p_ifld.OrderByCustomFieldID;
                        // ItemsFrom and ItemsTo bound the slice of rows requested for the current
                        // page.
                        cmd.Parameters.Add("@ItemsFrom", SqlDbType.Int).Value = p_ifld.ItemsFrom;
                        cmd.Parameters.Add("@ItemsTo", SqlDbType.Int).Value = p_ifld.ItemsTo;

                        // The range type is sent only when it is not AllEvents. FromToDateTime
                        // also sends the two boundary dates, and any other type is sent alone, so
                        // AllEvents adds no parameters, FromToDateTime adds three and the rest add
                        // one.
                        if(p_ifld.EventsDateRangeType!=EventsDateRangeType.AllEvents)cmd.Parameters.Add("@EventsDateRangeType", SqlDbType.TinyInt).Value = p_ifld.EventsDateRangeType;
                        if (p_ifld.EventsDateRangeType == EventsDateRangeType.FromToDateTime)
                        {
                            cmd.Parameters.Add("@FilterByEventRangeDateStart", SqlDbType.DateTime).Value = p_ifld.FromDate;
                            cmd.Parameters.Add("@FilterByEventRangeDateEnd", SqlDbType.DateTime).Value = p_ifld.ToDate;
                        }

                        // From here on each filter follows the same rule: it is added only when it
                        // differs from its neutral value (0, false, null or empty string), so an
                        // unset filter never reaches the procedure at all.
                        if (p_ifld.OuterModuleID != 0) cmd.Parameters.Add("@OuterModuleID", SqlDbType.Int).Value = p_ifld.OuterModuleID;
                        if (p_ifld.OnlyOneCategory != null) cmd.Parameters.Add("@OnlyOneCategory", SqlDbType.Int).Value = (int)p_ifld.OnlyOneCategory;
                        if (p_ifld.Featured) cmd.Parameters.Add("@Featured", SqlDbType.Bit).Value = p_ifld.Featured;
                        // This check is inverted: the flag is sent only when ShowAllAuthors is
                        // false, and the bool goes into an Int parameter, so the procedure
                        // receives 0.
                        if (!p_ifld.ShowAllAuthors) cmd.Parameters.Add("@ShowAllAuthors", SqlDbType.Int).Value = p_ifld.ShowAllAuthors;
                        if (p_ifld.FilterByAuthor != 0) cmd.Parameters.Add("@FilterByAuthor", SqlDbType.Int).Value = p_ifld.FilterByAuthor;
                        if (p_ifld.FilterByGroupID != 0) cmd.Parameters.Add("@FilterByGroupID", SqlDbType.Int).Value = p_ifld.FilterByGroupID;
                        if (p_ifld.FilterByTags) cmd.Parameters.Add("@FilterByTags", SqlDbType.Bit).Value = p_ifld.FilterByTags;
                        // The DNN user and group filters are sent under names that differ from
                        // their property names, @FilterUserID and @FilterGroupID.
                        if (p_ifld.FilterByDNNUserID != 0) cmd.Parameters.Add("@FilterUserID", SqlDbType.Int).Value = p_ifld.FilterByDNNUserID;
                        if (p_ifld.FilterByDNNGroupID != 0) cmd.Parameters.Add("@FilterGroupID", SqlDbType.Int).Value = p_ifld.FilterByDNNGroupID;
                        if (p_ifld.EditOnlyAsOwner) cmd.Parameters.Add("@EditOnlyAsOwner", SqlDbType.Bit).Value = p_ifld.EditOnlyAsOwner;
                        if (p_ifld.UserCanApprove) cmd.Parameters.Add("@UserCanApprove", SqlDbType.Bit).Value = p_ifld.UserCanApprove;
                        // IsNullOrEmpty makes both null and "" leave the parameter out; a locale
                        // code longer than 20 characters is cut to the declared size.
                        if (!string.IsNullOrEmpty(p_ifld.LocaleCode)) cmd.Parameters.Add("@LocaleCode", SqlDbType.NVarChar, 20).Value = p_ifld.LocaleCode;
                        if (p_ifld.IsSocialInstance) cmd.Parameters.Add("@IsSocialInstance", SqlDbType.Bit).Value = p_ifld.IsSocialInstance;
                        if (!string.IsNullOrEmpty(p_ifld.FirstOrderBy)) cmd.Parameters.Add("@FirstOrderBy", SqlDbType.NVarChar, 20).Value = p_ifld.FirstOrderBy;
                        if (p_ifld.Perm_ViewAllCategores) cmd.Parameters.Add("@Perm_ViewAllCategores", SqlDbType.Bit).Value = p_ifld.Perm_ViewAllCategores;
                        if (p_ifld.Perm_EditAllCategores) cmd.Parameters.Add("@Perm_EditAllCategores", SqlDbType.Bit).Value = p_ifld.Perm_EditAllCategores;
                        if (p_ifld.AdminOrSuperUser) cmd.Parameters.Add("@AdminOrSuperUser", SqlDbType.Bit).Value = p_ifld.AdminOrSuperUser;
                        // The neutral value here is 1, not 0, so 1 is never sent, while 0 or 2 are
                        // narrowed to a byte and sent as TinyInt.
                        if (p_ifld.CategoryFilterType != 1) cmd.Parameters.Add("@CategoryFilterType", SqlDbType.TinyInt).Value = (byte)p_ifld.CategoryFilterType;
                        if (p_ifld.PermissionSettingsSource) cmd.Parameters.Add("@PermissionSettingsSource", SqlDbType.Bit).Value = p_ifld.PermissionSettingsSource;
                        if (p_ifld.FillterSettingsSource) cmd.Parameters.Add("@FillterSettingsSource", SqlDbType.Bit).Value = p_ifld.FillterSettingsSource;

                        // StartDate is sent as given, with none of the time zone shifting that the
                        // dates read back from the rows receive.
                        if(p_ifld.StartDate!=null)cmd.Parameters.Add("@StartDate", SqlDbType.DateTime).Value = (DateTime)p_ifld.StartDate;
                        if (p_ifld.HideUnlocalizedItems) cmd.Parameters.Add("@HideUnlocalizedItems", SqlDbType.Bit).Value = p_ifld.HideUnlocalizedItems;
                        if (p_ifld.ListArchive) cmd.Parameters.Add("@FilterByArchive", SqlDbType.Bit).Value = p_ifld.ListArchive;

                        // The category, author and group filters each travel as a single string of
                        // at most 1000 characters, unchanged.
                        if (!string.IsNullOrEmpty(p_ifld.NewsFilterCategories)) cmd.Parameters.Add("@FilterByCategories", SqlDbType.NVarChar, 1000).Value = p_ifld.NewsFilterCategories;
                        if (!string.IsNullOrEmpty(p_ifld.NewsFilterAuthors)) cmd.Parameters.Add("@FilterByAuthors", SqlDbType.NVarChar, 1000).Value = p_ifld.NewsFilterAuthors;
                        if (!string.IsNullOrEmpty(p_ifld.NewsFilterGroups)) cmd.Parameters.Add("@FilterByGroups", SqlDbType.NVarChar, 1000).Value = p_ifld.NewsFilterGroups;

                        if(p_ifld.FilterByTagID!=null)cmd.Parameters.Add("@FilterByTagID", SqlDbType.Int).Value = (int)p_ifld.FilterByTagID;

                        // RestrictionByDateRange is sent under the name @MaximumDaysPast and
                        // narrowed to a short for the SmallInt parameter.
                        if (p_ifld.RestrictionByDateRange != null) cmd.Parameters.Add("@MaximumDaysPast", SqlDbType.SmallInt).Value = (short)p_ifld.RestrictionByDateRange;
                        if(p_ifld.AdminFuturePostsVisible)cmd.Parameters.Add("@AdminFuturePostsVisible", SqlDbType.Bit).Value = p_ifld.AdminFuturePostsVisible;
                        if (p_ifld.UseAndOperator) cmd.Parameters.Add("@UseAndOperator", SqlDbType.Bit).Value = p_ifld.UseAndOperator;

                        // GoogleMapsFilter is narrowed to a byte for the TinyInt parameter and
                        // sent under the name @FilterMapLocations.
                        if (p_ifld.GoogleMapsFilter != 0) cmd.Parameters.Add("@FilterMapLocations", SqlDbType.TinyInt).Value = (byte)p_ifld.GoogleMapsFilter;
                        if (p_ifld.FilterByCustomFields) cmd.Parameters.Add("@FiltertByCustoms", SqlDbType.Bit).Value = p_ifld.FilterByCustomFields;

                        // Portals sharing
                        if (p_ifld.IsPortalSharing)
                        {
                            cmd.Parameters.Add("@IsPortalSharing", SqlDbType.Bit).Value = p_ifld.IsPortalSharing;
                        }
                        if (p_ifld.CanEditAllContent)
                        {
                            cmd.Parameters.Add("@CanEditAllContent", SqlDbType.Bit).Value = p_ifld.CanEditAllContent;
                        }

                        // These two permission flags work the opposite way from the flags above:
                        // they are sent only when false, so true is the state in which nothing is
                        // passed.
                        if (p_ifld.QueryPermissionsPerArticles == false)
                        {
                            cmd.Parameters.Add("@QueryPermissionsPerArticles", SqlDbType.Bit).Value = p_ifld.QueryPermissionsPerArticles;
                        }
                        if (p_ifld.QueryModulePermissions == false)
                        {
                            cmd.Parameters.Add("@QueryModulePermissions", SqlDbType.Bit).Value = p_ifld.QueryModulePermissions;
                        }

                        // SingleResult tells the provider that only the first result set is
                        // wanted, so any further sets the procedure produces are not read.
                        using (SqlDataReader r = cmd.ExecuteReader(CommandBehavior.SingleResult))
                        {
                            if (r.HasRows)
                            {
                                while (r.Read())
                                {
                                    Article l_iArt = new Article();
                                    // Columns cast without a DBNull check, such as ArticleID,
                                    // Title and the four dates, must never be NULL. A DBNull makes
                                    // the cast throw, the catch ends the loop, and the list keeps
                                    // only the rows finished before it. Columns behind a DBNull
                                    // check leave the Article property at its default instead.
                                    l_iArt.ArticleID = (int)r["ArticleID"];
                                    if (r["RecurringID"] != DBNull.Value) l_iArt.RecurringID = (int)r["RecurringID"];
                                    l_iArt.PortalID = (int)r["PortalID"];
                                    if (r["UserID"] != DBNull.Value) l_iArt.UserID = (int)r["UserID"];
                                    l_iArt.Title = (string)r["Title"];
                                    if (r["SubTitle"] != DBNull.Value) l_iArt.SubTitle = (string)r["SubTitle"];
                                    if (r["Summary"] != DBNull.Value) l_iArt.Summary = (string)r["Summary"];
                                    if (r["ArticleText"] != DBNull.Value) l_iArt.ArticleText = (string)r["ArticleText"];
                                    if (r["ArticleImage"] != DBNull.Value) l_iArt.ArticleImage = (string)r["ArticleImage"];
                                    // All four dates use the TimeZone from the portalSettings
                                    // argument, not anything tied to p_ifld.PortalID, so the shift
                                    // follows whichever portal's settings the caller passes.
                                    l_iArt.DateAdded = StringHelpers.ConvertFromUTCAndRemoveDST((DateTime)r["DateAdded"], portalSettings.TimeZone);
                                    l_iArt.LastModified = StringHelpers.ConvertFromUTCAndRemoveDST((DateTime)r["LastModified"], portalSettings.TimeZone);
                                    l_iArt.PublishDate = StringHelpers.ConvertFromUTCAndRemoveDST((DateTime)r["PublishDate"], portalSettings.TimeZone);
                                    l_iArt.ExpireDate = StringHelpers.ConvertFromUTCAndRemoveDST((DateTime)r["ExpireDate"], portalSettings.TimeZone);
                                    l_iArt.Approved = (bool)r["Approved"];
                                    l_iArt.Featured = (bool)r["Featured"];
                                    l_iArt.NumberOfViews = (int)r["NumberOfViews"];
                                    if(r["RatingValue"]!=DBNull.Value)l_iArt.RatingValue = (decimal)r["RatingValue"];
                                    l_iArt.RatingCount = (int)r["RatingCount"];
                                    l_iArt.AllowComments = (bool)r["AllowComments"];
                                    l_iArt.Active = (bool)r["Active"];
                                    l_iArt.TitleLink = (string)r["TitleLink"];
                                    if (r["DetailType"] != DBNull.Value) l_iArt.DetailType = (string)r["DetailType"];
                                    if (r["DetailTypeData"] != DBNull.Value) l_iArt.DetailTypeData = (string)r["DetailTypeData"];
                                    if (r["DetailsTemplate"] != DBNull.Value) l_iArt.DetailsTemplate = (string)r["DetailsTemplate"];
                                    if (r["DetailsTheme"] != DBNull.Value) l_iArt.DetailsTheme = (string)r["DetailsTheme"];
                                    if (r["GalleryPosition"] != DBNull.Value) l_iArt.GalleryPosition = (string)r["GalleryPosition"];
                                    if (r["GalleryDisplayType"] != DBNull.Value) l_iArt.GalleryDisplayType = (string)r["GalleryDisplayType"];
                                    l_iArt.ShowMainImage = (bool)r["ShowMainImage"];
                                    l_iArt.ShowMainImageFront = (bool)r["ShowMainImageFront"];
                                    if (r["GalleryDisplayType"] != DBNull.Value) l_iArt.GalleryDisplayType = (string)r["GalleryDisplayType"];
                                    if (r["CommentsTheme"] != DBNull.Value) l_iArt.CommentsTheme = (string)r["CommentsTheme"];
                                    if (r["ArticleImageFolder"] != DBNull.Value) l_iArt.ArticleImageFolder = (string)r["ArticleImageFolder"];
                                    if (r["NumberOfComments"] != DBNull.Value) l_iArt.NumberOfComments = (int)r["NumberOfComments"];
                                    l_iArt.ArticleImageSet = (bool)r["ArticleImageSet"];
                                    if (r["MetaDecription"] != DBNull.Value) l_iArt.MetaDecription = (string)r["MetaDecription"];
                                    if (r["MetaKeywords"] != DBNull.Value) l_iArt.MetaKeywords = (string)r["MetaKeywords"];
                                    if (r["DisplayStyle"] != DBNull.Value) l_iArt.DisplayStyle = (string)r["DisplayStyle"];
                                    if (r["CFGroupeID"] != DBNull.Value) l_iArt.CFGroupeID = (int)r["CFGroupeID"];
                                    if (r["DetailTarget"] != DBNull.Value) l_iArt.DetailTarget = (string)r["DetailTarget"];
                                    l_iArt.ArticleFromRSS = (bool)r["ArticleFromRSS"];
                                    l_iArt.HasPermissions = (bool)r["HasPermissions"];
                                    l_iArt.EventArticle = (bool)r["EventArticle"];
                                    l_iArt.DetailMediaType = (string)r["DetailMediaType"];
                                    if (r["DetailMediaData"] != DBNull.Value) l_iArt.DetailMediaData = (string)r["DetailMediaData"];
                                    if (r["AuthorAliasName"] != DBNull.Value) l_iArt.AuthorAliasName = (string)r["AuthorAliasName"];
                                    l_iArt.ShowGallery = (bool)r["ShowGallery"];
                                    if (r["ArticleGalleryID"] != DBNull.Value) l_iArt.ArticleGalleryID = (int)r["ArticleGalleryID"];
                                    if (r["MainImageTitle"] != DBNull.Value) l_iArt.MainImageTitle = (string)r["MainImageTitle"];
                                    if (r["MainImageDescription"] != DBNull.Value) l_iArt.MainImageDescription = (string)r["MainImageDescription"];
                                    // Count is read on every row, into the article here and again
                                    // into the list's paging total below.
                                    l_iArt.Count = (int)r["Count"];
                                    // These flags are compared as text with "1". A numeric 1
                                    // becomes true, while DBNull, whose ToString is empty, or any
                                    // other value, including a bit column's "True", becomes false.
                                    l_iArt.UserCanApprove = (r["UserCanApprove"].ToString() == "1") ? true : false;
                                    l_iArt.UserCanPublish = (r["UserCanPublish"].ToString() == "1") ? true : false;
                                    // UserCanSeeList and SetAuthor are methods that take the raw
                                    // column text. A NULL column arrives as an empty string, since
                                    // both DBNull.ToString and Convert.ToString of DBNull give "".
                                    l_iArt.UserCanSeeList(r["UserCanSeeList"].ToString());
                                    l_iArt.SetAuthor(Convert.ToString(r["AuthorInfo"]));
                                    l_iArt.UserCanEdit = (r["UserCanEdit"].ToString() == "1") ? true : false;
                                    if (r["ContactEmail"] != DBNull.Value) l_iArt.ContactEmail = (string)r["ContactEmail"];
                                    if (r["DetailsArticleImage"] != DBNull.Value) l_iArt.DetailsArticleImage = (string)r["DetailsArticleImage"];
                                    if (r["SimpleForumTopicId"] != DBNull.Value) l_iArt.SimpleForumTopicId = (int)r["SimpleForumTopicId"];
                                    // This value is overwritten on every row, so the total left
                                    // after the loop is the Count of the last row read. If every
                                    // row carries 42, the result is 42; with no rows it keeps the
                                    // NewsArticles default.
                                    l_iNlstAri.AllItemsCountForPageing = (int)r["Count"];
                                    // The article is added only after every column has been read,
                                    // so a row that throws partway through is never added to the
                                    // list.
                                    l_iNlstAri.listArticle.Add(l_iArt);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The log call takes settings from PortalController.GetCurrentPortalSettings
                // rather than the portalSettings argument, and the context string names this
                // method in the log entry.
                DataAccess.LogException(ex , "NewsDataDB Account (GetEventsListData)", 1, DotNetNuke.Entities.Portals.PortalController.GetCurrentPortalSettings());
            }

            // Reached after both success and a logged failure, so an empty list can mean either
            // that no events matched or that an error occurred.
            return l_iNlstAri;
        }

    }
}
