/*
 * Holds the serializable settings of a Latest Articles module, with defaults set by the
 * constructor. The CommonModuleParameters property turns the filter, ordering and sharing flags
 * into a new parameters object for list queries. In that mapping the content type comes from the
 * article and event flags, and category handling from the child-category and all-categories flags.
 */
using System.Collections.Generic;

namespace EvriRen.Modules.LanraVexNews.Widgets.LatestArticles
{
    /// <summary>
    /// Holds the settings of the Latest Articles module.
    /// </summary>
    [System.Serializable]
    public class LatestArticlesSettings : ListContent.ListContentSettings
    {
        /// <summary>
        /// Defaults list articles only, from all categories and authors, newest first from item 1.
        /// Thumbnails are 150x150, cropped at JPEG quality 97, with 10 pagination links.
        /// </summary>
        public LatestArticlesSettings()
        {
            ShowAllCategories = true;
            DisplayAllAuthors = true;
            FilterByArticles = true;
            ArticlesOrderBy = "RecentlyPublished";
            ArticlesOrderByDirection = "DESC";
            // Starts empty rather than null, so IsPortalSharing is false by default.
            PortalSharingIdList = new List<int>();
            ArticleImageJpegQuality = 97;
            CropResizeMode = CropResizeMode.Left;
            ResizeMethod = ResizeMethod.Crop;
            ThumbImageWidth = 150;
            ThumbImageHeight = 150;
            ThemeStyle = string.Empty;
            MainNewsPaginationType = MainNewsPaginationType.NormalPagination;
            NumberOfPaginationLinks = 10;
            Visibility = Visibility.Always;
            EventsFilterType = EventsFilterType.LimitToNumberOfDaysInPast;
            NumberOfStartingArticle = 1;
            UseANDOperatorByCategory = false;
        }

        /// <summary>
        /// Returns or sets the DNN Module ID
        /// </summary>
        public int ModuleId { get; set; }

        /// <summary>
        /// Read only when AutoAddChildCategories is false.
        /// </summary>
        public bool ShowAllCategories { get; set; }

        public bool AutoAddChildCategories { get; set; }

        public int OpenInTabId { get; set; }

        public int OpenInModuleId { get; set; }

        public bool DisplayAllAuthors { get; set; }

        public bool IsSocialInstance { get; set; }

        public bool HideUnlocalizedItems { get; set; }

        public bool ShowArticles { get; set; }

        public bool Imported { get; set; }

        public bool FilterByArticles { get; set; }

        /// <summary>
        /// False by default, so new settings list articles only.
        /// </summary>
        public bool FilterByEvents { get; set; }
        
        public int? FilterByEventsLimitByDays { get; set; }

        public List<int> PortalSharingIdList { get; set; }

        public bool FilterOnlyFeatured { get; set; }

        public bool FeaturedOnTop { get; set; }

        public short? RestrictionByDateRange { get; set; }

        public string TemplateGroup { get; set; }

        public bool IsPortalSharing
        {
            get
            {
                // True once at least one portal id is in the list.
                return PortalSharingIdList.Count > 0;
            }
        }

        public Visibility Visibility { get; set; }
        public EventsFilterType EventsFilterType { get; set; }

        public bool UseANDOperatorByCategory { get; set; }

        public ListContent.CommonModuleParameters CommonModuleParameters
        {
            get
            {
                // A new object is built on every read, so changes to it do not flow back into
                // these settings.
                var commonModuleParameters = new ListContent.CommonModuleParameters();

                commonModuleParameters.ModuleId = ModuleId;

                // Both flags give AllContent and articles alone gives Articles. Events alone, or
                // neither flag, gives Events.
                if (this.FilterByArticles && this.FilterByEvents)
                {
                    commonModuleParameters.ContentFilterType = ListContent.ContentFilterType.AllContent;
                }
                else if (this.FilterByArticles)
                {
                    commonModuleParameters.ContentFilterType = ListContent.ContentFilterType.Articles;
                }
                else
                {
                    commonModuleParameters.ContentFilterType = ListContent.ContentFilterType.Events;
                }

                // Child categories win: with both AutoAddChildCategories and ShowAllCategories
                // true, the result is Cascade.
                if (this.AutoAddChildCategories)
                {
                    commonModuleParameters.CategoryFilterType = ListContent.CategoryFilterType.Cascade;
                }
                else if (ShowAllCategories)
                {
                    commonModuleParameters.CategoryFilterType = ListContent.CategoryFilterType.AllCategories;
                }
                else
                {
                    commonModuleParameters.CategoryFilterType = ListContent.CategoryFilterType.Selection;
                }

                commonModuleParameters.EventsFilterType = EventsFilterType;
                commonModuleParameters.FilterByEventsLimitByDays = FilterByEventsLimitByDays;
                commonModuleParameters.DisplayAllAuthors = DisplayAllAuthors;
                commonModuleParameters.FilterOnlyFeatured = FilterOnlyFeatured;
                commonModuleParameters.IsSocialInstance = IsSocialInstance;
                commonModuleParameters.OrderBy = ArticlesOrderBy;
                commonModuleParameters.OrderByDirection = ArticlesOrderByDirection;
                commonModuleParameters.OrderByCustomFieldID = OrderByCustomFieldId;
                commonModuleParameters.HideUnlocalizedItems = HideUnlocalizedItems;

                if (FeaturedOnTop)
                {
                    // Without FeaturedOnTop, FirstOrderBy keeps whatever default
                    // CommonModuleParameters gives it.
                    commonModuleParameters.FirstOrderBy = "FirstOrderBy_Placeholder";
                }

                commonModuleParameters.RestrictionByDateRange = RestrictionByDateRange;
                commonModuleParameters.IsPortalSharing = IsPortalSharing;

                return commonModuleParameters;
            }
        }
    }
}
