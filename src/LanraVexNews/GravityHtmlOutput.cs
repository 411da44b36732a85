/*
 * Builds the HTML for an article's media gallery, plus the object-literal text a client script
 * uses to set the gallery up. The main CreateGravityGalleryHtml overload loads the gallery
 * settings and splits a template file into header, item and footer sections. It then chooses a
 * lightbox type, loads all of the article's media, renders one page of item markup, and writes an
 * entry for each media item into a lightbox array using GenerateSMBItemData or
 * GenerateSmbLightItem. GetCurrentPageQueryStrings supplies the filtered query-string prefix that
 * each media sharing link extends with a mediaId. Results go back through the return value and
 * several ref parameters, and the call also changes the request thread's CurrentCulture.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Text;
using System.IO;
using System.Globalization;
using System.Threading;
using System.Text.RegularExpressions;
using EvriRen.Modules.LanraVexNews;
using EvriRen.Modules.LanraVexNews.SocialMediaBoxLite;
using EvriRen.Modules.LanraVexNews.GalleryIntegration.Common;
using DotNetNuke.Entities.Host;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Services.Localization;
using EvriRen.Modules.LanraVexNews.FrameworkHelpers;
using System.Web.Hosting;
using Newtonsoft.Json;

namespace EvriRen.Modules.LanraVexNews
{
    /// <summary>
    /// Holds only static methods and keeps no fields, so each call depends only on its parameters,
    /// the settings cache, the database helpers and the current HttpContext.
    /// </summary>
    public class GravityHtmlOutput : System.Web.SessionState.IRequiresSessionState
    {
        /// <summary>
        /// Overload for callers that do not need the paging figures. It passes throwaway locals for
        /// totalMedia, mediaRemaining and loadMoreButtonMessage and forwards everything else
        /// unchanged. backLink and gravityGalleryInit are still written back to the caller through
        /// their ref parameters.
        /// </summary>
        public static string CreateGravityGalleryHtml(string htmlTokenContainer, SettingsController.NewsModuleSettings CombinedNewsSettings, PermissionsController.Permissions Permissions,
            PortalSettings portalSettings, int TabId, int ModuleId, DotNetNuke.Entities.Users.UserInfo userInfo, HttpRequest Request, Article openedArticle, string localCode, bool EnableCommunityMode, bool renderItemsOnly, int page, ref string backLink, ref string gravityGalleryInit, CropResizeMode cropResizeMode, 
            bool inArticleList, bool disableSocialMediaBoxSharingButtons, bool createWebp)
        {
            int totalMedia = 0;
            int mediaRemaining = 0;
            string loadMoreButtonMessage = string.Empty;
            return CreateGravityGalleryHtml(htmlTokenContainer, CombinedNewsSettings, Permissions, portalSettings, TabId, ModuleId, userInfo, Request, openedArticle, localCode, EnableCommunityMode, renderItemsOnly, page,
                ref totalMedia, ref mediaRemaining, ref loadMoreButtonMessage, ref backLink, ref gravityGalleryInit, cropResizeMode, inArticleList, disableSocialMediaBoxSharingButtons, createWebp);
        }
        /// <summary>
        /// Returns the gallery markup for one page. It returns an empty string when ItemsPerPage is
        /// zero, or on page 1 when htmlTokenContainer lacks the media-items start marker. When
        /// renderItemsOnly is true, only the item divs are produced and the container, header,
        /// footer and init text are skipped. Otherwise gravityGalleryInit receives the init object
        /// text, which is added to the returned HTML only when inArticleList is true. The
        /// openedArticle argument is read in every branch, including article lists.
        /// </summary>
        public static string CreateGravityGalleryHtml(string htmlTokenContainer, SettingsController.NewsModuleSettings NewsModuleSettings, PermissionsController.Permissions Permissions,
            PortalSettings portalSettings, int TabId, int ModuleId, DotNetNuke.Entities.Users.UserInfo userInfo, HttpRequest Request, Article openedArticle, string localCode, bool EnableCommunityMode, bool renderItemsOnly, int page
            , ref int totalMedia, ref int mediaRemaining, ref string loadMoreButtonMessage, ref string backLink, ref string gravityGalleryInit, CropResizeMode cropResizeMode, bool inArticleList, bool disableSocialMediaBoxSharingButtons,
            bool createWebp)
        {
            string output = string.Empty;
            GravityGallerySettings gravitySettings = null;
            var UseDefaultGallerySettings = NewsModuleSettings.UseGalleryDefault;
            var portalId = portalSettings.PortalId;
            var moduleId = ModuleId;
            // Passes the article ID only for a single article view; in an article list it passes
            // null. If the cache yields nothing, gravitySettings stays null, the whole rendering
            // block is skipped, and output stays empty.
            edsCacheManager.GetGravityGallerySettingsFromCache(ref gravitySettings, UseDefaultGallerySettings, portalId, moduleId, !inArticleList ? openedArticle.ArticleID : (int?)null); 
            if (gravitySettings != null)
            {
                // Zero items per page makes the method return nothing. This also keeps the later
                // index / ItemsPerPage page calculation from dividing by zero.
                if (gravitySettings.ItemsPerPage == 0){ return string.Empty; }
                gravitySettings.ModuleID = ModuleId;
                // Any page number below 1 is clamped to 1, so the mediaStart and mediaEnd
                // arithmetic further down never goes negative.
                if (page < 1) { page = 1; }
                string templatepath = string.Empty;
                // With theme changes enabled and a DetailsTheme other than "(Default)", the
                // article's DetailsTemplate folder is used; otherwise the module's
                // TemplatesFolderDetails is used. Either way templatepath ends with "/", so the
                // container check below always finds a slash.
                if (NewsModuleSettings.EnableThemeChange && openedArticle.DetailsTheme != "(Default)")
                {
                    templatepath = templatepath + openedArticle.DetailsTemplate + "/";
                }
                else
                {
                    templatepath = templatepath + NewsModuleSettings.TemplatesFolderDetails + "/";
                }
                // Maps the virtual path
                // ~/DesktopModules/LanraVexnews/Templates/{folder}/GravityGallery/{Template} to a
                // physical path. For example, folder "Blue/" and Template "grid.html" resolve to
                // .../Templates/Blue/GravityGallery/grid.html.
                string filepath = HostingEnvironment.MapPath("~/DesktopModules/LanraVexnews/Templates/" + templatepath + "GravityGallery/" + gravitySettings.Template);
                string galleryItem = string.Empty;
                string galleryFooter = string.Empty;
                string headerTemplate = string.Empty;
                string completefile = string.Empty;
                // A template file may hold three sections, each wrapped in its own tag pair. A
                // section whose opening or closing tag is missing stays an empty string, so a file
                // with only <gallery-items> renders items with no header or footer.
                if (File.Exists(filepath))
                {
                    StreamReader sr = new StreamReader(filepath);
                    try
                    {
                        completefile = sr.ReadToEnd();
                        if (completefile.Contains("<gallery-header>") && completefile.Contains("</gallery-header>"))
                        {
                            // Takes the text after the first opening tag, then the next line cuts
                            // it at the first closing tag. For example,
                            // "a<gallery-header>X</gallery-header>b" yields "X".
                            headerTemplate = completefile.Substring(completefile.IndexOf("<gallery-header>") + ("<gallery-header>").Length);
                            headerTemplate = headerTemplate.Substring(0, headerTemplate.IndexOf("</gallery-header>"));
                        }
                        if (completefile.Contains("<gallery-items>") && completefile.Contains("</gallery-items>"))
                        {
                            galleryItem = completefile.Substring(completefile.IndexOf("<gallery-items>") + ("<gallery-items>").Length);
                            galleryItem = galleryItem.Substring(0, galleryItem.IndexOf("</gallery-items>"));
                        }
                        if (completefile.Contains("<gallery-footer>") && completefile.Contains("</gallery-footer>"))
                        {
                            galleryFooter = completefile.Substring(completefile.IndexOf("<gallery-footer>") + ("<gallery-footer>").Length);
                            galleryFooter = galleryFooter.Substring(0, galleryFooter.IndexOf("</gallery-footer>"));
                        }
                    }
                    catch
                    {

                    }
                    finally
                    {
                        sr.Close();
                    }
                }
                else
                {
                    // Built-in markup used when no template file exists. Its {filepath}, {width},
                    // {height}, {title}, {pagination} and {loadMorePictures} placeholders go
                    // through the same token scanning as a file template.
                    headerTemplate = "<h4>&lt;gallery&gt;</h4>";
                    galleryItem = "<img src=\"{filepath}\" width=\"{width}px\" height=\"{height}px\" alt=\"{title}\" class=\"img img-responsive\" \">";
                    galleryFooter = "\r\n                        {pagination}\r\n                        <br/>\r\n                        <button type=\"button\" class=\"btn btn-primary\" id=\"lanravexnews-gallery-loadmore\">{loadMorePictures}</button>";
                }
                // contentToRender collects the pagination markup handed to the token replacers,
                // while htmlOutput accumulates the markup that is returned. smbItemsData becomes
                // the lightbox media array text.
                StringBuilder contentToRender = new StringBuilder();
                StringBuilder htmlOutput = new StringBuilder();
                List<string> tokensInFile = new List<string>();
                List<string> tokensInHeaderAndFooter = new List<string>();
                StringBuilder smbItemsData = new StringBuilder();
                string portalHome = portalSettings.HomeDirectory;
                string portalHomePath = portalSettings.HomeDirectoryMapPath;
                string backToUrl = string.Empty;
                // These flags are set by reference inside the token and item helpers while items
                // render. loadAudioJS and showMediaWithEmptyResource later end up in the init
                // object text.
                bool JS = false;
                bool loadFlwPlayer5 = false;
                bool loadAudioJS = false;
                bool showMediaWithEmptyResource = false;
                // FixedPortalId starts as the current portal and is switched to the article's own
                // portal when the two differ. It then goes into each lightbox item's portalID.
                int FixedPortalId = portalSettings.PortalId;
                string moduleURLPath = System.Web.HttpContext.Current.Request.ApplicationPath;
                // A root application path "/" becomes "", and "/app" becomes "/app/". This lets
                // the path be prefixed directly onto "DesktopModules/..." and onto the portal home
                // path.
                if (moduleURLPath.Length > 1)
                    moduleURLPath += "/";
                else
                    moduleURLPath = "";
                string Resxfolder = moduleURLPath + "DesktopModules/LanraVexnews/";
                string ResxName = Resxfolder + "/App_LocalResources/view.Resx";
                // Sets the thread culture and picks a localized resource file. A localCode that
                // names a specific culture is used with its own resx if one exists, falling back
                // to the portal default language's resx. An empty or unrecognized localCode falls
                // back to the default language for both. For example, "de-DE" with no de-DE file
                // but an existing en-US file (default en-US) uses the en-US resx while the culture
                // is de-DE.
                if (!string.IsNullOrEmpty(localCode))
                {
                    // Only specific cultures are matched, so a neutral code such as "de" fails
                    // this test and is handled like an unknown code.
                    if (CultureInfo.GetCultures(CultureTypes.SpecificCultures).Any(culture => culture.Name == localCode))
                    {
                        Thread.CurrentThread.CurrentCulture = new CultureInfo(localCode);
                        if (System.IO.File.Exists(DotNetNuke.Common.Globals.ApplicationMapPath + "/DesktopModules/LanraVexNews/App_LocalResources/view.Resx." + localCode + ".resx"))
                            ResxName = Resxfolder + "/App_LocalResources/view.Resx." + localCode + ".resx";
                        else if (System.IO.File.Exists(DotNetNuke.Common.Globals.ApplicationMapPath + "/DesktopModules/LanraVexNews/App_LocalResources/view.Resx." + portalSettings.DefaultLanguage + ".resx"))
                            ResxName = Resxfolder + "/App_LocalResources/view.Resx." + portalSettings.DefaultLanguage + ".resx";
                    }
                    else
                    {
                        Thread.CurrentThread.CurrentCulture = new CultureInfo(portalSettings.DefaultLanguage);
                        if (System.IO.File.Exists(DotNetNuke.Common.Globals.ApplicationMapPath + "/DesktopModules/LanraVexNews/App_LocalResources/view.Resx." + portalSettings.DefaultLanguage + ".resx"))
                            ResxName = Resxfolder + "/App_LocalResources/view.Resx." + portalSettings.DefaultLanguage + ".resx";
                    }
                }
                else
                {
                    Thread.CurrentThread.CurrentCulture = new CultureInfo(portalSettings.DefaultLanguage);
                    if (System.IO.File.Exists(DotNetNuke.Common.Globals.ApplicationMapPath + "/DesktopModules/LanraVexNews/App_LocalResources/view.Resx." + portalSettings.DefaultLanguage + ".resx"))
                        ResxName = Resxfolder + "/App_LocalResources/view.Resx." + portalSettings.DefaultLanguage + ".resx";
                }
                // The chosen resource path may be redirected by LocalizationHelper.GetResxFile
                // according to CustomResxFolder. All later Localization.GetString calls read from
                // the result.
                ResxName = LocalizationHelper.GetResxFile(ResxName, NewsModuleSettings.CustomResxFolder);

                //open the gallery container
                if (!renderItemsOnly && templatepath.Contains("/"))
                {
                    string templateName = templatepath.Substring(templatepath.IndexOf("/")).Replace("/", "");
                    htmlOutput.Append("<div id=\"eds_gallery_" + ModuleId + "-" + openedArticle.ArticleID + "\" class=\"eds_gallery eds_gallery_" + templateName + "\">");
                }
                GalleryLightboxType galleryLightbox = GalleryLightboxType.None;
                // On mobile devices both social media box variants are replaced by
                // SocialMediaBoxPlus. Detection first uses the browser capability flag; only when
                // that says no and a user agent is present is the regex tested. Any other
                // configured lightbox is used as is.
                if (gravitySettings.GalleryLightbox == GalleryLightboxType.SocialMediaBoxLite || gravitySettings.GalleryLightbox == GalleryLightboxType.SocialMediaBox)
                {
                    bool IsMobileDevice = Request.Browser.IsMobileDevice;
                    if (!IsMobileDevice && !String.IsNullOrEmpty(Request.UserAgent))
                    {
                        IsMobileDevice = new Regex("(android|bb\\d+|meego).+mobile|avantgo|bada\\/|blackberry|blazer|compal|elaine|fennec|hiptop|iemobile|ip(hone|od)|iris|kindle|lge |maemo|midp|mmp|opera m(ob|in)i|palm( os)?|phone|p(ixi|re)\\/|plucker|pocket|psp|series(4|6)0|symbian|treo|up\\.(browser|link)|vodafone|wap|windows (ce|phone)|xda|xiino", RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled).IsMatch(Request.UserAgent);
                    }
                    if (IsMobileDevice)
                    {
                        galleryLightbox = GalleryLightboxType.SocialMediaBoxPlus;
                    }
                    else
                    {
                        galleryLightbox = gravitySettings.GalleryLightbox;
                    }
                }
                else
                {
                    galleryLightbox = gravitySettings.GalleryLightbox;
                }
                bool UseFriendlyUrls = Host.UseFriendlyUrls;
                // Loads every media item for the article at once. Paging is then done in memory by
                // position, so the lightbox array can cover all items while the HTML shows just
                // one page.
                List<GravityGalleryMedia> mediatoDisplay = GravityGalleryDB.GetArticleGalleriesContent(portalSettings.PortalId, gravitySettings, userInfo.UserID, openedArticle.ArticleID, localCode);
                bool hasOnlyOneGallery = true;
                // The distinct gallery IDs decide ArticleGalleryID. Exactly one ID overwrites it.
                // Several IDs keep an existing value or default to the first ID, and set
                // hasOnlyOneGallery to false. No media leaves it unchanged. For example, gallery
                // IDs 7, 7, 9 with no prior value give 7 and hasOnlyOneGallery false.
                List<int> galleries = mediatoDisplay.Select(a => a.GalleryID).Distinct().ToList();
                if (galleries != null && galleries.Count == 1)
                {
                    openedArticle.ArticleGalleryID = galleries[0];
                }
                else if (galleries != null && galleries.Count > 1)
                {
                    hasOnlyOneGallery = false;
                    if (!openedArticle.ArticleGalleryID.HasValue)
                    {
                        openedArticle.ArticleGalleryID = galleries[0];
                    }
                }
                // Without a gallery ID the default GalleryInfo object is kept, and its GalleryID
                // is what the back link and header tokens receive.
                GalleryInfo galleryInfo = new GalleryInfo();
                if (openedArticle.ArticleGalleryID.HasValue)
                {
                    galleryInfo = GravityGalleryDB.LoadGalleryInfoByGalleryID(portalSettings.PortalId, openedArticle.ArticleGalleryID.Value, localCode);
                }
                // The back link is computed only when the container template has a back-link
                // marker and ShowLinkToGravityGallery is on. Both GravityModuleTabId and
                // GravityModuleModuleId must then have values, because .Value is read on each.
                if (htmlTokenContainer.Contains("<!--[BackLinkStart]-->") || htmlTokenContainer.Contains("<!--[BackLinkContainerStart]-->"))
                {
                    if (gravitySettings.ShowLinkToGravityGallery)
                        backLink = MediaManipulation.GeneratGravityBackLinkURL(gravitySettings.GravityModuleTabId.Value, gravitySettings.GravityModuleModuleId.Value,
                            galleryInfo.GalleryID, hasOnlyOneGallery, UseFriendlyUrls, portalSettings.PortalId);
                }
                // Page 1 renders only if the container template has a media-items marker. Later
                // pages, requested by load-more, skip this check. backLink has already been
                // written before this return.
                if (page == 1 && !htmlTokenContainer.Contains("<!--[MediaItemsContainerStart]-->"))
                { return ""; }
                int mediaidToOpen = 0;
                // A numeric mediaId in the query string selects the page that contains that item.
                // For example, index 30 with 12 per page gives page 30 / 12 + 1 = 3. An ID not in
                // the list resets mediaidToOpen to 0 and leaves page unchanged.
                if (Request.QueryString["mediaId"] != null && int.TryParse(Request.QueryString["mediaId"], out mediaidToOpen))
                {
                    var index = mediatoDisplay.FindIndex(e => e.PictureID == mediaidToOpen);
                    if (index == -1)
                        mediaidToOpen = 0;
                    else
                        page = index / gravitySettings.ItemsPerPage + 1;
                }
                // Counts items after the current page, clamped at zero. With 40 items and 12 per
                // page, page 3 gives 40 - 36 = 4, and page 4 gives -8, which becomes 0.
                mediaRemaining = mediatoDisplay.Count - page * gravitySettings.ItemsPerPage;
                if (mediaRemaining < 0) mediaRemaining = 0;
                totalMedia = mediatoDisplay.Count;
                // The pagination block appears only when there is more than one page and
                // pagination is enabled. The message depends on what remains: more than a full
                // page, exactly none, or 1 to ItemsPerPage. Each message has an English fallback
                // for when the resource lookup returns null.
                if (mediatoDisplay.Count > gravitySettings.ItemsPerPage && gravitySettings.EnablePagination)
                {
                    string loadmoreformat = null;
                    if (mediaRemaining > gravitySettings.ItemsPerPage)
                    {
                        loadmoreformat = Localization.GetString("htmloutput_Loadmoretext.Text", ResxName);
                        if (loadmoreformat == null)
                        {
                            loadmoreformat = "There are {0} more pictures. The next {1} will be loaded";
                        }
                    }
                    else if (mediaRemaining == 0)
                    {
                        loadmoreformat = Localization.GetString("htmloutput_Loadmorelasttext.Text", ResxName);
                        if (loadmoreformat == null)
                        {
                            loadmoreformat = "There are no more pictures";
                        }
                    }
                    else
                    {
                        loadmoreformat = Localization.GetString("htmloutput_Loadmoreabouttofinishtext.Text", ResxName);
                        if (loadmoreformat == null)
                        {
                            loadmoreformat = "There are {0} more pictures. The next {1} will be loaded";
                        }
                    }
                    string loadMoreButtonText = Localization.GetString("htmloutput_Loadmorelinktext.Text", ResxName);
                    if (loadMoreButtonText == null)
                    {
                        loadMoreButtonText = " Load More Pictures";
                    }
                    // {0} is the number of items remaining and {1} is ItemsPerPage. For example,
                    // 40 items on page 1 gives "There are 28 more pictures. The next 12 will be
                    // loaded". The text is also returned through loadMoreButtonMessage.
                    loadMoreButtonMessage = string.Format(loadmoreformat, mediaRemaining, gravitySettings.ItemsPerPage);
                    // This markup goes into contentToRender, not htmlOutput. It is built before
                    // the header, footer and item token replacement runs, because those calls are
                    // handed contentToRender.
                    contentToRender.Append("<div class=\"pagination_tags\">");
                    contentToRender.Append("<div class=\"lanravexnews-gallery-pages\"></div>");
                    contentToRender.Append("<input type=\"button\" title=\"" + loadMoreButtonMessage + "\" value=\"" + loadMoreButtonText + "\" class=\"lanravexnews-popup-button lanravexnews-popup-button-flat pull-right\" id=\"lanravexnews-gallery-loadmore\">");
                    contentToRender.Append("</div>");
                }
                // The result is shown as a banner in the header section and is also passed to
                // every item's token replacement.
                bool gWatermarkTempImageNotExists = GalleryDataAccess.CheckForDemoGallery();
                // For an article from another portal, the owning portal's home directory and
                // physical path are used. Thumbnails and media URLs then resolve against that
                // portal. HomeDirectory is given a leading "/" here.
                if (openedArticle.PortalID != portalSettings.PortalId)
                { 
                    DotNetNuke.Entities.Portals.PortalController pC = new DotNetNuke.Entities.Portals.PortalController();
                    PortalInfo pI = pC.GetPortal(openedArticle.PortalID);
                    portalHome = "/" + pI.HomeDirectory;
                    portalHomePath = pI.HomeDirectoryMapPath;
                    FixedPortalId = openedArticle.PortalID;
                }
                // Guarantees a trailing slash, so file names can be appended directly when
                // thumbnail and media URLs are built.
                if (!portalHome.EndsWith("/"))
                    portalHome += "/";
                //populate the token container from the header and append it to the content
                if (!renderItemsOnly)
                {
                    // Header and footer tokens are collected into one shared list, and each
                    // section is replaced against that combined list. If neither section has any
                    // token, both are left as they are.
                    GravityTokens.ScanTemplateGravitiyGalleryTokens(headerTemplate, ref tokensInHeaderAndFooter);
                    GravityTokens.ScanTemplateGravitiyGalleryTokens(galleryFooter, ref tokensInHeaderAndFooter);
                    if (tokensInHeaderAndFooter.Count > 0)
                    {
                        headerTemplate = GravityTokens.ReplaceItemHeaderFooterTokens(headerTemplate, tokensInHeaderAndFooter, openedArticle.ArticleGalleryID == null ? false : true, galleryInfo,
                            UseFriendlyUrls, ModuleId, portalSettings.PortalId, contentToRender, gravitySettings, backToUrl, userInfo.UserID, hasOnlyOneGallery, ResxName);
                        galleryFooter = GravityTokens.ReplaceItemHeaderFooterTokens(galleryFooter, tokensInHeaderAndFooter, openedArticle.ArticleGalleryID == null ? false : true, galleryInfo,
                            UseFriendlyUrls, ModuleId, portalSettings.PortalId, contentToRender, gravitySettings, backToUrl, userInfo.UserID, hasOnlyOneGallery, ResxName);
                    }
                    if (gWatermarkTempImageNotExists)
                    {
                        htmlOutput.Append("<div class=\"demoGallery\"><span>For Demo Gallery Only</span></div>");
                    }
                    htmlOutput.Append(headerTemplate);
                    // Opens the media container that wraps every item div; it is closed just
                    // before the footer is appended.
                    htmlOutput.Append("<div id=\"mediaContainer\">");
                }
                //scan the item template for tokens
                GravityTokens.ScanTemplateGravitiyGalleryTokens(galleryItem, ref tokensInFile);
                smbItemsData.Remove(0, smbItemsData.Length);
                SmbItemInitOptions itemInitOptions = new SmbItemInitOptions();
                SmbSettings smbModuleSettings = new SmbSettings();
                string moduleURLPathRoot = System.Web.HttpContext.Current.Request.ApplicationPath;
                // The absolute client root is the scheme, host and port, plus the application
                // path. The controller's first argument is the application path ending in a slash:
                // "/" stays "/", and "/app" becomes "/app/".
                string moduleClientRoot = System.Web.HttpContext.Current.Request.Url.Scheme + "://" + System.Web.HttpContext.Current.Request.Url.Authority + System.Web.HttpContext.Current.Request.ApplicationPath;
                SocialMediaBoxController SMBControler = new SocialMediaBoxController(moduleURLPathRoot + (moduleURLPathRoot.Length == 1 ? string.Empty : "/"), moduleClientRoot);
                // Only the full social media box is configured here. It loads the module's
                // settings and permissions with an admin flag (superuser or administrator role),
                // then overrides display and permission values from the gallery settings and the
                // caller's arguments. Sharing is off when disableSocialMediaBoxSharingButtons is
                // true.
                if (galleryLightbox == GalleryLightboxType.SocialMediaBox)
                {
                    string moduleTitle = "";
                    SMBControler.loadSettingsAndPermissions(portalSettings.PortalId, ModuleId, userInfo.UserID,
                        userInfo.IsSuperUser || userInfo.IsInRole(portalSettings.AdministratorRoleName), localCode, moduleTitle);
                    smbModuleSettings.AvatarProvider = 2;
                    smbModuleSettings.ShowTitle = gravitySettings.DisplayTitleInLightbox;
                    smbModuleSettings.ShowDescription = gravitySettings.DisplayDescriptionInLightbox;
                    smbModuleSettings.showDetailsPanel = true;
                    smbModuleSettings.ShowThumbnails = true;
                    smbModuleSettings.ShowUploaderInfo = true;
                    smbModuleSettings.ShowSocialSharing = !disableSocialMediaBoxSharingButtons;
                    smbModuleSettings.ShowTwitter = true;
                    smbModuleSettings.ShowFacbook = true;
                    smbModuleSettings.ShowGooglePlus = true;
                    smbModuleSettings.ShowLinkedin = true;
                    smbModuleSettings.ShowPinterst = true;
                    SMBControler.smbMainSettings = smbModuleSettings;
                    SMBControler.smbPermissions.AllowToDownload = Permissions.DocumentDownload;
                    SMBControler.smbPermissions.AllowToLike = true;
                    SMBControler.smbPermissions.AllowToRate = true;
                    SMBControler.smbPermissions.AllowToComment = Permissions.AllowToComment;
                    SMBControler.smbPermissions.ShowComments = NewsModuleSettings.AllowComments;
                    SMBControler.smbPermissions.ShowRating = true;
                    SMBControler.smbPermissions.UserID = userInfo.UserID;
                    SMBControler.pageURL = Request.Url.AbsoluteUri;
                    SmbScriptInitOptions SMBScriptOptions = new SmbScriptInitOptions();
                    SMBScriptOptions.moduleID = ModuleId;
                    SMBScriptOptions.containerID = "SMBMediaContainer-" + ModuleId.ToString() + "-" + openedArticle.ArticleID;
                    // Anonymous visitors have UserID -1, and only they get requireAuthorInfo set
                    // to true.
                    if (userInfo.UserID == -1)
                    {
                        SMBScriptOptions.requireAuthorInfo = true;
                    }
                    else
                    {
                        SMBScriptOptions.requireAuthorInfo = false;
                    }
                    // These values are the same for every item. GenerateSMBItemData fills in the
                    // per-item fields on this same object for each media item.
                    itemInitOptions.moduleID = ModuleId;
                    itemInitOptions.portalID = FixedPortalId;
                    itemInitOptions.tabID = TabId;
                    itemInitOptions.userIDVisitor = userInfo.UserID;
                }
                int mediaCounter = 0;
                int mediaStart = 0;
                int mediaEnd = 0;
                // mediaStart and mediaEnd are zero-based, inclusive positions in the full list;
                // for example, page 3 with 12 per page covers 24 to 35. When a mediaId was found,
                // mediaStart stays 0, so every item from the first through the end of the target
                // page is rendered.
                if (mediaidToOpen == 0)
                {
                    mediaStart = (page - 1) * gravitySettings.ItemsPerPage + 1 - 1;
                }
                mediaEnd = page * gravitySettings.ItemsPerPage - 1;
                // Clears the application prefix when portalHome already starts with it, because
                // thumbnail paths are built as moduleURLPath + portalHome. For example, "/app/"
                // with "/app/Portals/0/" gives "", so the result is not "/app//app/Portals/0/".
                if (moduleURLPath.Length > 1 && portalHome.ToLowerInvariant().StartsWith(moduleURLPath.ToLowerInvariant()))
                {
                    moduleURLPath = "";
                }
                // Null properties of the lightbox Item objects are left out of the serialized
                // JSON, so unset fields such as journalId do not appear as null.
                JsonSerializerSettings SerializerSettings = new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore
                };

                if (galleryLightbox != GalleryLightboxType.None)
                {
                    // The array text is opened here and closed with "]" after the loop. It holds
                    // entries for all media, not only the rendered page, so the lightbox can move
                    // past the visible items.
                    smbItemsData.Append("[");
                }
                // Computed once and shared by every media item's sharing link.
                string currentPageQueryStrings = GetCurrentPageQueryStrings(Request);
                foreach (GravityGalleryMedia media in mediatoDisplay)
                {
                    // Every item, visible or not, gets its position, regular and WebP thumbnails,
                    // and download URL, because the lightbox array covers the whole list.
                    media.Position = mediaCounter;
                    media.ThumbToView = GravityGalleryController.GetGravityThumbnail(media.PictureID, media.ThumbCreated, media.FileName, media.ThumbUrl, media.MediaType,
                        gravitySettings.ThumbnailResizeMethod, gravitySettings.ThumbnailWidth, gravitySettings.ThumbnailHeight, moduleURLPath + portalHome,
                        portalHomePath, false, cropResizeMode, gravitySettings.JpegQuality, false, 95);
                    // Same call as above except for the created flag, the WebP switch and the
                    // final quality value, which here comes from the module's WebpImageQuality.
                    media.WebpThumbToView = GravityGalleryController.GetGravityThumbnail(media.PictureID, media.WebpThumbCreated, media.FileName, media.ThumbUrl, media.MediaType,
                         gravitySettings.ThumbnailResizeMethod, gravitySettings.ThumbnailWidth, gravitySettings.ThumbnailHeight, moduleURLPath + portalHome,
                        portalHomePath, false, cropResizeMode, gravitySettings.JpegQuality, true, NewsModuleSettings.WebpImageQuality);
                    media.DownloadUrl = MediaDataManipulation.GetLighboxImageDownURL(media.FileName, media.HiResVersion, portalSettings.PortalId, media.PictureID, ModuleId, openedArticle.ArticleID);
                    // For example, a filtered query "page=2&" and PictureID 15 give
                    // "page=2&mediaId=15&". That mediaId is what the start of this method reads
                    // back to open the page holding the item.
                    string sharinURL = currentPageQueryStrings + "mediaId=" + media.PictureID + "&";
                    // Only items inside the page window produce HTML; items outside it appear only
                    // in the lightbox array.
                    if (mediaCounter >= mediaStart && mediaCounter <= mediaEnd)
                    {
                        media.MediaLink = MediaManipulation.GenerateMediaURL(sharinURL, UseFriendlyUrls,
                            portalSettings.PortalId, TabId);
                        string lightboxAtts = "data-id=\"" + media.PictureID;
                        // Journal-backed media in community mode take their like count and liked
                        // flag from the journal and also get data-journalid; all other media use
                        // their own like figures.
                        if (EnableCommunityMode && media.JournalId.HasValue)
                        {
                            lightboxAtts += "\" data-likecount=\"" + media.NumberOfJournalLikes + "\" data-liked=\"" + media.LikedByThisUserInJournal.ToString().ToLower() + "\" data-sm=\"" +openedArticle.ArticleID+"\"";
                        }
                        else
                        {
                            lightboxAtts += "\" data-likecount=\"" + media.NumberOfLikes + "\" data-liked=\"" + media.LikedByThisUser.ToString().ToLower() + "\" data-sm=\"" + openedArticle.ArticleID + "\"";
                        }
                        if (EnableCommunityMode && media.JournalId.HasValue)
                        {
                            lightboxAtts += " data-journalid=\"" + media.JournalId;
                        }
                        lightboxAtts += "\"";
                        htmlOutput.Append("<div class=\"col-lg-" + media.PictureID + " outerBox\" " + lightboxAtts.Replace(" \"", "\" ") + ">");
                        // Token replacement for one item can set JS, loadAudioJS and
                        // showMediaWithEmptyResource by reference. A flag raised by any visible
                        // item stays true for the init text.
                        htmlOutput.Append(GravityTokens.ReplaceItemTokens(galleryItem, media, tokensInFile, gravitySettings, ref JS, ref loadAudioJS, Permissions,
                            contentToRender, TabId, localCode, portalSettings, Request, backToUrl, EnableCommunityMode, userInfo.UserID, UseFriendlyUrls, gWatermarkTempImageNotExists, ref showMediaWithEmptyResource, ResxName, createWebp));
                        htmlOutput.Append("</div>");
                    }
                    // A comma goes before every entry except position 0, so the text between "["
                    // and "]" forms a valid list. Because itemInitOptions is shared across
                    // iterations, fields that GenerateSMBItemData sets only in some cases keep the
                    // previous item's value.
                    if (galleryLightbox == GalleryLightboxType.SocialMediaBox)
                    {
                        if (mediaCounter != 0)
                            smbItemsData.Append(",");
                        smbItemsData.Append(EvriRen.Modules.LanraVexNews.GravityHtmlOutput.GenerateSMBItemData(gravitySettings, sharinURL, SMBControler, itemInitOptions, mediaCounter,
                            media, UseFriendlyUrls, portalSettings.PortalId, TabId, ModuleId, ref loadFlwPlayer5, ref loadAudioJS, smbModuleSettings, EnableCommunityMode, openedArticle.ArticleID, portalHome));
                    }
                    else if (galleryLightbox == GalleryLightboxType.SocialMediaBoxLite || galleryLightbox == GalleryLightboxType.SocialMediaBoxPlus)
                    {
                        // Lite and Plus entries are Item objects serialized to JSON. A null item
                        // is skipped before mediaCounter is incremented, so the next item reuses
                        // that position and the comma check still produces a well-formed list. An
                        // item skipped this way can still appear in the HTML grid.
                        Item gravityMedia = EvriRen.Modules.LanraVexNews.GravityHtmlOutput.GenerateSmbLightItem(media, gravitySettings.DisplayTitleInLightbox, gravitySettings.DisplayDescriptionInLightbox, sharinURL, UseFriendlyUrls,
                            portalSettings.PortalId, TabId, ModuleId, EnableCommunityMode, NewsModuleSettings.AllowComments, localCode, moduleURLPath + "/", portalHome);
                        if (gravityMedia == null) continue;
                        if (mediaCounter != 0)
                            smbItemsData.Append(",");
                        smbItemsData.Append(JsonConvert.SerializeObject(gravityMedia, Formatting.None, SerializerSettings));
                    }
                    mediaCounter++;
                }
                //close the lightbox media array, append the gallery footer and close the container elements
                if (galleryLightbox != GalleryLightboxType.None)
                {
                    // Closes the array opened before the loop. With no media it stays "[]", which
                    // is still non-empty text for the script check below.
                    smbItemsData.Append("]");
                }

                if (!renderItemsOnly)
                {
                    htmlOutput.Append("</div>");
                    htmlOutput.Append(galleryFooter);
                    htmlOutput.Append("</div>");
                    // When the request carries a numeric mediaId, a document-ready call to
                    // eds_gallery_hashtagItem is emitted with the module, article and picture IDs,
                    // so the item can be opened on load.
                    if (Request.QueryString["mediaId"] != null && int.TryParse(Request.QueryString["mediaId"], out mediaidToOpen))
                    {
                        htmlOutput.Append("\r\n <script type=\"text/javascript\">$ODE(document).ready(function(){var pd = eds_gallery_hashtagItem({'dnnModuleId':" + ModuleId + ",'articleID':" + openedArticle.ArticleID + ",'pictureIDToOpen':" + mediaidToOpen + "});});</script>");
                    }
                }
                // The returned markup is taken here, before any init text is built. The init text
                // travels separately through gravityGalleryInit.
                output = htmlOutput.ToString();
                //generate the script that initializes the gallery inside the page:
                if (!renderItemsOnly)
                {
                    // Removes any trailing slash and adds one back, so "/" stays "/" and "/app"
                    // becomes "/app/".
                    string gravityGalleryScriptPath = Request.ApplicationPath.TrimEnd(new char[] { '/' }) + "/";
                    string gravityGalleryInitFunctionName = "initializeGallery";
                    // Written as a bare literal: "null" when no gallery ID was chosen, otherwise
                    // the number.
                    string articleGalleryid = openedArticle.ArticleGalleryID == null ? "null" : openedArticle.ArticleGalleryID.ToString();
                    string loadMoreEnabled = "true";
                    string autoPlayEnabled = "false";
                    string generatedScript = "";
                    string smbSettingsVariables = "";
                    string smbMediaArrayVariable = "";
                    // Used only to turn the single-media URL into a quoted, escaped script string
                    // literal.
                    var serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
                    // Lightbox settings text is generated only when an array was started, that is,
                    // when the resolved lightbox is not None.
                    if (smbItemsData.Length > 0)
                    {
                        string serializing = "";
                        // Comment settings carry real permission values only when the details
                        // panel is shown and comments are allowed; otherwise every comment flag is
                        // false. enable_sharing takes loadComment, which is true unless the
                        // sharing buttons were disabled.
                        if (galleryLightbox == GalleryLightboxType.SocialMediaBox)
                        {
                            bool loadComment = !disableSocialMediaBoxSharingButtons;
                            if (smbModuleSettings.showDetailsPanel && NewsModuleSettings.AllowComments)
                            {
                                smbSettingsVariables = "\t\t\tpublic_LocalizedFrases : {" + Environment.NewLine
                                                       + "\t\t\t\tneedLoginToComment : " + ((userInfo.UserID == -1) ? "true" : "false") + "," + Environment.NewLine
                                                       + "\t\t\t\tshowComments : true," + Environment.NewLine
                                                       + "\t\t\t\tenableCommenting : " + Permissions.AllowToComment.ToString().ToLower() + "," + Environment.NewLine
                                                       + "\t\t\t\tapproveComments : " + Permissions.ApproveComments.ToString().ToLower() + "," + Environment.NewLine
                                                       + "\t\t\t\tshowApproveComments : " + Permissions.ApproveComments.ToString().ToLower() + Environment.NewLine
                                                       + "\t\t\t}," + Environment.NewLine
                                                       + "\t\t\tcommentsLimit : 50," + Environment.NewLine;
                            }
                            else
                            {
                                smbSettingsVariables = "\t\t\tpublic_LocalizedFrases : {" + Environment.NewLine
                                                       + "\t\t\t\tneedLoginToComment : false," + Environment.NewLine
                                                       + "\t\t\t\tshowComments : true," + Environment.NewLine
                                                       + "\t\t\t\tenableCommenting : false," + Environment.NewLine
                                                       + "\t\t\t\tapproveComments : false," + Environment.NewLine
                                                       + "\t\t\t\tshowApproveComments : false" + Environment.NewLine
                                                       + "\t\t\t}," + Environment.NewLine
                                                       + "\t\t\tcommentsLimit : 50," + Environment.NewLine;
                            }

                            // The item array text is inserted as-is, since each entry is already
                            // script text from GenerateItemScript. SMBControler.localizedValues is
                            // also inserted verbatim as a member of the object.
                            generatedScript = "\tpublic_SMB_Script_Settings : {" + Environment.NewLine
                                                + "\t\tlightbox : 'socialmediabox'," + Environment.NewLine
                                                + "\t\tdisplay : {" + Environment.NewLine
                                                + "\t\t\tthumbnails : {" + Environment.NewLine
                                                + "\t\t\t\tposition : 'bottom'," + Environment.NewLine
                                                + "\t\t\t\tenabled : " + smbModuleSettings.ShowThumbnails.ToString().ToLower() + "," + Environment.NewLine
                                                + "\t\t\t\tsize : 'small'" + Environment.NewLine
                                                + "\t\t\t}" + Environment.NewLine
                                                + "\t}," + Environment.NewLine
                                                + "\t\tdetails : {" + Environment.NewLine
                                                + "\t\t\t\tenabled : " + smbModuleSettings.showDetailsPanel.ToString().ToLower() + "," + Environment.NewLine
                                                + smbSettingsVariables
                                                + "\t\t\tuploaderInfo : true," + Environment.NewLine
                                                + "\t\t\tenable_sharing : " + loadComment.ToString().ToLower() + "," + Environment.NewLine
                                                + "\t\t\tsharing : {" + Environment.NewLine
                                                + "\t\t\t\tfacebook : {" + Environment.NewLine
                                                + "\t\t\t\t\tenabled : " + smbModuleSettings.ShowFacbook.ToString().ToLower() + Environment.NewLine
                                                + "\t\t\t\t}," + Environment.NewLine
                                                + "\t\t\t\tgplus : {" + Environment.NewLine
                                                + "\t\t\t\t\tenabled : " + smbModuleSettings.ShowGooglePlus.ToString().ToLower() + Environment.NewLine
                                                + "\t\t\t\t}," + Environment.NewLine
                                                + "\t\t\t\ttwitter : {" + Environment.NewLine
                                                + "\t\t\t\t\tenabled : " + smbModuleSettings.ShowTwitter.ToString().ToLower() + Environment.NewLine
                                                + "\t\t\t\t}," + Environment.NewLine
                                                + "\t\t\t\tlinkedin : {" + Environment.NewLine
                                                + "\t\t\t\t\tenabled : " + smbModuleSettings.ShowLinkedin.ToString().ToLower() + Environment.NewLine
                                                + "\t\t\t\t}," + Environment.NewLine
                                                + "\t\t\t\tpinterest : {" + Environment.NewLine
                                                + "\t\t\t\t\tenabled : " + smbModuleSettings.ShowPinterst.ToString().ToLower() + Environment.NewLine
                                                + "\t\t\t\t}" + Environment.NewLine
                                                + "\t\t\t}," + Environment.NewLine
                                                + "\t\t}," + Environment.NewLine
                                                + "\t}," + Environment.NewLine
                                                + "\t" + SMBControler.localizedValues + "," + Environment.NewLine
                                                + "\tpublic_ModulePath : '" + gravityGalleryScriptPath + "'," + Environment.NewLine
                                                + "\tpublic_SMB_PageMedia : {" + Environment.NewLine
                                                + serializing + "\t\tmedia : " + smbItemsData.ToString() + Environment.NewLine
                                                + "\t}," + Environment.NewLine;
                        }
                        else if (galleryLightbox == GalleryLightboxType.SocialMediaBoxLite || galleryLightbox == GalleryLightboxType.SocialMediaBoxPlus)
                        {
                            // For Lite and Plus the comment block is added only when comments are
                            // allowed; otherwise smbSettingsVariables stays empty and the block is
                            // omitted.
                            if (NewsModuleSettings.AllowComments)
                            {
                                smbSettingsVariables = "\t\t\tpublic_LocalizedFrases : {" + Environment.NewLine
                                                    + "\t\t\t\tneedLoginToComment : " + ((userInfo.UserID == -1) ? "true" : "false") + "," + Environment.NewLine
                                                    + "\t\t\t\tshowComments : true," + Environment.NewLine
                                                    + "\t\t\t\tcommentsInLightbox : true," + Environment.NewLine
                                                    + "\t\t\t\tenableCommenting : " + Permissions.AllowToComment.ToString().ToLower() + Environment.NewLine
                                                    + "\t\t\t}," + Environment.NewLine
                                                    + "\t\t\tcommentsLimit : 50," + Environment.NewLine;
                            }

                            int chromeExtraWidth = 0;
                            chromeExtraWidth = 200;
                            // apiViews is true only for SocialMediaBoxPlus, the type chosen for
                            // mobile devices. The share source line is omitted when sharing
                            // buttons are disabled, and the media array is the JSON built in the
                            // loop.
                            generatedScript = "\tpublic_SMB_Script_Settings : {" + Environment.NewLine
                                               + "\t\tlightbox : 'socialmediaboxlite'," + Environment.NewLine
                                               + "\t\tdisplay : {" + Environment.NewLine
                                               + smbSettingsVariables
                                               + "\t\t\tdetails : true," + Environment.NewLine
                                               + "\t\t\tthumbnails : false," + Environment.NewLine
                                               + "\t\t\tuploaderInfo : false" + Environment.NewLine
                                               + "\t\t}," + Environment.NewLine
                                               + "\t}," + Environment.NewLine
                                               + "\t" + "portalID : " + portalSettings.PortalId + "," + Environment.NewLine
                                               + "\t" + "moduleID : " + ModuleId + "," + Environment.NewLine
                                               + "\t" + "tabID : " + TabId + "," + Environment.NewLine
                                               + "\t" + "isUserAuthenticated : " + (userInfo.UserID == -1 ? "false" : "true") + "," + Environment.NewLine
                                               + "\t" + "modulePath : '" + gravityGalleryScriptPath + "'," + Environment.NewLine
                                               + "\t" + "lightboxPlugin : 'smb_lite'," + Environment.NewLine
                                               + "\t" + "chromeExtraWidth : " + chromeExtraWidth.ToString() + "," + Environment.NewLine
                                               + "\t" + "apiViews : " + ((galleryLightbox == GalleryLightboxType.SocialMediaBoxPlus) ? "true" : "false") + "," + Environment.NewLine
                                               + "\tpublic_ModulePath : '" + gravityGalleryScriptPath + "'," + Environment.NewLine
                                               + (disableSocialMediaBoxSharingButtons ? "" : "\tsmb_share_source : 'LanraVex_Gallery',") + Environment.NewLine
                                               + "\tpublic_SMB_PageMedia : {" + Environment.NewLine
                                               + serializing + "\t\tmedia : " + smbItemsData.ToString() + Environment.NewLine
                                               + "\t}," + Environment.NewLine;
                        }

                        // The single-media URL is built with the literal "#currentid#" in place of
                        // a media ID and appended to whichever lightbox settings text was
                        // generated.
                        generatedScript = generatedScript + "\tpublic_SMB_SingleMediaUrl : " + serializer.Serialize(MediaDataManipulation.CreateSingleMediaURL(portalSettings.PortalId, TabId, ModuleId, "#currentid#", backToUrl)) + "," + Environment.NewLine;
                    }
                    // This is object-member text rather than a complete statement, and the caller
                    // places it. MediaCount takes mediaRemaining, not totalMedia, and page is the
                    // final value, which a mediaId lookup may have changed.
                    gravityGalleryInit = "\tpublic_dataToInitilizeGallery : {" + Environment.NewLine
                                        + "\t\tgallery : {" + Environment.NewLine
                                        + "\t\t\tselectors : {" + Environment.NewLine
                                        + "\t\t\t\tcontainer : '#eds_gallery_" + ModuleId + "-" + openedArticle.ArticleID + "'" + Environment.NewLine
                                        + "\t\t\t}," + Environment.NewLine
                                        + "\t\t\tportalId : " + portalSettings.PortalId + "," + Environment.NewLine
                                        + "\t\t\tarticleID : " + openedArticle.ArticleID + "," + Environment.NewLine
                                        + "\t\t\tmoduleID : " + ModuleId + "," + Environment.NewLine
                                        + "\t\t\ttabId : " + TabId + "," + Environment.NewLine
                                        + "\t\t\tmodulePath : '" + gravityGalleryScriptPath + "'," + Environment.NewLine
                                        + "\t\t\tdocumentReady : false," + Environment.NewLine
                                        + "\t\t\tshould_dynamic_image_resize : false," + Environment.NewLine
                                        + "\t\t\tlazyLoad : false," + Environment.NewLine
                                        + "\t\t\tloadMore : " + loadMoreEnabled + "," + Environment.NewLine
                                        + "\t\t\tautoPlay : " + autoPlayEnabled + "," + Environment.NewLine
                                        + "\t\t\tpage : " + page + "," + Environment.NewLine
                                        + "\t\t\tshowMediaWithEmptyResource : " + showMediaWithEmptyResource.ToString().ToLowerInvariant() + "," + Environment.NewLine
                                        + "\t\t\tloadAudioJS : " + loadAudioJS.ToString().ToLower() + "," + Environment.NewLine
                                        + "\t\t\tin_article_list : " + inArticleList.ToString().ToLower() + "," + Environment.NewLine
                                        + "\t\t\tisUserAuthenticated : " + (userInfo.UserID == -1 ? "false" : "true") + "," + Environment.NewLine
                                        + "\t\t\tenableCommunityMode : " + EnableCommunityMode.ToString().ToLower() + "," + Environment.NewLine
                                        + "\t\t\tgEnableWebp : " + createWebp.ToString().ToLower() + "," + Environment.NewLine
                                        + "\t\t\tinit : {" + Environment.NewLine
                                        + "\t\t\t\tfunctionName : '" + gravityGalleryInitFunctionName + "'," + Environment.NewLine
                                        + "\t\t\t\tarticleGalleryID : " + articleGalleryid + Environment.NewLine
                                        + "\t}," + Environment.NewLine
                                        + generatedScript
                                        + smbMediaArrayVariable
                                        + "\t\t\tMediaCount : " + mediaRemaining + "," + Environment.NewLine
                                        + "\t\t\tgravityGalleryScriptPath : '" + gravityGalleryScriptPath + "'," + Environment.NewLine
                                        + "\t\t\tinitialized : false" + Environment.NewLine
                                        + "\t\t}" + Environment.NewLine
                                        + "\t}," + Environment.NewLine
                                        + "\tpublic_galleryLoaded : false" + Environment.NewLine
                                        + "\t";
                }
            }
            // Article lists carry the init text inline with the markup. This also happens when no
            // settings were found, in which case the gravityGalleryInit value the caller passed in
            // is appended unchanged.
            if (inArticleList)
            {
                output += gravityGalleryInit;
            }
            return output;
        }
        /// <summary>
        /// Builds one Lite or Plus lightbox entry. It returns null for an unrecognized media type,
        /// or for an embedded video with no extractable video ID, and the caller leaves such items
        /// out of the array.
        /// </summary>
        public static Item GenerateSmbLightItem(GravityGalleryMedia gravityMedia, bool showTitle, bool showDescriptin, string currentPageQueryStrings, bool useFriendlyUrls,
            int PortalId, int TabId, int ModuleId, bool enableCommunityMode, bool showComments, string localCode, string moduleClientRoot, string portalHomePath)
        {
            Item item = new Item();
            item.id = gravityMedia.PictureID;
            // The title is HTML-encoded inside h3. A description goes into a com element after
            // cleaning; for example, title "Sea" with description "Dusk" gives "<h3>Sea</h3><com
            // class=\"isDescr\">Dusk</com>", and without a title the class is left off.
            if (showTitle && !String.IsNullOrEmpty(gravityMedia.Title))
            {
                item.title = "<h3>" + HttpUtility.HtmlEncode(gravityMedia.Title) + "</h3>";
            }
            if (showDescriptin && !String.IsNullOrEmpty(gravityMedia.Description))
            {
                if (String.IsNullOrEmpty(item.title))
                {
                    item.title = "<com>" + StringHelpers.DecodeAndCleanHtml(gravityMedia.Description) + "</com>";
                }
                else
                {
                    item.title += "<com class=\"isDescr\">" + StringHelpers.DecodeAndCleanHtml(gravityMedia.Description) + "</com>";
                }
            }
            item.socialUrl = MediaManipulation.GenerateMediaURL(currentPageQueryStrings, useFriendlyUrls,
                                    PortalId, TabId);
            // File names are lowercased unless Info is "w", in which case their original casing is
            // kept.
            string mainImageResourceUrl = MediaManipulation.GenerateRelativeMediaUrl(gravityMedia.Info == "w" ? gravityMedia.FileName : gravityMedia.FileName.ToLowerInvariant(), portalHomePath);
            switch (gravityMedia.MediaType)
            {
                case "Picture":
                    item.type = "image";
                    item.src = mainImageResourceUrl;
                    break;
                case "Audio":
                    item.type = "audio";
                    item.src = mainImageResourceUrl;
                    break;
                case "Video":
                    item.type = "video";
                    item.source = "local";
                    item.src = mainImageResourceUrl;
                    // A local video's source is cut at its first "&", dropping any parameters
                    // after it. The size falls back to 480 by 360 when ShortEmbedUrl yields no
                    // dimensions.
                    if (item.src.Contains("&"))
                    {
                        item.src = item.src.Substring(0, item.src.IndexOf("&"));
                    }
                    if (!item.setFlowplayerDimensions(gravityMedia.ShortEmbedUrl))
                    {
                        item.width = 480;
                        item.height = 360;
                    }
                    break;
                case "Embedd":
                    item.type = "video";
                    // For embedded videos, the source comes from the lowercased Info value and the
                    // video ID from ShortEmbedUrl. The dimensions are read from FileName, with 480
                    // by 360 as the fallback.
                    item.source = StringHelpers.GetEmbedVideoSource(gravityMedia.Info.ToLower());
                    item.videoId = StringHelpers.VideoIdFromUrl(item.source, gravityMedia.ShortEmbedUrl);
                    if (String.IsNullOrEmpty(item.videoId))
                        return null;
                    if (!item.setEmbeddedVideoDimensions(gravityMedia.FileName))
                    {
                        item.width = 480;
                        item.height = 360;
                    }
                    break;
                default:
                    return null;
            }
            // In community mode, journal-backed media use the journal's comment count and journal
            // parameters in the backend URL. Other media use their own count and picture id. The
            // page URL is URL-encoded as the last parameter.
            bool saveInJournal = (enableCommunityMode && gravityMedia.JournalId.HasValue);
            if (showComments)
            {
                item.comments.count = saveInJournal ? gravityMedia.NumberOfJournalComments : gravityMedia.NumberOfComments;
                item.comments.backend = moduleClientRoot + "DesktopModules/LanraVexnews/ratings.aspx?p=" + PortalId +
                    "&m=" + ModuleId + (String.IsNullOrEmpty(localCode) ? "" : "&loc=" + localCode) + (saveInJournal ? "&jj=" + gravityMedia.JournalId + "&journal=true" : "&id=" + gravityMedia.PictureID) +
                    "&ac=comment&l=50&t=" + TabId + "&url=" + System.Web.HttpUtility.UrlEncode(item.socialUrl);
            }
            if (saveInJournal)
            {
                item.journalId = gravityMedia.JournalId;
            }
            return item;

        }
        /// <summary>
        /// Returns the current query string as "key=value&amp;" pairs, ending with "&amp;", or ""
        /// when nothing is kept. Null keys, keys or values flagged by StringHelpers.IsXSSAttack,
        /// and routing keys (compared case-insensitively) are dropped. For example,
        /// "?TabId=3&amp;page=2&amp;sort=new" gives "page=2&amp;sort=new&amp;".
        /// </summary>
        public static string GetCurrentPageQueryStrings(HttpRequest Request)
        {
            string currentPageQueryStrings = "";
            string tmpValue;
            foreach (string key in Request.QueryString.Keys)
            {
                if (key != null && !StringHelpers.IsXSSAttack(key) && !StringHelpers.IsXSSAttack(key) && key.ToLowerInvariant() != "aid" && key.ToLowerInvariant() != "smid" && key.ToLowerInvariant() != "did" && key.ToLowerInvariant() != "ctl" && key.ToLowerInvariant() != "yctl" && key.ToLowerInvariant() != "mctl" && key.ToLowerInvariant() != "tabid" && key.ToLowerInvariant() != "mid" && key.ToLowerInvariant() != "edsnewsmid")
                {
                    tmpValue = Request.QueryString[key];
                    if (!StringHelpers.IsXSSAttack(tmpValue))
                    {
                        // Server.UrlEncode is applied to both the key and the value, so a space
                        // becomes "+" and "&" inside a value cannot split a pair.
                        currentPageQueryStrings += System.Web.HttpContext.Current.Server.UrlEncode(key) + "=" + System.Web.HttpContext.Current.Server.UrlEncode(tmpValue) + "&";
                    }
                }
            }
            return currentPageQueryStrings;
        }

        /// <summary>
        /// Fills the shared itemInitOptions for one media item and returns the item script from
        /// SMBControler.GenerateItemScript. A local video sets loadFlwPlayer5 and an audio item
        /// sets loadAudioJS, both through ref, for the caller to pass on.
        /// </summary>
        public static string GenerateSMBItemData(GravityGallerySettings gravitySettings, 
            string CurrentPageQueryStrings, SocialMediaBoxController SMBControler, SmbItemInitOptions itemInitOptions, int mediaCounter,
            GravityGalleryMedia mediaToDisplay, bool UseFriendlyUrls, int PortalId, int TabId, int ModuleId, ref bool loadFlwPlayer5, ref bool loadAudioJS, SmbSettings smbModuleSettings, bool EnableCommunityMode,
            int articleID, string portalHomePath)
        {
            itemInitOptions.mediaID = mediaToDisplay.PictureID;
            itemInitOptions.userIDUploader = mediaToDisplay.UploaderUserID;
            itemInitOptions.mediaPosition = mediaCounter;
            itemInitOptions.thumbnailPath = mediaToDisplay.ThumbToView;
            itemInitOptions.articleID = articleID;
            // Fields behind a disabled display flag are not cleared, so they keep whatever the
            // shared options object already held.
            if (SMBControler.smbMainSettings.ShowTitle)
            {
                itemInitOptions.title = mediaToDisplay.Title;
            }
            if (SMBControler.smbMainSettings.ShowDescription)
            {
                itemInitOptions.description = mediaToDisplay.Description;
            }
            if (SMBControler.smbMainSettings.ShowUploaderInfo)
            {
                itemInitOptions.DateUploaded = mediaToDisplay.DateUploaded;
            }
            if (mediaToDisplay.MediaType == "Picture")
            {
                // A download URL is set only for pictures, and only when the permission and the
                // ShowDownloadLink setting are both true.
                if (SMBControler.smbPermissions.AllowToDownload && smbModuleSettings.ShowDownloadLink)
                {
                    itemInitOptions.downloadUrl = mediaToDisplay.DownloadUrl;
                }
                itemInitOptions.itemResource = MediaManipulation.GenerateRelativeMediaUrl(mediaToDisplay.Info == "w" ? mediaToDisplay.FileName : mediaToDisplay.FileName.ToLowerInvariant(), portalHomePath);
                itemInitOptions.type = "image";
            }
            else if (mediaToDisplay.MediaType == "Video")
            {
                itemInitOptions.type = "video";
                itemInitOptions.videoType = "local";
                // The size defaults to "480" by "360". When the lowercased URL contains mwidth=,
                // mheight= and "&", the size is parsed from the URL and the resource is cut at
                // "?". For example, "/p/v.flv?mwidth=640&mheight=360" gives width "640", height
                // "360" and resource "/p/v.flv"; the height takes everything after mheight=.
                string flvRes = MediaManipulation.GenerateRelativeMediaUrl(mediaToDisplay.FileName.ToLowerInvariant(), portalHomePath);
                string mediaWidth = "480";
                string mediaHeight = "360";
                if (flvRes.Contains("&") && flvRes.Contains("mwidth=") && flvRes.Contains("mheight="))
                {
                    mediaWidth = flvRes.Substring(flvRes.IndexOf("mwidth=") + 7);
                    mediaWidth = mediaWidth.Substring(0, mediaWidth.IndexOf('&'));
                    mediaHeight = flvRes.Substring(flvRes.IndexOf("mheight=") + 8);
                    flvRes = flvRes.Substring(0, flvRes.IndexOf('?'));
                }
                itemInitOptions.mWidth = mediaWidth;
                itemInitOptions.mHeight = mediaHeight;
                itemInitOptions.itemResource = flvRes;
                loadFlwPlayer5 = true;
            }
            else if (mediaToDisplay.MediaType == "Embedd")
            {
                VideoIDSize videoIDSize = new VideoIDSize();
                // The Info code chooses the videoType and the parser used on FileName. Any other
                // value gives "html" with a fresh VideoIDSize, whose default fields supply the
                // size and resource.
                if (mediaToDisplay.Info == "Y")
                {
                    itemInitOptions.videoType = "youtube";
                    videoIDSize = MediaManipulation.GetYouTubeCode(mediaToDisplay.FileName);
                }
                else if (mediaToDisplay.Info == "V")
                {
                    itemInitOptions.videoType = "vimeo";
                    videoIDSize = MediaManipulation.GetVimeoCode(mediaToDisplay.FileName);
                }
                else if (mediaToDisplay.Info.StartsWith("http://fast.wistia.net"))
                {
                    itemInitOptions.videoType = "wistia";
                    videoIDSize = MediaManipulation.GetWistiaCode(mediaToDisplay.FileName);
                }
                else
                {
                    itemInitOptions.videoType = "html";
                }
                itemInitOptions.mWidth = videoIDSize.videoWidth;
                itemInitOptions.mHeight = videoIDSize.videoHeight;
                itemInitOptions.itemResource = videoIDSize.videoID;
                itemInitOptions.type = "video";
            }
            else if (mediaToDisplay.MediaType == "Audio")
            {
                itemInitOptions.itemResource = MediaManipulation.GenerateRelativeMediaUrl(mediaToDisplay.Info == "w" ? mediaToDisplay.FileName : mediaToDisplay.FileName.ToLowerInvariant(), portalHomePath);
                itemInitOptions.type = "audio";
                loadAudioJS = true;
            }
            // The rating is formatted with the invariant culture, so its decimal point does not
            // follow the thread culture set by CreateGravityGalleryHtml.
            itemInitOptions.ratingValue = mediaToDisplay.RatingValue.ToString(CultureInfo.InvariantCulture);
            // A journal ID is passed only in community mode for journal-backed media; otherwise it
            // is set to null so no earlier item's value carries over.
            if (EnableCommunityMode && mediaToDisplay.JournalId.HasValue)
            {
                itemInitOptions.journaID = (int?)Convert.ToInt32(mediaToDisplay.JournalId);
            }
            else
            {
                itemInitOptions.journaID = null;
            }
            // The back URL is built from the same sharing query, including mediaId, that
            // CreateGravityGalleryHtml uses for the item's links.
            itemInitOptions.mediaBackURL = MediaManipulation.GenerateMediaURL(CurrentPageQueryStrings, UseFriendlyUrls, PortalId, TabId);
            itemInitOptions.journalModuleId = 0;
            return SMBControler.GenerateItemScript(itemInitOptions);
        }
    }
}
