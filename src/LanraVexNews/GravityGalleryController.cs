/*
 * Static entry points for a news module's image gallery. Settings, media ratings and likes pass
 * straight to GravityGalleryDB. GetGravityThumbnail returns a portal-relative thumbnail URL under
 * gravity-thumbs/{PictureID}/{resize folder}/ and generates the file through NewsData when it is
 * not yet marked as created, recording each generated file in the database.
 * ReplaceGravityGalleryToken rewrites gallery tokens in a page's HTML in place, using the display
 * type that the HTML builder hands back by reference.
 */
using System;
using System.Linq;
using System.Web;
using System.IO;
using System.Data.SqlClient;
using System.Web.UI.WebControls;
using DotNetNuke.Entities.Users;
using DotNetNuke.Services.FileSystem;
using DotNetNuke.Entities.Portals;
using System.Web.Hosting;

namespace EvriRen.Modules.LanraVexNews
{
    public class GravityGalleryController
    {
        public static void InsertUpdateSettings(GravityGallerySettings gravityGallerySettings)
        {
            GravityGalleryDB.InsertUpdateSettings(gravityGallerySettings);
        }

        public static GravityGallerySettings LoadSettings(int PortalID, int? ModuleID, int? ArticleID)
        {
            return GravityGalleryDB.LoadSettings(PortalID, ModuleID, ArticleID);
        }

        public static decimal GetMediaRating(int PictureID)
        {
            return GravityGalleryDB.GetMediaRating(PictureID);
        }

        public static int UpdateMediaRating(int UserID, int PictureID, decimal RatingValue)
        {
            return GravityGalleryDB.UpdateMediaRating(UserID, PictureID, RatingValue);
        }

        public static UserMediaVotingResult IncreaseNumberOfLikes(int PictureID, int UserID, int UserVote)
        {
            return GravityGalleryDB.IncreaseNumberOfLikes(PictureID, UserID, UserVote);
        }

        /// <summary>
        /// The result is always portalHomePath plus "gravity-thumbs/", the picture id, the resize
        /// folder and a file name, e.g. PictureID 12, Crop, 200x150, an existing thumb for
        /// ".../photo.jpg" gives portalHomePath + "gravity-thumbs/12/crop/photo-200-150.jpg".
        /// </summary>
        public static string GetGravityThumbnail(int PictureID, bool ThumbCreated, string FileName, string ThumbUrl, string MediaType, ResizeMethod resizeImages, int thumbWidth, int thumbHeight, string portalHomePath, string portalHomeMapPath, bool isFromTemplateToken, CropResizeMode cropResizeMode, int jpegQuality, bool createWebp = false, int webpImageQuality = 95)
        {
            string imgName = string.Empty;
            string originalFilePath = string.Empty;
            string resizeType = string.Empty;

            // resizeType names the subfolder the thumbnails live in; any other ResizeMethod leaves
            // it empty and none of the generator branches below runs.
            switch (resizeImages)
            {
                case ResizeMethod.Proportional:
                    resizeType = "prop";
                    break;
                case ResizeMethod.Crop:
                    resizeType = "crop";
                    break;
                case ResizeMethod.ProportionalFixedWidth:
                    resizeType = "proppw";
                    break;
            }

            // Non-external media are read from ThumbUrl, external media from FileName.
            if (MediaType.ToString() != "external")
            {
                originalFilePath = ThumbUrl.ToString();
            }
            else
            {
                originalFilePath = FileName.ToString();
            }

            // Template tokens can ask for sizes that were never recorded, so the disk is checked
            // directly. The name here takes the .webp extension when createWebp is set.
            if (isFromTemplateToken)
            {
                // The substring keeps the leading "/", which GetFileNameWithoutExtension then
                // drops; the path needs at least one "/" or Substring throws because LastIndexOf
                // returns -1.
                string OriginalFile = originalFilePath.Substring(originalFilePath.LastIndexOf("/"));
                string outputFileName = Path.GetFileNameWithoutExtension(OriginalFile) + "-" + thumbWidth.ToString() + "-" + thumbHeight.ToString() + (createWebp ? @".webp" : Path.GetExtension(OriginalFile));
                if (File.Exists(HostingEnvironment.MapPath(portalHomePath + @"gravity-thumbs/" + PictureID.ToString() + @"/" + resizeType + @"/" + outputFileName)))
                {
                    ThumbCreated = true;
                }
            }

            // The source path is lowercased, turned into a portal-relative media URL and mapped to
            // disk before the generator for the chosen method writes the thumbnail and returns its
            // file name.
            if (!ThumbCreated)
            {
                // Any exception from generating or recording is swallowed; if it happens before
                // imgName is set, the returned URL ends at the resize folder.
                try
                {
                    if (resizeImages == ResizeMethod.Crop)
                    {
                        imgName = NewsData.GravityGenerateCroppedThumb(PictureID, portalHomeMapPath, HostingEnvironment.MapPath(GalleryIntegration.Common.MediaManipulation.GenerateRelativeMediaUrl(originalFilePath.ToLowerInvariant(), portalHomePath)), thumbWidth, thumbHeight, resizeType, cropResizeMode, jpegQuality, createWebp, webpImageQuality);
                    }
                    else if (resizeImages == ResizeMethod.Proportional)
                    {
                        imgName = NewsData.GravityGenerateProportionalThumb(PictureID, portalHomeMapPath, HostingEnvironment.MapPath(GalleryIntegration.Common.MediaManipulation.GenerateRelativeMediaUrl(originalFilePath.ToLowerInvariant(), portalHomePath)), thumbWidth, thumbHeight, resizeType, jpegQuality, createWebp, webpImageQuality);
                    }
                    else if (resizeImages == ResizeMethod.ProportionalFixedWidth)
                    {
                        imgName = NewsData.GravityGenerateProportionalThumbFixedWidth(PictureID, portalHomeMapPath, HostingEnvironment.MapPath(GalleryIntegration.Common.MediaManipulation.GenerateRelativeMediaUrl(originalFilePath.ToLowerInvariant(), portalHomePath)), thumbWidth, thumbHeight, resizeType, jpegQuality, createWebp, webpImageQuality);
                    }

                    // The creation record is written only once the file is found under
                    // portalHomeMapPath; WebP and regular thumbnails are recorded through separate
                    // calls.
                    if (File.Exists(portalHomeMapPath + "gravity-thumbs/" + PictureID.ToString() + @"/" + resizeType + @"/" + imgName))
                    {
                        if (createWebp)
                        {
                            GravityGalleryDB.InsertGravityWebpThumbCreated(PictureID, thumbWidth, thumbHeight, resizeImages);
                        }
                        else
                        {
                            GravityGalleryDB.InsertGravityThumbCreated(PictureID, thumbWidth, thumbHeight, resizeImages);
                        }
                    }
                }
                catch
                {
                }

            }
            else
            {
                // When the thumb already exists, its name is rebuilt from the source name rather
                // than read from disk, e.g. "photo.jpg" at 300x200 gives "photo-300-200.webp" with
                // createWebp set, else "photo-300-200.jpg".
                originalFilePath = originalFilePath.Substring(originalFilePath.LastIndexOf("/"));
                if (createWebp)
                {
                    imgName = Path.GetFileNameWithoutExtension(originalFilePath) + "-" + thumbWidth.ToString() + "-" + thumbHeight.ToString() + @".webp";
                }
                else
                {
                    imgName = Path.GetFileNameWithoutExtension(originalFilePath) + "-" + thumbWidth.ToString() + "-" + thumbHeight.ToString() + Path.GetExtension(originalFilePath);
                }
            }

            imgName = portalHomePath + "gravity-thumbs/" + PictureID.ToString() + @"/" + resizeType + @"/" + imgName;

            return imgName;
        }

        /// <summary>
        /// htmlTokenContainer is rewritten in place, and gravityGalleryInit is passed on to the
        /// HTML builder by reference.
        /// </summary>
        public static void ReplaceGravityGalleryToken(SettingsController.NewsModuleSettings CombinedNewsSettings, PermissionsController.Permissions Permissions, PortalSettings portalSettings, int TabId, int ModuleId, UserInfo userInfo, HttpRequest Request, Article openedArticle, ref string htmlTokenContainer, string localCode, bool EnableCommunityMode, ref string gravityGalleryInit, CropResizeMode cropResizeMode, bool inArticleList, bool disableSocialMediaBoxSharingButtons, bool createWebp)
        {
            // Nothing is built unless one of the three gallery markers appears.
            if (htmlTokenContainer.Contains("{gravitygallery:") || htmlTokenContainer.Contains("{/gravitygallery}") || htmlTokenContainer.Contains("{simplegallery:"))
            {
                string displayType = string.Empty;
                // The gallery HTML is built once from the whole container, even when only
                // gravitygallery tokens are present, and substituted for every "{simplegallery:"
                // marker; the builder also fills displayType.
                htmlTokenContainer = htmlTokenContainer.Replace("{simplegallery:", GravityHtmlOutput.CreateGravityGalleryHtml(htmlTokenContainer, CombinedNewsSettings, Permissions, portalSettings, TabId, ModuleId, userInfo, Request, openedArticle, localCode, EnableCommunityMode, false, 1, ref displayType, ref gravityGalleryInit, cropResizeMode, inArticleList, disableSocialMediaBoxSharingButtons, createWebp));

                // With no display type, RemovePartTokens clears the opening tokens and closing
                // tags are deleted; otherwise RemoveOnlyTokens is used and each closing tag
                // becomes the display type text.
                if (string.IsNullOrEmpty(displayType))
                {
                    StringHelpers.RemovePartTokens("{gravitygallery:", "}", ref htmlTokenContainer);
                    htmlTokenContainer = htmlTokenContainer.Replace("{/gravitygallery}", "");
                }
                else
                {
                    StringHelpers.RemoveOnlyTokens("{gravitygallery:", "}", ref htmlTokenContainer);
                    htmlTokenContainer = htmlTokenContainer.Replace("{/gravitygallery}", displayType);
                }
            }
        }
    }
}
