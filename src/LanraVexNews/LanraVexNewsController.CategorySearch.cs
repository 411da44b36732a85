/*
 * Builds search-index entries for one news module's categories and articles. The constructor runs
 * two SQL reads, one for categories and one for articles, and fills the Categories and Articles
 * lists. The query text is chosen by the ShowAllCategories, AutoAddChildCategories,
 * ArticlePMSource and FilterByCategories settings. Each read has its own try, so a failed category
 * read still lets the article read run. The Get methods later turn those lists into older
 * SearchItemInfo entries or SearchDocument objects, using the source module and portal ids when
 * UseSourceModule is set.
 */
using DotNetNuke.Entities.Modules;
using System.Collections.Generic;
using System.Data;
using DotNetNuke.Services.FileSystem;
using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;
using System;
using System.Data.SqlClient;
using System.Web;
using DotNetNuke.Services.Search;
using DotNetNuke.Services.Tokens;
using DotNetNuke.Entities.Users;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Services.Search.Entities;
using DotNetNuke.Services.Localization;

namespace EvriRen.Modules.LanraVexNews
{
    public partial class LanraVexNewsController :  ModuleSearchBase, IUpgradeable, IPortable
    {
        private sealed partial class CategorySearchContext
        {
            /// <summary>
            /// Does all database work up front, so the Get methods only read the lists and settings
            /// kept here and issue no queries of their own.
            /// </summary>
            public CategorySearchContext(ModuleSearchEntityInfo settings)
            {
                // Both lists are created before the searchable check. They are never null, so a
                // module that is not searchable or a failed query yields empty results rather than
                // a null list.
                Categories = new List<ModuleSearchContentInfo>();
                Articles = new List<ModuleSearchInfo>();
                // Kept for the Get methods, which read the module, portal and source ids from it.
                _settings = settings;

                // This prefix is put before every table name and also before AllCatsOptionValue
                // and DefaultAPMCategory. Those names therefore resolve under the same owner and
                // qualifier as the tables.
                string user = QuasaRiaConnectionManager.GetOwnerAndQualifier();
                // When the module is not searchable both lists stay empty, so every Get method
                // returns an empty collection.
                if(settings.IsModuleSearchable)
                {

                    // One command string is reused. The article region overwrites it, or appends
                    // to it in the child-category branch, before its own run.
                    string spCommand = string.Empty;

                    #region Categories
                    try
                    {
                        if (settings.ShowAllCategories)
                        {
                            // The IN list is joined straight into the SQL text, so only the
                            // PortalID and ModuleID values travel as parameters. The list must not
                            // be empty when FilterByCategories is true, or "IN ()" is a syntax error
                            // that the catch below logs.
                            spCommand = string.Format("SELECT CategoryID, CategoryName, CategoryDescription, '' AS CategoryLocaleCode FROM {0}LanraVexnews_cat AS EDNC WHERE EDNC.PortalID = @PortalID AND EDNC.ModuleID = @ModuleID {1}", user,
                                settings.FilterByCategories ? (" AND CategoryID IN (" + StringHelpers.ToString(settings.CategoryIds, ',') + ")") : string.Empty);
                        }
                        else
                        {
                            // Expands to child categories. A temp table is seeded with the
                            // categories whose parent is AllCatsOptionValue, and a recursive CTE
                            // then walks down ParentCategoryID. OrderID adds up CategoryOrderKey
                            // along the path.
                            if (settings.AutoAddChildCategories)
                            {
                                // In this branch the seed takes every top-level category of the
                                // module. Only the final select at 62 applies the category filter,
                                // so the whole tree is walked first.
                                if (settings.ArticlePMSource)
                                {
                                    spCommand = string.Format("CREATE TABLE #CatTemp (CatID int, OrderID float); INSERT INTO #CatTemp (CatID, OrderID) SELECT EDNC.CategoryID AS CatID, EDNC.CategoryOrderKey AS OrderID FROM {0}LanraVexnews_cat AS EDNC WHERE EDNC.ParentCategoryID = {1}AllCatsOptionValue AND EDNC.ModuleID = @ModuleID ", user, user);
                                }
                                else
                                {
                                    // Here the filter applies to both the seed and the final
                                    // select. For example, with CategoryIds = 3 and category 7 a
                                    // child of 3, the seed is {3} and the CTE gives {3, 7}. The
                                    // final IN (3) then drops 7 unless 7 is also listed.
                                    spCommand = string.Format("CREATE TABLE #CatTemp (CatID int, OrderID float); INSERT INTO #CatTemp (CatID, OrderID) SELECT EDNC.CategoryID AS CatID, EDNC.CategoryOrderKey AS OrderID FROM {0}LanraVexnews_cat AS EDNC WHERE EDNC.ParentCategoryID = {1}AllCatsOptionValue AND EDNC.ModuleID = @ModuleID {2}", user, user,
                                        settings.FilterByCategories ? (" AND EDNC.CategoryID IN(" + StringHelpers.ToString(settings.CategoryIds, ',') + ")") : string.Empty);
                                }

                                // The leading semicolon ends the INSERT, since a WITH clause must
                                // follow a terminated statement. The seed does not check PortalID,
                                // but the final select does, so categories from other portals drop
                                // out at the end.
                                spCommand += string.Format("; WITH TempTbl(CatID, OrderID) AS (SELECT CatID, OrderID FROM #CatTemp UNION ALL SELECT E.CategoryID AS CatID, TempTbl.OrderID + E.CategoryOrderKey AS OrderID FROM {0}LanraVexNews_Cat as E INNER JOIN TempTbl ON E.ParentCategoryID = TempTbl.CatID) SELECT EDNC.CategoryID, EDNC.CategoryName, EDNC.CategoryDescription, '' AS CategoryLocaleCode FROM TempTbl AS FIT INNER JOIN {0}LanraVexnews_cat AS EDNC ON EDNC.CategoryID = FIT.CatID WHERE EDNC.PortalID = @PortalID AND EDNC.ModuleID = @ModuleID {1} DROP TABLE #CatTemp", user,
                                    settings.FilterByCategories ? (" AND EDNC.CategoryID IN(" + StringHelpers.ToString(settings.CategoryIds, ',') + ")") : string.Empty);
                            }
                            else
                            {
                                // No child expansion here. The query returns the module's
                                // categories in CategoryOrderKey order. With ArticlePMSource it
                                // narrows to the single DefaultAPMCategory, and the IN filter can
                                // narrow that further.
                                spCommand = string.Format("SELECT EDNC.CategoryID, EDNC.CategoryName, EDNC.CategoryDescription, '' AS CategoryLocaleCode FROM {0}LanraVexnews_cat AS EDNC WHERE EDNC.PortalID = @PortalID AND EDNC.ModuleID = @ModuleID {1} {2} ORDER BY EDNC.CategoryOrderKey",
                                    user, settings.ArticlePMSource ? ("AND EDNC.CategoryID = " + user + "DefaultAPMCategory") : string.Empty,
                                    settings.FilterByCategories ? (" AND EDNC.CategoryID IN(" + StringHelpers.ToString(settings.CategoryIds, ',') + ")") : string.Empty);
                            }
                        }

                        using (SqlConnection objConnection = QuasaRiaConnectionManager.GetDBConnection())
                        {
                            using (SqlCommand objCommand = new SqlCommand(spCommand, objConnection))
                            {

                                // Every query text above refers to @ModuleID, and each final
                                // select refers to @PortalID. Both are added every time, whichever
                                // branch built the text.
                                objCommand.Parameters.Add("@PortalID", SqlDbType.Int).Value = settings.PortalId;
                                objCommand.Parameters.Add("@ModuleID", SqlDbType.Int).Value = settings.ModuleId;

                                using (SqlDataReader objDataReader = objCommand.ExecuteReader())
                                {
                                    if (objDataReader.HasRows)
                                    {
                                        while (objDataReader.Read())
                                        {
                                            // Columns are read by position: 0 id, 1 name, 2
                                            // description, 3 the empty literal. SearchableText is
                                            // therefore always an empty string for categories. A
                                            // non-int id throws, and the catch at 104 keeps the
                                            // rows read so far.
                                            Categories.Add(new ModuleSearchContentInfo()
                                            {
                                                Id = (int)objDataReader[0],
                                                Name = Convert.ToString(objDataReader[1]),
                                                Description = Convert.ToString(objDataReader[2]),
                                                SearchableText = Convert.ToString(objDataReader[3])
                                            });
                                        }
                                    }
                                }
                            }
                        }


                    }
                    catch (Exception ex)
                    {
                        // Logs the error and goes on. Categories keeps any rows added before the
                        // failure, and the article read below still runs.
                        DataAccess.LogException(ex, "LanraVexNews-179 categories " + settings.ModuleId, 1, new PortalSettings());
                    }

                    #endregion

                    #region Articles

                    try
                    {
                        if (settings.ShowAllCategories)
                        {
                            // Only approved articles are taken, and only while publish time <= now
                            // (UTC) < expire time. The DesktopModules join has no condition
                            // linking it to the article rows. An article therefore comes back once
                            // for each DesktopModules row with that id, and not at all if there is
                            // none.
                            spCommand = string.Format("SELECT NewsArticleID, NewsArticleTitle, '' AS LocaleCode, NewsArticleContent FROM {0}LanraVexnews_main AS ENM INNER JOIN DesktopModules AS DM ON DM.DesktopModuleID=154 WHERE ENM.PortalID = @PortalID AND ENM.ModuleID = @ModuleID AND ENM.ArticleApproved = 1 AND ENM.ArticlePublishDateTime <= GetUTCDate() AND ENM.ArticleExpireDateTime > GetUTCDate() {1}", user,
                                settings.FilterByCategories ? (" AND NewsCategoryID IN (" + StringHelpers.ToString(settings.CategoryIds, ',') + ")") : string.Empty);
                        }
                        else
                        {
                            // This mirrors the category expansion at 50. Here the walked category
                            // ids are joined to articles through NewsCategoryID, so articles in
                            // child categories are included.
                            if (settings.AutoAddChildCategories)
                            {
                                if (settings.ArticlePMSource)
                                {
                                    spCommand = string.Format("CREATE TABLE #CatTemp (CatID int, OrderID float); INSERT INTO #CatTemp (CatID, OrderID) SELECT EDNC.CategoryID AS CatID, EDNC.CategoryOrderKey AS OrderID FROM {0}LanraVexnews_cat AS EDNC WHERE EDNC.ParentCategoryID = {1}AllCatsOptionValue AND EDNC.ModuleID = @ModuleID ", user, user);
                                }
                                else
                                {
                                    spCommand = string.Format("CREATE TABLE #CatTemp (CatID int, OrderID float); INSERT INTO #CatTemp (CatID, OrderID) SELECT EDNC.CategoryID AS CatID, EDNC.CategoryOrderKey AS OrderID FROM {0}LanraVexnews_cat AS EDNC WHERE EDNC.ParentCategoryID = {1}AllCatsOptionValue AND EDNC.ModuleID = @ModuleID {2}", user, user,
                                        settings.FilterByCategories ? (" AND EDNC.CategoryID IN(" + StringHelpers.ToString(settings.CategoryIds, ',') + ")") : string.Empty);
                                }

                                // The final WHERE repeats the article filters from 115 and applies
                                // the IN list to NewsCategoryID. The temp table is dropped at the
                                // end of the same batch that created it.
                                spCommand += string.Format("; WITH TempTbl(CatID, OrderID) AS (SELECT CatID, OrderID FROM #CatTemp UNION ALL SELECT E.CategoryID AS CatID, TempTbl.OrderID + E.CategoryOrderKey AS OrderID FROM {0}LanraVexNews_Cat as E INNER JOIN TempTbl ON E.ParentCategoryID = TempTbl.CatID) SELECT ENM.NewsArticleID, ENM.NewsArticleTitle, '' AS LocaleCode, ENM.NewsArticleContent FROM TempTbl AS FIT INNER JOIN {0}LanraVexnews_main AS ENM ON ENM.NewsCategoryID = FIT.CatID INNER JOIN DesktopModules AS DM ON DM.DesktopModuleID=154 WHERE ENM.PortalID=@PortalID AND ENM.ModuleID=@ModuleID AND ENM.ArticleApproved = 1 AND ENM.ArticlePublishDateTime <= GetUTCDate() AND ENM.ArticleExpireDateTime > GetUTCDate() {1} DROP TABLE #CatTemp", user,
                                    settings.FilterByCategories ? (" AND NewsCategoryID IN (" + StringHelpers.ToString(settings.CategoryIds, ',') + ")") : string.Empty);
                            }
                            else
                            {
                                // Without child expansion, articles are matched on their own
                                // category only. ArticlePMSource limits them to
                                // DefaultAPMCategory. No ORDER BY is applied, so row order is left
                                // to the server.
                                spCommand = string.Format("SELECT ENM.NewsArticleID, ENM.NewsArticleTitle, '' AS LocaleCode, ENM.NewsArticleContent FROM {0}LanraVexnews_main AS ENM INNER JOIN DesktopModules AS DM ON DM.DesktopModuleID=154  WHERE ENM.PortalID = @PortalID AND ENM.ModuleID = @ModuleID AND ENM.ArticleApproved = 1 AND ENM.ArticlePublishDateTime <= GetUTCDate() AND ENM.ArticleExpireDateTime > GetUTCDate() {1} {2}",
                                    user, settings.ArticlePMSource ? ("AND NewsCategoryID = " + user + "DefaultAPMCategory") : string.Empty,
                                    settings.FilterByCategories ? (" AND NewsCategoryID IN (" + StringHelpers.ToString(settings.CategoryIds, ',') + ")") : string.Empty);
                            }
                        }

                        using (SqlConnection objConnection = QuasaRiaConnectionManager.GetDBConnection())
                        {
                            using (SqlCommand objCommand = new SqlCommand(spCommand, objConnection))
                            {

                                objCommand.Parameters.Add("@PortalID", SqlDbType.Int).Value = settings.PortalId;
                                objCommand.Parameters.Add("@ModuleID", SqlDbType.Int).Value = settings.ModuleId;

                                using (SqlDataReader objDataReader = objCommand.ExecuteReader())
                                {
                                    if (objDataReader.HasRows)
                                    {

                                        while (objDataReader.Read())
                                        {
                                            // Column 2 is the empty LocaleCode literal, so
                                            // LocaleCode is always "". Column 3, the article
                                            // content, fills both Description and SearchableText.
                                            Articles.Add(new ModuleSearchInfo()
                                            {
                                                Id = (int)objDataReader[0],
                                                LocaleCode = Convert.ToString(objDataReader[2]),
                                                Name = Convert.ToString(objDataReader[1]),
                                                Description = Convert.ToString(objDataReader[3]),
                                                SearchableText = Convert.ToString(objDataReader[3])
                                            });
                                        }
                                    }
                                }
                            }
                        }


                    }
                    catch (Exception ex)
                    {
                        // As at 104, the error is logged and not rethrown. Articles keeps the rows
                        // read before the failure.
                        DataAccess.LogException(ex, "LanraVexNews-181 news articles " + settings.ModuleId, 1, new PortalSettings());
                    }

                    #endregion
                }
            }

            /// <summary>
            /// Builds entries for the older search API. The UseSourceModule branch adds a locale and a
            /// fixed portalid=0 to the key and uses SourceModuleId as the module id in place of
            /// ModuleId.
            /// </summary>
            public SearchItemInfoCollection GetCategorySearchItems()
            {
                // Built before the try, so an exception inside the loop returns the entries added
                // up to that point rather than null.
                SearchItemInfoCollection searchItems = new SearchItemInfoCollection();
                try
                {
                    if (_settings.UseSourceModule)
                    {
                        foreach (ModuleSearchContentInfo category in Categories)
                        {
                            // With Id 12, SourcePortalId 3 and SourceModuleId 40, the key is
                            // "catid=12&locale=3&portalid=0&tmid=40&page=br". Note that the locale
                            // slot carries SourcePortalId. The description is HTML-decoded only
                            // when it is not empty.
                            SearchItemInfo searchItem = new SearchItemInfo(category.Name, string.IsNullOrEmpty(category.Description) ? string.Empty : HttpUtility.HtmlDecode(category.Description), -1, DateTime.UtcNow, _settings.SourceModuleId, "catid=" + category.Id + "&locale=" + _settings.SourcePortalId + "&portalid=0&tmid=" + _settings.SourceModuleId + "&page=br", category.SearchableText, "articlecat/" + _settings.SourceModuleId + "/n?catid=" + category.Id + "&parentcatname=" + StringHelpers.CleanNameForURLQuery(category.Name), Null.NullInteger, _settings.SourcePortalId);
                            searchItems.Add(searchItem);
                        }
                    }
                    else
                    {
                        foreach (ModuleSearchContentInfo category in Categories)
                        {
                            // With Id 12 and ModuleId 40, the key is "catid=12&tmid=40&page=br".
                            // It has no locale or portalid parts, so it differs from the key
                            // GetCategorySearchDocuments builds for the same category.
                            SearchItemInfo searchItem = new SearchItemInfo(category.Name, string.IsNullOrEmpty(category.Description) ? string.Empty : HttpUtility.HtmlDecode(category.Description), -1, DateTime.UtcNow, _settings.ModuleId, "catid=" + category.Id + "&tmid=" + _settings.ModuleId + "&page=br", category.SearchableText, "articlecat/" + _settings.ModuleId + "/n?catid=" + category.Id + "&parentcatname=" + StringHelpers.CleanNameForURLQuery(category.Name), Null.NullInteger);
                            searchItems.Add(searchItem);
                        }
                    }
                }
                catch (Exception ex)
                {
                    DataAccess.LogException(ex, "LanraVexNews-59", 1, new PortalSettings());
                }

                return searchItems;
            }


            /// <summary>
            /// Article keys and links take the entry form that BuildSearchDocuments gives the same
            /// articles, so they stay apart from the category keys and link to the article.
            /// </summary>
            public SearchItemInfoCollection GetArticleSearchItems()
            {
                // As at 190, a failure part way through returns the partial collection.
                SearchItemInfoCollection searchItems = new SearchItemInfoCollection();
                try
                {
                    if (_settings.UseSourceModule)
                    {
                        foreach (ModuleSearchInfo article in Articles)
                        {
                            // With article Id 5, SourcePortalId 3 and SourceModuleId 40, the key
                            // is "entry_5_portal_3_module_40_loc_". It ends at "_loc_" because
                            // LocaleCode is always empty. The link is "mid=40&EntryId=5&ptitle="
                            // followed by the cleaned title.
                            SearchItemInfo searchItem = new SearchItemInfo(article.Name, (string.IsNullOrEmpty(article.Description)) ? string.Empty : HttpUtility.HtmlDecode(article.Description), -1, DateTime.UtcNow, _settings.SourceModuleId, string.Concat("entry_", article.Id, "_portal_", _settings.SourcePortalId, "_module_", _settings.SourceModuleId, "_loc_", article.LocaleCode), article.SearchableText, string.Concat("mid=", _settings.SourceModuleId, "&EntryId=", article.Id, "&ptitle=", StringHelpers.CleanNameForURLQuery(article.Name)), Null.NullInteger, _settings.SourcePortalId);
                            searchItems.Add(searchItem);
                        }
                    }
                    else
                    {
                        foreach (ModuleSearchInfo article in Articles)
                        {
                            // The portal part of the key is fixed at 0 here. Id 5 with ModuleId 40
                            // gives "entry_5_portal_0_module_40_loc_".
                            SearchItemInfo searchItem = new SearchItemInfo(article.Name, (string.IsNullOrEmpty(article.Description)) ? string.Empty : HttpUtility.HtmlDecode(article.Description), -1, DateTime.UtcNow, _settings.ModuleId, string.Concat("entry_", article.Id, "_portal_", 0, "_module_", _settings.ModuleId, "_loc_", article.LocaleCode), article.SearchableText, string.Concat("mid=", _settings.ModuleId, "&EntryId=", article.Id, "&ptitle=", StringHelpers.CleanNameForURLQuery(article.Name)), Null.NullInteger);
                            searchItems.Add(searchItem);
                        }
                    }
                }
                catch (Exception ex)
                {
                    DataAccess.LogException(ex, "LanraVexNews-59", 1, new PortalSettings());
                }

                return searchItems;
            }


            /// <summary>
            /// Makes the newer SearchDocument form of the category entries. Each document takes its
            /// title, decoded description, empty body and link from one Categories item, stamped
            /// with the current UTC time.
            /// </summary>
            public List<SearchDocument> GetCategorySearchDocuments()
            {
                List<SearchDocument> searchDocuments = new List<SearchDocument>();
                try
                {
                    // Both branches set PortalId from _settings.PortalId. The SourcePortalId used
                    // for the older entries appears only inside the key here.
                    if(_settings.UseSourceModule)
                    {
                        foreach (ModuleSearchContentInfo category in Categories)
                        {

                            SearchDocument searchDocument = new SearchDocument()
                            {
                                UniqueKey = "catid=" + category.Id + "&locale=" + _settings.SourcePortalId + "&portalid=0&tmid=" + _settings.SourceModuleId + "&page=br",
                                PortalId = _settings.PortalId,
                                Title = category.Name,
                                Description = string.IsNullOrEmpty(category.Description) ? string.Empty : HttpUtility.HtmlDecode(category.Description),
                                Body = category.SearchableText,
                                QueryString = "articlecat/" + _settings.SourceModuleId + "/n?catid=" + category.Id + "&parentcatname=" + StringHelpers.CleanNameForURLQuery(category.Name),
                                ModifiedTimeUtc = DateTime.UtcNow
                            };

                            searchDocuments.Add(searchDocument);
                        }

                    }
                    else
                    {
                        foreach (ModuleSearchContentInfo category in Categories)
                        {

                            SearchDocument searchDocument = new SearchDocument()
                            {
                                UniqueKey = "catid=" + category.Id + "&locale=" + 0 + "&portalid=0&tmid=" + _settings.ModuleId + "&page=br",
                                PortalId = _settings.PortalId,
                                Title = category.Name,
                                Description = string.IsNullOrEmpty(category.Description) ? string.Empty : HttpUtility.HtmlDecode(category.Description),
                                Body = category.SearchableText,
                                QueryString = "articlecat/" + _settings.ModuleId + "/n?catid=" + category.Id + "&parentcatname=" + StringHelpers.CleanNameForURLQuery(category.Name),
                                ModifiedTimeUtc = DateTime.UtcNow
                            };

                            searchDocuments.Add(searchDocument);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Logs the error with the same tag as the other Get methods and returns the
                    // documents built before the failure.
                    DataAccess.LogException(ex, "LanraVexNews-59", 1, new PortalSettings());
                }

                return searchDocuments;
            }
        }
    }
}
