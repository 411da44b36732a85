using System;

namespace EvriRen.Modules.LanraVexNews
{
    /// <summary>
    /// Used on the backend to calculate chameleon values.
    /// </summary>
    public class ChameleonPresetParser
    {
        /// <summary>
        /// All placement and side values are compared with ==, which is ordinal and case-sensitive.
        /// A stored "Outside" or "Top" matches no branch, and that panel keeps its zero position
        /// and unchanged size.
        /// </summary>
        private const string PanelOutside = "outside";
        private const string PanelInside = "inside";
        private const string SideTop = "top";
        private const string SideBottom = "bottom";
        private const string SideLeft = "left";
        private const string SideRight = "right";
        private const string DirectionHorizontal = "horizontal";
        private const string DirectionVertical = "vertical";
        private const string LayoutResponsive = "responsive";
        /// <summary>
        /// This is the height that replaces SSImageHeight when the layout is height-referenced.
        /// </summary>
        private const string ReferenceImageHeight = "1000";
        /// <summary>
        /// This is the caption height used when only a title is shown.
        /// </summary>
        private const string TitleOnlyCaptionHeight = "30";
        /// <summary>
        /// This is compared verbatim with the stored DisplayNestedGalleries text in responsive
        /// mode.
        /// </summary>
        private const string NestedGalleriesOff = "False";
        /// <summary>
        /// In responsive mode, the category width and height are set to this value when nested
        /// galleries are off.
        /// </summary>
        private const string NoSize = "0";

        /// <summary>
        /// Convert.ToInt32 on a string returns 0 for null and throws FormatException for text that
        /// is not a whole number, such as "12.5" or "12px". It throws OverflowException beyond the
        /// Int32 range. Every size, position and priority setting passes through here, so a single
        /// bad value aborts the whole calculation.
        /// </summary>
        private static int ToInt(string value)
        {
            return Convert.ToInt32(value);
        }

        /// <summary>
        /// This works on the string form because panel sizes are carried as strings until the final
        /// fill. For example, Subtract("600", "50") returns "550". Nothing clamps the result, so a
        /// subtrahend larger than the value gives a negative size.
        /// </summary>
        private static string Subtract(string value, string amount)
        {
            return (ToInt(value) - ToInt(amount)).ToString();
        }

        /// <summary>
        /// Fills chameleonSettings from the gallery settings and returns that same object, which is
        /// also passed by ref. myappSettings is used as the working record: computed sizes,
        /// positions and directions are written back into it, and the final fill reads them back
        /// out. respSettings is read only when the layout type is responsive. The section order
        /// matters. All outside panels shrink and offset the image area first, and then the
        /// thumbnail, category, media caption and gallery caption sections each place their panel
        /// against that final image rectangle.
        /// </summary>
        public static ChameleonController.ChameleonSettings calculateChameleon(GallerySettings myappSettings, GallerySettings respSettings, ref ChameleonController.ChameleonSettings chameleonSettings)
        {
            // A non-zero HeightReference overwrites the caller's stored image height with the
            // fixed reference height before anything reads it. Everything below, including
            // originalImageHeight, therefore sees 1000 rather than the stored value. The change is
            // made on myappSettings itself, so it persists after the call returns.
            if (Convert.ToInt32(chameleonSettings.HeightReference) != 0)
            {
                myappSettings.SSImageHeight = ReferenceImageHeight;
            }

            int imageWidth = ToInt(myappSettings.SSImageWidth);
            int imageHeight = ToInt(myappSettings.SSImageHeight);
            int imageX = 0;
            int imageY = 0;
            int thumbX = 0;
            int thumbY = 0;
            int captionX = 0;
            int captionY = 0;
            int captionWidth = 0;
            int galleryCaptionX = 0;
            int galleryCaptionY = 0;
            int galleryCaptionWidth = 0;
            int categoryX = 0;
            int categoryY = 0;

            // The media caption counts as visible if either its title or its description is shown.
            // Convert.ToBoolean accepts "True" or "False" in any case and returns false for null.
            // Any other text throws FormatException.
            bool mediaCaptionVisible = Convert.ToBoolean(myappSettings.ShowMediaTitle) || Convert.ToBoolean(myappSettings.ShowMediaDescription);
            bool galleryCaptionVisible = Convert.ToBoolean(myappSettings.ShowGalleryTitle) || Convert.ToBoolean(myappSettings.ShowGalleryDescription);

            string captionHeight = myappSettings.CaptionHeight;
            string galleryCaptionHeight = myappSettings.GalleryCaptionHeight;
            // With the description hidden, only a title line is left. The stored height is
            // therefore replaced by a fixed 30, and that value is what shrinks the image and is
            // written back. For example, a stored CaptionHeight of "120" with the description off
            // yields 30.
            if (!Convert.ToBoolean(myappSettings.ShowMediaDescription))
            {
                captionHeight = TitleOnlyCaptionHeight;
            }
            // The gallery caption follows the same rule: without a description its height becomes
            // the title-only 30, whatever is stored.
            if (!Convert.ToBoolean(myappSettings.ShowGalleryDescription))
            {
                galleryCaptionHeight = TitleOnlyCaptionHeight;
            }

            string thumbInOut = myappSettings.ThumbPanelInOut;
            string thumbSide = myappSettings.ThumbPanelLRTB;
            string thumbHeight = myappSettings.ThumbPanelHeight;
            string thumbWidth = myappSettings.ThumbPanelWidth;
            string categoryHeight = myappSettings.CategoryHeight;
            string captionSide = myappSettings.CaptionLRTB;
            string galleryCaptionSide = myappSettings.GalleryCaptionLRTB;
            string galleryCaptionInOut = myappSettings.GalleryCaptionInOut;
            string categoryInOut = myappSettings.CategoryInOut;
            string categoryPriority = myappSettings.CategoryPriority;
            string categorySide = myappSettings.CategoryLRTB;
            string categoryWidth = myappSettings.CategoryWidth;
            string captionInOut = myappSettings.CaptionInOut;
            string captionPriority = myappSettings.MediaCaptionPriority;
            string nestedThumbHeight = myappSettings.NGThumbHeight;
            string nestedThumbWidth = myappSettings.NGThumbWidth;
            string galleryCaptionPriority = myappSettings.GalleryCaptionPriority;
            string thumbnailPriority = myappSettings.ThumbnailPriority;
            // These are captured after the height override above but before any panel shrinks the
            // image. They therefore hold the full outer box. Outside panels on the long edge and
            // outside captions use them as their full width or height.
            string originalImageHeight = myappSettings.SSImageHeight;
            // Like originalImageHeight, this is the full outer width, taken before thumbnails or
            // categories reduce imageWidth.
            string originalImageWidth = myappSettings.SSImageWidth;

            bool expandCaption = Convert.ToBoolean(myappSettings.ExpandCaption);
            bool displayNested = Convert.ToBoolean(myappSettings.DisplayNestedGalleries);
            bool expandGalleryCaption = Convert.ToBoolean(myappSettings.ExpandGalleryCaption);
            bool expandCategory = Convert.ToBoolean(myappSettings.ExpandCategory);
            bool showGalleryDescription = Convert.ToBoolean(myappSettings.ShowGalleryDescription);
            bool showGalleryTitle = Convert.ToBoolean(myappSettings.ShowGalleryTitle);
            bool showMediaDescription = Convert.ToBoolean(myappSettings.ShowMediaDescription);
            bool showMediaTitle = Convert.ToBoolean(myappSettings.ShowMediaTitle);
            bool expandThumbnails = Convert.ToBoolean(myappSettings.ExpandThumbnails);
            bool nothingOnClick = Convert.ToBoolean(myappSettings.NothngOnClick);
            bool overlayGallery = Convert.ToBoolean(myappSettings.OverlayGallery);
            bool showGooglePlus = Convert.ToBoolean(myappSettings.ShowGooglePlus);
            bool showFacebook;
            // TryParse, unlike Convert.ToBoolean, yields false for a missing or malformed value
            // instead of throwing. The normalized "True" or "False" is written back further down,
            // so the later Convert.ToBoolean on ShowFacebook always gets a parsable value.
            bool.TryParse(myappSettings.ShowFacebook, out showFacebook);
            bool showTwitter = Convert.ToBoolean(myappSettings.ShowTwitter);
            bool socialSharingButtons = Convert.ToBoolean(myappSettings.SocialSharingButtons);
            bool showNavigation = Convert.ToBoolean(myappSettings.ShowNavigation);
            bool showMediaTitleThumbnail = Convert.ToBoolean(myappSettings.ShowMediaTitleThumbnail);

            // Panels placed outside shrink the main image area.
            if (thumbInOut == PanelOutside)
            {
                // An outside thumbnail panel on the top or bottom takes its height off the image.
                // For example, with a 600 high image and a 100 high strip, imageHeight becomes
                // 500. The strip then runs horizontally.
                if (thumbSide == SideTop || thumbSide == SideBottom)
                {
                    imageHeight -= ToInt(thumbHeight);
                    myappSettings.ThumbDirection = DirectionHorizontal;
                }
                else if (thumbSide == SideLeft || thumbSide == SideRight)
                {
                    // An outside panel on the left or right takes its width off the image and runs
                    // vertically. For example, with an 800 wide image and a 150 wide panel,
                    // imageWidth becomes 650.
                    imageWidth -= ToInt(thumbWidth);
                    myappSettings.ThumbDirection = DirectionVertical;
                }
                // Only the top and left sides push the image origin. Bottom and right panels sit
                // past the image's far edge, which leaves imageX and imageY unchanged.
                if (thumbSide == SideTop)
                {
                    imageY += ToInt(thumbHeight);
                }
                else if (thumbSide == SideLeft)
                {
                    imageX += ToInt(thumbWidth);
                }
            }
            else if (thumbSide == SideTop || thumbSide == SideBottom)
            {
                myappSettings.ThumbDirection = DirectionHorizontal;
            }
            else if (thumbSide == SideLeft || thumbSide == SideRight)
            {
                myappSettings.ThumbDirection = DirectionVertical;
            }

            // The category panel takes part in sizing only when nested galleries are displayed.
            // When they are off, an outside category setting takes no space from the image here,
            // and CategoryDirection is left as stored.
            if (displayNested)
            {
                if (categoryInOut == PanelOutside)
                {
                    if (categorySide == SideTop || categorySide == SideBottom)
                    {
                        // Outside category panels shrink and offset the image in the same way as
                        // the thumbnail panel. Their effects add up: a 100 high top thumbnail
                        // strip plus a 40 high top category leave imageY at 140.
                        imageHeight -= ToInt(categoryHeight);
                        myappSettings.CategoryDirection = DirectionHorizontal;
                    }
                    else if (categorySide == SideLeft || categorySide == SideRight)
                    {
                        imageWidth -= ToInt(categoryWidth);
                        myappSettings.CategoryDirection = DirectionVertical;
                    }
                    if (categorySide == SideTop)
                    {
                        imageY += ToInt(categoryHeight);
                    }
                    else if (categorySide == SideLeft)
                    {
                        imageX += ToInt(categoryWidth);
                    }
                }
                else if (categorySide == SideTop || categorySide == SideBottom)
                {
                    myappSettings.CategoryDirection = DirectionHorizontal;
                }
                else if (categorySide == SideLeft || categorySide == SideRight)
                {
                    myappSettings.CategoryDirection = DirectionVertical;
                }
            }

            // The gallery caption is checked after thumbnails and categories, so its height comes
            // off the already reduced image. Only top and bottom placements affect the image. A
            // gallery caption on the left or right takes no width.
            if (galleryCaptionVisible && (showGalleryTitle || showGalleryDescription) && galleryCaptionInOut == PanelOutside)
            {
                if (galleryCaptionSide == SideTop || galleryCaptionSide == SideBottom)
                {
                    imageHeight -= ToInt(galleryCaptionHeight);
                }
                if (galleryCaptionSide == SideTop)
                {
                    imageY += ToInt(galleryCaptionHeight);
                }
            }

            // The media caption works like the gallery caption. Its height is the title-only 30
            // when the description is hidden, because captionHeight was replaced above.
            if (mediaCaptionVisible && (showMediaTitle || showMediaDescription) && captionInOut == PanelOutside)
            {
                if (captionSide == SideTop || captionSide == SideBottom)
                {
                    imageHeight -= ToInt(captionHeight);
                }
                if (captionSide == SideTop)
                {
                    imageY += ToInt(captionHeight);
                }
            }

            // Thumbnail panel position.
            if (thumbInOut == PanelOutside)
            {
                if (thumbSide == SideTop || thumbSide == SideBottom)
                {
                    // An outside strip on the top or bottom spans the full original width, not the
                    // reduced image width. It can then reach across side panels unless it is
                    // narrowed further down.
                    thumbWidth = originalImageWidth;
                }
                else if (thumbSide == SideRight || thumbSide == SideLeft)
                {
                    // An outside side panel starts at the full original height. Top and bottom
                    // panels below may shorten it when they are set to expand.
                    thumbHeight = originalImageHeight;
                }

                if (thumbSide == SideLeft || thumbSide == SideRight)
                {
                    if (thumbSide == SideRight)
                    {
                        // A right-hand panel starts where the reduced image ends. For example,
                        // with an 800 wide original and a 150 wide right panel, thumbX is 650.
                        thumbX += imageWidth;
                    }
                    if (displayNested && categoryInOut == PanelOutside)
                    {
                        if (categorySide == SideLeft)
                        {
                            // When both panels are on the same side, the one with the smaller
                            // priority number sits at the outer edge. Here the thumbnails move
                            // inward by the category width. On equal priorities neither moves, and
                            // both start at the same x.
                            if (ToInt(categoryPriority) < ToInt(thumbnailPriority))
                            {
                                thumbX += ToInt(categoryWidth);
                            }
                        }
                        else if (categorySide == SideRight && thumbSide == SideRight)
                        {
                            if (ToInt(categoryPriority) < ToInt(thumbnailPriority))
                            {
                                thumbX += ToInt(categoryWidth);
                            }
                        }
                        else if (categorySide == SideTop)
                        {
                            // An expanding top category spans the full width, so the side
                            // thumbnail panel is shortened and moved below it. For example, with a
                            // 600 high panel and a 50 high category, thumbHeight is 550 and thumbY
                            // is 50.
                            if (expandCategory)
                            {
                                thumbHeight = Subtract(thumbHeight, categoryHeight);
                                thumbY += ToInt(categoryHeight);
                            }
                        }
                        else if (categorySide == SideBottom)
                        {
                            // An expanding bottom category only shortens the panel. Its top edge
                            // stays where it is.
                            if (expandCategory)
                            {
                                thumbHeight = Subtract(thumbHeight, categoryHeight);
                            }
                        }
                    }
                    if (mediaCaptionVisible && captionInOut == PanelOutside)
                    {
                        if (captionSide == SideTop)
                        {
                            // An expanding media caption above takes its height off the side panel
                            // and pushes it down. The caption height here is the possibly
                            // title-only value.
                            if (expandCaption)
                            {
                                thumbHeight = Subtract(thumbHeight, captionHeight);
                                thumbY += ToInt(captionHeight);
                            }
                        }
                        else if (captionSide == SideBottom)
                        {
                            // An expanding media caption below only shortens the side panel.
                            if (expandCaption)
                            {
                                thumbHeight = Subtract(thumbHeight, captionHeight);
                            }
                        }
                    }
                    if (galleryCaptionVisible && galleryCaptionInOut == PanelOutside)
                    {
                        if (galleryCaptionSide == SideTop)
                        {
                            // An expanding gallery caption on the top works like the media
                            // caption. Each expanding panel subtracts its own height, so three top
                            // panels stack their offsets.
                            if (expandGalleryCaption)
                            {
                                thumbHeight = Subtract(thumbHeight, galleryCaptionHeight);
                                thumbY += ToInt(galleryCaptionHeight);
                            }
                        }
                        else if (galleryCaptionSide == SideBottom)
                        {
                            if (expandGalleryCaption)
                            {
                                thumbHeight = Subtract(thumbHeight, galleryCaptionHeight);
                            }
                        }
                    }
                }
                else if (thumbSide == SideBottom)
                {
                    // A bottom strip starts directly under the reduced image. For example, with
                    // imageY 40 and imageHeight 460, the strip starts at thumbY 500.
                    thumbY = imageHeight + imageY;
                    if (displayNested && categoryInOut == PanelOutside)
                    {
                        if (categorySide == SideBottom)
                        {
                            // When a bottom category has the smaller priority number, it sits
                            // between the image and the strip. The strip then moves down by the
                            // category height.
                            if (ToInt(categoryPriority) < ToInt(thumbnailPriority))
                            {
                                thumbY += ToInt(categoryHeight);
                            }
                        }
                        else if (categorySide == SideLeft)
                        {
                            // When thumbnails do not expand, the strip yields the left column to
                            // the category: it moves right and narrows by the category width.
                            if (!expandThumbnails)
                            {
                                thumbX += ToInt(categoryWidth);
                                thumbWidth = Subtract(thumbWidth, categoryWidth);
                            }
                        }
                        else if (categorySide == SideRight && !expandThumbnails)
                        {
                            // A right-hand category only narrows the strip. Its x stays put.
                            thumbWidth = Subtract(thumbWidth, categoryWidth);
                        }
                    }
                    if (mediaCaptionVisible && captionInOut == PanelOutside)
                    {
                        // This applies to a caption on either top or bottom that outranks the
                        // thumbnails. The strip moves down by the caption height, because the
                        // image origin already accounts for a top caption.
                        if ((captionSide == SideTop || captionSide == SideBottom) && ToInt(captionPriority) < ToInt(thumbnailPriority))
                        {
                            thumbY += ToInt(captionHeight);
                        }
                    }
                    if (galleryCaptionVisible && galleryCaptionInOut == PanelOutside)
                    {
                        if ((galleryCaptionSide == SideTop || galleryCaptionSide == SideBottom) && ToInt(galleryCaptionPriority) < ToInt(thumbnailPriority))
                        {
                            thumbY += ToInt(galleryCaptionHeight);
                        }
                    }
                }
                else if (thumbSide == SideTop)
                {
                    // A top strip starts at y 0. Only panels on the same top edge with a smaller
                    // priority number push it down.
                    if (displayNested && categoryInOut == PanelOutside)
                    {
                        if (categorySide == SideTop)
                        {
                            if (ToInt(categoryPriority) < ToInt(thumbnailPriority))
                            {
                                thumbY += ToInt(categoryHeight);
                            }
                        }
                        else if (categorySide == SideLeft)
                        {
                            if (!expandThumbnails)
                            {
                                thumbX += ToInt(categoryWidth);
                                thumbWidth = Subtract(thumbWidth, categoryWidth);
                            }
                        }
                        else if (categorySide == SideRight && !expandThumbnails)
                        {
                            thumbWidth = Subtract(thumbWidth, categoryWidth);
                        }
                    }
                    // Only a top media caption can sit above a top strip. A bottom caption does
                    // not move it.
                    if (mediaCaptionVisible && captionInOut == PanelOutside && captionSide == SideTop && ToInt(captionPriority) < ToInt(thumbnailPriority))
                    {
                        thumbY += ToInt(captionHeight);
                    }
                    if (galleryCaptionVisible && galleryCaptionInOut == PanelOutside && galleryCaptionSide == SideTop && ToInt(galleryCaptionPriority) < ToInt(thumbnailPriority))
                    {
                        thumbY += ToInt(galleryCaptionHeight);
                    }
                }
            }
            else if (thumbInOut == PanelInside)
            {
                // An inside panel starts at the image's top-left corner, after all outside panels
                // have moved that corner.
                thumbY = imageY;
                thumbX = imageX;
                if (thumbSide == SideTop || thumbSide == SideBottom)
                {
                    // Inside top or bottom strips use the reduced image width, unlike outside
                    // strips, which use the original width.
                    thumbWidth = imageWidth.ToString();
                }
                else if (thumbSide == SideRight || thumbSide == SideLeft)
                {
                    // Inside side panels use the reduced image height.
                    thumbHeight = imageHeight.ToString();
                }

                if (thumbSide == SideTop)
                {
                    thumbY = imageY;
                    if (displayNested && categoryInOut == PanelInside)
                    {
                        if (categorySide == SideTop)
                        {
                            if (ToInt(categoryPriority) < ToInt(thumbnailPriority))
                            {
                                // An inside top category that outranks the strip pushes it down
                                // within the image.
                                thumbY += ToInt(categoryHeight);
                            }
                        }
                        else if (categorySide == SideLeft)
                        {
                            if (!expandThumbnails)
                            {
                                thumbX += ToInt(categoryWidth);
                                thumbWidth = Subtract(thumbWidth, categoryWidth);
                            }
                        }
                        else if (categorySide == SideRight && !expandThumbnails)
                        {
                            thumbWidth = Subtract(thumbWidth, categoryWidth);
                        }
                    }
                    if (mediaCaptionVisible && captionInOut == PanelInside && captionSide == SideTop && ToInt(captionPriority) < ToInt(thumbnailPriority))
                    {
                        thumbY += ToInt(captionHeight);
                    }
                    if (galleryCaptionVisible && galleryCaptionInOut == PanelInside && galleryCaptionSide == SideTop && ToInt(galleryCaptionPriority) < ToInt(thumbnailPriority))
                    {
                        thumbY += ToInt(galleryCaptionHeight);
                    }
                }
                else if (thumbSide == SideBottom)
                {
                    // An inside bottom strip is aligned to the image's bottom edge. For example,
                    // with imageY 0, imageHeight 500 and a 100 high strip, thumbY is 400.
                    thumbY = imageY + imageHeight - ToInt(thumbHeight);
                    if (displayNested && categoryInOut == PanelInside)
                    {
                        if (categorySide == SideBottom)
                        {
                            if (ToInt(categoryPriority) < ToInt(thumbnailPriority))
                            {
                                // Inside bottom panels stack upward. An outranking category lifts
                                // the strip by its own height.
                                thumbY -= ToInt(categoryHeight);
                            }
                        }
                        else if (categorySide == SideLeft)
                        {
                            if (!expandThumbnails)
                            {
                                thumbX += ToInt(categoryWidth);
                                thumbWidth = Subtract(thumbWidth, categoryWidth);
                            }
                        }
                        else if (categorySide == SideRight && !expandThumbnails)
                        {
                            thumbWidth = Subtract(thumbWidth, categoryWidth);
                        }
                    }
                    if (mediaCaptionVisible && captionInOut == PanelInside && captionSide == SideBottom && ToInt(captionPriority) < ToInt(thumbnailPriority))
                    {
                        // An outranking inside bottom caption also lifts the strip.
                        thumbY -= ToInt(captionHeight);
                    }
                    if (galleryCaptionVisible && galleryCaptionInOut == PanelInside && galleryCaptionSide == SideBottom && ToInt(galleryCaptionPriority) < ToInt(thumbnailPriority))
                    {
                        thumbY -= ToInt(galleryCaptionHeight);
                    }
                }
                else if (thumbSide == SideRight || thumbSide == SideLeft)
                {
                    if (thumbSide == SideRight)
                    {
                        // An inside right panel is aligned to the image's right edge. For
                        // example, with imageX 100, imageWidth 650 and a 150 wide panel, thumbX
                        // is 600.
                        thumbX = imageX + imageWidth - ToInt(thumbWidth);
                    }
                    if (displayNested && categoryInOut == PanelInside)
                    {
                        // When category and thumbnails share the same inside side, the one with
                        // the smaller priority number keeps the edge. The other moves inward, left
                        // on the right side and right on the left side.
                        if (categorySide == thumbSide)
                        {
                            if (ToInt(categoryPriority) < ToInt(thumbnailPriority))
                            {
                                if (thumbSide == SideRight)
                                {
                                    thumbX -= ToInt(categoryWidth);
                                }
                                else
                                {
                                    thumbX += ToInt(categoryWidth);
                                }
                            }
                        }
                        else if (categorySide == SideTop)
                        {
                            // An expanding inside top category shortens the side panel and moves
                            // it below the category.
                            if (expandCategory)
                            {
                                thumbHeight = Subtract(thumbHeight, categoryHeight);
                                thumbY += ToInt(categoryHeight);
                            }
                        }
                        else if (categorySide == SideBottom)
                        {
                            if (expandCategory)
                            {
                                thumbHeight = Subtract(thumbHeight, categoryHeight);
                            }
                        }
                    }
                    // Inside captions shorten inside side panels only when they expand, mirroring
                    // the outside case.
                    if (mediaCaptionVisible && captionInOut == PanelInside)
                    {
                        if (captionSide == SideTop)
                        {
                            if (expandCaption)
                            {
                                thumbHeight = Subtract(thumbHeight, captionHeight);
                                thumbY += ToInt(captionHeight);
                            }
                        }
                        else if (captionSide == SideBottom)
                        {
                            if (expandCaption)
                            {
                                thumbHeight = Subtract(thumbHeight, captionHeight);
                            }
                        }
                    }
                    if (galleryCaptionVisible && galleryCaptionInOut == PanelInside)
                    {
                        if (galleryCaptionSide == SideTop)
                        {
                            if (expandGalleryCaption)
                            {
                                thumbHeight = Subtract(thumbHeight, galleryCaptionHeight);
                                thumbY += ToInt(galleryCaptionHeight);
                            }
                        }
                        else if (galleryCaptionSide == SideBottom)
                        {
                            if (expandGalleryCaption)
                            {
                                thumbHeight = Subtract(thumbHeight, galleryCaptionHeight);
                            }
                        }
                    }
                }
            }

            // Category panel position.
            if (categoryInOut == PanelOutside)
            {
                // The outside category uses the full original width or height along its long edge,
                // for the same reason as the outside thumbnail panel.
                if (categorySide == SideTop || categorySide == SideBottom)
                {
                    categoryWidth = originalImageWidth;
                }
                else if (categorySide == SideRight || categorySide == SideLeft)
                {
                    categoryHeight = originalImageHeight;
                }

                if (categorySide == SideLeft)
                {
                    if (displayNested && thumbInOut == PanelOutside)
                    {
                        if (thumbSide == SideLeft)
                        {
                            // This mirrors the thumbnail rule. When both panels are on the left,
                            // the category moves inward if the thumbnails have the smaller
                            // priority number.
                            if (ToInt(thumbnailPriority) < ToInt(categoryPriority))
                            {
                                categoryX += ToInt(thumbWidth);
                            }
                        }
                        else if (thumbSide == SideTop)
                        {
                            // Expanding thumbnails span the top edge, so a side category is
                            // shortened and moved below them.
                            if (expandThumbnails)
                            {
                                categoryHeight = Subtract(categoryHeight, thumbHeight);
                                categoryY += ToInt(thumbHeight);
                            }
                        }
                        else if (thumbSide == SideBottom)
                        {
                            if (expandThumbnails)
                            {
                                categoryHeight = Subtract(categoryHeight, thumbHeight);
                            }
                        }
                    }
                }
                else if (categorySide == SideRight)
                {
                    // A right-hand category starts at the reduced image width. A left thumbnail
                    // panel shifts the image right, so its width is added too.
                    categoryX += imageWidth;
                    if (thumbInOut == PanelOutside)
                    {
                        if (thumbSide == SideLeft)
                        {
                            categoryX += ToInt(thumbWidth);
                        }
                        else if (thumbSide == SideRight)
                        {
                            // When thumbnails and category are both on the right, the category
                            // moves out past the thumbnails only when the thumbnails have the
                            // smaller priority number.
                            if (ToInt(thumbnailPriority) < ToInt(categoryPriority))
                            {
                                categoryX += ToInt(thumbWidth);
                            }
                        }
                        else if (thumbSide == SideTop)
                        {
                            if (expandThumbnails)
                            {
                                categoryHeight = Subtract(categoryHeight, thumbHeight);
                                categoryY += ToInt(thumbHeight);
                            }
                        }
                        else if (thumbSide == SideBottom)
                        {
                            if (expandThumbnails)
                            {
                                categoryHeight = Subtract(categoryHeight, thumbHeight);
                            }
                        }
                    }
                }

                // Expanding captions shorten side categories in the same way they shorten side
                // thumbnail panels.
                if (categorySide == SideLeft || categorySide == SideRight)
                {
                    if (mediaCaptionVisible && captionInOut == PanelOutside)
                    {
                        if (captionSide == SideTop)
                        {
                            if (expandCaption)
                            {
                                categoryHeight = Subtract(categoryHeight, captionHeight);
                                categoryY += ToInt(captionHeight);
                            }
                        }
                        else if (captionSide == SideBottom)
                        {
                            if (expandCaption)
                            {
                                categoryHeight = Subtract(categoryHeight, captionHeight);
                            }
                        }
                    }
                    if (galleryCaptionVisible && galleryCaptionInOut == PanelOutside)
                    {
                        if (galleryCaptionSide == SideTop)
                        {
                            if (expandGalleryCaption)
                            {
                                categoryHeight = Subtract(categoryHeight, galleryCaptionHeight);
                                categoryY += ToInt(galleryCaptionHeight);
                            }
                        }
                        else if (galleryCaptionSide == SideBottom)
                        {
                            if (expandGalleryCaption)
                            {
                                categoryHeight = Subtract(categoryHeight, galleryCaptionHeight);
                            }
                        }
                    }
                }
                else if (categorySide == SideBottom)
                {
                    // A bottom category starts directly under the reduced image, at imageY plus
                    // imageHeight.
                    categoryY = categoryY + imageHeight + imageY;
                    if (displayNested && thumbInOut == PanelOutside)
                    {
                        if (thumbSide == SideTop)
                        {
                            // A top thumbnail strip moves the image down, and this adds its height
                            // again on top of imageY.
                            categoryY += ToInt(thumbHeight);
                        }
                        else if (thumbSide == SideBottom)
                        {
                            if (ToInt(thumbnailPriority) < ToInt(categoryPriority))
                            {
                                categoryY += ToInt(thumbHeight);
                            }
                        }
                        else if (thumbSide == SideLeft)
                        {
                            // When the category does not expand, it gives the left column to the
                            // thumbnails by moving right and narrowing.
                            if (!expandCategory)
                            {
                                categoryX += ToInt(thumbWidth);
                                categoryWidth = Subtract(categoryWidth, thumbWidth);
                            }
                        }
                        else if (thumbSide == SideRight && !expandCategory)
                        {
                            categoryWidth = Subtract(categoryWidth, thumbWidth);
                        }
                    }
                    if (mediaCaptionVisible && captionInOut == PanelOutside)
                    {
                        // This applies to a caption on either top or bottom that outranks the
                        // category. The category then moves down by the caption height.
                        if ((captionSide == SideTop || captionSide == SideBottom) && ToInt(captionPriority) < ToInt(categoryPriority))
                        {
                            categoryY += ToInt(captionHeight);
                        }
                    }
                    if (galleryCaptionVisible && galleryCaptionInOut == PanelOutside)
                    {
                        if ((galleryCaptionSide == SideTop || galleryCaptionSide == SideBottom) && ToInt(galleryCaptionPriority) < ToInt(categoryPriority))
                        {
                            categoryY += ToInt(galleryCaptionHeight);
                        }
                    }
                }
                else if (categorySide == SideTop)
                {
                    // A top category starts at y 0. Only outranking top panels push it down.
                    if (thumbInOut == PanelOutside)
                    {
                        if (thumbSide == SideTop)
                        {
                            if (ToInt(thumbnailPriority) < ToInt(categoryPriority))
                            {
                                categoryY += ToInt(thumbHeight);
                            }
                        }
                        else if (thumbSide == SideLeft)
                        {
                            if (!expandCategory)
                            {
                                categoryX += ToInt(thumbWidth);
                                categoryWidth = Subtract(categoryWidth, thumbWidth);
                            }
                        }
                        else if (thumbSide == SideRight && !expandCategory)
                        {
                            categoryWidth = Subtract(categoryWidth, thumbWidth);
                        }
                    }
                    if (mediaCaptionVisible && captionInOut == PanelOutside && captionSide == SideTop && ToInt(captionPriority) < ToInt(categoryPriority))
                    {
                        categoryY += ToInt(captionHeight);
                    }
                    if (galleryCaptionVisible && galleryCaptionInOut == PanelOutside && galleryCaptionSide == SideTop && ToInt(galleryCaptionPriority) < ToInt(categoryPriority))
                    {
                        categoryY += ToInt(galleryCaptionHeight);
                    }
                }
            }
            else if (categoryInOut == PanelInside)
            {
                // An inside category starts at the image's corner and takes the reduced image size
                // along its long edge.
                categoryY = imageY;
                categoryX = imageX;
                if (categorySide == SideTop || categorySide == SideBottom)
                {
                    categoryWidth = imageWidth.ToString();
                }
                else if (categorySide == SideRight || categorySide == SideLeft)
                {
                    categoryHeight = imageHeight.ToString();
                }

                if (categorySide == SideLeft || categorySide == SideRight)
                {
                    if (categorySide == SideRight)
                    {
                        // An inside right category is aligned to the image's right edge. For
                        // example, with imageX 150, imageWidth 650 and a 100 wide category,
                        // categoryX is 700.
                        categoryX = imageX + imageWidth - ToInt(categoryWidth);
                    }
                    if (thumbInOut == PanelInside)
                    {
                        if (thumbSide == categorySide)
                        {
                            // On a shared inside side, the category moves inward past the
                            // thumbnails when the thumbnails have the smaller priority number.
                            if (ToInt(thumbnailPriority) < ToInt(categoryPriority))
                            {
                                if (categorySide == SideRight)
                                {
                                    categoryX -= ToInt(thumbWidth);
                                }
                                else
                                {
                                    categoryX += ToInt(thumbWidth);
                                }
                            }
                        }
                        else if (thumbSide == SideTop)
                        {
                            if (expandThumbnails)
                            {
                                categoryHeight = Subtract(categoryHeight, thumbHeight);
                                categoryY += ToInt(thumbHeight);
                            }
                        }
                        else if (thumbSide == SideBottom)
                        {
                            if (expandThumbnails)
                            {
                                categoryHeight = Subtract(categoryHeight, thumbHeight);
                            }
                        }
                    }
                    if (mediaCaptionVisible && captionInOut == PanelInside)
                    {
                        if (captionSide == SideTop)
                        {
                            if (expandCaption)
                            {
                                categoryHeight = Subtract(categoryHeight, captionHeight);
                                categoryY += ToInt(captionHeight);
                            }
                        }
                        else if (captionSide == SideBottom)
                        {
                            if (expandCaption)
                            {
                                categoryHeight = Subtract(categoryHeight, captionHeight);
                            }
                        }
                    }
                    if (galleryCaptionVisible && galleryCaptionInOut == PanelInside)
                    {
                        if (galleryCaptionSide == SideTop)
                        {
                            if (expandGalleryCaption)
                            {
                                categoryHeight = Subtract(categoryHeight, galleryCaptionHeight);
                                categoryY += ToInt(galleryCaptionHeight);
                            }
                        }
                        else if (galleryCaptionSide == SideBottom)
                        {
                            if (expandGalleryCaption)
                            {
                                categoryHeight = Subtract(categoryHeight, galleryCaptionHeight);
                            }
                        }
                    }
                }
                else if (categorySide == SideTop)
                {
                    categoryY = imageY;
                    if (thumbInOut == PanelInside)
                    {
                        if (thumbSide == SideTop)
                        {
                            if (ToInt(thumbnailPriority) < ToInt(categoryPriority))
                            {
                                categoryY += ToInt(thumbHeight);
                            }
                        }
                        else if (thumbSide == SideLeft)
                        {
                            if (!expandCategory)
                            {
                                categoryX += ToInt(thumbWidth);
                                categoryWidth = Subtract(categoryWidth, thumbWidth);
                            }
                        }
                        else if (thumbSide == SideRight && !expandCategory)
                        {
                            categoryWidth = Subtract(categoryWidth, thumbWidth);
                        }
                    }
                    if (mediaCaptionVisible && captionInOut == PanelInside && captionSide == SideTop && ToInt(captionPriority) < ToInt(categoryPriority))
                    {
                        categoryY += ToInt(captionHeight);
                    }
                    if (galleryCaptionVisible && galleryCaptionInOut == PanelInside && galleryCaptionSide == SideTop && ToInt(galleryCaptionPriority) < ToInt(categoryPriority))
                    {
                        categoryY += ToInt(galleryCaptionHeight);
                    }
                }
                else if (categorySide == SideBottom)
                {
                    // An inside bottom category is aligned to the image's bottom edge. Outranking
                    // bottom thumbnails or captions then lift it further.
                    categoryY = imageY + imageHeight - ToInt(categoryHeight);
                    if (thumbInOut == PanelInside)
                    {
                        if (thumbSide == SideBottom)
                        {
                            if (ToInt(thumbnailPriority) < ToInt(categoryPriority))
                            {
                                categoryY -= ToInt(thumbHeight);
                            }
                        }
                        else if (thumbSide == SideLeft)
                        {
                            if (!expandCategory)
                            {
                                categoryX += ToInt(thumbWidth);
                                categoryWidth = Subtract(categoryWidth, thumbWidth);
                            }
                        }
                        else if (thumbSide == SideRight && !expandCategory)
                        {
                            categoryWidth = Subtract(categoryWidth, thumbWidth);
                        }
                    }
                    if (mediaCaptionVisible && captionInOut == PanelInside && captionSide == SideBottom && ToInt(captionPriority) < ToInt(categoryPriority))
                    {
                        categoryY -= ToInt(captionHeight);
                    }
                    if (galleryCaptionVisible && galleryCaptionInOut == PanelInside && galleryCaptionSide == SideBottom && ToInt(galleryCaptionPriority) < ToInt(categoryPriority))
                    {
                        categoryY -= ToInt(galleryCaptionHeight);
                    }
                }
            }

            // Media caption position.
            if (captionInOut == PanelOutside)
            {
                // An outside caption starts as wide as the full original width. Side panels that
                // do not yield to an expanding caption narrow it.
                captionWidth = ToInt(originalImageWidth);
                if (captionSide == SideTop)
                {
                    // An outside top caption is placed from the outer box's origin, not from the
                    // image origin.
                    captionX = 0;
                    captionY = 0;
                    if (thumbInOut == PanelOutside)
                    {
                        if (thumbSide == SideTop)
                        {
                            if (ToInt(thumbnailPriority) < ToInt(captionPriority))
                            {
                                captionY += ToInt(thumbHeight);
                            }
                        }
                        else if (thumbSide == SideLeft)
                        {
                            // A non-expanding caption gives the left column to the thumbnail
                            // panel. For example, with an 800 wide original and a 150 wide left
                            // panel, captionX is 150 and captionWidth is 650.
                            if (!expandCaption)
                            {
                                captionX += ToInt(thumbWidth);
                                captionWidth -= ToInt(thumbWidth);
                            }
                        }
                        else if (thumbSide == SideRight && !expandCaption)
                        {
                            captionWidth -= ToInt(thumbWidth);
                        }
                    }
                    if (displayNested && categoryInOut == PanelOutside)
                    {
                        if (categorySide == SideTop)
                        {
                            if (ToInt(categoryPriority) < ToInt(captionPriority))
                            {
                                captionY += ToInt(categoryHeight);
                            }
                        }
                        else if (categorySide == SideLeft)
                        {
                            if (!expandCaption)
                            {
                                captionX += ToInt(categoryWidth);
                                captionWidth -= ToInt(categoryWidth);
                            }
                        }
                        else if (categorySide == SideRight && !expandCaption)
                        {
                            captionWidth -= ToInt(categoryWidth);
                        }
                    }
                    // An outranking top gallery caption pushes the media caption down by the
                    // gallery caption height.
                    if (galleryCaptionVisible && galleryCaptionInOut == PanelOutside && galleryCaptionSide == SideTop && ToInt(galleryCaptionPriority) < ToInt(captionPriority))
                    {
                        captionY += ToInt(galleryCaptionHeight);
                    }
                }
                else if (captionSide == SideBottom)
                {
                    // An outside bottom caption's y starts at 0 and only grows by the heights of
                    // bottom panels. The comparisons below use >, not the < used for top captions.
                    captionX = 0;
                    captionY = 0;
                    if (thumbInOut == PanelOutside)
                    {
                        if (thumbSide == SideBottom)
                        {
                            // This offset applies when the thumbnails' priority number is greater
                            // than the caption's.
                            if (ToInt(thumbnailPriority) > ToInt(captionPriority))
                            {
                                captionY += ToInt(thumbHeight);
                            }
                        }
                        else if (thumbSide == SideLeft)
                        {
                            if (!expandCaption)
                            {
                                captionX += ToInt(thumbWidth);
                                captionWidth -= ToInt(thumbWidth);
                            }
                        }
                        else if (thumbSide == SideRight && !expandCaption)
                        {
                            captionWidth -= ToInt(thumbWidth);
                        }
                    }
                    if (displayNested && categoryInOut == PanelOutside)
                    {
                        if (categorySide == SideBottom)
                        {
                            // A bottom category adds its height under the same greater-than rule.
                            if (ToInt(categoryPriority) > ToInt(captionPriority))
                            {
                                captionY += ToInt(categoryHeight);
                            }
                        }
                        else if (categorySide == SideLeft)
                        {
                            if (!expandCaption)
                            {
                                captionX += ToInt(categoryWidth);
                                captionWidth -= ToInt(categoryWidth);
                            }
                        }
                        else if (categorySide == SideRight && !expandCaption)
                        {
                            captionWidth -= ToInt(categoryWidth);
                        }
                    }
                    if (galleryCaptionVisible && galleryCaptionInOut == PanelOutside && galleryCaptionSide == SideBottom && ToInt(galleryCaptionPriority) < ToInt(captionPriority))
                    {
                        captionY += ToInt(galleryCaptionHeight);
                    }
                }
            }
            else if (captionInOut == PanelInside)
            {
                // An inside caption takes the reduced image width, narrowed further by
                // non-expanding inside side panels.
                captionWidth = imageWidth;
                if (captionSide == SideTop)
                {
                    captionX = imageX;
                    captionY = imageY;
                    if (thumbInOut == PanelInside)
                    {
                        if (thumbSide == SideTop)
                        {
                            if (ToInt(thumbnailPriority) < ToInt(captionPriority))
                            {
                                captionY += ToInt(thumbHeight);
                            }
                        }
                        else if (thumbSide == SideLeft)
                        {
                            if (!expandCaption)
                            {
                                captionX += ToInt(thumbWidth);
                                captionWidth -= ToInt(thumbWidth);
                            }
                        }
                        else if (thumbSide == SideRight && !expandCaption)
                        {
                            captionWidth -= ToInt(thumbWidth);
                        }
                    }
                    if (displayNested && categoryInOut == PanelInside)
                    {
                        if (categorySide == SideTop)
                        {
                            if (ToInt(categoryPriority) < ToInt(captionPriority))
                            {
                                captionY += ToInt(categoryHeight);
                            }
                        }
                        else if (categorySide == SideLeft)
                        {
                            if (!expandCaption)
                            {
                                captionX += ToInt(categoryWidth);
                                captionWidth -= ToInt(categoryWidth);
                            }
                        }
                        else if (categorySide == SideRight && !expandCaption)
                        {
                            captionWidth -= ToInt(categoryWidth);
                        }
                    }
                    if (galleryCaptionVisible && galleryCaptionInOut == PanelInside && galleryCaptionSide == SideTop && ToInt(galleryCaptionPriority) < ToInt(captionPriority))
                    {
                        captionY += ToInt(galleryCaptionHeight);
                    }
                }
                else if (captionSide == SideBottom)
                {
                    captionX = imageX;
                    // An inside bottom caption's y is the space left under the image in the
                    // original height. For example, with an original height of 600, imageY 100 and
                    // imageHeight 400, captionY is 100.
                    captionY = ToInt(originalImageHeight) - (imageY + imageHeight);
                    if (thumbInOut == PanelInside)
                    {
                        // Here an outranking inside strip on either the top or the bottom adds its
                        // height to the caption offset.
                        if (thumbSide == SideTop || thumbSide == SideBottom)
                        {
                            if (ToInt(thumbnailPriority) < ToInt(captionPriority))
                            {
                                captionY += ToInt(thumbHeight);
                            }
                        }
                        else if (thumbSide == SideLeft)
                        {
                            if (!expandCaption)
                            {
                                captionX += ToInt(thumbWidth);
                                captionWidth -= ToInt(thumbWidth);
                            }
                        }
                        else if (thumbSide == SideRight && !expandCaption)
                        {
                            captionWidth -= ToInt(thumbWidth);
                        }
                    }
                    if (displayNested && categoryInOut == PanelInside)
                    {
                        // Likewise, an outranking inside category on either the top or the bottom
                        // adds its height.
                        if (categorySide == SideTop || categorySide == SideBottom)
                        {
                            if (ToInt(categoryPriority) < ToInt(captionPriority))
                            {
                                captionY += ToInt(categoryHeight);
                            }
                        }
                        else if (categorySide == SideLeft)
                        {
                            if (!expandCaption)
                            {
                                captionX += ToInt(categoryWidth);
                                captionWidth -= ToInt(categoryWidth);
                            }
                        }
                        else if (categorySide == SideRight && !expandCaption)
                        {
                            captionWidth -= ToInt(categoryWidth);
                        }
                    }
                    if (galleryCaptionVisible && galleryCaptionInOut == PanelInside && galleryCaptionSide == SideBottom && ToInt(galleryCaptionPriority) < ToInt(captionPriority))
                    {
                        captionY += ToInt(galleryCaptionHeight);
                    }
                }
            }

            // Gallery caption position.
            if (galleryCaptionInOut == PanelOutside)
            {
                // The gallery caption is placed with the same rules as the media caption, with
                // priorities compared against GalleryCaptionPriority.
                galleryCaptionWidth = ToInt(originalImageWidth);
                if (galleryCaptionSide == SideTop)
                {
                    galleryCaptionX = 0;
                    galleryCaptionY = 0;
                    if (thumbInOut == PanelOutside)
                    {
                        if (thumbSide == SideTop)
                        {
                            if (ToInt(thumbnailPriority) < ToInt(galleryCaptionPriority))
                            {
                                galleryCaptionY += ToInt(thumbHeight);
                            }
                        }
                        else if (thumbSide == SideLeft)
                        {
                            if (!expandGalleryCaption)
                            {
                                galleryCaptionX += ToInt(thumbWidth);
                                galleryCaptionWidth -= ToInt(thumbWidth);
                            }
                        }
                        else if (thumbSide == SideRight && !expandGalleryCaption)
                        {
                            galleryCaptionWidth -= ToInt(thumbWidth);
                        }
                    }
                    if (displayNested && categoryInOut == PanelOutside)
                    {
                        if (categorySide == SideTop)
                        {
                            if (ToInt(categoryPriority) < ToInt(galleryCaptionPriority))
                            {
                                galleryCaptionY += ToInt(categoryHeight);
                            }
                        }
                        else if (categorySide == SideLeft)
                        {
                            if (!expandGalleryCaption)
                            {
                                galleryCaptionX += ToInt(categoryWidth);
                                galleryCaptionWidth -= ToInt(categoryWidth);
                            }
                        }
                        else if (categorySide == SideRight && !expandGalleryCaption)
                        {
                            galleryCaptionWidth -= ToInt(categoryWidth);
                        }
                    }
                    // An outranking top media caption pushes the gallery caption down. This
                    // mirrors the gallery-caption check in the media caption section.
                    if (mediaCaptionVisible && captionInOut == PanelOutside && captionSide == SideTop && ToInt(captionPriority) < ToInt(galleryCaptionPriority))
                    {
                        galleryCaptionY += ToInt(captionHeight);
                    }
                }
                else if (galleryCaptionSide == SideBottom)
                {
                    galleryCaptionX = 0;
                    galleryCaptionY = 0;
                    if (thumbInOut == PanelOutside)
                    {
                        if (thumbSide == SideBottom)
                        {
                            // As for the media caption, bottom offsets use a greater-than
                            // comparison of priority numbers.
                            if (ToInt(thumbnailPriority) > ToInt(galleryCaptionPriority))
                            {
                                galleryCaptionY += ToInt(thumbHeight);
                            }
                        }
                        else if (thumbSide == SideLeft)
                        {
                            if (!expandGalleryCaption)
                            {
                                galleryCaptionX += ToInt(thumbWidth);
                                galleryCaptionWidth -= ToInt(thumbWidth);
                            }
                        }
                        else if (thumbSide == SideRight && !expandGalleryCaption)
                        {
                            galleryCaptionWidth -= ToInt(thumbWidth);
                        }
                    }
                    if (displayNested && categoryInOut == PanelOutside)
                    {
                        if (categorySide == SideBottom)
                        {
                            if (ToInt(categoryPriority) > ToInt(galleryCaptionPriority))
                            {
                                galleryCaptionY += ToInt(categoryHeight);
                            }
                        }
                        else if (categorySide == SideLeft)
                        {
                            if (!expandGalleryCaption)
                            {
                                galleryCaptionX += ToInt(categoryWidth);
                                galleryCaptionWidth -= ToInt(categoryWidth);
                            }
                        }
                        else if (categorySide == SideRight && !expandGalleryCaption)
                        {
                            galleryCaptionWidth -= ToInt(categoryWidth);
                        }
                    }
                    if (mediaCaptionVisible && captionInOut == PanelOutside && captionSide == SideBottom && ToInt(captionPriority) < ToInt(galleryCaptionPriority))
                    {
                        galleryCaptionY += ToInt(captionHeight);
                    }
                }
            }
            else if (galleryCaptionInOut == PanelInside)
            {
                galleryCaptionWidth = imageWidth;
                if (galleryCaptionSide == SideTop)
                {
                    galleryCaptionX = imageX;
                    galleryCaptionY = imageY;
                    if (thumbInOut == PanelInside)
                    {
                        if (thumbSide == SideTop)
                        {
                            if (ToInt(thumbnailPriority) < ToInt(galleryCaptionPriority))
                            {
                                galleryCaptionY += ToInt(thumbHeight);
                            }
                        }
                        else if (thumbSide == SideLeft)
                        {
                            if (!expandGalleryCaption)
                            {
                                galleryCaptionX += ToInt(thumbWidth);
                                galleryCaptionWidth -= ToInt(thumbWidth);
                            }
                        }
                        else if (thumbSide == SideRight && !expandGalleryCaption)
                        {
                            galleryCaptionWidth -= ToInt(thumbWidth);
                        }
                    }
                    if (displayNested && categoryInOut == PanelInside)
                    {
                        if (categorySide == SideTop)
                        {
                            if (ToInt(categoryPriority) < ToInt(galleryCaptionPriority))
                            {
                                galleryCaptionY += ToInt(categoryHeight);
                            }
                        }
                        else if (categorySide == SideLeft)
                        {
                            if (!expandGalleryCaption)
                            {
                                galleryCaptionX += ToInt(categoryWidth);
                                galleryCaptionWidth -= ToInt(categoryWidth);
                            }
                        }
                        else if (categorySide == SideRight && !expandGalleryCaption)
                        {
                            galleryCaptionWidth -= ToInt(categoryWidth);
                        }
                    }
                    if (mediaCaptionVisible && captionInOut == PanelInside && captionSide == SideTop && ToInt(captionPriority) < ToInt(galleryCaptionPriority))
                    {
                        galleryCaptionY += ToInt(captionHeight);
                    }
                }
                else if (galleryCaptionSide == SideBottom)
                {
                    galleryCaptionX = imageX;
                    // An inside bottom gallery caption uses the space left under the image in the
                    // original height, like the media caption.
                    galleryCaptionY = ToInt(originalImageHeight) - (imageY + imageHeight);
                    if (thumbInOut == PanelInside)
                    {
                        if (thumbSide == SideTop || thumbSide == SideBottom)
                        {
                            if (ToInt(thumbnailPriority) < ToInt(galleryCaptionPriority))
                            {
                                galleryCaptionY += ToInt(thumbHeight);
                            }
                        }
                        else if (thumbSide == SideLeft)
                        {
                            if (!expandGalleryCaption)
                            {
                                galleryCaptionX += ToInt(thumbWidth);
                                galleryCaptionWidth -= ToInt(thumbWidth);
                            }
                        }
                        else if (thumbSide == SideRight && !expandGalleryCaption)
                        {
                            galleryCaptionWidth -= ToInt(thumbWidth);
                        }
                    }
                    if (displayNested && categoryInOut == PanelInside)
                    {
                        if (categorySide == SideTop)
                        {
                            // A top category that outranks the gallery caption adds its height
                            // under <. A bottom category below adds its height under >.
                            if (ToInt(categoryPriority) < ToInt(galleryCaptionPriority))
                            {
                                galleryCaptionY += ToInt(categoryHeight);
                            }
                        }
                        else if (categorySide == SideBottom)
                        {
                            if (ToInt(categoryPriority) > ToInt(galleryCaptionPriority))
                            {
                                galleryCaptionY += ToInt(categoryHeight);
                            }
                        }
                        else if (categorySide == SideLeft)
                        {
                            if (!expandGalleryCaption)
                            {
                                galleryCaptionX += ToInt(categoryWidth);
                                galleryCaptionWidth -= ToInt(categoryWidth);
                            }
                        }
                        else if (categorySide == SideRight && !expandGalleryCaption)
                        {
                            galleryCaptionWidth -= ToInt(categoryWidth);
                        }
                    }
                    if (mediaCaptionVisible && captionInOut == PanelInside && captionSide == SideBottom && ToInt(captionPriority) < ToInt(galleryCaptionPriority))
                    {
                        galleryCaptionY += ToInt(captionHeight);
                    }
                }
            }

            // The heights are reparsed so the written values are plain integers. This is also
            // where a title-only height of 30 reaches the stored settings.
            int captionHeightValue = ToInt(captionHeight);
            int galleryCaptionHeightValue = ToInt(galleryCaptionHeight);

            // All computed values are written back into myappSettings. The responsive block below
            // may then replace some of them, and the final fill reads whichever is left.
            myappSettings.GalleryCaptionX = galleryCaptionX.ToString();
            myappSettings.GalleryCaptionY = galleryCaptionY.ToString();
            myappSettings.GalleryCaptionWidth = galleryCaptionWidth.ToString();
            myappSettings.GalleryCaptionHeight = galleryCaptionHeightValue.ToString();
            myappSettings.GalleryCaptionInOut = galleryCaptionInOut;
            myappSettings.GalleryCaptionLRTB = galleryCaptionSide;
            myappSettings.CaptionX = captionX.ToString();
            myappSettings.CaptionY = captionY.ToString();
            myappSettings.CaptionWidth = captionWidth.ToString();
            myappSettings.CaptionHeight = captionHeightValue.ToString();
            myappSettings.CaptionInOut = captionInOut;
            myappSettings.CaptionLRTB = captionSide;
            // Thumbnail and category sizes stay strings throughout and are copied as they are,
            // including any adjusted by Subtract.
            myappSettings.ThumbPanelWidth = thumbWidth;
            myappSettings.ThumbPanelHeight = thumbHeight;
            myappSettings.ThumbPanelX = thumbX.ToString();
            myappSettings.ThumbPanelY = thumbY.ToString();
            myappSettings.ThumbPanelInOut = thumbInOut;
            myappSettings.ThumbPanelLRTB = thumbSide;
            myappSettings.CategoryWidth = categoryWidth;
            myappSettings.CategoryHeight = categoryHeight;
            myappSettings.CategoryX = categoryX.ToString();
            myappSettings.CategoryY = categoryY.ToString();
            myappSettings.CategoryInOut = categoryInOut;
            myappSettings.CategoryLRTB = categorySide;
            myappSettings.ImapgePanelWidth = imageWidth.ToString();
            myappSettings.ImapgePanelHeight = imageHeight.ToString();
            myappSettings.ImapgePanelTopX = imageX.ToString();
            myappSettings.ImapgePanelTopY = imageY.ToString();
            // These flags are written back as bool.ToString, giving "True" or "False", so the
            // stored text is normalized for the Convert.ToBoolean calls below.
            myappSettings.ShowMediaTitleThumbnail = showMediaTitleThumbnail.ToString();
            myappSettings.ShowNavigation = showNavigation.ToString();
            myappSettings.ShowGalleryTitle = showGalleryTitle.ToString();
            myappSettings.ShowGalleryDescription = showGalleryDescription.ToString();
            myappSettings.SocialSharingButtons = socialSharingButtons.ToString();
            myappSettings.ShowTwitter = showTwitter.ToString();
            myappSettings.ShowFacebook = showFacebook.ToString();
            myappSettings.ShowGooglePlus = showGooglePlus.ToString();
            myappSettings.OverlayGallery = overlayGallery.ToString();
            myappSettings.NothngOnClick = nothingOnClick.ToString();
            myappSettings.NGThumbWidth = nestedThumbWidth;
            myappSettings.NGThumbHeight = nestedThumbHeight;

            // In responsive mode, most sizes and positions computed above are discarded in favour
            // of the values in respSettings. The image panel's top-left and height stay as
            // computed here, unless they are replaced by their Responsive counterparts.
            if (myappSettings.FixedResponsiveLayoutTypeSelect == LayoutResponsive)
            {
                myappSettings.ImapgePanelWidth = respSettings.ImapgePanelWidth;
                myappSettings.SSImageWidthResponsive = respSettings.SSImageWidthResponsive;
                myappSettings.SSImageHeightResponsive = respSettings.SSImageHeightResponsive;
                myappSettings.ThumbPanelWidthResponsive = respSettings.ThumbPanelWidthResponsive;
                myappSettings.ThumbPanelHeightResponsive = respSettings.ThumbPanelHeightResponsive;
                myappSettings.ThumbPanelXResponsive = respSettings.ThumbPanelXResponsive;
                myappSettings.ThumbPanelYResponsive = respSettings.ThumbPanelYResponsive;
                myappSettings.CategoryWidthResponsive = respSettings.CategoryWidthResponsive;
                myappSettings.CategoryHeightResponsive = respSettings.CategoryHeightResponsive;
                myappSettings.CategoryXResponsive = respSettings.CategoryXResponsive;
                myappSettings.CategoryYResponsive = respSettings.CategoryYResponsive;
                myappSettings.CaptionWidthResponsive = respSettings.CaptionWidthResponsive;
                myappSettings.CaptionHeightResponsive = respSettings.CaptionHeightResponsive;
                myappSettings.CaptionXResponsive = respSettings.CaptionXResponsive;
                myappSettings.CaptionYResponsive = respSettings.CaptionYResponsive;
                myappSettings.GalleryCaptionWidthResponsive = respSettings.GalleryCaptionWidthResponsive;
                myappSettings.GalleryCaptionHeightResponsive = respSettings.GalleryCaptionHeightResponsive;
                myappSettings.GalleryCaptionXResponsive = respSettings.GalleryCaptionXResponsive;
                myappSettings.GalleryCaptionYResponsive = respSettings.GalleryCaptionYResponsive;
                myappSettings.ImapgePanelWidthResponsive = respSettings.ImapgePanelWidthResponsive;
                myappSettings.ImapgePanelHeightResponsive = respSettings.ImapgePanelHeightResponsive;

                // In responsive mode the stored pixel width is divided by 100 and saved back as a
                // decimal string. For example, "850" becomes 8.5, saved as "8.5", and "800"
                // becomes "8". decimal.ToString follows the current culture, so a comma decimal
                // separator is replaced with a dot to keep the stored form uniform.
                decimal widthFraction = Convert.ToDecimal(originalImageWidth) / 100;
                myappSettings.SSImageWidth = widthFraction.ToString().Replace(",", ".");

                // CaptionY, CategoryX and CategoryY are not copied. They keep the fixed-mode
                // values computed above.
                myappSettings.ThumbPanelWidth = respSettings.ThumbPanelWidth;
                myappSettings.CaptionWidth = respSettings.CaptionWidth;
                myappSettings.CaptionHeight = respSettings.CaptionHeight;
                myappSettings.GalleryCaptionWidth = respSettings.GalleryCaptionWidth;
                myappSettings.GalleryCaptionHeight = respSettings.GalleryCaptionHeight;
                myappSettings.GalleryCaptionX = respSettings.GalleryCaptionX;
                myappSettings.GalleryCaptionY = respSettings.GalleryCaptionY;
                myappSettings.CategoryInOut = respSettings.CategoryInOut;
                // This reads the ThumbDirection worked out above, before it is replaced from
                // respSettings a few lines down. Moving the direction copy above this check would
                // change which CaptionX is kept.
                if (myappSettings.ThumbDirection == DirectionVertical)
                {
                    myappSettings.CaptionX = respSettings.CaptionX;
                }
                // Like the CaptionX check, this reads the CategoryDirection computed here, which
                // is overwritten from respSettings afterwards. The fixed-mode category size is
                // kept only when the category runs vertically.
                if (myappSettings.CategoryDirection != DirectionVertical)
                {
                    myappSettings.CategoryWidth = respSettings.CategoryWidth;
                    myappSettings.CategoryHeight = respSettings.CategoryHeight;
                }
                myappSettings.ImapgePanelTopXResponsive = respSettings.ImapgePanelTopXResponsive;
                myappSettings.ImapgePanelTopYResponsive = respSettings.ImapgePanelTopYResponsive;
                // The directions are replaced only after the two checks above have read the
                // computed ones.
                myappSettings.ThumbDirection = respSettings.ThumbDirection;
                myappSettings.CategoryDirection = respSettings.CategoryDirection;
                // This is an exact, case-sensitive match against "False". Any other spelling of
                // false leaves the category size and placement as copied above. When it matches,
                // the category is zeroed and marked inside, so it takes no room in responsive
                // output.
                if (myappSettings.DisplayNestedGalleries == NestedGalleriesOff)
                {
                    myappSettings.CategoryHeight = NoSize;
                    myappSettings.CategoryWidth = NoSize;
                    myappSettings.CategoryInOut = PanelInside;
                }
            }

            // The same variable serves each TryParse below. TryParse sets it on every call, so no
            // earlier result carries over.
            bool parsed;
            chameleonSettings.ASSInterval = ToInt(myappSettings.ASSInterval);
            chameleonSettings.AudioPlayOnLoad = Convert.ToBoolean(myappSettings.PlayOnLoad);
            chameleonSettings.AudioPlayPlace = myappSettings.AudioPlayPlace;
            // This reads the settings after the responsive overrides. With a responsive layout, a
            // non-integer CaptionHeight taken from respSettings makes this throw.
            chameleonSettings.CaptionHeight = ToInt(myappSettings.CaptionHeight);
            chameleonSettings.CaptionHeightResponsive = Convert.ToBoolean(myappSettings.CaptionHeightResponsive);
            chameleonSettings.CaptionInOut = myappSettings.CaptionInOut;
            chameleonSettings.CaptionLRTB = myappSettings.CaptionLRTB;
            chameleonSettings.CaptionWidth = ToInt(myappSettings.CaptionWidth);
            chameleonSettings.CaptionWidthResponsive = Convert.ToBoolean(myappSettings.CaptionWidthResponsive);
            chameleonSettings.CaptionX = ToInt(myappSettings.CaptionX);
            chameleonSettings.CaptionXResponsive = Convert.ToBoolean(myappSettings.CaptionXResponsive);
            chameleonSettings.CaptionY = ToInt(myappSettings.CaptionY);
            chameleonSettings.CaptionYResponsive = Convert.ToBoolean(myappSettings.CaptionYResponsive);
            chameleonSettings.CategoryDirection = myappSettings.CategoryDirection;
            chameleonSettings.CategoryHeight = ToInt(myappSettings.CategoryHeight);
            chameleonSettings.CategoryHeightResponsive = Convert.ToBoolean(myappSettings.CategoryHeightResponsive);
            chameleonSettings.CategoryInOut = myappSettings.CategoryInOut;
            chameleonSettings.CategoryLRTB = myappSettings.CategoryLRTB;
            chameleonSettings.CategoryWidth = ToInt(myappSettings.CategoryWidth);
            chameleonSettings.CategoryWidthResponsive = Convert.ToBoolean(myappSettings.CategoryWidthResponsive);
            chameleonSettings.CategoryX = ToInt(myappSettings.CategoryX);
            chameleonSettings.CategoryXResponsive = Convert.ToBoolean(myappSettings.CategoryXResponsive);
            chameleonSettings.CategoryY = ToInt(myappSettings.CategoryY);
            chameleonSettings.CategoryYResponsive = Convert.ToBoolean(myappSettings.CategoryYResponsive);
            chameleonSettings.CSSThemeDisplayStyle = myappSettings.CSSThemeDisplayStyle;
            chameleonSettings.GalleryCaptionHeight = ToInt(myappSettings.GalleryCaptionHeight);
            chameleonSettings.GalleryCaptionHeightResponsive = Convert.ToBoolean(myappSettings.GalleryCaptionHeightResponsive);
            chameleonSettings.GalleryCaptionInOut = myappSettings.GalleryCaptionInOut;
            chameleonSettings.GalleryCaptionLRTB = myappSettings.GalleryCaptionLRTB;
            chameleonSettings.GalleryCaptionWidth = ToInt(myappSettings.GalleryCaptionWidth);
            chameleonSettings.GalleryCaptionWidthResponsive = Convert.ToBoolean(myappSettings.GalleryCaptionWidthResponsive);
            chameleonSettings.GalleryCaptionX = ToInt(myappSettings.GalleryCaptionX);
            // TryParse is used so that a missing or malformed value gives false instead of an
            // exception.
            bool.TryParse(myappSettings.GalleryCaptionXResponsive, out parsed);
            chameleonSettings.GalleryCaptionXResponsive = parsed;
            chameleonSettings.GalleryCaptionY = ToInt(myappSettings.GalleryCaptionY);
            bool.TryParse(myappSettings.GalleryCaptionYResponsive, out parsed);
            chameleonSettings.GalleryCaptionYResponsive = parsed;
            chameleonSettings.ImapgePanelHeight = ToInt(myappSettings.ImapgePanelHeight);
            chameleonSettings.ImapgePanelHeightResponsive = Convert.ToBoolean(myappSettings.ImapgePanelHeightResponsive);
            chameleonSettings.ImapgePanelTopX = ToInt(myappSettings.ImapgePanelTopX);
            chameleonSettings.ImapgePanelTopXResponsive = Convert.ToBoolean(myappSettings.ImapgePanelTopXResponsive);
            chameleonSettings.ImapgePanelTopY = ToInt(myappSettings.ImapgePanelTopY);
            chameleonSettings.ImapgePanelTopYResponsive = Convert.ToBoolean(myappSettings.ImapgePanelTopYResponsive);
            chameleonSettings.ImapgePanelWidth = ToInt(myappSettings.ImapgePanelWidth);
            chameleonSettings.ImapgePanelWidthResponsive = Convert.ToBoolean(myappSettings.ImapgePanelWidthResponsive);
            chameleonSettings.LightboxOpacity = ToInt(myappSettings.LightboxOpacity);
            chameleonSettings.LightboxPadding = ToInt(myappSettings.LightboxPadding);
            chameleonSettings.LightboxShowEmail = Convert.ToBoolean(myappSettings.LightboxShowEmail);
            chameleonSettings.LightboxShowPrint = Convert.ToBoolean(myappSettings.LightboxShowPrint);
            chameleonSettings.LightboxSocialSharing = Convert.ToBoolean(myappSettings.LightboxSocialSharing);
            chameleonSettings.LightboxTitle = Convert.ToBoolean(myappSettings.LightboxTitle);
            chameleonSettings.LightboxDescription = Convert.ToBoolean(myappSettings.LightboxDescription);
            chameleonSettings.MediaSorting = myappSettings.MediaSorting;
            chameleonSettings.MediaSortingAscType = myappSettings.MediaSortingAscType;
            chameleonSettings.NestedSorting = myappSettings.NestedSorting;
            chameleonSettings.NestedSortingType = myappSettings.NestedSortingAscType;
            chameleonSettings.NewWindow = Convert.ToBoolean(myappSettings.NewWindow);
            chameleonSettings.NGShowdescription = Convert.ToBoolean(myappSettings.NGShowdescription);
            chameleonSettings.NGShowName = Convert.ToBoolean(myappSettings.NGShowName);
            chameleonSettings.NGThumbHeight = ToInt(myappSettings.NGThumbHeight);
            chameleonSettings.NGThumbWidth = ToInt(myappSettings.NGThumbWidth);
            chameleonSettings.NothngOnClick = Convert.ToBoolean(myappSettings.NothngOnClick);
            chameleonSettings.OpenMediaUrl = Convert.ToBoolean(myappSettings.OpenMediaUrl);
            chameleonSettings.OverlayColor = Convert.ToBoolean(myappSettings.OverlayColor);
            chameleonSettings.OverlayGallery = Convert.ToBoolean(myappSettings.OverlayGallery);
            chameleonSettings.PlayOnLoad = Convert.ToBoolean(myappSettings.PlayOnLoad);
            chameleonSettings.RandomizeMedia = Convert.ToBoolean(myappSettings.RandomizeMedia);
            chameleonSettings.ShowDescription = Convert.ToBoolean(myappSettings.ShowDescription);
            chameleonSettings.ShowFacebook = Convert.ToBoolean(myappSettings.ShowFacebook);
            chameleonSettings.ShowGalleryDescription = Convert.ToBoolean(myappSettings.ShowGalleryDescription);
            chameleonSettings.ShowGalleryTitle = Convert.ToBoolean(myappSettings.ShowGalleryTitle);
            chameleonSettings.ShowGooglePlus = Convert.ToBoolean(myappSettings.ShowGooglePlus);
            chameleonSettings.ShowMediaDescription = Convert.ToBoolean(myappSettings.ShowMediaDescription);
            chameleonSettings.ShowMediaTitle = Convert.ToBoolean(myappSettings.ShowMediaTitle);
            chameleonSettings.ShowMediaTitleThumbnail = Convert.ToBoolean(myappSettings.ShowMediaTitleThumbnail);
            chameleonSettings.ShowNavigation = Convert.ToBoolean(myappSettings.ShowNavigation);
            chameleonSettings.ShowPlayPause = Convert.ToBoolean(myappSettings.ShowPlayPause);
            chameleonSettings.ShowTitle = Convert.ToBoolean(myappSettings.ShowTitle);
            chameleonSettings.ShowTwitter = Convert.ToBoolean(myappSettings.ShowTwitter);
            chameleonSettings.SliderEffect = myappSettings.SliderEffect;
            chameleonSettings.SocialSharingButtons = Convert.ToBoolean(myappSettings.SocialSharingButtons);
            // TryParse is used here too, so a missing or malformed SSAutoSlide gives false.
            bool.TryParse(myappSettings.SSAutoSlide, out parsed);
            chameleonSettings.SSAutoSlide = parsed;
            chameleonSettings.SSAutoSlidePause = myappSettings.SSAutoSlidePause;
            chameleonSettings.SSImageHeight = ToInt(myappSettings.SSImageHeight);
            chameleonSettings.SSImageHeightResponsive = Convert.ToBoolean(myappSettings.SSImageHeightResponsive);
            // This is parsed as a decimal because responsive mode stores the width divided by 100,
            // such as "8.5", always with a dot, so it is read with the invariant culture.
            chameleonSettings.SSImageWidth = Convert.ToDecimal(myappSettings.SSImageWidth, System.Globalization.CultureInfo.InvariantCulture);
            chameleonSettings.SSImageWidthResponsive = Convert.ToBoolean(myappSettings.SSImageWidthResponsive);
            chameleonSettings.SSThumbImageHeight = ToInt(myappSettings.SSThumbImageHeight);
            chameleonSettings.SSThumbImageWidth = ToInt(myappSettings.SSThumbImageWidth);
            chameleonSettings.TGCSSFile = myappSettings.TGCSSFile;
            chameleonSettings.TGImageHeight = ToInt(myappSettings.TGImageHeight);
            chameleonSettings.TGImageWidth = ToInt(myappSettings.TGImageWidth);
            // Theme and ThemeStyle receive the same values as TGCSSFile and CSSThemeDisplayStyle.
            chameleonSettings.Theme = myappSettings.TGCSSFile;
            chameleonSettings.ThemeStyle = myappSettings.CSSThemeDisplayStyle;
            chameleonSettings.ThumbDirection = myappSettings.ThumbDirection;
            chameleonSettings.ThumbPanelHeight = ToInt(myappSettings.ThumbPanelHeight);
            chameleonSettings.ThumbPanelHeightResponsive = Convert.ToBoolean(myappSettings.ThumbPanelHeightResponsive);
            chameleonSettings.ThumbPanelInOut = myappSettings.ThumbPanelInOut;
            chameleonSettings.ThumbPanelLRTB = myappSettings.ThumbPanelLRTB;
            chameleonSettings.ThumbPanelWidth = ToInt(myappSettings.ThumbPanelWidth);
            chameleonSettings.ThumbPanelWidthResponsive = Convert.ToBoolean(myappSettings.ThumbPanelWidthResponsive);
            chameleonSettings.ThumbPanelX = ToInt(myappSettings.ThumbPanelX);
            chameleonSettings.ThumbPanelXResponsive = Convert.ToBoolean(myappSettings.ThumbPanelXResponsive);
            chameleonSettings.ThumbPanelY = ToInt(myappSettings.ThumbPanelY);
            chameleonSettings.ThumbPanelYResponsive = Convert.ToBoolean(myappSettings.ThumbPanelYResponsive);
            chameleonSettings.UseFlowPlayer = Convert.ToBoolean(myappSettings.UseFlowPlayer);
            chameleonSettings.VGSkin = myappSettings.VGSkin;
            chameleonSettings.VideoPlayPlace = myappSettings.VideoPlayPlace;
            // This is set from an exact, case-sensitive match with "responsive".
            chameleonSettings.Responsive = myappSettings.FixedResponsiveLayoutTypeSelect == LayoutResponsive;
            return chameleonSettings;
        }

        /// <summary>
        /// This is the XML-serialized record of one gallery's settings. Every value is kept as a
        /// string, including numbers and flags, and the parser converts them. Element names equal
        /// the property names, so renaming a property's ElementName breaks reading of stored XML.
        /// Elements missing from the XML leave their property null. Convert.ToInt32 and
        /// Convert.ToBoolean then give 0 or false, while TryParse gives false.
        /// </summary>
        [System.Xml.Serialization.XmlRoot(ElementName = "GallerySettings")]
        public class GallerySettings
        {
            #region XML Variables
            private string strGalleryID;
            private string strCategoryID;
            private string strDisplayType;
            private string strLightboxTitle;
            private string strLightboxOpacity;
            private string strLightboxPadding;
            private string strLightBoxSSAP;
            private string strLightboxShowFullscreen;
            private string strLightboxAnimationSpeed;
            private string strEbnableUserUpload;
            private string strSSTN4TitlePosition;
            private string strRolesToUpload;
            private string strUploadImages;
            private string strUploadVideo;
            private string strShowEnterUrl;
            private string strLightboxFullscreenTheme;
            private string strPortfolioShowFullscreen;
            private string strUploadAudio;
            private string strApproveMedia;
            private string strShowOnlyUpload;
            private string strDownloadRoles;
            private string strUseViewAsDownload;
            private string strShowDownloadLink;
            private string strPortfolioFullscreenTheme;
            private string strPortfolioMenuType;
            private string strPortfolioShowArrows;
            private string strPortfolioAutoHideArrows;
            private string strPortfolioDisplayTitle;
            private string strOverlayGallery;
            private string strProtfolioDDMFile;
            private string strPortfolioArrowFile;
            private string strLightboxFullscreenShowNavigation;
            private string strImageCarouselArrows;
            private string strIntegrateBlog;
            private string strUploadResize;
            private string strUploadResizeWidth;
            private string strUploadResizeHeight;
            private string strLightBoxSlideShow;
            private string strLightBoxSlideShowInterval;
            private string strQueryString;
            private string strStoredSizeX;
            private string strStoredSizeY;
            private string strShowTitle;
            private string strShowDescription;
            private string strShowMediaTitle;
            private string strShowMediaDescription;
            private string strIncludejQuery;
            private string strOverrideJquery;
            private string strShowMediaTitleThumbnail;
            private string strShowMediaDescriptionThumbnail;
            private string strOpenMediaUrl;
            private string strNewWindow;
            private string strASSInterval;
            private string strPortfolioRandomNumber;
            private string strRandomizeMedia;
            private string strSmartCrop;
            private string strShowPanel;
            private string strFilmStrip;
            private string strFilmStripSize;
            private string strSSImageWidth;
            private string strSSImageHeight;
            private string strSSImageWidthResponsive;
            private string strSSImageHeightResponsive;
            private string strSSThumbImageWidth;
            private string strSSThumbImageHeight;
            private string strSliderTransition;
            private string strSliderEffect;
            private string strSSAutoSlide;
            private string strSSAutoSlidePause;
            private string strSSAutoSlideRandom;
            private string strSSAutoStartRandom;
            private string strSSCSSFile;
            private string strOverlayPosition;
            private string strOverlaySize;
            private string strOverlayOpacity;
            private string strOverlayTextColor;
            private string strOverlayColor;
            private string strThumbnailPosition;
            private string strSSTNProportionally;
            private string strTransitionInterval;
            private string strTransitionSpeed;
            private string strBorderSize;
            private string strBorderColor;
            private string strPagingVisible;
            private string strTGColumns;
            private string strTGImageWidth;
            private string strTGImageHeight;
            private string strTGItemsPerPage;
            private string strTGCSSFile;
            private string strPreloaderType;
            private string strDisplayNestedGalleries;
            private string strNGShowName;
            private string strNGCatShowName;
            private string strNGThumbWidth;
            private string strNGCatResizeProportionally;
            private string strNGGalResizeProportionally;
            private string strNGColumns;
            private string strNGThumbHeight;
            private string strNGCategoryThumbWidth;
            private string strNGCategoryColumns;
            private string strNGCategroyThumbHeight;
            private string strNGShowdescription;
            private string strNGCatShowdescription;
            private string strNestedCategory;
            private string strNGListOfCategories;
            private string strNGShowAllCategories;
            private string strNGGalleriesToShow;
            private string strNGCategoriesToShow;
            private string strNGShowAllGalleries;
            private string strNGCategoryItems;
            private string strTGSmartResize;
            private string strLightboxDescription;
            private string strVGColumns;
            private string strVGNumOfColumns;
            private string strVGCSSFile;
            private string strVGSkin;
            private string strInfoButton;
            private string strStartPhoto;
            private string strPlayOnLoad;
            private string strInitialVolume;
            private string strAllowFullscren;
            private string strEmbed;
            private string strGenerateLink;
            private string strMainGallery;
            private string strShowCategory;
            private string strFlashGalTheme;
            private string strAGNumberOfColumns;
            private string strAudioVolume;
            private string strAudioPlayOnLoad;
            private string strTooltipPosition;
            private string strTargetPosition;
            private string strShowEffect;
            private string strShowEffectDuration;
            private string strHideEffect;
            private string strHideEffectDuration;
            private string strTooltipBorder;
            private string strTooltipRadius;
            private string strTooltipTheme;
            private string strVersion;
            private string strMediaSorting;
            private string strMediaSortingAscType;
            private string strCSSThemeDisplayStyle;
            private string strCaptionHeight;
            private string strCaptionHeightResponsive;
            private string strCaptionInOut;
            private string strCaptionLRTB;
            private string strCaptionWidth;
            private string strCaptionWidthResponsive;
            private string strCaptionX;
            private string strCaptionY;
            private string strCategoryDirection;
            private string strCategoryHeight;
            private string strCategoryInOut;
            private string strCategoryLRTB;
            private string strCategoryWidth;
            private string strCategoryX;
            private string strCategoryY;
            private string strGalleryCaptionHeight;
            private string strGalleryCaptionInOut;
            private string strGalleryCaptionLRTB;
            private string strGalleryCaptionWidth;
            private string strGalleryCaptionX;
            private string strGalleryCaptionXResponsive;
            private string strGalleryCaptionY;
            private string strGalleryCaptionYResponsive;
            private string strImapgePanelHeight;
            private string strImapgePanelHeightResponsive;
            private string strImapgePanelTopX;
            private string strImapgePanelTopXResponsive;
            private string strImapgePanelTopY;
            private string strImapgePanelTopYResponsive;
            private string strImapgePanelWidth;
            private string strImapgePanelWidthResponsive;
            private string strThumbDirection;
            private string strThumbPanelHeight;
            private string strThumbPanelHeightResponsive;
            private string strThumbPanelInOut;
            private string strThumbPanelLRTB;
            private string strThumbPanelWidth;
            private string strThumbPanelWidthResponsive;
            private string strThumbPanelX;
            private string strThumbPanelXResponsive;
            private string strThumbPanelY;
            private string strThumbPanelYResponsive;
            private string strRTMPFileURL;
            private string strRTMPServer;
            private string strShowTwitter;
            private string strShowGooglePlus;
            private string strShowFacebook;
            private string strOpenSocialSharingonButton;
            private string strDisplayControl;
            private string strNestedSortingAscType;
            private string strNestedSorting;
            private string strShowMediaLink;
            private string strSocialSharingButtons;
            private string strVideoGalleryPagging;
            private string strGallerificRandom;
            private string strLightboxSocialSharing;
            private string strLightboxShowPrint;
            private string strLbNestedbackButtonPos;
            private string strSSTNMainPanelBackColor;
            private string strSSTNFimStripBackColor;
            private string strLightboxShowEmail;
            private string strPortfolioShowAllButton;
            private string strVGShowImages;
            private string strImageStretch;
            private string strRepeatDirection;
            private string strFixedResponsiveLayoutTypeSelect;
            private string strChameleonLayoutTypePreset;
            private string strVideoPlayerLoop;
            private string strVideoPlayerScaling;
            private string strPortalSharing;
            private string strChameleonEnableDragging;
            private string strQtip2Show;
            private string strQtip2ShowTitle;
            private string strQtip2ShowDescription;
            private string strQtip2ShowPosition;
            private string strQtip2ShowStlye;
            private string strChameleonMainResizeMode;
            private string strGrayscaleThumbnails;
            private string strChameleonFullscreen;
            private string strPortfolioMenuWidth;
            private string strAudioPlayPlace;
            private string strVideoPlayPlace;
            private string strNothngOnClick;
            private string strThumbnailPriority;
            private string strExpandCategory;
            private string strExpandThumbnails;
            private string strExpandGalleryCaption;
            private string strExpandCaption;
            private string strCategoryPriority;
            private string strMediaCaptionPriority;
            private string strGalleryCaptionPriority;
            private string strShowGalleryTitle;
            private string strShowGalleryDescription;
            private string strShowNavigation;
            private string strShowPlayPause;
            private string strCategoryHeightResponsive;
            private string strCategoryWidthResponsive;
            private string strCategoryYResponsive;
            private string strCategoryXResponsive;
            private string strGalleryCaptionHeightResponsive;
            private string strGalleryCaptionWidthResponsive;
            private string strCaptionYResponsive;
            private string strCaptionXResponsive;
            private string strUseFlowPlayer;
            private string strShowToolTips;
            private string strShowGalleriesByUser;
            private string strShowAllUserImages;
            private string strUserImagesDisplayMode;
            private string strShowGalleryOwner;
            #endregion

            #region Public Variabls and Functions

            /// <summary>
            /// Constructor for this class.
            /// </summary>
            public GallerySettings()
            {
                // The serializer builds instances through this parameterless constructor. Stored
                // XML without a ChameleonMainResizeMode element therefore keeps "fixed", while
                // every other setting defaults to null.
                strChameleonMainResizeMode = "fixed";
            }

            [System.Xml.Serialization.XmlElement(ElementName = "GalleryID")]
            public string GalleryID
            {
                get { return strGalleryID; }
                set { strGalleryID = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "ImageStretch")]
            public string ImageStretch
            {
                get { return strImageStretch; }
                set { strImageStretch = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "RepeatDirection")]
            public string RepeatDirection
            {
                get { return strRepeatDirection; }
                set { strRepeatDirection = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "FixedResponsiveLayoutTypeSelect")]
            public string FixedResponsiveLayoutTypeSelect
            {
                get { return strFixedResponsiveLayoutTypeSelect; }
                set { strFixedResponsiveLayoutTypeSelect = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "ChameleonLayoutTypePreset")]
            public string ChameleonLayoutTypePreset
            {
                get { return strChameleonLayoutTypePreset; }
                set { strChameleonLayoutTypePreset = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "VideoPlayerLoop")]
            public string VideoPlayerLoop
            {
                get { return strVideoPlayerLoop; }
                set { strVideoPlayerLoop = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "VideoPlayerScaling")]
            public string VideoPlayerScaling
            {
                get { return strVideoPlayerScaling; }
                set { strVideoPlayerScaling = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "PortalSharing")]
            public string PortalSharing
            {
                get { return strPortalSharing; }
                set { strPortalSharing = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "ChameleonEnableDragging")]
            public string ChameleonEnableDragging
            {
                get { return strChameleonEnableDragging; }
                set { strChameleonEnableDragging = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "Qtip2Show")]
            public string Qtip2Show
            {
                get { return strQtip2Show; }
                set { strQtip2Show = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "Qtip2ShowTitle")]
            public string Qtip2ShowTitle
            {
                get { return strQtip2ShowTitle; }
                set { strQtip2ShowTitle = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "Qtip2ShowDescription")]
            public string Qtip2ShowDescription
            {
                get { return strQtip2ShowDescription; }
                set { strQtip2ShowDescription = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "Qtip2ShowPosition")]
            public string Qtip2ShowPosition
            {
                get { return strQtip2ShowPosition; }
                set { strQtip2ShowPosition = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "Qtip2ShowStlye")]
            public string Qtip2ShowStlye
            {
                get { return strQtip2ShowStlye; }
                set { strQtip2ShowStlye = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "ChameleonMainResizeMode")]
            public string ChameleonMainResizeMode
            {
                get { return strChameleonMainResizeMode; }
                set { strChameleonMainResizeMode = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "GrayscaleThumbnails")]
            public string GrayscaleThumbnails
            {
                get { return strGrayscaleThumbnails; }
                set { strGrayscaleThumbnails = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "ChameleonFullscreen")]
            public string ChameleonFullscreen
            {
                get { return strChameleonFullscreen; }
                set { strChameleonFullscreen = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "PortfolioMenuWidth")]
            public string PortfolioMenuWidth
            {
                get { return strPortfolioMenuWidth; }
                set { strPortfolioMenuWidth = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "CategoryID")]
            public string CategoryID
            {
                get { return strCategoryID; }
                set { strCategoryID = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "DisplayType")]
            public string DisplayType
            {
                get { return strDisplayType; }
                set { strDisplayType = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "CSSThemeDisplayStyle")]
            public string CSSThemeDisplayStyle
            {
                get { return strCSSThemeDisplayStyle; }
                set { strCSSThemeDisplayStyle = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "AudioPlayPlace")]
            public string AudioPlayPlace
            {
                get { return strAudioPlayPlace; }
                set { strAudioPlayPlace = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "VideoPlayPlace")]
            public string VideoPlayPlace
            {
                get { return strVideoPlayPlace; }
                set { strVideoPlayPlace = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "NothngOnClick")]
            public string NothngOnClick
            {
                get { return strNothngOnClick; }
                set { strNothngOnClick = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "ThumbnailPriority")]
            public string ThumbnailPriority
            {
                get { return strThumbnailPriority; }
                set { strThumbnailPriority = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "ExpandCategory")]
            public string ExpandCategory
            {
                get { return strExpandCategory; }
                set { strExpandCategory = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "ExpandThumbnails")]
            public string ExpandThumbnails
            {
                get { return strExpandThumbnails; }
                set { strExpandThumbnails = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "ExpandGalleryCaption")]
            public string ExpandGalleryCaption
            {
                get { return strExpandGalleryCaption; }
                set { strExpandGalleryCaption = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "ExpandCaption")]
            public string ExpandCaption
            {
                get { return strExpandCaption; }
                set { strExpandCaption = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "CategoryPriority")]
            public string CategoryPriority
            {
                get { return strCategoryPriority; }
                set { strCategoryPriority = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "MediaCaptionPriority")]
            public string MediaCaptionPriority
            {
                get { return strMediaCaptionPriority; }
                set { strMediaCaptionPriority = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "GalleryCaptionPriority")]
            public string GalleryCaptionPriority
            {
                get { return strGalleryCaptionPriority; }
                set { strGalleryCaptionPriority = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "ShowGalleryTitle")]
            public string ShowGalleryTitle
            {
                get { return strShowGalleryTitle; }
                set { strShowGalleryTitle = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "ShowGalleryDescription")]
            public string ShowGalleryDescription
            {
                get { return strShowGalleryDescription; }
                set { strShowGalleryDescription = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "ShowNavigation")]
            public string ShowNavigation
            {
                get { return strShowNavigation; }
                set { strShowNavigation = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "ShowPlayPause")]
            public string ShowPlayPause
            {
                get { return strShowPlayPause; }
                set { strShowPlayPause = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "ThumbDirection")]
            public string ThumbDirection
            {
                get { return strThumbDirection; }
                set { strThumbDirection = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "CategoryDirection")]
            public string CategoryDirection
            {
                get { return strCategoryDirection; }
                set { strCategoryDirection = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "ThumbPanelInOut")]
            public string ThumbPanelInOut
            {
                get { return strThumbPanelInOut; }
                set { strThumbPanelInOut = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "ThumbPanelLRTB")]
            public string ThumbPanelLRTB
            {
                get { return strThumbPanelLRTB; }
                set { strThumbPanelLRTB = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "CategoryHeight")]
            public string CategoryHeight
            {
                get { return strCategoryHeight; }
                set { strCategoryHeight = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "CategoryWidth")]
            public string CategoryWidth
            {
                get { return strCategoryWidth; }
                set { strCategoryWidth = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "CategoryHeightResponsive")]
            public string CategoryHeightResponsive
            {
                get { return strCategoryHeightResponsive; }
                set { strCategoryHeightResponsive = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "CategoryWidthResponsive")]
            public string CategoryWidthResponsive
            {
                get { return strCategoryWidthResponsive; }
                set { strCategoryWidthResponsive = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "CategoryY")]
            public string CategoryY
            {
                get { return strCategoryY; }
                set { strCategoryY = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "CategoryX")]
            public string CategoryX
            {
                get { return strCategoryX; }
                set { strCategoryX = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "CategoryYResponsive")]
            public string CategoryYResponsive
            {
                get { return strCategoryYResponsive; }
                set { strCategoryYResponsive = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "CategoryXResponsive")]
            public string CategoryXResponsive
            {
                get { return strCategoryXResponsive; }
                set { strCategoryXResponsive = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "CategoryInOut")]
            public string CategoryInOut
            {
                get { return strCategoryInOut; }
                set { strCategoryInOut = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "CategoryLRTB")]
            public string CategoryLRTB
            {
                get { return strCategoryLRTB; }
                set { strCategoryLRTB = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "GalleryCaptionHeight")]
            public string GalleryCaptionHeight
            {
                get { return strGalleryCaptionHeight; }
                set { strGalleryCaptionHeight = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "GalleryCaptionWidth")]
            public string GalleryCaptionWidth
            {
                get { return strGalleryCaptionWidth; }
                set { strGalleryCaptionWidth = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "GalleryCaptionY")]
            public string GalleryCaptionY
            {
                get { return strGalleryCaptionY; }
                set { strGalleryCaptionY = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "GalleryCaptionX")]
            public string GalleryCaptionX
            {
                get { return strGalleryCaptionX; }
                set { strGalleryCaptionX = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "GalleryCaptionHeightResponsive")]
            public string GalleryCaptionHeightResponsive
            {
                get { return strGalleryCaptionHeightResponsive; }
                set { strGalleryCaptionHeightResponsive = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "GalleryCaptionWidthResponsive")]
            public string GalleryCaptionWidthResponsive
            {
                get { return strGalleryCaptionWidthResponsive; }
                set { strGalleryCaptionWidthResponsive = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "GalleryCaptionYResponsive")]
            public string GalleryCaptionYResponsive
            {
                get { return strGalleryCaptionYResponsive; }
                set { strGalleryCaptionYResponsive = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "GalleryCaptionXResponsive")]
            public string GalleryCaptionXResponsive
            {
                get { return strGalleryCaptionXResponsive; }
                set { strGalleryCaptionXResponsive = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "GalleryCaptionInOut")]
            public string GalleryCaptionInOut
            {
                get { return strGalleryCaptionInOut; }
                set { strGalleryCaptionInOut = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "GalleryCaptionLRTB")]
            public string GalleryCaptionLRTB
            {
                get { return strGalleryCaptionLRTB; }
                set { strGalleryCaptionLRTB = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "CaptionHeight")]
            public string CaptionHeight
            {
                get { return strCaptionHeight; }
                set { strCaptionHeight = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "CaptionWidth")]
            public string CaptionWidth
            {
                get { return strCaptionWidth; }
                set { strCaptionWidth = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "CaptionY")]
            public string CaptionY
            {
                get { return strCaptionY; }
                set { strCaptionY = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "CaptionX")]
            public string CaptionX
            {
                get { return strCaptionX; }
                set { strCaptionX = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "CaptionHeightResponsive")]
            public string CaptionHeightResponsive
            {
                get { return strCaptionHeightResponsive; }
                set { strCaptionHeightResponsive = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "CaptionWidthResponsive")]
            public string CaptionWidthResponsive
            {
                get { return strCaptionWidthResponsive; }
                set { strCaptionWidthResponsive = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "CaptionYResponsive")]
            public string CaptionYResponsive
            {
                get { return strCaptionYResponsive; }
                set { strCaptionYResponsive = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "CaptionXResponsive")]
            public string CaptionXResponsive
            {
                get { return strCaptionXResponsive; }
                set { strCaptionXResponsive = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "CaptionInOut")]
            public string CaptionInOut
            {
                get { return strCaptionInOut; }
                set { strCaptionInOut = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "CaptionLRTB")]
            public string CaptionLRTB
            {
                get { return strCaptionLRTB; }
                set { strCaptionLRTB = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "ImapgePanelTopY")]
            public string ImapgePanelTopY
            {
                get { return strImapgePanelTopY; }
                set { strImapgePanelTopY = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "ImapgePanelTopX")]
            public string ImapgePanelTopX
            {
                get { return strImapgePanelTopX; }
                set { strImapgePanelTopX = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "ImapgePanelTopYResponsive")]
            public string ImapgePanelTopYResponsive
            {
                get { return strImapgePanelTopYResponsive; }
                set { strImapgePanelTopYResponsive = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "ImapgePanelTopXResponsive")]
            public string ImapgePanelTopXResponsive
            {
                get { return strImapgePanelTopXResponsive; }
                set { strImapgePanelTopXResponsive = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "ImapgePanelWidth")]
            public string ImapgePanelWidth
            {
                get { return strImapgePanelWidth; }
                set { strImapgePanelWidth = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "ImapgePanelHeight")]
            public string ImapgePanelHeight
            {
                get { return strImapgePanelHeight; }
                set { strImapgePanelHeight = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "ImapgePanelWidthResponsive")]
            public string ImapgePanelWidthResponsive
            {
                get { return strImapgePanelWidthResponsive; }
                set { strImapgePanelWidthResponsive = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "ImapgePanelHeightResponsive")]
            public string ImapgePanelHeightResponsive
            {
                get { return strImapgePanelHeightResponsive; }
                set { strImapgePanelHeightResponsive = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "ThumbPanelWidth")]
            public string ThumbPanelWidth
            {
                get { return strThumbPanelWidth; }
                set { strThumbPanelWidth = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "ThumbPanelHeight")]
            public string ThumbPanelHeight
            {
                get { return strThumbPanelHeight; }
                set { strThumbPanelHeight = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "ThumbPanelWidthResponsive")]
            public string ThumbPanelWidthResponsive
            {
                get { return strThumbPanelWidthResponsive; }
                set { strThumbPanelWidthResponsive = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "ThumbPanelHeightResponsive")]
            public string ThumbPanelHeightResponsive
            {
                get { return strThumbPanelHeightResponsive; }
                set { strThumbPanelHeightResponsive = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "ThumbPanelY")]
            public string ThumbPanelY
            {
                get { return strThumbPanelY; }
                set { strThumbPanelY = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "ThumbPanelX")]
            public string ThumbPanelX
            {
                get { return strThumbPanelX; }
                set { strThumbPanelX = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "ThumbPanelYResponsive")]
            public string ThumbPanelYResponsive
            {
                get { return strThumbPanelYResponsive; }
                set { strThumbPanelYResponsive = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "ThumbPanelXResponsive")]
            public string ThumbPanelXResponsive
            {
                get { return strThumbPanelXResponsive; }
                set { strThumbPanelXResponsive = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "RTMPFileURL")]
            public string RTMPFileURL
            {
                get { return strRTMPFileURL; }
                set { strRTMPFileURL = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "RTMPServer")]
            public string RTMPServer
            {
                get { return strRTMPServer; }
                set { strRTMPServer = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "ShowTwitter")]
            public string ShowTwitter
            {
                get { return strShowTwitter; }
                set { strShowTwitter = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "ShowGooglePlus")]
            public string ShowGooglePlus
            {
                get { return strShowGooglePlus; }
                set { strShowGooglePlus = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "ShowFacebook")]
            public string ShowFacebook
            {
                get { return strShowFacebook; }
                set { strShowFacebook = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "OpenSocialSharingonButton")]
            public string OpenSocialSharingonButton
            {
                get { return strOpenSocialSharingonButton; }
                set { strOpenSocialSharingonButton = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "DisplayControl")]
            public string DisplayControl
            {
                get { return strDisplayControl; }
                set { strDisplayControl = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "NestedSortingAscType")]
            public string NestedSortingAscType
            {
                get { return strNestedSortingAscType; }
                set { strNestedSortingAscType = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "NestedSorting")]
            public string NestedSorting
            {
                get { return strNestedSorting; }
                set { strNestedSorting = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "ShowMediaLink")]
            public string ShowMediaLink
            {
                get { return strShowMediaLink; }
                set { strShowMediaLink = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "SocialSharingButtons")]
            public string SocialSharingButtons
            {
                get { return strSocialSharingButtons; }
                set { strSocialSharingButtons = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "VideoGalleryPagging")]
            public string VideoGalleryPagging
            {
                get { return strVideoGalleryPagging; }
                set { strVideoGalleryPagging = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "GallerificRandom")]
            public string GallerificRandom
            {
                get { return strGallerificRandom; }
                set { strGallerificRandom = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "LightboxSocialSharing")]
            public string LightboxSocialSharing
            {
                get { return strLightboxSocialSharing; }
                set { strLightboxSocialSharing = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "LightboxShowPrint")]
            public string LightboxShowPrint
            {
                get { return strLightboxShowPrint; }
                set { strLightboxShowPrint = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "LbNestedbackButtonPos")]
            public string LbNestedbackButtonPos
            {
                get { return strLbNestedbackButtonPos; }
                set { strLbNestedbackButtonPos = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "SSTNMainPanelBackColor")]
            public string SSTNMainPanelBackColor
            {
                get { return strSSTNMainPanelBackColor; }
                set { strSSTNMainPanelBackColor = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "SSTNFimStripBackColor")]
            public string SSTNFimStripBackColor
            {
                get { return strSSTNFimStripBackColor; }
                set { strSSTNFimStripBackColor = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "LightboxShowEmail")]
            public string LightboxShowEmail
            {
                get { return strLightboxShowEmail; }
                set { strLightboxShowEmail = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "PortfolioShowAllButton")]
            public string PortfolioShowAllButton
            {
                get { return strPortfolioShowAllButton; }
                set { strPortfolioShowAllButton = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "VGShowImages")]
            public string VGShowImages
            {
                get { return strVGShowImages; }
                set { strVGShowImages = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "LightboxTitle")]
            public string LightboxTitle
            {
                get { return strLightboxTitle; }
                set { strLightboxTitle = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "LightboxOpacity")]
            public string LightboxOpacity
            {
                get { return strLightboxOpacity; }
                set { strLightboxOpacity = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "LightboxPadding")]
            public string LightboxPadding
            {
                get { return strLightboxPadding; }
                set { strLightboxPadding = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "LightBoxSSAP")]
            public string LightBoxSSAP
            {
                get { return strLightBoxSSAP; }
                set { strLightBoxSSAP = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "LightboxShowFullscreen")]
            public string LightboxShowFullscreen
            {
                get { return strLightboxShowFullscreen; }
                set { strLightboxShowFullscreen = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "LightboxAnimationSpeed")]
            public string LightboxAnimationSpeed
            {
                get { return strLightboxAnimationSpeed; }
                set { strLightboxAnimationSpeed = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "EbnableUserUpload")]
            public string EbnableUserUpload
            {
                get { return strEbnableUserUpload; }
                set { strEbnableUserUpload = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "SSTN4TitlePosition")]
            public string SSTN4TitlePosition
            {
                get { return strSSTN4TitlePosition; }
                set { strSSTN4TitlePosition = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "RolesToUpload")]
            public string RolesToUpload
            {
                get { return strRolesToUpload; }
                set { strRolesToUpload = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "UploadImages")]
            public string UploadImages
            {
                get { return strUploadImages; }
                set { strUploadImages = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "UploadVideo")]
            public string UploadVideo
            {
                get { return strUploadVideo; }
                set { strUploadVideo = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "ShowEnterUrl")]
            public string ShowEnterUrl
            {
                get { return strShowEnterUrl; }
                set { strShowEnterUrl = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "LightboxFullscreenTheme")]
            public string LightboxFullscreenTheme
            {
                get { return strLightboxFullscreenTheme; }
                set { strLightboxFullscreenTheme = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "PortfolioShowFullscreen")]
            public string PortfolioShowFullscreen
            {
                get { return strPortfolioShowFullscreen; }
                set { strPortfolioShowFullscreen = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "UploadAudio")]
            public string UploadAudio
            {
                get { return strUploadAudio; }
                set { strUploadAudio = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "ApproveMedia")]
            public string ApproveMedia
            {
                get { return strApproveMedia; }
                set { strApproveMedia = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "ShowOnlyUpload")]
            public string ShowOnlyUpload
            {
                get { return strShowOnlyUpload; }
                set { strShowOnlyUpload = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "DownloadRoles")]
            public string DownloadRoles
            {
                get { return strDownloadRoles; }
                set { strDownloadRoles = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "UseViewAsDownload")]
            public string UseViewAsDownload
            {
                get { return strUseViewAsDownload; }
                set { strUseViewAsDownload = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "ShowDownloadLink")]
            public string ShowDownloadLink
            {
                get { return strShowDownloadLink; }
                set { strShowDownloadLink = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "PortfolioFullscreenTheme")]
            public string PortfolioFullscreenTheme
            {
                get { return strPortfolioFullscreenTheme; }
                set { strPortfolioFullscreenTheme = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "PortfolioMenuType")]
            public string PortfolioMenuType
            {
                get { return strPortfolioMenuType; }
                set { strPortfolioMenuType = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "PortfolioShowArrows")]
            public string PortfolioShowArrows
            {
                get { return strPortfolioShowArrows; }
                set { strPortfolioShowArrows = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "PortfolioAutoHideArrows")]
            public string PortfolioAutoHideArrows
            {
                get { return strPortfolioAutoHideArrows; }
                set { strPortfolioAutoHideArrows = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "PortfolioDisplayTitle")]
            public string PortfolioDisplayTitle
            {
                get { return strPortfolioDisplayTitle; }
                set { strPortfolioDisplayTitle = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "OverlayGallery")]
            public string OverlayGallery
            {
                get { return strOverlayGallery; }
                set { strOverlayGallery = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "ProtfolioDDMFile")]
            public string ProtfolioDDMFile
            {
                get { return strProtfolioDDMFile; }
                set { strProtfolioDDMFile = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "PortfolioArrowFile")]
            public string PortfolioArrowFile
            {
                get { return strPortfolioArrowFile; }
                set { strPortfolioArrowFile = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "LightboxFullscreenShowNavigation")]
            public string LightboxFullscreenShowNavigation
            {
                get { return strLightboxFullscreenShowNavigation; }
                set { strLightboxFullscreenShowNavigation = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "ImageCarouselArrows")]
            public string ImageCarouselArrows
            {
                get { return strImageCarouselArrows; }
                set { strImageCarouselArrows = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "IntegrateBlog")]
            public string IntegrateBlog
            {
                get { return strIntegrateBlog; }
                set { strIntegrateBlog = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "UploadResize")]
            public string UploadResize
            {
                get { return strUploadResize; }
                set { strUploadResize = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "UploadResizeWidth")]
            public string UploadResizeWidth
            {
                get { return strUploadResizeWidth; }
                set { strUploadResizeWidth = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "UploadResizeHeight")]
            public string UploadResizeHeight
            {
                get { return strUploadResizeHeight; }
                set { strUploadResizeHeight = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "LightBoxSlideShow")]
            public string LightBoxSlideShow
            {
                get { return strLightBoxSlideShow; }
                set { strLightBoxSlideShow = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "LightBoxSlideShowInterval")]
            public string LightBoxSlideShowInterval
            {
                get { return strLightBoxSlideShowInterval; }
                set { strLightBoxSlideShowInterval = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "QueryString")]
            public string QueryString
            {
                get { return strQueryString; }
                set { strQueryString = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "StoredSizeX")]
            public string StoredSizeX
            {
                get { return strStoredSizeX; }
                set { strStoredSizeX = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "StoredSizeY")]
            public string StoredSizeY
            {
                get { return strStoredSizeY; }
                set { strStoredSizeY = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "ShowTitle")]
            public string ShowTitle
            {
                get { return strShowTitle; }
                set { strShowTitle = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "ShowDescription")]
            public string ShowDescription
            {
                get { return strShowDescription; }
                set { strShowDescription = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "ShowMediaTitle")]
            public string ShowMediaTitle
            {
                get { return strShowMediaTitle; }
                set { strShowMediaTitle = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "ShowMediaDescription")]
            public string ShowMediaDescription
            {
                get { return strShowMediaDescription; }
                set { strShowMediaDescription = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "IncludejQuery")]
            public string IncludejQuery
            {
                get { return strIncludejQuery; }
                set { strIncludejQuery = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "OverrideJquery")]
            public string OverrideJquery
            {
                get { return strOverrideJquery; }
                set { strOverrideJquery = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "ShowMediaTitleThumbnail")]
            public string ShowMediaTitleThumbnail
            {
                get { return strShowMediaTitleThumbnail; }
                set { strShowMediaTitleThumbnail = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "ShowMediaDescriptionThumbnail")]
            public string ShowMediaDescriptionThumbnail
            {
                get { return strShowMediaDescriptionThumbnail; }
                set { strShowMediaDescriptionThumbnail = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "OpenMediaUrl")]
            public string OpenMediaUrl
            {
                get { return strOpenMediaUrl; }
                set { strOpenMediaUrl = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "NewWindow")]
            public string NewWindow
            {
                get { return strNewWindow; }
                set { strNewWindow = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "ASSInterval")]
            public string ASSInterval
            {
                get { return strASSInterval; }
                set { strASSInterval = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "PortfolioRandomNumber")]
            public string PortfolioRandomNumber
            {
                get { return strPortfolioRandomNumber; }
                set { strPortfolioRandomNumber = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "RandomizeMedia")]
            public string RandomizeMedia
            {
                get { return strRandomizeMedia; }
                set { strRandomizeMedia = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "SmartCrop")]
            public string SmartCrop
            {
                get { return strSmartCrop; }
                set { strSmartCrop = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "ShowPanel")]
            public string ShowPanel
            {
                get { return strShowPanel; }
                set { strShowPanel = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "FilmStrip")]
            public string FilmStrip
            {
                get { return strFilmStrip; }
                set { strFilmStrip = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "FilmStripSize")]
            public string FilmStripSize
            {
                get { return strFilmStripSize; }
                set { strFilmStripSize = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "SSImageWidth")]
            public string SSImageWidth
            {
                get { return strSSImageWidth; }
                set { strSSImageWidth = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "SSImageHeight")]
            public string SSImageHeight
            {
                get { return strSSImageHeight; }
                set { strSSImageHeight = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "SSImageWidthResponsive")]
            public string SSImageWidthResponsive
            {
                get { return strSSImageWidthResponsive; }
                set { strSSImageWidthResponsive = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "SSImageHeightResponsive")]
            public string SSImageHeightResponsive
            {
                get { return strSSImageHeightResponsive; }
                set { strSSImageHeightResponsive = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "SSThumbImageWidth")]
            public string SSThumbImageWidth
            {
                get { return strSSThumbImageWidth; }
                set { strSSThumbImageWidth = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "SSThumbImageHeight")]
            public string SSThumbImageHeight
            {
                get { return strSSThumbImageHeight; }
                set { strSSThumbImageHeight = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "SliderTransition")]
            public string SliderTransition
            {
                get { return strSliderTransition; }
                set { strSliderTransition = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "SliderEffect")]
            public string SliderEffect
            {
                get { return strSliderEffect; }
                set { strSliderEffect = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "SSAutoSlide")]
            public string SSAutoSlide
            {
                get { return strSSAutoSlide; }
                set { strSSAutoSlide = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "SSAutoSlidePause")]
            public string SSAutoSlidePause
            {
                get { return strSSAutoSlidePause; }
                set { strSSAutoSlidePause = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "SSAutoSlideRandom")]
            public string SSAutoSlideRandom
            {
                get { return strSSAutoSlideRandom; }
                set { strSSAutoSlideRandom = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "SSAutoStartRandom")]
            public string SSAutoStartRandom
            {
                get { return strSSAutoStartRandom; }
                set { strSSAutoStartRandom = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "SSCSSFile")]
            public string SSCSSFile
            {
                get { return strSSCSSFile; }
                set { strSSCSSFile = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "OverlayPosition")]
            public string OverlayPosition
            {
                get { return strOverlayPosition; }
                set { strOverlayPosition = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "OverlaySize")]
            public string OverlaySize
            {
                get { return strOverlaySize; }
                set { strOverlaySize = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "OverlayOpacity")]
            public string OverlayOpacity
            {
                get { return strOverlayOpacity; }
                set { strOverlayOpacity = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "OverlayTextColor")]
            public string OverlayTextColor
            {
                get { return strOverlayTextColor; }
                set { strOverlayTextColor = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "OverlayColor")]
            public string OverlayColor
            {
                get { return strOverlayColor; }
                set { strOverlayColor = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "ThumbnailPosition")]
            public string ThumbnailPosition
            {
                get { return strThumbnailPosition; }
                set { strThumbnailPosition = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "SSTNProportionally")]
            public string SSTNProportionally
            {
                get { return strSSTNProportionally; }
                set { strSSTNProportionally = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "TransitionInterval")]
            public string TransitionInterval
            {
                get { return strTransitionInterval; }
                set { strTransitionInterval = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "TransitionSpeed")]
            public string TransitionSpeed
            {
                get { return strTransitionSpeed; }
                set { strTransitionSpeed = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "BorderSize")]
            public string BorderSize
            {
                get { return strBorderSize; }
                set { strBorderSize = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "BorderColor")]
            public string BorderColor
            {
                get { return strBorderColor; }
                set { strBorderColor = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "PagingVisible")]
            public string PagingVisible
            {
                get { return strPagingVisible; }
                set { strPagingVisible = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "TGColumns")]
            public string TGColumns
            {
                get { return strTGColumns; }
                set { strTGColumns = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "TGImageWidth")]
            public string TGImageWidth
            {
                get { return strTGImageWidth; }
                set { strTGImageWidth = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "TGImageHeight")]
            public string TGImageHeight
            {
                get { return strTGImageHeight; }
                set { strTGImageHeight = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "TGItemsPerPage")]
            public string TGItemsPerPage
            {
                get { return strTGItemsPerPage; }
                set { strTGItemsPerPage = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "TGCSSFile")]
            public string TGCSSFile
            {
                get { return strTGCSSFile; }
                set { strTGCSSFile = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "PreloaderType")]
            public string PreloaderType
            {
                get { return strPreloaderType; }
                set { strPreloaderType = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "DisplayNestedGalleries")]
            public string DisplayNestedGalleries
            {
                get { return strDisplayNestedGalleries; }
                set { strDisplayNestedGalleries = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "NGShowName")]
            public string NGShowName
            {
                get { return strNGShowName; }
                set { strNGShowName = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "NGCatShowName")]
            public string NGCatShowName
            {
                get { return strNGCatShowName; }
                set { strNGCatShowName = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "NGThumbWidth")]
            public string NGThumbWidth
            {
                get { return strNGThumbWidth; }
                set { strNGThumbWidth = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "NGCatResizeProportionally")]
            public string NGCatResizeProportionally
            {
                get { return strNGCatResizeProportionally; }
                set { strNGCatResizeProportionally = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "NGGalResizeProportionally")]
            public string NGGalResizeProportionally
            {
                get { return strNGGalResizeProportionally; }
                set { strNGGalResizeProportionally = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "NGColumns")]
            public string NGColumns
            {
                get { return strNGColumns; }
                set { strNGColumns = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "NGThumbHeight")]
            public string NGThumbHeight
            {
                get { return strNGThumbHeight; }
                set { strNGThumbHeight = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "NGCategoryThumbWidth")]
            public string NGCategoryThumbWidth
            {
                get { return strNGCategoryThumbWidth; }
                set { strNGCategoryThumbWidth = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "NGCategoryColumns")]
            public string NGCategoryColumns
            {
                get { return strNGCategoryColumns; }
                set { strNGCategoryColumns = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "NGCategroyThumbHeight")]
            public string NGCategroyThumbHeight
            {
                get { return strNGCategroyThumbHeight; }
                set { strNGCategroyThumbHeight = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "NGShowdescription")]
            public string NGShowdescription
            {
                get { return strNGShowdescription; }
                set { strNGShowdescription = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "NGCatShowdescription")]
            public string NGCatShowdescription
            {
                get { return strNGCatShowdescription; }
                set { strNGCatShowdescription = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "NestedCategory")]
            public string NestedCategory
            {
                get { return strNestedCategory; }
                set { strNestedCategory = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "NGListOfCategories")]
            public string NGListOfCategories
            {
                get { return strNGListOfCategories; }
                set { strNGListOfCategories = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "NGShowAllCategories")]
            public string NGShowAllCategories
            {
                get { return strNGShowAllCategories; }
                set { strNGShowAllCategories = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "NGGalleriesToShow")]
            public string NGGalleriesToShow
            {
                get { return strNGGalleriesToShow; }
                set { strNGGalleriesToShow = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "NGCategoriesToShow")]
            public string NGCategoriesToShow
            {
                get { return strNGCategoriesToShow; }
                set { strNGCategoriesToShow = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "NGShowAllGalleries")]
            public string NGShowAllGalleries
            {
                get { return strNGShowAllGalleries; }
                set { strNGShowAllGalleries = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "NGCategoryItems")]
            public string NGCategoryItems
            {
                get { return strNGCategoryItems; }
                set { strNGCategoryItems = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "TGSmartResize")]
            public string TGSmartResize
            {
                get { return strTGSmartResize; }
                set { strTGSmartResize = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "LightboxDescription")]
            public string LightboxDescription
            {
                get { return strLightboxDescription; }
                set { strLightboxDescription = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "VGColumns")]
            public string VGColumns
            {
                get { return strVGColumns; }
                set { strVGColumns = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "VGNumOfColumns")]
            public string VGNumOfColumns
            {
                get { return strVGNumOfColumns; }
                set { strVGNumOfColumns = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "VGCSSFile")]
            public string VGCSSFile
            {
                get { return strVGCSSFile; }
                set { strVGCSSFile = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "VGSkin")]
            public string VGSkin
            {
                get { return strVGSkin; }
                set { strVGSkin = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "InfoButton")]
            public string InfoButton
            {
                get { return strInfoButton; }
                set { strInfoButton = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "StartPhoto")]
            public string StartPhoto
            {
                get { return strStartPhoto; }
                set { strStartPhoto = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "PlayOnLoad")]
            public string PlayOnLoad
            {
                get { return strPlayOnLoad; }
                set { strPlayOnLoad = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "InitialVolume")]
            public string InitialVolume
            {
                get { return strInitialVolume; }
                set { strInitialVolume = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "AllowFullscren")]
            public string AllowFullscren
            {
                get { return strAllowFullscren; }
                set { strAllowFullscren = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "Embed")]
            public string Embed
            {
                get { return strEmbed; }
                set { strEmbed = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "GenerateLink")]
            public string GenerateLink
            {
                get { return strGenerateLink; }
                set { strGenerateLink = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "MainGallery")]
            public string MainGallery
            {
                get { return strMainGallery; }
                set { strMainGallery = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "ShowCategory")]
            public string ShowCategory
            {
                get { return strShowCategory; }
                set { strShowCategory = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "FlashGalTheme")]
            public string FlashGalTheme
            {
                get { return strFlashGalTheme; }
                set { strFlashGalTheme = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "AGNumberOfColumns")]
            public string AGNumberOfColumns
            {
                get { return strAGNumberOfColumns; }
                set { strAGNumberOfColumns = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "AudioVolume")]
            public string AudioVolume
            {
                get { return strAudioVolume; }
                set { strAudioVolume = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "AudioPlayOnLoad")]
            public string AudioPlayOnLoad
            {
                get { return strAudioPlayOnLoad; }
                set { strAudioPlayOnLoad = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "TooltipPosition")]
            public string TooltipPosition
            {
                get { return strTooltipPosition; }
                set { strTooltipPosition = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "TargetPosition")]
            public string TargetPosition
            {
                get { return strTargetPosition; }
                set { strTargetPosition = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "ShowEffect")]
            public string ShowEffect
            {
                get { return strShowEffect; }
                set { strShowEffect = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "ShowEffectDuration")]
            public string ShowEffectDuration
            {
                get { return strShowEffectDuration; }
                set { strShowEffectDuration = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "HideEffect")]
            public string HideEffect
            {
                get { return strHideEffect; }
                set { strHideEffect = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "HideEffectDuration")]
            public string HideEffectDuration
            {
                get { return strHideEffectDuration; }
                set { strHideEffectDuration = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "TooltipBorder")]
            public string TooltipBorder
            {
                get { return strTooltipBorder; }
                set { strTooltipBorder = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "TooltipRadius")]
            public string TooltipRadius
            {
                get { return strTooltipRadius; }
                set { strTooltipRadius = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "TooltipTheme")]
            public string TooltipTheme
            {
                get { return strTooltipTheme; }
                set { strTooltipTheme = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "Version")]
            public string Version
            {
                get { return strVersion; }
                set { strVersion = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "MediaSorting")]
            public string MediaSorting
            {
                get { return strMediaSorting; }
                set { strMediaSorting = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "MediaSortingAscType")]
            public string MediaSortingAscType
            {
                get { return strMediaSortingAscType; }
                set { strMediaSortingAscType = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "UseFlowPlayer")]
            public string UseFlowPlayer
            {
                get { return strUseFlowPlayer; }
                set { strUseFlowPlayer = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "ShowToolTips")]
            public string ShowToolTips
            {
                get { return strShowToolTips; }
                set { strShowToolTips = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "ShowGalleriesByUser")]
            public string ShowGalleriesByUser
            {
                get { return strShowGalleriesByUser; }
                set { strShowGalleriesByUser = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "ShowAllUserImages")]
            public string ShowAllUserImages
            {
                get { return strShowAllUserImages; }
                set { strShowAllUserImages = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "UserImagesDisplayMode")]
            public string UserImagesDisplayMode
            {
                get { return strUserImagesDisplayMode; }
                set { strUserImagesDisplayMode = value; }
            }

            [System.Xml.Serialization.XmlElement(ElementName = "ShowGalleryOwner")]
            public string ShowGalleryOwner
            {
                get { return strShowGalleryOwner; }
                set { strShowGalleryOwner = value; }
            }

            #endregion
        }
    }
}
