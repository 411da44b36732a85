/*
 * Defines the private data shapes that the news controller's search indexing works with, and loads
 * one module's search settings from the database. ArticleIndexInfo and ArticleSearchInfo each
 * carry one article. The first holds cleaned body text and custom-field strings; the second holds
 * a summary, the body and a locale code. ModuleSearchEntityInfo is built for one portal and
 * module: its constructor reads the settings row and category IDs over SQL, then works out whether
 * results are filtered by category and which tab and module results open in. SearchIndexContext
 * keeps article lists alongside those settings.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Web.Security;
using System.Web.UI;

using DotNetNuke.Entities.Users;
using DotNetNuke.Services.Scheduling;
using DotNetNuke.Services.Search.Entities;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Services.Tokens;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;
using DotNetNuke.Security;

using DotNetNuke.Common.Utilities;
using DotNetNuke.Common;
using DotNetNuke.Entities.Host;
using System.Linq;
using DotNetNuke.Services.FileSystem;

#endregion
namespace EvriRen.Modules.LanraVexNews
{
    public partial class LanraVexNewsController : ModuleSearchBase, IUpgradeable, IPortable
    {
        #region Article Data Classes

        /// <summary>
        /// One article as gathered for indexing. The parameterless constructor allows building it
        /// with property initializers, and the other constructor sets every property in a single
        /// call.
        /// </summary>
        private sealed class ArticleIndexInfo
        {
            public int ArticleID { get; set; }
            public bool Approved { get; set; }
            /// <summary>
            /// Nullable, so an article can carry no user at all.
            /// </summary>
            public int? UserID { get; set; }
            public string Title { get; set; }
            public string SubTitle { get; set; }
            public string CleanArticleData { get; set; }
            public string SimpleCF { get; set; }
            public string MultiCF { get; set; }
            public string Tags { get; set; }
            public DateTime PublishDate { get; set; }

            public ArticleIndexInfo() { }
            public ArticleIndexInfo(int articleID, bool approved, int? userID, string title, string subTitle, string cleanArticleData, string simpleCF, string multiCF, string tags, DateTime publishDate)
            {
                this.ArticleID = articleID;
                this.Approved = approved;
                this.UserID = userID;
                this.Title = title;
                this.SubTitle = subTitle;
                this.CleanArticleData = cleanArticleData;
                this.SimpleCF = simpleCF;
                this.MultiCF = multiCF;
                this.Tags = tags;
                this.PublishDate = publishDate;
            }
        }

        /// <summary>
        /// Per-locale form of an article. It has the same identity, approval, user, tag and date
        /// fields as ArticleIndexInfo, but carries Summary and Article text together with the
        /// LocaleCode they belong to.
        /// </summary>
        private sealed class ArticleSearchInfo
        {
            public int ArticleID { get; set; }
            public bool Approved { get; set; }
            public int? UserID { get; set; }
            public string Title { get; set; }
            public string SubTitle { get; set; }
            public string Summary { get; set; }
            public string Article { get; set; }
            public string LocaleCode { get; set; }
            public string Tags { get; set; }
            public DateTime PublishDate { get; set; }
        }

        #endregion

        #region ModuleSearchInfo Class

        /// <summary>
        /// Adds a locale code to the base content fields, so that one search entry can be tied to a
        /// language.
        /// </summary>
        private class ModuleSearchInfo : ModuleSearchContentInfo
        {

            #region Public Properties

            public string LocaleCode { get; set; }

            #endregion

        }

        #endregion

        #region ModuleSearchContentInfo Class

        /// <summary>
        /// Base shape of a search entry: an Id plus name, description and the text to be indexed.
        /// </summary>
        private class ModuleSearchContentInfo
        {

            #region Public Properties

            public int Id { get; set; }

            public string Name { get; set; }

            public string Description { get; set; }

            public string SearchableText { get; set; }

            #endregion

        }

        #endregion

        #region Search Entities

        /// <summary>
        /// Search settings for one module instance, exposed through ISearchIndexSettings.
        /// Everything is filled in during construction, from database reads followed by derivation
        /// steps.
        /// </summary>
        private class ModuleSearchEntityInfo : ISearchIndexSettings
        {
            public int ModuleId { get; set; }
            public int PortalId { get; set; }
            public bool IsModuleSearchable { get; set; }
            public bool AutoAddChildCategories { get; set; }
            public bool ArticlePMSource { get; set; }
            public bool ShowAllCategories { get; set; }
            public bool ShowArticles { get; set; }
            public bool ShowOnlyEvents { get; set; }
            public bool GetAlreadyIndexedContent { get; set; }
            public string WhereToOpen { get; set; }
            public int WhereToOpenModuleId { get; set; }
            public int WhereToOpenTabId { get; set; }
            public bool WhereToOpenIsValid { get; set; }
            public List<int> CategoriesList { get; set; }
            public bool ChangeTitle { get; set; }
            public bool UseANDOperatorByCategory { get; set; }
            public int TotalNumberOfPosts { get; set; }

            // The names the search classes read these values by: results open in the WhereToOpen
            // module when it is valid, and the categories filter when FilterByCategories is set.
            public bool UseSourceModule { get { return WhereToOpenIsValid; } set { WhereToOpenIsValid = value; } }
            public int SourceModuleId { get { return WhereToOpenModuleId; } set { WhereToOpenModuleId = value; } }
            /// <summary>
            /// Unlike the neighbouring properties, this is a value of its own rather than an alias;
            /// the constructor sets it to the same portal as PortalId.
            /// </summary>
            public int SourcePortalId { get; set; }
            public bool FilterByCategories { get { return ChangeTitle; } set { ChangeTitle = value; } }
            public List<int> CategoryIds { get { return CategoriesList; } set { CategoriesList = value; } }

            /// <summary>
            /// Defaults are set first, so a missing settings row or a failed read still leaves a
            /// usable object.
            /// </summary>
            public ModuleSearchEntityInfo(int PortalId, int ModuleId)
            {
                this.PortalId = PortalId;
                this.SourcePortalId = PortalId;
                this.ModuleId = ModuleId;
                this.IsModuleSearchable = false;
                this.AutoAddChildCategories = false;
                this.ArticlePMSource = false;
                this.ShowAllCategories = false;
                this.ShowArticles = false;
                this.ShowOnlyEvents = false;
                this.GetAlreadyIndexedContent = false;
                this.WhereToOpen = string.Empty;
                this.WhereToOpenModuleId = 0;
                this.WhereToOpenTabId = 0;
                this.WhereToOpenIsValid = false;
                this.CategoriesList = new List<int>();
                this.ChangeTitle = false;
                // This is the one flag that defaults to true, and it stays true when no settings
                // row is found.
                this.UseANDOperatorByCategory = true;
                this.TotalNumberOfPosts = 0;

                // The owner and qualifier prefix is concatenated into the table names, while the
                // portal and module values travel as typed SQL parameters.
                var ownerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();

                var query = @"SELECT * FROM " + ownerAndQualifier + @"GarleRio_Settings WHERE PortalID = @PortalID AND ModuleID = @ModuleID;
                            SELECT * FROM " + ownerAndQualifier + @"GarleRioModuleCategories WHERE ModuleID = @ModuleID;
                            SELECT ModuleInstanceID FROM " + ownerAndQualifier + @"GarleRio_ModuleInstances WHERE ModuleID = @ModuleID;";

                // Any exception is logged and swallowed. The object keeps its defaults and the
                // derivation steps below still run.
                try
                {
                    using (var conn = QuasaRiaConnectionManager.GetDBConnection())
                    using (var cmd = new SqlCommand(query, conn))
                    {
                        cmd.Parameters.Add("@PortalID", System.Data.SqlDbType.Int).Value = PortalId;
                        cmd.Parameters.Add("@ModuleID", System.Data.SqlDbType.Int).Value = ModuleId;

                        using (var rdr = cmd.ExecuteReader())
                        {
                            // Only the first settings row is read, even if the query returns
                            // several.
                            if (rdr.HasRows)
                            {
                                rdr.Read();
                                this.IsModuleSearchable = Convert.ToBoolean(rdr["IsModuleSearchable"]);
                                this.WhereToOpen = rdr["WhereToOpen"].ToString();
                                this.AutoAddChildCategories = Convert.ToBoolean(rdr["AutoAddChildCategories"]);
                                this.ArticlePMSource = Convert.ToBoolean(rdr["ArticlePMSource"]);
                                this.ShowAllCategories = Convert.ToBoolean(rdr["ShowCategories"]);
                                this.ShowArticles = Convert.ToBoolean(rdr["ShowArticles"]);
                                this.ShowOnlyEvents = Convert.ToBoolean(rdr["ShowOnlyEvent"]);
                                this.GetAlreadyIndexedContent = Convert.ToBoolean(rdr["GetAlreadyIndexedContent"]);
                                this.UseANDOperatorByCategory = Convert.ToBoolean(rdr["UseANDOperatorByCategory"]);
                                this.TotalNumberOfPosts = Convert.ToInt32(rdr["TotalNumberOfPosts"]);
                            }
                            // NextResult moves to the category result set. IDs are appended in
                            // reader order, and duplicates are kept.
                            if (rdr.NextResult() && rdr.HasRows)
                            {
                                while (rdr.Read())
                                {
                                    this.CategoriesList.Add(Convert.ToInt32(rdr["CategoryID"]));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    DataAccess.LogException(ex, "ModuleSearchEntityInfo", 1, new PortalSettings());
                }

                // Category filtering is switched on unless the list is empty or holds only the
                // portal ID. For example, with PortalId 0, the list [0] leaves it off, while [5]
                // or [0, 5] turns it on.
                if (this.CategoriesList.Count > 0)
                {
                    if (this.CategoriesList.Count == 1)
                    {
                        if (this.CategoriesList[0] != PortalId)
                        {
                            this.ChangeTitle = true;
                        }
                    }
                    else
                    {
                        this.ChangeTitle = true;
                    }
                }

                // WhereToOpen is read as "tab-module". For example, "12-345" gives tab 12 and
                // module 345. "12-" splits into one entry because empty parts are dropped, so it
                // is skipped, and "0-5" fails the positive-ID check.
                if (!string.IsNullOrEmpty(this.WhereToOpen) && this.WhereToOpen.Contains("-"))
                {
                    var splittedString = this.WhereToOpen.Split("-".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

                    if (splittedString.Length > 1)
                    {
                        int modID;
                        int tabID;

                        // The first part is taken as the tab ID and the second as the module ID.
                        // Both must parse and be greater than zero before anything is stored.
                        if (int.TryParse(splittedString[0], out tabID)
                            && int.TryParse(splittedString[1], out modID)
                            && tabID > 0 && modID > 0)
                        {
                            this.WhereToOpenModuleId = modID;
                            this.WhereToOpenTabId = tabID;
                            this.WhereToOpenIsValid = true;
                        }
                    }
                }

                // When no usable target was parsed, or the text was empty, results open in this
                // module itself on its own tab.
                if (this.WhereToOpenModuleId == 0)
                {
                    ModuleInfo myModule = new ModuleController().GetModule(ModuleId, Null.NullInteger);

                    this.WhereToOpenModuleId = myModule.ModuleID;
                    this.WhereToOpenTabId = myModule.TabID;
                    this.WhereToOpenIsValid = true;
                }
                else
                {
                    // Verify Module existance
                    ModuleInfo myModule = new ModuleController().GetModule(this.WhereToOpenModuleId, Null.NullInteger);
                    // If the target module cannot be found, only the valid flag is cleared; the
                    // parsed tab and module IDs keep their values.
                    if (myModule == null)
                    {
                        this.WhereToOpenIsValid = false;
                    }
                }
            }
        }

        #endregion

        #region Search Index Context

        private sealed partial class SearchIndexContext
        {
            /// <summary>
            /// Article rows and their localized forms, held together with the module settings that
            /// apply to them.
            /// </summary>
            public readonly List<ArticleIndexInfo> Articles;
            public readonly List<ArticleSearchInfo> LocalizedArticles;
            private readonly ModuleSearchEntityInfo _settings;
        }

        #endregion
    }
}
