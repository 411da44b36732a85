/*
 * Picks one source for a page of news list items from the query-string keys present. It tests them
 * in a fixed order: calendar day, archive month, archive year, category, tag, author, author
 * group, text search, custom-field search, filter menu, then a category-bound catalog or plain
 * pagination. Before choosing, it trims itemsNumber against the total from calculateList. When an
 * article link opens in list mode, it also widens the window by one item on each side, and narrows
 * it back before returning. Each branch turns query values into arguments for a NewsDataController
 * call and may set ShowDescriptionMode. The method also reads and writes the shared ItemsFrom,
 * EntryNumber and iArticleId. Most branches catch and log exceptions, so a failed query usually
 * returns the empty list created at the start.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Linq;
using System.Text;
using System.Web;
using EvriRen.Modules.LanraVexNews.ListHelpers;
using EvriRen.Modules.LanraVexNews.Widgets.FilterMenu;
using EvriRen.Modules.LanraVexNews.CustomFields;
using EvriRen.Modules.LanraVexNews.CommonHelper;
using EvriRen.Modules.LanraVexnews.Library;

namespace EvriRen.Modules.LanraVexNews.ListContent.Services {
    public partial class GetContentList : HttpHandlerBase, System.Web.SessionState.IRequiresSessionState {
	/// <summary>
	/// Returns the items for the current page. itemsNumber is both the requested page size and, on
	/// return, the size after trimming. recommendArticles is set to true only by the article-link
	/// check below and is never reset to false here.
	/// </summary>
	private NewsDataController.NewsArticles GetNewsContentList(HttpRequest request, CalculateListArticlesFromTo calculateList, ref int itemsNumber, ref bool recommendArticles) {
	    // One controller is shared by every branch except the search-by-letter path, which builds
	    // its own with the same three arguments.
	    NewsDataController dbcon = new NewsDataController(portalSettings, userInfo, NewsPortalSettings.DaylightSavingTime);

	    // Starts as an empty NewsArticles, so any path that makes no data call, or whose call
	    // throws before assignment, returns this object.
	    NewsDataController.NewsArticles list = new NewsDataController.NewsArticles();

	    // The test reads calculateList.ItemsFrom, but the trimming inside both arms is worked out
	    // from this.ItemsFrom and calculateList.TotalNumberOfItems.
	    if (calculateList.ItemsFrom > 1) {
		// Trims the page so it ends at the last item. With a total of 23, ItemsFrom 21 and
		// itemsNumber 10: 23 - 21 = 2 is below 10, so itemsNumber becomes 3, covering items 21 to
		// 23.
		if (this.ItemsFrom <= calculateList.TotalNumberOfItems) {
		    if ((calculateList.TotalNumberOfItems - this.ItemsFrom) < itemsNumber)
			itemsNumber = calculateList.TotalNumberOfItems - this.ItemsFrom + 1;
		} else {
		    // The start lies past the last item, so the page holds nothing. Every later range
		    // ItemsFrom..ItemsFrom + itemsNumber - 1 then ends one before it starts.
		    itemsNumber = 0;
		}
	    }
	    else {
		// ujmowanie elementów w pierwszej stronie
		if (this.ItemsFrom <= calculateList.TotalNumberOfItems) {
		    // Same trimming as above. For a total of 5, ItemsFrom 1 and itemsNumber 10: 5 - 1 = 4
		    // < 10, so itemsNumber becomes 5.
		    if ((calculateList.TotalNumberOfItems - this.ItemsFrom) < itemsNumber)
			itemsNumber = calculateList.TotalNumberOfItems - this.ItemsFrom + 1;
		} else {
		    // A start beyond the total gives an empty page here as well.
		    itemsNumber = 0;
		}
	    }

	    // All five tests must pass, left to right: the module setting, a non-empty articleId, a
	    // list_mod_id equal to this module's id, and an articleId that ConvertToIntSql accepts.
	    // Because of short-circuiting, the iArticleId field is written only once the earlier tests
	    // have passed.
	    if (this.NewsModuleSettings.OpenArticleLinkInListMode && !string.IsNullOrEmpty(request.QueryString["articleId"]) && request.QueryString["list_mod_id"] != null && request.QueryString["list_mod_id"] == this.currentModuleId.ToString() && StringHelpers.ConvertToIntSql(request.QueryString["articleId"], out this.iArticleId)) {
		// Tells the caller that the range below was widened. The same flag makes the end of this
		// method undo the widening.
		recommendArticles = true;
		int item;
		// A positive item value overrides EntryNumber. A missing, non-numeric, zero or negative
		// value leaves EntryNumber as it was.
		if (request.QueryString["item"] != null && int.TryParse(request.QueryString["item"], out item) && item > 0)
		    this.EntryNumber = item;
		// Together with the next line, this asks for one extra item before the page and one after.
		// ItemsFrom 11 with itemsNumber 10 becomes ItemsFrom 10 with itemsNumber 12, so the range
		// is 10 to 21. The end of the method reverses both changes.
		itemsNumber += 2;
		// On the first page this moves ItemsFrom from 1 to 0.
		this.ItemsFrom--;
	    }

	    // Calendar-day branch. The ascd value holds day, month and year separated by '/', in that
	    // order, and the results are limited to that single day.
	    if (request.QueryString["ascd"] != null) {
		// RemoveEmptyEntries drops empty pieces from doubled or trailing slashes, so "5//3/"
		// yields only two parts and fails the length check below.
		string[] dateComponents = request.QueryString["ascd"].Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
		int day = 0;
		int month = 0;
		int year = 0;
		int dateType = 0;
		// Stays AllContent unless asctp below is 1 or 2.
		int displayType = (int)DisplayListType.AllContent;
		int eventsFilterType = 0;

		// Any other number of parts skips the whole branch and leaves the list empty.
		if (dateComponents.Length == 3) {
		    // teventsfilter must also be a valid integer. If it is missing, int.TryParse returns
		    // false and nothing is queried. The parse result becomes the events filter type passed
		    // to the query.
		    if (
			    int.TryParse(request.QueryString["teventsfilter"], out eventsFilterType) &&
			    int.TryParse(dateComponents[2], out year) &&
			    int.TryParse(dateComponents[1], out month) &&
			    int.TryParse(dateComponents[0], out day)
			) {

			// Bounds come from DateTime.MinValue and MaxValue: day 1 to 31, month 1 to 12, year 1
			// to 9999. Whether the day exists in that month is not checked here, so the
			// constructor below makes the final check.
			if (day >= DateTime.MinValue.Day && day <= DateTime.MaxValue.Day && month >= DateTime.MinValue.Month && month <= DateTime.MaxValue.Month && year >= DateTime.MinValue.Year && year <= DateTime.MaxValue.Year) {

			    // The start and end times span the whole local day, from 00:00:00 to 23:59:59, in
			    // the portal's time zone.
			    DateTime fromDate = new DateTime(year, month, day, 00, 00, 00);
			    DateTime toDate = new DateTime(year, month, day, 23, 59, 59);

			    // ConvertTimeToUtc applies that zone's rules for the given date, including any
			    // daylight-saving offset, before the values reach the database call.
			    fromDate = TimeZoneInfo.ConvertTimeToUtc(fromDate, portalSettings.TimeZone);
			    toDate = TimeZoneInfo.ConvertTimeToUtc(toDate, portalSettings.TimeZone);

			    // hideNonLocalized is true unless hidenotcurlang is exactly "1". A missing value
			    // also gives true.
			    bool hideNonLocalized = (request.QueryString["hidenotcurlang"] != null ? request.QueryString["hidenotcurlang"] == "1" ? false : true : true);

			    // asctd maps "1" to 2 and "2" to 1. Any other value, or no value, leaves dateType
			    // at 0.
			    dateType = 0;

			    if (request.QueryString["asctd"] != null) {
				if (request.QueryString["asctd"] == "1") {
				    dateType = 2;
				} else if (request.QueryString["asctd"] == "2") {
				    dateType = 1;
				}
			    }

			    // Only ascf equal to "1" limits the results to featured items.
			    bool showOnlyFeaturedItems = false;
			    if (request.QueryString["ascf"] != null && request.QueryString["ascf"] == "1") {
				showOnlyFeaturedItems = true;
			    }

			    // asctp 1 selects Articles and 2 selects Events. Other numbers and unparsable
			    // values keep AllContent.
			    int archivedDisplayType = 0;
			    if (request.QueryString["asctp"] != null && int.TryParse(request.QueryString["asctp"], out archivedDisplayType)) {
				if (archivedDisplayType == 1) {
				    displayType = (int)DisplayListType.Articles;
				} else if (archivedDisplayType == 2) {
				    displayType = (int)DisplayListType.Events;
				}
			    }

			    // Null means no aschm parent category was given, or it did not parse.
			    Nullable<int> archivedParentCategoryId = null;

			    // archivedDisplayType is reused only as the parse target. displayType has already
			    // been set above, so overwriting it here changes nothing else.
			    if (request.QueryString["aschm"] != null && int.TryParse(request.QueryString["aschm"], out archivedDisplayType)) {
				archivedParentCategoryId = archivedDisplayType;
			    }

			    // ShowDescriptionMode is built by string concatenation. With AllContent and aschm
			    // 7 it becomes "-37". With Events it is "-17", or just "-1" without aschm. With
			    // Articles it is always "-2". AllContent without aschm leaves the field unchanged.
			    if ((DisplayListType)displayType == DisplayListType.AllContent) {
				if (archivedParentCategoryId != null) {
				    this.ShowDescriptionMode = "-3" + archivedParentCategoryId;
				}
			    } else if ((DisplayListType)displayType == DisplayListType.Events) {
				if (archivedParentCategoryId != null) {
				    this.ShowDescriptionMode = "-1" + archivedParentCategoryId;
				}
				else {
				    this.ShowDescriptionMode = "-1";
				}
			    } else {
				this.ShowDescriptionMode = "-2";
			    }

			    // Both UTC bounds must pass the helper's SQL date range check. If either fails, no
			    // query runs and the list stays empty.
			    if (StringHelpers.CheckSQLDateTimeRange(toDate) && StringHelpers.CheckSQLDateTimeRange(fromDate)) {
				try {
				    // The row range is inclusive. ItemsFrom 11 with itemsNumber 10 requests rows
				    // 11 to 20.
				    list = dbcon.DisplayListByCalendarDateRange(portalSettings.PortalId, NewsModuleSettings, permissions, this.ItemsFrom, this.ItemsFrom + itemsNumber - 1, this.socialUserId, this.socialGroupId, eventsFilterType, hideNonLocalized, showOnlyFeaturedItems, dateType, fromDate, toDate, (DisplayListType)displayType, archivedParentCategoryId);
				} catch (Exception ex) {
				    // Only the database call sits inside this try. The message combines the
				    // exception text with its inner exception, and list keeps whatever value it
				    // had before the call.
				    DataAccess.LogMessage("GetNewsContentList in GetContentList.cs: " + ex.Message + " Inner info: " + ex.InnerException + " .", "ID = 193", this.userInfo.UserID, this.currentModuleId, portalSettings);
				}
			    }

			}
		    }
		}
	    } else if (request.QueryString["ascda"] != null) {
		// Archive-month branch. The ascda value holds month and year separated by '/', in that
		// order.
		string[] dateComponents = request.QueryString["ascda"].Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
		int month = 0;
		int year = 0;
		int dateType = 0;
		int displayType = (int)DisplayListType.AllContent;
		int eventsFilterType = 0;

		// Exactly two parts are required. As in the day branch, teventsfilter must parse or
		// nothing is queried.
		if (dateComponents.Length == 2) {
		    if (
			    int.TryParse(request.QueryString["teventsfilter"], out eventsFilterType) && 
			    int.TryParse(dateComponents[1], out year) &&
			    int.TryParse(dateComponents[0], out month)
			) {

			// Here the try also covers date construction and range checks, so an exception there
			// is logged instead of escaping.
			try {
			    if (month >= DateTime.MinValue.Month && month <= DateTime.MaxValue.Month && year >= DateTime.MinValue.Year && year <= DateTime.MaxValue.Year) {

			    DateTime fromDate = new DateTime(year, month, 1, 00, 00, 00);
			    // The end time is the last second of the month. For month 4, the range runs from
			    // the 1st at 00:00:00 to the 30th at 23:59:59.
			    DateTime toDate = fromDate.AddMonths(1).AddSeconds(-1);

			    // This path subtracts only the Hours part of the zone's BaseUtcOffset instead of
			    // calling ConvertTimeToUtc. With an offset of +02:00, 00:00:00 on the 1st becomes
			    // 22:00:00 on the last day of the previous month.
			    fromDate = fromDate.AddHours(-portalSettings.TimeZone.BaseUtcOffset.Hours);
			    toDate = toDate.AddHours(-portalSettings.TimeZone.BaseUtcOffset.Hours);

			    // The flags below are read exactly as in the day branch: hidenotcurlang, asctd,
			    // ascf, asctp and aschm.
			    bool hideNonLocalized = (request.QueryString["hidenotcurlang"] != null ? request.QueryString["hidenotcurlang"] == "1" ? false : true : true);

			    dateType = 0;

			    if (request.QueryString["asctd"] != null) {
				if (request.QueryString["asctd"] == "1") {
				    dateType = 2;
				} else if (request.QueryString["asctd"] == "2") {
				    dateType = 1;
				}
			    }

			    bool showOnlyFeaturedItems = false;
			    if (request.QueryString["ascf"] != null && request.QueryString["ascf"] == "1") {
				showOnlyFeaturedItems = true;
			    }

			    int archivedDisplayType = 0;
			    if (request.QueryString["asctp"] != null && int.TryParse(request.QueryString["asctp"], out archivedDisplayType)) {
				if (archivedDisplayType == 1) {
				    displayType = (int)DisplayListType.Articles;
				} else if (archivedDisplayType == 2) {
				    displayType = (int)DisplayListType.Events;
				}
			    }

			    Nullable<int> archivedParentCategoryId = null;

			    if (request.QueryString["aschm"] != null && int.TryParse(request.QueryString["aschm"], out archivedDisplayType)) {
				archivedParentCategoryId = archivedDisplayType;
			    }

			    // ShowDescriptionMode is set by the same rules as in the day branch. For example,
			    // Events with aschm 4 gives "-14".
			    if ((DisplayListType)displayType == DisplayListType.AllContent) {
				if (archivedParentCategoryId != null) {
				    this.ShowDescriptionMode = "-3" + archivedParentCategoryId;
				}
			    } else if ((DisplayListType)displayType == DisplayListType.Events) {
				if (archivedParentCategoryId != null) {
				    this.ShowDescriptionMode = "-1" + archivedParentCategoryId;
				}
				else {
				    this.ShowDescriptionMode = "-1";
				}
			    } else {
				this.ShowDescriptionMode = "-2";
			    }

				// The call is DisplayListByArchiveDateRange, not the calendar variant, but it
				// takes the same argument list as the day branch.
				if (StringHelpers.CheckSQLDateTimeRange(toDate) && StringHelpers.CheckSQLDateTimeRange(fromDate)) {
				    list = dbcon.DisplayListByArchiveDateRange(portalSettings.PortalId, NewsModuleSettings, permissions, this.ItemsFrom, this.ItemsFrom + itemsNumber - 1, this.socialUserId, this.socialGroupId, eventsFilterType, hideNonLocalized, showOnlyFeaturedItems, dateType, fromDate, toDate, (DisplayListType)displayType, archivedParentCategoryId);
				}
			    }
			} catch (Exception ex) {
			    // Logs failures from parsing, date arithmetic or the query. The list stays empty
			    // unless the call had already returned.
			    DataAccess.LogMessage("GetNewsContentList in GetContentList.cs: " + ex.Message + " Inner info: " + ex.InnerException + " .", "ID = 211", this.userInfo.UserID, this.currentModuleId, portalSettings);
			}
		    }
		}
	    } else if (request.QueryString["ascy"] != null) {
		// Archive-year branch. ascy is parsed directly as the year, with no '/' splitting.
		int year = 0;
		int dateType = 0;
		int displayType = (int)DisplayListType.AllContent;
		int eventsFilterType = 0;

		// teventsfilter and ascy must both parse, or the branch does nothing.
		if (
			int.TryParse(request.QueryString["teventsfilter"], out eventsFilterType) && 
			int.TryParse(request.QueryString["ascy"], out year)
		    ) {
		    try {
			if (year >= DateTime.MinValue.Year && year <= DateTime.MaxValue.Year) {

			DateTime fromDate = new DateTime(year, 1, 1, 00, 00, 00);
			// Covers the whole year, from January 1st at 00:00:00 to December 31st at 23:59:59
			// local time.
			DateTime toDate = fromDate.AddYears(1).AddSeconds(-1);

			// Uses the same whole-hour shift by BaseUtcOffset as the month branch.
			fromDate = fromDate.AddHours(-portalSettings.TimeZone.BaseUtcOffset.Hours);
			toDate = toDate.AddHours(-portalSettings.TimeZone.BaseUtcOffset.Hours);

			bool hideNonLocalized = (request.QueryString["hidenotcurlang"] != null ? request.QueryString["hidenotcurlang"] == "1" ? false : true : true);

			dateType = 0;

			if (request.QueryString["asctd"] != null) {
			    if (request.QueryString["asctd"] == "1") {
				dateType = 2;
			    } else if (request.QueryString["asctd"] == "2") {
				dateType = 1;
			    }
			}

			bool showOnlyFeaturedItems = false;
			if (request.QueryString["ascf"] != null && request.QueryString["ascf"] == "1") {
			    showOnlyFeaturedItems = true;
			}

			int archivedDisplayType = 0;
			if (request.QueryString["asctp"] != null && int.TryParse(request.QueryString["asctp"], out archivedDisplayType)) {
			    if (archivedDisplayType == 1) {
				displayType = (int)DisplayListType.Articles;
			    } else if (archivedDisplayType == 2) {
				displayType = (int)DisplayListType.Events;
			    }
			}

			Nullable<int> archivedParentCategoryId = null;

			if (request.QueryString["aschm"] != null && int.TryParse(request.QueryString["aschm"], out archivedDisplayType)) {
			    archivedParentCategoryId = archivedDisplayType;
			}

			if ((DisplayListType)displayType == DisplayListType.AllContent) {
			    if (archivedParentCategoryId != null) {
				this.ShowDescriptionMode = "-3" + archivedParentCategoryId;
			    }
			} else if ((DisplayListType)displayType == DisplayListType.Events) {
			    if (archivedParentCategoryId != null) {
				this.ShowDescriptionMode = "-1" + archivedParentCategoryId;
			    }
			    else {
				this.ShowDescriptionMode = "-1";
			    }
			} else {
			    this.ShowDescriptionMode = "-2";
			}

			    // Uses the archive range query with the year bounds. The remaining flags are read
			    // as in the other date branches.
			    if (StringHelpers.CheckSQLDateTimeRange(toDate) && StringHelpers.CheckSQLDateTimeRange(fromDate)) {
				list = dbcon.DisplayListByArchiveDateRange(portalSettings.PortalId, NewsModuleSettings, permissions, this.ItemsFrom, this.ItemsFrom + itemsNumber - 1, this.socialUserId, this.socialGroupId, eventsFilterType, hideNonLocalized, showOnlyFeaturedItems, dateType, fromDate, toDate, (DisplayListType)displayType, archivedParentCategoryId);
			    }
			}
		    } catch (Exception ex) {
			// Failures in the year branch are logged, and the list stays as it was.
			DataAccess.LogMessage("GetNewsContentList in GetContentList.cs: " + ex.Message + " Inner info: " + ex.InnerException + " .", "ID = 211", this.userInfo.UserID, this.currentModuleId, portalSettings);
		    }
		}
	    }
	    else if (request.QueryString["cat"] != null && request.QueryString["cfs"] == null) {
		int catID = 0;
		// A non-numeric cat skips the whole branch, including the ShowDescriptionMode update.
		if (int.TryParse(request.QueryString["cat"], out catID)) {
		    int menuModuleId = 0;
		    // In this branch teventsfilter is read as a menu module id. A failed parse leaves 0,
		    // so the module's own EventsFilterType is kept.
		    int.TryParse(request.QueryString["teventsfilter"], out menuModuleId);
		    EventsFilterType eventsFilterType = NewsModuleSettings.EventsFilterType;
		    if (menuModuleId > 0) {
			// If the menu module has stored settings, their EventsFilterType replaces the module
			// default. A null result keeps the default.
			MenuController.MenuSettings menuSettings = new MenuController().GetMenuSettings(portalSettings.PortalId, menuModuleId, true);
			if (menuSettings != null) {
			    eventsFilterType = menuSettings.EventsFilterType;
			}
		    }
		    bool showOnlyFeaturedItems = false;
		    if (request.QueryString["ascf"] != null && request.QueryString["ascf"] == "1") {
			showOnlyFeaturedItems = true;
		    }
		    // asctp and aschm are read as in the date branches. This branch does not read
		    // hidenotcurlang or asctd.
		    int displayType = (int)DisplayListType.AllContent;
		    int archivedDisplayType = 0;
		    if (request.QueryString["asctp"] != null && int.TryParse(request.QueryString["asctp"], out archivedDisplayType)) {
			if (archivedDisplayType == 1) {
			    displayType = (int)DisplayListType.Articles;
			} else if (archivedDisplayType == 2) {
			    displayType = (int)DisplayListType.Events;
			}
		    }
		    Nullable<int> archivedParentCategoryId = null;
		    if (request.QueryString["aschm"] != null && int.TryParse(request.QueryString["aschm"], out archivedDisplayType)) {
			archivedParentCategoryId = archivedDisplayType;
		    }
		    // Sets ShowDescriptionMode by the same rules as the date branches.
		    if ((DisplayListType)displayType == DisplayListType.AllContent) {
			if (archivedParentCategoryId != null) {
			    this.ShowDescriptionMode = "-3" + archivedParentCategoryId;
			}
		    } else if ((DisplayListType)displayType == DisplayListType.Events) {
			if (archivedParentCategoryId != null) {
			    this.ShowDescriptionMode = "-1" + archivedParentCategoryId;
			}
			else {
			    this.ShowDescriptionMode = "-1";
			}
		    } else {
			this.ShowDescriptionMode = "-2";
		    }

		    // Filtrowanie pobieranych danych listy w oparciu o klasyfikacje artykułów. 
		    try {
			// In a social instance a non-zero group id takes priority over the user id. If both
			// are 0, no query runs and the list stays empty. Outside a social instance both ids
			// are passed as 0.
			if (NewsModuleSettings.IsSocialInstance) {
			    if (socialGroupId != 0) {
				list = dbcon.DisplayListByCategoryMenu(NewsModuleSettings, permissions, this.ItemsFrom, this.ItemsFrom + itemsNumber - 1, 0, this.socialGroupId, showOnlyFeaturedItems, catID, (DisplayListType)displayType, eventsFilterType, archivedParentCategoryId);
			    } else if (socialUserId != 0) {
				list = dbcon.DisplayListByCategoryMenu(NewsModuleSettings, permissions, this.ItemsFrom, this.ItemsFrom + itemsNumber - 1, this.socialUserId, 0, showOnlyFeaturedItems, catID, (DisplayListType)displayType, eventsFilterType, archivedParentCategoryId);
			    }
			}
			else {
			    list = dbcon.DisplayListByCategoryMenu(NewsModuleSettings, permissions, this.ItemsFrom, this.ItemsFrom + itemsNumber - 1, 0, 0, showOnlyFeaturedItems, catID, (DisplayListType)displayType, eventsFilterType, archivedParentCategoryId);
			}
		    } catch (Exception ex) {
			// The log text is the same as at the other call sites, and the list keeps its prior
			// value.
			DataAccess.LogMessage("GetNewsContentList in GetContentList.cs: " + ex.Message + " Inner info: " + ex.InnerException + " .", "ID = 281", this.userInfo.UserID, this.currentModuleId, portalSettings);
		    }
		}
	    } else if (request.QueryString["tag_id"] != null) {
		// Tag branch. Here teventsfilter is parsed into tagID and used as the id for loading tag
		// cloud settings. The tag_id value itself is parsed later into catID.
		int tagID = 0;
		int.TryParse(request.QueryString["teventsfilter"], out tagID);
		EventsFilterType eventsFilterType = NewsModuleSettings.EventsFilterType;
		// Only a positive tagID loads tag cloud settings, whose EventsFilterType then replaces the
		// module default.
		if (tagID > 0) {
		    TagCloudController.TagCloudSettings tagCloudSettings = new TagCloudController().GetTagCloudSettings(portalSettings.PortalId, tagID);
		    if (tagCloudSettings != null) {
			eventsFilterType = tagCloudSettings.EventsFilterType;
		    }
		}
		int catID = 0;
		bool showOnlyFeaturedItems = false;
		bool hideNonLocalized = (request.QueryString["hidenotcurlang"] != null ? request.QueryString["hidenotcurlang"] == "1" ? false : true : true);
		// asctd is mapped here into showAllCategories, using the same 1→2 and 2→1 mapping the date
		// branches use for dateType.
		int showAllCategories = 0;
		if (request.QueryString["asctd"] != null) {
		    if (request.QueryString["asctd"] == "1") {
			showAllCategories = 2;
		    } else if (request.QueryString["asctd"] == "2") {
			showAllCategories = 1;
		    }
		}
		if (request.QueryString["ascf"] != null && request.QueryString["ascf"] == "1") {
		    showOnlyFeaturedItems = true;
		}
		int displayType = (int)DisplayListType.AllContent;
		int archivedDisplayType = 0;
		if (request.QueryString["asctp"] != null && int.TryParse(request.QueryString["asctp"], out archivedDisplayType)) {
		    if (archivedDisplayType == 1) {
			displayType = (int)DisplayListType.Articles;
		    } else if (archivedDisplayType == 2) {
			displayType = (int)DisplayListType.Events;
		    }
		}
		Nullable<int> archivedParentCategoryId = null;
		if (request.QueryString["aschm"] != null && int.TryParse(request.QueryString["aschm"], out archivedDisplayType)) {
		    archivedParentCategoryId = archivedDisplayType;
		}
		// Sets ShowDescriptionMode by the same rules as the other branches.
		if ((DisplayListType)displayType == DisplayListType.AllContent) {
		    if (archivedParentCategoryId != null) {
			this.ShowDescriptionMode = "-3" + archivedParentCategoryId;
		    }
		} else if ((DisplayListType)displayType == DisplayListType.Events) {
		    if (archivedParentCategoryId != null) {
			this.ShowDescriptionMode = "-1" + archivedParentCategoryId;
		    }
		    else {
			this.ShowDescriptionMode = "-1";
		    }
		} else {
		    this.ShowDescriptionMode = "-2";
		}
		try {
		    // If tag_id parses and tagID is positive, the query-string flags and tagID are passed.
		    // Group still takes priority over user in a social instance.
		    if (int.TryParse(request.QueryString["tag_id"], out catID) && tagID > 0) {
			if (NewsModuleSettings.IsSocialInstance) {
			    if (socialGroupId != 0) {
				list = dbcon.DisplayListByTagId(NewsModuleSettings, permissions, this.ItemsFrom, this.ItemsFrom + itemsNumber - 1, 0, this.socialGroupId, tagID, hideNonLocalized, showOnlyFeaturedItems, showAllCategories, catID, (DisplayListType)displayType, eventsFilterType, archivedParentCategoryId);
			    } else if (socialUserId != 0) {
				list = dbcon.DisplayListByTagId(NewsModuleSettings, permissions, this.ItemsFrom, this.ItemsFrom + itemsNumber - 1, this.socialUserId, 0, tagID, hideNonLocalized, showOnlyFeaturedItems, showAllCategories, catID, (DisplayListType)displayType, eventsFilterType, archivedParentCategoryId);
			    }
			}
			else {
			    list = dbcon.DisplayListByTagId(NewsModuleSettings, permissions, this.ItemsFrom, this.ItemsFrom + itemsNumber - 1, 0, 0, tagID, hideNonLocalized, showOnlyFeaturedItems, showAllCategories, catID, (DisplayListType)displayType, eventsFilterType, archivedParentCategoryId);
			}
		    }
		    else if (int.TryParse(request.QueryString["tag_id"], out catID)) {
			if (NewsModuleSettings.AutoAddChildCategories) {
			    showAllCategories = 2;
			} else if (NewsModuleSettings.ShowAllCategories) {
			    showAllCategories = 0;
			} else {
			    showAllCategories = 1;
			}
			if (NewsModuleSettings.IsSocialInstance) {
			    if (socialGroupId != 0) {
				list = dbcon.DisplayListByTagId(NewsModuleSettings, permissions, this.ItemsFrom, this.ItemsFrom + itemsNumber - 1, 0, this.socialGroupId, 0, NewsModuleSettings.ShowAllAuthors, showOnlyFeaturedItems, showAllCategories, catID, (DisplayListType)displayType, eventsFilterType, archivedParentCategoryId);
			    } else if (socialUserId != 0) {
				list = dbcon.DisplayListByTagId(NewsModuleSettings, permissions, this.ItemsFrom, this.ItemsFrom + itemsNumber - 1, this.socialUserId, 0, 0, NewsModuleSettings.ShowAllAuthors, showOnlyFeaturedItems, showAllCategories, catID, (DisplayListType)displayType, eventsFilterType, archivedParentCategoryId);
			    }
			}
			else {
			    list = dbcon.DisplayListByTagId(NewsModuleSettings, permissions, this.ItemsFrom, this.ItemsFrom + itemsNumber - 1, 0, 0, 0, NewsModuleSettings.ShowAllAuthors, showOnlyFeaturedItems, showAllCategories, catID, (DisplayListType)displayType, eventsFilterType, archivedParentCategoryId);
			}
		    }
		} catch (Exception ex) {
		    // Failures from both tag queries are logged here.
		    DataAccess.LogMessage("GetNewsContentList in GetContentList.cs: " + ex.Message + " Inner info: " + ex.InnerException + " .", "ID = 345", this.userInfo.UserID, this.currentModuleId, portalSettings);
		}
	    }
	    else if (request.QueryString["ascua"] != null) {
		// Author branch. A numeric ascua is passed as the author id. ShowDescriptionMode and the
		// display-type flags are left untouched.
		int authorID = 0;

		try {
		    if (int.TryParse(request.QueryString["ascua"], out authorID)) {
			// Uses the same social-instance rule: group first, then user, and no call when both
			// are 0.
			if (NewsModuleSettings.IsSocialInstance) {
			    if (socialGroupId != 0) {
				list = dbcon.NewsArticlesByAuthor(portalSettings.PortalId, NewsModuleSettings, permissions, this.ItemsFrom, this.ItemsFrom + itemsNumber - 1, 0, this.socialGroupId, authorID);
			    } else if (socialUserId != 0) {
				list = dbcon.NewsArticlesByAuthor(portalSettings.PortalId, NewsModuleSettings, permissions, this.ItemsFrom, this.ItemsFrom + itemsNumber - 1, this.socialUserId, 0, authorID);
			    }
			}
			else {
			    list = dbcon.NewsArticlesByAuthor(portalSettings.PortalId, NewsModuleSettings, permissions, this.ItemsFrom, this.ItemsFrom + itemsNumber - 1, 0, 0, authorID);
			}
		    }
		} catch (Exception ex) {
		    // Failures in the author query are logged, and the list stays as it was.
		    DataAccess.LogMessage("GetNewsContentList in GetContentList.cs: " + ex.Message + " Inner info: " + ex.InnerException + " .", "ID = 378", this.userInfo.UserID, this.currentModuleId, portalSettings);
		}
	    }
	    else if (request.QueryString["ascag"] != null) {
		int authorGroupID = 0;

		try {
		    if (int.TryParse(request.QueryString["ascag"], out authorGroupID)) {
			list = dbcon.NewsArticlesByAuthorGroup(portalSettings.PortalId, NewsModuleSettings, permissions, this.ItemsFrom, this.ItemsFrom + itemsNumber - 1, authorGroupID);
		    }
		} catch (Exception ex) {
		    DataAccess.LogMessage("GetNewsContentList in GetContentList.cs: " + ex.Message + " Inner info: " + ex.InnerException + " .", "ID = 393", this.userInfo.UserID, this.currentModuleId, portalSettings);
		}

	    }
	    else if (request.QueryString["src"] != null) {
		int searchConfigId = 0;
		if (int.TryParse(request.QueryString["teventsfilter"], out searchConfigId)) {
		    SearchController.SearchSettings searchSettings = new SearchController().GetSearchSettings(portalId, searchConfigId);
		    if (searchSettings != null) {
			// The term is lowercased, URL-decoded again and trimmed. An empty result skips the
			// search.
			string urlSearchTerm = HttpUtility.UrlDecode(request.QueryString["src"].ToLower()).Trim();

			if (!string.IsNullOrEmpty(urlSearchTerm)) {
			    CustomFieldsDB.CustomFieldsSearchOptions searchOptions = new CustomFields.CustomFieldsDB.CustomFieldsSearchOptions();
			    searchOptions.UserInfo = userInfo;

			    // The quotation phrase and the separate term list both come from the same decoded
			    // term. An empty quotation phrase selects the plain-terms path below.
			    string searchTermQuotation = StringHelpers.GetSearchQuotationConditionPhrase(urlSearchTerm);
			    List<string> searchTerms = StringHelpers.GetSearchConditionPhrase(urlSearchTerm);

			    // An empty term list skips everything, including the ShowDescriptionMode update.
			    if (searchTerms.Count > 0) {
				// If both articles and events are searched, with a day limit of 30, the mode
				// becomes "-230". Without a limit it stays unchanged. Events alone give "-130" or
				// "-1", and articles alone give "-2".
				if (searchSettings.SearchArticles && searchSettings.SearchEvents) {
				    if (searchSettings.SearchEventsLimitByDays != null)
					this.ShowDescriptionMode = "-2" + searchSettings.SearchEventsLimitByDays.Value;
				} else if (searchSettings.SearchEvents) {
				    if (searchSettings.SearchEventsLimitByDays != null)
					this.ShowDescriptionMode = "-1" + searchSettings.SearchEventsLimitByDays.Value;
				    else
					this.ShowDescriptionMode = "-1";
				} else {
				    this.ShowDescriptionMode = "-2";
				}

				try {
				    // Przygotowanie filtrów pobierania danych, szukanie globalnie, bez ograniczeń 
				    CustomFieldsFilter customFieldsFilter = new CustomFieldsFilter();
				    // The ArticlesQuery is empty, so only the filter decides the matches. The
				    // inclusive range and page size follow the same ItemsFrom/itemsNumber rule as
				    // the other branches.
				    searchOptions.PortalID = portalId;
				    searchOptions.ArticlesQuery = string.Empty;
				    searchOptions.ItemsFrom = ItemsFrom;
				    searchOptions.ItemsTo = ItemsFrom + itemsNumber - 1;
				    searchOptions.NumberOfItemsToList = itemsNumber;
				    searchOptions.LocaleCode = currentCulture;
				    searchOptions.DaylightSavingTime = NewsPortalSettings.DaylightSavingTime;

				    // Social user and group ids are copied only when positive. Otherwise the
				    // options keep their defaults.
				    if (socialUserId > 0) {
					searchOptions.DNNUserID = socialUserId;
				    }
				    if (socialGroupId > 0) {
					searchOptions.DNNGroupID = socialGroupId;
				    }

				    // Letter mode: "other", "all_alphabets" and "-" are passed through as special
				    // markers. Any other term must match an entry in the configured alphabet,
				    // ignoring case, and is stored in upper case, so "b" becomes "B".
				    if (searchSettings.SearchType == SearchType.ByLetter) {
				    	SearchController.SearchByLetterHelper searchByLetter = new SearchController.SearchByLetterHelper(portalSettings, searchSettings);
					customFieldsFilter.Alphabet = searchByLetter.SearchAlphabet;

					if (urlSearchTerm.ToLower() == "other") {
						customFieldsFilter.ByLetter = "other";
					} else if (urlSearchTerm.ToLower() == "all_alphabets") {
						customFieldsFilter.ByLetter = "All_alphabets";
					} else if (urlSearchTerm.ToLower() == "-") {
						customFieldsFilter.ByLetter = "-";
					} else if (searchByLetter.SearchAlphabetList.Contains(urlSearchTerm, StringComparer.InvariantCultureIgnoreCase)) {
						customFieldsFilter.ByLetter = searchByLetter.SearchAlphabetList.Where(letter => string.Equals(letter, urlSearchTerm, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault().ToUpper();
					}

					// The search runs only if ByLetter ended up non-empty. A term that is neither
					// a marker nor in the alphabet returns the empty list.
					if (!string.IsNullOrEmpty(customFieldsFilter.ByLetter)) {
						list = new NewsDataController(portalSettings, userInfo, NewsPortalSettings.DaylightSavingTime).SearchNewsContent(portalSettings.PortalId, NewsModuleSettings, permissions, searchSettings, customFieldsFilter, searchOptions);
					}
				    } else if (string.IsNullOrEmpty(searchTermQuotation)) {
					foreach (string strSingleSearchTerm in searchTerms) {
					    customFieldsFilter.SearchFieldValue += " " + strSingleSearchTerm;
					}
					list = dbcon.SearchNewsContent(portalSettings.PortalId, NewsModuleSettings, permissions, searchSettings, customFieldsFilter, searchOptions);
				    } else {
					// With a quoted phrase, the phrase is searched first. The separate terms are
					// used as a fallback or as extra results below.
					customFieldsFilter.SearchFieldValue += " " + searchTermQuotation;

					list = dbcon.SearchNewsContent(portalSettings.PortalId, NewsModuleSettings, permissions, searchSettings, customFieldsFilter, searchOptions);
					// No phrase matches: SearchFieldValue is rebuilt from the separate terms, and
					// their results replace the list.
					if (list.listArticle.Count == 0) {
					    customFieldsFilter.SearchFieldValue = string.Empty;
					    foreach (string strSingleSearchTerm in searchTerms) {
						customFieldsFilter.SearchFieldValue += " " + strSingleSearchTerm;
					    }
					    list = dbcon.SearchNewsContent(portalSettings.PortalId, NewsModuleSettings, permissions, searchSettings, customFieldsFilter, searchOptions);
					} else if (list.listArticle.Count < 50) {
					    customFieldsFilter.SearchFieldValue = string.Empty;
					    foreach (string strSingleSearchTerm in searchTerms) {
						customFieldsFilter.SearchFieldValue += " " + strSingleSearchTerm;
					    }
					    NewsDataController.NewsArticles listAdditional = dbcon.SearchNewsContent(portalSettings.PortalId, NewsModuleSettings, permissions, searchSettings, customFieldsFilter, searchOptions);
					    if (listAdditional.listArticle.Count > 0) {
						// The paging total comes from the broader term search, so pager counts
						// reflect the combined results.
						list.AllItemsCountForPageing = listAdditional.AllItemsCountForPageing;

						// Removes from the extra results any article whose ArticleID already
						// appears in the phrase results, so the appended items are not duplicates.
						foreach (Article article in list.listArticle) {
						    for (Int32 i = 0; i < listAdditional.listArticle.Count; i++) {
							if (listAdditional.listArticle[i].ArticleID == article.ArticleID) {
							    listAdditional.listArticle.RemoveAt(i);
							}
						    }
						}

						if (listAdditional.listArticle.Count > 0) {
						    list.listArticle.AddRange(listAdditional.listArticle);
						}
					    }
					}
				    }
				} catch (Exception ex) {
				    // A failure in any of the search calls is logged. list keeps whatever was
				    // assigned before the exception.
				    DataAccess.LogMessage("GetNewsContentList in GetContentList.cs: " + ex.Message + " Inner info: " + ex.InnerException + " .", "ID = 479", this.userInfo.UserID, this.currentModuleId, portalSettings);
				}
			    }
			}
		    }
		}
	    } else if (request.QueryString["cfs"] != null) {
		int customFieldSearchConfigId = 0;
		if (int.TryParse(request.QueryString["cfs"], out customFieldSearchConfigId)) {
		    SearchController.SearchSettings searchSettings = new SearchController().GetSearchSettings(portalId, customFieldSearchConfigId);
		    if (searchSettings != null) {
			if (searchSettings.FieldsTemplateID != null) {
			    // Parameters from Query String settings
			    CustomFieldsDB.CustomFieldsSearchOptions searchOptions = new CustomFields.CustomFieldsDB.CustomFieldsSearchOptions();
			    searchOptions.UserInfo = userInfo;
			    // A configured SharingPortalID replaces the current portal id in the search
			    // options.
			    if (searchSettings.SharingPortalID != null) {
				searchOptions.PortalID = searchSettings.SharingPortalID.Value;
			    }
			    else {
				searchOptions.PortalID = portalId;
			    }
			    searchOptions.QueryStringLoadFieldsTemplateID = searchSettings.FieldsTemplateID.Value;

			    // Sprawdzenie pobierania CustomFields dla danej kategorii
			    if (searchSettings.UseCategoriesFieldTemplates && request.QueryString["cat"] != null) {
				int categoryId = 0;
				if (int.TryParse(request.QueryString["cat"], out categoryId)) {
				    int fieldTemplateByCategoryID = SearchController.GetFieldTemplateByCategoryID(searchSettings.ModuleID, categoryId);
				    if (fieldTemplateByCategoryID != 0) {
					searchOptions.QueryStringLoadFieldsTemplateID = fieldTemplateByCategoryID;
				    }
				}
			    }

			    // The conditions collected below go into three places. arrTerms and arrConditions
			    // hold SQL fragments for columns. arrListItemsDict groups checkbox-list values by
			    // field number, and advancedSearchFilters takes the non-column filters.
			    string customFieldSearchTerm = string.Empty;
			    string[] key_cfid;
			    List<string> arrTerms = new List<string>();
			    List<string> arrConditions = new List<string>();
			    Dictionary<int, List<int>> arrListItemsDict = new Dictionary<int, List<int>>();
			    CustomFieldsFilter advancedSearchFilters = new CustomFields.CustomFieldsFilter();
			    // Set by a min/max pair that cannot form a range. It stops the key scan and
			    // suppresses the query entirely.
			    bool emptySearch = false;
			    string owner_qualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();

			    // Each key is split at its last underscore. "NumericUpDown_min_abc" gives the
			    // prefix "NumericUpDown_min" and the column suffix "abc". A key with no
			    // underscore, or one only at position 0, stays whole.
			    foreach (string key_cfid_string in request.QueryString.Keys) {
				if (key_cfid_string == null)
				    continue;

				int sep = key_cfid_string.LastIndexOf('_');
				key_cfid = sep > 0 ? new string[] { key_cfid_string.Substring(0, sep), key_cfid_string.Substring(sep + 1) } : new string[] { key_cfid_string };

				// A suffix containing ']' is skipped, since the suffix is placed inside [ ] as a
				// column name in every condition below.
				if (key_cfid.Length > 1 && key_cfid[1].Contains("]"))
				    continue;

				switch (key_cfid[0]) {
				    case "TextBox":
					// key_cfid[1] - pole typu TextBox
					string searchTermText = HttpUtility.UrlDecode(request.QueryString[key_cfid_string].ToLower()).Trim();

					List<string> searchTextTerms = StringHelpers.GetSearchConditionPhrase(searchTermText);

					if (searchTextTerms.Any()) {
					    StringBuilder searchCondition = new StringBuilder();
					    searchCondition.Append(" [" + key_cfid[1] + "]");
					    searchCondition.Append(" ( ( " + searchTextTerms[0].Replace("(a)", "&").Replace("(at)", "@").Replace("(dp)", ".").Replace("(sp)", " ") + " ) ");
					    searchCondition.Append(" OR " + "( " + searchTextTerms[0].Replace("(a)", "&").Replace("(at)", "@").Replace("(dp)", ".").Replace("(sp)", " ") + " ) ");
					    for (Int32 i = 1; i < searchTextTerms.Count; i++) {
						searchCondition.Append(" OR " + "( " + searchTextTerms[i].Replace("(a)", "&").Replace("(at)", "@").Replace("(dp)", ".").Replace("(sp)", " ") + " ) ");
						searchCondition.Append(" OR " + "( " + searchTextTerms[i].Replace("(a)", "&").Replace("(at)", "@").Replace("(dp)", ".").Replace("(sp)", " ") + " ) ");
					    }
					    searchCondition.Append(" ) ");
					    arrConditions.Add(searchCondition.ToString());
					}
					break;
				    case "TextEditor":
					// key_cfid[1] - pole typu TextEditor
					customFieldSearchTerm = request.QueryString[key_cfid_string];
					if (!string.IsNullOrEmpty(customFieldSearchTerm)) {
					    // TextEditor: a LIKE '%value%' condition on the column, with single quotes
					    // doubled, so it's becomes '%it''s%'.
					    arrConditions.Add(" [" + key_cfid[1] + "]" + " LIKE " + "'%" + customFieldSearchTerm.Replace("'", "''") + "%'");
					}
					break;
				    case "NumericUpDown":
					// key_cfid[1] - pole typu NumericUpDown			    			    
					customFieldSearchTerm = request.QueryString[key_cfid_string];
					int nud_ValWhole = 0;
					// NumericUpDown: an equality test, added only when the value is an integer.
					if (int.TryParse(customFieldSearchTerm, out nud_ValWhole)) {
					    arrConditions.Add(" [" + key_cfid[1] + "]" + " = " + nud_ValWhole);
					}
					break;
				    // The _max key splits to "NumericUpDown_max" and falls to default. Both bounds
				    // are read here through the _min key. Min 5 and max 10 give ">= 5 AND <= 10".
				    // A "-" leaves that side open. Equal, reversed or unparsable bounds set
				    // emptySearch.
				    case "NumericUpDown_min":
					// key_cfid[1] - pole typu NumericUpDown			    			    
					string strMinVal = request.QueryString[key_cfid_string];
					string strMaxVal = request.QueryString["NumericUpDown_max_" + key_cfid[1]];
					int nud_MinValWhole = 0;
					int nud_MaxValWhole = 0;
					if (int.TryParse(strMinVal, out nud_MinValWhole) && int.TryParse(strMaxVal, out nud_MaxValWhole)) {
					    if (nud_MinValWhole < nud_MaxValWhole) {
						arrConditions.Add(" ( [" + key_cfid[1] + "]" + " >= " + nud_MinValWhole + " AND " + "[" + key_cfid[1] + "]" + " <= " + nud_MaxValWhole + " ) ");
					    } else {
						emptySearch = true;
					    }
					} else if (strMinVal == "-" && int.TryParse(strMaxVal, out nud_MaxValWhole)) {
					    arrConditions.Add(" ( [" + key_cfid[1] + "]" + " <= " + nud_MaxValWhole + " ) ");
					} else if (strMaxVal == "-" && int.TryParse(strMinVal, out nud_MinValWhole)) {
					    arrConditions.Add(" ( [" + key_cfid[1] + "]" + " >= " + nud_MinValWhole + " ) ");
					} else {
					    emptySearch = true;
					}
					break;
				    case "NumericTextbox":
					// key_cfid[1] - pole typu NumericTextbox			    			    
					customFieldSearchTerm = request.QueryString[key_cfid_string];
					decimal nutb_ValWhole = 0;
					// The decimal is parsed and written with the invariant culture, so the SQL
					// text always uses '.' as the decimal point whatever the server culture.
					if (decimal.TryParse(customFieldSearchTerm, System.Globalization.NumberStyles.Any, System.Globalization.NumberFormatInfo.InvariantInfo, out nutb_ValWhole)) {
					    arrConditions.Add(" [" + key_cfid[1] + "]" + " = " + nutb_ValWhole.ToString(System.Globalization.CultureInfo.InvariantCulture));
					}
					break;
				    // Same min/max rules as the integer version, using decimal values and
				    // invariant formatting.
				    case "NumericTextbox_min":
					// key_cfid[1] - pole typu NumericTextbox
					strMinVal = request.QueryString[key_cfid_string];
					strMaxVal = request.QueryString["NumericTextbox_max_" + key_cfid[1]];
					decimal nutb_MinValWhole = 0;
					decimal nutb_MaxValWhole = 0;
					if (decimal.TryParse(strMinVal, System.Globalization.NumberStyles.Any, System.Globalization.NumberFormatInfo.InvariantInfo, out nutb_MinValWhole) && decimal.TryParse(strMaxVal, System.Globalization.NumberStyles.Any, System.Globalization.NumberFormatInfo.InvariantInfo, out nutb_MaxValWhole)) {
					    if (nutb_MinValWhole < nutb_MaxValWhole) {
						arrConditions.Add(" ( [" + key_cfid[1] + "]" + " >= " + nutb_MinValWhole.ToString(System.Globalization.CultureInfo.InvariantCulture) + " AND " + "[" + key_cfid[1] + "]" + " <= " + nutb_MaxValWhole.ToString(System.Globalization.CultureInfo.InvariantCulture) + " ) ");
					    } else {
						emptySearch = true;
					    }
					} else if (strMinVal == "-" && decimal.TryParse(strMaxVal, System.Globalization.NumberStyles.Any, System.Globalization.NumberFormatInfo.InvariantInfo, out nutb_MaxValWhole)) {
					    arrConditions.Add(" ( [" + key_cfid[1] + "]" + " <= " + nutb_MaxValWhole.ToString(System.Globalization.CultureInfo.InvariantCulture) + " ) ");
					} else if (strMaxVal == "-" && decimal.TryParse(strMinVal, System.Globalization.NumberStyles.Any, System.Globalization.NumberFormatInfo.InvariantInfo, out nutb_MinValWhole)) {
					    arrConditions.Add(" ( [" + key_cfid[1] + "]" + " >= " + nutb_MinValWhole.ToString(System.Globalization.CultureInfo.InvariantCulture) + " ) ");
					} else {						
					    emptySearch = true;
					}
					break;
				    // Keys "Calendar_x" and "Calendar_max_x" reach here, while "Calendar_min_x"
				    // splits to "Calendar_min" and falls to default. Both bounds are read by
				    // suffix. The check on the next lines stops a second condition for a column
				    // already covered.
				    case "Calendar":
					// key_cfid[1] - pole typu Calendar
				    case "Calendar_max":
					string calendarColumn = "[" + key_cfid[1] + "]";
					if (arrConditions.Any(condition => condition.Contains(calendarColumn)))
					    break;

					DateTime? strCalendar_min = EvriRen.Modules.LanraVexNews.CommonHelper.DateTimeHelper.GetValidatedValue(HttpUtility.UrlDecode(request.QueryString["Calendar_min_" + key_cfid[1]]));
					DateTime? strCalendar_max = EvriRen.Modules.LanraVexNews.CommonHelper.DateTimeHelper.GetValidatedValue(HttpUtility.UrlDecode(request.QueryString["Calendar_max_" + key_cfid[1]]));
					// Equal bounds widen to the whole day, from 00:00:00 to 23:59:59. Increasing
					// bounds are used as given. A reversed pair adds nothing. A single bound gives
					// an open range. Every value goes through ConvertDateTimeToUTC with
					// ci_TimeZoneID before being concatenated as SqlDateTime.
					if (strCalendar_min != null || strCalendar_max != null) {
					    if ((strCalendar_min != null && strCalendar_max != null)) {
						if (strCalendar_min.Value <= strCalendar_max.Value) {
						    if (strCalendar_min == strCalendar_max) {
							DateTime fromDate_ = new DateTime(strCalendar_min.Value.Year, strCalendar_min.Value.Month, strCalendar_min.Value.Day, 00, 00, 00);
							DateTime toDate_ = new DateTime(strCalendar_min.Value.Year, strCalendar_min.Value.Month, strCalendar_min.Value.Day, 23, 59, 59);
							SqlDateTime fromDate = (SqlDateTime)DateTimeHelper.ConvertDateTimeToUTC(fromDate_, portalSettings, ci_TimeZoneID);

							SqlDateTime toDate = (SqlDateTime)DateTimeHelper.ConvertDateTimeToUTC(toDate_, portalSettings, ci_TimeZoneID);

							arrConditions.Add(" ( [" + key_cfid[1] + "]" + " >= " + fromDate + " AND " + "[" + key_cfid[1] + "]" + " <= " + toDate + " ) ");
						    } else {
							SqlDateTime fromDate = (SqlDateTime)DateTimeHelper.ConvertDateTimeToUTC(strCalendar_min.Value, portalSettings, ci_TimeZoneID);

							SqlDateTime toDate = (SqlDateTime)DateTimeHelper.ConvertDateTimeToUTC(strCalendar_max.Value, portalSettings, ci_TimeZoneID);

							arrConditions.Add(" ( [" + key_cfid[1] + "]" + " >= " + fromDate + " AND " + "[" + key_cfid[1] + "]" + " <= " + toDate + " ) ");
						    }
						}
					    } else if (strCalendar_min != null) {
						SqlDateTime fromDate = (SqlDateTime)DateTimeHelper.ConvertDateTimeToUTC(strCalendar_min.Value, portalSettings, ci_TimeZoneID);
						arrConditions.Add(" ( [" + key_cfid[1] + "]" + " >= " + fromDate + " ) ");
					    } else {
						SqlDateTime toDate = (SqlDateTime)DateTimeHelper.ConvertDateTimeToUTC(strCalendar_max.Value, portalSettings, ci_TimeZoneID);
						arrConditions.Add(" ( [" + key_cfid[1] + "]" + " <= " + toDate + " ) ");
					    }
					}
					break;
				    case "CheckBoxField":
					// key_cfid[1] - pole typu CheckBoxField
					customFieldSearchTerm = request.QueryString[key_cfid_string];
					bool cbf_value;
					// CheckBoxField: bool.TryParse accepts "true" or "false" in any case and maps
					// them to 1 or 0. The literal "1" or "0" is used as given. Anything else adds
					// no condition.
					if (bool.TryParse(customFieldSearchTerm, out cbf_value)) {
					    arrConditions.Add(" [" + key_cfid[1] + "]" + " = " + (cbf_value ? "1" : "0"));
					} else {
					    if (customFieldSearchTerm == "1" || customFieldSearchTerm == "0") {
						arrConditions.Add(" [" + key_cfid[1] + "]" + " = " + customFieldSearchTerm);
					    }
					}
					break;
				    case "DropDownList":
					// key_cfid[1] - pole typu DropDownList
					customFieldSearchTerm = request.QueryString[key_cfid_string];
					int ddl_ValWhole = 0;
					if (int.TryParse(customFieldSearchTerm, out ddl_ValWhole)) {
					    // DropDownList: integer equality, stored in arrTerms, so in the final
					    // WHERE it comes before every arrConditions entry.
					    arrTerms.Add(" [" + key_cfid[1] + "]" + " = " + ddl_ValWhole);
					}
					break;
				    case "CheckBoxList":
					customFieldSearchTerm = request.QueryString[key_cfid_string];
					int cbl_ValWhole = 0;
					int cbl_key_cfid_1;
					// CheckBoxList: both the value and the key suffix must be integers. Values are
					// grouped by field number, ignoring repeats, and turned into conditions after
					// the scan.
					if (int.TryParse(customFieldSearchTerm, out cbl_ValWhole) && int.TryParse(key_cfid[1], out cbl_key_cfid_1)) {
					    if (arrListItemsDict.ContainsKey(cbl_key_cfid_1)) {
						List<int> arrI = new List<int>();
						if (arrListItemsDict.TryGetValue(cbl_key_cfid_1, out arrI)) {
						    if (!arrI.Contains(cbl_ValWhole)) {
							arrI.Add(cbl_ValWhole);
							arrListItemsDict[cbl_key_cfid_1] = arrI;
						    }
						}
					    } else {
						List<int> arrI = new List<int>();
						arrI.Add(cbl_ValWhole);
						arrListItemsDict.Add(cbl_key_cfid_1, arrI);
					    }
					}
					break;
				    case "advanced_by_category":
					customFieldSearchTerm = request.QueryString[key_cfid_string];
					if (!string.IsNullOrEmpty(customFieldSearchTerm)) {
					    int cbl_timeframebody;
					    if (int.TryParse(customFieldSearchTerm, out cbl_timeframebody)) {
						// Builds a comma-wrapped id list: 3 gives ",3,", then 8 gives ",3,8,".
						// Searching for ",v," rejects repeats without matching 3 inside 13. The
						// break here leaves only the switch.
						if (string.IsNullOrEmpty(advancedSearchFilters.ByCategoryIDList))
						    advancedSearchFilters.ByCategoryIDList = ",";

						if (advancedSearchFilters.ByCategoryIDList.Contains("," + customFieldSearchTerm + ",")) {
						    break;
						}

						advancedSearchFilters.ByCategoryIDList += customFieldSearchTerm + ",";
					    }
					}
					break;
				    case "advanced_by_author":
					customFieldSearchTerm = request.QueryString[key_cfid_string];
					if (!string.IsNullOrEmpty(customFieldSearchTerm)) {
					    int cbl_timeframebody;
					    if (int.TryParse(customFieldSearchTerm, out cbl_timeframebody)) {
						// Builds the same comma-wrapped list for author ids.
						if (string.IsNullOrEmpty(advancedSearchFilters.ByAuthorIDList))
						    advancedSearchFilters.ByAuthorIDList = ",";

						if (advancedSearchFilters.ByAuthorIDList.Contains("," + customFieldSearchTerm + ",")) {
						    break;
						}

						advancedSearchFilters.ByAuthorIDList += customFieldSearchTerm + ",";
					    }
					}
					break;
				    case "advanced_by_group":
					customFieldSearchTerm = request.QueryString[key_cfid_string];
					if (!string.IsNullOrEmpty(customFieldSearchTerm)) {
					    int cbl_timeframebody;
					    if (int.TryParse(customFieldSearchTerm, out cbl_timeframebody)) {
						// Builds the same comma-wrapped list for author group ids.
						if (string.IsNullOrEmpty(advancedSearchFilters.ByAuthorGroupIDList))
						    advancedSearchFilters.ByAuthorGroupIDList = ",";

						if (advancedSearchFilters.ByAuthorGroupIDList.Contains("," + customFieldSearchTerm + ",")) {
						    break;
						}

						advancedSearchFilters.ByAuthorGroupIDList += customFieldSearchTerm + ",";
					    }
					}
					break;
				    case "advanced_by_news_published":
				    case "advanced_by_news_published_max":
					// Once a published-date filter is set, later keys for it are ignored, so the
					// first matching key wins. The date rules match the Calendar case but target
					// the PublishedOnDate column.
					if (!string.IsNullOrEmpty(advancedSearchFilters.ByNewsPublishDate))
					    break;

					DateTime? dtDate_news_pub_time_param = EvriRen.Modules.LanraVexNews.CommonHelper.DateTimeHelper.GetValidatedValue(HttpUtility.UrlDecode(request.QueryString["advanced_by_news_published_" + key_cfid[1]]));
					DateTime? dtDate_news_pub_time_param_max = EvriRen.Modules.LanraVexNews.CommonHelper.DateTimeHelper.GetValidatedValue(HttpUtility.UrlDecode(request.QueryString["advanced_by_news_published_max_" + key_cfid[1]]));
					if (dtDate_news_pub_time_param != null || dtDate_news_pub_time_param_max != null) {
					    if (dtDate_news_pub_time_param != null && dtDate_news_pub_time_param_max != null) {
						if (dtDate_news_pub_time_param <= dtDate_news_pub_time_param_max) {
						    if (dtDate_news_pub_time_param == dtDate_news_pub_time_param_max) {
							DateTime fromDate_ = new DateTime(dtDate_news_pub_time_param.Value.Year, dtDate_news_pub_time_param.Value.Month, dtDate_news_pub_time_param.Value.Day, 00, 00, 00);
							DateTime toDate_ = new DateTime(dtDate_news_pub_time_param.Value.Year, dtDate_news_pub_time_param.Value.Month, dtDate_news_pub_time_param.Value.Day, 23, 59, 59);
							SqlDateTime fromDate = (SqlDateTime)DateTimeHelper.ConvertDateTimeToUTC(fromDate_, portalSettings, ci_TimeZoneID);

							SqlDateTime toDate = (SqlDateTime)DateTimeHelper.ConvertDateTimeToUTC(toDate_, portalSettings, ci_TimeZoneID);

							advancedSearchFilters.ByNewsPublishDate = " PublishedOnDate " + " >= " + fromDate + " AND " + " PublishedOnDate " + " <= " + toDate + " ";
						    } else {
							SqlDateTime fromDate = (SqlDateTime)DateTimeHelper.ConvertDateTimeToUTC(dtDate_news_pub_time_param.Value, portalSettings, ci_TimeZoneID);

							SqlDateTime toDate = (SqlDateTime)DateTimeHelper.ConvertDateTimeToUTC(dtDate_news_pub_time_param_max.Value, portalSettings, ci_TimeZoneID);

							advancedSearchFilters.ByNewsPublishDate = " PublishedOnDate " + " >= " + fromDate + " AND " + " PublishedOnDate " + " <= " + toDate + " ";
						    }
						}
					    } else if (dtDate_news_pub_time_param != null) {
						SqlDateTime fromDate = (SqlDateTime)DateTimeHelper.ConvertDateTimeToUTC(dtDate_news_pub_time_param.Value, portalSettings, ci_TimeZoneID);
						advancedSearchFilters.ByNewsPublishDate = " PublishedOnDate " + " >= " + fromDate + " ";
					    } else {
						SqlDateTime toDate = (SqlDateTime)DateTimeHelper.ConvertDateTimeToUTC(dtDate_news_pub_time_param_max.Value, portalSettings, ci_TimeZoneID);
						advancedSearchFilters.ByNewsPublishDate = " PublishedOnDate " + " <= " + toDate + " ";
					    }
					}
					break;
				    case "advanced_by_news_added":
				    case "advanced_by_news_added_max":
					// Same pattern as the published-date case, applied to CreatedOnDate.
					if (!string.IsNullOrEmpty(advancedSearchFilters.ByNewsDateAdded))
					    break;

					DateTime? dtDate_news_added_time_param = EvriRen.Modules.LanraVexNews.CommonHelper.DateTimeHelper.GetValidatedValue(HttpUtility.UrlDecode(request.QueryString["advanced_by_news_added_" + key_cfid[1]]));
					DateTime? dtDate_news_added_time_param_max = EvriRen.Modules.LanraVexNews.CommonHelper.DateTimeHelper.GetValidatedValue(HttpUtility.UrlDecode(request.QueryString["advanced_by_news_added_max_" + key_cfid[1]]));
					if (dtDate_news_added_time_param != null || dtDate_news_added_time_param_max != null) {
					    if (dtDate_news_added_time_param != null && dtDate_news_added_time_param_max != null) {
						if (dtDate_news_added_time_param <= dtDate_news_added_time_param_max) {
						    if (dtDate_news_added_time_param == dtDate_news_added_time_param_max) {
							DateTime fromDate_ = new DateTime(dtDate_news_added_time_param.Value.Year, dtDate_news_added_time_param.Value.Month, dtDate_news_added_time_param.Value.Day, 00, 00, 00);
							DateTime toDate_ = new DateTime(dtDate_news_added_time_param.Value.Year, dtDate_news_added_time_param.Value.Month, dtDate_news_added_time_param.Value.Day, 23, 59, 59);
							SqlDateTime fromDate = (SqlDateTime)DateTimeHelper.ConvertDateTimeToUTC(fromDate_, portalSettings, ci_TimeZoneID);

							SqlDateTime toDate = (SqlDateTime)DateTimeHelper.ConvertDateTimeToUTC(toDate_, portalSettings, ci_TimeZoneID);

							advancedSearchFilters.ByNewsDateAdded = " CreatedOnDate " + " >= " + fromDate + " AND " + " CreatedOnDate " + " <= " + toDate + " ";
						    } else {
							SqlDateTime fromDate = (SqlDateTime)DateTimeHelper.ConvertDateTimeToUTC(dtDate_news_added_time_param.Value, portalSettings, ci_TimeZoneID);

							SqlDateTime toDate = (SqlDateTime)DateTimeHelper.ConvertDateTimeToUTC(dtDate_news_added_time_param_max.Value, portalSettings, ci_TimeZoneID);

							advancedSearchFilters.ByNewsDateAdded = " CreatedOnDate " + " >= " + fromDate + " AND " + " CreatedOnDate " + " <= " + toDate + " ";
						    }
						}
					    } else if (dtDate_news_added_time_param != null) {
						SqlDateTime fromDate = (SqlDateTime)DateTimeHelper.ConvertDateTimeToUTC(dtDate_news_added_time_param.Value, portalSettings, ci_TimeZoneID);
						advancedSearchFilters.ByNewsDateAdded = " CreatedOnDate " + " >= " + fromDate + " ";
					    } else {
						SqlDateTime toDate = (SqlDateTime)DateTimeHelper.ConvertDateTimeToUTC(dtDate_news_added_time_param_max.Value, portalSettings, ci_TimeZoneID);
						advancedSearchFilters.ByNewsDateAdded = " CreatedOnDate " + " <= " + toDate + " ";
					    }
					}
					break;
				    case "advanced_by_news_expire":
				    case "advanced_by_news_expire_max":
					// Same pattern, applied to ExpireOnDate.
					if (!string.IsNullOrEmpty(advancedSearchFilters.ByNewsExpireDate))
					    break;

					DateTime? dtDate_news_expire_time_param = EvriRen.Modules.LanraVexNews.CommonHelper.DateTimeHelper.GetValidatedValue(HttpUtility.UrlDecode(request.QueryString["advanced_by_news_expire_" + key_cfid[1]]));
					DateTime? dtDate_news_expire_time_param_max = EvriRen.Modules.LanraVexNews.CommonHelper.DateTimeHelper.GetValidatedValue(HttpUtility.UrlDecode(request.QueryString["advanced_by_news_expire_max_" + key_cfid[1]]));
					if (dtDate_news_expire_time_param != null || dtDate_news_expire_time_param_max != null) {
					    if (dtDate_news_expire_time_param != null && dtDate_news_expire_time_param_max != null) {
						if (dtDate_news_expire_time_param <= dtDate_news_expire_time_param_max) {
						    if (dtDate_news_expire_time_param == dtDate_news_expire_time_param_max) {
							DateTime fromDate_ = new DateTime(dtDate_news_expire_time_param.Value.Year, dtDate_news_expire_time_param.Value.Month, dtDate_news_expire_time_param.Value.Day, 00, 00, 00);
							DateTime toDate_ = new DateTime(dtDate_news_expire_time_param.Value.Year, dtDate_news_expire_time_param.Value.Month, dtDate_news_expire_time_param.Value.Day, 23, 59, 59);
							SqlDateTime fromDate = (SqlDateTime)DateTimeHelper.ConvertDateTimeToUTC(fromDate_, portalSettings, ci_TimeZoneID);

							SqlDateTime toDate = (SqlDateTime)DateTimeHelper.ConvertDateTimeToUTC(toDate_, portalSettings, ci_TimeZoneID);

							advancedSearchFilters.ByNewsExpireDate = " ExpireOnDate " + " >= " + fromDate + " AND " + " ExpireOnDate " + " <= " + toDate + " ";
						    } else {
							SqlDateTime fromDate = (SqlDateTime)DateTimeHelper.ConvertDateTimeToUTC(dtDate_news_expire_time_param.Value, portalSettings, ci_TimeZoneID);

							SqlDateTime toDate = (SqlDateTime)DateTimeHelper.ConvertDateTimeToUTC(dtDate_news_expire_time_param_max.Value, portalSettings, ci_TimeZoneID);

							advancedSearchFilters.ByNewsExpireDate = " ExpireOnDate " + " >= " + fromDate + " AND " + " ExpireOnDate " + " <= " + toDate + " ";
						    }
						}
					    } else if (dtDate_news_expire_time_param != null) {
						SqlDateTime fromDate = (SqlDateTime)DateTimeHelper.ConvertDateTimeToUTC(dtDate_news_expire_time_param.Value, portalSettings, ci_TimeZoneID);
						advancedSearchFilters.ByNewsExpireDate = " ExpireOnDate " + " >= " + fromDate + " ";
					    } else {
						SqlDateTime toDate = (SqlDateTime)DateTimeHelper.ConvertDateTimeToUTC(dtDate_news_expire_time_param_max.Value, portalSettings, ci_TimeZoneID);
						advancedSearchFilters.ByNewsExpireDate = " ExpireOnDate " + " <= " + toDate + " ";
					    }
					}
					break;
				    case "advanced_by_news_modified":
				    case "advanced_by_news_modified_max":
					// Same pattern, applied to LastModifiedOnDate.
					if (!string.IsNullOrEmpty(advancedSearchFilters.ByNewsLastModified))
					    break;

					DateTime? dtDate_news_modified_time_param = EvriRen.Modules.LanraVexNews.CommonHelper.DateTimeHelper.GetValidatedValue(HttpUtility.UrlDecode(request.QueryString["advanced_by_news_modified_" + key_cfid[1]]));
					DateTime? dtDate_news_modified_time_param_max = EvriRen.Modules.LanraVexNews.CommonHelper.DateTimeHelper.GetValidatedValue(HttpUtility.UrlDecode(request.QueryString["advanced_by_news_modified_max_" + key_cfid[1]]));
					if (dtDate_news_modified_time_param != null || dtDate_news_modified_time_param_max != null) {
					    if (dtDate_news_modified_time_param != null && dtDate_news_modified_time_param_max != null) {
						if (dtDate_news_modified_time_param <= dtDate_news_modified_time_param_max) {
						    if (dtDate_news_modified_time_param == dtDate_news_modified_time_param_max) {
							DateTime fromDate_ = new DateTime(dtDate_news_modified_time_param.Value.Year, dtDate_news_modified_time_param.Value.Month, dtDate_news_modified_time_param.Value.Day, 00, 00, 00);
							DateTime toDate_ = new DateTime(dtDate_news_modified_time_param.Value.Year, dtDate_news_modified_time_param.Value.Month, dtDate_news_modified_time_param.Value.Day, 23, 59, 59);
							SqlDateTime fromDate = (SqlDateTime)DateTimeHelper.ConvertDateTimeToUTC(fromDate_, portalSettings, ci_TimeZoneID);

							SqlDateTime toDate = (SqlDateTime)DateTimeHelper.ConvertDateTimeToUTC(toDate_, portalSettings, ci_TimeZoneID);

							advancedSearchFilters.ByNewsLastModified = " LastModifiedOnDate " + " >= " + fromDate + " AND " + " LastModifiedOnDate " + " <= " + toDate + " ";
						    } else {
							SqlDateTime fromDate = (SqlDateTime)DateTimeHelper.ConvertDateTimeToUTC(dtDate_news_modified_time_param.Value, portalSettings, ci_TimeZoneID);

							SqlDateTime toDate = (SqlDateTime)DateTimeHelper.ConvertDateTimeToUTC(dtDate_news_modified_time_param_max.Value, portalSettings, ci_TimeZoneID);

							advancedSearchFilters.ByNewsLastModified = " LastModifiedOnDate " + " >= " + fromDate + " AND " + " LastModifiedOnDate " + " <= " + toDate + " ";
						    }
						}
					    } else if (dtDate_news_modified_time_param != null) {
						SqlDateTime fromDate = (SqlDateTime)DateTimeHelper.ConvertDateTimeToUTC(dtDate_news_modified_time_param.Value, portalSettings, ci_TimeZoneID);
						advancedSearchFilters.ByNewsLastModified = " LastModifiedOnDate " + " >= " + fromDate + " ";
					    } else {
						SqlDateTime toDate = (SqlDateTime)DateTimeHelper.ConvertDateTimeToUTC(dtDate_news_modified_time_param_max.Value, portalSettings, ci_TimeZoneID);
						advancedSearchFilters.ByNewsLastModified = " LastModifiedOnDate " + " <= " + toDate + " ";
					    }
					}
					break;
				    case "advanced_by_events_date":
				    case "advanced_by_events_date_max":
					// Event dates apply only when the search covers events and no earlier key has
					// set them. A reversed pair leaves ByEventStartDate false, so a later key may
					// still try.
					if (!advancedSearchFilters.ByEventStartDate && searchSettings.SearchEvents) {
					    DateTime? dtDate_param = EvriRen.Modules.LanraVexNews.CommonHelper.DateTimeHelper.GetValidatedValue(HttpUtility.UrlDecode(request.QueryString["advanced_by_events_date_" + key_cfid[1]]));
					    DateTime? dtDate_param_max = EvriRen.Modules.LanraVexNews.CommonHelper.DateTimeHelper.GetValidatedValue(HttpUtility.UrlDecode(request.QueryString["advanced_by_events_date_max_" + key_cfid[1]]));
					    if (dtDate_param != null || dtDate_param_max != null) {
						if (dtDate_param != null && dtDate_param_max != null) {
						    if (dtDate_param <= dtDate_param_max) {
							if (dtDate_param == dtDate_param_max) {
							    advancedSearchFilters.EventFromDateTime = DateTimeHelper.ConvertDateTimeToUTC(new DateTime(dtDate_param.Value.Year, dtDate_param.Value.Month, dtDate_param.Value.Day, 00, 00, 00), portalSettings, ci_TimeZoneID);
							    advancedSearchFilters.EventToDateTime = DateTimeHelper.ConvertDateTimeToUTC(new DateTime(dtDate_param.Value.Year, dtDate_param.Value.Month, dtDate_param.Value.Day, 23, 59, 59), portalSettings, ci_TimeZoneID);
							} else {
							    if (dtDate_param < dtDate_param_max) {
								advancedSearchFilters.EventFromDateTime = DateTimeHelper.ConvertDateTimeToUTC(dtDate_param.Value, portalSettings, ci_TimeZoneID);
								advancedSearchFilters.EventToDateTime = DateTimeHelper.ConvertDateTimeToUTC(dtDate_param_max.Value, portalSettings, ci_TimeZoneID);
							    }
							}
						    }
						} else if (dtDate_param != null) {
						    advancedSearchFilters.EventFromDateTime = DateTimeHelper.ConvertDateTimeToUTC(dtDate_param.Value, portalSettings, ci_TimeZoneID);
						} else {
						    advancedSearchFilters.EventToDateTime = DateTimeHelper.ConvertDateTimeToUTC(dtDate_param_max.Value, portalSettings, ci_TimeZoneID);
						}

						// ByEventStartDate is turned on only if at least one event bound was
						// actually set.
						if (advancedSearchFilters.EventFromDateTime != null || advancedSearchFilters.EventToDateTime != null) {
						    advancedSearchFilters.ByEventStartDate = true;
						}
					    }
					}
					break;
				    case "search":
					customFieldSearchTerm = HttpUtility.UrlDecode(request.QueryString[key_cfid_string]);
					if (!string.IsNullOrEmpty(customFieldSearchTerm)) {
					    string advancedSearchValue = string.Empty;
					    // Splitting on spaces and rejoining with single leading spaces turns "red
					    // car" into " red car".
					    string[] urlSearchTerms = customFieldSearchTerm.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
					    foreach (string strArticlesSearchTerm in urlSearchTerms) {
						advancedSearchValue += " " + strArticlesSearchTerm;
					    }

					    if (!string.IsNullOrEmpty(advancedSearchValue)) {
						advancedSearchFilters.SearchFieldValue = advancedSearchValue;
					    }
					}
					break;
				    case "sortoptions":
					int sortOpt;
					// sortoptions: an integer value becomes OrderByID. Other values are ignored.
					if (int.TryParse(request.QueryString[key_cfid_string], out sortOpt)) {
					    advancedSearchFilters.OrderByID = sortOpt;
					}
					break;
				    default:
					break;
				}

				// This break exits the foreach, not the switch, so no further keys are read after
				// an invalid range.
				if (emptySearch)
				    break;
			    }

			    if (!emptySearch) {
				foreach (KeyValuePair<int, List<int>> pair in arrListItemsDict) {
				    // The operator is looked up per field. A value of 1 makes each checked value a
				    // separate term. Otherwise one IN list is built: field 4 with values 2 and 5
				    // gives "[cf4] IN (2, 5)", after the trailing ", " is removed.
				    byte logicalS = CustomFieldsDB.GetSearchLogicalOperator(pair.Key);
				    if (logicalS == 1) {
					foreach (int i in pair.Value) {
					    arrTerms.Add(" [cf" + pair.Key + "]" + " = " + i);
					}
				    } else {
					string strItemList = string.Empty;
					strItemList = "[cf" + pair.Key + "]" + " IN (";
					foreach (int i in pair.Value) {
					    strItemList += i + ", ";
					}
					strItemList = strItemList.Remove(strItemList.Length - 2, 2);
					strItemList += ")";
					arrTerms.Add(strItemList);
				    }
				}

				// Each term or condition is wrapped in a subquery on cf_data_<ModuleID> filtered
				// by TabModuleID. Items are joined with OR or AND according to
				// CFUseORBetweenElements, and the whole group is wrapped once in " WHERE ( ... )
				// ". With no items, ArticlesQuery stays an empty string.
				bool useOrBetweenElements = searchSettings.CFUseORBetweenElements;
				StringBuilder sb_sqlCondition = new StringBuilder();
				int ai_Count_ = arrTerms.Count;
				int ai_Count_2 = arrConditions.Count;
				for (Int32 i = 0; i < ai_Count_ + ai_Count_2; i++) {
				    string condition = i < ai_Count_ ? arrTerms[i] : arrConditions[i - ai_Count_];
				    if (i == 0) {
					sb_sqlCondition.Append(" WHERE ( ");
				    } else if (useOrBetweenElements) {
					sb_sqlCondition.Append(" OR ");
				    } else {
					sb_sqlCondition.Append(" AND ");
				    }
				    sb_sqlCondition.Append(owner_qualifier + "a.[ArticleID] IN (SELECT [ArticleID] FROM " + owner_qualifier + "cf_data_" + searchSettings.ModuleID + " AS ccc" + " WHERE " + "(ccc.TabModuleID" + " = " + "\'" + searchSettings.ModuleID + "\'" + " AND " + condition + "))");
				}
				if (ai_Count_ + ai_Count_2 > 0) {
				    sb_sqlCondition.Append(" ) ");
				}

				// Every paging and social option is set again here, after the scan, using the
				// trimmed itemsNumber.
				searchOptions.ArticlesQuery = sb_sqlCondition.ToString();
				searchOptions.ItemsFrom = ItemsFrom;
				searchOptions.ItemsTo = ItemsFrom + itemsNumber - 1;
				searchOptions.NumberOfItemsToList = itemsNumber;
				searchOptions.LocaleCode = currentCulture;
				searchOptions.DaylightSavingTime = NewsPortalSettings.DaylightSavingTime;
				if (socialUserId > 0) {
				    searchOptions.DNNUserID = socialUserId;
				}
				if (socialGroupId > 0) {
				    searchOptions.DNNGroupID = socialGroupId;
				}

				// Unlike the text search, the filter passed here is advancedSearchFilters,
				// carrying the ids, dates, search words and sort order collected above.
				list = dbcon.SearchNewsContent(portalSettings.PortalId, NewsModuleSettings, permissions, searchSettings, advancedSearchFilters, searchOptions);
			    }
			}
		    }
		}
	    } else {
		// Filter-menu branch. damp, and a list_mod_id equal to this module's id, must be present
		// along with at least one of damc, damg, dama or damo.
		if (request.QueryString["damp"] != null && request.QueryString["list_mod_id"] != null && request.QueryString["list_mod_id"] == this.currentModuleId.ToString() && (request.QueryString["damc"] != null || request.QueryString["damg"] != null || request.QueryString["dama"] != null || request.QueryString["damo"] != null)) {
		    try {
			int parsedInt;
			if (int.TryParse(request.QueryString["damp"], out parsedInt)) {
			    FilterMenuController.FilterMenuSettings filterMenuSettings = new FilterMenuController().GetFilterMenuSettings(portalId, parsedInt);
			    if (filterMenuSettings != null) {
				string categories = string.Empty;
				string groups = string.Empty;
				string authors = string.Empty;
				string orderBy = string.Empty;

				// Przetwarzanie atrybutów list rozwijanych (IN)
				if (request.QueryString["damc"] != null) {
				    // Each comma-separated list is split, with empty parts dropped, and passed to
				    // GetDistinctInt. Its string result becomes the filter value.
				    categories = StringHelpers.GetDistinctInt(request.QueryString["damc"].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
				}
				if (request.QueryString["damg"] != null) {
				    groups = StringHelpers.GetDistinctInt(request.QueryString["damg"].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
				}
				if (request.QueryString["dama"] != null) {
				    authors = StringHelpers.GetDistinctInt(request.QueryString["dama"].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
				}

				// Przetwarzanie sortowania
				if (request.QueryString["damo"] != null) {
				    int parseInt;
				    // Only orders 1 to 16 are accepted. Other values leave orderBy empty.
				    if (int.TryParse(request.QueryString["damo"], out parseInt) && parseInt > 0 && parseInt < 17) {
					orderBy = parseInt.ToString();
				    }
				}

				// The query runs only if at least one filter or sort value survived parsing.
				if (categories.Length > 0 || groups.Length > 0 || authors.Length > 0 || orderBy.Length > 0) {
				    NewsDataController.FilteringWidgetOptions options = new NewsDataController.FilteringWidgetOptions();
				    options.PortalID = portalSettings.PortalId;
				    options.UseAndOperator = filterMenuSettings.UseANDOperatorByCategory;
				    options.NewsFilterCategories = categories;
				    options.NewsFilterAuthors = authors;
				    options.NewsFilterGroups = groups;
				    options.NewsFilterOrderBy = orderBy;
				    options.ItemsFrom = ItemsFrom;
				    options.ItemsTo = ItemsFrom + itemsNumber - 1;

				    // Articles plus events passes only the event day limit and keeps the default
				    // display type. Articles alone selects Articles. Events alone selects Events
				    // and the limit. Neither leaves both at their defaults.
				    if (filterMenuSettings.FilterByArticles && filterMenuSettings.FilterByEvents) {
					options.EventsLimitByDays = filterMenuSettings.FilterByEventsLimitByDays;
				    } else if (filterMenuSettings.FilterByArticles) {
					options.DisplayListType = DisplayListType.Articles;
				    } else if (filterMenuSettings.FilterByEvents) {
					options.DisplayListType = DisplayListType.Events;
					options.EventsLimitByDays = filterMenuSettings.FilterByEventsLimitByDays;
				    }

				    list = dbcon.FilteringWidgetGetContent(NewsModuleSettings, permissions, options);
				}
			    }
			}
		    } catch (Exception ex) {
			// A failure in the filter menu is logged, and the list stays as it was.
			DataAccess.LogMessage("GetNewsContentList in GetContentList.cs: " + ex.Message + " Inner info: " + ex.InnerException + " .", "ID = 914", this.userInfo.UserID, this.currentModuleId, portalSettings);
		    }

		} else {
		    // A catalog module bound to a category, meaning ModuleBoundToCategory is not -1, lists
		    // that category using only module settings. ShowArticles with ShowOnlyEvents gives
		    // AllContent, ShowOnlyEvents alone gives Events, and otherwise Articles is used.
		    if (controlType == NewsControlType.Catalog && NewsModuleSettings.ModuleBoundToCategory != -1) {
			DisplayListType _paramDisplayType = DisplayListType.AllContent;
			Nullable<int> _paramEventsLimitByDays = null;
			EventsFilterType _paramEventsFilterType = NewsModuleSettings.EventsFilterType;
			if (NewsModuleSettings.ShowArticles && NewsModuleSettings.ShowOnlyEvents) {
			    _paramDisplayType = DisplayListType.AllContent;
			    // The past-events day limit is passed only when PastEventsLimit is exactly "DAYS".
			    // Otherwise it stays null.
			    if (NewsModuleSettings.PastEventsLimit == "DAYS")
				_paramEventsLimitByDays = NewsModuleSettings.PastEventsLimitDays;
			} else if (NewsModuleSettings.ShowOnlyEvents) {
			    _paramDisplayType = DisplayListType.Events;
			    if (NewsModuleSettings.PastEventsLimit == "DAYS")
				_paramEventsLimitByDays = NewsModuleSettings.PastEventsLimitDays;
			} else {
			    _paramDisplayType = DisplayListType.Articles;
			}

			try {
			    // The same rule applies: group first, then user, and no call when both are 0 in a
			    // social instance.
			    if (NewsModuleSettings.IsSocialInstance) {
				if (socialGroupId != 0) {
				    list = dbcon.DisplayListByCategoryMenu(NewsModuleSettings, permissions, this.ItemsFrom, this.ItemsFrom + itemsNumber - 1, 0, this.socialGroupId, NewsModuleSettings.HideUnlocalizedItems, NewsModuleSettings.ModuleBoundToCategory, _paramDisplayType, _paramEventsFilterType, _paramEventsLimitByDays);
				} else if (socialUserId != 0) {
				    list = dbcon.DisplayListByCategoryMenu(NewsModuleSettings, permissions, this.ItemsFrom, this.ItemsFrom + itemsNumber - 1, this.socialUserId, 0, NewsModuleSettings.HideUnlocalizedItems, NewsModuleSettings.ModuleBoundToCategory, _paramDisplayType, _paramEventsFilterType, _paramEventsLimitByDays);
				}
			    }
			    else {
				list = dbcon.DisplayListByCategoryMenu(NewsModuleSettings, permissions, this.ItemsFrom, this.ItemsFrom + itemsNumber - 1, 0, 0, NewsModuleSettings.HideUnlocalizedItems, NewsModuleSettings.ModuleBoundToCategory, _paramDisplayType, _paramEventsFilterType, _paramEventsLimitByDays);
			    }
			} catch (Exception ex) {
			    DataAccess.LogMessage("GetNewsContentList in GetContentList.cs: " + ex.Message + " Inner info: " + ex.InnerException + " .", "ID = 281", this.userInfo.UserID, this.currentModuleId, portalSettings);
			}
		    } else {
			// Fallback for every other request. list, itemsFrom and itemsNumber are passed by
			// reference, so GetPaginatedArticles may replace any of them.
			GetPaginatedArticles(dbcon, ref list, ref itemsFrom, ref itemsNumber);
		    }
		}
	    }

	    // Undoes the article-link widening. itemsNumber 12 returns to 10 and ItemsFrom 10 returns
	    // to 11, applied to whatever values the branch left.
	    if (recommendArticles) {
		itemsNumber = itemsNumber - 2;
		this.ItemsFrom++;
	    }

	    // When no branch ran a query, this is still the empty NewsArticles from the start.
	    return list;
	}
    }
}
