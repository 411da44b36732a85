/*
 * Builds the HTML for an article's related links from a template file. RenderLinks loads the links
 * and returns an empty string when there are none. Otherwise it reads the template from cache or
 * disk and cuts it into a prefix, a repeating item section, an optional fragment section and a
 * postfix. Token names are collected once from the item and fragment sections. Each link then
 * fills its own copy of the fragment (news-article links, when a fragment exists) or of the item
 * section; image thumbnails are resized on demand and sharing info is kept per portal in
 * SharingInfoDictionary. Any exception along the way makes the whole result an empty string.
 */
using System;
using System.Collections.Generic;
using System.Web.UI.WebControls;
using System.Text;
using System.Web;
using DotNetNuke.Services.Exceptions;
using System.Web.UI;
using DotNetNuke.Entities.Users;
using DotNetNuke.Common.Utilities;
using System.Web.UI.WebControls.WebParts;
using System.Data;
using System.Security.Principal;
using System.Security.Cryptography.X509Certificates;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Common;
using System.IO;
using System.Xml.XPath;
using System.Xml;
using DotNetNuke.Entities.Tabs;
using EvriRen.Modules.LanraVexNews.Tokens;
using EvriRen.Modules.LanraVexNews.Common.View;
using DotNetNuke.Services.Url.FriendlyUrl;

namespace EvriRen.Modules.LanraVexNews
{
    public sealed partial class ArticleList
    {
        #region RenderLinks methods

        /// <summary>
        /// Renders a template item for a given Article's links.
        /// </summary>
        /// <param name="a">The Article that contains the links</param>
        /// <param name="templatesDirectory">The templates directory path.</param>
        /// <param name="templateFile">The template file to be used.</param>
        /// <returns>The HTML string of the Article's links to be used in the outputted HTML.</returns>
        private string RenderLinks(Article a, string templatesDirectory, string templateFile)
        {
            //load article links
            List<LinkView> links = NewsLinksDB.GetArticleLinks(a.ArticleID, a.PortalID, CurrentUrlMeta.NewsModuleId, CurrentUserId, UserPermissions.ShowAllCategories,
                (_UserInfo.IsSuperUser || _UserInfo.IsInRole(CurrentPortalSettings.AdministratorRoleName)), NewsModuleSettings.PermissionsPMSource, SelectedLanguage, NewsModuleSettings.ShowAllCategories, NewsModuleSettings.ArticlePMSource);
            // An empty list returns before the template is touched, so articles without links
            // cause no file read or cache lookup; the caller gets the same empty string that the
            // catch block returns on failure.
            if (links.Count == 0)
                return string.Empty;

            // Everything below runs inside a catch-all. A malformed template, bad stored XML, a
            // missing required attribute or an unparsable number makes the method return an empty
            // string rather than partial HTML.
            try
            {
                // With UseTemplateCaching the text comes from GetCachedTemplate, looked up by file
                // name only. Otherwise the path templatesDirectory + templateFile is mapped to
                // disk and read on every call. Static localization tokens are replaced right after
                // loading, before any section is cut, so they apply to every section.
                string template = string.Empty;

                //load the layout as HTML, or plain text
                if (UseTemplateCaching)
                    template = GetCachedTemplate(templateFile);
                else
                    template = FileHelper.ReadFile(HttpContext.Current.Server.MapPath(templatesDirectory + templateFile));
                // A section stays empty when either of its markers is missing. With no fragment
                // section, every link is rendered through the item section; with no prefix or
                // postfix, empty lines are written in their place.
                string strLinksPrefix = string.Empty, strLinksMiddle = string.Empty, strLinksFragment = string.Empty, strLinksPostfix = string.Empty;

                //replace static localization tokens
                template = StringHelpers.TemplateReplaceStaticLocalizations(template, ControlResxFile);

                // Each of the four cuts below starts a fixed number of characters after its start
                // marker and ends at the first occurrence of its end marker anywhere in the
                // template.
                int tokenStartIndex = 0;

                // Both markers must be present, and only the first occurrence of each is used, so
                // a second prefix block in the template is ignored.
                if (template.Contains("[LINKSPREFIX:START]") && template.Contains("[LINKSPREFIX:END]"))
                {
                    tokenStartIndex = template.IndexOf("[LINKSPREFIX:START]") + 21;
                    strLinksPrefix = template.Substring(tokenStartIndex, template.IndexOf("[LINKSPREFIX:END]") - tokenStartIndex);
                }

                // The item section ends at the first "|END]" in the whole template. If that text
                // occurs before the start offset, the length turns negative, Substring throws, and
                // the method returns an empty string.
                if (template.Contains("[REPEAT:IMAGEID|") && template.Contains("|END]"))
                {
                    tokenStartIndex = template.IndexOf("[REPEAT:IMAGEID|") + 19;
                    strLinksMiddle = template.Substring(tokenStartIndex, template.IndexOf("|END]") - tokenStartIndex);
                }

                // The fragment section is only used for news-article links, and only when it is
                // non-empty.
                if (template.Contains("[FRAGMENT:START]") && template.Contains("[FRAGMENT:END]"))
                {
                    tokenStartIndex = template.IndexOf("[FRAGMENT:START]") + 30;
                    strLinksFragment = template.Substring(tokenStartIndex, template.IndexOf("[FRAGMENT:END]") - tokenStartIndex);
                }

                // The postfix is cut the same way and appended once after all links.
                if (template.Contains("[LINKSPOSTFIX:START]") && template.Contains("[LINKSPOSTFIX:END]"))
                {
                    tokenStartIndex = template.IndexOf("[LINKSPOSTFIX:START]") + 21;
                    strLinksPostfix = template.Substring(tokenStartIndex, template.IndexOf("[LINKSPOSTFIX:END]") - tokenStartIndex);
                }

                // Scanning works on a copy so that strLinksMiddle keeps every marker intact for
                // the per-link Replace calls further down.
                string strLinkRepeating = strLinksMiddle;
                
                // Token names are collected in the order they appear; duplicates are kept, which
                // only repeats a Replace that already found nothing left to change.
                List<string> unclosedTokens = new List<string>();
                // Each pass reads the text from a fixed offset after "[LINK|" up to the next "]"
                // as a token name. It then removes the marker text up to, but not including, that
                // "]" so that the next search, which starts at the same position, moves on to the
                // following marker. Without the removal the loop would find the same marker
                // forever. The loop ends when no marker is left or a marker has no closing
                // bracket.
                int lastStart = strLinkRepeating.IndexOf("[LINK|");
                int repeatingEndIndex = -1;

                while (lastStart != -1)
                {
                    repeatingEndIndex = strLinkRepeating.IndexOf("]", lastStart + 18);
                    if (repeatingEndIndex == -1)
                        break;
                    unclosedTokens.Add(strLinkRepeating.Substring(lastStart + 18, repeatingEndIndex - (lastStart + 18)));
                    strLinkRepeating = strLinkRepeating.Remove(lastStart, repeatingEndIndex - lastStart);
                    lastStart = strLinkRepeating.IndexOf("[LINK|", lastStart);
                }

                // Fragment token names are only gathered when a fragment exists; otherwise the
                // list stays empty and the fragment branch is never taken.
                List<string> unclosedForumTokens = new List<string>();
                if (!string.IsNullOrEmpty(strLinksFragment))
                {
                    strLinkRepeating = strLinksFragment;
                    // Here the offset 13 matches the length of "[LINKCONTENT|", so
                    // "[LINKCONTENT|ArticleTitle]" yields the token name "ArticleTitle".
                    lastStart = strLinkRepeating.IndexOf("[LINKCONTENT|");
                    repeatingEndIndex = -1;
                    while (lastStart != -1)
                    {
                        repeatingEndIndex = strLinkRepeating.IndexOf("]", lastStart + 13);

                        if (repeatingEndIndex == -1)
                            break;
                        unclosedForumTokens.Add(strLinkRepeating.Substring(lastStart + 13, repeatingEndIndex - (lastStart + 13)));
                        strLinkRepeating = strLinkRepeating.Remove(lastStart, repeatingEndIndex - lastStart);
                        lastStart = strLinkRepeating.IndexOf("[LINKCONTENT|", lastStart);
                    }
                }

                // Output layout: the prefix line, one line per link in list order, then the
                // postfix line, each ending in a line break added by AppendLine.
                StringBuilder strReplacements = new StringBuilder();

                strReplacements.AppendLine(strLinksPrefix);   
             
                foreach (LinkView l in links)
                {
                    // The fragment is used only for NewsArticle links when a fragment exists; all
                    // other links go through the item section in the else branch. A NewsArticle
                    // link without stored article XML, or whose XML has no ArticleData node, is
                    // written out as the raw fragment with its tokens unfilled.
                    string currentContent;
                    //Responsive image check code
                    if (!string.IsNullOrEmpty(strLinksFragment) && l.Type == LinkType.NewsArticle)
                    {
                        currentContent = strLinksFragment;
                        if (!string.IsNullOrEmpty(l.ExistingArticleDataXml))
                        {
                            XmlDocument articleDataXmlDoc = new XmlDocument();
                            // Clearing XmlResolver stops the parser from fetching external DTDs or
                            // entities while it loads the stored article XML.
                            articleDataXmlDoc.XmlResolver = null;
                            articleDataXmlDoc.LoadXml(l.ExistingArticleDataXml);
                            XmlNode articleDataXmlNode = articleDataXmlDoc.DocumentElement;
                            // ArticleData must be a direct child of the document element. When
                            // SelectSingleNode finds nothing, no token in the fragment is filled
                            // for this link.
                            XmlNode articleDataNode = articleDataXmlNode.SelectSingleNode("ArticleData");
                            if (articleDataNode != null)
                            {
                                string imageURL = string.Empty;
                                string imageName = string.Empty;
                                if (articleDataNode.Attributes["ImageName"] != null)
                                {
                                    imageName = articleDataNode.Attributes["ImageName"].Value;
                                }

                                // With no image name, all image parts are stripped: the first
                                // "[IMAGE|...|]" block is removed whole, then any remaining width,
                                // end and image markers are blanked so no token text reaches the
                                // page.
                                if (string.IsNullOrEmpty(imageName))
                                {
                                    int imageIndexStart = currentContent.IndexOf("[IMAGE|");
                                    string imageTokenEnd = "|]";
                                    int imageIndexEnd = -1;
                                    if (imageIndexStart != -1)
                                    {
                                        imageIndexEnd = currentContent.IndexOf(imageTokenEnd, imageIndexStart + "[IMAGE|".Length);
                                        if (imageIndexEnd != -1)
                                        {
                                            // The removed length runs through the end of "|]". For
                                            // example, a 14-character block starting at index 10
                                            // has "|]" at index 22, and 22 + 2 - 10 = 14
                                            // characters are removed.
                                            currentContent = currentContent.Remove(imageIndexStart, imageIndexEnd + imageTokenEnd.Length - imageIndexStart);
                                        }
                                    }
                                    currentContent = currentContent.Replace("[IMAGEWIDTH]", string.Empty);
                                    currentContent = currentContent.Replace(imageTokenEnd, string.Empty);
                                    currentContent = currentContent.Replace("[IMAGE]", string.Empty);
                                }
                                else
                                {
                                    // With an image name, the "[IMAGEWIDTH]...|]" block is removed
                                    // instead, the OG meta markers are cleared, and the image URL
                                    // is built below.
                                    int imageIndexStart = currentContent.IndexOf("[IMAGEWIDTH]");
                                    string imageTokenEnd = "|]";
                                    int imageIndexEnd = -1;
                                    if (imageIndexStart != -1)
                                    {
                                        imageIndexEnd = currentContent.IndexOf(imageTokenEnd, imageIndexStart + "[IMAGEWIDTH]".Length);
                                        if (imageIndexEnd != -1)
                                        {
                                            currentContent = currentContent.Remove(imageIndexStart, imageIndexEnd + imageTokenEnd.Length - imageIndexStart);
                                        }
                                    }
                                    currentContent = currentContent.Replace("[IMAGEMETAOGFORMAT]", string.Empty);
                                    currentContent = currentContent.Replace("[IMAGEMETAOGTYPE]", string.Empty);

                                    // The file name part comes from the ArticleID attribute. A
                                    // missing attribute throws here, and the method returns an
                                    // empty string.
                                    string imageFileName = string.Concat("", articleDataNode.Attributes["ArticleID"].Value, "");
                                    string sizeTokenStart = "";
                                    string sizeTokenEnd = "]";
                                    imageIndexStart = currentContent.IndexOf(sizeTokenStart);
                                    imageIndexEnd = -1;

                                    // The article's own PortalID selects the SharingInfo whose
                                    // HomeDirectory and portalInfo locate the source image and its
                                    // resized copies.
                                    int articlePortalID = Convert.ToInt32(articleDataNode.Attributes["PortalID"].Value);
                                    // Sharing info is built once per portal ID and reused for
                                    // later links and later renders, as long as SharingInfoDictionary
                                    // lives.
                                    if (!SharingInfoDictionary.ContainsKey(articlePortalID))
                                    {
                                        SharingInfoDictionary.Add(articlePortalID, new SharingInfo(articlePortalID, Request.ApplicationPath));
                                    }
                                    SharingInfo sharingInfo = SharingInfoDictionary[articlePortalID];

                                    // When a size token is found, it is cut from its start through
                                    // the next "]", stripped of brackets and split on ':'. It
                                    // needs at least seven parts, and parts 3 and 5 must parse as
                                    // integers. For example, seven parts with "200" at index 3 and
                                    // "120" at index 5 give a 200×120 image. Otherwise the token
                                    // stays in the text and imageURL stays empty.
                                    if (imageIndexStart != -1)
                                    {
                                        imageIndexEnd = currentContent.IndexOf(sizeTokenEnd, imageIndexStart + sizeTokenStart.Length);
                                        if (imageIndexEnd != -1)
                                        {
                                            string sizeToken = currentContent.Substring(imageIndexStart, imageIndexEnd + sizeTokenEnd.Length - imageIndexStart);
                                            string[] sizeParts = sizeToken.Replace("]", string.Empty).Split(new char[] { ':' });
                                            if (sizeParts.Length >= 7)
                                            {
                                                int imageWidth = 0;
                                                int imageHeight = 0;
                                                if (int.TryParse(sizeParts[3], out imageWidth) && int.TryParse(sizeParts[5], out imageHeight))
                                                {
                                                    // The path combines home directory, article ID,
                                                    // width, height, imageResizeType, module ID and
                                                    // image name, so each size and module maps to a
                                                    // separate file.
                                                    imageURL = VirtualPathUtility.ToAbsolute(string.Concat(sharingInfo.HomeDirectory, "", imageFileName, imageWidth, imageHeight, imageResizeType, moduleConfiguration.ModuleId.ToString(), "", imageName));
                                                    // The resized file is generated only when it is not
                                                    // yet on disk; later requests for the same size find
                                                    // it and skip the resize.
                                                    if (!File.Exists(HttpContext.Current.Server.MapPath(imageURL)))
                                                    {
                                                        // Resize failures are swallowed. The URL is still
                                                        // written into the template even when no file was
                                                        // produced.
                                                        try
                                                        {
                                                            // imageResizeType picks between a proportional
                                                            // resize and a smart resize-and-crop that also takes
                                                            // CropResizeMode; both use ArticleImageJpegQuality.
                                                            if (imageResizeType == "")
                                                            {
                                                                NewsData.ProportionalyResizeImage(sharingInfo.portalInfo.HomeDirectoryMapPath, string.Concat("", sharingInfo.HomeDirectory, ""), HttpUtility.HtmlDecode(imageName), imageWidth, imageHeight, imageFileName, moduleConfiguration.ModuleId, NewsModuleSettings.ArticleImageJpegQuality, "", false, 95);
                                                            }
                                                            else
                                                            {
                                                                NewsData.SmartResizeAndCrop(sharingInfo.portalInfo.HomeDirectoryMapPath, string.Concat("", sharingInfo.HomeDirectory, ""), HttpUtility.HtmlDecode(imageName), imageWidth, imageHeight, imageFileName, moduleConfiguration.ModuleId, NewsModuleSettings.ArticleImageJpegQuality, "", NewsModuleSettings.CropResizeMode, false, 95);
                                                            }
                                                        }
                                                        catch { }
                                                    }
                                                    // Every occurrence of the exact size token text is
                                                    // replaced by the URL.
                                                    currentContent = currentContent.Replace(sizeToken, imageURL);
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Without a size token, the module's ThumbImageWidth and
                                        // ThumbImageHeight set the size, followed by the same
                                        // on-disk check and resize step.
                                        imageURL = VirtualPathUtility.ToAbsolute(string.Concat(sharingInfo.HomeDirectory, "", imageFileName, NewsModuleSettings.ThumbImageWidth, NewsModuleSettings.ThumbImageHeight, imageResizeType, moduleConfiguration.ModuleId.ToString(), "", imageName));
                                        if (!File.Exists(HttpContext.Current.Server.MapPath(imageURL)))
                                        {
                                            try
                                            {
                                                if (imageResizeType == "")
                                                {
                                                    NewsData.ProportionalyResizeImage(sharingInfo.portalInfo.HomeDirectoryMapPath, string.Concat("", sharingInfo.HomeDirectory, ""), HttpUtility.HtmlDecode(imageName), NewsModuleSettings.ThumbImageWidth, NewsModuleSettings.ThumbImageHeight, imageFileName, moduleConfiguration.ModuleId, NewsModuleSettings.ArticleImageJpegQuality, "", false, 95);
                                                }
                                                else
                                                {
                                                    NewsData.SmartResizeAndCrop(sharingInfo.portalInfo.HomeDirectoryMapPath, string.Concat("", sharingInfo.HomeDirectory, ""), HttpUtility.HtmlDecode(imageName), NewsModuleSettings.ThumbImageWidth, NewsModuleSettings.ThumbImageHeight, imageFileName, moduleConfiguration.ModuleId, NewsModuleSettings.ArticleImageJpegQuality, "", NewsModuleSettings.CropResizeMode, false, 95);
                                                }
                                            }
                                            catch { }
                                        }
                                    }
                                    // [IMAGE] receives imageURL, which is still empty when a size
                                    // token was present but unusable.
                                    currentContent = currentContent.Replace("[IMAGE]", imageURL);
                                }

                                // Fragment tokens are applied in the order they appeared in the
                                // template. Each case reads its attribute from ArticleData and
                                // replaces its markers; names matching no case leave their markers
                                // in the text.
                                foreach (string s in unclosedForumTokens)
                                {
                                    switch (s)
                                    {
                                        case "ArticleTitle":
                                            {
                                                string content = string.Empty;
                                                if (articleDataNode.Attributes["ArticleTitle"] != null)
                                                {
                                                    content = articleDataNode.Attributes["ArticleTitle"].Value;
                                                }
                                                // Worked case: "[CHARCOUNT:50]" with a 120-character
                                                // title becomes StringCut(title, 50); with a
                                                // 30-character title or a non-numeric count, it
                                                // becomes the whole title. Only the first count
                                                // marker's number is read, but Replace changes every
                                                // copy of that exact token. A count marker with no
                                                // later "]" makes Substring throw, so the method
                                                // returns an empty string.
                                                string charSubstrToken = "[CHARCOUNT:";
                                                if (currentContent.Contains(charSubstrToken))
                                                {
                                                    string characters = currentContent.Substring(currentContent.IndexOf(charSubstrToken) + charSubstrToken.Length);
                                                    characters = characters.Substring(0, characters.IndexOf("]"));

                                                    int charCount = 0;
                                                    if (int.TryParse(characters, out charCount) && content.Length > charCount)
                                                    {
                                                        // In the title case, line breaks become "<br />" in
                                                        // both the cut and the full form; the ArticleText
                                                        // and ArticleContent cases leave line breaks
                                                        // unchanged.
                                                        currentContent = currentContent.Replace(charSubstrToken + characters + "]", StringHelpers.StringCut(content, charCount).Replace(Environment.NewLine, "<br />"));
                                                    }
                                                    else
                                                    {
                                                        currentContent = currentContent.Replace(charSubstrToken + characters + "]", content.Replace(Environment.NewLine, "<br />"));
                                                    }
                                                }

                                                // [ARTICLEDESCRIPTION] always gets the full title,
                                                // never the shortened one.
                                                currentContent = currentContent.Replace("[ARTICLEDESCRIPTION]", content.Replace(Environment.NewLine, "<br />"));
                                            }
                                            break;
                                        // ArticleText follows the same count-and-replace steps as
                                        // the title, using the raw attribute text without decoding
                                        // or token expansion.
                                        case "ArticleText":
                                            {
                                                string content = string.Empty;
                                                if (articleDataNode.Attributes["ArticleText"] != null)
                                                {
                                                    content = articleDataNode.Attributes["ArticleText"].Value;
                                                }
                                                string charSubstrToken = "[CHARCOUNT:";
                                                if (currentContent.Contains(charSubstrToken))
                                                {
                                                    string characters = currentContent.Substring(currentContent.IndexOf(charSubstrToken) + charSubstrToken.Length);
                                                    characters = characters.Substring(0, characters.IndexOf("]"));

                                                    int charCount = 0;
                                                    if (int.TryParse(characters, out charCount) && content.Length > charCount)
                                                    {
                                                        currentContent = currentContent.Replace(charSubstrToken + characters + "]", StringHelpers.StringCut(content, charCount));
                                                    }
                                                    else
                                                    {
                                                        currentContent = currentContent.Replace(charSubstrToken + characters + "]", content);
                                                    }
                                                }

                                                currentContent = currentContent.Replace("[ARTICLETEXT]", content);
                                            }
                                            break;
                                        case "ArticleContent":
                                            {
                                                string content = string.Empty;
                                                if (articleDataNode.Attributes["ArticleContent"] != null)
                                                {
                                                    content = articleDataNode.Attributes["ArticleContent"].Value;
                                                }
                                                // The content is HTML-decoded first and then
                                                // document and link tokens inside it are expanded,
                                                // so the character count applies to the expanded
                                                // text. ReplaceDocumentToken gets the linked
                                                // article's ID, while ReplaceLinkToken gets
                                                // a.ArticleID, the article being rendered.
                                                content = HttpUtility.HtmlDecode(content);

                                                TokenReplace.ReplaceDocumentToken(ref content, CurrentPortalId, CurrentUrlMeta.NewsModuleId, Convert.ToInt32(articleDataNode.Attributes["ArticleID"].Value), NewsModuleRootPath, CurrentUserId);
                                                TokenReplace.ReplaceLinkToken(ref content, CurrentPortalId, CurrentUrlMeta.NewsModuleId, CurrentUrlMeta.NewsModuleTabId, a.ArticleID, NewsModuleRootPath, SelectedLanguage, UseFriendlyUrls);

                                                string charSubstrToken = "[CHARCOUNT:";
                                                if (currentContent.Contains(charSubstrToken))
                                                {
                                                    string characters = currentContent.Substring(currentContent.IndexOf(charSubstrToken) + charSubstrToken.Length);
                                                    characters = characters.Substring(0, characters.IndexOf("]"));

                                                    int charCount = 0;
                                                    if (int.TryParse(characters, out charCount) && content.Length > charCount)
                                                    {
                                                        currentContent = currentContent.Replace(charSubstrToken + characters + "]", StringHelpers.StringCut(content, charCount));
                                                    }
                                                    else
                                                    {
                                                        currentContent = currentContent.Replace(charSubstrToken + characters + "]", content);
                                                    }
                                                }

                                                currentContent = currentContent.Replace("[ARTICLECONTENT]", content);
                                            }
                                            break;
                                        case "":
                                            {
                                                string content = string.Empty;
                                                if (articleDataNode.Attributes[""] != null)
                                                {
                                                    content = articleDataNode.Attributes[""].Value;
                                                }
                                                // As in ArticleContent, decoding comes before the
                                                // trim, the single-token removal and the token
                                                // expansion, so these steps work on plain markup
                                                // rather than on encoded entities.
                                                content = HttpUtility.HtmlDecode(content);
                                                if (content.Contains(""))
                                                {
                                                    content = content.Substring(0, content.IndexOf(""));
                                                }
                                                StringHelpers.RemoveSingleToken("", "]", ref content);

                                                TokenReplace.ReplaceDocumentToken(ref content, CurrentPortalId, CurrentUrlMeta.NewsModuleId, Convert.ToInt32(articleDataNode.Attributes["ArticleID"].Value), NewsModuleRootPath, CurrentUserId);
                                                TokenReplace.ReplaceLinkToken(ref content, CurrentPortalId, CurrentUrlMeta.NewsModuleId, CurrentUrlMeta.NewsModuleTabId, a.ArticleID, NewsModuleRootPath, SelectedLanguage, UseFriendlyUrls);

                                                string charSubstrToken = "";
                                                if (currentContent.Contains(charSubstrToken))
                                                {
                                                    string characters = currentContent.Substring(currentContent.IndexOf(charSubstrToken) + charSubstrToken.Length);
                                                    characters = characters.Substring(0, characters.IndexOf("]"));

                                                    int charCount = 0;
                                                    if (int.TryParse(characters, out charCount) && content.Length > charCount)
                                                    {
                                                        currentContent = currentContent.Replace(charSubstrToken + characters + "]", StringHelpers.StringCut(content, charCount));
                                                    }
                                                    else
                                                    {
                                                        currentContent = currentContent.Replace(charSubstrToken + characters + "]", content);
                                                    }
                                                }

                                                currentContent = currentContent.Replace("", content);
                                            }
                                            break;
                                        // This repeats the [IMAGE] fill; when the image name was
                                        // empty, [IMAGE] was already blanked above and imageURL is
                                        // empty.
                                        case "IMAGE":
                                            currentContent = currentContent.Replace("[IMAGE]", imageURL);
                                            break;
                                        case "YEAR":
                                            // The server's local year at render time, not the
                                            // article's date.
                                            currentContent = currentContent.Replace("[YEAR]", DateTime.Now.Year.ToString());
                                            break;
                                        case "AUTHOR":
                                            {
                                                int authorUserID = 0;
                                                string authorDisplayText = string.Empty;
                                                DataSet ds = new DataSet();
                                                string authorUserIDAttr = string.Empty;
                                                if (articleDataNode.Attributes["AuthorUserID"] != null)
                                                {
                                                    authorUserIDAttr = articleDataNode.Attributes["AuthorUserID"].Value;
                                                }
                                                // If the attribute is missing or does not parse,
                                                // authorUserID stays 0 and the author shows as "-",
                                                // which also makes [AUTHORLINK] fall back to "#".
                                                if (!string.IsNullOrEmpty(authorUserIDAttr) &&
                                                    int.TryParse(authorUserIDAttr, out authorUserID))
                                                {
                                                    // The user is looked up in the article's portal. An
                                                    // unknown user resets the ID to 0 so that no author
                                                    // link is built.
                                                    UserInfo authorUserInfo = GetUserInfo(Convert.ToInt32(articleDataNode.Attributes["PortalID"].Value), authorUserID);
                                                    if (authorUserInfo != null)
                                                    {
                                                        ds = edsCacheManager.GetAuthorProfileAndUserInfoFromCache(authorUserInfo.UserID, Convert.ToInt32(articleDataNode.Attributes["PortalID"].Value));
                                                        // A non-empty NewsAuthorName attribute overrides the
                                                        // user's DisplayName; an absent or empty one falls
                                                        // back to DisplayName.
                                                        if (articleDataNode.Attributes["NewsAuthorName"] != null)
                                                        {
                                                            if (string.IsNullOrEmpty(articleDataNode.Attributes["NewsAuthorName"].Value))
                                                            {
                                                                authorDisplayText = authorUserInfo.DisplayName;
                                                            }
                                                            else
                                                            {
                                                                authorDisplayText = articleDataNode.Attributes["NewsAuthorName"].Value;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            authorDisplayText = authorUserInfo.DisplayName;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        authorUserID = 0;
                                                        authorDisplayText = "-";
                                                    }
                                                }
                                                else
                                                {
                                                    authorDisplayText = "-";
                                                }

                                                currentContent = currentContent.Replace("[AUTHOR]", authorDisplayText);

                                                if (currentContent.Contains("[AUTHORLINK]"))
                                                {
                                                    // A link is built only for a known author whose
                                                    // cached profile DataSet has a row in its first
                                                    // table; every other case yields "#".
                                                    if (authorUserID != 0 && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                                                    {
                                                        string url = string.Empty;
                                                        // The marker "___DEFAULT___" in the FrndlyURl column
                                                        // means AuthorRssUrl is used exactly as stored.
                                                        if (ds.Tables[0].Rows[0]["FrndlyURl"].ToString() == "___DEFAULT___")
                                                        {
                                                            url = ds.Tables[0].Rows[0]["AuthorRssUrl"].ToString();
                                                        }
                                                        else
                                                        {
                                                            string neweOpenLocCtrId = NewsModuleSettings.OpenLinksInPage == "same" ? CurrentUrlMeta.NewsModuleId.ToString() : string.Empty;
                                                            // Worked case: "same" keeps the current tab and
                                                            // passes the news module ID; an empty setting keeps
                                                            // the current tab with no module ID; a value such as
                                                            // "57|##|..." targets tab 57, the number before the
                                                            // first "|##|".
                                                            int neweOpenLocTabId = NewsModuleSettings.OpenLinksInPage == "same" || string.IsNullOrEmpty(NewsModuleSettings.OpenLinksInPage) ? CurrentUrlMeta.NewsModuleTabId : Convert.ToInt32(NewsModuleSettings.OpenLinksInPage.Substring(0, NewsModuleSettings.OpenLinksInPage.IndexOf("|##|")));
                                                            // With friendly URLs, the target tab is loaded and
                                                            // the provider formats a path made of the tab ID,
                                                            // "/author/", the module ID, the optional tabprefix
                                                            // social parameters, the user name and "/name/"
                                                            // followed by the cleaned display name. Without
                                                            // them, NavigateURL receives the same pieces as
                                                            // extra segments.
                                                            if (UseFriendlyUrls)
                                                            {
                                                                FriendlyUrlProvider provider = FriendlyUrlProvider.Instance();
                                                                TabInfo redirectTab = new TabController().GetTab(neweOpenLocTabId, CurrentPortalId, false);
                                                                url = provider.FriendlyUrl(redirectTab, "" + neweOpenLocTabId.ToString() + "/author/" + neweOpenLocCtrId + (string.IsNullOrEmpty(SocialParameters) ? "" : "tabprefix/" + SocialParameters) + "/" + ds.Tables[0].Rows[0]["UserName"].ToString() + "/name/" + StringHelpers.CleanNameForURLQuery(authorDisplayText));
                                                            }
                                                            else
                                                            {
                                                                url = Globals.NavigateURL(neweOpenLocTabId, string.Empty, new string[] { "/author/" + neweOpenLocCtrId, SocialParameters, "/" + ds.Tables[0].Rows[0]["UserName"].ToString(), "/name/" + StringHelpers.CleanNameForURLQuery(authorDisplayText) });
                                                            }
                                                        }

                                                        currentContent = currentContent.Replace("[AUTHORLINK]", url);
                                                    }
                                                    else
                                                    {
                                                        currentContent = currentContent.Replace("[AUTHORLINK]", "#");
                                                    }
                                                }
                                            }
                                            break;
                                        case "CATEGORIESINFO":
                                            {
                                                int categoriesTabID = CurrentUrlMeta.NewsModuleTabId;
                                                int categoriesModuleID = CurrentUrlMeta.NewsModuleId;
                                                if (articleDataNode.Attributes["CategoryPage"] != null)
                                                {
                                                    if (!string.IsNullOrEmpty(articleDataNode.Attributes["CategoryPage"].Value))
                                                    {
                                                        // The separator is split as the characters '|' and
                                                        // '#' with empty entries dropped, so "12|##|34"
                                                        // gives ["12", "34"], meaning module 12 and tab 34.
                                                        // Without a CategoryPage value, the current news
                                                        // module and tab are used.
                                                        string[] categoryPageInfo = articleDataNode.Attributes["CategoryPage"].Value.Split("|##|".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                                                        categoriesTabID = Convert.ToInt32(categoryPageInfo[1]);
                                                        categoriesModuleID = Convert.ToInt32(categoryPageInfo[0]);
                                                    }
                                                }

                                                // [LANRAVEX_URL] becomes an article link aimed at
                                                // the category module and tab, carrying
                                                // SocialParameters. The ArticleTitle, ArticlePin and
                                                // PortalID attributes must exist, or the outer catch
                                                // empties the whole result.
                                                currentContent = currentContent.Replace("[LANRAVEX_URL]", GarleRioLinkManager.CreateArticleLink(UseFriendlyUrls, CurrentPortalId, articleDataNode.Attributes["ArticleID"].Value, null, articleDataNode.Attributes["ArticleTitle"].Value, articleDataNode.Attributes["ArticlePin"].Value, articleDataNode.Attributes[""].Value, articleDataNode.Attributes[""].Value, categoriesModuleID, categoriesTabID, SocialParameters, "", null, Convert.ToInt32(articleDataNode.Attributes["PortalID"].Value)));
                                            }
                                            break;
                                        case "CreatedDate":
                                            string createdDate = string.Empty;
                                            if (articleDataNode.Attributes["CreatedDate"] != null)
                                            {
                                                createdDate = articleDataNode.Attributes["CreatedDate"].Value;
                                            }

                                            // The stored creation time is treated as UTC and
                                            // shifted to portal time using TimeZoneInfoDifference
                                            // before any date marker is filled.
                                            DateTime newDate = EvriRen.Modules.LanraVexNews.CommonHelper.DateTimeHelper.ConvertDateTimeFromUTC(Convert.ToDateTime(createdDate), CurrentPortalSettings, TimeZoneInfoDifference);

                                            // Despite its name, [DATE:SHORT] is filled with the
                                            // long date form in the current culture.
                                            if (currentContent.Contains("[DATE:SHORT]"))
                                            {
                                                currentContent = currentContent.Replace("[DATE:SHORT]", newDate.ToLongDateString());
                                            }
                                            // Worked case: "[DATE-dd MMM yyyy]" yields the format
                                            // "dd MMM yyyy" and is replaced by newDate.ToString of
                                            // that format. Only the first date marker's format is
                                            // read; a marker with no closing "]" throws and
                                            // empties the result.
                                            string dateSubstrToken = "[DATE-";
                                            if (currentContent.Contains(dateSubstrToken))
                                            {
                                                string dateFormat = currentContent.Substring(currentContent.IndexOf(dateSubstrToken) + dateSubstrToken.Length);
                                                dateFormat = dateFormat.Substring(0, dateFormat.IndexOf("]"));
                                                currentContent = currentContent.Replace(dateSubstrToken + dateFormat + "]", newDate.ToString(dateFormat));
                                            }
                                            break;
                                        case "NEWWINDOW":
                                            // The marker receives the link's Target value as text.
                                            currentContent = currentContent.Replace("[LINK|NEWWINDOW|]", l.Target.ToString());
                                            break;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Non-article links, and every link when no fragment exists, use the item
                        // section filled from the "[LINK|...]" token names.
                        currentContent = strLinksMiddle;

                        foreach (string s in unclosedTokens)
                        {
                            switch (s)
                            {
                                case "ArticleTitle":
                                    // A non-empty title fills "[LINK|LINKTITLE|]". Otherwise the
                                    // marker shows the link's own URL, built by link type as in
                                    // LINKURL below.
                                    if (!string.IsNullOrEmpty(l.Title))
                                        currentContent = currentContent.Replace("[LINK|LINKTITLE|]", l.Title);
                                    else
                                    {
                                        string url = string.Empty;
                                        switch (l.Type)
                                        {
                                            case LinkType.CustomLink:
                                                // Custom links join Protocol and URL with "://".
                                                url = l.Protocol + "://" + l.URL;
                                                break;
                                            case LinkType.Page:
                                                // A page link with no TabID gets "#" instead of a
                                                // navigation URL.
                                                url = !l.TabID.HasValue ? "#" : DotNetNuke.Common.Globals.NavigateURL(l.TabID.Value);
                                                break;
                                            case LinkType.NewsArticle:
                                                // Article URLs come from the stored article XML and
                                                // point at the current news module and tab with no
                                                // social parameters. Any failure is swallowed and
                                                // leaves the marker empty.
                                                try
                                                {
                                                    if (!string.IsNullOrEmpty(l.ExistingArticleDataXml))
                                                    {
                                                        XmlDocument articleDataXmlDoc = new XmlDocument();
                                                        articleDataXmlDoc.XmlResolver = null;
                                                        articleDataXmlDoc.LoadXml(l.ExistingArticleDataXml);
                                                        XmlNode articleDataXmlNode = articleDataXmlDoc.DocumentElement;
                                                        XmlNode articleDataNode = articleDataXmlNode.SelectSingleNode("ArticleData");
                                                        if (articleDataNode != null)
                                                        {
                                                            url = GarleRioLinkManager.CreateArticleLink(UseFriendlyUrls, CurrentPortalId, l.ArticleID.ToString(), null, articleDataNode.Attributes["ArticleTitle"].Value, articleDataNode.Attributes["ArticlePin"].Value, articleDataNode.Attributes[""].Value, articleDataNode.Attributes[""].Value, CurrentUrlMeta.NewsModuleId, CurrentUrlMeta.NewsModuleTabId, "", "", null, Convert.ToInt32(articleDataNode.Attributes["PortalID"].Value));
                                                        }
                                                    }
                                                }
                                                catch { }
                                                break;
                                        }
                                        currentContent = currentContent.Replace("[LINK|LINKTITLE|]", url);
                                    }
                                    break;
                                case "LINKDESCRIPTION":
                                    // The description is inserted as stored, with no encoding or
                                    // line-break handling.
                                    currentContent = currentContent.Replace("[LINK|LINKDESCRIPTION|]", l.Description);
                                    break;
                                case "LINKURL":
                                    // The URL is chosen by link type as for the title fallback;
                                    // any other type leaves it empty.
                                    string linkUrl = string.Empty;
                                    switch (l.Type)
                                    {
                                        case LinkType.CustomLink:
                                            linkUrl = l.Protocol + "://" + l.URL;
                                            break;
                                        case LinkType.Page:
                                            linkUrl = !l.TabID.HasValue ? "#" : DotNetNuke.Common.Globals.NavigateURL(l.TabID.Value);
                                            break;
                                        case LinkType.NewsArticle:
                                            try
                                            {
                                                if (!string.IsNullOrEmpty(l.ExistingArticleDataXml))
                                                {
                                                    XmlDocument articleDataXmlDoc = new XmlDocument();
                                                    articleDataXmlDoc.XmlResolver = null;
                                                    articleDataXmlDoc.LoadXml(l.ExistingArticleDataXml);
                                                    XmlNode articleDataXmlNode = articleDataXmlDoc.DocumentElement;
                                                    XmlNode articleDataNode = articleDataXmlNode.SelectSingleNode("ArticleData");
                                                    if (articleDataNode != null)
                                                    {
                                                        linkUrl = GarleRioLinkManager.CreateArticleLink(UseFriendlyUrls, CurrentPortalId, l.ArticleID.ToString(), null, articleDataNode.Attributes["ArticleTitle"].Value, articleDataNode.Attributes["ArticlePin"].Value, articleDataNode.Attributes[""].Value, articleDataNode.Attributes[""].Value, CurrentUrlMeta.NewsModuleId, CurrentUrlMeta.NewsModuleTabId, "", "", null, Convert.ToInt32(articleDataNode.Attributes["PortalID"].Value));
                                                    }
                                                }
                                            }
                                            catch { }
                                            break;
                                    }
                                    currentContent = currentContent.Replace("[LINK|LINKURL|]", linkUrl);
                                    break;
                                case "NEWWINDOW":
                                    // The same Target text as in the fragment branch.
                                    currentContent = currentContent.Replace("[LINK|NEWWINDOW|]", l.Target.ToString());
                                    break;
                            }
                        }
                    }

                    // Each link adds exactly one line, even when none of its tokens matched.
                    strReplacements.AppendLine(currentContent);
                }

                // The postfix is appended even when empty, which adds only a line break.
                strReplacements.AppendLine(strLinksPostfix);

                return strReplacements.ToString();
            }
            catch
            {
                // Any failure drops all output for this article's links instead of returning
                // partially filled HTML.
                return string.Empty;
            }
        }
        #endregion
    }
}
