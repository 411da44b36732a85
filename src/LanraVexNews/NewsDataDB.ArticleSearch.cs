/*
 * Runs the article listing stored procedure and turns its rows into a NewsArticles result.
 * SearchArticlesListData always sends portal, module, user, ordering and paging values; most other
 * search fields are sent only when they differ from a default, so the procedure's own parameter
 * defaults cover the rest. Each row becomes an Article, with its four system dates converted from
 * UTC using the portal's time zone, and the total match count is copied onto the result for
 * paging. In debug mode the procedure is run as a scalar and its output is logged instead of read.
 * Any exception is logged and swallowed, and whatever has been collected so far is returned.
 */
using DotNetNuke.Entities.Portals;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web.UI;

using EvriRen.Modules.LanraVexNews.Common;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Users;
using DotNetNuke.Security;
using DotNetNuke.Security.Permissions;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace EvriRen.Modules.LanraVexNews
{
    public static partial class NewsDataDB
    {
        /// <summary>
        /// Builds the parameter list from p_ifld, executes the procedure and maps each row to an
        /// Article. portalSettings is used only for its TimeZone when converting dates. The result
        /// is never null: on failure or with no rows it holds an empty or partly filled list.
        /// </summary>
        public static NewsDataController.NewsArticles SearchArticlesListData(NewsDataController.Params_SearchArticles p_ifld, PortalSettings portalSettings)
        {
            // Created before the try block so that the same object is returned whether the query
            // succeeds, returns nothing or throws part way through the rows.
            NewsDataController.NewsArticles newsArticles = new NewsDataController.NewsArticles();
            try
            {
                // Both the connection and the command sit in using blocks, so they are disposed
                // even when reading throws and control jumps to the catch below.
                using (SqlConnection oConn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // The procedure name is the owner and qualifier prefix from the connection
                    // manager followed by the constant procedure name.
                    using (SqlCommand oCmd = new SqlCommand(
                                QuasaRiaConnectionManager.GetOwnerAndQualifier() + Constants.SP_SelectAllArticles, oConn))
                    {
                        // A CommandTimeout of 0 makes ADO.NET wait without limit, so a slow search
                        // blocks the request rather than timing out.
                        oCmd.CommandType = CommandType.StoredProcedure;
                        //timeout
                        oCmd.CommandTimeout = 0;
                        //params
                        oCmd.Parameters.Add("@" + Constants.portalId, SqlDbType.Int).Value = p_ifld.PortalID;
                        oCmd.Parameters.Add("@" + Constants.moduleId, SqlDbType.Int).Value = p_ifld.ModuleID;
                        oCmd.Parameters.Add("@" + Constants.userId, SqlDbType.Int).Value = p_ifld.UserID;
                        // The string sizes cap what is sent: an order column name longer than 30
                        // characters or a direction longer than 4 is cut to that length by
                        // SqlParameter.
                        oCmd.Parameters.Add("@" + Constants.OrderByColumnName, SqlDbType.NVarChar, 30).Value = p_ifld.OrderByColumnName;
                        oCmd.Parameters.Add("@" + Constants.OrderByDirection, SqlDbType.NVarChar, 4).Value = p_ifld.OrderByDirection;

                        // Nullable ID: the parameter is added only when a value is set, so the
                        // procedure's default applies when it is null.
                        if (p_ifld.OrderByCustomFieldID != null)
                            oCmd.Parameters.Add("@" + Constants.OrderByCustomFieldID, SqlDbType.Int).Value = p_ifld.OrderByCustomFieldID.Value;

                        // ItemsFrom and ItemsTo give the paging window and are always sent, with
                        // no check that From is not greater than To.
                        oCmd.Parameters.Add("@" + Constants.ItemsFrom, SqlDbType.Int).Value = p_ifld.ItemsFrom;
                        oCmd.Parameters.Add("@" + Constants.ItemsTo, SqlDbType.Int).Value = p_ifld.ItemsTo;

                        // Only the two range types that carry an explicit start date send date
                        // parameters. In both cases FromDate and ToDate are sent, so ToDate goes
                        // along even for FromDateTime. Any other range type sends neither the type
                        // nor the dates.
                        if (p_ifld.EventsDateRangeType == EventsDateRangeType.FromToDateTime || p_ifld.EventsDateRangeType == EventsDateRangeType.FromDateTime)
                        {
                            oCmd.Parameters.Add("@" + Constants.EventsDateRangeType, SqlDbType.TinyInt).Value = p_ifld.EventsDateRangeType;
                            oCmd.Parameters.Add("@" + Constants.FromDate, SqlDbType.DateTime).Value = p_ifld.FromDate;
                            oCmd.Parameters.Add("@" + Constants.ToDate, SqlDbType.DateTime).Value = p_ifld.ToDate;
                        }

                        // Zero is treated as no outer module and leaves the parameter out.
                        if (p_ifld.OuterModuleID != 0)
                            oCmd.Parameters.Add("@" + Constants.OuterModuleID, SqlDbType.Int).Value = p_ifld.OuterModuleID;

                        if (p_ifld.OnlyOneCategory != null)
                            oCmd.Parameters.Add("@" + Constants.categoryId, SqlDbType.Int).Value = p_ifld.OnlyOneCategory.Value;

                        // Featured is sent only when true. A false value is never sent, so "not
                        // featured" cannot be requested through this parameter.
                        if (p_ifld.Featured == true)
                            oCmd.Parameters.Add("@" + Constants.Featured, SqlDbType.Bit).Value = p_ifld.Featured;

                        // Unlike most flags here, ShowAllAuthors is sent only when false, so the
                        // true case relies on the procedure's own default.
                        if (p_ifld.ShowAllAuthors == false) //optional 
                            oCmd.Parameters.Add("@" + Constants.ShowAllAuthors, SqlDbType.Bit).Value = p_ifld.ShowAllAuthors;

                        if (p_ifld.FilterByAuthor != 0) //next 4 params are optional
                            oCmd.Parameters.Add("@" + Constants.FilterByAuthor, SqlDbType.Int).Value = p_ifld.FilterByAuthor;

                        // Each ID filter in this group uses zero to mean no filter and is sent
                        // only when it is non-zero.
                        if (p_ifld.FilterByGroupID != 0)
                            oCmd.Parameters.Add("@" + Constants.FilterByGroupID, SqlDbType.Int).Value = p_ifld.FilterByGroupID;

                        if (p_ifld.FilterByTags == true)
                            oCmd.Parameters.Add("@" + Constants.FilterByTags, SqlDbType.Bit).Value = p_ifld.FilterByTags;

                        if (p_ifld.FilterByArticles == true)
                            oCmd.Parameters.Add("@" + Constants.FilterByArticles, SqlDbType.Bit).Value = p_ifld.FilterByArticles;

                        if (p_ifld.FilterByDNNUserID != 0)
                            oCmd.Parameters.Add("@" + Constants.FilterByDNNUserID, SqlDbType.Int).Value = p_ifld.FilterByDNNUserID;

                        if (p_ifld.FilterByDNNGroupID != 0)
                            oCmd.Parameters.Add("@" + Constants.FilterByDNNGroupID, SqlDbType.Int).Value = p_ifld.FilterByDNNGroupID;

                        // EditOnlyAsOwner and the permission flags that follow are sent only when
                        // true. A false value is left to the procedure default.
                        if (p_ifld.EditOnlyAsOwner == true) //optional
                            oCmd.Parameters.Add("@" + Constants.EditOnlyAsOwner, SqlDbType.Bit).Value = p_ifld.EditOnlyAsOwner;

                        //optional params
                        if (p_ifld.UserCanApprove)
                            oCmd.Parameters.Add("@" + Constants.UserCanApprove, SqlDbType.Bit).Value = p_ifld.UserCanApprove;

                        // LocaleCode and IsSocialInstance use literal parameter names rather than
                        // Constants entries. A locale longer than 20 characters is cut to that
                        // size.
                        if (!string.IsNullOrEmpty(p_ifld.LocaleCode))
                            oCmd.Parameters.Add("@" + "LocaleCode", SqlDbType.NVarChar, 20).Value = p_ifld.LocaleCode;

                        if (p_ifld.IsSocialInstance)
                            oCmd.Parameters.Add("@" + "IsSocialInstance", SqlDbType.Bit).Value = p_ifld.IsSocialInstance;

                        if (!string.IsNullOrEmpty(p_ifld.FirstOrderBy))
                            oCmd.Parameters.Add("@" + Constants.FirstOrderBy, SqlDbType.NVarChar, 20).Value = p_ifld.FirstOrderBy;

                        if (p_ifld.Perm_ViewAllCategores)
                            oCmd.Parameters.Add("@" + Constants.Perm_ViewAllCategores, SqlDbType.Bit).Value = p_ifld.Perm_ViewAllCategores;

                        if (p_ifld.Perm_EditAllCategores)
                            oCmd.Parameters.Add("@" + Constants.Perm_EditAllCategores, SqlDbType.Bit).Value = p_ifld.Perm_EditAllCategores;

                        if (p_ifld.AdminOrSuperUser)
                            oCmd.Parameters.Add("@" + Constants.AdminOrSuperUser, SqlDbType.Bit).Value = p_ifld.AdminOrSuperUser;

                        // CategoryFilterType is sent only when it is not 1. For example, a value
                        // of 2 is sent as a TinyInt, while 1 falls back to the procedure default.
                        if (p_ifld.CategoryFilterType != 1) //optional
                            oCmd.Parameters.Add("@" + Constants.CategoryFilterType, SqlDbType.TinyInt).Value = p_ifld.CategoryFilterType;

                        // Both settings-source flags are inverted in the same way as
                        // ShowAllAuthors: only false (module level) is sent. True (portal level)
                        // is left to the default.
                        if (p_ifld.PermissionSettingsSource == false) //optional - false-module level, true-portal level
                            oCmd.Parameters.Add("@" + Constants.PermissionSettingsSource, SqlDbType.Bit).Value = p_ifld.PermissionSettingsSource;

                        if (p_ifld.FillterSettingsSource == false) //optional - false-module level, true-portal level
                            oCmd.Parameters.Add("@" + Constants.FillterSettingsSource, SqlDbType.Bit).Value = p_ifld.FillterSettingsSource;

                        if (p_ifld.HideUnlocalizedItems) //optional
                            oCmd.Parameters.Add("@" + Constants.HideUnlocalizedItems, SqlDbType.Bit).Value = p_ifld.HideUnlocalizedItems;

                        // The three list filters are sent only when non-empty, each limited to
                        // 1000 characters.
                        if (!string.IsNullOrEmpty(p_ifld.NewsFilterCategories))
                            oCmd.Parameters.Add("@" + Constants.NewsFilterCategories, SqlDbType.NVarChar, 1000).Value = p_ifld.NewsFilterCategories;

                        if (!string.IsNullOrEmpty(p_ifld.NewsFilterAuthors))
                            oCmd.Parameters.Add("@" + Constants.NewsFilterAuthors, SqlDbType.NVarChar, 1000).Value = p_ifld.NewsFilterAuthors;

                        if (!string.IsNullOrEmpty(p_ifld.NewsFilterGroups))
                            oCmd.Parameters.Add("@" + Constants.NewsFilterGroups, SqlDbType.NVarChar, 1000).Value = p_ifld.NewsFilterGroups;

                        if (p_ifld.FilterByTagID != null) //optional
                            oCmd.Parameters.Add("@" + Constants.FilterByTagID, SqlDbType.Int).Value = p_ifld.FilterByTagID.Value;

                        if (p_ifld.AdminFuturePostsVisible) //optional
                            oCmd.Parameters.Add("@AdminFuturePostsVisible", SqlDbType.Bit).Value = p_ifld.AdminFuturePostsVisible;

                        if (p_ifld.UseAndOperator) //optional
                            oCmd.Parameters.Add("@UseAndOperator", SqlDbType.Bit).Value = p_ifld.UseAndOperator;

                        // The enum is cast to int for the zero test and to byte for the TinyInt
                        // value, so only non-zero map filter modes reach the procedure.
                        if ((int)p_ifld.GoogleMapsFilter != 0)//optional
                            oCmd.Parameters.Add("@GoogleMapsFilter", SqlDbType.TinyInt).Value = (byte)p_ifld.GoogleMapsFilter;

                        if (p_ifld.OrderByID != null)
                            oCmd.Parameters.Add("@OrderByID", SqlDbType.Int).Value = p_ifld.OrderByID.Value;

                        //---CF conditional params ------------------

                        if (p_ifld.FieldsTemplateID != null)
                        {
                            // The custom field template ID is sent only when set.
                            // SearchOnlySelectedCFGroup is nested inside that check and is never
                            // sent without a template, even when true.
                            oCmd.Parameters.Add("@" + Constants.FieldsTemplateID, SqlDbType.Int).Value = p_ifld.FieldsTemplateID.Value;
                            if (p_ifld.SearchOnlySelectedCFGroup)
                                oCmd.Parameters.Add("@" + Constants.SearchOnlySelectedCFGroup, SqlDbType.Bit).Value = p_ifld.SearchOnlySelectedCFGroup;
                        }

                        // A size of -1 maps to NVARCHAR(MAX), so the generated custom field SQL is
                        // passed whole without truncation.
                        if (!string.IsNullOrEmpty(p_ifld.CFGeneratedSQL))
                            oCmd.Parameters.Add("@" + Constants.CFGeneratedSQL, SqlDbType.NVarChar, -1).Value = p_ifld.CFGeneratedSQL;

                        if (!string.IsNullOrEmpty(p_ifld.SimpleSearchFindCondition))
                        {
                            // The free-text condition is limited to 2048 characters.
                            // SearchNewsFields, which is cast to byte, is sent only together with
                            // a non-empty condition.
                            oCmd.Parameters.Add("@" + Constants.SimpleSearchFindCondition, SqlDbType.NVarChar, 2048).Value = p_ifld.SimpleSearchFindCondition;
                            oCmd.Parameters.Add("@" + Constants.SearchNewsFields, SqlDbType.TinyInt).Value = (byte)p_ifld.SearchNewsFields;

                            int i;
                            if (int.TryParse(p_ifld.SimpleSearchFindCondition.Trim("www.".ToCharArray()).Trim(), out i))
                                oCmd.Parameters.Add("@" + Constants.SimpleSearchFindConditionInt, SqlDbType.Int).Value = i;
                        }

                        // The system dates condition is passed as text of at most 300 characters
                        // and is sent only when non-empty.
                        if (!string.IsNullOrEmpty(p_ifld.SysDatesWhereCondition))
                            oCmd.Parameters.Add("@" + Constants.SysDatesWhereCondition, SqlDbType.NVarChar, 300).Value = p_ifld.SysDatesWhereCondition;

                        if (p_ifld.IsPortalSharing)
                            oCmd.Parameters.Add("@" + Constants.IsPortalSharing, SqlDbType.Bit).Value = p_ifld.IsPortalSharing;

                        if (p_ifld.CanEditAllContent)
                            oCmd.Parameters.Add("@" + Constants.CanEditAllContent, SqlDbType.Bit).Value = p_ifld.CanEditAllContent;

                        // The two permission query flags are sent only when false. When true, the
                        // procedure default is left in place.
                        if (p_ifld.QueryPermissionsPerArticles == false)//optin
                            oCmd.Parameters.Add("@" + Constants.QueryPermissionsPerArticles, SqlDbType.Bit).Value = p_ifld.QueryPermissionsPerArticles;

                        if (p_ifld.QueryModulePermissions == false)//optin
                            oCmd.Parameters.Add("@" + Constants.QueryModulePermissions, SqlDbType.Bit).Value = p_ifld.QueryModulePermissions;

                        // ByLetter and Alphabet are sent only when non-empty, with limits of 20
                        // and 2000 characters.
                        if (!string.IsNullOrEmpty(p_ifld.ByLetter))
                            oCmd.Parameters.Add("@" + Constants.ByLetter, SqlDbType.NVarChar, 20).Value = p_ifld.ByLetter;

                        if (!string.IsNullOrEmpty(p_ifld.Alphabet))
                            oCmd.Parameters.Add("@" + Constants.Alphabet, SqlDbType.NVarChar, 2000).Value = p_ifld.Alphabet;

                        // Debug mode adds @DebugMode and runs the command as a scalar instead of a
                        // reader. Its first value is wrapped in an Exception and sent to the log,
                        // no rows are read, and the method returns an empty list.
                        if (CodesAndSettings.DebugMode)
                        {
                            oCmd.Parameters.Add("@" + "DebugMode", SqlDbType.Bit).Value = true;
                            var ex = new Exception(Convert.ToString(oCmd.ExecuteScalar()));
                            // Logging uses the current portal settings from PortalController, not
                            // the portalSettings argument.
                            DataAccess.LogException(ex, "SearchArticlesListData", 1, PortalController.GetCurrentPortalSettings());
                        }
                        else
                            using (var rdr = oCmd.ExecuteReader(CommandBehavior.SingleResult))
                            {
                                // When there are no rows, the loop is skipped and both the list
                                // and the paging count keep their initial values.
                                if (rdr.HasRows)
                                {
                                    while (rdr.Read())
                                    {
                                        // A new Article is built for every row and added to the
                                        // list only after all its fields are mapped. If a row
                                        // fails part way, that row is dropped and earlier rows
                                        // stay in the result.
                                        Article art = new Article();
                                        // Columns read without a DBNull check, such as ArticleID,
                                        // PortalID and Title, are cast directly. A NULL in any of
                                        // them throws an InvalidCastException, which ends the read
                                        // and goes to the catch below.
                                        art.ArticleID = (int)rdr["ArticleID"];
                                        art.PortalID = (int)rdr["PortalID"];
                                        if (rdr["UserID"] != DBNull.Value)
                                            art.UserID = (int?)rdr["UserID"];
                                        art.Title = (string)rdr["Title"];
                                        if (rdr["SubTitle"] != DBNull.Value) art.SubTitle = (string)rdr["SubTitle"];
                                        if (rdr["Summary"] != DBNull.Value) art.Summary = (string)rdr["Summary"];
                                        if (rdr["ArticleText"] != DBNull.Value) art.ArticleText = (string)rdr["ArticleText"];
                                        if (rdr["ArticleImage"] != DBNull.Value) art.ArticleImage = (string)rdr["ArticleImage"];
                                        //dates
                                        art.DateAdded = StringHelpers.ConvertFromUTCAndRemoveDST((DateTime)rdr["DateAdded"], portalSettings.TimeZone);
                                        // LastModified, PublishDate and ExpireDate are converted
                                        // in the same way as DateAdded, using
                                        // StringHelpers.ConvertFromUTCAndRemoveDST with the
                                        // portal's TimeZone. A null portalSettings would throw
                                        // here on the first row.
                                        art.LastModified = StringHelpers.ConvertFromUTCAndRemoveDST((DateTime)rdr["LastModified"], portalSettings.TimeZone);
                                        art.PublishDate = StringHelpers.ConvertFromUTCAndRemoveDST((DateTime)rdr["PublishDate"], portalSettings.TimeZone);
                                        art.ExpireDate = StringHelpers.ConvertFromUTCAndRemoveDST((DateTime)rdr["ExpireDate"], portalSettings.TimeZone);
                                        art.Approved = (bool)rdr["Approved"];
                                        art.Featured = (bool)rdr["Featured"];
                                        art.NumberOfViews = (int)rdr["NumberOfViews"];
                                        // RatingValue is nullable and stays unset when the column
                                        // is NULL. RatingCount right after it is cast directly and
                                        // must not be NULL.
                                        if (rdr["RatingValue"] != DBNull.Value)
                                            art.RatingValue = (decimal)rdr["RatingValue"];
                                        art.RatingCount = (int)rdr["RatingCount"];
                                        art.AllowComments = (bool)rdr["AllowComments"];
                                        art.Active = (bool)rdr["Active"];

                                        // These column names come from ContentDetailType constants
                                        // rather than literals. TitleLink is cast without a DBNull
                                        // check, while the detail type and its data are optional.
                                        art.TitleLink = (string)rdr[ContentDetailType.TitleLink];
                                        if (rdr[ContentDetailType.ColumnName] != DBNull.Value)
                                            art.DetailType = (string)rdr[ContentDetailType.ColumnName];
                                        if (rdr[ContentDetailType.Data] != DBNull.Value)
                                            art.DetailTypeData = (string)rdr[ContentDetailType.Data];
                                        if (rdr["DetailsTemplate"] != DBNull.Value) art.DetailsTemplate = (string)rdr["DetailsTemplate"];
                                        if (rdr["DetailsTheme"] != DBNull.Value) art.DetailsTheme = (string)rdr["DetailsTheme"];
                                        if (rdr["GalleryPosition"] != DBNull.Value) art.GalleryPosition = (string)rdr["GalleryPosition"];
                                        if (rdr["GalleryDisplayType"] != DBNull.Value) art.GalleryDisplayType = (string)rdr["GalleryDisplayType"];
                                        art.ShowMainImage = (bool)rdr["ShowMainImage"];
                                        art.ShowMainImageFront = (bool)rdr["ShowMainImageFront"];

                                        if (rdr["GalleryDisplayType"] != DBNull.Value)
                                            art.GalleryDisplayType = (string)rdr["GalleryDisplayType"];
                                        if (rdr["CommentsTheme"] != DBNull.Value) art.CommentsTheme = (string)rdr["CommentsTheme"];

                                        // The optional text and ID columns from here on follow one
                                        // pattern: the property is set only when the column is not
                                        // NULL and otherwise keeps its default.
                                        if (rdr["ArticleImageFolder"] != DBNull.Value)
                                            art.ArticleImageFolder = (string)rdr["ArticleImageFolder"];

                                        if (rdr["NumberOfComments"] != DBNull.Value)
                                            art.NumberOfComments = (int?)rdr["NumberOfComments"];

                                        art.ArticleImageSet = (bool)rdr["ArticleImageSet"];

                                        if (rdr["MetaDecription"] != DBNull.Value)
                                            art.MetaDecription = (string)rdr["MetaDecription"];
                                        if (rdr["MetaKeywords"] != DBNull.Value)
                                            art.MetaKeywords = (string)rdr["MetaKeywords"];

                                        if (rdr["DisplayStyle"] != DBNull.Value)
                                            art.DisplayStyle = (string)rdr["DisplayStyle"];

                                        if (rdr["CFGroupeID"] != DBNull.Value) //ID custom fields group
                                            art.CFGroupeID = (int?)rdr["CFGroupeID"];

                                        if (rdr["DetailTarget"] != DBNull.Value) //blank _blank, _parent, _self, _top
                                            art.DetailTarget = (string)rdr["DetailTarget"];

                                        // The article flags ArticleFromRSS, HasPermissions and
                                        // EventArticle, and DetailMediaType, are cast without null
                                        // checks, so the procedure must always return values for
                                        // them.
                                        art.ArticleFromRSS = (bool)rdr["ArticleFromRSS"];

                                        art.HasPermissions = (bool)rdr["HasPermissions"];

                                        art.EventArticle = (bool)rdr["EventArticle"];

                                        art.DetailMediaType = (string)rdr["DetailMediaType"];

                                        if (rdr["DetailMediaData"] != DBNull.Value) art.DetailMediaData = (string)rdr["DetailMediaData"];

                                        if (rdr["AuthorAliasName"] != DBNull.Value)
                                            art.AuthorAliasName = (string)rdr["AuthorAliasName"];

                                        // ShowGallery is required, while the gallery ID and the
                                        // main image title and description are optional.
                                        art.ShowGallery = (bool)rdr["ShowGallery"];

                                        if (rdr["ArticleGalleryID"] != DBNull.Value)
                                            art.ArticleGalleryID = (int?)rdr["ArticleGalleryID"];

                                        if (rdr["MainImageTitle"] != DBNull.Value)
                                            art.MainImageTitle = (string)rdr["MainImageTitle"];

                                        if (rdr["MainImageDescription"] != DBNull.Value)
                                            art.MainImageDescription = (string)rdr["MainImageDescription"];

                                        // Each row carries the total number of matches, not only
                                        // the rows in this page. It is stored on the article and
                                        // copied again below to AllItemsCountForPageing, which
                                        // every row overwrites, so the last row read decides the
                                        // paging count.
                                        art.Count = (int)rdr["Count"];

                                        // These flags are true only when the column's text form is
                                        // exactly "1". A NULL column gives DBNull's empty string,
                                        // and so false.
                                        art.UserCanApprove = rdr["UserCanApprove"].ToString() == "1";
                                        art.UserCanPublish = rdr["UserCanPublish"].ToString() == "1";

                                        // The raw UserIDs text and the permissions JSON are handed
                                        // to helpers as strings. NULL columns arrive as empty
                                        // strings rather than null, because of ToString on DBNull
                                        // and Convert.ToString.
                                        SetPermissionsBy(art, rdr["UserIDs"].ToString());
                                        SetPermissionsAndAuthorFreqFromJSON(art, Convert.ToString(rdr["PermissionsAndAuthorFreqJSON"]));

                                        // UserCanEdit uses the same "1" text comparison as the
                                        // approve and publish flags above.
                                        art.UserCanEdit = rdr["UserCanEdit"].ToString() == "1";

                                        // ContactEmail and DetailsArticleImage are the last
                                        // optional columns, each set only when not NULL.
                                        if (rdr["ContactEmail"] != DBNull.Value) art.ContactEmail = (string)rdr["ContactEmail"];

                                        if (rdr["DetailsArticleImage"] != DBNull.Value)
                                            art.DetailsArticleImage = (string)rdr["DetailsArticleImage"];

                                        //*** paging artilce list - number of items (artilces) for base page paging
                                        newsArticles.AllItemsCountForPageing = (int)rdr["Count"];

                                        //store it in a list
                                        newsArticles.listArticle.Add(art);

                                    }
                                }
                            }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged under the method name and swallowed. The caller cannot tell a
                // failed query from an empty result, except that a failure mid-read leaves a
                // partial list.
                DataAccess.LogException(ex, "SearchArticlesListData", 1, PortalController.GetCurrentPortalSettings());
            }

            // Returns the result created at the start, whichever path was taken.
            return newsArticles;
        }
    }
}
