/*
 * Builds article queries for a news module and removes articles together with their files. Each
 * constructed instance holds the portal settings, current user, a daylight-saving flag and, on
 * multi-language portals, the page locale. The list, previous/next and search methods copy module
 * settings, user permissions and that state into a parameter object, then pass it to NewsDataDB,
 * which runs the query. The delete methods are static and need no instance: they clear document
 * files, related rows, the article row, then the article and photo folders and per-language AMP
 * files. Most file steps are wrapped so that an exception there is caught and ignored.
 */
#region " References "

using DotNetNuke.Entities.Host;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using DotNetNuke.Services.Localization;
using DotNetNuke.Web.Client.ClientResourceManagement;
using System;
using System.Data;
using System.Web;
using System.Web.UI;
using System.IO;
using EvriRen.Modules.LanraVexNews.Documents;
using EvriRen.Modules.LanraVexNews.CustomFields;
using System.Collections.Generic;
using EvriRen.Modules.LanraVexNews.Categories;
using DotNetNuke.Common;
using EvriRen.Modules.LanraVexNews.Common;
using DotNetNuke.Services.Search;
using EvriRen.Modules.LanraVexNews.Utilities;
using System.Linq;
#endregion

namespace EvriRen.Modules.LanraVexNews
{
    public sealed partial class NewsDataController
    {

        /// <summary>
        /// Given to every Params_GetArticles and Params_SearchArticles built here, together with
        /// the current user, and also passed straight to the NewsDataDB calls.
        /// </summary>
        PortalSettings objPortalSettings;
        UserInfo objCurrentUser;
        /// <summary>
        /// Stays null unless the portal has more than one locale and the page locale differs from
        /// the portal default, so a non-empty value means the page is showing a non-default
        /// language.
        /// </summary>
        string strLocale;
        /// <summary>
        /// Fixed in the constructor and copied unchanged into every parameter object this instance
        /// builds.
        /// </summary>
        bool DaylightSavingTime;
        int? AuthorFilter = null;

        public static void GetCategories(List<Article> articlesList)
        {
            StringHelpers.ToString(articlesList.Select(p => p.CategoryID).Distinct().ToList(), ',');
        }

        /// <summary>
        /// Returns one page of a category's articles, selected without any permission check, plus a
        /// total count for paging.
        /// </summary>
        public ArticleFilterData GetArticlesByCategoryWithoutPermissions(int PortalID, int itemsFrom, int itemsTo, int CategoryID, List<int> PortalSharingIdList)
        {
            ArticleFilterData articleFilterData = new ArticleFilterData();
            articleFilterData.articleFilterList = NewsDataDB.GetArticlesByCategoryWithoutPermissions(PortalID, itemsFrom, itemsTo, CategoryID, PortalSharingIdList);

            // The total is queried only when the page has rows; for an empty page
            // AllItemsCountForPageing keeps the value ArticleFilterData starts with, and the
            // second query is skipped.
            if (articleFilterData.articleFilterList.Count > 0)
                articleFilterData.AllItemsCountForPageing = NewsDataDB.CountAllArticlesByCategoryWithoutPermissions(PortalID, CategoryID, PortalSharingIdList);

            return articleFilterData;
        }

        #region "Constructor"

        /// <summary>
        /// Contructor
        /// </summary>
        public NewsDataController(PortalSettings _ps, UserInfo _ui, bool _DaylightSavingTime)
        {
            objPortalSettings = _ps;
            objCurrentUser = _ui;
            DaylightSavingTime = _DaylightSavingTime;

            // Counts the locales defined for the portal; with one locale strLocale is never set.
            int numberOfLanguages = new DotNetNuke.Services.Localization.LocaleController().GetLocales(objPortalSettings.PortalId).Count;

            if (numberOfLanguages > 1)
            {
                //check current locale of site
                string currentLocale = Localization.GetPageLocale(objPortalSettings).Name;
                // Example: a portal with two locales whose default is en-US, viewed on a de-DE
                // page, gets strLocale "de-DE"; the same portal viewed on an en-US page leaves it
                // null.
                if (currentLocale != objPortalSettings.DefaultLanguage)
                {
                    strLocale = currentLocale;
                }
            }


        }
        #endregion

        #region "Delete data"
        /// <summary>
        /// Takes the portal ID and both home-directory forms from the current PortalSettings and
        /// hands them to the shared private delete.
        /// </summary>
        public static void DeleteArticle(Article article, PortalSettings portalSettings)
        {
            DeleteArticle(article, portalSettings.PortalId, portalSettings.HomeDirectory, portalSettings.HomeDirectoryMapPath);

        }

        /// <summary>
        /// Same as the PortalSettings overload but reads the values from a PortalInfo, for callers
        /// that have no portal settings object.
        /// </summary>
        public static void DeleteArticle(Article article, PortalInfo portalInfo)
        {
            DeleteArticle(article, portalInfo.PortalID, portalInfo.HomeDirectory, portalInfo.HomeDirectoryMapPath);

        }

        /// <summary>
        /// Order matters: document files are located before the article row is deleted, related
        /// rows go before the article row, and folders and AMP files are removed after it. A null
        /// article or an ArticleID below 1 returns at once without touching anything.
        /// </summary>
        private static void DeleteArticle(Article article, int PortalID, string PortalHomeDirectory, string PortalHomeDirectoryMapPath)
        {
            if (article == null)
                return;

            if (article.ArticleID < 1)
                return;

            // Document files are deleted only when a web request is present, because their stored
            // paths are virtual and need Server.MapPath; without a request this step is skipped
            // and only the folder deletions below run.
            if (HttpContext.Current != null)
            {
                try
                {
                    // Fetched before NewsDataDB.DeleteArticle runs, while the document rows that
                    // hold the file paths still exist.
                    List<DocumentDeleteInfo> documentInfoList = DocumentDataDB.GetDocumentPathForDocumentDelete(article.ArticleID);
                    if (documentInfoList.Count > 0)
                    {
                        //delete documents from file system
                        foreach (DocumentDeleteInfo document in documentInfoList)
                        {
                            string docPath = HttpContext.Current.Server.MapPath(document.filePath);
                            if (File.Exists(docPath))
                            {
                                try
                                {
                                    File.Delete(docPath);
                                    // When the stored path ends with the document name, the
                                    // containing folder is derived and removed if it is now empty.
                                    if (document.filePath.EndsWith(document.documentName))
                                    {
                                        // LastIndexOf strips the final occurrence of the name, so
                                        // "folder/name.pdf" with name "name.pdf" becomes
                                        // "folder/"; the folder is deleted only when it holds no
                                        // files and no subfolders.
                                        string filepath = document.filePath.Remove(document.filePath.LastIndexOf(document.documentName));

                                        filepath = HttpContext.Current.Server.MapPath(filepath);
                                        if (System.IO.Directory.Exists(filepath))
                                        {
                                            if (System.IO.Directory.GetFiles(filepath).Length == 0 && System.IO.Directory.GetDirectories(filepath).Length == 0)
                                                System.IO.Directory.Delete(filepath);
                                        }
                                    }
                                }
                                catch
                                {


                                }

                            }
                        }
                    }
                }
                catch
                { }
            }

            // Tags and the map entry are removed by article ID before the article row itself.
            DataAccess.DeleteAllArticleTags(article.ArticleID);

            DataAccess.DeleteArticleGoogleMap(article.ArticleID);

            // Only articles flagged as events have an event row to delete.
            if (article.EventArticle)
            {
                //the deletion of Google code is not needed because the event's google map identical with the article's google map
                //but the file deletion is needed
                Events.EventsDataDB.DeleteArticleEvent(article.ArticleID);
            }

            // From here on the steps are file and count cleanup; a failure in any wrapped file
            // step below does not undo this row deletion.
            NewsDataDB.DeleteArticle(article.ArticleID);

            #region "Article files"
            try
            {
                // Without a web request the physical home path is joined directly and a trailing
                // backslash is appended; with a request the virtual path is mapped instead, and
                // both forms name the same article folder.
                if (HttpContext.Current == null)
                {
                    // Example: for article 42 this is the physical home directory plus
                    // Constants.ArticleFileDir plus "42\".
                    string articleDir = PortalHomeDirectoryMapPath + Constants.ArticleFileDir + article.ArticleID.ToString() + "\\";
                    if (System.IO.Directory.Exists(articleDir))
                    {
                        System.IO.Directory.Delete(articleDir, true);
                    }
                }
                else
                {
                    // Recursive delete removes the article folder with everything under it.
                    string articleDir = HttpContext.Current.Server.MapPath(PortalHomeDirectory + Constants.ArticleFileDir + article.ArticleID.ToString());
                    if (System.IO.Directory.Exists(articleDir))
                    {
                        System.IO.Directory.Delete(articleDir, true);
                    }

                }
            }
            catch
            { }

            #endregion

            #region "Photoimage files"
            //delete photo directory
            try
            {
                // Same two-way path choice as the article folder, applied to the photo folder
                // under Constants.PhotoDir.
                if (HttpContext.Current == null)
                {
                    string directoryPath = PortalHomeDirectoryMapPath + Constants.PhotoDir + article.ArticleID.ToString() + "\\";
                    if (System.IO.Directory.Exists(directoryPath))
                    {
                        System.IO.Directory.Delete(directoryPath, true);
                    }
                }
                else
                {
                    string directoryPath = HttpContext.Current.Server.MapPath(PortalHomeDirectory + Constants.PhotoDir + article.ArticleID.ToString());
                    if (System.IO.Directory.Exists(directoryPath))
                    {
                        System.IO.Directory.Delete(directoryPath, true);
                    }
                }
            }
            catch
            { }
            #endregion

            // Runs only when the article has an author, and only after the article row has been
            // deleted.
            if (article.UserID != null)
            {
                DataAccess.UpdateAuthorArticleCount((int)article.UserID, PortalID);
            }

            #region "AMP.js article file(s) delete"

            // check LanraVex default folder
            // search for article file(s) in subfolder language(s)
            // delete found file(s)

            try
            {
                if (HttpContext.Current != null)
                {
                    // Needs a web request to map the default AMP folder; without one, AMP files
                    // are left in place.
                    DirectoryInfo amparticles_baseDir = new DirectoryInfo(HttpContext.Current.Server.MapPath(Defaults.AMPArticles.DefaultFolder));

                    if (amparticles_baseDir.Exists)
                    {
                        DirectoryInfo[] amparticles_subDirs;

                        amparticles_subDirs = amparticles_baseDir.GetDirectories();

                        foreach (DirectoryInfo dir in amparticles_subDirs)
                        {
                            // Each language subfolder is searched for files whose name is the
                            // article ID followed by the configured ending, for example "42" plus
                            // the ending for article 42; the leading empty string makes the
                            // expression a string concatenation.
                            FileInfo[] amparticles_files = dir.GetFiles("" + article.ArticleID + Defaults.AMPArticles.DefaultFileEnding);

                            foreach (FileInfo file in amparticles_files)
                            {
                                file.Delete();
                            }
                        }
                    }
                }
            }
            catch
            { }

            #endregion

        }
        /// <summary>
        /// Deletes one occurrence of a recurring event: its document files first, then its event
        /// row. An ArticleID or RecurringID below 1 returns without doing anything.
        /// </summary>
        public static void DeleteRecurringEvent(int ArticleID, int RecurringID)
        {
            if (ArticleID < 1)
                return;

            if (RecurringID < 1)
                return;

            try
            {
                //there are no individual photo images in events
                //there are no individual google map item in events
                List<DocumentDeleteInfo> documentInfoList = DocumentDataDB.GetDocumentPathForDocumentDelete(ArticleID, RecurringID);
                // Each listed file is deleted and its folder removed when that leaves it empty,
                // using the same suffix stripping as in the article delete.
                if (documentInfoList.Count > 0)
                {
                    //delete documents from file system
                    foreach (DocumentDeleteInfo document in documentInfoList)
                    {
                        string docPath = System.Web.HttpContext.Current.Server.MapPath(document.filePath);
                        if (File.Exists(docPath))
                        {
                            try
                            {
                                File.Delete(docPath);
                                if (document.filePath.EndsWith(document.documentName))
                                {
                                    string filepath = document.filePath.Remove(document.filePath.LastIndexOf(document.documentName));
                                    filepath = HttpContext.Current.Server.MapPath(filepath);
                                    if (Directory.Exists(filepath))
                                    {
                                        if (Directory.GetFiles(filepath).Length == 0 && Directory.GetDirectories(filepath).Length == 0)
                                            Directory.Delete(filepath);
                                    }

                                }
                            }
                            catch
                            {
                            }
                        }

                    }
                }
            }
            catch
            { }
            // Runs after the file step, whose exceptions are caught and ignored, so the event row
            // is deleted even if file deletion failed.
            EvriRen.Modules.LanraVexNews.Events.EventsDataDB.DeleteArticleRecurringEvent(ArticleID, RecurringID);
        }



        public static void DeleteEvents(int days)
        {
        }

        #endregion

        #region "Child functions - ENDS"

        /// <summary>
        /// Concatenates the four system-date conditions from the filter in a fixed order: publish,
        /// expire, added, modified. Empty or null parts are skipped, and an empty string comes back
        /// when all four are empty.
        /// </summary>
        private static string GetPublishExpireChangedDateCondition(EvriRen.Modules.LanraVexNews.CustomFields.CustomFieldsFilter CFQSParameters)
        {
            string publishExpireChangedDate = string.Empty;

            // The parts are appended with no separator, so each non-empty value must already be a
            // complete fragment; for example, only a publish and a modified condition gives those
            // two strings joined end to end.
            if (!string.IsNullOrEmpty(CFQSParameters.ByNewsPublishDate))
                publishExpireChangedDate += CFQSParameters.ByNewsPublishDate;
            if (!string.IsNullOrEmpty(CFQSParameters.ByNewsExpireDate))
                publishExpireChangedDate += CFQSParameters.ByNewsExpireDate;
            if (!string.IsNullOrEmpty(CFQSParameters.ByNewsDateAdded))
                publishExpireChangedDate += CFQSParameters.ByNewsDateAdded;
            if (!string.IsNullOrEmpty(CFQSParameters.ByNewsLastModified))
                publishExpireChangedDate += CFQSParameters.ByNewsLastModified;

            return publishExpireChangedDate;
        }

        #endregion

        #region Next previous article link

        /// <summary>
        /// Chooses the previous/next lookup from the content mode and social context. Articles only
        /// (ShowArticles on, ShowOnlyEvents off) uses the article variant; events only (the
        /// reverse) uses the events variant; every other combination, including both on or both
        /// off, uses the all-content variant.
        /// </summary>
        public List<ArticleLinkData> GetPrevNextArticleLink(
            int ArticleID,
            int? QueryStringRecurringID,
            int SharingPortalID,
            SettingsController.NewsModuleSettings CombinedNewsSettings,
            PermissionsController.Permissions Permissions,
            int UserDNNID, int GroupDNNID,
            int? CategoryID)
        {
            // The recurring ID from the query string goes only to the events and all-content
            // variants; the article-only lookup does not receive it.
            if (CombinedNewsSettings.ShowArticles && !CombinedNewsSettings.ShowOnlyEvents)
            {
                if (CombinedNewsSettings.IsSocialInstance)
                {
                    // In a social instance a group ID wins over a user ID, and the other one is
                    // passed as 0, so a call with group 5 and user 9 filters by group 5 only.
                    if (GroupDNNID != 0)
                    {
                        return GetArticlesNextPrevious(ArticleID, SharingPortalID, CombinedNewsSettings, Permissions, 0, GroupDNNID, CategoryID);
                    }
                    else if (UserDNNID != 0)
                    {
                        return GetArticlesNextPrevious(ArticleID, SharingPortalID, CombinedNewsSettings, Permissions, UserDNNID, 0, CategoryID);
                    }
                }
                else
                {
                    return GetArticlesNextPrevious(ArticleID, SharingPortalID, CombinedNewsSettings, Permissions, 0, 0, CategoryID);
                }
            }
            else if (!CombinedNewsSettings.ShowArticles && CombinedNewsSettings.ShowOnlyEvents)
            {
                // Events-only mode follows the same group-before-user rule as the article branch.
                if (CombinedNewsSettings.IsSocialInstance)
                {
                    if (GroupDNNID != 0)
                    {
                        return GetOnlyEventsNextPrevious(ArticleID, QueryStringRecurringID, SharingPortalID, CombinedNewsSettings, Permissions, 0, GroupDNNID, CategoryID);
                    }
                    else if (UserDNNID != 0)
                    {
                        return GetOnlyEventsNextPrevious(ArticleID, QueryStringRecurringID, SharingPortalID, CombinedNewsSettings, Permissions, UserDNNID, 0, CategoryID);
                    }
                }
                else
                {
                    return GetOnlyEventsNextPrevious(ArticleID, QueryStringRecurringID, SharingPortalID, CombinedNewsSettings, Permissions, 0, 0, CategoryID);
                }
            }
            else
            {
                // The all-content mode follows the same group-before-user rule.
                if (CombinedNewsSettings.IsSocialInstance)
                {
                    if (GroupDNNID != 0)
                    {
                        return GetAllContentNextPrevious(ArticleID, QueryStringRecurringID, SharingPortalID, CombinedNewsSettings, Permissions, 0, GroupDNNID, CategoryID);
                    }
                    else if (UserDNNID != 0)
                    {
                        return GetAllContentNextPrevious(ArticleID, QueryStringRecurringID, SharingPortalID, CombinedNewsSettings, Permissions, UserDNNID, 0, CategoryID);
                    }
                }
                else
                {
                    return GetAllContentNextPrevious(ArticleID, QueryStringRecurringID, SharingPortalID, CombinedNewsSettings, Permissions, 0, 0, CategoryID);
                }
            }

            // Reached only in a social instance where both the group and the user ID are 0; the
            // caller then gets null rather than an empty list.
            return null;
        }
        #endregion

        #region "Get Article list"


        /// <summary>
        /// Fills a Params_GetArticles from module settings, user permissions and instance state,
        /// then returns the requested item range of the article list from NewsDataDB.
        /// </summary>
        public NewsArticles DisplayListOnlyArticles(int PortalID,
            SettingsController.NewsModuleSettings NewsSettings,
            PermissionsController.Permissions UserPermissions,
            int itemsFrom,
            int itemsTo,
            int DNNUserID,
            int DNNGroupID
            )
        {
            #region Filling struct PMs

            // The constructor receives the portal settings and user stored on this instance;
            // AdminOrSuperUser, read further down, comes from this object.
            Params_GetArticles parameters = new Params_GetArticles(objPortalSettings, objCurrentUser);

            // AutoAddChildCategories takes precedence: when it is on, ShowAllCategories is not
            // consulted.
            if (NewsSettings.AutoAddChildCategories)
            {
                parameters.CategoryFilterType = CategoryFilter.SelectedCategoryOnly;
            }
            else
            {
                if (NewsSettings.ShowAllCategories)
                {
                    parameters.CategoryFilterType = CategoryFilter.DisplayAllCategories;
                }
                else
                {
                    parameters.CategoryFilterType = CategoryFilter.ThisCategoryOnly;
                }
            }



            // With AND matching, the module's category IDs are loaded and joined with commas, so
            // categories 3, 7 and 9 become "3,7,9"; child categories are included in that load
            // when AutoAddChildCategories is on.
            if (NewsSettings.UseANDOperatorByCategory)
            {
                parameters.UseAndOperator = NewsSettings.UseANDOperatorByCategory;
                var categoryList = new CategoryController().GetCategories(PortalID, "", NewsSettings.ModuleID, NewsSettings.AutoAddChildCategories);
                parameters.NewsFilterCategories = string.Join<int>(",", categoryList.Select(p => p.CategoryID).ToArray());
            }

            parameters.EditOnlyAsOwner = NewsSettings.UserCanEditOnlyTheirArticles;
            parameters.FillterSettingsSource = NewsSettings.ArticlePMSource;
            parameters.ShowAllAuthors = NewsSettings.ShowAllAuthors;
            parameters.FilterByArticles = NewsSettings.FilterByArticleID;
            parameters.FilterByDNNGroupID = DNNGroupID;
            parameters.FilterByDNNUserID = DNNUserID;
            parameters.FilterByTags = NewsSettings.FilterByTags;
            parameters.Featured = NewsSettings.FeaturedArticles;

            // When set, Featured is sent as the first sort key, ahead of the column chosen below.
            if (NewsSettings.FeaturedOnTop)
                parameters.FirstOrderBy = "Featured";

            parameters.IsSocialInstance = NewsSettings.IsSocialInstance;
            parameters.ItemsFrom = itemsFrom;
            parameters.ItemsTo = itemsTo;
            parameters.LocaleCode = strLocale;
            parameters.ModuleID = NewsSettings.ModuleID;

            // A custom-field sort clears the column name and keeps the configured direction;
            // otherwise the column comes from OrderPosts.
            if (NewsSettings.OrderByCustomFieldID != null)
            {
                parameters.OrderByCustomFieldID = NewsSettings.OrderByCustomFieldID;
                parameters.OrderByColumnName = string.Empty;
                parameters.OrderByDirection = NewsSettings.OrderPostsType;
            }
            else
            {
                // Mapping: text containing "NewsOrder" sorts by PublishDate; text containing "AZ
                // Order" sorts by Title with an empty direction; an empty value falls back to
                // PublishDate; any other value is used directly as the column name with the
                // configured direction.
                if (NewsSettings.OrderPosts.Contains("NewsOrder"))
                {
                    parameters.OrderByColumnName = "PublishDate";
                    parameters.OrderByDirection = NewsSettings.OrderPostsType;
                }
                else if (NewsSettings.OrderPosts.Contains("AZ Order"))
                {
                    parameters.OrderByColumnName = "Title";
                    parameters.OrderByDirection = string.Empty;
                }
                else if (string.IsNullOrEmpty(NewsSettings.OrderPosts))
                {
                    parameters.OrderByColumnName = "PublishDate";
                    parameters.OrderByDirection = NewsSettings.OrderPostsType;
                }
                else
                {
                    parameters.OrderByColumnName = NewsSettings.OrderPosts;
                    parameters.OrderByDirection = NewsSettings.OrderPostsType;
                }

            }

            parameters.Perm_EditAllCategores = UserPermissions.AddArticleToAll;
            parameters.Perm_ViewAllCategores = UserPermissions.ShowAllCategories;
            parameters.PermissionSettingsSource = NewsSettings.PermissionsPMSource;
            parameters.UserCanApprove = UserPermissions.ApproveArticles;
            // True only on a non-default-language page (strLocale set) and only when the module
            // also asks to hide items without a translation.
            parameters.HideUnlocalizedItems = (!string.IsNullOrEmpty(strLocale) && NewsSettings.HideUnlocalizedItems);

            // Example: a range of 30 sets ToDate to the current UTC time and FromDate to 30 days
            // before it; when no range is set these dates are not assigned here.
            if (NewsSettings.RestrictionByDateRange != null)
            {
                parameters.EventsDateRangeType = EventsDateRangeType.FromDateTime;
                parameters.ToDate = DateTime.UtcNow;
                parameters.FromDate = parameters.ToDate.AddDays(-NewsSettings.RestrictionByDateRange.Value);
            }

            // Future posts are shown only when the setting is on and the current user is an
            // administrator or superuser.
            parameters.AdminFuturePostsVisible = (NewsSettings.AdminFuturePostsVisible && parameters.AdminOrSuperUser);
            parameters.DaylightSavingTime = DaylightSavingTime;
            parameters.FilterByCustomFields = NewsSettings.FilterByCustomFields;
            parameters.IsPortalSharing = NewsSettings.IsPortalSharing;
            parameters.QueryPermissionsPerArticles = NewsSettings.QueryPermissionsPerArticles;
            parameters.QueryModulePermissions = NewsSettings.QueryModulePermissions;

            #endregion


            // The portal settings are passed here as well as inside the parameter object.
            return NewsDataDB.GetArticlesListData(parameters, objPortalSettings);
        }

        /// <summary>
        /// Builds the same parameters as the list method, but with no item range and no AND
        /// category list, and can limit the lookup to one category; NewsDataDB returns the link
        /// data for the articles around ArticleID.
        /// </summary>
        private List<ArticleLinkData> GetArticlesNextPrevious(int ArticleID,
            int SharingPortalID,
            SettingsController.NewsModuleSettings NewsSettings,
            PermissionsController.Permissions UserPermissions,
            int DNNUserID,
            int DNNGroupID,
            int? CategoryID)
        {
            #region Filling struct PMs

            Params_GetArticles parameters = new Params_GetArticles(objPortalSettings, objCurrentUser);

            if (NewsSettings.AutoAddChildCategories)
            {
                parameters.CategoryFilterType = CategoryFilter.SelectedCategoryOnly;
            }
            else
            {
                if (NewsSettings.ShowAllCategories)
                {
                    parameters.CategoryFilterType = CategoryFilter.DisplayAllCategories;
                }
                else
                {
                    parameters.CategoryFilterType = CategoryFilter.ThisCategoryOnly;
                }
            }

            parameters.EditOnlyAsOwner = NewsSettings.UserCanEditOnlyTheirArticles;
            parameters.FillterSettingsSource = NewsSettings.ArticlePMSource;
            parameters.ShowAllAuthors = NewsSettings.ShowAllAuthors;
            parameters.FilterByArticles = NewsSettings.FilterByArticleID;
            parameters.FilterByDNNGroupID = DNNGroupID;
            parameters.FilterByDNNUserID = DNNUserID;
            parameters.FilterByTags = NewsSettings.FilterByTags;
            parameters.Featured = NewsSettings.FeaturedArticles;

            if (NewsSettings.FeaturedOnTop)
                parameters.FirstOrderBy = "Featured";

            parameters.IsSocialInstance = NewsSettings.IsSocialInstance;
            parameters.LocaleCode = strLocale;
            parameters.ModuleID = NewsSettings.ModuleID;

            if (NewsSettings.OrderByCustomFieldID != null)
            {
                parameters.OrderByCustomFieldID = NewsSettings.OrderByCustomFieldID;
                parameters.OrderByColumnName = string.Empty;
                parameters.OrderByDirection = NewsSettings.OrderPostsType;
            }
            else
            {
                if (NewsSettings.OrderPosts.Contains("NewsOrder"))
                {
                    parameters.OrderByColumnName = "PublishDate";
                    parameters.OrderByDirection = NewsSettings.OrderPostsType;
                }
                else if (NewsSettings.OrderPosts.Contains("AZ Order"))
                {
                    parameters.OrderByColumnName = "Title";
                    parameters.OrderByDirection = string.Empty;
                }
                else if (string.IsNullOrEmpty(NewsSettings.OrderPosts))
                {
                    parameters.OrderByColumnName = "PublishDate";
                    parameters.OrderByDirection = NewsSettings.OrderPostsType;
                }
                else
                {
                    parameters.OrderByColumnName = NewsSettings.OrderPosts;
                    parameters.OrderByDirection = NewsSettings.OrderPostsType;
                }

            }

            parameters.Perm_EditAllCategores = UserPermissions.AddArticleToAll;
            parameters.Perm_ViewAllCategores = UserPermissions.ShowAllCategories;
            parameters.PermissionSettingsSource = NewsSettings.PermissionsPMSource;
            parameters.UserCanApprove = UserPermissions.ApproveArticles;
            parameters.HideUnlocalizedItems = (!string.IsNullOrEmpty(strLocale) && NewsSettings.HideUnlocalizedItems);

            if (NewsSettings.RestrictionByDateRange != null)
            {
                parameters.EventsDateRangeType = EventsDateRangeType.FromDateTime;
                parameters.ToDate = DateTime.UtcNow;
                parameters.FromDate = parameters.ToDate.AddDays(-NewsSettings.RestrictionByDateRange.Value);
            }

            parameters.AdminFuturePostsVisible = (NewsSettings.AdminFuturePostsVisible && parameters.AdminOrSuperUser);
            parameters.DaylightSavingTime = DaylightSavingTime;
            parameters.FilterByCustomFields = NewsSettings.FilterByCustomFields;
            // A null CategoryID leaves OnlyOneCategory unset, so neighbours are taken across every
            // category the other filters allow.
            if (CategoryID != null)
            {
                //Get in same category
                parameters.OnlyOneCategory = CategoryID;
            }
            parameters.IsPortalSharing = NewsSettings.IsPortalSharing;
            parameters.QueryPermissionsPerArticles = NewsSettings.QueryPermissionsPerArticles;
            parameters.QueryModulePermissions = NewsSettings.QueryModulePermissions;

            #endregion


            // SharingPortalID is accepted by this method but not placed in the parameters.
            return NewsDataDB.GetArticleNextPrevious(ArticleID, parameters, objPortalSettings);

        }

        #endregion


        #region Article Search

        /// <summary>
        /// Builds a Params_SearchArticles for advanced or simple search and returns the matching
        /// page from NewsDataDB. In a social instance with neither a group nor a user ID it returns
        /// an empty NewsArticles without querying.
        /// </summary>
        private NewsArticles SearchArticles(int PortalID, SettingsController.NewsModuleSettings NewsSettings,
            PermissionsController.Permissions UserPermissions,
            SearchController.SearchSettings SearchSettings,
            EvriRen.Modules.LanraVexNews.CustomFields.CustomFieldsFilter CustomFields,
            EvriRen.Modules.LanraVexNews.CustomFields.CustomFieldsDB.CustomFieldsSearchOptions cf_SearchOptions
            )
        {
            #region Filling struct PMs

            // The category filter type below follows the search module's own settings, not the
            // news module's.
            Params_SearchArticles parameters = new Params_SearchArticles(objPortalSettings, objCurrentUser);

            if (SearchSettings.AutoAddChildCategories)
            {
                parameters.CategoryFilterType = CategoryFilter.SelectedCategoryOnly;
            }
            else
            {
                if (SearchSettings.ShowAllCategories)
                {
                    parameters.CategoryFilterType = CategoryFilter.DisplayAllCategories;
                }
                else
                {
                    parameters.CategoryFilterType = CategoryFilter.ThisCategoryOnly;
                }
            }

            parameters.OuterModuleID = SearchSettings.ModuleID;
            parameters.ShowAllAuthors = SearchSettings.DisplayAllAuthors;

            // Advanced search takes category, author and group lists, map filter, field template,
            // custom-field SQL and date conditions from the filter objects; simple search only
            // chooses which article fields to match.
            if (SearchSettings.SearchType == SearchType.Advanced)
            {
                // By category
                if (!string.IsNullOrEmpty(CustomFields.ByCategoryIDList))
                {
                    parameters.NewsFilterCategories = CustomFields.ByCategoryIDList;
                    // A category list from the filter is always matched with AND.
                    parameters.UseAndOperator = true;
                }

                if (!string.IsNullOrEmpty(CustomFields.ByAuthorIDList))
                    parameters.NewsFilterAuthors = CustomFields.ByAuthorIDList;
                if (!string.IsNullOrEmpty(CustomFields.ByAuthorGroupIDList))
                {
                    parameters.NewsFilterGroups = CustomFields.ByAuthorGroupIDList;
                }
                parameters.GoogleMapsFilter = cf_SearchOptions.GoogleMapsFilter;
                parameters.FieldsTemplateID = cf_SearchOptions.QueryStringLoadFieldsTemplateID;
                parameters.SearchOnlySelectedCFGroup = SearchSettings.SearchOnlySelectedCFGroup;
                parameters.CFGeneratedSQL = cf_SearchOptions.ArticlesQuery;
                // Combines whichever publish, expire, added and modified conditions the filter
                // supplied, or an empty string when none.
                parameters.SysDatesWhereCondition = GetPublishExpireChangedDateCondition(CustomFields);

                //order posts
                if (CustomFields.OrderByID != null)
                {
                    // The nullable filter value is copied only when present; otherwise OrderByID
                    // keeps its initial value.
                    parameters.OrderByID = (int)CustomFields.OrderByID;
                }

                if (NewsSettings.OrderByCustomFieldID != null)
                {
                    parameters.OrderByCustomFieldID = NewsSettings.OrderByCustomFieldID;
                    parameters.OrderByColumnName = string.Empty;
                    parameters.OrderByDirection = NewsSettings.OrderPostsType;
                }
                else
                {
                    if (NewsSettings.OrderPosts.Contains("AZ Order"))
                    {
                        parameters.OrderByColumnName = "Title";
                        parameters.OrderByDirection = string.Empty;
                    }
                    else if (string.IsNullOrEmpty(NewsSettings.OrderPosts))
                    {
                        parameters.OrderByColumnName = "PublishDate";
                        parameters.OrderByDirection = NewsSettings.OrderPostsType;
                    }
                    else
                    {
                        parameters.OrderByColumnName = NewsSettings.OrderPosts;
                        parameters.OrderByDirection = NewsSettings.OrderPostsType;
                    }
                }
            }
            else
            {
                //simple search
                switch (SearchSettings.SearchWay)
                {
                    // The search way is matched as an exact string, so different spacing or order
                    // falls through to the default.
                    case "Headline,Subtitle":
                        parameters.SearchNewsFields = SearchNewsFields.TitleSubtitle;
                        break;
                    case "Text":
                        parameters.SearchNewsFields = SearchNewsFields.Article;
                        break;
                    case "Headline,Subtitle,Text,Documents captions, links":
                        parameters.SearchNewsFields = SearchNewsFields.TitleSubtitleArticleDocumentsLinks;
                        break;
                    // Any unrecognised or missing value searches headline, subtitle and text.
                    default: //"Headline,Subtitle,Text"
                        parameters.SearchNewsFields = SearchNewsFields.TitleSubtitleArticle;
                        break;
                }
            }
            // The find text is set in both search modes.
            parameters.SimpleSearchFindCondition = CustomFields.SearchFieldValue;
            parameters.EditOnlyAsOwner = NewsSettings.UserCanEditOnlyTheirArticles;
            // Unlike the list methods, search always passes false here rather than the module's
            // ArticlePMSource.
            parameters.FillterSettingsSource = false;
            parameters.LocaleCode = strLocale;
            parameters.ModuleID = NewsSettings.ModuleID;

            // Sets the ordering for both search modes using the same mapping as the list method;
            // values set here replace any ordering assigned in the advanced branch.
            if (NewsSettings.OrderByCustomFieldID != null)
            {
                parameters.OrderByCustomFieldID = NewsSettings.OrderByCustomFieldID;
                parameters.OrderByColumnName = string.Empty;
                parameters.OrderByDirection = NewsSettings.OrderPostsType;
            }
            else
            {

                if (NewsSettings.OrderPosts.Contains("NewsOrder"))
                {
                    parameters.OrderByColumnName = "PublishDate";
                    parameters.OrderByDirection = NewsSettings.OrderPostsType;
                }
                else if (NewsSettings.OrderPosts.Contains("AZ Order"))
                {
                    parameters.OrderByColumnName = "Title";
                    parameters.OrderByDirection = string.Empty;
                }
                else if (string.IsNullOrEmpty(NewsSettings.OrderPosts))
                {
                    parameters.OrderByColumnName = "PublishDate";
                    parameters.OrderByDirection = NewsSettings.OrderPostsType;
                }
                else
                {
                    parameters.OrderByColumnName = NewsSettings.OrderPosts;
                    parameters.OrderByDirection = NewsSettings.OrderPostsType;
                }

            }

            parameters.Perm_EditAllCategores = UserPermissions.AddArticleToAll;
            parameters.Perm_ViewAllCategores = UserPermissions.ShowAllCategories;
            parameters.PermissionSettingsSource = NewsSettings.PermissionsPMSource;
            parameters.UserCanApprove = UserPermissions.ApproveArticles;
            parameters.HideUnlocalizedItems = (!string.IsNullOrEmpty(strLocale) && NewsSettings.HideUnlocalizedItems);

            parameters.DaylightSavingTime = DaylightSavingTime;

            // Paging comes from the search options, not from method arguments.
            parameters.ItemsFrom = cf_SearchOptions.ItemsFrom;
            parameters.ItemsTo = cf_SearchOptions.ItemsTo;

            // A social instance requires a group or user context; group wins over user as in the
            // previous/next lookup.
            if (NewsSettings.IsSocialInstance)
            {
                if (cf_SearchOptions.DNNGroupID != 0)
                {
                    parameters.FilterByDNNGroupID = cf_SearchOptions.DNNGroupID;
                }
                else if (cf_SearchOptions.DNNUserID != 0)
                {
                    parameters.FilterByDNNUserID = cf_SearchOptions.DNNUserID;
                }
                else
                {
                    // Neither ID is set, so an empty result is returned and no query runs.
                    return new NewsArticles();
                }
                // Always true at this point, since one of the two IDs was just set to a non-zero
                // value.
                parameters.IsSocialInstance = (parameters.FilterByDNNGroupID != 0 ||
                    parameters.FilterByDNNUserID != 0);
            }

            parameters.IsPortalSharing = NewsSettings.IsPortalSharing;
            parameters.QueryPermissionsPerArticles = NewsSettings.QueryPermissionsPerArticles;
            parameters.QueryModulePermissions = NewsSettings.QueryModulePermissions;
            // Letter and alphabet filters are passed through in both search modes.
            parameters.ByLetter = CustomFields.ByLetter;
            parameters.Alphabet = CustomFields.Alphabet;

            #endregion


            // The portal settings are passed here as well as inside the parameter object.
            return NewsDataDB.SearchArticlesListData(parameters, objPortalSettings);
        }
        #endregion
    }
}
