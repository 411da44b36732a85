/*
 * Turns pasted YouTube, Vimeo and Wistia embed code or links into an id plus width and height
 * strings. It also builds tab URLs for media and for the gallery back link, in friendly or
 * query-string form, and reduces absolute media URLs to portal paths. Other methods detect
 * animated GIFs and copy galleries. CopyGallery creates a new gallery record and its folder, then
 * passes each PictureID to CopyMedia. CopyMedia copies the file and thumbnail, or only the
 * thumbnail, into that folder and inserts a new media record. The two copy methods share the
 * GarleRio/User/<category>/<gallery> folder layout under the portal home, and no method keeps
 * state between calls.
 */
namespace EvriRen.Modules.LanraVexNews.GalleryIntegration.Common
{
    #region Using Statements
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.IO;
    using System.Web;
    using System.Web.Hosting;

    using DotNetNuke.Common;
    using DotNetNuke.Entities.Portals;
    using DotNetNuke.Entities.Tabs;
    using DotNetNuke.Security;
    using DotNetNuke.Security.Roles;
    using DotNetNuke.Services.FileSystem;
    using DotNetNuke.Services.Journal;
    using DotNetNuke.Services.Social.Notifications;
    using DotNetNuke.Services.Url.FriendlyUrl;

    #endregion

    /// <summary>
    /// Every member is static and the class has no fields, so callers use it without creating an
    /// instance.
    /// </summary>
    public class MediaManipulation
    {
        /// <summary>
        /// Gets the you tube code.
        /// </summary>
        /// <param name="YouTubeCode">The you tube code.</param>
        /// <returns></returns>
        public static VideoIDSize GetYouTubeCode(string YouTubeCode)
        {
            // These are the defaults when nothing matches: width and height stay the string "0"
            // unless the input contains both a width= and a height= attribute.
            VideoIDSize result = new VideoIDSize();
            string VideoID = "";
            string VideoWidth = "0";
            string VideoHeight = "0";

            // Find VideoID:
            if ((YouTubeCode.Contains("<iframe")) && (YouTubeCode.Contains("youtube.com/embed")))
            {
                // Code from embedded Youtube code
                VideoID = YouTubeCode.Substring(YouTubeCode.IndexOf("youtube.com/embed") + 7);
                // The id is cut at the next double quote, the end of the src attribute value. An
                // embed with no later quote makes IndexOf return -1, and Substring then throws.
                VideoID = VideoID.Substring(0, VideoID.IndexOf('"'));
            }
            else if (YouTubeCode.Contains("youtu.be/"))
            {
                // Short URL
                VideoID = YouTubeCode.Substring(YouTubeCode.IndexOf("youtu.be/") + 3);

                // Strip off anything after the ID.
                if (VideoID.Contains("?"))
                {
                    // Drops any query string that follows, leaving only the path segment after the
                    // short host.
                    VideoID = VideoID.Substring(0, VideoID.IndexOf("?"));
                }
            }
            else
            {
                // Plain video id
                VideoID = YouTubeCode;
            }

            // Find video width and height:
            if ((YouTubeCode.Contains("width=")) && (YouTubeCode.Contains("height=")))
            {
                // The offset 7 skips the six characters of width= plus the opening quote. For
                // width="560" the substring starts at 560", and the next line cuts at the closing
                // quote, giving "560". Only the first width= in the input is read.
                VideoWidth = YouTubeCode.Substring(YouTubeCode.IndexOf("width=") + 7);
                VideoWidth = VideoWidth.Substring(0, VideoWidth.IndexOf('"'));

                // Same scheme with offset 8 for height= plus its quote, so height="315" gives
                // "315". The values stay strings, and nothing checks that they are numeric.
                VideoHeight = YouTubeCode.Substring(YouTubeCode.IndexOf("height=") + 8);
                VideoHeight = VideoHeight.Substring(0, VideoHeight.IndexOf('"'));
            }

            // All three fields are set on every path that returns, whichever id branch ran.
            result.videoID = VideoID;
            result.videoWidth = VideoWidth;
            result.videoHeight = VideoHeight;
            return result;
        }

        /// <summary>
        /// Gets the vimeo code.
        /// </summary>
        /// <param name="VimeoCode">The vimeo code.</param>
        /// <returns></returns>
        public static VideoIDSize GetVimeoCode(string VimeoCode)
        {
            // Unlike the YouTube parser, there is no plain-id fallback here. Input matching
            // neither pattern returns an empty id with the default sizes.
            VideoIDSize result = new VideoIDSize();
            string VideoID = "";
            string VideoWidth = "0";
            string VideoHeight = "0";

            // Find VideoID:
            if ((VimeoCode.Contains("<iframe")) && (VimeoCode.Contains("player.vimeo.com/video/")))
            {
                // Code from embedded Vimeo code
                VideoID = VimeoCode.Substring(VimeoCode.IndexOf("player.vimeo.com/video/") + 7);
                VideoID = VideoID.Substring(0, VideoID.IndexOf('"'));
            }
            else if (VimeoCode.Contains("vimeo.com/"))
            {
                VideoID = VimeoCode.Substring(VimeoCode.IndexOf("vimeo.com/") + 8);
                if (VideoID.Contains("?"))
                {
                    // In the link form, the id runs to the end of the input or to the first
                    // question mark, whichever comes first.
                    VideoID = VideoID.Substring(0, VideoID.IndexOf("?"));
                }
            }

            // Find video width and height:
            if ((VimeoCode.Contains("width=")) && (VimeoCode.Contains("height=")))
            {
                // Size parsing matches GetYouTubeCode and does not depend on which id branch ran.
                VideoWidth = VimeoCode.Substring(VimeoCode.IndexOf("width=") + 7);
                VideoWidth = VideoWidth.Substring(0, VideoWidth.IndexOf('"'));

                VideoHeight = VimeoCode.Substring(VimeoCode.IndexOf("height=") + 8);
                VideoHeight = VideoHeight.Substring(0, VideoHeight.IndexOf('"'));
            }

            result.videoID = VideoID;
            result.videoWidth = VideoWidth;
            result.videoHeight = VideoHeight;
            return result;
        }

        /// <summary>
        /// Gets the wistia code.
        /// </summary>
        /// <param name="WistiaCode">The wistia code.</param>
        /// <returns></returns>
        public static VideoIDSize GetWistiaCode(string WistiaCode)
        {
            VideoIDSize result = new VideoIDSize();
            string VideoID = "";
            string VideoWidth = "0";
            string VideoHeight = "0";

            // Find VideoID:
            if (WistiaCode.Contains("wistia_async_"))
            {
                // The id is what follows the wistia_async_ marker, up to the next double quote.
                // Input without the marker keeps the empty id.
                VideoID = WistiaCode.Substring(WistiaCode.IndexOf("wistia_async_") + 14);
                VideoID = VideoID.Substring(0, VideoID.IndexOf('"'));

                if (WistiaCode.Contains("?"))
                {
                    VideoID = VideoID.Substring(0, VideoID.IndexOf('?'));
                }
            }

            // Find video width and height:
            if ((WistiaCode.Contains("width=")) && (WistiaCode.Contains("height=")))
            {
                // Width and height come out of the attributes the same way as in the YouTube and
                // Vimeo parsers.
                VideoWidth = WistiaCode.Substring(WistiaCode.IndexOf("width=") + 7);
                VideoWidth = VideoWidth.Substring(0, VideoWidth.IndexOf('"'));

                VideoHeight = WistiaCode.Substring(WistiaCode.IndexOf("height=") + 8);
                VideoHeight = VideoHeight.Substring(0, VideoHeight.IndexOf('"'));
            }

            result.videoID = VideoID;
            result.videoWidth = VideoWidth;
            result.videoHeight = VideoHeight;
            return result;
        }

        /// <summary>
        /// Generates the media URL.
        /// </summary>
        /// <param name="mediaURL">The media URL.</param>
        /// <param name="UseFriendlyUrls">if set to <c>true</c> [use friendly URLs].</param>
        /// <returns></returns>
        public static string GenerateMediaURL(string mediaURL, bool UseFriendlyUrls, int PortalId, int TabId)
        {
            // Friendly URLs are built as a path appended to the tab. Otherwise the string is
            // treated as &-separated query pairs.
            if (UseFriendlyUrls)
            {
                // A null or empty mediaURL skips the rewrite and yields just the tab's friendly
                // URL.
                if (!string.IsNullOrEmpty(mediaURL))
                {
                    // Drops the last character and turns each &contentid= into a path separator.
                    // For example, x&contentid=42& becomes /x&contentid=42 and then /x/42.
                    mediaURL = "/" + mediaURL.Remove(mediaURL.Length - 1);
                    mediaURL = mediaURL.Replace("&contentid=", "/");
                }

                // The provider receives a path such as tabid-7/x/42 together with the tab loaded
                // from PortalId. The false argument lets GetTab use a cached tab.
                mediaURL = FriendlyUrlProvider.Instance().FriendlyUrl(new TabController().GetTab(TabId, PortalId, false), "tabid-" + TabId.ToString() + mediaURL);
            }
            else
            {
                // Splits on '&' into whole key=value pairs, dropping the empty trailing entry; a
                // null mediaURL throws here.
                string[] PassParams = mediaURL.Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries);

                // Each key=value piece becomes an extra parameter on the tab's standard URL, with
                // an empty control key.
                mediaURL = Globals.NavigateURL(TabId, "", PassParams);
            }

            return mediaURL;
        }

        /// <summary>
        /// Generates the link back to the gallery module.
        /// </summary>
        /// <param name="GravityModuleTabId">The tab id of the gallery module.</param>
        /// <param name="GravityModuleModuleId">The module id of the gallery module.</param>
        /// <param name="topGalleryID">The gallery id.</param>
        /// <param name="hasOnlyOneGallery">if set to <c>true</c> the link points to the gallery itself.</param>
        /// <param name="UseFriendlyUrls">if set to <c>true</c> [use friendly URLs].</param>
        /// <param name="PortalID">The portal id.</param>
        /// <returns></returns>
        public static string GeneratGravityBackLinkURL(int GravityModuleTabId, int GravityModuleModuleId, int topGalleryID, bool hasOnlyOneGallery, bool UseFriendlyUrls, int PortalID)
        {
            string mediaURL = string.Empty;

            // With a single gallery the link targets that gallery through mid and ItemID.
            // Otherwise it is just the gallery module's tab.
            if (hasOnlyOneGallery)
            {
                if (UseFriendlyUrls)
                {
                    // Example: module 385 and gallery 12 give the suffix /mid/385/ItemID/12 after
                    // tabid-<tab>.
                    string FriendlyAppendetString = "/mid/" + GravityModuleModuleId.ToString() + "/ItemID/" + topGalleryID;
                    mediaURL = FriendlyUrlProvider.Instance().FriendlyUrl(new TabController().GetTab(GravityModuleTabId, PortalID, false), "tabid-" + GravityModuleTabId.ToString() + FriendlyAppendetString);
                }
                else
                {
                    string[] PassParams = new string[] { "mid=" + GravityModuleModuleId.ToString(), "&ItemID=" + topGalleryID };
                    mediaURL = Globals.NavigateURL(GravityModuleTabId, "", PassParams);
                }
            }
            else
            {
                if (UseFriendlyUrls)
                {
                    mediaURL = FriendlyUrlProvider.Instance().FriendlyUrl(new TabController().GetTab(GravityModuleTabId, PortalID, false), "tabid-" + GravityModuleTabId.ToString());
                }
                else
                {
                    // No parameters are added, so this is the plain tab URL.
                    mediaURL = Globals.NavigateURL(GravityModuleTabId, "");
                }
            }

            return mediaURL;
        }

        /// <summary>
        /// Fixes the vimeo.
        /// </summary>
        /// <param name="objUrl">The obj URL.</param>
        /// <param name="videosettings">The videosettings.</param>
        /// <returns></returns>
        public static string FixVimeo(object objUrl, string videosettings)
        {
            // When the URL already has a query string, every ? in the settings becomes &. So
            // ?autoplay=1 is appended as &autoplay=1 instead of starting a second query. objUrl
            // must not be null.
            if (objUrl.ToString().Contains("?"))
            {
                videosettings = videosettings.Replace('?', '&');
            }

            string vimeovideo = objUrl.ToString() + videosettings;

            // The player-host prefix is removed only when the vimeo.com form is also present. Both
            // replacements remove every occurrence.
            if (vimeovideo.Contains("src=\"//vimeo.com"))
            {
                vimeovideo = vimeovideo.Replace("src=\"//vimeo.com", "");
                vimeovideo = vimeovideo.Replace("src=\"//player.vimeo.com", "");            
            }

            return vimeovideo;
        }

        /// <summary>
        /// Generates the relative media URL.
        /// </summary>
        /// <param name="mediaUrl">The media URL.</param>
        /// <param name="portalHomePath"></param>
        /// <returns></returns>
        public static string GenerateRelativeMediaUrl(string mediaUrl, string portalHomePath)
        {
            // remove full url and just return path to resource
            if (mediaUrl.Contains("://"))
            {
                mediaUrl = mediaUrl.Substring(mediaUrl.IndexOf("://") + 3);
                mediaUrl = portalHomePath + mediaUrl.Substring(mediaUrl.IndexOf('/') + 1);
            }

            return mediaUrl;
        }

        /// <summary>
        /// Checks if File is Animated Gif.
        /// </summary>
        /// <param name="filePath">The File.</param>
        /// <returns></returns>
        public static bool CheckIfFileIsAnimatedGif(string filePath)
        {
            bool returnValue = false;

            // The extension check is case-insensitive, so .GIF also qualifies. Non-GIF names and
            // missing files return false without opening anything.
            string extension = Path.GetExtension(filePath).ToLower();
            if (extension == ".gif" && System.IO.File.Exists(filePath))
            {
                // The using block disposes the image, which releases the file handle that
                // Image.FromFile keeps until disposal.
                using (System.Drawing.Image image = System.Drawing.Image.FromFile(filePath))
                {
                    // Frames are counted along the first dimension the image lists. More than one
                    // frame marks the GIF as animated; a single frame leaves the result false.
                    var frameDimension = new System.Drawing.Imaging.FrameDimension(image.FrameDimensionsList[0]);
                    int frameCount = image.GetFrameCount(frameDimension);
                    if (frameCount > 1)
                    {
                        returnValue = true;
                    }
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Copies a Gallery with all its media into written Category.
        /// </summary>
        /// <param name="portalSettings">The portal settings.</param>
        /// <param name="ModuleId">The module id.</param>
        /// <param name="oldGalleryID">The gallery to copy.</param>
        /// <param name="newCategoryID">Where to copy</param>
        /// <param name="userId">The user id.</param>
        /// <param name="articleId">The article id.</param>
        /// <returns>The id of the new gallery.</returns>
        public static int CopyGallery(
         PortalSettings portalSettings,
         int ModuleId,
         int oldGalleryID,
         int newCategoryID,
         int userId,
         int articleId)
        {
            GalleryInfo oldGallery = GravityGalleryDB.LoadGalleryInfoByGalleryID(portalSettings.PortalId, oldGalleryID, "");
            DataSet galleryMedia = DataAccess.GetImagesFromGallery(oldGalleryID);

            // The new record takes the old title plus " - Copy" and the old description, is owned
            // by userId, and is placed in newCategoryID.
            int newGalleryID = GalleryDataAccess.InsertGallery(portalSettings.PortalId, newCategoryID, oldGallery.Title + " - Copy", oldGallery.Description, userId);
            GalleryDataAccess.CopyGalleryLocalization(oldGalleryID, newGalleryID);

            // This is the physical counterpart of the virtual GarleRio/User/<category>/<gallery>
            // path that CopyMedia builds from HomeDirectory. It must exist first, because
            // File.Copy does not create directories.
            string galleryFolder = portalSettings.HomeDirectoryMapPath + "GarleRio\\User\\" + newCategoryID + "\\" + newGalleryID.ToString();
            if (!Directory.Exists(galleryFolder))
            {
                Directory.CreateDirectory(galleryFolder);
            }

            // Only Tables[0] of the data set is read, and every row must carry a PictureID
            // convertible to int.
            foreach (DataRow mediaRow in galleryMedia.Tables[0].Rows)
            {
                // Items are copied one at a time into the new gallery. An exception from CopyMedia
                // stops the loop, so the new gallery keeps only the items copied so far.
                CopyMedia(portalSettings, ModuleId, userId, Convert.ToInt32(mediaRow["PictureID"]), newGalleryID, newCategoryID);
            }

            galleryMedia.Dispose();
            return newGalleryID;
        }

        /// <summary>
        /// Copies an Image or Video from a Gallery into written Category.
        /// </summary>
        /// <param name="portalSettings">The portal settings.</param>
        /// <param name="ModuleId">The module id.</param>
        /// <param name="UserId">The user id.</param>
        /// <param name="PictureID">The PictureID.</param>
        /// <param name="galleryIDToCopyTo">Where to copy</param>
        /// <param name="categoryIDToCopyTo">Where to copy</param>
        public static void CopyMedia(
         PortalSettings portalSettings,
         int ModuleId,
         int UserId,
         int PictureID,
         int galleryIDToCopyTo,
         int categoryIDToCopyTo)
        {
            // Holds the new media id from InsertImage, which is needed to copy localization onto
            // the new record.
            int intReturnValue = 0;

            GalleryMedia objGalleryMedia = GalleryDataAccess.LoadSingleMediaWithInfo(PictureID, "");
            // Media whose FileName contains http (case-sensitive) skips the file copy and falls to
            // the thumbnail-only section below. Media types other than the three listed do the
            // same.
            if (!objGalleryMedia.FileName.Contains("http"))
            {
                if ((objGalleryMedia.MediaType == "image") || (objGalleryMedia.MediaType == "externalimage") || (objGalleryMedia.MediaType == "externalvideo"))
                {
                    #region Filenames

                    string newMediaFileName = objGalleryMedia.FileName;

                    if (newMediaFileName.Contains("?"))
                    {
                        // Strips any query string so the value is a plain virtual path usable with
                        // MapPath and Path.GetFileName.
                        newMediaFileName = newMediaFileName.Substring(0, newMediaFileName.IndexOf("?"));
                    }

                    // Get target filename
                    string tempFileName = System.IO.Path.GetFileName(newMediaFileName);
                    // The default target keeps the original file name inside the destination
                    // gallery folder.
                    string tempVirtualPath = portalSettings.HomeDirectory + "GarleRio/User/" + categoryIDToCopyTo + "/" + galleryIDToCopyTo + "/" + Path.GetFileName(tempFileName);

                    // Can we copy to that path/filename or do we need to rename?
                    if (newMediaFileName.ToLowerInvariant() == tempVirtualPath.ToLowerInvariant())
                    {
                        int filecounter = 1;
                        string fileName = Path.GetFileNameWithoutExtension(tempFileName);
                        string ext = Path.GetExtension(tempFileName);

                        // The first test finds the source file itself, so at least one rename
                        // happens. photo.jpg becomes photo1.jpg, or photo2.jpg if photo1.jpg also
                        // exists.
                        while (File.Exists(HostingEnvironment.MapPath(portalSettings.HomeDirectory + "GarleRio/User/" + categoryIDToCopyTo + "/" + galleryIDToCopyTo + "/" + tempFileName)))
                        {
                            tempFileName = fileName + filecounter.ToString() + ext;
                            filecounter++;
                        }
                        tempVirtualPath = portalSettings.HomeDirectory + "GarleRio/User/" + categoryIDToCopyTo + "/" + galleryIDToCopyTo + "/" + Path.GetFileName(tempFileName);
                    }

                    // after we know our target filename we can copy the file
                    System.IO.File.Copy(HostingEnvironment.MapPath(newMediaFileName), HostingEnvironment.MapPath(tempVirtualPath), true);

                    // The size stored with the new record is read from the source file, which the
                    // copy matches.
                    System.IO.FileInfo tempFile = new System.IO.FileInfo(System.Web.Hosting.HostingEnvironment.MapPath(newMediaFileName));

                    #endregion

                    #region Thumbs

                    // The thumbnail goes through the same query strip, same-path check and
                    // numbered rename as the main file, but separately. The file and its thumbnail
                    // can therefore end up with different suffixes.
                    string newThumbFileName = objGalleryMedia.ThumbUrl;

                    if (newThumbFileName.Contains("?"))
                    {
                        newThumbFileName = newThumbFileName.Substring(0, newThumbFileName.IndexOf("?"));
                    }

                    string tempThumbFileName = Path.GetFileName(newThumbFileName);
                    string tempThumbVirtualPath = portalSettings.HomeDirectory + "GarleRio/User/" + categoryIDToCopyTo + "/" + galleryIDToCopyTo + "/" + Path.GetFileName(tempThumbFileName);

                    // Can we copy to that path/filename or do we need to rename?
                    if (newThumbFileName.ToLowerInvariant() == tempThumbVirtualPath.ToLowerInvariant())
                    {
                        int filecounterDest = 1;
                        string fileNameDest = Path.GetFileNameWithoutExtension(tempThumbFileName);
                        string extDest = Path.GetExtension(tempThumbFileName);

                        while (File.Exists(HostingEnvironment.MapPath(portalSettings.HomeDirectory + "GarleRio/User/" + categoryIDToCopyTo + "/" + galleryIDToCopyTo + "/" + tempThumbFileName)))
                        {
                            tempThumbFileName = fileNameDest + filecounterDest.ToString() + extDest;
                            filecounterDest++;
                        }
                        tempThumbVirtualPath = portalSettings.HomeDirectory + "GarleRio/User/" + categoryIDToCopyTo + "/" + galleryIDToCopyTo + "/" + Path.GetFileName(tempThumbFileName);
                    }
                    System.IO.File.Copy(HostingEnvironment.MapPath(newThumbFileName), HostingEnvironment.MapPath(tempThumbVirtualPath), true);

                    #endregion

                    // The new record reuses the source's metadata but points at the copied file
                    // and thumbnail. The file extension is looked up by the source PictureID.
                    intReturnValue = GalleryDataAccess.InsertImage(
                          portalSettings.PortalId,
                          ModuleId,
                          UserId,
                         galleryIDToCopyTo,
                         categoryIDToCopyTo,
                         objGalleryMedia.Title,
                         objGalleryMedia.Description,
                          tempVirtualPath,
                          tempThumbVirtualPath,
                          objGalleryMedia.MediaType,
                          objGalleryMedia.ViewerThumb,
                          objGalleryMedia.ShortEmbedUrl,
                          objGalleryMedia.Info,
                          GalleryDataAccess.SelectFileExtension(PictureID),
                          string.Empty,
                          tempFile.Length,
                          objGalleryMedia.ExifMetaData,
                          (float)objGalleryMedia.GPSLatitude,
                          (float)objGalleryMedia.GPSLongitude,
                          false);
                    GalleryDataAccess.CopyMediaContentLocalization(PictureID, intReturnValue);
                    // Returning here keeps the thumbnail-only section below from copying the
                    // thumbnail a second time and inserting a second record.
                    return;
                }
            }

            #region Thumb only

            // The media file itself stays where it is, only the thumbnail is copied
            string mediaThumbFileName = objGalleryMedia.ThumbUrl;

            if (mediaThumbFileName.Contains("?"))
            {
                mediaThumbFileName = mediaThumbFileName.Substring(0, mediaThumbFileName.IndexOf("?"));
            }

            // This uses the same target naming and numbered-rename rule as the thumbnail handling
            // above.
            string targetThumbFileName = Path.GetFileName(mediaThumbFileName);
            string targetThumbVirtualPath = portalSettings.HomeDirectory + "GarleRio/User/" + categoryIDToCopyTo + "/" + galleryIDToCopyTo + "/" + Path.GetFileName(targetThumbFileName);

            // Can we copy to that path/filename or do we need to rename?
            if (mediaThumbFileName.ToLowerInvariant() == targetThumbVirtualPath.ToLowerInvariant())
            {
                int thumbCounter = 1;
                string thumbName = Path.GetFileNameWithoutExtension(targetThumbFileName);
                string thumbExt = Path.GetExtension(targetThumbFileName);

                while (File.Exists(HostingEnvironment.MapPath(portalSettings.HomeDirectory + "GarleRio/User/" + categoryIDToCopyTo + "/" + galleryIDToCopyTo + "/" + targetThumbFileName)))
                {
                    targetThumbFileName = thumbName + thumbCounter.ToString() + thumbExt;
                    thumbCounter++;
                }
                targetThumbVirtualPath = portalSettings.HomeDirectory + "GarleRio/User/" + categoryIDToCopyTo + "/" + galleryIDToCopyTo + "/" + Path.GetFileName(targetThumbFileName);
            }
            // Only the thumbnail is duplicated. The record below reuses the original FileName, so
            // source and copy point at the same media file.
            System.IO.File.Copy(HostingEnvironment.MapPath(mediaThumbFileName), HostingEnvironment.MapPath(targetThumbVirtualPath), true);

            #endregion

            // Size is passed as 0 on this path, since no copied media file exists to measure.
            intReturnValue = GalleryDataAccess.InsertImage(
                  portalSettings.PortalId,
                  ModuleId,
                  UserId,
                 galleryIDToCopyTo,
                 categoryIDToCopyTo,
                 objGalleryMedia.Title,
                 objGalleryMedia.Description,
                  objGalleryMedia.FileName,
                  targetThumbVirtualPath,
                  objGalleryMedia.MediaType,
                  objGalleryMedia.ViewerThumb,
                  objGalleryMedia.ShortEmbedUrl,
                  objGalleryMedia.Info,
                  GalleryDataAccess.SelectFileExtension(PictureID),
                  string.Empty,
                  0,
                  objGalleryMedia.ExifMetaData,
                  (float)objGalleryMedia.GPSLatitude,
                  (float)objGalleryMedia.GPSLongitude,
                  false);
            // Localization is copied from the source PictureID to the new media id on this path as
            // well.
            GalleryDataAccess.CopyMediaContentLocalization(PictureID, intReturnValue);
        }
    }
}
