/*
 * Returns the news categories the current user may see in one module as UTF-8 JSON text. Portal
 * settings feed the module settings, both feed the permission lookup, and all of them filter the
 * category query.
 */
using System;
using System.Collections.Generic;
using System.Web;
using EvriRen.Modules.LanraVexNews.Categories;
using EvriRen.Modules.LanraVexNews;
using EvriRen.Modules.LanraVexnews.Library;

namespace EvriRen.Modules.LanraVexNews.Categories.Services
{
    public class GetCategories : HttpHandlerBase
    {
        protected override void Process_Request(HttpContext context)
        {
            context.Response.ContentType = "text/plain";
            context.Response.ContentEncoding = System.Text.Encoding.UTF8;

            // Stops before any lookup, answering with a fixed text marker instead of JSON.
            if (!validBaseParameters)
            {
                context.Response.Write("invalid_parms");
                return;
            }

            try
            {
                SettingsController settingsController = new SettingsController();
                SettingsController.NewsPortalSettings newsPortalSettings = settingsController.GetPortalSettings(portalId);
                // Module settings are read through the portal settings, so the portal lookup must
                // come first.
                SettingsController.NewsModuleSettings newsModuleSettings = settingsController.GetModuleSettings(newsPortalSettings, moduleId);

                PermissionsController permissionsController = new PermissionsController();
                PermissionsController.Permissions permissions = permissionsController.GetPermissions(portalSettings, userInfo, newsModuleSettings);

                List<Category> allCategories = CategoryController.CategoriesForControlBindByPermissions(userInfo, portalSettings, newsModuleSettings, permissions, string.Empty);
                // Levels are fixed on the already filtered list, just before serializing.
                CategoryController.FixCategoryLevels(allCategories);

                //.Display the data from the categories.
                context.Response.Write(JsonHelper.Serialize(allCategories));
            }
            catch (Exception exc)
            {
                // A failure is only logged, so the client gets no JSON and no error text.
                DataAccess.LogException(exc, "GetCategories.ashx", 1, portalSettings);
            }
        }
    }
}
