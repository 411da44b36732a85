/*
 * Holds the configuration of one My Events widget instance and turns it into the theme and
 * template paths and the common list parameters used to query events. The constructor supplies the
 * defaults: all categories and authors, a displayed header, Always visibility, Date DESC ordering,
 * events limited by days in the past, and no portal sharing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvriRen.Modules.LanraVexNews.Widgets.MyEvents
{
    [Serializable]
    public class MyEventsSettings
    {
        /// <summary>
        /// Strings start empty rather than null, and the sharing list starts empty, so the path
        /// methods and IsPortalSharing can be used on a fresh instance without a null dereference.
        /// </summary>
        public MyEventsSettings() 
        {
            Theme = String.Empty;
            ThemeStyle = String.Empty;
            HtmlTemplate = String.Empty;
            ShowAllCategories = true;
            DisplayAllAuthors = true;
            DisplayHeader = true;
            Visibility = Visibility.Always;
            EventsFilterType = EventsFilterType.LimitToNumberOfDaysInPast;
            ArticlesOrderBy = "Date";
            ArticlesOrderByDirection = "DESC";
            PortalSharingIdList = new List<int>();
            TemplateGroup = String.Empty;
        }

        public int ModuleId                        { get; set; }
        public string Theme { get; set; }
        public string ThemeStyle { get; set; }
        public string HtmlTemplate { get; set; }
        public bool ShowAllCategories           { get; set; }
        public bool AutoAddChildCategories      { get; set; }
        public int  OpenInTabId                 { get; set; }
        public int  OpenInModuleId              { get; set; }
        public bool DisplayAllAuthors           { get; set; }
        public bool DisplayHeader               { get; set; }
        public bool IsSocialInstance            { get; set; }
        public bool HideUnlocalizedItems { get; set; }
        public bool ShowArticles { get; set; }
        public bool Imported                    { get; set; }
        public Nullable<int> FilterByEventsLimitByDays { get; set; }
        public Nullable<int> OrderByCustomFieldId { get; set; }
        public string ArticlesOrderBy { get; set; }
        public string ArticlesOrderByDirection { get; set; }
        public List<int> PortalSharingIdList { get; set; }
        public bool FilterOnlyFeatured { get; set; }
        public bool FeaturedOnTop { get; set; }
        public int ItemsPerPage { get; set; }
        public Nullable<short> RestrictionByDateRange { get; set; }
        public string TemplateGroup { get; set; }
        public bool IsPaginationEnabled { get; set; }

        public bool IsPortalSharing
        {
            get
            {
                // True once the list holds any portal id; the list must not be null when this is
                // read.
                return (PortalSharingIdList.Count > 0);
            }
        }

        public Visibility Visibility { get; set; }
        public EventsFilterType EventsFilterType { get; set; }
        public string GetThemeRelativePath(int portalId)
        {
            if (Theme.Contains("@pid@")) return "~/" + Theme.Replace("@pid@", "") + "/";
            return "~/" + Defaults.Modules.ThemesFolder + portalId + @"/" + Theme.Replace(portalId + @"/", "") + "/";
        }
        /// <summary>
        /// Follows the same rules as GetThemeRelativePath, with the HtmlTemplate file name appended
        /// after the theme folder.
        /// </summary>
        public string GetHtmlTemplateRelativePath(int portalId)
        {
            if (Theme.Contains("@pid@")) return "~/" + Theme.Replace("@pid@", "") + "/" + HtmlTemplate;
            return "~/" + Defaults.Modules.ThemesFolder + portalId + @"/" + Theme.Replace(portalId + @"/", "") + "/" + HtmlTemplate;
        }

        /// <summary>
        /// Builds a new parameter object on each read, with content always limited to events.
        /// Category filtering checks AutoAddChildCategories first (Cascade), then ShowAllCategories
        /// (AllCategories), and otherwise uses Selection, so Cascade wins even when
        /// ShowAllCategories is also set.
        /// </summary>
        public ListContent.CommonModuleParameters CommonModuleParameters
        {
            get
            {
                var parameters = new ListContent.CommonModuleParameters()
                {
                    ModuleId = ModuleId,
                    ContentFilterType = ListContent.ContentFilterType.Events,
                    CategoryFilterType = AutoAddChildCategories ? ListContent.CategoryFilterType.Cascade :
                                                                  ShowAllCategories ? ListContent.CategoryFilterType.AllCategories :
                                                                                      ListContent.CategoryFilterType.Selection,
                    EventsFilterType = EventsFilterType,
                    FilterByEventsLimitByDays = FilterByEventsLimitByDays,
                    DisplayAllAuthors = DisplayAllAuthors,
                    FilterOnlyFeatured = FilterOnlyFeatured,
                    IsSocialInstance = IsSocialInstance,
                    OrderBy = ArticlesOrderBy,
                    OrderByDirection = ArticlesOrderByDirection,
                    OrderByCustomFieldID = OrderByCustomFieldId,
                    HideUnlocalizedItems = HideUnlocalizedItems
                };
                // Featured items are ordered first only when FeaturedOnTop is set; otherwise
                // FirstOrderBy keeps whatever value the parameters object starts with.
                if (FeaturedOnTop) parameters.FirstOrderBy = "Featured";
                parameters.RestrictionByDateRange = RestrictionByDateRange;
                // Only the sharing flag derived from PortalSharingIdList is passed here.
                parameters.IsPortalSharing = IsPortalSharing;
                return parameters;
            }
        }
    }
}
