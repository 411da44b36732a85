/*
 * Runs the ajx_getArticlesList stored procedure to fetch a range of news articles and turns each
 * returned row into an Article collected in a NewsArticles result. GetArticlesListData turns the
 * fields of a Params_GetArticles into SQL parameters, adding most of them only when they hold a
 * particular value, and then reads a single result set row by row. Date columns are converted from
 * UTC into the portal's time zone by StringHelpers. Per-article permission text and category text
 * are handed to SetPermissionsBy and AddCategoryToArticle. Any exception is logged, and the method
 * still returns whatever it had built up to that point.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using DotNetNuke.Entities.Users;
using DotNetNuke.Security.Permissions;
using System.Runtime.CompilerServices;
using System.Web.UI.WebControls;
using System.Web.UI;
using DotNetNuke.Web.Client.ClientResourceManagement;

namespace EvriRen.Modules.LanraVexNews
{
 public static partial class NewsDataDB
{


  
    /// <summary>
    /// p_ifld carries every filter, ordering and permission choice, and portalSettings supplies the
    /// time zone used for each date column. portalSettings must be non-null whenever the procedure
    /// returns rows: otherwise the first row throws, the exception is logged and an empty list is
    /// returned.
    /// </summary>
    public static NewsDataController.NewsArticles GetArticlesListData(NewsDataController.Params_GetArticles p_ifld, DotNetNuke.Entities.Portals.PortalSettings portalSettings)
    {


        // Created before the try so there is always something to return; after a failure the
        // caller gets this object holding only the rows added before the exception, possibly none.
        NewsDataController.NewsArticles x = new NewsDataController.NewsArticles();

        // Every failure, whether connecting, adding parameters, executing or casting a column,
        // lands in the single catch below, and nothing is rethrown.
        try
        {
            // The nested using blocks dispose the reader, the command and the connection in that
            // order, including when an exception jumps to the catch.
            using (SqlConnection myConnection = QuasaRiaConnectionManager.GetDBConnection())
            {
                // The text returned by GetOwnerAndQualifier is prepended to the procedure name, so
                // the name sent to the server depends on that configuration.
                using (SqlCommand cmd = new SqlCommand(QuasaRiaConnectionManager.GetOwnerAndQualifier() + "ajx_getArticlesList", myConnection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandTimeout = 0; // no limit
                    // Portal, module and user IDs, the two ordering values and the
                    // ItemsFrom/ItemsTo pair are the only parameters sent on every call;
                    // everything else below is added only under a condition.
                    cmd.Parameters.Add("@portalID", SqlDbType.Int).Value = p_ifld.PortalID;
                    cmd.Parameters.Add("@moduleID", SqlDbType.Int).Value = p_ifld.ModuleID;
                    cmd.Parameters.Add("@UserID", SqlDbType.Int).Value = p_ifld.UserID;
                    cmd.Parameters.Add("@OrderByColumnName", SqlDbType.NVarChar, 30).Value = p_ifld.OrderByColumnName;
                    // The direction must fit the declared 4-character field, for example "ASC" or
                    // "DESC".
                    cmd.Parameters.Add("@OrderByDirection", SqlDbType.NVarChar, 4).Value = p_ifld.OrderByDirection;
                    // OrderByCustomFieldID is nullable and is sent only when it has a value; the
                    // same pattern is used for OnlyOneCategory and FilterByTagID.
                    if (p_ifld.OrderByCustomFieldID != null)
                        cmd.Parameters.Add("@OrderByCustomFieldID", SqlDbType.Int).Value = p_ifld.OrderByCustomFieldID.Value;
                    // ItemsFrom and ItemsTo are passed through unchanged; how the bounds are
                    // interpreted is up to the procedure.
                    cmd.Parameters.Add("@ItemsFrom", SqlDbType.Int).Value = p_ifld.ItemsFrom;
                    cmd.Parameters.Add("@ItemsTo", SqlDbType.Int).Value = p_ifld.ItemsTo;
                    // The three date parameters are sent only for these two range types, and no
                    // date parameter at all for any other type. For FromDateTime, ToDate is still
                    // sent with whatever value it holds.
                    if (p_ifld.EventsDateRangeType == EventsDateRangeType.FromToDateTime || p_ifld.EventsDateRangeType == EventsDateRangeType.FromDateTime)
                    {
                        cmd.Parameters.Add("@DateRangeType", SqlDbType.TinyInt).Value = p_ifld.EventsDateRangeType;
                        cmd.Parameters.Add("@FromDate", SqlDbType.DateTime).Value = p_ifld.FromDate;
                        cmd.Parameters.Add("@ToDate", SqlDbType.DateTime).Value = p_ifld.ToDate;
                    }

                    // A value of 0 means "not set" for the ID-style filters: OuterModuleID,
                    // FilterByAuthor, FilterByGroupID and the two DNN filter IDs are all left out
                    // when they are 0.
                    if (p_ifld.OuterModuleID != 0)
                        cmd.Parameters.Add("@OuterModuleID", SqlDbType.Int).Value = p_ifld.OuterModuleID;

                    if (p_ifld.OnlyOneCategory != null)
                        cmd.Parameters.Add("@OnlyOneCategory", SqlDbType.Int).Value = p_ifld.OnlyOneCategory.Value;
                    // Most boolean flags are sent only when true, so when present they always
                    // carry 1; the exceptions are the flags below that are sent only when false.
                    if (p_ifld.Featured == true)
                        cmd.Parameters.Add("@Featured", SqlDbType.Bit).Value = p_ifld.Featured;

                    // This check is inverted: ShowAllAuthors is sent only when false, so whenever
                    // @ShowAllAuthors is present its value is 0.
                    if (p_ifld.ShowAllAuthors == false)
                        cmd.Parameters.Add("@ShowAllAuthors", SqlDbType.Bit).Value = p_ifld.ShowAllAuthors;
                    if (p_ifld.FilterByAuthor != 0)
                        cmd.Parameters.Add("@FilterByAuthor", SqlDbType.Int).Value = p_ifld.FilterByAuthor;
                    if (p_ifld.FilterByGroupID != 0)
                        cmd.Parameters.Add("@FilterByGroupID", SqlDbType.Int).Value = p_ifld.FilterByGroupID;

                    if (p_ifld.FilterByTags == true)
                        cmd.Parameters.Add("@FilterByTags", SqlDbType.Bit).Value = p_ifld.FilterByTags;

                    if (p_ifld.FilterByArticles == true)
                        cmd.Parameters.Add("@FilterByArticles", SqlDbType.Bit).Value = p_ifld.FilterByArticles;

                    // The SQL parameter names here differ from the property names
                    // (FilterByDNNUserID goes to @DNNFilterUserID). Keep the parameter names as
                    // written when renaming the properties.
                    if (p_ifld.FilterByDNNUserID != 0)
                        cmd.Parameters.Add("@DNNFilterUserID", SqlDbType.Int).Value = p_ifld.FilterByDNNUserID;
                    if (p_ifld.FilterByDNNGroupID != 0)
                        cmd.Parameters.Add("@DNNFilterGroupID", SqlDbType.Int).Value = p_ifld.FilterByDNNGroupID;

                    if (p_ifld.EditOnlyAsOwner == true)
                        cmd.Parameters.Add("@EditOnlyAsOwner", SqlDbType.Bit).Value = p_ifld.EditOnlyAsOwner;
                    if (p_ifld.UserCanApprove == true)
                        cmd.Parameters.Add("@UserCanApprove", SqlDbType.Bit).Value = p_ifld.UserCanApprove;

                    // Null and empty strings are treated the same way, and neither is sent.
                    if (String.IsNullOrEmpty(p_ifld.LocaleCode) == false)
                        cmd.Parameters.Add("@LocaleCode", SqlDbType.NVarChar, 20).Value = p_ifld.LocaleCode;

                    if (p_ifld.IsSocialInstance == true)
                        cmd.Parameters.Add("@IsSocialInstance", SqlDbType.Bit).Value = p_ifld.IsSocialInstance;

                    // FirstOrderBy is sent in addition to the always-present OrderByColumnName and
                    // OrderByDirection, but only when it is non-empty.
                    if (String.IsNullOrEmpty(p_ifld.FirstOrderBy) == false)
                        cmd.Parameters.Add("@FirstOrderBy", SqlDbType.NVarChar, 20).Value = p_ifld.FirstOrderBy;

                    // The permission flags travel under abbreviated names: Perm_ViewAllCategores
                    // goes to @ViewAllCat, Perm_EditAllCategores to @EditAllCat and
                    // AdminOrSuperUser to @SUIsAdmin.
                    if (p_ifld.Perm_ViewAllCategores == true)
                        cmd.Parameters.Add("@ViewAllCat", SqlDbType.Bit).Value = p_ifld.Perm_ViewAllCategores;
                    if (p_ifld.Perm_EditAllCategores == true)
                        cmd.Parameters.Add("@EditAllCat", SqlDbType.Bit).Value = p_ifld.Perm_EditAllCategores;
                    if (p_ifld.AdminOrSuperUser == true)
                        cmd.Parameters.Add("@SUIsAdmin", SqlDbType.Bit).Value = p_ifld.AdminOrSuperUser;
                    // A CategoryFilterType of 1 is never sent. Any other value, including 0, is
                    // sent as a TinyInt.
                    if (p_ifld.CategoryFilterType != 1)
                        cmd.Parameters.Add("@CategoriesFilterMode", SqlDbType.TinyInt).Value = p_ifld.CategoryFilterType;

                    // Both settings-source flags follow the inverted rule: they are sent only when
                    // false and so always carry 0.
                    if (p_ifld.PermissionSettingsSource == false)
                        cmd.Parameters.Add("@PermissionSettingsSource", SqlDbType.Bit).Value = p_ifld.PermissionSettingsSource;
                    if (p_ifld.FillterSettingsSource == false)
                        cmd.Parameters.Add("@FillterSettingsSource", SqlDbType.Bit).Value = p_ifld.FillterSettingsSource;

                    // HideUnlocalizedItems goes out under the shorter name @HideUnlocItems.
                    if (p_ifld.HideUnlocalizedItems == true)
                        cmd.Parameters.Add("@HideUnlocItems", SqlDbType.Bit).Value = p_ifld.HideUnlocalizedItems;
                    
                    // The three list filters are sent as text of up to 1000 characters, each only
                    // when non-empty; their format is passed through unchanged for the procedure
                    // to parse.
                    if (String.IsNullOrEmpty(p_ifld.NewsFilterCategories)==false)
                        cmd.Parameters.Add("@NewsFilterCategories", SqlDbType.NVarChar,1000).Value = p_ifld.NewsFilterCategories; 
                    if (String.IsNullOrEmpty(p_ifld.NewsFilterAuthors) == false)
                        cmd.Parameters.Add("@NewsFilterAuthors", SqlDbType.NVarChar, 1000).Value = p_ifld.NewsFilterAuthors;
                    if (String.IsNullOrEmpty(p_ifld.NewsFilterGroups) == false)
                        cmd.Parameters.Add("@NewsFilterGroups", SqlDbType.NVarChar, 1000).Value = p_ifld.NewsFilterGroups; 
                    
                    if (p_ifld.FilterByTagID != null)
                        cmd.Parameters.Add("@FilterByTagID", SqlDbType.Int).Value = p_ifld.FilterByTagID.Value;

                    // AdminFuturePostsVisible and UseAndOperator follow the true-only rule.
                    if (p_ifld.AdminFuturePostsVisible == true)
                        cmd.Parameters.Add("@AdminFuturePostsVisible", SqlDbType.Bit).Value = p_ifld.AdminFuturePostsVisible;
                    if (p_ifld.UseAndOperator == true)
                        cmd.Parameters.Add("@UseAndOperator", SqlDbType.Bit).Value = p_ifld.UseAndOperator;

                    // GoogleMapsFilter is compared through an int cast and sent as a byte to match
                    // the TinyInt type; 0 means the filter is left out.
                    if ((int)p_ifld.GoogleMapsFilter != 0)
                        cmd.Parameters.Add("@GMapsFilter", SqlDbType.TinyInt).Value = (byte)p_ifld.GoogleMapsFilter;

                    // FilterByCustomFields, IsPortalSharing and CanEditAllContent are sent only
                    // when true, the last two under the names @PortalSharedContent and
                    // @EditAllContent.
                    if (p_ifld.FilterByCustomFields == true)
                        cmd.Parameters.Add("@FilterByCustomFields", SqlDbType.Bit).Value = p_ifld.FilterByCustomFields;

                    if (p_ifld.IsPortalSharing == true)
                        cmd.Parameters.Add("@PortalSharedContent", SqlDbType.Bit).Value = p_ifld.IsPortalSharing;

                    if (p_ifld.CanEditAllContent == true)
                        cmd.Parameters.Add("@EditAllContent", SqlDbType.Bit).Value = p_ifld.CanEditAllContent;

                    // New Permissions:
                    if (p_ifld.QueryPermissionsPerArticles == false)
                        cmd.Parameters.Add("@QueryPermissionsPerArticles", SqlDbType.Bit).Value = p_ifld.QueryPermissionsPerArticles;
                    // Like QueryPermissionsPerArticles above, this flag is sent only when false.
                    if (p_ifld.QueryModulePermissions == false)
                        cmd.Parameters.Add("@QueryModulePermissions", SqlDbType.Bit).Value = p_ifld.QueryModulePermissions;

                    // SingleResult tells the provider that only the first result set is wanted;
                    // any further result sets the procedure might produce are not read.
                    using (SqlDataReader myReader = cmd.ExecuteReader(CommandBehavior.SingleResult))
                    {
                        Article Ai;
                        // When there are no rows, the loop is skipped. listArticle stays empty and
                        // AllItemsCountForPageing keeps the value NewsArticles was constructed
                        // with.
                        if (myReader.HasRows)
                        {

                            while (myReader.Read() == true)
                            {
                                // A fresh Article for each row. Columns read without a DBNull
                                // check are cast directly, so a NULL in any of them throws
                                // InvalidCastException and ends the whole read in the catch.
                                Ai = new Article();
                                // Many column names come from Key.GetStringValue with numeric
                                // arguments. The null check and the read for a column always
                                // repeat the same arguments, so both address the same column.
                                Ai.ArticleID = (int)myReader[Key.GetStringValue(3, 17452)];// "ArticleID"];
                                Ai.PortalID = (int)myReader[Key.GetStringValue(3, 24096)];// "PortalID"];
                                if (myReader[Key.GetStringValue(3, 24138)] != DBNull.Value)// "UserID"] != DBNull.Value)
                                    Ai.UserID = (int)myReader[Key.GetStringValue(3, 24138)];// "UserID"];
                                Ai.Title = (string)myReader[Key.GetStringValue(3, 17474)];// "Title"];
                                if (myReader["SubTitle"] != DBNull.Value)
                                    Ai.SubTitle = (string)myReader["SubTitle"];
                                if (myReader[Key.GetStringValue(3, 163908)] != DBNull.Value)// "Summary"] != DBNull.Value)
                                    Ai.Summary = (string)myReader[Key.GetStringValue(3, 163908)];// "Summary"];
                                if (myReader[Key.GetStringValue(3, 163926)] != DBNull.Value)// "ArticleText"] != DBNull.Value)
                                    Ai.ArticleText = (string)myReader[Key.GetStringValue(3, 163926)];// "ArticleText"];
                                if (myReader["ArticleImage"] != DBNull.Value)
                                    Ai.ArticleImage = (string)myReader["ArticleImage"];
                                // All four date columns go through
                                // StringHelpers.ConvertFromUTCAndRemoveDST with the portal time
                                // zone, and none of them is null-checked, so every row must carry
                                // all four dates.
                                Ai.DateAdded = StringHelpers.ConvertFromUTCAndRemoveDST((DateTime)myReader[Key.GetStringValue(3, 7196)], portalSettings.TimeZone);// "DateAdded"], portalSettings.TimeZone);
                                Ai.LastModified = StringHelpers.ConvertFromUTCAndRemoveDST((DateTime)myReader["LastModified"], portalSettings.TimeZone);
                                Ai.PublishDate = StringHelpers.ConvertFromUTCAndRemoveDST((DateTime)myReader[Key.GetStringValue(3, 313704)], portalSettings.TimeZone);// "PublishDate"], portalSettings.TimeZone);
                                Ai.ExpireDate = StringHelpers.ConvertFromUTCAndRemoveDST((DateTime)myReader["ExpireDate"], portalSettings.TimeZone);
                                Ai.Approved = (bool)myReader[Key.GetStringValue(3, 24278)];// "Approved"];
                                Ai.Featured = (bool)myReader["Featured"];
                                Ai.NumberOfViews = (int)myReader[Key.GetStringValue(3, 30522)];// "NumberOfViews"];
                                // RatingValue is optional and read as decimal, while RatingCount
                                // below is required and read as int.
                                if (myReader[Key.GetStringValue(3, 30424)] != DBNull.Value)// "RatingValue"] != DBNull.Value)
                                    Ai.RatingValue = (decimal)myReader[Key.GetStringValue(3, 30424)];// "RatingValue"];
                                Ai.RatingCount = (int)myReader[Key.GetStringValue(3, 30398)];// "RatingCount"];
                                Ai.AllowComments = (bool)myReader[Key.GetStringValue(3, 364754)];// "AllowComments"];
                                Ai.Active = (bool)myReader[Key.GetStringValue(3, 259774)];// "Active"];
                                Ai.TitleLink = (string)myReader[Key.GetStringValue(3, 17488)];// "TitleLink"];
                                if (myReader[Key.GetStringValue(3, 17510)] != DBNull.Value)// "DetailType"] != DBNull.Value)
                                    Ai.DetailType = (string)myReader[Key.GetStringValue(3, 17510)];// "DetailType"];
                                if (myReader[Key.GetStringValue(3, 17534)] != DBNull.Value)// "DetailTypeData"] != DBNull.Value)
                                    Ai.DetailTypeData = (string)myReader[Key.GetStringValue(3, 17534)];// "DetailTypeData"];
                                if (myReader["DetailsTemplate"] != DBNull.Value)
                                    Ai.DetailsTemplate = (string)myReader["DetailsTemplate"];
                                if (myReader["DetailsTheme"] != DBNull.Value)
                                    Ai.DetailsTheme = (string)myReader["DetailsTheme"];
                                if (myReader[Key.GetStringValue(3, 366062)] != DBNull.Value)// "GalleryPosition"] != DBNull.Value)
                                    Ai.GalleryPosition = (string)myReader[Key.GetStringValue(3, 366062)];// "GalleryPosition"];
                                if (myReader["GalleryDisplayType"] != DBNull.Value)
                                    Ai.GalleryDisplayType = (string)myReader["GalleryDisplayType"];
                                // The two main-image flags and, further down, ArticleImageSet,
                                // ArticleFromRSS, HasPermissions, EventArticle and ShowGallery are
                                // required bit columns, cast straight to bool.
                                Ai.ShowMainImage = (bool)myReader["ShowMainImage"];
                                Ai.ShowMainImageFront = (bool)myReader["ShowMainImageFront"];
                                if (myReader["GalleryDisplayType"] != DBNull.Value)
                                    Ai.GalleryDisplayType = (string)myReader["GalleryDisplayType"];
                                if (myReader[Key.GetStringValue(3, 366712)] != DBNull.Value)// "CommentsTheme"] != DBNull.Value)
                                    Ai.CommentsTheme = (string)myReader[Key.GetStringValue(3, 366712)];// "CommentsTheme"];
                                if (myReader["ArticleImageFolder"] != DBNull.Value)
                                    Ai.ArticleImageFolder = (string)myReader["ArticleImageFolder"];
                                if (myReader[Key.GetStringValue(3, 30706)] != DBNull.Value)// "NumberOfComments"] != DBNull.Value)
                                    Ai.NumberOfComments = (int)myReader[Key.GetStringValue(3, 30706)];// "NumberOfComments"];
                                Ai.ArticleImageSet = (bool)myReader["ArticleImageSet"];
                                if (myReader["MetaDecription"] != DBNull.Value)
                                    Ai.MetaDecription = (string)myReader["MetaDecription"];
                                if (myReader[Key.GetStringValue(3, 814726)] != DBNull.Value)// "MetaKeywords"] != DBNull.Value)
                                    Ai.MetaKeywords = (string)myReader[Key.GetStringValue(3, 814726)];// "MetaKeywords"];
                                if (myReader["DisplayStyle"] != DBNull.Value)
                                    Ai.DisplayStyle = (string)myReader["DisplayStyle"];
                                if (myReader["CFGroupeID"] != DBNull.Value)
                                    Ai.CFGroupeID = (int)myReader["CFGroupeID"];
                                if (myReader[Key.GetStringValue(3, 833322)] != DBNull.Value)// "DetailTarget"] != DBNull.Value)
                                    Ai.DetailTarget = (string)myReader[Key.GetStringValue(3, 833322)];// "DetailTarget"];
                                Ai.ArticleFromRSS = (bool)myReader[Key.GetStringValue(3, 833350)];// "ArticleFromRSS"];
                                Ai.HasPermissions = (bool)myReader[Key.GetStringValue(3, 833382)];// "HasPermissions"];
                                Ai.EventArticle = (bool)myReader["EventArticle"];
                                // DetailMediaType is cast without a null check, unlike
                                // DetailMediaData just below.
                                Ai.DetailMediaType = (string)myReader[Key.GetStringValue(3, 833414)];// "DetailMediaType"];
                                if (myReader[Key.GetStringValue(3, 833448)] != DBNull.Value)// "DetailMediaData"] != DBNull.Value)
                                    Ai.DetailMediaData = (string)myReader[Key.GetStringValue(3, 833448)];// "DetailMediaData"];
                                if (myReader[Key.GetStringValue(3, 833482)] != DBNull.Value)// "AuthorAliasName"] != DBNull.Value)
                                    Ai.AuthorAliasName = (string)myReader[Key.GetStringValue(3, 833482)];// "AuthorAliasName"];
                                Ai.ShowGallery = (bool)myReader["ShowGallery"];
                                if (myReader["ArticleGalleryID"] != DBNull.Value)
                                    Ai.ArticleGalleryID = (int)myReader["ArticleGalleryID"];
                                if (myReader["MainImageTitle"] != DBNull.Value)
                                    Ai.MainImageTitle = (string)myReader["MainImageTitle"];
                                if (myReader["MainImageDescription"] != DBNull.Value)
                                    Ai.MainImageDescription = (string)myReader["MainImageDescription"];

                                // This uses the same key arguments as the paging total further
                                // down, so each article's Count and the list's total come from one
                                // column.
                                Ai.Count = (int)myReader[Key.GetStringValue(3, 833516)];//"Count"];

                                // True only when the column's text form is exactly "1". DBNull
                                // turns into "" and so gives false, as does any other text.
                                Ai.UserCanApprove = (myReader[Key.GetStringValue(3, 833544)].ToString() == "1");
                                Ai.UserCanPublish = (myReader[Key.GetStringValue(3, 833562)].ToString() == "1");

                                // A DBNull column reaches SetPermissionsBy as an empty string, not
                                // null.
                                SetPermissionsBy(Ai, myReader[Key.GetStringValue(3, 833584)].ToString());
                                // Convert.ToString turns DBNull into an empty string, so
                                // AddCategoryToArticle never receives DBNull.
                                AddCategoryToArticle(Ai, Convert.ToString(myReader[Key.GetStringValue(3, 833606)])); // "CategoryId_can_do_permisions"]));

                                // UserCanEdit is decided by the same exact-"1" text rule, and it
                                // is read after the SetPermissionsBy and AddCategoryToArticle
                                // calls.
                                Ai.UserCanEdit = (myReader[Key.GetStringValue(3, 833636)].ToString() == "1");

                                // ContactEmail and DetailsArticleImage are optional and left unset
                                // when NULL.
                                if (myReader[Key.GetStringValue(3, 833654)] != DBNull.Value)// "ContactEmail"] != DBNull.Value)
                                    Ai.ContactEmail = (string)myReader[Key.GetStringValue(3, 833654)];// "ContactEmail"];

                                if (myReader[Key.GetStringValue(3, 815040)] != DBNull.Value)// "DetailsArticleImage"] != DBNull.Value)
                                    Ai.DetailsArticleImage = (string)myReader[Key.GetStringValue(3, 815040)];// "DetailsArticleImage"];
                                if (myReader["SimpleForumTopicId"] != DBNull.Value)
                                    Ai.SimpleForumTopicId = (int)myReader[Key.GetStringValue(3, 833682)];// "SimpleForumTopicId"];

                                // This is reassigned on every row, so after the loop it holds the
                                // last row's value. For example, if every row reports Count 57,
                                // the total is 57 no matter how many rows this range returned.
                                x.AllItemsCountForPageing = (int)myReader[Key.GetStringValue(3, 833516)];// "Count"];

                                // Articles are appended in reader order. No sorting happens here,
                                // so the list order is whatever order the procedure returns.
                                x.listArticle.Add(Ai);
                            }
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // The error is logged with the current portal's settings from PortalController rather
            // than the portalSettings argument. Because the exception is swallowed, a caller can
            // only tell a failure from an empty or short result through the log.
            DataAccess.LogException(ex, "NewsDataDB:GetArticlesListData ERROR:", 1, DotNetNuke.Entities.Portals.PortalController.GetCurrentPortalSettings());
        }
        // This is reached both after success and after a logged failure, so the returned object
        // may be partially filled.
        return x;
    }




  
}
}
