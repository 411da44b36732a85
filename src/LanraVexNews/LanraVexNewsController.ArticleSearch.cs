/*
 * Turns the article lists held by a search-index context into DotNetNuke search entries, in two
 * shapes: the older SearchItemInfoCollection and the newer List<SearchDocument>. Each of the four
 * builders reads either Articles or LocalizedArticles, plus a shared _settings object whose
 * UseSourceModule flag decides whether SourceModuleId or ModuleId goes into the entry's key, link
 * and module field. After building, the two non-localized builders also store each article ID
 * against ModuleId through a parameterized SQL command, unless GetAlreadyIndexedContent is set.
 * Failures are logged, not thrown, so callers always get a list back, possibly partial or empty.
 * CategorySearchContext's fields are also declared here.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml.Serialization;
using System.Data.SqlClient;
using System.Text.RegularExpressions;
using System.Security.Principal;
using System.Security.Permissions;
using System.Security.AccessControl;
using System.Web;
using DotNetNuke;
using DotNetNuke.Entities.Users;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Host;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Search;
using DotNetNuke.Services.FileSystem;
using DotNetNuke.Security.Roles;
using DotNetNuke.Framework;
using DotNetNuke.Services.Search.Entities;



namespace EvriRen.Modules.LanraVexNews
{
    public partial class LanraVexNewsController : ModuleSearchBase, DotNetNuke.Entities.Modules.IUpgradeable, IPortable
	{
        private sealed partial class SearchIndexContext
        {
            /// <summary>
            /// Builds one SearchItemInfo per entry in Articles, then records those articles in the
            /// database. Each entry's content joins Title, SubTitle, CleanArticleData and, when not
            /// empty, SimpleCF, MultiCF and Tags, each separated by one space. For example, Title
            /// "A", SubTitle "B", CleanArticleData "C", SimpleCF null, MultiCF "" and Tags "t" give
            /// "A B C t". A null SubTitle concatenates as empty and leaves two spaces: "A  C t".
            /// </summary>
            public SearchItemInfoCollection GetArticleSearchItems()
            {
                // Created before the try so that it can be returned even if the loop throws; the
                // entries added before the failure stay in it.
                SearchItemInfoCollection searchDocCollection = new SearchItemInfoCollection();
                try
                {
                    // Both branches build identical entries except for the module value: this one
                    // takes it from SourceModuleId, the other from ModuleId. The same value is used in
                    // the key, the link and the module field, so they always agree within one
                    // entry.
                    if (_settings.UseSourceModule)
                    {
                        // An empty Articles list yields an empty collection and skips no later
                        // step.
                        foreach (LanraVexNewsController.ArticleIndexInfo objInfo in Articles)
                        {
                            // UserID is nullable; an article without one is given author -1. This
                            // branch passes SourcePortalId as one more constructor argument, which
                            // the ModuleId branch leaves out.
                            SearchItemInfo searchDoc = new SearchItemInfo(
                                objInfo.Title,
                                objInfo.Title,
                                objInfo.UserID ?? -1,
                                System.DateTime.UtcNow,
                                _settings.SourceModuleId,
                                string.Concat(QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(965236), objInfo.ArticleID, QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(1494248), _settings.SourceModuleId),
                                objInfo.Title + ' ' + objInfo.SubTitle + ' ' + objInfo.CleanArticleData + (string.IsNullOrEmpty(objInfo.SimpleCF) ? string.Empty : ' ' + objInfo.SimpleCF) + (string.IsNullOrEmpty(objInfo.MultiCF) ? "" : ' ' + objInfo.MultiCF) + (string.IsNullOrEmpty(objInfo.Tags) ? "" : ' ' + objInfo.Tags),
                                string.Concat(QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(768906), _settings.SourceModuleId, QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(768924), objInfo.ArticleID, objInfo.Approved ? QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(768964) : string.Empty),
                                Null.NullInteger,
                                _settings.SourcePortalId);
                            // The entry's PubDate ends up as the article's publish date, whatever
                            // the constructor set from DateTime.UtcNow.
                            searchDoc.PubDate = objInfo.PublishDate;
                            searchDocCollection.Add(searchDoc);
                        }
                    }
                    else
                    {
                        // Same loop as above, keyed and linked by ModuleId instead of
                        // SourceModuleId.
                        foreach (LanraVexNewsController.ArticleIndexInfo objInfo in Articles)
                        {
                            SearchItemInfo searchDoc = new SearchItemInfo(
                                objInfo.Title,
                                objInfo.Title,
                                objInfo.UserID ?? -1,
                                System.DateTime.UtcNow,
                                _settings.ModuleId,
                                string.Concat(QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(965236), objInfo.ArticleID, QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(1494248), _settings.ModuleId),
                                objInfo.Title + ' ' + objInfo.SubTitle + ' ' + objInfo.CleanArticleData + (string.IsNullOrEmpty(objInfo.SimpleCF) ? string.Empty : ' ' + objInfo.SimpleCF) + (string.IsNullOrEmpty(objInfo.MultiCF) ? "" : ' ' + objInfo.MultiCF) + (string.IsNullOrEmpty(objInfo.Tags) ? "" : ' ' + objInfo.Tags),
                                string.Concat(QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(768906), _settings.ModuleId, QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(768924), objInfo.ArticleID, objInfo.Approved ? QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(768964) : string.Empty),
                                Null.NullInteger);
                            searchDoc.PubDate = objInfo.PublishDate;
                            searchDocCollection.Add(searchDoc);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Catching here lets the database step below still run for the same Articles
                    // list; the partial collection is what gets returned.
                    DataAccess.LogException(ex, QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(1494254), 1, new DotNetNuke.Entities.Portals.PortalSettings());
                }

                // Skipped when GetAlreadyIndexedContent is set, so the table of indexed articles
                // is written only on a pass that is not re-reading already indexed content. This
                // step runs even when building the entries above failed and was logged, so the
                // articles in the Articles list are still recorded for the module.
                if (!_settings.GetAlreadyIndexedContent)
                {
                    // This try is separate from the one above, so a database failure cannot drop
                    // entries that were already built.
                    try
                    {
                        // The owner and qualifier prefix is put into the SQL text by string
                        // concatenation, while the module and article values travel as typed
                        // parameters.
                        string ownerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
                        // The using blocks dispose the command and connection even when
                        // ExecuteNonQuery throws partway through the loop.
                        using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
                        {
                            // One command is built once and reused for every article; only the
                            // article parameter changes between executions.
                            using (SqlCommand command = new SqlCommand(QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(1494326) + ownerAndQualifier + QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(1494388) + ownerAndQualifier + QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(1494580), connection))
                            {
                                // Parameters are then addressed by index, so this order matters:
                                // index 0 takes the module value and index 1 takes the article
                                // value.
                                command.Parameters.Add(QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(181772), SqlDbType.Int);
                                command.Parameters.Add(QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(37722), SqlDbType.Int);
                                // ModuleId is used here in both modes, so when UseSourceModule is
                                // set, the rows are stored under ModuleId while the entries above
                                // use SourceModuleId.
                                command.Parameters[0].Value = _settings.ModuleId;
                                // One execution per article. With three articles, the command runs
                                // three times with the same module value and a different ArticleID
                                // each time.
                                foreach (LanraVexNewsController.ArticleIndexInfo objInfo in Articles)
                                {
                                    command.Parameters[1].Value = objInfo.ArticleID;
                                    // An exception on one article leaves the remaining articles
                                    // unexecuted, and the catch below logs it once.
                                    command.ExecuteNonQuery();
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Logged and swallowed, so the already built collection is still returned.
                        DataAccess.LogException(ex, QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(1494742), 1, new DotNetNuke.Entities.Portals.PortalSettings());
                    }
                }
                // Returns whatever was built, which is empty if the first loop failed on its first
                // article.
                return searchDocCollection;
            }

            /// <summary>
            /// Builds one SearchItemInfo per entry in LocalizedArticles. Unlike the non-localized
            /// builder, it does no database writing, and its content uses cleaned Summary and
            /// Article text in place of CleanArticleData and the custom fields. The search key ends
            /// with LocaleCode, so the same article in two locales yields two distinct keys.
            /// </summary>
            public SearchItemInfoCollection GetLocalizedArticleSearchItems()
            {
                SearchItemInfoCollection searchDocCollection = new SearchItemInfoCollection();
                try
                {
                    // Unlike GetArticleSearchItems, neither branch here passes SourcePortalId to
                    // the constructor.
                    if (_settings.UseSourceModule)
                    {
                        foreach (LanraVexNewsController.ArticleSearchInfo objInfo in LocalizedArticles)
                        {
                            // Summary and article are joined, trimmed, then HTML-decoded before
                            // tags are stripped. Decoding first means encoded markup such as
                            // "&lt;b&gt;" turns into "<b>" and is then removed too; reversing the
                            // order would leave those tags in the body.
                            string Content = HttpUtility.HtmlDecode((objInfo.Summary + ' ' + objInfo.Article).Trim());
                            // Removes everything from each '<' to the next '>'. For example,
                            // "<p>Hi</p> &amp; more" decodes to "<p>Hi</p> & more" and becomes "Hi
                            // & more".
                            Content = System.Text.RegularExpressions.Regex.Replace(Content, @"<[^>]*>", string.Empty);
                            // The link is built before the constructor call, but it has the same
                            // shape as in GetArticleSearchItems; an unapproved article gets no
                            // extra suffix.
                            string queryString = string.Concat(QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(768906), _settings.SourceModuleId, QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(768924), objInfo.ArticleID, objInfo.Approved ? QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(768964) : string.Empty);
                            // The key is the same prefix, ArticleID, separator and module value as
                            // the non-localized key, followed directly by LocaleCode with no
                            // separator.
                            SearchItemInfo searchDoc = new SearchItemInfo(
                                objInfo.Title,
                                objInfo.Title,
                                objInfo.UserID ?? -1,
                                System.DateTime.UtcNow,
                                _settings.SourceModuleId,
                                string.Concat(QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(965236), objInfo.ArticleID, QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(1494248), _settings.SourceModuleId, objInfo.LocaleCode),
                                objInfo.Title + ' ' + objInfo.SubTitle + ' ' + Content + (string.IsNullOrEmpty(objInfo.Tags) ? "" : ' ' + objInfo.Tags),
                                queryString,
                                Null.NullInteger);
                            // As in the non-localized builder, the publish date replaces the
                            // constructor's time stamp.
                            searchDoc.PubDate = objInfo.PublishDate;
                            searchDocCollection.Add(searchDoc);
                        }
                    }
                    else
                    {
                        foreach (LanraVexNewsController.ArticleSearchInfo objInfo in LocalizedArticles)
                        {
                            // Trim only removes outer whitespace: a null Summary with Article "x"
                            // gives " x" before trimming and "x" after it.
                            string Content = HttpUtility.HtmlDecode((objInfo.Summary + ' ' + objInfo.Article).Trim());
                            Content = System.Text.RegularExpressions.Regex.Replace(Content, @"<[^>]*>", string.Empty);
                            string queryString = string.Concat(QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(768906), _settings.ModuleId, QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(768924), objInfo.ArticleID, objInfo.Approved ? QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(768964) : string.Empty);
                            // ModuleId is turned into a string explicitly here; string.Concat
                            // gives the same text either way.
                            SearchItemInfo searchDoc = new SearchItemInfo(
                                objInfo.Title,
                                objInfo.Title,
                                objInfo.UserID ?? -1,
                                System.DateTime.UtcNow,
                                _settings.ModuleId,
                                string.Concat(QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(965236), objInfo.ArticleID, QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(1494248), _settings.ModuleId.ToString(), objInfo.LocaleCode),
                                objInfo.Title + ' ' + objInfo.SubTitle + ' ' + Content + (string.IsNullOrEmpty(objInfo.Tags) ? string.Empty : ' ' + objInfo.Tags),
                                queryString,
                                Null.NullInteger);
                            searchDoc.PubDate = objInfo.PublishDate;
                            searchDocCollection.Add(searchDoc);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The log message includes ModuleId, even in source-module mode, and there is
                    // no second database step to fall through to.
                    DataAccess.LogException(ex, string.Concat(QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(1494826), _settings.ModuleId), 1, new DotNetNuke.Entities.Portals.PortalSettings());
                }
                // Entries added before a failure remain in the returned collection.
                return searchDocCollection;
            }

            /// <summary>
            /// Produces the same content as GetArticleSearchItems, but as SearchDocument objects,
            /// and then runs the same database recording step. PortalId comes from
            /// _settings.PortalId in both branches; SourcePortalId is not used.
            /// </summary>
            public List<SearchDocument> GetArticleSearchDocuments()
            {
                List<SearchDocument> searchDocCollection = new List<SearchDocument>();
                try
                {
                    if (_settings.UseSourceModule)
                    {
                        foreach (LanraVexNewsController.ArticleIndexInfo objInfo in Articles)
                        {
                            // UniqueKey, Body and QueryString are built exactly as the search key,
                            // content and link in GetArticleSearchItems, so both shapes identify
                            // an article the same way.
                            SearchDocument searchDoc = new SearchDocument {
                                UniqueKey = string.Concat(QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(965236), objInfo.ArticleID, QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(1494248), _settings.SourceModuleId),
                                PortalId = _settings.PortalId,
                                Title = objInfo.Title,
                                Description = objInfo.Title,
                                AuthorUserId = objInfo.UserID ?? -1,
                                Body = objInfo.Title + ' ' + objInfo.SubTitle + ' ' + objInfo.CleanArticleData + (string.IsNullOrEmpty(objInfo.SimpleCF) ? string.Empty : ' ' + objInfo.SimpleCF) + (string.IsNullOrEmpty(objInfo.MultiCF) ? "" : ' ' + objInfo.MultiCF) + (string.IsNullOrEmpty(objInfo.Tags) ? "" : ' ' + objInfo.Tags),
                                QueryString = string.Concat(QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(768906), _settings.SourceModuleId, QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(768924), objInfo.ArticleID, objInfo.Approved ? QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(768964) : string.Empty),
                                ModifiedTimeUtc = objInfo.PublishDate
                            };
                            searchDocCollection.Add(searchDoc);
                        }
                    }
                    else
                    {
                        foreach (LanraVexNewsController.ArticleIndexInfo objInfo in Articles)
                        {
                            // Same fields as the source-module branch except for the module value;
                            // the initializer order differs, which has no effect.
                            SearchDocument searchDoc = new SearchDocument {
                                UniqueKey = string.Concat(QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(965236), objInfo.ArticleID, QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(1494248), _settings.ModuleId),
                                PortalId = _settings.PortalId,
                                Title = objInfo.Title,
                                AuthorUserId = objInfo.UserID ?? -1,
                                Description = objInfo.Title,
                                Body = objInfo.Title + ' ' + objInfo.SubTitle + ' ' + objInfo.CleanArticleData + (string.IsNullOrEmpty(objInfo.SimpleCF) ? string.Empty : ' ' + objInfo.SimpleCF) + (string.IsNullOrEmpty(objInfo.MultiCF) ? "" : ' ' + objInfo.MultiCF) + (string.IsNullOrEmpty(objInfo.Tags) ? "" : ' ' + objInfo.Tags),
                                QueryString = string.Concat(QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(768906), _settings.ModuleId, QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(768924), objInfo.ArticleID, objInfo.Approved ? QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(768964) : string.Empty),
                                ModifiedTimeUtc = objInfo.PublishDate
                            };
                            searchDocCollection.Add(searchDoc);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Uses the same log message as GetArticleSearchItems, so log entries from the
                    // two builders look alike.
                    DataAccess.LogException(ex, QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(1494254), 1, new DotNetNuke.Entities.Portals.PortalSettings());
                }

                // The same recording step as in GetArticleSearchItems: the same SQL, the same
                // parameter order, and ModuleId as the module value in both modes.
                if (!_settings.GetAlreadyIndexedContent)
                {
                    try
                    {
                        string ownerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
                        using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
                        {
                            // The command text is assembled from the same pieces as before, with
                            // the owner and qualifier prefix concatenated in twice.
                            using (SqlCommand command = new SqlCommand(QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(1494326) + ownerAndQualifier + QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(1494388) + ownerAndQualifier + QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(1494580), connection))
                            {
                                command.Parameters.Add(QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(181772), SqlDbType.Int);
                                command.Parameters.Add(QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(37722), SqlDbType.Int);
                                // Parameter index 0 must be the module value and index 1 the
                                // article value, in line with the Add calls above.
                                command.Parameters[0].Value = _settings.ModuleId;
                                foreach (LanraVexNewsController.ArticleIndexInfo objInfo in Articles)
                                {
                                    command.Parameters[1].Value = objInfo.ArticleID;
                                    // Runs once per article; an exception stops the remaining
                                    // articles, and the error is logged once below.
                                    command.ExecuteNonQuery();
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        DataAccess.LogException(ex, QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(1494742), 1, new DotNetNuke.Entities.Portals.PortalSettings());
                    }
                }
                // The document list is returned whether or not the recording step succeeded.
                return searchDocCollection;
            }

            /// <summary>
            /// The SearchDocument form of GetLocalizedArticleSearchItems. UniqueKey ends with
            /// LocaleCode, so each locale of an article is a separate document, while the link
            /// carries no locale. Nothing is written to the database here.
            /// </summary>
            public List<SearchDocument> GetLocalizedArticleSearchDocuments()
            {
                List<SearchDocument> searchDocCollection = new List<SearchDocument>();
                try
                {
                    if (_settings.UseSourceModule)
                    {
                        foreach (LanraVexNewsController.ArticleSearchInfo objInfo in LocalizedArticles)
                        {
                            // Decoding comes before tag stripping, as in the SearchItemInfo
                            // version, so encoded tags are removed too.
                            string Content = HttpUtility.HtmlDecode((objInfo.Summary + ' ' + objInfo.Article).Trim());
                            Content = System.Text.RegularExpressions.Regex.Replace(Content, @"<[^>]*>", string.Empty);
                            // PortalId is _settings.PortalId here too, even though the module
                            // value comes from SourceModuleId.
                            SearchDocument searchDoc = new SearchDocument {
                                UniqueKey = string.Concat(QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(965236), objInfo.ArticleID, QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(1494248), _settings.SourceModuleId, objInfo.LocaleCode),
                                PortalId = _settings.PortalId,
                                Title = objInfo.Title,
                                Description = objInfo.Title,
                                AuthorUserId = objInfo.UserID ?? -1,
                                Body = objInfo.Title + ' ' + objInfo.SubTitle + ' ' + Content + (string.IsNullOrEmpty(objInfo.Tags) ? "" : ' ' + objInfo.Tags),
                                QueryString = string.Concat(QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(768906), _settings.SourceModuleId, QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(768924), objInfo.ArticleID, objInfo.Approved ? QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(768964) : string.Empty),
                                ModifiedTimeUtc = objInfo.PublishDate
                            };
                            searchDocCollection.Add(searchDoc);
                        }
                    }
                    else
                    {
                        foreach (LanraVexNewsController.ArticleSearchInfo objInfo in LocalizedArticles)
                        {
                            string Content = HttpUtility.HtmlDecode((objInfo.Summary + ' ' + objInfo.Article).Trim());
                            Content = System.Text.RegularExpressions.Regex.Replace(Content, @"<[^>]*>", string.Empty);
                            // The same as the source-module branch, with ModuleId in the key and
                            // the link.
                            SearchDocument searchDoc = new SearchDocument {
                                UniqueKey = string.Concat(QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(965236), objInfo.ArticleID, QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(1494248), _settings.ModuleId, objInfo.LocaleCode),
                                PortalId = _settings.PortalId,
                                Title = objInfo.Title,
                                Description = objInfo.Title,
                                AuthorUserId = objInfo.UserID ?? -1,
                                Body = objInfo.Title + ' ' + objInfo.SubTitle + ' ' + Content + (string.IsNullOrEmpty(objInfo.Tags) ? "" : ' ' + objInfo.Tags),
                                QueryString = string.Concat(QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(768906), _settings.ModuleId, QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(768924), objInfo.ArticleID, objInfo.Approved ? QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(768964) : string.Empty),
                                ModifiedTimeUtc = objInfo.PublishDate
                            };
                            searchDocCollection.Add(searchDoc);
                        }
                    }
                }
                catch (Exception ex)
                {
                    DataAccess.LogException(ex, string.Concat(QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(1494826), _settings.ModuleId), 1, new DotNetNuke.Entities.Portals.PortalSettings());
                }
                // Returns the documents built before any failure, or an empty list.
                return searchDocCollection;
            }
        }

        private sealed partial class CategorySearchContext
        {
            /// <summary>
            /// Readonly, so these lists can only be assigned in a constructor or initializer; their
            /// contents can still change.
            /// </summary>
            public readonly List<LanraVexNewsController.ModuleSearchContentInfo> Categories;
            public readonly List<LanraVexNewsController.ModuleSearchInfo> Articles;
            /// <summary>
            /// Assigned once, like the lists above, and not replaceable afterwards.
            /// </summary>
            private readonly LanraVexNewsController.ModuleSearchEntityInfo _settings;
        }
    }

}
