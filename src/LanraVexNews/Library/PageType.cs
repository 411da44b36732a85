using EvriRen.Modules.LanraVexNews.LinkManager;

namespace EvriRen.Modules.LanraVexnews.Library
{
    /// <summary>
    /// The admin pages that the admin menus link to (AdminModuleBase), as the control keys that
    /// UrlResolve.GetUrl opens.
    /// </summary>
    public static class PageType
    {
        public const string CustomFieldsAdminCurrentPage = UrlResolve.CustomFieldsControlKey;
        public const string CustomFieldsGroupsAdminPage = UrlResolve.CustomFieldsTemplatesControlKey;
        public const string CurrencyAdminPage = UrlResolve.CurrencyManagerControlKey;
        public const string ExportImportAdminCurrentPage = UrlResolve.DataExportImportControlKey;
    }
}
