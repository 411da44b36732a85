using System;
using System.Linq;

namespace EvriRen.Modules.LanraVexNews.Events {
    /// <summary>
    /// One user's registration for one event, or for one date of a recurring event when RecurringID
    /// is set.
    /// </summary>
    public sealed class EventUserItem {
        public EventUserItem() {
            // A new registration defaults to one ticket and user status 1, so a sign-up that does
            // not set these still reserves a single seat.
            NumberOfTickets = 1;
            UserStatus = 1;
        }

        /// <summary>
        /// Primary key.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// EventUser foreign key.
        /// </summary>
        public int EventUserID { get; set; }
        
        /// <summary>
        /// Article primary key.
        /// </summary>
        public int ArticleID { get; set; }

        /// <summary>
        /// Recurring article primary key.
        /// </summary>
        public int RecurringArticleID { get; set; }

        /// <summary>
        /// Recurring event primary key.
        /// </summary>
        public int? RecurringID { get; set; }

        /// <summary>
        /// Indicate if current user approved event.
        /// </summary>
        public ApproveStatus ApproveStatus { get; set; }

        /// <summary>
        /// Created date for registration for event.
        /// </summary>
        public DateTime CreatedOnDate { get; set; }

        /// <summary>
        /// Modification date for registration for event.
        /// </summary>
        public DateTime LastModifiedDate { get; set; }

        /// <summary>
        /// Ticket count.
        /// </summary>
        public Int16 NumberOfTickets { get; set; }
        
        /// <summary>
        /// Message send by user for administration.
        /// </summary>
        public string Message { get; set; }
                
        /// <summary>
        /// User status for event registred.
        /// </summary>
        public byte UserStatus { get; set; }

        /// <summary>
        /// Indicate if user want to delete his account and unregister from current event and is confirmed request.
        /// </summary>
        public IsDeletedStatus IsDeletedStatus { get; set; }

        /// <summary>
        /// Date request for delation account from event, is button delete on front end to wants delete the event.
        /// </summary>
        public DateTime? DeleteRequestDateUtc { get; set; }

        /// <summary>
        /// Convert delete request date to selected portal time zone
        /// </summary>
        /// <param name="portalSettings">DNN Enterprise Portal settings</param>
        /// <returns></returns>
        public DateTime DeleteRequestDate(DotNetNuke.Entities.Portals.PortalSettings portalSettings) {
            // With no delete request the result is DateTime.MinValue, not null; test
            // DeleteRequestDateUtc first.
            if (DeleteRequestDateUtc != null) {
                // Converts the stored UTC value into the portal time zone; portalSettings must be
                // non-null here.
                return TimeZoneInfo.ConvertTimeFromUtc(DeleteRequestDateUtc.Value, portalSettings.TimeZone);
            }
            return new DateTime();       
        }
    }
}
