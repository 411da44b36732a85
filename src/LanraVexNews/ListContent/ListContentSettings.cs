/*
 * An abstract, serializable base class that bundles image, paging, text-limit, theme and ordering
 * values for a content list, and copies them onto a NewsModuleSettings object.
 * CopyToNewsModuleSettings overwrites each mapped field on the target and forces the three
 * PMSource flags to false. It is virtual, so subclasses can copy more fields after calling it.
 */
using System;

// ReSharper disable once CheckNamespace
namespace EvriRen.Modules.LanraVexNews.ListContent
{
    /// <summary>
    /// The base class for content display settings
    /// </summary>
    [Serializable]
    public abstract class ListContentSettings : IListContentImage, IListContentPagination, IListPaging, IListContentLimitFormatting, IListTheme, IOrderBy
    {
        public byte ArticleImageJpegQuality { get; set; }

        public int ThumbImageWidth { get; set; }

        public int ThumbImageHeight { get; set; }

        public ResizeMethod ResizeMethod { get; set; }

        public CropResizeMode CropResizeMode { get; set; }

        public bool IsPaginationEnabled { get; set; }

        public MainNewsPaginationType MainNewsPaginationType { get; set; }

        public int NumberOfPaginationLinks { get; set; }

        public int ItemsPerPage { get; set; }

        public int TitleCharactersLimit { get; set; }

        public int SubtitleCharactersLimit { get; set; }

        public int SummaryCharactersLimit { get; set; }

        public int ArticleCharactersLimit { get; set; }

        public string TemplatesFolder { get; set; }

        public string ThemeStyle { get; set; }

        public string HtmlTemplate { get; set; }

        public string ListDocumentsTemplate { get; set; }

        public string ListLinksTemplate { get; set; }

        public string ListRelatedArticlesTemplate { get; set; }

        public string ListCommentsTemplate { get; set; }

        public int? OrderByCustomFieldId { get; set; }

        public string ArticlesOrderBy { get; set; }

        public string ArticlesOrderByDirection { get; set; }

        public int NumberOfStartingArticle { get; set; }

        /// <summary>
        /// This only writes into the object it is given, so target fields not named here keep their
        /// earlier values. A null argument throws NullReferenceException on the first assignment.
        /// </summary>
        public virtual void CopyToNewsModuleSettings(SettingsController.NewsModuleSettings newsModuleSettings)
        {
            // Each PMSource flag is set to false right before its group is copied: images here,
            // text formatting at ContentFormatingPMSource, and theme at ThemePMSource.
            newsModuleSettings.ArticleImagePMSource = false;
            newsModuleSettings.ArticleImageJpegQuality = ArticleImageJpegQuality;
            newsModuleSettings.ThumbImageWidth = ThumbImageWidth;
            newsModuleSettings.ThumbImageHeight = ThumbImageHeight;
            // ShrinkThumb is derived, not copied. Crop gives false, and every other ResizeMethod
            // value, including any value added later, gives true.
            newsModuleSettings.ShrinkThumb = ResizeMethod != ResizeMethod.Crop;
            newsModuleSettings.CropResizeMode = CropResizeMode;
            // The page size goes to NumberOfPosts. NumberOfStartingArticle is not carried across
            // by this method.
            newsModuleSettings.NumberOfPosts = ItemsPerPage;
            newsModuleSettings.ShowPaging = IsPaginationEnabled;
            newsModuleSettings.MainNewsPaginationType = MainNewsPaginationType;
            newsModuleSettings.NumberOfPagerLinks = NumberOfPaginationLinks;
            newsModuleSettings.ContentFormatingPMSource = false;
            newsModuleSettings.LimitTitleCharacters = TitleCharactersLimit;
            newsModuleSettings.SubtitleLimit = SubtitleCharactersLimit;
            newsModuleSettings.LimitSummaryCharacters = SummaryCharactersLimit;
            newsModuleSettings.ArticleLimit = ArticleCharactersLimit;
            newsModuleSettings.ThemePMSource = false;
            newsModuleSettings.TemplatesFolder = TemplatesFolder;
            // The names differ between the two types: ThemeStyle feeds ArticleListDisplayStyle,
            // while HtmlTemplate feeds ArticleListTheme. Swapping these two lines would mix up
            // style and template.
            newsModuleSettings.ArticleListDisplayStyle = ThemeStyle;
            newsModuleSettings.ArticleListTheme = HtmlTemplate;
            newsModuleSettings.ListDocumentsTemplate = ListDocumentsTemplate;
            newsModuleSettings.ListLinksTemplate = ListLinksTemplate;
            newsModuleSettings.ListRelatedArticlesTemplate = ListRelatedArticlesTemplate;
            newsModuleSettings.ListCommentsTemplate = ListCommentsTemplate;
            // Ordering is passed as two plain strings, with no checking here. A null
            // OrderByCustomFieldId is copied as null.
            newsModuleSettings.OrderPosts = ArticlesOrderBy;
            newsModuleSettings.OrderPostsType = ArticlesOrderByDirection;
            newsModuleSettings.OrderByCustomFieldID = OrderByCustomFieldId;
        }
    }
}
