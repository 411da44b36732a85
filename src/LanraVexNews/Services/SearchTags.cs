/*
 * Answers JSON tag searches for the news module. When the base checks pass and the "auth"
 * parameter is "search", it confirms that the user may add or edit articles, then writes the tags
 * that match the "Term" parameter. CustomValidate loads portal settings, module settings and
 * permissions into fields that Process_Search reads later; the base ProcessRequest guarantees that
 * order. Failed checks get a 400 response with a small success/message JSON body, and any
 * exception is answered with status 204.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Runtime.Serialization;
using System.Web;
using DotNetNuke.Entities.Users;
using EvriRen.Modules.LanraVexNews.Categories;
using EvriRen.Modules.LanraVexnews.Library;
using Newtonsoft.Json;
using EvriRen.Modules.LanraVexnews.FrameworkHelpers;
namespace EvriRen.Modules.LanraVexNews.Services
{
	/// <summary>
	/// Summary description for SearchTags
	/// </summary>
	public class SearchTags : HttpHandlerBase
	{
		/// <summary>
		/// Set by CustomValidate and null before it runs.
		/// </summary>
		private SettingsController.NewsPortalSettings _newsPortalSettings;
		private SettingsController.NewsModuleSettings _moduleSettings;
		private PermissionsController.Permissions _permissions;
		private HttpContext _context;

		/// <summary>
		/// Returning true marks the request invalid. Missing portal settings, missing module
		/// settings or an empty Term each fail it.
		/// </summary>
		protected override bool CustomValidate(HttpContext context)
		{
			SettingsController settingsController = new SettingsController();
			_newsPortalSettings = settingsController.GetPortalSettings(portalId);
			if (_newsPortalSettings == null)
				return true;
			_moduleSettings = settingsController.GetModuleSettings(_newsPortalSettings, moduleId);
			if (_moduleSettings == null)
				return true;

			if (String.IsNullOrEmpty(context.Request["Term"]))
				return true;


			PermissionsController pc = new PermissionsController();
			// Reached only when every earlier check passed. Whenever validBaseParameters stays
			// true, this line has run, so Process_Search always finds _permissions set.
			_permissions = pc.GetPermissions(portalSettings, userInfo, _moduleSettings);

			return false;
		}

		/// <summary>
		/// Grants access in three ways, tried in order: superuser, portal administrator or
		/// AddArticleToAll; at least one category the user can edit; or, for an article id in the
		/// request, approver rights on that article's workflow. Tags are searched only when one of
		/// them holds.
		/// </summary>
		private void Process_Search()
		{
			bool isame = false;
			if (userInfo.IsSuperUser || userInfo.IsInRole(portalSettings.AdministratorRoleName) || _permissions.AddArticleToAll)
				isame = true;

			if (!isame)
			{
				// get all the categories this person can post to 
				List<Category> userCategories = PermissionsDB.GetEditCategoriesForLevelFix(portalSettings.PortalId, moduleId, userInfo.UserID, (userInfo.IsSuperUser || userInfo.IsInRole(portalSettings.AdministratorRoleName)), DateTime.UtcNow, string.Empty);

				//fix category levels incase they are out of order
				CategoryController.FixCategoryLevels(userCategories);

				// Any editable category is enough, since the tag search does not depend on which
				// categories they are.
				if (userCategories.Count() > 0)
					isame = true;
			}

			// if in workflow, and this person is in the user can manage it, they can manage it, even if they cant manager anything else.
			int editArticleId = 0;
			// ArticleId is optional; a missing, unparsable or non-positive value skips the
			// workflow check.
			if (int.TryParse(_context.Request["ArticleId"], out editArticleId) && editArticleId > 0)
			{
				Article _article = NewsDataController.GetArticle(editArticleId, portalSettings.PortalId, portalSettings, false);

				// Runs only for ordinary users who have not already been granted access, and only
				// when the article has a workflow.
				if (_article.WorkflowId != null && !userInfo.IsSuperUser && !userInfo.IsInRole(portalSettings.AdministratorRoleName) && !isame)
				{
					if (Workflows.WorkflowsController.CanApproverEdit(portalSettings, _permissions, editArticleId, _article.WorkflowId.Value, userInfo))
						isame = true;
				}
			}

			if (!isame)
			{
				// Denied users get the same 400 response as requests with invalid parameters.
				CompleteRequest();
				return;
			}

			string term = _context.Request["Term"];
			// Scoped to the portal in portalSettings, not to the PortalId request parameter.
			List<Tag> tags = TagCloudDB.SearchTags(portalSettings.PortalId, term);
			var jSsettings = new JsonSerializerSettings();
			// Leaves out null properties and indentation to keep the JSON small.
			jSsettings.NullValueHandling = NullValueHandling.Ignore;
			jSsettings.Formatting = Formatting.None;
			_context.Response.Write(JsonConvert.SerializeObject(tags, jSsettings));
		}

		private void CompleteRequest()
		{
			// Replaces the 200 set earlier in Process_Request.
			_context.Response.StatusCode = 400;
			_context.Response.Write(DataContractHelper.Serialize<ResponseInfo>(new ResponseInfo(false, "Bad Request!!!")));
			CompleteContext(_context);
		}

		protected override void Process_Request(HttpContext context)
		{

			// Set before any branch so that error responses are also sent as UTF-8 JSON.
			context.Response.ContentType = "application/json";
			context.Response.ContentEncoding = System.Text.Encoding.UTF8;
			// Stored for Process_Search and CompleteRequest, which take no context parameter; each
			// instance serves only one request because IsReusable is false.
			_context = context;
			try
			{
				if (!validBaseParameters)
				{
					CompleteRequest();
					return;
				}

				// An expiry of -1 tells clients not to cache the results.
				context.Response.Expires = -1;
				context.Response.StatusCode = 200;

				// Only "search" is handled; any other value leaves an empty 200 response.
				switch (context.Request["auth"])
				{
					case "search":
						Process_Search();
						break;
				}

			}
			catch
			{
				// Any exception, from permissions, data access or writing, becomes 204, and
				// anything already written stays in the response.
				context.Response.StatusCode = 204;
			}
			CompleteContext(context);
		}

		#region Support Classes

		/// <summary>
		/// Serialized by DataContractHelper with the lower-case names given in DataMember, giving a
		/// JSON object with "success" and "message".
		/// </summary>
		[DataContract(Name = "response")]
		public class ResponseInfo
		{
			
			public ResponseInfo(bool success, string message)
			{
				Success = success;
				Message = message;
			}

			[DataMember(Name = "success")]
			public bool Success { get; set; }
			[DataMember(Name = "message")]
			public string Message { get; set; }

			
		}
		#endregion
	}
}
