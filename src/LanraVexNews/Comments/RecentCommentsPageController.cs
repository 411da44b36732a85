/*
 * Builds the HTML for a recent-comments widget from a theme template file and a list of comments.
 * The constructor picks the comment source from the filter settings and loads the template, which
 * is split into header, item and footer sections. GetPageHtml fills the header and footer with
 * paging and header sections, the module title, the comment count and localized text, then
 * GetListItemsHtml renders each comment of CommentsPage.RecentCommentList through the item
 * section. Placeholders are HTML comments, and only names declared in SplitOnly markers are
 * substituted. Vote markers for each comment are resolved from session values keyed by comment id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.Security;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using DotNetNuke.Common;
using DotNetNuke.Services.Localization;
using DotNetNuke.Entities;
using EvriRen.Modules.LanraVexNews;
using EvriRen.Modules.LanraVexNews.Comments;
using EvriRen.Modules.LanraVexNews.Widgets.RecentComments;

namespace EvriRen.Modules.LanraVexNews.Comments
{
    /// <summary>
    /// Holds one request's module, portal, user and widget settings, so each instance renders one
    /// page of comments.
    /// </summary>
    public class RecentCommentsPageController
    {
        private readonly ModuleInfo objModule;
		private readonly SettingsController.NewsModuleSettings newsModuleSettings;
        private readonly SettingsController.NewsPortalSettings newsPortalSettings;
		private readonly PortalSettings objPS;
        private readonly UserInfo objUI;
        private readonly PermissionsController.Permissions permissions;
        private readonly RecentCommentsSettings recentCommentsSettings;
        /// <summary>
        /// Set to 60 when the portal setting DaylightSavingTime is on, otherwise null, and passed
        /// unchanged to every DateAdded conversion.
        /// </summary>
        private readonly int? iDLSTime;
        /// <summary>
        /// Resource file shared by header, footer and item rendering for every Localize
        /// placeholder.
        /// </summary>
        private static string localizationFilePath = "~/DesktopModules/LanraVexNews/RecentCommentsWidget.ascx.resx";

        /// <summary>
        /// Comment source chosen in the constructor; both GetPageHtml and GetListItemsHtml read its
        /// RecentCommentList.
        /// </summary>
        public readonly ICommentsPage CommentsPage;

        /// <summary>
        /// Header, item and footer sections cut out of one template file; each section stays empty
        /// when its BEGIN/END markers are absent.
        /// </summary>
        private class HTMLTemplate
        {
            public string TemplateHeader;
            public string TemplateItem;
            public string TemplateFooter;

            /// <summary>
            /// True once the file exists and has content, even when no section markers were found.
            /// </summary>
            private bool initialized;
            public bool isInitialized()
            {
                return initialized;
            }
            public void setInitialized(bool value)
            {
                this.initialized = value;
            }

            /// <summary>
            /// Sections start empty so a missing file or missing markers leave empty strings rather
            /// than null.
            /// </summary>
            public HTMLTemplate(string templateFilePath)
            {
                this.TemplateHeader = string.Empty;
                this.TemplateItem = string.Empty;
                this.TemplateFooter = string.Empty;

                this.setInitialized(loadTemplates(templateFilePath));
            }

            /// <summary>
            /// Each section is located by searching for its END marker from the position of its
            /// BEGIN marker, so an END that appears before the BEGIN is ignored.
            /// </summary>
            private bool loadTemplates(string absoluteFilePath)
            {
                // A missing file returns false, and GetPageHtml then renders nothing.
                if (!System.IO.File.Exists(absoluteFilePath))
                    return false;

                string templateContent = FileHelper.ReadFile(absoluteFilePath);
                // An empty file is treated the same as a missing one.
                if (String.IsNullOrEmpty(templateContent))
                    return false;

                // Any exception thrown while cutting sections, such as a negative Substring
                // length, is swallowed; sections already cut keep their text and later ones stay
                // empty.
                try
                {
                    int iStartIndex = templateContent.IndexOf("<!-- BEGIN Item Loop -->");
                    if (iStartIndex != -1)
                    {
                        int iEndIndex = templateContent.IndexOf("<!-- END Item Loop -->", iStartIndex);
                        if (iEndIndex != -1)
                        {
                            // The section text starts a fixed number of characters past the start
                            // of the BEGIN marker and ends just before the END marker.
                            this.TemplateItem = templateContent.Substring(iStartIndex + 39, iEndIndex - iStartIndex - 39);
                        }
                    }

                    iStartIndex = templateContent.IndexOf("<!-- BEGIN Header -->");
                    if (iStartIndex != -1)
                    {
                        int iEndIndex = templateContent.IndexOf("<!-- END Header -->", iStartIndex);
                        if (iEndIndex != -1)
                        {
                            // Header and footer use the same fixed offset, which is different from
                            // the one used for the item section.
                            this.TemplateHeader = templateContent.Substring(iStartIndex + 48, iEndIndex - iStartIndex - 48);
                        }
                    }

                    iStartIndex = templateContent.IndexOf("<!-- BEGIN Footer -->");
                    if (iStartIndex != -1)
                    {
                        int iEndIndex = templateContent.IndexOf("<!-- END Footer -->", iStartIndex);
                        if (iEndIndex != -1)
                        {
                            this.TemplateFooter = templateContent.Substring(iStartIndex + 48, iEndIndex - iStartIndex - 48);
                        }
                    }
                }
                catch
                { }

                // Reached after any parse failure too, so the template still counts as loaded.
                return true;
            }
        }
        /// <summary>
        /// Header and footer inside this object are overwritten with their substituted text by
        /// GetPageHtml.
        /// </summary>
        private HTMLTemplate HTMLData;
        /// <summary>
        /// Used only for the Session lookups that decide the vote markers.
        /// </summary>
        private HttpContext myHttpContext;

        /// <summary>
        /// contentPage is passed unchanged to the chosen comment source.
        /// </summary>
        public RecentCommentsPageController(HttpContext httpContext, ModuleInfo moduleInfo, PortalSettings portalSettings, UserInfo userInfo,
            SettingsController.NewsModuleSettings newsModuleSettings, SettingsController.NewsPortalSettings newsPortalSettings, 
            PermissionsController.Permissions permissions, RecentCommentsSettings recentCommentsSettings, int contentPage)
        {
            this.objModule = moduleInfo;
			this.objPS = portalSettings;
			this.objUI = userInfo;
			this.newsModuleSettings = newsModuleSettings;
            this.newsPortalSettings = newsPortalSettings;
            // For example, with DaylightSavingTime on, iDLSTime is 60; with it off, the converter
            // receives null.
            this.iDLSTime = (newsPortalSettings.DaylightSavingTime) ? 60 : (int?)null;
            this.permissions = permissions;
            this.recentCommentsSettings = recentCommentsSettings;

            // The path is resolved through HttpContext.Current rather than the httpContext
            // argument, from the theme folder plus the chosen template file name.
            this.HTMLData = new HTMLTemplate(HttpContext.Current.Server.MapPath("~/DesktopModules/LanraVexNews/Templates/" + recentCommentsSettings.Theme + "/RecentCommentsWidget/" + recentCommentsSettings.HtmlTemplate));
            this.myHttpContext = httpContext;

            // Both filters give all content, events alone gives events, and every other
            // combination, including neither flag set, falls back to articles.
            if (recentCommentsSettings.FilterByArticles && recentCommentsSettings.FilterByEvents)
                this.CommentsPage = new CommentsByAllContent(portalSettings, userInfo, recentCommentsSettings, newsModuleSettings, permissions, contentPage);
            else if (recentCommentsSettings.FilterByEvents)
                this.CommentsPage = new CommentsByEvents(portalSettings, userInfo, recentCommentsSettings, newsModuleSettings, permissions, contentPage);
            else
                this.CommentsPage = new CommentsByArticles(portalSettings, userInfo, recentCommentsSettings, newsModuleSettings, permissions, contentPage);
        }

        #region Markup Functions

        /// <summary>
        /// Returns an empty string when the template failed to load, so the caller gets no markup
        /// at all.
        /// </summary>
        public string GetPageHtml()
        {
            if (this.HTMLData.isInitialized() == false)
                return string.Empty;

            var pageMarkup = new StringBuilder();

            // The substituted text is stored back into the template object, so a second call
            // starts from the already-filled header and footer.
            this.HTMLData.TemplateHeader = tokenReplace(this.HTMLData.TemplateHeader, getTokenList(this.HTMLData.TemplateHeader), this.CommentsPage.RecentCommentList.Count);
            this.HTMLData.TemplateFooter = tokenReplace(this.HTMLData.TemplateFooter, getTokenList(this.HTMLData.TemplateFooter), this.CommentsPage.RecentCommentList.Count);

            pageMarkup.AppendLine(this.HTMLData.TemplateHeader);
            // Comments are placed between the header and footer, with the header and footer each
            // followed by a line break.
            pageMarkup.Append(this.GetListItemsHtml());
            pageMarkup.AppendLine(this.HTMLData.TemplateFooter);

            return pageMarkup.ToString();
        }

        /// <summary>
        /// Wraps the rendered items in a div and list; with zero comments it adds an empty span
        /// with class noCommentFoundMessage and leaves the list empty.
        /// </summary>
        public string GetListItemsHtml()
        {
            return "<div class=\"recentCommentsWidget\">" +
                        ((this.CommentsPage.RecentCommentList.Count == 0) ? "<span class=\"noCommentFoundMessage\"></span>" : "") +
                        "<ul>" +
                        this.getCommentsHtml(this.CommentsPage.RecentCommentList) +
                        "</ul>" +
                        "</div>";
        }

        #endregion

        #region Html Render Functions

        /// <summary>
        /// Collects the names between "&lt;!--SplitOnly=" and the next "--&gt;"; for
        /// "&lt;!--SplitOnly=MaxResults--&gt;" the result is ["MaxResults"]. The input is a local
        /// copy, so removing markers does not change the template.
        /// </summary>
        private List<string> getTokenList(string html)
        {
            int iStartIndex = "<!--SplitOnly=".Length;
            int iEndIndex = -1;

            // With no SplitOnly marker the list is empty, and no named placeholder in that section
            // is replaced.
            int currentStartIndex = html.IndexOf("<!--SplitOnly=");
            List<string> tokens = new List<string>();

            while (currentStartIndex != -1)
            {
                // An unclosed marker stops the scan, and the tokens found before it are kept.
                iEndIndex = html.IndexOf("-->", currentStartIndex + iStartIndex);
                if (iEndIndex == -1)
                    break;

                // The name runs from the end of "<!--SplitOnly=" up to, but not including, the
                // closing "-->".
                tokens.Add(html.Substring(currentStartIndex + iStartIndex, (iEndIndex - currentStartIndex - iStartIndex)));

                // Removes the marker up to its "-->", so the next search from the same index finds
                // the following marker instead of this one.
                html = html.Remove(currentStartIndex, (iEndIndex - currentStartIndex));
                currentStartIndex = html.IndexOf("<!--SplitOnly=", currentStartIndex);
            }

            return tokens;
        }

        /// <summary>
        /// Applies to header and footer only; iLength is the number of comments loaded, not a
        /// configured limit.
        /// </summary>
        private string tokenReplace(string html, List<string> tokens, int iLength)
        {
            // When paging is on, the not-paged section is dropped and the paged section's markers
            // are stripped so its content stays; when paging is off, the reverse happens. Both
            // sections end with the same End marker.
            if (this.recentCommentsSettings.IsPaginationEnabled)
            {
                StringHelpers.RemovePartTokens("<!--Show:ModuleIsntPaged-->", "<!--End:IfModuleIsPaged-->", ref html);
                StringHelpers.RemoveOnlyTokens("<!--Show:ModuleIsPaged-->", "<!--End:IfModuleIsPaged-->", ref html);
            }
            else
            {
                StringHelpers.RemovePartTokens("<!--Show:ModuleIsPaged-->", "<!--End:IfModuleIsPaged-->", ref html);
                StringHelpers.RemoveOnlyTokens("<!--Show:ModuleIsntPaged-->", "<!--End:IfModuleIsPaged-->", ref html);
            }

            // The DisplayHeader section keeps its content without markers when the setting is on
            // and is removed entirely when it is off.
            if (this.recentCommentsSettings.DisplayHeader)
            {
                StringHelpers.RemoveOnlyTokens("<!--Show:DisplayHeader-->", "<!--End:IfDisplayHeader-->", ref html);
            }
            else
            {
                StringHelpers.RemovePartTokens("<!--Show:DisplayHeader-->", "<!--End:IfDisplayHeader-->", ref html);
            }

            // The module title is HTML-encoded and replaces the placeholder whether or not a
            // SplitOnly marker names it.
            if (html.Contains("<!--ModuleTitle-->"))
            {
                html = html.Replace("<!--ModuleTitle-->", HttpUtility.HtmlEncode(this.objModule.ModuleTitle));
            }

            foreach (string token in tokens)
            {
                switch (token)
                {
                    // For example, with 7 comments loaded, "<!--Splitting:MaxResults-->" becomes
                    // "7".
                    case "MaxResults":
                        html = html.Replace("<!--Splitting:MaxResults-->", iLength.ToString());
                        break;
                    default:
                        // A token "Localizations.Title" looks up key "Title" and replaces
                        // "<!--Localize:Title-->"; an empty lookup leaves the placeholder in
                        // place.
                        if (token.StartsWith("Localizations."))
                        {
                            string key = token.Substring(token.IndexOf(".") + 1);
                            string temp = DotNetNuke.Services.Localization.Localization.GetString(key, RecentCommentsPageController.localizationFilePath);
                            if (!String.IsNullOrEmpty(temp))
                            {
                                html = html.Replace("<!--Localize:" + key + "-->", temp);
                            }
                        }
                        break;
                }
            }

            return html;
        }

        /// <summary>
        /// Fills one copy of the item section for one comment; only placeholders whose names appear
        /// in tokens are replaced.
        /// </summary>
        private string commentTokenReplace(string html, List<string> tokens, RecentComment comment)
        {
            foreach (string token in tokens)
            {
                switch (token)
                {
                    case "ArticleTitle":
                        // The title is cut to LimitArticleTitle when that value is above zero and
                        // is HTML-encoded after cutting.
                        html = html.Replace("<!--ArticleTitle-->", HttpUtility.HtmlEncode((this.recentCommentsSettings.LimitArticleTitle > 0) ? StringHelpers.StringCut(comment.ArticleLink.Title, this.recentCommentsSettings.LimitArticleTitle) : comment.ArticleLink.Title));
                        break;
                    case "ArticleLink":
                        // The link text is inserted as returned, without encoding.
                        html = html.Replace("<!--ArticleLink-->", comment.GetLink());
                        break;
                    case "PortalId":
                        html = html.Replace("<!--PortalId-->", this.objPS.PortalId.ToString());
                        break;
                    case "CommentId":
                        html = html.Replace("<!--CommentId-->", comment.CommentID.ToString());
                        break;
                    case "ModuleId":
                        html = html.Replace("<!--ModuleId-->", this.recentCommentsSettings.ModuleId.ToString());
                        break;
                    case "ArticleId":
                        html = html.Replace("<!--ArticleId-->", comment.ArticleID.ToString());
                        break;
                    case "GoodVotes":
                        html = html.Replace("<!--GoodVotes-->", comment.GoodVotes.ToString());
                        break;
                    case "BadVotes":
                        html = html.Replace("<!--BadVotes-->", comment.BadVotes.ToString());
                        break;
                    case "AnonymName":
                        html = html.Replace("<!--AnonymName-->", HttpUtility.HtmlEncode(comment.AnonymName.ToString()));
                        break;
                    case "DateAdded":
                        // The UTC date is converted for the portal with the iDLSTime offset and
                        // inserted as the default DateTime text.
                        html = html.Replace("<!--DateAdded-->", CommonHelper.DateTimeHelper.ConvertDateTimeFromUTC(comment.DateAdded, this.objPS, this.iDLSTime).ToString());
                        break;
                    case "CommentText":
                        // Comment text is cut with the same LimitArticleTitle limit, HTML-encoded
                        // and wrapped in OnHover markers around a commentHover span.
                        String tempHtml = "<!--OnHover:<span class=\"commentHover\">"
                                              + HttpUtility.HtmlEncode((this.recentCommentsSettings.LimitArticleTitle > 0) ? StringHelpers.StringCut(comment.CommentText, this.recentCommentsSettings.LimitArticleTitle) : comment.CommentText)
                                              + "</span><!--End:OnHover-->";
                        // Line breaks are turned into <br /> tags after encoding, so the inserted
                        // tags are not escaped.
                        tempHtml = tempHtml.Replace(System.Environment.NewLine, "<br />");
                        tempHtml = tempHtml.Replace("\r", "<br />").Replace("\n", "<br />").Replace("\r\n", "<br />");
                        // The token name is CommentText, but the placeholder it replaces is
                        // spelled "<!--commentText-->".
                        html = html.Replace("<!--commentText-->", tempHtml);
                        break;
                    case "profilePictureMarkup":
                        var _hash = "";
                        // The Gravatar URL is used when the provider is gravatar, when the
                        // commenter is anonymous (UserID -1), or when the viewer is anonymous.
                        if (newsModuleSettings.CommentsAvatarProvider == "gravatar" || comment.UserID == -1 || objUI.UserID == -1)
                        {
                            // The hash is computed only for the gravatar provider; in the other
                            // two cases the URL ends with an empty hash.
                            if (newsModuleSettings.CommentsAvatarProvider == "gravatar")
                            {
                                var emailAddress = comment.CommentersEmail.Trim();
                                _hash = System.Web.Security.FormsAuthentication.HashPasswordForStoringInConfigFile(emailAddress, "MD5").Trim().ToLower();
                            }

                            // Anonymous commenters get "#" as the link target, because there is no
                            // profile to link to.
                            if (comment.UserID == -1)
                            {
                                html = html.Replace("<!--profilePictureMarkup-->", "" +
                                      "<a class=\"image\" href=\"#\" rel=\"nofollow\"><img class=\"commenterImage\" src=\"" +
                                      string.Format("https://www.gravatar.com/avatar/{0}", _hash) +
                                      "\" alt=\"Profile Link\" /></a>");
                            }
                            else
                            {
                                html = html.Replace("<!--profilePictureMarkup-->",
                                      "<a href=\"" + Globals.UserProfileURL(comment.UserID) + "\" class=\"image\" rel=\"nofollow\"><img class=\"commenterImage\" src=\"" +
                                      string.Format("https://www.gravatar.com/avatar/{0}", _hash) +
                                      "\" alt=\"Profile Link\" /></a>");
                            }
                        }
                        else
                        {
                            // Reached only when the provider is not gravatar and both the
                            // commenter and the viewer are logged in; the image comes from the
                            // profile picture handler for this portal and user.
                            html = html.Replace("<!--profilePictureMarkup-->", "<a href=\"" + Globals.UserProfileURL(comment.UserID) + "\" class=\"image\" rel=\"nofollow\"><img class=\"commenterImage\" src=\"" + FrameworkHelpers.ProfilePictureHandler.GetProfilePictureHandler() + "?portalId=" + this.objPS.PortalId + "&amp;userId=" + comment.UserID + "\" alt=\"Profile Link\" /></a>");
                        }
                        break;
                    case "userProfileImageMarkup":
                        // Here the provider setting wins over the commenter: anonymous commenters
                        // still get a Gravatar image when the provider is gravatar.
                        if (newsModuleSettings.CommentsAvatarProvider == "gravatar")
                        {
                            var emailAddress = comment.CommentersEmail.Trim();
                            var md5EmailHash = System.Web.Security.FormsAuthentication.HashPasswordForStoringInConfigFile(emailAddress, "MD5").Trim().ToLower();
                            html = html.Replace("<!--userProfileImageMarkup-->", "<img class=\"commenterImage\" src=\"" +
                                   string.Format("https://www.gravatar.com/avatar/{0}", md5EmailHash) +
                                   "\" alt=\"Profile Image\" />");
                        }
                        else if (comment.UserID == -1)
                        {
                            // An anonymous commenter without the gravatar provider gets no image
                            // at all.
                            html = html.Replace("<!--userProfileImageMarkup-->", "");
                        }
                        else
                        {
                            html = html.Replace("<!--userProfileImageMarkup-->", "<img class=\"commenterImage\" src=\"" + FrameworkHelpers.ProfilePictureHandler.GetProfilePictureHandler() + "?portalId=" + this.objPS.PortalId + "&amp;userId=" + comment.UserID + "\" alt=\"Profile Image\" />");
                        }
                        break;
                    case "UserProfileLink":
                        // UserID -1 marks an anonymous commenter, who gets "#" instead of a
                        // profile URL.
                        if (comment.UserID != -1)
                        {
                            html = html.Replace("<!--UserProfileLink-->", Globals.UserProfileURL(comment.UserID));
                        }
                        else
                        {
                            html = html.Replace("<!--UserProfileLink-->", "#");
                        }
                        break;
                    case "IsGoodVote":
                        // Does nothing unless the item section contains both GoodVote markers.
                        if (html.Contains("Show:GoodVote") && html.Contains("End:GoodVote"))
                        {
                            // The session entry "RC_" plus the comment id holds "G" or "B"; for
                            // example, "RC_42" set to "G" shows the GoodVote section for comment
                            // 42.
                            if (myHttpContext.Session["RC_" + comment.CommentID.ToString()] != null)
                            {
                                if (myHttpContext.Session["RC_" + comment.CommentID.ToString()].ToString() == "G")
                                {
                                    // Remove Show GoodVote Token
                                    StringHelpers.RemoveOnlyTokens("<!--Show:GoodVote-->", "<!--End:GoodVote-->", ref html);
                                    // This break leaves the switch, so the RemovePartTokens call
                                    // below runs only when there is no matching "G" vote in the
                                    // session.
                                    break;
                                }
                            }
                            // Hide GoodVote Token
                            StringHelpers.RemovePartTokens("<!--Show:GoodVote-->", "<!--End:GoodVote-->", ref html);
                        }
                        break;
                    case "IsBadVote":
                        // Mirrors IsGoodVote: a session value of "B" keeps the BadVote content,
                        // and any other value or a missing entry removes the whole section.
                        if (html.Contains("Show:BadVote") && html.Contains("End:BadVote"))
                        {
                            if (myHttpContext.Session["RC_" + comment.CommentID.ToString()] != null)
                            {
                                if (myHttpContext.Session["RC_" + comment.CommentID.ToString()].ToString() == "B")
                                {
                                    // Remove Show BadVote Token
                                    StringHelpers.RemoveOnlyTokens("<!--Show:BadVote-->", "<!--End:BadVote-->", ref html);
                                    break;
                                }
                            }

                            // Hide BadVote Token
                            StringHelpers.RemovePartTokens("<!--Show:BadVote-->", "<!--End:BadVote-->", ref html);
                        }
                        break;
                    default:
                        // Same localization rule as the header and footer: an empty lookup leaves
                        // the Localize placeholder unchanged.
                        if (token.StartsWith("Localizations."))
                        {
                            string key = token.Substring(token.IndexOf(".") + 1);
                            string temp = DotNetNuke.Services.Localization.Localization.GetString(key, RecentCommentsPageController.localizationFilePath);
                            if (!string.IsNullOrEmpty(temp))
                            {
                                html = html.Replace("<!--Localize:" + key + "-->", temp);
                            }
                        }
                        break;
                }
            }

            return html;
        }

        /// <summary>
        /// An empty list gives an empty string, leaving only the wrapper markup from
        /// GetListItemsHtml.
        /// </summary>
        private string getCommentsHtml(List<RecentComment> comments)
        {
            // Tokens are read once from the item section and reused for every comment.
            List<string> tokens = getTokenList(this.HTMLData.TemplateItem);
            StringBuilder html = new StringBuilder();

            foreach (RecentComment comment in comments)
            {
                // Each comment starts from the unmodified item section, because
                // commentTokenReplace returns a new string and leaves TemplateItem unchanged.
                html.Append(commentTokenReplace(
                   this.HTMLData.TemplateItem, tokens, comment));
            }

            // Items are joined in list order with no separator.
            return html.ToString();
        }
        #endregion
    }
}
