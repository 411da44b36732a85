namespace EvriRen.Modules.LanraVexNews.Events {
    /// <summary>
    /// Pairs a registration with the event it belongs to.
    /// </summary>
    public class EventRegistrationInfo {
        /// <summary>
        /// EventUser object.
        /// </summary>
        public EventUserItem EventUserItem { get; set; }
        
        /// <summary>
        /// ArticleEvent object.
        /// </summary>
        public ArticleEvent ArticleEvent { get; set; }
    }

    /// <summary>
    /// Information about registred users for selected event
    /// </summary>
    public sealed class EventRegistredUserInfo {
        /// <summary>
        /// Defaults to one ticket and a fresh EventUser, so EventUser is never null on a new
        /// instance.
        /// </summary>
        public EventRegistredUserInfo() {
            NumberOfTickets = 1;
            EventUser = new EventUser();
        }

        /// <summary>
        /// Number of tickets which are registrated by user.
        /// </summary>
        public int NumberOfTickets { get; set; }

        /// <summary>
        /// Message send by user for administration.
        /// </summary>
        public string Message { get; set; }
        
        /// <summary>
        /// Current user.
        /// </summary>
        public EventUser EventUser { get; set; }
    }
}
