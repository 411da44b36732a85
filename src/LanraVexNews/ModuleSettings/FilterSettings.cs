/*
 * Abstract holder for a module's filter and sort choices, with no logic of its own, so callers or
 * derived classes supply every value and check.
 */
using System;
using System.Web;

using EvriRen.Modules.LanraVexNews.Services;
using EvriRen.Modules.LanraVexNews.ListContent;


namespace EvriRen.Modules.LanraVexnews.ModuleSettings
{
    /// <summary>
    /// For LanraVex internal use only
    /// </summary>
    public abstract class FilterSettings
    {
        public int ModuleId { get; set; }
        public ContentFilterType ContentFilterType { get; set; }
        public CategoryFilterType CategoryFilterType { get; set; }
        public AuthorFilterType AuthorFilterType { get; set; }
        /// <summary>
        /// As nullable Int16 values, these day limits can be left unset and otherwise top out at
        /// 32767 days.
        /// </summary>
        public Int16? FromEventsStartDateLimitByDays { get; set; }
        public Int16? FromPublishDateLimitByDays { get; set; }
        public bool HideUnlocalizedItems { get; set; }
        public bool OnlyFeatured { get; set; }
        /// <summary>
        /// Sort columns and directions are free strings, and nothing in this class checks them
        /// against known columns or direction words.
        /// </summary>
        public string FirstOrderBy { get; set; }
        public string FirstOrderByDirection { get; set; }
        public string SecondOrderBy { get; set; }
        public string SecondOrderByDirection { get; set; }
        /// <summary>
        /// Nothing here links these custom field ids to the order-by strings above.
        /// </summary>
        public int? FirstOrderByCustomFieldID { get; set; }
        public int? SecondOrderByCustomFieldID { get; set; }
        public bool IsSocialInstance { get; set; }
    }
}
