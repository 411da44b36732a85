/*
 * Holds a gallery display configuration for a portal, and optionally for a module or article, and
 * moves it between those scopes through ChameleonDB. ChameleonSettings is a serializable,
 * cloneable bag of properties with constructor defaults. The controller's read and save methods
 * pass their arguments straight to ChameleonDB, and each save carries a nested flag so one scope
 * can hold a non-nested and a nested variant. The copy methods read one scope, rewrite the target
 * ID on the loaded object and save both variants in turn. CalculateAndSaveSettings reads an XML
 * preset template from disk, lets ChameleonPresetParser.calculateChameleon adjust the settings
 * once per variant and saves after each pass. ReplaceGravityGalleryBackLinkToken puts a generated
 * back-link URL into an HTML string.
 */
using System;
using System.Linq;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Common.Utilities;
using System.Xml.Serialization;
using System.IO;
#region DB
using System.Data.SqlClient;
using DotNetNuke.Common.Utilities;
#endregion
using EvriRen.Modules.LanraVexNews.GalleryIntegration.Common;
namespace EvriRen.Modules.LanraVexNews
{
    /// <summary>
    /// Has no fields, so every instance behaves the same and a new one can be created for each
    /// call.
    /// </summary>
    public class ChameleonController
    {
        /// <summary>
        /// Parameters 
        /// </summary>
        [Serializable]
        public class ChameleonSettings : ICloneable
        {
            /// <summary>
            /// Sets only twelve fields, so a new instance has every Show*, Lightbox* and
            /// *Responsive flag false, every panel and caption coordinate 0, and Template, Theme
            /// and ThemeStyle null until they are assigned or loaded.
            /// </summary>
            public ChameleonSettings()
            {
                // A new object starts at 620 x 500 for the main image, while the responsive pair
                // set below starts at 600 x 500, so the two size pairs differ from the outset.
                this._MainImageWidth = 620;
                this._MainImageHeight = 500;
                // This default applies to the settings object itself; CalculateAndSaveSettings
                // writes ThemeStyle, not this value, into the preset's CSSThemeDisplayStyle.
                this._CSSThemeDisplayStyle = "Main";
                this._NestedSortingType = "Default";
                this._NestedSorting = "common_cgallery_order";
                this._TGCSSFile = "views/wall.css";
                this._JpegQuality = 97;
                this._ResponsiveMainImageWidth = 600;
                this._ResponsiveMainImageHeight = 500;
                // Lightbox choice defaults to SocialMediaBoxLite rather than the enum's zero
                // value.
                this._GalleryLightbox = GalleryLightboxType.SocialMediaBoxLite;
                // With both IDs null, ReplaceGravityGalleryBackLinkToken leaves the HTML untouched
                // until both are given values.
                this._GravityModuleTabId = null;
                this._GravityModuleModuleId = null;
            }

            /// <summary>
            /// Not set by the constructor, so it is 0 on a new object; the copy methods keep
            /// whatever Id the loaded object carried when they save it under another module or
            /// article.
            /// </summary>
            private int _Id;
            public int Id 
            {
                get
                {
                    return _Id;
                }
                set
                {
                    _Id = value;
                }
            }

            /// <summary>
            /// Not nullable, unlike ModuleID and ArticleID, so every lookup and copy starts from a
            /// concrete portal.
            /// </summary>
            private int _PortalID;
            public int PortalID
            {
                get
                {
                    return _PortalID;
                }
                set
                {
                    _PortalID = value;
                }
            }

            /// <summary>
            /// The copy methods load settings with this left null and then set it to the target
            /// module before saving.
            /// </summary>
            private int? _ModuleID;
            public int? ModuleID
            {
                get
                {
                    return _ModuleID;
                }
                set
                {
                    _ModuleID = value;
                }
            }

            /// <summary>
            /// Filled in by CopySettingsFromPortalToArticle and CopySettingsFromModuleToArticle
            /// just before each save; null on a new object.
            /// </summary>
            private int? _ArticleID;
            public int? ArticleID
            {
                get
                {
                    return _ArticleID;
                }
                set
                {
                    _ArticleID = value;
                }
            }
            
            /// <summary>
            /// CalculateAndSaveSettings converts this and MainImageHeight to strings, for example
            /// 620 becomes "620", and writes them into the preset's SSImageWidth and SSImageHeight
            /// before each calculation pass.
            /// </summary>
            private int _MainImageWidth;
            public int MainImageWidth
            {
                get
                {
                    return _MainImageWidth;
                }
                set
                {
                    _MainImageWidth = value;
                }
            }

            private int _MainImageHeight;
            public int MainImageHeight
            {
                get
                {
                    return _MainImageHeight;
                }
                set
                {
                    _MainImageHeight = value;
                }
            }

            /// <summary>
            /// File name under the Chameleon Templates folder. If it is null, or names no existing
            /// file there, CalculateAndSaveSettings returns without saving anything.
            /// </summary>
            private string _Template;
            public string Template
            {
                get
                {
                    return _Template;
                }
                set
                {
                    _Template = value;
                }
            }

            /// <summary>
            /// CalculateAndSaveSettings copies this into the preset's TGCSSFile, so the preset ends
            /// up with this value and not with this object's own TGCSSFile.
            /// </summary>
            private string _Theme;
            public string Theme
            {
                get
                {
                    return _Theme;
                }
                set
                {
                    _Theme = value;
                }
            }

            /// <summary>
            /// Written into the preset's CSSThemeDisplayStyle by CalculateAndSaveSettings; it is
            /// separate from this object's CSSThemeDisplayStyle property.
            /// </summary>
            private string _ThemeStyle;
            public string ThemeStyle
            {
                get
                {
                    return _ThemeStyle;
                }
                set
                {
                    _ThemeStyle = value;
                }
            }

            /// <summary>
            /// Defaults to false; it is stored alongside the ResponsiveMainImageWidth and
            /// ResponsiveMainImageHeight pair.
            /// </summary>
            private bool _Responsive;
            public bool Responsive
            {
                get
                {
                    return _Responsive;
                }
                set
                {
                    _Responsive = value;
                }
            }

            private string _CSSThemeDisplayStyle;
            public string CSSThemeDisplayStyle
            {
                get
                {
                    return _CSSThemeDisplayStyle;
                }
                set
                {
                    _CSSThemeDisplayStyle = value;
                }
            }

            private string _AudioPlayPlace;
            public string AudioPlayPlace
            {
                get
                {
                    return _AudioPlayPlace;
                }
                set
                {
                    _AudioPlayPlace = value;
                }
            }

            private string _VideoPlayPlace;
            public string VideoPlayPlace
            {
                get
                {
                    return _VideoPlayPlace;
                }
                set
                {
                    _VideoPlayPlace = value;
                }
            }

            /// <summary>
            /// Default false, like every other flag the constructor does not set.
            /// </summary>
            private bool _NothngOnClick;
            public bool NothngOnClick
            {
                get
                {
                    return _NothngOnClick;
                }
                set
                {
                    _NothngOnClick = value;
                }
            }

            /// <summary>
            /// All the Show* toggles start false, so a freshly built object shows no titles,
            /// descriptions, navigation or play/pause control until they are set or loaded.
            /// </summary>
            private bool _ShowGalleryTitle;
            public bool ShowGalleryTitle
            {
                get
                {
                    return _ShowGalleryTitle;
                }
                set
                {
                    _ShowGalleryTitle = value;
                }
            }

            private bool _ShowGalleryDescription;
            public bool ShowGalleryDescription
            {
                get
                {
                    return _ShowGalleryDescription;
                }
                set
                {
                    _ShowGalleryDescription = value;
                }
            }

            private bool _ShowNavigation;
            public bool ShowNavigation
            {
                get
                {
                    return _ShowNavigation;
                }
                set
                {
                    _ShowNavigation = value;
                }
            }

            private bool _ShowPlayPause;
            public bool ShowPlayPause
            {
                get
                {
                    return _ShowPlayPause;
                }
                set
                {
                    _ShowPlayPause = value;
                }
            }

            /// <summary>
            /// Direction and placement strings default to null, so code reading them must cope with
            /// null on a new object.
            /// </summary>
            private string _ThumbDirection;
            public string ThumbDirection
            {
                get
                {
                    return _ThumbDirection;
                }
                set
                {
                    _ThumbDirection = value;
                }
            }

            private string _CategoryDirection;
            public string CategoryDirection
            {
                get
                {
                    return _CategoryDirection;
                }
                set
                {
                    _CategoryDirection = value;
                }
            }

            /// <summary>
            /// Paired with ThumbPanelLRTB; the numeric thumb panel fields follow further down,
            /// after the image panel group.
            /// </summary>
            private string _ThumbPanelInOut;
            public string ThumbPanelInOut
            {
                get
                {
                    return _ThumbPanelInOut;
                }
                set
                {
                    _ThumbPanelInOut = value;
                }
            }

            private string _ThumbPanelLRTB;
            public string ThumbPanelLRTB
            {
                get
                {
                    return _ThumbPanelLRTB;
                }
                set
                {
                    _ThumbPanelLRTB = value;
                }
            }

            /// <summary>
            /// Starts a group of four ints (height, width, Y, X) plus InOut and LRTB strings; the
            /// GalleryCaption and Caption groups that follow repeat the same shape. Each numeric
            /// field has a matching *Responsive bool further down.
            /// </summary>
            private int _CategoryHeight;
            public int CategoryHeight
            {
                get
                {
                    return _CategoryHeight;
                }
                set
                {
                    _CategoryHeight = value;
                }
            }

            private int _CategoryWidth;
            public int CategoryWidth
            {
                get
                {
                    return _CategoryWidth;
                }
                set
                {
                    _CategoryWidth = value;
                }
            }

            private int _CategoryY;
            public int CategoryY
            {
                get
                {
                    return _CategoryY;
                }
                set
                {
                    _CategoryY = value;
                }
            }

            private int _CategoryX;
            public int CategoryX
            {
                get
                {
                    return _CategoryX;
                }
                set
                {
                    _CategoryX = value;
                }
            }

            private string _CategoryInOut;
            public string CategoryInOut
            {
                get
                {
                    return _CategoryInOut;
                }
                set
                {
                    _CategoryInOut = value;
                }
            }

            private string _CategoryLRTB;
            public string CategoryLRTB
            {
                get
                {
                    return _CategoryLRTB;
                }
                set
                {
                    _CategoryLRTB = value;
                }
            }

            /// <summary>
            /// Same shape as the Category group; its *Responsive flags begin at
            /// GalleryCaptionHeightResponsive.
            /// </summary>
            private int _GalleryCaptionHeight;
            public int GalleryCaptionHeight
            {
                get
                {
                    return _GalleryCaptionHeight;
                }
                set
                {
                    _GalleryCaptionHeight = value;
                }
            }

            private int _GalleryCaptionWidth;
            public int GalleryCaptionWidth
            {
                get
                {
                    return _GalleryCaptionWidth;
                }
                set
                {
                    _GalleryCaptionWidth = value;
                }
            }

            private int _GalleryCaptionY;
            public int GalleryCaptionY
            {
                get
                {
                    return _GalleryCaptionY;
                }
                set
                {
                    _GalleryCaptionY = value;
                }
            }

            private int _GalleryCaptionX;
            public int GalleryCaptionX
            {
                get
                {
                    return _GalleryCaptionX;
                }
                set
                {
                    _GalleryCaptionX = value;
                }
            }

            private string _GalleryCaptionInOut;
            public string GalleryCaptionInOut
            {
                get
                {
                    return _GalleryCaptionInOut;
                }
                set
                {
                    _GalleryCaptionInOut = value;
                }
            }

            private string _GalleryCaptionLRTB;
            public string GalleryCaptionLRTB
            {
                get
                {
                    return _GalleryCaptionLRTB;
                }
                set
                {
                    _GalleryCaptionLRTB = value;
                }
            }

            /// <summary>
            /// Same shape again, for the per-item caption, with matching CaptionHeightResponsive to
            /// CaptionXResponsive flags.
            /// </summary>
            private int _CaptionHeight;
            public int CaptionHeight
            {
                get
                {
                    return _CaptionHeight;
                }
                set
                {
                    _CaptionHeight = value;
                }
            }

            private int _CaptionWidth;
            public int CaptionWidth
            {
                get
                {
                    return _CaptionWidth;
                }
                set
                {
                    _CaptionWidth = value;
                }
            }

            private int _CaptionY;
            public int CaptionY
            {
                get
                {
                    return _CaptionY;
                }
                set
                {
                    _CaptionY = value;
                }
            }

            private int _CaptionX;
            public int CaptionX
            {
                get
                {
                    return _CaptionX;
                }
                set
                {
                    _CaptionX = value;
                }
            }

            private string _CaptionInOut;
            public string CaptionInOut
            {
                get
                {
                    return _CaptionInOut;
                }
                set
                {
                    _CaptionInOut = value;
                }
            }

            private string _CaptionLRTB;
            public string CaptionLRTB
            {
                get
                {
                    return _CaptionLRTB;
                }
                set
                {
                    _CaptionLRTB = value;
                }
            }

            /// <summary>
            /// This image panel group has TopY, TopX, Width and Height only, with no InOut or LRTB
            /// strings, and each of the four has its own *Responsive flag.
            /// </summary>
            private int _ImapgePanelTopY;
            public int ImapgePanelTopY
            {
                get
                {
                    return _ImapgePanelTopY;
                }
                set
                {
                    _ImapgePanelTopY = value;
                }
            }

            private int _ImapgePanelTopX;
            public int ImapgePanelTopX
            {
                get
                {
                    return _ImapgePanelTopX;
                }
                set
                {
                    _ImapgePanelTopX = value;
                }
            }

            private int _ImapgePanelWidth;
            public int ImapgePanelWidth
            {
                get
                {
                    return _ImapgePanelWidth;
                }
                set
                {
                    _ImapgePanelWidth = value;
                }
            }

            private int _ImapgePanelHeight;
            public int ImapgePanelHeight
            {
                get
                {
                    return _ImapgePanelHeight;
                }
                set
                {
                    _ImapgePanelHeight = value;
                }
            }

            /// <summary>
            /// Numeric part of the thumb panel group; its InOut and LRTB strings are declared
            /// earlier, next to ThumbDirection.
            /// </summary>
            private int _ThumbPanelWidth;
            public int ThumbPanelWidth
            {
                get
                {
                    return _ThumbPanelWidth;
                }
                set
                {
                    _ThumbPanelWidth = value;
                }
            }

            private int _ThumbPanelHeight;
            public int ThumbPanelHeight
            {
                get
                {
                    return _ThumbPanelHeight;
                }
                set
                {
                    _ThumbPanelHeight = value;
                }
            }

            private int _ThumbPanelY;
            public int ThumbPanelY
            {
                get
                {
                    return _ThumbPanelY;
                }
                set
                {
                    _ThumbPanelY = value;
                }
            }

            private int _ThumbPanelX;
            public int ThumbPanelX
            {
                get
                {
                    return _ThumbPanelX;
                }
                set
                {
                    _ThumbPanelX = value;
                }
            }

            /// <summary>
            /// The three network toggles are independent bools, all false on a new object.
            /// </summary>
            private bool _ShowTwitter;
            public bool ShowTwitter
            {
                get
                {
                    return _ShowTwitter;
                }
                set
                {
                    _ShowTwitter = value;
                }
            }

            private bool _ShowGooglePlus;
            public bool ShowGooglePlus
            {
                get
                {
                    return _ShowGooglePlus;
                }
                set
                {
                    _ShowGooglePlus = value;
                }
            }

            private bool _ShowFacebook;
            public bool ShowFacebook
            {
                get
                {
                    return _ShowFacebook;
                }
                set
                {
                    _ShowFacebook = value;
                }
            }

            /// <summary>
            /// Defaults to "Default"; it is set together with NestedSorting in the constructor.
            /// </summary>
            private string _NestedSortingType;
            public string NestedSortingType
            {
                get
                {
                    return _NestedSortingType;
                }
                set
                {
                    _NestedSortingType = value;
                }
            }

            /// <summary>
            /// Defaults to "common_cgallery_order"; kept as a raw string with no checks here.
            /// </summary>
            private string _NestedSorting;
            public string NestedSorting
            {
                get
                {
                    return _NestedSorting;
                }
                set
                {
                    _NestedSorting = value;
                }
            }

            private bool _SocialSharingButtons;
            public bool SocialSharingButtons
            {
                get
                {
                    return _SocialSharingButtons;
                }
                set
                {
                    _SocialSharingButtons = value;
                }
            }

            private bool _LightboxSocialSharing;
            public bool LightboxSocialSharing
            {
                get
                {
                    return _LightboxSocialSharing;
                }
                set
                {
                    _LightboxSocialSharing = value;
                }
            }

            private bool _LightboxShowPrint;
            public bool LightboxShowPrint
            {
                get
                {
                    return _LightboxShowPrint;
                }
                set
                {
                    _LightboxShowPrint = value;
                }
            }

            private bool _LightboxShowEmail;
            public bool LightboxShowEmail
            {
                get
                {
                    return _LightboxShowEmail;
                }
                set
                {
                    _LightboxShowEmail = value;
                }
            }

            private bool _LightboxTitle;
            public bool LightboxTitle
            {
                get
                {
                    return _LightboxTitle;
                }
                set
                {
                    _LightboxTitle = value;
                }
            }

            private bool _LightboxDescription;
            public bool LightboxDescription
            {
                get
                {
                    return _LightboxDescription;
                }
                set
                {
                    _LightboxDescription = value;
                }
            }

            /// <summary>
            /// Plain int with no range enforced; it is 0 on a new object.
            /// </summary>
            private int _LightboxOpacity;
            public int LightboxOpacity
            {
                get
                {
                    return _LightboxOpacity;
                }
                set
                {
                    _LightboxOpacity = value;
                }
            }

            private int _LightboxPadding;
            public int LightboxPadding
            {
                get
                {
                    return _LightboxPadding;
                }
                set
                {
                    _LightboxPadding = value;
                }
            }

            private bool _OverlayGallery;
            public bool OverlayGallery
            {
                get
                {
                    return _OverlayGallery;
                }
                set
                {
                    _OverlayGallery = value;
                }
            }

            private bool _ShowTitle;
            public bool ShowTitle
            {
                get
                {
                    return _ShowTitle;
                }
                set
                {
                    _ShowTitle = value;
                }
            }

            private bool _ShowDescription;
            public bool ShowDescription
            {
                get
                {
                    return _ShowDescription;
                }
                set
                {
                    _ShowDescription = value;
                }
            }

            private bool _ShowMediaTitle;
            public bool ShowMediaTitle
            {
                get
                {
                    return _ShowMediaTitle;
                }
                set
                {
                    _ShowMediaTitle = value;
                }
            }

            private bool _ShowMediaDescription;
            public bool ShowMediaDescription
            {
                get
                {
                    return _ShowMediaDescription;
                }
                set
                {
                    _ShowMediaDescription = value;
                }
            }

            private bool _ShowMediaTitleThumbnail;
            public bool ShowMediaTitleThumbnail
            {
                get
                {
                    return _ShowMediaTitleThumbnail;
                }
                set
                {
                    _ShowMediaTitleThumbnail = value;
                }
            }

            private bool _OpenMediaUrl;
            public bool OpenMediaUrl
            {
                get
                {
                    return _OpenMediaUrl;
                }
                set
                {
                    _OpenMediaUrl = value;
                }
            }

            private bool _NewWindow;
            public bool NewWindow
            {
                get
                {
                    return _NewWindow;
                }
                set
                {
                    _NewWindow = value;
                }
            }

            /// <summary>
            /// Int interval, 0 by default; its unit is not fixed by this class.
            /// </summary>
            private int _ASSInterval;
            public int ASSInterval
            {
                get
                {
                    return _ASSInterval;
                }
                set
                {
                    _ASSInterval = value;
                }
            }

            private bool _RandomizeMedia;
            public bool RandomizeMedia
            {
                get
                {
                    return _RandomizeMedia;
                }
                set
                {
                    _RandomizeMedia = value;
                }
            }

            /// <summary>
            /// Declared decimal while SSImageHeight and the other sizes are int, so an int can be
            /// assigned directly but reading it into an int needs an explicit cast.
            /// </summary>
            private decimal _SSImageWidth;
            public decimal SSImageWidth
            {
                get
                {
                    return _SSImageWidth;
                }
                set
                {
                    _SSImageWidth = value;
                }
            }

            private int _SSImageHeight;
            public int SSImageHeight
            {
                get
                {
                    return _SSImageHeight;
                }
                set
                {
                    _SSImageHeight = value;
                }
            }

            private int _SSThumbImageWidth;
            public int SSThumbImageWidth
            {
                get
                {
                    return _SSThumbImageWidth;
                }
                set
                {
                    _SSThumbImageWidth = value;
                }
            }

            private int _SSThumbImageHeight;
            public int SSThumbImageHeight
            {
                get
                {
                    return _SSThumbImageHeight;
                }
                set
                {
                    _SSThumbImageHeight = value;
                }
            }

            private string _SliderEffect;
            public string SliderEffect
            {
                get
                {
                    return _SliderEffect;
                }
                set
                {
                    _SliderEffect = value;
                }
            }

            private bool _SSAutoSlide;
            public bool SSAutoSlide
            {
                get
                {
                    return _SSAutoSlide;
                }
                set
                {
                    _SSAutoSlide = value;
                }
            }

            /// <summary>
            /// Kept as a string, not a number, so it carries no numeric check.
            /// </summary>
            private string _SSAutoSlidePause;
            public string SSAutoSlidePause
            {
                get
                {
                    return _SSAutoSlidePause;
                }
                set
                {
                    _SSAutoSlidePause = value;
                }
            }

            private bool _OverlayColor;
            public bool OverlayColor
            {
                get
                {
                    return _OverlayColor;
                }
                set
                {
                    _OverlayColor = value;
                }
            }

            /// <summary>
            /// Width and height for the TG layout; both stay 0 unless set or loaded.
            /// </summary>
            private int _TGImageWidth;
            public int TGImageWidth
            {
                get
                {
                    return _TGImageWidth;
                }
                set
                {
                    _TGImageWidth = value;
                }
            }

            private int _TGImageHeight;
            public int TGImageHeight
            {
                get
                {
                    return _TGImageHeight;
                }
                set
                {
                    _TGImageHeight = value;
                }
            }

            /// <summary>
            /// Defaults to "views/wall.css". CalculateAndSaveSettings does not pass this value to
            /// the preset; it passes Theme instead.
            /// </summary>
            private string _TGCSSFile;
            public string TGCSSFile
            {
                get
                {
                    return _TGCSSFile;
                }
                set
                {
                    _TGCSSFile = value;
                }
            }

            private bool _NGShowName;
            public bool NGShowName
            {
                get
                {
                    return _NGShowName;
                }
                set
                {
                    _NGShowName = value;
                }
            }

            private bool _NGShowdescription;
            public bool NGShowdescription
            {
                get
                {
                    return _NGShowdescription;
                }
                set
                {
                    _NGShowdescription = value;
                }
            }

            /// <summary>
            /// NG thumbnail size, 0 x 0 until set.
            /// </summary>
            private int _NGThumbWidth;
            public int NGThumbWidth
            {
                get
                {
                    return _NGThumbWidth;
                }
                set
                {
                    _NGThumbWidth = value;
                }
            }

            private int _NGThumbHeight;
            public int NGThumbHeight
            {
                get
                {
                    return _NGThumbHeight;
                }
                set
                {
                    _NGThumbHeight = value;
                }
            }

            private string _VGSkin;
            public string VGSkin
            {
                get
                {
                    return _VGSkin;
                }
                set
                {
                    _VGSkin = value;
                }
            }

            private bool _PlayOnLoad;
            public bool PlayOnLoad
            {
                get
                {
                    return _PlayOnLoad;
                }
                set
                {
                    _PlayOnLoad = value;
                }
            }

            private bool _AudioPlayOnLoad;
            public bool AudioPlayOnLoad
            {
                get
                {
                    return _AudioPlayOnLoad;
                }
                set
                {
                    _AudioPlayOnLoad = value;
                }
            }

            /// <summary>
            /// Sort key as a free string; MediaSortingAscType holds the direction.
            /// </summary>
            private string _MediaSorting;
            public string MediaSorting
            {
                get
                {
                    return _MediaSorting;
                }
                set
                {
                    _MediaSorting = value;
                }
            }

            private string _MediaSortingAscType; //ascending
            public string MediaSortingAscType
            {
                get
                {
                    return _MediaSortingAscType;
                }
                set
                {
                    _MediaSortingAscType = value;
                }
            }

            private bool _UseFlowPlayer;
            public bool UseFlowPlayer
            {
                get
                {
                    return _UseFlowPlayer;
                }
                set
                {
                    _UseFlowPlayer = value;
                }
            }

            /// <summary>
            /// Starts the *Responsive flags, one for each numeric Category, GalleryCaption,
            /// Caption, ImapgePanel and ThumbPanel field, then two for the SS image size; all false
            /// by default.
            /// </summary>
            private bool _CategoryHeightResponsive;
            public bool CategoryHeightResponsive
            {
                get
                {
                    return _CategoryHeightResponsive;
                }
                set
                {
                    _CategoryHeightResponsive = value;
                }
            }

            private bool _CategoryWidthResponsive;
            public bool CategoryWidthResponsive
            {
                get
                {
                    return _CategoryWidthResponsive;
                }
                set
                {
                    _CategoryWidthResponsive = value;
                }
            }

            private bool _CategoryYResponsive;
            public bool CategoryYResponsive
            {
                get
                {
                    return _CategoryYResponsive;
                }
                set
                {
                    _CategoryYResponsive = value;
                }
            }

            private bool _CategoryXResponsive;
            public bool CategoryXResponsive
            {
                get
                {
                    return _CategoryXResponsive;
                }
                set
                {
                    _CategoryXResponsive = value;
                }
            }
            
            private bool _GalleryCaptionHeightResponsive;
            public bool GalleryCaptionHeightResponsive
            {
                get
                {
                    return _GalleryCaptionHeightResponsive;
                }
                set
                {
                    _GalleryCaptionHeightResponsive = value;
                }
            }

            private bool _GalleryCaptionWidthResponsive;
            public bool GalleryCaptionWidthResponsive
            {
                get
                {
                    return _GalleryCaptionWidthResponsive;
                }
                set
                {
                    _GalleryCaptionWidthResponsive = value;
                }
            }

            private bool _GalleryCaptionYResponsive;
            public bool GalleryCaptionYResponsive
            {
                get
                {
                    return _GalleryCaptionYResponsive;
                }
                set
                {
                    _GalleryCaptionYResponsive = value;
                }
            }

            private bool _GalleryCaptionXResponsive;
            public bool GalleryCaptionXResponsive
            {
                get
                {
                    return _GalleryCaptionXResponsive;
                }
                set
                {
                    _GalleryCaptionXResponsive = value;
                }
            }
            
            private bool _CaptionHeightResponsive;
            public bool CaptionHeightResponsive
            {
                get
                {
                    return _CaptionHeightResponsive;
                }
                set
                {
                    _CaptionHeightResponsive = value;
                }
            }

            private bool _CaptionWidthResponsive;
            public bool CaptionWidthResponsive
            {
                get
                {
                    return _CaptionWidthResponsive;
                }
                set
                {
                    _CaptionWidthResponsive = value;
                }
            }

            private bool _CaptionYResponsive;
            public bool CaptionYResponsive
            {
                get
                {
                    return _CaptionYResponsive;
                }
                set
                {
                    _CaptionYResponsive = value;
                }
            }

            private bool _CaptionXResponsive;
            public bool CaptionXResponsive
            {
                get
                {
                    return _CaptionXResponsive;
                }
                set
                {
                    _CaptionXResponsive = value;
                }
            }

            private bool _ImapgePanelTopYResponsive;
            public bool ImapgePanelTopYResponsive
            {
                get
                {
                    return _ImapgePanelTopYResponsive;
                }
                set
                {
                    _ImapgePanelTopYResponsive = value;
                }
            }

            private bool _ImapgePanelTopXResponsive;
            public bool ImapgePanelTopXResponsive
            {
                get
                {
                    return _ImapgePanelTopXResponsive;
                }
                set
                {
                    _ImapgePanelTopXResponsive = value;
                }
            }

            private bool _ImapgePanelWidthResponsive;
            public bool ImapgePanelWidthResponsive
            {
                get
                {
                    return _ImapgePanelWidthResponsive;
                }
                set
                {
                    _ImapgePanelWidthResponsive = value;
                }
            }

            private bool _ImapgePanelHeightResponsive;
            public bool ImapgePanelHeightResponsive
            {
                get
                {
                    return _ImapgePanelHeightResponsive;
                }
                set
                {
                    _ImapgePanelHeightResponsive = value;
                }
            }

            private bool _ThumbPanelWidthResponsive;
            public bool ThumbPanelWidthResponsive
            {
                get
                {
                    return _ThumbPanelWidthResponsive;
                }
                set
                {
                    _ThumbPanelWidthResponsive = value;
                }
            }

            private bool _ThumbPanelHeightResponsive;
            public bool ThumbPanelHeightResponsive
            {
                get
                {
                    return _ThumbPanelHeightResponsive;
                }
                set
                {
                    _ThumbPanelHeightResponsive = value;
                }
            }

            private bool _ThumbPanelYResponsive;
            public bool ThumbPanelYResponsive
            {
                get
                {
                    return _ThumbPanelYResponsive;
                }
                set
                {
                    _ThumbPanelYResponsive = value;
                }
            }

            private bool _ThumbPanelXResponsive;
            public bool ThumbPanelXResponsive
            {
                get
                {
                    return _ThumbPanelXResponsive;
                }
                set
                {
                    _ThumbPanelXResponsive = value;
                }
            }

            /// <summary>
            /// The SS image size pair has responsive flags even though SSImageWidth is decimal and
            /// SSImageHeight is int.
            /// </summary>
            private bool _SSImageWidthResponsive;
            public bool SSImageWidthResponsive
            {
                get
                {
                    return _SSImageWidthResponsive;
                }
                set
                {
                    _SSImageWidthResponsive = value;
                }
            }

            private bool _SSImageHeightResponsive;
            public bool SSImageHeightResponsive
            {
                get
                {
                    return _SSImageHeightResponsive;
                }
                set
                {
                    _SSImageHeightResponsive = value;
                }
            }

            /// <summary>
            /// Defaults to 97; no range is enforced here.
            /// </summary>
            private int _JpegQuality;
            public int JpegQuality
            {
                get
                {
                    return _JpegQuality;
                }
                set
                {
                    _JpegQuality = value;
                }
            }

            /// <summary>
            /// Responsive counterpart of MainImageWidth, 600 by default against 620 for the fixed
            /// width.
            /// </summary>
            private int _ResponsiveMainImageWidth;
            public int ResponsiveMainImageWidth
            {
                get
                {
                    return _ResponsiveMainImageWidth;
                }
                set
                {
                    _ResponsiveMainImageWidth = value;
                }
            }

            private int _ResponsiveMainImageHeight;
            public int ResponsiveMainImageHeight
            {
                get
                {
                    return _ResponsiveMainImageHeight;
                }
                set
                {
                    _ResponsiveMainImageHeight = value;
                }
            }

            /// <summary>
            /// Not set in the constructor, so it takes the enum's zero value, Crop.
            /// </summary>
            private MainImageResizeModeMethods _MainImageResizeMode;
            public MainImageResizeModeMethods MainImageResizeMode
            {
                get
                {
                    return _MainImageResizeMode;
                }
                set
                {
                    _MainImageResizeMode = value;
                }
            }

            private GalleryLightboxType _GalleryLightbox;
            public GalleryLightboxType GalleryLightbox
            {
                get
                {
                    return _GalleryLightbox;
                }
                set
                {
                    _GalleryLightbox = value;
                }
            }

            /// <summary>
            /// ReplaceGravityGalleryBackLinkToken reads only the two Gravity IDs and never this
            /// flag, so any check of the flag has to happen before that method is called.
            /// </summary>
            private bool _ShowLinkToGravityGallery;
            public bool ShowLinkToGravityGallery
            {
                get
                {
                    return _ShowLinkToGravityGallery;
                }
                set
                {
                    _ShowLinkToGravityGallery = value;
                }
            }

            /// <summary>
            /// Not set in the constructor, so it defaults to Pixel, the enum's zero value.
            /// </summary>
            private HeightReference _HeightReference;
            public HeightReference HeightReference
            {
                get
                {
                    return _HeightReference;
                }
                set
                {
                    _HeightReference = value;
                }
            }

            /// <summary>
            /// Must be set together with GravityModuleModuleId; if either is null, no back link is
            /// generated.
            /// </summary>
            private int? _GravityModuleTabId;
            public int? GravityModuleTabId
            {
                get
                {
                    return _GravityModuleTabId;
                }
                set
                {
                    _GravityModuleTabId = value;
                }
            }

            private int? _GravityModuleModuleId;
            public int? GravityModuleModuleId
            {
                get
                {
                    return _GravityModuleModuleId;
                }
                set
                {
                    _GravityModuleModuleId = value;
                }
            }

            #region ICloneable Members

            /// <summary>
            /// MemberwiseClone copies field by field. Every field here is a value type, a nullable
            /// int, an enum or an immutable string, so changing a property on the clone leaves the
            /// original as it was.
            /// </summary>
            public object Clone()
            {
                return this.MemberwiseClone();
            }

            #endregion
        }

        /// <summary>
        /// No explicit values, so Module is 0, Portal 1 and Article 2; reordering the members
        /// changes those numbers.
        /// </summary>
        public enum ChameleonSettingsBy
        {
            Module,
            Portal,
            Article
        };

        /// <summary>
        /// Crop is first and therefore 0, which is the resize mode of any settings object whose
        /// mode was never assigned.
        /// </summary>
        public enum MainImageResizeModeMethods
        { 
            Crop,
            Proportional,
            CropHorizontalProportionalVertical,
            Stretched
        }

        /// <summary>
        /// Pixel is 0 and is the default for new settings objects.
        /// </summary>
        public enum HeightReference
        {
            Pixel,
            Percent
        }

        public ChameleonController()
        { 
        }

        /// <summary>
        /// Every save in this class goes through here. The flag chooses which of the two variants
        /// is written, and the copy methods and CalculateAndSaveSettings call it once per variant.
        /// </summary>
        public void InsertUpdateSettings(ChameleonSettings chameleonSettings, bool nestedChameleonSettings)
        {
            ChameleonDB.InsertUpdateSettings(chameleonSettings, nestedChameleonSettings);
        }

        /// <summary>
        /// Copies the portal's non-nested and nested variants to a module. The nested variant is
        /// read and saved only if the non-nested one exists; if the portal has no non-nested
        /// settings, nothing is copied.
        /// </summary>
        public void CopySettingsFromPortalToModule(int PortalID, int ModuleID)
        {
            // Both optional IDs are null here, which requests the portal-level record.
            ChameleonSettings chameleonSettings = GetSettings(PortalID, null, null, false);
            if (chameleonSettings != null)
            {
                // Only ModuleID is changed on the loaded object; Id, ArticleID and all display
                // values are saved as they were loaded.
                chameleonSettings.ModuleID = ModuleID;
                this.InsertUpdateSettings(chameleonSettings, false);

                // Reloads rather than reusing the first object, so the nested variant keeps its
                // own values instead of the non-nested ones.
                chameleonSettings = GetSettings(PortalID, null, null, true);
                if (chameleonSettings != null)
                {
                    chameleonSettings.ModuleID = ModuleID;
                    this.InsertUpdateSettings(chameleonSettings, true);
                }
            }
        }
        /// <summary>
        /// Same flow as the module copy, but sets ArticleID. If the portal has no non-nested
        /// record, neither variant is copied, even when a nested one exists.
        /// </summary>
        public void CopySettingsFromPortalToArticle(int PortalID, int ArticleID)
        {
            ChameleonSettings chameleonSettings = GetSettings(PortalID, null, null, false);
            if (chameleonSettings != null)
            {
                // ModuleID stays as it was loaded from the portal-level record, and only ArticleID
                // is set.
                chameleonSettings.ArticleID = ArticleID;
                this.InsertUpdateSettings(chameleonSettings, false);

                chameleonSettings = GetSettings(PortalID, null, null, true);
                if (chameleonSettings != null)
                {
                    chameleonSettings.ArticleID = ArticleID;
                    this.InsertUpdateSettings(chameleonSettings, true);
                }
            }
        }
        /// <summary>
        /// Reads from the module scope instead of the portal. ModuleID on the loaded object already
        /// equals the source module, so the saved copy carries both that module ID and the new
        /// article ID.
        /// </summary>
        public void CopySettingsFromModuleToArticle(int PortalID, int ModuleID, int ArticleID)
        {
            ChameleonSettings chameleonSettings = GetSettings(PortalID, ModuleID, null, false);
            if (chameleonSettings != null)
            {
                chameleonSettings.ArticleID = ArticleID;
                this.InsertUpdateSettings(chameleonSettings, false);

                // The nested read uses the same module, so the nested variant is copied only when
                // the non-nested one was found.
                chameleonSettings = GetSettings(PortalID, ModuleID, null, true);
                if (chameleonSettings != null)
                {
                    chameleonSettings.ArticleID = ArticleID;
                    this.InsertUpdateSettings(chameleonSettings, true);
                }
            }
        }

        /// <summary>
        /// Passes all four arguments unchanged to ChameleonDB; null ModuleID and ArticleID are how
        /// the copy methods ask for a broader scope.
        /// </summary>
        public ChameleonSettings GetSettings(int PortalID, int? ModuleID, int? ArticleID, bool nestedChameleonSettings)
        {
            return ChameleonDB.GetSettings(PortalID, ModuleID, ArticleID, nestedChameleonSettings);
        }

        /// <summary>
        /// Same delegation as GetSettings but with non-nullable module and article IDs, so the
        /// caller must always supply concrete values.
        /// </summary>
        public ChameleonSettings GetSettingsByControl(int PortalID, int ModuleID, int ArticleID, bool nestedChameleonSettings)
        {
            return ChameleonDB.GetSettingsByControl(PortalID, ModuleID, ArticleID, nestedChameleonSettings);
        }

        /// <summary>
        /// Builds the preset template path from Template, then runs the preset calculation twice,
        /// first for the non-nested variant and then for the nested one, saving after each pass.
        /// The second pass starts from the settings as the first calculation left them. If
        /// calculateChameleon replaces the object rather than editing it, the caller's reference
        /// does not see the change, because this method takes the settings by value.
        /// </summary>
        public void CalculateAndSaveSettings(ChameleonSettings chameleonSettings)
        {
            // Concatenates the application root, the templates folder and Template; a null
            // Template leaves a folder path, which File.Exists reports as false.
            string Template = DotNetNuke.Common.Globals.ApplicationMapPath + "//DesktopModules//LanraVexnews//Chameleon//Templates//" + chameleonSettings.Template;
            // With no template file, the method saves nothing and throws nothing, so the stored
            // settings stay unchanged.
            if (File.Exists(Template))
            {
                ChameleonPresetParser.GallerySettings GalleryPreset = new ChameleonPresetParser.GallerySettings();
                ChameleonPresetParser.GallerySettings GalleryPresetBK = new ChameleonPresetParser.GallerySettings();
                // One serializer instance is reused for all four reads of the same template.
                XmlSerializer GalleryPresetSerializer = new XmlSerializer(typeof(ChameleonPresetParser.GallerySettings));

                // A StreamReader is consumed by one Deserialize, so each copy gets its own reader.
                using (TextReader textReader = new StreamReader(Template))
                {
                    GalleryPreset = (ChameleonPresetParser.GallerySettings)GalleryPresetSerializer.Deserialize(textReader);
                }
                // Second, independent copy of the untouched template, so calculateChameleon can
                // compare the edited preset with the template's original values.
                using (TextReader textReader = new StreamReader(Template))
                {
                    GalleryPresetBK = (ChameleonPresetParser.GallerySettings)GalleryPresetSerializer.Deserialize(textReader);
                }
            
                // These overrides go only into the working copy; the backup keeps the template's
                // own values.
                GalleryPreset.SSImageWidth = chameleonSettings.MainImageWidth.ToString();
                GalleryPreset.SSImageHeight = chameleonSettings.MainImageHeight.ToString();
                GalleryPreset.TGCSSFile = chameleonSettings.Theme;
                GalleryPreset.CSSThemeDisplayStyle = chameleonSettings.ThemeStyle;
                // The preset takes the text "False" here and "True" in the nested pass; apart from
                // the save flag, this is the only input that differs between the two passes.
                GalleryPreset.DisplayNestedGalleries = "False";

                // CALL CALCULATION for external Chameleon
                ChameleonPresetParser.calculateChameleon(GalleryPreset, GalleryPresetBK, ref chameleonSettings);
                // Saves right after the first calculation, so if the second pass throws, the
                // non-nested variant is already stored.
                InsertUpdateSettings(chameleonSettings, false);// nested = false

                // Re-reads the template so the nested pass starts from the file, not from a preset
                // the first calculation may have changed.
                ChameleonPresetParser.GallerySettings GalleryPresetLocal = new ChameleonPresetParser.GallerySettings();
                ChameleonPresetParser.GallerySettings GalleryPresetBKLocal = new ChameleonPresetParser.GallerySettings();
                using (TextReader textReader = new StreamReader(Template))
                {
                    GalleryPresetLocal = (ChameleonPresetParser.GallerySettings)GalleryPresetSerializer.Deserialize(textReader);
                }
                using (TextReader textReader = new StreamReader(Template))
                {
                    GalleryPresetBKLocal = (ChameleonPresetParser.GallerySettings)GalleryPresetSerializer.Deserialize(textReader);
                }

                // Reads chameleonSettings after the first pass, so any size, theme or style the
                // first calculation changed feeds into the nested pass.
                GalleryPresetLocal.SSImageWidth = chameleonSettings.MainImageWidth.ToString();
                GalleryPresetLocal.SSImageHeight = chameleonSettings.MainImageHeight.ToString();
                GalleryPresetLocal.TGCSSFile = chameleonSettings.Theme;
                GalleryPresetLocal.CSSThemeDisplayStyle = chameleonSettings.ThemeStyle;
                GalleryPresetLocal.DisplayNestedGalleries = "True";

                // CALL CALCULATION for local Chameleon
                ChameleonPresetParser.calculateChameleon(GalleryPresetLocal, GalleryPresetBKLocal, ref chameleonSettings);
                // Same object, saved a second time under the nested flag, so both stored variants
                // come from one object changed in two passes.
                InsertUpdateSettings(chameleonSettings, true);// nested = true
            }
        }

        /// <summary>
        /// Static, so it needs no controller instance. The HTML comes in by ref and is reassigned
        /// in place. When both Gravity IDs are set, htmlTokenContainer must not be null, because
        /// calling Contains on null throws NullReferenceException.
        /// </summary>
        public static void ReplaceGravityGalleryBackLinkToken(ChameleonSettings chameleonSettings, int PortalId, int GalleryID, bool IsChameleonNeasted, bool UseFriendlyUrls, ref string htmlTokenContainer)
        {
            // Runs only if the HTML holds a comment opener or the empty top-target anchor; with
            // neither, the string is returned untouched and no URL is built.
            if (chameleonSettings.GravityModuleTabId.HasValue && chameleonSettings.GravityModuleModuleId.HasValue && (htmlTokenContainer.Contains("<!-- ") || htmlTokenContainer.Contains("<a target=\"_top\"></a>")))
            {
                // GravityModuleTabId and GravityModuleModuleId are read with .Value, so this
                // block runs only when both are set. Both default to null in the
                // ChameleonSettings constructor, and reading .Value on a null one throws
                // InvalidOperationException. The nested flag is passed inverted.
                string backLinkURL = MediaManipulation.GeneratGravityBackLinkURL(chameleonSettings.GravityModuleTabId.Value, chameleonSettings.GravityModuleModuleId.Value, GalleryID, !IsChameleonNeasted, UseFriendlyUrls, PortalId);
                // Comment markers are handled first, with "<!-- " and " -->" as delimiters, before
                // the anchor is replaced; the anchor text is matched exactly, so any other spacing
                // or attribute order is left alone.
                StringHelpers.RemoveOnlyTokens("<!-- ", " -->", ref htmlTokenContainer);
                // Replaces every occurrence, for example "<p><a target=\"_top\"></a></p>" becomes
                // "<p>" followed by the generated URL markup and "</p>".
                htmlTokenContainer = htmlTokenContainer.Replace("<a target=\"_top\"></a>", backLinkURL);
            }
        }
    }
}
