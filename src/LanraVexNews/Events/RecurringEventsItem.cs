using System;
using System.Web.Script.Serialization;

namespace EvriRen.Modules.LanraVexNews.Events {
    /// <summary>
    /// Start and end of one occurrence of a recurring event for an article.
    /// </summary>
    public sealed class EventsRecurringData {
        /// <summary>
        /// Article foreign key.
        /// </summary>
        public int ArticleID { get; set; }

        /// <summary>
        /// Recurring event id.
        /// </summary>
        public int RecurringID { get; set; }

        /// <summary>
        /// Event start date and time.
        /// </summary>
        public DateTime StartDateTime{ get; set; }

        /// <summary>
        /// Event end date and time.
        /// </summary>
        public DateTime EndDateTime { get; set; }

        /// <summary>
        /// Json with dates that are choosen by user, held dates select from calendar.
        /// </summary>
        public string DateRestrictionPaymentJson { get; set; }
    }
    
    /// <summary>
    /// Flags that describe what state an event is in while it is being edited.
    /// </summary>
    public sealed class EventEditInformation {
        /// <summary>
        /// Gets or sets a value indicating whether this instance is recurring.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is recurring; otherwise, <c>false</c>.
        /// </value>
        public bool IsRecurring { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether this instance has ragistration.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance has ragistration; otherwise, <c>false</c>.
        /// </value>
        public bool HasRagistration { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether this instance has registrated users.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance has registrated users; otherwise, <c>false</c>.
        /// </value>
        public bool HasRegistratedUsers { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether [reccuring in edit mode].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [reccuring in edit mode]; otherwise, <c>false</c>.
        /// </value>
        public bool ReccuringInEditMode { get; set; }
    }

    /// <summary>
    /// Identifies an event by article and recurrence.
    /// </summary>
    [Serializable]
    public sealed class EventIdentifier {
        /// <summary>
        /// Gets or sets the article identifier.
        /// </summary>
        /// <value>
        /// The article identifier.
        /// </value>
        public int ArticleID { get; set; }
        /// <summary>
        /// Gets or sets the reccuring identifier.
        /// </summary>
        /// <value>
        /// The reccuring identifier.
        /// </value>
        public int? RecurringID { get; set; }
    }
}
