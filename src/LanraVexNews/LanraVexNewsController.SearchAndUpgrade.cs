using System;
using System.Collections.Generic;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Services.Search.Entities;

namespace EvriRen.Modules.LanraVexNews
{
    public partial class LanraVexNewsController : ModuleSearchBase, IUpgradeable, IPortable
    {
        /// <summary>
        /// Categories passed to DataAccess.LogException by the callers that name them.
        /// </summary>
        public enum ExceptionCategory
        {
            WepPConversion,
            TestimonialGetThumbnail
        }

        #region ModuleSearchBase Implementation

        /// <summary>
        /// Search documents of one module instance: its articles and their localized versions,
        /// then its categories and the articles of its category tree. Each part loads with its
        /// own queries and logs its own failure, leaving that part empty.
        /// </summary>
        public override IList<SearchDocument> GetModifiedSearchDocuments(ModuleInfo moduleInfo, DateTime beginDateUtc)
        {
            var settings = new ModuleSearchEntityInfo(moduleInfo.PortalID, moduleInfo.ModuleID);
            var articles = new SearchIndexContext(settings);
            var categories = new CategorySearchContext(settings);

            var searchDocuments = new List<SearchDocument>();
            searchDocuments.AddRange(articles.GetArticleSearchDocuments());
            searchDocuments.AddRange(articles.GetLocalizedArticleSearchDocuments());
            searchDocuments.AddRange(categories.GetCategorySearchDocuments());
            searchDocuments.AddRange(categories.BuildSearchDocuments());
            return searchDocuments;
        }

        #endregion

        #region IUpgradeable Implementation

        /// <summary>
        /// DNN calls this for each version the module upgrades to: a pending update of that version
        /// in the module's update table is marked done. The text returned goes to DNN's upgrade
        /// log: the version, or the error's message.
        /// </summary>
        public string UpgradeModule(string version)
        {
            try
            {
                if (DataAccess.RunUpdateCheck(version))
                    DataAccess.SaveFinisheadUpdate(version);
                return version;
            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, "UpgradeModule " + version, 1, new PortalSettings());
                return ex.Message;
            }
        }

        #endregion
    }
}
