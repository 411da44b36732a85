/*
 * Builds the links used by the news module: article detail links, attached-file and page links,
 * event and iCal feed URLs, social-network article links, canonical links, day-filtered list
 * links, category path parameters and author or group RSS links. Most methods branch on a
 * friendly-URL flag. When it is set, they pass a "~/tabId/..." path and a title segment to the DNN
 * FriendlyUrlProvider. When it is not, they pass a tab ID and a split parameter array to
 * Globals.NavigateURL. The class is static and holds no state of its own. Each call reads the
 * current HttpRequest, portal settings or DNN controllers as needed.
 */
using System.Collections.Generic;
using DotNetNuke.Common;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Tabs;
using System.Linq;
using System;
using System.Web;
using DotNetNuke.Entities.Users;
using DotNetNuke.Services.FileSystem;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Host;
using DotNetNuke.Services.Url.FriendlyUrl;
using System.Data;
using EvriRen.Modules.LanraVexNews.Categories;

namespace EvriRen.Modules.LanraVexNews
{
    public static class GarleRioLinkManager
    {
        /// <summary>
        /// Forwards to the full overload with no comment anchor and with the article's portal set
        /// to PortalID. Because both portals are the same, the cross-portal friendly-URL branch for
        /// "PageName" links is never taken from here.
        /// </summary>
        public static string CreateArticleLink(bool UseFriendlyUrls, int PortalID, string ArticleID, int? RecurringID, string Title, string TitleLink, string DetailType, string DetailData, int ModToOpenResults, int TabToOpenResults, string SocialParams, string QueryStringParameters)
        {
            return CreateArticleLink(UseFriendlyUrls, PortalID, ArticleID, RecurringID, Title, TitleLink, DetailType, DetailData, ModToOpenResults, TabToOpenResults, SocialParams, QueryStringParameters, null, PortalID);
        }

        /// <summary>
        /// Chooses the link by detailType: "Title" links to the article detail view, "File" to an
        /// attached file, "URL" returns detailData as it is, "PageName" treats detailData as a tab
        /// ID, and any other value yields "#".
        /// </summary>
        public static string CreateArticleLink(bool useFriendlyUrls, int portalId, string articleId, int? recurringId, string title, string titleLink, string detailType, string detailData, int modToOpenResults, int tabToOpenResults, string socialParams, string queryStringParameters, int? commentID, int articlePortalId)
        {
            switch (detailType)
            {
                case "Title":
                    // "Article" is the fallback title segment, used when no title link is given or
                    // when the encoded one is rejected below.
                    var tmpTitleLink = "Article";
                    if (!string.IsNullOrEmpty(titleLink))
                    {
                        tmpTitleLink = HttpUtility.UrlEncode(titleLink);
                        // Only friendly URLs use the title as a path segment, so the '&' check
                        // applies only to them.
                        if (useFriendlyUrls)
                            if (tmpTitleLink.Contains("&"))
                                tmpTitleLink = "Article";
                    }
                    // The detail module ID comes first, then optional social parameters, then
                    // ArticleID, then the recurrence, then any caller parameters, which are
                    // expected to start with '&'. A recurringId of 0 becomes "&Recurring=unknown"
                    // and null adds nothing. For example, mid 5, ArticleID "12" and recurringId 3
                    // give "mid=5&ArticleID=12&Recurring=3".
                    queryStringParameters = "mid=" + modToOpenResults + (string.IsNullOrEmpty(socialParams) ? "" : "&" + socialParams) +
                                                 "&ArticleID=" + articleId + (!recurringId.HasValue ? "" : (recurringId == 0 && recurringId != null) ? "&Recurring=unknown" : "&Recurring=" + recurringId) + queryStringParameters;

                    // The comment ID, when present, is appended after the provider's result as a
                    // "#comment_N" fragment, so it never enters the URL rewriting.
                    if (useFriendlyUrls)
                        return FriendlyUrlProvider.Instance().FriendlyUrl(new TabController().GetTab(tabToOpenResults, portalId, false), "~/tabId/" + tabToOpenResults.ToString() + "&" + queryStringParameters, tmpTitleLink + "/")
                            + (commentID.HasValue ? "#comment_" + commentID.Value.ToString() : "");
                    else
                        return Globals.NavigateURL(tabToOpenResults, "", queryStringParameters.Replace('&', ',').Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries))
                            + (commentID.HasValue ? "#comment_" + commentID.Value.ToString() : "");
                case "File":
                    var filePath = detailData;
                    var ps = new PortalSettings(portalId);
                    // A stored path that contains the portal's home directory is cut to the part
                    // after it, because the file manager looks files up by a path relative to the
                    // portal.
                    if (filePath.Contains(ps.HomeDirectory))
                    {
                        filePath = filePath.Substring(detailData.IndexOf(ps.HomeDirectory) + ps.HomeDirectory.Length);
                    }
                    var file = FileManager.Instance.GetFile(portalId, filePath);
                    if (file != null)
                    {

                        // Files in secure storage are served through LinkClick.aspx by file ID,
                        // which builds its link with the target tab and module.
                        var urlGetfile = "~/LinkClick.aspx?fileid=" + file.FileId;
                        var f = FolderManager.Instance.GetFolder(file.FolderId);

                        if (f.IsStorageSecure)
                        {
                            var url = Globals.LinkClick(urlGetfile, tabToOpenResults, modToOpenResults);
                            // The absolute link is rebuilt from the current request's scheme and
                            // HTTP_HOST header, so this needs an active HttpContext.
                            return HttpContext.Current.Request.Url.Scheme + "://" + HttpContext.Current.Request.ServerVariables["HTTP_HOST"].ToString() + url;
                        }
                    }
                    // Reached when the file is not found or its folder is not secure storage. In
                    // that case the raw detailData is appended to the current host.
                    return HttpContext.Current.Request.Url.Scheme + "://" + HttpContext.Current.Request.ServerVariables["HTTP_HOST"].ToString() + detailData;
                case "URL":
                    return detailData;
                case "PageName":
                    int tabId;
                    // A detailData value that does not parse as an integer tab ID falls through to
                    // "#".
                    if (int.TryParse(detailData, out tabId))
                    {
                        // For an article from another portal, the friendly URL must be built with
                        // that portal's settings so the link uses its alias.
                        if (portalId != articlePortalId && useFriendlyUrls)
                        {
                            try
                            {
                                // Takes the first alias that the enumerator yields for the
                                // article's portal. A missing alias or any other exception is
                                // swallowed, and the method then returns "#".
                                var foreignPortalEnum = new DotNetNuke.Entities.Portals.PortalAliasController().GetPortalAliasByPortalID(articlePortalId).GetEnumerator();
                                foreignPortalEnum.MoveNext();
                                var foreignPortalAlias = (DotNetNuke.Entities.Portals.PortalAliasInfo)foreignPortalEnum.Entry.Value;
                                var foreignPortalSetting = new PortalSettings(tabId, foreignPortalAlias);
                                if (foreignPortalSetting != null)
                                {
                                    return FriendlyUrlProvider.Instance().FriendlyUrl(new TabController().GetTab(tabId, articlePortalId, false), "~/tabId/" + tabId, "", foreignPortalSetting);
                                }
                            }
                            catch
                            {
                            }
                        }
                        else
                        {
                            // For the same portal, or with friendly URLs off, the link is built
                            // against the current portal.
                            if (useFriendlyUrls)
                                return FriendlyUrlProvider.Instance().FriendlyUrl(new TabController().GetTab(tabId, portalId, false), "~/tabId/" + detailData);
                            return Globals.NavigateURL(tabId);
                        }
                    }
                    return "#";
                default:
                    return "#";
            }
        }

        /// <summary>
        /// Variant that passes DefaultPortalAlias to the friendly-URL provider so the link carries
        /// that host. It differs from the overloads above in three ways. It adds no comment anchor,
        /// it writes any Recurring value numerically (including 0), and its "File" case does no
        /// file-manager lookup.
        /// </summary>
        public static string CreateArticleLink(string DefaultPortalAlias, bool UseFriendlyUrls, int PortalID, string ArticleID, int? RecurringID, string Title, string TitleLink, string DetailType, string DetailData, int ModToOpenResults, int TabToOpenResults, string SocialParams, string QueryStringParameters)
        {
            switch (DetailType)
            {
                case "Title":
                    var tmpTitleLink = "Article";

                    if (!string.IsNullOrEmpty(TitleLink))
                    {
                        tmpTitleLink = HttpUtility.UrlEncode(TitleLink);
                        if (UseFriendlyUrls)
                            if (tmpTitleLink.Contains("&"))
                                tmpTitleLink = "Article";
                    }
                    QueryStringParameters = "mid=" + ModToOpenResults + (string.IsNullOrEmpty(SocialParams) ? "" : "&" + SocialParams) +
                                                 "&ArticleID=" + ArticleID + (!RecurringID.HasValue ? "" : "&Recurring=" + RecurringID) + QueryStringParameters;

                    if (UseFriendlyUrls)
                        return FriendlyUrlProvider.Instance().FriendlyUrl(new TabController().GetTab(TabToOpenResults, PortalID, false), "~/tabId/" + TabToOpenResults.ToString() + "&" + QueryStringParameters, tmpTitleLink + "/", DefaultPortalAlias);
                    else
                        return Globals.NavigateURL(TabToOpenResults, "", QueryStringParameters.Replace('&', ',').Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries));

                case "File":
                    // Prefixes DetailData with the current request's scheme and host, so it needs
                    // an active HttpContext.
                    return HttpContext.Current.Request.Url.Scheme + "://" + HttpContext.Current.Request.ServerVariables["HTTP_HOST"].ToString() + DetailData;
                case "URL":
                    return DetailData;
                case "PageName":
                    int tabId;
                    if (int.TryParse(DetailData, out tabId))
                    {
                        if (UseFriendlyUrls)
                            return FriendlyUrlProvider.Instance().FriendlyUrl(new TabController().GetTab(tabId, PortalID, false), "~/tabId/" + DetailData);
                        return Globals.NavigateURL(tabId);
                    }
                    return "#";
                default:
                    return "#";
            }
        }

        /// <summary>
        /// Returns a URL relative to the given module path. The recurrence is added only when
        /// RecurringID has a value, and mid always comes last.
        /// </summary>
        public static string CreateArticleEventUrl(int portalID, int ArticleID, int? RecurringID, int ModuleID, string modulePath)
        {
            return modulePath + "/Events.aspx?PortalID=" + portalID.ToString()
                    + "&ArticleID=" + ArticleID.ToString() + (!RecurringID.HasValue ? "" : "&Recurring=" + RecurringID) + "&mid=" + ModuleID.ToString();
        }

        /// <summary>
        /// Builds a relative iCal feed URL for CalendarEvents.aspx. The boolean is written in lower
        /// case ("true"/"false"), and the URL ends with a "genics/CalendarEvents.ics" segment after
        /// the parameters.
        /// </summary>
        public static string CreateCalendarUpcomingEventsiCalUrl(int portalID, int SourceModuleID, int ModuleIDToOpenDetails, bool isSocialInstance, int UserDNNID, int GroupDNNID)
        {
            return "~/DesktopModules/GarleRio/CalendarEvents.aspx?PortalID=" + portalID.ToString()
                    + "&SourceModuleID=" + SourceModuleID.ToString() + "&mid=" + ModuleIDToOpenDetails.ToString() + "&isSocialInstance=" + isSocialInstance.ToString().ToLower()
                    + "&UserDNNID=" + UserDNNID.ToString() + "&GroupDNNID=" + GroupDNNID.ToString() + "&genics/CalendarEvents.ics";
        }

        /// <summary>
        /// Produces the same URL string as CreateCalendarUpcomingEventsiCalUrl for the same
        /// arguments.
        /// </summary>
        public static string CreateCalendarMonthlyEventsiCalUrl(int portalID, int SourceModuleID, int ModuleIDToOpenDetails, bool isSocialInstance, int UserDNNID, int GroupDNNID)
        {
            return "~/DesktopModules/GarleRio/CalendarEvents.aspx?PortalID=" + portalID.ToString()
                    + "&SourceModuleID=" + SourceModuleID.ToString() + "&mid=" + ModuleIDToOpenDetails.ToString() + "&isSocialInstance=" + isSocialInstance.ToString().ToLower()
                    + "&UserDNNID=" + UserDNNID.ToString() + "&GroupDNNID=" + GroupDNNID.ToString() + "&genics/CalendarEvents.ics";
        }

        /// <summary>
        /// Builds the article link shown in a social-network post. It first picks the detail module
        /// for the network type, then derives the tab that holds that module, then builds the link
        /// with friendly URLs decided by the host-level Host.UseFriendlyUrls setting rather than a
        /// parameter.
        /// </summary>
        public static string CreateSocialArticleLink(PortalSettings portalSettings, Article article, int GroupID, SocialNetworkType SocialNetworkType, string tempSocialParams, int ModuleId, int TabId, int PortalId,
            int ModuleToOpenFacebookDetails, int ModuleToOpenTwitterDetails, int ModuleToOpenLinkedInDetails, int ModuleToOpenGroupActivity, int ModuleToOpenUserActivity, string OpenInTab)
        {
            var tmpLink = string.Empty;
            var ModToOpenDetails = 0;
            var TabToOpenDetails = TabId;
            string queryStringParameters = string.Empty;
            string queryString = string.Empty;

            switch (SocialNetworkType)
            {
                case SocialNetworkType.Facebook:
                    ModToOpenDetails = ModuleToOpenFacebookDetails;
                    break;
                case SocialNetworkType.Twitter:
                    ModToOpenDetails = ModuleToOpenTwitterDetails;
                    break;
                case SocialNetworkType.LinkedIn:
                    ModToOpenDetails = ModuleToOpenLinkedInDetails;
                    break;
                // Both activity types share one rule: a non-zero GroupID selects the
                // group-activity module, otherwise the user-activity module is used.
                case SocialNetworkType.GroupActivity:
                case SocialNetworkType.UserActivity:
                    if (GroupID != 0)
                        ModToOpenDetails = ModuleToOpenGroupActivity;
                    else
                        ModToOpenDetails = ModuleToOpenUserActivity;
                    break;
                default:
                    break;
            }
            // A detail module ID of 0 means nothing was configured for this network. OpenInTab
            // then supplies a "tab_module" pair, so "57_412" gives tab 57 and module 412. The
            // value "none" falls back to the calling module on the calling tab. A value with no
            // '_' would make Substring throw.
            if (ModToOpenDetails == 0)
            {
                if (OpenInTab != "none")
                {
                    TabToOpenDetails = Convert.ToInt32(OpenInTab.Substring(0, OpenInTab.IndexOf("_")));
                    ModToOpenDetails = Convert.ToInt32(OpenInTab.Substring(OpenInTab.IndexOf("_") + 1));
                }
                else
                    ModToOpenDetails = ModuleId;
            }
            else
            {
                // When a configured module is found, the link goes to the tab that hosts it. If
                // the module is not found, the calling tab is kept.
                ModuleController mc = new ModuleController();
                ModuleInfo mi = mc.GetModule(ModToOpenDetails);
                if (mi != null)
                {
                    TabToOpenDetails = mi.TabID;
                }
            }
            // Plain, Twitter and LinkedIn links carry the caller's social parameters. Activity and
            // other types carry SectionID for a group, or UserSectionID set to the article author.
            if (SocialNetworkType == SocialNetworkType.None || SocialNetworkType == SocialNetworkType.Twitter || SocialNetworkType == SocialNetworkType.LinkedIn)
            {
                // This form is split only at commas for NavigateURL, so "mid=..&ArticleID=.."
                // stays one item. The parallel queryString form uses '&' for the friendly-URL
                // path.
                queryStringParameters = "mid=" + ModToOpenDetails + "&ArticleID=" + article.ArticleID + "," + (string.IsNullOrEmpty(tempSocialParams) ? "" : tempSocialParams);
                queryString = "&mid=" + ModToOpenDetails + "&ArticleID=" + article.ArticleID + (string.IsNullOrEmpty(tempSocialParams) ? "" : "&" + tempSocialParams);
            }
            else
            {
                queryStringParameters = "mid=" + ModToOpenDetails + "&ArticleID=" + article.ArticleID + "," + (GroupID != 0 ? "SectionID=" + GroupID : "UserSectionID=" + article.UserID);
                queryString = "&mid=" + ModToOpenDetails + "&ArticleID=" + article.ArticleID + (GroupID != 0 ? "&SectionID=" + GroupID : "&UserSectionID=" + article.UserID);
            }

            if (Host.UseFriendlyUrls)
            {
                tmpLink = FriendlyUrlProvider.Instance().FriendlyUrl(new TabController().GetTab(TabToOpenDetails, PortalId, false), "~/tabId/" + TabToOpenDetails.ToString() + queryString, article.TitleLink + "/", portalSettings.DefaultPortalAlias);
            }
            else
            {
                tmpLink = Globals.NavigateURL(TabToOpenDetails, "", queryStringParameters.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries));
            }


            return tmpLink;
        }

		/// <summary>
		/// Builds the canonical URL for an article page. The path starts with the literal prefix
		/// and the module ID, then adds optional social-owner and recurrence segments from the
		/// query string. Category parameters can follow. Finally the path is resolved with the
		/// alias that best fits the tab's culture.
		/// </summary>
		public static string CreateCanonicalLink(HttpRequest Request, int PortalId, int TabId, int ModuleId, int ArticleID, string TitleLink, bool IsSocialInstance, bool UseFriendlyUrls, bool includeCategryIDAndName, List<Article.Category> categoryList, PortalSettings portalSettings = null, PortalSettings sharingPortalSettings = null)
		{
			// Only social instances add an owner segment. A numeric "requestpageid" is written as
			// "/ownerpageid/N". Failing that, a numeric "ownerpageid" is written as
			// "/UserSectionID/N". Non-numeric values are ignored.
			string CanonicalLink = "31536" + ModuleId + (IsSocialInstance ? (Request.QueryString["requestpageid"] != null && Int32.TryParse(Request.QueryString["requestpageid"], out int tmpNo)) ? "/ownerpageid/" + tmpNo : (Request.QueryString["ownerpageid"] != null && Int32.TryParse(Request.QueryString["ownerpageid"], out tmpNo)) ? "/UserSectionID/" + tmpNo : "" : "") + "/ArticleID/" + ArticleID.ToString();

			// The recurrence is taken from the current request rather than from a parameter, and
			// only when it parses as an integer.
			if (Request.QueryString["Recurring"] != null && Int32.TryParse(Request.QueryString["Recurring"], out int tmpNo1))
				CanonicalLink += "/Recurring/" + tmpNo1;
			if (includeCategryIDAndName && categoryList.Count > 0)
			{
				var diReplaceCharacters = edsCacheManager.GetSEOReplaceCharacters(PortalId);
				// When categories are included, the path is extended by the last category's URL
				// parameters, keeping the ArticleID and Recurring segments built above.
				CanonicalLink += categoryList.Last().GetURLParameters(diReplaceCharacters);
			}
			if (UseFriendlyUrls)
			{
				// With sharing settings, aliases are read by reflection through a GetPortalAlias
				// method when the controller has one. The first alias whose culture equals the
				// tab's culture and that is marked primary is chosen. Otherwise, or on any
				// exception, the sharing portal's default alias is used.
				if (sharingPortalSettings != null)
				{
					// The tab is fetched with ignoreCache set to true here, while every URL below
					// is built from a normal cached GetTab call.
					var tab = new TabController().GetTab(TabId, PortalId, true);
					if (tab != null)
					{
						if (new PortalAliasController().HasMethod("GetPortalAlias"))
						{
							try
							{
								var tmpMethod = new PortalAliasController().GetType().GetMethod("GetPortalAlias");
								var gpaAliases = (IEnumerable<PortalAliasInfo>)tmpMethod.Invoke(new PortalAliasController(), new object[] { PortalId });
								if (gpaAliases != null)
								{
									PortalAliasInfo matchingAlias = null;
									foreach (var gpaAlias in gpaAliases)
									{
										var pacCode = gpaAlias.GetType().GetProperty("CultureCode").GetValue(gpaAlias, null);
										var pacPrimary = gpaAlias.GetType().GetProperty("IsPrimary").GetValue(gpaAlias, null);
										if (pacCode != null && pacCode.ToString() == tab.CultureCode && (bool)pacPrimary)
										{
											matchingAlias = gpaAlias;
											break;
										}
									}
									if (matchingAlias != null)
										CanonicalLink = FriendlyUrlProvider.Instance().FriendlyUrl(new TabController().GetTab(TabId, PortalId, false), "~/" + TabId.ToString() + CanonicalLink,
					   TitleLink + "/", matchingAlias.HTTPAlias);
									else
										CanonicalLink = FriendlyUrlProvider.Instance().FriendlyUrl(new TabController().GetTab(TabId, PortalId, false), "~/" + TabId.ToString() + CanonicalLink,
					   TitleLink + "/", sharingPortalSettings.DefaultPortalAlias);
								}
								else
									CanonicalLink = FriendlyUrlProvider.Instance().FriendlyUrl(new TabController().GetTab(TabId, PortalId, false), "~/" + TabId.ToString() + CanonicalLink,
					   TitleLink + "/", sharingPortalSettings.DefaultPortalAlias);
							}
							catch
							{
								CanonicalLink = FriendlyUrlProvider.Instance().FriendlyUrl(new TabController().GetTab(TabId, PortalId, false), "~/" + TabId.ToString() + CanonicalLink,
						TitleLink + "/", sharingPortalSettings.DefaultPortalAlias);
							}
						}
						else
							CanonicalLink = FriendlyUrlProvider.Instance().FriendlyUrl(new TabController().GetTab(TabId, PortalId, false), "~/" + TabId.ToString() + CanonicalLink,
						TitleLink + "/", sharingPortalSettings.DefaultPortalAlias);
					}
					else
						CanonicalLink = FriendlyUrlProvider.Instance().FriendlyUrl(new TabController().GetTab(TabId, PortalId, false), "~/" + TabId.ToString() + CanonicalLink,
					   TitleLink + "/", sharingPortalSettings.DefaultPortalAlias);
				}
				else if (portalSettings != null)
				{
					// Without sharing settings, an alias is sought only when the tab's culture
					// differs from the portal's. Here the first alias with that culture wins, and
					// it need not be primary. In every other case the provider gets no explicit
					// alias.
					var tab = new TabController().GetTab(TabId, PortalId, true);
					if (tab != null)
					{
						if (tab.CultureCode != portalSettings.CultureCode)
						{
							if (new PortalAliasController().HasMethod("GetPortalAlias"))
							{
								try
								{
									var tmpMethod = new PortalAliasController().GetType().GetMethod("GetPortalAlias");
									var gpaAliases = (IEnumerable<PortalAliasInfo>)tmpMethod.Invoke(new PortalAliasController(), new object[] { PortalId });
									if (gpaAliases != null)
									{
										PortalAliasInfo matchingAlias = null;
										foreach (var gpaAlias in gpaAliases)
										{
											var pacCode = gpaAlias.GetType().GetProperty("CultureCode").GetValue(gpaAlias, null);
											if (pacCode != null && pacCode.ToString() == tab.CultureCode)
											{
												matchingAlias = gpaAlias;
												break;
											}
										}
										if (matchingAlias != null)
											CanonicalLink = FriendlyUrlProvider.Instance().FriendlyUrl(new TabController().GetTab(TabId, PortalId, false), "~/" + TabId.ToString() + CanonicalLink,
						   TitleLink + "/", matchingAlias.HTTPAlias);
										else
											CanonicalLink = FriendlyUrlProvider.Instance().FriendlyUrl(new TabController().GetTab(TabId, PortalId, false), "~/" + TabId.ToString() + CanonicalLink,
					   TitleLink + "/");
									}
									else
										CanonicalLink = FriendlyUrlProvider.Instance().FriendlyUrl(new TabController().GetTab(TabId, PortalId, false), "~/" + TabId.ToString() + CanonicalLink,
					   TitleLink + "/");
								}
								catch
								{
									CanonicalLink = FriendlyUrlProvider.Instance().FriendlyUrl(new TabController().GetTab(TabId, PortalId, false), "~/" + TabId.ToString() + CanonicalLink,
					   TitleLink + "/");
								}
							}
							else
								CanonicalLink = FriendlyUrlProvider.Instance().FriendlyUrl(new TabController().GetTab(TabId, PortalId, false), "~/" + TabId.ToString() + CanonicalLink,
					   TitleLink + "/");
						}
						else
							CanonicalLink = FriendlyUrlProvider.Instance().FriendlyUrl(new TabController().GetTab(TabId, PortalId, false), "~/" + TabId.ToString() + CanonicalLink,
					   TitleLink + "/");
					}
					else
						CanonicalLink = FriendlyUrlProvider.Instance().FriendlyUrl(new TabController().GetTab(TabId, PortalId, false), "~/" + TabId.ToString() + CanonicalLink,
						TitleLink + "/");
				}
				else
					CanonicalLink = FriendlyUrlProvider.Instance().FriendlyUrl(new TabController().GetTab(TabId, PortalId, false), "~/" + TabId.ToString() + CanonicalLink,
						TitleLink + "/");
			}
			else
			{
				// NavigateURL receives the path split at '&' and ','. Slash-separated segments
				// without those characters therefore stay a single item.
				var queryStringParameters = CanonicalLink.Replace('&', ',').Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
				CanonicalLink = Globals.NavigateURL(TabId, "", queryStringParameters);
			}
			return CanonicalLink;
		}

		/// <summary>
		/// Builds a link that lists articles for one day. In both branches, "/ch/true" for child
		/// categories takes precedence over "/all/true", and "/all/true" is added only when not all
		/// categories are shown. "/by/true" is added when authors are not all displayed. The date
		/// comes last as "pdy/day/month/year".
		/// </summary>
		public static string CreateListArticlesLinkByDay(int portalId, int moduleId, bool showAllCategories, bool autoAddChildCategories, bool displayAllAuthors, bool UseFriendlyUrls, string socialParams, bool hideUnlocalizedItems, string queryString, int day, int month, int year, int linkTabId, int linkModuleId)
        {
            if (UseFriendlyUrls)
            {
                return FriendlyUrlProvider.Instance().FriendlyUrl(new TabController().GetTab(linkTabId, portalId, false), "~/tabId/" + linkTabId.ToString() + "/Mod/" + linkModuleId.ToString() + "/portalId/" + moduleId + (autoAddChildCategories ? "/ch/true" : showAllCategories ? "" : "/all/true") +
                (displayAllAuthors ? "" : "/by/true") + (string.IsNullOrEmpty(queryString) ? "" : queryString) + (hideUnlocalizedItems ? "/loc/true" : "")
                + (string.IsNullOrEmpty(socialParams) ? "" : "&" + socialParams) + "/pdy/" + day + "/" + month + "/" + year);
            }
            else
            {
                // In the non-friendly form, '&' is stripped from queryString. Empty strings are
                // passed for flags that are off.
                return Globals.NavigateURL(linkTabId, "", "mid/" + linkModuleId.ToString(), "portalId/" + moduleId, (autoAddChildCategories ? "/ch/true" : showAllCategories ? "" : "/all/true"), (displayAllAuthors ? "" : "/by/true"),
            (string.IsNullOrEmpty(queryString) ? "" : queryString.Replace("&", "")), (hideUnlocalizedItems ? "/loc/true" : ""), socialParams, "pdy/" + day + "/" + month + "/" + year);
            }
        }

        /// <summary>
        /// Returns the category segment to append to an article link, or an empty string. The
        /// request's category ID and name are used first. Failing that, the article's last category
        /// is used when the request targets this module. Failing that, the category the module is
        /// bound to is used. Outside the "default" display control, only the PassCategoryID and
        /// CategoryInArticleLink settings add a segment.
        /// </summary>
        public static string CreateCategoryUrlParameter(SettingsController.NewsModuleSettings newsModuleSettings, HttpRequest httpRequest, int portalId, int moduleId, List<Article.Category> articleCategories, Dictionary<string, string> diReplaceCharacters, string selectedLang)
        {
            var CategoryParameter = string.Empty;
            var categoryName = string.Empty;
            // A missing or non-numeric module ID in the request leaves currentMod at 0.
            int.TryParse(httpRequest.QueryString[Parameters.NewsModuleId], out int currentMod);

            if (newsModuleSettings.ArticleDisplayControl == "default")
            {
                // The bound category's name is looked up only for requests aimed at another module
                // that carry no full category ID and name pair. Every configured replacement is
                // then applied to that name.
                if ((currentMod != newsModuleSettings.ModuleID) && newsModuleSettings.ModuleBoundToCategory != -1)
                {
                    if (!((httpRequest.QueryString[Parameters.QueryStringCategoryID] != null && int.TryParse(httpRequest.QueryString[Parameters.QueryStringCategoryID], out int tmpCatID))
                        && httpRequest.QueryString[Parameters.QueryStringCategoryName] != null))
                    {
                        categoryName = CategoryDB.GetCategoryName(portalId, newsModuleSettings.ModuleBoundToCategory, selectedLang);
                        foreach (var replaceCharacter in diReplaceCharacters)
                        {
                            if (categoryName.Contains(replaceCharacter.Key))
                            {
                                categoryName = categoryName.Replace(replaceCharacter.Key, replaceCharacter.Value);
                            }
                        }
                    }
                }
                // A category ID counts only when it parses as an integer and a category name is
                // also present. Both request values are then copied into the path unchanged.
                if ((httpRequest.QueryString[Parameters.QueryStringCategoryID] != null && int.TryParse(httpRequest.QueryString[Parameters.QueryStringCategoryID], out int tmpCatID1))
                    && httpRequest.QueryString[Parameters.QueryStringCategoryName] != null)
                {
                    CategoryParameter = "/" + Parameters.QueryStringCategoryID + "/" + httpRequest.QueryString[Parameters.QueryStringCategoryID] + "/" + Parameters.QueryStringCategoryName + "/" + httpRequest.QueryString[Parameters.QueryStringCategoryName];
                }
                else if (currentMod == moduleId)
                {
                    if (articleCategories.Count > 0)
                    {
                        CategoryParameter = articleCategories.Last().GetURLParameters(diReplaceCharacters);
                    }
                }
                else if (newsModuleSettings.ModuleBoundToCategory != -1)
                {
                    // Uses the name found earlier, cleaned for the URL. It stays empty when that
                    // lookup was skipped.
                    CategoryParameter = "/" + Parameters.QueryStringCategoryID + "/" + newsModuleSettings.ModuleBoundToCategory.ToString() + "/" + Parameters.QueryStringCategoryName + "/" + StringHelpers.CleanNameForURLQuery(categoryName);
                }
            }
            else if (newsModuleSettings.PassCategoryID && httpRequest.QueryString[Parameters.QueryStringCategoryID] != null && int.TryParse(httpRequest.QueryString[Parameters.QueryStringCategoryID], out int tmpCatID2)
            && httpRequest.QueryString[Parameters.QueryStringCategoryName] != null)
            {
                CategoryParameter = "/" + Parameters.QueryStringCategoryID + "/" + httpRequest.QueryString[Parameters.QueryStringCategoryID] + "/" + Parameters.QueryStringCategoryName + "/" + httpRequest.QueryString[Parameters.QueryStringCategoryName];
            }
            else if (newsModuleSettings.CategoryInArticleLink && articleCategories.Count > 0)
            {
                CategoryParameter = articleCategories.Last().GetURLParameters(diReplaceCharacters);
            }
            return CategoryParameter;
        }

        /// <summary>
        /// In the friendly form, the author parameters are joined with '&amp;', starting with the
        /// optional culture, and "action=author" is included. In the NavigateURL form, the
        /// parameters are passed as an array that holds an empty string when there is no locale.
        /// </summary>
        public static string AuthorRSSUrl(int authorPtrofileId, string dislpayName, bool UseFriendlyUrls, int PortalId, int TabId, int ModuleId, string SocialParams, string localeCode)
        {
            if (UseFriendlyUrls)
            {
                return FriendlyUrlProvider.Instance().FriendlyUrl(new TabController().GetTab(TabId, PortalId, false), "~/" + TabId.ToString() + (string.IsNullOrEmpty(localeCode) ? "" : "&culture=" + localeCode) + "&mid=" + ModuleId.ToString() + (string.IsNullOrEmpty(SocialParams) ? "" : "&" + SocialParams) + "&action=author&authorID=" + authorPtrofileId.ToString() + "&authorName=" + StringHelpers.CleanNameForURLQuery(dislpayName.ToString()));
            }
            return Globals.NavigateURL(TabId, "", new string[] { "mid=" + ModuleId.ToString(), string.IsNullOrEmpty(localeCode) ? "" : "&culture=" + localeCode, SocialParams, "authorID=" + authorPtrofileId.ToString(), "authorName=" + StringHelpers.CleanNameForURLQuery(dislpayName.ToString()) });
        }

        /// <summary>
        /// Mirrors AuthorRSSUrl for groups, using "action=group", groupID and a cleaned groupName.
        /// </summary>
        public static string GroupRSSUrl(int groupId, string groupName, bool UseFriendlyUrls, int PortalId, int TabId, int ModuleId, string SocialParams, string localeCode)
        {
            if (UseFriendlyUrls)
            {
                return FriendlyUrlProvider.Instance().FriendlyUrl(new TabController().GetTab(TabId, PortalId, false), "~/" + TabId.ToString() + (string.IsNullOrEmpty(localeCode) ? "" : "&culture=" + localeCode) + "&mid=" + ModuleId.ToString() + (string.IsNullOrEmpty(SocialParams) ? "" : "&" + SocialParams) + "&action=group&groupID=" + groupId.ToString() + "&groupName=" + StringHelpers.CleanNameForURLQuery(groupName.ToString()));
            }
            return Globals.NavigateURL(TabId, "", new string[] { "mid=" + ModuleId.ToString(), string.IsNullOrEmpty(localeCode) ? "" : "&culture=" + localeCode, SocialParams, "groupID=" + groupId.ToString(), "groupName=" + StringHelpers.CleanNameForURLQuery(groupName.ToString()) });
        }
    }
}
