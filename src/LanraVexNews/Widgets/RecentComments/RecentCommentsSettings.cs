/*
 * Holds the per-module settings of the RecentComments widget and turns them into a
 * ListContent.CommonModuleParameters object. The constructor sets the defaults: all categories,
 * all authors, articles only, no portal sharing, empty theme and template strings, Always
 * visibility, and events limited to a number of past days. CommonModuleParameters maps the two
 * content flags and the two category flags to single filter types, copies the remaining filters,
 * and fixes the order to ArticleDetailID descending.
 */
using System;
using System.Collections.Generic;

namespace EvriRen.Modules.LanraVexNews.Widgets.RecentComments
{
    [Serializable]
    public class RecentCommentsSettings
    {
        public RecentCommentsSettings()
        {
            ShowAllCategories = true;
            DisplayAllAuthors = true;
            FilterByArticles = true;
            PortalSharingIdList = new List<int>();
            Theme = string.Empty;
            ThemeStyle = string.Empty;
            HtmlTemplate = string.Empty;
            TemplateGroup = string.Empty;
            Visibility = Visibility.Always;
            EventsFilterType = EventsFilterType.LimitToNumberOfDaysInPast;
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
        public bool IsSocialInstance { get; set; }
        public bool HideUnlocalizedItems { get; set; }
        public bool ShowArticles { get; set; }
        public bool Imported { get; set; }
        public bool FilterByArticles { get; set; }
        public bool FilterByEvents { get; set; }
        public int? FilterByEventsLimitByDays { get; set; }
        public List<int> PortalSharingIdList { get; set; }
        public int ItemsPerPage { get; set; }
        public short? RestrictionByDateRange { get; set; }
        public string TemplateGroup { get; set; }

        /// <summary>
        /// True when at least one portal id is listed. It throws if PortalSharingIdList has been
        /// set to null.
        /// </summary>
        public bool IsPortalSharing
        {
            get
            {
                return PortalSharingIdList.Count > 0;
            }
        }

        public int LimitCommentText { get; set; }
        public int LimitArticleTitle { get; set; }
        public CommentsSelectType CommentsSelectType { get; set; }
        public bool DisplayHeader { get; set; }
        public bool IsPaginationEnabled { get; set; }

        public Visibility Visibility { get; set; }
        public EventsFilterType EventsFilterType { get; set; }

        /// <summary>
        /// A new object is built on every get, so changes made to the returned object are not kept
        /// in these settings.
        /// </summary>
        public ListContent.CommonModuleParameters CommonModuleParameters
        {
            get
            {
                ListContent.CommonModuleParameters commonSettings = new ListContent.CommonModuleParameters();
                commonSettings.ModuleId = this.ModuleId;

                #region FilterByArticles/FilterByEvents

                // Both flags give AllContent and articles alone give Articles. Every other case
                // falls to Events, including both flags being false.
                if (this.FilterByArticles && this.FilterByEvents)
                {
                    commonSettings.ContentFilterType = ListContent.ContentFilterType.AllContent;
                }
                else if (this.FilterByArticles)
                {
                    commonSettings.ContentFilterType = ListContent.ContentFilterType.Articles;
                }
                else
                {
                    commonSettings.ContentFilterType = ListContent.ContentFilterType.Events;
                }
                #endregion

                #region CategoryFilterType
                // AutoAddChildCategories takes priority over ShowAllCategories, so with both true
                // the filter is Cascade. Only when both are false is it Selection.
                if (this.AutoAddChildCategories)
                {
                    commonSettings.CategoryFilterType = ListContent.CategoryFilterType.Cascade;
                }
                else if (this.ShowAllCategories)
                {
                    commonSettings.CategoryFilterType = ListContent.CategoryFilterType.AllCategories;
                }
                else
                {
                    commonSettings.CategoryFilterType = ListContent.CategoryFilterType.Selection;
                }
                #endregion

                #region commonSettings
                commonSettings.EventsFilterType = EventsFilterType;
                commonSettings.FilterByEventsLimitByDays = this.FilterByEventsLimitByDays;
                commonSettings.DisplayAllAuthors = this.DisplayAllAuthors;
                commonSettings.IsSocialInstance = this.IsSocialInstance;
                // The order column and direction are fixed here rather than taken from any
                // setting.
                commonSettings.OrderBy = "ArticleDetailID";
                commonSettings.OrderByDirection = "DESC";
                commonSettings.HideUnlocalizedItems = this.HideUnlocalizedItems;
                commonSettings.RestrictionByDateRange = this.RestrictionByDateRange;
                // Only the IsPortalSharing flag is passed on, not the list of portal ids itself.
                commonSettings.IsPortalSharing = this.IsPortalSharing;
                #endregion
                return commonSettings;
            }
        }
    }
}
