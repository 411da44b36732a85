/*
 * Answers an HTTP request with JSON that describes the media linked to one article: images, videos
 * and audio, grouped under gallery objects, with resized and thumbnail paths and optional lightbox
 * data. ProcessRequest reads the portal settings and user from the context items and parses the
 * query parameters, then loads settings, permissions, the article and the gallery settings before
 * choosing a crop mode and a lightbox type. It then walks the media list from ChameleonDB and
 * creates any missing resized or thumbnail files through NewsData. Each item is appended to one
 * StringBuilder by hand, with every string escaped by CreateValidJsonString, while the private
 * helpers build player markup and reshape embed code. The buffer is written once at the end under
 * a JSON content type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;

using DotNetNuke;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using DotNetNuke.Security.Roles;
using DotNetNuke.Application;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Common;

using DotNetNuke.Services.Localization;
using System.IO;
using Newtonsoft.Json;
using EvriRen.Modules.LanraVexNews.GalleryIntegration.Common;

namespace EvriRen.Modules.LanraVexNews
{
    /// <summary>
    /// HTTP handler that produces the gallery JSON. IsReusable returns false, so ASP.NET does not
    /// share an instance between requests and the locals inside ProcessRequest carry all
    /// per-request state. The handler has no fields; every piece of state passes through parameters
    /// and locals.
    /// </summary>
    public class ChameleonData : IHttpHandler
    {


        private string CreateValidJsonString(string strIn)
        {
            // A null value becomes an empty string, so a missing title or description produces ""
            // in the JSON and no exception is thrown.
            if (strIn == null)
            {
                return string.Empty;
            }

            StringBuilder sb = new StringBuilder();
            char c;
            int code;
            for (int i = 0; i < strIn.Length; i++)
            {
                c = strIn[i];

                switch (c)
                {
                    case '\"':
                        sb.Append("\\\"");
                        break;

                    case '\\':
                        sb.Append("\\\\");
                        break;

                    case '\b':
                        sb.Append("\\b");
                        break;

                    case '\f':
                        sb.Append("\\f");
                        break;

                    case '\n':
                        sb.Append("\\n");
                        break;

                    case '\r':
                        sb.Append("\\r");
                        break;

                    case '\t':
                        sb.Append("\\t");
                        break;
                    default:
                        //produce \uXXXX for non-ASCII characters
                        code = Convert.ToInt32(c);
                        if (code < 32 || code > 127)
                            sb.AppendFormat("\\u{0:x4}", code);
                        else
                            sb.Append(c);
                        break;
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Returns HTML for a video container plus an inline script that creates the player from a
        /// fixed settings object once the DOM is ready. Width and height arrive as strings.
        /// vgHeight must parse as an integer, because Convert.ToInt32 is applied to it twice. A
        /// FormatException from that parse propagates to the catch in ProcessRequest, which logs it
        /// and outputs "[]".
        /// </summary>
        private string GenerateVGString(string uriMedia, string startPlaying, string moduleID, string pictureID, string vgWidth, string vgHeight, string vgSkin)
        {
            // Any query string is cut off the media URL, so "/media/clip.mp4?width=640&height=360"
            // becomes "/media/clip.mp4" before it is used as the player source.
            if (uriMedia.Contains("?"))
            {
                uriMedia = uriMedia.Substring(0, uriMedia.IndexOf("?"));
            }
            string result = "";
            // The minimum height is half the height, using integer division: "400" gives 200px and
            // "401" also gives 200px.
            result = result + "<div class=\"videogallery\" style=\"height: " + vgHeight + "px; min-height: " + (Convert.ToInt32(vgHeight) / 2).ToString() + "px; width: " + vgWidth + "px;\">";
            // The element id joins the module id and the picture id with no separator, so module
            // 12 with picture 345 gives "vgPlayer_12345". The script below looks the element up by
            // this same string.
            result = result + "   <div id=\"vgPlayer_" + moduleID + pictureID + "\" class=\"vgplayer\">";
            result += "   <div class=\"vggallery\"></div>";
            result += "   <div class=\"vid\">";
            result += "       <div class=\"vgscreen\">";
            result += "       </div>";
            result += "   </div>";
            result += "   <div class=\"vgcontrols\">";
            result += "       <div class=\"vgplaylist\"><ul class=\"vglist\"></ul></div>";
            // The script is placed inside the controls div and waits for jQuery's document ready,
            // so the container markup above exists before the player is constructed.
            result += "<script type=\"text/javascript\">";
            result += "    jQuery(document).ready(function () {";
            result += "        var vgSettings = {";
            result += "            controls: \"true\",";
            result += "            preload: \"metadata\",";
            result += "            loop: \"false\",";
            result += "            muted: \"false\",";
            result += "            fullscreen: \"true\",";
            result += "            playlist: \"false\",";
            result += "            responsive: \"true\",";
            result += "            volume: \"0.8\",";
            result += "            speed: \"1\",";
            result = result + "            width: \"" + vgWidth + "\",";
            // The player height is the container height minus 25. For example, a "400" container
            // gives a "375" player, which leaves room for the controls inside the container.
            result = result + "            height: \"" + (Convert.ToInt32(vgHeight) - 25).ToString() + "\",";
            result = result + "            skin: \"" + vgSkin + "\",";
            result += "            poster: \"\",";
            result += "            title: \"\",";
            result += "            description: \"\",";
            // The source is the URL with its query string removed, and the autoplay and autostart
            // options both take the caller's startPlaying text exactly as given.
            result = result + "            source: \"" + uriMedia + "\",";
            result = result + "            autoplay: \"" + startPlaying + "\",";
            result = result + "            autostart: \"" + startPlaying + "\",";
            result += "            showControls: \"true\",";
            result += "            showTitle: \"false\",";
            result += "            showPlaylist: \"false\"";
            result += "        };";
            result += "        var vgPlayer = new VideoGallery(vgSettings);";
            result += "        vgPlayer.init();";
            // vgInit runs after init with the same element id and the raw width and height
            // strings, and the ready callback closes in this same line.
            result = result + "        vgInit('vgPlayer_" + moduleID + pictureID + "', '" + vgWidth + "', '" + vgHeight + "');    });</script>";
            result += "  </div>";
            result += " </div>";
            result += "</div>";
            return result;
        }

        /// <summary>
        /// Builds a smaller container for the alternative player. Only the media URL, the element
        /// id and the size reach the inline fpInit call. Its height rules match GenerateVGString:
        /// the query string is cut off, the minimum height is half the height, and the height must
        /// parse as an integer.
        /// </summary>
        private string GenerateFPString(string uriMedia, string startPlaying, string moduleID, string pictureID, string fpWidth, string fpHeight, string fpSkin)
        {
            if (uriMedia.Contains("?"))
            {
                uriMedia = uriMedia.Substring(0, uriMedia.IndexOf("?"));
            }
            string result = "";
            result = result + "<div class=\"videogallery\" style=\"height: " + fpHeight + "px; min-height: " + (Convert.ToInt32(fpHeight) / 2).ToString() + "px; width: " + fpWidth + "px;\">";
            result = result + "   <div id=\"fpPlayer_" + moduleID + pictureID + "\">";
            result += "   <div class=\"vggallery\"></div>";
            result += "   <div class=\"vid\">";
            result += "       <div class=\"vgscreen\">";
            result += "       </div>";
            result += "   </div>";
            result += "   <div class=\"vgcontrols\">";
            result += "   </div>";
            // fpInit receives the cleaned URL, the element id "fpPlayer_" + moduleID + pictureID,
            // and the width and height strings. Values are placed inside single quotes without
            // escaping.
            result = result + "   <script type=\"text/javascript\">fpInit('" + uriMedia + "', 'fpPlayer_" + moduleID + pictureID + "', '" + fpWidth + "', '" + fpHeight + "');</script>";
            result += "  </div>";
            result += " </div>";
            result += "</div>";
            return result;
        }

        /// <summary>
        /// Returns HTML for an audio element plus a script call that attaches a waveform player to
        /// it by id. The panel width is capped at 700 and then reduced by 100 when a fixed width is
        /// used. For example, 900 becomes 700, which gives "600px", while 500 gives "400px". In
        /// responsive mode the width is "100%" whatever panelWidth is.
        /// </summary>
        private string GenerateAudioData(string uriRelativeMedia, bool startPlaying, string moduleID, string pictureID, int panelWidth, bool respsonsive, bool isMp3)
        {
            // The cap is applied before the responsive check, but it only affects the result when
            // a fixed pixel width is computed.
            if (panelWidth > 700)
            {
                panelWidth = 700;
            }
            string width = string.Empty;
            StringBuilder sb;

            if (respsonsive)
            {
                width = "100%";
            }
            else
            {
                // The fixed width leaves 100 pixels of the panel unused: a 650 panel gives a 550px
                // player.
                width = (panelWidth - 100).ToString() + "px";
            }

            sb = new StringBuilder();
            sb.AppendLine("<div class=\"audio-player\" style=\"width: " + width + ";\">");
            sb.AppendLine("<audio controls id=\"audio_" + moduleID + pictureID + "\">");
            // When isMp3 is true the URL is used exactly as given. Otherwise "//" and the
            // SERVER_NAME variable are put in front, which turns "/Portals/0/a.mp3" into the
            // protocol-relative "//host/Portals/0/a.mp3". The data-autoplay attribute is added
            // only when startPlaying is true. The type is always audio/mp3.
            sb.AppendLine("<source src=\"" + (isMp3 ? "" : "//" + System.Web.HttpContext.Current.Request.ServerVariables["SERVER_NAME"]) + uriRelativeMedia + "\" type=\"audio/mp3\"" + (startPlaying ? " data-autoplay=\"true\"" : "") + " /></audio>");
            sb.AppendLine("</div>");
            // The script passes the same "audio_" + moduleID + pictureID id given to the audio
            // element, so the two strings must stay in step.
            sb.AppendLine("<script type=\"text/javascript\">wavesurfer(\"audio_" + moduleID + pictureID + "\");</script>");
            return sb.ToString();
        }

        /// <summary>
        /// Reads the width and height attributes from an embed code and returns them as
        /// "?width=W&amp;height=H" for YouTube or Vimeo entries. For any other info value it
        /// returns an empty string. Worked example: the embed code &lt;iframe width="560"
        /// height="315" ...&gt; gives "?width=560&amp;height=315". The result is passed to
        /// MediaManipulation.FixVimeo together with the short embed URL.
        /// </summary>
        private string GetVideoSizeQuery(object info, object embedCode)
        {
            string result = "";
            string infoValue = info.ToString();

            // The embed code is stored HTML-encoded. Decoding turns &quot; back into the double
            // quotes that the parsing below searches for.
            string code = System.Web.HttpUtility.HtmlDecode(embedCode.ToString());

            // Parsing happens only when info is exactly "youtube". Any other value leaves result
            // empty.
            if (info != null && info != DBNull.Value && infoValue == "youtube")
            {
                // Adding 7 skips the six characters of width= plus the opening quote, so the value
                // runs up to the next double quote. This expects double-quoted attributes.
                code = code.Substring(code.IndexOf("width=") + 7);
                string width = code.Substring(0, code.IndexOf('"'));
                // Height is searched only in the text after the width value, so the embed code
                // must list width before height. The offset 8 skips height= plus its quote.
                code = code.Substring(code.IndexOf("height=") + 8);
                string height = code.Substring(0, code.IndexOf('"'));
                result = "?width=" + width + "&height=" + height;
            }

            // The Vimeo branch parses exactly as the YouTube branch does. The two conditions
            // exclude each other, so at most one branch sets result.
            if (info != null && info != DBNull.Value && infoValue == "vimeo")
            {
                code = code.Substring(code.IndexOf("width=") + 7);
                string width = code.Substring(0, code.IndexOf('"'));
                code = code.Substring(code.IndexOf("height=") + 8);
                string height = code.Substring(0, code.IndexOf('"'));
                result = "?width=" + width + "&height=" + height;
            }

            return result;
        }

        /// <summary>
        /// Rewrites the width and height attributes inside an embed code so the video fits the
        /// slideshow size. Worked example: given width="560" height="315" with width "640", height
        /// "360" and responsive false, the result holds width="640" height="360". The width
        /// argument must be an integer string because it is parsed in responsive mode.
        /// </summary>
        private string CorrectYouTubeWidthForLister(string embedCode, string width, string height, bool responsive)
        {
            int percentWidth;
            // In responsive mode the width number is turned into a percentage: "1" becomes "100%".
            // The height is left as given.
            if (responsive)
            {
                percentWidth = Convert.ToInt32(width);
                percentWidth *= 100;
                width = percentWidth.ToString() + "%";
            }

            // The new attribute strings are built with double quotes, matching the form that the
            // old values are read in below.
            string newWidth = "width=\"" + width + "\"";
            string newHeight = "height=\"" + height + "\"";
            string result = embedCode;

            // The current width value is read in the same way as in GetVideoSizeQuery (skip width=
            // and its quote, then stop at the next quote) and rebuilt into the exact attribute
            // text so that Replace can find it.
            string oldWidth = embedCode.Substring(embedCode.IndexOf("width=") + 7);
            oldWidth = oldWidth.Substring(0, oldWidth.IndexOf("\""));
            oldWidth = "width=\"" + oldWidth + "\"";

            // The height is read from the start of the embed code, not after the width, so here
            // the attribute order does not matter.
            string oldHeight = embedCode.Substring(embedCode.IndexOf("height=") + 8);
            oldHeight = oldHeight.Substring(0, oldHeight.IndexOf("\""));
            oldHeight = "height=\"" + oldHeight + "\"";

            // String.Replace changes every occurrence of the old attribute text. An element nested
            // in the embed code with the identical width or height string is rewritten as well.
            result = result.Replace(oldWidth, newWidth);
            result = result.Replace(oldHeight, newHeight);
            return result;
        }

        /// <summary>
        /// Rebuilds the current query string for use in media links. It drops routing and filter
        /// keys that the caller adds again, and drops any key or value that
        /// StringHelpers.IsXSSAttack flags. Worked example: "?page=2&amp;TabId=5&amp;q=a b" gives
        /// "page=2&amp;q=a+b&amp;". Server.UrlEncode writes a space as +. The result is either
        /// empty or ends with "&amp;", which callers rely on when they append
        /// "ChameleonID=...&amp;".
        /// </summary>
        protected string GetCurrentPageQueryStrings(HttpContext ctx)
        {
            // grab query strings from the request
            // modify/exclude some query string parameters if needed
            // serialize the query strings into a wuery string for url
            string qryStrings = ""; // contains the final output

                // Keys keep the order in which the request collection returns them, and each key
                // is taken once.
                foreach(string key in ctx.Request.QueryString.Keys)
                {
                    // A query item written without "=", such as "?flag", arrives with a null key
                    // and is skipped. The excluded names are compared in lower case, so TabId,
                    // TABID and tabid are all removed.
                    if (key != null &&  
                        !StringHelpers.IsXSSAttack(key) &&
                        key.ToLowerInvariant() != "action" && key.ToLowerInvariant() != "popuptype" && key.ToLowerInvariant() != "tc" &&  // following keys are unwanted in the result
                        key.ToLowerInvariant() != "tabid" && key.ToLowerInvariant() != "tcv" && key.ToLowerInvariant() != "rtnurl" &&
                        key.ToLowerInvariant() != "rtnhash" && key.ToLowerInvariant() != "linkcheck" && key.ToLowerInvariant() != "cokeyword" &&
                        key.ToLowerInvariant() != "cgcategoryid" && key.ToLowerInvariant() != "codate" &&
                        key.ToLowerInvariant() != "icopid" && key.ToLowerInvariant() != "moduleid" &&
                        key.ToLowerInvariant() != "portalid" && key.ToLowerInvariant() != "pagelocation")
                    {
                        // For a key that is repeated in the URL, the NameValueCollection indexer
                        // returns the values joined by commas, so the single output pair carries
                        // all of them.
                        string aValue = ctx.Request.QueryString[key];

                        // check value
                        if (!StringHelpers.IsXSSAttack(aValue))
                            qryStrings += HttpContext.Current.Server.UrlEncode(key) + "=" + HttpContext.Current.Server.UrlEncode(aValue) + "&";
                        
                    }
                }

                // An empty string is returned when no key survives the filters. The callers then
                // pass just "ChameleonID=N&" onward.
                return qryStrings;


        }

        /// <summary>
        /// Entry point for the handler. It either writes the gallery JSON built in portalStrBuilder
        /// or writes "[]" in some failure cases. The user-null, article-null and exception paths
        /// write "[]". Missing portal settings, a failed parameter parse, null gallery settings,
        /// and an empty list in the non-default-gallery mode leave the builder empty, so the
        /// response body is empty. The expected query parameters are ChameleonID, portalid,
        /// moduleid and tabid as integers and UL as a boolean, with optional OG, ResPH and
        /// cgcategoryid.
        /// </summary>
        public void ProcessRequest(HttpContext context)
        {
            // Collects the whole JSON answer. It is written to the response only after the
            // try/catch, so every return path, including the catch path, reaches the final write.
            StringBuilder portalStrBuilder = new StringBuilder();
            PortalSettings ps = new PortalSettings();

            try
            {
                // The portal settings come from the request items that the platform fills in for
                // its own pages. A request without them returns an empty body and no "[]".
                ps = (PortalSettings)context.Items["PortalSettings"];

                if (ps != null)
                {
                    // The current user is also taken from the request items. Its id is passed to
                    // the permission check, the media queries and the lightbox options.
                    UserInfo currentUserInfo = (UserInfo)context.Items["UserInfo"];

                    if (currentUserInfo != null)
                    {
                        bool convertToJpg = false;
                        int chameleonId;
                        int portalID;
                        int moduleID;
                        int tabID;
                        bool useGalleryDefault = false;

                        // All five parameters must parse, or nothing at all is written. UL is
                        // parsed with bool.TryParse, so only "true" or "false", in any letter
                        // case, are accepted. The && chain stops at the first failure, which
                        // leaves the remaining out values at their defaults.
                        if (int.TryParse(context.Request["ChameleonID"], out chameleonId)
                            && int.TryParse(context.Request["portalid"], out portalID)
                            && int.TryParse(context.Request["moduleid"], out moduleID)
                            && int.TryParse(context.Request["tabid"], out tabID)
                            && bool.TryParse(context.Request["UL"], out useGalleryDefault))
                        {

                            // Only the exact value "yes" turns on the JPEG conversion. It then
                            // changes every generated and referenced file name to a .jpg
                            // extension.
                            if (context.Request["OG"] == "yes")
                            {
                                convertToJpg = true;
                            }

                            int responsivePictureHeight = 95;

                            // ResPH falls back to 95 when it is missing or not an integer.
                            // TryParse sets the out value to 0 on failure, so the reassignment
                            // restores the default.
                            if (context.Request["ResPH"] == null || !int.TryParse(context.Request["ResPH"], out responsivePictureHeight))
                            {
                                responsivePictureHeight = 95;
                            }

                            SettingsController settingsController = new SettingsController();

                            // The settings are loaded for the portal id in the query string, which
                            // can differ from the portal of the current request held in ps.
                            SettingsController.NewsPortalSettings portalSettings = settingsController.GetPortalSettings(portalID);          // prepare portal settings - based on portal id

                            // The module settings depend on the portal settings loaded just
                            // before, so these two calls must stay in this order.
                            SettingsController.NewsModuleSettings moduleSettings = settingsController.GetModuleSettings(portalSettings, moduleID);   // prepare module settings - based on portal settings and module id

                            PermissionsController perController = new PermissionsController();
                            // Permissions combine the request portal, the current user and the
                            // module settings. They decide below whether the lightbox offers
                            // download and commenting.
                            PermissionsController.Permissions Permissions = perController.GetPermissions(ps, currentUserInfo, moduleSettings);

                            // The data controller takes the portal's daylight saving setting. The
                            // article lookup goes through it using ps.PortalId and the
                            // permissions, and an article that the lookup does not return produces
                            // "[]".
                            NewsDataController newsDataController = new NewsDataController(ps, currentUserInfo, portalSettings.DaylightSavingTime);

                            // The ChameleonID value from the query string is passed as the article
                            // identifier.
                            Article article = newsDataController.GetArticle(ps.PortalId, moduleSettings, Permissions, chameleonId);
                            
                            if (article != null)
                            {
                                // The category filter is passed to both media queries exactly as
                                // received, including null when the parameter is absent.
                                string currentGCategoryID = context.Request["cgcategoryid"];
                                string cropMode = string.Empty;
                                bool isSizeSet = false;

                                // isHTTPS holds the host's UseFriendlyUrls flag. Further down it
                                // chooses between building links through the friendly URL provider
                                // and building them through NavigateURL.
                                bool isHTTPS = DotNetNuke.Entities.Host.Host.UseFriendlyUrls;

                                ChameleonController cc = new ChameleonController();

                                // The gallery settings come from the cache manager, keyed by the
                                // module's and the request's gallery-default flags, the portal,
                                // the module and the article. The copy obtained through Clone is
                                // what the responsive branch below changes.
                                ChameleonController.ChameleonSettings csetts = (ChameleonController.ChameleonSettings)edsCacheManager.GetChameleonGallerySettingsFromCache(moduleSettings.UseGalleryDefault, portalID, moduleID, article.ArticleID, useGalleryDefault).Clone();
                                
                                if(csetts != null)
                                {
                                string homeFolder = ps.HomeDirectory;
                                // An article that belongs to another portal makes all paths use
                                // that portal's home directory. A leading "/" is added because the
                                // paths are later mapped from the site root.
                                if (!article.PortalID.Equals(ps.PortalId))
                                {
                                    DotNetNuke.Entities.Portals.PortalInfo pi = (new DotNetNuke.Entities.Portals.PortalController()).GetPortal(article.PortalID);
                                    homeFolder = "/" + pi.HomeDirectory;
                                }

                                // The trailing slash is guaranteed, because every path below is
                                // built by appending "chameleon/" straight onto homeFolder.
                                if (!homeFolder.EndsWith("/"))
                                {
                                    homeFolder += "/";
                                }

                                // Used only when serializing the lightweight lightbox items. Null
                                // properties are left out of those objects instead of being
                                // written as null.
                                JsonSerializerSettings smbDataJsonSettings = new JsonSerializerSettings();
                                smbDataJsonSettings.NullValueHandling = NullValueHandling.Ignore;
                                // Position counter passed to the full lightbox for each item. It
                                // is incremented once per emitted item and is never reset between
                                // galleries.
                                int mediaPositionInGallery = 0;

                                // Query parameters of the current page, used below to build each
                                // item's back link to this page with its ChameleonID.
                                string currentPageQueries = GetCurrentPageQueryStrings(context);

                                // The crop mode becomes a word that is both passed to the resize
                                // calls and built into the resized file name. For any other resize
                                // mode cropMode stays empty: no resize call runs and the path has
                                // no mode segment.
                                if (csetts.MainImageResizeMode == ChameleonController.MainImageResizeModeMethods.Stretched)
                                {
                                    cropMode = "stretch";
                                }
                                else if (csetts.MainImageResizeMode == ChameleonController.MainImageResizeModeMethods.Proportional)
                                {
                                    cropMode = "proportional";
                                }
                                else if (csetts.MainImageResizeMode == ChameleonController.MainImageResizeModeMethods.CropHorizontalProportionalVertical)
                                {
                                    cropMode = "crophorizontalproportionalvertical";
                                }


                                // In responsive mode the panel size stored on csetts is replaced
                                // before any file name is built, so the resized files for
                                // responsive galleries use these sizes in their names.
                                if (csetts.Responsive)
                                {


                                    // For the proportional mode the responsive main image width is
                                    // used. The height is the responsive height only when the
                                    // height reference is a percentage; otherwise the configured
                                    // panel height stays. isSizeSet tells
                                    // ProportionalyResizeImageWithParams that this size came from
                                    // the responsive settings.
                                    if (csetts.MainImageResizeMode == ChameleonController.MainImageResizeModeMethods.Proportional)
                                    {
                                        if (csetts.HeightReference == ChameleonController.HeightReference.Percent)
                                        {
                                            csetts.ImapgePanelWidth = csetts.ResponsiveMainImageWidth;
                                            csetts.ImapgePanelHeight = csetts.ResponsiveMainImageHeight;
                                        }
                                        else
                                        {
                                            csetts.ImapgePanelWidth = csetts.ResponsiveMainImageWidth;
                                            csetts.ImapgePanelHeight = csetts.ImapgePanelHeight;
                                        }
                                        isSizeSet = true;
                                    }
                                    else
                                    {
                                        // All other modes resize to a fixed 1500 by 1500 panel, so
                                        // their responsive file names contain "15001500".
                                        csetts.ImapgePanelWidth = 1500;
                                        csetts.ImapgePanelHeight = 1500;
                                    }
                                }

                                // The lightbox type used for the response. It starts as None and
                                // is always replaced by one of the branches below.
                                GalleryLightboxType galleryLightbox = GalleryLightboxType.None;

                                

                                // Both social media box variants are replaced by the Plus variant
                                // for mobile visitors. Every other lightbox setting is used as
                                // configured.
                                if (csetts.GalleryLightbox == GalleryLightboxType.SocialMediaBoxLite || csetts.GalleryLightbox == GalleryLightboxType.SocialMediaBox)
                                {
                                    bool isMobile = context.Request.Browser.IsMobileDevice;
                                    if (!isMobile && !string.IsNullOrEmpty(context.Request.UserAgent))
                                    {        //GoogleBot mobile check
                                        // When the browser capabilities do not mark a mobile
                                        // device, the user agent is matched case-insensitively
                                        // against a fixed list of mobile keywords. Any single
                                        // match counts as mobile.
                                        isMobile = new System.Text.RegularExpressions.Regex("mobile|nokia|iphone|ipad|android|samsung|htc|blackberry", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Multiline | System.Text.RegularExpressions.RegexOptions.Compiled).IsMatch(context.Request.UserAgent);
                                    }

                                    // On mobile the Plus variant is used, which later gets the
                                    // same lightweight smbData object as the Lite variant.
                                    if (isMobile)
                                    {
                                        galleryLightbox = GalleryLightboxType.SocialMediaBoxPlus;
                                    }
                                    else
                                    {
                                        galleryLightbox = csetts.GalleryLightbox;
                                    }
                                }
                                else
                                {
                                    galleryLightbox = csetts.GalleryLightbox;
                                }



                                // Stays null unless the full social media box is selected.
                                // GenerateSmbDataItem is called only in that case, so it never
                                // receives the null.
                                SocialMediaBoxController smb = null;

                                // A single options object shared by all items. The fields set here
                                // stay fixed for the request, and GenerateSmbDataItem overwrites
                                // the per-item fields on every call.
                                SmbItemInitOptions itemInitOptions = new SmbItemInitOptions();
                                string HttpsWeb = System.Web.HttpContext.Current.Request.Url.Scheme + "://" + System.Web.HttpContext.Current.Request.Url.Authority; ;

                                // The full lightbox needs a controller configured once per request
                                // with the settings, permissions and page URL before any item
                                // script is generated.
                                if (galleryLightbox == GalleryLightboxType.SocialMediaBox)
                                {
                                    string appPath = System.Web.HttpContext.Current.Request.ApplicationPath;
                                    // The application path gets a trailing slash unless it is the
                                    // root "/", so "/app" becomes "/app/" and "/" stays "/".
                                    smb = new SocialMediaBoxController(appPath + (appPath.Length == 1 ? string.Empty : "/"), HttpsWeb);
                                    string fullFilter = "";

                                    // Super users and members of the portal administrator role are
                                    // passed as super admins. Settings and permissions are loaded
                                    // before the fields below override them.
                                    smb.loadSettingsAndPermissions(portalID: portalID, moduleID: moduleID, userID: currentUserInfo.UserID, isSuperAdmin: currentUserInfo.IsSuperUser || currentUserInfo.IsInRole(ps.AdministratorRoleName),
                                                                   _localeCode: ps.CultureCode, resourceFile: string.Empty);

                                    // Sets a fixed lightbox configuration in which only the title
                                    // and description flags follow the gallery settings.
                                    // Everything else shown in the panel is switched on.
                                    SmbSettings smbSettings = new SmbSettings();
                                    smbSettings.AvatarProvider = 2;
                                    smbSettings.ShowTitle = csetts.LightboxTitle;
                                    smbSettings.ShowDescription = csetts.LightboxDescription;
                                    smbSettings.showDetailsPanel = true;
                                    smbSettings.ShowThumbnails = true;
                                    smbSettings.ShowUploaderInfo = true;
                                    smbSettings.ShowSocialSharing = true;
                                    smbSettings.ShowTwitter = true;
                                    smbSettings.ShowFacbook = true;
                                    smbSettings.ShowGooglePlus = true;
                                    smbSettings.ShowLinkedin = true;
                                    smbSettings.ShowPinterst = true;
                                    smb.smbMainSettings = smbSettings;

                                    // Downloading and commenting follow the article permissions.
                                    // Showing comments follows the module setting. Likes, ratings
                                    // and the rating display are always on.
                                    smb.smbPermissions.AllowToDownload = Permissions.DocumentDownload;
                                    smb.smbPermissions.AllowToLike = true;
                                    smb.smbPermissions.AllowToRate = true;
                                    smb.smbPermissions.AllowToComment = Permissions.AllowToComment;
                                    smb.smbPermissions.ShowComments = moduleSettings.AllowComments;
                                    smb.smbPermissions.ShowRating = true;

                                    smb.smbPermissions.UserID = currentUserInfo.UserID;

                                    // The page URL is the absolute URL of this handler request.
                                    smb.pageURL = context.Request.Url.AbsoluteUri;
                                    // The item options take the request's module and tab ids but
                                    // the article's portal id, which can differ from the portalid
                                    // parameter.
                                    itemInitOptions.moduleID = moduleID;
                                    itemInitOptions.portalID = article.PortalID;
                                    itemInitOptions.tabID = tabID;
                                    itemInitOptions.userIDVisitor = currentUserInfo.UserID;
                                    currentPageQueries = GetCurrentPageQueryStrings(context);
                                }


                                // With the gallery default on, media from all matching galleries
                                // is grouped into one gallery object per GalleryID. Otherwise a
                                // single gallery object holds the list returned by the sorting
                                // query.
                                if (useGalleryDefault)
                                {
                                    
                                    bool imageFound = true;
                                    // Output shape:
                                    // [{"id":..,"galleryName":..,"galleryDescription":..,"images":[{item},...]},...].
                                    // Each gallery and item is written with a trailing comma that
                                    // is removed when the enclosing array closes.
                                    portalStrBuilder.Append("[");
                                    // Items are grouped only when they arrive ordered by
                                    // GalleryID. Any change of id opens a new gallery object, so
                                    // an unordered list would repeat a gallery.
                                    List<GalleryMedia> galleryImages = ChameleonDB.GetChameleonImagesForAritce(portalID, chameleonId, currentGCategoryID, currentUserInfo.UserID);
                                    int currentID = 0;
                                    foreach (GalleryMedia itemImg in galleryImages)
                                    {
                                        // Worked example for galleries 3, 3, 5: when the first
                                        // item of 5 arrives, the comma after the second item of 3
                                        // is dropped and "]}," closes gallery 3. Because currentID
                                        // starts at 0, nothing is closed before the first gallery.
                                        if (currentID != itemImg.GalleryID && currentID != 0)
                                        {
                                            portalStrBuilder.Length = portalStrBuilder.Length - 1; //remove last comma 
                                            portalStrBuilder.Append("]},");  //close previous array item list
                                        }

                                        // A new gallery object starts with its id, name,
                                        // description and an open images array. currentID then
                                        // tracks it, and an item with GalleryID 0 never opens one.
                                        if (currentID != Convert.ToInt32(itemImg.GalleryID))
                                        {
                                            portalStrBuilder.Append("{\"id\" : \"" + itemImg.GalleryID.ToString() + "\", \"galleryName\" : \"" + CreateValidJsonString(itemImg.GalleryName) + "\",");
                                            portalStrBuilder.Append("\"galleryDescription\":\"" + CreateValidJsonString(itemImg.GalleryDescription) + "\",");
                                            portalStrBuilder.Append("\"images\":[");
                                            currentID = Convert.ToInt32(itemImg.GalleryID);
                                        }
                                        string mediaURL = "";


                                        string mediaUrlForSB = "";
                                        // Images are resized from their own file. Every other
                                        // media type uses its thumbnail image as the source for
                                        // both the resized and the thumbnail file.
                                        if (itemImg.MediaType == MediaDataManipulation.MediaType.Image)
                                        {
                                            mediaURL = itemImg.FileName;
                                            mediaUrlForSB = itemImg.FileName;
                                        }
                                        else
                                        {
                                            mediaURL = itemImg.ThumbUrl;
                                            mediaUrlForSB = itemImg.ThumbUrl;
                                        }

                                        // Only the last path segment is kept as the cached file
                                        // name, so "/Portals/0/g/file_photo.png" becomes
                                        // "file_photo.png".
                                        mediaURL = mediaURL.Substring(mediaURL.LastIndexOf('/') + 1);

                                        // Replace removes every "file_" in the name, not just the
                                        // leading one. "file_photo.png" becomes "photo.png", and
                                        // the prefix is added back in a fixed place in the cache
                                        // path.
                                        if (mediaURL.StartsWith("file_"))
                                        {
                                            mediaURL = mediaURL.Replace("file_", "");
                                        }

                                        // With JPEG conversion the extension is swapped before the
                                        // existence check, so "photo.png" is looked up as
                                        // "photo.jpg".
                                        if (convertToJpg)
                                        {
                                            mediaURL = System.IO.Path.GetFileNameWithoutExtension(mediaURL) + ".jpg";
                                        }

                                        // Resized file path: homeFolder + "chameleon/" + id + "_"
                                        // + module + "/" + width + height + cropMode + "file_" +
                                        // name. For example, "/Portals/0/", 7, 42, 800 by 600,
                                        // stretch and "photo.png" give
                                        // "/Portals/0/chameleon/7_42/800600stretchfile_photo.png".
                                        // The file is created only when it is missing.
                                        if (!File.Exists(System.Web.HttpContext.Current.Server.MapPath(homeFolder + "chameleon/" + chameleonId.ToString() + "_" + moduleID.ToString() + "/" + csetts.ImapgePanelWidth + csetts.ImapgePanelHeight + cropMode + "file_" + mediaURL)))
                                        {
                                            try
                                            {
                                                if (cropMode == "stretch")
                                                {
                                                    NewsData.SmartResizeAndCropArticleWithSizeName(System.Web.HttpContext.Current.Server.MapPath(homeFolder), homeFolder, System.Web.HttpContext.Current.Server.MapPath(MediaManipulation.GenerateRelativeMediaUrl(mediaUrlForSB.ToLowerInvariant(), homeFolder)), Convert.ToInt32(csetts.ImapgePanelWidth), Convert.ToInt32(csetts.ImapgePanelHeight), chameleonId, moduleID, csetts.JpegQuality, "stretch", moduleSettings.CropResizeMode, convertToJpg, responsivePictureHeight);
                                                }
                                                else if (cropMode == "proportional")
                                                {
                                                    NewsData.ProportionalyResizeImageWithParams(System.Web.HttpContext.Current.Server.MapPath(homeFolder), homeFolder, System.Web.HttpContext.Current.Server.MapPath(MediaManipulation.GenerateRelativeMediaUrl(mediaUrlForSB.ToLowerInvariant(), homeFolder)), Convert.ToInt32(csetts.ImapgePanelWidth), Convert.ToInt32(csetts.ImapgePanelHeight), chameleonId, moduleID, csetts.JpegQuality, "proportional", isSizeSet, convertToJpg, responsivePictureHeight);
                                                }
                                                else if (cropMode == "crophorizontalproportionalvertical")
                                                {
                                                    // For the mixed mode, CheckForVertical returning "h"
                                                    // sends the image through the crop-and-resize
                                                    // routine. Any other answer resizes proportionally
                                                    // with isSizeSet false.
                                                    if (NewsData.CheckForVertical(System.Web.HttpContext.Current.Server.MapPath(mediaUrlForSB)) == "h")
                                                    {
                                                        NewsData.SmartResizeAndCropArticleWithSizeName(System.Web.HttpContext.Current.Server.MapPath(homeFolder), homeFolder, System.Web.HttpContext.Current.Server.MapPath(MediaManipulation.GenerateRelativeMediaUrl(mediaUrlForSB.ToLowerInvariant(), homeFolder)), Convert.ToInt32(csetts.ImapgePanelWidth), Convert.ToInt32(csetts.ImapgePanelHeight), chameleonId, moduleID, csetts.JpegQuality, "crophorizontalproportionalvertical", moduleSettings.CropResizeMode, convertToJpg, responsivePictureHeight);
                                                    }
                                                    else
                                                    {
                                                        NewsData.ProportionalyResizeImageWithParams(System.Web.HttpContext.Current.Server.MapPath(homeFolder), homeFolder, System.Web.HttpContext.Current.Server.MapPath(MediaManipulation.GenerateRelativeMediaUrl(mediaUrlForSB.ToLowerInvariant(), homeFolder)), Convert.ToInt32(csetts.ImapgePanelWidth), Convert.ToInt32(csetts.ImapgePanelHeight), chameleonId, moduleID, csetts.JpegQuality, "crophorizontalproportionalvertical", false, convertToJpg, responsivePictureHeight);
                                                    }
                                                }
                                            }
                                            catch (Exception Exc)
                                            {
                                                DataAccess.LogException(Exc, "Chameleon gallery data", 1, ps);
                                            }
                                        }

                                        // The thumbnail is always produced in stretch mode at the
                                        // thumbnail size, named width + height + "tn_" + name. For
                                        // example, 150 by 90 gives ".../7_42/15090tn_photo.png".
                                        // Failures are logged and the item is still written.
                                        if (!File.Exists(System.Web.HttpContext.Current.Server.MapPath(homeFolder + "chameleon/" + chameleonId.ToString() + "_" + moduleID.ToString() + "/" + csetts.TGImageWidth + csetts.TGImageHeight + "tn_" + mediaURL)))
                                        {
                                            try
                                            {
                                                NewsData.SmartResizeAndCropArticleWithSizeName(System.Web.HttpContext.Current.Server.MapPath(homeFolder), homeFolder, System.Web.HttpContext.Current.Server.MapPath(MediaManipulation.GenerateRelativeMediaUrl(mediaUrlForSB.ToLowerInvariant(), homeFolder)), Convert.ToInt32(csetts.TGImageWidth), Convert.ToInt32(csetts.TGImageHeight), chameleonId, moduleID, csetts.JpegQuality, "stretch", moduleSettings.CropResizeMode, convertToJpg, responsivePictureHeight);
                                            }
                                            catch (Exception Exc)
                                            {
                                                DataAccess.LogException(Exc, "Chameleon gallery data", 1, ps);
                                            }
                                        }

                                        // From here each item is written as one JSON object. The
                                        // resize attempt does not stop this, so the paths are
                                        // written even when a resize failed.
                                        portalStrBuilder.Append("{\"id\" : \"");
                                        portalStrBuilder.Append(itemImg.PictureID.ToString());
                                        portalStrBuilder.Append("\",");

                                        // An image item carries the original file as both url and
                                        // fullUrl, then type, an optional description, the title,
                                        // the resized and thumbnail paths, and the caption markup
                                        // in "b".
                                        if (itemImg.MediaType == MediaDataManipulation.MediaType.Image)
                                        {
                                            portalStrBuilder.Append("\"url\" : \"");
                                            portalStrBuilder.Append(CreateValidJsonString(itemImg.FileName));
                                            portalStrBuilder.Append("\",");
                                            portalStrBuilder.Append("\"fullUrl\" : \"");
                                            portalStrBuilder.Append(CreateValidJsonString(itemImg.FileName));
                                            portalStrBuilder.Append("\",");

                                            string mediaUrlForFile = "";
                                            mediaUrlForFile = itemImg.FileName;
                                            mediaUrlForFile = mediaUrlForFile.Substring(mediaUrlForFile.LastIndexOf('/') + 1);

                                            if (mediaUrlForFile.StartsWith("file_"))
                                            {
                                                mediaUrlForFile = mediaUrlForFile.Replace("file_", "");
                                            }

                                            portalStrBuilder.Append("\"type\" : \"image\",");

                                            // The description is left out when it is empty or
                                            // equals the placeholder text. Otherwise it is
                                            // HTML-decoded, wrapped as a small JSON object and
                                            // escaped again, so moreInfo holds a JSON text that
                                            // the client must parse a second time.
                                            if (!string.IsNullOrEmpty(itemImg.Description) && itemImg.Description != "No description available")
                                            {
                                                portalStrBuilder.Append("\"moreInfo\" : \"");
                                                portalStrBuilder.Append(CreateValidJsonString("{\"description\":\"" + System.Web.HttpUtility.HtmlDecode(itemImg.Description) + "\"}"));
                                                portalStrBuilder.Append("\",");
                                            }

                                            if (convertToJpg)
                                            {
                                                mediaUrlForFile = System.IO.Path.GetFileNameWithoutExtension(mediaUrlForFile) + ".jpg";
                                            }

                                            portalStrBuilder.Append("\"title\" : \"");
                                            portalStrBuilder.Append(CreateValidJsonString(itemImg.Title));
                                            portalStrBuilder.Append("\",");
                                            portalStrBuilder.Append("\"resized\" : \"");
                                            // The resized path repeats the pattern used for the
                                            // existence check above. It is built from a recomputed
                                            // name, so the names in both places must follow the
                                            // same file_ and .jpg rules.
                                            portalStrBuilder.Append(CreateValidJsonString(homeFolder + "chameleon/" + chameleonId.ToString() + "_" + moduleID.ToString() + "/" + csetts.ImapgePanelWidth + csetts.ImapgePanelHeight + cropMode + "file_" + mediaUrlForFile));
                                            portalStrBuilder.Append("\",");
                                            portalStrBuilder.Append("\"tn\" : \"");
                                            // The thumbnail path follows the same pattern as the
                                            // thumbnail existence check.
                                            portalStrBuilder.Append(CreateValidJsonString(homeFolder + "chameleon/" + chameleonId.ToString() + "_" + moduleID.ToString() + "/" + csetts.TGImageWidth + csetts.TGImageHeight + "tn_" + mediaUrlForFile));
                                            portalStrBuilder.Append("\",");

                                            // "b" always holds a panel_title div, empty when there
                                            // is no title. The title inside it is JSON-escaped
                                            // only.
                                            if (!string.IsNullOrEmpty(itemImg.Title))
                                            {
                                                portalStrBuilder.Append("\"b\" : \"<div class=\\\"panel_title\\\">");
                                                portalStrBuilder.Append(CreateValidJsonString(itemImg.Title));
                                                portalStrBuilder.Append("</div>\",");
                                            }
                                            else
                                            {
                                                portalStrBuilder.Append("\"b\" : \"<div class=\\\"panel_title\\\"></div>\",");
                                            }

                                        }
                                        else if (itemImg.MediaType == MediaDataManipulation.MediaType.Youtube)
                                        {
                                            // "larger" sends the embed into the main player as a
                                            // url. Any other value gives a resized iframe sized
                                            // for the slideshow.
                                            if (csetts.VideoPlayPlace == "larger")
                                            {
                                                portalStrBuilder.Append("\"type\" : \"video\",");

                                                // The short embed URL gets the width and height read
                                                // from the stored embed code, for example
                                                // "?width=560&height=315", through FixVimeo.
                                                string videoIframe = MediaManipulation.FixVimeo(itemImg.ShortEmbedUrl, GetVideoSizeQuery(itemImg.Info, itemImg.FileName));

                                                portalStrBuilder.Append("\"url\" : \"");
                                                portalStrBuilder.Append(CreateValidJsonString(videoIframe));
                                                portalStrBuilder.Append("\",");
                                            }
                                            else
                                            {
                                                portalStrBuilder.Append("\"type\" : \"video\",");

                                                // The stored embed code is resized to the slideshow
                                                // width and height. The width is cast to int before
                                                // the conversion to text.
                                                string result = CorrectYouTubeWidthForLister(itemImg.FileName, ((int)csetts.SSImageWidth).ToString(), csetts.SSImageHeight.ToString(), csetts.Responsive);
                                                string stringWithHW = result;

                                                // This step runs only when the embed code contains
                                                // an inline width or height style. It adds player
                                                // attributes and, for a video tag, a class.
                                                if (result.Contains("width: ") || result.Contains("height: "))
                                                {
                                                    try
                                                    {
                                                        int replacePlace = 0;

                                                        // The insertion point starts 5 characters after the
                                                        // start of "style=", which is the position of the
                                                        // "=" sign.
                                                        replacePlace = stringWithHW.IndexOf("style=") + 5;

                                                        stringWithHW = stringWithHW.Substring(stringWithHW.IndexOf("style=") + 5);
                                                        stringWithHW = stringWithHW.Substring(0, stringWithHW.IndexOf("\""));

                                                        // The text from that point to the next double quote
                                                        // is checked for a "?". If one is found, the
                                                        // attributes go right after it. If not, they go at
                                                        // the end of that text together with a fixed 600 by
                                                        // 400 inline style.
                                                        if (stringWithHW.Contains("?"))
                                                        {
                                                            replacePlace = replacePlace + stringWithHW.IndexOf("?") + 1;

                                                            result = result.Insert(replacePlace, "data-setup = \"{ }\" playsinline webkit-playsinline ");
                                                        }
                                                        else
                                                        {
                                                            replacePlace = replacePlace + stringWithHW.Length;
                                                            result = result.Insert(replacePlace, " data-setup=\"{ }\" playsinline webkit-playsinline style=\"width: 600px; height: 400px; \"");
                                                        }

                                                        // When the markup contains "video width", the class
                                                        // is inserted one character before that text.
                                                        if (result.Contains("video width"))
                                                        {
                                                            replacePlace = result.IndexOf("video width") - 1;
                                                            result = result.Insert(replacePlace, "class=\"video-js vjs-default-skin\" ");
                                                        }

                                                    }
                                                    catch
                                                    {
                                                        // Any exception during the rewrite is swallowed, and
                                                        // result takes whatever stringWithHW held at that
                                                        // moment.
                                                        result = stringWithHW;
                                                    }
                                                }

                                                try
                                                {
                                                    int replacePlace2 = 0;

                                                    // "webkit-playsinline " is inserted right before the
                                                    // first occurrence of "controls", so an element
                                                    // written with a controls attribute gets the extra
                                                    // attribute in front of it.
                                                    if (result.Contains("controls"))
                                                    {
                                                        replacePlace2 = result.IndexOf("controls");
                                                        result = result.Insert(replacePlace2, "webkit-playsinline ");
                                                    }

                                                }
                                                catch
                                                {
                                                    result = stringWithHW;
                                                }
                                                // The resized embed is sent as resized_iframe. In
                                                // this branch no url or fullUrl property is written.
                                                portalStrBuilder.Append("\"resized_iframe\" : \"");
                                                portalStrBuilder.Append(CreateValidJsonString(result));
                                                portalStrBuilder.Append("\",");
                                            }

                                            // Video entries take their cached file name from
                                            // ThumbUrl, with the same file_ and .jpg rules as
                                            // images.
                                            string mediaUrlForFile = "";
                                            mediaUrlForFile = itemImg.ThumbUrl;
                                            mediaUrlForFile = mediaUrlForFile.Substring(mediaUrlForFile.LastIndexOf('/') + 1);

                                            if (mediaUrlForFile.StartsWith("file_"))
                                            {
                                                mediaUrlForFile = mediaUrlForFile.Replace("file_", "");
                                            }

                                            if (!string.IsNullOrEmpty(itemImg.Description) && itemImg.Description != "No description available")
                                            {
                                                portalStrBuilder.Append("\"moreInfo\" : \"");
                                                portalStrBuilder.Append(CreateValidJsonString("{\"description\":\"" + System.Web.HttpUtility.HtmlDecode(itemImg.Description) + "\"}"));
                                                portalStrBuilder.Append("\",");
                                            }

                                            if (convertToJpg)
                                            {
                                                mediaUrlForFile = System.IO.Path.GetFileNameWithoutExtension(mediaUrlForFile) + ".jpg";
                                            }

                                            portalStrBuilder.Append("\"title\" : \"");
                                            portalStrBuilder.Append(CreateValidJsonString(itemImg.Title));
                                            portalStrBuilder.Append("\",");
                                            portalStrBuilder.Append("\"resized\" : \"");
                                            portalStrBuilder.Append(CreateValidJsonString(homeFolder + "chameleon/" + chameleonId.ToString() + "_" + moduleID.ToString() + "/" + csetts.ImapgePanelWidth + csetts.ImapgePanelHeight + cropMode + "file_" + mediaUrlForFile));
                                            portalStrBuilder.Append("\",");
                                            portalStrBuilder.Append("\"tn\" : \"");
                                            portalStrBuilder.Append(CreateValidJsonString(homeFolder + "chameleon/" + chameleonId.ToString() + "_" + moduleID.ToString() + "/" + csetts.TGImageWidth + csetts.TGImageHeight + "tn_" + mediaUrlForFile));
                                            portalStrBuilder.Append("\",");

                                            if (!string.IsNullOrEmpty(itemImg.Title))
                                            {
                                                portalStrBuilder.Append("\"b\" : \"<div class=\\\"panel_title\\\">");
                                                portalStrBuilder.Append(CreateValidJsonString(itemImg.Title));
                                                portalStrBuilder.Append("</div>\",");
                                            }
                                            else
                                            {
                                                portalStrBuilder.Append("\"b\" : \"<div class=\\\"panel_title\\\"></div>\",");
                                            }

                                        }

                                        else if (itemImg.MediaType == MediaDataManipulation.MediaType.MP3)
                                        {
                                            // "larger" sends complete audio markup as url. Any
                                            // other value sends the output of GenerateAudioData as
                                            // resized_iframe. Both forms include fullUrl.
                                            if (csetts.AudioPlayPlace == "larger")
                                            {
                                                portalStrBuilder.Append("\"type\" : \"audio\",");
                                                portalStrBuilder.Append("\"url\" : \"");
                                                // The autoplay attribute receives the lower-case
                                                // text of AudioPlayOnLoad with spaces around it, and
                                                // the source is FileName unchanged.
                                                portalStrBuilder.Append(CreateValidJsonString("<div class=\"mp3-embed-video\"><div class=\"mp3-player-holder\"><audio controls autoplay=\" " + csetts.AudioPlayOnLoad.ToString().ToLower() + " \" id=\"player\"><source src=\"" + itemImg.FileName + "\" type=\"audio/mp3\" />Your browser does not support the audio element.</audio></div></div>"));
                                                portalStrBuilder.Append("\",");
                                                portalStrBuilder.Append("\"fullUrl\" : \"");
                                                // Entries whose Info is "mp3" keep their file name's
                                                // letter case. All others are lowercased before
                                                // being turned into a relative URL.
                                                portalStrBuilder.Append(CreateValidJsonString(MediaManipulation.GenerateRelativeMediaUrl(itemImg.Info == "mp3" ? itemImg.FileName : itemImg.FileName.ToLowerInvariant(), homeFolder)));
                                                portalStrBuilder.Append("\",");
                                            }
                                            else
                                            {
                                                portalStrBuilder.Append("\"type\" : \"audio\",");
                                                portalStrBuilder.Append("\"resized_iframe\" : \"");
                                                // GenerateAudioData receives the panel width after
                                                // any responsive override, plus isMp3 = (Info ==
                                                // "mp3"), which decides whether the server name is
                                                // put in front of the source.
                                                portalStrBuilder.Append(CreateValidJsonString(GenerateAudioData(MediaManipulation.GenerateRelativeMediaUrl(itemImg.Info == "mp3" ? itemImg.FileName : itemImg.FileName.ToLowerInvariant(), homeFolder), csetts.AudioPlayOnLoad, moduleID.ToString(), itemImg.PictureID.ToString(), csetts.ImapgePanelWidth, csetts.Responsive, itemImg.Info == "mp3")));
                                                portalStrBuilder.Append("\",");
                                                portalStrBuilder.Append("\"fullUrl\" : \"");
                                                portalStrBuilder.Append(CreateValidJsonString(MediaManipulation.GenerateRelativeMediaUrl(itemImg.Info == "mp3" ? itemImg.FileName : itemImg.FileName.ToLowerInvariant(), homeFolder)));
                                                portalStrBuilder.Append("\",");
                                            }

                                            string mediaUrlForFile = "";
                                            mediaUrlForFile = itemImg.ThumbUrl;
                                            mediaUrlForFile = mediaUrlForFile.Substring(mediaUrlForFile.LastIndexOf('/') + 1);

                                            if (mediaUrlForFile.StartsWith("file_"))
                                            {
                                                mediaUrlForFile = mediaUrlForFile.Replace("file_", "");
                                            }

                                            if (!string.IsNullOrEmpty(itemImg.Description) && itemImg.Description != "No description available")
                                            {
                                                portalStrBuilder.Append("\"moreInfo\" : \"");
                                                portalStrBuilder.Append(CreateValidJsonString("{\"description\":\"" + System.Web.HttpUtility.HtmlDecode(itemImg.Description) + "\"}"));
                                                portalStrBuilder.Append("\",");
                                            }

                                            if (convertToJpg)
                                            {
                                                mediaUrlForFile = System.IO.Path.GetFileNameWithoutExtension(mediaUrlForFile) + ".jpg";
                                            }

                                            portalStrBuilder.Append("\"title\" : \"");
                                            portalStrBuilder.Append(CreateValidJsonString(itemImg.Title));
                                            portalStrBuilder.Append("\",");
                                            portalStrBuilder.Append("\"resized\" : \"");
                                            portalStrBuilder.Append(CreateValidJsonString(homeFolder + "chameleon/" + chameleonId.ToString() + "_" + moduleID.ToString() + "/" + csetts.ImapgePanelWidth + csetts.ImapgePanelHeight + cropMode + "file_" + mediaUrlForFile));
                                            portalStrBuilder.Append("\",");
                                            portalStrBuilder.Append("\"tn\" : \"");
                                            portalStrBuilder.Append(CreateValidJsonString(homeFolder + "chameleon/" + chameleonId.ToString() + "_" + moduleID.ToString() + "/" + csetts.TGImageWidth + csetts.TGImageHeight + "tn_" + mediaUrlForFile));
                                            portalStrBuilder.Append("\",");

                                            if (!string.IsNullOrEmpty(itemImg.Title))
                                            {
                                                portalStrBuilder.Append("\"b\" : \"<div class=\\\"panel_title\\\">");
                                                portalStrBuilder.Append(CreateValidJsonString(itemImg.Title));
                                                portalStrBuilder.Append("</div>\",");
                                            }
                                            else
                                            {
                                                portalStrBuilder.Append("\"b\" : \"<div class=\\\"panel_title\\\"></div>\",");
                                            }

                                        }
                                        else if (itemImg.MediaType == MediaDataManipulation.MediaType.Video)
                                        {
                                            // Local video always reports type video. The branches
                                            // below decide between a direct URL and generated
                                            // player markup.
                                            portalStrBuilder.Append("\"type\" : \"video\",");

                                            // videoUrl is the lowercased relative URL with any
                                            // query string removed. It is used for the alternative
                                            // player and for fullUrl.
                                            string videoUrl = MediaManipulation.GenerateRelativeMediaUrl(itemImg.FileName.ToLowerInvariant(), homeFolder);

                                            if (videoUrl.Contains("?"))
                                            {
                                                videoUrl = videoUrl.Substring(0, videoUrl.IndexOf("?"));
                                            }

                                            // In "larger" mode both url and fullUrl keep the query
                                            // string, unlike videoUrl.
                                            if (csetts.VideoPlayPlace == "larger")
                                            {
                                                portalStrBuilder.Append("\"url\" : \"");
                                                portalStrBuilder.Append(CreateValidJsonString(MediaManipulation.GenerateRelativeMediaUrl(itemImg.FileName.ToLowerInvariant(), homeFolder)));
                                                portalStrBuilder.Append("\",");
                                                portalStrBuilder.Append("\"fullUrl\" : \"");
                                                portalStrBuilder.Append(CreateValidJsonString(MediaManipulation.GenerateRelativeMediaUrl(itemImg.FileName.ToLowerInvariant(), homeFolder)));
                                                portalStrBuilder.Append("\",");
                                            }
                                            else
                                            {
                                                int temp = csetts.ImapgePanelWidth;
                                                int tempHeight = csetts.ImapgePanelHeight;

                                                // The Info value "flowplayer_not_stream" selects the
                                                // fpInit markup. Otherwise UseFlowPlayer selects a
                                                // bare URL, and the remaining case uses the
                                                // VideoGallery markup.
                                                if (itemImg.Info.ToString() == "flowplayer_not_stream")
                                                {
                                                    portalStrBuilder.Append("\"resized_iframe\" : \"");

                                                    portalStrBuilder.Append(CreateValidJsonString(GenerateFPString(MediaManipulation.GenerateRelativeMediaUrl(itemImg.FileName.ToLowerInvariant(), homeFolder), csetts.PlayOnLoad.ToString(), moduleID.ToString(), itemImg.PictureID.ToString(), temp.ToString(), tempHeight.ToString(), csetts.VGSkin)));

                                                    portalStrBuilder.Append("\",");
                                                }
                                                else if (csetts.UseFlowPlayer)
                                                {
                                                    // An empty resized_iframe is still written, so the
                                                    // property is present in every local-video item of
                                                    // this mode.
                                                    portalStrBuilder.Append("\"resized_iframe\" : \"\",");
                                                    portalStrBuilder.Append("\"resized_flowplayer\" : \"");

                                                    portalStrBuilder.Append(CreateValidJsonString(videoUrl));

                                                    portalStrBuilder.Append("\",");
                                                }
                                                else
                                                {
                                                    portalStrBuilder.Append("\"resized_iframe\" : \"");

                                                    // Markup sized to the current panel width and
                                                    // height, with the VGSkin setting passed as the skin
                                                    // option.
                                                    portalStrBuilder.Append(CreateValidJsonString(GenerateVGString(MediaManipulation.GenerateRelativeMediaUrl(itemImg.FileName.ToLowerInvariant(), homeFolder), csetts.PlayOnLoad.ToString(), moduleID.ToString(), itemImg.PictureID.ToString(), temp.ToString(), tempHeight.ToString(), csetts.VGSkin)));
                                                    
                                                    portalStrBuilder.Append("\",");
                                                }

                                                // fullUrl is written for all three player choices
                                                // after the branch.
                                                portalStrBuilder.Append("\"fullUrl\" : \"");
                                                portalStrBuilder.Append(CreateValidJsonString(videoUrl));
                                                portalStrBuilder.Append("\",");
                                            }

                                            string mediaUrlForFile = "";

                                            mediaUrlForFile = itemImg.ThumbUrl;
                                            mediaUrlForFile = mediaUrlForFile.Substring(mediaUrlForFile.LastIndexOf('/') + 1);

                                            if (mediaUrlForFile.StartsWith("file_"))
                                            {
                                                mediaUrlForFile = mediaUrlForFile.Replace("file_", "");
                                            }

                                            if (!string.IsNullOrEmpty(itemImg.Description) && itemImg.Description != "No description available")
                                            {
                                                portalStrBuilder.Append("\"moreInfo\" : \"");
                                                portalStrBuilder.Append(CreateValidJsonString("{\"description\":\"" + System.Web.HttpUtility.HtmlDecode(itemImg.Description) + "\"}"));
                                                portalStrBuilder.Append("\",");
                                            }

                                            if (convertToJpg)
                                            {
                                                mediaUrlForFile = System.IO.Path.GetFileNameWithoutExtension(mediaUrlForFile) + ".jpg";
                                            }

                                            portalStrBuilder.Append("\"title\" : \"");
                                            portalStrBuilder.Append(CreateValidJsonString(itemImg.Title));
                                            portalStrBuilder.Append("\",");
                                            portalStrBuilder.Append("\"resized\" : \"");
                                            portalStrBuilder.Append(CreateValidJsonString(homeFolder + "chameleon/" + chameleonId.ToString() + "_" + moduleID.ToString() + "/" + csetts.ImapgePanelWidth + csetts.ImapgePanelHeight + cropMode + "file_" + mediaUrlForFile));
                                            portalStrBuilder.Append("\",");
                                            portalStrBuilder.Append("\"tn\" : \"");
                                            portalStrBuilder.Append(CreateValidJsonString(homeFolder + "chameleon/" + chameleonId.ToString() + "_" + moduleID.ToString() + "/" + csetts.TGImageWidth + csetts.TGImageHeight + "tn_" + mediaUrlForFile));
                                            portalStrBuilder.Append("\",");

                                            if (!string.IsNullOrEmpty(itemImg.Title))
                                            {
                                                portalStrBuilder.Append("\"b\" : \"<div class=\\\"panel_title\\\">");
                                                portalStrBuilder.Append(CreateValidJsonString(itemImg.Title));
                                                portalStrBuilder.Append("</div>\",");
                                            }
                                            else
                                            {
                                                portalStrBuilder.Append("\"b\" : \"<div class=\\\"panel_title\\\"></div>\",");
                                            }



                                        }

                                        // A link to a detail page is used only when OpenMediaUrl
                                        // is on and the lightbox type asks for it. It takes the
                                        // module and picture as moduleid and picid.
                                        if (csetts.OpenMediaUrl && galleryLightbox == GalleryLightboxType.OpenDetailsInGravityGallery)
                                        {
                                            string tempLink = string.Empty;
                                            if (isHTTPS)
                                            {
                                                string urlQry = "&moduleid=" + csetts.GravityModuleModuleId.ToString() + "&picid=" + itemImg.PictureID.ToString();
                                                // Friendly form: the tab from GravityModuleTabId in
                                                // the request portal goes to the friendly URL
                                                // provider with "?tabid=N&moduleid=M&picid=P".
                                                tempLink = DotNetNuke.Services.Url.FriendlyUrl.FriendlyUrlProvider.Instance().FriendlyUrl(new TabController().GetTab(csetts.GravityModuleTabId.Value, ps.PortalId, false), "?tabid=" + csetts.GravityModuleTabId.ToString() + urlQry);

                                            }
                                            else
                                            {
                                                // Plain form: NavigateURL receives the same two
                                                // pairs as separate "key=value" strings.
                                                string[] urlQry = new string[2] { "moduleid=" + csetts.GravityModuleModuleId.ToString(), "picid=" + itemImg.PictureID.ToString() };
                                                tempLink = DotNetNuke.Common.Globals.NavigateURL(csetts.GravityModuleTabId.Value, "", urlQry);

                                            }


                                            portalStrBuilder.Append("\"mediaLink\" : \"");
                                            portalStrBuilder.Append(CreateValidJsonString(tempLink));
                                            portalStrBuilder.Append("\"");
                                        }
                                        else if (imageFound && !string.IsNullOrEmpty(itemImg.ImageUrl) && itemImg.MediaType == MediaDataManipulation.MediaType.Image)
                                        {
                                            portalStrBuilder.Append("\"mediaLink\" : \"");
                                            portalStrBuilder.Append(CreateValidJsonString(itemImg.ImageUrl));
                                            portalStrBuilder.Append("\"");

                                        }
                                        else
                                        {
                                            portalStrBuilder.Append("\"mediaLink\" : \"");
                                            portalStrBuilder.Append(CreateValidJsonString(itemImg.FileName));
                                            portalStrBuilder.Append("\"");
                                        }



                                        // The Lite and Plus variants get a serialized lightweight
                                        // object. The full box gets script text from
                                        // GenerateSmbDataItem. Each is appended with a leading
                                        // comma right after mediaLink.
                                        if (galleryLightbox == GalleryLightboxType.SocialMediaBoxLite || galleryLightbox == GalleryLightboxType.SocialMediaBoxPlus)
                                        {
                                            // The back link is the filtered page query plus this
                                            // item's ChameleonID. For example, "page=2&" becomes
                                            // "page=2&ChameleonID=9&" before
                                            // MediaManipulation.GenerateMediaURL turns it into a
                                            // page URL.
                                            string mediaUrlCurrentPage = currentPageQueries + "ChameleonID=" + Convert.ToInt32(itemImg.PictureID) + "&";

                                            mediaUrlCurrentPage = MediaManipulation.GenerateMediaURL(mediaUrlCurrentPage, isHTTPS, portalID, tabID);

                                            // The item is serialized with null properties left
                                            // out, so its JSON never contains explicit nulls.
                                            SocialMediaBoxLite.Item itemlight = SocialMediaBoxLiteController.GenerateSmbLightItem(itemImg, csetts.ShowMediaTitle, false, mediaUrlCurrentPage, homeFolder);
                                            portalStrBuilder.Append(",\"smbData\":" + JsonConvert.SerializeObject(itemlight, Formatting.None, smbDataJsonSettings));
                                        }
                                        else if (galleryLightbox == GalleryLightboxType.SocialMediaBox)
                                        {
                                            // The shared options object is filled for this item
                                            // and converted by the lightbox controller. The
                                            // returned text is appended unescaped, so it must
                                            // itself be a JSON value.
                                            string jsonSmbItem = GenerateSmbDataItem(moduleID, portalID, tabID, chameleonId, smb, itemInitOptions, currentPageQueries, mediaPositionInGallery, itemImg, isHTTPS, HttpsWeb, homeFolder);
                                            portalStrBuilder.Append(",\"smbData\":" + jsonSmbItem);
                                        }

                                        // The position advances for every item written, whatever
                                        // its type or gallery.
                                        mediaPositionInGallery++;
                                        portalStrBuilder.Append("},");
                                    }
                                    // For a non-empty list the comma after the last item is
                                    // dropped, and the images array, the gallery object and the
                                    // outer array are closed. An empty list leaves "[" + "]" =
                                    // "[]".
                                    if (galleryImages.Count > 0)
                                    {
                                        portalStrBuilder.Length = portalStrBuilder.Length - 1; //remove last comma 
                                        portalStrBuilder.Append("]}]"); //close array item list and json array
                                    }
                                    else
                                    {
                                        portalStrBuilder.Append("]");
                                    }


                                }
                                else
                                {
                                    
                                    // Without the gallery default the list comes from the sorting
                                    // query, which takes the RandomizeMedia setting and the
                                    // category filter.
                                    List<GalleryMedia> galleryImages = ChameleonDB.GetRandomImagesFromGallerySorting(portalID, chameleonId, currentUserInfo.UserID, csetts.RandomizeMedia, currentGCategoryID);
                                    // An empty list writes nothing at all, so the response body
                                    // stays empty rather than "[]".
                                    if (galleryImages.Count > 0)
                                    {
                                        bool imageFound = true;
                                        // Every item goes into one gallery object, which takes the
                                        // id, name and description of the first item.
                                        portalStrBuilder.Append("[{\"id\" : \"");
                                        portalStrBuilder.Append(galleryImages[0].GalleryID.ToString() + "\", \"galleryName\" : \"" + CreateValidJsonString(galleryImages[0].GalleryName.ToString()));
                                        portalStrBuilder.Append("\",");
                                        portalStrBuilder.Append("\"galleryDescription\":\"");
                                        portalStrBuilder.Append(CreateValidJsonString(galleryImages[0].GalleryDescription));
                                        portalStrBuilder.Append("\",");
                                        portalStrBuilder.Append("\"images\":[");

                                        // The per-item steps match the gallery-grouped loop: make
                                        // the resized and thumbnail files when missing, then write
                                        // the object. The second loop uses mediaUrlForFile where
                                        // the first used mediaURL.
                                        foreach (GalleryMedia itemImg in galleryImages)
                                        {

                                            string mediaUrlForFile = "";
                                            string mediaUrlForSB = "";
                                            if (itemImg.MediaType == MediaDataManipulation.MediaType.Image)
                                            {
                                                mediaUrlForFile = itemImg.FileName;
                                                mediaUrlForSB = itemImg.FileName;
                                            }
                                            else
                                            {
                                                mediaUrlForFile = itemImg.ThumbUrl;
                                                mediaUrlForSB = itemImg.ThumbUrl;
                                            }

                                            mediaUrlForFile = mediaUrlForFile.Substring(mediaUrlForFile.LastIndexOf('/') + 1);

                                            if (mediaUrlForFile.StartsWith("file_"))
                                            {
                                                mediaUrlForFile = mediaUrlForFile.Replace("file_", "");
                                            }

                                            // The .jpg swap happens before the existence check,
                                            // exactly as in the grouped loop, so the checked name
                                            // and the written name agree.
                                            if (convertToJpg)
                                            {
                                                mediaUrlForFile = System.IO.Path.GetFileNameWithoutExtension(mediaUrlForFile) + ".jpg";
                                            }

                                            // Existence check on the same resized path pattern.
                                            // Only a missing file triggers a resize.
                                            if (!System.IO.File.Exists(System.Web.HttpContext.Current.Server.MapPath(homeFolder + "chameleon/" + chameleonId.ToString() + "_" + moduleID.ToString() + "/" + csetts.ImapgePanelWidth + csetts.ImapgePanelHeight + cropMode + "file_" + mediaUrlForFile)))
                                            {
                                                try
                                                {
                                                    if (cropMode == "stretch")
                                                    {

                                                        NewsData.SmartResizeAndCropArticleWithSizeName(System.Web.HttpContext.Current.Server.MapPath(homeFolder), homeFolder, System.Web.HttpContext.Current.Server.MapPath(MediaManipulation.GenerateRelativeMediaUrl(mediaUrlForSB.ToLowerInvariant(), homeFolder)), Convert.ToInt32(csetts.ImapgePanelWidth), Convert.ToInt32(csetts.ImapgePanelHeight), chameleonId, moduleID, csetts.JpegQuality, "stretch", moduleSettings.CropResizeMode, convertToJpg, responsivePictureHeight);
                                                    }
                                                    else if (cropMode == "proportional")
                                                    {
                                                        NewsData.ProportionalyResizeImageWithParams(System.Web.HttpContext.Current.Server.MapPath(homeFolder), homeFolder, System.Web.HttpContext.Current.Server.MapPath(MediaManipulation.GenerateRelativeMediaUrl(mediaUrlForSB.ToLowerInvariant(), homeFolder)), Convert.ToInt32(csetts.ImapgePanelWidth), Convert.ToInt32(csetts.ImapgePanelHeight), chameleonId, moduleID, csetts.JpegQuality, "proportional", isSizeSet, convertToJpg, responsivePictureHeight);
                                                    }
                                                    else if (cropMode == "crophorizontalproportionalvertical")
                                                    {
                                                        // The same mixed-mode split as in the grouped loop:
                                                        // a horizontal result crops, and any other result
                                                        // resizes proportionally.
                                                        if (NewsData.CheckForVertical(System.Web.HttpContext.Current.Server.MapPath(mediaUrlForSB)) == "h")
                                                        {
                                                            NewsData.SmartResizeAndCropArticleWithSizeName(System.Web.HttpContext.Current.Server.MapPath(homeFolder), homeFolder, System.Web.HttpContext.Current.Server.MapPath(MediaManipulation.GenerateRelativeMediaUrl(mediaUrlForSB.ToLowerInvariant(), homeFolder)), Convert.ToInt32(csetts.ImapgePanelWidth), Convert.ToInt32(csetts.ImapgePanelHeight), chameleonId, moduleID, csetts.JpegQuality, "crophorizontalproportionalvertical", moduleSettings.CropResizeMode, convertToJpg, responsivePictureHeight);
                                                        }
                                                        else
                                                        {
                                                            NewsData.ProportionalyResizeImageWithParams(System.Web.HttpContext.Current.Server.MapPath(homeFolder), homeFolder, System.Web.HttpContext.Current.Server.MapPath(MediaManipulation.GenerateRelativeMediaUrl(mediaUrlForSB.ToLowerInvariant(), homeFolder)), Convert.ToInt32(csetts.ImapgePanelWidth), Convert.ToInt32(csetts.ImapgePanelHeight), chameleonId, moduleID, csetts.JpegQuality, "crophorizontalproportionalvertical", false, convertToJpg, responsivePictureHeight);
                                                        }
                                                    }
                                                }
                                                catch (Exception Exc)
                                                {
                                                    DataAccess.LogException(Exc, "Chameleon gallery image resize", 1, ps);
                                                }
                                            }

                                            // The thumbnail is again created in stretch mode at
                                            // the thumbnail size whenever its file is missing.
                                            if (!File.Exists(System.Web.HttpContext.Current.Server.MapPath(homeFolder + "chameleon/" + chameleonId.ToString() + "_" + moduleID.ToString() + "/" + csetts.TGImageWidth + csetts.TGImageHeight + "tn_" + mediaUrlForFile)))
                                            {
                                                try
                                                {
                                                    NewsData.SmartResizeAndCropArticleWithSizeName(System.Web.HttpContext.Current.Server.MapPath(homeFolder), homeFolder, System.Web.HttpContext.Current.Server.MapPath(MediaManipulation.GenerateRelativeMediaUrl(mediaUrlForSB.ToLowerInvariant(), homeFolder)), Convert.ToInt32(csetts.TGImageWidth), Convert.ToInt32(csetts.TGImageHeight), chameleonId, moduleID, csetts.JpegQuality, "stretch", moduleSettings.CropResizeMode, convertToJpg, responsivePictureHeight);
                                                }
                                                catch (Exception Exc)
                                                {
                                                    DataAccess.LogException(Exc, "Chameleon gallery data", 1, ps);
                                                }
                                            }

                                            // Each item object starts with its picture id. This
                                            // loop writes the same property set as the grouped
                                            // loop for each media type.
                                            portalStrBuilder.Append("{\"id\" : \"");
                                            portalStrBuilder.Append(itemImg.PictureID.ToString());
                                            portalStrBuilder.Append("\",");

                                            if (itemImg.MediaType == MediaDataManipulation.MediaType.Image)
                                            {
                                                portalStrBuilder.Append("\"url\" : \"");
                                                portalStrBuilder.Append(CreateValidJsonString(itemImg.FileName));
                                                portalStrBuilder.Append("\",");
                                                portalStrBuilder.Append("\"fullUrl\" : \"");
                                                portalStrBuilder.Append(CreateValidJsonString(itemImg.FileName));
                                                portalStrBuilder.Append("\",");

                                                // The name is recomputed from FileName with the same
                                                // rules that produced the resized file name, so
                                                // resized and tn point at the files just checked.
                                                string mediaUrlForFile1 = "";
                                                mediaUrlForFile1 = itemImg.FileName;
                                                mediaUrlForFile1 = mediaUrlForFile1.Substring(mediaUrlForFile1.LastIndexOf('/') + 1);

                                                if (mediaUrlForFile1.StartsWith("file_"))
                                                {
                                                    mediaUrlForFile1 = mediaUrlForFile1.Replace("file_", "");
                                                }

                                                if (convertToJpg)
                                                {
                                                    mediaUrlForFile1 = System.IO.Path.GetFileNameWithoutExtension(mediaUrlForFile1) + ".jpg";
                                                }

                                                portalStrBuilder.Append("\"type\" : \"image\",");

                                                if (!string.IsNullOrEmpty(itemImg.Description) && itemImg.Description != "No description available")
                                                {
                                                    portalStrBuilder.Append("\"moreInfo\" : \"");
                                                    portalStrBuilder.Append(CreateValidJsonString("{\"description\":\"" + System.Web.HttpUtility.HtmlDecode(itemImg.Description) + "\"}"));
                                                    portalStrBuilder.Append("\",");
                                                }

                                                portalStrBuilder.Append("\"title\" : \"");
                                                portalStrBuilder.Append(CreateValidJsonString(itemImg.Title));
                                                portalStrBuilder.Append("\",");
                                                portalStrBuilder.Append("\"resized\" : \"");
                                                portalStrBuilder.Append(CreateValidJsonString(homeFolder + "chameleon/" + chameleonId.ToString() + "_" + moduleID.ToString() + "/" + csetts.ImapgePanelWidth + csetts.ImapgePanelHeight + cropMode + "file_" + mediaUrlForFile1));
                                                portalStrBuilder.Append("\",");
                                                portalStrBuilder.Append("\"tn\" : \"");
                                                portalStrBuilder.Append(CreateValidJsonString(homeFolder + "chameleon/" + chameleonId.ToString() + "_" + moduleID.ToString() + "/" + csetts.TGImageWidth + csetts.TGImageHeight + "tn_" + mediaUrlForFile1));
                                                portalStrBuilder.Append("\",");

                                                if (!string.IsNullOrEmpty(itemImg.Title))
                                                {
                                                    portalStrBuilder.Append("\"b\" : \"<div class=\\\"panel_title\\\">");
                                                    portalStrBuilder.Append(CreateValidJsonString(itemImg.Title));
                                                    portalStrBuilder.Append("</div>\",");
                                                }
                                                else
                                                {
                                                    portalStrBuilder.Append("\"b\" : \"<div class=\\\"panel_title\\\"></div>\",");
                                                }

                                            }
                                            else if (itemImg.MediaType == MediaDataManipulation.MediaType.Youtube)
                                            {
                                                // YouTube and Vimeo entries follow the same rule as
                                                // in the grouped loop: "larger" gives url, and
                                                // anything else gives a resized iframe.
                                                if (csetts.VideoPlayPlace == "larger")
                                                {
                                                    portalStrBuilder.Append("\"type\" : \"video\",");

                                                    string videoIframe = MediaManipulation.FixVimeo(itemImg.ShortEmbedUrl, GetVideoSizeQuery(itemImg.Info, itemImg.FileName));

                                                    portalStrBuilder.Append("\"url\" : \"");
                                                    portalStrBuilder.Append(CreateValidJsonString(videoIframe));
                                                    portalStrBuilder.Append("\",");
                                                }
                                                else
                                                {
                                                    portalStrBuilder.Append("\"type\" : \"video\",");

                                                    string result = CorrectYouTubeWidthForLister(itemImg.FileName, ((int)csetts.SSImageWidth).ToString(), csetts.SSImageHeight.ToString(), csetts.Responsive);
                                                    string stringWithHW = result;

                                                    // Here the attribute rewrite runs only when the
                                                    // embed code contains "width: ". A style with only a
                                                    // height is left unchanged.
                                                    if (result.Contains("width: "))
                                                    {
                                                        try
                                                        {
                                                            int replacePlace = 0;

                                                            replacePlace = stringWithHW.IndexOf("style=") + 5;

                                                            stringWithHW = stringWithHW.Substring(stringWithHW.IndexOf("style=") + 5);
                                                            stringWithHW = stringWithHW.Substring(0, stringWithHW.IndexOf("\""));

                                                            if (stringWithHW.Contains("?"))
                                                            {
                                                                replacePlace = replacePlace + stringWithHW.IndexOf("?") + 1;

                                                                result = result.Insert(replacePlace, "data-setup = \"{ }\" playsinline webkit-playsinline ");
                                                            }
                                                            else
                                                            {
                                                                replacePlace = replacePlace + stringWithHW.Length;
                                                                result = result.Insert(replacePlace, " data-setup=\"{ }\" playsinline webkit-playsinline style=\"width: 600px; height: 400px; \"");
                                                            }

                                                            if (result.Contains("video width"))
                                                            {
                                                                replacePlace = result.IndexOf("video width") - 1;
                                                                result = result.Insert(replacePlace, "class=\"video-js vjs-default-skin\" ");
                                                            }

                                                        }
                                                        catch
                                                        {
                                                            result = stringWithHW;
                                                        }
                                                    }

                                                    try
                                                    {
                                                        int replacePlace2 = 0;

                                                        if (result.Contains("controls"))
                                                        {
                                                            replacePlace2 = result.IndexOf("controls");
                                                            result = result.Insert(replacePlace2, "webkit-playsinline ");
                                                        }

                                                    }
                                                    catch
                                                    {
                                                        result = stringWithHW;
                                                    }
                                                    portalStrBuilder.Append("\"resized_iframe\" : \"");
                                                    portalStrBuilder.Append(CreateValidJsonString(result));
                                                    portalStrBuilder.Append("\",");
                                                }

                                                string mediaUrlForFile1 = "";
                                                mediaUrlForFile1 = itemImg.ThumbUrl;
                                                mediaUrlForFile1 = mediaUrlForFile1.Substring(mediaUrlForFile1.LastIndexOf('/') + 1);

                                                if (mediaUrlForFile1.StartsWith("file_"))
                                                {
                                                    mediaUrlForFile1 = mediaUrlForFile1.Replace("file_", "");
                                                }

                                                if (convertToJpg)
                                                {
                                                    mediaUrlForFile1 = System.IO.Path.GetFileNameWithoutExtension(mediaUrlForFile1) + ".jpg";
                                                }

                                                if (!string.IsNullOrEmpty(itemImg.Description) && itemImg.Description != "No description available")
                                                {
                                                    portalStrBuilder.Append("\"moreInfo\" : \"");
                                                    portalStrBuilder.Append(CreateValidJsonString("{\"description\":\"" + System.Web.HttpUtility.HtmlDecode(itemImg.Description) + "\"}"));
                                                    portalStrBuilder.Append("\",");
                                                }

                                                portalStrBuilder.Append("\"title\" : \"");
                                                portalStrBuilder.Append(CreateValidJsonString(itemImg.Title));
                                                portalStrBuilder.Append("\",");
                                                portalStrBuilder.Append("\"resized\" : \"");
                                                portalStrBuilder.Append(CreateValidJsonString(homeFolder + "chameleon/" + chameleonId.ToString() + "_" + moduleID.ToString() + "/" + csetts.ImapgePanelWidth + csetts.ImapgePanelHeight + cropMode + "file_" + mediaUrlForFile1));
                                                portalStrBuilder.Append("\",");
                                                portalStrBuilder.Append("\"tn\" : \"");
                                                portalStrBuilder.Append(CreateValidJsonString(homeFolder + "chameleon/" + chameleonId.ToString() + "_" + moduleID.ToString() + "/" + csetts.TGImageWidth + csetts.TGImageHeight + "tn_" + mediaUrlForFile1));
                                                portalStrBuilder.Append("\",");

                                                if (!string.IsNullOrEmpty(itemImg.Title))
                                                {
                                                    portalStrBuilder.Append("\"b\" : \"<div class=\\\"panel_title\\\">");
                                                    portalStrBuilder.Append(CreateValidJsonString(itemImg.Title));
                                                    portalStrBuilder.Append("</div>\",");
                                                }
                                                else
                                                {
                                                    portalStrBuilder.Append("\"b\" : \"<div class=\\\"panel_title\\\"></div>\",");
                                                }

                                            }

                                            else if (itemImg.MediaType == MediaDataManipulation.MediaType.MP3)
                                            {
                                                // Audio handling matches the grouped loop, with the
                                                // same two output forms and the same letter-case
                                                // rule for Info "mp3".
                                                if (csetts.AudioPlayPlace == "larger")
                                                {
                                                    portalStrBuilder.Append("\"type\" : \"audio\",");
                                                    portalStrBuilder.Append("\"url\" : \"");
                                                    portalStrBuilder.Append(CreateValidJsonString("<div class=\"mp3-embed-video\"><div class=\"mp3-player-holder\"><audio controls autoplay=\" " + csetts.AudioPlayOnLoad.ToString().ToLower() + " \" id=\"player\"><source src=\"" + itemImg.FileName + "\" type=\"audio/mp3\" />Your browser does not support the audio element.</audio></div></div>"));
                                                    portalStrBuilder.Append("\",");
                                                    portalStrBuilder.Append("\"fullUrl\" : \"");
                                                    portalStrBuilder.Append(CreateValidJsonString(MediaManipulation.GenerateRelativeMediaUrl(itemImg.Info == "mp3" ? itemImg.FileName : itemImg.FileName.ToLowerInvariant(), homeFolder)));
                                                    portalStrBuilder.Append("\",");
                                                }
                                                else
                                                {
                                                    portalStrBuilder.Append("\"type\" : \"audio\",");
                                                    portalStrBuilder.Append("\"resized_iframe\" : \"");
                                                    portalStrBuilder.Append(CreateValidJsonString(GenerateAudioData(MediaManipulation.GenerateRelativeMediaUrl(itemImg.Info == "mp3" ? itemImg.FileName : itemImg.FileName.ToLowerInvariant(), homeFolder), csetts.AudioPlayOnLoad, moduleID.ToString(), itemImg.PictureID.ToString(), csetts.ImapgePanelWidth, csetts.Responsive, itemImg.Info == "mp3")));
                                                    portalStrBuilder.Append("\",");
                                                    portalStrBuilder.Append("\"fullUrl\" : \"");
                                                    portalStrBuilder.Append(CreateValidJsonString(MediaManipulation.GenerateRelativeMediaUrl(itemImg.Info == "mp3" ? itemImg.FileName : itemImg.FileName.ToLowerInvariant(), homeFolder)));
                                                    portalStrBuilder.Append("\",");
                                                }

                                                string mediaUrlForFile1 = "";
                                                    mediaUrlForFile1 = itemImg.ThumbUrl;
                                                mediaUrlForFile1 = mediaUrlForFile1.Substring(mediaUrlForFile1.LastIndexOf('/') + 1);

                                                if (mediaUrlForFile1.StartsWith("file_"))
                                                {
                                                    mediaUrlForFile1 = mediaUrlForFile1.Replace("file_", "");
                                                }

                                                if (!string.IsNullOrEmpty(itemImg.Description) && itemImg.Description != "No description available")
                                                {
                                                    portalStrBuilder.Append("\"moreInfo\" : \"");
                                                    portalStrBuilder.Append(CreateValidJsonString("{\"description\":\"" + System.Web.HttpUtility.HtmlDecode(itemImg.Description) + "\"}"));
                                                    portalStrBuilder.Append("\",");
                                                }

                                                if (convertToJpg)
                                                {
                                                    mediaUrlForFile1 = System.IO.Path.GetFileNameWithoutExtension(mediaUrlForFile1) + ".jpg";
                                                }

                                                portalStrBuilder.Append("\"title\" : \"");
                                                portalStrBuilder.Append(CreateValidJsonString(itemImg.Title));
                                                portalStrBuilder.Append("\",");
                                                portalStrBuilder.Append("\"resized\" : \"");
                                                portalStrBuilder.Append(CreateValidJsonString(homeFolder + "chameleon/" + chameleonId.ToString() + "_" + moduleID.ToString() + "/" + csetts.ImapgePanelWidth + csetts.ImapgePanelHeight + cropMode + "file_" + mediaUrlForFile1));
                                                portalStrBuilder.Append("\",");
                                                portalStrBuilder.Append("\"tn\" : \"");
                                                portalStrBuilder.Append(CreateValidJsonString(homeFolder + "chameleon/" + chameleonId.ToString() + "_" + moduleID.ToString() + "/" + csetts.TGImageWidth + csetts.TGImageHeight + "tn_" + mediaUrlForFile1));
                                                portalStrBuilder.Append("\",");

                                                if (!string.IsNullOrEmpty(itemImg.Title))
                                                {
                                                    portalStrBuilder.Append("\"b\" : \"<div class=\\\"panel_title\\\">");
                                                    portalStrBuilder.Append(CreateValidJsonString(itemImg.Title));
                                                    portalStrBuilder.Append("</div>\",");
                                                }
                                                else
                                                {
                                                    portalStrBuilder.Append("\"b\" : \"<div class=\\\"panel_title\\\"></div>\",");
                                                }

                                            }
                                            else if (itemImg.MediaType == MediaDataManipulation.MediaType.Video)
                                            {
                                                // For local video in this loop, Info "mp3" also
                                                // controls whether the file name keeps its letter
                                                // case before the URL is built.
                                                portalStrBuilder.Append("\"type\" : \"video\",");

                                                // The query string is removed from videoUrl, which
                                                // then serves as resized_flowplayer and fullUrl. The
                                                // "larger" branch builds its URLs again with the
                                                // query kept.
                                                string videoUrl = MediaManipulation.GenerateRelativeMediaUrl(itemImg.Info == "mp3" ? itemImg.FileName : itemImg.FileName.ToLowerInvariant(), homeFolder);

                                                if (videoUrl.Contains("?"))
                                                {
                                                    videoUrl = videoUrl.Substring(0, videoUrl.IndexOf("?"));
                                                }

                                                if (csetts.VideoPlayPlace == "larger")
                                                {
                                                    portalStrBuilder.Append("\"url\" : \"");
                                                    portalStrBuilder.Append(CreateValidJsonString(MediaManipulation.GenerateRelativeMediaUrl(itemImg.Info == "mp3" ? itemImg.FileName : itemImg.FileName.ToLowerInvariant(), homeFolder)));
                                                    portalStrBuilder.Append("\",");
                                                    portalStrBuilder.Append("\"fullUrl\" : \"");
                                                    portalStrBuilder.Append(CreateValidJsonString(MediaManipulation.GenerateRelativeMediaUrl(itemImg.Info == "mp3" ? itemImg.FileName : itemImg.FileName.ToLowerInvariant(), homeFolder)));
                                                    portalStrBuilder.Append("\",");
                                                }
                                                else
                                                {
                                                    int temp = csetts.ImapgePanelWidth;
                                                    int tempHeight = csetts.ImapgePanelHeight;
                                                    // The player choice is the same as in the grouped
                                                    // loop. The fpInit markup is appended in a single
                                                    // statement here.
                                                    if (itemImg.Info == "flowplayer_not_stream")
                                                    {
                                                        portalStrBuilder.Append("\"resized_iframe\" : \"" + CreateValidJsonString(GenerateFPString(MediaManipulation.GenerateRelativeMediaUrl(itemImg.Info == "mp3" ? itemImg.FileName : itemImg.FileName.ToLowerInvariant(), homeFolder), csetts.PlayOnLoad.ToString(), moduleID.ToString(), itemImg.PictureID.ToString(), temp.ToString(), tempHeight.ToString(), csetts.VGSkin)) + "\",");
                                                    }
                                                    else if (csetts.UseFlowPlayer)
                                                    {
                                                        portalStrBuilder.Append("\"resized_iframe\" : \"\",");
                                                        portalStrBuilder.Append("\"resized_flowplayer\" : \"");

                                                        portalStrBuilder.Append(CreateValidJsonString(videoUrl));
                                                        portalStrBuilder.Append("\",");
                                                    }
                                                    else
                                                    {

                                                        portalStrBuilder.Append("\"resized_iframe\" : \"");

                                                        portalStrBuilder.Append(CreateValidJsonString(GenerateVGString(MediaManipulation.GenerateRelativeMediaUrl(itemImg.Info == "mp3" ? itemImg.FileName : itemImg.FileName.ToLowerInvariant(), homeFolder), csetts.PlayOnLoad.ToString(), moduleID.ToString(), itemImg.PictureID.ToString(), temp.ToString(), tempHeight.ToString(), csetts.VGSkin)));

                                                        portalStrBuilder.Append("\",");
                                                    }

                                                    portalStrBuilder.Append("\"fullUrl\" : \"");
                                                    portalStrBuilder.Append(CreateValidJsonString(videoUrl));
                                                    portalStrBuilder.Append("\",");
                                                }

                                                string mediaUrlForFile1 = "";


                                                    mediaUrlForFile1 = itemImg.ThumbUrl;
                                                mediaUrlForFile1 = mediaUrlForFile1.Substring(mediaUrlForFile1.LastIndexOf('/') + 1);

                                                if (mediaUrlForFile1.StartsWith("file_"))
                                                {
                                                    mediaUrlForFile1 = mediaUrlForFile1.Replace("file_", "");
                                                }

                                                if (!string.IsNullOrEmpty(itemImg.Description) && itemImg.Description != "No description available")
                                                {
                                                    portalStrBuilder.Append("\"moreInfo\" : \"");
                                                    portalStrBuilder.Append(CreateValidJsonString("{\"description\":\"" + System.Web.HttpUtility.HtmlDecode(itemImg.Description) + "\"}"));
                                                    portalStrBuilder.Append("\",");
                                                }

                                                if (convertToJpg)
                                                {
                                                    mediaUrlForFile1 = System.IO.Path.GetFileNameWithoutExtension(mediaUrlForFile1) + ".jpg";
                                                }

                                                portalStrBuilder.Append("\"title\" : \"");
                                                portalStrBuilder.Append(CreateValidJsonString(itemImg.Title));
                                                portalStrBuilder.Append("\",");
                                                portalStrBuilder.Append("\"resized\" : \"");
                                                portalStrBuilder.Append(CreateValidJsonString(homeFolder + "chameleon/" + chameleonId.ToString() + "_" + moduleID.ToString() + "/" + csetts.ImapgePanelWidth + csetts.ImapgePanelHeight + cropMode + "file_" + mediaUrlForFile1));
                                                portalStrBuilder.Append("\",");
                                                portalStrBuilder.Append("\"tn\" : \"");
                                                portalStrBuilder.Append(CreateValidJsonString(homeFolder + "chameleon/" + chameleonId.ToString() + "_" + moduleID.ToString() + "/" + csetts.TGImageWidth + csetts.TGImageHeight + "tn_" + mediaUrlForFile1));
                                                portalStrBuilder.Append("\",");

                                                if (!string.IsNullOrEmpty(itemImg.Title))
                                                {
                                                    portalStrBuilder.Append("\"b\" : \"<div class=\\\"panel_title\\\">");
                                                    portalStrBuilder.Append(CreateValidJsonString(itemImg.Title));
                                                    portalStrBuilder.Append("</div>\",");
                                                }
                                                else
                                                {
                                                    portalStrBuilder.Append("\"b\" : \"<div class=\\\"panel_title\\\"></div>\",");
                                                }



                                            }


                                            // The detail-page link rule is the same as in the
                                            // grouped loop, using the request portal for the tab
                                            // lookup.
                                            if (csetts.OpenMediaUrl && galleryLightbox == GalleryLightboxType.OpenDetailsInGravityGallery)
                                            {
                                                string tempLink = string.Empty;
                                                if (isHTTPS)
                                                {
                                                    string urlQry = "&moduleid=" + csetts.GravityModuleModuleId.ToString() + "&picid=" + itemImg.PictureID.ToString();
                                                    tempLink = DotNetNuke.Services.Url.FriendlyUrl.FriendlyUrlProvider.Instance().FriendlyUrl(new TabController().GetTab(csetts.GravityModuleTabId.Value, ps.PortalId, false), "?tabid=" + csetts.GravityModuleTabId.ToString() + urlQry);

                                                }
                                                else
                                                {
                                                    string[] urlQry = new string[2] { "moduleid=" + csetts.GravityModuleModuleId.ToString(), "picid=" + itemImg.PictureID.ToString() };
                                                    tempLink = DotNetNuke.Common.Globals.NavigateURL(csetts.GravityModuleTabId.Value, "", urlQry);

                                                }


                                                portalStrBuilder.Append("\"mediaLink\" : \"");
                                                portalStrBuilder.Append(CreateValidJsonString(tempLink));
                                                portalStrBuilder.Append("\"");
                                            }
                                            else if (imageFound && !string.IsNullOrEmpty(itemImg.ImageUrl) && itemImg.MediaType == MediaDataManipulation.MediaType.Image)
                                            {
                                                portalStrBuilder.Append("\"mediaLink\" : \"");
                                                portalStrBuilder.Append(CreateValidJsonString(itemImg.ImageUrl));
                                                portalStrBuilder.Append("\"");
                                            }
                                            else
                                            {
                                                portalStrBuilder.Append("\"mediaLink\" : \"");
                                                portalStrBuilder.Append(CreateValidJsonString(itemImg.FileName));
                                                portalStrBuilder.Append("\"");
                                            }


                                            // This loop builds the back link inline instead of
                                            // through GenerateMediaURL, for the Lite and Plus
                                            // lightbox variants.
                                            if (galleryLightbox == GalleryLightboxType.SocialMediaBoxLite || galleryLightbox == GalleryLightboxType.SocialMediaBoxPlus)
                                            {
                                                // Starts from the filtered page query, which is
                                                // empty or ends in "&", and adds this item's
                                                // ChameleonID pair with its own trailing "&".
                                                string mediaUrlCurrentPage = currentPageQueries;
                                                mediaUrlCurrentPage = mediaUrlCurrentPage + "ChameleonID=" + Convert.ToInt32(itemImg.PictureID) + "&";
                                                // With isHTTPS set, the pairs are prepared for the
                                                // friendly URL provider. Otherwise they go to
                                                // NavigateURL as separate strings.
                                                if (isHTTPS)
                                                {

                                                    if (!string.IsNullOrEmpty(mediaUrlCurrentPage))
                                                    {
                                                        // The trailing "&" is dropped and a "?" is put in
                                                        // front: "page=2&ChameleonID=9&" becomes
                                                        // "?page=2&ChameleonID=9".
                                                        mediaUrlCurrentPage = "?" + mediaUrlCurrentPage.Remove(mediaUrlCurrentPage.Length - 1);
                                                        // Every remaining "&" is turned into "?", which
                                                        // gives "?page=2?ChameleonID=9" for the example
                                                        // above.
                                                        mediaUrlCurrentPage = mediaUrlCurrentPage.Replace("&", "?");
                                                    }
                                                    // The prepared text is appended to "?tabid=N" and
                                                    // passed with the request's tab and portal to the
                                                    // friendly URL provider.
                                                    mediaUrlCurrentPage = DotNetNuke.Services.Url.FriendlyUrl.FriendlyUrlProvider.Instance().FriendlyUrl(new DotNetNuke.Entities.Tabs.TabController().GetTab(tabID, portalID, false), "?tabid=" + tabID.ToString() + mediaUrlCurrentPage);
                                                }
                                                else
                                                {
                                                    // Splitting on "&" with empty entries removed turns
                                                    // "page=2&ChameleonID=9&" into the two pairs that
                                                    // NavigateURL expects.
                                                    string[] mediaUrlCurrentPage1 = mediaUrlCurrentPage.Split("&".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                                                    mediaUrlCurrentPage = DotNetNuke.Common.Globals.NavigateURL(tabID, "", mediaUrlCurrentPage1);
                                                }

                                                // The lightweight item takes the media, the
                                                // ShowMediaTitle flag, the back link and the home
                                                // folder, and is serialized without nulls.
                                                SocialMediaBoxLite.Item item = SocialMediaBoxLiteController.GenerateSmbLightItem(itemImg, csetts.ShowMediaTitle, false, mediaUrlCurrentPage, homeFolder);
                                                portalStrBuilder.Append(",\"smbData\":" + JsonConvert.SerializeObject(item, Formatting.None, smbDataJsonSettings));
                                            }
                                            else if (galleryLightbox == GalleryLightboxType.SocialMediaBox)
                                            {
                                                // Full lightbox items use GenerateSmbDataItem here
                                                // too, which builds the back link through
                                                // GenerateMediaURL.
                                                string jsonSmbItem = GenerateSmbDataItem(moduleID, portalID, tabID, chameleonId, smb, itemInitOptions, currentPageQueries, mediaPositionInGallery, itemImg, isHTTPS, HttpsWeb, homeFolder);
                                                portalStrBuilder.Append(",\"smbData\":" + jsonSmbItem);
                                            }

                                            mediaPositionInGallery++;
                                            portalStrBuilder.Append("},");
                                        }
                                        // Drops the comma after the last item and closes the
                                        // images array and the single gallery object. The next
                                        // line closes the outer array.
                                        portalStrBuilder.Length = portalStrBuilder.Length - 1; //remove last comma 
                                        portalStrBuilder.Append("]}");

                                        portalStrBuilder = portalStrBuilder.Append("]");

                                    }
                                }
                            }
                            }
                            else
                            {
                                // An article that the data controller did not return gives an
                                // empty JSON array.
                                context.Response.Write("[]");
                            }
                        }
                    }
                    else
                    {
                        // A missing current user also gives an empty array, written with a line
                        // break after it.
                        context.Response.Output.WriteLine("[]");
                    }
                }
            }
            catch (Exception Exc)
            {
                // Any exception from settings, data access, path mapping or parsing ends up here.
                // It is logged with the request's portal settings, "[]" is written, and execution
                // continues to the final write of the builder.
                DataAccess.LogException(Exc, "Chameleon gallery data", 1, ps);
                context.Response.Output.WriteLine("[]");
            }


            // The JSON content type covers the whole response, including any "[]" written above.
            // Headers are sent only when the buffered output is flushed.
            context.Response.ContentType = "application/json; charset=utf-8";
            // Write(object) writes the builder's text, which is empty in the cases where nothing
            // was built.
            context.Response.Write(portalStrBuilder);


            
        }

        /// <summary>
        /// Fills the shared options object with this media item's data and returns the lightbox
        /// controller's script text for it. Per-item fields are overwritten on each call. A field
        /// set only under a condition keeps the previous item's value when its condition is false,
        /// as with title, description, upload date, download URL and video type.
        /// </summary>
        private string GenerateSmbDataItem(int moduleID, int portalID, int tabID, int chID, SocialMediaBoxController smb, SmbItemInitOptions itemInitOptions, string currentPageQueries, int position, GalleryMedia item, bool isHTTPS, string HttpsWeb, string homeFolder)
        {
            // The identity fields come first: the media id, the uploader, the running position and
            // the article id passed as chID.
            itemInitOptions.mediaID = item.PictureID;
            itemInitOptions.userIDUploader = item.UploaderUserID;
            itemInitOptions.mediaPosition = position;
            itemInitOptions.articleID = chID;
            // The thumbnail path is the lowercased ThumbUrl turned into a URL relative to the home
            // folder.
            itemInitOptions.thumbnailPath = EvriRen.Modules.LanraVexNews.GalleryIntegration.Common.MediaManipulation.GenerateRelativeMediaUrl(item.ThumbUrl.ToLowerInvariant(), homeFolder);


            // Title, description and upload date are copied only when the lightbox settings set in
            // ProcessRequest enable them.
            if (smb.smbMainSettings.ShowTitle)
            {
                itemInitOptions.title = item.Title;
            }

            if (smb.smbMainSettings.ShowDescription)
            {
                itemInitOptions.description = item.Description;
            }

            if (smb.smbMainSettings.ShowUploaderInfo)
            {
                itemInitOptions.DateUploaded = item.DateUploaded;
            }

            // Each media type sets type and itemResource in its own way. Images also get a
            // download URL when the permissions allow it.
            if (item.MediaType == MediaDataManipulation.MediaType.Image)
            {

                // The download URL is built from the high-resolution version, the file name and
                // the portal, media, module and article ids.
                if (smb.smbPermissions.AllowToDownload)
                {
                    itemInitOptions.downloadUrl = MediaDataManipulation.GetLighboxImageDownURL(item.HiResVersion, item.FileName, portalID, itemInitOptions.mediaID, moduleID, chID);
                }

                itemInitOptions.itemResource = EvriRen.Modules.LanraVexNews.GalleryIntegration.Common.MediaManipulation.GenerateRelativeMediaUrl(item.FileName.ToLowerInvariant(), homeFolder);
                itemInitOptions.type = "image";

            }
            else if (item.MediaType == MediaDataManipulation.MediaType.Video)
            {
                // Local video defaults to a 600 by 600 size. The size changes only when the URL
                // carries both width and height in its query string.
                itemInitOptions.type = "video";
                itemInitOptions.videoType = "local";

                string Media_URL = EvriRen.Modules.LanraVexNews.GalleryIntegration.Common.MediaManipulation.GenerateRelativeMediaUrl(item.FileName.ToLowerInvariant(), homeFolder);
                string m_width = "600";
                string m_height = "600";
                // All three substrings must be present before the URL is parsed. A URL without a
                // query keeps the defaults and is used unchanged.
                if (Media_URL.Contains("?") && Media_URL.Contains("width=") && Media_URL.Contains("height="))
                {
                    // The width runs from after "width=" up to the next "&". For
                    // "/v/a.mp4?width=640&height=360" this gives "640", so the code expects width
                    // to come before another parameter.
                    m_width = Media_URL.Substring(Media_URL.IndexOf("width=") + 6);
                    m_width = m_width.Substring(0, m_width.IndexOf('&'));
                    m_height = Media_URL.Substring(Media_URL.IndexOf("height=") + 7);
                    // The height takes everything after "height=", which gives "360" in the
                    // example above. The query string is then removed, leaving "/v/a.mp4" as the
                    // resource.
                    Media_URL = Media_URL.Substring(0, Media_URL.IndexOf('?'));

                }
                itemInitOptions.mWidth = m_width;
                itemInitOptions.mHeight = m_height;
                itemInitOptions.itemResource = Media_URL;

            }
            else if (item.MediaType == MediaDataManipulation.MediaType.Youtube)
            {
                // For embedded video, the Info value picks the provider parser, which returns the
                // video id and size. The default object is kept when no parser applies.
                VideoIDSize videoID_Size = new VideoIDSize();

                if (item.Info == "youtube")
                {
                    itemInitOptions.videoType = "youtube";
                    videoID_Size = EvriRen.Modules.LanraVexNews.GalleryIntegration.Common.MediaManipulation.GetYouTubeCode(item.FileName);
                }
                else if (item.Info == "vimeo")
                {
                    itemInitOptions.videoType = "vimeo";
                    videoID_Size = EvriRen.Modules.LanraVexNews.GalleryIntegration.Common.MediaManipulation.GetVimeoCode(item.FileName);
                }
                else if (item.Info.StartsWith("wistia_"))
                {
                    // Any Info value that starts with "wistia_" counts as the third provider. Its
                    // code is read from the stored file name like the others.
                    itemInitOptions.videoType = "wistia";
                    videoID_Size = EvriRen.Modules.LanraVexNews.GalleryIntegration.Common.MediaManipulation.GetWistiaCode(item.FileName);
                }
                else
                {
                    // Unknown providers are marked local, and the id and size come from a freshly
                    // constructed VideoIDSize.
                    itemInitOptions.videoType = "local";
                }
                // Width, height and resource are copied from the parse result in every
                // embedded-video case, including the unknown-provider case.
                itemInitOptions.mWidth = videoID_Size.videoWidth;
                itemInitOptions.mHeight = videoID_Size.videoHeight;
                itemInitOptions.itemResource = videoID_Size.videoID;
                itemInitOptions.type = "video";


            }
            else if (item.MediaType == MediaDataManipulation.MediaType.MP3)
            {
                // Audio sends the lowercased relative file URL as its resource. Its video type and
                // size fields are not touched here.
                itemInitOptions.itemResource = EvriRen.Modules.LanraVexNews.GalleryIntegration.Common.MediaManipulation.GenerateRelativeMediaUrl(item.FileName.ToLowerInvariant(), homeFolder);
                itemInitOptions.type = "audio";
            }





            // The rating is formatted with the invariant culture, so 4.5 is always "4.5" and never
            // "4,5" on servers set to other cultures.
            itemInitOptions.ratingValue = item.RatingValue.ToString(System.Globalization.CultureInfo.InvariantCulture);



            // A journal id that is present is converted to int. A missing one is set to null
            // explicitly so that no value from an earlier item remains.
            if (item.JournalId != null)
            {
                itemInitOptions.journaID = Convert.ToInt32(item.JournalId);
            }
            else
            {
                itemInitOptions.journaID = null;
            }

            // The back link is the filtered page query plus "ChameleonID=" and the media id,
            // followed by "&". GenerateMediaURL chooses the link form based on isHTTPS.
            string tempMediaUrl = currentPageQueries + "ChameleonID=" + itemInitOptions.mediaID + "&";
            itemInitOptions.mediaBackURL = EvriRen.Modules.LanraVexNews.GalleryIntegration.Common.MediaManipulation.GenerateMediaURL(tempMediaUrl, isHTTPS, portalID, tabID);



            // A missing user rating is sent as "0". A present one is formatted with the invariant
            // culture.
            itemInitOptions.isRatedByCurrentUser = item.CurrentUserRating == null ? "0" : item.CurrentUserRating.Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
            // The controller renders the filled options. The returned string is placed directly
            // into the item JSON as its smbData value.
            return (smb.GenerateItemScript(itemInitOptions, true));
        }

        /// <summary>
        /// Returning false makes ASP.NET create a new handler for every request, so no instance is
        /// shared between requests.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
}
