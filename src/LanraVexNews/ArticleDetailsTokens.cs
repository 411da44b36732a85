/*
 * Renders an article detail template into HTML by replacing bracketed tokens in one long, ordered
 * pass inside GenerateArticleHtml, while two private helpers build opening anchor tags for author
 * and group listings and CombineUrls joins a base address with a link. The unchanged Template
 * string decides many of the steps, and the working html string receives every replacement. Custom
 * fields, the body, author, title, summary, dates and images come first. Event, author profile,
 * author group, maps, system tokens and the detail-image link follow. Along the way the method may
 * resize image files and store their size records, delete older image files, and change UserID or
 * EventArticle on the passed article. Any exception stops the pass and is logged, and the partly
 * replaced html is still returned.
 */
namespace EvriRen.Modules.LanraVexNews
{
    using DotNetNuke.Common;
    using DotNetNuke.Entities.Host;
    using DotNetNuke.Entities.Portals;
    using DotNetNuke.Entities.Tabs;
    using DotNetNuke.Entities.Users;
    using DotNetNuke.Services.Url.FriendlyUrl;
    using EvriRen.Modules.LanraVexNews.Authors;
    using EvriRen.Modules.LanraVexNews.Common.View;
    using EvriRen.Modules.LanraVexNews.CustomFields;
    using EvriRen.Modules.LanraVexNews.Events;
    using EvriRen.Modules.LanraVexNews.FrameworkHelpers;
    using EvriRen.Modules.LanraVexNews.Tokens;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.IO;
    using System.Linq;
    using System.Web;
    using System.Web.Hosting;

    /// <summary>
    /// Has no fields, so each call relies only on its arguments and on the cache, data access and
    /// platform calls it makes.
    /// </summary>
    public static class ArticleDetailsTokens
    {
        /// <summary>
        /// Builds a new UserController on every call and returns the portal user for the given id.
        /// The result can be null when no such user exists, and the callers check for that.
        /// </summary>
        private static UserInfo GetUserInfo(int portalId, int userId)
        {
            UserController objUserController = new UserController();
            return objUserController.GetUser(portalId, userId);
        }

        /// <summary>
        /// Returns only the opening anchor tag, so the template has to supply the link text and the
        /// closing tag itself. With friendly URLs the tab id is written into the "/authorid/" path
        /// segment. Without them, ModuleID, UserId and a URL-cleaned author name are passed to
        /// NavigateURL as query parameters. The title attribute carries the HTML-encoded name.
        /// </summary>
        private static string GetAuthorLinkStart(int userid, string authorName, bool seoActive, int portalId, int tabId, int moduleId)
        {
            string authorurl = string.Empty;
            if (seoActive)
            {
                authorurl = FriendlyUrlProvider.Instance().FriendlyUrl(new TabController().GetTab(tabId, portalId, false), "/authorid/" + tabId.ToString() + "/ModuleID/" + moduleId.ToString() + "/UserId/" + userid.ToString() + "/authorname/" + StringHelpers.CleanNameForURLQuery(authorName.ToString()));
            }
            else
            {
                authorurl = Globals.NavigateURL(tabId, "", new string[] { "ModuleID=" + moduleId.ToString(), "UserId=" + userid.ToString(), "authorname=" + StringHelpers.CleanNameForURLQuery(authorName.ToString()) });
            }
            return "<a href=\"" + authorurl + "\" title=\"" + HttpUtility.HtmlEncode(authorName) + "\">";
        }

        /// <summary>
        /// Follows the same pattern as the author link, with GroupId and groupname in place of
        /// UserId and authorname. The friendly path still uses the "/authorid/" segment holding the
        /// tab id. Both id and name arrive as objects and are turned into text with ToString, so a
        /// null argument throws.
        /// </summary>
        private static string GetGroupLinkStart(object groupId, object groupName, bool seoActive, int portalId, int tabId, int moduleId)
        {
            string groupUrl = string.Empty;
            if (seoActive)
            {
                groupUrl = FriendlyUrlProvider.Instance().FriendlyUrl(new TabController().GetTab(tabId, portalId, false), "/authorid/" + tabId.ToString() + "/ModuleID/" + moduleId.ToString() + "/GroupId/" + groupId.ToString() + "/groupname/" + StringHelpers.CleanNameForURLQuery(groupName.ToString()));
            }
            else
            {
                groupUrl = Globals.NavigateURL(tabId, "", new string[] { "ModuleID=" + moduleId.ToString(), "GroupId=" + groupId.ToString(), "groupname=" + StringHelpers.CleanNameForURLQuery(groupName.ToString()) });
            }
            return "<a href=\"" + groupUrl + "\" title=\"" + HttpUtility.HtmlEncode(groupName.ToString()) + "\">";
        }

        /// <summary>
        /// Returns the finished HTML for one article. The article's own fields come from
        /// openedArticle, and RecurringID picks a recurring event occurrence. EventUserItemID turns
        /// on the registration tokens. Most options come from CombinedNewsSettings, while
        /// NewsPortalSettings is read only for the map API key. Each token group is handled in a
        /// fixed order, and later steps rely on what earlier steps left in html.
        /// </summary>
        public static string GenerateArticleHtml(PortalSettings portalSettings, SettingsController.NewsPortalSettings CombinedNewsSettings, SettingsController.NewsPortalSettings NewsPortalSettings, string Template, Article openedArticle, int? RecurringID, int ModuleId, int TabId, int? EventUserItemID, int userId)
        {
            int portalId = portalSettings.PortalId;
            bool displayMap = false;
            // Read from the cache per portal and used only when category parameters are built for
            // the detail-image link near the end.
            Dictionary<string, string> seoReplaceCharacters = edsCacheManager.GetSEOReplaceCharacters(portalId);
            // This host-wide flag chooses between FriendlyUrlProvider paths and NavigateURL query
            // strings for every link built here.
            bool useFriendlyLinks = Host.UseFriendlyUrls;
            string EventArticleID = string.Empty;
            string EventArticleHideArticle = string.Empty;
            int PortalId = portalId;
            // Built from the article's own portal id, not from portalSettings. It supplies
            // HomeDirectory for image URLs and the portal's map path for resized image files.
            SharingInfo SharingInfo = new SharingInfo(openedArticle.PortalID);
            // Holds the application root as a virtual path. It is handed to the custom field,
            // gallery, document, link and summary replacers and is used to locate the token
            // localization resource file.
            string s = VirtualPathUtility.ToAbsolute("~");
            string assetsPath = s + "/DesktopModules/LanraVexNews/assets";
            // The OpenLinksInPage setting is either "-1" or a "tab;module" pair. For "57;412" this
            // gives "412", and for "-1" it falls back to the current ModuleId. The tab part of the
            // same pair is read further down when author links are built.
            string openLinksInPage = CombinedNewsSettings.OpenLinksInPage == "-1" ? ModuleId.ToString() : CombinedNewsSettings.OpenLinksInPage.Substring(CombinedNewsSettings.OpenLinksInPage.IndexOf(";") + 1);
            // From here on html collects every replacement. Template keeps the raw text, and many
            // of the token checks below test Template rather than html.
            string html = Template;
            // Fetched before the try block, so a failure here is not caught by the logging handler
            // below. The result may be null, and every later use checks for that.
            var eventDataForView = EventsDataDB.GetArticleEventViewData(openedArticle.ArticleID, RecurringID, EventArticleID);
            try
            {
                // Custom field tokens are replaced first, so any field values inserted here are
                // already in html when the later html.Contains checks run.
                CFTokenReplacer cfTokenReplacer = new CFTokenReplacer(NewsViewMode.List, portalSettings, EventArticleID, CombinedNewsSettings.CFShowOnlyFilledItems, s);
                html = cfTokenReplacer.ArticleTokenReplace(html, openedArticle.ArticleID, openedArticle.CFGroupeID, SharingInfo, "");
                // Registration tokens are filled only when a registration item id is given, the
                // event data exists, a registration custom field template is set and EventType is
                // exactly 0. In every other case the cleanup call strips those tokens so that none
                // reach the page.
                if (EventUserItemID.HasValue && eventDataForView != null && eventDataForView.RegistrationCFtemplateID.HasValue && eventDataForView.EventType.HasValue && eventDataForView.EventType.GetValueOrDefault() == 0)
                {
                    html = cfTokenReplacer.EventUserTokenReplace(html, openedArticle.ArticleID, EventUserItemID.Value, eventDataForView.RegistrationCFtemplateID, SharingInfo);
                }
                else
                {
                    html = cfTokenReplacer.EventUserTokenCleanUp(html);
                }
                // When a RecurringID is given and that occurrence has its own content, the
                // occurrence text replaces the article text. The stored text is HTML-decoded
                // before it is inserted.
                if (Template.Contains("[AdvArticleBody]"))
                {
                    string ArticleContent = string.Empty;
                    if (RecurringID.HasValue && eventDataForView != null && eventDataForView.HasContent)
                    {
                        ArticleContent = HttpUtility.HtmlDecode(eventDataForView.Article);
                    }
                    else
                    {
                        ArticleContent = HttpUtility.HtmlDecode(openedArticle.ArticleText);
                    }
                    // The substring starts at the marker and ends at the first "]" after it, which
                    // is the marker's own closing bracket. The cut text is therefore exactly
                    // "[/AdvArticleBody]", and Replace removes every copy of it from the content.
                    if (ArticleContent.Contains("[/AdvArticleBody]"))
                    {
                        string rpme = ArticleContent.Substring(ArticleContent.IndexOf("[/AdvArticleBody]"));
                        rpme = rpme.Substring(0, rpme.IndexOf("]") + 1);
                        ArticleContent = ArticleContent.Replace(rpme, "");
                    }
                    html = html.Replace("[AdvArticleBody]", ArticleContent);
                    // Runs after the body has been inserted, so gallery, document and link tokens
                    // written inside the article text are expanded as well.
                    TokenReplace.ReplaceGalleryToken(ref html, portalSettings, openedArticle.ArticleID, EventArticleID, s, SharingInfo.HomeDirectory, "", false, 95);
                    TokenReplace.ReplaceDocumentToken(ref html, portalId, ModuleId, openedArticle.ArticleID, s, userId);
                    TokenReplace.ReplaceLinkToken(ref html, portalId, ModuleId, TabId, openedArticle.ArticleID, s, EventArticleID, useFriendlyLinks);
                }
                if (Template.Contains("[ArticleID]"))
                {
                    html = html.Replace("[ArticleID]", openedArticle.ArticleID.ToString());
                }
                // The first six tests read Template and the last two read html. Inside, the
                // display text is resolved in this order: the author alias if set, otherwise the
                // user's display name, otherwise "Anonymous". autorName keeps the username
                // whenever a user was found.
                if (Template.Contains("[AuthorLink]") || Template.Contains("[AuthorUserName]") || Template.Contains("[AuthorToLanraVexNewsAuthorLink]") || Template.Contains("[AuthorToAuthorProfileLink]") || Template.Contains("[AuthorFirstName]") || Template.Contains("[AuthorLastName]") || html.Contains("[AuthorToUserProfileLink]") || html.Contains("[AuthorLinkURL]"))
                {
                    string LinkTxt = string.Empty;
                    string AuthorFirstName = string.Empty;
                    string AuthorLastName = string.Empty;
                    string autorName = string.Empty;
                    if (openedArticle.UserID.HasValue)
                    {
                        // The user lookup uses PortalId, a copy of portalSettings.PortalId, and
                        // not the article's own portal id.
                        UserInfo objUserInfo = GetUserInfo(PortalId, openedArticle.UserID.Value);
                        if (objUserInfo != null)
                        {
                            autorName = objUserInfo.Username;
                        }
                        if (string.IsNullOrEmpty(openedArticle.AuthorAliasName))
                        {
                            if (objUserInfo != null)
                            {
                                LinkTxt = objUserInfo.DisplayName;
                                AuthorFirstName = objUserInfo.FirstName;
                                AuthorLastName = objUserInfo.LastName;
                            }
                            else
                            {
                                // When the article names a user id that no longer resolves, UserID
                                // is set to -1. All later steps in this method then take their
                                // "has user" branches with -1, for example the profile URL and the
                                // author profile lookup.
                                openedArticle.UserID = -1;
                                LinkTxt = "Anonymous";
                                AuthorLastName = "Anonymous";
                            }
                        }
                        else
                        {
                            // An alias fills the link text and the last name, but the first name
                            // stays empty and the username still comes from the user record.
                            LinkTxt = openedArticle.AuthorAliasName;
                            AuthorLastName = openedArticle.AuthorAliasName;
                        }
                    }
                    else
                    {
                        // An article with no user id gets "Anonymous" for link text, last name and
                        // username, while the first name stays empty.
                        LinkTxt = "Anonymous";
                        AuthorLastName = "Anonymous";
                        autorName = "Anonymous";
                    }
                    // The encoded name serves as the [AuthorLink] value, as the title attribute of
                    // every author anchor built below, and as the fallback value of the two
                    // profile-link tokens.
                    string encodedLinkTxt = HttpUtility.HtmlEncode(LinkTxt);
                    if (html.Contains("[AuthorLink]"))
                    {
                        html = html.Replace("[AuthorLink]", encodedLinkTxt);
                    }
                    if (html.Contains("[AuthorUserName]"))
                    {
                        html = html.Replace("[AuthorUserName]", HttpUtility.HtmlEncode(autorName));
                    }
                    if (html.Contains("[AuthorFirstName]"))
                    {
                        html = html.Replace("[AuthorFirstName]", HttpUtility.HtmlEncode(AuthorFirstName));
                    }
                    if (html.Contains("[AuthorLastName]"))
                    {
                        html = html.Replace("[AuthorLastName]", HttpUtility.HtmlEncode(AuthorLastName));
                    }
                    // Both values start as the encoded name, so without a user id or without a
                    // cached profile row each token becomes plain text. An approved profile links
                    // to the stored AuthorProfileName. Otherwise the link points to the author
                    // listing on the tab chosen by OpenLinksInPage.
                    if (Template.Contains("[AuthorToLanraVexNewsAuthorLink]") || Template.Contains("[AuthorToAuthorProfileLink]"))
                    {
                        string LinkUrl = encodedLinkTxt;
                        string authorDNNNewsUrl = encodedLinkTxt;
                        if (openedArticle.UserID.HasValue)
                        {
                            var authorInfo = edsCacheManager.GetAuthorProfileAndUserInfoFromCache(openedArticle.UserID.Value, PortalId);
                            // The cached DataSet may hold no tables or no rows. In that case the
                            // plain-text defaults are kept.
                            if (authorInfo.Tables.Count > 0 && authorInfo.Tables[0].Rows.Count > 0)
                            {
                                // A boolean column converted with ToString reads "True", so only
                                // an approved profile takes this branch.
                                if (authorInfo.Tables[0].Rows[0]["AuthorProfileApproved"].ToString() == "True")
                                {
                                    authorDNNNewsUrl = HttpUtility.HtmlAttributeEncode(authorInfo.Tables[0].Rows[0]["AuthorProfileName"].ToString());
                                    LinkUrl = "<a href=\"" + authorDNNNewsUrl + "\" target=\"_self\" title=\"" + encodedLinkTxt + "\">";
                                }
                                else
                                {
                                    // Takes the tab part of the "tab;module" setting. For "57;412"
                                    // the tab is 57, and for "-1" it is the current TabId.
                                    int CurrentTabIdForProfile = CombinedNewsSettings.OpenLinksInPage == "-1" ? TabId : Convert.ToInt32(CombinedNewsSettings.OpenLinksInPage.Substring(0, CombinedNewsSettings.OpenLinksInPage.IndexOf(";")));
                                    if (useFriendlyLinks)
                                    {
                                        FriendlyUrlProvider fp = FriendlyUrlProvider.Instance();
                                        TabInfo OpenTab = new TabController().GetTab(CurrentTabIdForProfile, portalId, false);
                                        // The EventArticleHideArticle segment is inserted only
                                        // when it is non-empty. The author id comes from the
                                        // profile row's AuthorUserId and not from openedArticle.
                                        authorDNNNewsUrl = fp.FriendlyUrl(OpenTab, "/authorid/" + CurrentTabIdForProfile.ToString() + "/ModuleID/" + openLinksInPage + (string.IsNullOrEmpty(EventArticleHideArticle) ? "" : "/" + EventArticleHideArticle) + "/UserId/" + authorInfo.Tables[0].Rows[0]["AuthorUserId"].ToString() + "/authorname/" + StringHelpers.CleanNameForURLQuery(LinkTxt));
                                        LinkUrl = "<a href=\"" + authorDNNNewsUrl + "\" target=\"_self\" title=\"" + encodedLinkTxt + "\">";
                                    }
                                    else
                                    {
                                        int tabId = CurrentTabIdForProfile;
                                        string controlKey = "";
                                        // Passes EventArticleHideArticle as one array element
                                        // whether or not it is empty. The remaining parameters
                                        // match the friendly-URL path.
                                        var fList = new string[]{"ModuleID=" + openLinksInPage,
                                                                EventArticleHideArticle,
                                                                "UserId=" + authorInfo.Tables[0].Rows[0]["AuthorUserId"].ToString(),
                                                                "authorname=" + StringHelpers.CleanNameForURLQuery(LinkTxt)};
                                        authorDNNNewsUrl = Globals.NavigateURL(tabId, controlKey, fList);
                                        LinkUrl = "<a href=\"" + authorDNNNewsUrl + "\" target=\"_self\" title=\"" + encodedLinkTxt + "\">";
                                    }
                                }
                            }
                        }
                        // [AuthorToLanraVexNewsAuthorLink] receives the opening anchor and
                        // [AuthorToAuthorProfileLink] receives the bare URL, or the encoded name
                        // in both cases when no profile row was found.
                        html = html.Replace("[AuthorToLanraVexNewsAuthorLink]", LinkUrl);
                        html = html.Replace("[AuthorToAuthorProfileLink]", authorDNNNewsUrl);
                    }
                    // With a user id, including the -1 set above for a missing user, this becomes
                    // an opening anchor to the platform's user profile page. Without one it falls
                    // back to the unencoded LinkTxt, which is "Anonymous" on that path.
                    if (html.Contains("[AuthorToUserProfileLink]"))
                    {
                        if (openedArticle.UserID.HasValue)
                        {
                            LinkTxt = "<a href=\"" + Globals.UserProfileURL(openedArticle.UserID.Value) + "\" target=\"_self\" title=\"" + encodedLinkTxt + "\">";
                        }
                        html = html.Replace("[AuthorToUserProfileLink]", LinkTxt);
                    }
                    // Gives the bare profile URL when a user id exists, otherwise the author text.
                    if (html.Contains("[AuthorLinkURL]"))
                    {
                        string LinkTxtUrl = "";
                        if (openedArticle.UserID.HasValue)
                        {
                            LinkTxtUrl = Globals.UserProfileURL(openedArticle.UserID.Value);
                        }
                        else
                        {
                            LinkTxtUrl = LinkTxt;
                        }
                        html = html.Replace("[AuthorLinkURL]", LinkTxtUrl);
                    }
                }
                // Only angle brackets are escaped here, so ampersands and quotes in the title pass
                // through unchanged, unlike the HtmlEncode used for the subtitle.
                if (Template.Contains("[Title]"))
                {
                    html = html.Replace("[Title]", openedArticle.Title.Replace("<", "&lt;").Replace(">", "&gt;"));
                }
                // Handles the "[GetSubTitle ... MaxSubTitleSize=..." wrapper. When the subtitle is
                // empty, the slice from the wrapper start to a fixed offset past
                // "MaxSubTitleSize=" is removed. When it is set, only the two marker strings are
                // stripped, and the text between them stays around the encoded subtitle.
                if (Template.Contains("[SubTitle]") || (Template.Contains("[GetSubTitle ") && html.Contains("MaxSubTitleSize=")))
                {
                    if (html.Contains("[GetSubTitle ") && html.Contains("MaxSubTitleSize="))
                    {
                        string tkschar = html.Substring(html.IndexOf("[GetSubTitle "));
                        tkschar = tkschar.Substring(0, tkschar.IndexOf("MaxSubTitleSize=") + 28);
                        if (string.IsNullOrEmpty(openedArticle.SubTitle))
                        {
                            html = html.Replace(tkschar, "");
                        }
                        else
                        {
                            html = html.Replace("[GetSubTitle ", "").Replace("MaxSubTitleSize=", "").Replace("[SubTitle]", HttpUtility.HtmlEncode(openedArticle.SubTitle));
                        }
                    }
                    else
                    {
                        html = html.Replace("[SubTitle]", HttpUtility.HtmlEncode(openedArticle.SubTitle));
                    }
                }
                // Covers plain [ArticleText] and the GetSummary and TruncateHTML forms that carry
                // MaxCharSize=. The summary comes from the recurring occurrence when it has
                // content and from the article otherwise, decoded before ReplaceSummaryToken
                // formats it.
                if (Template.Contains("[ArticleText]") || ((Template.Contains("[GetSummary ") || Template.Contains("[TruncateHTML ")) && html.Contains("MaxCharSize=")))
                {
                    string articleText = string.Empty;
                    if (RecurringID.HasValue && eventDataForView != null && eventDataForView.HasContent)
                    {
                        articleText = HttpUtility.HtmlDecode(eventDataForView.Summary);
                    }
                    else
                    {
                        articleText = HttpUtility.HtmlDecode(openedArticle.Summary);
                    }
                    TokenReplace.ReplaceSummaryToken(portalSettings, openedArticle.ArticleID, ModuleId, TabId, userId, useFriendlyLinks, EventArticleID, s, SharingInfo.HomeDirectory, ref html, articleText, 0, "");
                }
                // PublishDate is used as stored, with no time zone conversion, and the current
                // thread culture shapes each format. For example, "d" and ToShortDateString give
                // the same short pattern.
                if (Template.Contains("[PublishDate]"))
                {
                    html = html.Replace("[PublishDate]", openedArticle.PublishDate.ToShortDateString());
                }
                if (Template.Contains("[PublishDateLong]"))
                {
                    html = html.Replace("[PublishDateLong]", openedArticle.PublishDate.ToString());
                }
                if (Template.Contains("[PublishShortDateLong]"))
                {
                    html = html.Replace("[PublishShortDateLong]", openedArticle.PublishDate.ToString("d"));
                }
                if (Template.Contains("[PublishDateToLongString]"))
                {
                    html = html.Replace("[PublishDateToLongString]", openedArticle.PublishDate.ToLongDateString());
                }
                if (Template.Contains("[PublishDateYear]"))
                {
                    html = html.Replace("[PublishDateYear]", openedArticle.PublishDate.Year.ToString());
                }
                if (Template.Contains("[PublishDateMonth]"))
                {
                    html = html.Replace("[PublishDateMonth]", openedArticle.PublishDate.Month.ToString());
                }
                if (Template.Contains("[PublishDateDay]"))
                {
                    html = html.Replace("[PublishDateDay]", openedArticle.PublishDate.Day.ToString());
                }
                // These formatted date tokens run without any Template check. The helper takes the
                // text between the prefix and "]" as the format for the given date.
                StringHelpers.ReplaceTokenWithDateFormat("[PublishDateFormat:", "]", ref html, openedArticle.PublishDate);
                StringHelpers.ReplaceTokenWithDateFormat("[LastModifiedDateFormat:", "]", ref html, openedArticle.LastModified);
                StringHelpers.ReplaceTokenWithDateFormat("[ExpireDateDateFormat:", "]", ref html, openedArticle.ExpireDate);
                // Replaced on every call with the portal time zone's display name, whether or not
                // the template uses it.
                html = html.Replace("[PortalTimeZone]", portalSettings.TimeZone.DisplayName);
                // Without an article image, the whole "[AdvancedURLImageRules-S" block up to a
                // fixed offset past "MaxSizeRule]" is removed and the URL token is emptied. With
                // an image, the Small variant block is removed instead, and the plain variant
                // keeps its inner content once its markers are stripped.
                if (string.IsNullOrEmpty(openedArticle.ArticleImage))
                {
                    if (html.Contains("[AdvancedURLImageRules-S"))
                    {
                        string AdvancedURLImage = html.Substring(html.IndexOf("[AdvancedURLImageRules-S"));
                        AdvancedURLImage = AdvancedURLImage.Substring(0, AdvancedURLImage.IndexOf("MaxSizeRule]") + 25);
                        html = html.Replace(AdvancedURLImage, string.Empty);
                    }
                    html = html.Replace("[ArticleImageURL]", string.Empty);
                }
                else
                {
                    if (html.Contains("[AdvancedURLImageRulesSmall-S"))
                    {
                        string AdvancedURLImageSmall = html.Substring(html.IndexOf("[AdvancedURLImageRulesSmall-S"));
                        AdvancedURLImageSmall = AdvancedURLImageSmall.Substring(0, AdvancedURLImageSmall.IndexOf("MaxSizeRule]") + 25);
                        html = html.Replace(AdvancedURLImageSmall, string.Empty);
                    }
                    if (html.Contains("[AdvancedURLImageRules-S"))
                    {
                        html = html.Replace("[AdvancedURLImageRules-S", string.Empty);
                    }
                    if (html.Contains("MaxSizeRule]"))
                    {
                        html = html.Replace("MaxSizeRule]", string.Empty);
                    }
                    if (HttpContext.Current == null)
                    {
                        try
                        {
                            string newsPortalAlias;
                            if (portalSettings.DefaultPortalAlias.Contains("/"))
                            {
                                newsPortalAlias = portalSettings.DefaultPortalAlias.Substring(0, portalSettings.DefaultPortalAlias.IndexOf("/"));
                            }
                            else
                            {
                                newsPortalAlias = portalSettings.DefaultPortalAlias;
                            }
                            Uri uri = new Uri("http://" + newsPortalAlias);
                            html = html.Replace("[ArticleImageURL]", (uri.AbsoluteUri.EndsWith("/") ? uri.AbsoluteUri : uri.AbsoluteUri + "/") + (SharingInfo.HomeDirectory.StartsWith("/") ? SharingInfo.HomeDirectory.Remove(0, 1) : SharingInfo.HomeDirectory) + "Articles/Image/" + openedArticle.ArticleID + "/" + openedArticle.ArticleImage);
                        }
                        catch
                        {
                            html = html.Replace("[ArticleImageURL]", "#");
                        }
                    }
                    else
                    {
                        // During a request the image path is resolved against the current request
                        // URL, so the scheme, host and port follow the incoming request. A failure
                        // in building the Uri writes "#".
                        try
                        {
                            html = html.Replace("[ArticleImageURL]", new Uri(HttpContext.Current.Request.Url, SharingInfo.HomeDirectory + "Articles/Image/" + openedArticle.ArticleID + "/" + openedArticle.ArticleImage).AbsoluteUri);
                        }
                        catch
                        {
                            html = html.Replace("[ArticleImageURL]", "#");
                        }
                    }
                }
                // Each pass cuts from the first remaining "[URLImageRule-S" to a fixed offset past
                // "ResizingMode]" and removes every identical copy of that text. The loop repeats
                // until no rule block is left.
                while (html.Contains("[URLImageRule-S"))
                {
                    string ruleString = html.Substring(html.IndexOf("[URLImageRule-S"));
                    ruleString = ruleString.Substring(0, ruleString.IndexOf("ResizingMode]") + 28);
                    html = html.Replace(ruleString, "");
                }
                if (Template.Contains("[URLImageRule]"))
                {
                    html = html.Replace("[URLImageRule]", "");
                }
                // Clears any image URL token still left after the branches above.
                if (html.Contains("[ArticleImageURL]"))
                {
                    html = html.Replace("[ArticleImageURL]", "");
                }
                // The first "]" after "[ArticleImage]" is its own closing bracket, so the cut text
                // is the token itself, and every copy is removed.
                if (html.Contains("[ArticleImage]"))
                {
                    string restToken = html.Substring(html.IndexOf("[ArticleImage]"));
                    restToken = restToken.Substring(0, restToken.IndexOf("]") + 1);
                    html = html.Replace(restToken, "");
                }
                // The Featured label is fixed English text inside a span with the featured class.
                if (Template.Contains("[Featured]"))
                {
                    if (openedArticle.Featured)
                    {
                        html = html.Replace("[Featured]", "<span class=\"featured\">Featured</span>");
                    }
                    else
                    {
                        html = html.Replace("[Featured]", "");
                    }
                }
                // Featured articles lose the whole [ShowOnlyOnNoFeatured] sections and keep the
                // content of [ShowOnlyOnFeatured] sections with only the markers removed, and
                // other articles get the reverse. Both section kinds share the closing marker
                // [/ShowOnlyOnFeatured].
                if (openedArticle.Featured)
                {
                    StringHelpers.RemovePartTokens("[ShowOnlyOnNoFeatured]", "[/ShowOnlyOnFeatured]", ref html);
                    StringHelpers.RemoveOnlyTokens("[ShowOnlyOnFeatured]", "[/ShowOnlyOnFeatured]", ref html);
                }
                else
                {
                    StringHelpers.RemovePartTokens("[ShowOnlyOnFeatured]", "[/ShowOnlyOnFeatured]", ref html);
                    StringHelpers.RemoveOnlyTokens("[ShowOnlyOnNoFeatured]", "[/ShowOnlyOnFeatured]", ref html);
                }
                // Event tokens are processed only for articles flagged as events and only when
                // html holds at least one event-related token. Otherwise everything falls through
                // to the non-event cleanup further down.
                if (openedArticle.EventArticle)
                {
                    if (html.Contains("[ShowEventInformation]") || html.Contains("[HideEventInformation]") || html.Contains("EventStartDateWN_") || html.Contains("[AddToCalendar]") || html.Contains("[ShowTheMap]") || html.Contains("DateTimeEventPropertyFormat:"))
                    {
                        if (eventDataForView != null)
                        {
                            // When event data exists, everything from [HideEventInformation]
                            // through its closing marker is removed, the closing marker being 23
                            // characters long. The [ShowEventInformation] marker and any remaining
                            // closing markers are then dropped, which leaves the event content in
                            // place.
                            if (html.Contains("[HideEventInformation]") && html.Contains("[/HideEventInformation]"))
                            {
                                string toDel = html.Substring(html.IndexOf("[HideEventInformation]"));
                                toDel = toDel.Substring(0, toDel.IndexOf("[/HideEventInformation]") + 23);
                                html = html.Replace(toDel, "");
                            }
                            html = html.Replace("[ShowEventInformation]", "");
                            html = html.Replace("[/HideEventInformation]", "");
                            // Event times are stored in UTC and shown in the portal time zone. A
                            // start of 14:00 UTC in a UTC+2 portal renders as 16:00.
                            DateTime localEventStart = TimeZoneInfo.ConvertTimeFromUtc(eventDataForView.StartDate, portalSettings.TimeZone);
                            DateTime localEventEnd = TimeZoneInfo.ConvertTimeFromUtc(eventDataForView.EndDate, portalSettings.TimeZone);
                            // End-date tokens are filled only when the event is set to show its
                            // end date. Otherwise all of them are replaced with empty text so that
                            // no raw tokens remain.
                            if (eventDataForView.ShowEndDate)
                            {
                                if (html.Contains("[EventEndDateWN_Date]"))
                                {
                                    html = html.Replace("[EventEndDateWN_Date]", localEventEnd.Date.ToShortDateString());
                                }
                                if (html.Contains("[EventEndDateWN_Time]"))
                                {
                                    html = html.Replace("[EventEndDateWN_Time]", localEventEnd.ToShortTimeString());
                                }
                                if (html.Contains("[EventEndDateWN_Day]"))
                                {
                                    html = html.Replace("[EventEndDateWN_Day]", localEventEnd.Date.Day.ToString());
                                }
                                if (html.Contains("[EventEndDateWN_Month]"))
                                {
                                    html = html.Replace("[EventEndDateWN_Month]", localEventEnd.Date.Month.ToString());
                                }
                                if (html.Contains("[EventEndDateWN_Year]"))
                                {
                                    html = html.Replace("[EventEndDateWN_Year]", localEventEnd.Date.Year.ToString());
                                }
                                if (html.Contains("[EventEndDateWN_ShortDate]"))
                                {
                                    html = html.Replace("[EventEndDateWN_ShortDate]", localEventEnd.Date.ToString("d"));
                                }
                                if (html.Contains("[EventEndDateWN_LongDate]"))
                                {
                                    html = html.Replace("[EventEndDateWN_LongDate]", localEventEnd.Date.ToString("D"));
                                }
                                if (html.Contains("[EventEndDateWN_MonthDay]"))
                                {
                                    html = html.Replace("[EventEndDateWN_MonthDay]", localEventEnd.Date.ToString("m"));
                                }
                                if (html.Contains("[EventEndDateWN_YearMonth]"))
                                {
                                    html = html.Replace("[EventEndDateWN_YearMonth]", localEventEnd.Date.ToString("y"));
                                }
                                // The token is looked up in Template and not in html, and only the
                                // first occurrence counts. The format is the text between the
                                // colon and the first "]". For "[EventEndDateFormat:dd MMM]" the
                                // format "dd MMM" is applied to the local end time, and every copy
                                // of that exact token is replaced.
                                if (html.Contains("[EventEndDateFormat:"))
                                {
                                    string auxtokenEN = Template.Substring(Template.IndexOf("[EventEndDateFormat:"));
                                    auxtokenEN = auxtokenEN.Substring(0, auxtokenEN.IndexOf("]") + 1);
                                    string tokenFormatEN = auxtokenEN.Replace("[EventEndDateFormat:", "").Replace("]", "");
                                    html = html.Replace(auxtokenEN, localEventEnd.ToString(tokenFormatEN));
                                }
                            }
                            else
                            {
                                html = html.Replace("[EventEndDateWN_Date]", "");
                                html = html.Replace("[EventEndDateWN_Time]", "");
                                html = html.Replace("[EventEndDateWN_Day]", "");
                                html = html.Replace("[EventEndDateWN_Month]", "");
                                html = html.Replace("[EventEndDateWN_Year]", "");
                                html = html.Replace("[EventEndDateWN_ShortDate]", "");
                                html = html.Replace("[EventEndDateWN_YearMonth]", "");
                                html = html.Replace("[EventEndDateWN_LongDate]", "");
                                html = html.Replace("[EventEndDateWN_MonthDay]", "");
                                if (html.Contains("[EventEndDateFormat:"))
                                {
                                    // When the end date is hidden, the first end-date format token
                                    // found in Template is removed along with every identical
                                    // copy.
                                    string autohtmlend = Template.Substring(Template.IndexOf("[EventEndDateFormat:"));
                                    autohtmlend = autohtmlend.Substring(0, autohtmlend.IndexOf("]") + 1);
                                    html = html.Replace(autohtmlend, "");
                                }
                            }
                            // Builds the range in four cases. A whole-day event on one date shows
                            // only that date. A whole-day event over several dates shows "start -
                            // end" when the end is shown. A timed event on one date shows "date,
                            // 9:00 AM - 11:00 AM" in en-US. A timed multi-day event shows both
                            // date and time on each side. An end earlier than the start keeps the
                            // full start ToString.
                            if (html.Contains("[EventDateWN_DateRange]"))
                            {
                                string rango = localEventStart.ToString();
                                if (localEventStart.Date == localEventEnd.Date && eventDataForView.WhloeDay)
                                {
                                    rango = localEventStart.ToShortDateString();
                                }
                                else if (localEventStart.Date < localEventEnd.Date && eventDataForView.WhloeDay)
                                {
                                    rango = localEventStart.ToShortDateString() + (eventDataForView.ShowEndDate ? " - " + localEventEnd.ToShortDateString() : "");
                                }
                                else if (localEventStart.Date == localEventEnd.Date)
                                {
                                    rango = localEventStart.ToShortDateString() + ", " + localEventStart.ToShortTimeString() + (eventDataForView.ShowEndDate ? " - " + localEventEnd.ToShortTimeString() : "");
                                }
                                else if (localEventStart.Date < localEventEnd.Date)
                                {
                                    rango = localEventStart.ToShortDateString() + ", " + localEventStart.ToShortTimeString() + (eventDataForView.ShowEndDate ? " - " + localEventEnd.ToShortDateString() + ", " + localEventEnd.ToShortTimeString() : "");
                                }
                                html = html.Replace("[EventDateWN_DateRange]", rango);
                            }
                            if (html.Contains("[EventStartDateWN_Date]"))
                            {
                                html = html.Replace("[EventStartDateWN_Date]", localEventStart.Date.ToShortDateString());
                            }
                            if (html.Contains("[EventStartDateWN_Time]"))
                            {
                                html = html.Replace("[EventStartDateWN_Time]", localEventStart.ToShortTimeString());
                            }
                            if (html.Contains("[EventStartDateWN_Day]"))
                            {
                                html = html.Replace("[EventStartDateWN_Day]", localEventStart.Date.Day.ToString());
                            }
                            if (html.Contains("[EventStartDateWN_Month]"))
                            {
                                html = html.Replace("[EventStartDateWN_Month]", localEventStart.Date.Month.ToString());
                            }
                            if (html.Contains("[EventStartDateWN_Year]"))
                            {
                                html = html.Replace("[EventStartDateWN_Year]", localEventStart.Date.Year.ToString());
                            }
                            if (html.Contains("[EventStartDateWN_ShortDate]"))
                            {
                                html = html.Replace("[EventStartDateWN_ShortDate]", localEventStart.Date.ToString("d"));
                            }
                            if (html.Contains("[EventStartDateWN_LongDate]"))
                            {
                                html = html.Replace("[EventStartDateWN_LongDate]", localEventStart.Date.ToString("D"));
                            }
                            if (html.Contains("[EventStartDateWN_MonthDay]"))
                            {
                                html = html.Replace("[EventStartDateWN_MonthDay]", localEventStart.Date.ToString("m"));
                            }
                            if (html.Contains("[EventStartDateWN_YearMonth]"))
                            {
                                html = html.Replace("[EventStartDateWN_YearMonth]", localEventStart.Date.ToString("y"));
                            }
                            // Uses the time zone's StandardName, while [PortalTimeZone] above uses
                            // DisplayName, so the two tokens can render different text.
                            if (html.Contains("[EventTimeZone]"))
                            {
                                html = html.Replace("[EventTimeZone]", portalSettings.TimeZone.StandardName);
                            }
                            // Applies a custom format to the local start time, reading the first
                            // such token from Template and replacing every identical copy in html.
                            if (html.Contains("[DateTimeEventPropertyFormat:"))
                            {
                                string auxtoken = Template.Substring(Template.IndexOf("[DateTimeEventPropertyFormat:"));
                                auxtoken = auxtoken.Substring(0, auxtoken.IndexOf("]") + 1);
                                string tokenFormat = auxtoken.Replace("[DateTimeEventPropertyFormat:", "").Replace("]", "");
                                html = html.Replace(auxtoken, localEventStart.ToString(tokenFormat));
                            }
                            // The calendar link comes from GarleRioLinkManager, with a RecurringID
                            // of 0 passed as null. Articles whose DetailType is "NOLINK" get "#".
                            // Without a request the link is made absolute on the default alias
                            // over http, and during a request it is made absolute against the
                            // request URL. Any failure at either level writes "#".
                            if (html.Contains("[AddToCalendar]"))
                            {
                                try
                                {
                                    if (HttpContext.Current == null)
                                    {
                                        try
                                        {
                                            Uri uri = new Uri("http://" + portalSettings.DefaultPortalAlias);
                                            if (openedArticle.DetailType != "NOLINK")
                                            {
                                                html = html.Replace("[AddToCalendar]", uri.AbsoluteUri + VirtualPathUtility.ToAbsolute(GarleRioLinkManager.CreateArticleEventUrl(portalId, openedArticle.ArticleID, RecurringID == 0 ? null : RecurringID, ModuleId, "LanraVexNewsView")));
                                            }
                                            else
                                            {
                                                html = html.Replace("[AddToCalendar]", "#");
                                            }
                                        }
                                        catch
                                        {
                                            html = html.Replace("[AddToCalendar]", "#");
                                        }
                                    }
                                    else
                                    {
                                        try
                                        {
                                            if (openedArticle.DetailType != "NOLINK")
                                            {
                                                html = html.Replace("[AddToCalendar]", new Uri(HttpContext.Current.Request.Url, VirtualPathUtility.ToAbsolute(GarleRioLinkManager.CreateArticleEventUrl(portalId, openedArticle.ArticleID, RecurringID == 0 ? null : RecurringID, ModuleId, "LanraVexNewsView"))).AbsoluteUri);
                                            }
                                            else
                                            {
                                                html = html.Replace("[AddToCalendar]", "#");
                                            }
                                        }
                                        catch
                                        {
                                            html = html.Replace("[AddToCalendar]", "#");
                                        }
                                    }
                                }
                                catch
                                {
                                    html = html.Replace("[AddToCalendar]", "#");
                                }
                            }
                        }
                        else
                        {
                            // When an event article has no event data, its flag is cleared, so the
                            // non-event cleanup below removes the event tokens from this render.
                            openedArticle.EventArticle = false;
                        }
                        // The map block is filled from the stored point data. When that data is
                        // empty the whole [ShowTheMap] section, with its 13-character closing
                        // marker, is removed. Otherwise the markers are stripped and the locations
                        // are joined for [XMLDataDirection].
                        if (html.Contains("[ShowTheMap]") && html.Contains("[/ShowTheMap]"))
                        {
                            string autostr = html.Substring(html.IndexOf("[ShowTheMap]"));
                            autostr = autostr.Substring(0, autostr.IndexOf("[/ShowTheMap]") + 13);
                            string newstring = DataAccess.SelectArticleGoogleMapPointData(openedArticle.ArticleID);
                            if (string.IsNullOrEmpty(newstring))
                            {
                                html = html.Replace(autostr, string.Empty);
                            }
                            else
                            {
                                html = html.Replace("[ShowTheMap]", "").Replace("[/ShowTheMap]", "");
                                var getlocation = StringHelpers.Getlocation(newstring);
                                newstring = "";
                                // Each location is followed by ";\n", and the last two characters
                                // are then trimmed. ["a","b"] becomes "a;\nb", and an empty list
                                // stays "".
                                foreach (var item in getlocation)
                                {
                                    newstring = newstring + item + ";\n";
                                }
                                newstring = newstring.Length >= 2 ? newstring.Substring(0, newstring.Length - 2) : newstring;
                                html = html.Replace("[XMLDataDirection]", newstring);
                            }
                        }
                    }
                }
                // Runs for non-event articles and for event articles whose event data was missing.
                // Every event token is removed so that none reach the page.
                if (!openedArticle.EventArticle)
                {
                    // With both markers present, everything from [ShowEventInformation] through
                    // [/HideEventInformation] is removed in one cut. Without that pair, the
                    // individual date and time tokens are blanked one by one instead.
                    if (html.Contains("[ShowEventInformation]") && html.Contains("[/HideEventInformation]"))
                    {
                        string autostr = html.Substring(html.IndexOf("[ShowEventInformation]"));
                        autostr = autostr.Substring(0, autostr.IndexOf("[/HideEventInformation]") + 23);
                        html = html.Replace(autostr, "");
                    }
                    else
                    {
                        html = html.Replace("[EventDateWN_DateRange]", "");
                        html = html.Replace("[EventStartDateWN_Date]", "");
                        html = html.Replace("[EventStartDateWN_Time]", "");
                        html = html.Replace("[EventEndDateWN_Date]", "");
                        html = html.Replace("[EventEndDateWN_Time]", "");
                        html = html.Replace("[EventStartDateWN_Day]", "");
                        html = html.Replace("[EventStartDateWN_Month]", "");
                        html = html.Replace("[EventStartDateWN_Year]", "");
                        html = html.Replace("[EventEndDateWN_Day]", "");
                        html = html.Replace("[EventEndDateWN_Month]", "");
                        html = html.Replace("[EventEndDateWN_Year]", "");
                        html = html.Replace("[EventStartDateWN_ShortDate]", "");
                        html = html.Replace("[EventEndDateWN_ShortDate]", "");
                        html = html.Replace("[EventStartDateWN_YearMonth]", "");
                        html = html.Replace("[EventEndDateWN_YearMonth]", "");
                        html = html.Replace("[EventStartDateWN_LongDate]", "");
                        html = html.Replace("[EventEndDateWN_LongDate]", "");
                        html = html.Replace("[EventStartDateWN_MonthDay]", "");
                        html = html.Replace("[EventEndDateWN_MonthDay]", "");
                        html = html.Replace("[EventTimeZone]", "");
                        html = html.Replace("[EventDateWN_Day]", string.Empty);
                        html = html.Replace("[EventDateWN_Month]", string.Empty);
                        html = html.Replace("[EventDateWN_Year]", string.Empty);
                        html = html.Replace("[EventDateWN_ShortDate]", string.Empty);
                        html = html.Replace("[EventDateWN_LongDate]", string.Empty);
                        html = html.Replace("[EventDateWN_Time]", string.Empty);
                    }
                    // The [ShowTheMap] section is removed whole, including its 13-character
                    // closing marker.
                    if (html.Contains("[ShowTheMap]") && html.Contains("[/ShowTheMap]"))
                    {
                        string mapSection = html.Substring(html.IndexOf("[ShowTheMap]"));
                        mapSection = mapSection.Substring(0, mapSection.IndexOf("[/ShowTheMap]") + 13);
                        html = html.Replace(mapSection, "");
                    }
                    // Both format tokens are found in Template, and only the first occurrence's
                    // exact text is removed from html.
                    if (html.Contains("[DateTimeEventPropertyFormat:"))
                    {
                        string autohtml = Template.Substring(Template.IndexOf("[DateTimeEventPropertyFormat:"));
                        autohtml = autohtml.Substring(0, autohtml.IndexOf("]") + 1);
                        html = html.Replace(autohtml, "");
                    }
                    if (html.Contains("[EventEndDateFormat:"))
                    {
                        string autohtmlend = Template.Substring(Template.IndexOf("[EventEndDateFormat:"));
                        autohtmlend = autohtmlend.Substring(0, autohtmlend.IndexOf("]") + 1);
                        html = html.Replace(autohtmlend, "");
                    }
                    // Only the markers are removed, so the content of a [HideEventInformation]
                    // section stays visible for non-event articles.
                    if (html.Contains("[HideEventInformation]"))
                    {
                        html = html.Replace("[HideEventInformation]", "");
                        html = html.Replace("[/HideEventInformation]", "");
                    }
                }
                // The author profile sections depend on a user id, which may be the -1 set earlier
                // for a missing user. [AuthorProfile] and [NoAuthorProfile] sections both end with
                // [/AuthorProfile].
                if (openedArticle.UserID.HasValue)
                {
                    if (html.Contains("[AuthorProfile]") && html.Contains("[/AuthorProfile]"))
                    {
                        // When a profile row exists, the [NoAuthorProfile] sections are removed
                        // and the [AuthorProfile] markers are stripped, keeping their content.
                        // Every profile token below reads this first row.
                        DataSet authorProfile = edsCacheManager.GetAuthorProfileAndUserInfoFromCache(Convert.ToInt32(openedArticle.UserID), PortalId);
                        if (authorProfile.Tables[0].Rows.Count > 0)
                        {
                            DataRow authorRow = authorProfile.Tables[0].Rows[0];
                            StringHelpers.RemovePartTokens("[NoAuthorProfile]", "[/AuthorProfile]", ref html);
                            StringHelpers.RemoveOnlyTokens("[AuthorProfile]", "[/AuthorProfile]", ref html);
                            if (html.Contains("[AuthorProfileDisplayName]"))
                            {
                                // The author alias, when set, wins over the profile's display
                                // name, matching the author text resolved earlier.
                                if (string.IsNullOrEmpty(openedArticle.AuthorAliasName))
                                {
                                    html = html.Replace("[AuthorProfileDisplayName]", HttpUtility.HtmlEncode(authorRow["DisplayName"].ToString()));
                                }
                                else
                                {
                                    html = html.Replace("[AuthorProfileDisplayName]", HttpUtility.HtmlEncode(openedArticle.AuthorAliasName));
                                }
                            }
                            // With the HTML editor setting on, FullInfo is decoded and inserted as
                            // markup. With it off, the text is encoded, wrapped in a paragraph,
                            // and every newline form becomes <br />, so "a\r\nb" renders as
                            // "<p>a<br />b</p>". Empty info replaces the token with empty text.
                            if (html.Contains("[AuthorProfileInfo]"))
                            {
                                string profileInfo = authorRow["FullInfo"].ToString();
                                if (!string.IsNullOrEmpty(profileInfo))
                                {
                                    if (CombinedNewsSettings.AuthorProfileUseHtmlEditor)
                                    {
                                        profileInfo = HttpUtility.HtmlDecode(profileInfo);
                                    }
                                    else
                                    {
                                        profileInfo = "<p>" + HttpUtility.HtmlEncode(profileInfo) + "</p>";
                                        profileInfo = profileInfo.Replace(Environment.NewLine, "<br />");
                                        profileInfo = profileInfo.Replace("\r\n", "<br />").Replace("\n", "<br />").Replace("\r", "<br />");
                                    }
                                }
                                html = html.Replace("[AuthorProfileInfo]", profileInfo);
                            }
                            if (html.Contains("[AuthorProfileDateCreated]"))
                            {
                                // DateCreated is treated as UTC and shown as a short date in the
                                // portal time zone.
                                DateTime profileCreated = TimeZoneInfo.ConvertTimeFromUtc(Convert.ToDateTime(authorRow["DateCreated"]), portalSettings.TimeZone);
                                html = html.Replace("[AuthorProfileDateCreated]", profileCreated.ToShortDateString());
                            }
                            // Unlike the author links above, this one always targets the current
                            // TabId and ModuleId rather than the OpenLinksInPage setting.
                            if (html.Contains("[AuthorProfileLink]"))
                            {
                                html = html.Replace("[AuthorProfileLink]", GetAuthorLinkStart(Convert.ToInt32(authorRow["AuthorUserId"]), authorRow["DisplayName"].ToString(), useFriendlyLinks, portalId, TabId, ModuleId));
                            }
                            // Reads size options from the first image token. "[AuthorProfileImage
                            // Width:120:Height:80:Scaling:Crop]" gives 120, 80 and "Crop", and a
                            // missing option keeps 100, 100 or "Proportional". Width and Height
                            // values must end with ":" and Scaling ends at "]". A profile image
                            // name of three characters or fewer removes the token.
                            if (html.Contains("[AuthorProfileImage"))
                            {
                                string imageToken = html.Substring(html.IndexOf("[AuthorProfileImage"));
                                imageToken = imageToken.Substring(0, imageToken.IndexOf(']') + 1);
                                string imageResizing = "Proportional";
                                if (authorRow["ProfileImage"].ToString().Length > 3)
                                {
                                    int imageWidth = 100;
                                    int imageHeight = 100;
                                    if (imageToken.Contains("Width:"))
                                    {
                                        string widthValue = imageToken.Substring(imageToken.IndexOf("Width:") + 6);
                                        widthValue = widthValue.Substring(0, widthValue.IndexOf(':'));
                                        imageWidth = Convert.ToInt32(widthValue);
                                    }
                                    if (imageToken.Contains("Height:"))
                                    {
                                        string heightValue = imageToken.Substring(imageToken.IndexOf("Height:") + 7);
                                        heightValue = heightValue.Substring(0, heightValue.IndexOf(':'));
                                        imageHeight = Convert.ToInt32(heightValue);
                                    }
                                    if (imageToken.Contains("Scaling:"))
                                    {
                                        imageResizing = imageToken.Substring(imageToken.IndexOf("Scaling:") + 8);
                                        imageResizing = imageResizing.Substring(0, imageResizing.IndexOf("]"));
                                    }
                                    string profileImage = authorRow["ProfileImage"].ToString();
                                    // The stored record remembers the last generated size and
                                    // scaling for this portal, user, module and detail view. No
                                    // record means the file is generated and a record is inserted.
                                    // A changed size or scaling deletes the old file and
                                    // regenerates it. An unchanged record reuses the existing
                                    // file.
                                    AuthorProfileImage profileImageInfo = DataAccess.GetAuthorProfileImageInfo(portalSettings.PortalId, Convert.ToInt32(openedArticle.UserID), ModuleId, ArticleProfileImageType.ArticleDetail);
                                    if (profileImageInfo == null)
                                    {
                                        // Resize failures are swallowed, and the record is still
                                        // saved with Created set to true.
                                        try
                                        {
                                            if (imageResizing == "Proportional")
                                            {
                                                NewsData.ProportionalyResizeImage(SharingInfo.portalInfo.HomeDirectoryMapPath, SharingInfo.HomeDirectory, profileImage, imageWidth, imageHeight, "AuthorProfileImages/" + openedArticle.UserID.ToString(), ModuleId, CombinedNewsSettings.ArticleImageJpegQuality, "_", false, 95);
                                            }
                                            else
                                            {
                                                NewsData.SmartResizeAndCrop(SharingInfo.portalInfo.HomeDirectoryMapPath, SharingInfo.HomeDirectory, profileImage, imageWidth, imageHeight, "AuthorProfileImages/" + openedArticle.UserID.ToString(), ModuleId, CombinedNewsSettings.ArticleImageJpegQuality, "_", CombinedNewsSettings.CropResizeMode, false, 95);
                                            }
                                        }
                                        catch
                                        {
                                        }
                                        profileImageInfo = new AuthorProfileImage
                                        {
                                            ModuleID = ModuleId,
                                            UserID = Convert.ToInt32(openedArticle.UserID),
                                            Width = imageWidth,
                                            Height = imageHeight,
                                            Created = true,
                                            Resizing = imageResizing,
                                            ProfileImageType = ArticleProfileImageType.ArticleDetail
                                        };
                                        DataAccess.InsertUpdateAuthorProfileImage(profileImageInfo);
                                    }
                                    else if (profileImageInfo.Width != imageWidth || profileImageInfo.Height != imageHeight || profileImageInfo.Resizing != imageResizing)
                                    {
                                        try
                                        {
                                            if (imageResizing == "Proportional")
                                            {
                                                // The file name joins width and height with no
                                                // separator, then the scaling letter, the module id
                                                // and "_" before the image name. Width 120, height
                                                // 80 and crop in module 412 give "12080c412_me.jpg".
                                                // The letter here follows the new scaling mode, and
                                                // a failed delete is ignored.
                                                File.Delete(HostingEnvironment.MapPath(SharingInfo.HomeDirectory + "AuthorProfileImages/" + openedArticle.UserID.ToString() + "/" + profileImageInfo.Width + profileImageInfo.Height + "p" + ModuleId.ToString() + "_" + profileImage));
                                            }
                                            else
                                            {
                                                File.Delete(HostingEnvironment.MapPath(SharingInfo.HomeDirectory + "AuthorProfileImages/" + openedArticle.UserID.ToString() + "/" + profileImageInfo.Width + profileImageInfo.Height + "c" + ModuleId.ToString() + "_" + profileImage));
                                            }
                                        }
                                        catch
                                        {
                                        }
                                        try
                                        {
                                            if (imageResizing == "Proportional")
                                            {
                                                NewsData.ProportionalyResizeImage(SharingInfo.portalInfo.HomeDirectoryMapPath, SharingInfo.HomeDirectory, profileImage, imageWidth, imageHeight, "AuthorProfileImages/" + openedArticle.UserID.ToString(), ModuleId, CombinedNewsSettings.ArticleImageJpegQuality, "_", false, 95);
                                            }
                                            else
                                            {
                                                NewsData.SmartResizeAndCrop(SharingInfo.portalInfo.HomeDirectoryMapPath, SharingInfo.HomeDirectory, profileImage, imageWidth, imageHeight, "AuthorProfileImages/" + openedArticle.UserID.ToString(), ModuleId, CombinedNewsSettings.ArticleImageJpegQuality, "_", CombinedNewsSettings.CropResizeMode, false, 95);
                                            }
                                        }
                                        catch
                                        {
                                        }
                                        profileImageInfo = new AuthorProfileImage
                                        {
                                            ModuleID = ModuleId,
                                            UserID = Convert.ToInt32(openedArticle.UserID),
                                            Width = imageWidth,
                                            Height = imageHeight,
                                            Created = true,
                                            Resizing = imageResizing,
                                            ProfileImageType = ArticleProfileImageType.ArticleDetail
                                        };
                                        DataAccess.InsertUpdateAuthorProfileImage(profileImageInfo);
                                    }
                                    // Only the exact value "Crop" gives the "c" letter. Every
                                    // other scaling value gives "p", matching the name pattern the
                                    // delete calls above use.
                                    string sizeSuffix = "p";
                                    if (imageResizing == "Crop")
                                    {
                                        sizeSuffix = "c";
                                    }
                                    // The src stays relative to the portal home directory, and the
                                    // alt text is the encoded display name from the profile row.
                                    string imageHtml = "<img alt=\"" + HttpUtility.HtmlEncode(authorRow["DisplayName"].ToString()) + "\" src=\"" + SharingInfo.HomeDirectory + "AuthorProfileImages/" + openedArticle.UserID.ToString() + "/" + imageWidth + imageHeight + sizeSuffix + ModuleId.ToString() + "_" + profileImage + "\" />";
                                    html = html.Replace(imageToken, imageHtml);
                                    authorProfile.Dispose();
                                }
                                else
                                {
                                    html = html.Replace(imageToken, "");
                                }
                            }
                            // Each social block is entered by its token prefix, so both the Link
                            // and URL variants are handled together. A non-empty address is
                            // attribute-encoded into a new-tab anchor and into the bare URL token.
                            // An empty one removes both tokens.
                            if (html.Contains("[AuthorFacebook"))
                            {
                                if (!string.IsNullOrEmpty(authorRow["FacebookURL"].ToString()))
                                {
                                    html = html.Replace("[AuthorFacebookLink]", "<a class=\"facebook\" href=\"" + HttpUtility.HtmlAttributeEncode(authorRow["FacebookURL"].ToString()) + "\" target=\"_blank\">Facebook</a>");
                                    html = html.Replace("[AuthorFacebookURL]", HttpUtility.HtmlAttributeEncode(authorRow["FacebookURL"].ToString()));
                                }
                                else
                                {
                                    html = html.Replace("[AuthorFacebookLink]", "");
                                    html = html.Replace("[AuthorFacebookURL]", "");
                                }
                            }
                            if (html.Contains("[AuthorTwitter"))
                            {
                                if (!string.IsNullOrEmpty(authorRow["TwitterURL"].ToString()))
                                {
                                    html = html.Replace("[AuthorTwitterLink]", "<a class=\"twitter\" href=\"" + HttpUtility.HtmlAttributeEncode(authorRow["TwitterURL"].ToString()) + "\" target=\"_blank\">Twitter</a>");
                                    html = html.Replace("[AuthorTwitterURL]", HttpUtility.HtmlAttributeEncode(authorRow["TwitterURL"].ToString()));
                                }
                                else
                                {
                                    html = html.Replace("[AuthorTwitterLink]", "");
                                    html = html.Replace("[AuthorTwitterURL]", "");
                                }
                            }
                            if (html.Contains("[AuthorGooglePlus"))
                            {
                                if (!string.IsNullOrEmpty(authorRow["GooglePlusURL"].ToString()))
                                {
                                    html = html.Replace("[AuthorGooglePlusLink]", "<a class=\"googleplus\" href=\"" + HttpUtility.HtmlAttributeEncode(authorRow["GooglePlusURL"].ToString()) + "\" target=\"_blank\">Google+</a>");
                                    html = html.Replace("[AuthorGooglePlusURL]", HttpUtility.HtmlAttributeEncode(authorRow["GooglePlusURL"].ToString()));
                                }
                                else
                                {
                                    html = html.Replace("[AuthorGooglePlusLink]", "");
                                    html = html.Replace("[AuthorGooglePlusURL]", "");
                                }
                            }
                            if (html.Contains("[AuthorLinkedIn"))
                            {
                                if (!string.IsNullOrEmpty(authorRow["LinkedInURL"].ToString()))
                                {
                                    html = html.Replace("[AuthorLinkedInLink]", "<a class=\"linkedin\" href=\"" + HttpUtility.HtmlAttributeEncode(authorRow["LinkedInURL"].ToString()) + "\" target=\"_blank\">LinkedIn</a>");
                                    html = html.Replace("[AuthorLinkedInURL]", HttpUtility.HtmlAttributeEncode(authorRow["LinkedInURL"].ToString()));
                                }
                                else
                                {
                                    html = html.Replace("[AuthorLinkedInLink]", "");
                                    html = html.Replace("[AuthorLinkedInURL]", "");
                                }
                            }
                            if (html.Contains("[AuthorYouTube"))
                            {
                                if (!string.IsNullOrEmpty(authorRow["YouTubeURL"].ToString()))
                                {
                                    html = html.Replace("[AuthorYouTubeLink]", "<a class=\"youtube\" href=\"" + HttpUtility.HtmlAttributeEncode(authorRow["YouTubeURL"].ToString()) + "\" target=\"_blank\">YouTube</a>");
                                    html = html.Replace("[AuthorYouTubeURL]", HttpUtility.HtmlAttributeEncode(authorRow["YouTubeURL"].ToString()));
                                }
                                else
                                {
                                    html = html.Replace("[AuthorYouTubeLink]", "");
                                    html = html.Replace("[AuthorYouTubeURL]", "");
                                }
                            }
                            if (html.Contains("[AuthorInstagram"))
                            {
                                if (!string.IsNullOrEmpty(authorRow["InstagramURL"].ToString()))
                                {
                                    html = html.Replace("[AuthorInstagramLink]", "<a class=\"instagram\" href=\"" + HttpUtility.HtmlAttributeEncode(authorRow["InstagramURL"].ToString()) + "\" target=\"_blank\">Instagram</a>");
                                    html = html.Replace("[AuthorInstagramURL]", HttpUtility.HtmlAttributeEncode(authorRow["InstagramURL"].ToString()));
                                }
                                else
                                {
                                    html = html.Replace("[AuthorInstagramLink]", "");
                                    html = html.Replace("[AuthorInstagramURL]", "");
                                }
                            }
                            if (html.Contains("[AuthorWebsite"))
                            {
                                if (!string.IsNullOrEmpty(authorRow["WebsiteURL"].ToString()))
                                {
                                    html = html.Replace("[AuthorWebsiteLink]", "<a class=\"website\" href=\"" + HttpUtility.HtmlAttributeEncode(authorRow["WebsiteURL"].ToString()) + "\" target=\"_blank\">Website</a>");
                                    html = html.Replace("[AuthorWebsiteURL]", HttpUtility.HtmlAttributeEncode(authorRow["WebsiteURL"].ToString()));
                                }
                                else
                                {
                                    html = html.Replace("[AuthorWebsiteLink]", "");
                                    html = html.Replace("[AuthorWebsiteURL]", "");
                                }
                            }
                        }
                        else
                        {
                            // With no profile row, the [AuthorProfile] sections are removed and
                            // the [NoAuthorProfile] content is kept without its markers.
                            StringHelpers.RemovePartTokens("[AuthorProfile]", "[/AuthorProfile]", ref html);
                            StringHelpers.RemoveOnlyTokens("[NoAuthorProfile]", "[/AuthorProfile]", ref html);
                        }
                        authorProfile.Dispose();
                    }
                    // Covers templates that have a [NoAuthorProfile] section but no
                    // [AuthorProfile] section, whose content is kept once the markers are
                    // stripped.
                    if (html.Contains("[NoAuthorProfile]") && html.Contains("[/AuthorProfile]"))
                    {
                        StringHelpers.RemoveOnlyTokens("[NoAuthorProfile]", "[/AuthorProfile]", ref html);
                    }
                }
                else
                {
                    // With no user id at all, both kinds of profile section are removed whole.
                    StringHelpers.RemovePartTokens("[AuthorProfile]", "[/AuthorProfile]", ref html);
                    StringHelpers.RemovePartTokens("[NoAuthorProfile]", "[/AuthorProfile]", ref html);
                }
                // The group section is cut from Template, from [AuthorGroup] through the
                // 14-character [/AuthorGroup], and is later found in html by exact text. This
                // relies on html still holding that section unchanged from Template. With no user
                // id the lookup runs for id 0, because converting a null nullable int gives 0.
                if (Template.Contains("[AuthorGroup]") && Template.Contains("[/AuthorGroup]"))
                {
                    string groupTemplate = Template.Substring(Template.IndexOf("[AuthorGroup]"));
                    groupTemplate = groupTemplate.Substring(0, groupTemplate.IndexOf("[/AuthorGroup]") + 14);
                    DataSet authorGroups = DataAccess.GetAuthorProfileGroupsBYUSerID(Convert.ToInt32(openedArticle.UserID));
                    if (authorGroups.Tables[0].Rows.Count > 0)
                    {
                        // Only the first group row is used, even when the user belongs to several
                        // groups.
                        DataRow groupRow = authorGroups.Tables[0].Rows[0];
                        // A group exists, so the first [NoAuthorGroup] section, which also closes
                        // with [/AuthorGroup], is removed whole.
                        if (html.Contains("[NoAuthorGroup]"))
                        {
                            string noGroupSection = html.Substring(html.IndexOf("[NoAuthorGroup]"));
                            noGroupSection = noGroupSection.Substring(0, noGroupSection.IndexOf("[/AuthorGroup]") + 14);
                            html = html.Replace(noGroupSection, "");
                        }
                        string originalGroupTemplate = groupTemplate;
                        groupTemplate = groupTemplate.Replace("[AuthorGroup]", "");
                        groupTemplate = groupTemplate.Replace("[/AuthorGroup]", "");
                        if (groupTemplate.Contains("[GroupName]"))
                        {
                            groupTemplate = groupTemplate.Replace("[GroupName]", HttpUtility.HtmlEncode(groupRow["GroupName"].ToString()));
                        }
                        if (groupTemplate.Contains("[GroupInfo]"))
                        {
                            // The same editor setting as the profile info decides between decoded
                            // markup and encoded text, but no paragraph or line-break handling is
                            // applied here.
                            if (CombinedNewsSettings.AuthorProfileUseHtmlEditor)
                            {
                                groupTemplate = groupTemplate.Replace("[GroupInfo]", HttpUtility.HtmlDecode(groupRow["GroupInfo"].ToString()));
                            }
                            else
                            {
                                groupTemplate = groupTemplate.Replace("[GroupInfo]", HttpUtility.HtmlEncode(groupRow["GroupInfo"].ToString()));
                            }
                        }
                        // Parsed the same way as the profile image: Width and Height values end
                        // with ":" and Scaling ends at "]", with defaults of 100, 100 and
                        // "Proportional". Files live under AuthorGroupImages/<GroupID>, and the
                        // size record is keyed by portal, group and module.
                        if (groupTemplate.Contains("[GroupImage"))
                        {
                            string groupImageToken = groupTemplate.Substring(groupTemplate.IndexOf("[GroupImage"));
                            groupImageToken = groupImageToken.Substring(0, groupImageToken.IndexOf(']') + 1);
                            if (groupRow["GroupImage"].ToString().Length > 3)
                            {
                                int groupImageWidth = 100;
                                int groupImageHeight = 100;
                                string groupImageResizing = "Proportional";
                                if (groupImageToken.Contains("Width:"))
                                {
                                    string widthValue = groupImageToken.Substring(groupImageToken.IndexOf("Width:") + 6);
                                    widthValue = widthValue.Substring(0, widthValue.IndexOf(':'));
                                    groupImageWidth = Convert.ToInt32(widthValue);
                                }
                                if (groupImageToken.Contains("Height:"))
                                {
                                    string heightValue = groupImageToken.Substring(groupImageToken.IndexOf("Height:") + 7);
                                    heightValue = heightValue.Substring(0, heightValue.IndexOf(':'));
                                    groupImageHeight = Convert.ToInt32(heightValue);
                                }
                                if (groupImageToken.Contains("Scaling:"))
                                {
                                    groupImageResizing = groupImageToken.Substring(groupImageToken.IndexOf("Scaling:") + 8);
                                    groupImageResizing = groupImageResizing.Substring(0, groupImageResizing.IndexOf("]"));
                                }
                                string groupImage = groupRow["GroupImage"].ToString();
                                GroupProfileImage groupImageInfo = DataAccess.GetAuthorGroupImageInfo(portalSettings.PortalId, Convert.ToInt32(groupRow["GroupID"]), ModuleId);
                                if (groupImageInfo == null)
                                {
                                    try
                                    {
                                        if (groupImageResizing == "Proportional")
                                        {
                                            NewsData.ProportionalyResizeImage(SharingInfo.portalInfo.HomeDirectoryMapPath, SharingInfo.HomeDirectory, groupImage, groupImageWidth, groupImageHeight, "AuthorGroupImages/" + groupRow["GroupID"].ToString(), ModuleId, CombinedNewsSettings.ArticleImageJpegQuality, "_", false, 95);
                                        }
                                        else
                                        {
                                            NewsData.SmartResizeAndCrop(SharingInfo.portalInfo.HomeDirectoryMapPath, SharingInfo.HomeDirectory, groupImage, groupImageWidth, groupImageHeight, "AuthorGroupImages/" + groupRow["GroupID"].ToString(), ModuleId, CombinedNewsSettings.ArticleImageJpegQuality, "_", CombinedNewsSettings.CropResizeMode, false, 95);
                                        }
                                    }
                                    catch
                                    {
                                    }
                                    groupImageInfo = new GroupProfileImage
                                    {
                                        ModuleID = ModuleId,
                                        GroupID = Convert.ToInt32(groupRow["GroupID"]),
                                        Width = groupImageWidth,
                                        Height = groupImageHeight,
                                        Created = true,
                                        Resizing = groupImageResizing
                                    };
                                    DataAccess.InsertUpdateAuthorProfileGroupImage(groupImageInfo);
                                }
                                else if (groupImageInfo.Width != groupImageWidth || groupImageInfo.Height != groupImageHeight || groupImageInfo.Resizing != groupImageResizing)
                                {
                                    try
                                    {
                                        if (groupImageResizing == "Proportional")
                                        {
                                            File.Delete(HostingEnvironment.MapPath(SharingInfo.HomeDirectory + "AuthorGroupImages/" + groupRow["GroupID"].ToString() + "/" + groupImageInfo.Width + groupImageInfo.Height + "p" + ModuleId.ToString() + "_" + groupImage));
                                        }
                                        else
                                        {
                                            File.Delete(HostingEnvironment.MapPath(SharingInfo.HomeDirectory + "AuthorGroupImages/" + groupRow["GroupID"].ToString() + "/" + groupImageInfo.Width + groupImageInfo.Height + "c" + ModuleId.ToString() + "_" + groupImage));
                                        }
                                    }
                                    catch
                                    {
                                    }
                                    try
                                    {
                                        if (groupImageResizing == "Proportional")
                                        {
                                            NewsData.ProportionalyResizeImage(SharingInfo.portalInfo.HomeDirectoryMapPath, SharingInfo.HomeDirectory, groupImage, groupImageWidth, groupImageHeight, "AuthorGroupImages/" + groupRow["GroupID"].ToString(), ModuleId, CombinedNewsSettings.ArticleImageJpegQuality, "_", false, 95);
                                        }
                                        else
                                        {
                                            NewsData.SmartResizeAndCrop(SharingInfo.portalInfo.HomeDirectoryMapPath, SharingInfo.HomeDirectory, groupImage, groupImageWidth, groupImageHeight, "AuthorGroupImages/" + groupRow["GroupID"].ToString(), ModuleId, CombinedNewsSettings.ArticleImageJpegQuality, "_", CombinedNewsSettings.CropResizeMode, false, 95);
                                        }
                                    }
                                    catch
                                    {
                                    }
                                    groupImageInfo = new GroupProfileImage
                                    {
                                        ModuleID = ModuleId,
                                        GroupID = Convert.ToInt32(groupRow["GroupID"]),
                                        Width = groupImageWidth,
                                        Height = groupImageHeight,
                                        Created = true,
                                        Resizing = groupImageResizing
                                    };
                                    DataAccess.InsertUpdateAuthorProfileGroupImage(groupImageInfo);
                                }
                                // As with profile images, only "Crop" gives "c", so the src
                                // matches the file name built in the delete paths above.
                                string groupSizeSuffix = "p";
                                if (groupImageResizing == "Crop")
                                {
                                    groupSizeSuffix = "c";
                                }
                                string groupImageHtml = "<img alt=\"" + HttpUtility.HtmlEncode(groupRow["GroupName"].ToString()) + "\" src=\"" + SharingInfo.HomeDirectory + "AuthorGroupImages/" + groupRow["GroupID"].ToString() + "/" + groupImageWidth + groupImageHeight + groupSizeSuffix + ModuleId.ToString() + "_" + groupImage + "\" />";
                                groupTemplate = groupTemplate.Replace(groupImageToken, groupImageHtml);
                            }
                            else
                            {
                                groupTemplate = groupTemplate.Replace(groupImageToken, "");
                            }
                        }
                        // Group social tokens follow the same pattern as the author ones. Empty
                        // addresses remove both the Link and URL tokens, and several of the group
                        // anchors add rel="nofollow".
                        if (groupTemplate.Contains("[GroupFacebook"))
                        {
                            if (!string.IsNullOrEmpty(groupRow["FacebookURL"].ToString()))
                            {
                                groupTemplate = groupTemplate.Replace("[GroupFacebookLink]", "<a class=\"facebook group\" href=\"" + HttpUtility.HtmlAttributeEncode(groupRow["FacebookURL"].ToString()) + "\" target=\"_blank\" rel=\"nofollow\">Facebook</a>");
                                groupTemplate = groupTemplate.Replace("[GroupFacebookURL]", HttpUtility.HtmlAttributeEncode(groupRow["FacebookURL"].ToString()));
                            }
                            else
                            {
                                groupTemplate = groupTemplate.Replace("[GroupFacebookLink]", "");
                                groupTemplate = groupTemplate.Replace("[GroupFacebookURL]", "");
                            }
                        }
                        if (groupTemplate.Contains("[GroupTwitter"))
                        {
                            if (!string.IsNullOrEmpty(groupRow["TwitterURL"].ToString()))
                            {
                                groupTemplate = groupTemplate.Replace("[GroupTwitterLink]", "<a class=\"twitter\" href=\"" + HttpUtility.HtmlAttributeEncode(groupRow["TwitterURL"].ToString()) + "\" target=\"_blank\">Twitter</a>");
                                groupTemplate = groupTemplate.Replace("[GroupTwitterURL]", HttpUtility.HtmlAttributeEncode(groupRow["TwitterURL"].ToString()));
                            }
                            else
                            {
                                groupTemplate = groupTemplate.Replace("[GroupTwitterLink]", "");
                                groupTemplate = groupTemplate.Replace("[GroupTwitterURL]", "");
                            }
                        }
                        if (groupTemplate.Contains("[GroupGooglePlus"))
                        {
                            if (!string.IsNullOrEmpty(groupRow["GooglePlusURL"].ToString()))
                            {
                                groupTemplate = groupTemplate.Replace("[GroupGooglePlusLink]", "<a class=\"googleplus\" href=\"" + HttpUtility.HtmlAttributeEncode(groupRow["GooglePlusURL"].ToString()) + "\" target=\"_blank\" rel=\"nofollow\">Google+</a>");
                                groupTemplate = groupTemplate.Replace("[GroupGooglePlusURL]", HttpUtility.HtmlAttributeEncode(groupRow["GooglePlusURL"].ToString()));
                            }
                            else
                            {
                                groupTemplate = groupTemplate.Replace("[GroupGooglePlusLink]", "");
                                groupTemplate = groupTemplate.Replace("[GroupGooglePlusURL]", "");
                            }
                        }
                        if (groupTemplate.Contains("[GroupLinkedIn"))
                        {
                            if (!string.IsNullOrEmpty(groupRow["LinkedInURL"].ToString()))
                            {
                                groupTemplate = groupTemplate.Replace("[GroupLinkedInLink]", "<a class=\"linkedin\" href=\"" + HttpUtility.HtmlAttributeEncode(groupRow["LinkedInURL"].ToString()) + "\" target=\"_blank\" rel=\"nofollow\">LinkedIn</a>");
                                groupTemplate = groupTemplate.Replace("[GroupLinkedInURL]", HttpUtility.HtmlAttributeEncode(groupRow["LinkedInURL"].ToString()));
                            }
                            else
                            {
                                groupTemplate = groupTemplate.Replace("[GroupLinkedInLink]", "");
                                groupTemplate = groupTemplate.Replace("[GroupLinkedInURL]", "");
                            }
                        }
                        if (groupTemplate.Contains("[GroupYouTube"))
                        {
                            if (!string.IsNullOrEmpty(groupRow["YouTubeURL"].ToString()))
                            {
                                groupTemplate = groupTemplate.Replace("[GroupYouTubeLink]", "<a class=\"youtube\" href=\"" + HttpUtility.HtmlAttributeEncode(groupRow["YouTubeURL"].ToString()) + "\" target=\"_blank\" rel=\"nofollow\">YouTube</a>");
                                groupTemplate = groupTemplate.Replace("[GroupYouTubeURL]", HttpUtility.HtmlAttributeEncode(groupRow["YouTubeURL"].ToString()));
                            }
                            else
                            {
                                groupTemplate = groupTemplate.Replace("[GroupYouTubeLink]", "");
                                groupTemplate = groupTemplate.Replace("[GroupYouTubeURL]", "");
                            }
                        }
                        if (groupTemplate.Contains("[GroupInstagram"))
                        {
                            if (!string.IsNullOrEmpty(groupRow["InstagramURL"].ToString()))
                            {
                                groupTemplate = groupTemplate.Replace("[GroupInstagramLink]", "<a class=\"website\" href=\"" + HttpUtility.HtmlAttributeEncode(groupRow["InstagramURL"].ToString()) + "\" target=\"_blank\" rel=\"nofollow\">Instagram</a>");
                                groupTemplate = groupTemplate.Replace("[GroupInstagramURL]", HttpUtility.HtmlAttributeEncode(groupRow["InstagramURL"].ToString()));
                            }
                            else
                            {
                                groupTemplate = groupTemplate.Replace("[GroupInstagramLink]", "");
                                groupTemplate = groupTemplate.Replace("[GroupInstagramURL]", "");
                            }
                        }
                        if (groupTemplate.Contains("[GroupWebsite"))
                        {
                            if (!string.IsNullOrEmpty(groupRow["WebsiteURL"].ToString()))
                            {
                                groupTemplate = groupTemplate.Replace("[GroupWebsiteLink]", "<a class=\"website\" href=\"" + HttpUtility.HtmlAttributeEncode(groupRow["WebsiteURL"].ToString()) + "\" target=\"_blank\">Website</a>");
                                groupTemplate = groupTemplate.Replace("[GroupWebsiteURL]", HttpUtility.HtmlAttributeEncode(groupRow["WebsiteURL"].ToString()));
                            }
                            else
                            {
                                groupTemplate = groupTemplate.Replace("[GroupWebsiteLink]", "");
                                groupTemplate = groupTemplate.Replace("[GroupWebsiteURL]", "");
                            }
                        }
                        // Inserts only an opening anchor to the group listing, so the template
                        // supplies the link text and closing tag.
                        if (groupTemplate.Contains("[GroupLink]"))
                        {
                            groupTemplate = groupTemplate.Replace("[GroupLink]", GetGroupLinkStart(Convert.ToInt32(groupRow["GroupID"]), groupRow["GroupName"].ToString(), useFriendlyLinks, portalId, TabId, ModuleId));
                        }
                        // Swaps the untouched section text for the filled copy, whose outer
                        // markers have already been removed.
                        html = html.Replace(originalGroupTemplate, groupTemplate);
                    }
                    else
                    {
                        // Without any group row the whole [AuthorGroup] section is removed from
                        // html.
                        html = html.Replace(groupTemplate, "");
                    }
                    authorGroups.Dispose();
                }
                // Any [NoAuthorGroup] section still present, for example when no group was found,
                // keeps its content once its markers are removed.
                if (html.Contains("[NoAuthorGroup]") && html.Contains("[/AuthorGroup]"))
                {
                    string noGroupTemplate = html.Substring(html.IndexOf("[NoAuthorGroup]"));
                    noGroupTemplate = noGroupTemplate.Substring(0, noGroupTemplate.IndexOf("[/AuthorGroup]") + 14);
                    string originalNoGroupTemplate = noGroupTemplate;
                    noGroupTemplate = noGroupTemplate.Replace("[NoAuthorGroup]", "");
                    noGroupTemplate = noGroupTemplate.Replace("[/AuthorGroup]", "");
                    html = html.Replace(originalNoGroupTemplate, noGroupTemplate);
                }
                // Counts the rendered maps so that element ids stay unique across the [GoogleMap]
                // token and every inline [GoogleMap:...] token.
                int mapIndex = 0;
                // Maps are rendered only when the portal-level settings carry a Google API key.
                // Without one, the plain [GoogleMap] token is removed and displayMap stays false.
                if (!string.IsNullOrEmpty(NewsPortalSettings.GoogleAPIKey))
                {
                    if (html.Contains("[GoogleMap]"))
                    {
                        // Every stored map row becomes one div and one Map constructor, all placed
                        // in a single script block that replaces only the first [GoogleMap]
                        // occurrence. An article with no stored rows gets the token removed.
                        DataSet articleGoogleMap = DataAccess.SelectArticleGoogleMap(openedArticle.ArticleID);
                        if (articleGoogleMap.Tables[0].Rows.Count < 1)
                        {
                            displayMap = false;
                            html = html.Replace("[GoogleMap]", "");
                        }
                        else
                        {
                            displayMap = true;
                            string mapContainers = "";
                            string mapScript = "";
                            // The script declares these names as global variables. The list starts
                            // with edsMapObjects and then grows with every map, marker and info
                            // window name, giving for example "var edsMapObjects =
                            // window.edsMapObjects || {},edsGoogleMap_412_15_-1_3_0;".
                            string mapVariables = "edsMapObjects = window.edsMapObjects || {}";
                            string mapHtml = "";
                            string mapId = "";
                            foreach (DataRow dr in articleGoogleMap.Tables[0].Rows)
                            {
                                // A missing RecurringID or -1 both give "-1". Module 412, article
                                // 15 and map row 3 at index 0 give the id
                                // "edsGoogleMap_412_15_-1_3_0".
                                string recurringPart = RecurringID.HasValue && RecurringID != -1 ? RecurringID.ToString() : "-1";
                                mapId = "edsGoogleMap_" + ModuleId.ToString() + "_" + openedArticle.ArticleID.ToString() + "_" + recurringPart + "_" + dr["GoogleMapID"].ToString() + "_" + mapIndex.ToString();
                                mapVariables = mapVariables + "," + mapId;
                                mapContainers = mapContainers + "<div id=\"" + mapId + "\" class=\"edsGoogleMap\" style=\"width:" + dr["MapWidth"].ToString() + "px;height:" + dr["MapHeight"].ToString() + "px;\"></div>";
                                mapScript = mapScript + mapId + " = new google.maps.Map(document.getElementById(\"" + mapId + "\"), {" + " center: new google.maps.LatLng(" + dr["Latitude"] + ", " + dr["Longitude"].ToString() + ")" + ", zoom: " + dr["Zoom"].ToString() + "," + " mapTypeId: " + dr["MapType"].ToString() + "," + " panControl: true," + " zoomControl: true," + " scaleControl: true," + " streetViewControl: true," + " overviewMapControl: false," + " mapTypeControl: true," + " scrollwheel: " + dr["ScrollWheel"].ToString() + " });\n";
                                if (!string.IsNullOrEmpty(dr["Points"].ToString()))
                                {
                                    int i = 0;
                                    // Points are split on ")". Each piece drops its first
                                    // character and splits the rest on "*" into position, title
                                    // and info text. "(1.5:2.5*Home*Hi)" yields LatLng(1.5,2.5),
                                    // the title "Home" and the info "Hi". The loop stops at the
                                    // first empty piece, such as the one after the final ")".
                                    var groups = dr["Points"].ToString().Split(new char[] { ')' });
                                    string[] listInfo = new string[0];
                                    string markerName = "";
                                    string infoWindowName = "";
                                    string pointData = "";
                                    foreach (var group in groups)
                                    {
                                        if (string.IsNullOrEmpty(group))
                                        {
                                            break;
                                        }
                                        markerName = mapId + "_Marker_" + i;
                                        mapVariables = mapVariables + "," + markerName;
                                        pointData = group.Substring(1);
                                        listInfo = pointData.Split(new char[] { '*' });
                                        // The colon in "lat:lng" becomes a comma for LatLng, and
                                        // only ">" is escaped in the title.
                                        mapScript = mapScript + markerName + " = new google.maps.Marker({" + " map: " + mapId + "," + " position: new google.maps.LatLng(" + listInfo[0].ToString().Replace(':', ',') + ")" + "," + " title: \"" + listInfo[1].ToString().Replace(">", "&#62;") + "\"" + " });\n";
                                        // An info window and a click listener are added only when
                                        // the third field has text. The listener opens that window
                                        // on its own marker.
                                        if (!string.IsNullOrEmpty(listInfo[2].ToString()))
                                        {
                                            infoWindowName = mapId + "_InfoWindow_" + i;
                                            mapVariables = mapVariables + "," + infoWindowName;
                                            mapScript = mapScript + infoWindowName + " = new google.maps.InfoWindow({" + " content: \"" + HttpUtility.HtmlDecode(listInfo[2].ToString().Replace("<", "&#60;").Replace(Environment.NewLine, "<br/>")) + "\"" + " });\n" + "google.maps.event.addListener(" + markerName + ", \"click\", function () { " + infoWindowName + ".open(" + mapId + ", " + markerName + "); " + " });\n";
                                        }
                                        i++;
                                    }
                                }
                            }
                            mapHtml = mapContainers + "<script type=\"text/javascript\">\nvar " + mapVariables + ";\n" + mapScript + "</script>";
                            // ReplaceFirst leaves any later [GoogleMap] tokens in html untouched.
                            html = StringHelpers.ReplaceFirst(html, "[GoogleMap]", mapHtml);
                            mapIndex++;
                        }
                        articleGoogleMap.Dispose();
                    }
                }
                else
                {
                    displayMap = false;
                    html = html.Replace("[GoogleMap]", "");
                }
                // When a stored map was rendered, [ShowGoogleMap] sections are removed and
                // [UnShowGoogleMap] content is kept, and otherwise the reverse. Both close with
                // [/ShowGoogleMap]. displayMap stays false when the key is set but html has no
                // [GoogleMap] token.
                if (displayMap)
                {
                    StringHelpers.RemovePartTokens("[ShowGoogleMap]", "[/ShowGoogleMap]", ref html);
                    StringHelpers.RemoveOnlyTokens("[UnShowGoogleMap]", "[/ShowGoogleMap]", ref html);
                }
                else
                {
                    StringHelpers.RemovePartTokens("[UnShowGoogleMap]", "[/ShowGoogleMap]", ref html);
                    StringHelpers.RemoveOnlyTokens("[ShowGoogleMap]", "[/ShowGoogleMap]", ref html);
                }
                // Inline map tokens carry their own settings separated by "|". Part 1 is the
                // "lat:lng" center, parts 2 to 6 are "name:value" pairs for scroll wheel, map
                // type, zoom, width and height, and part 7 holds the points. The token ends at its
                // first "]", so none of its values can contain one. Without an API key each token
                // is simply removed.
                if (html.Contains("[GoogleMap:"))
                {
                    while (html.Contains("[GoogleMap:"))
                    {
                        string autostr = html.Substring(html.IndexOf("[GoogleMap:"));
                        autostr = autostr.Substring(0, autostr.IndexOf("]"));
                        if (!string.IsNullOrEmpty(NewsPortalSettings.GoogleAPIKey))
                        {
                            string mapContainers = "";
                            string mapScript = "";
                            string mapVariables = "edsMapObjects = window.edsMapObjects || {}";
                            string mapHtml = "";
                            string mapId = "";
                            string[] tokenParts = autostr.Split(new char[] { '|' });
                            string recurringPart = RecurringID.HasValue && RecurringID != -1 ? RecurringID.ToString() : "-1";
                            // Inline maps use "token" where stored maps use the map row id, and
                            // mapIndex keeps the ids apart.
                            mapId = "edsGoogleMap_" + ModuleId.ToString() + "_" + openedArticle.ArticleID.ToString() + "_" + recurringPart + "_" + "token" + "_" + mapIndex.ToString();
                            mapVariables = mapVariables + "," + mapId;
                            string mapWidth = tokenParts[5].Split(new char[] { ':' })[1];
                            string mapHeight = tokenParts[6].Split(new char[] { ':' })[1];
                            string[] center = tokenParts[1].Split(new char[] { ':' });
                            string lat = center[0];
                            string lng = center[1];
                            string zoom = tokenParts[4].Split(new char[] { ':' })[1];
                            string mapType = tokenParts[3].Split(new char[] { ':' })[1];
                            string scrollWheel = tokenParts[2].Split(new char[] { ':' })[1];
                            string points = tokenParts[7];
                            mapContainers = mapContainers + "<div id=\"" + mapId + "\" class=\"edsGoogleMap\" style=\"width:" + mapWidth + "px;height:" + mapHeight + "px;\"></div>";
                            mapScript = mapScript + mapId + " = new google.maps.Map(document.getElementById(\"" + mapId + "\"), {" + " center: new google.maps.LatLng(" + lat + ", " + lng + ")" + ", zoom: " + zoom + "," + " mapTypeId: " + mapType + "," + " panControl: true," + " zoomControl: true," + " scaleControl: true," + " streetViewControl: true," + " overviewMapControl: false," + " mapTypeControl: true," + " scrollwheel: " + scrollWheel + " });\n";
                            if (!string.IsNullOrEmpty(points))
                            {
                                int i = 0;
                                // Unlike the stored-map path, empty pieces are dropped during the
                                // split, and each point is HTML-decoded before it is split on "*".
                                var groups = points.Split(")".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                                string[] infos = new string[0];
                                string markerName = "";
                                string infoWindowName = "";
                                string pointData = "";
                                foreach (var group in groups)
                                {
                                    if (string.IsNullOrEmpty(group))
                                    {
                                        break;
                                    }
                                    markerName = mapId + "_Marker_" + i;
                                    mapVariables = mapVariables + "," + markerName;
                                    pointData = HttpUtility.HtmlDecode(group.Substring(1));
                                    infos = pointData.Split(new char[] { '*' });
                                    mapScript = mapScript + markerName + " = new google.maps.Marker({" + " map: " + mapId + "," + " position: new google.maps.LatLng(" + infos[0].ToString().Replace(':', ',') + ")" + "," + " title: \"" + infos[1].ToString().Replace(">", "&#62;") + "\"" + " });\n";
                                    if (!string.IsNullOrEmpty(infos[2].ToString()))
                                    {
                                        infoWindowName = mapId + "_InfoWindow_" + i;
                                        mapVariables = mapVariables + "," + infoWindowName;
                                        mapScript = mapScript + infoWindowName + " = new google.maps.InfoWindow({" + " content: \"" + HttpUtility.HtmlDecode(infos[2].ToString().Replace("<", "&#60;").Replace(Environment.NewLine, "<br/>")) + "<" + " });\n" + "google.maps.event.addListener(" + markerName + ", \"click\", function () { " + infoWindowName + ".open(" + mapId + ", " + markerName + "); " + " });\n";
                                    }
                                    i++;
                                }
                            }
                            mapHtml = mapContainers + "<script type=\"text/javascript\">\nvar " + mapVariables + ";\n" + mapScript + "</script>";
                            // Every copy of this exact token text is replaced, and the loop then
                            // looks for the next remaining inline token.
                            html = html.Replace(autostr + "]", mapHtml);
                        }
                        else
                        {
                            html = html.Replace(autostr + "]", "");
                        }
                        mapIndex++;
                    }
                }
                // System tokens, portal custom tokens and static localizations run after the
                // article tokens, so text inserted earlier that contains such tokens is replaced
                // as well. Localized strings come from the module's token resource file, which the
                // custom resource folder setting can override.
                StringHelpers.TemplateReplaceSystemTokens(ref html);
                StringHelpers.TemplateReplaceCustomTokens(ref html, PortalId);
                StringHelpers.TemplateReplaceStaticLocalizations(ref html, LocalizationHelper.GetResxFile(assetsPath + "/App_LocalResources/TokensLocalization.resx", CombinedNewsSettings.CustomResxFolder));
                // Only the prefix "[ImageDetail:" is replaced with the article URL, so whatever
                // the template writes after the prefix stays in place behind that URL. Failures at
                // any level write "#".
                if (Template.Contains("[ImageDetail:"))
                {
                    try
                    {
                        string ItemSmallImageField = string.Empty;
                        // Category parameters from the article's last category are added when the
                        // display control is "DNNModule" or when category-in-link is on. An
                        // article with no categories adds nothing.
                        if (CombinedNewsSettings.ArticleDisplayControl == "DNNModule" || CombinedNewsSettings.CategoryInArticleLink)
                        {
                            if (openedArticle.Categories.Count > 0)
                            {
                                ItemSmallImageField = openedArticle.Categories.Last().GetURLParameters(seoReplaceCharacters);
                            }
                        }
                        string UserProfileParameters = string.Empty;
                        // A UserID parameter is appended only when the setting asks for it and
                        // EventArticleHideArticle is empty.
                        if (openedArticle.UserID.HasValue && CombinedNewsSettings.UserIDInLink && string.IsNullOrEmpty(EventArticleHideArticle))
                        {
                            UserProfileParameters = "&UserID=" + openedArticle.UserID.Value;
                        }
                        if (HttpContext.Current == null)
                        {
                            try
                            {
                                Uri uri = new Uri("http://" + portalSettings.DefaultPortalAlias);
                                // The link manager runs under a simulated request when none
                                // exists. HttpContext.Current is reset to null right after, so
                                // later code still sees no request.
                                SchedulerHttpContext.setHttpContextWithSimulatedRequest();
                                string articleUrlImageToken = GarleRioLinkManager.CreateArticleLink(portalSettings.DefaultPortalAlias, true, portalSettings.PortalId, openedArticle.ArticleID.ToString(), RecurringID, openedArticle.Title, openedArticle.TitleLink, openedArticle.DetailType, openedArticle.DetailTypeData, ModuleId, TabId, EventArticleHideArticle + UserProfileParameters, ItemSmallImageField);
                                HttpContext.Current = null;
                                if (openedArticle.DetailType != "NOLINK")
                                {
                                    // The base is the http default-alias address and the link may
                                    // be relative or absolute. CombineUrls keeps an absolute link
                                    // as it is and avoids a doubled slash.
                                    html = html.Replace("[ImageDetail:", CombineUrls(uri.AbsoluteUri, articleUrlImageToken));
                                }
                                else
                                {
                                    html = html.Replace("[ImageDetail:", "#");
                                }
                            }
                            catch
                            {
                                html = html.Replace("[ImageDetail:", "#");
                            }
                        }
                        else
                        {
                            try
                            {
                                if (openedArticle.DetailType != "NOLINK")
                                {
                                    html = html.Replace("[ImageDetail:", new Uri(HttpContext.Current.Request.Url, GarleRioLinkManager.CreateArticleLink(portalSettings.DefaultPortalAlias, true, portalSettings.PortalId, openedArticle.ArticleID.ToString(), RecurringID, openedArticle.Title, openedArticle.TitleLink, openedArticle.DetailType, openedArticle.DetailTypeData, ModuleId, TabId, EventArticleHideArticle + UserProfileParameters, ItemSmallImageField)).AbsoluteUri);
                                }
                                else
                                {
                                    html = html.Replace("[ImageDetail:", "#");
                                }
                            }
                            catch
                            {
                                html = html.Replace("[ImageDetail:", "#");
                            }
                        }
                    }
                    catch
                    {
                        html = html.Replace("[ImageDetail:", "#");
                    }
                }
            }
            catch (Exception exc)
            {
                DataAccess.LogException(exc, "ArticleDetailsTokens", 1, portalSettings);
            }
            return html;
        }

        private static string CombineUrls(string link1, string link2)
        {
            if (link2.Contains("http"))
            {
                return link2;
            }
            else
            {
                if (link1.EndsWith("/") && link2.StartsWith("/"))
                {
                    return link1 + link2.Remove(0, 1);
                }
                else
                {
                    return link1 + link2;
                }
            }
        }
    }
}
