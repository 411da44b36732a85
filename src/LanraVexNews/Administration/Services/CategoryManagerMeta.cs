/*
 * Gathers in one response everything the category manager screen needs: the inherited category
 * list, localized link-type options, the portal's pages as id and name pairs, the default language
 * and the other locales. The PortalSettings constructor fills in everything except the category
 * list. The two-argument constructor runs that constructor first and then copies in the list from
 * an existing response.
 */
using EvriRen.Modules.LanraVexNews.Categories;
using System.Collections.Generic;
using System.Runtime.Serialization;
using EvriRen.Modules.LanraVexNews.Administration.Services;

namespace EvriRen.Modules.LanraVexnews.Administration.Services
{
    [DataContract(Name = "categoryManagerMeta")]
    public class CategoryManagerMeta : CategoryListResponse
    {
        [DataMember(Name = "portalTabs")]
        public List<KeyValueItem> PortalTabs { get; set; }
        [DataMember(Name = "defaultPortalLanguage")]
        public string DefaultPortallanguage { get; set; }
        [DataMember(Name = "categoryLinkTypeOptions")]
        public List<KeyValueItem> CategoryLinkTypeOptions;
        [DataMember(Name = "locales")]
        public List<KeyValueItem> Locales { get; set; }
        /// <summary>
        /// Runs the single-argument constructor first, then assigns the same list reference from
        /// the given response.
        /// </summary>
        public CategoryManagerMeta(DotNetNuke.Entities.Portals.PortalSettings portalSettings, CategoryListResponse categoryListResponse) : this(portalSettings)
        {
            this.CategoryDtoList = categoryListResponse.CategoryDtoList;
        }

        public CategoryManagerMeta(DotNetNuke.Entities.Portals.PortalSettings portalSettings)
        {
            //get standard category selection options
            this.CategoryLinkTypeOptions = EvriRen.Modules.LanraVexNews.FrameworkHelpers.EnumHelper.ConvertToLocalizedList<CategoryLinkType>("CategoryLinkType");

            //get portal tabs
            var portalTabsAsTabInfo = DotNetNuke.Entities.Tabs.TabController.GetPortalTabs(DotNetNuke.Entities.Tabs.TabController.GetTabsBySortOrder(portalSettings.PortalId, portalSettings.DefaultLanguage, true), DotNetNuke.Common.Utilities.Null.NullInteger, false, string.Empty, true, false, false, true, false);
            // Each page's key is its tab id as a string, the same numeric form CategoryDto stores
            // for page links. Its value is the indented tab name, so the hierarchy shows in a
            // dropdown.
            this.PortalTabs = new List<KeyValueItem>();
            foreach (var tabAsTabInfo in portalTabsAsTabInfo)
            {
                this.PortalTabs.Add(new KeyValueItem { Key = tabAsTabInfo.TabID.ToString(), Value = tabAsTabInfo.IndentedTabName });
            }

            //get default language
            this.DefaultPortallanguage = portalSettings.DefaultLanguage;

            //get locales
            var locales = new DotNetNuke.Services.Localization.LocaleController().GetLocales(portalSettings.PortalId);
            this.Locales = new List<KeyValueItem>();
            foreach (var locale in locales.Values)
            {
                // Skips the default language, so Locales holds only the extra languages. For
                // example, with default en-US and locales en-US and de-DE, only de-DE is listed.
                if (portalSettings.DefaultLanguage != locale.Code) this.Locales.Add(new KeyValueItem { Key = locale.Code, Value = locale.Text });
            }
        }
    }
}
