namespace EvriRen.Modules.LanraVexNews {
    using System;
    using System.Linq;
    using System.Web;
    using System.Web.SessionState;
    using System.Web.Security;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.WebControls.WebParts;
    using System.Web.UI.HtmlControls;
    using DotNetNuke.Common.Utilities;
    using DotNetNuke.Security;
    using DotNetNuke.Entities.Users;
    using DotNetNuke.Entities.Modules;
    using DotNetNuke.Entities.Portals;
    using DotNetNuke.Entities.Tabs;
    using DotNetNuke.Services.Url.FriendlyUrl;

    /// <summary>
    /// Media management class. This class has alot of functions to simplify the process of
    /// working with the media (Pictures, Video and Audio).
    /// </summary>
    public class MediaDataManipulation : System.Web.SessionState.IRequiresSessionState {

        /// <summary>
        /// Values of a gallery item's MediaType, as the gallery stores them.
        /// </summary>
        public static class MediaType {
            public const string Image = "image";
            public const string Video = "video";
            public const string MP3 = "audio";
            public const string Youtube = "embedded_video";
        }

        /// <summary>
        /// Create the URL for zooming into a picture.
        /// </summary>
        /// <param name="PortalId">Portal Info</param>
        /// <param name="TabId">Tab Info</param>
        /// <param name="ModuleId">Module Info</param>
        /// <param name="PictureID">Picture info</param>
        /// <returns>The Link to the picture detail page.</returns>
        static public string CreateSingleMediaURL(int PortalId, int TabId, int ModuleId, string PictureID, string socialParams) {
            // The route is built as the tab part, then the module id, then the picture id, then
            // socialParams appended verbatim, so socialParams must already carry its own
            // separators.
            string urlAppendString = QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(952646) + ModuleId.ToString() + QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(952668) + PictureID + socialParams;
            TabController lT = new TabController();
            TabInfo tab = lT.GetTab(TabId, PortalId, false);

            // The friendly URL provider turns the raw query-style route into the portal's public
            // URL for the tab; if GetTab finds no tab, a null tab is handed on to it.
            FriendlyUrlProvider myFUP = FriendlyUrlProvider.Instance();
            string url = myFUP.FriendlyUrl(tab, QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(466) + TabId.ToString() + urlAppendString);
            return url;
        }

        /// <summary>
        /// Create the share buttons markup for a link and a title.
        /// </summary>
        /// <param name="linkToShare"></param>
        /// <param name="titleToShare"></param>
        /// <returns></returns>
        static public string generateAddThisShareButtons(string linkToShare, string titleToShare) {
            // Both values are concatenated into the markup without encoding, so callers must pass
            // text that is already fit for the surrounding markup.
            return QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(1062094) + linkToShare + QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(1062130) + titleToShare + QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(1062168);
        }

        /// <summary>
        /// Create the media media image rating
        /// </summary>
        /// <param name="mediaInfo"></param>
        /// <param name="PortalID"></param>
        /// <param name="ModuleId"></param>
        /// <param name="UserId"></param>
        /// <returns></returns>
        static public string generateMediaRatingStars(GravityGalleryMedia mediaInfo, int PortalID, int ModuleId, int UserId) {
            // The stored or current rating wins over the default; isRated tells the client markup
            // whether the user may still vote.
            bool isRated = false;
            string stars = QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(1036);
            // Anonymous users (UserId -1) have their vote remembered only in session, keyed per
            // picture, so it lasts only as long as the session.
            if (UserId == -1 && HttpContext.Current.Session[QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(764010) + mediaInfo.PictureID.ToString()] != null) {
                stars = HttpContext.Current.Session[QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(764010) + mediaInfo.PictureID.ToString()].ToString();
                isRated = true;
            }
            else if (mediaInfo.CurrentUserRating != 0) {
                stars = mediaInfo.CurrentUserRating.ToString();
                isRated = true;
            }

            // isRated is lowered to "true" or "false" so it reads as a script boolean in the
            // generated markup.
            return QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(1062354) + stars + QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(1062486) + isRated.ToString().ToLower() + QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(1062538);
        }

        /// <summary>
        /// Return the high res image for the lightbox.
        /// </summary>
        /// <param name="NormalImage"></param>
        /// <param name="HiresImage"></param>
        /// <param name="PortalID"></param>
        /// <param name="PictureID"></param>
        /// <param name="ModuleID"></param>
        /// <param name="ArticleID"></param>
        /// <returns></returns>
        static public string GetLighboxImageDownURL(string NormalImage, string HiresImage, int PortalID, int PictureID, int ModuleID, int ArticleID) {
            // The high res file is preferred; an empty or null HiresImage falls back to
            // NormalImage, and a null NormalImage then fails on Contains.
            string DownURL = "";
            //check if the pic has a Hi res image
            string pictureToView = string.IsNullOrEmpty(HiresImage) ? NormalImage : HiresImage;
            //now clean the url
            if (pictureToView.Contains(QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(306638))) pictureToView = pictureToView.Substring(0, pictureToView.IndexOf(QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(306638)));
            // The handler path is resolved against the application root, so the link stays valid
            // when the site runs in a virtual directory.
            DownURL = VirtualPathUtility.ToAbsolute(QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(1062660));
            // Only the ids go into the download link; the cleaned picture path computed above is
            // not used in it.
            DownURL = DownURL + QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(1062758) + PortalID.ToString() + QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(769108) + ArticleID + QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(1062782) + PictureID +
                                QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(766870) + ModuleID;
            return DownURL;
        }

        /// <summary>
        /// Generate the audio editor javascript code.
        /// </summary>
        /// <param name="mediaInfo"></param>
        /// <param name="width"></param>
        /// <returns></returns>
        static public string generateAudioJsPlayerData(GravityGalleryMedia mediaInfo, int width) {
            // The width argument is not used; only the file name is placed into the player markup.
            return QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(1020346) +
                                mediaInfo.FileName +
                                QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(1062804);
        }

        /// <summary>
        /// Generate the video editor code.
        /// </summary>
        /// <param name="mediaInfo"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <returns></returns>
        static public string generateEmbededVideoFlowPlayerData(HttpRequest request, GravityGalleryMedia mediaInfo, int width, int height) {
            string path = mediaInfo.FileName;

            // Anything from the marker onward is cut from the file name before it is made
            // absolute, so the player receives the bare path.
            if (path.Contains(QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(306638))) path = path.Substring(0, path.IndexOf(QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(306638)));
            path = UrlHelpers.ToAbsoluteUrl(request, path);

            string vid = QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(1062860) +
                    path +
                    QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(1063314);
            return vid;
        }

        /// <summary>
        /// Generate the code for an embeded image.
        /// </summary>
        /// <param name="mediaInfo"></param>
        /// <returns></returns>
        static public string generateEmbededImageData(GravityGalleryMedia mediaInfo) {
            return QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(544202) +
                    mediaInfo.ThumbToView +
                    QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(1063384);
        }
        /// <summary>
        /// declare a default url for external video
        /// </summary>
        /// <param name="mediaInfo"></param>
        /// <param name="gravitySettings"></param>
        /// <returns></returns>
        static public string generateVideoSMBLigtboxUrl(GravityGalleryMedia mediaInfo, GravityGallerySettings gravitySettings) {
            string objUrl = mediaInfo.FileName;
            // The same cut is applied as for the embedded player; the settings argument is not
            // consulted.
            if (objUrl.Contains(QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(306638))) objUrl = objUrl.Substring(0, objUrl.IndexOf(QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(306638)));
            return objUrl;
        }

        /// <summary>
        /// Clean and format the url and dims for the lightbox
        /// </summary>
        /// <param name="objUrl"></param>
        /// <param name="emCOde"></param>
        /// <returns></returns>
        static public string generateEmbedVideoLightboxUrl(string objUrl, string emCOde, string Info, string modPath) {
            // GetLightBoxSize returns an empty string when no size can be read, leaving the URL
            // unchanged apart from the cleanup below.
            string objs = GetLightBoxSize(Info, emCOde);
            // When the URL already carries the marker, the size part's '?' becomes '&' so the
            // result keeps a single query separator.
            if (objUrl.Contains(QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(306638))) objs = objs.Replace('?', '&');
            string finalVid = objUrl + objs;
            // The match is tested case-insensitively but the removals below are case-sensitive, so
            // differently cased fragments are detected yet left in place.
            if (finalVid.ToLowerInvariant().Contains(QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(322880))) {
                finalVid = finalVid.Replace(QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(322930), "");
                finalVid = finalVid.Replace(QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(322948), "");
            }
            return finalVid;
        }

        /// <summary>
        /// USED ONLY IN VIDEO LIGHTBOX!
        /// Get the the video emcode and return the height and width needed for embed lightbox
        /// </summary>
        /// <param name="info"></param>
        /// <param name="embedCode"></param>
        /// <returns></returns>
        static public string GetLightBoxSize(object info, object embedCode) {
            string dims = "";
            string objInfo = Convert.ToString(info);

            if (embedCode.ToString().Contains(QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(759562)) && embedCode.ToString().Contains(QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(759576))) {
                dims = "";
            }
            // The embed code is stored HTML-encoded, so it is decoded before its attribute quotes
            // can be located.
            string sc = HttpUtility.HtmlDecode(embedCode.ToString());
            if (info != null && info != System.DBNull.Value && objInfo == QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(792532)) {
                // The offsets 7 and 8 skip the width and height markers so the value runs up to
                // the next double quote; a missing marker makes IndexOf return -1 and the parse
                // starts near the front of the string.
                sc = sc.Substring(sc.IndexOf(QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(883602)) + 7);
                string widthArt = sc.Substring(0, sc.IndexOf('"'));
                sc = sc.Substring(sc.IndexOf(QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(883618)) + 8);
                string heightArt = sc.Substring(0, sc.IndexOf('"'));
                dims = QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(1023186) + widthArt + QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(1023166) + heightArt;
            }
            else if (info != null && info != System.DBNull.Value && objInfo == QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(791754)) {
                sc = sc.Substring(sc.IndexOf(QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(883602)) + 7);
                string widthArt = sc.Substring(0, sc.IndexOf('"'));
                sc = sc.Substring(sc.IndexOf(QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(883618)) + 8);
                string heightArt = sc.Substring(0, sc.IndexOf('"'));
                dims = QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(1023186) + widthArt + QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(1023166) + heightArt;
            }
            else {
                // Unknown info values still try the same parse, but a malformed tag here yields an
                // empty size instead of an exception; the two branches above have no such guard.
                try {
                    sc = sc.Substring(sc.IndexOf(QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(883602)) + 7);
                    string widthArt = sc.Substring(0, sc.IndexOf('"'));
                    sc = sc.Substring(sc.IndexOf(QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(883618)) + 8);
                    string heightArt = sc.Substring(0, sc.IndexOf('"'));
                    dims = QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(1023186) + widthArt + QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(1023166) + heightArt;
                }
                catch {
                    //invalid object tag.
                }
            }
            return dims;
        }

        /// <summary>
        /// Replace the default video size with the one that is set in the module.
        /// </summary>
        /// <param name="vidUrl"></param>
        /// <returns></returns>
        static public string setVideoUrlAndSize(string vidUrl) {
            //now set the video size in lightbox
            string finalVid = "";
            // The default size markers are swapped for the module's size markers; both
            // replacements apply to every occurrence.
            finalVid = vidUrl.Replace(QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(759562), QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(1023098));
            finalVid = finalVid.Replace(QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(759576), QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(1023122));
            return finalVid;
        }

        /// <summary>
        /// Get the new embed box size
        /// </summary>
        /// <param name="videoData"></param>
        /// <returns></returns>
        static public string getVideoSize(string videoData) {
            string objDims = "";
            string vidHeight = GetVideoHeight(videoData);
            string vidWidth = GetVideoWidth(videoData);

            // The box is padded 10 wider and 30 taller than the video; a width of 640 and height
            // of 360 give 650 and 390. Non-numeric text makes int.Parse throw.
            int newWidth = int.Parse(vidWidth) + 10;
            int newHeigth = int.Parse(vidHeight) + 30;
            objDims = QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(1023148) + newWidth.ToString() + QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(1023166) + newHeigth.ToString();
            return objDims;
        }

        /// <summary>
        /// Get the video Width - trim Last some chars from it
        /// </summary>
        /// <param name="videoData"></param>
        /// <returns></returns>
        static public string GetVideoWidth(string videoData) {
            string innerWidth = "";
            // Here the offset is 6, one less than in GetLightBoxSize, and the value is cut at the
            // terminator only when one is present.
            innerWidth = videoData.Substring(videoData.IndexOf(QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(883602)) + 6);
            if (innerWidth.Contains(QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(1786))) innerWidth = innerWidth.Substring(0, innerWidth.IndexOf(QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(1786)));
            return innerWidth;
        }

        /// <summary>
        /// Get the video height - trim some last chars
        /// </summary>
        /// <param name="videoData"></param>
        /// <returns></returns>
        static public string GetVideoHeight(string videoData) {
            string innerheight = "";
            // The height runs to the end of the string, so videoData must end right after the
            // height value for getVideoSize to parse it.
            innerheight = videoData.Substring(videoData.IndexOf(QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(883618)) + 7);
            return innerheight;
        }

        /// <summary>
        /// return a valid audio path form the audio file name.
        /// </summary>
        /// <param name="objFilename"></param>
        /// <returns></returns>
        static public string GetAudioFileName(string objFilename) {
            string audioFile = "";
            // Names that already hold both markers are returned as they are; others are prefixed
            // with a scheme and the server name from the request.
            if (objFilename.Contains(QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(1063416)) && objFilename.Contains(QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(1063424))) {
                audioFile = objFilename.ToString();
            }
            else {
                audioFile = QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(3236) + HttpContext.Current.Request.ServerVariables[QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(769034)].ToString() + objFilename.ToString();
            }
            return audioFile;
        }

        /// <summary>
        /// A method to control the size of the embeded video in the ngg gallery.
        /// </summary>
        /// <param name="emCode"></param>
        /// <param name="Width"></param>
        /// <param name="Height"></param>
        /// <param name="Responsive"></param>
        /// <returns></returns>
        static public string changeVideoDims(string emCode, string Width, string Height, bool Responsive) {
            if (Responsive) {
                // Responsive mode scales Width by 100 and adds a unit suffix; a Width of 1 becomes
                // 100 with the suffix. Width must be an integer string or Convert throws.
                int numb = Convert.ToInt32(Width);
                numb = numb * 100;
                Width = numb.ToString() + QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(1023204);
            }

            string newWidth = QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(970864) + Width + QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(1880);
            string newHeight = QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(970882) + Height + QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(1880);
            //1. add width and Height.
            string xEmcode = emCode;
            // The old attribute text is rebuilt exactly as written so Replace swaps only that
            // attribute; if the old and new values match, the code comes back unchanged.
            string oldWidth = emCode.Substring(emCode.IndexOf(QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(883602)) + 7);
            oldWidth = oldWidth.Substring(0, oldWidth.IndexOf(QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(1880)));
            oldWidth = QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(970864) + oldWidth + QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(1880);
            string oldHeight = emCode.Substring(emCode.IndexOf(QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(883618)) + 8);
            oldHeight = oldHeight.Substring(0, oldHeight.IndexOf(QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(1880)));
            oldHeight = QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(970882) + oldHeight + QQKYBPFMK8s7faZhd6.AjL7UYIEu5oa05paU3.ssU9ILleUQ(1880);
            xEmcode = xEmcode.Replace(oldWidth, newWidth);
            xEmcode = xEmcode.Replace(oldHeight, newHeight);
            return xEmcode;
        }
    }
}
