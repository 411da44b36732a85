/*
 * Base class for admin pages that adds HTML-building helpers: a flash message box and two admin
 * navigation menus. Each menu method reads the "dnnprintmode" query value, lowercases it, and maps
 * it to an enum value that picks the highlighted entry, falling back to a default when the value
 * is missing or unknown. It then writes a ul with one li per entry, where each link comes from
 * UrlResolve.GetUrl with TabId, ModuleId, a page type, the useAdminNoSkinUrl flag and that entry's
 * dnnprintmode value. Link text comes from _ with a fixed key.
 */
using System;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Host;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Entities.Users;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Security.Permissions;
using DotNetNuke.Services.Localization;
using DotNetNuke.Security.Roles;
using DotNetNuke.Framework;
using CustomFields = EvriRen.Modules.LanraVexNews.CustomFields;

using EvriRen.Modules.LanraVexNews.LinkManager;
using System.Collections.Generic;

namespace EvriRen.Modules.LanraVexnews.Library
{
    public class AdminModuleBase : EvriRen.Modules.LanraVexNews.Library.Core.NewsBase
    {
        /// <summary>
        /// Flash message
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public string FlashMessage(string key)
        {
            // Wraps the text that _ returns for key in a div with the success and flash-message
            // classes; the result is returned as a string, not written out.
            return "<div class=\"te-success te-flash-message\">" + _(key) + "</div>";
        }

        /// <summary>
        /// Get Custom Field Main Navigation
        /// </summary>
        /// <param name="httpRequest"></param>
        /// <param name="useAdminNoSkinUrl"></param>
        /// <returns></returns>
        public string GetCustomFieldMainNavigation(HttpRequest httpRequest, bool useAdminNoSkinUrl)
        {
            // Add is highlighted when dnnprintmode is missing or matches no case below.
            CustomFields.CustomFieldsAdminPageType currentAdminPage = CustomFields.CustomFieldsAdminPageType.Add;

            // The null check keeps ToString from throwing when the parameter is absent.
            if (httpRequest.QueryString["dnnprintmode"] != null)
            {
                // Lowercasing makes the match case-insensitive: "?dnnprintmode=Group" becomes
                // "group" and selects Group, and the ImportExport link's
                // "dnnprintmode=ImportExport" becomes "importexport".
                switch (httpRequest.QueryString["dnnprintmode"].ToString().ToLower())
                {
                    case "add":
                        currentAdminPage = EvriRen.Modules.LanraVexNews.CustomFields.CustomFieldsAdminPageType.Add;
                        break;
                    case "edit":
                        currentAdminPage = EvriRen.Modules.LanraVexNews.CustomFields.CustomFieldsAdminPageType.Edit;
                        break;
                    case "group":
                        currentAdminPage = EvriRen.Modules.LanraVexNews.CustomFields.CustomFieldsAdminPageType.Group;
                        break;
                    case "currency":
                        currentAdminPage = EvriRen.Modules.LanraVexNews.CustomFields.CustomFieldsAdminPageType.Currency;
                        break;
                    case "importexport":
                        currentAdminPage = EvriRen.Modules.LanraVexNews.CustomFields.CustomFieldsAdminPageType.ImportExport;
                        break;
                }
            }

            var mainMenu = new StringBuilder();
            // Only the selected li gets this class attribute; the others get an empty string and
            // render as "<li >".
            const string liItemSelected = "class=\"te-admin-menu-item-selected\"";

            mainMenu.AppendLine("<ul class=\"te-admin-menu\"><!--start navigation-->");

            // Each entry's link carries the dnnprintmode value that maps back to its own page
            // type, so following it makes that entry the highlighted one on the next request.
            mainMenu.AppendLine("<li " + ((currentAdminPage == CustomFields.CustomFieldsAdminPageType.Add) ? liItemSelected : "") + "><a id=\"btnOpenAddPanel\" href=\"" + UrlResolve.GetUrl(TabId, ModuleId, PageType.CustomFieldsAdminCurrentPage, useAdminNoSkinUrl, new List<string> { "dnnprintmode=add" }) + "\">" + _("AddNewItem") + "</a></li>");
            mainMenu.AppendLine("<li " + ((currentAdminPage == CustomFields.CustomFieldsAdminPageType.Edit) ? liItemSelected : "") + "><a id=\"btnOpenEditPanel\" href=\"" + UrlResolve.GetUrl(TabId, ModuleId, PageType.CustomFieldsAdminCurrentPage, useAdminNoSkinUrl, new List<string> { "dnnprintmode=edit" }) + "\">" + _("Edit") + "</a></li>");
            // Groups and ImportExport both link to PageType.CustomFieldsGroupsAdminPage and differ
            // only by their dnnprintmode value; Currency links to PageType.CurrencyAdminPage, and
            // Add and Edit to PageType.CustomFieldsAdminCurrentPage.
            mainMenu.AppendLine("<li " + ((currentAdminPage == CustomFields.CustomFieldsAdminPageType.Group) ? liItemSelected : "") + "><a id=\"btnOpenManageGroupsPanel\" href=\"" + UrlResolve.GetUrl(TabId, ModuleId, PageType.CustomFieldsGroupsAdminPage, useAdminNoSkinUrl, new List<string> { "dnnprintmode=group" }) + "\">" + _("ManageGroups") + "</a></li>");
            mainMenu.AppendLine("<li " + ((currentAdminPage == CustomFields.CustomFieldsAdminPageType.Currency) ? liItemSelected : "") + "><a id=\"btnOpenManageCurrencyPanel\" href=\"" + UrlResolve.GetUrl(TabId, ModuleId, PageType.CurrencyAdminPage, useAdminNoSkinUrl, new List<string> { "dnnprintmode=currency" }) + "\">" + _("ManageCurrency") + "</a></li>");
            mainMenu.AppendLine("<li " + ((currentAdminPage == CustomFields.CustomFieldsAdminPageType.ImportExport) ? liItemSelected : "") + "><a id=\"btnOpenImportExportPanel\" href=\"" + UrlResolve.GetUrl(TabId, ModuleId, PageType.CustomFieldsGroupsAdminPage, useAdminNoSkinUrl, new List<string> { "dnnprintmode=ImportExport" }) + "\">" + _("ImportExport") + "</a></li>");

            mainMenu.AppendLine("</ul>");

            // Returns the finished menu as one HTML string with a line break after each appended
            // line.
            return mainMenu.ToString();
        }

        /// <summary>
        /// Get ExportImport Main Navigation
        /// </summary>
        /// <param name="httpRequest"></param>
        /// <param name="useAdminNoSkinUrl"></param>
        /// <returns></returns>
        public string GetExportImportMainNavigation(HttpRequest httpRequest, bool useAdminNoSkinUrl)
        {
            // Import is highlighted when dnnprintmode is missing or unrecognized, as well as when
            // it says "import".
            ExportImportAdminPageType currentAdminPage = ExportImportAdminPageType.Import;

            if (httpRequest.QueryString["dnnprintmode"] != null)
            {
                // "ImportExcel" or "IMPORTEXCEL" both lowercase to "importexcel" and select
                // ImportExcel.
                switch (httpRequest.QueryString["dnnprintmode"].ToString().ToLower())
                {
                    case "export":
                        currentAdminPage = ExportImportAdminPageType.Export;
                        break;
                    case "import":
                        currentAdminPage = ExportImportAdminPageType.Import;
                        break;
                    case "importexcel":
                        currentAdminPage = ExportImportAdminPageType.ImportExcel;
                        break;
                }
            }

            var mainMenu = new StringBuilder();
            const string liItemSelected = "class=\"te-admin-menu-item-selected\"";

            mainMenu.AppendLine("<ul class=\"te-admin-menu\"><!--start navigation-->");

            // The Import entry's text comes from _("Help"), and its link sends "Import", which
            // lowercases back to "import". All three entries link to
            // PageType.ExportImportAdminCurrentPage, so only dnnprintmode tells them apart.
            mainMenu.AppendLine("<li " + ((currentAdminPage == ExportImportAdminPageType.Import) ? liItemSelected : "") + "><a id=\"btnOpenImportPanel\" href=\"" + UrlResolve.GetUrl(TabId, ModuleId, PageType.ExportImportAdminCurrentPage, useAdminNoSkinUrl, new List<string> { "dnnprintmode=Import" }) + "\">" + _("Help") + "</a></li>");
            mainMenu.AppendLine("<li " + ((currentAdminPage == ExportImportAdminPageType.ImportExcel) ? liItemSelected : "") + "><a id=\"btnOpenImportExcelPanel\" href=\"" + UrlResolve.GetUrl(TabId, ModuleId, PageType.ExportImportAdminCurrentPage, useAdminNoSkinUrl, new List<string> { "dnnprintmode=importexcel" }) + "\">" + _("ImportCSV") + "</a></li>");
            mainMenu.AppendLine("<li " + ((currentAdminPage == ExportImportAdminPageType.Export) ? liItemSelected : "") + "><a id=\"btnOpenExportPanel\" href=\"" + UrlResolve.GetUrl(TabId, ModuleId, PageType.ExportImportAdminCurrentPage, useAdminNoSkinUrl, new List<string> { "dnnprintmode=export" }) + "\">" + _("Export") + "</a></li>");

            mainMenu.AppendLine("</ul>");

            return mainMenu.ToString();
        }

        /// <summary>
        /// Names the three entries of the export/import menu; GetExportImportMainNavigation
        /// compares against these to choose the highlighted item.
        /// </summary>
        public enum ExportImportAdminPageType
        {
            Export,
            Import,
            ImportExcel
        }
    }
}
