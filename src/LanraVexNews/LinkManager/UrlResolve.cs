/*
 * Builds module page URLs for a DotNetNuke tab, with one public constant for each control key the
 * module can route to. Each specialised builder first puts its own id parameter into the caller's
 * list, then hands off to the five-argument GetUrl. That overload makes sure a mid parameter for
 * the module is present, folds the add and edit article keys into one shared key, and calls
 * NavigateURL. It then passes the result to AppendSkinAndContainerRootSrcs, unless
 * useAdminNoSkinUrl is false and the key is one of the three that keep the page skin.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Web;

using DotNetNuke.Services.Localization;
using System.Web.UI.HtmlControls;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Users;
using DotNetNuke.Security;
using DotNetNuke.Security.Roles;

namespace EvriRen.Modules.LanraVexNews.LinkManager
{
	public static class UrlResolve
	{
		/// <summary>
		/// Control keys are compared by exact string equality in GetUrl; AddNewArticle and
		/// EditArticle never reach NavigateURL themselves but are replaced by AddEditArticle.
		/// </summary>
		public const string AddNewArticleControlKey = "AddNewArticle";
		public const string EditArticleControlKey = "EditArticle";
		public const string ApproveCommentsControlKey = "ApproveComments";
		public const string CustomFieldsTemplatesControlKey = "CustomFieldsTemplates";
		public const string CustomFieldsControlKey = "CustomFields";
        public const string CurrencyManagerControlKey = "CurrencyManager";
		public const string TemplatesEditorControlKey = "TemplatesEditor";
		public const string ArticleEditorControlKey = "ArticleEditor";
		public const string EventManagerControlKey = "EventManager";
		public const string AuthorProfilesControlKey = "AuthorProfiles";
		public const string CategoryEditorControlKey = "CategoryEditor";
        public const string TagEditorControlKey = "TagEditor";
		public const string EditSettingsControlKey = "EditSettings";
		public const string TokenEditorControlKey = "TokenEditor";
		public const string GeneralSettingsControlKey = "GeneralSettings";
        public const string RSSImportControlKey = "RSSImport";
        public const string NotificationsControlKey = "Notifications";
        public const string CrossPortalSharingControlKey = "CrossPortalSharing";
		public const string ApiConnectionControlKey = "ApiConnection";
		public const string DataExportImportControlKey = "DataExportImport";
        /// <summary>
        /// The value is lowercase. With AddEditArticle and Settings, it is one of the three keys
        /// that GetUrl leaves without the skin values when useAdminNoSkinUrl is false.
        /// </summary>
        public const string ActivateControlKey = "activate";
        public const string DashboardControlKey = "Dashboard";
        public const string WorkflowEditorControlKey = "WorkflowEditor";
        public const string EditControlKey = "Edit";
        public const string SettingsControlKey = "Settings";
        public const string AddEditArticleControlKey = "AddEditArticle";




        /// <summary>
        /// Chooses the separator by whether the URL already carries &amp;viewsource. If it does,
        /// the skin and container values are appended with &amp;; otherwise the first one is
        /// introduced with ?, so in that case the input is expected to have no query string. Both
        /// paths point at the XMLSkin and XMLContainer controls under the root skin and container
        /// folders, encoded with QueryStringEncode.
        /// </summary>
        private static string AppendSkinAndContainerRootSrcs(string urlString)
        {
            // Check if the requested Url is in ViewSource mode
            if (urlString.Contains("&viewsource"))
            {
                // ViewSource Mode must begin with &viewsource
                return urlString + "&SkinSrc=" + DotNetNuke.Common.Globals.QueryStringEncode(DotNetNuke.UI.Skins.SkinController.RootSkin + "/XMLSkin/XMLSkin.ascx") + "&ContainerSrc=" + DotNetNuke.Common.Globals.QueryStringEncode(DotNetNuke.UI.Skins.SkinController.RootContainer + "/XmlContainer/XMLContainer.ascx");
            }
            else
            {
                // Render Mode must begin with ?SkinSrc=
                return urlString + "?SkinSrc=" + DotNetNuke.Common.Globals.QueryStringEncode(DotNetNuke.UI.Skins.SkinController.RootSkin + "/XMLSkin/XMLSkin.ascx") + "&ContainerSrc=" + DotNetNuke.Common.Globals.QueryStringEncode(DotNetNuke.UI.Skins.SkinController.RootContainer + "/XmlContainer/XMLContainer.ascx");
            }
        }

        public static string GetUrl(int tabId, int moduleId, string controlKey, bool useAdminNoSkinUrl)
        {
            // Passing null makes the full overload build a fresh list holding only the mid
            // parameter.
            return GetUrl(tabId, moduleId, controlKey, useAdminNoSkinUrl, null);
        }

		        public static string GetUrl(int tabId, int moduleId, string controlKey, bool useAdminNoSkinUrl, List<string> additionalParameters)
		        {
			        string urlString;


			        // The list the caller passes is changed in place, with mid added or inserted
			        // at the front, so a reused list keeps it for later calls. The duplicate check
			        // is an exact string match, so mid=12 anywhere in the list prevents a second
			        // copy.
			        if(additionalParameters == null)
			        {
				        additionalParameters = new List<string>() {"mid=" + moduleId.ToString()};
			        }
			        else if(additionalParameters.Count == 0)
			        {
				        additionalParameters.Add("mid=" + moduleId.ToString());
			        }
			        else if(!additionalParameters.Contains("mid=" + moduleId.ToString()))
			        {
				        additionalParameters.Insert(0, "mid=" + moduleId.ToString());
			        }


			        // The remapping happens before both NavigateURL and the skin check, so add and
			        // edit article links share one control and fall under the AddEditArticle
			        // exemption.
			        if(controlKey == AddNewArticleControlKey || controlKey == EditArticleControlKey)
			        {
				        controlKey = AddEditArticleControlKey;
			        }

			
			        urlString = DotNetNuke.Common.Globals.NavigateURL(tabId, controlKey, additionalParameters.ToArray());


			        // Because && binds tighter than ||, the skin is skipped only when
			        // useAdminNoSkinUrl is false and the key is AddEditArticle, activate or
			        // Settings. Example: tab 5, module 12, EditSettings and false give
			        // NavigateURL(5, EditSettings, [mid=12]) plus the skin values; EditArticle and
			        // false give the AddEditArticle URL with no skin values.
			        if(useAdminNoSkinUrl || controlKey != AddEditArticleControlKey && controlKey != ActivateControlKey && controlKey != SettingsControlKey)
			        {
				        urlString = AppendSkinAndContainerRootSrcs(urlString);
			        }

			        return urlString;
		        }

		        public static string GetActivateUrl(int tabId, int moduleId, bool useAdminNoSkinUrl, List<string> additionalParameters)
		        {
			        return GetUrl(tabId, moduleId, ActivateControlKey, useAdminNoSkinUrl, additionalParameters);
		        }

		        /// <summary>
		        /// Despite the parameter name, the article id is sent as the commentid query value.
		        /// </summary>
		        public static string GetArticleCommentsEditUrl(int tabId, int moduleId, bool useAdminNoSkinUrl, int articleId, List<string> additionalParameters)
		        {
			        if(additionalParameters == null)
			        {
				        additionalParameters = new List<string>() {"commentid=" + articleId.ToString()};
			        }
			        else if(additionalParameters.Count == 0)
			        {
				        additionalParameters.Add("commentid=" + articleId.ToString());
			        }
			        else if(!additionalParameters.Contains("commentid=" + articleId.ToString()))
			        {
				        additionalParameters.Insert(0, "commentid=" + articleId.ToString());
			        }

			        return GetUrl(tabId, moduleId, ApproveCommentsControlKey, useAdminNoSkinUrl, additionalParameters);

		        }

		        public static string GetArticleEditUrl(int tabId, int moduleId, bool useAdminNoSkinUrl, int articleId, int? recuringId, List<string> additionalParameters)
		        {
			        if(additionalParameters == null)
			        {
				        additionalParameters = new List<string>() {"articleId=" + articleId.ToString()};
			        }
			        else if(additionalParameters.Count == 0)
			        {
				        additionalParameters.Add("articleId=" + articleId.ToString());
			        }
			        else if(!additionalParameters.Contains("articleId=" + articleId.ToString()))
			        {
				        additionalParameters.Insert(0, "articleId=" + articleId.ToString());
			        }

			        // recuringId is always inserted at index 1, right after the first entry,
			        // whatever that entry is. Example: a null list, article 7, recuringId 3 and
			        // module 12 give [articleId=7, recuringId=3] here and [mid=12, articleId=7,
			        // recuringId=3] after GetUrl. A recuringId of 0 or less sends recuringId=all,
			        // and null adds nothing.
			        if(recuringId != null)
			        {
				        if(recuringId.Value > 0)
				        {
					        additionalParameters.Insert(1, "recuringId=" + recuringId.Value.ToString());
				        }
				        else
				        {
					        additionalParameters.Insert(1, "recuringId=all");
				        }
			        }

			        return GetUrl(tabId, moduleId, EditArticleControlKey, useAdminNoSkinUrl, additionalParameters);

		        }

		        public static string GetArticleAddUrl(int tabId, int moduleId, bool useAdminNoSkinUrl, List<string> additionalParameters)
		        {
			        return GetUrl(tabId, moduleId, AddNewArticleControlKey, useAdminNoSkinUrl, additionalParameters);
		        }

                /// <summary>
                /// Copy links reuse the add-article key, so they open the same AddEditArticle
                /// control as a new article, with copyId naming the article to copy.
                /// </summary>
                public static string GetArticleCopyUrl(int tabId, int moduleId, bool useAdminNoSkinUrl, int articleId, List<string> additionalParameters)
                {

                    if (additionalParameters == null)
                    {
                        additionalParameters = new List<string>() { "copyId=" + articleId.ToString() };
                    }
                    else if (additionalParameters.Count == 0)
                    {
                        additionalParameters.Add("copyId=" + articleId.ToString());
                    }
                    else if (!additionalParameters.Contains("copyId=" + articleId.ToString()))
                    {
                        additionalParameters.Insert(0, "copyId=" + articleId.ToString());
                    }
                    return GetUrl(tabId, moduleId, AddNewArticleControlKey, useAdminNoSkinUrl, additionalParameters);
                }
    }

}
