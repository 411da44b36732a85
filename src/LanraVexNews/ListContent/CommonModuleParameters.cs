using System;
using System.Linq;

// ReSharper disable once CheckNamespace
namespace EvriRen.Modules.LanraVexNews.ListContent
{
	/// <summary>
	/// Common parameters for getting list of content items (articles or events)
	/// </summary>
	public class CommonModuleParameters
	{
		/// <summary>
		/// ID of webparts module associated with displayed content items
		/// </summary>
		public int ModuleId { get; set; }

		/// <summary>
		/// Used content type (none, articles or events)
		/// </summary>
		public ContentFilterType ContentFilterType { get; set; }

		/// <summary>
		/// Type of filtering by chosen category
		/// </summary>
		public CategoryFilterType CategoryFilterType { get; set; }

		/// <summary>
		/// Type of filtering events by date (nearest passed, future and closest to today or all)
		/// </summary>
		public EventsFilterType EventsFilterType { get; set; }

		/// <summary>
		/// Limitation of number of future days for which should be found events
		/// </summary>
		public int? FilterByEventsLimitByDays { get; set; }

		/// <summary>
		/// Boolean that indicates if should be displayed articles from other authors (in context of EasyBlog filtering by author)
		/// </summary>
		public bool DisplayAllAuthors { get; set; }

		/// <summary>
		/// Indicates if should be filtered content filtering by "Featured" value of each item
		/// </summary>
		public bool FilterOnlyFeatured { get; set; }

		/// <summary>
		/// Information if this details content display is used inside EasyBlog site
		/// </summary>
		public bool IsSocialInstance { get; set; }

		/// <summary>
		/// Type of sorting items (Date, Title, Random, Number of comments, CustomField)
		/// </summary>
		public string OrderBy { get; set; }

		/// <summary>
		/// Type of direction for sorting items (ascending, descending)
		/// </summary>
		public string OrderByDirection { get; set; }

		/// <summary>
		/// ID of custom field used for sorting (OrderByCustomFieldType)
		/// </summary>
		public int? OrderByCustomFieldID { get; set; }

		/// <summary>
		/// Some parameter for sorting dates not used here
		/// </summary>
		public string FirstOrderBy { get; set; }

		/// <summary>
		/// Filtering by locale option (display articles free of locale or display articles with the same locale as current local in culture selector)
		/// </summary>
		public bool HideUnlocalizedItems { get; set; }

		/// <summary>
		/// Filter by date field option defined for module (none and not used, or by StartDate field, inverted displayed start date in UI is reverting sorting, by CreatedOnDate field)
		/// </summary>
		public short? RestrictionByDateRange { get; set; }

		/// <summary>
		/// Indicates if portal is sharing content and articles from all skins can be displayed
		/// </summary>
		public bool IsPortalSharing { get; set; }
	}
}
