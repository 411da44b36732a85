/*
 * Answers autocomplete requests for news articles with a JSON array of title and URL pairs. The
 * handler reads the tab, expiry, sharing order and optional module, author, group and term values
 * from the request, then loads the tab's search settings and the portal and module settings. It
 * turns the term into a quoted-phrase filter and a list of single terms, and runs
 * SearchNewsContent once or twice. When the phrase search finds fewer than 50 articles, results
 * from the term search are added after it. Each article's link target may be resolved per article
 * before the JSON is written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Linq;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Common.Utilities;
using System.Text;
using DotNetNuke.Entities.Users;
using EvriRen.Modules.LanraVexNews.CustomFields;

namespace EvriRen.Modules.LanraVexNews.Search
{
public class SearchAutoComplete : IHttpHandler
{
	PortalSettings portalSettings;
	UserInfo currentUser;
	/// <summary>
	/// Any return inside the try exits before the Write and CompleteRequest at the end, so invalid
	/// or incomplete requests get an empty body.
	/// </summary>
	public void ProcessRequest (HttpContext context) {
		StringBuilder sb = new StringBuilder();
		try {
			
			
			context.Response.ContentType = "application/x-javascript";
			
			// get the context items
			portalSettings = (PortalSettings)context.Items["PortalSettings"];
			if (portalSettings == null) return;
			currentUser = (UserInfo)context.Items["UserInfo"];
			if (currentUser == null) return;
			
			int expire;
			if (!int.TryParse(context.Request["expire"], out expire)) return;
			int sharingOrder;
			if (!int.TryParse(context.Request["sharingOrder"], out sharingOrder)) return;
			int tabId;
			if (!int.TryParse(context.Request["tabid"], out tabId)) return;
			int moduleId;
			// The module, author, group and startsWith values are optional. A missing or
			// unparsable value leaves 0, and 0 turns the matching filter off below.
			int.TryParse(context.Request["articlemoduleid"], out moduleId);
			int authorUserId;
			int.TryParse(context.Request["authorUserId"], out authorUserId);
			int dnnGroupId;
			int.TryParse(context.Request["dnngroupid"], out dnnGroupId); // UserDNNGroupFilter filter value
			int startsWith;
			int.TryParse(context.Request["startsWith"], out startsWith);
			
			string searchFieldValueForAutoSearch = context.Request["term"];
			
			if (string.IsNullOrEmpty(searchFieldValueForAutoSearch)) return;
			
			// Search settings are found by tab and expire. With none, there is nothing to search
			// against.
			SearchController.SearchSettings _tabSearchSettings = (new SearchController()).GetSearchSettings(tabId, expire);
			
			if (_tabSearchSettings == null) return;
			
			string checkSearchValue = StringHelpers.GetSearchQuotationConditionPhrase(searchFieldValueForAutoSearch);
			List<string> searchValues = StringHelpers.GetSearchConditionPhrase(searchFieldValueForAutoSearch);
			
			// If the term yields neither a quoted phrase nor any single terms, no search runs.
			if (string.IsNullOrEmpty(checkSearchValue) && searchValues.Count == 0) return;
			
			CustomFieldsDB.CustomFieldsSearchOptions csSearchOptions = new CustomFieldsDB.CustomFieldsSearchOptions();
			csSearchOptions.UserInfo = currentUser;
			
			// A configured sharing portal overrides the current portal as the search scope.
			if (_tabSearchSettings.SharingPortalID != null) {
				csSearchOptions.PortalID = (int)_tabSearchSettings.SharingPortalID;
			} else {
				// With no sharing portal, the current portal id is used.
				csSearchOptions.PortalID = portalSettings.PortalId;
			}
			
			NewsDataController.NewsArticles _articles = new NewsDataController.NewsArticles();
			SettingsController sc = new SettingsController();
			
			SettingsController.NewsPortalSettings _settings = sc.GetPortalSettings(portalSettings.PortalId);
			
			SettingsController.NewsModuleSettings _moduleSettings = sc.GetModuleSettings(_settings, moduleId);
			
			// Without portal or module settings, the request is ended before any output is
			// written.
			if (_settings == null || _moduleSettings == null) {
				try {
					context.ApplicationInstance.CompleteRequest();
				}catch{}
				return;
			}
			
			PermissionsController _login = new PermissionsController();
			PermissionsController.Permissions _permissions = _login.GetPermissions(portalSettings, currentUser, _moduleSettings);
			
			NewsDataController _ndc = new NewsDataController(portalSettings, currentUser, _settings.DaylightSavingTime);
			
			EvriRen.Modules.LanraVexNews.CustomFields.CustomFieldsFilter _customFieldsFilterOptionsArticles = new EvriRen.Modules.LanraVexNews.CustomFields.CustomFieldsFilter();
			
			csSearchOptions.ArticlesQuery = string.Empty;
			
			// Each search asks for items 1 to 50, so one pass never returns more than 50 articles.
			csSearchOptions.ItemsFrom = 1;
			csSearchOptions.ItemsTo = 50;
			csSearchOptions.NumberOfItemsToList = 50;
			csSearchOptions.DaylightSavingTime = _settings.DaylightSavingTime;
			
			if (authorUserId > 0) {
				csSearchOptions.DNNUserID = authorUserId;
			}
			
			if (dnnGroupId > 0) {
				csSearchOptions.DNNGroupID = dnnGroupId;
			}
			
			// Without a quoted phrase, the terms are joined, each prefixed with "*". For example,
			// terms "red" and "car" give "*red*car".
			if (string.IsNullOrEmpty(checkSearchValue)) {
				foreach (var tag in searchValues) {
					_customFieldsFilterOptionsArticles.SearchFieldValue += "*" + tag;
				}
				_articles = _ndc.SearchNewsContent(tabId, _moduleSettings, _permissions, _tabSearchSettings, _customFieldsFilterOptionsArticles, csSearchOptions);
			} else {
				
				_customFieldsFilterOptionsArticles.SearchFieldValue += "*" + checkSearchValue;
				_articles = _ndc.SearchNewsContent(tabId, _moduleSettings, _permissions, _tabSearchSettings, _customFieldsFilterOptionsArticles, csSearchOptions);
				// If the phrase finds nothing, the search runs again on the single terms alone.
				if (_articles.listArticle.Count == 0) {
					_customFieldsFilterOptionsArticles.SearchFieldValue = string.Empty;
					foreach (var tag in searchValues) {
						_customFieldsFilterOptionsArticles.SearchFieldValue += "*" + tag;
					}
					_articles = _ndc.SearchNewsContent(tabId, _moduleSettings, _permissions, _tabSearchSettings, _customFieldsFilterOptionsArticles, csSearchOptions);
				} else if (_articles.listArticle.Count < 50) {
					_customFieldsFilterOptionsArticles.SearchFieldValue = string.Empty;
					foreach (var tag in searchValues) {
						_customFieldsFilterOptionsArticles.SearchFieldValue += "*" + tag;
					}
					NewsDataController.NewsArticles moreArticles = _ndc.SearchNewsContent(tabId, _moduleSettings, _permissions, _tabSearchSettings, _customFieldsFilterOptionsArticles, csSearchOptions);
					if (moreArticles.listArticle.Count > 0) {
						int j;
						// Articles already found by the phrase search are dropped from the term
						// results by ArticleID before appending.
						foreach (var tss in _articles.listArticle) {
							for (j = 0; j < moreArticles.listArticle.Count; j++) {
								if (moreArticles.listArticle[j].ArticleID == tss.ArticleID) {
									moreArticles.listArticle.RemoveAt(j);
								}
							}
						}
						
						if (moreArticles.listArticle.Count > 0) {
							_articles.listArticle.AddRange(moreArticles.listArticle);
						}
					}
				}
			}
			
			if (_articles.listArticle.Count > 0) {
				sb.Append("[");
				foreach (Article a in _articles.listArticle) {
					
					// The link target starts from the request tab id and module id. It is
					// replaced per article only when the module does not show all categories.
					int tabIdToOpen = tabId;
					int moduleIdToOpen = moduleId;
					
					if (!_moduleSettings.ShowAllCategories) {
						WhereToOpen w;
						// ArticlePMSource picks the GetWhereToOpen overload. The other overload
						// also receives the request's module id.
						if (_moduleSettings.ArticlePMSource) {
							w = SettingsDB.GetWhereToOpen(a.ArticleID, portalSettings.PortalId, tabIdToOpen, moduleIdToOpen);
						} else {
							w = SettingsDB.GetWhereToOpen(a.ArticleID, portalSettings.PortalId, tabIdToOpen, moduleIdToOpen, moduleId);
						}
						tabIdToOpen = w.TabId;
						moduleIdToOpen = w.ModuleId;
					}
					
					// JavaScriptSerializer turns the title and URL into quoted, escaped JSON
					// string literals. The URL uses the host-wide friendly-URL setting.
					sb.Append("{\"value\":" + new System.Web.Script.Serialization.JavaScriptSerializer().Serialize(a.Title) + ",\"url\":" + new System.Web.Script.Serialization.JavaScriptSerializer().Serialize(GarleRioLinkManager.CreateArticleLink(DotNetNuke.Entities.Host.Host.UseFriendlyUrls, portalSettings.PortalId, a.ArticleID.ToString(), a.RecurringID, a.Title, a.TitleLink, a.DetailType, a.DetailTypeData, moduleIdToOpen, tabIdToOpen, "", "")) + "},");
				}
				// Drops the comma after the last object, so "[{...},{...}," becomes
				// "[{...},{...}".
				sb.Remove(sb.Length - 1, 1);
				sb.Append("]");
			}
		} catch (Exception ex) {
			DataAccess.LogException(ex, "search", 1, portalSettings);
		}
		// With no matching articles, sb is still empty, so the response body is empty rather than
		// "[]".
		context.Response.Write(sb.ToString());
		try {
			context.ApplicationInstance.CompleteRequest();
		}catch{}
	}
	
	/// <summary>
	/// A new handler instance serves each request, so the portalSettings and currentUser fields are
	/// never shared between requests.
	/// </summary>
	public bool IsReusable {
		get {
			return false;
		}
	}
	
}
}
