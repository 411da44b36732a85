/*
 * Runs a filtered, paged article search through one stored procedure and returns the matching rows
 * as Article objects in a NewsArticles result. SearchAllContentListData copies the fields of a
 * Params_SearchEvents object into command parameters, most of them only when they differ from a
 * neutral value. It then reads one result set, converting each row's four dates with the portal's
 * time zone. It also records the total item count that the procedure reports for paging. Any
 * exception is logged and swallowed, so callers get back whatever was collected before the
 * failure, possibly an empty list.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Data.SqlTypes;

using System.Data.SqlClient;
namespace EvriRen.Modules.LanraVexNews
{
    public static partial class NewsDataDB
    {

        /// <summary>
        /// Takes the search settings and the portal settings, whose TimeZone drives every date
        /// conversion. Returns a NewsArticles whose listArticle holds one Article per row and whose
        /// AllItemsCountForPageing is taken from the rows.
        /// </summary>
        public static NewsDataController.NewsArticles SearchAllContentListData(NewsDataController.Params_SearchEvents p_ifld, DotNetNuke.Entities.Portals.PortalSettings portalSettings)
        {
            // The result is created before the try block, so it is returned even when the query or
            // row mapping throws; in that case its list may be empty or hold only the rows mapped
            // before the error.
            NewsDataController.NewsArticles ia = new NewsDataController.NewsArticles();

            try
            {
                // Nothing here opens the connection, so it must already be open when ExecuteReader
                // runs; if not, the resulting exception ends up in the catch below. Both the
                // connection and the command are disposed on exit, including on error.
                using (SqlConnection theConnection = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // The procedure name is the prefix from GetOwnerAndQualifier joined to the
                    // bracketed procedure name, so the prefix must end where the bracketed name
                    // can follow directly.
                    using (SqlCommand cmd = new SqlCommand(QuasaRiaConnectionManager.GetOwnerAndQualifier() + "[LanraVexNews_SearchContentListQuick_ax]", theConnection))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        // A CommandTimeout of 0 makes ADO.NET wait without limit, so a slow search
                        // blocks the request rather than timing out.
                        cmd.CommandTimeout = 0;
                     
                        // PortalID, ModuleID, UserID, the two ordering values and the item window
                        // are always sent; almost everything after them is optional.
                        cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = p_ifld.PortalID;
                        cmd.Parameters.Add("@ModuleID", SqlDbType.Int).Value = p_ifld.ModuleID;
                        cmd.Parameters.Add("@userID", SqlDbType.Int).Value = p_ifld.UserID;
                        cmd.Parameters.Add("@OrderByColumnName", SqlDbType.NVarChar, 30).Value = p_ifld.OrderByColumnName;
                        cmd.Parameters.Add("@OrderByDirection", SqlDbType.NVarChar, 4).Value = p_ifld.OrderByDirection;
                        
                        // The custom-field sort column is sent only when the nullable has a value;
                        // otherwise the parameter is absent, not sent as NULL.
                        if (p_ifld.OrderByCustomFieldID.HasValue) cmd.Parameters.Add("@OrderByCustomFieldID", SqlDbType.Int).Value = p_ifld.OrderByCustomFieldID.Value;

                        // ItemsFrom and ItemsTo bound the page of rows the procedure returns,
                        // while ItemsCount in each row carries the total used for paging.
                        cmd.Parameters.Add("@ItemsFrom", SqlDbType.Int).Value = p_ifld.ItemsFrom;
                        cmd.Parameters.Add("@ItemsTo", SqlDbType.Int).Value = p_ifld.ItemsTo;

                        // The range type is left out when it is AllEvents. From and to dates are added
                        // only for FromToDateTime, and @FromToDateTimeType carries that same range
                        // type value.
                        if (p_ifld.EventsDateRangeType != EventsDateRangeType.AllEvents)
                            cmd.Parameters.Add("@EventsDateRangeType", SqlDbType.TinyInt).Value = p_ifld.EventsDateRangeType;

                        // Only the FromToDateTime range type supplies explicit dates; other
                        // non-AllEvents types send just the range type.
                        if (p_ifld.EventsDateRangeType == EventsDateRangeType.FromToDateTime)
                        {
                            cmd.Parameters.Add("@FromToDateTimeType", SqlDbType.TinyInt).Value = p_ifld.EventsDateRangeType;
                            cmd.Parameters.Add("@FromDate", SqlDbType.DateTime).Value = p_ifld.FromDate;
                            cmd.Parameters.Add("@ToDate", SqlDbType.DateTime).Value = p_ifld.ToDate;

                        }


  

                        // From here on, integer filters are added only when non-zero and flag
                        // filters only when true, so a zero or false setting is expressed by
                        // leaving the parameter out.
                        if (p_ifld.OuterModuleID != 0) cmd.Parameters.Add("@OuterModuleID", SqlDbType.Int).Value = p_ifld.OuterModuleID;
                        if (p_ifld.OnlyOneCategory.HasValue) cmd.Parameters.Add("@OnlyOneCategory", SqlDbType.Int).Value = p_ifld.OnlyOneCategory.Value;
                        if (p_ifld.Featured) cmd.Parameters.Add("@Featured", SqlDbType.Bit).Value = p_ifld.Featured;
                        // This flag is sent only when ShowAllAuthors is false, under the name
                        // @ShowOnlyPublicArticles, so the value it carries is always false.
                        if (!p_ifld.ShowAllAuthors) cmd.Parameters.Add("@ShowOnlyPublicArticles", SqlDbType.Bit).Value = p_ifld.ShowAllAuthors;
                        if (p_ifld.FilterByAuthor != 0) cmd.Parameters.Add("@FilterByAuthor", SqlDbType.Int).Value = p_ifld.FilterByAuthor;

                        if (p_ifld.FilterByGroupID != 0) cmd.Parameters.Add("@FilterByGroupID", SqlDbType.Int).Value = p_ifld.FilterByGroupID;
                        if (p_ifld.FilterByTags) cmd.Parameters.Add("@FilterByTags", SqlDbType.Bit).Value = p_ifld.FilterByTags;
                        if (p_ifld.FilterByArticles) cmd.Parameters.Add("@FilterByArticles", SqlDbType.Bit).Value = p_ifld.FilterByArticles;
                        if (p_ifld.FilterByDNNUserID != 0) cmd.Parameters.Add("@FilterByDNNUserID", SqlDbType.Int).Value = p_ifld.FilterByDNNUserID;

                        if (p_ifld.FilterByDNNGroupID != 0) cmd.Parameters.Add("@FilterByDNNGroupID", SqlDbType.Int).Value = p_ifld.FilterByDNNGroupID;
                        if (p_ifld.EditOnlyAsOwner) cmd.Parameters.Add("@EditOnlyAsOwner", SqlDbType.Bit).Value = p_ifld.EditOnlyAsOwner;
                        if (p_ifld.UserCanApprove) cmd.Parameters.Add("@UserCanApprove", SqlDbType.Bit).Value = p_ifld.UserCanApprove;

                        // Empty and null strings are treated alike: neither adds the parameter.
                        if (!string.IsNullOrEmpty(p_ifld.LocaleCode)) cmd.Parameters.Add("@Locale", SqlDbType.NVarChar, 20).Value = p_ifld.LocaleCode;
                        if (p_ifld.IsSocialInstance) cmd.Parameters.Add("@IsSocialInstance", SqlDbType.Bit).Value = p_ifld.IsSocialInstance;


                        if (!string.IsNullOrEmpty(p_ifld.FirstOrderBy)) cmd.Parameters.Add("@FirstOrderBy", SqlDbType.NVarChar, 20).Value = p_ifld.FirstOrderBy;

                        if (p_ifld.Perm_ViewAllCategores) cmd.Parameters.Add("@Perm_ViewAllCategores", SqlDbType.Bit).Value = p_ifld.Perm_ViewAllCategores;
                        if (p_ifld.Perm_EditAllCategores) cmd.Parameters.Add("@Perm_EditAllCategores", SqlDbType.Bit).Value = p_ifld.Perm_EditAllCategores;
                        if (p_ifld.AdminOrSuperUser) cmd.Parameters.Add("@AdminOrSuperUser", SqlDbType.Bit).Value = p_ifld.AdminOrSuperUser;

                        // CategoryFilterType is left out when it is 1 and sent as a TinyInt for
                        // any other value.
                        if (p_ifld.CategoryFilterType != 1) cmd.Parameters.Add("@CategoryFilterType", SqlDbType.TinyInt).Value = p_ifld.CategoryFilterType;

                        // These two flags work the other way round: they are sent only when false,
                        // so whenever present they carry false.
                        if (!p_ifld.PermissionSettingsSource) cmd.Parameters.Add("@PermissionSettingsSource", SqlDbType.Bit).Value = p_ifld.PermissionSettingsSource;
                        if (!p_ifld.FillterSettingsSource) cmd.Parameters.Add("@FillterSettingsSource", SqlDbType.Bit).Value = p_ifld.FillterSettingsSource;

                        if (p_ifld.HideUnlocalizedItems) cmd.Parameters.Add("@HideUnlocalizedItems", SqlDbType.Bit).Value = p_ifld.HideUnlocalizedItems;

                        if (!string.IsNullOrEmpty(p_ifld.NewsFilterCategories)) cmd.Parameters.Add("@NewsFilterCategories", SqlDbType.NVarChar, 1000).Value = p_ifld.NewsFilterCategories;

                        if (!string.IsNullOrEmpty(p_ifld.NewsFilterAuthors)) cmd.Parameters.Add("@NewsFilterAuthors", SqlDbType.NVarChar, 1000).Value = p_ifld.NewsFilterAuthors;

                        if (!string.IsNullOrEmpty(p_ifld.NewsFilterGroups)) cmd.Parameters.Add("@NewsFilterGroups", SqlDbType.NVarChar, 1000).Value = p_ifld.NewsFilterGroups;

                        // The optional start date is sent under the short name @sd.
                        if (p_ifld.StartDate != null) cmd.Parameters.Add("@sd", SqlDbType.DateTime).Value = p_ifld.StartDate.Value;

                        if (p_ifld.ListArchive) cmd.Parameters.Add("@ListArchive", SqlDbType.Bit).Value = p_ifld.ListArchive;

                        if (p_ifld.FilterByTagID != null) cmd.Parameters.Add("@FilterByTagID", SqlDbType.Int).Value = p_ifld.FilterByTagID.Value;

                        if (p_ifld.RestrictionByDateRange != null) cmd.Parameters.Add("@RestrictionByDateRange", SqlDbType.SmallInt).Value = p_ifld.RestrictionByDateRange.Value;

                        if (p_ifld.AdminFuturePostsVisible) cmd.Parameters.Add("@AdminFuturePostsVisible", SqlDbType.Bit).Value = p_ifld.AdminFuturePostsVisible;

                        if (p_ifld.UseAndOperator) cmd.Parameters.Add("@UseAndOperator", SqlDbType.Bit).Value = p_ifld.UseAndOperator;

                        // The filter value is cast to byte to fit the TinyInt parameter type.
                        if (p_ifld.GoogleMapsFilter != 0) cmd.Parameters.Add("@GoogleMapsFilter", SqlDbType.TinyInt).Value = (byte)p_ifld.GoogleMapsFilter;
                        if (p_ifld.OrderByID.HasValue) cmd.Parameters.Add("@OrderByID", SqlDbType.Int).Value = p_ifld.OrderByID.Value;

                        // SearchOnlySelectedCFGroup is sent only together with a template ID;
                        // without a template it is ignored even when true.
                        if (p_ifld.FieldsTemplateID.HasValue)
                        {
                            cmd.Parameters.Add("@TemplateID", SqlDbType.Int).Value = p_ifld.FieldsTemplateID.Value;

                            if (p_ifld.SearchOnlySelectedCFGroup)
                                cmd.Parameters.Add("@SearchOnlySelectedCFGroup", SqlDbType.Bit).Value = p_ifld.SearchOnlySelectedCFGroup;


                        }

                        // A size of -1 declares the parameter as nvarchar(max), so the
                        // custom-field text is not limited by length.
                        if (!String.IsNullOrEmpty(p_ifld.CFGeneratedSQL)) cmd.Parameters.Add("@sql_cf", SqlDbType.NVarChar, -1).Value = p_ifld.CFGeneratedSQL;

                        // A simple-search condition also brings its field selector and, when the
                        // condition is a bare number, an article ID.
                        if (!String.IsNullOrEmpty(p_ifld.SimpleSearchFindCondition))
                        {
                            cmd.Parameters.Add("@sql_sim", SqlDbType.NVarChar, 2048).Value = p_ifld.SimpleSearchFindCondition;

                            cmd.Parameters.Add("@SearchNewsFields", SqlDbType.TinyInt).Value = (byte)p_ifld.SearchNewsFields;

                            int artid = 0;
                            // Leading and trailing percent signs are stripped, then whitespace,
                            // before parsing. For example, "%123%" becomes "123" and @ARTICLEID is
                            // sent as 123, while "%news%" fails to parse and sends no ID.
                            if (Int32.TryParse(p_ifld.SimpleSearchFindCondition.Trim("%".ToCharArray()).Trim(), out artid))
                                cmd.Parameters.Add("@ARTICLEID", SqlDbType.Int).Value = artid;

                        }

                        if (!String.IsNullOrEmpty(p_ifld.SysDatesWhereCondition)) cmd.Parameters.Add("@sql_wh", SqlDbType.NVarChar, 300).Value = p_ifld.SysDatesWhereCondition;
                        if (p_ifld.IsPortalSharing) cmd.Parameters.Add("@IsPortalSharing", SqlDbType.Bit).Value = p_ifld.IsPortalSharing;
                        if (p_ifld.CanEditAllContent) cmd.Parameters.Add("@CanEditAllContent", SqlDbType.Bit).Value = p_ifld.CanEditAllContent;
                        // As with the settings-source flags, these two are sent only when false
                        // and so always carry false.
                        if (!p_ifld.QueryPermissionsPerArticles) cmd.Parameters.Add("@QueryPermissionsPerArticles", SqlDbType.Bit).Value = p_ifld.QueryPermissionsPerArticles;
                        if (!p_ifld.QueryModulePermissions) cmd.Parameters.Add("@QueryModulePermissions", SqlDbType.Bit).Value = p_ifld.QueryModulePermissions;

                        if (!string.IsNullOrEmpty(p_ifld.ByLetter)) cmd.Parameters.Add("@ByLetter", SqlDbType.NVarChar, 20).Value = p_ifld.ByLetter;
                        if (!string.IsNullOrEmpty(p_ifld.Alphabet)) cmd.Parameters.Add("@Alphabet", SqlDbType.NVarChar, 2000).Value = p_ifld.Alphabet;

                        // This is the only flag sent unconditionally, with its true or false value
                        // as is.
                        cmd.Parameters.Add("@orBtwnElems", SqlDbType.Bit).Value = p_ifld.IsOrBetweenElements;

                        // SingleResult tells the provider only the first result set is wanted, and
                        // only that one is read.
                        using (SqlDataReader rdr = cmd.ExecuteReader(CommandBehavior.SingleResult))
                        {
                            // With no rows, the list stays empty and AllItemsCountForPageing is
                            // left untouched.
                            if (rdr.HasRows)
                            {
                                while (rdr.Read())
                                {
                                    // Columns checked against DBNull are optional; the others are
                                    // cast directly, so a NULL in any of them throws
                                    // InvalidCastException, and that exception is logged by the
                                    // catch below.
                                    Article ia1 = new Article();
                                    ia1.ArticleID = (int)rdr["ArticleID"];


                                    if (rdr["RecurringID"] != DBNull.Value) ia1.RecurringID = (int)rdr["RecurringID"];
                                    ia1.PortalID = (int)rdr["PortalID"];
                                    if (rdr["UserID"] != DBNull.Value) ia1.UserID = (int)rdr["UserID"];
                                    ia1.Title = (string)rdr["Title"];
                                    if (rdr["SubTitle"] != DBNull.Value) ia1.SubTitle = (string)rdr["SubTitle"];
                                    if (rdr["Summary"] != DBNull.Value) ia1.Summary = (string)rdr["Summary"];
                                    if (rdr["ArticleText"] != DBNull.Value) ia1.ArticleText = (string)rdr["ArticleText"];
                                    if (rdr["ArticleImage"] != DBNull.Value) ia1.ArticleImage = (string)rdr["ArticleImage"];

                                    // All four dates are passed through the same helper with the
                                    // portal's TimeZone, so every date on the returned Article is
                                    // in portal time, not in the stored form.
                                    ia1.DateAdded = StringHelpers.ConvertFromUTCAndRemoveDST((DateTime)rdr["DateAdded"], portalSettings.TimeZone);
                                    ia1.LastModified = StringHelpers.ConvertFromUTCAndRemoveDST((DateTime)rdr["LastModified"], portalSettings.TimeZone);
                                    ia1.PublishDate = StringHelpers.ConvertFromUTCAndRemoveDST((DateTime)rdr["PublishDate"], portalSettings.TimeZone);
                                    ia1.ExpireDate = StringHelpers.ConvertFromUTCAndRemoveDST((DateTime)rdr["ExpireDate"], portalSettings.TimeZone);

                                    ia1.Approved = (bool)rdr["Approved"];
                                    ia1.Featured = (bool)rdr["Featured"];
                                    ia1.NumberOfViews = (int)rdr["NumberOfViews"];
                                    if (rdr["RatingValue"] != DBNull.Value) ia1.RatingValue = (decimal)rdr["RatingValue"];
                                    ia1.RatingCount = (int)rdr["RatingCount"];
                                    ia1.AllowComments = (bool)rdr["AllowComments"];
                                    ia1.Active = (bool)rdr["Active"];

                                    ia1.TitleLink = (string)rdr["TitleLink"];
                                    if (rdr["DetailType"] != DBNull.Value) ia1.DetailType = (string)rdr["DetailType"];
                                    if (rdr["DetailTypeData"] != DBNull.Value) ia1.DetailTypeData = (string)rdr["DetailTypeData"];
                                    if (rdr["DetailsTemplate"] != DBNull.Value) ia1.DetailsTemplate = (string)rdr["DetailsTemplate"];
                                    if (rdr["DetailsTheme"] != DBNull.Value) ia1.DetailsTheme = (string)rdr["DetailsTheme"];
                                    if (rdr["GalleryPosition"] != DBNull.Value) ia1.GalleryPosition = (string)rdr["GalleryPosition"];
                                    if (rdr["GalleryDisplayType"] != DBNull.Value) ia1.GalleryDisplayType = (string)rdr["GalleryDisplayType"];
                                    ia1.ShowMainImage = (bool)rdr["ShowMainImage"];
                                    ia1.ShowMainImageFront = (bool)rdr["ShowMainImageFront"];

                                    // This repeats the GalleryDisplayType assignment above with
                                    // the same column, so the value does not change.
                                    if (rdr["GalleryDisplayType"] != DBNull.Value) ia1.GalleryDisplayType = (string)rdr["GalleryDisplayType"];

                                    if (rdr["CommentsTheme"] != DBNull.Value) ia1.CommentsTheme = (string)rdr["CommentsTheme"];
                                    if (rdr["ArticleImageFolder"] != DBNull.Value) ia1.ArticleImageFolder = (string)rdr["ArticleImageFolder"];

                                    if (rdr["NumberOfComments"] != DBNull.Value) ia1.NumberOfComments = (int)rdr["NumberOfComments"];
                                    ia1.ArticleImageSet = (bool)rdr["ArticleImageSet"];
                                    if (rdr["MetaDecription"] != DBNull.Value) ia1.MetaDecription = (string)rdr["MetaDecription"];
                                    if (rdr["MetaKeywords"] != DBNull.Value) ia1.MetaKeywords = (string)rdr["MetaKeywords"];

                                    if (rdr["DisplayStyle"] != DBNull.Value) ia1.DisplayStyle = (string)rdr["DisplayStyle"];
                                    if (rdr["CFGroupeID"] != DBNull.Value) ia1.CFGroupeID = (int)rdr["CFGroupeID"];
                                    if (rdr["DetailTarget"] != DBNull.Value) ia1.DetailTarget = (string)rdr["DetailTarget"];
                                    ia1.ArticleFromRSS = (bool)rdr["ArticleFromRSS"];
                                    ia1.HasPermissions = (bool)rdr["HasPermissions"];

                                    ia1.EventArticle = (bool)rdr["EventArticle"];

                                    ia1.DetailMediaType = (string)rdr["DetailMediaType"];
                                    if (rdr["DetailMediaData"] != DBNull.Value) ia1.DetailMediaData = (string)rdr["DetailMediaData"];

                                    if (rdr["AuthorAliasName"] != DBNull.Value) ia1.AuthorAliasName = (string)rdr["AuthorAliasName"];

                                    ia1.ShowGallery = (bool)rdr["ShowGallery"];

                                    if (rdr["ArticleGalleryID"] != DBNull.Value) ia1.ArticleGalleryID = (int)rdr["ArticleGalleryID"];
                                    if (rdr["MainImageTitle"] != DBNull.Value) ia1.MainImageTitle = (string)rdr["MainImageTitle"];
                                    if (rdr["MainImageDescription"] != DBNull.Value) ia1.MainImageDescription = (string)rdr["MainImageDescription"];

                                    // Each row carries the overall ItemsCount, not a row-specific
                                    // number, and it is copied onto every Article.
                                    ia1.Count = (int)rdr["ItemsCount"];

                                    // These flags compare the column's string form with "1".
                                    // DBNull becomes an empty string, and any other text also
                                    // gives false.
                                    ia1.UserCanApprove = rdr["UserCanApprove"].ToString() == "1";
                                    ia1.UserCanPublish = rdr["UserCanPublish"].ToString() == "1";

                                    // The raw column text is handed to SetUserCanEditFromSecurity,
                                    // which decides how to apply it to the article.
                                    SetUserCanEditFromSecurity(ia1, rdr["UserCanEditArticle"].ToString());

                                    // Convert.ToString turns a DBNull column into an empty string
                                    // instead of throwing, so the helper always receives a string.
                                    SetEditDateStyleMode(ia1, Convert.ToString(rdr["EditDateStyleMode"]));

                                    // UserCanEdit is assigned here from its own column, after the
                                    // two helper calls above.
                                    ia1.UserCanEdit = rdr["UserCanEdit"].ToString() == "1";

                                    if (rdr["ContactEmail"] != DBNull.Value) ia1.ContactEmail = (string)rdr["ContactEmail"];

                                    // The paging total is overwritten on every row, so it ends as
                                    // the last row's ItemsCount; this works because every row
                                    // reports the same total.
                                    ia.AllItemsCountForPageing = (int)rdr["ItemsCount"];

                                    ia.listArticle.Add(ia1);

                                }
                            }
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged against the current portal's settings obtained here, not
                // the portalSettings argument. It is not rethrown, so a failure looks to the
                // caller like a short or empty result.
                DataAccess.LogException(ex, "SearchAllContentListData", 1, DotNetNuke.Entities.Portals.PortalController.GetCurrentPortalSettings());

            }


            // Always returns the same instance created at the start, never null.
            return ia;
        }



    }
}
