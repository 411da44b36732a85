/*
 * Answers a calendar widget's request for one date range with a JSON array of EventMeta entries,
 * one per article or event, each carrying a tooltip HTML string. Process_Request drives the work:
 * it checks the query string, picks locale resource files, loads the module's calendar settings,
 * parses the details tab and module, and then either serves cached JSON or calls
 * GetCalendarContentToDisplay. That method calls GetArticleData to choose the display and
 * past-event windows and fetch the items. It then builds tooltips through an ArticleList template
 * or through GetEventHtml and GetCalendarEventHtml. The helpers read instance fields that
 * Process_Request fills in a fixed order, and each failure exit writes an empty array.
 */
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Services.Url.FriendlyUrl;
using EvriRen.Modules.LanraVexNews;
using EvriRen.Modules.LanraVexNews.Calendar;
using EvriRen.Modules.LanraVexNews.Categories;
using EvriRen.Modules.LanraVexNews.Common.View;
using EvriRen.Modules.LanraVexNews.Events;
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.SessionState;
using EvriRen.Modules.LanraVexnews.Library;

namespace EvriRen.Modules.LanraVexNews.Calendar.Services
{
    public class GetCalendarContent : HttpHandlerBase, IRequiresSessionState
    {
        #region  Fields

        /// <summary>
        /// Assigned in Process_Request only after the cache lookup; GetEventHtml,
        /// GetCalendarEventHtml and the ArticleList renderer read it, so none of them may run
        /// before that point.
        /// </summary>
        private HttpRequest _request;

        /// <summary>
        /// Both ids come from _settings.DetailsModule in "tabId_moduleId" form, so a setting of
        /// "56_412" gives tab 56 and module 412. They target the day links and the tooltip template
        /// settings.
        /// </summary>
        private int _detailsTabId;
        private int _detailsModuleId;
        /// <summary>
        /// Stays empty unless the requested locale names a specific culture; it then feeds
        /// CacheKey, the recurring-event summary lookup and the ArticleList renderer.
        /// </summary>
        private string localeCode = string.Empty;

        //cache limit per user
        private readonly int _maxCacheEntriesPerUser = 100;
        /// <summary>
        /// Read by GetCalendarLink, GetDetailsLink and ArticleList; when non-empty, GetDetailsLink
        /// passes it in place of a generated userid parameter.
        /// </summary>
        private readonly string _detailViewUserFilter;

        /// <summary>
        /// Loaded in Process_Request for the current portal and module; CanUseCache dereferences
        /// it, so CacheKey, IsCachingAllowed and CanUseCache are only valid after the load.
        /// </summary>
        private CalendarSettings _settings;
        /// <summary>
        /// Filled by OptionalParseDate from the start and end parameters; plain dates keep
        /// Unspecified kind. GetArticleData converts copies to UTC, so these fields and CacheKey
        /// keep the requested values.
        /// </summary>
        private DateTime _requestFromDate;
        private DateTime _requestToDate;
        private string sdcDetailViewUserIdFilter;
        /// <summary>
        /// These paths start relative; Process_Request prefixes the application path to the first
        /// three. The localization methods then swap in locale-specific file names and prepend the
        /// resource folder, which is why those methods must run exactly once per request.
        /// </summary>
        private string _fileNameCalendarTooltip = "DesktopModules/GarleRio/App_LocalResources/CalendarTooltip.ascx.resx";
        private string _globalResourcesPath = "DesktopModules/GarleRio/App_GlobalResources";
        private string _localResourcesPath = "DesktopModules/GarleRio/App_LocalResources";
        private string _localResourceFile = "/Calendar.ascx.resx";
        private string ContentHtmlDetails = "/PreviewTemplateCES/Default.resx";
        private string TextHtmlDetails = "/resx/Default.resx";
        private string sdcURLHtmlDetails = "/ShareSettings/Default.resx";
        private string ArticleDetailsPath = "/SocialNetworkInvites/Default.resx";
        /// <summary>
        /// Holds one SharingInfo per portal id, filled lazily by the tooltip builders so items from
        /// the same portal reuse one HomeDirectory lookup.
        /// </summary>
        private Dictionary<int, SharingInfo> _sharingInfos = new Dictionary<int, SharingInfo>();

        #endregion  Fields

        #region  Properties

        /// <summary>
        /// Set to "-1" when only articles are shown and "0" when only events are shown; with both
        /// or neither flag it stays null and adds nothing to day links.
        /// </summary>
        private string CategoryFilter { get; set; }

        /// <summary>
        /// True when the tooltip summary length setting is non-zero; summaries are then cut with
        /// StringCut to the length passed in, otherwise they are emitted whole.
        /// </summary>
        private bool DisplayPlainHtmlOnCalendarTooltip { get; set; }

        /// <summary>
        /// Either a space plus the portal time zone's display name or empty; appended after the
        /// date range in event tooltip headings.
        /// </summary>
        private string TimezoneText { get; set; }

        /// <summary>
        /// True only when the request carries cachetab=1 exactly; it is part of CacheKey and is
        /// passed to the template renderer.
        /// </summary>
        private bool CacheTab { get; set; }

        /// <summary>
        /// Created per request after the cache check, so cached responses never touch them.
        /// </summary>
        private CategoryCssClass CategoryClasses { get; set; }

        private ArticleCategoryCssClass ArticleCategoryClasses { get; set; }

        /// <summary>
        /// Every input that changes the output for an anonymous visitor must be part of this key:
        /// portal, module, CacheTab, both requested dates, the page locale and the requested locale. Leaving one out
        /// would serve one range's or language's JSON for another.
        /// </summary>
        private string CacheKey
        {
            get
            {
                // Values are joined with their default ToString, so the dates appear as the
                // current culture formats them, and an empty localeCode leaves the key ending in
                // "_". Module 412 on portal 0 without cachetab gives a key starting
                // "CalendarContent_p0_m412_cFalse_".
                return string.Concat(new object[] { "CalendarContent_p", portalId, "_m", moduleId, "_c", CacheTab, "_", _requestFromDate, "_", _requestToDate, "_", DotNetNuke.Services.Localization.Localization.GetPageLocale(portalSettings).Name, "_", localeCode });
            }
        }

        private string UserCacheCountKey
        {
            get
            {
                // One counter per portal and module, shared by every anonymous visitor and every
                // date range; Process_Request adds one each time it stores a new CacheKey entry.
                return string.Concat(new object[] { "CalendarContent_p", portalId, "_m", moduleId, "_" });
            }
        }

        /// <summary>
        /// Allows storing only when CanUseCache holds and the counter is absent or below
        /// _maxCacheEntriesPerUser (100). With the counter at 99 a store is allowed and the counter
        /// becomes 100; later new ranges are built and written without being stored.
        /// </summary>
        private bool IsCachingAllowed
        {
            get
            {
                if (CanUseCache)
                {
                    var cachedCount = DotNetNuke.Common.Utilities.DataCache.GetCache(UserCacheCountKey);
                    if (cachedCount == null)
                    {
                        return true;
                    }
                    return _maxCacheEntriesPerUser > (int)cachedCount;
                }
                return false;
            }
        }

        private bool CanUseCache
        {
            get
            {
                // Only anonymous visitors (UserID -1) of a non-social instance use the cache, and
                // only when no portalid parameter parsed; an unparseable portalid leaves
                // RequestPortalId null and still permits caching.
                if (!_settings.IsSocialInstance && userInfo.UserID == -1)
                {
                    return !RequestPortalId.HasValue;
                }
                return false;
            }
        }

        /// <summary>
        /// These three are null unless the matching query value parses through
        /// TryParseIntPrimaryKeySql; for social instances the tab id wins over the module id.
        /// </summary>
        private int? RequestTabId { get; set; }

        private int? RequestModuleId { get; set; }

        private int? RequestPortalId { get; set; }

        #endregion  Properties

        #region  Localization

        /// <summary>
        /// Accepts the locale only when it equals the name of a specific culture, so "de-DE" is
        /// accepted while a neutral "de" or an unknown name falls back to the portal default
        /// language. The thread culture set here drives the ToShortDateString output in tooltips
        /// and the date text inside CacheKey. The file chosen is the locale's Calendar.ascx resx if
        /// present on disk, else the default language's, else the neutral Calendar.ascx.resx.
        /// </summary>
        private void SetLocalizationFiles(string locale)
        {
            var resourcesFolder = "/DesktopModules/GarleRio/App_LocalResources";
            if (!string.IsNullOrEmpty(locale) && CultureInfo.GetCultures(CultureTypes.SpecificCultures).Any(culture => culture.Name == locale))
            {
                localeCode = locale;
                Thread.CurrentThread.CurrentCulture = new CultureInfo(localeCode);
                // Existence is tested on the physical path under ApplicationMapPath, while the
                // field keeps only the file name for later virtual-path use.
                if (File.Exists(DotNetNuke.Common.Globals.ApplicationMapPath + resourcesFolder + "/Calendar.ascx." + locale + ".resx"))
                {
                    _localResourceFile = "/Calendar.ascx." + locale + ".resx";
                }
                else if (File.Exists(DotNetNuke.Common.Globals.ApplicationMapPath + resourcesFolder + "/Calendar.ascx." + portalSettings.DefaultLanguage + ".resx"))
                {
                    _localResourceFile = "/Calendar.ascx." + portalSettings.DefaultLanguage + ".resx";
                }
            }
            else
            {
                Thread.CurrentThread.CurrentCulture = new CultureInfo(portalSettings.DefaultLanguage);
                if (File.Exists(DotNetNuke.Common.Globals.ApplicationMapPath + resourcesFolder + "/Calendar.ascx." + portalSettings.DefaultLanguage + ".resx"))
                {
                    _localResourceFile = "/Calendar.ascx." + portalSettings.DefaultLanguage + ".resx";
                }
            }
            // Relies on Process_Request having already prefixed the application path to
            // _localResourcesPath; calling this before that block would yield a path without it.
            _localResourceFile = _localResourcesPath + _localResourceFile;
            // Passes the raw locale, but the global lookup below reads the localeCode field set
            // above, so it only works when called from here.
            SetGlobalResourceFiles(locale);
        }

        /// <summary>
        /// Repeats the same rule for the four global resource families: the locale's file, then the
        /// default language's, then Default.resx. When the locale is rejected, only the
        /// PreviewTemplateCES, ShareSettings and resx families try the default language;
        /// SocialNetworkInvites keeps Default.resx.
        /// </summary>
        private void SetGlobalResourceFiles(string locale)
        {
            var str = "/DesktopModules/GarleRio/App_GlobalResources";
            if (!string.IsNullOrEmpty(locale) && CultureInfo.GetCultures(CultureTypes.SpecificCultures).Any(culture => culture.Name == locale))
            {
                if (File.Exists(DotNetNuke.Common.Globals.ApplicationMapPath + str + "/resx/" + localeCode + ".resx"))
                {
                    TextHtmlDetails = "/resx/" + localeCode + ".resx";
                }
                else if (File.Exists(DotNetNuke.Common.Globals.ApplicationMapPath + str + "/resx/" + portalSettings.DefaultLanguage + ".resx"))
                {
                    TextHtmlDetails = "/resx/" + portalSettings.DefaultLanguage + ".resx";
                }
                if (File.Exists(DotNetNuke.Common.Globals.ApplicationMapPath + str + "/PreviewTemplateCES/" + localeCode + ".resx"))
                {
                    ContentHtmlDetails = "/PreviewTemplateCES/" + localeCode + ".resx";
                }
                else if (File.Exists(DotNetNuke.Common.Globals.ApplicationMapPath + str + "/PreviewTemplateCES/" + portalSettings.DefaultLanguage + ".resx"))
                {
                    ContentHtmlDetails = "/PreviewTemplateCES/" + portalSettings.DefaultLanguage + ".resx";
                }
                if (File.Exists(DotNetNuke.Common.Globals.ApplicationMapPath + str + "/ShareSettings/" + localeCode + ".resx"))
                {
                    sdcURLHtmlDetails = "/ShareSettings/" + localeCode + ".resx";
                }
                else if (File.Exists(DotNetNuke.Common.Globals.ApplicationMapPath + str + "/ShareSettings/" + portalSettings.DefaultLanguage + ".resx"))
                {
                    sdcURLHtmlDetails = "/ShareSettings/" + portalSettings.DefaultLanguage + ".resx";
                }
                if (File.Exists(DotNetNuke.Common.Globals.ApplicationMapPath + str + "/SocialNetworkInvites/" + localeCode + ".resx"))
                {
                    ArticleDetailsPath = "/SocialNetworkInvites/" + localeCode + ".resx";
                }
                else if (File.Exists(DotNetNuke.Common.Globals.ApplicationMapPath + str + "/SocialNetworkInvites/" + portalSettings.DefaultLanguage + ".resx"))
                {
                    ArticleDetailsPath = "/SocialNetworkInvites/" + portalSettings.DefaultLanguage + ".resx";
                }
            }
            else
            {
                if (File.Exists(DotNetNuke.Common.Globals.ApplicationMapPath + str + "/PreviewTemplateCES/" + portalSettings.DefaultLanguage + ".resx"))
                {
                    ContentHtmlDetails = "/PreviewTemplateCES/" + portalSettings.DefaultLanguage + ".resx";
                }
                if (File.Exists(DotNetNuke.Common.Globals.ApplicationMapPath + str + "/ShareSettings/" + portalSettings.DefaultLanguage + ".resx"))
                {
                    sdcURLHtmlDetails = "/ShareSettings/" + portalSettings.DefaultLanguage + ".resx";
                }
                if (File.Exists(DotNetNuke.Common.Globals.ApplicationMapPath + str + "/resx/" + portalSettings.DefaultLanguage + ".resx"))
                {
                    TextHtmlDetails = "/resx/" + portalSettings.DefaultLanguage + ".resx";
                }
            }
            // Each family is turned into a full virtual path here, so a second call would prefix
            // the folder twice.
            ContentHtmlDetails = _globalResourcesPath + ContentHtmlDetails;
            sdcURLHtmlDetails = _globalResourcesPath + sdcURLHtmlDetails;
            TextHtmlDetails = _globalResourcesPath + TextHtmlDetails;
            ArticleDetailsPath = _globalResourcesPath + ArticleDetailsPath;
        }

        /// <summary>
        /// Method to translate a resource key from the current language resource file
        /// </summary>
        /// <param name="key">Resource key</param>
        /// <returns>Returns the translated key for the current language</returns>
        public string _(string key)
        {
            // Only meaningful after SetLocalizationFiles has set _localResourceFile; the tooltip
            // builders use it for the map and read-more labels.
            return DotNetNuke.Services.Localization.Localization.GetString(key, _localResourceFile);
        }

        #endregion  Localization

        /// <summary>
        /// Builds the link to the details module's article list for one day. With friendly URLs it
        /// concatenates a path and query fragment for the details tab; otherwise it passes the same
        /// pieces to NavigateURL as extra parameters. The day is written unpadded as
        /// day-month-year, so day 5 of month 3 yields "&amp;day=5-3-" followed by the year.
        /// </summary>
        private string GetCalendarLink(int day, int month, int year, int detailsTabId, int detailsModuleId)
        {
            bool useFriendlyUrls = DotNetNuke.Entities.Host.Host.UseFriendlyUrls;
            if (useFriendlyUrls)
            {
                return FriendlyUrlProvider.Instance().FriendlyUrl(new TabController().GetTab(detailsTabId, portalId, false), string.Concat(new object[]
                {
                    "/",
                    detailsTabId.ToString(),
                    "/",
                    detailsModuleId.ToString(),
                    "&ctl=articlelist&moduleid=",
                    moduleId,
                    _settings.AutoAddChildCategories
                            ? "&category="
                            : (_settings.ShowAllCategories ? "" : "&category=0"),
                    _settings.DisplayAllAuthors
                            ? ""
                            : "&userid=",
                    string.IsNullOrEmpty(CategoryFilter) ? "" : CategoryFilter,
                    _settings.HideUnlocalizedItems
                            ? "&hideunlocalized=true"
                            : "",
                    string.IsNullOrEmpty(_detailViewUserFilter)
                            ? ""
                            : "&category=" + _detailViewUserFilter,
                    "&day=",
                    day,
                    "-",
                    month,
                    "-",
                    year
                }));
            }
            return DotNetNuke.Common.Globals.NavigateURL(detailsTabId, "", new string[]
            {
                "ctl=articlelist&moduleid=" + detailsModuleId.ToString(),
                "&moduleid=" + moduleId,
                _settings.AutoAddChildCategories
                        ? "&category="
                        : (_settings.ShowAllCategories ? "" : "&category=0"),
                _settings.DisplayAllAuthors
                        ? ""
                        : "&userid=",
                string.IsNullOrEmpty(CategoryFilter) ? "" : CategoryFilter.Replace("&category=", ""),
                _settings.HideUnlocalizedItems
                        ? "&hideunlocalized=true"
                        : "",
                _detailViewUserFilter,
                "&day=" + day + "-" + month + "-" + year
            });
        }

        private string GetUpcomingEventRangeFormated(DateTime from, DateTime to, bool wholeDay, bool showEndDate)
        {
            // Whole-day single-day events show the date only; whole-day multi-day events add " -
            // end date" when showEndDate is set.
            if (wholeDay && from.Date == to.Date)
                return from.ToShortDateString();

            if (wholeDay && from.Date < to.Date)
                return from.ToShortDateString() + (showEndDate ? " - " + to.ToShortDateString() : "");

            // Timed events on one day show date, start time and, optionally, " - end time"; timed
            // multi-day events repeat the full end date and time. If from is after to, none of the
            // cases match and from.ToString() is returned.
            if (from.Date == to.Date)
                return from.ToShortDateString() + " " + from.ToShortTimeString() + (showEndDate ? " - " + to.ToShortTimeString() : "");
            if (from.Date < to.Date)
                return from.ToShortDateString() + " " + from.ToShortTimeString() + (showEndDate ? " - " + to.ToShortDateString() + " " + to.ToShortTimeString() : "");
            return from.ToString();
        }

        /// <summary>
        /// Builds one list item for an event tooltip: a date-range heading with the time zone
        /// suffix, an optional image from the portal's home directory, the title as a link or plain
        /// span, the summary, one span per map location and a read-more link. Title and attribute
        /// values are encoded, while the summary is HTML-decoded and inserted as markup once tokens
        /// are removed.
        /// </summary>
        private string GetEventHtml(NewsDataController.CalendarArticle calendarItem, bool userIdInLink, int maxLength)
        {
            StringBuilder sb = new StringBuilder();
            // SharingInfo must exist before the image line below indexes _sharingInfos by the
            // item's portal id.
            if (!_sharingInfos.ContainsKey(calendarItem.PortalID))
            {
                _sharingInfos.Add(calendarItem.PortalID, new SharingInfo(calendarItem.PortalID, _request.ApplicationPath));
            }

            var categoryClass = ArticleCategoryClasses.GetArticleCategoryCssClass(calendarItem.CssCategoryClasses);
            if (!string.IsNullOrEmpty(categoryClass))
            {
                // The leading space lets the class be appended straight after the fixed class
                // names, giving for example "eds-news-date cat-x".
                categoryClass = " " + categoryClass;
            }

            var detailsLink = GetDetailsLink(calendarItem.UserID.ToString(), userIdInLink, calendarItem.ArticleID.ToString(),
                calendarItem.RecurringID.ToString(), calendarItem.TitleLink, calendarItem.LinkTabId, calendarItem.LinkModuleId, calendarItem.DetailType, calendarItem.DetailTypeData);
            sb.Append("<li class=\"eds-news-li\">");
            sb.Append("<h2 class=\"eds-news-date" + categoryClass + "\">" + GetUpcomingEventRangeFormated(calendarItem.StartDate, calendarItem.EndDate, calendarItem.WholeDay, calendarItem.ShowEndDate) + TimezoneText + "</h2>");
            sb.Append("<div class=\"eds-news-articleBody" + categoryClass + "\"><h3 class=\"" + categoryClass + "\">");
            sb.Append(string.IsNullOrEmpty(calendarItem.ArticleImage) ? "" : "<img src=\"" + _sharingInfos[calendarItem.PortalID].HomeDirectory + "/GarleRio/" + calendarItem.ArticleID + "/" + HttpUtility.HtmlAttributeEncode(calendarItem.ArticleImage) + "\" alt=\"" + calendarItem.ArticleID + "\" />");

            // An empty link or "#" means there is nothing to open, so the title is rendered as a
            // span instead of an anchor.
            if (string.IsNullOrEmpty(detailsLink) || detailsLink == "#")
            {
                sb.Append(" <span>" + HttpUtility.HtmlEncode(calendarItem.Title) + "</span>");
            }
            else
            {
                sb.Append(" <a class=\"" + CategoryClasses.GetCategoryCssClass(calendarItem.CssCategoryClasses) + "\" href=\"" + HttpUtility.HtmlAttributeEncode(detailsLink) + "\" target=\"" + HttpUtility.HtmlAttributeEncode(calendarItem.DetailTarget) + "\">" + HttpUtility.HtmlEncode(calendarItem.Title) + "</a>");
            }

            // Non-recurring items use their own summary; recurring items look up the occurrence
            // summary in localeCode and fall back to the item summary when that lookup finds
            // nothing.
            if (calendarItem.RecurringID == null)
            {
                sb.Append("</h3>" + (DisplayPlainHtmlOnCalendarTooltip ? StringHelpers.StringCut(StringHelpers.RemoveTokensFromArticle(HttpUtility.HtmlDecode(calendarItem.Summary)), maxLength) : StringHelpers.RemoveTokensFromArticle(HttpUtility.HtmlDecode(calendarItem.Summary))) + "\n");
            }
            else
            {
                var recEvent = EventsDataDB.GetRecurringEventSummary(calendarItem.ArticleID, calendarItem.RecurringID.Value, localeCode);
                if (recEvent.Exists)
                {
                    sb.Append("</h3>" + (DisplayPlainHtmlOnCalendarTooltip ? StringHelpers.StringCut(StringHelpers.RemoveTokensFromArticle(HttpUtility.HtmlDecode(recEvent.Summary)), maxLength) : StringHelpers.RemoveTokensFromArticle(HttpUtility.HtmlDecode(recEvent.Summary))) + "\n");
                }
                else
                {
                    sb.Append("</h3>" + (DisplayPlainHtmlOnCalendarTooltip ? StringHelpers.StringCut(StringHelpers.RemoveTokensFromArticle(HttpUtility.HtmlDecode(calendarItem.Summary)), maxLength) : StringHelpers.RemoveTokensFromArticle(HttpUtility.HtmlDecode(calendarItem.Summary))) + "\n");
                }
            }

            // GoogleMapData may yield several locations; each becomes its own labelled span.
            var googleMap = StringHelpers.Getlocation(calendarItem.GoogleMapData);
            if (googleMap.Count > 0)
            {
                foreach (var ladlong in googleMap)
                {
                    sb.Append("<span class=\"googlemap\">" + _("Map.ToolTip") + " " + ladlong + "</span>");
                }
            }
            // The read-more link is emitted whatever detailsLink holds, whereas
            // GetCalendarEventHtml drops it for empty or "#" links.
            sb.Append("<div class=\"readMoreLink\"><a class=\"" + CategoryClasses.GetCategoryCssClass(calendarItem.CssCategoryClasses) + "\" href=\"" + HttpUtility.HtmlAttributeEncode(detailsLink) + "\" target=\"" + HttpUtility.HtmlAttributeEncode(calendarItem.DetailTarget) + "\">" + _("ReadMore.ToolTip") + "</a></div></div><p class=\"clear\"></p></li>");

            return sb.ToString();
        }

        /// <summary>
        /// Builds the tooltip for a non-event article. Its heading is the publish date linked to
        /// that day's article list on the given tab and module; no recurring id is passed for the
        /// details link. The read-more block appears only when a real link exists.
        /// </summary>
        private string GetCalendarEventHtml(NewsDataController.CalendarArticle calendarItem, bool userIdInLink, int maxLength, int tabId, int moduleId)
        {
            StringBuilder sb = new StringBuilder();
            if (!_sharingInfos.ContainsKey(calendarItem.PortalID))
            {
                _sharingInfos.Add(calendarItem.PortalID, new SharingInfo(calendarItem.PortalID, _request.ApplicationPath));
            }

            var categoryClass = ArticleCategoryClasses.GetArticleCategoryCssClass(calendarItem.CssCategoryClasses);
            if (!string.IsNullOrEmpty(categoryClass))
            {
                categoryClass = " " + categoryClass;
            }

            var detailsLink = GetDetailsLink(calendarItem.UserID.ToString(), userIdInLink, calendarItem.ArticleID.ToString(), null, calendarItem.TitleLink, calendarItem.LinkTabId, calendarItem.LinkModuleId, calendarItem.DetailType, calendarItem.DetailTypeData);
            sb.Append("<li class=\"eds-news-li\">");
            sb.Append("<h2 class=\"eds-news-date" + categoryClass + "\"><a href=\"" + GetCalendarLink(calendarItem.PublishDate.Day, calendarItem.PublishDate.Month, calendarItem.PublishDate.Year, tabId, moduleId) + "\">" + calendarItem.PublishDate.ToShortDateString() + "</a></h2>");
            sb.Append("<div class=\"eds-news-articleBody" + categoryClass + "\"><h3 class=\"" + categoryClass + "\">");
            sb.Append(string.IsNullOrEmpty(calendarItem.ArticleImage) ? "" : "<img src=\"" + _sharingInfos[calendarItem.PortalID].HomeDirectory + "/GarleRio/" + calendarItem.ArticleID + "/" + HttpUtility.HtmlAttributeEncode(calendarItem.ArticleImage) + "\" alt=\"" + calendarItem.ArticleID + "\" />");

            if (string.IsNullOrEmpty(detailsLink) || detailsLink == "#")
            {
                sb.Append(" <span>" + HttpUtility.HtmlEncode(calendarItem.Title) + "</span>");
            }
            else
            {
                sb.Append(" <a class=\"" + CategoryClasses.GetCategoryCssClass(calendarItem.CssCategoryClasses) + "\" href=\"" + HttpUtility.HtmlAttributeEncode(detailsLink) + "\" target=\"" + HttpUtility.HtmlAttributeEncode(calendarItem.DetailTarget) + "\">" + HttpUtility.HtmlEncode(calendarItem.Title) + "</a>");
            }

            sb.Append("</h3>" + (DisplayPlainHtmlOnCalendarTooltip ? StringHelpers.StringCut(StringHelpers.RemoveTokensFromArticle(HttpUtility.HtmlDecode(calendarItem.Summary)), maxLength) : StringHelpers.RemoveTokensFromArticle(HttpUtility.HtmlDecode(calendarItem.Summary))) + "\n");

            // Without a usable link the item is closed with a clearing paragraph instead of the
            // read-more block.
            if (string.IsNullOrEmpty(detailsLink) || detailsLink == "#")
            {
                sb.Append("<p class=\"clearb\" /></div></li>");
            }
            else
            {
                sb.Append("<div class=\"readMoreLink\"><a class=\"" + CategoryClasses.GetCategoryCssClass(calendarItem.CssCategoryClasses) + "\" href=\"" + HttpUtility.HtmlAttributeEncode(detailsLink) + "\" target=\"" + HttpUtility.HtmlAttributeEncode(calendarItem.DetailTarget) + "\">" + _("ReadMore.ToolTip") + "</a></div></div><p class=\"clear\"></p></li>");
            }
            return sb.ToString();
        }

        /// <summary>
        /// return null if invalid click url
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="userIdInLink"></param>
        /// <param name="articleId"></param>
        /// <param name="titleLink"></param>
        /// <returns></returns>
        private string GetDetailsLink(string userId, bool userIdInLink, string articleId, string recurringId, string titleLink, int linkTabId, int linkModuleId, string detailType, string detailTypeData)
        {
            // A null RecurringID turns into "" through ToString and so into a null occurrence id;
            // a non-numeric value would make Convert.ToInt32 throw, which Process_Request's outer
            // handler turns into an empty array. The "&userid=" suffix is added only when
            // _detailViewUserFilter is empty, userIdInLink is set and userId is non-empty;
            // otherwise _detailViewUserFilter is passed through.
            return EvriRen.Modules.LanraVexNews.GarleRioLinkManager.CreateArticleLink(DotNetNuke.Entities.Host.Host.UseFriendlyUrls, portalId, articleId, string.IsNullOrEmpty(recurringId) ? (int?)null : Convert.ToInt32(recurringId), string.Empty, titleLink, detailType, detailTypeData, linkModuleId, linkTabId, string.IsNullOrEmpty(_detailViewUserFilter) && userIdInLink && !string.IsNullOrEmpty(userId) ? "&userid=" + userId : _detailViewUserFilter, string.Empty);
        }

        /// <summary>
        /// Accepts two forms and returns false with a default date for empty or unusable input. A
        /// value containing "T" is parsed round-trip: a trailing Z gives Utc kind, an offset gives
        /// Local, and neither gives Unspecified. Any other value must be year-month-day separated
        /// by '-', such as "yyyy-03-05" for month 3, day 5; the result is midnight with Unspecified
        /// kind. Both forms must also pass SqlValidDateTime.
        /// </summary>
        private bool OptionalParseDate(string value, out DateTime date)
        {
            if (string.IsNullOrEmpty(value))
            {
                date = new DateTime();
                return false;
            }
            if (value.Contains("T"))
            {
                DateTime tempDate;
                var result = DateTime.TryParse(value, null, DateTimeStyles.RoundtripKind, out tempDate);
                if (result && EvriRen.Modules.LanraVexNews.CommonHelper.DateTimeHelper.SqlValidDateTime(tempDate))
                {
                    date = tempDate;
                    return true;
                }
            }
            else
            {
                var parts = value.Split('-');
                var day = 0;
                var month = 0;
                var year = 0;
                if (parts.Length == 3 && int.TryParse(parts[0], out year) && int.TryParse(parts[1], out month) && int.TryParse(parts[2], out day))
                {
                    // These bounds only keep each part within 1 to 31, 1 to 12 and 1 to 9999. A
                    // day that does not exist in its month, such as day 31 of month 2, makes the
                    // DateTime constructor throw, and Process_Request's outer catch answers with
                    // an empty array.
                    if (day >= DateTime.MinValue.Day && day <= DateTime.MaxValue.Day)
                    {
                        if (month >= DateTime.MinValue.Month && month <= DateTime.MaxValue.Month)
                        {
                            if (year >= DateTime.MinValue.Year && year <= DateTime.MaxValue.Year)
                            {
                                date = DateTime.SpecifyKind(new DateTime(year, month, day, 0, 0, 0), DateTimeKind.Unspecified);
                                if (EvriRen.Modules.LanraVexNews.CommonHelper.DateTimeHelper.SqlValidDateTime(date))
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            date = new DateTime();
            return false;
        }

        /// <summary>
        /// A mutable pair of dates; ConvertToUTC rewrites both in place, so GetArticleData derives
        /// the past-events range from the display range before converting either.
        /// </summary>
        [Serializable]
        private class CalendarRange
        {
            public DateTime FromDate { get; private set; }
            public DateTime ToDate { get; private set; }

            public CalendarRange(DateTime from, DateTime to)
            {
                FromDate = from;
                ToDate = to;
            }

            /// <summary>
            /// Values with Utc or Local kind are converted by their kind. Unspecified-kind values, which
            /// OptionalParseDate yields for plain dates, are converted from
            /// portalSettings.TimeZone.
            /// </summary>
            public void ConvertToUTC(PortalSettings portalSettings)
            {
                ToDate = ToUtc(ToDate, portalSettings.TimeZone);
                FromDate = ToUtc(FromDate, portalSettings.TimeZone);
            }

            private static DateTime ToUtc(DateTime value, TimeZoneInfo zone)
            {
                if (value.Kind == DateTimeKind.Unspecified)
                {
                    // An Unspecified value is read as a wall-clock time in the portal zone, so
                    // midnight in a UTC+2 portal becomes 22:00 of the previous day in UTC.
                    return TimeZoneInfo.ConvertTimeToUtc(value, zone);
                }
                // Utc values come back unchanged and Local values are converted using the server's
                // local zone.
                return value.ToUniversalTime();
            }

            public bool IsValidSqlDates
            {
                get
                {
                    // Checks only ToDate against the SQL maximum and FromDate against the SQL
                    // minimum, after conversion, since the shift to UTC can move a boundary value.
                    var result = SqlDateTime.MaxValue >= (SqlDateTime)ToDate && SqlDateTime.MinValue <= (SqlDateTime)FromDate;
                    return result.IsTrue;
                }
            }
        }

        /// <summary>
        /// Picks the display window and the past-events window by the past-events setting. For
        /// NearestUpcomingEvent the request start is compared with the portal's current local time.
        /// A range that starts in the past gets a past window from its start to the earlier of its
        /// end and now, with upcomingOnly false. A range starting in the future uses itself for
        /// both windows with upcomingOnly true. Any window outside SQL's date range yields an empty
        /// list.
        /// </summary>
        private List<NewsDataController.CalendarArticle> GetArticleData()
        {
            var displayInterval = new CalendarRange(_requestFromDate, _requestToDate);
            if (_settings.PastEventsLimit == CalendarSettings.PastEventsLimitTypeName.NearestUpcomingEvent)
            {
                var dtnow = TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, portalSettings.TimeZone);
                // Both sides are portal-local here, since the requested dates are still
                // unconverted and dtnow was converted from UTC into the portal zone.
                if (displayInterval.FromDate < dtnow)
                {
                    var pastEventsInterval = new CalendarRange(displayInterval.FromDate, displayInterval.ToDate > dtnow ? dtnow : displayInterval.ToDate);
                    displayInterval.ConvertToUTC(portalSettings);
                    pastEventsInterval.ConvertToUTC(portalSettings);
                    if (displayInterval.IsValidSqlDates && pastEventsInterval.IsValidSqlDates)
                    {
                        return GetArticleOfTypeByPrimaryKey(displayInterval, pastEventsInterval, false, IsCachingAllowed);
                    }
                }
                else
                {
                    displayInterval.ConvertToUTC(portalSettings);
                    if (displayInterval.IsValidSqlDates)
                    {
                        return GetArticleOfTypeByPrimaryKey(displayInterval, displayInterval, true, IsCachingAllowed);
                    }
                }
            }
            else if (_settings.PastEventsLimit == CalendarSettings.PastEventsLimitTypeName.DaysFromToday)
            {
                // The past window starts PastEventsLimitDays before DateTime.UtcNow and ends at
                // the requested end, so a 30-day limit admits events from about a month back even
                // when the request range starts later.
                var pastEventsInterval = new CalendarRange(DateTime.SpecifyKind(DateTime.UtcNow.AddDays(-_settings.PastEventsLimitDays), DateTimeKind.Unspecified), displayInterval.ToDate);
                displayInterval.ConvertToUTC(portalSettings);
                pastEventsInterval.ConvertToUTC(portalSettings);
                if (displayInterval.IsValidSqlDates && pastEventsInterval.IsValidSqlDates)
                {
                    return GetArticleOfTypeByPrimaryKey(displayInterval, pastEventsInterval, false, false);
                }
            }
            else
            {
                // With no past-events limit the display range also serves as the past range and no
                // upcoming-only filter applies.
                displayInterval.ConvertToUTC(portalSettings);
                if (displayInterval.IsValidSqlDates)
                {
                    return GetArticleOfTypeByPrimaryKey(displayInterval, displayInterval, false, false);
                }
            }
            return new List<NewsDataController.CalendarArticle>();
        }

        /// <summary>
        /// Fetches the calendar rows through NewsDataController. A social instance needs a tab or
        /// module id from the request: the tab id is sent with module id 0, or the module id with
        /// tab id 0, and with neither it returns an empty list. A non-social instance always sends
        /// 0 for both. RequestPortalId is forwarded in every call.
        /// </summary>
        private List<NewsDataController.CalendarArticle> GetArticleOfTypeByPrimaryKey(CalendarRange displayInterval, CalendarRange pastEventsInterval, bool upcomingOnly, bool cacheThis)
        {
            if (_settings.IsSocialInstance)
            {
                if (RequestTabId.HasValue)
                {
                    return new NewsDataController(portalSettings, userInfo, false).GetCalendarData(_settings, displayInterval.FromDate, displayInterval.ToDate, pastEventsInterval.FromDate, pastEventsInterval.ToDate, 0, RequestTabId.Value, upcomingOnly, RequestPortalId);
                }
                else if (RequestModuleId.HasValue)
                {
                    return new NewsDataController(portalSettings, userInfo, false).GetCalendarData(_settings, displayInterval.FromDate, displayInterval.ToDate, pastEventsInterval.FromDate, pastEventsInterval.ToDate, RequestModuleId.Value, 0, upcomingOnly, RequestPortalId);
                }
            }
            else
            {
                return new NewsDataController(portalSettings, userInfo, false).GetCalendarData(_settings, displayInterval.FromDate, displayInterval.ToDate, pastEventsInterval.FromDate, pastEventsInterval.ToDate, 0, 0, upcomingOnly, RequestPortalId);
            }
            return new List<NewsDataController.CalendarArticle>();
        }

        /// <summary>
        /// Compares the calendar date only, so a whole-day event running over two days is not
        /// flagged allDay.
        /// </summary>
        private bool CheckIfDatesEqual(DateTime one, DateTime two)
        {
            return one.Day == two.Day && one.Month == two.Month && one.Year == two.Year;
        }

        /// <summary>
        /// Turns the fetched rows into EventMeta entries along one of two tooltip routes. When a
        /// tooltip details template exists and tooltips are enabled, one ArticleList renderer is
        /// built from the details module's settings and renders every row, followed by token
        /// replacement. Otherwise tooltips come from GetEventHtml for events and
        /// GetCalendarEventHtml for news, or are empty when tooltips are off. If the details
        /// module's portal or module settings are missing, the template route adds nothing and the
        /// list stays empty.
        /// </summary>
        private List<EventMeta> GetCalendarContentToDisplay()
        {
            var calendarList = GetArticleData();

            var jsonevents = new List<EventMeta>();
            if (calendarList != null && calendarList.Count > 0)
            {
                if (_settings.TemplateInfo.CalendarTooltipDetailsTemplateExists && _settings.IsTooltipEnabled)//public details template is used
                {
                    SettingsController settingsController = new SettingsController();
                    var _portalSettings = settingsController.GetPortalSettings(portalId);
                    var _moduleSettings = settingsController.GetModuleSettings(_portalSettings, _detailsModuleId);
                    if (_portalSettings != null && _moduleSettings != null)
                    {
                        // The resource paths are redirected to the module's custom resx folder
                        // before they are handed to the renderer, so the template uses the
                        // overridden texts.
                        TextHtmlDetails = EvriRen.Modules.LanraVexNews.FrameworkHelpers.LocalizationHelper.GetResxFile(TextHtmlDetails, _moduleSettings.CustomResxFolder);
                        sdcURLHtmlDetails = EvriRen.Modules.LanraVexNews.FrameworkHelpers.LocalizationHelper.GetResxFile(sdcURLHtmlDetails, _moduleSettings.CustomResxFolder);
                        ContentHtmlDetails = EvriRen.Modules.LanraVexNews.FrameworkHelpers.LocalizationHelper.GetResxFile(ContentHtmlDetails, _moduleSettings.CustomResxFolder);
                        ArticleDetailsPath = EvriRen.Modules.LanraVexNews.FrameworkHelpers.LocalizationHelper.GetResxFile(ArticleDetailsPath, _moduleSettings.CustomResxFolder);

                        var _userInfo = new EvriRen.Modules.LanraVexNews.PermissionsController().GetPermissions(portalSettings, userInfo, _moduleSettings);
                        var _defaultPage = new DotNetNuke.Framework.CDefault();
                        var _sb = new ArticleList(_request, portalSettings, userInfo, _portalSettings, _moduleSettings, _userInfo, new EvriRen.Modules.LanraVexNews.UrlMeta(_detailsTabId, _detailsModuleId), new EvriRen.Modules.LanraVexNews.RequestControlMeta(EvriRen.Modules.LanraVexNews.NewsControlType.CalendarTooltip, tabId, moduleId, _settings.ShowAllCategories),
                            _settings.CalendarTooltipTokenAnalizerOptions(), string.Empty, _fileNameCalendarTooltip, calendarList.Count, localeCode, _detailViewUserFilter, TextHtmlDetails, sdcURLHtmlDetails, ContentHtmlDetails, ArticleDetailsPath, false, _settings.TemplateInfo.CalendarTooltipDetailsHtml);

                        foreach (var calendarItem in calendarList)
                        {
                            var content = _sb.GetHTMLDisplayListBySettings(calendarItem, 0, userInfo, _defaultPage.Title, portalSettings, CacheTab);
                            // Template output may still hold the [link], [articlecategory] and
                            // [categoryclass] tokens, which need per-item values this method
                            // supplies.
                            CheckReplaceLinksInCalendar(ref content, calendarItem);

                            // The id concatenates article and recurring ids, so article 12
                            // occurrence 3 gives "123" and a non-recurring article 12 gives "12".
                            // News items get no end, so their JSON end is an empty string. A title
                            // is cut only when TitleLenght is above zero.
                            jsonevents.Add(new EventMeta
                            {
                                Id = calendarItem.ArticleID.ToString() + calendarItem.RecurringID.ToString(),
                                Title = _settings.TitleLenght > 0 ? StringHelpers.StringCut(calendarItem.Title, _settings.TitleLenght) : calendarItem.Title,
                                Description = calendarItem.Summary,
                                IsEvent = calendarItem.EventArticle,
                                AllDay = calendarItem.EventArticle ? calendarItem.WholeDay && CheckIfDatesEqual(calendarItem.StartDate, calendarItem.EndDate) : false,
                                _Start = calendarItem.EventArticle ? calendarItem.StartDate : calendarItem.PublishDate,
                                _End = calendarItem.EventArticle ? (DateTime?)calendarItem.EndDate : (DateTime?)null,
                                Url = GetDetailsLink(calendarItem.UserID.ToString(), _settings.CalendarUserIDInLink, calendarItem.ArticleID.ToString(), calendarItem.RecurringID.ToString(), calendarItem.TitleLink, calendarItem.LinkTabId, calendarItem.LinkModuleId, calendarItem.DetailType, calendarItem.DetailTypeData),
                                ClassName = new List<string> { CategoryClasses.GetCategoryCssClass(calendarItem.CssCategoryClasses), (calendarItem.EventArticle ? "calendar-event" : "calendar-news") },
                                ToolTip = content
                            });
                        }
                    }
                }
                else//build tooltip from code
                {
                    foreach (var calendarItem in calendarList)
                    {
                        jsonevents.Add(new EventMeta
                        {
                            Id = calendarItem.ArticleID.ToString() + calendarItem.RecurringID.ToString(),
                            Title = _settings.TitleLenght > 0 ? StringHelpers.StringCut(calendarItem.Title, _settings.TitleLenght) : calendarItem.Title,
                            Description = calendarItem.Summary,
                            IsEvent = calendarItem.EventArticle,
                            AllDay = calendarItem.EventArticle ? calendarItem.WholeDay && CheckIfDatesEqual(calendarItem.StartDate, calendarItem.EndDate) : false,
                            _Start = calendarItem.EventArticle ? calendarItem.StartDate : calendarItem.PublishDate,
                            _End = calendarItem.EventArticle ? (DateTime?)calendarItem.EndDate : (DateTime?)null,
                            Url = GetDetailsLink(calendarItem.UserID.ToString(), _settings.CalendarUserIDInLink, calendarItem.ArticleID.ToString(), calendarItem.RecurringID.ToString(), calendarItem.TitleLink, calendarItem.LinkTabId, calendarItem.LinkModuleId, calendarItem.DetailType, calendarItem.DetailTypeData),
                            ClassName = new List<string> { CategoryClasses.GetCategoryCssClass(calendarItem.CssCategoryClasses), (calendarItem.EventArticle ? "calendar-event" : "calendar-news") },
                            ToolTip = _settings.IsTooltipEnabled ? (calendarItem.EventArticle ? GetEventHtml(calendarItem, _settings.UpcomingEventsUserIDInLink, _settings.UpcomingEventsTTSummaryLenght) : GetCalendarEventHtml(calendarItem, _settings.CalendarUserIDInLink, _settings.CalendarTooltipSummaryLenght, _detailsTabId, _detailsModuleId)) : string.Empty
                        });
                    }
                }
            }
            return jsonevents;
        }

        /// <summary>
        /// Replaces each token only when present: [link] becomes the day link for the item's
        /// publish date on the details tab, and the other two become the item's category CSS
        /// classes.
        /// </summary>
        private void CheckReplaceLinksInCalendar(ref string content, CalendarArticleMeta calendarArticleMeta)
        {
            if (content.Contains("[link]"))
            {
                content = content.Replace("[link]", GetCalendarLink(calendarArticleMeta, _detailsTabId, _detailsModuleId));
            }
            if (content.Contains("[articlecategory]"))
            {
                content = content.Replace("[articlecategory]", ArticleCategoryClasses.GetArticleCategoryCssClass(calendarArticleMeta.CssCategoryClasses));
            }
            if (content.Contains("[categoryclass]"))
            {
                content = content.Replace("[categoryclass]", CategoryClasses.GetCategoryCssClass(calendarArticleMeta.CssCategoryClasses));
            }
        }

        private string GetCalendarLink(Article calendarListElem, int detailsTabId, int detailsModuleId)
        {
            // Uses PublishDate even for events, so the day link points at the publishing day
            // rather than the event start.
            return GetCalendarLink(calendarListElem.PublishDate.Day, calendarListElem.PublishDate.Month, calendarListElem.PublishDate.Year, detailsTabId, detailsModuleId);
        }

        protected override void Process_Request(HttpContext context)
        {
            try
            {
                // The body is always a JSON array, including the "[]" written on every failure
                // exit.
                context.Response.ContentType = "text/javascript";
                if (!validBaseParameters)
                {
                    context.Response.StatusCode = 400;
                    DataAccess.LogMessage("Request parameters are not valid.", "Calendar Content", 1, 1, new PortalSettings());
                    context.Response.Write("[]");
                    CompleteContext(context);
                    return;
                }

                // Both dates are required; if start fails, end is not parsed at all and the
                // request is answered with 400.
                if (!OptionalParseDate(context.Request["start"], out _requestFromDate) || !OptionalParseDate(context.Request["end"], out _requestToDate))
                {
                    context.Response.StatusCode = 400;
                    DataAccess.LogMessage("Request parameters are not valid.", "Calendar Content", 1, 1, new PortalSettings());
                    context.Response.Write("[]");
                    CompleteContext(context);
                    return;
                }

                int id;
                // Ids that are missing or fail TryParseIntPrimaryKeySql leave the matching
                // property null without rejecting the request.
                if (context.Request["portalid"] != null && StringHelpers.TryParseIntPrimaryKeySql(context.Request["portalid"], out id))
                {
                    RequestPortalId = id;
                }
                int id2;
                if (context.Request["moduleid"] != null && StringHelpers.TryParseIntPrimaryKeySql(context.Request["moduleid"], out id2))
                {
                    RequestModuleId = id2;
                }
                int id3;
                if (context.Request["tabId"] != null && StringHelpers.TryParseIntPrimaryKeySql(context.Request["tabId"], out id3))
                {
                    RequestTabId = id3;
                }
                if (context.Request["cachetab"] != null && context.Request["cachetab"] == "1")
                {
                    CacheTab = true;
                }

                #region Initialize
                var applicationPath = context.Request.ApplicationPath;
                // A root application path "/" is kept as is, giving "/DesktopModules/...", while
                // "/app" becomes "/app/" and gives "/app/DesktopModules/...", since the stored
                // paths have no leading slash.
                if (applicationPath.Length > 1) applicationPath = applicationPath + "/";
                _fileNameCalendarTooltip = applicationPath + _fileNameCalendarTooltip;
                _globalResourcesPath = applicationPath + _globalResourcesPath;
                _localResourcesPath = applicationPath + _localResourcesPath;

                #endregion

                // Must follow the Initialize block because it prepends the already-prefixed
                // resource folders.
                SetLocalizationFiles(context.Request["locale"]);

                sdcDetailViewUserIdFilter = context.Request["sdcDetailViewUserIdFilter"];

                _settings = new CalendarController().GetSettings(portalId, moduleId);
                // A null result means the module was not found, and the request gets an empty
                // array with the default status code.
                if (_settings == null) //module not found
                {
                    DataAccess.LogMessage("Module not found.", "Calendar Content", 1, 1, portalSettings);
                    context.Response.Write("[]");
                    CompleteContext(context);
                    return;
                }
                if (!_settings.ShowCalendarArchive)
                {
                    DataAccess.LogMessage("Calendar Archive not showing.", "Calendar Content", 1, 1, portalSettings);
                    context.Response.Write("[]");
                    CompleteContext(context);
                    return;
                }

                try
                {
                    // DetailsModule must be "tabId_moduleId". With no "_" IndexOf returns -1, so
                    // Substring throws; that exception, like a null setting, lands in the catch
                    // below with the same log entry and empty array.
                    if (!int.TryParse(_settings.DetailsModule.Substring(0, _settings.DetailsModule.IndexOf("_")), out _detailsTabId) || !int.TryParse(_settings.DetailsModule.Substring(_settings.DetailsModule.IndexOf("_") + 1), out _detailsModuleId))
                    {
                        DataAccess.LogMessage("Module in the tooltip settings not found.", "Calendar Content", 1, 1, portalSettings);
                        context.Response.Write("[]");
                        CompleteContext(context);
                        return;
                    }
                }
                catch
                {
                    DataAccess.LogMessage("Module in the tooltip settings not found.", "Calendar Content", 1, 1, portalSettings);
                    context.Response.Write("[]");
                    CompleteContext(context);
                    return;
                }

                // Expires -1 marks the response as already expired, so browsers fetch each range
                // again.
                context.Response.Expires = -1;
                context.Response.StatusCode = 200;

                #region Cache
                // The cache is read before _request and the CSS helpers are set up, since a hit
                // only writes the stored string.
                if (CanUseCache)
                {
                    var cachedJson = DotNetNuke.Common.Utilities.DataCache.GetCache(CacheKey);
                    if (cachedJson != null)
                    {
                        context.Response.Write(Convert.ToString(cachedJson));
                        CompleteContext(context);
                        return;
                    }
                }
                #endregion

                _request = context.Request;
                CategoryClasses = new CategoryCssClass();
                ArticleCategoryClasses = new ArticleCategoryCssClass();

                // A zero length means summaries are never cut.
                DisplayPlainHtmlOnCalendarTooltip = _settings.CalendarTooltipSummaryLenght != 0;
                TimezoneText = _settings.ShowUpcomingEventsPortalTimeZone ? " " + portalSettings.TimeZone.DisplayName : "";

                // Setting both or neither display flag leaves CategoryFilter null, so day links
                // carry no category filter.
                if (_settings.ShowArticlesInCalendar && !_settings.ShowEventsInCalendar)
                {
                    CategoryFilter = "-1";
                }
                else if (_settings.ShowEventsInCalendar && !_settings.ShowArticlesInCalendar)
                {
                    CategoryFilter = "0";
                }

                // The counter is raised before the content is built; the JSON is then stored under
                // CacheKey and written, and the same string serves later identical anonymous
                // requests.
                if (IsCachingAllowed)
                {
                    var cachedCacheNum = DotNetNuke.Common.Utilities.DataCache.GetCache(UserCacheCountKey);
                    if (cachedCacheNum == null)
                    {
                        edsCacheManager.SetCache(UserCacheCountKey, 1);
                    }
                    else
                    {
                        edsCacheManager.SetCache(UserCacheCountKey, ((int)cachedCacheNum) + 1);
                    }
                    var jsonString = JsonHelper.Serialize(GetCalendarContentToDisplay());
                    edsCacheManager.SetCache(CacheKey, jsonString);
                    context.Response.Write(jsonString);
                }
                else
                {
                    // Logged-in users, social instances, requests with a portal id and requests
                    // past the entry limit get freshly built JSON that is never stored.
                    context.Response.Write(JsonHelper.Serialize(GetCalendarContentToDisplay()));
                }
            }
            catch (Exception ex)
            {
                // Any exception from the steps above is logged and answered with an empty array;
                // the status code keeps whatever value was last set.
                DataAccess.LogException(ex, "Calendar Content", 1, portalSettings);
                context.Response.Write("[]");
            }
            // Early returns call CompleteContext themselves; this call covers the normal path and
            // the catch.
            CompleteContext(context);
        }

        /// <summary>
        /// Serialized with lower-case member names for the client calendar; start and end are
        /// computed strings built from _Start and _End, which are kept out of the JSON.
        /// </summary>
        [DataContract]
        public class EventMeta
        {
            [DataMember(Name = "id")]
            public string Id { get; set; }

            [DataMember(Name = "title")]
            public string Title { get; set; }

            [DataMember(Name = "description")]
            public string Description { get; set; }

            [DataMember(Name = "allDay")]
            public bool AllDay { get; set; }

            [DataMember(Name = "isEvent")]
            public bool IsEvent { get; set; }

            [DataMember(Name = "start")]
            public string Start
            {
                get
                {
                    if (AllDay)
                    {
                        // All-day entries keep the first ten characters, the yyyy-MM-dd date, so
                        // the client treats them as whole days; other entries carry date and time
                        // with no offset.
                        return _Start.ToString("yyyy-MM-ddTHH:mm:ss").Substring(0, 10);
                    }
                    else
                    {
                        return _Start.ToString("yyyy-MM-ddTHH:mm:ss");
                    }
                }
            }

            [DataMember(Name = "end")]
            public string End
            {
                get
                {
                    // _End is null for news items, which serializes as an empty end string.
                    if (_End != null)
                    {
                        if (AllDay)
                        {
                            var s = _End.Value;
                            return s.ToString("yyyy-MM-ddTHH:mm:ss").Substring(0, 10);
                        }
                        else
                        {
                            return _End.Value.ToString("yyyy-MM-ddTHH:mm:ss");
                        }
                    }
                    else
                    {
                        return string.Empty;
                    }
                }
            }

            [DataMember(Name = "url")]
            public string Url { get; set; }

            [DataMember(Name = "className")]
            public List<string> ClassName { get; set; }

            /// <summary>
            /// Raw values set by GetCalendarContentToDisplay; only the derived Start and End
            /// strings reach the JSON.
            /// </summary>
            [IgnoreDataMember]
            public DateTime _Start { get; set; }
            [IgnoreDataMember]
            public DateTime? _End { get; set; }

            /// <summary>
            /// Holds HTML from either the template renderer or the code-built tooltip, or an empty
            /// string when tooltips are disabled.
            /// </summary>
            [DataMember(Name = "toolTip")]
            public string ToolTip { get; set; }
        }
    }
}
