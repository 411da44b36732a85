/*
 * Turns one gallery media record into a lightbox item, or returns null when the media cannot be
 * shown. Title and description are first combined into an HTML caption. The media type then
 * selects the player type, the source and the dimensions. Unknown types, and embedded videos with
 * no video id that can be extracted, produce null.
 */
using System;
using System.Linq;
using System.Web;
using System.Xml.Serialization;
using EvriRen.Modules.LanraVexNews.GalleryIntegration.Common;

namespace EvriRen.Modules.LanraVexNews
{
    public class SocialMediaBoxLiteController
    {
        public static EvriRen.Modules.LanraVexNews.SocialMediaBoxLite.Item GenerateSmbLightItem(GalleryMedia galleryMedia, bool ShowTitle, bool ShowDescription, string socialUrl, string portalHomePath)
        {
            var gi = new EvriRen.Modules.LanraVexNews.SocialMediaBoxLite.Item();
            //General info
            gi.id = galleryMedia.PictureID;

            if (ShowTitle && !string.IsNullOrEmpty(galleryMedia.Title))
            {
                // The title is HTML-encoded before it goes into the markup, while the description is decoded and
                // cleaned first.
                gi.title = "<h3>" + HttpUtility.HtmlEncode(galleryMedia.Title) + "</h3>";
            }

            if (ShowDescription && !string.IsNullOrEmpty(galleryMedia.Description))
            {
                // A description with no title becomes the whole caption; otherwise it is appended
                // as a smaller paragraph. For example, title "Beach" and description "Sunset" give
                // "<h3>Beach</h3><p style=...>Sunset</p>".
                if (string.IsNullOrEmpty(gi.title))
                {
                    gi.title = "<p>" + StringHelpers.DecodeAndCleanHtml(galleryMedia.Description) + "</p>";
                }
                else
                {
                    gi.title += "<p style='padding-top:5px; font-size:10pt'>" + StringHelpers.DecodeAndCleanHtml(galleryMedia.Description) + "</p>";
                }
            }

            gi.socialUrl = socialUrl;

            //Media Info
            string mediaFile = MediaManipulation.GenerateRelativeMediaUrl(galleryMedia.Info == "embedded_html5_video" ? galleryMedia.FileName : galleryMedia.FileName.ToLowerInvariant(), portalHomePath);

            switch (galleryMedia.MediaType)
            {
                case "image":
                    gi.type = "image";
                    gi.src = mediaFile;
                    break;
                case "embedded_html5_video":
                    gi.type = "video";
                    gi.src = mediaFile;
                    break;
                case "video":
                    gi.type = "mediaplayer";
                    gi.source = "file";
                    gi.src = mediaFile;
                    
                    // This removes "?lightbox" and everything after it, so "clip.flv?lightbox[x]"
                    // becomes "clip.flv".
                    if (gi.src.Contains("?lightbox"))
                    {
                        gi.src = gi.src.Substring(0, gi.src.IndexOf("?lightbox"));
                    }

                    // When the dimensions cannot be set from ShortEmbedUrl, the item falls back to
                    // 480 by 360.
                    if (!gi.setFlowplayerDimensions(galleryMedia.ShortEmbedUrl))
                    {
                        gi.width = 480;
                        gi.height = 360;
                    }

                    break;
                case "embedded_video":
                    gi.type = "mediaplayer";
                    // The source comes from the lowercased Info, and the video id is read from
                    // ShortEmbedUrl for that source.
                    gi.source = StringHelpers.GetEmbedVideoSource(galleryMedia.Info.ToLower());
                    gi.videoId = StringHelpers.VideoIdFromUrl(gi.source, galleryMedia.ShortEmbedUrl);
                    
                    if (String.IsNullOrEmpty(gi.videoId))
                    {
                        return null;
                    }
                    
                    // Embedded video dimensions are read from FileName, falling back to 480 by
                    // 360.
                    if (!gi.setEmbeddedVideoDimensions(galleryMedia.FileName))
                    {
                        gi.width = 480;
                        gi.height = 360;
                    }
                    
                    break;
                // Any other media type yields no item.
                default:
                    return null;
            }

            return gi;
        }
    }
}
