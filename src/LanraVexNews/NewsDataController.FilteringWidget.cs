/*
 * Builds the query parameters for a filtering widget's list and runs that query. It chooses
 * articles, events or all content based on the widget's list type. The method fills a parameter
 * object from three sources: the module settings, the user's permissions and the widget options.
 * It also uses this controller's portal settings, current user, locale and daylight-saving value,
 * then passes the object to the matching NewsDataDB list call. The three branches are nearly
 * identical. Only the events and all-content branches accept sort codes 17–18 and the day limit,
 * and only the articles branch recognises the "RandomSEED-" ordering marker.
 */
using System;
using System.Linq;
using System.Web;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Services.Exceptions;

namespace EvriRen.Modules.LanraVexNews
{
	public sealed partial class NewsDataController
	{

		#region FilteringWidget Methods

		/// <summary>
		/// Returns whatever NewsDataDB list call the chosen branch makes; every branch ends in a
		/// return, so no case needs a break.
		/// </summary>
		public NewsArticles FilteringWidgetGetContent(SettingsController.NewsModuleSettings NewsSettings, PermissionsController.Permissions UserPermissions, FilteringWidgetOptions filteringWidgetOptions)
		{

			// Only Articles and Events are matched by name; any other DisplayListType value,
			// including ones added later, falls to the default branch and queries all content.
			switch (filteringWidgetOptions.DisplayListType)
			{
				case DisplayListType.Articles:

					// The constructor receives this controller's portal settings and current user,
					// so those fields must be set before this method is called.
					var params_GetArticles = new Params_GetArticles(this.objPortalSettings, this.objCurrentUser);

					// The category filter type is set only when the widget names no categories;
					// with explicit categories it keeps whatever the constructor set.
					// AutoAddChildCategories takes precedence: with it and ShowAllCategories both
					// true the type is 2, with only ShowAllCategories it is 0, and with neither it
					// is 1.
					if (string.IsNullOrEmpty(filteringWidgetOptions.NewsFilterCategories))
					{
						if (NewsSettings.AutoAddChildCategories)
							params_GetArticles.CategoryFilterType = 2;
						else if (NewsSettings.ShowAllCategories)
							params_GetArticles.CategoryFilterType = 0;
						else
							params_GetArticles.CategoryFilterType = 1;
					}

					params_GetArticles.EditOnlyAsOwner = NewsSettings.UserCanEditOnlyTheirArticles;
					params_GetArticles.FillterSettingsSource = NewsSettings.ArticlePMSource;
					// ItemsFrom and ItemsTo are passed through from the widget unchanged, so any
					// paging window is computed by the caller.
					params_GetArticles.ItemsFrom = filteringWidgetOptions.ItemsFrom;
					params_GetArticles.ItemsTo = filteringWidgetOptions.ItemsTo;
					// LocaleCode comes from this controller's locale, the same value that later
					// decides whether unlocalized items may be hidden.
					params_GetArticles.LocaleCode = this.strLocale;
					params_GetArticles.ModuleID = NewsSettings.ModuleID;
					params_GetArticles.UseAndOperator = filteringWidgetOptions.UseAndOperator;
					params_GetArticles.GoogleMapsFilter = filteringWidgetOptions.GoogleMapsFilter;

					// A widget sort code is used only if it parses as a byte in 1–16. Null, empty,
					// non-numeric text, "0", "17" and values over 255 (where byte.TryParse fails)
					// all fall through to the module's default ordering.
					byte orderBy;
					// first try custom OrderBy in filteringWidgetOptions
					if (!string.IsNullOrEmpty(filteringWidgetOptions.NewsFilterOrderBy) && byte.TryParse(filteringWidgetOptions.NewsFilterOrderBy, out orderBy) && orderBy >= 1 && orderBy <= 16)
					{
						switch (orderBy)
						{
							// Codes come in pairs per column, odd for DESC and even for ASC: 1–2
							// PublishDate, 3–4 ApprovedDate, 5–6 CreatedDate, 7–8 Title, 9–10
							// RelevanceRanking, 11–12 TotalViews, 13–14 TimesRead, 15–16 Rating.
							// For example, "11" gives a.TotalViews DESC.
							case 1:
								params_GetArticles.OrderByColumnName = "a.PublishDate";
								params_GetArticles.OrderByDirection = "DESC";
								break;
							case 2:
								params_GetArticles.OrderByColumnName = "a.PublishDate";
								params_GetArticles.OrderByDirection = "ASC";
								break;
							case 3:
								params_GetArticles.OrderByColumnName = "a.ApprovedDate";
								params_GetArticles.OrderByDirection = "DESC";
								break;
							case 4:
								params_GetArticles.OrderByColumnName = "a.ApprovedDate";
								params_GetArticles.OrderByDirection = "ASC";
								break;
							case 5:
								params_GetArticles.OrderByColumnName = "a.CreatedDate";
								params_GetArticles.OrderByDirection = "DESC";
								break;
							case 6:
								params_GetArticles.OrderByColumnName = "a.CreatedDate";
								params_GetArticles.OrderByDirection = "ASC";
								break;
							case 7:
								params_GetArticles.OrderByColumnName = "a.Title";
								params_GetArticles.OrderByDirection = "DESC";
								break;
							case 8:
								params_GetArticles.OrderByColumnName = "a.Title";
								params_GetArticles.OrderByDirection = "ASC";
								break;
							case 9:
								params_GetArticles.OrderByColumnName = "a.RelevanceRanking";
								params_GetArticles.OrderByDirection = "DESC";
								break;
							case 10:
								params_GetArticles.OrderByColumnName = "a.RelevanceRanking";
								params_GetArticles.OrderByDirection = "ASC";
								break;
							case 11:
								params_GetArticles.OrderByColumnName = "a.TotalViews";
								params_GetArticles.OrderByDirection = "DESC";
								break;
							case 12:
								params_GetArticles.OrderByColumnName = "a.TotalViews";
								params_GetArticles.OrderByDirection = "ASC";
								break;
							case 13:
								params_GetArticles.OrderByColumnName = "a.TimesRead";
								params_GetArticles.OrderByDirection = "DESC";
								break;
							case 14:
								params_GetArticles.OrderByColumnName = "a.TimesRead";
								params_GetArticles.OrderByDirection = "ASC";
								break;
							case 15:
								params_GetArticles.OrderByColumnName = "a.Rating";
								params_GetArticles.OrderByDirection = "DESC";
								break;
							case 16:
								params_GetArticles.OrderByColumnName = "a.Rating";
								params_GetArticles.OrderByDirection = "ASC";
								break;
						}
					}
					// then try default ordering module settings
					else if (NewsSettings.OrderPosts.Contains("RandomSEED-"))
					{
						// treat as special value for Random (based on seed)
						params_GetArticles.OrderByColumnName = "a.PublishDate";
						// A setting containing the marker anywhere in the string gets PublishDate
						// ascending here. Because this test runs before the "rand()" test, such a
						// value never reaches the later branches.
						params_GetArticles.OrderByDirection = "ASC";
					}
					else if (NewsSettings.OrderPosts == "rand()")
					{
						// treat as special value for Random
						params_GetArticles.OrderByColumnName = "NewID()";
						// "rand()" must match exactly. It becomes the NewID() expression with an
						// empty direction, since a random ordering has no ascending or descending
						// sense.
						params_GetArticles.OrderByDirection = string.Empty;
					}
					else
					{
						// just use value from NewsSettings
						params_GetArticles.OrderByColumnName = NewsSettings.OrderPosts;
						// Any other setting is passed through as both column and direction without
						// mapping, so OrderPosts must already be a usable column expression and
						// OrderPostsType a direction.
						params_GetArticles.OrderByDirection = NewsSettings.OrderPostsType;
					}

					#region "Filter Permissions"
					// The edit-all flag comes from AddArticleToAll and the view-all flag from
					// ShowAllCategories, so the parameter names and permission names differ.
					params_GetArticles.Perm_EditAllCategores = UserPermissions.AddArticleToAll;
					params_GetArticles.Perm_ViewAllCategores = UserPermissions.ShowAllCategories;
					params_GetArticles.PermissionSettingsSource = NewsSettings.PermissionsPMSource;
					params_GetArticles.UserCanApprove = UserPermissions.ApproveArticles;
					#endregion

					#region "Additional Filters"
					// Category, author and group filters are copied as the widget holds them. An
					// empty category filter is the same condition that let the module settings
					// choose CategoryFilterType above.
					params_GetArticles.NewsFilterCategories = filteringWidgetOptions.NewsFilterCategories;
					params_GetArticles.NewsFilterAuthors = filteringWidgetOptions.NewsFilterAuthors;
					params_GetArticles.NewsFilterGroups = filteringWidgetOptions.NewsFilterGroups;
					// Hiding unlocalized items needs both a non-empty locale and the module
					// setting. With an empty locale it stays false even if the setting is on.
					params_GetArticles.HideUnlocalizedItems = !string.IsNullOrEmpty(this.strLocale) && NewsSettings.HideUnlocalizedItems;
					#endregion

					#region "Misc"
					params_GetArticles.DaylightSavingTime = this.DaylightSavingTime;
					params_GetArticles.Featured = NewsSettings.FeaturedArticles;
					// FirstOrderBy is set only when featured-on-top is enabled; otherwise it keeps
					// the constructor's value. It is kept separate from OrderByColumnName, so the
					// sort-code logic above does not affect it.
					if (NewsSettings.FeaturedOnTop)
						params_GetArticles.FirstOrderBy = "a.IsFeatured DESC";
					params_GetArticles.IsPortalSharing = NewsSettings.IsPortalSharing;
					params_GetArticles.QueryPermissionsPerArticles = NewsSettings.QueryPermissionsPerArticles;
					params_GetArticles.QueryModulePermissions = NewsSettings.QueryModulePermissions;
					#endregion

					// The article query result is returned straight to the caller.
					return NewsDataDB.GetArticlesListData(params_GetArticles, this.objPortalSettings);

				case DisplayListType.Events:

					// The events branch repeats the article setup on an events parameter object,
					// using the same controller fields.
					var params_GetEvents = new Params_GetEvents(this.objPortalSettings, this.objCurrentUser);

					// The same precedence as for articles applies: 2 for auto-added child
					// categories, otherwise 0 or 1, and only when no categories are named.
					if (string.IsNullOrEmpty(filteringWidgetOptions.NewsFilterCategories))
					{
						if (NewsSettings.AutoAddChildCategories)
							params_GetEvents.CategoryFilterType = 2;
						else if (NewsSettings.ShowAllCategories)
							params_GetEvents.CategoryFilterType = 0;
						else
							params_GetEvents.CategoryFilterType = 1;
					}

					params_GetEvents.EditOnlyAsOwner = NewsSettings.UserCanEditOnlyTheirArticles;
					params_GetEvents.FillterSettingsSource = NewsSettings.ArticlePMSource;
					params_GetEvents.ItemsFrom = filteringWidgetOptions.ItemsFrom;
					params_GetEvents.ItemsTo = filteringWidgetOptions.ItemsTo;
					params_GetEvents.LocaleCode = this.strLocale;
					params_GetEvents.ModuleID = NewsSettings.ModuleID;
					params_GetEvents.UseAndOperator = filteringWidgetOptions.UseAndOperator;
					params_GetEvents.GoogleMapsFilter = filteringWidgetOptions.GoogleMapsFilter;

					// Events accept sort codes 1–18, two more than articles. A code of "17" or
					// "18" is therefore honoured here but ignored in the articles branch.
					byte orderBy_Ev;
					// first try custom OrderBy in filteringWidgetOptions
					if (!string.IsNullOrEmpty(filteringWidgetOptions.NewsFilterOrderBy) && byte.TryParse(filteringWidgetOptions.NewsFilterOrderBy, out orderBy_Ev) && orderBy_Ev >= 1 && orderBy_Ev <= 18)
					{
						switch (orderBy_Ev)
						{
							case 1:
								params_GetEvents.OrderByColumnName = "a.PublishDate";
								params_GetEvents.OrderByDirection = "DESC";
								break;
							case 2:
								params_GetEvents.OrderByColumnName = "a.PublishDate";
								params_GetEvents.OrderByDirection = "ASC";
								break;
							case 3:
								params_GetEvents.OrderByColumnName = "a.ApprovedDate";
								params_GetEvents.OrderByDirection = "DESC";
								break;
							case 4:
								params_GetEvents.OrderByColumnName = "a.ApprovedDate";
								params_GetEvents.OrderByDirection = "ASC";
								break;
							case 5:
								params_GetEvents.OrderByColumnName = "a.CreatedDate";
								params_GetEvents.OrderByDirection = "DESC";
								break;
							case 6:
								params_GetEvents.OrderByColumnName = "a.CreatedDate";
								params_GetEvents.OrderByDirection = "ASC";
								break;
							case 7:
								params_GetEvents.OrderByColumnName = "a.Title";
								params_GetEvents.OrderByDirection = "DESC";
								break;
							case 8:
								params_GetEvents.OrderByColumnName = "a.Title";
								params_GetEvents.OrderByDirection = "ASC";
								break;
							case 9:
								params_GetEvents.OrderByColumnName = "a.RelevanceRanking";
								params_GetEvents.OrderByDirection = "DESC";
								break;
							case 10:
								params_GetEvents.OrderByColumnName = "a.RelevanceRanking";
								params_GetEvents.OrderByDirection = "ASC";
								break;
							case 11:
								params_GetEvents.OrderByColumnName = "a.TotalViews";
								params_GetEvents.OrderByDirection = "DESC";
								break;
							case 12:
								params_GetEvents.OrderByColumnName = "a.TotalViews";
								params_GetEvents.OrderByDirection = "ASC";
								break;
							case 13:
								params_GetEvents.OrderByColumnName = "a.TimesRead";
								params_GetEvents.OrderByDirection = "DESC";
								break;
							case 14:
								params_GetEvents.OrderByColumnName = "a.TimesRead";
								params_GetEvents.OrderByDirection = "ASC";
								break;
							case 15:
								params_GetEvents.OrderByColumnName = "a.Rating";
								params_GetEvents.OrderByDirection = "DESC";
								break;
							case 16:
								params_GetEvents.OrderByColumnName = "a.Rating";
								params_GetEvents.OrderByDirection = "ASC";
								break;
							case 17:
								// Codes 17 and 18 sort by event start date, descending and
								// ascending respectively. Codes 1–16 map exactly as in the article
								// branch.
								params_GetEvents.OrderByColumnName = "a.EventDateBegin";
								params_GetEvents.OrderByDirection = "DESC";
								break;
							case 18:
								params_GetEvents.OrderByColumnName = "a.EventDateBegin";
								params_GetEvents.OrderByDirection = "ASC";
								break;
						}
					}
					// then try default ordering module settings
					else if (NewsSettings.OrderPosts == "rand()")
					{
						// treat as special value for Random
						params_GetEvents.OrderByColumnName = "NewID()";
						// This branch checks only "rand()". A setting containing "RandomSEED-"
						// reaches the else below and is used verbatim as the column name.
						params_GetEvents.OrderByDirection = string.Empty;
					}
					else
					{
						// just use value from NewsSettings
						params_GetEvents.OrderByColumnName = NewsSettings.OrderPosts;
						// As with articles, unrecognised settings become the column and direction
						// unchanged.
						params_GetEvents.OrderByDirection = NewsSettings.OrderPostsType;
					}

					#region "Filter Permissions"
					params_GetEvents.Perm_EditAllCategores = UserPermissions.AddArticleToAll;
					params_GetEvents.Perm_ViewAllCategores = UserPermissions.ShowAllCategories;
					params_GetEvents.PermissionSettingsSource = NewsSettings.PermissionsPMSource;
					params_GetEvents.UserCanApprove = UserPermissions.ApproveArticles;
					#endregion

					#region "Additional Filters"
					params_GetEvents.NewsFilterCategories = filteringWidgetOptions.NewsFilterCategories;
					params_GetEvents.NewsFilterAuthors = filteringWidgetOptions.NewsFilterAuthors;
					params_GetEvents.NewsFilterGroups = filteringWidgetOptions.NewsFilterGroups;
					params_GetEvents.HideUnlocalizedItems = !string.IsNullOrEmpty(this.strLocale) && NewsSettings.HideUnlocalizedItems;
					// With a day limit, the range type becomes FromDateTime and StartDate is set
					// that many days before the current UTC time. For example, 30 gives a start
					// thirty days back, while a negative value moves the start into the future.
					// Without a value, both fields keep the constructor defaults.
					if (filteringWidgetOptions.EventsLimitByDays.HasValue)
					{
						params_GetEvents.EventsDateRangeType = EventsDateRangeType.FromDateTime;
						params_GetEvents.StartDate = DateTime.UtcNow.AddDays(-filteringWidgetOptions.EventsLimitByDays.Value);
					}
					#endregion

					#region "Misc"
					// The daylight-saving value comes from this controller rather than from the
					// module settings.
					params_GetEvents.DaylightSavingTime = this.DaylightSavingTime;
					params_GetEvents.Featured = NewsSettings.FeaturedArticles;
					if (NewsSettings.FeaturedOnTop)
						params_GetEvents.FirstOrderBy = "a.IsFeatured DESC";
					params_GetEvents.IsPortalSharing = NewsSettings.IsPortalSharing;
					params_GetEvents.QueryPermissionsPerArticles = NewsSettings.QueryPermissionsPerArticles;
					params_GetEvents.QueryModulePermissions = NewsSettings.QueryModulePermissions;
					#endregion

					// The events result is returned; the same NewsArticles type serves all three
					// branches.
					return NewsDataDB.GetEventsListData(params_GetEvents, this.objPortalSettings);

				default:

					// The default branch covers every list type other than Articles and Events. It
					// queries all content using the all-content parameter object.
					var params_GetAllContent = new Params_GetAllContent(this.objPortalSettings, this.objCurrentUser);

					// The category filter type follows the same rule as the other branches and is
					// left unset when categories are given.
					if (string.IsNullOrEmpty(filteringWidgetOptions.NewsFilterCategories))
					{
						if (NewsSettings.AutoAddChildCategories)
							params_GetAllContent.CategoryFilterType = 2;
						else if (NewsSettings.ShowAllCategories)
							params_GetAllContent.CategoryFilterType = 0;
						else
							params_GetAllContent.CategoryFilterType = 1;
					}

					params_GetAllContent.EditOnlyAsOwner = NewsSettings.UserCanEditOnlyTheirArticles;
					params_GetAllContent.FillterSettingsSource = NewsSettings.ArticlePMSource;
					params_GetAllContent.ItemsFrom = filteringWidgetOptions.ItemsFrom;
					params_GetAllContent.ItemsTo = filteringWidgetOptions.ItemsTo;
					params_GetAllContent.LocaleCode = this.strLocale;
					params_GetAllContent.ModuleID = NewsSettings.ModuleID;
					params_GetAllContent.UseAndOperator = filteringWidgetOptions.UseAndOperator;
					params_GetAllContent.GoogleMapsFilter = filteringWidgetOptions.GoogleMapsFilter;

					// All content also accepts codes 1–18, with 17–18 ordering by event start
					// date. Out-of-range or unparsable codes fall back to the module settings.
					byte orderBy_All;
					// first try custom OrderBy in filteringWidgetOptions
					if (!string.IsNullOrEmpty(filteringWidgetOptions.NewsFilterOrderBy) && byte.TryParse(filteringWidgetOptions.NewsFilterOrderBy, out orderBy_All) && orderBy_All >= 1 && orderBy_All <= 18)
					{
						switch (orderBy_All)
						{
							case 1:
								params_GetAllContent.OrderByColumnName = "a.PublishDate";
								params_GetAllContent.OrderByDirection = "DESC";
								break;
							case 2:
								params_GetAllContent.OrderByColumnName = "a.PublishDate";
								params_GetAllContent.OrderByDirection = "ASC";
								break;
							case 3:
								params_GetAllContent.OrderByColumnName = "a.ApprovedDate";
								params_GetAllContent.OrderByDirection = "DESC";
								break;
							case 4:
								params_GetAllContent.OrderByColumnName = "a.ApprovedDate";
								params_GetAllContent.OrderByDirection = "ASC";
								break;
							case 5:
								params_GetAllContent.OrderByColumnName = "a.CreatedDate";
								params_GetAllContent.OrderByDirection = "DESC";
								break;
							case 6:
								params_GetAllContent.OrderByColumnName = "a.CreatedDate";
								params_GetAllContent.OrderByDirection = "ASC";
								break;
							case 7:
								params_GetAllContent.OrderByColumnName = "a.Title";
								params_GetAllContent.OrderByDirection = "DESC";
								break;
							case 8:
								params_GetAllContent.OrderByColumnName = "a.Title";
								params_GetAllContent.OrderByDirection = "ASC";
								break;
							case 9:
								params_GetAllContent.OrderByColumnName = "a.RelevanceRanking";
								params_GetAllContent.OrderByDirection = "DESC";
								break;
							case 10:
								params_GetAllContent.OrderByColumnName = "a.RelevanceRanking";
								params_GetAllContent.OrderByDirection = "ASC";
								break;
							case 11:
								params_GetAllContent.OrderByColumnName = "a.TotalViews";
								params_GetAllContent.OrderByDirection = "DESC";
								break;
							case 12:
								params_GetAllContent.OrderByColumnName = "a.TotalViews";
								params_GetAllContent.OrderByDirection = "ASC";
								break;
							case 13:
								params_GetAllContent.OrderByColumnName = "a.TimesRead";
								params_GetAllContent.OrderByDirection = "DESC";
								break;
							case 14:
								params_GetAllContent.OrderByColumnName = "a.TimesRead";
								params_GetAllContent.OrderByDirection = "ASC";
								break;
							case 15:
								params_GetAllContent.OrderByColumnName = "a.Rating";
								params_GetAllContent.OrderByDirection = "DESC";
								break;
							case 16:
								params_GetAllContent.OrderByColumnName = "a.Rating";
								params_GetAllContent.OrderByDirection = "ASC";
								break;
							case 17:
								params_GetAllContent.OrderByColumnName = "a.EventDateBegin";
								params_GetAllContent.OrderByDirection = "DESC";
								break;
							case 18:
								params_GetAllContent.OrderByColumnName = "a.EventDateBegin";
								params_GetAllContent.OrderByDirection = "ASC";
								break;
						}
					}
					// then try default ordering module settings
					else if (NewsSettings.OrderPosts == "rand()")
					{
						// treat as special value for Random
						params_GetAllContent.OrderByColumnName = "NewID()";
						// As in the events branch, only the exact "rand()" value is treated as
						// random here.
						params_GetAllContent.OrderByDirection = string.Empty;
					}
					else
					{
						// just use value from NewsSettings
						params_GetAllContent.OrderByColumnName = NewsSettings.OrderPosts;
						params_GetAllContent.OrderByDirection = NewsSettings.OrderPostsType;
					}

					#region "Filter Permissions"
					params_GetAllContent.Perm_EditAllCategores = UserPermissions.AddArticleToAll;
					params_GetAllContent.Perm_ViewAllCategores = UserPermissions.ShowAllCategories;
					params_GetAllContent.PermissionSettingsSource = NewsSettings.PermissionsPMSource;
					params_GetAllContent.UserCanApprove = UserPermissions.ApproveArticles;
					#endregion

					#region "Additional Filters"
					params_GetAllContent.NewsFilterCategories = filteringWidgetOptions.NewsFilterCategories;
					params_GetAllContent.NewsFilterAuthors = filteringWidgetOptions.NewsFilterAuthors;
					params_GetAllContent.NewsFilterGroups = filteringWidgetOptions.NewsFilterGroups;
					params_GetAllContent.HideUnlocalizedItems = !string.IsNullOrEmpty(this.strLocale) && NewsSettings.HideUnlocalizedItems;
					// The day limit applies to the all-content query as well, using the same
					// UTC-relative start date as for events.
					if (filteringWidgetOptions.EventsLimitByDays.HasValue)
					{
						params_GetAllContent.EventsDateRangeType = EventsDateRangeType.FromDateTime;
						params_GetAllContent.StartDate = DateTime.UtcNow.AddDays(-filteringWidgetOptions.EventsLimitByDays.Value);
					}
					#endregion

					#region "Misc"
					params_GetAllContent.DaylightSavingTime = this.DaylightSavingTime;
					params_GetAllContent.Featured = NewsSettings.FeaturedArticles;
					// Featured-first ordering is again added only when the module asks for it.
					if (NewsSettings.FeaturedOnTop)
						params_GetAllContent.FirstOrderBy = "a.IsFeatured DESC";
					params_GetAllContent.IsPortalSharing = NewsSettings.IsPortalSharing;
					params_GetAllContent.QueryPermissionsPerArticles = NewsSettings.QueryPermissionsPerArticles;
					params_GetAllContent.QueryModulePermissions = NewsSettings.QueryModulePermissions;
					#endregion

					// The all-content result is returned together with this controller's portal
					// settings, which are passed to every list call in this method.
					return NewsDataDB.GetAllContentListData(params_GetAllContent, this.objPortalSettings);
			}
		}

		#endregion
	}
}
