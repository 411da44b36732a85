/*
 * Expands the module's placeholder tokens in article, summary and comment HTML templates into
 * finished markup, through static methods that take a template string and either return the
 * rewritten text or update it through a ref parameter. Most replacers follow one pattern: find a
 * token start, find the next end marker after it, build replacement text from arguments or data
 * lookups, swap it in, then search again until no start remains. Query-string expressions run in
 * two phases, conditional blocks before plain value insertion, and a separate cleanup drops any
 * blocks still left. ReplaceSummaryToken runs the gallery, document and link replacers over the
 * summary before inserting it, and the gallery replacer calls ResizeGalleryImage when a resized
 * image file is missing on disk.
 */
using System;
using System.Data;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Collections.Specialized;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using System.Web;
using System.Web.Configuration;
using System.Web.UI;
using System.Web.UI.WebControls;
using DotNetNuke;
using DotNetNuke.Security.Roles;
using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Users;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Host;
using DotNetNuke.Security;
using EvriRen.Modules.LanraVexNews.FrameworkHelpers;
using System.IO.Compression;
using EvriRen.Modules.LanraVexNews.Documents;
using EvriRen.Modules.LanraVexNews.CommonHelper;
using System.Web.UI.HtmlControls;
using System.Xml.Linq;
using Newtonsoft.Json;

namespace EvriRen.Modules.LanraVexNews.Tokens
{
    /// <summary>
    /// Holds no instance state; the only shared values are the three delimiter fields below, and
    /// the token texts themselves come from StringHelpers, so changing a token's spelling means
    /// changing it there.
    /// </summary>
    public static class TokenReplace
    {
        /// <summary>
        /// Opening marker of a query-string expression; both replacer phases and the cleanup search
        /// for it with OrdinalIgnoreCase, so it matches in any letter case.
        /// </summary>
        private static string QueryStringExpPrefix = "$qse|";
        /// <summary>
        /// Start of the closing token that ends a conditional query-string block; the first
        /// occurrence at or after an expression's prefix is taken as that block's end.
        /// </summary>
        private static readonly string TokenizedExpStart = "{|";
        /// <summary>
        /// End marker shared by the opening expression and the closing token; the text between the
        /// prefix and its first occurrence is the expression body, and in the plain phase that body
        /// is the query-string key.
        /// </summary>
        private static readonly string TokenizedExpEnd = "|}";
        /// <summary>
        /// Fills one comment's template with its author name and email, profile URL, date tokens,
        /// text and avatar, each replaced only when its token is present; returns an empty string
        /// for a null or empty template, otherwise the rewritten template.
        /// </summary>
        public static string Comment(PortalSettings portalSettings, SettingsController.NewsModuleSettings newsModuleSettings, 
            Comments.Comment comment, string htmlTemplate, string commentsResxFile)
        {
            if (String.IsNullOrEmpty(htmlTemplate))
                return String.Empty;

            // The user lookup runs only when the author or author-email token actually appears in
            // the template.
            if (htmlTemplate.Contains(StringHelpers.CommentAuthorToken) || htmlTemplate.Contains(StringHelpers.CommentAuthorEmailToken))
            {
                UserInfo userInfo = new DotNetNuke.Entities.Users.UserController().GetUser(comment.PortalID, comment.UserID);
                // A registered author needs both a found user and a UserID other than -1; with
                // UserID -1 the comment's own anonymous name and commenter email are used even if
                // the lookup returned a user.
                if (userInfo != null && comment.UserID != -1)
                {
                    htmlTemplate = htmlTemplate.Replace(StringHelpers.CommentAuthorToken, userInfo.DisplayName);
                    htmlTemplate = htmlTemplate.Replace(StringHelpers.CommentAuthorEmailToken, userInfo.Email);
                }
                else
                {
                    htmlTemplate = htmlTemplate.Replace(StringHelpers.CommentAuthorToken, comment.AnonymName);
                    htmlTemplate = htmlTemplate.Replace(StringHelpers.CommentAuthorEmailToken, comment.CommentersEmail);
                }
            }
            if (htmlTemplate.Contains(StringHelpers.CommentAuthorProfileUrlToken))
            {
                // Built from comment.UserID without the anonymous check above, so a comment with
                // UserID -1 still gets a profile URL for that id.
                htmlTemplate = htmlTemplate.Replace(StringHelpers.CommentAuthorProfileUrlToken, Globals.UserProfileURL(comment.UserID));
            }
            // Converted from UTC once with the portal's settings and reused for both the combined
            // date-time token and the formatted date tokens below.
            DateTime replaceDate = DateTimeHelper.ConvertDateTimeFromUTC(comment.DateAdded, portalSettings, null);
            if (htmlTemplate.Contains(StringHelpers.CommentDateTimeToken))
            {
                htmlTemplate = htmlTemplate.Replace(StringHelpers.CommentDateTimeToken, replaceDate.ToShortDateString() + StringHelpers.DateTimeSeparator + replaceDate.ToShortTimeString());
            }
            // Runs without a Contains check because the helper receives the template by ref and
            // handles any date-format tokens itself, using the same converted date.
            StringHelpers.ReplaceTokenWithDateFormat(StringHelpers.CommentDateFormatToken, StringHelpers.EndTokenWithNumber, ref htmlTemplate, replaceDate);
            if (htmlTemplate.Contains(StringHelpers.CommentTextToken))
            {
                string strText = string.Empty;
                // A deleted comment shows the localized text for CommentDeletedResourceKey from
                // commentsResxFile instead of its stored text.
                if (comment.IsDeleted)
                {
                    strText = DotNetNuke.Services.Localization.Localization.GetString(StringHelpers.CommentDeletedResourceKey, commentsResxFile);
                }
                else
                {
                    // The stored text is HTML-decoded and wrapped in the comment text start and
                    // end markup before line endings are converted.
                    strText = StringHelpers.CommentTextStart + HttpUtility.HtmlDecode(comment.CommentText) + StringHelpers.CommentTextEnd;
                    // Environment.NewLine is converted first, then the three other newline
                    // variants, each becoming StringHelpers.LineBreakTag.
                    strText = strText.Replace(Environment.NewLine, StringHelpers.LineBreakTag);
                    strText = strText.Replace(StringHelpers.NewLineVariant1, StringHelpers.LineBreakTag).Replace(StringHelpers.NewLineVariant2, StringHelpers.LineBreakTag).Replace(StringHelpers.NewLineVariant3, StringHelpers.LineBreakTag);
                }
                htmlTemplate = htmlTemplate.Replace(StringHelpers.CommentTextToken, strText);
            }
            if (htmlTemplate.Contains(StringHelpers.CommentAvatarToken))
            {
                // The hashed-email avatar is used when the module setting selects GravatarProvider
                // and also for every comment with UserID -1, whatever the setting.
                if (newsModuleSettings.CommentsAvatarProvider == StringHelpers.GravatarProvider || comment.UserID == -1)
                {
                    // The commenter email is trimmed, hashed with
                    // FormsAuthentication.HashPasswordForStoringInConfigFile in
                    // GravatarHashFormat, then trimmed and lower-cased before going into
                    // GravatarUrlFormat; CommentersEmail has to be non-null on this path because
                    // Trim is called on it.
                    string imgGravHash = System.Web.Security.FormsAuthentication.HashPasswordForStoringInConfigFile(comment.CommentersEmail.Trim(),
                        StringHelpers.GravatarHashFormat).Trim().ToLower();
                    htmlTemplate = htmlTemplate.Replace(StringHelpers.CommentAvatarToken, StringHelpers.AvatarImageStart + String.Format(StringHelpers.GravatarUrlFormat, imgGravHash) + StringHelpers.AvatarImageEnd);
                }
                else
                {
                    // Registered users otherwise get the portal's profile picture handler URL,
                    // with comment.PortalID and comment.UserID appended after the portal and user
                    // parameter texts.
                    htmlTemplate = htmlTemplate.Replace(StringHelpers.CommentAvatarToken, StringHelpers.AvatarImageStart + ProfilePictureHandler.GetProfilePictureHandler() + StringHelpers.ProfilePicturePortalParam + comment.PortalID + StringHelpers.ProfilePictureUserParam + comment.UserID + StringHelpers.ProfilePictureEnd);
                }
            }
            return htmlTemplate;
        }

        /// <summary>
        /// Replaces the {|qe:id|} themplate in the article content and summary
        /// </summary>
        /// <param name="template"></param>
        /// <param name="queryString"></param>
        /// <returns></returns>
        public static string QueryStringExpressionReplacer(string template, NameValueCollection queryString)
        {
            // Phase one handles conditional blocks, written as prefix, key, delimiter, condition,
            // delimiter, expected value and end marker, paired with the next closing token.
            // RemoveOnlyAsPairTokensCaseInsensitive is applied when the condition holds and
            // RemovePartTokensCaseInsensitive when it fails; expressions with no delimiter in
            // their body are left for phase two.
            int queryStringExpression = template.IndexOf(QueryStringExpPrefix, StringComparison.OrdinalIgnoreCase);
            // Counts passes rather than recursion; the cap of 1000 ends the loop even when a pass
            // leaves the same expression in place at the same index.
            int recursionCount = 0;
            while (queryStringExpression != -1 && recursionCount < 1000)
            {
                bool tryToFindNext = true;

                // Searching for the end marker from the prefix position ties each expression to
                // the first end marker after it.
                int tokenEndIndex = template.IndexOf(TokenizedExpEnd, queryStringExpression);
                if (tokenEndIndex > -1)
                {
                    // token runs from the prefix through the first character of the end marker; it
                    // and expEndToken are the two texts handed to the removal helpers.
                    string token = template.Substring
                        (queryStringExpression, tokenEndIndex + 1 - queryStringExpression);

                    // The closing token is simply the first TokenizedExpStart at or after this
                    // expression, so a block must not contain another block's closing token before
                    // its own.
                    int nxpEndIndex = template.IndexOf(TokenizedExpStart, queryStringExpression, StringComparison.OrdinalIgnoreCase);
                    if (nxpEndIndex > -1)
                    {
                        int nxpEndtokenEndIndex = template.IndexOf(TokenizedExpEnd, nxpEndIndex);
                        if (nxpEndtokenEndIndex > -1)
                        {
                            string expEndToken = template.Substring
                            (nxpEndIndex, nxpEndtokenEndIndex + 1 - nxpEndIndex);

                            // exp is the body between the prefix and the end marker; a body k D op
                            // D v, with D being PipeDelimitor, gives query k, condition op and
                            // expected v.
                            string exp = template.Substring(queryStringExpression + QueryStringExpPrefix.Length, tokenEndIndex - (queryStringExpression + QueryStringExpPrefix.Length));

                            // query is everything before the first delimiter and csv everything
                            // after it; csv is split again only at its first delimiter, so the
                            // expected value may itself contain delimiters.
                            if (exp.Contains(StringHelpers.PipeDelimitor))
                            {
                                string query = exp.Substring(0, exp.IndexOf(StringHelpers.PipeDelimitor));
                                string csv = exp.Remove(0, query.Length + 1);

                                if (csv.Contains(StringHelpers.PipeDelimitor))
                                {
                                    string condition = 
                                        csv.Substring(0, csv.IndexOf(StringHelpers.PipeDelimitor)).Trim();
                                    string expected = 
                                        csv.Substring(csv.IndexOf(StringHelpers.PipeDelimitor)+1).Trim();
                                    
                                    // Comparing against QueryStringEmptyValue turns the test into
                                    // a presence check: with QueryStringEqualsOperator the
                                    // condition holds when the key is missing, and with any other
                                    // operator it holds when the key is present.
                                    if(expected == StringHelpers.QueryStringEmptyValue)
                                    {
                                        if(condition == StringHelpers.QueryStringEqualsOperator)
                                        {
                                            // The key is lower-cased before the lookup, so it
                                            // matches only if the collection's key is lower case
                                            // or the collection compares keys case-insensitively.
                                            if (queryString[query.ToLower()] == null)
                                            {
                                                StringHelpers.RemoveOnlyAsPairTokensCaseInsensitive(token, expEndToken, ref template);
                                            }
                                            else
                                            {
                                                StringHelpers.RemovePartTokensCaseInsensitive(token, expEndToken, ref template);
                                            }
                                        }
                                        else
                                        {
                                            if (queryString[query.ToLower()] == null)
                                            {
                                                StringHelpers.RemovePartTokensCaseInsensitive(token, expEndToken, ref template);
                                            }
                                            else
                                            {
                                                StringHelpers.RemoveOnlyAsPairTokensCaseInsensitive(token, expEndToken, ref template);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // For a real expected value a missing key counts as a
                                        // failed condition; otherwise QueryStringExpressionsHelper
                                        // compares the current value with the expected one using
                                        // the condition text and reports ExpressionResult.
                                        if (queryString[query.ToLower()] != null)
                                        {
                                            QueryStringExpressionsHelper queryStringExpressionsHelper =
                                                new QueryStringExpressionsHelper(query, condition, 
                                                queryString[query.ToLower()], expected);

                                            if (queryStringExpressionsHelper.ExpressionResult)
                                            {
                                                StringHelpers.RemoveOnlyAsPairTokensCaseInsensitive(token, expEndToken, ref template);
                                            }
                                            else
                                            {
                                                StringHelpers.RemovePartTokensCaseInsensitive(token, expEndToken, ref template);
                                            }
                                        }
                                        else
                                        {
                                            StringHelpers.RemovePartTokensCaseInsensitive(token, expEndToken, ref template);
                                        }
                                    }
                                }
                                // Set for any body containing a delimiter, even when csv has no
                                // second one, so the next search restarts at the same index;
                                // progress then depends on the helpers having changed the text
                                // there, and the 1000-pass cap bounds it otherwise.
                                tryToFindNext = false;
                            }
                        }
                    }
                }
                // Without a processed expression the search moves past this prefix, so a
                // delimiter-free expression, or one lacking an end marker or closing token, is
                // skipped and stays for phase two.
                if(tryToFindNext)
                    queryStringExpression = template.IndexOf(QueryStringExpPrefix, queryStringExpression + QueryStringExpPrefix.Length, StringComparison.OrdinalIgnoreCase);
                else
                    queryStringExpression = template.IndexOf(QueryStringExpPrefix, queryStringExpression, StringComparison.OrdinalIgnoreCase);
                recursionCount++;
            }

            // Phase two restarts from the beginning and treats each remaining expression body as a
            // plain query-string key, replacing the expression with the HTML-encoded value or
            // removing it when the key is absent.
            queryStringExpression = template.IndexOf(QueryStringExpPrefix, StringComparison.OrdinalIgnoreCase);
            recursionCount = 0;
            while (queryStringExpression != -1 && recursionCount < 1000)
            {
                bool tryToFindNext = true;

                int tokenEndIndex = template.IndexOf(TokenizedExpEnd, queryStringExpression);
                if (tokenEndIndex > -1)
                {
                    // Unlike phase one the key is used exactly as written, without lower-casing.
                    string key = template.Substring(queryStringExpression + QueryStringExpPrefix.Length, tokenEndIndex - (queryStringExpression + QueryStringExpPrefix.Length));
                    if (queryString[key] == null)
                    {
                        // Removal covers the span from the prefix to the end marker found for it;
                        // when a value exists it is inserted at that same index.
                        template = template.Remove(queryStringExpression, (tokenEndIndex + 1) - queryStringExpression);
                    }
                    else
                    {
                        template = template.Remove(queryStringExpression, (tokenEndIndex + 1) - queryStringExpression);
                        // HtmlEncode stops characters in the query-string value from being read as
                        // markup in the output.
                        template = template.Insert(queryStringExpression, HttpUtility.HtmlEncode(queryString[key]));
                    }
                    // The expression text has just been removed, so searching again from the same
                    // index finds the next expression rather than this one.
                    tryToFindNext = false;
                }

                // Only a prefix with no end marker after it advances past the prefix; such text
                // stays in the template.
                if (tryToFindNext)
                    queryStringExpression = template.IndexOf(QueryStringExpPrefix, queryStringExpression + QueryStringExpPrefix.Length, StringComparison.OrdinalIgnoreCase);
                else
                    queryStringExpression = template.IndexOf(QueryStringExpPrefix, queryStringExpression, StringComparison.OrdinalIgnoreCase);
                recursionCount++;
            }
            return template;
        }

        /// <summary>
        /// Clean up the {|exp|} template in the article content and summary
        /// </summary>
        /// <param name="template"></param>
        public static void QueryStringExpressionCleanUp(ref string template)
        {
            // Removes every conditional block still present after replacement by applying
            // RemovePartTokens, the case-sensitive helper, to each prefix and its next closing
            // token, using the same pairing rule as phase one of QueryStringExpressionReplacer.
            int queryStringExpression = template.IndexOf(QueryStringExpPrefix, StringComparison.OrdinalIgnoreCase);
            int recursionCount = 0;
            // Each pass moves past the current prefix whatever happened, so the loop ends when no
            // prefix remains beyond that point or after 1000 passes.
            while (queryStringExpression != -1 && recursionCount < 1000)
            {
                int tokenEndIndex = template.IndexOf(TokenizedExpEnd, queryStringExpression);
                if (tokenEndIndex > -1)
                {
                    string token = template.Substring
                        (queryStringExpression, tokenEndIndex + 1 - queryStringExpression);

                    int nxpEndIndex = template.IndexOf(TokenizedExpStart, queryStringExpression, StringComparison.OrdinalIgnoreCase);
                    if (nxpEndIndex > -1)
                    {
                        int nxpEndtokenEndIndex = template.IndexOf(TokenizedExpEnd, nxpEndIndex);
                        if (nxpEndtokenEndIndex > -1)
                        {
                            string expEndToken = template.Substring
                            (nxpEndIndex, nxpEndtokenEndIndex + 1 - nxpEndIndex);
                            StringHelpers.RemovePartTokens(token, expEndToken, ref template);
                        }
                    }
                }
                queryStringExpression = template.IndexOf(QueryStringExpPrefix, queryStringExpression + QueryStringExpPrefix.Length, StringComparison.OrdinalIgnoreCase);
                recursionCount++;
            }
        }

        /// <summary>
        /// Replaces the token {|Categories|} by the category's HTMLDescription or category's image token
        /// </summary>
        /// <param name="OutputHtml"></param>
        /// <param name="ModuleID"></param>
        /// <param name="categoryLinkClass"></param>
        /// <param name="categories"></param>
        /// <param name="diPortalSharing"></param>
        /// <param name="ApplicationPath"></param>
        public static void Categories(ref string OutputHtml, int ModuleID, EvriRen.Modules.LanraVexNews.Categories.CategoryLink categoryLinkClass, List<Article.Category> categories, Dictionary<int, EvriRen.Modules.LanraVexNews.Common.View.SharingInfo> diPortalSharing, string ApplicationPath)
        {
            // Each pass handles the first remaining Categories token and then searches again from
            // the start, so every branch must remove that token from OutputHtml for the loop to
            // move on.
            int CategoriesTokenPosition = OutputHtml.IndexOf(StringHelpers.CategoriesToken);
            while (CategoriesTokenPosition != -1)
            {
                // The token ends at the first end marker after its start, and Token runs through
                // that marker's first character; without an end marker the method stops and leaves
                // the token in place.
                int ClosingCharacterPosition = OutputHtml.IndexOf(StringHelpers.EndTokenWithNumber, CategoriesTokenPosition);
                if (ClosingCharacterPosition == -1)
                    return;
                string Token = OutputHtml.Substring(CategoriesTokenPosition, ClosingCharacterPosition + 1 - CategoriesTokenPosition);

                // With no categories the current token is replaced by nothing and the method
                // returns at once, so any other Categories token with different parameters stays
                // in the output.
                if (categories.Count == 0)
                {
                    OutputHtml = OutputHtml.Replace(Token, String.Empty);
                    return;
                }
                else
                {
                    // Whether the token asks for category images is worked out once here and
                    // steers the plain and linked branches below.
                    bool isImageToken = Token.Contains(StringHelpers.CategoryImageParam);
  
                    // The description form inserts a single category's HTMLDescription: the last
                    // one when the token carries CategoryLastParam in any letter case, otherwise
                    // the first.
                    if (Token.Contains(StringHelpers.CategoryDescriptionParam))
                    {
                        if (Token.IndexOf(StringHelpers.CategoryLastParam, StringComparison.OrdinalIgnoreCase) != -1)
                        {
                            OutputHtml = OutputHtml.Replace(Token, categories.Last().HTMLDescription);
                        }
                        else
                        {
                            OutputHtml = OutputHtml.Replace(Token, categories[0].HTMLDescription);
                        }
                    }
                    else if (Token.Contains(StringHelpers.CategoryImageReplaceParam))
                    {
                        if (Token.IndexOf(StringHelpers.CategoryLastParam, StringComparison.OrdinalIgnoreCase) != -1)
                        {
                            categories.Last().ImageTokenReplace(ref OutputHtml, StringHelpers.CategoriesToken, ModuleID, diPortalSharing, ApplicationPath);
                        }
                        else
                        {
                            categories[0].ImageTokenReplace(ref OutputHtml, StringHelpers.CategoriesToken, ModuleID, diPortalSharing, ApplicationPath);
                        }
                    }
                    else
                    {
                        // The list form builds imageTokenResult from the category list, starting
                        // with DefaultCategorySeparator as the separator.
                        string strReplaceWith = String.Empty;
                        string strSeparator = StringHelpers.DefaultCategorySeparator;
                        // The no-link check runs on the lower-cased token, while the other
                        // parameters are matched with case-sensitive Contains.
                        bool hasNoLink = Token.ToLowerInvariant().Contains(StringHelpers.CategoryNoLinkParam);
                        string imageTokenResult = string.Empty;
                        // Every no-link path below outputs only the last category, so no separator
                        // is needed.
                        if (hasNoLink)
                        {
                            strSeparator = string.Empty;
                        }
                        else if (Token.Contains(StringHelpers.CategorySeparatorParam))
                        {
                            // A custom separator is read from 11 characters past where
                            // CategorySeparatorParam starts up to the next double quote, so the
                            // token must contain a double quote after the separator text.
                            strSeparator = Token.Substring(Token.IndexOf(StringHelpers.CategorySeparatorParam) + 11);
                            strSeparator = strSeparator.Substring(0, strSeparator.IndexOf('"'));
                        }
                        // The plain form writes names, colored spans or image markup without
                        // category links.
                        if (Token.Contains(StringHelpers.CategoryPlainParam))
                        {
                            if (hasNoLink)
                            {
                                // Plain no-link output uses only the last category in the list.
                                Article.Category categoryObj = categories.Last();   
                                if (isImageToken)
                                {
                                    // ImageTokenReplace works on a copy of the token so OutputHtml
                                    // is untouched; a non-empty result becomes the output,
                                    // otherwise imageTokenResult stays empty.
                                    strReplaceWith = Token;
                                    categories.Last().ImageTokenReplace(ref strReplaceWith, StringHelpers.CategoriesToken, ModuleID, diPortalSharing, ApplicationPath);
                                    if (!string.IsNullOrEmpty(strReplaceWith))
                                    {
                                        imageTokenResult = strReplaceWith;
                                    }
                                }
                                else if (Token.Contains(StringHelpers.CategoryNameParam))
                                {
                                    imageTokenResult = HttpUtility.HtmlEncode(categoryObj.Name);
                                }
                                else
                                {
                                    // The default plain form is a span whose CSS class comes from
                                    // CleanCssClassName of the name and whose style carries the
                                    // attribute-encoded color, with the HTML-encoded name as its
                                    // text.
                                    imageTokenResult = StringHelpers.CategorySpanStart + StringHelpers.CleanCssClassName(categoryObj.Name) + StringHelpers.CategoryStyleAttribute + HttpUtility.HtmlAttributeEncode(categoryObj.Color) + StringHelpers.AttributeEnd + HttpUtility.HtmlEncode(categoryObj.Name) + StringHelpers.CategorySpanEnd;
                                }
                            }
                            else
                            {
                                // Without no-link every category is appended followed by the
                                // separator, so the result ends with one separator too many until
                                // the trim below.
                                foreach (Article.Category category in categories)
                                {
                                    if (isImageToken)
                                    {
                                        strReplaceWith = Token;
                                        category.ImageTokenReplace(ref strReplaceWith, StringHelpers.CategoriesToken, ModuleID, diPortalSharing, ApplicationPath);
                                        if (!string.IsNullOrEmpty(strReplaceWith))
                                        {
                                            // Image markup from ImageTokenReplace is wrapped with
                                            // the image start, a title attribute holding the
                                            // encoded category name, and the image end.
                                            strReplaceWith = StringHelpers.CategoryImageStart + strReplaceWith + StringHelpers.CategoryImageTitle + HttpUtility.HtmlAttributeEncode(category.Name) + StringHelpers.CategoryImageEnd;
                                        }
                                        imageTokenResult += StringHelpers.CategorySpanStart + StringHelpers.CleanCssClassName(category.Name) + StringHelpers.CategoryStyleAttribute + HttpUtility.HtmlAttributeEncode(category.Color) + StringHelpers.AttributeEnd + HttpUtility.HtmlEncode(category.Name) + strReplaceWith + StringHelpers.CategorySpanEnd + strSeparator;
                                    }
                                    else if (Token.Contains(StringHelpers.CategoryNameParam))
                                    {
                                        imageTokenResult = imageTokenResult + HttpUtility.HtmlEncode(category.Name) + strSeparator;
                                    }
                                    else
                                    {
                                        imageTokenResult += StringHelpers.CategorySpanStart + StringHelpers.CleanCssClassName(category.Name) + StringHelpers.CategoryStyleAttribute + HttpUtility.HtmlAttributeEncode(category.Color) + StringHelpers.AttributeEnd + HttpUtility.HtmlEncode(category.Name) + StringHelpers.CategorySpanEnd + strSeparator;
                                    }
                                }
                                // Drops the trailing separator: names A and B with separator ", "
                                // build "A, B, " and become "A, B"; the length check skips the
                                // trim when the result is no longer than the separator.
                                if (strSeparator.Length > 0 && imageTokenResult.Length > strSeparator.Length)
                                {
                                    imageTokenResult = imageTokenResult.Remove(imageTokenResult.Length - strSeparator.Length, strSeparator.Length);
                                }
                            }
                        }
                        else
                            if (hasNoLink)
                            {
                                // Color
                                if (Token.Contains(StringHelpers.CategoryColorParam))
                                {
                                    // The color form yields only the style attribute text with the
                                    // last category's encoded color, followed directly by whatever
                                    // comes after the token in the template.
                                    imageTokenResult = StringHelpers.CategoryStyleAttribute + HttpUtility.HtmlAttributeEncode(categories.Last().Color);
                                }
                                // Name
                                else if (Token.Contains(StringHelpers.CategoryNameParam))
                                {
                                    imageTokenResult = HttpUtility.HtmlEncode(categories.Last().Name);
                                }
                                else
                                {
                                    if (isImageToken)
                                    {
                                        strReplaceWith = Token;
                                        categories.Last().ImageTokenReplace(ref strReplaceWith, StringHelpers.CategoriesToken, ModuleID, diPortalSharing, ApplicationPath);
                                        if (!string.IsNullOrEmpty(strReplaceWith))
                                        {
                                            strReplaceWith = StringHelpers.CategoryImageStart + strReplaceWith + StringHelpers.CategoryImageTitle + HttpUtility.HtmlAttributeEncode(categories.Last().Name) + StringHelpers.CategoryImageEnd;
                                        }
                                    }
                                    // The linked single-category form lets GetCategoryFullLink
                                    // build the anchor, passing the image flag and the wrapped
                                    // image markup, which stays empty when the token is not an
                                    // image token.
                                    imageTokenResult = categoryLinkClass.GetCategoryFullLink(categories.Last(), isImageToken, strReplaceWith);
                                }
                            }
                            else
                            {
                                // The linked list form repeats the same per-category image
                                // handling and appends either the encoded name or the full link,
                                // each followed by the separator.
                                foreach (Article.Category category in categories)
                                {
                                    if (isImageToken)
                                    {
                                        strReplaceWith = Token;
                                        category.ImageTokenReplace(ref strReplaceWith, StringHelpers.CategoriesToken, ModuleID, diPortalSharing, ApplicationPath);
                                        if (!string.IsNullOrEmpty(strReplaceWith))
                                        {
                                            strReplaceWith = StringHelpers.CategoryImageStart + strReplaceWith + StringHelpers.CategoryImageTitle + HttpUtility.HtmlAttributeEncode(category.Name) + StringHelpers.CategoryImageEnd;
                                        }
                                    }
                                    
                                    if (Token.Contains(StringHelpers.CategoryNameParam))
                                    {
                                        imageTokenResult = imageTokenResult + HttpUtility.HtmlEncode(category.Name) + strSeparator;
                                    }
                                    else
                                    {
                                        imageTokenResult += categoryLinkClass.GetCategoryFullLink(category, isImageToken, strReplaceWith) + strSeparator;
                                    }
                                }
                                // Same trailing-separator trim as the plain list.
                                if (strSeparator.Length > 0 && imageTokenResult.Length > strSeparator.Length)
                                {
                                    imageTokenResult = imageTokenResult.Remove(imageTokenResult.Length - strSeparator.Length, strSeparator.Length);
                                }
                            }
                        // String.Replace swaps every occurrence of this exact token text at once,
                        // so identical tokens cost one pass.
                        OutputHtml = OutputHtml.Replace(Token, imageTokenResult);
                    }
                }
                // The search restarts from index zero because the replacement shifted all
                // positions after the token.
                CategoriesTokenPosition = OutputHtml.IndexOf(StringHelpers.CategoriesToken);
            }
        }

        /// <summary>
        /// Replaces the {image wdh:200|hgt:100|mode:C|qlt:90|png:True|jpg:False|} token in article content and in the summary
        /// </summary>
        /// <param name="contentText"></param>
        /// <param name="portalId"></param>
        /// <param name="ArticleID"></param>
        /// <param name="SelectedLang"></param>
        /// <param name="ModulePath"></param>
        /// <param name="portalHomePath"></param>
        /// <returns></returns>
        public static void ReplaceGalleryToken(ref string contentText, PortalSettings portalSettings, int ArticleID, string SelectedLang, string ModulePath, string portalHomePath, string EDGPlaceHolder, bool createWebp = false, int webpQuality = 95)
        {
            // Any exception from the parsing or media handling below is logged through
            // DataAccess.LogException and ends the replacement, leaving the failing token and
            // later ones unreplaced while earlier replacements remain.
            try
            {
                // The loop runs while both a gallery start and an end marker occur anywhere in the
                // text; each branch replaces GalleryTokenStart plus strFindToken plus the end
                // marker, which is what lets the loop move on.
                while (contentText.Contains(StringHelpers.GalleryTokenStart) && contentText.Contains(StringHelpers.EndTokenWithNumber))
                {
                    string singleImageUrl = string.Empty;
                    // strFindToken is the parameter text starting a fixed 16 characters after the
                    // start token's position and ending before the first end marker after that
                    // point.
                    string strFindToken = contentText.Substring(contentText.IndexOf(StringHelpers.GalleryTokenStart) + 16);
                    strFindToken = strFindToken.Substring(0, strFindToken.IndexOf(StringHelpers.EndTokenWithNumber));
                    // strFindTokenFull keeps the text from the start token through the end
                    // marker's first character, and is what ResizeGalleryImage re-parses.
                    string strFindTokenFull = contentText.Substring(contentText.IndexOf(StringHelpers.GalleryTokenStart));
                    strFindTokenFull = strFindTokenFull.Substring(0, strFindTokenFull.IndexOf(StringHelpers.EndTokenWithNumber) + 1);

                    // Parameters are positional: part 0 is the media id, parts 2 and 4 are copied
                    // raw into the image size placeholders, and parts 17 and 18 hold the
                    // navigate-URL flag and URL, so a token with fewer than 19 parts throws at one
                    // of those lookups and is caught by the outer handler.
                    string[] strParams = strFindToken.Split('|');
                    int mediaID = 0;
                    // A non-numeric media id removes the token.
                    if (int.TryParse(strParams[0], out mediaID))
                    {
                        GalleryMedia objMedia = GalleryDataAccess.LoadSingleMediaWithInfo(mediaID, SelectedLang);
                        // PictureID 0 is treated as media not found; the token is removed and the
                        // loop continues with the next one.
                        if (objMedia.PictureID == 0)
                        {
                            contentText = contentText.Replace(StringHelpers.GalleryTokenStart + strFindToken + StringHelpers.EndTokenWithNumber, "");
                            continue;
                        }

                        // Defaults used when the token gives no valid width or height; lightbox,
                        // title and description start off.
                        int width = 150;
                        int height = 150;
                        bool enableLightBox = false;
                        bool showTitle = false;
                        bool showDescription = false;
                        bool boolValue = false;
                        int value = 0;
                        string cssClassToken = string.Empty;
                        bool useDefaultSocialMediaButtonsInLigthBox = false;

                        // Names and values alternate: each part is tested as a name and the part
                        // after it as its value, so parts [7, W, 300, H, 200], with W matching
                        // GalleryWidthParam and H matching GalleryHeightParam, give width 300 and
                        // height 200. Names match by Contains on the lower-cased part, the first
                        // matching branch wins, and a value that fails to parse keeps the default.
                        for (int i = 0; i < strParams.Length - 1; i++)
                        {
                            if (strParams[i].ToLower().Contains(StringHelpers.GalleryLightBoxParam) && bool.TryParse(strParams[i + 1], out boolValue))
                                enableLightBox = boolValue;
                            else if (strParams[i].ToLower().Contains(StringHelpers.GalleryWidthParam) && int.TryParse(strParams[i+1], out value))
                                width = value;
                            else if (strParams[i].ToLower().Contains(StringHelpers.GalleryHeightParam) && int.TryParse(strParams[i + 1], out value))
                                height = value;
                            else if (strParams[i].ToLower().Contains(StringHelpers.GalleryShowTitleParam) && bool.TryParse(strParams[i + 1], out boolValue))
                                showTitle = boolValue;
                            else if (strParams[i].ToLower().Contains(StringHelpers.GalleryShowDescriptionParam) && bool.TryParse(strParams[i + 1], out boolValue))
                                showDescription = boolValue;
                            else if (strParams[i].ToLower() == StringHelpers.GalleryCssClassParam)
                            {
                                cssClassToken = strParams[i + 1];
                            }
                        }
                        string navigateUrl = "";

                        // The alt and title text is HTML-encoded, falling back to the
                        // ImageMediaType text when the media has no title.
                        string altTitle = HttpUtility.HtmlEncode(string.IsNullOrEmpty(objMedia.Title) ? StringHelpers.ImageMediaType : objMedia.Title);
                        // smbItem is the lightbox item, serialized below into a data attribute
                        // with null properties omitted by jsonSettings.
                        var smbItem = SocialMediaBoxLiteController.GenerateSmbLightItem(objMedia, showTitle,
                            showDescription, "", portalHomePath);

                        JsonSerializerSettings jsonSettings = new JsonSerializerSettings
                        {
                            NullValueHandling = NullValueHandling.Ignore
                        };

                        // Attribute delimiters and quotes in the JSON are replaced with their
                        // escaped forms so the JSON can sit inside the data attribute value; with
                        // lightbox off the data attribute is left out entirely.
                        string htmlReplaceToken = StringHelpers.LightBoxLinkStart
                            + (enableLightBox ? StringHelpers.LightBoxDataAttribute + JsonConvert.SerializeObject(smbItem, Newtonsoft.Json.Formatting.None, jsonSettings)
                                                    .Replace(StringHelpers.AttributeDelimiter, StringHelpers.EscapedAttributeDelimiter)
                                                    .Replace(StringHelpers.QuoteCharacter, StringHelpers.EscapedQuoteCharacter) + StringHelpers.AttributeDelimiter : "")
                            + StringHelpers.LightBoxLinkTitle + altTitle + StringHelpers.LightBoxLinkEnd;

                        // Variant of the link used when a navigate URL is given; it carries the
                        // same optional lightbox data and a placeholder for the page URL.
                        string htmlReplaceTokenWithPageURL = StringHelpers.PageLinkStart
                            + (enableLightBox ? StringHelpers.LightBoxDataAttribute + JsonConvert.SerializeObject(smbItem, Newtonsoft.Json.Formatting.None, jsonSettings)
                                                    .Replace(StringHelpers.AttributeDelimiter, StringHelpers.EscapedAttributeDelimiter)
                                                    .Replace(StringHelpers.QuoteCharacter, StringHelpers.EscapedQuoteCharacter) + StringHelpers.AttributeDelimiter : "")
                            + StringHelpers.PageLinkEnd;

                        // Image-only variant used for images shown without lightbox and without an
                        // image URL link.
                        string htmlReplaceTokenWithImageURL = StringHelpers.ImageLinkStart + altTitle + StringHelpers.ImageLinkEnd;

                        // The paywall placeholder turns lightbox off and swaps the image and link
                        // templates for their paywall versions without JSON data; the page-URL
                        // variant stays as built above.
                        if (EDGPlaceHolder == StringHelpers.PAYWALLPLACEHOLDER)
                        { 
                            enableLightBox = false;

                            htmlReplaceTokenWithImageURL = StringHelpers.PaywallImageLinkStart + altTitle + StringHelpers.ImageLinkEnd;

                            htmlReplaceToken = StringHelpers.PaywallLightBoxLinkStart + altTitle + StringHelpers.LightBoxLinkEnd;
                        }

                        // When part 17 equals GalleryNavigateUrlFlag and part 18 is non-empty, the
                        // link template points to that URL; this runs after the paywall switch, so
                        // it also overrides the paywall link template.
                        if (strParams[17] == StringHelpers.GalleryNavigateUrlFlag && strParams[18] != "")
                        {
                            navigateUrl = strParams[18];
                            htmlReplaceToken = htmlReplaceTokenWithPageURL.Replace(StringHelpers.NavigateUrlPlaceholder, navigateUrl);
                        }

                        // Audio without lightbox replaces FileName with player markup sized by
                        // width, so from here on FileName holds HTML rather than a file name.
                        if (objMedia.MediaType == StringHelpers.AudioMediaType)
                        {
                            if (!enableLightBox)
                            {

                                // The source URL is UrlSchemePrefix plus the request's host server
                                // variable plus the lower-cased relative media path;
                                // AudioLocalInfo media uses the relative path with the file name's
                                // original case instead.
                                string htmlInfo = StringHelpers.UrlSchemePrefix + HttpContext.Current.Request.ServerVariables[StringHelpers.HostServerVariable] + GalleryIntegration.Common.MediaManipulation.GenerateRelativeMediaUrl(objMedia.FileName.ToLowerInvariant(), portalHomePath);
                                if (objMedia.Info == StringHelpers.AudioLocalInfo)
                                {
                                    htmlInfo = GalleryIntegration.Common.MediaManipulation.GenerateRelativeMediaUrl(objMedia.FileName, portalHomePath);
                                }

                                System.Text.StringBuilder strBldHtml = new System.Text.StringBuilder();

                                strBldHtml.AppendLine(
                                    StringHelpers.AudioWrapperStart
                                    + width + StringHelpers.AudioWrapperWidthEnd);

                                strBldHtml.AppendLine(StringHelpers.AudioSourceStart + htmlInfo + StringHelpers.AudioSourceEnd);

                                strBldHtml.AppendLine(StringHelpers.BlockEnd);

                                strBldHtml.AppendLine(StringHelpers.AudioWrapperEnd);

                                objMedia.FileName = strBldHtml.ToString();
                            }
                        }
                        else if (objMedia.MediaType == StringHelpers.VideoMediaType)
                        {
                            if (!enableLightBox)
                            {
                                // VideoFileInfo media gets the multi-line player whose source is
                                // built from VideoSourceStart, the request host, the lower-cased
                                // relative path, width and height; other videos get an embed.
                                if (objMedia.Info == StringHelpers.VideoFileInfo)
                                {
                                    StringBuilder STsb = new StringBuilder();

                                    STsb.AppendLine(StringHelpers.VideoPlayerLine1);

                                    STsb.AppendLine(StringHelpers.VideoPlayerLine2);

                                    STsb.AppendLine(StringHelpers.VideoPlayerLine3);

                                    STsb.AppendLine(StringHelpers.VideoPlayerLine4);

                                    STsb.AppendLine(StringHelpers.VideoPlayerLine5);

                                    STsb.AppendLine(StringHelpers.VideoPlayerLine6);

                                    STsb.AppendLine(StringHelpers.VideoPlayerLine7);

                                    STsb.AppendLine(StringHelpers.VideoSourceStart +
                                        HttpContext.Current.Request.ServerVariables[StringHelpers.HostServerVariable] +
                                        GalleryIntegration.Common.MediaManipulation.GenerateRelativeMediaUrl(objMedia.FileName.ToLowerInvariant(), portalHomePath) +
                                        StringHelpers.VideoSourceWidth +
                                        width + StringHelpers.VideoSourceHeight +
                                        height + StringHelpers.VideoSourceEnd);

                                    STsb.AppendLine(StringHelpers.VideoPlayerLine8);

                                    STsb.AppendLine(StringHelpers.VideoPlayerLine9);

                                    STsb.AppendLine(StringHelpers.BlockEnd);

                                    objMedia.FileName = STsb.ToString();
                                }
                                else
                                {

                                    StringBuilder STsb = new StringBuilder();
                                    // Any query string is cut from the file name before the media
                                    // URL is built.
                                    if (objMedia.FileName.Contains(StringHelpers.QueryStringMarker))
                                    {
                                        objMedia.FileName = objMedia.FileName.Remove(objMedia.FileName.IndexOf('?'));
                                    }

                                    // On the paywall path the absolute video URL is used with its
                                    // http and https scheme prefixes removed.
                                    if (EDGPlaceHolder == StringHelpers.PAYWALLPLACEHOLDER)
                                    {
                                        STsb.Append(StringHelpers.PaywallVideoStart + UrlHelper.GetResourceAbsoluteUrl(HttpContext.Current, GalleryIntegration.Common.MediaManipulation.GenerateRelativeMediaUrl(objMedia.FileName.ToLowerInvariant(), portalHomePath)).Replace(StringHelpers.HttpPrefix, "").Replace("https://", "") + StringHelpers.PaywallVideoEnd);
                                    }
                                    else
                                    {
                                        // Other videos get an embed that loads the player from
                                        // ModulePath, with the width and height written twice.
                                        STsb.Append(StringHelpers.VideoEmbedStart +
                                            width +
                                            StringHelpers.VideoEmbedHeight +
                                            height +
                                            StringHelpers.VideoEmbedPlayerPath +
                                            ModulePath +
                                            StringHelpers.VideoEmbedPlayerWidth +
                                            width +
                                            StringHelpers.VideoEmbedPlayerHeight +
                                            height +
                                            StringHelpers.VideoEmbedSource +
                                            GalleryIntegration.Common.MediaManipulation.GenerateRelativeMediaUrl(objMedia.FileName.ToLowerInvariant(), portalHomePath) +
                                            StringHelpers.VideoEmbedEnd);
                                    }

                                    objMedia.FileName = STsb.ToString();
                                }
                            }
                        }
                        else if (objMedia.MediaType == StringHelpers.EmbedMediaType)
                        {
                            // On the paywall path embed media with YouTubeInfo or VimeoInfo are
                            // rebuilt as the AmpYouTube or AmpVimeo markup around the extracted
                            // videoID; other embed media keep their code here.
                            if (EDGPlaceHolder == StringHelpers.PAYWALLPLACEHOLDER && objMedia.Info == StringHelpers.YouTubeInfo)
                            {
                                VideoIDSize vidCode = GalleryIntegration.Common.MediaManipulation.GetYouTubeCode(objMedia.FileName);
                                objMedia.FileName = StringHelpers.AmpYouTubeStart
                                    + vidCode.videoID +
                                    StringHelpers.AmpYouTubeEnd;
                            }
                            else if (EDGPlaceHolder == StringHelpers.PAYWALLPLACEHOLDER && objMedia.Info == StringHelpers.VimeoInfo)
                            {
                                VideoIDSize vidCode = GalleryIntegration.Common.MediaManipulation.GetVimeoCode(objMedia.FileName);
                                objMedia.FileName = StringHelpers.AmpVimeoStart
                                    + vidCode.videoID +
                                    StringHelpers.AmpVimeoEnd;
                            }
                            else if (!enableLightBox && objMedia.FileName.Contains(StringHelpers.WidthAttribute) && objMedia.FileName.Contains(StringHelpers.HeightAttribute))
                            {
                                // InsecureSchemePrefix occurrences in the embed code are replaced
                                // with UrlSchemePrefix.
                                if (objMedia.FileName.Contains(StringHelpers.InsecureSchemePrefix))
                                {
                                    objMedia.FileName = objMedia.FileName.Replace(StringHelpers.InsecureSchemePrefix, StringHelpers.UrlSchemePrefix);
                                }

                                // Width
                                string iWidth = objMedia.FileName.Substring(objMedia.FileName.IndexOf(StringHelpers.WidthAttribute) + 7);
                                iWidth = iWidth.Substring(0, iWidth.IndexOf('"'));
                                // The width value is read 7 characters past where WidthAttribute
                                // starts up to the next quote, and String.Replace then swaps every
                                // occurrence of that value text in the embed code, not only the
                                // attribute.
                                objMedia.FileName = objMedia.FileName.Replace(iWidth, width.ToString());

                                // Height
                                string iHeight = objMedia.FileName.Substring(objMedia.FileName.IndexOf(StringHelpers.HeightAttribute) + 8);
                                iHeight = iHeight.Substring(0, iHeight.IndexOf('"'));
                                // The height is read the same way, 8 characters past
                                // HeightAttribute, and the result is wrapped in EmbedWrapperStart
                                // and BlockEnd.
                                objMedia.FileName = StringHelpers.EmbedWrapperStart + objMedia.FileName.Replace(iHeight, height.ToString()) + StringHelpers.BlockEnd;
                            }
                        }

                        // title is the link markup around the media; it is built only for lightbox
                        // media or images, and for other media FileName already holds the final
                        // markup.
                        string title = string.Empty;
                        if (enableLightBox || objMedia.MediaType == StringHelpers.ImageMediaType)
                        {
                            title = "";

                            // Embed media link to the short embed URL followed by the size
                            // GetLightBoxSize derives from the embed code.
                            if (objMedia.MediaType == StringHelpers.EmbedMediaType)
                            {
                                title = htmlReplaceToken.Replace(StringHelpers.HrefPlaceholder, objMedia.ShortEmbedUrl + StringHelpers.GetLightBoxSize(objMedia.FileName));
                            }
                            else if (!strFindToken.ToLower().Contains(StringHelpers.GalleryNoImageUrlParam) && !string.IsNullOrEmpty(objMedia.ImageUrl))
                            {
                                // Set when the media has an image URL and the token lacks
                                // GalleryNoImageUrlParam; it keeps this link title for a
                                // non-lightbox image instead of the image-only variant.
                                useDefaultSocialMediaButtonsInLigthBox = true;
                                if (navigateUrl != "")
                                {
                                    title = htmlReplaceTokenWithPageURL.Replace(StringHelpers.HrefPlaceholder, navigateUrl);
                                }
                                else
                                {
                                    title = htmlReplaceToken.Replace(StringHelpers.HrefPlaceholder, objMedia.ImageUrl);
                                }
                                // GalleryTargetParam swaps the link's target attribute for the
                                // blank target.
                                if (strFindToken.ToLower().Contains(StringHelpers.GalleryTargetParam))
                                {
                                    title = title.Replace(StringHelpers.TargetAttribute, StringHelpers.BlankTargetAttribute);
                                }
                            }
                            else
                            {
                                // Otherwise the link points at the media's FileName.
                                title = htmlReplaceToken.Replace(StringHelpers.HrefPlaceholder, objMedia.FileName);
                            }

                            // Images get their final markup here; other lightbox media use their
                            // thumbnail in the else branch.
                            if (objMedia.MediaType == StringHelpers.ImageMediaType)
                            {
                                if (enableLightBox)
                                {
                                    // The stored file name becomes PictureID followed by the name
                                    // after the last PathSeparator, so PictureID 42 and a path
                                    // ending in photo.jpg give 42photo.jpg, resolved under
                                    // portalHomePath, GalleryImageFolder and the ArticleID folder.
                                    objMedia.FileName = objMedia.PictureID + objMedia.FileName.Substring(objMedia.FileName.LastIndexOf(StringHelpers.PathSeparator) + 1);
                                    string imgLink2 = objMedia.FileName;
                                    objMedia.FileName = UrlHelper.GetResourceAbsoluteUrl(HttpContext.Current, portalHomePath +
                                        StringHelpers.GalleryImageFolder + ArticleID + StringHelpers.PathSeparator + objMedia.FileName);

                                    //WEBP
                                    if (createWebp)
                                    {
                                        // With createWebp the src points at the same name with its
                                        // extension replaced by WebpExtension, whether or not that
                                        // file exists yet.
                                        imgLink2 = UrlHelper.GetResourceAbsoluteUrl(HttpContext.Current,
                                                portalHomePath + StringHelpers.GalleryImageFolder + ArticleID + StringHelpers.PathSeparator + System.IO.Path.GetFileNameWithoutExtension(imgLink2)) +
                                                StringHelpers.WebpExtension;
                                        objMedia.FileName = title.Replace(StringHelpers.ImageSrcPlaceholder, imgLink2);

                                        // A missing WebP file on disk triggers ResizeGalleryImage
                                        // with the full token and webpQuality.
                                        if (!System.IO.File.Exists(System.Web.Hosting.HostingEnvironment.MapPath(portalHomePath + StringHelpers.GalleryImageFolder + ArticleID + StringHelpers.PathSeparator + System.IO.Path.GetFileNameWithoutExtension(imgLink2)) + StringHelpers.WebpExtension))
                                        {
                                            ResizeGalleryImage(portalSettings, strFindTokenFull, ArticleID, webpQuality);
                                        }
                                    }
                                    else
                                    {
                                        objMedia.FileName = title.Replace(StringHelpers.ImageSrcPlaceholder, objMedia.FileName);
                                    }
                                    // Size placeholders take parts 2 and 4 of the token as raw
                                    // text, not the width and height parsed above.
                                    objMedia.FileName = objMedia.FileName.Replace(StringHelpers.ImageWidthPlaceholder, strParams[2]);
                                    objMedia.FileName = objMedia.FileName.Replace(StringHelpers.ImageHeightPlaceholder, strParams[4]);
                                }
                                else
                                {
                                    // Non-lightbox images use the image-only link unless an image
                                    // URL link was chosen above.
                                    if (!useDefaultSocialMediaButtonsInLigthBox) title = htmlReplaceTokenWithImageURL;
                                    // Same PictureID-plus-file-name naming as the lightbox path,
                                    // so both paths point at the same stored file.
                                    objMedia.FileName = string.Concat(objMedia.PictureID, objMedia.FileName.Substring(objMedia.FileName.LastIndexOf(StringHelpers.PathSeparator) + 1));
                                    // On the paywall path an existing file is opened as a Bitmap
                                    // so its real pixel width and height fill the size
                                    // placeholders; the using block disposes the bitmap.
                                    if (EDGPlaceHolder == StringHelpers.PAYWALLPLACEHOLDER && File.Exists(System.Web.Hosting.HostingEnvironment.MapPath(portalHomePath +
                                            StringHelpers.GalleryImageFolder + ArticleID + StringHelpers.PathSeparator + objMedia.FileName)))
                                    {
                                        using (System.Drawing.Bitmap bmp =
                                            new System.Drawing.Bitmap(
                                                System.Web.Hosting.HostingEnvironment.MapPath(portalHomePath + StringHelpers.GalleryImageFolder + ArticleID + StringHelpers.PathSeparator + objMedia.FileName)))
                                        {
                                            objMedia.FileName = title.Replace(
                                               StringHelpers.ImageSrcPlaceholder,
                                               UrlHelper.GetResourceAbsoluteUrl(HttpContext.Current,
                                                portalHomePath + StringHelpers.GalleryImageFolder + ArticleID + StringHelpers.PathSeparator + objMedia.FileName));

                                            objMedia.FileName = objMedia.FileName.Replace(StringHelpers.ImageWidthPlaceholder, bmp.Width.ToString());

                                            objMedia.FileName = objMedia.FileName.Replace(StringHelpers.ImageHeightPlaceholder, bmp.Height.ToString());
                                        }
                                    }
                                    else
                                    {
                                        // Otherwise the same WebP-or-original choice as the
                                        // lightbox path applies, with sizes again taken from parts
                                        // 2 and 4.
                                        var medialInfo = objMedia.FileName;
                                        if (createWebp)
                                        {
                                            singleImageUrl = UrlHelper.GetResourceAbsoluteUrl(HttpContext.Current, portalHomePath + StringHelpers.GalleryImageFolder + ArticleID + StringHelpers.PathSeparator + System.IO.Path.GetFileNameWithoutExtension(medialInfo)) + StringHelpers.WebpExtension;

                                            objMedia.FileName = title.Replace(StringHelpers.ImageSrcPlaceholder, singleImageUrl);

                                            //Convert
                                            if (!System.IO.File.Exists(System.Web.Hosting.HostingEnvironment.MapPath(portalHomePath + StringHelpers.GalleryImageFolder + ArticleID + StringHelpers.PathSeparator + System.IO.Path.GetFileNameWithoutExtension(medialInfo)) + StringHelpers.WebpExtension))
                                            {
                                                ResizeGalleryImage(portalSettings, strFindTokenFull, ArticleID, webpQuality);
                                            }

                                        }
                                        else
                                        {

                                            objMedia.FileName = title.Replace(
                                                StringHelpers.ImageSrcPlaceholder,
                                                UrlHelper.GetResourceAbsoluteUrl(HttpContext.Current,
                                                    portalHomePath + StringHelpers.GalleryImageFolder + ArticleID + StringHelpers.PathSeparator + objMedia.FileName));

                                        }

                                        objMedia.FileName = objMedia.FileName.Replace(StringHelpers.ImageWidthPlaceholder, strParams[2]);
                                        objMedia.FileName = objMedia.FileName.Replace(StringHelpers.ImageHeightPlaceholder, strParams[4]);
                                    }
                                }
                            }
                            else
                            {

                                // Non-image lightbox media show their thumbnail: ThumbUrl gets the
                                // PictureID-prefixed name like an image, and a WebP URL is used
                                // under createWebp, but no file is generated on this path.
                                objMedia.FileName = objMedia.ThumbUrl;
                                objMedia.FileName = string.Concat(objMedia.PictureID, objMedia.FileName.Substring(objMedia.FileName.LastIndexOf(StringHelpers.PathSeparator) + 1));
                                string imgThumbLink2 = objMedia.FileName;
                                objMedia.FileName = UrlHelper.GetResourceAbsoluteUrl(HttpContext.Current, portalHomePath + StringHelpers.GalleryImageFolder + ArticleID + StringHelpers.PathSeparator + objMedia.FileName);

                                //WEBP
                                if (createWebp)
                                {
                                    imgThumbLink2 = UrlHelper.GetResourceAbsoluteUrl(HttpContext.Current,
                                        portalHomePath + StringHelpers.GalleryImageFolder + ArticleID + StringHelpers.PathSeparator + System.IO.Path.GetFileNameWithoutExtension(imgThumbLink2)) +
                                        StringHelpers.WebpExtension;
                                    objMedia.FileName = title.Replace(StringHelpers.ImageSrcPlaceholder, imgThumbLink2);
                                }
                                else
                                {
                                    objMedia.FileName = title.Replace(StringHelpers.ImageSrcPlaceholder, objMedia.FileName);
                                }

                                objMedia.FileName = objMedia.FileName.Replace(StringHelpers.ImageWidthPlaceholder, strParams[2]);
                                objMedia.FileName = objMedia.FileName.Replace(StringHelpers.ImageHeightPlaceholder, strParams[4]);
                            }
                        }

                        // Any literal GalleryCssClassParam text left in the markup is replaced
                        // with the token's class value.
                        objMedia.FileName = objMedia.FileName.Replace(StringHelpers.GalleryCssClassParam, cssClassToken);

                        StringBuilder sb1 = new StringBuilder();
                        // The wrapper takes the class value; the item markup goes in through
                        // GalleryItemPlaceholder and is substituted after the captions are
                        // appended.
                        sb1.AppendLine(StringHelpers.GalleryWrapperStart + cssClassToken + StringHelpers.AttributeEnd);

                        // The item gets the lightbox class when lightbox is on and the default
                        // class when part 18, the navigate URL, is empty.
                        objMedia.FileName = StringHelpers.GalleryItemStart +
                            (enableLightBox ? StringHelpers.GalleryLightBoxClass : "") +
                            (strParams[18] == "" ? StringHelpers.GalleryDefaultClass : "") +
                            StringHelpers.AttributeEnd + objMedia.FileName + StringHelpers.BlockEnd;

                        sb1.AppendLine(StringHelpers.GalleryItemPlaceholder);

                        // Captions are written only off the paywall path and without a navigate
                        // URL; the title is HTML-encoded and sized to width, while the description
                        // is HTML-decoded.
                        if (EDGPlaceHolder != StringHelpers.PAYWALLPLACEHOLDER && strParams[18] == "")
                        {
                            if (showTitle && !string.IsNullOrEmpty(objMedia.Title))
                            {
                                sb1.AppendLine(StringHelpers.GalleryTitleStart + width.ToString() + StringHelpers.GalleryCaptionWidthEnd + HttpUtility.HtmlEncode(objMedia.Title) + StringHelpers.CommentTextEnd);
                            }
                            if (showDescription && !string.IsNullOrEmpty(objMedia.Description))
                            {
                                sb1.AppendLine(StringHelpers.GalleryDescriptionStart + width.ToString() + StringHelpers.GalleryCaptionWidthEnd + HttpUtility.HtmlDecode(objMedia.Description) + StringHelpers.BlockEnd);
                            }
                        }
                        sb1.AppendLine(StringHelpers.BlockEnd);

                        string source1 = sb1.ToString();

                        objMedia.FileName = source1.Replace(StringHelpers.GalleryItemPlaceholder, objMedia.FileName);

                        // Every identical occurrence of this token is replaced with the same
                        // markup.
                        contentText = contentText.Replace(StringHelpers.GalleryTokenStart
                            + strFindToken + StringHelpers.EndTokenWithNumber, objMedia.FileName);
                    }
                    else
                    {
                        contentText = contentText.Replace(StringHelpers.GalleryTokenStart
                            + strFindToken + StringHelpers.EndTokenWithNumber, "");
                    }
                }
            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, StringHelpers.ReplaceGalleryTokenLogSource, 1, portalSettings);
            }
        }

        /// <summary>
        /// Re-parses a full gallery token for the crop flag, width and height, loads the media
        /// record, and has NewsData produce the resized file for this article, cropping when the
        /// flag is set and resizing proportionally otherwise.
        /// </summary>
        private static void ResizeGalleryImage(PortalSettings portalSettings, string strFindTokenFull, int ArticleID, int webpQuality)
        {
            if (!strFindTokenFull.Contains(StringHelpers.GalleryTokenStart))
                return;

            // The article's folder under GalleryThumbnailFolder in the portal home is created
            // first if absent.
            if (!System.IO.Directory.Exists(portalSettings.HomeDirectoryMapPath + StringHelpers.GalleryThumbnailFolder + ArticleID))
            {
                System.IO.Directory.CreateDirectory(portalSettings.HomeDirectoryMapPath + StringHelpers.GalleryThumbnailFolder + ArticleID);
            }

            // Same fixed offset and end marker as ReplaceGalleryToken, so both methods read the
            // same parameter text.
            string strFindToken = strFindTokenFull.Substring(strFindTokenFull.IndexOf(StringHelpers.GalleryTokenStart) + 16);
            strFindToken = strFindToken.Substring(0, strFindToken.IndexOf(StringHelpers.EndTokenWithNumber));
            string[] strParams = strFindToken.Split('|');

            // enableLightBox here holds the value parsed after GalleryCropParam; width and height
            // default to 150 as in the caller.
            bool enableLightBox = false;
            int width = 150;
            int height = 150;

            int i = 0;
            // i tracks the position of val so the following part can be read as its value; the
            // empty catch blocks absorb the index error when a name is the last part, and a failed
            // TryParse writes false or 0 into its out argument.
            foreach (var val in strParams)
            {
                if (val.ToLower().Contains(StringHelpers.GalleryCropParam))
                {
                    try
                    {
                        bool.TryParse(strParams[i + 1], out enableLightBox);
                    }
                    catch { }
                }
                else if (val.ToLower().Contains(StringHelpers.GalleryWidthParam))
                {
                    try
                    {
                        int.TryParse(strParams[i + 1], out width);
                    }
                    catch { }
                }
                else if (val.ToLower().Contains(StringHelpers.GalleryHeightParam))
                {
                    try
                    {
                        int.TryParse(strParams[i + 1], out height);
                    }
                    catch { }
                }

                i++;
            }

            // Convert.ToInt32 throws on a non-numeric id; ReplaceGalleryToken only calls here
            // after int.TryParse accepted part 0 of the same text.
            int mediaID = System.Convert.ToInt32(strParams[0]);
            // Loaded with an empty language argument rather than the caller's language.
            GalleryMedia objMedia = GalleryDataAccess.LoadSingleMediaWithInfo(mediaID, "");
            string strOrignal = string.Empty;
            // Images resize their main file; other media resize their thumbnail.
            if (objMedia.MediaType == StringHelpers.ImageMediaType)
            {
                strOrignal = objMedia.FileName;
            }
            else
            {
                strOrignal = objMedia.ThumbUrl;
            }
            // newFile is part 0 of the token followed by the source's name after the last
            // PathSeparator.
            string newFile = strParams[0] + strOrignal.Substring(strOrignal.LastIndexOf(StringHelpers.PathSeparator) + 1);

            try
            {
                // A set crop flag selects SmartResizeAndCropWithParams, otherwise
                // ProportionalyResizeImageWithParams with ShrinkThumbProportional; exceptions are
                // swallowed, so a failure leaves the file missing and the caller's existence check
                // runs the resize again on a later call.
                if(enableLightBox)
                {
                    NewsData.SmartResizeAndCropWithParams(portalSettings.HomeDirectoryMapPath, portalSettings.HomeDirectory, newFile, width, height, ArticleID, 97, true, webpQuality);
                }
                else
                {
                    NewsData.ProportionalyResizeImageWithParams(portalSettings.HomeDirectoryMapPath, portalSettings.HomeDirectory, newFile, width, height, ArticleID, 0, 97, StringHelpers.ShrinkThumbProportional, false, true, webpQuality);
                }
            }
            catch { }
        }

        /// <summary>
        /// Replaces the {Document Name=pdf01.pdf} token in the article content
        /// </summary>
        /// <param name="contentText"></param>
        /// <param name="portalId"></param>
        /// <param name="moduleId"></param>
        /// <param name="TabID"></param>
        /// <param name="articleId"></param>
        /// <param name="modulePath"></param>
        /// <param name="userId"></param>
        public static void ReplaceDocumentToken(ref string contentText, int portalId, int moduleId, int articleId, string modulePath, int userId)
        {
            // Each pass handles the first document token; every branch replaces
            // DocumentTokenStart, the id text and the end marker, and each start token must have
            // an end marker after it for the id to be read.
            while (contentText.Contains(StringHelpers.DocumentTokenStart))
            {
                // The id is read from a fixed 21 characters past the token start up to the next
                // end marker.
                string strDocID = contentText.Substring(contentText.IndexOf(StringHelpers.DocumentTokenStart) + 21);
                strDocID = strDocID.Substring(0, strDocID.IndexOf(StringHelpers.EndTokenWithNumber));
                int docId = 0;
                // A non-numeric id, or a document not returned for userId (DocumentID 0 or less),
                // removes the token.
                if (int.TryParse(strDocID, out docId))
                {
                    Documents.ArticleDocumentShortData article = Documents.DocumentController.GetDocumentShortDataByDocumentID(docId, userId);
                    if (article.DocumentID > 0)
                    {
                        // The replacement is a link under modulePath carrying the portal, module,
                        // article and document ids, with the document's target and title.
                        contentText = contentText.Replace(
                            StringHelpers.DocumentTokenStart
                                + strDocID + StringHelpers.EndTokenWithNumber,
                            StringHelpers.DocumentLinkStart + modulePath +
                            StringHelpers.DocumentPortalParam + portalId +
                            StringHelpers.DocumentModuleParam + moduleId +
                            StringHelpers.DocumentArticleParam + articleId +
                            StringHelpers.DocumentIdParam + article.DocumentID +
                            StringHelpers.LinkTargetAttribute + article.Target + StringHelpers.AttributeEnd +
                            article.Title + StringHelpers.LinkEnd);
                    }
                    else
                    {
                        contentText = contentText.Replace(
                            StringHelpers.DocumentTokenStart
                                + strDocID + StringHelpers.EndTokenWithNumber, "");
                    }
                }
                else
                {
                    contentText = contentText.Replace(
                        StringHelpers.DocumentTokenStart
                            + strDocID + StringHelpers.EndTokenWithNumber, "");
                }

            }
        }

        /// <summary>
        /// Replaces the {Link Name=link01} token in the article content
        /// </summary>
        /// <param name="contentText"></param>
        /// <param name="PortalID"></param>
        /// <param name="ModuleID"></param>
        /// <param name="TabID"></param>
        /// <param name="ArticleID"></param>
        /// <param name="ModulePath"></param>
        /// <param name="SelectedLang"></param>
        /// <param name="UseFriendlyUrls"></param>
        public static void ReplaceLinkToken(ref string contentText, int PortalID, int ModuleID, int TabID, int ArticleID,
            string ModulePath, string SelectedLang, bool UseFriendlyUrls)
        {
            // Same loop shape as ReplaceDocumentToken with a fixed offset of 17; a non-numeric id
            // or a link not found (LinkID 0) removes the token.
            while (contentText.Contains(StringHelpers.LinkTokenStart))
            {
                string strLinkID = contentText.Substring(contentText.IndexOf(StringHelpers.LinkTokenStart) + 17);
                strLinkID = strLinkID.Substring(0, strLinkID.IndexOf(StringHelpers.EndTokenWithNumber));
                int linkId = 0;
                if (int.TryParse(strLinkID, out linkId))
                {
                    Link link = NewsLinksDB.GetArticleLink(linkId, ArticleID, SelectedLang);
                    if (link.LinkID != 0)
                    {
                        string linkUrl = string.Empty;
                        // Builds linkUrl by link type; a type not listed leaves it empty.
                        switch (link.Type)
                        {
                            case LinkType.CustomLink:
                                // Custom links join Protocol, ProtocolSeparator and URL.
                                linkUrl = link.Protocol +
                                    StringHelpers.ProtocolSeparator + link.URL;
                                break;
                            case LinkType.Page:
                                // Page links navigate to TabID, which must have a value for this
                                // type.
                                linkUrl = DotNetNuke.Common.Globals.NavigateURL(link.TabID.Value);
                                break;
                            case LinkType.NewsArticle:
                                try
                                {
                                    // Article links read the target article's data from the
                                    // ExistingArticleData XML; missing data, a missing node or any
                                    // parse or attribute error leaves linkUrl empty.
                                    if (!string.IsNullOrEmpty(link.ExistingArticleData))
                                    {
                                        XmlDocument doc = new XmlDocument();
                                        // A null XmlResolver stops LoadXml from fetching external
                                        // resources named in the stored XML.
                                        doc.XmlResolver = null;
                                        doc.LoadXml(link.ExistingArticleData);
                                        XmlNode myParent = doc.DocumentElement;
                                        XmlNode eachTab = myParent.SelectSingleNode(StringHelpers.ArticleDataNode);
                                        if (eachTab != null)
                                        {
                                            // The four attributes of the ArticleDataNode element,
                                            // read in fixed order, go to CreateArticleLink
                                            // together with the friendly-URL flag, portal, module
                                            // and tab.
                                            linkUrl = GarleRioLinkManager.CreateArticleLink
                                                (UseFriendlyUrls, PortalID, link.ArticleID.ToString(), null,
                                                eachTab.Attributes[StringHelpers.ArticleDataFirstAttribute].Value,
                                                eachTab.Attributes[StringHelpers.ArticleDataSecondAttribute].Value,
                                                eachTab.Attributes[StringHelpers.ArticleDataThirdAttribute].Value,
                                                eachTab.Attributes[StringHelpers.ArticleDataFourthAttribute].Value,
                                                ModuleID, TabID, "", "");

                                        }
                                    }
                                }
                                catch { linkUrl = ""; }
                                break;
                        }

                        // The anchor text falls back to the URL when the link has no title.
                        contentText = contentText.Replace(
                            StringHelpers.LinkTokenStart
                                + strLinkID + StringHelpers.EndTokenWithNumber,
                                 StringHelpers.LinkStart +
                                linkUrl + StringHelpers.LinkTargetAttribute + link.Target + StringHelpers.AttributeEnd + (string.IsNullOrEmpty(link.Title) ? linkUrl : link.Title) + StringHelpers.LinkEnd);
                    }
                    else
                    {
                        contentText = contentText.Replace(
                            StringHelpers.LinkTokenStart
                                + strLinkID + StringHelpers.EndTokenWithNumber, "");
                    }
                }
                else
                {
                    contentText = contentText.Replace(
                        StringHelpers.LinkTokenStart
                            + strLinkID + StringHelpers.EndTokenWithNumber, "");
                }

            }
        }

        /// <summary>
        /// Replaces the {image} token for the alternative image of a article
        /// </summary>
        /// <param name="CombinedNewsSettings"></param>
        /// <param name="contentText"></param>
        /// <param name="TokenPrefix"></param>
        /// <param name="ModuleID"></param>
        /// <param name="ArticleID"></param>
        /// <param name="ArticleImage"></param>
        /// <param name="strShrinkThumb"></param>
        /// <param name="portalHomePath"></param>
        /// <param name="portalHomeMapPath"></param>
        /// <returns></returns>
        public static string ReplaceImageToken(SettingsController.NewsModuleSettings CombinedNewsSettings, ref string contentText, string TokenPrefix,
            int ModuleID, int ArticleID, string ArticleImage, string strShrinkThumb, string portalHomePath, string portalHomeMapPath)
        {
            // Returns the image URL it inserted, or an empty string when the article has no image
            // or the resize token is unusable.
            string imgSrc = string.Empty;
            // Trim is called on ArticleImage, so it must be non-null; a blank image selects the
            // no-image side of the conditional blocks.
            if (string.IsNullOrEmpty(ArticleImage.Trim()))
            {
                // Without an image the first has-image block is cut from its start marker through
                // its end marker, then every no-image start, block end and image URL token is
                // stripped, which keeps the no-image content.
                string strSingleStartToken = TokenPrefix + StringHelpers.HasImageBlockStart;
                string strEndToken = TokenPrefix + StringHelpers.ImageBlockEnd;
                int startTokenIndex = contentText.IndexOf(strSingleStartToken);
                int endTextIndex = -1;
                if (startTokenIndex != -1)
                {
                    endTextIndex = contentText.IndexOf(strEndToken, startTokenIndex + strSingleStartToken.Length);
                    if (endTextIndex != -1)
                    {
                        contentText = contentText.Remove(startTokenIndex, endTextIndex + strEndToken.Length - startTokenIndex);
                    }
                }
                contentText = contentText.Replace(TokenPrefix + StringHelpers.NoImageBlockStart, string.Empty);
                contentText = contentText.Replace(TokenPrefix + StringHelpers.ImageBlockEnd, string.Empty);
                contentText = contentText.Replace(TokenPrefix + StringHelpers.ImageUrlToken, string.Empty);
            }
            else
            {
                // With an image the roles swap: the first no-image block is cut and the has-image
                // markers are stripped.
                string strSingleStartToken = TokenPrefix + StringHelpers.NoImageBlockStart;
                string strEndToken = TokenPrefix + StringHelpers.ImageBlockEnd;
                int startTokenIndex = contentText.IndexOf(strSingleStartToken);
                int endTextIndex = -1;
                if (startTokenIndex != -1)
                {
                    endTextIndex = contentText.IndexOf(strEndToken, startTokenIndex + strSingleStartToken.Length);
                    if (endTextIndex != -1)
                    {
                        contentText = contentText.Remove(startTokenIndex, endTextIndex + strEndToken.Length - startTokenIndex);
                    }
                }
                contentText = contentText.Replace(TokenPrefix + StringHelpers.HasImageBlockStart, string.Empty);
                contentText = contentText.Replace(TokenPrefix + StringHelpers.ImageBlockEnd, string.Empty);
                // The same per-article prefix goes into both the cached file name and the resize
                // calls, so the existence check and the generated file agree.
                string prefixToken = StringHelpers.ArticleImagePrefix + ArticleID + StringHelpers.ArticleImagePrefixEnd;
                // Only the first resize token is handled; its sizes override the thumbnail sizes
                // from settings.
                strSingleStartToken = TokenPrefix + StringHelpers.ImageResizeToken;
                strEndToken = StringHelpers.EndTokenWithNumber;
                startTokenIndex = contentText.IndexOf(strSingleStartToken);
                endTextIndex = -1;
                if (startTokenIndex != -1)
                {
                    endTextIndex = contentText.IndexOf(strEndToken, startTokenIndex + strSingleStartToken.Length);
                    if (endTextIndex != -1)
                    {
                        string dimensions = contentText.Substring(startTokenIndex, endTextIndex + strEndToken.Length - startTokenIndex);
                        // The token is split on ':' after the end marker is stripped; parts 4 and
                        // 6 are width and height, so A:B:C:D:300:E:200 gives width 300 and height
                        // 200.
                        string[] param = dimensions.Replace(StringHelpers.EndTokenWithNumber, String.Empty).Split(':');
                        // Fewer than seven parts or non-numeric sizes leave imgSrc empty and the
                        // resize token in place, and the URL token is then replaced with the empty
                        // string.
                        if (param.Length >= 7)
                        {
                            int width = 0;
                            int height = 0;
                            if (int.TryParse(param[4], out width) && int.TryParse(param[6], out height))
                            {
                                if (dimensions.Contains(StringHelpers.CropModeParam))
                                {
                                    // The crop mode is read 8 characters past CropModeParam up to
                                    // the next delimiter or end marker; CropModeProportionalValue
                                    // and CropModeCropValue pick the shrink setting, and any other
                                    // value keeps the caller's strShrinkThumb.
                                    string strCropModStr = dimensions.Substring(dimensions.IndexOf(StringHelpers.CropModeParam) + 8);
                                    if (strCropModStr.Contains(StringHelpers.PipeDelimitor))
                                    {
                                        strCropModStr = strCropModStr.Substring(0, strCropModStr.IndexOf(StringHelpers.PipeDelimitor));
                                    }
                                    else if (strCropModStr.Contains(StringHelpers.EndTokenWithNumber))
                                    {
                                        strCropModStr = strCropModStr.Substring(0, strCropModStr.IndexOf(StringHelpers.EndTokenWithNumber));
                                    }
                                    if (strCropModStr == StringHelpers.CropModeProportionalValue)
                                    {
                                        strShrinkThumb = StringHelpers.ShrinkThumbProportional;
                                    }
                                    else if (strCropModStr == StringHelpers.CropModeCropValue)
                                    {
                                        strShrinkThumb = StringHelpers.ShrinkThumbCrop;
                                    }
                                }

                                string partToken = HttpUtility.HtmlDecode(ArticleImage);
                                string fileWithoutExtension = Path.GetFileNameWithoutExtension(partToken);
                                string fileExtension = Path.GetExtension(partToken);
                                // The file name encodes every resize input: prefix, base name,
                                // width, height, shrink setting, first letter of the
                                // CropResizeMode name and the JPEG quality, joined by
                                // PartSeparator; pic.jpg at 300 by 200 with a mode starting with C
                                // and quality 90 yields pic, 300, 200, the shrink value, C and 90
                                // joined, then .jpg.
                                imgSrc =
                                    VirtualPathUtility.ToAbsolute(portalHomePath + StringHelpers.PathSeparator
                                        + prefixToken + fileWithoutExtension + StringHelpers.PartSeparator + width + StringHelpers.PartSeparator + height + StringHelpers.PartSeparator + strShrinkThumb + StringHelpers.PartSeparator + CombinedNewsSettings.CropResizeMode.ToString()[0] + StringHelpers.PartSeparator + CombinedNewsSettings.ArticleImageJpegQuality + fileExtension);
                                // The resize runs only when that file is missing on disk, so the
                                // name acts as a cache key; resize errors are swallowed and the
                                // URL is still inserted.
                                if (!System.IO.File.Exists(System.Web.HttpContext.Current.Server.MapPath(imgSrc)))
                                {
                                    try
                                    {
                                        // ShrinkThumbProportional selects the proportional resize;
                                        // every other setting goes to smart resize and crop.
                                        if (strShrinkThumb == StringHelpers.ShrinkThumbProportional)
                                        {
                                            NewsData.ProportionalyResizeImageForArticle(portalHomeMapPath,
                                            StringHelpers.PathSeparator
                                                + portalHomePath + StringHelpers.PathSeparator, HttpUtility.HtmlDecode(ArticleImage),
                                            width, height, prefixToken, ModuleID, CombinedNewsSettings.ArticleImageJpegQuality, false, 92,
                                            CombinedNewsSettings.CropResizeMode);
                                        }
                                        else
                                        {
                                            NewsData.SmartResizeAndCropForArticle(portalHomeMapPath,
                                            StringHelpers.PathSeparator
                                                + portalHomePath + StringHelpers.PathSeparator, HttpUtility.HtmlDecode(ArticleImage),
                                            width, height, prefixToken, ModuleID, CombinedNewsSettings.ArticleImageJpegQuality, CombinedNewsSettings.CropResizeMode, false, 95);
                                        }
                                    }
                                    catch { }
                                }
                                // Replaces the whole resize token, parameters included, with the
                                // URL.
                                contentText = contentText.Replace(dimensions, imgSrc);
                            }
                        }
                    }
                }
                else
                {
                    // Without a resize token the module's thumbnail width and height go into the
                    // same naming scheme.
                    string partToken = HttpUtility.HtmlDecode(ArticleImage);
                    string fileWithoutExtension = Path.GetFileNameWithoutExtension(partToken);
                    string fileExtension = Path.GetExtension(partToken);
                    imgSrc =
                        VirtualPathUtility.ToAbsolute(portalHomePath + StringHelpers.PathSeparator
                            + prefixToken + fileWithoutExtension + StringHelpers.PartSeparator + CombinedNewsSettings.ThumbImageWidth + StringHelpers.PartSeparator + CombinedNewsSettings.ThumbImageHeight + StringHelpers.PartSeparator + strShrinkThumb + StringHelpers.PartSeparator + CombinedNewsSettings.CropResizeMode.ToString()[0] + StringHelpers.PartSeparator + CombinedNewsSettings.ArticleImageJpegQuality + fileExtension);
                    if (!System.IO.File.Exists(System.Web.HttpContext.Current.Server.MapPath(imgSrc)))
                    {
                        try
                        {
                            if (strShrinkThumb == StringHelpers.ShrinkThumbProportional)
                            {
                                NewsData.ProportionalyResizeImageForArticle(portalHomeMapPath,
                                    StringHelpers.PathSeparator
                                    + portalHomePath + StringHelpers.PathSeparator, HttpUtility.HtmlDecode(ArticleImage),
                                    CombinedNewsSettings.ThumbImageWidth, CombinedNewsSettings.ThumbImageHeight, prefixToken, ModuleID, CombinedNewsSettings.ArticleImageJpegQuality,
                                    false, 92, CombinedNewsSettings.CropResizeMode);
                            }
                            else
                            {
                                NewsData.SmartResizeAndCropForArticle(portalHomeMapPath,
                                    StringHelpers.PathSeparator
                                    + portalHomePath + StringHelpers.PathSeparator, HttpUtility.HtmlDecode(ArticleImage),
                                    CombinedNewsSettings.ThumbImageWidth, CombinedNewsSettings.ThumbImageHeight, prefixToken, ModuleID, CombinedNewsSettings.ArticleImageJpegQuality,
                                    CombinedNewsSettings.CropResizeMode, false, 95);
                            }
                        }
                        catch { }
                    }
                }
                // The plain image URL token gets the same URL.
                contentText = contentText.Replace(TokenPrefix + StringHelpers.ImageUrlToken, imgSrc);
            }
            return imgSrc;
        }
        /// <summary>
        /// Replaces the article meta data token with the serialized article meta data
        /// </summary>
        /// <param name="article"></param>
        /// <param name="pageTitle"></param>
        /// <param name="portal"></param>
        /// <param name="contentText"></param>
        /// <param name="ArticleLink"></param>
        public static string ReplaceArticleMetaDataAtribute(Article article, string pageTitle, PortalSettings portalSettings, ref string contentText, string ArticleLink, 
            SettingsController.NewsPortalSettings NewsPortalSettings)
        {
            // Runs only when the metadata token is present; the template is updated through ref
            // and also returned.
            if (contentText.Contains(StringHelpers.ArticleMetaDataToken))
            {
                // Base payload: article URL, article id and an interaction object with the comment
                // count, where a null NumberOfComments becomes 0.
                var dictT = new Dictionary<string, object>{
                                        { StringHelpers.MetaUrlKey, ArticleLink },
                                        { StringHelpers.MetaIdKey, article.ArticleID },
                                        { StringHelpers.MetaInteractionKey, new Dictionary<string, object>{
                                            { StringHelpers.MetaCommentCountKey, article.NumberOfComments ?? 0 } } } };
                var serializer = new System.Web.Script.Serialization.JavaScriptSerializer();

                string strTitle = null;


                // Title choice: the HTML-encoded TitleTag wins; otherwise a page title template
                // longer than 5 characters is expanded; otherwise a template equal to
                // PageTitleArticleOnlyTemplate gives the raw title; otherwise no title key is
                // added.
                if (!string.IsNullOrEmpty(article.TitleTag))
                {
                    strTitle = HttpUtility.HtmlEncode(article.TitleTag);
                }
                else if (NewsPortalSettings.PageTitleTemplate.Length > 5)
                {

                    // The separator token and the separator-prefixed portal and page parts are
                    // removed first, then the article, portal and page tokens are substituted, and
                    // finally whitespace and separator characters are trimmed from both ends.
                    strTitle = NewsPortalSettings.PageTitleTemplate.Replace(StringHelpers.PageTitleSeparatorToken, "")
                    .Replace(NewsPortalSettings.TitleItemSeparator + StringHelpers.PageTitlePortalPart, "")
                    .Replace(NewsPortalSettings.TitleItemSeparator + StringHelpers.PageTitlePagePart, "")
                    .Replace(StringHelpers.PageTitleArticleToken, article.Title)
                    .Replace(StringHelpers.PageTitlePortalToken, portalSettings.PortalName)
                    .Replace(StringHelpers.PageTitlePageToken, pageTitle)
                    .Trim().Trim(NewsPortalSettings.TitleItemSeparator.ToCharArray());


                    // The author token is resolved only when it survives into the title; a missing
                    // UserID or user gives AnonymousUserName.
                    if (strTitle.Contains(StringHelpers.PageTitleAuthorToken))
                    {
                        string authorName = StringHelpers.AnonymousUserName;
                        if (article.UserID.HasValue)
                        {
                            UserInfo author = new DotNetNuke.Entities.Users.UserController().GetUser(portalSettings.PortalId, article.UserID.Value);
                            if (author != null)
                            {
                                authorName = author.DisplayName;
                            }
                        }
                        strTitle = strTitle.Replace(StringHelpers.PageTitleAuthorToken, authorName);
                    }
                }
                else if (NewsPortalSettings.PageTitleTemplate == StringHelpers.PageTitleArticleOnlyTemplate)
                {
                    strTitle = article.Title;
                }
                if (strTitle != null)
                { 
                    dictT.Add(StringHelpers.MetaTitleKey, strTitle);
                }

                // Quotes in the serialized JSON are replaced with JsonEscapedQuote, and the
                // payload goes after MetaDataStart and is closed with QuoteCharacter, so it can
                // sit inside a quoted attribute.
                contentText = contentText.Replace(StringHelpers.ArticleMetaDataToken, 
                    StringHelpers.MetaDataStart + serializer.Serialize(dictT).Replace(StringHelpers.QuoteCharacter, StringHelpers.JsonEscapedQuote) + StringHelpers.QuoteCharacter);
            }
            return contentText;
        }

        /// <summary>
        /// Replaces the {shareToolAddThisCode} token
        /// </summary>
        /// <param name="contentText"></param>
        /// <param name="DNNPortalSetting"></param>
        public static string ReplaceAddThisToken(ref string contentText, SettingsController.NewsPortalSettings NewsPortalSettings, bool inArticleList, string articleLink, string articleTitle, string language)
        {
            //Identify which code snippet to be used here.
            string code = string.Empty;
 
            // Each token is handled in turn and the search restarts from the beginning after each
            // replacement; a token without an end marker stops the loop.
            int AddThistTokenPosition = contentText.IndexOf(StringHelpers.AddThisToken);
            while (AddThistTokenPosition != -1)
            {
                int ClosingCharacterPosition = contentText.IndexOf(StringHelpers.EndTokenWithNumber, AddThistTokenPosition);
                if (ClosingCharacterPosition == -1)
                    break;
                string Token = contentText.Substring(AddThistTokenPosition, ClosingCharacterPosition + 1 - AddThistTokenPosition);

                // Parts are split on the delimiter with empty entries dropped, so part 3 is the
                // fourth non-empty segment of the token.
                string[] strParams = Token.Split(StringHelpers.PipeDelimitor.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                // A part 3 starting with AddThisCodePrefix, compared lower-case, supplies the code
                // with the end marker removed; otherwise the portal's stored profile id is
                // decoded, or the default code is used when none is stored.
                if (strParams.Length > 3 && strParams[3].ToLowerInvariant().StartsWith(StringHelpers.AddThisCodePrefix))
                {
                    code = strParams[3].Replace(StringHelpers.EndTokenWithNumber, "");
                }
                else
                {
                    //If nothing specified use the default
                    if (!string.IsNullOrEmpty(NewsPortalSettings.AddThisProfileId))
                    {
                        code = DataAccess.DecodeData(NewsPortalSettings.AddThisProfileId, StringHelpers.DecodePassPhrase, StringHelpers.DecodeSaltValue, StringHelpers.DecodeHashAlgorithm, 2, StringHelpers.DecodeInitVector, 128);
                    }
                    else
                    {
                        code = StringHelpers.DefaultAddThisCode;
                    }
                }
                // List rendering uses the URL-encoded article link and the title as given; article
                // rendering builds the toolbox from language and code.
                if (inArticleList)
                {
                    contentText = contentText.Replace(Token, StringHelpers.AddThisListStart + HttpUtility.UrlEncode(articleLink) + StringHelpers.AddThisListTitle + articleTitle + StringHelpers.AddThisListEnd);

                }
                else
                {

                    // The language is cut at its first PartSeparator; because language is
                    // reassigned, later tokens see the already cut value.
                    if (language.Contains(StringHelpers.PartSeparator))
                    {
                        language = language.Substring(0, language.IndexOf(StringHelpers.PartSeparator));
                    }
                    contentText = contentText.Replace(Token, StringHelpers.AddThisStart + language + StringHelpers.AddThisLanguage +
                        language + StringHelpers.AddThisToolbox + code + StringHelpers.AddThisEnd);
                }
                AddThistTokenPosition = contentText.IndexOf(StringHelpers.AddThisToken);
            }
            // Returns the code chosen for the last token, or an empty string when no token was
            // handled.
            return code;
        }
        /// <summary>
        /// Replaces the {faceboookLikeground} token
        /// </summary>
        /// <param name="contentText"></param>
        /// <param name="DNNPortalSetting"></param>
        /// <param name="language"></param>
        public static void ReplaceFacebookLikeToken(ref string contentText, string articleLink, string language)
        {
            // The culture's PartSeparator is replaced with FacebookLanguageSeparator, and a result
            // not in FacebookSupportedLanguages falls back to FacebookDefaultLanguage.
            language = language.Replace(StringHelpers.PartSeparator, StringHelpers.FacebookLanguageSeparator);

            if (!StringHelpers.FacebookSupportedLanguages.Contains(language))
            {
                language = StringHelpers.FacebookDefaultLanguage;
            }

            // Every occurrence is replaced; the default language selects
            // FacebookDefaultLanguageOption in two places, and any other language the localized
            // option.
            contentText = contentText.Replace(StringHelpers.FacebookLikeToken, StringHelpers.FacebookLikeStart + (string.IsNullOrEmpty(language) ? "" : StringHelpers.FacebookLanguageAttribute + language + StringHelpers.DoubleQuotes) + StringHelpers.FacebookHrefAttribute + HttpUtility.UrlEncode(articleLink) + StringHelpers.FacebookLayout + (language == StringHelpers.FacebookDefaultLanguage ? StringHelpers.FacebookDefaultLanguageOption : StringHelpers.FacebookLocalizedOption) + StringHelpers.FacebookLikeMiddle + (language == StringHelpers.FacebookDefaultLanguage ? StringHelpers.FacebookDefaultLanguageOption : StringHelpers.FacebookLocalizedOption) + StringHelpers.FacebookLikeEnd);
        }

        /// <summary>
        /// Removes the {CleanArticleText=n}
        /// </summary>
        /// <param name="contentText"></param>
        public static void ReplaceCleanArtickeTextToken(ref string contentText, Article article)
        {
            // Each pass replaces the first token and every identical copy, then searches again; a
            // token without an end marker stops the method.
            int CleanArtickeTextTokenPosition = contentText.IndexOf(StringHelpers.CleanArticleTextToken);
            while (CleanArtickeTextTokenPosition != -1)
            {
                int ClosingCharacterPosition = contentText.IndexOf(StringHelpers.EndTokenWithNumber, CleanArtickeTextTokenPosition);
                if (ClosingCharacterPosition == -1)
                    return;
                string text = string.Empty;
                // Recurring event articles with event content use the event's article text instead
                // of the article's own.
                if (article.RecurringID.HasValue && article.EventInfo != null && article.EventInfo.HasContent)
                {
                    text = article.EventInfo.Article;
                }
                else
                {
                    text = article.ArticleText;
                }
                // Tokens inside the article text are removed before it is HTML-decoded and its
                // style tags cleaned, so they are not carried into the output.
                text = StringHelpers.HtmlDecodeAndCleanStyleTag(StringHelpers.RemoveTokensFromArticle(text));
                string Token = contentText.Substring(CleanArtickeTextTokenPosition, ClosingCharacterPosition + 1 - CleanArtickeTextTokenPosition);
                string[] strParams = Token.Split(StringHelpers.PipeDelimitor.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                int maxSummaryLength = 0;
                // Part 2 of the token, with the end marker removed, is an optional length limit: a
                // value of 200 cuts the text to 200 with StringCut and trims it, while a
                // non-number inserts the full text.
                if (strParams.Length > 2 && int.TryParse(strParams[2].Replace(StringHelpers.EndTokenWithNumber, ""), out maxSummaryLength))
                {
                    text = StringHelpers.StringCut(text, maxSummaryLength).Trim();
                }
                contentText = contentText.Replace(Token, text);
                CleanArtickeTextTokenPosition = contentText.IndexOf(StringHelpers.CleanArticleTextToken);
            }
        }

        /// <summary>
        /// Removes the {start_paywall} - {end_paywall}
        /// </summary>
        /// <param name="contentText"></param>
        /// <param name="canViewPaidContent"></param>
        public static void ReplacePaidContentToken(ref string contentText, bool canViewPaidContent)
        {
            // Free-access blocks are handled first, then paywall blocks, and the two follow
            // opposite rules.
            string tmpTemplate = string.Empty;
            while (contentText.Contains(StringHelpers.StartFreeAccess))
            {
                if (contentText.Contains(StringHelpers.EndFreeAccess))
                {
                    // Viewers of paid content get all free-access markers removed from the whole
                    // text, which keeps the content and ends the loop.
                    if (canViewPaidContent)
                    {
                        contentText = contentText.Replace(StringHelpers.StartFreeAccess, "");
                        contentText = contentText.Replace(StringHelpers.EndFreeAccess, "");
                    }
                    else
                    {
                        // Others lose everything from the first free-access start up to a fixed 28
                        // characters past the first free-access end; the loop then moves to the
                        // next block.
                        tmpTemplate = contentText.Substring(0, contentText.IndexOf(StringHelpers.StartFreeAccess));
                        tmpTemplate += contentText.Substring(contentText.IndexOf(StringHelpers.EndFreeAccess) + 28);
                        contentText = tmpTemplate;
                    }
                }
                else
                    break;
            }
            // Viewers of paid content lose each paywall block from its start up to a fixed 30
            // characters past its end, one block per pass; others keep the content with all
            // paywall markers stripped, and the method returns.
            while (contentText.Contains(StringHelpers.StartPaywall) && contentText.Contains(StringHelpers.EndPaywall))
            {
                if (canViewPaidContent)
                {
                    tmpTemplate = contentText.Substring(0, contentText.IndexOf(StringHelpers.StartPaywall));
                    tmpTemplate += contentText.Substring(contentText.IndexOf(StringHelpers.EndPaywall) + 30);
                    contentText = tmpTemplate;
                }
                else
                {
                    tmpTemplate = contentText.Replace(StringHelpers.StartPaywall, "");
                    tmpTemplate = tmpTemplate.Replace(StringHelpers.EndPaywall, "");
                    contentText = tmpTemplate;
                    return;
                }
            }
        }


        /// <summary>
        /// Replaces the {summary} with the summary
        /// </summary>
        /// <param name="summary"></param>
        /// <param name="contentText"></param>
        public static void ReplaceSummaryToken(PortalSettings portalSettings, int articleId, int moduleId, int tabId, int userId,
            bool useFriendlyUrls, string selectedLang, string modulePath, string portalHomePath, ref string article,
            string summary, int limitSummaryCharacters, string source = "")
        {
            // The summary's own gallery, document and link tokens are replaced first, with no
            // paywall placeholder and no WebP, so the inserted summary carries finished markup.
            ReplaceGalleryToken(ref summary, portalSettings, articleId, selectedLang, modulePath, portalHomePath, "", false, 95);
            ReplaceDocumentToken(ref summary, portalSettings.PortalId, moduleId, articleId, modulePath, userId);
            ReplaceLinkToken(ref summary, portalSettings.PortalId, moduleId, tabId, articleId, modulePath, selectedLang, useFriendlyUrls);
            // The IsSummary block is kept only when a summary exists; only the first block's text,
            // from its start to a fixed 27 characters past its end marker, is handled.
            if (article.Contains(StringHelpers.IsSummaryStart) && article.Contains(StringHelpers.IsSummaryEnd))
            {
                //if there is no summary remove the {IsSummary} ... {/IsSummary} markup
                string tmpToken = article.Substring(article.IndexOf(StringHelpers.IsSummaryStart));
                tmpToken = tmpToken.Substring(0, tmpToken.IndexOf(StringHelpers.IsSummaryEnd) + 27);
                if (string.IsNullOrEmpty(summary))
                {
                    article = article.Replace(tmpToken, "");
                }
                else //Remove only the markup
                {
                    // With a summary the block's content stays and only its markers are dropped.
                    string oldTmpToken = tmpToken;
                    tmpToken = tmpToken.Replace(
                        StringHelpers.IsSummaryStart, "").Replace(
                        StringHelpers.IsSummaryEnd, "");
                    article = article.Replace(oldTmpToken, tmpToken);
                }
            }

            // NotSummary blocks use the IsSummary end marker too and run after the IsSummary
            // handling, so the block ends at the first such marker after NotSummaryStart.
            if (article.Contains(StringHelpers.NotSummaryStart) && article.Contains(StringHelpers.IsSummaryEnd))
            {
                string tmpToken = article.Substring(article.IndexOf(StringHelpers.NotSummaryStart));
                tmpToken = tmpToken.Substring(0, tmpToken.IndexOf(StringHelpers.IsSummaryEnd) + 27);
                // A summary removes the first NotSummary block's text; without one all
                // NotSummaryStart and IsSummaryEnd markers are stripped from the article.
                if (!string.IsNullOrEmpty(summary))
                {
                    article = article.Replace(tmpToken, "");
                }
                else
                {
                    article = article.Replace(StringHelpers.NotSummaryStart, "").Replace(StringHelpers.IsSummaryEnd, "");
                }
            }
            // Length tokens carry their own limit between the token and the end marker: a limit of
            // 150 with a 400-character summary gives StringCut(summary, 150), and
            // SummaryStripHtmlFlag in that text first removes tags matched by HtmlTagPattern.
            string startToken = StringHelpers.SummaryLengthToken;
            string endToken = StringHelpers.EndTokenWithNumber;
            int startTokenIndex = article.IndexOf(startToken);
            while (startTokenIndex != -1)
            {
                int endTokenIndex = article.IndexOf(endToken, startTokenIndex);
                if (endTokenIndex == -1)
                    break;
                string value = summary;
                string strDimensions = article.Substring(startTokenIndex, endTokenIndex + 1 - startTokenIndex);
                string strNumChars = article.Substring(startTokenIndex + startToken.Length, endTokenIndex - (startTokenIndex + startToken.Length));
                if (strNumChars.Contains(StringHelpers.SummaryStripHtmlFlag))
                {
                    strNumChars = strNumChars.Replace(StringHelpers.SummaryStripHtmlFlag, "");
                    value = Regex.Replace(value, StringHelpers.HtmlTagPattern, string.Empty);
                }
                int maxSummaryLength = 0;
                if (Int32.TryParse(strNumChars, out maxSummaryLength) && value.Length > maxSummaryLength)
                {
                    value = StringHelpers.StringCut(value, maxSummaryLength);
                }
                // On the paywall source the value is HTML-encoded with EncodeHtml after cutting.
                if (source == StringHelpers.PAYWALLPLACEHOLDER)
                {
                    value = StringHelpers.EncodeHtml(value);
                }
                article = article.Replace(strDimensions, value);
                // The search resumes at the replaced token's position rather than from the
                // beginning.
                startTokenIndex = article.IndexOf(startToken, startTokenIndex);
            }

            // The plain summary token uses limitSummaryCharacters, where 0 means no limit, and
            // SummaryStripHtmlParam anywhere in the token strips HTML tags first.
            startToken = StringHelpers.SummaryToken;
            endToken = StringHelpers.EndTokenWithNumber;
            startTokenIndex = article.IndexOf(startToken);
            while (startTokenIndex != -1)
            {
                int endTokenIndex = article.IndexOf(endToken, startTokenIndex);

                if (endTokenIndex == -1)
                    break;
                string value = summary;

                string strDimensions = article.Substring(startTokenIndex, endTokenIndex + 1 - startTokenIndex);

                if (strDimensions.Contains(StringHelpers.SummaryStripHtmlParam))
                {

                    value = Regex.Replace(value, StringHelpers.HtmlTagPattern, string.Empty);
                }
                if (limitSummaryCharacters != 0 && value.Length > limitSummaryCharacters)
                {
                    value = StringHelpers.StringCut(value, limitSummaryCharacters);

                }
                if (source == StringHelpers.PAYWALLPLACEHOLDER)
                {
                    value = StringHelpers.EncodeHtml(value);
                }
                article = article.Replace(strDimensions, value);
                startTokenIndex = article.IndexOf(startToken, startTokenIndex);
            }

        }

        /// <summary>
        /// Replaces the {dnnPrivacyUrl} with the privacy page url
        /// </summary>
        /// <param name="portalSettings"></param>
        /// <param name="contentText"></param>
        public static void ReplaceDNNPrivacyPageUrlToken(ref string template, PortalSettings portalSettings)
        {
            // Links to the active tab with PrivacyControlKey, so portalSettings.ActiveTab must be
            // set; every occurrence is replaced.
            template = template.Replace(StringHelpers.PrivacyUrlToken, DotNetNuke.Common.Globals.NavigateURL(portalSettings.ActiveTab.TabID, StringHelpers.PrivacyControlKey));
        }

        /// <summary>
        /// Replaces the {dnnTermPageUrl} with the terms page url
        /// </summary>
        /// <param name="portalSettings"></param>
        /// <param name="contentText"></param>
        public static void ReplaceDNNTermsPageUrlToken(ref string template, PortalSettings portalSettings)
        {
            // Links to the active tab with TermsControlKey, so portalSettings.ActiveTab must be
            // set; every occurrence is replaced.
            template = template.Replace(StringHelpers.TermsUrlToken, DotNetNuke.Common.Globals.NavigateURL(portalSettings.ActiveTab.TabID, StringHelpers.TermsControlKey));
        }

        /// <summary>
        /// Replaces the {portalLogo} with the logo of portal
        /// </summary>
        /// <param name="portalSettings"></param>
        /// <param name="articlePortalLogoUrl"></param>
        /// <param name="c"></param>
        public static void ReplacePortalLogoToken(ref string template, PortalSettings portalSettings)
        {
            // The token becomes an absolute logo URL, or is removed when the portal has no default
            // alias or logo, or when building the URL throws.
            if (template.Contains(StringHelpers.PortalLogoToken))
            {
                try
                {
                    if (!string.IsNullOrEmpty(portalSettings.DefaultPortalAlias) && !string.IsNullOrEmpty(PortalLogoHelper.GetPortalLogoURL(portalSettings)))
                    {
                        string strAlias;
                        // Only the part of the default alias before the first PathSeparator is
                        // used as the host.
                        if (portalSettings.DefaultPortalAlias.Contains(StringHelpers.PathSeparator))
                        {
                            strAlias = portalSettings.DefaultPortalAlias.Substring(0, portalSettings.DefaultPortalAlias.IndexOf(StringHelpers.PathSeparator));
                        }
                        else
                        {
                            strAlias = portalSettings.DefaultPortalAlias;
                        }
                        // The scheme comes from the current request, and trailing '/' characters
                        // are trimmed from the built URI before the logo path is appended.
                        UriBuilder u = new UriBuilder(System.Web.HttpContext.Current.Request.Url.Scheme, strAlias);
                        template = template.Replace(StringHelpers.PortalLogoToken, u.Uri.AbsoluteUri.TrimEnd(Path.AltDirectorySeparatorChar) + PortalLogoHelper.GetPortalLogoURL(portalSettings));
                    }
                    else
                    {
                        template = template.Replace(StringHelpers.PortalLogoToken, "");
                    }
                }
                catch
                {
                    template = template.Replace(StringHelpers.PortalLogoToken, "");
                }
            }
        }


        public static void ReplacePortalNameToken(ref string template, PortalSettings portalSettings)
        {
            // Replaces every occurrence with the portal name as stored, without encoding.
            template = template.Replace(StringHelpers.PortalNameToken, portalSettings.PortalName);
        }


        /// <summary>
        /// Lets the platform's TokenReplace expand its environment tokens for the given user and
        /// module.
        /// </summary>
        public static string ReplaceDNNTokens(int moduleId, UserInfo userInfo, string sourceString)
        {
            DotNetNuke.Services.Tokens.TokenReplace t = new DotNetNuke.Services.Tokens.TokenReplace();
            t.AccessingUser = userInfo;
            t.ModuleId = moduleId;
            return t.ReplaceEnvironmentTokens(sourceString);
        }

        /// <summary>
        /// Overload that expands environment tokens in the context of a portal instead of a user
        /// and module.
        /// </summary>
        public static string ReplaceDNNTokens(PortalSettings portalSettings, string sourceString)
        {
            DotNetNuke.Services.Tokens.TokenReplace t = new DotNetNuke.Services.Tokens.TokenReplace();
            t.PortalSettings = portalSettings;
            return t.ReplaceEnvironmentTokens(sourceString);
        }

        /// <summary>
        /// Rewrites iframes whose text contains YouTubeHost or VimeoHost into the AmpYouTube or
        /// AmpVimeo markup around the extracted video id; other iframes stay as they are.
        /// </summary>
        public static void TemplateReplaceAMPIframe(ref string template)
        {
            if (string.IsNullOrEmpty(template))
                return;
            string startExp = StringHelpers.IframeStart;
            string endExp = StringHelpers.IframeEnd;

            int startExpIndex = template.IndexOf(startExp);
            // The counter starts at 1 and must stay below 20, so at most 19 iframes are examined
            // per call.
            int recursionCount = 1;
            while (startExpIndex != -1 && recursionCount < 20)
            {
                int endExpIndex = template.IndexOf(endExp, startExpIndex);
                if (endExpIndex == -1)
                    break;
                // The iframe text runs from IframeStart through IframeEnd, and hosts are matched
                // against its lower-cased form.
                string iframeTokenExp = template.Substring(startExpIndex, endExpIndex - startExpIndex + endExp.Length);
                if (iframeTokenExp.ToLowerInvariant().Contains(StringHelpers.YouTubeHost))
                {
                    VideoIDSize vidCode = GalleryIntegration.Common.MediaManipulation.GetYouTubeCode(iframeTokenExp);
                    string amptag = StringHelpers.AmpYouTubeStart + vidCode.videoID + StringHelpers.AmpYouTubeEnd;
                    template = template.Replace(iframeTokenExp, amptag);
                }
                else if (iframeTokenExp.ToLowerInvariant().Contains(StringHelpers.VimeoHost))
                {
                    VideoIDSize vidCode = GalleryIntegration.Common.MediaManipulation.GetVimeoCode(iframeTokenExp);
                    string amptag = StringHelpers.AmpVimeoStart + vidCode.videoID + StringHelpers.AmpVimeoEnd;
                    template = template.Replace(iframeTokenExp, amptag);
                }
                // Searching again from one past the current start skips this position, whether it
                // now holds the new markup or an untouched iframe.
                startExpIndex = template.IndexOf(startExp, startExpIndex + 1);
                recursionCount++;
            }
        }
    }
}
