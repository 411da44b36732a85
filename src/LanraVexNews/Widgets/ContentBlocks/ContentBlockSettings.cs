/*
 * Stores one content-block module's display and filtering settings as a serializable object and
 * turns them into a CommonModuleParameters instance for listing content. The constructor sets
 * defaults for most options. IsPortalSharing is derived from the sharing list, and the template
 * path is built from Theme and HtmlTemplate. The CommonModuleParameters getter maps the boolean
 * flags onto filter enums.
 */
using System;
using System.Collections.Generic;
using EvriRen.Modules.LanraVexNews.ListContent;

namespace EvriRen.Modules.LanraVexNews.Widgets.ContentBlocks
{
    using CategoryFilterType = EvriRen.Modules.LanraVexNews.ListContent.CategoryFilterType;

    [Serializable]
    public class ContentBlockSettings : IListPaging
    {
        /// <summary>
        /// Properties not set here keep their type defaults: ItemsPerPage starts at 0,
        /// FilterByEvents, AutoAddChildCategories and FeaturedOnTop start false, and nullable
        /// filters such as FilterByEventsLimitByDays start null. With these defaults the content
        /// filter maps to Articles and the category filter to AllCategories.
        /// </summary>
        public ContentBlockSettings()
        {
            ShowAllCategories = true;
            DisplayAllAuthors = true;
            DisplayHeader = true;
            FilterByArticles = true;
            ArticlesOrderBy = "";
            ArticlesOrderByDirection = "";
            PortalSharingIdList = new List<int>();
            Theme = string.Empty;
            ThemeStyle = string.Empty;
            HtmlTemplate = string.Empty;
            TemplateGroup = string.Empty;
            Visibility = Visibility.Always;
            EventsFilterType = EventsFilterType.LimitToNumberOfDaysInPast;
            NumberOfStartingArticle = 1;
            ShowAllCategoriesButton = true;
            UseANDOperatorByCategory = false;
        }

        public int ModuleId { get; set; }

        public string Theme { get; set; }

        public string ThemeStyle { get; set; }

        public string HtmlTemplate { get; set; }

        public bool ShowAllCategories { get; set; }

        public bool AutoAddChildCategories { get; set; }

        public int OpenInTabId { get; set; }

        public int OpenInModuleId { get; set; }

        public bool DisplayAllAuthors { get; set; }

        public bool DisplayHeader { get; set; }

        public bool IsSocialInstance { get; set; }

        public bool HideUnlocalizedItems { get; set; }

        public bool ShowArticles { get; set; }

        public bool Imported { get; set; }

        public bool FilterByArticles { get; set; }

        public bool FilterByEvents { get; set; }

        public int? FilterByEventsLimitByDays { get; set; }

        public int? OrderByCustomFieldId { get; set; }

        public string ArticlesOrderBy { get; set; }

        public string ArticlesOrderByDirection { get; set; }

        public List<int> PortalSharingIdList { get; set; }

        public bool FilterOnlyFeatured { get; set; }

        public bool FeaturedOnTop { get; set; }

        public int ItemsPerPage { get; set; }

        public short? RestrictionByDateRange { get; set; }

        public string TemplateGroup { get; set; }

        public bool HtmlTemplateCategoryFilter { get; set; }

        public bool IsPaginationEnabled { get; set; }

        /// <summary>
        /// Derived on every read from PortalSharingIdList, so adding one ID to the list turns it
        /// true without a separate flag. The constructor's empty list makes it false.
        /// </summary>
        public bool IsPortalSharing
        {
            get { return PortalSharingIdList.Count > 0; }
        }

        public bool LoadContentOnHover { get; set; }

        public Visibility Visibility { get; set; }

        public EventsFilterType EventsFilterType { get; set; }

        public int NumberOfStartingArticle { get; set; }

        public bool ShowAllCategoriesButton { get; set; }

        /// <summary>
        /// Prefixes the result of the parameterless overload, built from Theme followed by
        /// HtmlTemplate, with the given module folder path.
        /// </summary>
        public string GetHtmlTemplateRelativePath(string newsModuleFolderPath)
        {
            return newsModuleFolderPath + GetHtmlTemplateRelativePath();
        }

        public string GetHtmlTemplateRelativePath()
        {
            return "" + Theme + "" + HtmlTemplate;
        }

        public bool UseANDOperatorByCategory { get; set; }

        /// <summary>
        /// Builds a new CommonModuleParameters on each read, so edits made to the returned object
        /// do not change these settings, and later reads do not see those edits.
        /// </summary>
        public CommonModuleParameters CommonModuleParameters
        {
            get
            {
                var parameters = new CommonModuleParameters();
                parameters.ModuleId = ModuleId;

                // If both flags are false, the last branch still picks Events, so
                // FilterByArticles=false with FilterByEvents=false filters to events.
                if (FilterByArticles && FilterByEvents)
                    parameters.ContentFilterType = ContentFilterType.AllContent;
                else if (FilterByArticles)
                    parameters.ContentFilterType = ContentFilterType.Articles;
                else
                    parameters.ContentFilterType = ContentFilterType.Events;

                // AutoAddChildCategories is checked first and wins over ShowAllCategories, so with
                // both true the filter is Cascade. With AutoAddChildCategories false,
                // ShowAllCategories true gives AllCategories, and both false gives Selection.
                if (AutoAddChildCategories)
                    parameters.CategoryFilterType = CategoryFilterType.Cascade;
                else if (ShowAllCategories)
                    parameters.CategoryFilterType = CategoryFilterType.AllCategories;
                else
                    parameters.CategoryFilterType = CategoryFilterType.Selection;

                parameters.EventsFilterType = EventsFilterType;
                parameters.FilterByEventsLimitByDays = FilterByEventsLimitByDays;
                parameters.DisplayAllAuthors = DisplayAllAuthors;
                parameters.FilterOnlyFeatured = FilterOnlyFeatured;
                parameters.IsSocialInstance = IsSocialInstance;
                parameters.OrderBy = ArticlesOrderBy;
                parameters.OrderByDirection = ArticlesOrderByDirection;
                parameters.OrderByCustomFieldID = OrderByCustomFieldId;
                parameters.HideUnlocalizedItems = HideUnlocalizedItems;

                // FirstOrderBy is assigned only when featured items go on top; otherwise it keeps
                // whatever value CommonModuleParameters starts with.
                if (FeaturedOnTop)
                    parameters.FirstOrderBy = "";

                parameters.RestrictionByDateRange = RestrictionByDateRange;
                // Copies the current sharing state, so later changes to PortalSharingIdList do not
                // reach this parameters object.
                parameters.IsPortalSharing = IsPortalSharing;
                return parameters;
            }
        }
    }
}
