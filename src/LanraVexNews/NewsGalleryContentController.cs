using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using DotNetNuke.Common.Utilities;
using System.Web.Hosting;
using System.IO;
using Newtonsoft.Json;		

namespace EvriRen.Modules.LanraVexNews
{
    public class NewsGalleryContentController
    {
        public NewsGalleryContentController() {}

        #region "Gallery item path functions"

        /// <summary>
        /// Returns the file name of a gallery item: the picture file name for pictures, otherwise the embed url without its protocol
        /// </summary>
        /// <param name="pictureFileName">Full filename of the gallery item's picture</param>
        /// <param name="embedUrl">Embed url of the gallery item</param>
        /// <param name="mediaType">Type of the content (picture, audio, video, embed)</param>
        /// <returns>A string value representing the file name of the gallery item</returns>
        private static string GetGalleryPictureFolderNameBySecurityLevel(string pictureFileName, string embedUrl, string mediaType)
        {
            // Only "picture" returns the stored file name; every other media type returns the
            // embed url, which is empty when the item has no embed row.
            if (mediaType == "picture")
            {
                return pictureFileName;
            }
            if (embedUrl.Contains("://"))
            {
                embedUrl = embedUrl.Replace("https:", "");
                embedUrl = embedUrl.Replace("http:", "");
            }
            return embedUrl;
        }

        /// <summary>
        /// Define the relative path of gallery item thumbnail and creates the resized picture if it does not exist yet
        /// </summary>
        /// <param name="portalHomePath">Portal's home dir path</param>
        /// <param name="portalHomeMapPath">Portal's home dir physical path</param>
        /// <param name="moduleId">ID of the current module</param>
        /// <param name="articleId">ID of the current article</param>
        /// <param name="thumbnailUrl">Thumbnail url of the gallery item's picture</param>
        /// <param name="mediaType">Type of the content (picture, audio, video, embed)</param>
        /// <param name="fileName">Full filename of the gallery item</param>
        /// <param name="imageQuality">Percentage value of thumbnail image's compression ratio (allow to reduce image size)</param>
        /// <param name="cropMode">Crop mode parameter (enable to secure the right aspect ratio of the thumbnail)</param>
        /// <param name="createWebp">True flag value forces resizing/croping in Webp format, False flag value forces in JPEG format</param>
        /// <param name="webpImageQuality">The quality of the image in case where a Webp compression is generated</param>
        /// <returns>Relative thumbnail's path</returns>
        private static string CreatePictureFolderByWidthAndHeight(string portalHomePath, string portalHomeMapPath, int moduleId, int articleId, string thumbnailUrl, string mediaType, string fileName, int imageQuality, CropResizeMode cropMode, bool createWebp = false, int webpImageQuality = 95)
        {
            // Keeps only the text after the last '/'; with no '/' present LastIndexOf returns -1
            // and the whole url is kept.
            string thumbFileName = thumbnailUrl.Remove(0, thumbnailUrl.LastIndexOf("/") + 1);
            if (thumbFileName.Contains("~"))
            {
                thumbFileName = thumbFileName.Replace("~", string.Empty);
            }
            // The "embed-" prefix keeps an embed thumbnail's file name apart from a picture that
            // has the same name in the same article/module folder.
            if (mediaType == "embed")
            {
                thumbFileName = "embed-" + thumbFileName;
            }
            // The WebP branch returns this path with a .jpg extension, e.g. "photo.png" becomes
            // ".../12/345/photo.jpg"; the file produced by the resize call is expected to be found
            // under that name.
            string strImagePath = portalHomePath + "/" + articleId.ToString() + "/" + moduleId.ToString() + "/" + System.IO.Path.GetFileNameWithoutExtension(thumbFileName) + ".jpg";
            thumbFileName = portalHomePath + "/" + articleId.ToString() + "/" + moduleId.ToString() + "/" + thumbFileName;
            if (createWebp)
            {
                // A path containing "//" is taken as an external or malformed url, so no local
                // file is created and the path is returned unchanged.
                if (!strImagePath.Contains("//") && !System.IO.File.Exists(System.Web.Hosting.HostingEnvironment.MapPath(strImagePath)))
                {
                    // The target folder is portalHome/articleId/moduleId, the same two levels used
                    // to build both returned paths above.
                    if (!System.IO.Directory.Exists(portalHomeMapPath + "/" + articleId.ToString() + "/" + moduleId.ToString()))
                        System.IO.Directory.CreateDirectory(portalHomeMapPath + "/" + articleId.ToString() + "/" + moduleId.ToString());
                    // Resize failures are swallowed, so the path is returned even when no
                    // thumbnail file exists; callers get no signal that generation failed.
                    try
                    {
                        // Pictures are resized from their full file, while audio, video and embed
                        // items are resized from their thumbnail url because they have no picture
                        // file.
                        if (mediaType == "picture")
                        {
                            // The resize always targets 100x100 under the "full" size name.
                            NewsData.SmartResizeAndCropArticleWithSizeName(portalHomeMapPath, portalHomePath, System.Web.Hosting.HostingEnvironment.MapPath(EvriRen.Modules.LanraVexNews.GalleryIntegration.Common.MediaManipulation.GenerateRelativeMediaUrl(fileName.ToLowerInvariant(), portalHomePath)), 100, 100, articleId, moduleId, imageQuality, "full", cropMode, createWebp, webpImageQuality);
                        }
                        else
                        {
                            NewsData.SmartResizeAndCropArticleWithSizeName(portalHomeMapPath, portalHomePath, System.Web.Hosting.HostingEnvironment.MapPath(EvriRen.Modules.LanraVexNews.GalleryIntegration.Common.MediaManipulation.GenerateRelativeMediaUrl(thumbnailUrl.ToLowerInvariant(), portalHomePath)), 100, 100, articleId, moduleId, imageQuality, "full", cropMode, createWebp, webpImageQuality);
                        }
                    }
                    catch { }
                }
                return strImagePath;
            }
            else
            {
                // Same checks as the WebP branch, but the returned path keeps the thumbnail's
                // original extension.
                if (!thumbFileName.Contains("//") && !System.IO.File.Exists(System.Web.Hosting.HostingEnvironment.MapPath(thumbFileName)))
                {
                    if (!System.IO.Directory.Exists(portalHomeMapPath + "/" + articleId.ToString() + "/" + moduleId.ToString()))
                        System.IO.Directory.CreateDirectory(portalHomeMapPath + "/" + articleId.ToString() + "/" + moduleId.ToString());
                    try
                    {
                        if (mediaType == "picture")
                        {
                            NewsData.SmartResizeAndCropArticleWithSizeName(portalHomeMapPath, portalHomePath, System.Web.Hosting.HostingEnvironment.MapPath(EvriRen.Modules.LanraVexNews.GalleryIntegration.Common.MediaManipulation.GenerateRelativeMediaUrl(fileName.ToLowerInvariant(), portalHomePath)), 100, 100, articleId, moduleId, imageQuality, "full", cropMode, false, 95);

                        }
                        else
                        {
                            NewsData.SmartResizeAndCropArticleWithSizeName(portalHomeMapPath, portalHomePath, System.Web.Hosting.HostingEnvironment.MapPath(EvriRen.Modules.LanraVexNews.GalleryIntegration.Common.MediaManipulation.GenerateRelativeMediaUrl(thumbnailUrl.ToLowerInvariant(), portalHomePath)), 100, 100, articleId, moduleId, imageQuality, "full", cropMode, false, 95);
                        }
                    }
                    catch { }
                }
                return thumbFileName;
            }
        }

        #endregion

        /// <summary>
        /// Return a ArticleGalleryCount structure containing related gallery count and gallery id of an article
        /// </summary>
        /// <param name="portalid">The portalId of the current portal</param>
        /// <param name="articleId">The articleid of the article for which the gallery should be checked</param>
        /// <returns>An ArticleGalleryCount object containing the count of galleries (GaleriesCount) and the gallery id (GalleryID) connected to the article. The data is cached. The key is NewsGalleryContentController-ArticleGalleryCount-(portalid)-(articleid)</returns>
        public static ArticleGalleryCount CountArticleGaleries(int portalid, int articleId)
        {
            // The key ends with "-" and includes the portal id, although the query itself filters
            // only by article.
            string cacheKey = "NewsGalleryContentController-ArticleGalleryCount-" + portalid + "-" + articleId + "-";
            ArticleGalleryCount result = (ArticleGalleryCount)DataCache.GetCache(cacheKey);
            if (result == null) //check if data is cached
            {
                using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    string query = @"SELECT " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + @"nwb_gallery2article.[GalleryID], COUNT(" + QuasaRiaConnectionManager.GetOwnerAndQualifier() + @"nwb_gallery2article.[GalleryID]) OVER () AS [Count] FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + @"nwb_gallery2article INNER JOIN " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + @"nwb_galleries ON " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + @"nwb_gallery2article.[GalleryID]=" + QuasaRiaConnectionManager.GetOwnerAndQualifier() + @"nwb_galleries.[GalleryID] WHERE " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + @"nwb_gallery2article.[ArticleID] = @ArticleID GROUP BY " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + @"nwb_gallery2article.[GalleryID] ";
                    using (SqlCommand command = new SqlCommand(query, cn))
                    {
                        command.Parameters.Add("@ArticleID", SqlDbType.Int).Value = articleId;
                        // Each row is one gallery of the article and its Count, taken over all the
                        // groups, is the number of the article's galleries; SingleRow reads the first.
                        using (SqlDataReader rdr = command.ExecuteReader(CommandBehavior.SingleRow))
                        {
                            if (rdr.HasRows)
                            {
                                rdr.Read();
                                result = new ArticleGalleryCount { GaleriesCount = Convert.ToInt32(rdr["Count"]), GalleryID = Convert.ToInt32(rdr["GalleryID"]) };
                            }
                        }
                    }
                }
                // A null result (article with no gallery) is passed to the cache as well, so
                // callers must handle null.
                edsCacheManager.SetCache(cacheKey, result);
            }

            return result;
        }
        /// <summary>
        /// Return the content of the gallery based on parameters or returns it from cache if available
        /// </summary>
        /// <param name="portalId">The portalId of the current portal</param>
        /// <param name="articleId">The articleid of the article for which the gallery should be checked</param>
        /// <param name="localeCode">The current language shortcode</param>
        /// <param name="galleryType">The GalleryType</param>
        /// <returns>A dataset</returns>
        public static DataSet GetArticleGalleriesContent(int portalId, int articleId, string localeCode, string galleryType)
        {
            // Every parameter is part of the key, so each portal, gallery type, article and locale
            // is cached separately; galleryType is not used in the query.
            string cacheKey = "NewsGalleryContentController-ArticleGalleryContent-" + portalId + "-" + galleryType + "-" + articleId + "-" + localeCode;
            DataSet result = (DataSet)DataCache.GetCache(cacheKey);
            if (result == null) //check if data is cached
            {
                string owner = QuasaRiaConnectionManager.GetOwnerAndQualifier();
                using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    result = new DataSet();
                    // The audio and video LEFT JOINs can repeat a content row once per linked
                    // audio or video record.
                    string query = @"SELECT " + owner + "nwb_galleries.[GalleryTitle], " + owner + @"nwb_galleries.[GalleryLightbox], " + owner + @"nwb_galleries.[GalleryLightbox], " + owner + @"nwb_gallery2article.[GalleryVisibility], " + owner + @"nwb_gallery2article.[GalleryOrder], " + owner + @"nwb_galleries.[GalleryOptions], " + owner + @"nwb_galleries.[AutosliderInterval], " + owner + @"nwb_gallerycontent.[ContentID], " + owner + @"nwb_gallerycontent.[PictureID], " + owner + @"nwb_gallerycontent.[CaptionText], " + owner + @"nwb_gallerycontent.[ContentTitle], " + owner + @"nwb_gallerycontent.[ContentDescription], " + owner + @"nwb_gallerycontent.[MediaType], " + owner + @"nwb_gallerycontent.[LocaleCode], " + owner + @"nwb_cpicturestore.[PictureTitle], " + owner + @"nwb_cpicturestore.[PictureDescription], " + owner + @"nwb_cpicturestore.[PictureUrl], " + owner + @"nwb_cpicturestore.[PictureThumbnailUrl], " + owner + @"nwb_cpicturestore.[UseripUploaded], " + owner + @"nwb_cpicturestore.[UploaderUserID], " + owner + @"nwb_cpicturestore.[IsArticlePicture], " + owner + @"nwb_gallerycontent.[GalleryID] FROM " + owner + @"nwb_galleries INNER JOIN " + owner + @"nwb_gallery2article ON " + owner + @"nwb_galleries.[GalleryID]=" + owner + @"nwb_gallery2article.[GalleryID] INNER JOIN " + owner + @"nwb_gallerycontent ON " + owner + @"nwb_galleries.[GalleryID]=" + owner + @"nwb_gallerycontent.[GalleryID] LEFT JOIN " + owner + @"nwb_cpicturestore ON " + owner + @"nwb_gallerycontent.[PictureID]=" + owner + @"nwb_cpicturestore.[PictureID] LEFT JOIN " + owner + @"nwb_gallery2audio ON " + owner + @"nwb_galleries.[GalleryID]=" + owner + @"nwb_gallery2audio.[GalleryID] LEFT JOIN " + owner + @"nwb_audios ON " + owner + @"nwb_gallery2audio.AudioID=" + owner + @"nwb_audios.AudioID LEFT JOIN " + owner + @"nwb_gallery2video ON " + owner + @"nwb_galleries.[GalleryID]=" + owner + @"nwb_gallery2video.[GalleryID] LEFT JOIN " + owner + @"nwb_videos ON " + owner + "nwb_gallery2video.VideoID=" + owner + "nwb_videos.VideoID WHERE " + owner + @"nwb_gallery2article.[ArticleID]=@ArticleID AND " + owner + @"nwb_gallerycontent.[LocaleCode]=@LocaleCode ORDER BY " + owner + @"nwb_gallery2article.[GalleryOrder]";
                    using (SqlCommand command = new SqlCommand(query, cn))
                    {
                        command.Parameters.Add("@ArticleID", SqlDbType.Int).Value = articleId;
                        // Locale codes longer than 6 characters are truncated by the parameter
                        // size and will not match.
                        command.Parameters.Add("@LocaleCode", SqlDbType.NVarChar, 6).Value = localeCode;
                        SqlDataAdapter da = new SqlDataAdapter(command);
                        da.Fill(result, "GalleryContent");
                    }
                }
                edsCacheManager.SetCache(cacheKey, result);
            }
            return result;
        }

        #region "New version of JQuery galleries - Content count and display architecture - Included compatibility with Lightbox integration galleries"
        /// <summary>
        /// Return a GalleryContentExists structure containing boolean properties determining if each media type of a given galleries of an article have at least one content
        /// </summary>
        /// <returns>A GalleryContentExists object. Fields are: HasContent (a boolean value indicating that at least one content exists), HasPicture (a boolean value indicating that at least one picture content exists), HasAudio (a boolean value indicating that at least one audio content exists), HasVideo (a boolean value indicating that at least one video content exists) and GalleryLightbox (the lightbox setting of the article's first gallery). The data is cached. The key is EasyDNNNews-ArticleGalleryContentCount-(PortalID)-(ArticleID)-(ModuleID)-(GalleryDisplayData) </returns>
        /// <param name="PortalID">The current portal ID</param>
        /// <param name="ModuleID">The current module ID</param>
        /// <param name="ArticleID">The current article ID</param>
        /// <param name="GalleryDisplayData">A string value that can be article, any or another value (gallery associated with an article model)</param>
        public static GalleryContentExists ArticleGalleriesHasAtLeastOneContent(int PortalID, int ModuleID, int ArticleID, string GalleryDisplayData)
        {
            // The key carries GalleryDisplayData, so "article", "any" and other values are cached
            // apart even though "any" and the default build identical SQL.
            string cacheKey = "EasyDNNNews-ArticleGalleryContentCount-" + PortalID + "-" + ArticleID + "-" + ModuleID + "-" + GalleryDisplayData;
            GalleryContentExists result = (GalleryContentExists)DataCache.GetCache(cacheKey);
            if (result == null) //check if data is cached
            {
                string owner = QuasaRiaConnectionManager.GetOwnerAndQualifier();

                //define count logic according gallery display data parameter
                string countLogic = string.Empty;
                // "article" counts content of galleries linked to this article; every other value
                // counts all content of this portal and module.
                switch (GalleryDisplayData)
                {
                    case "article":
                        countLogic = "nwb_gallery2article ON " + owner + "nwb_gallerycontent.GalleryID=" + owner + "nwb_gallery2article.GalleryID WHERE " + owner + "nwb_gallery2article.ArticleID=@ArticleID";
                        break;
                    case "any":
                        countLogic = "nwb_galleries ON " + owner + "nwb_gallerycontent.GalleryID=" + owner + "nwb_galleries.GalleryID WHERE " + owner + "nwb_galleries.PortalID=@PortalID AND " + owner + "nwb_galleries.ModuleID=@ModuleID";
                        break;
                    default:
                        countLogic = "nwb_galleries ON " + owner + "nwb_gallerycontent.GalleryID=" + owner + "nwb_galleries.GalleryID WHERE " + owner + "nwb_galleries.PortalID=@PortalID AND " + owner + "nwb_galleries.ModuleID=@ModuleID";
                        break;
                }

                // The outer query returns one row per gallery of the portal and module, each
                // repeating the same subquery values; only the first row is read.
                string countQuery = "SELECT " + owner + "nwb_galleries.[GalleryID], " + 
                                    "(SELECT COUNT(" + owner + "nwb_gallerycontent.[GalleryID]) FROM " + owner + "nwb_gallerycontent INNER JOIN " + owner + countLogic + " AND MediaType='picture') AS [CountPictures], " + 
                                    "(SELECT COUNT(" + owner + "nwb_gallerycontent.[GalleryID]) FROM " + owner + "nwb_gallerycontent INNER JOIN " + owner + countLogic + " AND MediaType='audio') AS [CountAudios], " + 
                                    "(SELECT COUNT(" + owner + "nwb_gallerycontent.[GalleryID]) FROM " + owner + "nwb_gallerycontent INNER JOIN " + owner + countLogic + " AND MediaType='video') AS [CountVideos], " + 
                                    "(SELECT COUNT(" + owner + "nwb_gallerycontent.[GalleryID]) FROM " + owner + "nwb_gallerycontent INNER JOIN " + owner + "nwb_gallery2article ON " + owner + "nwb_gallerycontent.GalleryID=" + owner + "nwb_gallery2article.GalleryID WHERE " + owner + "nwb_gallery2article.ArticleID=@ArticleID) AS [ContentCount], " +
                                    @"ArticleGalleryLightbox = (SELECT " + owner + @"nwb_galleries.[GalleryLightbox] FROM " + owner + @"nwb_galleries INNER JOIN " + owner + @"nwb_gallery2article ON " + owner + @"nwb_galleries.[GalleryID]=" + owner + @"nwb_gallery2article.[GalleryID] WHERE " + owner + @"nwb_gallery2article.[ArticleID] = @ArticleID AND " + owner + @"nwb_gallery2article.[GalleryOrder] = 1) FROM " + owner + "nwb_galleries WHERE " + owner + "nwb_galleries.PortalID=@PortalID AND " + owner + "nwb_galleries.ModuleID=@ModuleID";
                using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand command = new SqlCommand(countQuery, cn))
                    {
                        command.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                        command.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                        command.Parameters.Add("@ArticleID", SqlDbType.Int).Value = ArticleID;
                        command.Parameters.Add("@GalleryDisplayData", SqlDbType.NVarChar, 50).Value = GalleryDisplayData;

                        using (SqlDataReader rdr = command.ExecuteReader(CommandBehavior.SingleRow))
                        {
                            // When the portal and module have no galleries, no row is returned and
                            // null is cached and returned.
                            if (rdr.HasRows)
                            {
                                rdr.Read();
                                result = new GalleryContentExists()
                                {
                                    HasContent = Convert.ToBoolean(rdr["ContentCount"]),
                                    HasPicture = Convert.ToBoolean(rdr["CountPictures"]),
                                    HasAudio = Convert.ToBoolean(rdr["CountAudios"]),
                                    HasVideo = Convert.ToBoolean(rdr["CountVideos"]),
                                    GalleryLightbox = rdr["ArticleGalleryLightbox"] != DBNull.Value ? Convert.ToByte(rdr["ArticleGalleryLightbox"]) : (byte)0
                                };
                            }
                        }
                    }
                }
                edsCacheManager.SetCache(cacheKey, result);
            }
            return result;
        }

        public static int CountArticleGalleriesContentByMediaType(int portalId, int articleId, string mediatype)
        {
            // This key prefix is shared with GetArticleGalleriesContentByMediaType, which appends
            // more segments, so the two keys do not collide in normal use.
            string cacheKey = "NewsGalleryContentController-ArticleGalleryContent-" + portalId + "-" + articleId + "-" + mediatype;
            int? result = (int?)DataCache.GetCache(cacheKey);
            if (result == null) //check if data is cached
            {
                using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    string owner = QuasaRiaConnectionManager.GetOwnerAndQualifier();
                    string query = "SELECT COUNT(" + owner + "nwb_gallerycontent.[ContentID]) FROM " + owner + "nwb_gallerycontent INNER JOIN " + owner + "nwb_gallery2article ON " + owner + "nwb_gallerycontent.[GalleryID]=" + owner + "nwb_gallery2article.[GalleryID] " +
                    "WHERE " + owner + "nwb_gallery2article.[ArticleID]=@ArticleID AND " + owner + "nwb_gallerycontent.[MediaType] = @MediaType";
                    using (SqlCommand command = new SqlCommand(query, cn))
                    {
                        command.Parameters.Add("@ArticleID", SqlDbType.Int).Value = articleId;
                        command.Parameters.Add("@MediaType", SqlDbType.NVarChar, 25).Value = mediatype;
                        // COUNT always yields one int row, so the cast does not meet NULL.
                        result = (int)command.ExecuteScalar();
                        // Zero is cached too, as a boxed int, so an article without that media
                        // type is not queried again until the cache entry expires.
                        edsCacheManager.SetCache(cacheKey, result);
                    }
                }
            }
            return result.Value;
        }

        /// <summary>
        /// Create a new DataSet with a given set of parameters from a given article gallery
        /// </summary>
        /// <returns>A dataset</returns>
        /// <param name="portalId">The portalId of the current portal</param>
        /// <param name="articleId">The articleId of the current article</param>
        /// <param name="from">The from dataset limit</param>
        /// <param name="to">The to dataset limit</param>
        /// <param name="localeCode">The current language shorcode</param>        
        /// <param name="mediaType">The string with the media type (picture, audio, video, embed) </param>        
        public static DataSet GetArticleGalleriesContentByMediaType(int portalId, int articleId, int from, int to, string localeCode, string mediaType)
        {
            // from and to appear in the key directly next to one another; mediaType and localeCode
            // are joined without a separator, so different pairs that concatenate to the same text
            // share one cache entry.
            string cacheKey = "NewsGalleryContentController-ArticleGalleryContent-" + portalId + "-" + articleId + "-" + from + "-" + to + "-" + mediaType + localeCode;
            DataSet result = (DataSet)DataCache.GetCache(cacheKey);
            // A cached DataSet is returned as the same instance to every caller, so callers must
            // not modify its tables.
            if (result != null)
                return result;

            using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
            {
                string owner = QuasaRiaConnectionManager.GetOwnerAndQualifier();
                result = new DataSet();
                // The row filter keys on both ContentID (compared with @From/@To) and RowNumber
                // (compared with @To), so from and to act as content ids and as row positions at
                // once; callers must pass values that suit both readings.
                string query = @"DECLARE @RowNumber AS INT;WITH Characters AS (SELECT " + owner + "nwb_galleries.[GalleryTitle], " + owner + "nwb_gallery2article.[GalleryVisibility], " + owner + "nwb_gallery2article.[GalleryOrder], " + owner + "nwb_cpicturestore.[PictureID]," + owner + "nwb_galleries.[GalleryName], " + owner + "nwb_galleries.[GalleryOptions], " + owner + "nwb_galleries.[AutosliderInterval], " + owner + "nwb_galleries.GalleryLightbox, " + owner + "nwb_gallerycontent.[MediaType], " + owner + "nwb_gallerycontent.[GalleryID], " + owner + "nwb_gallery2article.[GalleryOptions], " + owner + "nwb_galleries.VideoID, " + owner + "nwb_galleries.AudioID, " + owner + "nwb_gallerycontent.EmbedCollectionID, " + owner + @"_submittedinput.[InputUrl] AS [ShortEmbedUrl], " + owner + "nwb_embedcollection.[SmallEmbedUrl], " + owner + "nwb_embedcollection.[MediumEmbedUrl]," + owner + "nwb_embedcollection.[LargeEmbedUrl], " + owner + "nwb_embedcollection.[CustomEmbedUrl]," + owner + "_submittedinput.[Info], " + owner + "nwb_gallerycontent.[ContentID], " + owner + "nwb_gallerycontent.[LocaleCode], " + owner + "nwb_cpicturestore.[PictureTitle], " + owner + "nwb_cpicturestore.[PictureDescription], " + owner + "nwb_cpicturestore.[PictureUrl] AS [FileName], " + owner + "nwb_cpicturestore.[PictureThumbnailUrl], " + owner + "nwb_cpicturestore.[UseripUploaded]," + owner + "nwb_gallerycontent.[ContentTitle]," + owner + "nwb_gallerycontent.[ContentDescription]," + owner + "nwb_cpicturestore.[UploaderUserID], " + owner + "nwb_videos.FlvVideoUrl AS [ImageUrl], " + owner + "nwb_gallerycontent.[ModuleID], " + owner + "nwb_gallerycontent.[ArticleID],ROW_NUMBER() OVER (ORDER BY " + owner + "nwb_gallerycontent.[ContentID] ASC) AS [RowNumber],MIN(" + owner + "nwb_gallerycontent.[ContentID]) AS [MaxRowIdent] ,COUNT(" + owner + "nwb_gallerycontent.[ContentID]) AS [TotalRows] FROM " + owner + "nwb_galleries INNER JOIN " + owner + "nwb_gallery2article ON " + owner + "nwb_galleries.[GalleryID]=" + owner + "nwb_gallery2article.[GalleryID] " +
                    "INNER JOIN " + owner + "nwb_gallerycontent ON " + owner + "nwb_galleries.[GalleryID]=" + owner + "nwb_gallerycontent.[GalleryID] " +
                    "LEFT JOIN " + owner + "nwb_cpicturestore ON " + owner + "nwb_gallerycontent.[PictureID]=" + owner + "nwb_cpicturestore.[PictureID] " +
                    "LEFT JOIN " + owner + "nwb_gallery2audio ON " + owner + "nwb_galleries.[GalleryID]=" + owner + "nwb_gallery2audio.[GalleryID] " +
                    "LEFT JOIN " + owner + "nwb_audios ON " + owner + "nwb_gallery2audio.AudioID=" + owner + "nwb_audios.AudioID " +
                    "LEFT JOIN " + owner + "nwb_gallery2video ON " + owner + "nwb_galleries.[GalleryID]=" + owner + "nwb_gallery2video.[GalleryID] " +
                    "LEFT JOIN " + owner + "nwb_videos ON " + owner + "nwb_gallery2video.VideoID=" + owner + "nwb_videos.VideoID " +
                    "LEFT JOIN " + owner + "nwb_embedcollection ON " + owner + "nwb_galleries.[GalleryID]=" + owner + "nwb_gallerycontent.[GalleryID] LEFT JOIN " + owner + "_submittedinput ON " + owner + "nwb_gallerycontent.[EmbedCollectionID]=" + owner + "_submittedinput.[ItemID] " +
                    "WHERE " + owner + "nwb_gallery2article.[ArticleID]=@ArticleID AND " + owner + "nwb_gallerycontent.[LocaleCode]=@LocaleCode AND " + owner + "nwb_gallerycontent.[MediaType] = @MediaType)" +
                    "SELECT [GalleryTitle], [GalleryOrder], [GalleryOptions], [PictureID], [GalleryName], [AutosliderInterval], GalleryLightbox, [MediaType] , [GalleryID] ,[GalleryOptions], VideoID, AudioID,EmbedCollectionID, CASE WHEN ShortEmbedUrl LIKE '%youtube.com%' THEN ShortEmbedUrl WHEN ShortEmbedUrl LIKE 'http://youtu.be/%' THEN 'https://www.youtube.com/embed/' + SUBSTRING(ShortEmbedUrl,17,11)  ELSE ShortEmbedUrl END AS [ShortEmbedUrl], CASE WHEN SmallEmbedUrl <> '' THEN SmallEmbedUrl WHEN SmallEmbedUrl = '' AND MediumEmbedUrl <> '' THEN MediumEmbedUrl  WHEN SmallEmbedUrl = '' AND MediumEmbedUrl = '' AND LargeEmbedUrl <> '' THEN LargeEmbedUrl ELSE CustomEmbedUrl END AS [ImageUrl], Info,  [ContentTitle], [ContentDescription], [ContentID], [LocaleCode], [PictureTitle], [PictureDescription], [FileName], [PictureThumbnailUrl], [UseripUploaded], [UploaderUserID], [ModuleID], [ArticleID], ISNULL([TotalRows],0) AS [TotalRows], ISNULL([MaxRowIdent],0) AS [MaxRowIdent] FROM Characters WHERE ((ContentID >= @From AND ContentID <= @To AND RowNumber < @To) OR (ContentID >= @From AND RowNumber = @To AND RowNumber = TotalRows) OR (RowNumber = (SELECT MIN(RowNumber) FROM Characters WHERE ContentID >= @From) AND @To > TotalRows AND (RowNumber + ((RowNumber - @To) * -1) + 1) = TotalRows) OR (RowNumber = (SELECT MIN(RowNumber) FROM Characters WHERE ContentID >= @From) AND (RowNumber + ((RowNumber - @To) * -1) + 1) >= @To) OR (ContentID >= @From AND RowNumber <= @To+1 AND RowNumber > @To-1 AND @To <= TotalRows) OR (ContentID >= @From AND RowNumber = @To)) ORDER BY [GalleryOrder];SELECT @RowNumber";
                using (SqlCommand command = new SqlCommand(query, cn))
                {
                    command.Parameters.Add("@ArticleID", SqlDbType.Int).Value = articleId;
                    command.Parameters.Add("@From", SqlDbType.Int).Value = from;
                    command.Parameters.Add("@To", SqlDbType.Int).Value = to;
                    command.Parameters.Add("@LocaleCode", SqlDbType.NVarChar, 6).Value = localeCode;
                    command.Parameters.Add("@MediaType", SqlDbType.NVarChar, 25).Value = mediaType;
                    SqlDataAdapter da = new SqlDataAdapter(command);
                    da.Fill(result, "GalleryContent");
                }
                edsCacheManager.SetCache(cacheKey, result);
            }
            return result;
        }
        #endregion

        #region "Gallery manipulation functions"
        /// <summary>
        /// Deletes all galleries from the article
        /// </summary>
        /// <param name="ArticleID">The articleid of the article</param>
        public static void DeleteArticleGalleries(int ArticleID)
        {
            // Removes only the article-to-gallery links; the galleries and their content rows
            // stay.
            using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
            {
                SqlCommand command = new SqlCommand(@"DELETE FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "nwb_gallery2article WHERE ArticleID = @ArticleID", cn);
                command.Parameters.Add("@ArticleID", SqlDbType.Int).Value = ArticleID;
                command.ExecuteNonQuery();
                command.Dispose();
            }
        }

        /// <summary>
        /// Adds a gallery to an article
        /// </summary>
        /// <param name="ArticleID">The articleid of the article</param>
        /// <param name="GalleryID">The galleryid of the gallery</param>
        public static void AddGalleryToArticle(int ArticleID, int GalleryID)
        {
            string owner = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            try
            {
                using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // GalleryOrder is MAX+1 across the whole table, not per article; with an empty
                    // table ISNULL gives 1, so the first row gets order 2.
                    SqlCommand command = new SqlCommand(@"INSERT INTO " + owner + @"nwb_gallery2article(ArticleID, GalleryID, GalleryVisibility, GalleryOrder) VALUES (@ArticleID, @GalleryID, 1, (SELECT ISNULL(MAX(GalleryOrder),1) +1 FROM " + owner + @"nwb_gallery2article))", cn);
                    command.Parameters.Add("@ArticleID", SqlDbType.Int).Value = ArticleID;
                    command.Parameters.Add("@GalleryID", SqlDbType.Int).Value = GalleryID;
                    command.ExecuteNonQuery();
                    command.Dispose();
                }
            }
            catch { }
        }

        /// <summary>
        /// Gets the galleries connected to an article
        /// </summary>
        /// <param name="ArticleID">The articleid of the article</param>
        /// <returns>A list containing records connecting galleries and articles - the db table is: nwb_gallery2article</returns>
        public static List<ArticleIntegratedGallery> GetArticleGaleriesForEditArticle(int ArticleID)
        {
            string owner = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            var articleIntegratedGalleries = new List<ArticleIntegratedGallery>();
            using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
            {
                string query = @"SELECT " + owner + "nwb_gallery2article.ArticleID, " + owner + "nwb_gallery2article.GalleryID, " + owner + "nwb_galleries.GalleryName FROM " + owner + "nwb_gallery2article INNER JOIN " + owner + "nwb_galleries ON " + owner + "nwb_gallery2article.GalleryID=" + owner + "nwb_galleries.GalleryID WHERE ArticleID=@ArticleID ORDER BY " + owner + "nwb_gallery2article.GalleryOrder";
                SqlCommand command = new SqlCommand(query, cn);
                command.Parameters.Add("@ArticleID", SqlDbType.Int).Value = ArticleID;
                SqlDataAdapter da = new SqlDataAdapter(command);
                using (SqlDataReader rdr = command.ExecuteReader())
                {
                    if (rdr.HasRows)
                    {
                        while (rdr.Read())
                        {
                            var articleIntegratedGallery = new ArticleIntegratedGallery();
                            articleIntegratedGallery.ArticleID = (int)rdr["ArticleID"];
                            articleIntegratedGallery.GalleryID = (int)rdr["GalleryID"];
                            articleIntegratedGallery.GalleryName = (string)rdr["GalleryName"];
                            articleIntegratedGalleries.Add(articleIntegratedGallery);
                        }
                    }
                }
                command.Dispose();
            }
            return articleIntegratedGalleries;
        }

        /// <summary>
        /// Get the gallery content as list
        /// </summary>
        /// <returns>A list containing GalleryMedia objects</returns>
        /// <param name="portalId">The portalId of the current portal</param>
        /// <param name="portalHomePath">Portal's home dir path</param>
        /// <param name="portalHomeMapPath">Portal's home dir path</param>
        /// <param name="moduleId">The moduleId of the current module</param>
        /// <param name="articleId">The articleid of the article</param>
        /// <param name="galleryId">The glalleryId of the article</param>
        /// <param name="localeCode">The current language shortcode</param>
        /// <param name="jpegQuality">Image quality for generating resized JPG</param>
        /// <param name="cropResizeMode">Crop resize library enumeration</param>
        /// <param name="createWebp">True flag value forces resizing/croping in Webp format, False flag value forces in JPEG format</param>       
        /// <param name="webpImageQuality">The quality of the image in case where a Webp compression is generated</param>       
        public static List<GalleryMedia> GetArticleGalleryContent(int portalId, string portalHomePath, string portalHomeMapPath, int moduleId, int articleId, int galleryId, string localeCode, int jpegQuality, CropResizeMode cropResizeMode, bool createWebp, int webpImageQuality = 95)
        {
            // The key includes galleryId, so each gallery of the same article, module, format and
            // locale is cached apart.
            string cacheKey = "NEDNG-ArticleGalleryContent-" + portalId + "-" + articleId + "-" + galleryId + "-" + moduleId.ToString() + "-" + createWebp.ToString().ToLowerInvariant() + "-" + localeCode;
            List<GalleryMedia> result = (List<GalleryMedia>)DataCache.GetCache(cacheKey);
            if (result == null)
            {
                result = new List<GalleryMedia>();
                string owner = QuasaRiaConnectionManager.GetOwnerAndQualifier();
                // Null properties are left out of the share JSON.
                var jSettings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };
                using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    string query = @"SELECT " + owner + "nwb_cpicturestore.[PictureID], " + owner + "nwb_cpicturestore.[UploaderUserID], " + owner + "nwb_cpicturestore.[PictureUrl], " + owner + "nwb_cpicturestore.[PictureThumbnailUrl], " + owner + @"nwb_gallerycontent.[ContentTitle], " + owner + "nwb_gallerycontent.[ContentDescription], " + owner + "nwb_gallerycontent.[MediaType], " + owner + "nwb_gallerycontent.[GalleryID], " + owner + @"nwb_audios.PreviewImageUrl, " + owner + @"nwb_videos.FlvVideoUrl, " + owner + "nwb_embedcollection.[SmallEmbedUrl], " + owner + @"_submittedinput.InputUrl AS [ShortEmbedUrl], " + owner + @"_submittedinput.Info FROM " + owner + "nwb_gallery2article INNER JOIN " + owner + "nwb_galleries ON " + owner + "nwb_gallery2article.[GalleryID]=" + owner + "nwb_galleries.[GalleryID] INNER JOIN " + owner + "nwb_gallerycontent ON " + owner + "nwb_galleries.[GalleryID]=" + owner + "nwb_gallerycontent.[GalleryID] LEFT JOIN " + owner + "nwb_cpicturestore ON " + owner + "nwb_gallerycontent.[PictureID]=" + owner + "nwb_cpicturestore.[PictureID] LEFT JOIN " + owner + "nwb_gallery2audio ON " + owner + "nwb_galleries.[GalleryID]=" + owner + "nwb_gallery2audio.[GalleryID] LEFT JOIN " + owner + "nwb_audios ON " + owner + "nwb_gallery2audio.AudioID=" + owner + "nwb_audios.AudioID LEFT JOIN " + owner + "nwb_gallery2video ON " + owner + "nwb_galleries.[GalleryID]=" + owner + "nwb_gallery2video.[GalleryID] LEFT JOIN " + owner + "nwb_videos ON " + owner + "nwb_gallery2video.VideoID=" + owner + "nwb_videos.VideoID LEFT JOIN " + owner + "nwb_embedcollection ON " + owner + "nwb_gallerycontent.[EmbedCollectionID]=" + owner + "nwb_embedcollection.EmbedCollectionID  LEFT JOIN " + owner + "_submittedinput ON " + owner + "nwb_embedcollection.[EmbedCollectionID]=" + owner + "_submittedinput.ItemID  WHERE " + owner + "nwb_gallery2article.[ArticleID]=@ArticleID AND " + owner + "nwb_gallery2article.[GalleryID] = @GalleryID AND " + owner + "nwb_gallerycontent.[LocaleCode]=@LocaleCode ORDER BY " + owner + "nwb_gallery2article.[GalleryOrder]";
                    SqlCommand command = new SqlCommand(query, cn);
                    command.Parameters.Add("@ArticleID", SqlDbType.Int).Value = articleId;
                    command.Parameters.Add("@GalleryID", SqlDbType.Int).Value = galleryId;
                    command.Parameters.Add("@LocaleCode", SqlDbType.NVarChar, 20).Value = localeCode;
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                var galleryMediaInstance = new GalleryMedia();
                                // PictureID, UploaderUserID, PictureUrl and PictureThumbnailUrl
                                // come from a LEFT JOIN, so an item without a picture row keeps
                                // 0 and empty strings for them.
                                if (reader["PictureID"] != System.DBNull.Value)
                                    galleryMediaInstance.PictureID = (int)reader["PictureID"];
                                if (reader["UploaderUserID"] != System.DBNull.Value)
                                    galleryMediaInstance.UploaderUserID = (int)reader["UploaderUserID"];
                                galleryMediaInstance.FileName = Convert.ToString(reader["PictureUrl"]);
                                if (reader["ContentTitle"] != System.DBNull.Value)
                                    galleryMediaInstance.Title = (string)reader["ContentTitle"];
                                if (reader["ContentDescription"] != System.DBNull.Value)
                                    galleryMediaInstance.Description = (string)reader["ContentDescription"];
                                galleryMediaInstance.MediaType = (string)reader["MediaType"];
                                if (reader["GalleryID"] != System.DBNull.Value)
                                    galleryMediaInstance.GalleryID = (int)reader["GalleryID"];
                                if (reader["ShortEmbedUrl"] != System.DBNull.Value)
                                    galleryMediaInstance.ShortEmbedUrl = (string)reader["ShortEmbedUrl"];
                                if (reader["Info"] != System.DBNull.Value)
                                    galleryMediaInstance.Info = (string)reader["Info"];
                                if (reader["SmallEmbedUrl"] != System.DBNull.Value)
                                    galleryMediaInstance.ImageUrl = (string)reader["SmallEmbedUrl"];

                                // Overwrites the FileName set above: for non-picture items it
                                // becomes the embed url without its scheme.
                                galleryMediaInstance.FileName = GetGalleryPictureFolderNameBySecurityLevel(Convert.ToString(reader["PictureUrl"]), galleryMediaInstance.ShortEmbedUrl, galleryMediaInstance.MediaType);
                                if (createWebp)
                                {
                                    galleryMediaInstance.ThumbUrl = CreatePictureFolderByWidthAndHeight(portalHomePath, portalHomeMapPath, moduleId, articleId, Convert.ToString(reader["PictureThumbnailUrl"]), galleryMediaInstance.MediaType, galleryMediaInstance.FileName, jpegQuality, cropResizeMode, createWebp, webpImageQuality);
                                }
                                else
                                {
                                    galleryMediaInstance.ThumbUrl = CreatePictureFolderByWidthAndHeight(portalHomePath, portalHomeMapPath, moduleId, articleId, Convert.ToString(reader["PictureThumbnailUrl"]), galleryMediaInstance.MediaType, galleryMediaInstance.FileName, jpegQuality, cropResizeMode, false, 95);
                                }
                                EvriRen.Modules.LanraVexNews.SocialMediaBoxLite.Item smbi = SocialMediaBoxLiteController.GenerateSmbLightItem(galleryMediaInstance, true, true, "", portalHomePath);
                                // The serialized JSON has its single quotes turned into &#39; so
                                // it can be written inside a single-quoted HTML attribute.
                                galleryMediaInstance.SmbData = JsonConvert.SerializeObject(smbi, Formatting.None, jSettings).Replace("#@64;", "&#64;").Replace("'", "&#39;");
                    
                                result.Add(galleryMediaInstance);
                            }
                        }
                        command.Dispose();
                    }
                }
                edsCacheManager.SetCache(cacheKey, result);
            }
            return result;
        }

        #region "Admin UI"

        /// <summary>
        /// Gets the gallery content as list
        /// </summary>
        /// <returns>A list containing ArticleIntegratedGallery objects</returns>
        /// <param name="ArticleID">The articleid</param>
        /// <param name="GalleryID">The galleryid</param>
        public static List<ArticleIntegratedGallery> GetArticleGalerieForEditArticle(int ArticleID, int GalleryID)
        {
            string owner = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            var articleIntegratedGalleries = new List<ArticleIntegratedGallery>();
            using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
            {
                // Returns the link of the given gallery to the article, if there is one.
                string query = @"SELECT " + owner + "nwb_gallery2article.ArticleID, " + owner + "nwb_gallery2article.GalleryID, " + owner + "nwb_galleries.GalleryName FROM " + owner + "nwb_gallery2article INNER JOIN " + owner + "nwb_galleries ON " + owner + "nwb_gallery2article.GalleryID=" + owner + "nwb_galleries.GalleryID WHERE ArticleID=@ArticleID AND " + owner + "nwb_gallery2article.GalleryID=@GalleryID ORDER BY " + owner + "nwb_gallery2article.GalleryOrder";
                SqlCommand command = new SqlCommand(query, cn);
                command.Parameters.Add("@ArticleID", SqlDbType.Int).Value = ArticleID;
                command.Parameters.Add("@GalleryID", SqlDbType.Int).Value = GalleryID;
                using (SqlDataReader rdr = command.ExecuteReader())
                {
                    if (rdr.HasRows)
                    {
                        while (rdr.Read())
                        {
                            var articleIntegratedGallery = new ArticleIntegratedGallery();
                            articleIntegratedGallery.ArticleID = (int)rdr["ArticleID"];
                            articleIntegratedGallery.GalleryID = (int)rdr["GalleryID"];
                            articleIntegratedGallery.GalleryName = (string)rdr["GalleryName"];
                            articleIntegratedGalleries.Add(articleIntegratedGallery);
                        }
                    }
                }
                command.Dispose();
            }
            return articleIntegratedGalleries;
        }

        /// <summary>
        /// Gets the selected pictures of a gallery
        /// </summary>
        /// <returns>A dataset containing the pictures whose ids are in the given list</returns>
        /// <param name="GalleryID">The galleryid</param>
        /// <param name="pictureIdList">Comma separated list of picture ids</param>
        public static DataSet GetArticleGaleriesForEditArticle(int GalleryID, string pictureIdList)
        {
            string owner = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            DataSet result = new DataSet();
            var pictureIds = new List<string>();
            // Only entries that parse as integers are kept, so only digits reach the IN list;
            // blank and non-numeric entries are dropped.
            foreach (string pictureIdText in (pictureIdList ?? string.Empty).Split(','))
            {
                int pictureId;
                if (int.TryParse(pictureIdText.Trim(), out pictureId))
                    pictureIds.Add(pictureId.ToString());
            }
            using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
            {
                // An empty or fully invalid list produces "IN ()", which SQL Server rejects, so
                // callers must pass at least one valid id.
                string query = @"SELECT " + owner + "nwb_cpicturestore.[PictureID], " + owner + "nwb_cpicturestore.[PictureUrl] AS [FileName], " + owner + "nwb_cpicturestore.[PictureThumbnailUrl], " + owner + "nwb_cpicturestore.[UploaderUserID], " + owner + "nwb_cpicturestore.[PictureTitle], " + owner + "nwb_cpicturestore.[PictureDescription] FROM " + owner + "nwb_cpicturestore WHERE " + owner + "nwb_cpicturestore.[PictureID] IN (" + string.Join(",", pictureIds) + ")";
                SqlCommand command = new SqlCommand(query, cn);
                // @GalleryID is added but not referenced by the query; results are not limited to
                // that gallery.
                command.Parameters.Add("@GalleryID", SqlDbType.Int).Value = GalleryID;
                SqlDataAdapter da = new SqlDataAdapter(command);
                da.Fill(result, "ArticleGallerySelectedPictures");
                command.Dispose();
            }
            return result;
        }
        #endregion
        #endregion

        /// <summary>
        /// Instances are held in the data cache, which can require serializable objects.
        /// </summary>
        [Serializable]
        public class ArticleGalleryCount
        {
            /// <summary>
            /// Number of galleries linked to the article.
            /// </summary>
            public int GaleriesCount;
            public int GalleryID;
        }

        [Serializable]
        public class GalleryContentExists
        {
            public bool HasContent;
            public bool HasPicture;
            public bool HasAudio;
            public bool HasVideo;
            /// <summary>
            /// The lightbox value of the article's first-ordered gallery; 0 when none is found.
            /// </summary>
            public byte GalleryLightbox;
        }
    }
}
