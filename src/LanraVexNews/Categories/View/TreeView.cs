/*
 * Renders a category menu as nested HTML div elements from an HTML template that has one section
 * per tree level, and can list articles under their categories. The constructor loads and prepares
 * the template file. GetCategoryMenuHTML splits the template into header, footer and level
 * sections, reads the selected article, event and category from the query string, works out which
 * nodes to open, and calls BuildTreeHTML for each root category. BuildTreeHTML recurses through
 * the children, fills tokens through ReplaceCategoryTokens and appends to the shared result
 * buffer. AddArticles consumes articles from the front of the article list, so that list must
 * follow the tree walk's order and shrinks as the menu is built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Hosting;
using System.IO;
using EvriRen.Modules.LanraVexNews;
using EvriRen.Modules.LanraVexNews.Categories;
using EvriRen.Modules.LanraVexNews.Common.View;
using EvriRen.Modules.LanraVexnews.Categories.View;

namespace EvriRen.Modules.LanraVexNews.Categories.View
{
    /// <summary>
    /// Holds per-render state in instance fields (output buffer, level templates, opened node IDs,
    /// image sharing cache). These fields are filled during GetCategoryMenuHTML and read by the
    /// private builders it calls.
    /// </summary>
    public class TreeView
    {
        /// <summary>
        /// Output buffer that BuildTreeHTML, AddNewLevel, AddNewLevelWithArticles and AddArticles
        /// all append to. GetCategoryMenuHTML wraps its final content with the header and footer
        /// sections.
        /// </summary>
        private StringBuilder result = new StringBuilder();
        /// <summary>
        /// Per-level templates, indexed by category level. Index 0 is the root level, and levels
        /// past the end fall back to the last entry.
        /// </summary>
        private List<CategoryHTMLTemplate> templateList = new List<CategoryHTMLTemplate>();
        /// <summary>
        /// Category IDs whose nodes render expanded even when expandAll is off. It holds the
        /// ancestors of the current category, and also the current category itself when that
        /// category came from the selected article.
        /// </summary>
        private List<int> openedCategoryIDList = new List<int>();
        /// <summary>
        /// Caches one SharingInfo per portal ID, so a menu with many images builds it once per
        /// portal instead of once per category.
        /// </summary>
        private Dictionary<int, SharingInfo> dictionarySharingInfo = new Dictionary<int, SharingInfo>();

        // For "current" Selected and opened node.
        // ---------------------------------------
        // Can be passed in through request
        private int currentArticleID = 0;
        private int currentRecurringID = 0;
        /// <summary>
        /// Read from the query string, but overwritten with the selected article's category when
        /// that article is found in the article list. It is compared with each CategoryID to add
        /// the Active class.
        /// </summary>
        private int currentCategoryID = 0;
        /// <summary>
        /// Loaded from edsCacheManager just before the tree is built. It is passed to
        /// Category.GetURL and used to clean category names in article links.
        /// </summary>
        private Dictionary<string, string> _seoReplaceCharacters;

        private readonly string localResourceFile;
        private readonly string localeCode;
        private readonly string htmlTemplate;

        private readonly bool showEmptyCategories = false;
        private readonly bool displayHeader = false;
        private readonly bool expandAll = false;
        private readonly int nodeExpandLevel = 0;
        private readonly bool passAuthorUserID = false;
        private readonly bool friendlyUrlsEnabled = false;
        /// <summary>
        /// Query string fragment appended to category links. The friendly URL branch uses it as is,
        /// while NavigateURL gets it with QueryStringAmp removed.
        /// </summary>
        private readonly string eventsQueryString;
        private readonly HttpRequest request;
        private readonly bool displayAllAuthors = false;
        private readonly bool hideUnlocalizedItems = false;
        /// <summary>
        /// Appended to both link builders. In the friendly URL branch an ampersand is added in
        /// front of it only when it is not empty.
        /// </summary>
        private readonly string socialParams; //to pass through querystring modsRef, nmType, nmId, socAction, actionRef, dlgId

        private readonly int portalID = 0;
        private readonly int moduleID = -1;
        /// <summary>
        /// Target tab and module for category detail links built by GetCategoryDetailLink. moduleID
        /// is used only for the author filter and image keys.
        /// </summary>
        private readonly int tabIDToOpenResult;
        private readonly int moduleIDToOpenResult;
        private readonly int userID = -1;

        /// <summary>
        /// Copies the settings into readonly fields, then loads the template file once. Every later
        /// call on this instance works from that one processed template.
        /// </summary>
        public TreeView(HttpRequest request
                        , int portalId
                        , int moduleId
                        , int userId
                        , string localResourceFile
                        , string localeCode
                        , bool showEmptyCategories
                        , bool displayHeader
                        , bool expandAll
                        , int nodeExpandLevel
                        , bool passAuthorUserID
                        , string socialParams
                        , string eventsQueryString
                        , bool displayAllAuthors
                        , bool hideUnlocalizedItems
                        , int tabIDToOpenResult
                        , int moduleIDToOpenResult
                        , string htmlTemplatePath)
        {
            this.request = request;
            this.portalID = portalId;
            this.moduleID = moduleId;
            this.userID = userId;
            this.localResourceFile = localResourceFile;
            this.localeCode = localeCode;
            this.showEmptyCategories = showEmptyCategories;
            this.displayHeader = displayHeader;
            this.expandAll = expandAll;
            this.nodeExpandLevel = nodeExpandLevel;
            this.passAuthorUserID = passAuthorUserID;
            this.socialParams = socialParams;
            // Taken from the host setting rather than a parameter. It chooses between the friendly
            // URL provider and NavigateURL for category links, and is passed on to article and
            // category URL builders.
            this.friendlyUrlsEnabled = DotNetNuke.Entities.Host.Host.UseFriendlyUrls;
            this.eventsQueryString = eventsQueryString;
            this.displayAllAuthors = displayAllAuthors;
            this.hideUnlocalizedItems = hideUnlocalizedItems;
            this.tabIDToOpenResult = tabIDToOpenResult;
            this.moduleIDToOpenResult = moduleIDToOpenResult;
            this.htmlTemplate = FileHelper.ReadFile(htmlTemplatePath);
            // Each branch hands the full loop start and end markers to a different StringHelpers
            // routine, chosen by displayHeader. GetCategoryMenuHTML later returns an empty string
            // unless both markers are still present in the template.
            if (this.displayHeader)
            {
                StringHelpers.RemoveOnlyTokens(TemplateHelper.FullLoopStartExp, TemplateHelper.FullLoopEndExp, ref this.htmlTemplate);
            }
            else
            {
                StringHelpers.RemovePartTokens(TemplateHelper.FullLoopStartExp, TemplateHelper.FullLoopEndExp, ref this.htmlTemplate);
            }

            if (!this.displayHeader)
            {
                // Without a header, the level 0 URL token is rewritten to the plain URL token, so
                // the level sections fill it as an ordinary category URL.
                this.htmlTemplate = this.htmlTemplate.Replace("[CategoryMenu:0LevelURL]", "[CategoryMenu:URL]");
            }
        }

        #region property access

        /// <summary>
        /// True when the processed template contains the Count token text, which
        /// ReplaceCategoryTokens fills from Category.Count.
        /// </summary>
        public bool CountArticlesTokenExists
        {
            get
            {
                return htmlTemplate.Contains(TemplateHelper.Count);
            }
        }
        #endregion

        #region Helper functions

        /// <summary>
        /// Collects the distinct token names in a template section, in order of first appearance.
        /// Each name is the text between a DotTokenStart and the next TokenClose.
        /// ReplaceCategoryTokens then switches on these names, so each kind of token is handled
        /// once per category.
        /// </summary>
        private List<string> GetHtmlTokens(string templateHtml)
        {
            List<string> tokens = new List<string>();
            // The scan resumes from each closing marker, so a token never overlaps the previous
            // one. A missing close ends the scan with what has been collected so far.
            int index = templateHtml.IndexOf(TemplateHelper.DotTokenStart);
            while (index != -1)
            {
                // Index to search for close token
                int closeTokenInd = templateHtml.IndexOf(TemplateHelper.TokenClose, index);

                if (closeTokenInd == -1)
                {
                    // Encoutered a mal-formed token, return with what we have.
                    break;
                }

                string token = templateHtml.Substring(index + TemplateHelper.DotTokenStart.Length, closeTokenInd - (index + TemplateHelper.DotTokenStart.Length));

                // Used to strip [CategoryMenu:URL][CategoryMenu:URL]
                if (token.Contains(":") && !token.StartsWith(TemplateHelper.CategoryMenu) && !token.StartsWith(TemplateHelper.CategoryMenuNewLevel))
                {
                    // Keeps only the part before the first colon, so a parameterised token such as
                    // "X:a:b" becomes "X" and matches its switch case. CategoryMenu tokens keep
                    // their full text.
                    token = token.Substring(0, token.IndexOf(":"));
                }

                // Duplicates and the EndCat marker are skipped. With "[.A][.A]", for example, A is
                // listed once, and a single Replace call later fills both occurrences.
                if (!tokens.Contains(token) && token != TemplateHelper.EndCat)
                    tokens.Add(token);

                index = templateHtml.IndexOf(TemplateHelper.DotTokenStart, closeTokenInd);

            }

            return tokens;
        }

        /// <summary>
        /// Builds the link to the category's detail view on tabIDToOpenResult and
        /// moduleIDToOpenResult. It adds the locale, the author filter unless all authors are
        /// shown, the events and localized-view flags, the social parameters, the category ID and
        /// the cleaned category name.
        /// </summary>
        private string GetCategoryDetailLink(int categoryID, string name)
        {
            if (friendlyUrlsEnabled)
            {
                DotNetNuke.Services.Url.FriendlyUrl.FriendlyUrlProvider provider = DotNetNuke.Services.Url.FriendlyUrl.FriendlyUrlProvider.Instance();
                DotNetNuke.Entities.Tabs.TabInfo tab = new DotNetNuke.Entities.Tabs.TabController().GetTab(tabIDToOpenResult, portalID, false);
                // The friendly URL is built from one concatenated query string starting at the
                // home query key. Optional parts become empty strings when their setting is off.
                return provider.FriendlyUrl(tab, Globals.QueryStringHome +
                                            tabIDToOpenResult +
                                            (string.IsNullOrEmpty(localeCode) ? "" : CommonKeys.QS_Locale + localeCode) +
                                            Globals.QueryStringAmpModule +
                                            moduleIDToOpenResult +
                                            (displayAllAuthors ? "" : (CommonKeys.QS_Author + moduleID)) +
                                            (displayAllAuthors ? "" : "&" + CommonKeys.QS_AuthorDisplay + "=" + CommonKeys.AuthorDisplay_One) +
                                            eventsQueryString +
                                            (hideUnlocalizedItems ? "&" + CommonKeys.QS_LocalizedView + "=" + CommonKeys.LocalizedView_Yes : "") +
                                            (string.IsNullOrEmpty(socialParams) ? "" : "&" + socialParams) +
                                            CommonKeys.QS_Category + categoryID +
                                            CommonKeys.QS_CategoryName + StringHelpers.CleanNameForURLQuery(name));
            }
            else
            {
                // NavigateURL takes each parameter as a separate string, so disabled options are
                // passed as empty entries rather than being left out.
                return DotNetNuke.Common.Globals.NavigateURL(tabIDToOpenResult, string.Empty,
                                                            Globals.QS_GarleRioMID + moduleIDToOpenResult.ToString(),
                                                            (string.IsNullOrEmpty(localeCode) ? "" : CommonKeys.QS_Locale + localeCode),
                                                            (displayAllAuthors ? "" : CommonKeys.QS_Author + moduleID),
                                                            (displayAllAuthors ? "" : CommonKeys.QS_AuthorDisplay + "=" + CommonKeys.AuthorDisplay_One),
                                                            (string.IsNullOrEmpty(eventsQueryString) ? "" : eventsQueryString.Replace(Globals.QueryStringAmp, "")),
                                                            (hideUnlocalizedItems ? CommonKeys.QS_LocalizedViewAmp_Yes : ""),
                                                            socialParams,
                                                            CommonKeys.QS_Category + categoryID,
                                                            CommonKeys.QS_CategoryName + StringHelpers.CleanNameForURLQuery(name));
            }
        }

        /// <summary>
        /// Replaces each token named in the list with the value for this category, working on the
        /// caller's string by reference. Token names missing from the switch are left untouched in
        /// the template.
        /// </summary>
        private void ReplaceCategoryTokens(ref string template, List<string> tokens, Category cat, bool acceptWebp = false)
        {
            foreach (string htmlToken in tokens)
            {
                switch (htmlToken)
                {
                    case TemplateHelper.Name:
                        // The name is HTML-encoded here, while the Description token below inserts
                        // CategoryText HTML-decoded. The Text token instead runs it through
                        // DecodeAndCleanHtml.
                        template = template.Replace(TemplateHelper.TokenStart_Name, HttpUtility.HtmlEncode(cat.CategoryName));
                        break;
                    case TemplateHelper.Text:
                        template = template.Replace(TemplateHelper.TokenStart_Text, StringHelpers.DecodeAndCleanHtml(cat.CategoryText));
                        break;
                    case TemplateHelper.Description:
                        template = template.Replace(TemplateHelper.TokenStart_Description, HttpUtility.HtmlDecode(cat.CategoryText));
                        break;
                    case TemplateHelper.URL:
                        // Category.GetURL gets the SEO replacement table loaded in
                        // GetCategoryMenuHTML, so this token needs that table in place before
                        // rendering.
                        template = template.Replace(TemplateHelper.TokenStart_URL, cat.GetURL(portalID, moduleID
                                                                    , displayAllAuthors
                                                                    , hideUnlocalizedItems
                                                                    , _seoReplaceCharacters
                                                                    , friendlyUrlsEnabled
                                                                    , socialParams
                                                                    , eventsQueryString));
                        break;
                    // The case label is the literal "Count", but the replacement targets the full
                    // TemplateHelper.Count text.
                    case "Count":
                        template = template.Replace(TemplateHelper.Count, cat.Count.ToString());
                        break;
                    case TemplateHelper.Image:
                        #region Image
                        // Takes the first image token and its text up to the next ']', including
                        // its width, height and resize parameters. That exact text is then
                        // replaced, so identical image tokens all get the same output.
                        string imageToken = template.Substring(template.IndexOf(TemplateHelper.TokenStart_Image));
                        imageToken = imageToken.Substring(0, imageToken.IndexOf(']') + 1);

                        // A category without an image has its image token removed, and the
                        // resizing and database steps that follow are skipped.
                        if (string.IsNullOrEmpty(cat.CategoryImage))
                        {
                            template = template.Replace(imageToken, string.Empty);
                            break;
                        }

                        // The default size is 100 by 100. A width or height parsed from the token
                        // replaces its default, and a value that does not parse as an integer
                        // leaves the default in place.
                        int thumbnailWidth = 100;
                        int thumbnailHeight = 100;

                        // only response default value if failed to parse the size from image token.
                        if (int.TryParse(StringHelpers.GetValueBetweenColon(imageToken, TemplateHelper.Width), out int size))
                        {
                            thumbnailWidth = size;
                        }
                        if (int.TryParse(StringHelpers.GetValueBetweenColon(imageToken, TemplateHelper.Height), out size))
                        {
                            thumbnailHeight = size;
                        }

                        // The resize mode defaults to Crop when the token gives none. The mode
                        // chooses the resize routine and whether the folder name ends in "p".
                        string imageResize = StringHelpers.GetValueBetweenColon(imageToken, TemplateHelper.Resize);
                        if (string.IsNullOrEmpty(imageResize)) imageResize = TemplateHelper.Crop;

                        // This stored record holds the width, height and resize mode last
                        // generated for this category and module, and drives the choice below.
                        CategoryImage DB_CategoryImage = CategoryDB.GetCategoryMenuImageInfo(cat.CategoryID, moduleID);

                        if (!dictionarySharingInfo.ContainsKey(cat.PortalID))
                        {
                            dictionarySharingInfo.Add(cat.PortalID, new SharingInfo(cat.PortalID, request.ApplicationPath));
                        }
                        SharingInfo info = dictionarySharingInfo[cat.PortalID];

                        // Three cases. With no record, the thumbnail is generated and a record
                        // inserted. When the size or mode differs from the record, the old file is
                        // deleted, a new one generated and the record updated. When everything
                        // matches, nothing is regenerated.
                        if (DB_CategoryImage == null)
                        {
                            if (imageResize == TemplateHelper.Crop)
                                NewsData.ProportionalyResizeImage(info.portalInfo.HomeDirectoryMapPath, info.HomeDirectory, cat.CategoryImage, thumbnailWidth, thumbnailHeight, CommonKeys.Category_ImageFolderName + cat.CategoryID, moduleID, 97, CommonKeys.Category_ImageDefaultName, false, 95);
                            else
                                NewsData.SmartResizeAndCrop(info.portalInfo.HomeDirectoryMapPath, info.HomeDirectory, cat.CategoryImage, thumbnailWidth, thumbnailHeight, CommonKeys.Category_ImageFolderName + cat.CategoryID, moduleID, 97, CommonKeys.Category_ImageDefaultName, CropResizeMode.Center, false, 95);

                            // Records the generated set, so later renders with the same size and
                            // mode reuse the file instead of resizing again.
                            DataAccess.AddCategoryMenuImageSet(moduleID, cat.CategoryID, thumbnailWidth, thumbnailHeight, 1, imageResize);
                        }
                        else if ((DB_CategoryImage.Width != thumbnailWidth) || (DB_CategoryImage.Height != thumbnailHeight) || (DB_CategoryImage.Resizing != imageResize))
                        {
                            // Delete the existing File
                            if (DB_CategoryImage.Resizing == TemplateHelper.Crop)
                                FileHelper.DeleteFile(HttpContext.Current.Server.MapPath(info.HomeDirectory + CommonKeys.Category_ImageFolderName + cat.CategoryID + "/" + CommonKeys.Category_ImageFolderWid + DB_CategoryImage.Width + DB_CategoryImage.Height + "/" + moduleID + CommonKeys.Category_ImageDefaultName + cat.CategoryImage));
                            else
                                FileHelper.DeleteFile(HttpContext.Current.Server.MapPath(info.HomeDirectory + CommonKeys.Category_ImageFolderName + cat.CategoryID + "/" + CommonKeys.Category_ImageFolderWid + DB_CategoryImage.Width + DB_CategoryImage.Height + "p/" + moduleID + CommonKeys.Category_ImageDefaultName + cat.CategoryImage));

                            // Genrate a new File
                            if (imageResize == TemplateHelper.Crop)
                                NewsData.ProportionalyResizeImage(info.portalInfo.HomeDirectoryMapPath, info.HomeDirectory, cat.CategoryImage, thumbnailWidth, thumbnailHeight, CommonKeys.Category_ImageFolderName + cat.CategoryID, moduleID, 97, CommonKeys.Category_ImageDefaultName, false, 95);
                            else
                                NewsData.SmartResizeAndCrop(info.portalInfo.HomeDirectoryMapPath, info.HomeDirectory, cat.CategoryImage, thumbnailWidth, thumbnailHeight, CommonKeys.Category_ImageFolderName + cat.CategoryID, moduleID, 97, CommonKeys.Category_ImageDefaultName, CropResizeMode.Center, false, 95);

                            // The old file is deleted from the folder the stored record points to,
                            // with a "p" suffix for non-Crop modes, before the record is updated
                            // to the new values.
                            DataAccess.UpdateCategoryMenuImageSet(moduleID, cat.CategoryID, thumbnailWidth, thumbnailHeight, 1, imageResize);
                        }


                        //Check if webp is turned on for this tpl
                        if (acceptWebp)
                        {
                            var webp = Path.GetFileNameWithoutExtension(cat.CategoryImage) + TemplateHelper.ImageWebpExtension;
                            // The folder name joins width and height with no separator, so 100 by
                            // 80 gives Category_ImageFolderWid + "10080". It then adds "p/" for
                            // Proportional and "/" otherwise. The file name keeps the original
                            // base name with the webp extension.
                            string newPath = info.HomeDirectory + CommonKeys.Category_ImageFolderName + cat.CategoryID + "/" + CommonKeys.Category_ImageFolderWid + thumbnailWidth + thumbnailHeight + (imageResize == TemplateHelper.Proportional ? "p/" : "/") + moduleID + CommonKeys.Category_ImageDefaultName + webp;

                            // The webp variant is only generated when its file is missing. The
                            // same resize routines are called with their boolean flag set to true.
                            if (!File.Exists(HostingEnvironment.MapPath(newPath)))
                            {
                                if (imageResize == TemplateHelper.Crop)
                                    NewsData.ProportionalyResizeImage(info.portalInfo.HomeDirectoryMapPath, info.HomeDirectory, cat.CategoryImage, thumbnailWidth, thumbnailHeight, CommonKeys.Category_ImageFolderName + cat.CategoryID, moduleID, 97, CommonKeys.Category_ImageDefaultName, true, 95);
                                else
                                    NewsData.SmartResizeAndCrop(info.portalInfo.HomeDirectoryMapPath, info.HomeDirectory, cat.CategoryImage, thumbnailWidth, thumbnailHeight, CommonKeys.Category_ImageFolderName + cat.CategoryID, moduleID, 97, CommonKeys.Category_ImageDefaultName, CropResizeMode.Center, true, 95);
                            }

                            template = template.Replace(imageToken, "<img alt=\"" + HttpUtility.HtmlAttributeEncode(cat.CategoryName) + "\" src=\"" + newPath + "\" />");
                        }
                        else
                        {
                            // Without webp, the src points at the resized copy of the original
                            // file name, built from the same folder scheme as the webp path.
                            template = template.Replace(imageToken, "<img alt=\"" + HttpUtility.HtmlAttributeEncode(cat.CategoryName) + "\" src=\"" + info.HomeDirectory + CommonKeys.Category_ImageFolderName + cat.CategoryID + "/" + CommonKeys.Category_ImageFolderWid + thumbnailWidth + thumbnailHeight + (imageResize == TemplateHelper.Proportional ? "p/" : "/") + moduleID + CommonKeys.Category_ImageDefaultName + cat.CategoryImage + "\" />");
                        }
                        break;
                    #endregion
                    case TemplateHelper.Link:
                        // Unlike the URL token, this link goes to the detail tab and module
                        // configured for results, through GetCategoryDetailLink.
                        template = template.Replace(TemplateHelper.TokenStart_Link, GetCategoryDetailLink(cat.CategoryID, cat.CategoryName));
                        break;
                    case TemplateHelper.LinkURL:
                        // keep the content only for categories with a link
                        if (string.IsNullOrEmpty(cat.CategoryURL))
                        {
                            StringHelpers.RemovePartTokens(TemplateHelper.TokenStart_LinkClose, TemplateHelper.TokenClose, ref template);
                        }
                        else
                        {
                            // Every marker pair is removed one pair at a time while any remains,
                            // so a section containing several such blocks keeps all their content.
                            while (StringHelpers.ContainsTokens(TemplateHelper.TokenStart_LinkClose, TemplateHelper.TokenClose, ref template))
                            {
                                StringHelpers.RemoveOnlyFirstPairOfTokens(TemplateHelper.TokenStart_LinkClose, TemplateHelper.TokenClose, ref template);
                            }
                        }
                        break;
                    case TemplateHelper.LinkOpen:
                        // keep the content only for categories without a link
                        if (string.IsNullOrEmpty(cat.CategoryURL))
                        {
                            // Mirrors the LinkURL case with the outcomes swapped: the open-link
                            // blocks lose only their markers when the category has no URL, and are
                            // removed with RemovePartTokens when it has one.
                            while (StringHelpers.ContainsTokens(TemplateHelper.TokenStart_LinkOpen, TemplateHelper.TokenClose, ref template))
                            {
                                StringHelpers.RemoveOnlyFirstPairOfTokens(TemplateHelper.TokenStart_LinkOpen, TemplateHelper.TokenClose, ref template);
                            }
                        }
                        else
                        {
                            StringHelpers.RemovePartTokens(TemplateHelper.TokenStart_LinkOpen, TemplateHelper.TokenClose, ref template);
                        }
                        break;
                }
            }
        }


        #endregion

        /// <summary>
        /// Renders the menu without articles. CategoryHasArticles is then always false, so only
        /// categories are output.
        /// </summary>
        public string GetCategoryMenuHTML(List<Category> categoryList, bool acceptWebp = false) { return this.GetCategoryMenuHTML(categoryList, null, acceptWebp); }
        /// <summary>
        /// Returns an empty string for an empty category list, an empty template, a template
        /// missing a loop marker, or one with neither header nor footer section. It also changes
        /// the passed lists: it can set Category.Show, and it empties articleList of every article
        /// it reaches.
        /// </summary>
        public string GetCategoryMenuHTML(List<Category> categoryList, List<TreeViewArticleInfo> articleList, bool acceptWebp = false)
        {
            if (categoryList.Count == 0)
                return string.Empty;

            // User has not entered html in Token Field
            if (string.IsNullOrEmpty(this.htmlTemplate))
                return String.Empty;

            if (!this.htmlTemplate.Contains(TemplateHelper.FullLoopStartExp) || !this.htmlTemplate.Contains(TemplateHelper.FullLoopEndExp))
                return String.Empty;

            string resultHTML = String.Empty;
            string[] array = new string[0];
            List<string> results = new List<string>();
            bool headersFound = false;
            string topSection = string.Empty;
            string bottomSection = string.Empty;

            // Each ID is only parsed when its query parameter is present. The fields otherwise
            // keep their earlier values, 0 on a new instance.
            if (request.QueryString[CommonKeys.QS_Article] != null)
                StringHelpers.TryParseIntPrimaryKeySql(request.QueryString[CommonKeys.QS_Article], out currentArticleID);

            if (request.QueryString[CommonKeys.QS_RecurringEvent] != null)
                StringHelpers.TryParseIntPrimaryKeySql(request.QueryString[CommonKeys.QS_RecurringEvent], out currentRecurringID);

            if (request.QueryString[CommonKeys.QS_Category] != null)
                StringHelpers.TryParseIntPrimaryKeySql(request.QueryString[CommonKeys.QS_Category], out currentCategoryID);

            // We need to fix the count if we don't want to show empty categories.
            if (!this.showEmptyCategories)
            {
                // Categories with a zero Count get Show set to false on the caller's objects. The
                // flag itself is not read anywhere in this class.
                foreach (Category cat in categoryList)
                {
                    if (cat.Count == 0)
                        cat.Show = false;
                }
            }

            CategoryController.FixCategoryLevels(categoryList);

            // Splits on the loop start marker with empty entries removed. Each piece is expected
            // to hold one header, level or footer section, plus its own end marker text that is
            // stripped below.
            array = this.htmlTemplate.Split(new string[] { TemplateHelper.FullLoopStartExp }, StringSplitOptions.RemoveEmptyEntries);

            foreach (string item in array)
            {
                results.Add(item);
            }

            if (results.Any())
            {
                for (int i = 0; i < results.Count; i++)
                {
                    if (results[i].Contains(TemplateHelper.Header))
                    {
                        // Takes the text a fixed 17 characters past the header marker's position,
                        // then strips the end markers. Only the first piece containing a header is
                        // used.
                        string temp = results[i].Substring(results[i].IndexOf(TemplateHelper.Header) + 17);
                        temp = temp.Replace(TemplateHelper.HeaderEndCat, "");
                        temp = temp.Replace(TemplateHelper.TokenClose, "");
                        topSection = temp;
                        results.RemoveAt(i);
                        headersFound = true;
                        break;
                    }
                }
                for (int i = 0; i < results.Count; i++)
                {
                    // Every piece containing a level marker is removed from the list whether or
                    // not its level parses. The index is stepped back so that the next piece,
                    // shifted into this slot, is still checked.
                    if (results[i].Contains(TemplateHelper.LevelStart))
                    {

                        int level = 0;
                        // Skips a fixed 14 characters past the level marker and reads digits up to
                        // the next colon as the level number.
                        string item = results[i].Substring(results[i].IndexOf(TemplateHelper.LevelStart) + 14);
                        if (Int32.TryParse(item.Substring(0, item.IndexOf(":")), out level))
                        {
                            item = results[i];
                            item = item.Replace(TemplateHelper.LevelStart + level + TemplateHelper.StartCatClose, string.Empty);
                            item = item.Replace(TemplateHelper.LevelEndCat, string.Empty);
                            item = item.Replace(TemplateHelper.TokenClose, string.Empty);

                            // List.Insert puts the section at position level and throws if level
                            // exceeds the number of sections collected so far. Level sections must
                            // therefore be numbered from 0 with no gaps, in template order.
                            templateList.Insert(level, new CategoryHTMLTemplate() { Template = item, Tokens = GetHtmlTokens(item) });
                        }

                        results.RemoveAt(i);
                        i--;

                    }
                }
                for (int i = 0; i < results.Count; i++)
                {
                    if (results[i].Contains(TemplateHelper.Footer))
                    {
                        // Same extraction as the header. A footer alone is enough to set
                        // headersFound and let rendering go ahead.
                        string temp = results[i].Substring(results[i].IndexOf(TemplateHelper.Footer) + 17);
                        temp = temp.Replace(TemplateHelper.FooterEndCat, "");
                        temp = temp.Replace(TemplateHelper.TokenClose, "");
                        bottomSection = temp;
                        results.RemoveAt(i);
                        headersFound = true;
                        break;
                    }
                }
                // Reading templateList[0] needs at least one parsed level section. Rendering only
                // runs when a header or footer section was found.
                if (headersFound && templateList[0] != null)
                {
                    // open nodes that contain articles
                    if (!expandAll)
                    {
                        if (currentArticleID > 0 && articleList != null)
                        {
                            // When the selected article is in the supplied list, its category
                            // becomes the current category and is opened, so the menu reveals
                            // where the article sits.
                            TreeViewArticleInfo ar = articleList.Where(a => a.ArticleID == currentArticleID).FirstOrDefault();

                            if (ar != null)
                            {
                                currentCategoryID = ar.CategoryID;
                                openedCategoryIDList.Add(currentCategoryID);
                            }
                        }

                        if (currentCategoryID > 0)
                        {
                            // Walks back from the current category through the flat list, keeping
                            // each earlier entry whose level is lower than the last one kept, and
                            // stops at level 0. With levels A0, B1, C2, D1, E2 and E current, this
                            // opens D and then A. This relies on each category following its
                            // ancestors in the list.
                            for (int i = 0; i < categoryList.Count; i++)
                            {
                                if (categoryList[i].CategoryID == currentCategoryID)
                                {
                                    // A root category has no ancestors to open. When the current
                                    // category came from the query string rather than an article,
                                    // it is not added itself.
                                    if (categoryList[i].Level == 0)
                                        break;

                                    int level = categoryList[i].Level;

                                    for (int j = i - 1; j >= 0; j--)
                                    {
                                        if (categoryList[j].Level == 0)
                                        {
                                            openedCategoryIDList.Add(categoryList[j].CategoryID);
                                            break;
                                        }
                                        else if (categoryList[j].Level < level)
                                        {
                                            level = categoryList[j].Level;
                                            openedCategoryIDList.Add(categoryList[j].CategoryID);
                                        }
                                    }

                                    break;
                                }
                            }
                        }
                    }

                    // Loaded before any token replacement, because both GetURL and AddArticles
                    // read this table.
                    this._seoReplaceCharacters = edsCacheManager.GetSEOReplaceCharacters(this.portalID);

                    foreach (Category cat in categoryList)
                    {
                        // Only categories with ParentCategoryID 0 start a branch. Deeper
                        // categories are reached through BuildTreeHTML's recursion, so a category
                        // whose parent is not in the list is not rendered.
                        if (cat.ParentCategoryID == 0)
                        {
                            BuildTreeHTML(categoryList, cat, templateList, articleList, acceptWebp);
                        }
                    }

                    resultHTML = topSection + result.ToString() + bottomSection;

                    // Static localization tokens are resolved once over the whole assembled
                    // output, header and footer included.
                    StringHelpers.TemplateReplaceStaticLocalizations(ref resultHTML, localResourceFile);
                }
            }

            return resultHTML;
        }

        /// <summary>
        /// Appends one category and everything below it to result. A node with children or articles
        /// becomes an open wrapper div. Children that have children of their own recurse, and leaf
        /// children are rendered directly with or without their articles.
        /// </summary>
        private void BuildTreeHTML(List<Category> categoryList
            , Category category
            , List<CategoryHTMLTemplate> templateList
            , List<TreeViewArticleInfo> articleList
            , bool acceptWebp = false)
        {
            // Active is joined to the level number in the class attribute with no space between
            // them.
            string activeCategory = currentCategoryID == category.CategoryID ? TemplateHelper.Active : string.Empty;

            // Uses the template for the category's level, falling back to the last template when
            // the level has no section of its own. With sections for levels 0 and 1, a level 3
            // category uses the level 1 section.
            CategoryHTMLTemplate template = templateList.Count > category.Level && templateList[category.Level] != null ? templateList[category.Level] : templateList[templateList.Count - 1];
            string html = template.Template;
            ReplaceCategoryTokens(ref html, template.Tokens, category, acceptWebp);

            List<Category> children = categoryList.Where(a => a.ParentCategoryID == category.CategoryID).ToList();

            // Articles count only when the head of articleList belongs to this category, because
            // AddArticles consumes the list in tree order.
            if (children.Any() || CategoryHasArticles(category, articleList))
            {
                // A node is expanded by expandAll, by being in openedCategoryIDList, or by being
                // shallower than nodeExpandLevel. With nodeExpandLevel 2, levels 0 and 1 start
                // expanded.
                if (expandAll || openedCategoryIDList.Contains(category.CategoryID) || this.nodeExpandLevel > category.Level)
                {
                    // In the expanded case, CollapsedToken inside the section is replaced with the
                    // Collapsed value. In the collapsed case the token is left as it is.
                    html = html.Replace(TemplateHelper.CollapsedToken, TemplateHelper.Collapsed);
                    result.Append("<div class=\"" + TemplateHelper.treeNode + category.Level + activeCategory + " " + TemplateHelper.Expanded + "\">" + "\n" + html + "\n");
                }
                else
                {
                    result.Append("<div class=\"" + TemplateHelper.treeNode + category.Level + activeCategory + " " + TemplateHelper.Collapsed + "\">" + "\n" + html + "\n");
                }

                // Articles are emitted inside this node's div and before its child categories, so
                // they appear above the subcategories.
                if (CategoryHasArticles(category, articleList))
                    AddArticles(category, articleList);

                if (children.Any())
                {
                    foreach (Category childeCategory in children)
                    {
                        // Checks for grandchildren to decide between recursion and rendering the
                        // leaf inline. Both paths pick the template and active class the same way.
                        if (categoryList.Where(a => a.ParentCategoryID == childeCategory.CategoryID).Any())
                        {
                            BuildTreeHTML(categoryList, childeCategory, templateList, articleList, acceptWebp);
                        }
                        else
                        {
                            activeCategory = currentCategoryID == childeCategory.CategoryID ? TemplateHelper.Active : string.Empty;

                            template = templateList.Count > childeCategory.Level && templateList[childeCategory.Level] != null ? templateList[childeCategory.Level] : templateList[templateList.Count - 1];
                            html = template.Template;
                            ReplaceCategoryTokens(ref html, template.Tokens, childeCategory, acceptWebp);

                            // A leaf that owns the next articles gets a wrapper div with an
                            // expanded or collapsed state. Otherwise it gets a single closed div.
                            if (CategoryHasArticles(childeCategory, articleList))
                            {
                                AddNewLevelWithArticles(childeCategory, articleList, ref html, activeCategory);
                            }
                            else
                            {
                                AddNewLevel(childeCategory, ref html, activeCategory);
                            }
                        }
                    }
                }

                // Closes the wrapper div opened above, after its articles and all descendant nodes
                // have been appended.
                result.Append("</div>\n");
            }
            else
            {
                // A category with no children and no articles becomes a self-contained div with no
                // expanded or collapsed class.
                AddNewLevel(category, ref html, activeCategory);
            }
        }

        private bool CategoryHasArticles(Category category, List<TreeViewArticleInfo> articleList)
        {
            // Looks only at the first remaining article. An article list in a different order from
            // the tree walk is never matched, and AddArticles is never reached for it.
            return articleList != null && articleList.Any() && category.CategoryID == articleList[0].CategoryID;
        }
        /// <summary>
        /// Used for leaf categories that own articles. The expand rule matches BuildTreeHTML, and
        /// the div holds the category section followed by its article list.
        /// </summary>
        private void AddNewLevelWithArticles(Category category, List<TreeViewArticleInfo> articleList, ref string html, string activeCategory)
        {
            if (expandAll || openedCategoryIDList.Contains(category.CategoryID) || this.nodeExpandLevel > category.Level)
            {
                html = html.Replace(TemplateHelper.CollapsedToken, TemplateHelper.Collapsed);
                result.Append("<div class=\"" + TemplateHelper.treeNode + category.Level + activeCategory + " " + TemplateHelper.Expanded + "\">" + "\n" + html + "\n");
            }
            else
            {
                result.Append("<div class=\"" + TemplateHelper.treeNode + category.Level + activeCategory + " " + TemplateHelper.Collapsed + "\">" + "\n" + html + "\n");
            }

            AddArticles(category, articleList);
            result.Append("</div>\n");
        }

        private void AddNewLevel(Category category, ref string html, string activeCategory)
        {
            // Leaf nodes have nothing to expand, so the collapsed marker is removed outright.
            html = html.Replace(TemplateHelper.CollapsedToken, "");
            result.Append("<div class=\"" + TemplateHelper.treeNode + category.Level + activeCategory + "\">" + "\n" + html + "\n</div>\n");
        }

        /// <summary>
        /// Emits a ul of links for the articles at the front of articleList that belong to this
        /// category, removing each one it handles. The caller must have checked that the list is
        /// not empty.
        /// </summary>
        private void AddArticles(Category category, List<TreeViewArticleInfo> articleList)
        {
            int totalArticleCount = articleList.Count;
            // The first article's Count acts as the maximum number of articles shown for this
            // category.
            int thisCategoryArticleCount = articleList[0].Count;

            // Extra link parameters carry the category ID and its SEO-cleaned name, plus the
            // current user ID when passAuthorUserID is on.
            string customArticleParams = TemplateHelper.CategoryID + category.CategoryID + TemplateHelper.CategoryName + StringHelpers.CleanNameForURLQuery(StringHelpers.ReplaceCharacters(category.CategoryName, this._seoReplaceCharacters)) + (passAuthorUserID ? ("&ascruid=" + (this.userID)) : "");

            // while there are articles, and we can add more to the current count, build the articles
            result.Append("<ul class=\"" + TemplateHelper.treeNodeArticle + " level\">");
            // Stops at the per-category limit, at the end of the list, or at the first article of
            // another category.
            while (thisCategoryArticleCount > 0 && totalArticleCount > 0)
            {
                if (articleList[0].CategoryID != category.CategoryID)
                    break;

                // An article is marked selected when its ID matches the current article and it is
                // either not recurring or its recurring ID matches currentRecurringID.
                bool selected = articleList[0].ArticleID == currentArticleID && (!articleList[0].RecurringID.HasValue || articleList[0].RecurringID.Value == currentRecurringID);

                result.Append(String.Format("<li class=\"" + TemplateHelper.treeNodeArticle + " item " + (selected ? "selected" : "") + "\">{0}</li>"
                    , "<a class=\"" + TemplateHelper.treeNodeArticle + " item-link\" href=\"" + GarleRioLinkManager.CreateArticleLink(friendlyUrlsEnabled, portalID, articleList[0].ArticleID.ToString(), articleList[0].RecurringID, articleList[0].Title, articleList[0].TitleLink, articleList[0].DetailType, articleList[0].DetailTypeData, articleList[0].NewsModuleID, articleList[0].TabID, "", customArticleParams)
                    + "\">" + HttpUtility.HtmlEncode(articleList[0].Title) + "</a>"));

                totalArticleCount--;

                // Removing the head is how the list advances. The next category's articles then
                // sit at index 0 for CategoryHasArticles.
                articleList.RemoveAt(0);
                thisCategoryArticleCount--;
            }

            // if there are more articles than we want, just remove them
            while (articleList.Count > 0 && articleList[0].CategoryID == category.CategoryID)
            {
                // Drops this category's articles beyond the limit. With Count 3 and five articles,
                // three are listed and two discarded, leaving the next category's articles at the
                // head.
                articleList.RemoveAt(0);
            }

            result.Append("</ul>");
        }

        /// <summary>
        /// One level section: its template text and the distinct token names found in it by
        /// GetHtmlTokens, worked out once when the template is parsed.
        /// </summary>
        private class CategoryHTMLTemplate
        {
            public string Template { get; set; }
            public List<string> Tokens { get; set; }
        }

    }
}
