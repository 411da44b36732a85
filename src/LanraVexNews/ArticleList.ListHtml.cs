/*
 * Builds the HTML list of articles related to a given article by shared tags, filled in from a
 * list template. The template is read from a file, or from a localized default when the file is
 * empty, and is cut into header, item and footer sections. The item section is scanned once for
 * token names, which go into the shared _TemplateTokens collection. Each related article then gets
 * its own copy of the item section, filled by the custom-field replacer, the image token helper,
 * the event-date handling and a switch over the recorded token names. The pieces are joined as
 * header, items and footer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data;
using DotNetNuke.Entities.Users;
using DotNetNuke.Entities.Portals;
using EvriRen.Modules.LanraVexNews.CustomFields;
using EvriRen.Modules.LanraVexNews.Common.View;
using EvriRen.Modules.LanraVexNews.Events;
using DotNetNuke.Common;
using DotNetNuke.Entities.Tabs;
using EvriRen.Modules.LanraVexNews.Tokens;
using DotNetNuke.Services.Url.FriendlyUrl;
using DotNetNuke.Services.Localization;
using EvriRen.Modules.LanraVexNews.Categories;
using EvriRen.Modules.LanraVexNews.CommonHelper;

///<summary>Manages lists of articles</summary>
namespace EvriRen.Modules.LanraVexNews
{
    public sealed partial class ArticleList
    {
        /// <summary>
        /// Returns the related-articles markup for the given article, or an empty string when the
        /// feature is off, when no related article is found, or when any step inside the try block
        /// throws. The template path is articleListLink and fullLink joined before MapPath. Relies
        /// on per-request state held by the class, such as CurrentPortalSettings,
        /// NewsModuleSettings, SharingInfoDictionary and _TemplateTokens.
        /// </summary>
        private string getCachedListHTML(Article article, string articleListLink, string fullLink)
        {
            // Returning here skips the database query and the template read entirely.
            if (!NewsModuleSettings.EnableRelatedArticles)
            {
                return string.Empty;
            }

            NewsDataController dataController = new NewsDataController(CurrentPortalSettings, CurrentUser, NewsSettings.DaylightSavingTime);
            // The query takes the module settings and the user's permissions, so this list is what
            // the current user may see. The loop below renders items in the order this list gives
            // them.
            List<RelatedArticle> relatedArticles = dataController.NewsArticlesRelatedByArticleTags(article.PortalID, article.ArticleID, NewsModuleSettings, UserPermissions);

            // With nothing related, no header or footer is emitted either, so the caller gets an
            // empty string rather than an empty list frame.
            if (relatedArticles.Count == 0)
            {
                return string.Empty;
            }

            try
            {
                // This read sits inside the try, so a failing path or read ends in the catch and
                // yields an empty result.
                string template1 = FileHelper.ReadFile(HttpContext.Current.Server.MapPath(articleListLink + fullLink));

                if (string.IsNullOrEmpty(template1))
                {
                    // An empty file and a missing template both fall back to the localized default
                    // template.
                    template1 = Localization.GetString("ArticlesListWidgetTplDefault", ControlResxFile);
                }

                string listHeaderHTML = string.Empty;
                string listItemHTML = string.Empty;
                string listFooterHTML = string.Empty;

                // Static localization keys are resolved once on the whole template before it is
                // split, so header, item and footer all see the localized text.
                StringHelpers.TemplateReplaceStaticLocalizations(ref template1, ControlResxFile);

                int start = 0;
                // Each section is taken only when both of its markers are present; otherwise it
                // stays an empty string. The end marker has to come after the start; if it comes
                // first, the negative Substring length throws and the catch returns an empty
                // result.
                if (template1.Contains(MainController.ArticleListHeaderStart) && template1.Contains(MainController.ArticleListHeaderEnd))
                {
                    start = template1.IndexOf(MainController.ArticleListHeaderStart) + 21;
                    listHeaderHTML = template1.Substring(start, template1.IndexOf(MainController.ArticleListHeaderEnd) - start);
                }

                if (template1.Contains(MainController.ArticleItemStart) && template1.Contains(MainController.ArticleItemEnd))
                {
                    start = template1.IndexOf(MainController.ArticleItemStart) + 30;
                    listItemHTML = template1.Substring(start, template1.IndexOf(MainController.ArticleItemEnd) - start);
                }

                if (template1.Contains(MainController.ArticleListFooterStart) && template1.Contains(MainController.ArticleListFooterEnd))
                {
                    start = template1.IndexOf(MainController.ArticleListFooterStart) + 21;
                    listFooterHTML = template1.Substring(start, template1.IndexOf(MainController.ArticleListFooterEnd) - start);
                }

                // temp1 is used as a scratch copy here. It is cut down during the scan, and inside
                // the article loop it is reset from listItemHTML.
                string temp1 = listItemHTML;
                // This scans the item template for list tokens and records each distinct token
                // name in _TemplateTokens. Only names recorded here are handled in the per-article
                // switch below.
                int tokenStart = temp1.IndexOf(MainController.ArticleTokenListStart);
                int tokenEnd = -1;
                while (tokenStart != -1)
                {
                    // The name runs from a fixed offset after the list-token marker up to the next
                    // "}}". A marker with no closing "}}" stops the scan, and names before it are
                    // still recorded.
                    tokenEnd = temp1.IndexOf("}}", tokenStart + 28);

                    if (tokenEnd == -1)
                    {
                        break;
                    }

                    // Anything after the first colon is an argument and is dropped from the name.
                    // For example, a token body of "[SUMMARY]:50" is recorded as "[SUMMARY]".
                    string str = temp1.Substring(tokenStart + 28, tokenEnd - (tokenStart + 28));
                    if (str.Contains(":"))
                    {
                        str = str.Substring(0, str.IndexOf(":"));
                    }

                    if (!_TemplateTokens.Contains(str))
                    {
                        _TemplateTokens.Add(str);
                    }

                    // The text from the marker up to, but not including, the closing "}}" is
                    // removed. Searching again from the same index then finds the next marker, not
                    // the one just handled.
                    temp1 = temp1.Remove(tokenStart, tokenEnd - tokenStart);
                    // _TemplateTokens is only added to here and is not cleared in this method, so
                    // names recorded on an earlier call stay in the set.
                    tokenStart = temp1.IndexOf(MainController.ArticleTokenListStart, tokenStart);
                }

                System.Text.StringBuilder SB = new System.Text.StringBuilder();

                SB.AppendLine(listHeaderHTML);

                // One replacer, in list mode, serves every related article in the loop.
                CFTokenReplacer iTokenReplacer = new CFTokenReplacer(NewsViewMode.List, CurrentPortalSettings, SelectedLanguage, NewsModuleSettings.CFShowOnlyFilledItems, NewsModuleRootPath);

                List<int> tempCategoryList = null;

                // Category permissions are only looked up when the item template actually uses
                // categories.
                var displayCategories = _TemplateTokens.Contains("[CATEGORIES]");
                var showAllCategories = UserPermissions.ShowAllCategories;

                // Superusers, portal administrators and users allowed to see all categories leave
                // tempCategoryList null, so their categories are never filtered in the
                // [CATEGORIES] case.
                if (displayCategories && !showAllCategories && !CurrentUser.IsSuperUser && !CurrentUser.IsInRole(CurrentPortalSettings.AdministratorRoleName))
                {
                    tempCategoryList = NewsDataDB.GetViewCategories(CurrentUrlMeta.NewsModuleId, CurrentPortalId, CurrentUser.UserID, NewsModuleSettings.PermissionsPMSource);
                }

                foreach (RelatedArticle relatedArticle in relatedArticles)
                {
                    // SharingInfo is cached per portal in SharingInfoDictionary. Related articles from the
                    // same portal then reuse one instance.
                    if (!SharingInfoDictionary.ContainsKey(relatedArticle.PortalID))
                    {
                        SharingInfoDictionary.Add(relatedArticle.PortalID, new SharingInfo(relatedArticle.PortalID, Request.ApplicationPath));
                    }

                    SharingInfo tempSharingInfo = SharingInfoDictionary[relatedArticle.PortalID];

                    // Each article starts from the untouched item section, so replacements made
                    // for one article never carry into the next.
                    temp1 = listItemHTML;

                    temp1 = iTokenReplacer.ArticleTokenReplace(temp1, relatedArticle.ArticleID, relatedArticle.CFGroupeID, tempSharingInfo, "");

                    // The image token is replaced in temp1 through the ref argument. The returned
                    // thumbnail URL is kept for the [THUMBNAIL] case, which runs later.
                    string thumbnailURL = Tokens.TokenReplace.ReplaceImageToken(NewsModuleSettings, ref temp1, MainController.ArticleTokenListStart, CurrentUrlMeta.NewsModuleId, relatedArticle.ArticleID, relatedArticle.ArticleImage, DefaultShrinkStyle, tempSharingInfo.HomeDirectory, tempSharingInfo.portalInfo.HomeDirectoryMapPath);

                    ArticleEventShortData tempEventData = null;

                    // Event data is loaded for every event article, whether or not the template
                    // has event tokens, because the [SUMMARY] and [DETAIL_CONTENT] cases can also
                    // use it.
                    if (relatedArticle.EventArticle)
                    {
                        tempEventData = EventsDataDB.GetArticleEventViewData(relatedArticle.ArticleID, relatedArticle.RecurringID, SelectedLanguage);
                    }

                    // The event block only runs when the item markup holds one of these exact
                    // strings. Contains is case-sensitive, so the lowercase form is listed
                    // separately.
                    if (temp1.Contains("[EVENTSTART]") || temp1.Contains("[EVENTEND]") || temp1.Contains("{{StartIf::eventEndDate}}") || temp1.Contains("{{StartIfNot::eventEndDate}}") || temp1.Contains("{{startif::eventenddate}}"))
                    {
                        if (relatedArticle.EventArticle)
                        {
                            // In this branch the "{{StartIf::showDuration}}" region goes to
                            // RemovePartTokens and the "#showDuration" region goes to
                            // RemoveOnlyTokens. The else branches below swap these two calls.
                            if (tempEventData != null)
                            {
                                StringHelpers.RemovePartTokens("{{StartIf::showDuration}}", "{{EndIf::showDuration}}", ref temp1);
                                StringHelpers.RemoveOnlyTokens("{{StartIf::#showDuration}}", "{{EndIf::showDuration}}", ref temp1);

                                // Start and end dates are stored in UTC and are converted to
                                // portal time, with _TimeZoneInfoDifference, before the template's
                                // date format is applied.
                                StringHelpers.ReplaceTokenWithDateFormat("{{EventStart", "}}", ref temp1, DateTimeHelper.ConvertDateTimeFromUTC(tempEventData.StartDate, CurrentPortalSettings, _TimeZoneInfoDifference));

                                // When the end date is hidden, both the conditional end-date
                                // region and any "{{EventEnd...}}" token go to RemovePartTokens
                                // instead of being filled.
                                if (tempEventData.ShowEndDate)
                                {
                                    StringHelpers.RemoveOnlyTokens("{{StartIf::eventEndDate}}", "{{EndIf::eventEndDate}}", ref temp1);
                                    StringHelpers.ReplaceTokenWithDateFormat("{{EventEnd", "}}", ref temp1, DateTimeHelper.ConvertDateTimeFromUTC(tempEventData.EndDate, CurrentPortalSettings, _TimeZoneInfoDifference));
                                }
                                else
                                {
                                    StringHelpers.RemovePartTokens("{{StartIf::eventEndDate}}", "{{EndIf::eventEndDate}}", ref temp1);
                                    StringHelpers.RemovePartTokens("{{EventEnd", "}}", ref temp1);
                                }
                            }
                            else
                            {
                                StringHelpers.RemovePartTokens("{{StartIf::#showDuration}}", "{{EndIf::showDuration}}", ref temp1);
                                StringHelpers.RemoveOnlyTokens("{{StartIf::showDuration}}", "{{EndIf::showDuration}}", ref temp1);
                            }
                        }
                        else
                        {
                            StringHelpers.RemovePartTokens("{{StartIf::#showDuration}}", "{{EndIf::showDuration}}", ref temp1);
                            StringHelpers.RemoveOnlyTokens("{{StartIf::showDuration}}", "{{EndIf::showDuration}}", ref temp1);
                        }
                    }

                    // Only token names recorded during the scan are handled. A case whose name was
                    // never recorded is skipped even if its placeholder appears in the markup.
                    foreach (string s in _TemplateTokens)
                    {
                        switch (s)
                        {
                            case "[DETAIL_TITLE]":
                                {
                                    // The number after the colon is a length limit. For
                                    // "{{MaxWords::detail_title:50}}" and an 80-character title,
                                    // strLength is "50" and the token becomes StringCut(title,
                                    // 50). A 30-character title, or a limit that does not parse,
                                    // leaves the title whole.
                                    string contentLenToken = "{{MaxWords::detail_title:";
                                    if (temp1.Contains(contentLenToken))
                                    {
                                        // Only the first length-suffixed token is read, but
                                        // Replace then swaps every copy of that exact token. A
                                        // suffix with no closing "}}" gives IndexOf -1, Substring
                                        // throws, and the whole list comes back empty.
                                        string strLength = temp1.Substring(temp1.IndexOf(contentLenToken) + contentLenToken.Length);
                                        strLength = strLength.Substring(0, strLength.IndexOf("}}"));
                                        int valLen = 0;
                                        if (int.TryParse(strLength, out valLen) && relatedArticle.Title.Length > valLen)
                                        {
                                            // Single quotes in the title are written as &#39;, so
                                            // the title can sit inside single-quoted attributes.
                                            // The subtitle, summary and content are not encoded
                                            // this way.
                                            temp1 = temp1.Replace(contentLenToken + strLength + "}}", StringHelpers.StringCut(relatedArticle.Title, valLen).Replace("'", "&#39;"));
                                        }
                                        else
                                        {
                                            temp1 = temp1.Replace(contentLenToken + strLength + "}}", relatedArticle.Title.Replace("'", "&#39;"));
                                        }
                                    }

                                    // The plain form, without a length, always gets the full
                                    // encoded title.
                                    temp1 = temp1.Replace("{{MaxWords::detail_title}}", relatedArticle.Title.Replace("'", "&#39;"));
                                    break;
                                }

                            case "[SUBTITLE]":
                                {
                                    // Same length handling as the title, but the subtitle text is
                                    // inserted without quote encoding.
                                    string contentLenToken = "{{MaxWords::subtitle:";
                                    if (temp1.Contains(contentLenToken))
                                    {
                                        string strLength = temp1.Substring(temp1.IndexOf(contentLenToken) + contentLenToken.Length);
                                        strLength = strLength.Substring(0, strLength.IndexOf("}}"));
                                        int valLen = 0;
                                        if (int.TryParse(strLength, out valLen) && relatedArticle.SubTitle.Length > valLen)
                                        {
                                            temp1 = temp1.Replace(contentLenToken + strLength + "}}", StringHelpers.StringCut(relatedArticle.SubTitle, valLen));
                                        }
                                        else
                                        {
                                            temp1 = temp1.Replace(contentLenToken + strLength + "}}", relatedArticle.SubTitle);
                                        }
                                    }

                                    temp1 = temp1.Replace("{{MaxWords::subtitle}}", relatedArticle.SubTitle);
                                    break;
                                }

                            case "[SUMMARY]":
                                {
                                    string contentTemp;

                                    // A recurring event instance that has its own content uses the
                                    // event's summary in place of the article summary.
                                    if (relatedArticle.RecurringID != null && tempEventData != null && tempEventData.HasContent)
                                    {
                                        contentTemp = HttpUtility.HtmlDecode(tempEventData.Summary);
                                    }
                                    else
                                    {
                                        contentTemp = HttpUtility.HtmlDecode(relatedArticle.Summary);
                                    }

                                    // Document and link tokens are resolved before the length cut,
                                    // so the limit counts characters of the resolved text. The
                                    // link token is built with the page article's ID, not the
                                    // related article's.
                                    TokenReplace.ReplaceDocumentToken(ref contentTemp, CurrentPortalId, CurrentUrlMeta.NewsModuleId, relatedArticle.ArticleID, NewsModuleRootPath, CurrentUserId);
                                    TokenReplace.ReplaceLinkToken(ref contentTemp, CurrentPortalId, CurrentUrlMeta.NewsModuleId, CurrentUrlMeta.NewsModuleTabId, article.ArticleID, NewsModuleRootPath, SelectedLanguage, UseFriendlyUrls);

                                    string contentLenToken = "{{MaxWords::summary:";
                                    if (temp1.Contains(contentLenToken))
                                    {
                                        string strLength = temp1.Substring(temp1.IndexOf(contentLenToken) + contentLenToken.Length);
                                        strLength = strLength.Substring(0, strLength.IndexOf("}}"));
                                        int valLen = 0;
                                        // The limit is checked against the decoded, token-resolved
                                        // summary. For example, 300 characters with a limit of 120
                                        // become StringCut(contentTemp, 120).
                                        if (int.TryParse(strLength, out valLen) && contentTemp.Length > valLen)
                                        {
                                            temp1 = temp1.Replace(contentLenToken + strLength + "}}", StringHelpers.StringCut(contentTemp, valLen));
                                        }
                                        else
                                        {
                                            temp1 = temp1.Replace(contentLenToken + strLength + "}}", contentTemp);
                                        }
                                    }

                                    temp1 = temp1.Replace("{{MaxWords::summary}}", contentTemp);
                                    break;
                                }

                            case "[DETAIL_CONTENT]":
                                {
                                    string contentTemp;

                                    if (relatedArticle.RecurringID != null && tempEventData != null && tempEventData.HasContent)
                                    {
                                        contentTemp = HttpUtility.HtmlDecode(tempEventData.Article);
                                    }
                                    else
                                    {
                                        contentTemp = HttpUtility.HtmlDecode(relatedArticle.Article);
                                    }

                                    // Only the text before the first [PAGEBREAK] is used, so
                                    // "Intro[PAGEBREAK]Rest" becomes "Intro".
                                    if (contentTemp.Contains("[PAGEBREAK]"))
                                    {
                                        contentTemp = contentTemp.Substring(0, contentTemp.IndexOf("[PAGEBREAK]"));
                                    }

                                    // The first-page marker is stripped from the content so it
                                    // does not reach the output.
                                    StringHelpers.RemoveSingleToken("{{StartIf::IS_FIRST_PAGE}}", "}}", ref contentTemp);
                                    
                                    TokenReplace.ReplaceDocumentToken(ref contentTemp, CurrentPortalId, CurrentUrlMeta.NewsModuleId, relatedArticle.ArticleID, NewsModuleRootPath, CurrentUserId);
                                    TokenReplace.ReplaceLinkToken(ref contentTemp, CurrentPortalId, CurrentUrlMeta.NewsModuleId, CurrentUrlMeta.NewsModuleTabId, article.ArticleID, NewsModuleRootPath, SelectedLanguage, UseFriendlyUrls);

                                    string contentLenToken = "{{MaxWords::content:";
                                    if (temp1.Contains(contentLenToken))
                                    {
                                        string strLength = temp1.Substring(temp1.IndexOf(contentLenToken) + contentLenToken.Length);
                                        strLength = strLength.Substring(0, strLength.IndexOf("}}"));
                                        int valLen = 0;
                                        if (int.TryParse(strLength, out valLen) && contentTemp.Length > valLen)
                                        {
                                            temp1 = temp1.Replace(contentLenToken + strLength + "}}", StringHelpers.StringCut(contentTemp, valLen));
                                        }
                                        else
                                        {
                                            temp1 = temp1.Replace(contentLenToken + strLength + "}}", contentTemp);
                                        }
                                    }

                                    temp1 = temp1.Replace("{{MaxWords::content}}", contentTemp);
                                    break;
                                }

                            case "[CATEGORIES]":
                                {
                                    // This changes the related article's own Categories list. An
                                    // empty permission list leaves the categories unchanged, just
                                    // as a null one does.
                                    if (tempCategoryList != null && tempCategoryList.Count > 0)
                                    {
                                        relatedArticle.Categories = relatedArticle.Categories.Where(x => tempCategoryList.Contains(x.Id)).ToList();
                                    }

                                    // The empty-categories start marker is dropped before
                                    // TokenReplace.Categories renders the category tokens into the
                                    // markup.
                                    temp1 = temp1.Replace("{{StartIf::empty:categories}}", "");
                                    TokenReplace.Categories(ref temp1, CurrentUrlMeta.NewsModuleId, CategoryLinkBuilder, relatedArticle.Categories, SharingInfoDictionary, Request.ApplicationPath);
                                    break;
                                }

                            case "[THUMBNAIL]":
                                {
                                    temp1 = temp1.Replace("[THUMBNAIL]", thumbnailURL);
                                    break;
                                }

                            case "[TIMEZONE]":
                                {
                                    temp1 = temp1.Replace("{{timezone}}", CurrentPortalSettings.TimeZone.StandardName);
                                    break;
                                }

                            case "[AUTHORNAME]":
                                {
                                    string temp2 = string.Empty;
                                    DataSet tempDS = new DataSet();

                                    // The user is looked up twice, once for this check and once
                                    // below. A null UserID, or no user found for it, gives the
                                    // localized deleted-user text and leaves tempDS with no
                                    // tables.
                                    if (relatedArticle.UserID != null && GetUserInfo(relatedArticle.PortalID, Convert.ToInt32(relatedArticle.UserID)) != null)
                                    {
                                        UserInfo tempUser = GetUserInfo(relatedArticle.PortalID, Convert.ToInt32(relatedArticle.UserID));


                                        tempDS = edsCacheManager.GetAuthorProfileAndUserInfoFromCache(tempUser.UserID, relatedArticle.PortalID);


                                        // A non-empty alias on the article takes precedence over
                                        // the user's display name.
                                        if (string.IsNullOrEmpty(relatedArticle.AuthorAliasName))
                                        {
                                            temp2 = tempUser.DisplayName;
                                        }
                                        else
                                        {
                                            temp2 = relatedArticle.AuthorAliasName;
                                        }
                                    }
                                    else
                                    {
                                        temp2 = Localization.GetString("ArticleCreatedByDeletedUser.Text", ControlResxFile);
                                    }




                                    temp1 = temp1.Replace("[AUTHORNAME]", temp2);

                                    // Without an [AUTHORLINK] placeholder, the profile data is
                                    // never read.
                                    if (!temp1.Contains("[AUTHORLINK]"))
                                    {
                                        break;
                                    }

                                    // When no profile row exists, the link becomes "#".
                                    if (tempDS.Tables.Count > 0 && tempDS.Tables[0].Rows.Count > 0)
                                    {
                                        string authorLinkTemp = string.Empty;

                                        // The column value is compared as text, so only a value
                                        // whose string form is exactly "True" selects the stored
                                        // external link.
                                        if (tempDS.Tables[0].Rows[0]["OtherLink"].ToString() == "True")
                                        {
                                            authorLinkTemp = tempDS.Tables[0].Rows[0]["FinalOtherLink"].ToString();
                                        }
                                        else
                                        {
                                            // When OpenLinksInPage is "0", the link targets the
                                            // news module; any other value, including empty, uses
                                            // moduleConfiguration's module ID.
                                            string authorLinkTypeString = NewsModuleSettings.OpenLinksInPage == "0" ? CurrentUrlMeta.NewsModuleId.ToString() : moduleConfiguration.ModuleId.ToString();
                                            // A setting other than "0" or empty is read as
                                            // "tabId:..." and the number before the first colon
                                            // becomes the tab. A value with no colon makes
                                            // Substring throw, which empties the whole list.
                                            int authorLinkTabID = (NewsModuleSettings.OpenLinksInPage == "0" || string.IsNullOrEmpty(NewsModuleSettings.OpenLinksInPage)) ? CurrentUrlMeta.NewsModuleTabId : Convert.ToInt32(NewsModuleSettings.OpenLinksInPage.Substring(0, NewsModuleSettings.OpenLinksInPage.IndexOf(":")));

                                            if (UseFriendlyUrls)
                                            {
                                                // The friendly URL path has the tab, mid, an
                                                // optional Section segment, the profile user ID and
                                                // the cleaned author name. Globals.NavigateURL below
                                                // builds the same parameters as a query string.
                                                authorLinkTemp = FriendlyUrlProvider.Instance().FriendlyUrl(new TabController().GetTab(authorLinkTabID, CurrentPortalId, false), "~/" + MainItems.TabID + "/" + authorLinkTabID + "/mid/" + authorLinkTypeString + (string.IsNullOrEmpty(SocialParameters) ? "" : ("/Section/" + SocialParameters)) + "/Author/" + tempDS.Tables[0].Rows[0]["ProfileUserID"].ToString() + "/Name/" + StringHelpers.CleanNameForURLQuery(temp2));
                                            }
                                            else
                                            {
                                                authorLinkTemp = Globals.NavigateURL(authorLinkTabID, "", "mid=" + authorLinkTypeString, SocialParameters, "Author=" + tempDS.Tables[0].Rows[0]["ProfileUserID"].ToString(), "Name=" + StringHelpers.CleanNameForURLQuery(temp2));
                                            }
                                        }

                                        temp1 = temp1.Replace("[AUTHORLINK]", authorLinkTemp);
                                    }
                                    else
                                    {
                                        temp1 = temp1.Replace("[AUTHORLINK]", "#");
                                    }

                                    break;
                                }

                            case "[TITLELINK]":
                                {
                                    // Links open in the news module's own tab unless the article
                                    // names a target.
                                    int LTTabId = CurrentUrlMeta.NewsModuleTabId;
                                    int LTControlId = CurrentUrlMeta.NewsModuleId;
                                    if (!string.IsNullOrEmpty(relatedArticle.WhereToOpenLink))
                                    {
                                        // WhereToOpenLink is read as "moduleId:tabId". For
                                        // example, "412:57" gives LTControlId 412 and LTTabId 57.
                                        // With fewer than two parts, indexing throws and the list
                                        // comes back empty.
                                        string[] tempStr = relatedArticle.WhereToOpenLink.Split(":".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                                        LTTabId = Convert.ToInt32(tempStr[1]);
                                        LTControlId = Convert.ToInt32(tempStr[0]);
                                    }
                                    // The related article's own portal ID is passed, so links to
                                    // articles shared from another portal are built for that
                                    // portal.
                                    temp1 = temp1.Replace("[TITLELINK]", GarleRioLinkManager.CreateArticleLink(UseFriendlyUrls, CurrentPortalId, relatedArticle.ArticleID.ToString(), relatedArticle.RecurringID, relatedArticle.Title, relatedArticle.TitleLink, relatedArticle.DetailType, relatedArticle.DetailTypeData, LTControlId, LTTabId, SocialParameters, "", null, relatedArticle.PortalID));
                                    break;
                                }

                            case "[PUBLISHTIME]":
                                {
                                    // The publish date is stored in UTC and is shown in portal
                                    // time.
                                    DateTime temp2 = DateTimeHelper.ConvertDateTimeFromUTC(relatedArticle.PublishDate, CurrentPortalSettings, _TimeZoneInfoDifference);

                                    if (temp1.Contains("{{publishtime}}"))
                                    {
                                        temp1 = temp1.Replace("{{publishtime}}", temp2.ToLongDateString());
                                    }


                                    // The text after "{{FormatDate:ps:", which is 16 characters
                                    // long, up to the next "}}" is a .NET date format.
                                    // "{{FormatDate:ps:dd.MM.yyyy}}" becomes, for example,
                                    // "05.03.2021". Only the first such token is read; an invalid
                                    // format throws and empties the list.
                                    if (temp1.Contains("{{FormatDate:ps:"))
                                    {
                                        string temp3 = temp1.Substring(temp1.IndexOf("{{FormatDate:ps:") + 16);
                                        temp3 = temp3.Substring(0, temp3.IndexOf("}}"));
                                        temp1 = temp1.Replace("{{FormatDate:ps:" + temp3 + "}}", temp2.ToString(temp3));
                                    }

                                    break;
                                }
                        }
                    }

                    // Each filled item is written on its own line, after the header and before the
                    // footer.
                    SB.AppendLine(temp1);
                }

                SB.AppendLine(listFooterHTML);
                return SB.ToString();
            }
            catch
            {
                // Any exception in template reading, parsing or replacement gives an empty string
                // here rather than an error on the page.
                return string.Empty;
            }
        }

        /// <summary>
        /// A new UserController is made on each call, and the user is looked up by portal and ID.
        /// The caller checks the result for null before using it.
        /// </summary>
        private UserInfo GetUserInfo(int PortalId, int userId)
        {
            UserController uw = new UserController();
            return uw.GetUser(PortalId, userId);
        }
    }
}
