/*
 * Stores and loads the module's display settings in one of two SQL Server tables, and loads the
 * approved image media attached to a news article. InsertUpdateSettings writes one settings row as
 * an update-or-insert batch keyed on portal, module and article, where a null module or article ID
 * marks a row that applies across that level of the portal. GetSettings and GetSettingsByControl
 * query every row that applies to a given portal, module and article, sort them by Priority and
 * copy the first into a ChameleonSettings object, or return null when nothing matches.
 * GetChameleonImagesForAritce and GetRandomImagesFromGallerySorting join article media, media,
 * ratings and galleries into GalleryMedia lists, and use the DotNetNuke data cache only when
 * userId is -1. Each method prefixes its table names with the owner and qualifier string and takes
 * its own connection from QuasaRiaConnectionManager inside a using block, so no database state is
 * carried from one call to the next.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data.SqlClient;
using DotNetNuke.Entities.Users;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Host;
using DotNetNuke.Entities.Portals;
using System.Data;

#endregion

namespace EvriRen.Modules.LanraVexNews
{
    /// <summary>
    /// The ChameleonDB class provides all of the access to the database
    /// </summary>
    public class ChameleonDB
    {
        /// <summary>
        /// Inserts or updates settings for Chameleon
        /// </summary>
        /// <param name="Settings">ChameleonSettings object</param>
        public static void InsertUpdateSettings(ChameleonController.ChameleonSettings Settings, bool nestedChameleonSettings)
        {
            // Get owner and qualifier
            string ownerAndQualifer = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            // Get the name of the settings table
            string chameleonSettingsTable = nestedChameleonSettings ? ownerAndQualifer + "Ed_DNN_News_ChameleonNestedSettings" : ownerAndQualifer + "Ed_DNN_News_ChameleonSettings";

            // The using block disposes the connection however the method ends, including when the
            // batch throws. No Open call is made here, so the command can run only if
            // GetDBConnection hands back a connection that is already open.
            using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
            {
                // The batch tests for a row with the same portal, module and article key and
                // updates it, otherwise inserts one, so repeated saves for one key update rather
                // than add rows. The table name is one of two fixed names joined to the owner and
                // qualifier; every value travels as a parameter. A column added to the SET list
                // must also go into the INSERT column list and the VALUES list, and each @name
                // used needs a matching Parameters.Add below, or SQL Server rejects the batch for
                // an undeclared variable. Id and Priority are not written by this batch.
                SqlCommand cmd = new SqlCommand(@"
                    IF EXISTS (SELECT 1 FROM " + chameleonSettingsTable + @" WHERE PortalID = @PortalID
                            AND ((@ModuleSelect = 1 AND ModuleID IS NULL) OR (@ModuleSelect = 0 AND ModuleID = @ModuleID))
                            AND ((@ArticleSelect = 1 AND ArticleID IS NULL) OR (@ArticleSelect = 0 AND ArticleID = @ArticleID)))
                        UPDATE " + chameleonSettingsTable + @" SET
                            MainImageWidth = @MainImageWidth,
                            MainImageHeight = @MainImageHeight,
                            Template = @Template,
                            Theme = @Theme,
                            ThemeStyle = @ThemeStyle,
                            Responsive = @Responsive,
                            CSSThemeDisplayStyle = @CSSThemeDisplayStyle,
                            AudioPlayPlace = @AudioPlayPlace,
                            VideoPlayPlace = @VideoPlayPlace,
                            NothngOnClick = @NothngOnClick,
                            ShowGalleryTitle = @ShowGalleryTitle,
                            ShowGalleryDescription = @ShowGalleryDescription,
                            ShowNavigation = @ShowNavigation,
                            ShowPlayPause = @ShowPlayPause,
                            ThumbDirection = @ThumbDirection,
                            CategoryDirection = @CategoryDirection,
                            ThumbPanelInOut = @ThumbPanelInOut,
                            ThumbPanelLRTB = @ThumbPanelLRTB,
                            CategoryHeight = @CategoryHeight,
                            CategoryWidth = @CategoryWidth,
                            CategoryY = @CategoryY,
                            CategoryX = @CategoryX,
                            CategoryInOut = @CategoryInOut,
                            CategoryLRTB = @CategoryLRTB,
                            GalleryCaptionHeight = @GalleryCaptionHeight,
                            GalleryCaptionWidth = @GalleryCaptionWidth,
                            GalleryCaptionY = @GalleryCaptionY,
                            GalleryCaptionX = @GalleryCaptionX,
                            GalleryCaptionInOut = @GalleryCaptionInOut,
                            GalleryCaptionLRTB = @GalleryCaptionLRTB,
                            CaptionHeight = @CaptionHeight,
                            CaptionWidth = @CaptionWidth,
                            CaptionY = @CaptionY,
                            CaptionX = @CaptionX,
                            CaptionInOut = @CaptionInOut,
                            CaptionLRTB = @CaptionLRTB,
                            ImapgePanelTopY = @ImapgePanelTopY,
                            ImapgePanelTopX = @ImapgePanelTopX,
                            ImapgePanelWidth = @ImapgePanelWidth,
                            ImapgePanelHeight = @ImapgePanelHeight,
                            ThumbPanelWidth = @ThumbPanelWidth,
                            ThumbPanelHeight = @ThumbPanelHeight,
                            ThumbPanelY = @ThumbPanelY,
                            ThumbPanelX = @ThumbPanelX,
                            ShowTwitter = @ShowTwitter,
                            ShowGooglePlus = @ShowGooglePlus,
                            ShowFacebook = @ShowFacebook,
                            NestedSortingType = @NestedSortingType,
                            NestedSorting = @NestedSorting,
                            SocialSharingButtons = @SocialSharingButtons,
                            LightboxSocialSharing = @LightboxSocialSharing,
                            LightboxShowPrint = @LightboxShowPrint,
                            LightboxShowEmail = @LightboxShowEmail,
                            LightboxTitle = @LightboxTitle,
                            LightboxDescription = @LightboxDescription,
                            LightboxOpacity = @LightboxOpacity,
                            LightboxPadding = @LightboxPadding,
                            OverlayGallery = @OverlayGallery,
                            ShowTitle = @ShowTitle,
                            ShowDescription = @ShowDescription,
                            ShowMediaTitle = @ShowMediaTitle,
                            ShowMediaDescription = @ShowMediaDescription,
                            ShowMediaTitleThumbnail = @ShowMediaTitleThumbnail,
                            OpenMediaUrl = @OpenMediaUrl,
                            NewWindow = @NewWindow,
                            ASSInterval = @ASSInterval,
                            RandomizeMedia = @RandomizeMedia,
                            SSImageWidth = @SSImageWidth,
                            SSImageHeight = @SSImageHeight,
                            SSThumbImageWidth = @SSThumbImageWidth,
                            SSThumbImageHeight = @SSThumbImageHeight,
                            SliderEffect = @SliderEffect,
                            SSAutoSlide = @SSAutoSlide,
                            SSAutoSlidePause = @SSAutoSlidePause,
                            OverlayColor = @OverlayColor,
                            TGImageWidth = @TGImageWidth,
                            TGImageHeight = @TGImageHeight,
                            TGCSSFile = @TGCSSFile,
                            NGShowName = @NGShowName,
                            NGShowdescription = @NGShowdescription,
                            NGThumbWidth = @NGThumbWidth,
                            NGThumbHeight = @NGThumbHeight,
                            VGSkin = @VGSkin,
                            PlayOnLoad = @PlayOnLoad,
                            AudioPlayOnLoad = @AudioPlayOnLoad,
                            MediaSorting = @MediaSorting,
                            MediaSortingAscType = @MediaSortingAscType,
                            UseFlowPlayer = @UseFlowPlayer,
                            CategoryHeightResponsive = @CategoryHeightResponsive,
                            CategoryWidthResponsive = @CategoryWidthResponsive,
                            CategoryYResponsive = @CategoryYResponsive,
                            CategoryXResponsive = @CategoryXResponsive,
                            GalleryCaptionHeightResponsive = @GalleryCaptionHeightResponsive,
                            GalleryCaptionWidthResponsive = @GalleryCaptionWidthResponsive,
                            GalleryCaptionYResponsive = @GalleryCaptionYResponsive,
                            GalleryCaptionXResponsive = @GalleryCaptionXResponsive,
                            CaptionHeightResponsive = @CaptionHeightResponsive,
                            CaptionWidthResponsive = @CaptionWidthResponsive,
                            CaptionYResponsive = @CaptionYResponsive,
                            CaptionXResponsive = @CaptionXResponsive,
                            ImapgePanelTopYResponsive = @ImapgePanelTopYResponsive,
                            ImapgePanelTopXResponsive = @ImapgePanelTopXResponsive,
                            ImapgePanelWidthResponsive = @ImapgePanelWidthResponsive,
                            ImapgePanelHeightResponsive = @ImapgePanelHeightResponsive,
                            ThumbPanelWidthResponsive = @ThumbPanelWidthResponsive,
                            ThumbPanelHeightResponsive = @ThumbPanelHeightResponsive,
                            ThumbPanelYResponsive = @ThumbPanelYResponsive,
                            ThumbPanelXResponsive = @ThumbPanelXResponsive,
                            SSImageWidthResponsive = @SSImageWidthResponsive,
                            SSImageHeightResponsive = @SSImageHeightResponsive,
                            MainImageResizeMode = @MainImageResizeMode,
                            ResponsiveMainImageWidth = @ResponsiveMainImageWidth,
                            GalleryLightbox = @GalleryLightbox,
                            ShowLinkToGravityGallery = @ShowLinkToGravityGallery,
                            GravityModuleTabId = @GravityModuleTabId,
                            GravityModuleModuleId = @GravityModuleModuleId,
                            ResponsiveMainImageHeight = @ResponsiveMainImageHeight,
                            HeightReference = @HeightReference,
                            JpegQuality = @JpegQuality
                        WHERE PortalID = @PortalID
                            AND ((@ModuleSelect = 1 AND ModuleID IS NULL) OR (@ModuleSelect = 0 AND ModuleID = @ModuleID))
                            AND ((@ArticleSelect = 1 AND ArticleID IS NULL) OR (@ArticleSelect = 0 AND ArticleID = @ArticleID))
                    ELSE
                        INSERT INTO " + chameleonSettingsTable + @" (PortalID, ModuleID, ArticleID,
                            MainImageWidth, MainImageHeight, Template, Theme, ThemeStyle, Responsive,
                            CSSThemeDisplayStyle, AudioPlayPlace, VideoPlayPlace, NothngOnClick,
                            ShowGalleryTitle, ShowGalleryDescription, ShowNavigation, ShowPlayPause,
                            ThumbDirection, CategoryDirection, ThumbPanelInOut, ThumbPanelLRTB,
                            CategoryHeight, CategoryWidth, CategoryY, CategoryX, CategoryInOut, CategoryLRTB,
                            GalleryCaptionHeight, GalleryCaptionWidth, GalleryCaptionY, GalleryCaptionX, GalleryCaptionInOut, GalleryCaptionLRTB,
                            CaptionHeight, CaptionWidth, CaptionY, CaptionX, CaptionInOut, CaptionLRTB,
                            ImapgePanelTopY, ImapgePanelTopX, ImapgePanelWidth, ImapgePanelHeight,
                            ThumbPanelWidth, ThumbPanelHeight, ThumbPanelY, ThumbPanelX,
                            ShowTwitter, ShowGooglePlus, ShowFacebook, NestedSortingType, NestedSorting,
                            SocialSharingButtons, LightboxSocialSharing, LightboxShowPrint, LightboxShowEmail,
                            LightboxTitle, LightboxDescription, LightboxOpacity, LightboxPadding, OverlayGallery,
                            ShowTitle, ShowDescription, ShowMediaTitle, ShowMediaDescription, ShowMediaTitleThumbnail,
                            OpenMediaUrl, NewWindow, ASSInterval, RandomizeMedia,
                            SSImageWidth, SSImageHeight, SSThumbImageWidth, SSThumbImageHeight,
                            SliderEffect, SSAutoSlide, SSAutoSlidePause, OverlayColor,
                            TGImageWidth, TGImageHeight, TGCSSFile, NGShowName, NGShowdescription, NGThumbWidth, NGThumbHeight,
                            VGSkin, PlayOnLoad, AudioPlayOnLoad, MediaSorting, MediaSortingAscType, UseFlowPlayer,
                            CategoryHeightResponsive, CategoryWidthResponsive, CategoryYResponsive, CategoryXResponsive,
                            GalleryCaptionHeightResponsive, GalleryCaptionWidthResponsive, GalleryCaptionYResponsive, GalleryCaptionXResponsive,
                            CaptionHeightResponsive, CaptionWidthResponsive, CaptionYResponsive, CaptionXResponsive,
                            ImapgePanelTopYResponsive, ImapgePanelTopXResponsive, ImapgePanelWidthResponsive, ImapgePanelHeightResponsive,
                            ThumbPanelWidthResponsive, ThumbPanelHeightResponsive, ThumbPanelYResponsive, ThumbPanelXResponsive,
                            SSImageWidthResponsive, SSImageHeightResponsive,
                            MainImageResizeMode, ResponsiveMainImageWidth, GalleryLightbox, ShowLinkToGravityGallery,
                            GravityModuleTabId, GravityModuleModuleId, ResponsiveMainImageHeight, HeightReference, JpegQuality)
                        VALUES (@PortalID, @ModuleID, @ArticleID,
                            @MainImageWidth, @MainImageHeight, @Template, @Theme, @ThemeStyle, @Responsive,
                            @CSSThemeDisplayStyle, @AudioPlayPlace, @VideoPlayPlace, @NothngOnClick,
                            @ShowGalleryTitle, @ShowGalleryDescription, @ShowNavigation, @ShowPlayPause,
                            @ThumbDirection, @CategoryDirection, @ThumbPanelInOut, @ThumbPanelLRTB,
                            @CategoryHeight, @CategoryWidth, @CategoryY, @CategoryX, @CategoryInOut, @CategoryLRTB,
                            @GalleryCaptionHeight, @GalleryCaptionWidth, @GalleryCaptionY, @GalleryCaptionX, @GalleryCaptionInOut, @GalleryCaptionLRTB,
                            @CaptionHeight, @CaptionWidth, @CaptionY, @CaptionX, @CaptionInOut, @CaptionLRTB,
                            @ImapgePanelTopY, @ImapgePanelTopX, @ImapgePanelWidth, @ImapgePanelHeight,
                            @ThumbPanelWidth, @ThumbPanelHeight, @ThumbPanelY, @ThumbPanelX,
                            @ShowTwitter, @ShowGooglePlus, @ShowFacebook, @NestedSortingType, @NestedSorting,
                            @SocialSharingButtons, @LightboxSocialSharing, @LightboxShowPrint, @LightboxShowEmail,
                            @LightboxTitle, @LightboxDescription, @LightboxOpacity, @LightboxPadding, @OverlayGallery,
                            @ShowTitle, @ShowDescription, @ShowMediaTitle, @ShowMediaDescription, @ShowMediaTitleThumbnail,
                            @OpenMediaUrl, @NewWindow, @ASSInterval, @RandomizeMedia,
                            @SSImageWidth, @SSImageHeight, @SSThumbImageWidth, @SSThumbImageHeight,
                            @SliderEffect, @SSAutoSlide, @SSAutoSlidePause, @OverlayColor,
                            @TGImageWidth, @TGImageHeight, @TGCSSFile, @NGShowName, @NGShowdescription, @NGThumbWidth, @NGThumbHeight,
                            @VGSkin, @PlayOnLoad, @AudioPlayOnLoad, @MediaSorting, @MediaSortingAscType, @UseFlowPlayer,
                            @CategoryHeightResponsive, @CategoryWidthResponsive, @CategoryYResponsive, @CategoryXResponsive,
                            @GalleryCaptionHeightResponsive, @GalleryCaptionWidthResponsive, @GalleryCaptionYResponsive, @GalleryCaptionXResponsive,
                            @CaptionHeightResponsive, @CaptionWidthResponsive, @CaptionYResponsive, @CaptionXResponsive,
                            @ImapgePanelTopYResponsive, @ImapgePanelTopXResponsive, @ImapgePanelWidthResponsive, @ImapgePanelHeightResponsive,
                            @ThumbPanelWidthResponsive, @ThumbPanelHeightResponsive, @ThumbPanelYResponsive, @ThumbPanelXResponsive,
                            @SSImageWidthResponsive, @SSImageHeightResponsive,
                            @MainImageResizeMode, @ResponsiveMainImageWidth, @GalleryLightbox, @ShowLinkToGravityGallery,
                            @GravityModuleTabId, @GravityModuleModuleId, @ResponsiveMainImageHeight, @HeightReference, @JpegQuality)",
                        cn);

                // Add parameters
                cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value =
                  Settings.PortalID;
                // The ID and its select flag are always set as a pair. A null ModuleID sends
                // DBNull with flag 1, so both WHERE clauses test ModuleID IS NULL, because
                // ModuleID = NULL is never true in SQL; a ModuleID of 5 sends 5 with flag 0, so
                // they test ModuleID = 5.
                if (Settings.ModuleID == null)
                {
                    // DBNull.Value, not a C# null, is what lets the INSERT branch write SQL NULL
                    // into ModuleID; a parameter whose Value is a C# null counts as not supplied
                    // and the batch fails.
                    cmd.Parameters.Add("@ModuleID", SqlDbType.Int).Value =
                      DBNull.Value;
                    cmd.Parameters.Add("@ModuleSelect", SqlDbType.Int).Value = 1;
                }
                else
                {
                    // Assigning the int? boxes its int value, and flag 0 switches both WHERE
                    // clauses to the equality test.
                    cmd.Parameters.Add("@ModuleID", SqlDbType.Int).Value =
                      Settings.ModuleID;
                    cmd.Parameters.Add("@ModuleSelect", SqlDbType.Int).Value = 0;
                }
                // The article key uses the same pairing. Example: ModuleID null and ArticleID 42
                // give ModuleSelect 1 and ArticleSelect 0, so the batch updates the row with
                // ModuleID NULL and ArticleID 42 if it exists, or inserts one carrying those two
                // values.
                if (Settings.ArticleID == null)
                {
                    cmd.Parameters.Add("@ArticleID", SqlDbType.Int).Value =
                      DBNull.Value;
                    cmd.Parameters.Add("@ArticleSelect", SqlDbType.Int).Value = 1;
                }
                else
                {
                    cmd.Parameters.Add("@ArticleID", SqlDbType.Int).Value =
                      Settings.ArticleID;
                    cmd.Parameters.Add("@ArticleSelect", SqlDbType.Int).Value = 0;
                }

                // When the gallery link is switched on, the lightbox type is
                // OpenDetailsInGravityGallery and both Gravity IDs are set, the media URL option
                // is forced on and the new-window option off. This runs before @OpenMediaUrl and
                // @NewWindow are filled, so the forced values are the ones stored, and because it
                // writes to the passed object the caller sees them afterwards too. If any of the
                // four conditions fails, both options keep what the caller set.
                if (Settings.ShowLinkToGravityGallery && Settings.GalleryLightbox == GalleryLightboxType.OpenDetailsInGravityGallery &&
                    Settings.GravityModuleTabId != null && Settings.GravityModuleModuleId != null)
                {
                    Settings.OpenMediaUrl = true;
                    Settings.NewWindow = false;
                }

                // Dimensions go in as Int with no range check here, so any int value, zero and
                // negatives included, reaches the table as given.
                cmd.Parameters.Add("@MainImageWidth", SqlDbType.Int).Value =
                  Settings.MainImageWidth;
                cmd.Parameters.Add("@MainImageHeight", SqlDbType.Int).Value =
                  Settings.MainImageHeight;
                // For string parameters the size given is what gets sent: SqlParameter cuts a
                // longer string to that many characters, so a Template over 150 characters is
                // stored shortened rather than rejected. String settings must be non-null, since a
                // C# null Value makes the batch fail; objects returned by GetSettings meet this
                // because it turns NULL text columns into empty strings.
                cmd.Parameters.Add("@Template", SqlDbType.NVarChar, 150).Value =
                  Settings.Template;
                cmd.Parameters.Add("@Theme", SqlDbType.NVarChar, 50).Value =
                  Settings.Theme;
                cmd.Parameters.Add("@ThemeStyle", SqlDbType.NVarChar, 50).Value =
                  Settings.ThemeStyle;
                // bool values map to Bit and come back through Convert.ToBoolean in both read
                // methods.
                cmd.Parameters.Add("@Responsive", SqlDbType.Bit).Value =
                  Settings.Responsive;

                // Display-style and playback-place options are stored as text of up to 50
                // characters and read back with ToString, so which values are allowed is not
                // checked here.
                cmd.Parameters.Add("@CSSThemeDisplayStyle", SqlDbType.NVarChar, 50).Value = Settings.CSSThemeDisplayStyle;
                cmd.Parameters.Add("@AudioPlayPlace", SqlDbType.NVarChar, 50).Value = Settings.AudioPlayPlace;
                cmd.Parameters.Add("@VideoPlayPlace", SqlDbType.NVarChar, 50).Value = Settings.VideoPlayPlace;
                // NothngOnClick is spelled the same way in the property, the parameter and the
                // column; renaming any one of them alone breaks the mapping.
                cmd.Parameters.Add("@NothngOnClick", SqlDbType.Bit).Value = Settings.NothngOnClick;
                cmd.Parameters.Add("@ShowGalleryTitle", SqlDbType.Bit).Value = Settings.ShowGalleryTitle;
                cmd.Parameters.Add("@ShowGalleryDescription", SqlDbType.Bit).Value = Settings.ShowGalleryDescription;
                cmd.Parameters.Add("@ShowNavigation", SqlDbType.Bit).Value = Settings.ShowNavigation;
                cmd.Parameters.Add("@ShowPlayPause", SqlDbType.Bit).Value = Settings.ShowPlayPause;

                // Direction settings for the thumbnail and category strips are free text of up to
                // 50 characters.
                cmd.Parameters.Add("@ThumbDirection", SqlDbType.NVarChar, 50).Value = Settings.ThumbDirection;
                cmd.Parameters.Add("@CategoryDirection", SqlDbType.NVarChar, 50).Value = Settings.CategoryDirection;

                // Each panel is described by the same six values: in/out and LRTB placement text
                // plus integer height, width, Y and X. The matching Responsive Bit flags for these
                // sizes are sent further down.
                cmd.Parameters.Add("@ThumbPanelInOut", SqlDbType.NVarChar, 50).Value = Settings.ThumbPanelInOut;
                cmd.Parameters.Add("@ThumbPanelLRTB", SqlDbType.NVarChar, 50).Value = Settings.ThumbPanelLRTB;
                cmd.Parameters.Add("@CategoryHeight", SqlDbType.Int).Value = Settings.CategoryHeight;
                cmd.Parameters.Add("@CategoryWidth", SqlDbType.Int).Value = Settings.CategoryWidth;
                cmd.Parameters.Add("@CategoryY", SqlDbType.Int).Value = Settings.CategoryY;
                cmd.Parameters.Add("@CategoryX", SqlDbType.Int).Value = Settings.CategoryX;
                cmd.Parameters.Add("@CategoryInOut", SqlDbType.NVarChar, 50).Value = Settings.CategoryInOut;
                cmd.Parameters.Add("@CategoryLRTB", SqlDbType.NVarChar, 50).Value = Settings.CategoryLRTB;

                // The gallery caption panel uses the same six-value layout, each value mapped to
                // its own column.
                cmd.Parameters.Add("@GalleryCaptionHeight", SqlDbType.Int).Value = Settings.GalleryCaptionHeight;
                cmd.Parameters.Add("@GalleryCaptionWidth", SqlDbType.Int).Value = Settings.GalleryCaptionWidth;
                cmd.Parameters.Add("@GalleryCaptionY", SqlDbType.Int).Value = Settings.GalleryCaptionY;
                cmd.Parameters.Add("@GalleryCaptionX", SqlDbType.Int).Value = Settings.GalleryCaptionX;
                cmd.Parameters.Add("@GalleryCaptionInOut", SqlDbType.NVarChar, 50).Value = Settings.GalleryCaptionInOut;
                cmd.Parameters.Add("@GalleryCaptionLRTB", SqlDbType.NVarChar, 50).Value = Settings.GalleryCaptionLRTB;

                // The caption panel repeats the six-value layout once more.
                cmd.Parameters.Add("@CaptionHeight", SqlDbType.Int).Value = Settings.CaptionHeight;
                cmd.Parameters.Add("@CaptionWidth", SqlDbType.Int).Value = Settings.CaptionWidth;
                cmd.Parameters.Add("@CaptionY", SqlDbType.Int).Value = Settings.CaptionY;
                cmd.Parameters.Add("@CaptionX", SqlDbType.Int).Value = Settings.CaptionX;
                cmd.Parameters.Add("@CaptionInOut", SqlDbType.NVarChar, 50).Value = Settings.CaptionInOut;
                cmd.Parameters.Add("@CaptionLRTB", SqlDbType.NVarChar, 50).Value = Settings.CaptionLRTB;

                // The Imapge spelling is shared by the property, the parameter and the column
                // names, so all three must change together.
                cmd.Parameters.Add("@ImapgePanelTopY", SqlDbType.Int).Value = Settings.ImapgePanelTopY;
                cmd.Parameters.Add("@ImapgePanelTopX", SqlDbType.Int).Value = Settings.ImapgePanelTopX;
                cmd.Parameters.Add("@ImapgePanelWidth", SqlDbType.Int).Value = Settings.ImapgePanelWidth;
                cmd.Parameters.Add("@ImapgePanelHeight", SqlDbType.Int).Value = Settings.ImapgePanelHeight;

                // Thumbnail panel size and position are plain ints with no range check.
                cmd.Parameters.Add("@ThumbPanelWidth", SqlDbType.Int).Value = Settings.ThumbPanelWidth;
                cmd.Parameters.Add("@ThumbPanelHeight", SqlDbType.Int).Value = Settings.ThumbPanelHeight;
                cmd.Parameters.Add("@ThumbPanelY", SqlDbType.Int).Value = Settings.ThumbPanelY;
                cmd.Parameters.Add("@ThumbPanelX", SqlDbType.Int).Value = Settings.ThumbPanelX;

                // Three social network switches, each stored as a Bit.
                cmd.Parameters.Add("@ShowTwitter", SqlDbType.Bit).Value = Settings.ShowTwitter;
                cmd.Parameters.Add("@ShowGooglePlus", SqlDbType.Bit).Value = Settings.ShowGooglePlus;
                cmd.Parameters.Add("@ShowFacebook", SqlDbType.Bit).Value = Settings.ShowFacebook;

                // The nested-sorting strings are limited to 10 and 25 characters;
                // MediaSortingAscType and MediaSorting use the same two sizes.
                cmd.Parameters.Add("@NestedSortingType", SqlDbType.NVarChar, 10).Value = Settings.NestedSortingType;
                cmd.Parameters.Add("@NestedSorting", SqlDbType.NVarChar, 25).Value = Settings.NestedSorting;

                // Lightbox switches are each stored as a Bit.
                cmd.Parameters.Add("@SocialSharingButtons", SqlDbType.Bit).Value = Settings.SocialSharingButtons;
                cmd.Parameters.Add("@LightboxSocialSharing", SqlDbType.Bit).Value = Settings.LightboxSocialSharing;
                cmd.Parameters.Add("@LightboxShowPrint", SqlDbType.Bit).Value = Settings.LightboxShowPrint;
                cmd.Parameters.Add("@LightboxShowEmail", SqlDbType.Bit).Value = Settings.LightboxShowEmail;
                cmd.Parameters.Add("@LightboxTitle", SqlDbType.Bit).Value = Settings.LightboxTitle;
                cmd.Parameters.Add("@LightboxDescription", SqlDbType.Bit).Value = Settings.LightboxDescription;
                // Opacity and padding go in as plain ints; a value outside whatever range the
                // display expects is stored unchanged.
                cmd.Parameters.Add("@LightboxOpacity", SqlDbType.Int).Value = Settings.LightboxOpacity;
                cmd.Parameters.Add("@LightboxPadding", SqlDbType.Int).Value = Settings.LightboxPadding;
                cmd.Parameters.Add("@OverlayGallery", SqlDbType.Bit).Value = Settings.OverlayGallery;
                cmd.Parameters.Add("@ShowTitle", SqlDbType.Bit).Value = Settings.ShowTitle;
                cmd.Parameters.Add("@ShowDescription", SqlDbType.Bit).Value = Settings.ShowDescription;
                cmd.Parameters.Add("@ShowMediaTitle", SqlDbType.Bit).Value = Settings.ShowMediaTitle;
                cmd.Parameters.Add("@ShowMediaDescription", SqlDbType.Bit).Value = Settings.ShowMediaDescription;
                cmd.Parameters.Add("@ShowMediaTitleThumbnail", SqlDbType.Bit).Value = Settings.ShowMediaTitleThumbnail;
                // These two read the object after the Gravity link rule may have changed them.
                cmd.Parameters.Add("@OpenMediaUrl", SqlDbType.Bit).Value = Settings.OpenMediaUrl;
                cmd.Parameters.Add("@NewWindow", SqlDbType.Bit).Value = Settings.NewWindow;
                cmd.Parameters.Add("@ASSInterval", SqlDbType.Int).Value = Settings.ASSInterval;
                cmd.Parameters.Add("@RandomizeMedia", SqlDbType.Bit).Value = Settings.RandomizeMedia;
                // SSImageWidth is the only dimension sent as Decimal, matching the decimal
                // property that the read methods fill with Convert.ToDecimal; with no precision or
                // scale set on the parameter, both are taken from the value.
                cmd.Parameters.Add("@SSImageWidth", SqlDbType.Decimal).Value = Settings.SSImageWidth;
                cmd.Parameters.Add("@SSImageHeight", SqlDbType.Int).Value = Settings.SSImageHeight;

                cmd.Parameters.Add("@SSThumbImageWidth", SqlDbType.Int).Value = Settings.SSThumbImageWidth;
                cmd.Parameters.Add("@SSThumbImageHeight", SqlDbType.Int).Value = Settings.SSThumbImageHeight;
                // The slider effect is stored as text of up to 50 characters.
                cmd.Parameters.Add("@SliderEffect", SqlDbType.NVarChar, 50).Value = Settings.SliderEffect;
                cmd.Parameters.Add("@SSAutoSlide", SqlDbType.Bit).Value = Settings.SSAutoSlide;
                // SSAutoSlidePause is text, not a number or Bit, and comes back through ToString.
                cmd.Parameters.Add("@SSAutoSlidePause", SqlDbType.NVarChar, 50).Value = Settings.SSAutoSlidePause;
                // OverlayColor is stored as a Bit, so it holds an on/off choice, not a color
                // value.
                cmd.Parameters.Add("@OverlayColor", SqlDbType.Bit).Value = Settings.OverlayColor;
                cmd.Parameters.Add("@TGImageWidth", SqlDbType.Int).Value = Settings.TGImageWidth;
                cmd.Parameters.Add("@TGImageHeight", SqlDbType.Int).Value = Settings.TGImageHeight;

                // TGCSSFile holds a file name of up to 50 characters; a longer one is shortened
                // when sent.
                cmd.Parameters.Add("@TGCSSFile", SqlDbType.NVarChar, 50).Value = Settings.TGCSSFile;
                cmd.Parameters.Add("@NGShowName", SqlDbType.Bit).Value = Settings.NGShowName;
                cmd.Parameters.Add("@NGShowdescription", SqlDbType.Bit).Value = Settings.NGShowdescription;
                cmd.Parameters.Add("@NGThumbWidth", SqlDbType.Int).Value = Settings.NGThumbWidth;
                cmd.Parameters.Add("@NGThumbHeight", SqlDbType.Int).Value = Settings.NGThumbHeight;
                // VGSkin is stored as text of up to 50 characters.
                cmd.Parameters.Add("@VGSkin", SqlDbType.NVarChar, 50).Value = Settings.VGSkin;
                // Video and audio autoplay are separate Bit switches.
                cmd.Parameters.Add("@PlayOnLoad", SqlDbType.Bit).Value = Settings.PlayOnLoad;
                cmd.Parameters.Add("@AudioPlayOnLoad", SqlDbType.Bit).Value = Settings.AudioPlayOnLoad;
                cmd.Parameters.Add("@MediaSorting", SqlDbType.NVarChar, 25).Value = Settings.MediaSorting;

                cmd.Parameters.Add("@MediaSortingAscType", SqlDbType.NVarChar, 10).Value = Settings.MediaSortingAscType;
                // UseFlowPlayer is a single Bit switch.
                cmd.Parameters.Add("@UseFlowPlayer", SqlDbType.Bit).Value = Settings.UseFlowPlayer;

                // Each Responsive flag pairs with the integer setting of the same name sent
                // earlier and is stored in its own Bit column.
                cmd.Parameters.Add("@CategoryHeightResponsive", SqlDbType.Bit).Value = Settings.CategoryHeightResponsive;
                cmd.Parameters.Add("@CategoryWidthResponsive", SqlDbType.Bit).Value = Settings.CategoryWidthResponsive;
                cmd.Parameters.Add("@CategoryYResponsive", SqlDbType.Bit).Value = Settings.CategoryYResponsive;
                cmd.Parameters.Add("@CategoryXResponsive", SqlDbType.Bit).Value = Settings.CategoryXResponsive;

                // Responsive flags for the gallery caption panel, one per size or position value.
                cmd.Parameters.Add("@GalleryCaptionHeightResponsive", SqlDbType.Bit).Value = Settings.GalleryCaptionHeightResponsive;
                cmd.Parameters.Add("@GalleryCaptionWidthResponsive", SqlDbType.Bit).Value = Settings.GalleryCaptionWidthResponsive;
                cmd.Parameters.Add("@GalleryCaptionYResponsive", SqlDbType.Bit).Value = Settings.GalleryCaptionYResponsive;
                cmd.Parameters.Add("@GalleryCaptionXResponsive", SqlDbType.Bit).Value = Settings.GalleryCaptionXResponsive;


                // Responsive flags for the caption panel.
                cmd.Parameters.Add("@CaptionHeightResponsive", SqlDbType.Bit).Value = Settings.CaptionHeightResponsive;
                cmd.Parameters.Add("@CaptionWidthResponsive", SqlDbType.Bit).Value = Settings.CaptionWidthResponsive;
                cmd.Parameters.Add("@CaptionYResponsive", SqlDbType.Bit).Value = Settings.CaptionYResponsive;
                cmd.Parameters.Add("@CaptionXResponsive", SqlDbType.Bit).Value = Settings.CaptionXResponsive;

                // Responsive flags for the image panel, keeping the Imapge spelling.
                cmd.Parameters.Add("@ImapgePanelTopYResponsive", SqlDbType.Bit).Value = Settings.ImapgePanelTopYResponsive;
                cmd.Parameters.Add("@ImapgePanelTopXResponsive", SqlDbType.Bit).Value = Settings.ImapgePanelTopXResponsive;
                cmd.Parameters.Add("@ImapgePanelWidthResponsive", SqlDbType.Bit).Value = Settings.ImapgePanelWidthResponsive;
                cmd.Parameters.Add("@ImapgePanelHeightResponsive", SqlDbType.Bit).Value = Settings.ImapgePanelHeightResponsive;

                // Responsive flags for the thumbnail panel.
                cmd.Parameters.Add("@ThumbPanelWidthResponsive", SqlDbType.Bit).Value = Settings.ThumbPanelWidthResponsive;
                cmd.Parameters.Add("@ThumbPanelHeightResponsive", SqlDbType.Bit).Value = Settings.ThumbPanelHeightResponsive;
                cmd.Parameters.Add("@ThumbPanelYResponsive", SqlDbType.Bit).Value = Settings.ThumbPanelYResponsive;
                cmd.Parameters.Add("@ThumbPanelXResponsive", SqlDbType.Bit).Value = Settings.ThumbPanelXResponsive;

                // Responsive flags for the slideshow image size.
                cmd.Parameters.Add("@SSImageWidthResponsive", SqlDbType.Bit).Value = Settings.SSImageWidthResponsive;
                cmd.Parameters.Add("@SSImageHeightResponsive", SqlDbType.Bit).Value = Settings.SSImageHeightResponsive;

                // The resize mode enum goes in as an Int; the read methods bring it back with a
                // direct cast that unboxes the column value, so the column has to stay an int
                // matching the enum's underlying type.
                cmd.Parameters.Add("@MainImageResizeMode", SqlDbType.Int).Value = Settings.MainImageResizeMode;
                cmd.Parameters.Add("@ResponsiveMainImageWidth", SqlDbType.Int).Value = Settings.ResponsiveMainImageWidth;
                // The lightbox enum is narrowed to byte for the TinyInt column, and the read
                // methods unbox it as byte before converting it to the enum, so column and cast
                // must change together. An enum value above 255 would wrap when cast to byte.
                cmd.Parameters.Add("@GalleryLightbox", SqlDbType.TinyInt).Value = (byte)Settings.GalleryLightbox;
                cmd.Parameters.Add("@ShowLinkToGravityGallery", SqlDbType.Bit).Value = Settings.ShowLinkToGravityGallery;
                // The Gravity tab ID is nullable and goes in as DBNull when unset, so the column
                // holds SQL NULL rather than zero.
                if (Settings.GravityModuleTabId != null)
                {
                    cmd.Parameters.Add("@GravityModuleTabId", SqlDbType.Int).Value = Settings.GravityModuleTabId;
                }
                else
                {
                    cmd.Parameters.Add("@GravityModuleTabId", SqlDbType.Int).Value = DBNull.Value;
                }

                // The Gravity module ID follows the same null handling.
                if (Settings.GravityModuleModuleId != null)
                {
                    cmd.Parameters.Add("@GravityModuleModuleId", SqlDbType.Int).Value = Settings.GravityModuleModuleId;
                }
                else
                {
                    cmd.Parameters.Add("@GravityModuleModuleId", SqlDbType.Int).Value = DBNull.Value;
                }

                // ResponsiveMainImageHeight and JpegQuality are plain ints; HeightReference
                // follows the same byte-to-TinyInt rule as the lightbox type.
                cmd.Parameters.Add("@ResponsiveMainImageHeight", SqlDbType.Int).Value = Settings.ResponsiveMainImageHeight;
                cmd.Parameters.Add("@HeightReference", SqlDbType.TinyInt).Value = (byte)Settings.HeightReference;
                cmd.Parameters.Add("@JpegQuality", SqlDbType.Int).Value = Settings.JpegQuality;
                
                // ExecuteScalar runs the whole IF/UPDATE/ELSE/INSERT batch. The batch returns no
                // result set, so the returned value is discarded and the call matters only for its
                // effect on the table.
                cmd.ExecuteScalar();

                // The command is released here; the connection goes at the end of the using block.
                cmd.Dispose();
            }

        }


        /// <summary>
        /// Returns all of the settings from the configuration page based on Portal ID (for the current module instance)
        /// or if not available, settings based on the portal ID only
        /// </summary>
        /// <param name="PortalID">Portal ID</param>
        /// <param name="ModuleID">Module ID - optional</param>
        /// <returns>ChameleonSetting object</returns>
        public static ChameleonController.ChameleonSettings GetSettings(int PortalID, int? ModuleID, int? ArticleID, bool nestedChameleonSettings)
        {
            // Get owner and qualifier
            string ownerAndQualifer = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            // Get the name of the settings table
            string NestedChameleonSettings = nestedChameleonSettings ? ownerAndQualifer + "Ed_DNN_News_ChameleonNestedSettings" : ownerAndQualifer + "Ed_DNN_News_ChameleonSettings";

            // The object is created before the query but returned only when a row is found; with
            // no match the method returns null instead.
            ChameleonController.ChameleonSettings Settings = new ChameleonController.ChameleonSettings();

            // Same connection pattern as the save: disposed by the using block and expected to be
            // open on return.
            using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
            {
                // Within the portal the four OR branches accept a row for this module and article,
                // a row with no module and this article, a row for this module and no article, and
                // a portal-wide row with both NULL. ORDER BY Priority with the single-row read
                // picks the match with the lowest Priority, so Priority decides which level wins,
                // not how specific the row is. Example: portal 0, module 5, article null matches
                // rows (5, NULL) and (NULL, NULL), and whichever has the lower Priority is
                // returned.
                SqlCommand cmd = new SqlCommand(@"SELECT * FROM " + NestedChameleonSettings + @" WHERE PortalID = @PortalID " +
                    @"AND ((ModuleID=@ModuleID AND @ModuleID IS NOT NULL AND ArticleID=@ArticleID)" +
                    @" OR (ModuleID IS NULL AND ArticleID=@ArticleID)" +
                    @" OR (ModuleID=@ModuleID AND @ModuleID IS NOT NULL AND ArticleID IS NULL)" +
                    @" OR (ModuleID IS NULL AND ArticleID IS NULL)) ORDER BY Priority",
                        cn);
                cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                // A null ModuleID is sent as DBNull, which makes each @ModuleID IS NOT NULL guard
                // false, so only rows whose ModuleID is NULL can match.
                if (ModuleID == null)
                {
                    cmd.Parameters.Add("@ModuleID", SqlDbType.Int).Value = DBNull.Value;
                    cmd.Parameters.Add("@ModuleSelect", SqlDbType.Int).Value = 1;
                }
                else
                {
                    cmd.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                    cmd.Parameters.Add("@ModuleSelect", SqlDbType.Int).Value = 0;
                }
                // A null ArticleID is sent as DBNull; ArticleID = NULL is never true in SQL, so
                // only rows whose ArticleID is NULL can then match.
                if (ArticleID == null)
                {
                    cmd.Parameters.Add("@ArticleID", SqlDbType.Int).Value = DBNull.Value;
                    cmd.Parameters.Add("@ArticleSelect", SqlDbType.Int).Value = 1;
                }
                else
                {
                    cmd.Parameters.Add("@ArticleID", SqlDbType.Int).Value = ArticleID;
                    cmd.Parameters.Add("@ArticleSelect", SqlDbType.Int).Value = 0;
                }

                // SingleRow tells the provider only one row is wanted, and the ORDER BY makes that
                // row the lowest Priority match. Rows with equal Priority come back in no
                // guaranteed order, so which of them is used is not fixed.
                SqlDataReader dr = cmd.ExecuteReader(System.Data.CommandBehavior.SingleRow);
                // HasRows is false when no row matches, which leads to the null return.
                if (dr.HasRows)
                {

                    // Read first row only - we are only expecting one row
                    dr.Read();

                    // Convert.ToInt32 and Convert.ToBoolean throw InvalidCastException on DBNull,
                    // so each column read through them must be non-null in the table. The reads
                    // that tolerate NULL are ModuleID, ArticleID, the two Gravity IDs and the text
                    // columns read through ToString.
                    Settings.Id = Convert.ToInt32(dr["Id"]);
                    Settings.PortalID = Convert.ToInt32(dr["PortalID"]);

                    // A fallback row has NULL in ModuleID and the property is left as the new
                    // object set it, so the caller can tell from ModuleID and ArticleID which
                    // level matched.
                    if (dr["ModuleID"] != System.DBNull.Value)
                        Settings.ModuleID = Convert.ToInt32(dr["ModuleID"]);

                    if (dr["ArticleID"] != System.DBNull.Value)
                        Settings.ArticleID = Convert.ToInt32(dr["ArticleID"]);

                    Settings.MainImageWidth = Convert.ToInt32(dr["MainImageWidth"]);
                    Settings.MainImageHeight =
                      Convert.ToInt32(dr["MainImageHeight"]);
                    // ToString on a DBNull value gives an empty string, so a NULL text column
                    // arrives as an empty string rather than null.
                    Settings.Template = dr["Template"].ToString();
                    Settings.Theme = dr["Theme"].ToString();
                    Settings.ThemeStyle = dr["ThemeStyle"].ToString();
                    Settings.Responsive = Convert.ToBoolean(dr["Responsive"]);

                    Settings.CSSThemeDisplayStyle = dr["CSSThemeDisplayStyle"].ToString();
                    Settings.AudioPlayPlace = dr["AudioPlayPlace"].ToString();
                    Settings.VideoPlayPlace = dr["VideoPlayPlace"].ToString();
                    // Flags are read with Convert.ToBoolean, which accepts the bool a Bit column
                    // returns.
                    Settings.NothngOnClick = Convert.ToBoolean(dr["NothngOnClick"]);

                    Settings.ShowGalleryTitle = Convert.ToBoolean(dr["ShowGalleryTitle"]);
                    Settings.ShowGalleryDescription = Convert.ToBoolean(dr["ShowGalleryDescription"]);
                    Settings.ShowNavigation = Convert.ToBoolean(dr["ShowNavigation"]);
                    Settings.ShowPlayPause = Convert.ToBoolean(dr["ShowPlayPause"]);

                    Settings.ThumbDirection = dr["ThumbDirection"].ToString();
                    Settings.CategoryDirection = dr["CategoryDirection"].ToString();

                    Settings.ThumbPanelInOut = dr["ThumbPanelInOut"].ToString();
                    Settings.ThumbPanelLRTB = dr["ThumbPanelLRTB"].ToString();
                    // Category geometry comes back through Convert.ToInt32, which also accepts
                    // other numeric column types.
                    Settings.CategoryHeight = Convert.ToInt32(dr["CategoryHeight"]);
                    Settings.CategoryWidth = Convert.ToInt32(dr["CategoryWidth"]);
                    Settings.CategoryY = Convert.ToInt32(dr["CategoryY"]);
                    Settings.CategoryX = Convert.ToInt32(dr["CategoryX"]);
                    Settings.CategoryInOut = dr["CategoryInOut"].ToString();
                    Settings.CategoryLRTB = dr["CategoryLRTB"].ToString();

                    // Main Gallery Caption panel
                    Settings.GalleryCaptionHeight = Convert.ToInt32(dr["GalleryCaptionHeight"]);
                    Settings.GalleryCaptionWidth = Convert.ToInt32(dr["GalleryCaptionWidth"]);
                    Settings.GalleryCaptionY = Convert.ToInt32(dr["GalleryCaptionY"]);
                    Settings.GalleryCaptionX = Convert.ToInt32(dr["GalleryCaptionX"]);
                    Settings.GalleryCaptionInOut = dr["GalleryCaptionInOut"].ToString();
                    Settings.GalleryCaptionLRTB = dr["GalleryCaptionLRTB"].ToString();

                    // Main Caption panel
                    Settings.CaptionHeight = Convert.ToInt32(dr["CaptionHeight"]);
                    Settings.CaptionWidth = Convert.ToInt32(dr["CaptionWidth"]);
                    Settings.CaptionY = Convert.ToInt32(dr["CaptionY"]);
                    Settings.CaptionX = Convert.ToInt32(dr["CaptionX"]);
                    Settings.CaptionInOut = dr["CaptionInOut"].ToString();
                    Settings.CaptionLRTB = dr["CaptionLRTB"].ToString();

                    // Image panel values keep the shared Imapge spelling in the column names.
                    Settings.ImapgePanelTopY = Convert.ToInt32(dr["ImapgePanelTopY"]);
                    Settings.ImapgePanelTopX = Convert.ToInt32(dr["ImapgePanelTopX"]);
                    Settings.ImapgePanelWidth = Convert.ToInt32(dr["ImapgePanelWidth"]);
                    Settings.ImapgePanelHeight = Convert.ToInt32(dr["ImapgePanelHeight"]);

                    Settings.ThumbPanelWidth = Convert.ToInt32(dr["ThumbPanelWidth"]);
                    Settings.ThumbPanelHeight = Convert.ToInt32(dr["ThumbPanelHeight"]);
                    Settings.ThumbPanelY = Convert.ToInt32(dr["ThumbPanelY"]);
                    Settings.ThumbPanelX = Convert.ToInt32(dr["ThumbPanelX"]);

                    Settings.ShowTwitter = Convert.ToBoolean(dr["ShowTwitter"]);
                    Settings.ShowGooglePlus = Convert.ToBoolean(dr["ShowGooglePlus"]);
                    Settings.ShowFacebook = Convert.ToBoolean(dr["ShowFacebook"]);

                    // Sorting settings come back as text, empty when the column is NULL.
                    Settings.NestedSortingType = dr["NestedSortingType"].ToString();
                    Settings.NestedSorting = dr["NestedSorting"].ToString();

                    Settings.SocialSharingButtons = Convert.ToBoolean(dr["SocialSharingButtons"]);
                    Settings.LightboxSocialSharing = Convert.ToBoolean(dr["LightboxSocialSharing"]);
                    Settings.LightboxShowPrint = Convert.ToBoolean(dr["LightboxShowPrint"]);
                    Settings.LightboxShowEmail = Convert.ToBoolean(dr["LightboxShowEmail"]);
                    Settings.LightboxTitle = Convert.ToBoolean(dr["LightboxTitle"]);
                    Settings.LightboxDescription = Convert.ToBoolean(dr["LightboxDescription"]);
                    // Opacity and padding come back as stored, without a range check.
                    Settings.LightboxOpacity = Convert.ToInt32(dr["LightboxOpacity"]);
                    Settings.LightboxPadding = Convert.ToInt32(dr["LightboxPadding"]);
                    Settings.OverlayGallery = Convert.ToBoolean(dr["OverlayGallery"]);

                    Settings.ShowTitle = Convert.ToBoolean(dr["ShowTitle"]);
                    Settings.ShowDescription = Convert.ToBoolean(dr["ShowDescription"]);
                    Settings.ShowMediaTitle = Convert.ToBoolean(dr["ShowMediaTitle"]);
                    Settings.ShowMediaDescription = Convert.ToBoolean(dr["ShowMediaDescription"]);
                    Settings.ShowMediaTitleThumbnail = Convert.ToBoolean(dr["ShowMediaTitleThumbnail"]);
                    // OpenMediaUrl and NewWindow come back as last saved, which includes any
                    // values forced by the Gravity link rule in InsertUpdateSettings.
                    Settings.OpenMediaUrl = Convert.ToBoolean(dr["OpenMediaUrl"]);
                    Settings.NewWindow = Convert.ToBoolean(dr["NewWindow"]);
                    Settings.ASSInterval = Convert.ToInt32(dr["ASSInterval"]);
                    Settings.RandomizeMedia = Convert.ToBoolean(dr["RandomizeMedia"]);
                    // The decimal width uses Convert.ToDecimal, matching the Decimal parameter
                    // used when saving.
                    Settings.SSImageWidth = Convert.ToDecimal(dr["SSImageWidth"]);
                    Settings.SSImageHeight = Convert.ToInt32(dr["SSImageHeight"]);
                    Settings.SSThumbImageWidth = Convert.ToInt32(dr["SSThumbImageWidth"]);
                    Settings.SSThumbImageHeight = Convert.ToInt32(dr["SSThumbImageHeight"]);
                    Settings.SliderEffect = dr["SliderEffect"].ToString();
                    Settings.SSAutoSlide = Convert.ToBoolean(dr["SSAutoSlide"]);
                    // SSAutoSlidePause is text both in the table and in the object.
                    Settings.SSAutoSlidePause = dr["SSAutoSlidePause"].ToString();
                    Settings.OverlayColor = Convert.ToBoolean(dr["OverlayColor"]);

                    // TG and NG image sizes are ints; their CSS file and flags are read beside
                    // them.
                    Settings.TGImageWidth = Convert.ToInt32(dr["TGImageWidth"]);
                    Settings.TGImageHeight = Convert.ToInt32(dr["TGImageHeight"]);
                    Settings.TGCSSFile = dr["TGCSSFile"].ToString();
                    Settings.NGShowName = Convert.ToBoolean(dr["NGShowName"]);
                    Settings.NGShowdescription = Convert.ToBoolean(dr["NGShowdescription"]);
                    Settings.NGThumbWidth = Convert.ToInt32(dr["NGThumbWidth"]);
                    Settings.NGThumbHeight = Convert.ToInt32(dr["NGThumbHeight"]);
                    Settings.VGSkin = dr["VGSkin"].ToString();
                    // Autoplay switches for video and audio are read separately.
                    Settings.PlayOnLoad = Convert.ToBoolean(dr["PlayOnLoad"]);
                    Settings.AudioPlayOnLoad = Convert.ToBoolean(dr["AudioPlayOnLoad"]);
                    Settings.MediaSorting = dr["MediaSorting"].ToString();
                    Settings.MediaSortingAscType = dr["MediaSortingAscType"].ToString();
                    Settings.UseFlowPlayer = Convert.ToBoolean(dr["UseFlowPlayer"]);
                    // Responsive flags are non-null Bit columns; a NULL here would throw from
                    // Convert.ToBoolean.
                    Settings.CategoryHeightResponsive = Convert.ToBoolean(dr["CategoryHeightResponsive"]);
                    Settings.CategoryWidthResponsive = Convert.ToBoolean(dr["CategoryWidthResponsive"]);
                    Settings.CategoryYResponsive = Convert.ToBoolean(dr["CategoryYResponsive"]);
                    Settings.CategoryXResponsive = Convert.ToBoolean(dr["CategoryXResponsive"]);
                    // Main Gallery Caption panel
                    Settings.GalleryCaptionHeightResponsive = Convert.ToBoolean(dr["GalleryCaptionHeightResponsive"]);
                    Settings.GalleryCaptionWidthResponsive = Convert.ToBoolean(dr["GalleryCaptionWidthResponsive"]);
                    Settings.GalleryCaptionYResponsive = Convert.ToBoolean(dr["GalleryCaptionYResponsive"]);
                    Settings.GalleryCaptionXResponsive = Convert.ToBoolean(dr["GalleryCaptionXResponsive"]);

                    // Main Caption panel
                    Settings.CaptionHeightResponsive = Convert.ToBoolean(dr["CaptionHeightResponsive"]);
                    Settings.CaptionWidthResponsive = Convert.ToBoolean(dr["CaptionWidthResponsive"]);
                    Settings.CaptionYResponsive = Convert.ToBoolean(dr["CaptionYResponsive"]);
                    Settings.CaptionXResponsive = Convert.ToBoolean(dr["CaptionXResponsive"]);

                    // Image panel responsive flags, same Imapge spelling as the sizes.
                    Settings.ImapgePanelTopYResponsive = Convert.ToBoolean(dr["ImapgePanelTopYResponsive"]);
                    Settings.ImapgePanelTopXResponsive = Convert.ToBoolean(dr["ImapgePanelTopXResponsive"]);
                    Settings.ImapgePanelWidthResponsive = Convert.ToBoolean(dr["ImapgePanelWidthResponsive"]);
                    Settings.ImapgePanelHeightResponsive = Convert.ToBoolean(dr["ImapgePanelHeightResponsive"]);

                    // Thumbnail panel responsive flags.
                    Settings.ThumbPanelWidthResponsive = Convert.ToBoolean(dr["ThumbPanelWidthResponsive"]);
                    Settings.ThumbPanelHeightResponsive = Convert.ToBoolean(dr["ThumbPanelHeightResponsive"]);

                    Settings.ThumbPanelYResponsive = Convert.ToBoolean(dr["ThumbPanelYResponsive"]);
                    Settings.ThumbPanelXResponsive = Convert.ToBoolean(dr["ThumbPanelXResponsive"]);

                    // Slideshow image responsive flags.
                    Settings.SSImageWidthResponsive = Convert.ToBoolean(dr["SSImageWidthResponsive"]);
                    Settings.SSImageHeightResponsive = Convert.ToBoolean(dr["SSImageHeightResponsive"]);
                    // The direct cast unboxes the stored value, so it throws InvalidCastException
                    // unless the value is boxed as the enum's underlying integer type;
                    // Convert.ToInt32 is not used here.
                    Settings.MainImageResizeMode = (ChameleonController.MainImageResizeModeMethods)dr["MainImageResizeMode"];
                    Settings.ResponsiveMainImageWidth = Convert.ToInt32(dr["ResponsiveMainImageWidth"]);
                    Settings.ResponsiveMainImageHeight = Convert.ToInt32(dr["ResponsiveMainImageHeight"]);
                    // The value is unboxed as byte first, which works only for a TinyInt column,
                    // then converted to the enum. A number with no named member still converts and
                    // keeps that raw value.
                    Settings.GalleryLightbox = (GalleryLightboxType)(byte)dr["GalleryLightbox"];
                    Settings.ShowLinkToGravityGallery = Convert.ToBoolean(dr["ShowLinkToGravityGallery"]);
                    // HeightReference uses the same byte unboxing rule as the lightbox type.
                    Settings.HeightReference = (ChameleonController.HeightReference)(byte)dr["HeightReference"];
                    Settings.JpegQuality = Convert.ToInt32(dr["JpegQuality"]);

                    // The Gravity IDs are unboxed directly as int, and only after the DBNull
                    // check; a NULL column leaves the property unset, matching the DBNull written
                    // by InsertUpdateSettings for an unset ID.
                    if (dr["GravityModuleTabId"] != System.DBNull.Value)
                        Settings.GravityModuleTabId = (int)dr["GravityModuleTabId"];

                    if (dr["GravityModuleModuleId"] != System.DBNull.Value)
                        Settings.GravityModuleModuleId = (int)dr["GravityModuleModuleId"];

                    // The reader is closed once the row is copied, before the command is disposed.
                    dr.Close();

                }
                else
                {
                    // With no match the command is disposed and null returned, so callers must
                    // handle a null result.
                    cmd.Dispose();

                    // No settings found - Inform calling procedure
                    return null;
                }
                cmd.Dispose();

            }

            // Reached only after a row was copied into the object.
            return Settings;
        }


        /// <summary>
        /// Returns settings based on portal id and module id (specific to this module instance only which is needed for preview and portal settings)
        /// </summary>
        /// <param name="PortalID">Portal ID</param>
        /// <param name="ModuleID">Module ID</param>
        /// <returns>Chameleon settings for module, null if not available</returns>
        public static ChameleonController.ChameleonSettings GetSettingsByControl(int PortalID, int ModuleID, int ArticleID, bool nestedChameleonSettings)
        {
            // Get owner and qualifier
            string ownerAndQualifer = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            // Get the name of the settings table
            string NestedChameleonSettings = nestedChameleonSettings ? ownerAndQualifer + "Ed_DNN_News_ChameleonNestedSettings" : ownerAndQualifer + "Ed_DNN_News_ChameleonSettings";

            // As in GetSettings, this object is returned only when a row matches.
            ChameleonController.ChameleonSettings Settings = new ChameleonController.ChameleonSettings();

            using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
            {
                // This is a batch of two SELECTs, both against the chosen settings table and
                // ordered by Priority. The reader below reads only the first result set.
                SqlCommand cmd = new SqlCommand(@"SELECT * FROM " + NestedChameleonSettings + @" WHERE PortalID = @PortalID" +
                    @" AND (ModuleId = @ModuleID OR ModuleID IS NULL) " + 
                    @" AND (ArticleId = @ArticleID OR ArticleID IS NULL) ORDER BY Priority 
                    SELECT * FROM " + NestedChameleonSettings + @" WHERE PortalID = @PortalID" +
                    @" AND (ModuleId = @ModuleID OR ModuleID IS NULL) " + 
                    @" AND (ArticleId = @ArticleID OR ArticleID IS NULL)  ORDER BY Priority",
                        cn);
                // All three IDs are plain ints here, so each is always sent as a value, never
                // DBNull. Each filter accepts the given ID or NULL, giving the same four levels as
                // GetSettings. Example: module 5 and article 42 match rows (5, 42), (5, NULL),
                // (NULL, 42) and (NULL, NULL), and the lowest Priority of those is returned.
                cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                cmd.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                cmd.Parameters.Add("@ArticleID", SqlDbType.Int).Value = ArticleID;

                // With SingleRow only the first row of the first result set is used, which is
                // the matching row with the lowest Priority.
                SqlDataReader dr = cmd.ExecuteReader(System.Data.CommandBehavior.SingleRow);
                // No matching row in the first result set leads to the null return.
                if (dr.HasRows)
                {

                    // Read first row only - we are only expecting one row
                    dr.Read();

                    // Column reads follow GetSettings with the same NULL rules; a change to the
                    // column set has to be made in both read methods and in InsertUpdateSettings.
                    Settings.Id = Convert.ToInt32(dr["Id"]);
                    Settings.PortalID = Convert.ToInt32(dr["PortalID"]);

                    // A fallback row can carry NULL module or article IDs even though non-null IDs
                    // were passed in, so the DBNull checks are still needed.
                    if (dr["ModuleID"] != System.DBNull.Value)
                        Settings.ModuleID = Convert.ToInt32(dr["ModuleID"]);

                    if (dr["ArticleID"] != System.DBNull.Value)
                        Settings.ArticleID = Convert.ToInt32(dr["ArticleID"]);

                    Settings.MainImageWidth = Convert.ToInt32(dr["MainImageWidth"]);
                    Settings.MainImageHeight =
                      Convert.ToInt32(dr["MainImageHeight"]);
                    // NULL text columns become empty strings through ToString.
                    Settings.Template = dr["Template"].ToString();
                    Settings.Theme = dr["Theme"].ToString();
                    Settings.ThemeStyle = dr["ThemeStyle"].ToString();
                    Settings.Responsive = Convert.ToBoolean(dr["Responsive"]);

                    Settings.CSSThemeDisplayStyle = dr["CSSThemeDisplayStyle"].ToString();
                    Settings.AudioPlayPlace = dr["AudioPlayPlace"].ToString();
                    Settings.VideoPlayPlace = dr["VideoPlayPlace"].ToString();
                    Settings.NothngOnClick = Convert.ToBoolean(dr["NothngOnClick"]);

                    Settings.ShowGalleryTitle = Convert.ToBoolean(dr["ShowGalleryTitle"]);
                    Settings.ShowGalleryDescription = Convert.ToBoolean(dr["ShowGalleryDescription"]);
                    Settings.ShowNavigation = Convert.ToBoolean(dr["ShowNavigation"]);
                    Settings.ShowPlayPause = Convert.ToBoolean(dr["ShowPlayPause"]);

                    Settings.ThumbDirection = dr["ThumbDirection"].ToString();
                    Settings.CategoryDirection = dr["CategoryDirection"].ToString();

                    Settings.ThumbPanelInOut = dr["ThumbPanelInOut"].ToString();
                    Settings.ThumbPanelLRTB = dr["ThumbPanelLRTB"].ToString();
                    Settings.CategoryHeight = Convert.ToInt32(dr["CategoryHeight"]);
                    Settings.CategoryWidth = Convert.ToInt32(dr["CategoryWidth"]);
                    Settings.CategoryY = Convert.ToInt32(dr["CategoryY"]);
                    Settings.CategoryX = Convert.ToInt32(dr["CategoryX"]);
                    Settings.CategoryInOut = dr["CategoryInOut"].ToString();
                    Settings.CategoryLRTB = dr["CategoryLRTB"].ToString();

                    // Main Gallery Caption panel
                    Settings.GalleryCaptionHeight = Convert.ToInt32(dr["GalleryCaptionHeight"]);
                    Settings.GalleryCaptionWidth = Convert.ToInt32(dr["GalleryCaptionWidth"]);
                    Settings.GalleryCaptionY = Convert.ToInt32(dr["GalleryCaptionY"]);
                    Settings.GalleryCaptionX = Convert.ToInt32(dr["GalleryCaptionX"]);
                    Settings.GalleryCaptionInOut = dr["GalleryCaptionInOut"].ToString();
                    Settings.GalleryCaptionLRTB = dr["GalleryCaptionLRTB"].ToString();

                    // Main Caption panel
                    Settings.CaptionHeight = Convert.ToInt32(dr["CaptionHeight"]);
                    Settings.CaptionWidth = Convert.ToInt32(dr["CaptionWidth"]);
                    Settings.CaptionY = Convert.ToInt32(dr["CaptionY"]);
                    Settings.CaptionX = Convert.ToInt32(dr["CaptionX"]);
                    Settings.CaptionInOut = dr["CaptionInOut"].ToString();
                    Settings.CaptionLRTB = dr["CaptionLRTB"].ToString();

                    Settings.ImapgePanelTopY = Convert.ToInt32(dr["ImapgePanelTopY"]);
                    Settings.ImapgePanelTopX = Convert.ToInt32(dr["ImapgePanelTopX"]);
                    Settings.ImapgePanelWidth = Convert.ToInt32(dr["ImapgePanelWidth"]);
                    Settings.ImapgePanelHeight = Convert.ToInt32(dr["ImapgePanelHeight"]);

                    Settings.ThumbPanelWidth = Convert.ToInt32(dr["ThumbPanelWidth"]);
                    Settings.ThumbPanelHeight = Convert.ToInt32(dr["ThumbPanelHeight"]);
                    Settings.ThumbPanelY = Convert.ToInt32(dr["ThumbPanelY"]);
                    Settings.ThumbPanelX = Convert.ToInt32(dr["ThumbPanelX"]);

                    // Social switches are non-null Bit columns.
                    Settings.ShowTwitter = Convert.ToBoolean(dr["ShowTwitter"]);
                    Settings.ShowGooglePlus = Convert.ToBoolean(dr["ShowGooglePlus"]);
                    Settings.ShowFacebook = Convert.ToBoolean(dr["ShowFacebook"]);

                    Settings.NestedSortingType = dr["NestedSortingType"].ToString();
                    Settings.NestedSorting = dr["NestedSorting"].ToString();

                    Settings.SocialSharingButtons = Convert.ToBoolean(dr["SocialSharingButtons"]);
                    Settings.LightboxSocialSharing = Convert.ToBoolean(dr["LightboxSocialSharing"]);
                    Settings.LightboxShowPrint = Convert.ToBoolean(dr["LightboxShowPrint"]);
                    Settings.LightboxShowEmail = Convert.ToBoolean(dr["LightboxShowEmail"]);
                    Settings.LightboxTitle = Convert.ToBoolean(dr["LightboxTitle"]);
                    Settings.LightboxDescription = Convert.ToBoolean(dr["LightboxDescription"]);
                    Settings.LightboxOpacity = Convert.ToInt32(dr["LightboxOpacity"]);
                    Settings.LightboxPadding = Convert.ToInt32(dr["LightboxPadding"]);
                    Settings.OverlayGallery = Convert.ToBoolean(dr["OverlayGallery"]);

                    Settings.ShowTitle = Convert.ToBoolean(dr["ShowTitle"]);
                    Settings.ShowDescription = Convert.ToBoolean(dr["ShowDescription"]);
                    Settings.ShowMediaTitle = Convert.ToBoolean(dr["ShowMediaTitle"]);
                    Settings.ShowMediaDescription = Convert.ToBoolean(dr["ShowMediaDescription"]);
                    Settings.ShowMediaTitleThumbnail = Convert.ToBoolean(dr["ShowMediaTitleThumbnail"]);
                    // These two may hold values forced by the Gravity link rule when the row was
                    // saved.
                    Settings.OpenMediaUrl = Convert.ToBoolean(dr["OpenMediaUrl"]);
                    Settings.NewWindow = Convert.ToBoolean(dr["NewWindow"]);
                    Settings.ASSInterval = Convert.ToInt32(dr["ASSInterval"]);
                    Settings.RandomizeMedia = Convert.ToBoolean(dr["RandomizeMedia"]);
                    // The decimal width pairs with the Decimal parameter used when saving.
                    Settings.SSImageWidth = Convert.ToDecimal(dr["SSImageWidth"]);
                    Settings.SSImageHeight = Convert.ToInt32(dr["SSImageHeight"]);
                    Settings.SSThumbImageWidth = Convert.ToInt32(dr["SSThumbImageWidth"]);
                    Settings.SSThumbImageHeight = Convert.ToInt32(dr["SSThumbImageHeight"]);
                    Settings.SliderEffect = dr["SliderEffect"].ToString();
                    Settings.SSAutoSlide = Convert.ToBoolean(dr["SSAutoSlide"]);
                    Settings.SSAutoSlidePause = dr["SSAutoSlidePause"].ToString();
                    Settings.OverlayColor = Convert.ToBoolean(dr["OverlayColor"]);

                    Settings.TGImageWidth = Convert.ToInt32(dr["TGImageWidth"]);
                    Settings.TGImageHeight = Convert.ToInt32(dr["TGImageHeight"]);
                    Settings.TGCSSFile = dr["TGCSSFile"].ToString();
                    Settings.NGShowName = Convert.ToBoolean(dr["NGShowName"]);
                    Settings.NGShowdescription = Convert.ToBoolean(dr["NGShowdescription"]);
                    Settings.NGThumbWidth = Convert.ToInt32(dr["NGThumbWidth"]);
                    Settings.NGThumbHeight = Convert.ToInt32(dr["NGThumbHeight"]);
                    Settings.VGSkin = dr["VGSkin"].ToString();
                    Settings.PlayOnLoad = Convert.ToBoolean(dr["PlayOnLoad"]);
                    Settings.AudioPlayOnLoad = Convert.ToBoolean(dr["AudioPlayOnLoad"]);
                    Settings.MediaSorting = dr["MediaSorting"].ToString();
                    Settings.MediaSortingAscType = dr["MediaSortingAscType"].ToString();
                    Settings.UseFlowPlayer = Convert.ToBoolean(dr["UseFlowPlayer"]);
                    Settings.CategoryHeightResponsive = Convert.ToBoolean(dr["CategoryHeightResponsive"]);
                    Settings.CategoryWidthResponsive = Convert.ToBoolean(dr["CategoryWidthResponsive"]);
                    Settings.CategoryYResponsive = Convert.ToBoolean(dr["CategoryYResponsive"]);
                    Settings.CategoryXResponsive = Convert.ToBoolean(dr["CategoryXResponsive"]);
                    // Main Gallery Caption panel
                    Settings.GalleryCaptionHeightResponsive = Convert.ToBoolean(dr["GalleryCaptionHeightResponsive"]);
                    Settings.GalleryCaptionWidthResponsive = Convert.ToBoolean(dr["GalleryCaptionWidthResponsive"]);
                    Settings.GalleryCaptionYResponsive = Convert.ToBoolean(dr["GalleryCaptionYResponsive"]);
                    Settings.GalleryCaptionXResponsive = Convert.ToBoolean(dr["GalleryCaptionXResponsive"]);

                    // Main Caption panel
                    Settings.CaptionHeightResponsive = Convert.ToBoolean(dr["CaptionHeightResponsive"]);
                    Settings.CaptionWidthResponsive = Convert.ToBoolean(dr["CaptionWidthResponsive"]);
                    Settings.CaptionYResponsive = Convert.ToBoolean(dr["CaptionYResponsive"]);
                    Settings.CaptionXResponsive = Convert.ToBoolean(dr["CaptionXResponsive"]);

                    Settings.ImapgePanelTopYResponsive = Convert.ToBoolean(dr["ImapgePanelTopYResponsive"]);
                    Settings.ImapgePanelTopXResponsive = Convert.ToBoolean(dr["ImapgePanelTopXResponsive"]);
                    Settings.ImapgePanelWidthResponsive = Convert.ToBoolean(dr["ImapgePanelWidthResponsive"]);
                    Settings.ImapgePanelHeightResponsive = Convert.ToBoolean(dr["ImapgePanelHeightResponsive"]);

                    Settings.ThumbPanelWidthResponsive = Convert.ToBoolean(dr["ThumbPanelWidthResponsive"]);
                    Settings.ThumbPanelHeightResponsive = Convert.ToBoolean(dr["ThumbPanelHeightResponsive"]);

                    Settings.ThumbPanelYResponsive = Convert.ToBoolean(dr["ThumbPanelYResponsive"]);
                    Settings.ThumbPanelXResponsive = Convert.ToBoolean(dr["ThumbPanelXResponsive"]);

                    Settings.SSImageWidthResponsive = Convert.ToBoolean(dr["SSImageWidthResponsive"]);
                    Settings.SSImageHeightResponsive = Convert.ToBoolean(dr["SSImageHeightResponsive"]);
                    // JpegQuality is read before the resize mode here, unlike GetSettings; the
                    // order of these assignments has no effect since each reads its own column.
                    Settings.JpegQuality = Convert.ToInt32(dr["JpegQuality"]);
                    Settings.ResponsiveMainImageWidth = Convert.ToInt32(dr["ResponsiveMainImageWidth"]);
                    Settings.ResponsiveMainImageHeight = Convert.ToInt32(dr["ResponsiveMainImageHeight"]);
                    // Same unboxing rule as GetSettings: the column value must be boxed as the
                    // enum's underlying integer type.
                    Settings.MainImageResizeMode = (ChameleonController.MainImageResizeModeMethods)dr["MainImageResizeMode"];
                    // The lightbox type is unboxed as byte, so the column must stay TinyInt.
                    Settings.GalleryLightbox = (GalleryLightboxType)(byte)dr["GalleryLightbox"];
                    Settings.ShowLinkToGravityGallery = Convert.ToBoolean(dr["ShowLinkToGravityGallery"]);
                    Settings.HeightReference = (ChameleonController.HeightReference)(byte)dr["HeightReference"];
                    // Gravity IDs stay unset when their columns are NULL.
                    if (dr["GravityModuleTabId"] != System.DBNull.Value)
                        Settings.GravityModuleTabId = (int)dr["GravityModuleTabId"];

                    if (dr["GravityModuleModuleId"] != System.DBNull.Value)
                        Settings.GravityModuleModuleId = (int)dr["GravityModuleModuleId"];

                    // The reader is closed after the single row is copied.
                    dr.Close();

                }
                else
                {
                    // Null tells the caller no settings exist at any of the four levels.
                    cmd.Dispose();

                    // No settings found - Inform calling procedure
                    return null;
                }
                cmd.Dispose();

            }

            // Reached only after a row was copied into the object.
            return Settings;
        }

        /// <summary>
        /// Returns the images linked to an article that are approved, published, not expired and
        /// either in the given locale or culture-neutral, in the article's sort order, each with
        /// the given user's rating where one exists.
        /// </summary>
        public static List<GalleryMedia> GetChameleonImagesForAritce(int portalId, int articleId, string localeCode, int userId)
        {
            // Holds either the cached list or one built from the query.
            List<GalleryMedia> galleryMediaList;
            // The key combines portal, article and locale, e.g. portal 0, article 42, locale
            // "en-US" gives "QuasaRiaArticleGalleryMedia_0_42_en-US". The user is not part of the
            // key, which is why only the userId -1 result is stored.
            string cachekey = "QuasaRiaArticleGalleryMedia_" + portalId + "_" + articleId + "_" + localeCode;
            // Only userId -1 reads the cache; any other userId always queries, because the rows
            // carry that user's own rating.
            if (userId == -1)
            {
                //only get from cache if no userId is supplied else go to DB.
                galleryMediaList = DotNetNuke.Common.Utilities.DataCache.GetCache(cachekey) as List<GalleryMedia>;
                // A cache miss, or an entry of another type, gives null from the as cast and falls
                // through to the query; a cached empty list is non-null and is returned without a
                // query.
                if (galleryMediaList != null)
                {
                    return galleryMediaList;
                }
            }
            // Same connection pattern as the settings methods: disposed by using, expected open on
            // return.
            using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
            {
                // The list is created before reading, so an article with no matching images yields
                // an empty list rather than null, and for userId -1 that empty list is what gets
                // cached.
                galleryMediaList = new List<GalleryMedia>();

                string ownerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
                // The inner join keeps only media attached to the article; the LEFT JOINs keep
                // media with no rating by this user or no gallery, leaving those columns NULL.
                // IsImageFileNew is 1 when the day difference from now to the upload date lies
                // between -10 and 0: 3 days ago gives -3 and 1, 11 days ago gives -11 and 0, a
                // future date gives a positive count and 0. A NULL ExpiryDate becomes tomorrow, so
                // it always passes, and a NULL or empty culture matches any locale.
                string sql = @"
                        SELECT M.*, AM.SortOrder, G.Name AS GalleryName, G.PortalId AS GalleryPortalId, G.Description AS GalleryDescription, 
                            IsImageFileNew = 
                            CASE
                            WHEN DateDiff(dd, GETDATE(), M.DateUploaded) BETWEEN -10 AND 0 THEN 1
                                ELSE 0
                            END, B.Rating AS CurrentUserRating
		                            FROM " + ownerAndQualifier + @"Ed_DNN_News_ArticleMedia AS AM JOIN 
			                            " + ownerAndQualifier + @"Ed_DNN_News_Media AS M ON AM.MediaId = M.PictureId  LEFT OUTER JOIN
			                            " + ownerAndQualifier + @"Ed_DNN_News_MediaRating AS B ON M.PictureId = B.MediaId AND B.UserId = @UserId LEFT OUTER JOIN
			                            " + ownerAndQualifier + @"Ed_DNN_News_Gallery AS G ON G.GalleryID = M.GalleryID 
		                            WHERE AM.ArticleId = @ArticleId
			                            AND M.PublishedDate <= GETDATE() AND ISNULL(M.ExpiryDate, GETDATE()+1) > GETDATE() AND 
                                        (M.MediaLocalizationCulture = @LocaleCode OR M.MediaLocalizationCulture IS NULL OR M.MediaLocalizationCulture = '')
                                        AND M.MediaType = 'image' AND M.IsApproved = 1
                                ORDER BY AM.SortOrder
                                ";

                // The using block disposes the command when reading ends.
                using (SqlCommand cmd = new SqlCommand(sql, cn))
                {
                    cmd.Parameters.Add("@ArticleId", SqlDbType.Int).Value = articleId;
                    // The locale parameter is limited to 10 characters, so a longer culture name
                    // is shortened before the comparison.
                    cmd.Parameters.Add("@LocaleCode", SqlDbType.NVarChar, 10).Value = localeCode;
                    // userId is used only in the rating join; -1 is sent like any other value.
                    cmd.Parameters.Add("@UserId", SqlDbType.Int).Value = userId;
                    // The reader walks the result set in the ORDER BY sequence.
                    SqlDataReader dr = cmd.ExecuteReader();
                    // With no rows the loop is skipped and the list stays empty.
                    if (dr.HasRows)
                    {
                        while (dr.Read())
                        {
                            GalleryMedia galleryMedia = new GalleryMedia();

                            // Direct casts throw on NULL or on a different column type, so
                            // PictureID, UploaderUserId, FileName, ThumbUrl and MediaType must be
                            // non-null and of the types cast to; the remaining fields are read
                            // only when not DBNull.
                            galleryMedia.PictureID = (int)dr["PictureID"];
                            galleryMedia.UploaderUserID = (int)dr["UploaderUserId"];
                            galleryMedia.FileName = (string)dr["FileName"];

                            // Optional text fields stay as the new GalleryMedia set them when the
                            // column is NULL.
                            if (dr["Title"] != DBNull.Value)
                                galleryMedia.Title = (string)dr["Title"];

                            if (dr["Description"] != DBNull.Value)
                                galleryMedia.Description = (string)dr["Description"];

                            galleryMedia.ThumbUrl = (string)dr["ThumbUrl"];
                            galleryMedia.MediaType = (string)dr["MediaType"];

                            // GalleryID can be NULL on the media row, and GalleryName and
                            // GalleryDescription come back NULL when the LEFT JOIN finds no
                            // gallery.
                            if (dr["GalleryID"] != DBNull.Value)
                                galleryMedia.GalleryID = (int)dr["GalleryID"];

                            if (dr["ShortEmbedUrl"] != DBNull.Value)
                                galleryMedia.ShortEmbedUrl = (string)dr["ShortEmbedUrl"];

                            if (dr["Info"] != System.DBNull.Value)
                                galleryMedia.Info = (string)dr["Info"];

                            if (dr["StartupImage"] != System.DBNull.Value)
                                galleryMedia.StartupImage = (string)dr["StartupImage"];

                            if (dr["HiResVersion"] != System.DBNull.Value)
                                galleryMedia.HiResVersion = (string)dr["HiResVersion"];

                            if (dr["JournalId"] != System.DBNull.Value)
                                galleryMedia.JournalId = (int)dr["JournalId"];

                            // RatingValue is unboxed as decimal, so the column must return a
                            // decimal.
                            if (dr["RatingValue"] != System.DBNull.Value)
                                galleryMedia.RatingValue = (decimal)dr["RatingValue"];

                            // DateUploaded is read only when present; IsImageFileNew was computed
                            // from the same column in SQL.
                            if (dr["DateUploaded"] != System.DBNull.Value)
                                galleryMedia.DateUploaded = (DateTime)dr["DateUploaded"];

                            if (dr["ImageUrl"] != System.DBNull.Value)
                                galleryMedia.ImageUrl = (string)dr["ImageUrl"];

                            if (dr["GalleryName"] != System.DBNull.Value)
                                galleryMedia.GalleryName = (string)dr["GalleryName"];

                            if (dr["GalleryDescription"] != System.DBNull.Value)
                                galleryMedia.GalleryDescription = (string)dr["GalleryDescription"];

                            // CurrentUserRating comes from the rating join and is NULL when this
                            // user has not rated the image.
                            if (dr["CurrentUserRating"] != System.DBNull.Value)
                                galleryMedia.CurrentUserRating = (decimal)dr["CurrentUserRating"];

                            // Items are appended in query order, which is the article's SortOrder.
                            galleryMediaList.Add(galleryMedia);
                        }
                    }
                }

                // The store goes through edsCacheManager while the read uses DataCache.GetCache
                // with the same key; hits depend on both reaching the same cache.
                if (userId == -1)
                {
                    // Only userId -1 results are stored, so one user's rating never lands in the
                    // shared entry.
                    edsCacheManager.SetCache(cachekey, galleryMediaList);
                }
            }

            // Returns the cached or new list, empty when nothing matched.
            return galleryMediaList;


        }

        /// <summary>
        /// Same filters and columns as GetChameleonImagesForAritce, with the order chosen by
        /// isRandom: the article's SortOrder, or a random shuffle.
        /// </summary>
        public static List<GalleryMedia> GetRandomImagesFromGallerySorting(int portalId, int articleId, int userId, bool isRandom, string localeCode) 
        {

            // Holds either the cached list or one built from the query.
            List<GalleryMedia> galleryMediaList;
            // This extends the key of GetChameleonImagesForAritce with the ordering, so random
            // and sorted lists are cached apart from each other.
            string cachekey = "QuasaRiaArticleGalleryMedia_" + portalId + "_" + articleId + "_" + localeCode + "_" + (isRandom ? "random" : "sorted");
            // As in GetChameleonImagesForAritce, only userId -1 reads the cache.
            if (userId == -1)
            {
                //only get from cache if no userId is supplied else go to DB.
                galleryMediaList = DotNetNuke.Common.Utilities.DataCache.GetCache(cachekey) as List<GalleryMedia>;
                if (galleryMediaList != null)
                {
                    return galleryMediaList;
                }
            }
            // Same connection pattern: disposed by using, expected open on return.
            using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
            {
                // An empty result still gives a non-null list that is cached for userId -1.
                galleryMediaList = new List<GalleryMedia>();

                string ownerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
                // sortExpression is only ever one of two fixed strings, never caller text, before
                // it is joined into the ORDER BY.
                string sortExpression = "AM.SortOrder";
                // NEWID() gives each row a new GUID per execution, so each query returns a
                // different order; a list cached under the random key keeps the order it had when
                // stored for as long as the entry lasts.
                if (isRandom)
                    sortExpression = "NEWID()";

                // The SQL matches GetChameleonImagesForAritce apart from the ORDER BY, so a change
                // to the filters or joins has to be made in both.
                string sql = @"
                        SELECT M.*, AM.SortOrder, G.Name AS GalleryName, G.PortalId AS GalleryPortalId, G.Description AS GalleryDescription, 
                            IsImageFileNew = 
                                    CASE
                                        WHEN DateDiff(dd, GETDATE(), M.DateUploaded) BETWEEN -10 AND 0 THEN 1
                                            ELSE 0
                                        END, B.Rating AS CurrentUserRating
		                            FROM " + ownerAndQualifier + @"Ed_DNN_News_ArticleMedia AS AM JOIN 
			                            " + ownerAndQualifier + @"Ed_DNN_News_Media AS M ON AM.MediaId = M.PictureId  LEFT OUTER JOIN
			                            " + ownerAndQualifier + @"Ed_DNN_News_MediaRating AS B ON M.PictureId = B.MediaId AND B.UserId = @UserId LEFT OUTER JOIN
			                            " + ownerAndQualifier + @"Ed_DNN_News_Gallery AS G ON G.GalleryID = M.GalleryID 
		                            WHERE AM.ArticleId = @ArticleId
			                            AND M.PublishedDate <= GETDATE() AND ISNULL(M.ExpiryDate, GETDATE()+1) > GETDATE() AND 
                                        (M.MediaLocalizationCulture = @LocaleCode OR M.MediaLocalizationCulture IS NULL OR M.MediaLocalizationCulture = '')
                                        AND M.MediaType = 'image' AND M.IsApproved = 1
                                        ORDER BY " + sortExpression;
                using (SqlCommand cmd = new SqlCommand(sql, cn))
                {
                    // Parameters are the same three as in GetChameleonImagesForAritce, including
                    // the 10-character limit on the locale.
                    cmd.Parameters.Add("@ArticleId", SqlDbType.Int).Value = articleId;
                    cmd.Parameters.Add("@LocaleCode", SqlDbType.NVarChar, 10).Value = localeCode;
                    cmd.Parameters.Add("@UserId", SqlDbType.Int).Value = userId;
                    // The reader returns rows in the chosen order, sorted or random.
                    SqlDataReader dr = cmd.ExecuteReader();
                    if (dr.HasRows)
                    {
                        while (dr.Read())
                        {
                            GalleryMedia galleryMedia = new GalleryMedia();

                            // The same non-null casts apply: PictureID, UploaderUserId, FileName,
                            // ThumbUrl and MediaType must be present.
                            galleryMedia.PictureID = (int)dr["PictureID"];
                            galleryMedia.UploaderUserID = (int)dr["UploaderUserId"];
                            galleryMedia.FileName = (string)dr["FileName"];

                            if (dr["Title"] != DBNull.Value)
                                galleryMedia.Title = (string)dr["Title"];

                            if (dr["Description"] != DBNull.Value)
                                galleryMedia.Description = (string)dr["Description"];

                            galleryMedia.ThumbUrl = (string)dr["ThumbUrl"];
                            galleryMedia.MediaType = (string)dr["MediaType"];

                            // GalleryID and the gallery name and description are NULL for media
                            // outside a gallery.
                            if (dr["GalleryID"] != DBNull.Value)
                                galleryMedia.GalleryID = (int)dr["GalleryID"];

                            if (dr["ShortEmbedUrl"] != DBNull.Value)
                                galleryMedia.ShortEmbedUrl = (string)dr["ShortEmbedUrl"];

                            if (dr["Info"] != System.DBNull.Value)
                                galleryMedia.Info = (string)dr["Info"];

                            if (dr["StartupImage"] != System.DBNull.Value)
                                galleryMedia.StartupImage = (string)dr["StartupImage"];

                            if (dr["HiResVersion"] != System.DBNull.Value)
                                galleryMedia.HiResVersion = (string)dr["HiResVersion"];

                            if (dr["JournalId"] != System.DBNull.Value)
                                galleryMedia.JournalId = (int)dr["JournalId"];

                            // Both ratings are unboxed as decimal and read only when present.
                            if (dr["RatingValue"] != System.DBNull.Value)
                                galleryMedia.RatingValue = (decimal)dr["RatingValue"];

                            if (dr["DateUploaded"] != System.DBNull.Value)
                                galleryMedia.DateUploaded = (DateTime)dr["DateUploaded"];

                            if (dr["ImageUrl"] != System.DBNull.Value)
                                galleryMedia.ImageUrl = (string)dr["ImageUrl"];

                            if (dr["GalleryName"] != System.DBNull.Value)
                                galleryMedia.GalleryName = (string)dr["GalleryName"];

                            if (dr["GalleryDescription"] != System.DBNull.Value)
                                galleryMedia.GalleryDescription = (string)dr["GalleryDescription"];

                            if (dr["CurrentUserRating"] != System.DBNull.Value)
                                galleryMedia.CurrentUserRating = (decimal)dr["CurrentUserRating"];

                            // Items keep the order produced by sortExpression.
                            galleryMediaList.Add(galleryMedia);
                        }
                    }
                }

                // Only userId -1 results are stored, keyed with the sort mode.
                if (userId == -1)
                {
                    // The entry holds this exact ordering, so later userId -1 calls with the same
                    // key get the same sequence.
                    edsCacheManager.SetCache(cachekey, galleryMediaList);
                }
            }

            // Returns the cached or new list, empty when nothing matched.
            return galleryMediaList;         
        }
    }
}
