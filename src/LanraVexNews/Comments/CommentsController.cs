/*
 * Renders an article's comment section as HTML from a template file, and also provides later pages
 * of comments and single comments. The constructor reads the template once and splits it into
 * named sections, each lying between a pair of comment markers. It keeps the settings,
 * permissions, article and viewer that it renders for. ReplaceCommentsToken is the page entry
 * point: it applies the paid-content gate and calls GenerateCommentsHtml, which queries the first
 * page and the total count and then fills the wrappers, list, load-more control and add-comment
 * form. Each template string first goes through FindLocalizationKeys to collect its [RESX:...]
 * keys, and then ReplaceStringsInHtmlFromOtherSource or ProcessSingleComment replaces tokens for
 * just those keys, with the session supplying each comment's vote state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using DotNetNuke.Common;
using EvriRen.Modules.LanraVexNews.CommonHelper;
using EvriRen.Modules.LanraVexNews.FrameworkHelpers;

namespace EvriRen.Modules.LanraVexNews.Comments
{
    #region "Comments Controller"

    /// <summary>
    /// Holds one article's rendering context for one viewer. GenerateCommentsHtml writes the
    /// resolved wrapper header and footer back into _template, so the instance's template is not
    /// pristine after that call, and the HttpContext is kept for session lookups.
    /// </summary>
    public class CommentsController
    {
        #region "Rendering"

        private readonly SettingsController.NewsModuleSettings _combinedNewsSettings;

        private readonly SettingsController.NewsPortalSettings _newsPortalSettings;

        private readonly DotNetNuke.Entities.Portals.PortalSettings _portalSettings;

        private readonly PermissionsController.Permissions _permissions;

        private readonly Article _article;

        /// <summary>
        /// Optional minute offset passed to DateTimeHelper when COMMENT_DATE is converted from UTC;
        /// null is passed on as is.
        /// </summary>
        private readonly int? _offsetMinutes;
        private readonly int _moduleId;
        /// <summary>
        /// Viewer's user id; -1 is treated as an unregistered visitor when choosing the add-comment
        /// form and avatars, and it is compared with each comment's UserID to pick the yesoperation
        /// or nooperation class.
        /// </summary>
        private readonly int _userId;

        /// <summary>
        /// Resource file used by every Localization.GetString lookup in this class.
        /// </summary>
        private readonly string _resourceFile;

        private readonly string _templatePath;

        /// <summary>
        /// Parsed template, or null when the file was empty; a null template makes
        /// GenerateCommentsHtml return an empty string and GenerateCommentsOnlyHtml return an empty
        /// ResponseMeta.
        /// </summary>
        private CommentsTemplate _template;

        /// <summary>
        /// Used only for Session, whose CommentVote plus comment id entries decide the vote classes
        /// and the vote blocks for each comment.
        /// </summary>
        private HttpContext _httpContext;

        /// <summary>
        /// Page size for comment queries; the initial 5 is always overwritten with CommentsPageSize
        /// in the constructor.
        /// </summary>
        private int _commentsPageSize = 5;

        public CommentsController(HttpContext httpContext, DotNetNuke.Entities.Portals.PortalSettings portalSettings, SettingsController.NewsModuleSettings combinedNewsSettings, SettingsController.NewsPortalSettings newsPortalSettings, PermissionsController.Permissions permissions, Article article, int moduleId, int userId, string resx, string templatePath, int? offsetMinutes = null)
        {
            _portalSettings = portalSettings;
            _combinedNewsSettings = combinedNewsSettings;
            _newsPortalSettings = newsPortalSettings;
            _offsetMinutes = offsetMinutes;
            _moduleId = moduleId;
            _userId = userId;
            _resourceFile = resx;
            _templatePath = templatePath;
            _permissions = permissions;
            _article = article;
            // The template file is read once here, so all render methods on this instance share
            // the same parsed sections.
            _template = ReadCommentsTemplate(_templatePath);
            _httpContext = httpContext;
            _commentsPageSize = combinedNewsSettings.CommentsPageSize;
        }
        /// <summary>
        /// Replaces the comments token in the page HTML. When paid content is on, a viewer without
        /// ViewPaidContent gets the subscribers-only section unless ShowCommentsOnPaidContent is
        /// set. For example, EnablePaidContent true, ViewPaidContent false and
        /// ShowCommentsOnPaidContent false yield the subscribers-only HTML instead of the comment
        /// list.
        /// </summary>
        public string ReplaceCommentsToken(string inputHtml)
        {
            string outputComments = string.Empty;
            if (_combinedNewsSettings.EnablePaidContent)
            {
                if (_permissions.ViewPaidContent || _combinedNewsSettings.ShowCommentsOnPaidContent)
                {
                    outputComments = GenerateCommentsHtml();
                }
                else
                {

                    if (_template != null)
                    {
                        List<string> localizationKeys = new List<string>();

                        string commentsHtml = _template.CommentsVisibleOnlyToSubscribers;
                        FindLocalizationKeys(ref localizationKeys, commentsHtml);
                        // The count passed is 0, so any data-itemscount token in the
                        // subscribers-only section becomes 0.
                        outputComments = ReplaceStringsInHtmlFromOtherSource(commentsHtml, localizationKeys, 0);

                    }
                    else
                    {
                        // Without a template, a plain localized message stands in for the
                        // subscribers-only section.
                        outputComments = DotNetNuke.Services.Localization.Localization.GetString(NewsFrameworkLocalization.Comments_Visible_Only_To_Subscribers, _resourceFile);
                    }

                }
            }
            else
            {
                outputComments = GenerateCommentsHtml();
            }
            // When GenerateCommentsHtml returns an empty string, the token is simply removed from
            // the page.
            return inputHtml.Replace(NewsFrameworkTokens.CommentsToken, outputComments);
        }

        /// <summary>
        /// Builds the full comment section: wrapper header, list header, first page of comments,
        /// list footer and wrapper footer. It then fills the [LOADMORECONTROL] and [ADDCOMMENTS]
        /// placeholders, which may sit in any of those sections.
        /// </summary>
        private string GenerateCommentsHtml()
        {
            string outputComments = string.Empty;
            // Nothing is rendered unless comments are allowed, the source is individual comments
            // and a template was parsed.
            if (_combinedNewsSettings.AllowComments
                && _combinedNewsSettings.CommentsSource == NewsFrameworkComments.INDIVIDUAL_COMMENTS 
                && _template != null)
            {
                List<string> localizationKeys = new List<string>();

                // Offset 0 requests the first page; later pages come from GenerateCommentsOnlyHtml
                // with a non-zero offset.
                List<Comment> commentsList =
                    CommentsDb.GetCommentsbyArticleID(
                        _portalSettings.PortalId,
                        _article.ArticleID,
                        _combinedNewsSettings.ShowCommentsFromAllPortals,
                        _combinedNewsSettings.ShowThreadedComments,
                        0,
                        _commentsPageSize,
                        _combinedNewsSettings.CommentsSortingOrder);

                // The total count ignores paging, and it is compared with the page size below to
                // decide whether a load-more control is needed.
                int commentsCount = CommentsDb.GetCommentCountbyArticleID(
                    _portalSettings.PortalId,
                    _article.ArticleID,
                    _combinedNewsSettings.ShowCommentsFromAllPortals,
                    _combinedNewsSettings.ShowThreadedComments);
                //comments list header

                string commentsHtml = _template.CommentsSectionWrapperHeader;
                FindLocalizationKeys(ref localizationKeys, commentsHtml);
                // The resolved header is stored back into _template, replacing the section that
                // was read from the file.
                _template.CommentsSectionWrapperHeader = ReplaceStringsInHtmlFromOtherSource(_template.CommentsSectionWrapperHeader, localizationKeys, commentsCount);

                //comments list footer
                commentsHtml = _template.CommentsSectionWrapperFooter;
                // The key list is cleared between sections so that keys from one section are not
                // applied to the next.
                localizationKeys.Clear();
                FindLocalizationKeys(ref localizationKeys, commentsHtml);
                _template.CommentsSectionWrapperFooter = ReplaceStringsInHtmlFromOtherSource(_template.CommentsSectionWrapperFooter, localizationKeys, commentsCount);


                //comments list single comment html

                commentsHtml = _template.SingleCommentInList;
                localizationKeys.Clear();
                // These keys are collected once and reused for every comment in the list, since
                // all comments share the SingleCommentInList section.
                FindLocalizationKeys(ref localizationKeys, commentsHtml);

                // The article id and total count are serialized under the token constants. Double
                // quotes are then turned into single quotes, so the serialized text contains no
                // double quotes, and the closing > ends the opening tag begun by the
                // NEWS_COMMENTS_JASON prefix.
                Dictionary<string, int> newJsonVarDict = new Dictionary<string, int>
                {
                    {NewsFrameworkComments.TOKEN_ARTICLE_ID, _article.ArticleID},
                    {NewsFrameworkComments.TOKEN_COMMENTS_COUNT, commentsCount}
                };
                outputComments = NewsFrameworkComments.NEWS_COMMENTS_JASON + new System.Web.Script.Serialization.JavaScriptSerializer().Serialize(newJsonVarDict).Replace(@"""", @"'") + ">";

                outputComments += _template.CommentsSectionWrapperHeader + _template.CommentsListHeader;

                StringBuilder _sb = new StringBuilder();
                // An empty page still emits the list container, but hidden with display:none.
                _sb.Append("<div" + (commentsList.Count == 0 ? " style=\"display:none\"" : "") + ">");
                if (_combinedNewsSettings.ShowThreadedComments)
                {
                    // Threaded mode starts from root comments, those whose ReplayCommentID is -1.
                    // Replies are then found inside the same page list by the recursive overload.
                    List<Comment> _commentsList = commentsList.Where(a => a.ReplayCommentID == -1).ToList();
                    ProccessSingleComment(ref _sb, _template.SingleCommentInList, localizationKeys, commentsList, _commentsList, _userId);
                }
                else
                {
                    ProccessSingleComment(ref _sb, _template.SingleCommentInList, localizationKeys, commentsList, _userId);
                }

                
                _sb.Append("</div>");

                // Assembly order is JSON opening, wrapper header, list header, comment container,
                // list footer, then wrapper footer.
                outputComments = outputComments + _sb.ToString() + _template.CommentsListFooter;

                outputComments += _template.CommentsSectionWrapperFooter;

                string loadMoreControlHtml = string.Empty;
                // A load-more control is built only when the total exceeds what this page
                // returned. For example, a total of 12 with 5 loaded gives itemsRemaining 7.
                if (commentsCount > commentsList.Count)
                {
                    int itemsRemaining = commentsCount - commentsList.Count;
                    string loadMoreControlCaption = null;
                    if (_combinedNewsSettings.ShowThreadedComments)
                    {
                        loadMoreControlCaption = DotNetNuke.Services.Localization.Localization.GetString(NewsFrameworkLocalization.Comments_Load_More_Threaded, _resourceFile);
                        if (loadMoreControlCaption == null)
                        {
                            loadMoreControlCaption = "load 5 more..";
                        }
                    }
                    else
                    {
                        // Non-threaded captions depend on how much remains. With 5 loaded, a
                        // remainder of 7 uses the Comments_Load_More text, while a remainder of 3
                        // uses the Comments_Load_Rest text, whose fallback formats to load 3
                        // more...
                        if (itemsRemaining > commentsList.Count)
                        {
                            loadMoreControlCaption = DotNetNuke.Services.Localization.Localization.GetString(NewsFrameworkLocalization.Comments_Load_More, _resourceFile);
                            if (loadMoreControlCaption == null)
                            {
                                loadMoreControlCaption = "load 5 more..";
                            }
                        }
                        else
                        {
                            loadMoreControlCaption = DotNetNuke.Services.Localization.Localization.GetString(NewsFrameworkLocalization.Comments_Load_Rest, _resourceFile);
                            if (loadMoreControlCaption == null)
                            {
                                loadMoreControlCaption = "load {0} more..";
                            }
                        }
                    }


                    string loadingControlCaption = DotNetNuke.Services.Localization.Localization.GetString(NewsFrameworkLocalization.Comments_Loading, _resourceFile);
                    if (loadingControlCaption == null)
                    {
                        loadingControlCaption = "loading..";
                    }

                    // String.Format receives itemsRemaining as {0} and the loaded count as {1}.
                    // data-nextitemsoffset holds the number already shown, the same kind of skip
                    // count that GenerateCommentsOnlyHtml takes as postition.
                    loadMoreControlHtml = "<div class=\"loadMoreWrapper\" data-style=\"box\" data-nextitemsoffset=" + commentsList.Count.ToString() + "><span class=\"loadMore\" data-style=\"label\" onclick=\"LoadMoreComments(this, '" + string.Format(loadMoreControlCaption, itemsRemaining, commentsList.Count) + "', '" + loadingControlCaption + "');\">" + "</span></div>";

                }


                // The placeholder is replaced across the whole assembled output, and it becomes
                // empty when everything fits on one page.
                outputComments = outputComments.Replace("[LOADMORECONTROL]", loadMoreControlHtml);

                // Closes the outer element opened by the JSON prefix above.
                outputComments = outputComments + "</div>";


                // A form is shown when the viewer may comment, and either per-article control is
                // off or this article allows comments.
                if (_permissions.AllowToComment && (!_combinedNewsSettings.AllowArticleComments || _article.AllowComments))
                {
                    localizationKeys.Clear();

                    string outputAddCommentsForm = string.Empty;
                    // Unregistered viewers (user id -1) get the separate unregistered-user form
                    // section.
                    if (_userId == -1)
                    {
                        commentsHtml = _template.CommentsAddFormUnregisteredUser;
                    }
                    else
                    {
                        commentsHtml = _template.CommentsAddForm;
                    }
                    FindLocalizationKeys(ref localizationKeys, commentsHtml);
                    // The form is rendered with a null comment, so keys such as AVATAR and
                    // COMMENTERLINK fall back to _userId.
                    outputAddCommentsForm = ProcessSingleComment(commentsHtml, localizationKeys, null);

                    outputComments = outputComments.Replace("[ADDCOMMENTS]", "<div class=\"addComment\">" + outputAddCommentsForm + "</div>");
                }
                else if (!_permissions.AllowToComment)
                {
                    
                        // Viewers without comment permission see the no-permission section, with
                        // its RESX keys resolved and a count of 0.
                        List<string> _localizationKeys = new List<string>();
                        string _commentsHtml = _template.NoPermissionToPostComments;
                        FindLocalizationKeys(ref _localizationKeys, _commentsHtml);
                        _commentsHtml = ReplaceStringsInHtmlFromOtherSource(_commentsHtml, _localizationKeys, 0);
                        outputComments = outputComments.Replace("[ADDCOMMENTS]", _commentsHtml);
                   
                }
                else
                {
                    // The viewer may comment but the article has comments closed, so the
                    // placeholder is removed.
                    outputComments = outputComments.Replace("[ADDCOMMENTS]", "");
                }
            }

            return outputComments;
        }


        /// <summary>
        /// Returns one further page of comments for a load-more request: only the rendered comments
        /// plus button text and counters, without wrappers or form. postition is the number of
        /// comments to skip.
        /// </summary>
        public ResponseMeta GenerateCommentsOnlyHtml(int postition)
        {
            ResponseMeta meta = new ResponseMeta();

            if (_template != null)
            {
                List<string> localizationKeys = new List<string>();

                // postition is passed as the query offset, where the first render used 0.
                List<Comment> commentsList =
                    CommentsDb.GetCommentsbyArticleID(
                        _portalSettings.PortalId,
                        _article.ArticleID,
                        _combinedNewsSettings.ShowCommentsFromAllPortals,
                        _combinedNewsSettings.ShowThreadedComments,
                        postition,
                        _commentsPageSize,
                        _combinedNewsSettings.CommentsSortingOrder);
                // it will not return 0 if no comments for current page but will return total comments count
                int commentsCount = CommentsDb.GetCommentCountbyArticleID(
                    _portalSettings.PortalId,
                    _article.ArticleID,
                    _combinedNewsSettings.ShowCommentsFromAllPortals,
                    _combinedNewsSettings.ShowThreadedComments);

                string commentsHtml = _template.SingleCommentInList;
                localizationKeys.Clear();
                FindLocalizationKeys(ref localizationKeys, commentsHtml);

                StringBuilder _sb = new StringBuilder();
                if (_combinedNewsSettings.ShowThreadedComments)
                {
                    List<Comment> _commentsList = commentsList.Where(a => a.ReplayCommentID == -1).ToList();
                    ProccessSingleComment(ref _sb, _template.SingleCommentInList, localizationKeys, commentsList, _commentsList, _userId);
                }
                else
                {
                    ProccessSingleComment(ref _sb, _template.SingleCommentInList, localizationKeys, commentsList, _userId);
                }

                // For example, postition 5 with 5 comments returned and a total of 12 gives 12 -
                // 10 = 2 remaining.
                int itemsRemaining = commentsCount - (postition + commentsList.Count);

                // If the skip count already exceeds the total, the remainder is clamped to 0,
                // which keeps the button text from showing a negative number.
                if (itemsRemaining < 0)
                {
                    // if skip comments amount bigger than total comments amount
                    itemsRemaining = 0;
                }
                string loadMoreControlCaption = null;
                if (_combinedNewsSettings.ShowThreadedComments)
                {
                    loadMoreControlCaption = DotNetNuke.Services.Localization.Localization.GetString(NewsFrameworkLocalization.Comments_Load_More_Threaded, _resourceFile);
                    if (loadMoreControlCaption == null)
                    {
                        loadMoreControlCaption = "load 5 more..";
                    }
                }
                else
                {
                    // This is the same caption choice as in GenerateCommentsHtml, but measured
                    // against the remainder after this page.
                    if (itemsRemaining > commentsList.Count)
                    {
                        loadMoreControlCaption = DotNetNuke.Services.Localization.Localization.GetString(NewsFrameworkLocalization.Comments_Load_More, _resourceFile);
                        if (loadMoreControlCaption == null)
                        {
                            loadMoreControlCaption = "load 5 more..";
                        }
                    }
                    else
                    {
                        loadMoreControlCaption = DotNetNuke.Services.Localization.Localization.GetString(NewsFrameworkLocalization.Comments_Load_Rest, _resourceFile);
                        if (loadMoreControlCaption == null)
                        {
                            loadMoreControlCaption = "load {0} more..";
                        }
                    }
                }

                string loadingControlCaption = DotNetNuke.Services.Localization.Localization.GetString(NewsFrameworkLocalization.Comments_Loading, _resourceFile);
                if (loadingControlCaption == null)
                {
                    loadingControlCaption = "loading..";
                }

                meta.CommentsHtml =  _sb.ToString();
                // {0} is the remainder and {1} is the number loaded in this call.
                meta.ButtonText = string.Format(loadMoreControlCaption, itemsRemaining, commentsList.Count);
                meta.ItemsRemaining = itemsRemaining;
                meta.ItemsLoaded = commentsList.Count;
            }

            return meta;
        }

        /// <summary>
        /// Renders one comment by id, using the same wrapper div as the list. It returns an empty
        /// string when the comment does not exist, and, unlike the list methods, it does not skip
        /// unapproved comments.
        /// </summary>
        public string GeterateSingleCommentHtml(int commentId)
        {
            Comment comment = CommentsDb.GetCommentById(commentId);

            if (comment == null)
            {
                return "";
            }
            // The session entry for this comment decides data-uservote: "250" gives on-yes-vote,
            // "37062" gives on-no-vote, and anything else gives an empty value.
            object userIDobj = _httpContext.Session["CommentVote" + comment.CommentID];
            string userIDvalue = "";
            if (userIDobj != null)
            {
                userIDvalue = userIDobj.ToString();
            }
            List<string> localizationKeys = new List<string>();

            string commentsHtml = _template.SingleCommentInList;
            FindLocalizationKeys(ref localizationKeys, commentsHtml);

            // The element id joins module, article and comment ids, for example 3_42_17. Author
            // and text are HTML-encoded before they go into data attributes.
            return "<div id=\"" + _moduleId + "_" + _article.ArticleID + "_" + comment.CommentID + "\" class=\"article-comment " + (comment.UserID == _userId ? "yesoperation " : "nooperation ") + (comment.IsDeleted ? "deleted" : "") + "\" data-author=\"" + HttpUtility.HtmlEncode(comment.AnonymName) + "\" data-commentid=\"" + comment.CommentID + "\" data-commenttext=\"" + HttpUtility.HtmlEncode(comment.CommentText) + "\" data-upvotes=\"" + comment.GoodVotes + "\" data-downvotes=\"" + comment.BadVotes + "\" data-uservote=\"" + ((userIDvalue == "250") ? "on-yes-vote" : (userIDvalue == "37062") ? "on-no-vote" : "") + "\"><div data-stopbinding=\"1\" class=\"on-hover-overlay\"></div><div class='comment-content'>" + ProcessSingleComment(_template.SingleCommentInList, localizationKeys, comment) + "</div>" + "</div>";
        }

        /// <summary>
        /// Recursively renders a threaded level. _commentsList is the current level, while
        /// commentsList is the full page used to find each comment's replies.
        /// </summary>
        private void ProccessSingleComment(ref StringBuilder _sb, string singleCommentHtml, List<string> localizationKeys, List<Comment> commentsList, List<Comment> _commentsList, int userId)
        {
            foreach (Comment childComment in _commentsList)
            {
                object userIDobj = _httpContext.Session["CommentVote" + childComment.CommentID];
                string userIDvalue = "";
                if (userIDobj != null)
                {
                    userIDvalue = userIDobj.ToString();
                }
                // Replies are searched only within the current page list, so a reply whose parent
                // is not on this page is not reached from that parent.
                List<Comment> _childcommentsList = commentsList.Where(e => e.ReplayCommentID == childComment.CommentID).ToList();
                if (_childcommentsList.Count == 0)
                {


                    // A comment with no replies is emitted only when it is approved.
                    if (childComment.Approved)
                    {
                        _sb.Append("<div id=\"" + _moduleId + "_" + _article.ArticleID + "_" + childComment.CommentID + "\" class=\"article-comment " + (childComment.UserID == userId ? "yesoperation " : "nooperation ") + (childComment.IsDeleted ? "deleted" : "") +
                            "\" data-commentid=\"" + childComment.CommentID +
                            "\" data-commenttext=\"" + HttpUtility.HtmlEncode(childComment.CommentText) +
                            "\" data-author=\"" + HttpUtility.HtmlEncode(childComment.AnonymName) +
                            "\" data-upvotes=\"" + childComment.GoodVotes +
                            "\" data-downvotes=\"" + childComment.BadVotes +
                            "\" data-uservote=\"" + (userIDvalue == "250" ? "on-yes-vote" : userIDvalue == "37062" ? "on-no-vote" : "") +
                            "\"><div data-stopbinding=\"1\" class=\"on-hover-overlay\"></div><div class='comment-content'>" + ProcessSingleComment(singleCommentHtml, localizationKeys, childComment) + "</div>" + "</div>");
                    }
                }
                else
                {
                    // An unapproved comment that has replies is still emitted, without author,
                    // vote or ownership attributes, so that its replies keep their place in the
                    // tree.
                    if (!childComment.Approved)
                    {
                        Comment _tempComment = childComment;
                        _tempComment.AnonymName = "";
                        _tempComment.CommentersEmail = "";
                        _tempComment.UserID = -1;
                        _tempComment.BadVotes = 0;
                        _tempComment.GoodVotes = 0;
                        _tempComment.CommentText = "This comment has been marked as an spam, and it will be deleted shortly.";
                        _sb.Append("<div id=\"" + _moduleId + "_" + _article.ArticleID + "_" + childComment.CommentID + "\" class=\"article-comment nested-comment-parent" +
                            "\" data-commenttext=\"" + _tempComment.CommentText +
                            "\"><div data-stopbinding=\"1\" class=\"on-hover-overlay\"></div><div class='comment-content'>" + ProcessSingleComment(singleCommentHtml, localizationKeys, childComment) + "</div><div class=\"nested-comments\">");
                    }
                    else
                    {
                        _sb.Append("<div id=\"" + _moduleId + "_" + _article.ArticleID + "_" + childComment.CommentID + "\" class=\"article-comment nested-comment-parent " + (childComment.UserID == userId ? "yesoperation " : "nooperation ") + (childComment.IsDeleted ? "deleted" : "") +
                            "\" data-author=\"" + HttpUtility.HtmlEncode(childComment.AnonymName) +
                            "\" data-commentid=\"" + childComment.CommentID +
                            "\" data-commenttext=\"" + HttpUtility.HtmlEncode(childComment.CommentText) +
                            "\" data-upvotes=\"" + childComment.GoodVotes +
                            "\" data-downvotes=\"" + childComment.BadVotes +
                            "\" data-uservote=\"" + (userIDvalue == "250" ? "on-yes-vote" : (userIDvalue == "37062" ? "on-no-vote" : "")) +
                            "\"><div data-stopbinding=\"1\" class=\"on-hover-overlay\"></div><div class='comment-content'>" + ProcessSingleComment(singleCommentHtml, localizationKeys, childComment) + "</div><div class=\"nested-comments\">");
                    }
                    // Recurses into the replies, which are written inside the nested-comments div
                    // opened above.
                    ProccessSingleComment(ref _sb, singleCommentHtml, localizationKeys, commentsList, _childcommentsList, userId);


                    // Closes the nested-comments div and the parent comment div, in that order.
                    _sb.Append("</div></div>");
                }
            }
        }
        /// <summary>
        /// Flat rendering: every approved comment in the list is written in query order, and
        /// unapproved ones are skipped.
        /// </summary>
        private void ProccessSingleComment(ref StringBuilder _sb, string singleCommentHtml, List<string> localizationKeys, List<Comment> commentsList, int userId)
        {
            foreach (Comment commentItem in commentsList)
            {
                object userIDobj = _httpContext.Session["CommentVote" + commentItem.CommentID];
                string userIDvalue = "";
                if (userIDobj != null)
                {
                    userIDvalue = userIDobj.ToString();
                }
                if (commentItem.Approved)
                {
                    _sb.Append("<div id=\"" + _moduleId + "_" + _article.ArticleID + "_" + commentItem.CommentID + "\" class=\"article-comment " + (commentItem.UserID == userId ? "yesoperation " : "nooperation ") + (commentItem.IsDeleted ? "deleted" : "") +
                        "\" data-author=\"" + HttpUtility.HtmlEncode(commentItem.AnonymName) +
                        "\" data-commentid=\"" + commentItem.CommentID +
                        "\" data-commenttext=\"" + HttpUtility.HtmlEncode(commentItem.CommentText) +
                        "\" data-upvotes=\"" + commentItem.GoodVotes +
                        "\" data-downvotes=\"" + commentItem.BadVotes +
                        "\" data-uservote=\"" + (userIDvalue == "250" ? "on-yes-vote" : (userIDvalue == "37062" ? "on-no-vote" : "")) +
                        "\"><div data-stopbinding=\"1\" class=\"on-hover-overlay\"></div><div class='comment-content'>" + ProcessSingleComment(singleCommentHtml, localizationKeys, commentItem) + "</div>" + "</div>");
                }
            }
        }

        #endregion

        #region "Template Helpers"

        /// <summary>
        /// Splits the template file into sections. Each section is the text between an opening
        /// marker and a closing marker made of the same marker with // after &lt;!--. A section
        /// whose markers are missing keeps its default value, and an empty or unreadable file
        /// yields null.
        /// </summary>
        private CommentsTemplate ReadCommentsTemplate(string commentsTemplatePath)
        {
            CommentsTemplate _template = null;
            int startIndex = -1;
            int endIndex = -1;

            string content = FileHelper.ReadFile(commentsTemplatePath);

            if (!string.IsNullOrEmpty(content))
            {
                // Any exception while slicing is swallowed. The template then keeps whatever
                // sections were already assigned.
                try
                {
                    _template = new CommentsTemplate();
                    #region "Template Sections"

                    //comments list header
                    startIndex = content.IndexOf("<!--ZCoN0aWk5S5K6I3tGq-->");
                    if (startIndex != -1)
                    {
                        // The closing marker is searched for only after the opening one, so a
                        // closing marker placed earlier in the file is not matched.
                        endIndex = content.IndexOf("<!--//ZCoN0aWk5S5K6I3tGq-->", startIndex);
                        if (endIndex != -1)
                        {
                            // For example, marker of length L followed by abc and then the closing
                            // marker: start 0, end L+3, so the substring starts at L with length
                            // L+3-0-L = 3 and gives abc.
                            _template.CommentsListHeader = content.Substring(startIndex + "<!--ZCoN0aWk5S5K6I3tGq-->".Length, endIndex - startIndex - "<!--ZCoN0aWk5S5K6I3tGq-->".Length);
                        }
                    }


                    //comments list footer
                    startIndex = content.IndexOf("<!--RZYre800FQk6t3J6yV-->");
                    if (startIndex != -1)
                    {
                        endIndex = content.IndexOf("<!--//RZYre800FQk6t3J6yV-->", startIndex);
                        if (endIndex != -1)
                        {
                            _template.CommentsListFooter = content.Substring(startIndex + "<!--RZYre800FQk6t3J6yV-->".Length, endIndex - startIndex - "<!--RZYre800FQk6t3J6yV-->".Length);
                        }
                    }


                    //single comment in list
                    startIndex = content.IndexOf("<!--K51iSwOtZfFUbKGSC0-->");
                    if (startIndex != -1)
                    {
                        endIndex = content.IndexOf("<!--//K51iSwOtZfFUbKGSC0-->", startIndex);
                        if (endIndex != -1)
                        {
                            _template.SingleCommentInList = content.Substring(startIndex + "<!--K51iSwOtZfFUbKGSC0-->".Length, endIndex - startIndex - "<!--K51iSwOtZfFUbKGSC0-->".Length);
                        }
                    }


                    //comments section wrapper header
                    startIndex = content.IndexOf("<!--QCUne8KaR251y4LrNQ-->");
                    if (startIndex != -1)
                    {
                        endIndex = content.IndexOf("<!--//QCUne8KaR251y4LrNQ-->", startIndex);
                        if (endIndex != -1)
                        {
                            _template.CommentsSectionWrapperHeader = content.Substring(startIndex + "<!--QCUne8KaR251y4LrNQ-->".Length, endIndex - startIndex - "<!--QCUne8KaR251y4LrNQ-->".Length);
                        }
                    }


                    //comments section wrapper footer
                    startIndex = content.IndexOf("<!--quBwmmsjIsyhty6ljd-->");
                    if (startIndex != -1)
                    {
                        endIndex = content.IndexOf("<!--//quBwmmsjIsyhty6ljd-->", startIndex);
                        if (endIndex != -1)
                        {
                            _template.CommentsSectionWrapperFooter = content.Substring(startIndex + "<!--quBwmmsjIsyhty6ljd-->".Length, endIndex - startIndex - "<!--quBwmmsjIsyhty6ljd-->".Length);
                        }
                    }


                    //add comment form
                    startIndex = content.IndexOf("<!--saJRFab0PFtWNIgtgP-->");
                    if (startIndex != -1)
                    {
                        endIndex = content.IndexOf("<!--//saJRFab0PFtWNIgtgP-->", startIndex);
                        if (endIndex != -1)
                        {
                            _template.CommentsAddForm = content.Substring(startIndex + "<!--saJRFab0PFtWNIgtgP-->".Length, endIndex - startIndex - "<!--saJRFab0PFtWNIgtgP-->".Length);
                        }
                    }

                    //add comment form for unregistered user
                    startIndex = content.IndexOf("<!--W05yCM0TusRaEwbIuc-->");
                    if (startIndex != -1)
                    {
                        endIndex = content.IndexOf("<!--//W05yCM0TusRaEwbIuc-->", startIndex);
                        if (endIndex != -1)
                        {
                            _template.CommentsAddFormUnregisteredUser = content.Substring(startIndex + "<!--W05yCM0TusRaEwbIuc-->".Length, endIndex - startIndex - "<!--W05yCM0TusRaEwbIuc-->".Length);
                        }
                    }



                    //comments visible only to subscribers
                    startIndex = content.IndexOf("<!--VcrkZPUDcfppZ1EYdb-->");
                    if (startIndex != -1)
                    {
                        endIndex = content.IndexOf("<!--//VcrkZPUDcfppZ1EYdb-->", startIndex);
                        if (endIndex != -1)
                        {
                            _template.CommentsVisibleOnlyToSubscribers = content.Substring(startIndex + "<!--VcrkZPUDcfppZ1EYdb-->".Length, endIndex - startIndex - "<!--VcrkZPUDcfppZ1EYdb-->".Length);
                        }
                    }



                    //no permission to post comments
                    startIndex = content.IndexOf("<!--SC7Z2uyvrcug6boIEL-->");
                    if (startIndex != -1)
                    {
                        endIndex = content.IndexOf("<!--//SC7Z2uyvrcug6boIEL-->", startIndex);
                        if (endIndex != -1)
                        {
                            _template.NoPermissionToPostComments = content.Substring(startIndex + "<!--SC7Z2uyvrcug6boIEL-->".Length, endIndex - startIndex - "<!--SC7Z2uyvrcug6boIEL-->".Length);
                        }
                    }
                    #endregion


                }
                catch { }
            }
            return _template;
        }

        /// <summary>
        /// Collects the KEY part of each [RESX:KEY] marker into localizationKeys. The caller's HTML
        /// is not changed, because only the local string copy is edited; duplicate keys are added
        /// again, and the scan stops at a marker with no closing bracket.
        /// </summary>
        private void FindLocalizationKeys(ref List<string> localizationKeys, string commentsHtml)
        {
            int startIndex = commentsHtml.IndexOf("[RESX:");
            int endIndex = -1;
            while (startIndex != -1)
            {
                // 6 is the length of "[RESX:". For [RESX:AVATAR], the key runs from startIndex+6
                // up to the ], giving AVATAR.
                endIndex = commentsHtml.IndexOf("]", startIndex + 6);
                if (endIndex == -1) { break; }
                localizationKeys.Add(commentsHtml.Substring(startIndex + 6, endIndex - (startIndex + 6)));
                // The marker is removed up to, but not including, its ], so the next search
                // starting at the same index moves on to the following marker.
                commentsHtml = commentsHtml.Remove(startIndex, endIndex - startIndex);
                startIndex = commentsHtml.IndexOf("[RESX:", startIndex);
            }
        }

        /// <summary>
        /// Resolves section-level keys. NUMBER_OF_COMMENTS fills a count attribute, and keys
        /// starting with WB_ACCESS_ are looked up in the resource file.
        /// </summary>
        private string ReplaceStringsInHtmlFromOtherSource(string inputHtml, List<string> localizationKeys, int numberOfComments)
        {
            foreach (string localizationKey in localizationKeys)
            {
                switch (localizationKey)
                {
                    case "NUMBER_OF_COMMENTS":
                        
                        // Only the exact form data-itemscount="[NUMBER_OF_COMMENTS]" is replaced.
                        // For example, a count of 7 gives data-itemscount="7".
                        inputHtml = inputHtml.Replace(@"data-itemscount=""[NUMBER_OF_COMMENTS]""", @"data-itemscount=""" + numberOfComments + @"""");
                        break;

                    default:
                        if (localizationKey.StartsWith("WB_ACCESS_"))
                        {
                            string outKey = localizationKey.Substring(localizationKey.IndexOf("]") + 1);

                            string result = DotNetNuke.Services.Localization.Localization.GetString(outKey, _resourceFile);

                            // An empty or missing resource string leaves the token in the HTML
                            // unchanged.
                            if (!string.IsNullOrEmpty(result))
                            {
                                inputHtml = inputHtml.Replace("[WB_ACCESS_" + outKey + "]", result);
                            }
                        }
                        break;
                }
            }
            return inputHtml;
        }

        /// <summary>
        /// Replaces per-comment tokens for each collected key; a token is replaced only when its
        /// key appeared in a [RESX:...] marker. comment is null when add-comment forms are
        /// rendered, so forms rely on the keys that fall back to _userId.
        /// </summary>
        private string ProcessSingleComment(string inputHtml, List<string> localizationKeys, Comment comment)
        {
            foreach (string locKey in localizationKeys)
            {
                switch (locKey)
                {
                    case "ARTICLE_ID":
                        inputHtml = inputHtml.Replace("[ARTICLE_ID]", _article.ArticleID.ToString());
                        break;

                    case "COMMENT_ID":
                        inputHtml = inputHtml.Replace("[COMMENT_ID]", comment.CommentID.ToString());
                        break;
                    case "MODULE_ID":
                        inputHtml = inputHtml.Replace("[MODULE_ID]", _moduleId.ToString());
                        break;
                    case "PORTAL_ID":
                        inputHtml = inputHtml.Replace("[PORTAL_ID]", _portalSettings.PortalId.ToString());
                        break;
                    case "COMMENT_UPVOTES":
                        inputHtml = inputHtml.Replace("[COMMENT_UPVOTES]", comment.GoodVotes.ToString());
                        break;
                    case "COMMENT_DOWNVOTES":
                        inputHtml = inputHtml.Replace("[COMMENT_DOWNVOTES]", comment.BadVotes.ToString());
                        break;
                    case "AUTHOR_NAME":
                        inputHtml = inputHtml.Replace("[AUTHOR_NAME]", HttpUtility.HtmlEncode(comment.AnonymName.ToString()));
                        break;
                    case "COMMENT_DATE":
                        // DateAdded is treated as UTC and converted using the portal settings and
                        // the optional minute offset.
                        inputHtml = inputHtml.Replace("[COMMENT_DATE]", DateTimeHelper.ConvertDateTimeFromUTC(comment.DateAdded, _portalSettings, _offsetMinutes).ToString());
                        break;
                    case "COMMENT_TEXT":
                        string commentText = string.Empty;
                        // A deleted comment shows the encoded localized deleted text instead of
                        // its own text, and that text is not wrapped in <p>.
                        if (comment.IsDeleted)
                        {
                            commentText = HttpUtility.HtmlEncode(DotNetNuke.Services.Localization.Localization.GetString(NewsFrameworkLocalization.Comments_Deleted, _resourceFile));
                        }
                        else
                        {
                            // Text is HTML-encoded before the paragraph tags are added, so only
                            // these tags remain markup.
                            commentText = "<p>" + HttpUtility.HtmlEncode(comment.CommentText.ToString()) + "</p>";
                        }


                        commentText = commentText.Replace(Environment.NewLine, "</p><p>");
                        // Both real CRLF and literal backslash-r-backslash-n or backslash-n
                        // sequences become paragraph breaks. For example, a followed by CRLF and b
                        // becomes <p>a</p><p>b</p>.
                        commentText = commentText.Replace("\\r\\n", "</p><p>").Replace("\r\n", "</p><p>").Replace("\\n", "</p><p>");


                        inputHtml = inputHtml.Replace("[COMMENT_TEXT]", "<div class=\"text\">" + commentText + "</div>");
                        break;
                    case "AVATAR":
                        // A Gravatar is used when the provider is Gravatar, for anonymous
                        // commenters, and for forms viewed by an unregistered user.
                        if (_combinedNewsSettings.CommentsAvatarProvider == NewsFrameworkComments.AVATAR_GRAVATAR || (comment != null && comment.UserID == -1) || (comment == null && _userId == -1))
                        {
                            // The hash is taken from the trimmed commenter email, or from a fixed
                            // placeholder address for forms, with the configured algorithm, then
                            // trimmed and lowercased.
                            string emailHash = System.Web.Security.FormsAuthentication.HashPasswordForStoringInConfigFile((comment == null ? @"dummyemail@noname.example" : comment.CommentersEmail.Trim()), NewsFrameworkComments.GRAVATAR_HASH_ALGORITHM).Trim().ToLower();

                            // Anonymous commenters and forms get a bare image; registered users
                            // get a link to their profile.
                            if (comment == null || comment.UserID == -1)
                            {
                                inputHtml = inputHtml.Replace("[AVATAR]", "<img src=\"" + string.Format(NewsFrameworkComments.GRAVATAR_TEMPLATE, emailHash) + "\"/>" + "");
                            }
                            else
                            {
                                inputHtml = inputHtml.Replace("[AVATAR]", "<a href='" + DotNetNuke.Common.Globals.UserProfileURL(comment.UserID) + "'>" + string.Format(NewsFrameworkComments.GRAVATAR_TEMPLATE, emailHash) + "</a>");
                            }
                        }
                        else
                        {
                            // The local profile picture handler is used, with the user id in the
                            // query string, and the image is wrapped in a profile link.
                            inputHtml = inputHtml.Replace("[AVATAR]", "<a href='" + DotNetNuke.Common.Globals.UserProfileURL(comment == null ? _userId : comment.UserID) + "'><img alt=\"\" src=\"" + FrameworkHelpers.ProfilePictureHandler.GetProfilePictureHandler() + "?userId=" + (comment == null ? _userId : comment.UserID) + "\" /></a>");
                        }
                        break;
                    case "COMMENTERLINK":

                        // With the Gravatar provider, the link always uses comment.UserID.
                        if (_combinedNewsSettings.CommentsAvatarProvider == NewsFrameworkComments.AVATAR_GRAVATAR)
                        {
                            string emailHash = System.Web.Security.FormsAuthentication.HashPasswordForStoringInConfigFile((comment == null ? @"dummyemail@noname.example" : comment.CommentersEmail.Trim()), NewsFrameworkComments.GRAVATAR_HASH_ALGORITHM).Trim().ToLower();
                            inputHtml = inputHtml.Replace("[COMMENTERLINK]", "<a href='" + DotNetNuke.Common.Globals.UserProfileURL(comment.UserID) + "'>" + string.Format(NewsFrameworkComments.GRAVATAR_TEMPLATE, emailHash) + "</a>");
                        }
                        else if ((comment != null && comment.UserID == -1) || (comment == null && _userId == -1))
                        {
                            // Anonymous commenters get an empty profile link.
                            inputHtml = inputHtml.Replace("[COMMENTERLINK]", "<a href='" + DotNetNuke.Common.Globals.UserProfileURL(comment == null ? _userId : comment.UserID) + "'></a>");
                        }
                        else
                        {
                            inputHtml = inputHtml.Replace("[COMMENTERLINK]", "<a href='" + DotNetNuke.Common.Globals.UserProfileURL(comment == null ? _userId : comment.UserID) + "'><img alt=\"\" src=\"" + FrameworkHelpers.ProfilePictureHandler.GetProfilePictureHandler() + "?userId=" + (comment == null ? _userId : comment.UserID) + "\" /></a>");
                        }

                        break;
                    case "ISSPAM":
                        // Registered commenters get their profile URL in place of the token;
                        // anonymous ones (UserID -1) get an empty string.
                        if (comment.UserID != -1)
                        {
                            inputHtml = inputHtml.Replace("[ISSPAM]", DotNetNuke.Common.Globals.UserProfileURL(comment.UserID));
                        }
                        else
                        {
                            inputHtml = inputHtml.Replace("[ISSPAM]", "");
                        }
                        break;
                    case "COMMENT_OPTIONS":
                        string _options = "";
                        // Deleted comments get no action links at all.
                        if (!comment.IsDeleted)
                        {
                            // Respond needs threading on, comment permission, and an article that
                            // is open to comments.
                            if (_combinedNewsSettings.ShowThreadedComments && _permissions.AllowToComment)
                            {
                                if (!_combinedNewsSettings.AllowArticleComments || _article.AllowComments)
                                {
                                    _options += @" <a class=""CommentRespond"" href=""#"">" + DotNetNuke.Services.Localization.Localization.GetString(NewsFrameworkLocalization.Comments_Respond, _resourceFile) + "</a> ";
                                }
                            }
                            // Edit and Delete both require ApproveComments.
                            if (_permissions.ApproveComments)
                            {
                                _options += @" <a class=""CommentEdit"" href=""#"">" + DotNetNuke.Services.Localization.Localization.GetString(NewsFrameworkLocalization.Comments_Edit, _resourceFile) + "</a> ";

                            }
                            if (_permissions.ApproveComments)
                            {
                                _options += @" <a class=""CommentDelete"" href=""#"">" + DotNetNuke.Services.Localization.Localization.GetString(NewsFrameworkLocalization.Comments_Delete_Link, _resourceFile) + "</a> ";
                            }

                        }
                        inputHtml = inputHtml.Replace("[COMMENT_OPTIONS]", _options);
                        break;





                    case "HTML_VOTE_YES":
                        // Handled only when both markers are present. If this visitor's session
                        // entry for the comment is "250", only the markers are removed and the
                        // content between them stays; otherwise RemovePartTokens handles the pair.
                        if (inputHtml.Contains("[HTML_VOTE_YES]") && inputHtml.Contains("[/HTML_VOTE_YES]"))
                        {
                            if (_httpContext.Session["CommentVote" + comment.CommentID.ToString()] != null)
                            {
                                if (_httpContext.Session["CommentVote" + comment.CommentID.ToString()].ToString() == "250")
                                {
                                    StringHelpers.RemoveOnlyTokens("[HTML_VOTE_YES]", "[/HTML_VOTE_YES]", ref inputHtml);
                                    break;
                                }
                            }

                            // Reached both when there is no session entry and when the entry holds
                            // some other value.
                            StringHelpers.RemovePartTokens("[HTML_VOTE_YES]", "[/HTML_VOTE_YES]", ref inputHtml);
                        }
                        break;

                    case "HTML_VOTE_NO":
                        if (inputHtml.Contains("[HTML_VOTE_NO]") && inputHtml.Contains("[/HTML_VOTE_NO]"))
                        {
                            if (_httpContext.Session["CommentVote" + comment.CommentID.ToString()] != null)
                            {
                                // Same logic as the yes block, but matched against "37062".
                                if (_httpContext.Session["CommentVote" + comment.CommentID.ToString()].ToString() == "37062")
                                {
                                    StringHelpers.RemoveOnlyTokens("[HTML_VOTE_NO]", "[/HTML_VOTE_NO]", ref inputHtml);
                                    break;
                                }
                            }
                            StringHelpers.RemovePartTokens("[HTML_VOTE_NO]", "[/HTML_VOTE_NO]", ref inputHtml);
                        }
                        break;
                    case "HTML_APPROVED":
                        if (inputHtml.Contains("[HTML_APPROVED]") && inputHtml.Contains("[/HTML_APPROVED]"))
                        {
                            // Moderators see the approval block on comments that are not deleted.
                            // Otherwise the span starting at the opening marker, up to a fixed
                            // number of characters past the start of the closing marker, is cut
                            // out.
                            if (_permissions.ApproveComments && !comment.IsDeleted)
                            {
                                inputHtml = inputHtml.Replace("[HTML_APPROVED]", "");
                                inputHtml = inputHtml.Replace("[/HTML_APPROVED]", "");
                            }
                            else
                            {
                                string _tempInput = string.Empty;
                                _tempInput = inputHtml.Substring(inputHtml.IndexOf("[HTML_APPROVED]"));
                                _tempInput = _tempInput.Substring(0, (_tempInput.IndexOf("[/HTML_APPROVED]") + 50));
                                inputHtml = inputHtml.Replace(_tempInput, "");
                            }
                        }
                        break;
                    case "HTML_RATING":
                        if (inputHtml.Contains("[HTML_RATING]") && inputHtml.Contains("[/HTML_RATING]"))
                        {
                            // The rating block is kept only when ShowCommentsRating is on;
                            // otherwise a span is cut as in HTML_APPROVED.
                            if (_combinedNewsSettings.ShowCommentsRating)
                            {
                                inputHtml = inputHtml.Replace("[HTML_RATING]", "");
                                inputHtml = inputHtml.Replace("[/HTML_RATING]", "");
                            }
                            else
                            {
                                string _tempInput = string.Empty;
                                _tempInput = inputHtml.Substring(inputHtml.IndexOf("[HTML_RATING]"));
                                _tempInput = _tempInput.Substring(0, (_tempInput.IndexOf("[/HTML_RATING]") + 43));
                                inputHtml = inputHtml.Replace(_tempInput, "");
                            }
                        }
                        break;
                    case "HTML_USE_CAPTCHA":
                        // The captcha placeholder div is emitted only when CAPTCHA is enabled and
                        // a reCAPTCHA site key is configured.
                        if (_combinedNewsSettings.EnableCAPTCHA && !string.IsNullOrEmpty(_newsPortalSettings.GoogleRecaptchaSiteKey))
                        {
                            inputHtml = inputHtml.Replace("[HTML_USE_CAPTCHA]", "<div class=\"captchaWrapper\"></div>");
                        }
                        else
                        {
                            inputHtml = inputHtml.Replace("[HTML_USE_CAPTCHA]", "");
                        }

                        break;
                    case "HTML_SHOW_CAPTCHA":
                        // Uses the same enable test as HTML_USE_CAPTCHA; when it holds, only the
                        // markers are stripped.
                        if (_combinedNewsSettings.EnableCAPTCHA && !string.IsNullOrEmpty(_newsPortalSettings.GoogleRecaptchaSiteKey))
                        {
                            inputHtml = inputHtml.Replace("[HTML_SHOW_CAPTCHA]", "");
                            inputHtml = inputHtml.Replace("[/HTML_SHOW_CAPTCHA]", "");
                        }
                        else
                        {
                            string _tempInput = string.Empty;
                            _tempInput = inputHtml.Substring(inputHtml.IndexOf("[/HTML_SHOW_CAPTCHA]"));
                            _tempInput = _tempInput.Substring(0, (_tempInput.IndexOf("[HTML_SHOW_CAPTCHA]") + 44));
                            inputHtml = inputHtml.Replace(_tempInput, "");
                        }
                        break;

                    case "HTML_USE_GDPR":
                        // The GDPR block is kept, with its markers stripped, only when the
                        // compliance agreement setting is on.
                        if (_combinedNewsSettings.ShowCommentsGDPRComplianceAgreement)
                        {
                            inputHtml = inputHtml.Replace("[HTML_USE_GDPR]", "");
                            inputHtml = inputHtml.Replace("[/HTML_USE_GDPR]", "");
                        }
                        else
                        {
                            string _tempInput = string.Empty;
                            _tempInput = inputHtml.Substring(inputHtml.IndexOf("[/HTML_USE_GDPR]"));
                            _tempInput = _tempInput.Substring(0, (_tempInput.IndexOf("[HTML_USE_GDPR]") + 52));
                            inputHtml = inputHtml.Replace(_tempInput, "");
                        }
                        break;

                    default:
                        // WB_ACCESS_ keys are resolved from the resource file, and a non-empty
                        // result replaces its bracketed token.
                        if (locKey.StartsWith("WB_ACCESS_"))
                        {
                            string outKey = locKey.Substring(locKey.IndexOf("]") + 1);

                            string result = DotNetNuke.Services.Localization.Localization.GetString(outKey, _resourceFile);
                            if (!string.IsNullOrEmpty(result))
                            {
                                // Privacy and terms page URL tokens inside the localized text are
                                // filled in before it is inserted.
                                Tokens.TokenReplace.ReplaceDNNPrivacyPageUrlToken(ref result, _portalSettings);
                                Tokens.TokenReplace.ReplaceDNNTermsPageUrlToken(ref result, _portalSettings);
                                inputHtml = inputHtml.Replace("[WB_ACCESS_" + outKey + "]", result);
                            }
                        }
                        else if (locKey.StartsWith("DATE_FORMAT_"))
                        {
                            // DATE_FORMAT_ tokens are formatted from the comment's DateAdded
                            // through StringHelpers.
                            StringHelpers.ReplaceTokenWithDateFormat("[DATE_FORMAT_", "]", ref inputHtml, comment.DateAdded);
                        }

                        break;
                }
            }
            return inputHtml;
        }
        #endregion
    }

    #endregion
}
