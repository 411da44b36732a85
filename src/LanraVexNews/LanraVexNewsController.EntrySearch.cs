/*
 * Turns the articles a nested CategorySearchContext has collected into DNN SearchDocument objects
 * for site search. Each article yields one document whose unique key, title, description, body and
 * query string come from the article and from the context's settings. The settings choose the
 * source: a separate source portal and module, or this module with portal 0 in the key.
 * ISearchIndexSettings lists the indexing options such settings expose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Services.Search.Entities;

namespace EvriRen.Modules.LanraVexNews
{
    public partial class LanraVexNewsController : ModuleSearchBase, IUpgradeable, IPortable
    {
        private sealed partial class CategorySearchContext
        {
            /// -----------------------------------------------------------------------------
            /// <summary>
            /// Transforms the collected articles into search documents.
            /// </summary>
            /// -----------------------------------------------------------------------------
            public List<SearchDocument> BuildSearchDocuments()
            {
                // Created before the try so the method returns a list, possibly empty, even when
                // building throws.
                var searchDocs = new List<SearchDocument>();

                try
                {
                    // With a source module, the key and link use SourcePortalId and
                    // SourceModuleId. Article 7 in locale en-US, with source portal 2 and module
                    // 15, gets key "entry_7_portal_2_module_15_loc_en-US" and query string
                    // starting "mid=15&EntryId=7". A null or empty description becomes an empty
                    // string; any other description is HTML-decoded. ModifiedTimeUtc is the
                    // current time at each build.
                    if (_settings.UseSourceModule)
                    {
                        searchDocs.AddRange(
                            from article in Articles select new SearchDocument { UniqueKey = string.Concat("entry_", article.Id, "_portal_", _settings.SourcePortalId, "_module_", _settings.SourceModuleId, "_loc_", article.LocaleCode), PortalId = _settings.PortalId, Title = article.Name, Description = string.IsNullOrEmpty(article.Description) ? string.Empty : HttpUtility.HtmlDecode(article.Description), Body = article.SearchableText, QueryString = string.Concat("mid=", _settings.SourceModuleId, "&EntryId=", article.Id, "&amp;ptitle=", StringHelpers.CleanNameForURLQuery(article.Name)), ModifiedTimeUtc = DateTime.UtcNow });
                    }
                    else
                    {
                        // Without a source module, the key uses a literal portal 0 and ModuleId:
                        // article 7 in module 42 gets "entry_7_portal_0_module_42_loc_en-US", and
                        // the link starts "mid=42".
                        searchDocs.AddRange(
                            from article in Articles select new SearchDocument { UniqueKey = string.Concat("entry_", article.Id, "_portal_", 0, "_module_", _settings.ModuleId, "_loc_", article.LocaleCode), PortalId = _settings.PortalId, Title = article.Name, Description = string.IsNullOrEmpty(article.Description) ? string.Empty : HttpUtility.HtmlDecode(article.Description), Body = article.SearchableText, QueryString = string.Concat("mid=", _settings.ModuleId, "&EntryId=", article.Id, "&amp;ptitle=", StringHelpers.CleanNameForURLQuery(article.Name)), ModifiedTimeUtc = DateTime.UtcNow });
                    }
                }
                catch (Exception ex)
                {
                    // The exception is logged under "Search Indexing" with a new PortalSettings
                    // object and is not rethrown.
                    DataAccess.LogException(ex, "Search Indexing", 1, new PortalSettings());
                }
                // On failure this is whatever the list held when the exception was caught.
                return searchDocs;
            }
        }

        /// <summary>
        /// Gettable and settable indexing options; BuildSearchDocuments reads only UseSourceModule,
        /// SourcePortalId, SourceModuleId, ModuleId and PortalId from its settings.
        /// </summary>
        private interface ISearchIndexSettings
        {
            int ModuleId { get; set; }

            int PortalId { get; set; }

            bool IsModuleSearchable { get; set; }

            bool AutoAddChildCategories { get; set; }

            bool ArticlePMSource { get; set; }

            bool ShowAllCategories { get; set; }

            bool ShowArticles { get; set; }

            bool ShowOnlyEvents { get; set; }

            bool GetAlreadyIndexedContent { get; set; }

            /// <summary>
            /// When true, search keys and links point at SourcePortalId and SourceModuleId instead
            /// of this module.
            /// </summary>
            bool UseSourceModule { get; set; }

            string WhereToOpen { get; set; }

            int SourcePortalId { get; set; }

            int SourceModuleId { get; set; }

            bool FilterByCategories { get; set; }

            List<int> CategoryIds { get; set; }
        }
    }
}
