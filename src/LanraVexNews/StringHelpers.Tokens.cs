namespace EvriRen.Modules.LanraVexNews
{
    /// <summary>
    /// The token, markup and key texts that TokenReplace builds its output from. Tokens are
    /// written in square brackets; a token with parameters ends at the first EndTokenWithNumber,
    /// its parameters separated by PipeDelimitor (the image resize token by colons). Where
    /// TokenReplace skips a fixed number of characters after a token (GalleryTokenStart 16,
    /// LinkTokenStart 17, DocumentTokenStart 21, CategorySeparatorParam 11, CropModeParam 8,
    /// WidthAttribute 7, HeightAttribute 8, IsSummaryEnd 27, EndFreeAccess 28, EndPaywall 30),
    /// the text here has that length.
    /// </summary>
    public static partial class StringHelpers
    {
        #region token syntax
        public const string EndTokenWithNumber = "]";
        public const string PipeDelimitor = "|";
        public const string PathSeparator = "/";
        public const string PartSeparator = "-";
        public const string DateTimeSeparator = " ";
        public const string QueryStringMarker = "?";
        public const string QueryStringEmptyValue = "null";
        public const string QueryStringEqualsOperator = "==";
        public const string PAYWALLPLACEHOLDER = "[PAYWALL]";
        #endregion

        #region markup pieces
        public const string AttributeDelimiter = "'";
        public const string EscapedAttributeDelimiter = "&#39;";
        public const string QuoteCharacter = "\"";
        public const string EscapedQuoteCharacter = "&quot;";
        public const string JsonEscapedQuote = "&quot;";
        public const string DoubleQuotes = "\"";
        public const string AttributeEnd = "'>";
        public const string BlockEnd = "</div>";
        public const string LineBreakTag = "<br />";
        public const string LinkStart = "<a href='";
        public const string LinkTargetAttribute = "' target='";
        public const string LinkEnd = "</a>";
        public const string TargetAttribute = " target='_self'";
        public const string BlankTargetAttribute = " target='_blank'";
        public const string WidthAttribute = "width=\"";
        public const string HeightAttribute = "height=\"";
        public const string HtmlTagPattern = "<.*?>";
        public const string NewLineVariant1 = "\\r\\n";
        public const string NewLineVariant2 = "\r\n";
        public const string NewLineVariant3 = "\\n";
        public const string HttpPrefix = "http://";
        public const string InsecureSchemePrefix = "http://";
        public const string UrlSchemePrefix = "https://";
        public const string ProtocolSeparator = "://";
        public const string HostServerVariable = "HTTP_HOST";
        public const string IframeStart = "<iframe";
        public const string IframeEnd = "</iframe>";
        public const string YouTubeHost = "youtube.com";
        public const string VimeoHost = "vimeo.com";
        public const string WebpExtension = ".webp";
        #endregion

        #region comment tokens
        public const string CommentAuthorToken = "[COMMENT_AUTHOR]";
        public const string CommentAuthorEmailToken = "[COMMENT_AUTHOR_EMAIL]";
        public const string CommentAuthorProfileUrlToken = "[COMMENT_AUTHOR_PROFILE_URL]";
        public const string CommentDateTimeToken = "[COMMENT_DATETIME]";
        public const string CommentDateFormatToken = "[COMMENT_DATE:";
        public const string CommentTextToken = "[COMMENT_TEXT]";
        public const string CommentAvatarToken = "[COMMENT_AVATAR]";
        public const string CommentDeletedResourceKey = "CommentDeleted.Text";
        public const string CommentTextStart = "<p>";
        public const string CommentTextEnd = "</p>";
        public const string GravatarProvider = "Gravatar";
        public const string GravatarHashFormat = "md5";
        public const string GravatarUrlFormat = "https://www.gravatar.com/avatar/{0}";
        public const string AvatarImageStart = "<img alt='' src='";
        public const string AvatarImageEnd = "' />";
        public const string ProfilePicturePortalParam = "?portalId=";
        public const string ProfilePictureUserParam = "&userId=";
        public const string ProfilePictureEnd = "' />";
        #endregion

        #region category tokens
        public const string CategoriesToken = "[CATEGORIES";
        public const string CategoryDescriptionParam = "|description";
        public const string CategoryImageParam = "|image";
        public const string CategoryImageReplaceParam = "|imageonly";
        public const string CategoryLastParam = "|last";
        public const string CategoryNoLinkParam = "|nolink";
        public const string CategorySeparatorParam = "separator=\"";
        public const string CategoryPlainParam = "|plain";
        public const string CategoryNameParam = "|name";
        public const string CategoryColorParam = "|color";
        public const string DefaultCategorySeparator = ", ";
        public const string CategorySpanStart = "<span class='";
        public const string CategoryStyleAttribute = "' style='background-color:";
        public const string CategorySpanEnd = "</span>";
        public const string CategoryImageStart = "<img src='";
        public const string CategoryImageTitle = "' alt='";
        public const string CategoryImageEnd = "' />";
        #endregion

        #region gallery token
        public const string GalleryTokenStart = "[GALLERY-ITEMID:";
        public const string GalleryWidthParam = "width";
        public const string GalleryHeightParam = "height";
        public const string GalleryLightBoxParam = "lightbox";
        public const string GalleryShowTitleParam = "showtitle";
        public const string GalleryShowDescriptionParam = "showdescription";
        public const string GalleryCropParam = "crop";
        public const string GalleryCssClassParam = "cssclass";
        public const string GalleryTargetParam = "target|true";
        public const string GalleryNoImageUrlParam = "imageurl|false";
        public const string GalleryNavigateUrlFlag = "navigateurl";
        public const string GalleryImageFolder = "Modules/Testimonials/";
        public const string GalleryThumbnailFolder = @"Modules\Testimonials\";
        public const string ImageMediaType = "image";
        public const string AudioMediaType = "audio";
        public const string VideoMediaType = "video";
        public const string EmbedMediaType = "embedded_video";
        public const string AudioLocalInfo = "mp3";
        public const string VideoFileInfo = "embedded_html5_video";
        public const string YouTubeInfo = "youtube";
        public const string VimeoInfo = "vimeo";
        public const string HrefPlaceholder = "{href}";
        public const string NavigateUrlPlaceholder = "{href}";
        public const string ImageSrcPlaceholder = "{src}";
        public const string ImageWidthPlaceholder = "{width}";
        public const string ImageHeightPlaceholder = "{height}";
        public const string GalleryItemPlaceholder = "{item}";
        public const string LightBoxLinkStart = "<a class='news_lightbox' href='{href}' target='_self'";
        public const string LightBoxDataAttribute = " data-lightbox='";
        public const string LightBoxLinkTitle = " title='";
        public const string LightBoxLinkEnd = "'><img src='{src}' width='{width}' height='{height}' alt='' /></a>";
        public const string PageLinkStart = "<a href='{href}' target='_self'";
        public const string PageLinkEnd = "><img src='{src}' width='{width}' height='{height}' alt='' /></a>";
        public const string ImageLinkStart = "<img src='{src}' width='{width}' height='{height}' alt='";
        public const string ImageLinkEnd = "' />";
        public const string PaywallImageLinkStart = "<amp-img layout='responsive' src='{src}' width='{width}' height='{height}' alt='";
        public const string PaywallLightBoxLinkStart = "<a href='{href}' target='_self' title='";
        public const string GalleryWrapperStart = "<div class='news_gallery_item ";
        public const string GalleryItemStart = "<div class='news_gallery_media";
        public const string GalleryLightBoxClass = " news_gallery_lightbox";
        public const string GalleryDefaultClass = " news_gallery_default";
        public const string GalleryTitleStart = "<p class='news_gallery_title' style='width:";
        public const string GalleryDescriptionStart = "<div class='news_gallery_description' style='width:";
        public const string GalleryCaptionWidthEnd = "px;'>";
        public const string AudioWrapperStart = "<div class='news_audio_wrapper'><div class='news_audio' style='width:";
        public const string AudioWrapperWidthEnd = "px;'>";
        public const string AudioSourceStart = "<audio controls src='";
        public const string AudioSourceEnd = "'></audio>";
        public const string AudioWrapperEnd = "</div>";
        public const string VideoPlayerLine1 = "<div class='news_video_player'>";
        public const string VideoPlayerLine2 = "<video class='news_video'";
        public const string VideoPlayerLine3 = "controls";
        public const string VideoPlayerLine4 = "preload='metadata'";
        public const string VideoPlayerLine5 = "playsinline";
        public const string VideoPlayerLine6 = "style='max-width:100%;'";
        public const string VideoPlayerLine7 = ">";
        public const string VideoSourceStart = "<source src='//";
        public const string VideoSourceWidth = "' data-width='";
        public const string VideoSourceHeight = "' data-height='";
        public const string VideoSourceEnd = "' type='video/mp4' />";
        public const string VideoPlayerLine8 = "Your browser does not support the video element.";
        public const string VideoPlayerLine9 = "</video>";
        public const string VideoEmbedStart = "<div class='news_video' style='width:";
        public const string VideoEmbedHeight = "px;height:";
        public const string VideoEmbedPlayerPath = "px;'><video controls data-player='";
        public const string VideoEmbedPlayerWidth = "' width='";
        public const string VideoEmbedPlayerHeight = "' height='";
        public const string VideoEmbedSource = "'><source src='";
        public const string VideoEmbedEnd = "' /></video></div>";
        public const string PaywallVideoStart = "<amp-video controls layout='responsive' width='640' height='360' src='https://";
        public const string PaywallVideoEnd = "'></amp-video>";
        public const string EmbedWrapperStart = "<div class='news_embed'>";
        public const string AmpYouTubeStart = "<amp-youtube layout='responsive' width='480' height='270' data-videoid='";
        public const string AmpYouTubeEnd = "'></amp-youtube>";
        public const string AmpVimeoStart = "<amp-vimeo layout='responsive' width='480' height='270' data-videoid='";
        public const string AmpVimeoEnd = "'></amp-vimeo>";
        public const string ReplaceGalleryTokenLogSource = "TokenReplace.ReplaceGalleryToken";
        #endregion

        #region document and link tokens
        public const string DocumentTokenStart = "[ARTICLE-DOCUMENT-ID:";
        public const string DocumentLinkStart = "<a href='";
        public const string DocumentPortalParam = "DesktopModules/GarleRio/Documents/DocumentDownload.ashx?PortalId=";
        public const string DocumentModuleParam = "&TabId=";
        public const string DocumentArticleParam = "&ArticleId=";
        public const string DocumentIdParam = "&DocEntryID=";
        public const string LinkTokenStart = "[ARTICLE-LINK-ID:";
        public const string ArticleDataNode = "ArticleData";
        public const string ArticleDataFirstAttribute = "ArticleTitle";
        public const string ArticleDataSecondAttribute = "ArticlePin";
        public const string ArticleDataThirdAttribute = "DetailType";
        public const string ArticleDataFourthAttribute = "DetailTypeData";
        #endregion

        #region article image tokens
        public const string HasImageBlockStart = "[IF:IMAGE]";
        public const string NoImageBlockStart = "[IF:NO-IMAGE]";
        public const string ImageBlockEnd = "[ENDIF:IMAGE]";
        public const string ImageUrlToken = "[IMAGE:URL]";
        public const string ImageResizeToken = "[IMAGE:URL:RESIZE:WIDTH:";
        public const string CropModeParam = ":SHRINK:";
        public const string CropModeProportionalValue = "P";
        public const string CropModeCropValue = "C";
        public const string ShrinkThumbProportional = "p";
        public const string ShrinkThumbCrop = "c";
        public const string ArticleImagePrefix = "Articles/Image/";
        public const string ArticleImagePrefixEnd = "/";
        #endregion

        #region meta data and page title
        public const string ArticleMetaDataToken = "[ARTICLE-META-DATA]";
        public const string MetaDataStart = "data-article-meta=\"";
        public const string MetaUrlKey = "url";
        public const string MetaIdKey = "id";
        public const string MetaInteractionKey = "interaction";
        public const string MetaCommentCountKey = "commentCount";
        public const string MetaTitleKey = "title";
        public const string PageTitleSeparatorToken = "[TITLE-SEPARATOR]";
        public const string PageTitleArticleToken = "[ARTICLE-TITLE]";
        public const string PageTitlePageToken = "[PAGE-NAME]";
        public const string PageTitlePagePart = "[PAGE-NAME]";
        public const string PageTitlePortalToken = "[PORTAL-NAME]";
        public const string PageTitlePortalPart = "[PORTAL-NAME]";
        public const string PageTitleAuthorToken = "[AUTHOR-NAME]";
        public const string PageTitleArticleOnlyTemplate = "title";
        public const string AnonymousUserName = "Anonymous";
        #endregion

        #region sharing tokens
        public const string AddThisToken = "[ADDTHIS";
        public const string AddThisCodePrefix = "ra-";
        public const string DefaultAddThisCode = "";
        public const string AddThisListStart = "<a class='addthis_button' href='https://www.addthis.com/bookmark.php?url=";
        public const string AddThisListTitle = "&amp;title=";
        public const string AddThisListEnd = "'>Share</a>";
        public const string AddThisStart = "<script type='text/javascript'>var addthis_config = { ui_language: '";
        public const string AddThisLanguage = "' };</script><div class='addthis_toolbox' lang='";
        public const string AddThisToolbox = "'></div><script type='text/javascript' async src='https://s7.addthis.com/js/300/addthis_widget.js#pubid=";
        public const string AddThisEnd = "'></script>";
        /// <summary>
        /// The stored AddThis profile id is decoded with these; the key material of a real
        /// installation is not in the sources, so these are placeholders (the init vector has the
        /// 16 bytes that DecodeData needs).
        /// </summary>
        public const string DecodePassPhrase = "DECODE_PASSPHRASE_PLACEHOLDER";
        public const string DecodeSaltValue = "DECODE_SALT_PLACEHOLDER";
        public const string DecodeHashAlgorithm = "SHA1";
        public const string DecodeInitVector = "IV_PLACEHOLDER16";
        public const string FacebookLikeToken = "[FACEBOOK-LIKE]";
        public const string FacebookLanguageSeparator = "_";
        public const string FacebookDefaultLanguage = "en_US";
        public const string FacebookLikeStart = "<div class='fb-like'";
        public const string FacebookLanguageAttribute = " data-locale=\"";
        public const string FacebookHrefAttribute = " data-href='";
        public const string FacebookLayout = "' data-layout='button_count' data-show-faces='";
        public const string FacebookLikeMiddle = "' data-share='";
        public const string FacebookLikeEnd = "'></div>";
        public const string FacebookDefaultLanguageOption = "true";
        public const string FacebookLocalizedOption = "false";
        public static readonly string[] FacebookSupportedLanguages =
        {
            "ar_AR", "bg_BG", "cs_CZ", "da_DK", "de_DE", "el_GR", "en_GB", "en_US", "es_ES", "es_LA",
            "et_EE", "fi_FI", "fr_CA", "fr_FR", "he_IL", "hr_HR", "hu_HU", "id_ID", "it_IT", "ja_JP",
            "ko_KR", "lt_LT", "lv_LV", "nb_NO", "nl_NL", "pl_PL", "pt_BR", "pt_PT", "ro_RO", "ru_RU",
            "sk_SK", "sl_SI", "sr_RS", "sv_SE", "th_TH", "tr_TR", "uk_UA", "vi_VN", "zh_CN", "zh_TW"
        };
        #endregion

        #region text tokens
        public const string CleanArticleTextToken = "[CLEAN-ARTICLE-TEXT";
        public const string SummaryToken = "[SUMMARY";
        public const string SummaryLengthToken = "[SUMMARY:LENGTH:";
        public const string SummaryStripHtmlFlag = ":STRIPHTML";
        public const string SummaryStripHtmlParam = ":STRIPHTML";
        public const string IsSummaryStart = "[IF:ARTICLE-HAS-SUMMARY]";
        public const string NotSummaryStart = "[IF:ARTICLE-HAS-NO-SUMMARY]";
        public const string IsSummaryEnd = "[ENDIF:ARTICLE-HAS-SUMMARY]";
        public const string StartFreeAccess = "[IF:FREE-ACCESS-CONTENTS]";
        public const string EndFreeAccess = "[ENDIF:FREE-ACCESS-CONTENTS]";
        public const string StartPaywall = "[IF:PAYWALL-NOTICE-VISITOR]";
        public const string EndPaywall = "[ENDIF:PAYWALL-NOTICE-VISITOR]";
        #endregion

        #region portal tokens
        public const string PortalLogoToken = "[PORTAL-LOGO]";
        public const string PortalNameToken = "[PORTAL-NAME]";
        public const string PrivacyUrlToken = "[DNN-PRIVACY-URL]";
        public const string PrivacyControlKey = "Privacy";
        public const string TermsUrlToken = "[DNN-TERMS-URL]";
        public const string TermsControlKey = "Terms";
        #endregion
    }
}
