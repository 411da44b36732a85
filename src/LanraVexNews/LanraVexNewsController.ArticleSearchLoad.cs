/*
 * Loads the rows that a module's search indexing works from. The constructor turns the module's
 * search settings into two SQL batches and runs them one after the other, each with its own
 * connection and command. The first fills a list of general article rows and the second fills a
 * list of event rows with locale codes. Both batches share one category prelude and one category
 * filter, so a change to either affects both lists. Each list is cut to the configured post count
 * after its query returns, and depending on the settings each batch may end with UPDATE statements
 * that change indexing flags. Nothing is loaded when the module is not searchable, and a failure
 * is logged instead of thrown.
 */
namespace EvriRen.Modules.LanraVexNews
{
    using DotNetNuke.Entities.Modules;
    using System;
    using System.Data;
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using System.Linq;

    public partial class LanraVexNewsController : ModuleSearchBase, IUpgradeable, IPortable
    {
        private sealed partial class SearchIndexContext
        {

            /// <summary>
            /// Both lists are created before the searchability check, so they are empty but never
            /// null when the module is not searchable or a query fails. _settings is stored in
            /// every case.
            /// </summary>
            public SearchIndexContext(ModuleSearchEntityInfo objSetting)
            {
                Articles = new List<ArticleIndexInfo>();
                LocalizedArticles = new List<ArticleSearchInfo>();

                _settings = objSetting;

                // The owner-and-qualifier prefix is joined straight onto every table name in both
                // batches, with nothing between them.
                string QryAlias = QuasaRiaConnectionManager.GetOwnerAndQualifier();

                if (objSetting.IsModuleSearchable)
                {
                    try
                    {
                        // Despite its name, this flag records whether the batch declares the
                        // @Categories table variable. categoryJoin reads that table, so the flag
                        // must be false exactly when no prelude below declares it.
                        bool IncludeChildCategories = true;
                        string QueryString = "";
                        string QryString2 = string.Empty;

                        // The filter uses the alias ac, so it can only be appended where ac is in
                        // scope. When FilterByCategories is false it is empty and narrows nothing.
                        string lst_tgs = objSetting.FilterByCategories
                            ? " AND ac.CategoryID IN (" + StringHelpers.ToString(objSetting.CategoryIds, ',') + ")"
                            : "";

                        if (objSetting.AutoAddChildCategories)
                        {
                            if (objSetting.ArticlePMSource)
                            {
                                // The recursive CTE starts from the owner module's categories in
                                // the PM table and repeatedly adds every category whose
                                // ParentCategory is already in the set. Example: owner category 5,
                                // children 8 and 9 of 5, and 12 under 8 gives @Categories = 5, 8,
                                // 9, 12. DISTINCT drops repeats. The category filter is not
                                // applied to the start set here.
                                QueryString = QueryString + " DECLARE @Categories TABLE (CategoryID INT); WITH ChildCategories AS (SELECT cat.CategoryID FROM " + QryAlias +
                                              "easyDNNNews_Categories cat WHERE cat.CategoryID IN (SELECT ac.CategoryID FROM " + QryAlias +
                                              "easyDNNNews_ModuleCategories_PM ac WHERE ac.ModuleID = @ModuleOwner) UNION ALL SELECT cc.CategoryID FROM " + QryAlias +
                                              "easyDNNNews_Categories cc INNER JOIN ChildCategories pc ON cc.ParentCategory = pc.CategoryID) INSERT INTO @Categories SELECT DISTINCT CategoryID FROM ChildCategories;";
                            }
                            else
                            {
                                // This works the same as the PM branch, but it reads the regular
                                // module-category table and narrows the start set with the
                                // category filter. Only the chosen categories and their
                                // descendants land in @Categories.
                                QueryString = QueryString + " DECLARE @Categories TABLE (CategoryID INT); WITH ChildCategories AS (SELECT cat.CategoryID FROM " + QryAlias +
                                              "easyDNNNews_Categories cat WHERE cat.CategoryID IN (SELECT ac.CategoryID FROM " + QryAlias +
                                              "easyDNNNews_ModuleCategories ac WHERE ac.ModuleID = @ModuleOwner" + lst_tgs +
                                              ") UNION ALL SELECT cc.CategoryID FROM " + QryAlias +
                                              "easyDNNNews_Categories cc INNER JOIN ChildCategories pc ON cc.ParentCategory = pc.CategoryID) INSERT INTO @Categories SELECT DISTINCT CategoryID FROM ChildCategories; ";
                            }
                        }
                        else if (objSetting.ShowAllCategories)
                        {
                            // No prelude is written and no category join is used later, so an
                            // article in any category can qualify.
                            IncludeChildCategories = false;
                        }
                        else if (objSetting.ArticlePMSource)
                        {
                            // Without child expansion, only the categories assigned directly to
                            // the owner module are used, with no descendants.
                            QueryString = QueryString + " DECLARE @Categories TABLE (CategoryID INT); INSERT INTO @Categories SELECT CategoryID FROM " + QryAlias + "easyDNNNews_ModuleCategories_PM WHERE ModuleID = @ModuleOwner;";
                        }
                        else
                        {
                            QueryString = QueryString + " DECLARE @Categories TABLE (CategoryID INT); INSERT INTO @Categories SELECT CategoryID FROM " + QryAlias + "easyDNNNews_ModuleCategories WHERE ModuleID = @ModuleOwner;";
                        }

                        // The event batch starts from a copy of the prelude taken before the
                        // article SELECT is appended, so each batch declares its own @Categories
                        // table.
                        QryString2 = QueryString;

                        // Only articles with IndexContent = 1 that have an ArticlesPosted row are
                        // selected. The inner join yields one row per posted row, so an article
                        // posted more than once appears more than once.
                        QueryString = QueryString + " SELECT n.ArticleID, n.UserID, n.Title, n.SubTitle, n.CleanArticleData, n.Tags, n.PublishDate";
                        // Each correlated subquery takes TOP 1 with no ORDER BY, so at most one
                        // value per custom-field table is read for each article. IsSendToPM is
                        // non-null only when the article has a row in Articles_PM.
                        QueryString = QueryString + ", (SELECT TOP 1 pm.ArticleID FROM " + QryAlias +
                                      "easyDNNNews_Articles_PM pm WHERE pm.ArticleID = n.ArticleID) AS IsSendToPM, (SELECT TOP 1 scf.Value FROM " + QryAlias +
                                      "easyDNNNews_SimpleCustomFields scf WHERE scf.ArticleID = n.ArticleID) AS SimpleCF, (SELECT TOP 1 mcf.Value FROM " + QryAlias +
                                      "easyDNNNews_MultiCustomFields mcf WHERE mcf.ArticleID = n.ArticleID) AS MultiCF FROM " + QryAlias +
                                      "easyDNNNews_Articles n INNER JOIN " + QryAlias +
                                      "easyDNNNews_ArticlesPosted ap ON ap.ArticleID = n.ArticleID WHERE n.PortalID = @PortalId AND n.ModuleID = @ModuleId AND n.IndexContent = 1";

                        // The join keeps only category rows whose id is in @Categories. It is used
                        // only when that table was declared.
                        string categoryJoin = IncludeChildCategories
                            ? " INNER JOIN " + QryAlias + "easyDNNNews_Categories cat ON cat.CategoryID = ac.CategoryID AND cat.CategoryID IN (SELECT CategoryID FROM @Categories)"
                            : "";

                        //si se han de añadir los eventos del módulo seleccionado
                        string QryFilter;
                        // There are three cases: articles only, events only, or both (which also
                        // covers the case where both flags have the same value).
                        if (objSetting.ShowArticles && !objSetting.ShowOnlyEvents)
                        {
                            // Articles only: the article needs at least one category row that
                            // passes the join and filter, and EventArticle must be 0.
                            QryFilter = " AND n.ArticleID IN (SELECT ac.ArticleID FROM " + QryAlias + "easyDNNNews_ArticleCategories ac" + categoryJoin +
                                        " WHERE 1 = 1" + lst_tgs + ") AND n.EventArticle = 0";
                        }
                        else if (!objSetting.ShowArticles && objSetting.ShowOnlyEvents)
                        {
                            // Events only: this takes non-recurring events, plus recurring events
                            // that have at least one EventsRecurring row. UNION merges repeated
                            // ids.
                            QryFilter = " AND n.ArticleID IN (SELECT ac.ArticleID FROM " + QryAlias + "easyDNNNews_ArticleCategories AS ac" + categoryJoin +
                                        " INNER JOIN " + QryAlias + "easyDNNNews_Events ev ON ev.ArticleID = ac.ArticleID WHERE ev.Recurring = 0" + lst_tgs +
                                        " UNION SELECT ac.ArticleID FROM " + QryAlias + "easyDNNNews_ArticleCategories AS ac" + categoryJoin +
                                        " INNER JOIN " + QryAlias + "easyDNNNews_Events ev ON ev.ArticleID = ac.ArticleID INNER JOIN " + QryAlias +
                                        "easyDNNNews_EventsRecurring er ON er.ArticleID = ev.ArticleID WHERE ev.Recurring = 1" + lst_tgs + ")";
                        }
                        else
                        {
                            // Both: an article qualifies when any of the three branches returns
                            // it. Repeated ids across branches do not change the IN test.
                            QryFilter = " AND n.ArticleID IN (SELECT ac.ArticleID FROM " + QryAlias + "easyDNNNews_ArticleCategories AS ac" + categoryJoin +
                                        " WHERE 1 = 1" + lst_tgs +
                                        " UNION ALL SELECT ac.ArticleID FROM " + QryAlias + "easyDNNNews_ArticleCategories AS ac" + categoryJoin +
                                        " INNER JOIN " + QryAlias + "easyDNNNews_Events ev ON ev.ArticleID = ac.ArticleID WHERE ev.Recurring = 0" + lst_tgs +
                                        " UNION SELECT ac.ArticleID FROM " + QryAlias + "easyDNNNews_ArticleCategories AS ac" + categoryJoin +
                                        " INNER JOIN " + QryAlias + "easyDNNNews_Events ev ON ev.ArticleID = ac.ArticleID INNER JOIN " + QryAlias +
                                        "easyDNNNews_EventsRecurring er ON er.ArticleID = ev.ArticleID WHERE ev.Recurring = 1" + lst_tgs + ")";
                        }

                        string QryIndexUpdate = "";
                        // The update text is added after the ORDER BY of each batch. Its leading
                        // semicolon ends the SELECT statement. When only UseANDOperatorByCategory
                        // is set but ShowAllCategories is also set, this text is just ";".
                        if (!objSetting.GetAlreadyIndexedContent || objSetting.UseANDOperatorByCategory)
                        {
                            QryIndexUpdate = QryIndexUpdate + ";";

                            if (!objSetting.GetAlreadyIndexedContent)
                            {
                                // This resets IndexContent to 0 for every article of the module.
                                // Because the article query requires IndexContent = 1, a later
                                // load returns only articles whose flag is 1 again.
                                QryIndexUpdate = QryIndexUpdate + " Update " + QryAlias + "easyDNNNews_Articles Set IndexContent = 0 where PortalID = @PortalId and ModuleID = @ModuleId ";
                            }

                            // This runs only when categories are restricted. It marks as indexed
                            // each posted row whose ArticlePostedID equals the PostedID of any
                            // article in this portal and module.
                            if (!objSetting.ShowAllCategories && objSetting.UseANDOperatorByCategory)
                            {
                                if (!objSetting.GetAlreadyIndexedContent)
                                {
                                    // A separator is needed only when the IndexContent update
                                    // precedes this one. Example: both updates give "; Update ...
                                    // ;  Update ...".
                                    QryIndexUpdate = QryIndexUpdate + "; ";
                                }

                                QryIndexUpdate = QryIndexUpdate + " Update " + QryAlias + "easyDNNNews_ArticlesPosted Set Indexed = 1 where ArticlePostedID in  (select PostedID from " + QryAlias + "easyDNNNews_Articles where PortalID = @PortalId and ModuleId = @ModuleId) ";
                            }
                        }

                        // The order matters: prelude, SELECT, filter conditions, ORDER BY, then
                        // updates. The filter must come before ORDER BY because it extends the
                        // WHERE clause.
                        QueryString = QueryString + QryFilter;
                        QueryString = QueryString + " ORDER BY n.PublishDate DESC";
                        QueryString = QueryString + QryIndexUpdate;

                        // PublishDate is taken from the event StartDate, so both sorting and
                        // truncation of event rows use the event start.
                        QryString2 = QryString2 + " SELECT n.ArticleID, n.UserID, n.Title, n.SubTitle, n.Summary AS ArticleSummary, n.Article, n.Tags, ev.StartDate AS PublishDate";
                        // IsSendToPM is a literal NULL, so Approved is always false for event
                        // rows. The LEFT JOIN keeps articles with no localization (Locale is null)
                        // and yields one row per localization row. This batch does not filter on
                        // IndexContent.
                        QryString2 = QryString2 + ", NULL AS IsSendToPM, l.LocaleCode AS Locale FROM " + QryAlias +
                                     "easyDNNNews_Articles n INNER JOIN " + QryAlias +
                                     "easyDNNNews_Events ev ON ev.ArticleID = n.ArticleID LEFT JOIN " + QryAlias +
                                     "easyDNNNews_ArticleLocalization l ON l.ArticleID = n.ArticleID WHERE n.PortalID = @PortalId AND n.ModuleID = @ModuleId";
                        QryString2 = QryString2 + QryFilter;
                        // Articles that appear in Articles_PM are left out of the event list.
                        QryString2 = QryString2 + " AND n.ArticleID NOT IN (SELECT ArticleID FROM " + QryAlias + "easyDNNNews_Articles_PM) ORDER BY ev.StartDate DESC";
                        // The same update text is appended here, so when it is present the updates
                        // run in both batches.
                        QryString2 = QryString2 + QryIndexUpdate;

                        //########################################
                        //ARTICLES
                        //########################################
                        using (var db_midbconnection = QuasaRiaConnectionManager.GetDBConnection())
                        using (var db_midbcommand = new SqlCommand(QueryString, db_midbconnection))
                        {
                            // A timeout of 0 means the command waits as long as the batch takes.
                            db_midbcommand.CommandTimeout = 0;
                            db_midbcommand.Parameters.Add("@PortalId", SqlDbType.Int).Value = objSetting.PortalId;
                            db_midbcommand.Parameters.Add("@ModuleId", SqlDbType.Int).Value = objSetting.ModuleId;
                            // @ModuleOwner is read only by the category prelude. When no prelude
                            // is written it is bound but not used.
                            if (objSetting.UseSourceModule)
                            {
                                db_midbcommand.Parameters.Add("@ModuleOwner", SqlDbType.Int).Value = objSetting.SourceModuleId;
                            }
                            else
                            {
                                db_midbcommand.Parameters.Add("@ModuleOwner", SqlDbType.Int).Value = objSetting.ModuleId;
                            }

                            // The loop reads only the first result set, which comes from the
                            // SELECT. The trailing UPDATE statements return no rows.
                            using (var reader = db_midbcommand.ExecuteReader())
                            {
                                if (reader.HasRows)
                                {
                                    while (reader.Read())
                                    {
                                        var garratra_InfoArticuloPos = new ArticleIndexInfo();

                                        garratra_InfoArticuloPos.ArticleID = System.Convert.ToInt32(reader["ArticleID"]);
                                        // Approved is true exactly when the PM subquery found a
                                        // row.
                                        if (reader["IsSendToPM"] != DBNull.Value)
                                        {
                                            garratra_InfoArticuloPos.Approved = true;
                                        }
                                        else
                                        {
                                            garratra_InfoArticuloPos.Approved = false;
                                        }


                                        // UserID stays null when the column is DBNull.
                                        if (reader["UserID"] != DBNull.Value) { garratra_InfoArticuloPos.UserID = new Nullable<int>(System.Convert.ToInt32(reader["UserID"])); }

                                        // DBNull.ToString() returns an empty string, so text
                                        // columns become "" and not null.
                                        garratra_InfoArticuloPos.Title = (reader["Title"].ToString());
                                        garratra_InfoArticuloPos.SubTitle = (reader["SubTitle"].ToString());

                                        garratra_InfoArticuloPos.CleanArticleData = (reader["CleanArticleData"].ToString());

                                        // Custom-field values stay at their defaults when no value
                                        // was found.
                                        if (reader["SimpleCF"] != DBNull.Value) { garratra_InfoArticuloPos.SimpleCF = (reader["SimpleCF"].ToString()); }
                                        if (reader["MultiCF"] != DBNull.Value) { garratra_InfoArticuloPos.MultiCF = (reader["MultiCF"].ToString()); }

                                        garratra_InfoArticuloPos.Tags = (reader["Tags"].ToString());

                                        // Convert.ToDateTime throws on DBNull, which jumps to the
                                        // catch block and leaves the list partly filled.
                                        garratra_InfoArticuloPos.PublishDate = (System.Convert.ToDateTime(reader["PublishDate"]));

                                        Articles.Add(garratra_InfoArticuloPos);
                                    }

                                }
                            }
                        }

                        // A TotalNumberOfPosts of 0 means no limit. Rows arrive newest first, so
                        // Take keeps the newest. Example: 120 rows with a limit of 50 keeps 50,
                        // and 30 rows are all kept.
                        if (Articles != null && Articles.Count > 0 && objSetting.TotalNumberOfPosts != 0 && Articles.Count > objSetting.TotalNumberOfPosts)
                        {
                            Articles = Articles.Take(objSetting.TotalNumberOfPosts).ToList();
                        }

                        //########################################
                        //EVENTOS
                        //########################################
                        using (var db_midbconnection = QuasaRiaConnectionManager.GetDBConnection())
                        using (var db_midbcommand = new SqlCommand(QryString2, db_midbconnection))
                        {
                            // The same parameters are bound as for the article batch, because the
                            // copied prelude and shared filter use them.
                            db_midbcommand.CommandTimeout = 0;
                            db_midbcommand.Parameters.Add("@PortalId", SqlDbType.Int).Value = objSetting.PortalId;
                            db_midbcommand.Parameters.Add("@ModuleId", SqlDbType.Int).Value = objSetting.ModuleId;
                            if (objSetting.UseSourceModule)
                            {
                                db_midbcommand.Parameters.Add("@ModuleOwner", SqlDbType.Int).Value = objSetting.SourceModuleId;
                            }
                            else
                            {
                                db_midbcommand.Parameters.Add("@ModuleOwner", SqlDbType.Int).Value = objSetting.ModuleId;
                            }

                            using (var reader = db_midbcommand.ExecuteReader())
                            {
                                if (reader.HasRows)
                                {
                                    while (reader.Read())
                                    {
                                        var garratra_InfoArticuloPos = new ArticleSearchInfo();

                                        // Event rows are mapped the same way as article rows,
                                        // except that summary, body and locale replace the custom
                                        // fields and the clean text.
                                        garratra_InfoArticuloPos.ArticleID = System.Convert.ToInt32(reader["ArticleID"]);
                                        if (reader["IsSendToPM"] != DBNull.Value)
                                        {
                                            garratra_InfoArticuloPos.Approved = true;
                                        }
                                        else
                                        {
                                            garratra_InfoArticuloPos.Approved = false;
                                        }


                                        if (reader["UserID"] != DBNull.Value) { garratra_InfoArticuloPos.UserID = new Nullable<int>(System.Convert.ToInt32(reader["UserID"])); }

                                        garratra_InfoArticuloPos.Title = (reader["Title"].ToString());
                                        garratra_InfoArticuloPos.SubTitle = (reader["SubTitle"].ToString());

                                        garratra_InfoArticuloPos.Summary = (reader["ArticleSummary"].ToString());
                                        garratra_InfoArticuloPos.Article = (reader["Article"].ToString());
                                        // Locale is an empty string when the article has no
                                        // localization row.
                                        garratra_InfoArticuloPos.LocaleCode = (reader["Locale"].ToString());
                                        garratra_InfoArticuloPos.Tags = (reader["Tags"].ToString());

                                        // This value is the event start date, aliased as
                                        // PublishDate in the query.
                                        garratra_InfoArticuloPos.PublishDate = (System.Convert.ToDateTime(reader["PublishDate"]));

                                        LocalizedArticles.Add(garratra_InfoArticuloPos);
                                    }

                                }
                            }
                        }

                        // Each localization row counts toward the limit. Example: with a limit of
                        // 2, one event with three localizations fills the list alone.
                        if (LocalizedArticles != null && LocalizedArticles.Count > 0 && objSetting.TotalNumberOfPosts != 0 && LocalizedArticles.Count > objSetting.TotalNumberOfPosts)
                        {
                            LocalizedArticles = LocalizedArticles.Take(objSetting.TotalNumberOfPosts).ToList();
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any exception is logged with the module id and swallowed. If it happens
                        // in the first reader, Articles is left partly filled and untruncated, and
                        // LocalizedArticles stays empty.
                        DataAccess.LogException(ex, "EasyDNNNewsController.SettingSearchControllerItem - ID Module = " + objSetting.ModuleId, 1, new DotNetNuke.Entities.Portals.PortalSettings());
                    }
                }
            }
        }
    }
}
