/*
 * Holds an article's event data in several forms, plus a small serialization contract.
 * ArticleEvent carries the full date, recurrence and registration settings. ArticleEventShortData
 * is a lighter view that fetches or builds its extra data on first use and keeps it in fields for
 * later calls: the payment date restrictions, the map point data, the next recurrence id and the
 * registered users. HtmlDataAttribute names the article, recurrence and user item ids for
 * data-contract serialization, and EventUser carries one registrant's ids, name, email and
 * message.
 */
using System;
using System.Collections.Generic;
 
using EvriRen.Modules.LanraVexNews;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Xml.Linq;

namespace EvriRen.Modules.LanraVexNews.Events
{
    /// <summary>
    /// A DataContract serializer writes this type under the contract name "event", and the member
    /// names below set the keys, so renaming the C# properties does not change the output.
    /// </summary>
    [DataContract(Name = "event")]
    public class HtmlDataAttribute
    {
        [DataMember(Name = "articleId")]
        public int ArticleId { get; set; }

        [DataMember(Name = "recurringId")]
        public int? RecurringId { get; set; }

        [DataMember(Name = "eventUserItemId")]
        public int? EventUserItemId { get; set; }
    }
    public  sealed class ArticleEvent
    {
        public ArticleEvent()
        {
            // The event defaults to one upcoming occurrence, while the other fields keep their
            // type defaults, so the nullable recurrence and registration settings stay null until
            // they are assigned.
            this.UpcomingOccurrences = 1;
        }

        public int ArticleID { get; set; }

        public DateTime StartDate { get; set; }

        public DateTime EndDate { get; set; }

        public bool WhloeDay { get; set; }

        public bool ShowEndDate { get; set; }

        //recurring days
        public bool Recurring { get; set; }
        public EventRecurringType RecurringType { get; set; }
        public int? RecurringDay { get; set; }
        public int? RecurringWeek { get; set; }
        public string RecurringWeekDays { get; set; }
        public byte? RecurringMonthType { get; set; }
        public byte? RecurringMonthDay { get; set; }
        public byte? RecurringMonthDayOfWeek { get; set; }
        public int? RecurringMonth { get; set; }
        public byte? RecurringYearType { get; set; }
        public byte? RecurringYearMonthDay { get; set; }
        public byte? RecurringYearDayOfWeek { get; set; }
        public byte? RecurringYearMonth { get; set; }
        public int? RecurringYear { get; set; }
        public byte? RecurringEndType { get; set; }
        public DateTime? RecurringEndByDate { get; set; }
        public int? EndsAfterOccurrences { get; set; }
        public int UpcomingOccurrences { get; set; }
        public bool? StartDateOffsetByDay { get; set; }
        public bool? EndDateOffsetByDay { get; set; }
        public bool? ReccuringInEditMode { get; set; }

        //registration
        public byte? EventType { get; set; }

        public int? MaxNumberOfTickets { get; set; }

        public int? EnableDaysBeforeStartDate { get; set; }

        public int? DisableDaysBeforeStartDate { get; set; }

        public int? EventRegisterMinTickets { get; set; }

        public int? EventRegisterMaxTickets { get; set; }

        public byte? RegistrationType { get; set; }

        public int? EventRegistrationRole { get; set; }

        public bool? RegistrationApproval { get; set; }

        public bool? DisableFurtherRegistration { get; set; }

        public int? ShowRegistredUsersRole { get; set; }

        public byte? ShowRegistredUsersTo { get; set; }

        public int? RegistrationCFtemplateID { get; set; }

        public bool PaymentEnabled { get; set; }

        public PaymentByType PaymentByType { get; set; }

        public decimal FixedPrice { get; set; }
        
        public XElement CostsPerAttendeeXML { get; set; }
        
        public XElement AttendeesDiscount { get; set; }
        
        public string DateRestrictionPayment { get; set; }

        public bool EnableCancelRegistrations { get; set; }

    }

    [Serializable]
    public sealed class ArticleEventShortData
    {
        private DateRestrictionPayment _dateRestrictionPayment;
        /// <summary>
        /// This is the cache for GetPointData: null means the data has not been loaded yet, and an
        /// empty string means it was loaded but the database returned no point data.
        /// </summary>
        public string _PointData;
        
        private int? _NextEventRecurringId;
        /// <summary>
        /// The flag is set once the next recurrence id has been looked up or assigned, so a null
        /// result is cached too instead of being queried again.
        /// </summary>
        private bool _TryDBNextEventRecurringId;

        private List<EventRegistredUserInfo> _registratedUsers;


        public  ArticleEventShortData()
        {
              this._NextEventRecurringId = null;
        }

        public int ArticleID { get; set; }

        public int? RecurringID{ get; set;}

        public DateTime StartDate { get; set; }

        public DateTime EndDate { get; set; }

        public bool WhloeDay { get; set; }

        public bool ShowEndDate { get; set; }

        //registration
        public byte? EventType { get; set; }

        public int MaxNumberOfTickets { get; set; }

        public int? EnableDaysBeforeStartDate { get; set; }

        public int? DisableDaysBeforeStartDate { get; set; }

        public int? EventRegisterMinTickets { get; set; }

        public int? EventRegisterMaxTickets { get; set; }

        public byte RegistrationType { get; set; }

        public int? EventRegistrationRole { get; set; }

        public bool? EventReminder { get; set; }

        public bool RegistrationApproval { get; set; }

        public bool DisableFurtherRegistration { get; set; }

        public int? ShowRegistredUsersRole { get; set; }

        public int TicketsCount { get; set; }

        public int RegistredUsersCount { get; set; }

        public byte ShowRegistredUsersTo { get; set; }

        public int? RegistrationCFtemplateID { get; set; }

        public bool HasContent { get; set; }

        public string Summary { get; set; }

        public string Article { get; set; }

        public bool PaymentEnabled { get; set; }

        public PaymentByType PaymentByType { get; set; }

        public decimal FixedPrice { get; set; }

        public XElement CostsPerAttendeeXML { get; set; }

        public XElement AttendeesDiscount { get; set; }

        public string DateRestrictionPaymentJson { get; set; }

        /// <summary>
        /// The restriction object is built from DateRestrictionPaymentJson on the first call, and
        /// the same instance is returned afterwards. Later calls ignore their arguments and any
        /// later change to the JSON, because the cached object is never rebuilt.
        /// </summary>
        public DateRestrictionPayment DateRestrictionPayment(DotNetNuke.Entities.Portals.PortalSettings portalSettings
            , DotNetNuke.Entities.Users.UserInfo userInfo
            , SettingsController.NewsPortalSettings newsPortalSettings
            , string eventRegistrationResxFile)
        {
            if(_dateRestrictionPayment == null)
            {
                _dateRestrictionPayment = new DateRestrictionPayment(portalSettings, userInfo, newsPortalSettings, DateRestrictionPaymentJson, eventRegistrationResxFile);
            }
            return _dateRestrictionPayment;
        }

        /// <summary>
        /// The map point data for the given article is loaded on first use. The articleId is read
        /// only on that first call, since later calls return the cached string.
        /// </summary>
        public string GetPointData(int  articleId)
        {
            if (this._PointData == null)
            {
                this._PointData = DataAccess.SelectArticleGoogleMapPointData(articleId);
                if (string.IsNullOrEmpty(this._PointData))
                {
                    // A null result becomes an empty string so that the null check above stops any
                    // further database queries.
                    this._PointData = string.Empty;
                }
            }

            return this._PointData; 
        }

        /// <summary>
        /// On the first read, the database is asked for the next recurrence after StartDate only
        /// when RecurringID has a value, and a non-recurring event yields null with no query.
        /// Either way the flag is set first, so every later read returns the stored value.
        /// </summary>
        public int? NextEventRecurringId
        {
            get
            {
                if (this._TryDBNextEventRecurringId)
                {
                    return _NextEventRecurringId;
                }

                this._TryDBNextEventRecurringId = true;
                
                if(this.RecurringID.HasValue)
                {
                    this._NextEventRecurringId = EventsDataDB.GetNextEventRecurringId(this.ArticleID, this.StartDate);
                }

                return this._NextEventRecurringId;
            }
            set
            {
                // Assigning a value marks the lookup as done, so the value set here, null
                // included, is never replaced by a database query.
                this._TryDBNextEventRecurringId = true;
                this._NextEventRecurringId = value;
            }

        }

        public bool EnableCancelRegistrations { get; set; }

        // Localized names of a registration's status (0 to 2, and above that the waiting list).
        public string NotRegisteredString { get { return Translate.Key("NotRegistered"); } }
        public string RegisteredString { get { return Translate.Key("Registered"); } }
        public string AssistantString { get { return Translate.Key("Assistant"); } }
        public string WaitingListString { get { return Translate.Key("WaitingList"); } }

        /// <summary>
        /// The list is loaded from the database on first read by passing this whole object to the
        /// query. A null result is not cached, so the next read queries again. Assigning a list
        /// replaces the cache, and assigning null forces a reload on the next read.
        /// </summary>
        public List<EventRegistredUserInfo> RegistratedUsers
        {
            get
            {
                if (this._registratedUsers == null)
                {

                    this._registratedUsers = EventsDataDB.GetEventRegistratedUsers(this);
                }

                return _registratedUsers;
            }
            set
            {
                this._registratedUsers = value;
            }

        }

      
    }

    /// <summary>
    /// This holds one registrant's data, and either of the two user ids may be null.
    /// </summary>
    public sealed class EventUser
    {
        public int Id { get; set; }

        public int? DNNUserID { get; set; }

        public int? EmailAuthenticatedUserID { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string Email { get; set; }

        public string Message { get; set; }

        public EventUser()
        {

        }
    }
}
