using System;

namespace EvriRen.Modules.LanraVexNews.CustomFields
{
	#region CustomFieldsFilter

	/// <summary>
	/// A CustomFieldsFilter object
	/// </summary>
	[Serializable]
	public sealed class CustomFieldsFilter
	{
		#region Properties

		/// <summary>
		/// Gets or sets the ByCategoryIDList
		/// </summary>
		/// <value>The ByCategoryIDList.</value>
		public string ByCategoryIDList { get; set; }

		/// <summary>
		/// Gets or sets the ByAuthorGroupIDList
		/// </summary>
		/// <value>The ByAuthorGroupIDList.</value>
		public string ByAuthorGroupIDList { get; set; }

		/// <summary>
		/// Gets or sets the ByAuthorIDList
		/// </summary>
		/// <value>The ByAuthorIDList.</value>
		public string ByAuthorIDList { get; set; }

		/// <summary>
		/// Gets or sets the ByNewsPublishDate
		/// </summary>
		/// <value>The ByNewsPublishDate.</value>
		public string ByNewsPublishDate { get; set; }

		/// <summary>
		/// Gets or sets the ByNewsExpireDate
		/// </summary>
		/// <value>The ByNewsExpireDate.</value>
		public string ByNewsExpireDate { get; set; }

		/// <summary>
		/// Gets or sets the ByNewsDateAdded
		/// </summary>
		/// <value>The ByNewsDateAdded.</value>
		public string ByNewsDateAdded { get; set; }

		/// <summary>
		/// Gets or sets the ByNewsLastModified
		/// </summary>
		/// <value>The ByNewsLastModified.</value>
		public string ByNewsLastModified { get; set; }

		/// <summary>
		/// Gets or sets the ByEventStartDate
		/// </summary>
		/// <value>The ByEventStartDate.</value>
		public bool ByEventStartDate { get; set; }

		/// <summary>
		/// Gets or sets the EventFromDateTime
		/// </summary>
		/// <value>The EventFromDateTime.</value>
		public DateTime? EventFromDateTime { get; set; }

		/// <summary>
		/// Gets or sets the EventToDateTime
		/// </summary>
		/// <value>The EventToDateTime.</value>
		public DateTime? EventToDateTime { get; set; }

		/// <summary>
		/// Gets or sets the SearchFieldValue
		/// </summary>
		/// <value>The SearchFieldValue.</value>
		public string SearchFieldValue { get; set; }

		/// <summary>
		/// Gets the RecurringEventsSQL
		/// </summary>
		/// <value>The RecurringEventsSQL.</value>
		public string RecurringEventsSQL
		{
			get
			{
				// When filtering by event start date, no recurring-date clause is added at all,
				// whatever the from and to values are.
				if (ByEventStartDate) { return string.Empty; }
				// The checks run in order, so both bounds set wins over either one alone. No
				// bounds set gives an empty string. The bounds are the parameters
				// @EventFromDateTime and @EventToDateTime.
				if (EventFromDateTime != null && EventToDateTime != null)
				{
					return @" and JRecurring.RecurringEventDate between @EventFromDateTime and @EventToDateTime ";
				}
				if (EventFromDateTime != null)
				{
					return @" and JRecurring.RecurringEventDate >= @EventFromDateTime ";
				}
				if (EventToDateTime != null)
				{
					return @" and JRecurring.RecurringEventDate <= @EventToDateTime ";
				}
				return string.Empty;
			}
		}

		/// <summary>
		/// Gets the BasicEventsSQL
		/// </summary>
		/// <value>The BasicEventsSQL.</value>
		public string BasicEventsSQL
		{
			get
			{
				// This uses the same precedence as RecurringEventsSQL: the start-date flag first,
				// then both bounds, then the from bound, then the to bound. Each non-empty result
				// starts with " and " so it can be appended to an existing condition.
				if (ByEventStartDate) { return string.Empty; }
				if (EventFromDateTime != null && EventToDateTime != null)
				{
					return @" and FieldDateTime >= @EventFromDateTime and FieldDateTime <= @EventToDateTime ";
				}
				if (EventFromDateTime != null)
				{
					return @" and FieldDateTime >= @EventFromDateTime ";
				}
				if (EventToDateTime != null)
				{
					return @" and FieldDateTime <= @EventToDateTime ";
				}
				return string.Empty;
			}
		}

		/// <summary>
		/// Gets or sets the OrderByID
		/// </summary>
		/// <value>The OrderByID.</value>
		public int? OrderByID { get; set; }

		/// <summary>
		/// Gets or sets the ByLetter
		/// </summary>
		/// <value>The ByLetter.</value>
		public string ByLetter { get; set; }

		/// <summary>
		/// Gets or sets the Alphabet
		/// </summary>
		/// <value>The Alphabet.</value>
		public string Alphabet { get; set; }

		/// <summary>
		/// Gets or sets the PartialSql
		/// </summary>
		/// <value>The PartialSql.</value>
		public string PartialSql { get; set; }
		#endregion

		#region Constructor
		/// <summary>
		/// Only these strings start empty. ByLetter, Alphabet, PartialSql, OrderByID and both event
		/// dates start null, and ByEventStartDate starts false.
		/// </summary>
		public CustomFieldsFilter()
		{
			ByCategoryIDList = string.Empty;
			ByAuthorGroupIDList = string.Empty;
			ByAuthorIDList = string.Empty;
			ByNewsPublishDate = string.Empty;
			ByNewsExpireDate = string.Empty;
			ByNewsDateAdded = string.Empty;
			ByNewsLastModified = string.Empty;
			SearchFieldValue = string.Empty;
		}
		#endregion
	}

	#endregion
}
