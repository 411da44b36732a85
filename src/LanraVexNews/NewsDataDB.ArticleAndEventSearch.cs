/*
 * Runs the module's search stored procedure and turns each result row into an Article, with stored
 * dates converted to the portal's time zone. It also provides private helpers that parse XML
 * strings into an article's categories, localizations and workflow states. The search method
 * always sends the paging, ordering and identity parameters plus the search condition, but adds
 * most optional parameters only when they differ from a default value, so otherwise the procedure
 * decides them. Any exception during the search is logged and swallowed, so the caller gets
 * whatever rows were collected before the failure, possibly none.
 */
using System;
using System.Web;
using System.Security.Permissions;
using System.Security.Principal;
using System.Web.Configuration;
using System.Data.SqlClient;
using System.Data.Sql;
using System.Data;
using System.Xml.Linq;
using DotNetNuke.Entities.Users;
using EvriRen.Modules.LanraVexNews.Workflows;

namespace EvriRen.Modules.LanraVexNews
{
    public static partial class NewsDataDB
    {
        /// <summary>
        /// Builds one stored-procedure call from the search parameters and maps each returned row
        /// to an Article in ret.listArticle. The list also carries a total count for paging taken
        /// from the rows. ItemsFrom and ItemsTo select the page inside the procedure; this method
        /// does no paging of its own. Dates are shifted with the portal's TimeZone, so
        /// portalSettings must not be null once rows are read.
        /// </summary>
        public static NewsDataController.NewsArticles SearchArticlesAndEventsWithoutRecurring(NewsDataController.Params_Search p_s, DotNetNuke.Entities.Portals.PortalSettings portalSettings)
        {
            // Created before the try so that a failed query still returns a non-null result, with
            // an empty or partly filled list.
            NewsDataController.NewsArticles ret = new NewsDataController.NewsArticles();

            try
            {
                using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // The procedure name is prefixed with the owner and qualifier from the
                    // connection manager, so the call resolves in the configured database schema.
                    using (SqlCommand command = new SqlCommand(QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexNews_Search", connection))
                    {
                        command.CommandType = System.Data.CommandType.StoredProcedure;
                        // With no time limit, a slow search blocks the request instead of ending
                        // in a timeout exception.
                        command.CommandTimeout = 0; // infinite

                        // Add input parameter
                        command.Parameters.Add("PortalID", System.Data.SqlDbType.Int).Value = p_s.PortalID;
                        // These identity, ordering and paging values are always sent, whatever
                        // their value.
                        command.Parameters.Add("ModuleID", System.Data.SqlDbType.Int).Value = p_s.ModuleID;
                        command.Parameters.Add("UserID", System.Data.SqlDbType.Int).Value = p_s.UserID;
                        command.Parameters.Add("OrderBy", System.Data.SqlDbType.NVarChar, 30).Value = p_s.OrderBy;
                        command.Parameters.Add("ItemsFrom", System.Data.SqlDbType.Int).Value = p_s.ItemsFrom;
                        command.Parameters.Add("ItemsTo", System.Data.SqlDbType.Int).Value = p_s.ItemsTo;

                        // Sent only when false; when true no parameter is added and the
                        // procedure's handling applies.
                        if (!p_s.ShowAllAuthors) command.Parameters.Add("ShowAllAuthors", System.Data.SqlDbType.Bit).Value = p_s.ShowAllAuthors;
                        // For each of these filters, zero means no filter, and the parameter is
                        // left out entirely.
                        if (p_s.FilterByAuthor != 0) command.Parameters.Add("FilterByAuthor", System.Data.SqlDbType.Int).Value = p_s.FilterByAuthor;
                        if (p_s.FilterByGroupID != 0) command.Parameters.Add("FilterByGroupID", System.Data.SqlDbType.Int).Value = p_s.FilterByGroupID;
                        if (p_s.FilterByDNNUserID != 0) command.Parameters.Add("FilterByDNNUserID", System.Data.SqlDbType.Int).Value = p_s.FilterByDNNUserID;
                        if (p_s.FilterByDNNGroupID != 0) command.Parameters.Add("FilterByDNNGroupID", System.Data.SqlDbType.Int).Value = p_s.FilterByDNNGroupID;
                        // These flags are sent only when true; a false flag adds no parameter.
                        if (p_s.EditOnlyAsOwner) command.Parameters.Add("EditOnlyAsOwner", System.Data.SqlDbType.Bit).Value = p_s.EditOnlyAsOwner;
                        if (p_s.UserCanApprove) command.Parameters.Add("UserCanApprove", System.Data.SqlDbType.Bit).Value = p_s.UserCanApprove;
                        // The locale is sent under the name LanguageKey and only when it is
                        // neither null nor empty.
                        if (!string.IsNullOrEmpty(p_s.LocaleCode)) command.Parameters.Add("LanguageKey", System.Data.SqlDbType.NVarChar, 20).Value = p_s.LocaleCode;
                        if (p_s.IsSocialInstance) command.Parameters.Add("IsSocialInstance", System.Data.SqlDbType.Bit).Value = p_s.IsSocialInstance;
                        if (p_s.Perm_ViewAllCategores) command.Parameters.Add("Perm_ViewAllCategores", System.Data.SqlDbType.Bit).Value = p_s.Perm_ViewAllCategores;
                        if (p_s.Perm_EditAllCategores) command.Parameters.Add("Perm_EditAllCategores", System.Data.SqlDbType.Bit).Value = p_s.Perm_EditAllCategores;
                        if (p_s.AdminOrSuperUser) command.Parameters.Add("AdminOrSuperUser", System.Data.SqlDbType.Bit).Value = p_s.AdminOrSuperUser;
                        // The value 1 is treated as the default category filter type and is not
                        // sent; any other value is.
                        if (p_s.CategoryFilterType != 1) command.Parameters.Add("CategoryFilterType", System.Data.SqlDbType.Int).Value = p_s.CategoryFilterType;
                        // Both settings-source flags are sent only when false, and under different
                        // names: LoadPermissions and LoadFilterSettings.
                        if (!p_s.PermissionSettingsSource) command.Parameters.Add("LoadPermissions", System.Data.SqlDbType.Bit).Value = p_s.PermissionSettingsSource;
                        if (!p_s.FillterSettingsSource) command.Parameters.Add("LoadFilterSettings", System.Data.SqlDbType.Bit).Value = p_s.FillterSettingsSource;
                        // The outer permission parameters matter only when an outer module is
                        // given; with OuterModuleID zero none of the three is sent.
                        if (p_s.OuterModuleID != 0)
                        {
                            if (p_s.OuterPermissionSource != 0) command.Parameters.Add("OuterPermissionSource", System.Data.SqlDbType.Int).Value = p_s.OuterPermissionSource;
                            if (p_s.OuterPermissionID != 0) command.Parameters.Add("OuterPermissionID", System.Data.SqlDbType.Int).Value = p_s.OuterPermissionID;
                            if (p_s.OuterModuleID != 0) command.Parameters.Add("OuterModuleID", System.Data.SqlDbType.Int).Value = p_s.OuterModuleID;

                        }
                        // The value 3 is treated as the default search type and is not sent.
                        if (p_s.SearchType != 3) command.Parameters.Add("SearchType", System.Data.SqlDbType.Int).Value = p_s.SearchType;

                        // The search condition is always sent, limited to a 300-character NVarChar
                        // parameter.
                        command.Parameters.Add("SearchCondition", System.Data.SqlDbType.NVarChar, 300).Value = p_s.SearchCondition;
                        if (p_s.SearchModulePermissions) command.Parameters.Add("SearchModulePermissions", System.Data.SqlDbType.Bit).Value = p_s.SearchModulePermissions;
                        if (p_s.HideUnlocalizedItems) command.Parameters.Add("HideUnlocalizedItems", System.Data.SqlDbType.Bit).Value = p_s.HideUnlocalizedItems;

                        // A date range is sent only when a range type is set, and then StartDate
                        // always goes with it; with DateRangeType zero neither is sent.
                        if (p_s.DateRangeType != 0)
                        {
                            command.Parameters.Add("DateRangeType", System.Data.SqlDbType.TinyInt).Value = p_s.DateRangeType;
                            command.Parameters.Add("StartDate", System.Data.SqlDbType.DateTime).Value = p_s.StartDate;
                        }

                        // SingleResult means only the first result set is read, and every row of
                        // it becomes one article.
                        using (SqlDataReader reader = command.ExecuteReader(System.Data.CommandBehavior.SingleResult))
                        {
                            // With no rows the list stays empty and AllItemsCountForPageing keeps
                            // its initial value.
                            if (reader.HasRows)
                            {
                                while (reader.Read())
                                {
                                    Article article = new Article();

                                    #region Properties

                                    article.ArticleID = (int)reader["ArticleID"];

                                    // The author may be null in the result; UserID then keeps the
                                    // Article's default.
                                    if (reader["AuthorUserID"] != System.DBNull.Value)
                                    {
                                        article.UserID = (int)reader["AuthorUserID"];
                                    }
                                    // Columns read without a DBNull check must hold a value; a
                                    // NULL there throws InvalidCastException, which the outer
                                    // catch logs, and the rows read so far are returned.
                                    article.Title = (string)reader["Title"];

                                    if (reader["SubTitle"] != System.DBNull.Value) article.SubTitle = (string)reader["SubTitle"];
                                    if (reader["Summary"] != System.DBNull.Value) article.Summary = (string)reader["Summary"];
                                    if (reader["ArticleText"] != System.DBNull.Value) article.ArticleText = (string)reader["ArticleText"];
                                    if (reader["ArticleImage"] != System.DBNull.Value) article.ArticleImage = (string)reader["ArticleImage"];

                                    // All four dates are passed through
                                    // StringHelpers.ConvertFromUTCAndRemoveDST with the portal's
                                    // time zone before they are stored on the article.
                                    article.DateAdded = StringHelpers.ConvertFromUTCAndRemoveDST((DateTime)reader["DateAdded"], portalSettings.TimeZone);
                                    article.LastModified = StringHelpers.ConvertFromUTCAndRemoveDST((DateTime)reader["LastModified"], portalSettings.TimeZone);
                                    article.PublishDate = StringHelpers.ConvertFromUTCAndRemoveDST((DateTime)reader["PublishDate"], portalSettings.TimeZone);
                                    article.ExpireDate = StringHelpers.ConvertFromUTCAndRemoveDST((DateTime)reader["ExpireDate"], portalSettings.TimeZone);

                                    article.Approved = (bool)reader["Approved"];
                                    article.Featured = (bool)reader["Featured"];
                                    article.NumberOfViews = (int)reader["NumberOfViews"];

                                    // RatingValue may be NULL, while RatingCount is read unguarded
                                    // and must be present.
                                    if (reader["RatingValue"] != System.DBNull.Value) article.RatingValue = (decimal)reader["RatingValue"];
                                    article.RatingCount = (int)reader["RatingCount"];

                                    article.AllowComments = (bool)reader["AllowComments"];
                                    article.Active = (bool)reader["Active"];
                                    article.TitleLink = (string)reader["TitleLink"];
                                    if (reader["DetailType"] != System.DBNull.Value) article.DetailType = (string)reader["DetailType"];
                                    if (reader["DetailTypeData"] != System.DBNull.Value) article.DetailTypeData = (string)reader["DetailTypeData"];

                                    if (reader["DetailsTemplate"] != System.DBNull.Value) article.DetailsTemplate = (string)reader["DetailsTemplate"];
                                    if (reader["DetailsTheme"] != System.DBNull.Value) article.DetailsTheme = (string)reader["DetailsTheme"];

                                    if (reader["GalleryPosition"] != System.DBNull.Value) article.GalleryPosition = (string)reader["GalleryPosition"];
                                    if (reader["GalleryDisplayType"] != System.DBNull.Value) article.GalleryDisplayType = (string)reader["GalleryDisplayType"];
                                    article.ShowMainImage = (bool)reader["ShowMainImage"];
                                    article.ShowMainImageFront = (bool)reader["ShowMainImageFront"];

                                    if (reader["GalleryDisplayType"] != System.DBNull.Value) article.GalleryDisplayType = (string)reader["GalleryDisplayType"];
                                    if (reader["CommentsTheme"] != System.DBNull.Value) article.CommentsTheme = (string)reader["CommentsTheme"];
                                    if (reader["ArticleImageFolder"] != System.DBNull.Value) article.ArticleImageFolder = (string)reader["ArticleImageFolder"];
                                    if (reader["NumberOfComments"] != System.DBNull.Value) article.NumberOfComments = (int)reader["NumberOfComments"];

                                    article.ArticleImageSet = (bool)reader["ArticleImageSet"];
                                    if (reader["MetaDecription"] != System.DBNull.Value) article.MetaDecription = (string)reader["MetaDecription"];
                                    if (reader["MetaKeywords"] != System.DBNull.Value) article.MetaKeywords = (string)reader["MetaKeywords"];
                                    if (reader["DisplayStyle"] != System.DBNull.Value) article.DisplayStyle = (string)reader["DisplayStyle"];
                                    // Nullable integer columns are checked for DBNull before the
                                    // cast; otherwise the Article's default is kept.
                                    if (reader["CFGroupeID"] != System.DBNull.Value) article.CFGroupeID = (int)reader["CFGroupeID"];
                                    if (reader["DetailTarget"] != System.DBNull.Value) article.DetailTarget = (string)reader["DetailTarget"];
                                    article.ArticleFromRSS = (bool)reader["ArticleFromRSS"];
                                    article.HasPermissions = (bool)reader["HasPermissions"];
                                    article.EventArticle = (bool)reader["EventArticle"];

                                    article.DetailMediaType = (string)reader["DetailMediaType"];
                                    if (reader["DetailMediaData"] != System.DBNull.Value) article.DetailMediaData = (string)reader["DetailMediaData"];
                                    if (reader["AuthorAliasName"] != System.DBNull.Value) article.AuthorAliasName = (string)reader["AuthorAliasName"];
                                    article.ShowGallery = (bool)reader["ShowGallery"];

                                    if (reader["ArticleGalleryID"] != System.DBNull.Value) article.ArticleGalleryID = (int)reader["ArticleGalleryID"];
                                    if (reader["MainImageTitle"] != System.DBNull.Value) article.MainImageTitle = (string)reader["MainImageTitle"];
                                    if (reader["MainImageDescription"] != System.DBNull.Value) article.MainImageDescription = (string)reader["MainImageDescription"];

                                    #endregion

                                    // The same Count column is stored on the article and on the
                                    // list's paging total.
                                    article.Count = (int)reader["Count"];
                                    // Only a column value whose text is exactly "1" counts as
                                    // true; any other value, including NULL, gives false.
                                    article.UserCanApprove = reader["UserCanApprove"].ToString() == "1";
                                    article.UserCanPublish = reader["UserCanPublish"].ToString() == "1";
                                    article.UserCanEdit = reader["UserCanEdit"].ToString() == "1";
                                    // Assigned on every row, so the paging total ends up as the
                                    // Count of the last row read.
                                    ret.AllItemsCountForPageing = (int)reader["Count"];
                                    ret.listArticle.Add(article);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // The exception is logged under a fixed label with the current portal's settings
                // and is not rethrown, so callers cannot tell a failure from an empty search.
                DataAccess.LogException(exc, "NewsDataDB_GetArticlesAndEventsWithoutRecurring", 1, DotNetNuke.Entities.Portals.PortalController.GetCurrentPortalSettings());
            }

            return ret;
        }


        /// <summary>
        /// Fills a RelatedArticle's categories from an XML string with one child element per
        /// category. Null or empty input adds nothing. CategoryID, SortOrder,
        /// LocalizedCategoryTitle and UserHasLocalization must be present on every child, or .Value
        /// throws NullReferenceException; the other three attributes are optional.
        /// </summary>
        private static void LoadArticleCategories(RelatedArticle ar, string categories)
        {
            if (!string.IsNullOrEmpty(categories))
            {

                // Malformed XML throws XmlException here; nothing in this method catches it.
                XElement categoriesEl = XElement.Parse(categories);

                // IsEmpty is true only for a self-closing root such as <Categories />; a root with
                // a start and end tag but no children still reaches the loop, which then adds
                // nothing.
                if (!categoriesEl.IsEmpty)
                {
                    foreach (XElement element in categoriesEl.Elements())
                    {
                        // Casting a missing attribute to string gives null, so ?? turns an absent
                        // UserCanView, ViewImage or BackColor into an empty string. CategoryID and
                        // SortOrder go through Convert.ToInt32, which throws FormatException on
                        // non-numeric text.
                        ar.Categories.Add(new Article.Category(Convert.ToInt32(element.Attribute("CategoryID").Value),
                                                                     Convert.ToInt32(element.Attribute("SortOrder").Value),
                                                                     element.Attribute("LocalizedCategoryTitle").Value,
                                                                     (string)element.Attribute("UserCanView") ?? "",
                                                                     element.Attribute("UserHasLocalization").Value,
                                                                     (string)element.Attribute("ViewImage") ?? "",
                                                                     (string)element.Attribute("BackColor") ?? ""));
                    }
                }
            }
        }

           /// <summary>
           /// Same parsing as the RelatedArticle overload, but the categories are added to an
           /// Article.
           /// </summary>
           private static void LoadArticleCategories(Article ar, string categories)
        {
            if (!string.IsNullOrEmpty(categories))
            {

                XElement categoriesEl = XElement.Parse(categories);

                if (!categoriesEl.IsEmpty)
                {
                    foreach (XElement element in categoriesEl.Elements())
                    {
                        // Each child element becomes one Category, added in document order; the
                        // same required and optional attributes apply as in the other overload.
                        ar.Categories.Add(new Article.Category(Convert.ToInt32(element.Attribute("CategoryID").Value),
                                                                     Convert.ToInt32(element.Attribute("SortOrder").Value),
                                                                     element.Attribute("LocalizedCategoryTitle").Value,
                                                                     (string)element.Attribute("UserCanView") ?? "" ,
                                                                     element.Attribute("UserHasLocalization").Value,
                                                                     (string)element.Attribute("ViewImage") ?? "",
                                                                     (string)element.Attribute("BackColor") ?? ""));
                    }
                }
            }
        }

        /// <summary>
        /// Adds one Localization per child element of the XML root, taking LocaleCode and UserID as
        /// strings. Both attributes are required on every child. Null or empty input adds nothing.
        /// </summary>
        private static void LoadArticleLocalizations(Article ar, string localizations)
        {
            if (!string.IsNullOrEmpty(localizations))
            {

                // Malformed XML throws XmlException here and is not caught in this method.
                XElement categoriesEl = XElement.Parse(localizations);

                if (!categoriesEl.IsEmpty)
                {
                    foreach (XElement element in categoriesEl.Elements())
                    {
                        // UserID is passed as the raw attribute text and is not converted to a
                        // number here.
                        ar.Localizations.Add(new Article.Localization(element.Attribute("LocaleCode").Value,
                                                                     element.Attribute("UserID").Value));
                    }
                }
            }
        }



        /// <summary>
        /// Adds one WorkflowStateViewMeta per child of the XML root, reading child elements rather
        /// than attributes. StateId, WorkflowId, Title, Position, WorkflowStateType and AllUserEdit
        /// are required on each entry; a missing one throws NullReferenceException, and non-numeric
        /// text in the numeric ones throws FormatException.
        /// </summary>
        private static void LoadArticleWorkflows(Article ar, string workflowStates)
        {
            if (!string.IsNullOrEmpty(workflowStates))
            {

                XElement categoriesEl = XElement.Parse(workflowStates);

                if (!categoriesEl.IsEmpty)
                {
                    // A new instance is created on each pass, so every list entry is a separate
                    // object even though the variable is declared once.
                    WorkflowStateViewMeta wss;
                    foreach (XElement element in categoriesEl.Elements())
                    {
                        wss = new WorkflowStateViewMeta();
                        wss.StateId = Convert.ToInt32(element.Element("StateId").Value);
                        wss.WorkflowId = Convert.ToInt32(element.Element("WorkflowId").Value);
                        wss.Title = Convert.ToString(element.Element("Title").Value);
                        wss.Position = Convert.ToInt32(element.Element("Position").Value);
                        // The integer is cast straight to the enum, so a number with no matching
                        // member is stored without error.
                        wss.WorkflowStateType = (WorkflowStateType)Convert.ToInt32(element.Element("WorkflowStateType").Value);

                        // SystemStateKey is optional; when it is missing or empty, Status keeps
                        // its default value.
                        if(element.Element("SystemStateKey")!= null && !string.IsNullOrEmpty(element.Element("SystemStateKey").Value)) wss.Status = (ArticleWorkflowStateStatus)Convert.ToInt32(element.Element("SystemStateKey").Value);
                        // Only the exact text "1" enables editing for all users.
                        wss.AllUserEdit = element.Element("AllUserEdit").Value == "1";
                        if (!wss.AllUserEdit ) //not allow edit gryd, need to check if user has role allowed to edit
                        {
                            // The mere presence of a CanApprove or CanPublish element sets
                            // CanuserApprove, whatever its content; it is never set to false here.
                            if (element.Element("CanApprove") != null ||element.Element("CanPublish") != null  )
                                wss.CanuserApprove = true;
                        }
                        // States are added in document order, appended to whatever the article's
                        // list already holds.
                        ar.WorkflowArticleStateList.Add(wss);
                    }
                }
            }
        }
    }
}
