/*
 * Builds the HTML for a news module's admin toolbar as an unordered list of links, each labelled
 * from a localized resource file. The publish, my-articles and settings items are always emitted,
 * while the categories, comments and statistics items depend on a permission flag or on the user
 * being an administrator. Most hrefs come from LinkManager.UrlResolve with an action query value,
 * and the settings link comes from Globals.NavigateURL. The caller gets the finished markup as one
 * string.
 */
using System.Text;

using DotNetNuke.Common;

using DotNetNuke.Entities.Users;

using DotNetNuke.Entities.Portals;

using DotNetNuke.Services.Localization;

using System.Collections.Generic;



namespace EvriRen.Modules.LanraVexNews

{
    public static class AdminTopButtons

    {

        public static string GenerateHTML(

            PortalSettings portalSettings,

            int moduleId,

            int tabId,

            UserInfo userInfo,

            bool categoryEditor,

            bool approveComments,

            bool dashboard,

            string socialParams,

            string newsRootPath,

            bool useAdminNoSkinUrl,

            string customResxFolder

        )

        {

            // Every label below is read from this resource file, whose location depends on
            // customResxFolder, so the same keys can be served from a custom folder.
            string resxFile = FrameworkHelpers.LocalizationHelper.GetResxFile("//App_LocalResources//AdminTopButtons.ascx", customResxFolder);



            // A superuser or member of the portal's administrator role gets every conditional
            // item, whatever the three permission flags say.
            bool isAdmin = userInfo.IsSuperUser || userInfo.IsInRole(portalSettings.AdministratorRoleName);



            StringBuilder sb = new StringBuilder();



            sb.AppendLine("<ul id=\"LanraVexnewsAdminButtons\" runat=\"server\" visible=\"False\" class=\"LanraVexnewsAdminOptions\">");

            // Each localized label fills the title, the aria-label and the link text, and
            // socialParams is passed as the only entry in the extra parameter list.
            sb.AppendLine(

                "<li class=\"newsAdminBtn\"><a title=\"" + Localization.GetString("PublishNewArticle", resxFile) + "\" aria-label=\"" + Localization.GetString("PublishNewArticle", resxFile) + "\"" +

                " href=\"" + LinkManager.UrlResolve.GetUrl(tabId, moduleId, "action=new", useAdminNoSkinUrl, new List<string>() { socialParams }) + "\">" +

                Localization.GetString("PublishNewArticle", resxFile) + "</a></li>"

            );



            sb.AppendLine(

                "<li class=\"articlesAdminBtn\"><a title=\"" + Localization.GetString("ManageMyArticles", resxFile) + "\" aria-label=\"" + Localization.GetString("ManageMyArticles", resxFile) + "\"" +

                " href=\"" + LinkManager.UrlResolve.GetUrl(tabId, moduleId, "action=myarticles", useAdminNoSkinUrl, new List<string>() { socialParams }) + "\">" +

                Localization.GetString("ManageMyArticles", resxFile) + "</a></li>");



            // For example, with categoryEditor false, the item is still added when isAdmin is
            // true, and it is left out only when both are false.
            if (categoryEditor || isAdmin)

            {

                sb.AppendLine(

                    "<li class=\"categoriesAdminBtn\"><a title=\"" + Localization.GetString("ManageCategories", resxFile) + "\" aria-label=\"" + Localization.GetString("ManageCategories", resxFile) + "\"" +

                    " href=\"" + LinkManager.UrlResolve.GetUrl(tabId, moduleId, "action=categories", useAdminNoSkinUrl, new List<string>() { socialParams }) + "\">" +

                    Localization.GetString("ManageCategories", resxFile) + "</a></li>");

            }

            // Comment moderation follows the same rule: the approveComments flag or admin status.
            if (approveComments || isAdmin)

            {

                sb.AppendLine(

                    "<li class=\"manageCommentsAdminBtn\"><a title=\"" + Localization.GetString("ManageComments", resxFile) + "\" aria-label=\"" + Localization.GetString("ManageComments", resxFile) + "\"" +

                    " href=\"" + LinkManager.UrlResolve.GetUrl(tabId, moduleId, "action=processcomments", useAdminNoSkinUrl, new List<string>() { socialParams }) + "\">" +

                    Localization.GetString("ManageComments", resxFile) + "</a></li>");

            }



            // The statistics item points at the dashboard action and needs the dashboard flag or
            // admin status.
            if (dashboard || isAdmin)

            {

                sb.AppendLine(

                    "<li class=\"statsAdminBtn\"><a title=\"" + Localization.GetString("Statistics", resxFile) + "\" aria-label=\"" + Localization.GetString("Statistics", resxFile) + "\"" +

                    " href=\"" + LinkManager.UrlResolve.GetUrl(tabId, moduleId ,"action=dashboard", useAdminNoSkinUrl, new List<string>() { socialParams }) + "\">" +

                    Localization.GetString("Statistics", resxFile) + "</a></li>");

            }



            // This href comes from Globals.NavigateURL with an empty control key, so it carries no
            // action value and ignores useAdminNoSkinUrl.
            sb.AppendLine(

                "<li class=\"settingsAdminBtn\"><a title=\"" + Localization.GetString("Settings", resxFile) + "\" aria-label=\"" + Localization.GetString("Settings", resxFile) + "\"" +

                " href=\"" + Globals.NavigateURL(tabId, "", socialParams) + "\">" +

                Localization.GetString("Settings", resxFile) + "</a></li>");



            sb.AppendLine("</ul>");



            // AppendLine ends each item with a line break, so the list spans several lines.
            return sb.ToString();

        }

    }

}
