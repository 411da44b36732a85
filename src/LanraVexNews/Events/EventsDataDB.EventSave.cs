/*
 * Saves an article's event settings to the QuasaRia_Events table in one upsert statement. If that
 * statement reports affected rows, it then recalculates the stored UTC start and end of every
 * occurrence row for the same article in QuasaRia_ArticleEvents. Each step opens its own
 * connection from QuasaRiaConnectionManager, and every table name is prefixed with the owner
 * qualifier. The only state passed from the first step to the second is the updateOtherEvents
 * flag. Errors in the upsert and in the occurrence updates are logged and swallowed, but loading
 * the occurrences between them has no handler.
 */
using DotNetNuke.Entities.Portals;
using EvriRen.Modules.LanraVexNews.Events;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web;

namespace EvriRen.Modules.LanraVexNews.Events
{
    public static partial class EventsDataDB
    {
        #region "Save Update and Delete"
        /// <summary>
        /// Writes one article's event row, keyed by ArticleID, and then brings its occurrence rows'
        /// UTC times into line with the same conversion. The portal settings and the optional DST
        /// offset in minutes are passed to CommonHelper.DateTimeHelper.ConvertDateTimeToUTC in
        /// every conversion. Those conversions cover the event's own dates and each occurrence's
        /// dates, so both tables end up converted the same way.
        /// </summary>
        public static void InsertUpdateEventToArticle(ArticleEvent articleEvent, PortalSettings portalSettings, int? DSTOffsetMinutes)
        {
            // Starts false so that any exception before ExecuteScalar leaves the occurrence
            // refresh skipped.
            bool updateOtherEvents = false;
            // Fetched once, outside the try, and reused as the table prefix in all three
            // statements. An exception here reaches the caller instead of being logged.
            var qualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            try
            {
                using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // One batch does both jobs. IF EXISTS picks UPDATE for an existing ArticleID
                    // and INSERT for a new one. The trailing SELECT then returns @@RowCount as a
                    // one-row, one-column result for ExecuteScalar to read. Only the qualifier is
                    // concatenated into the text; all values go in as parameters. Both branches
                    // name the same parameters, so every one of them must be added below.
                    string query = @"IF EXISTS(SELECT ArticleID FROM " + qualifier + "QuasaRia_Events WHERE ArticleID=@ArticleID)" +
                            " UPDATE " + qualifier + "QuasaRia_Events SET EventType = @EventType, MaxNumberOfTickets=@MaxNumberOfTickets, " +
                            "StartDate=@StartDate, EndDate = @EndDate, StartDateUTC=@StartDateUTC, EndDateUTC=@EndDateUTC,WhloeDay=@WhloeDay, ShowEndDate=@ShowEndDate, " +
                            /* Recurring Events */
                            "Recurring = @Recurring, RecurringType=@RecurringType, RecurringDay=@RecurringDay, RecurringWeek=@RecurringWeek, RecurringWeekDays=@RecurringWeekDays,  " +
                            "RecurringMonthType=@RecurringMonthType, RecurringMonthDay=@RecurringMonthDay, RecurringMonthDayOfWeek=@RecurringMonthDayOfWeek, RecurringMonth=@RecurringMonth, RecurringYearType=@RecurringYearType, " +
                            "RecurringYearMonthDay=@RecurringYearMonthDay, RecurringYearDayOfWeek=@RecurringYearDayOfWeek, RecurringYearMonth=@RecurringYearMonth, RecurringYear=@RecurringYear, RecurringEndType=@RecurringEndType, " +
                            "RecurringEndByDate=@RecurringEndByDate, EndsAfterOccurrences=@EndsAfterOccurrences, UpcomingOccurrences=@UpcomingOccurrences, StartDateOffsetByDay=@StartDateOffsetByDay, EndDateOffsetByDay=@EndDateOffsetByDay, ReccuringInEditMode=@ReccuringInEditMode, " +
                            "/*Regiseration Events*/ " +
                            "EnableDaysBeforeStartDate=@EnableDaysBeforeStartDate, DisableDaysBeforeStartDate=@DisableDaysBeforeStartDate, " +
                            "EventRegisterMinTickets=@EventRegisterMinTickets, EventRegisterMaxTickets=@EventRegisterMaxTickets, RegistrationType=@RegistrationType, RegistrationTypeRole=@RegistrationTypeRole, " +
                            "RegistrationApproval=@RegistrationApproval, DisableFurtherRegistration=@DisableFurtherRegistration, " +
                            "ShowRegistredUsersRole=@ShowRegistredUsersRole, ShowRegistredUsersTo=@ShowRegistredUsersTo, EnableCancelRegistrations=@EnableCancelRegistrations" +
                            " WHERE ArticleID=@ArticleID"
                            + " ELSE " +
                            "INSERT INTO " + qualifier + "QuasaRia_Events (ArticleID,EventType,MaxNumberOfTickets , " +
                            "StartDate,EndDate,StartDateUTC,EndDateUTC, WhloeDay, ShowEndDate, " +
                            /* Recurring Events */
                            "Recurring, RecurringType, RecurringDay, RecurringWeek, RecurringWeekDays, " +
                            "RecurringMonthType, RecurringMonthDay, RecurringMonthDayOfWeek, RecurringMonth, RecurringYearType, " +
                            "RecurringYearMonthDay, RecurringYearDayOfWeek, RecurringYearMonth, RecurringYear, RecurringEndType, " +
                            "RecurringEndByDate, EndsAfterOccurrences, UpcomingOccurrences, StartDateOffsetByDay, EndDateOffsetByDay, ReccuringInEditMode, " +
                            /* Registeration */
                            "EnableDaysBeforeStartDate, DisableDaysBeforeStartDate, " +
                            "EventRegisterMinTickets, EventRegisterMaxTickets, RegistrationType, RegistrationTypeRole, " +
                            "RegistrationApproval, DisableFurtherRegistration, ShowRegistredUsersRole, ShowRegistredUsersTo, EnableCancelRegistrations) " +
                            "VALUES(@ArticleID,@EventType,@MaxNumberOfTickets,@StartDate, " +
                            "@EndDate, @StartDateUTC, @EndDateUTC, @WhloeDay, @ShowEndDate, @Recurring, " +
                            "@RecurringType, @RecurringDay, @RecurringWeek, @RecurringWeekDays, " +
                            "@RecurringMonthType, @RecurringMonthDay, @RecurringMonthDayOfWeek, @RecurringMonth, " +
                            "@RecurringYearType, @RecurringYearMonthDay, @RecurringYearDayOfWeek, @RecurringYearMonth, @RecurringYear, " +
                            "@RecurringEndType, @RecurringEndByDate, @EndsAfterOccurrences, @UpcomingOccurrences, @StartDateOffsetByDay, @EndDateOffsetByDay, @ReccuringInEditMode, " +
                            /* Registeration */
                            "@EnableDaysBeforeStartDate, @DisableDaysBeforeStartDate, " +
                            "@EventRegisterMinTickets, @EventRegisterMaxTickets, @RegistrationType, @RegistrationTypeRole, " +
                            "@RegistrationApproval, @DisableFurtherRegistration, @ShowRegistredUsersRole, @ShowRegistredUsersTo, @EnableCancelRegistrations);" + 
                            "SELECT RecCount  =@@RowCount";
                    // Every parameter named in the batch is added on every path, whether as a
                    // value or as DBNull. A parameter missing from the command would make SQL
                    // Server reject the whole batch.
                    using (SqlCommand cmd = new SqlCommand(query, conn))
                    {
                        cmd.Parameters.Add("ArticleID", SqlDbType.Int).Value = articleEvent.ArticleID;
                        // The local StartDate and EndDate are stored exactly as given, and their
                        // UTC counterparts come from the helper. Each event row therefore holds
                        // both the local and the converted times.
                        cmd.Parameters.Add("StartDate", SqlDbType.DateTime).Value = articleEvent.StartDate;
                        cmd.Parameters.Add("EndDate", SqlDbType.DateTime).Value = articleEvent.EndDate;
                        cmd.Parameters.Add("StartDateUTC", SqlDbType.DateTime).Value = CommonHelper.DateTimeHelper.ConvertDateTimeToUTC(articleEvent.StartDate, portalSettings, DSTOffsetMinutes);
                        cmd.Parameters.Add("EndDateUTC", SqlDbType.DateTime).Value = CommonHelper.DateTimeHelper.ConvertDateTimeToUTC(articleEvent.EndDate, portalSettings, DSTOffsetMinutes);
                        cmd.Parameters.Add("WhloeDay", SqlDbType.Bit).Value = articleEvent.WhloeDay;
                        cmd.Parameters.Add("ShowEndDate", SqlDbType.Bit).Value = articleEvent.ShowEndDate;
                        // The Recurring flag itself is always stored; only the recurrence detail
                        // below depends on it.
                        cmd.Parameters.Add("Recurring", SqlDbType.Bit).Value = articleEvent.Recurring;
                        // For a recurring event, each nullable recurrence property becomes DBNull
                        // when it has no value. When updating a non-recurring event, the else
                        // branch nulls every recurrence column, clearing any pattern stored
                        // earlier.
                        if (articleEvent.Recurring)
                        {
                            // The enum is cast to int and sent as a TinyInt, so the stored value
                            // is the enum's numeric value.
                            cmd.Parameters.Add("RecurringType", SqlDbType.TinyInt).Value = (int)articleEvent.RecurringType;
                            cmd.Parameters.Add("RecurringDay", SqlDbType.Int).Value = articleEvent.RecurringDay == null ? (object)DBNull.Value : (object)articleEvent.RecurringDay;
                            cmd.Parameters.Add("RecurringWeek", SqlDbType.Int).Value = articleEvent.RecurringWeek == null ? (object)DBNull.Value : (object)articleEvent.RecurringWeek;
                            // The parameter size is 20, so a week-days string longer than 20
                            // characters is cut to 20 when it is sent.
                            cmd.Parameters.Add("RecurringWeekDays", SqlDbType.NVarChar, 20).Value = articleEvent.RecurringWeekDays == null ? DBNull.Value : articleEvent.RecurringWeekDays as object;
                            cmd.Parameters.Add("RecurringMonthType", SqlDbType.TinyInt).Value = articleEvent.RecurringMonthType == null ? (object)DBNull.Value : (object)articleEvent.RecurringMonthType;
                            cmd.Parameters.Add("RecurringMonthDay", SqlDbType.TinyInt).Value = articleEvent.RecurringMonthDay == null ? (object)DBNull.Value : (object)articleEvent.RecurringMonthDay;
                            cmd.Parameters.Add("RecurringMonthDayOfWeek", SqlDbType.TinyInt).Value = articleEvent.RecurringMonthDayOfWeek == null ? (object)DBNull.Value : (object)articleEvent.RecurringMonthDayOfWeek;
                            cmd.Parameters.Add("RecurringMonth", SqlDbType.Int).Value = articleEvent.RecurringMonth == null ? (object)DBNull.Value : (object)articleEvent.RecurringMonth;
                            cmd.Parameters.Add("RecurringYearType", SqlDbType.TinyInt).Value = articleEvent.RecurringYearType == null ? (object)DBNull.Value : (object)articleEvent.RecurringYearType;
                            cmd.Parameters.Add("RecurringYearMonthDay", SqlDbType.TinyInt).Value = articleEvent.RecurringYearMonthDay == null ? (object)DBNull.Value : (object)articleEvent.RecurringYearMonthDay;
                            cmd.Parameters.Add("RecurringYearDayOfWeek", SqlDbType.TinyInt).Value = articleEvent.RecurringYearDayOfWeek == null ? (object)DBNull.Value : (object)articleEvent.RecurringYearDayOfWeek;
                            cmd.Parameters.Add("RecurringYearMonth", SqlDbType.TinyInt).Value = articleEvent.RecurringYearMonth == null ? (object)DBNull.Value : (object)articleEvent.RecurringYearMonth;
                            cmd.Parameters.Add("RecurringYear", SqlDbType.Int).Value = articleEvent.RecurringYear == null ? (object)DBNull.Value : (object)articleEvent.RecurringYear;
                            cmd.Parameters.Add("RecurringEndType", SqlDbType.TinyInt).Value = articleEvent.RecurringEndType == null ? (object)DBNull.Value : (object)articleEvent.RecurringEndType;
                            cmd.Parameters.Add("RecurringEndByDate", SqlDbType.DateTime).Value = articleEvent.RecurringEndByDate == null ? (object)DBNull.Value : (object)articleEvent.RecurringEndByDate;
                            cmd.Parameters.Add("EndsAfterOccurrences", SqlDbType.Int).Value = articleEvent.EndsAfterOccurrences == null ? (object)DBNull.Value : (object)articleEvent.EndsAfterOccurrences;
                            cmd.Parameters.Add("UpcomingOccurrences", SqlDbType.Int).Value = articleEvent.UpcomingOccurrences;
                            cmd.Parameters.Add("StartDateOffsetByDay", SqlDbType.Bit).Value = articleEvent.StartDateOffsetByDay == null ? (object)DBNull.Value : (object)articleEvent.StartDateOffsetByDay;
                            cmd.Parameters.Add("EndDateOffsetByDay", SqlDbType.Bit).Value = articleEvent.EndDateOffsetByDay == null ? (object)DBNull.Value : (object)articleEvent.EndDateOffsetByDay;
                            cmd.Parameters.Add("ReccuringInEditMode", SqlDbType.Bit).Value = articleEvent.ReccuringInEditMode == null ? (object)DBNull.Value : (object)articleEvent.ReccuringInEditMode;
                        }
                        else
                        {
                            // Sending DBNull for all twenty recurrence columns makes the event row
                            // describe a one-off event, on insert and on update alike.
                            cmd.Parameters.Add("RecurringType", SqlDbType.TinyInt).Value = DBNull.Value;
                            cmd.Parameters.Add("RecurringDay", SqlDbType.Int).Value = DBNull.Value;
                            cmd.Parameters.Add("RecurringWeek", SqlDbType.Int).Value = DBNull.Value;
                            cmd.Parameters.Add("RecurringWeekDays", SqlDbType.NVarChar, 20).Value = DBNull.Value;
                            cmd.Parameters.Add("RecurringMonthType", SqlDbType.TinyInt).Value = DBNull.Value;
                            cmd.Parameters.Add("RecurringMonthDay", SqlDbType.TinyInt).Value = DBNull.Value;
                            cmd.Parameters.Add("RecurringMonthDayOfWeek", SqlDbType.TinyInt).Value = DBNull.Value;
                            cmd.Parameters.Add("RecurringMonth", SqlDbType.Int).Value = DBNull.Value;
                            cmd.Parameters.Add("RecurringYearType", SqlDbType.TinyInt).Value = DBNull.Value;
                            cmd.Parameters.Add("RecurringYearMonthDay", SqlDbType.TinyInt).Value = DBNull.Value;
                            cmd.Parameters.Add("RecurringYearDayOfWeek", SqlDbType.TinyInt).Value = DBNull.Value;
                            cmd.Parameters.Add("RecurringYearMonth", SqlDbType.TinyInt).Value = DBNull.Value;
                            cmd.Parameters.Add("RecurringYear", SqlDbType.Int).Value = DBNull.Value;
                            cmd.Parameters.Add("RecurringEndType", SqlDbType.TinyInt).Value = DBNull.Value;
                            cmd.Parameters.Add("RecurringEndByDate", SqlDbType.DateTime).Value = DBNull.Value;
                            cmd.Parameters.Add("EndsAfterOccurrences", SqlDbType.Int).Value = DBNull.Value;
                            cmd.Parameters.Add("UpcomingOccurrences", SqlDbType.Int).Value = DBNull.Value;
                            cmd.Parameters.Add("StartDateOffsetByDay", SqlDbType.Bit).Value = DBNull.Value;
                            cmd.Parameters.Add("EndDateOffsetByDay", SqlDbType.Bit).Value = DBNull.Value;
                            cmd.Parameters.Add("ReccuringInEditMode", SqlDbType.Bit).Value = DBNull.Value;
                        }

                        // EventType decides whether registration settings are stored at all. With
                        // no type, the type, the ticket limits and every registration column are
                        // written as DBNull.
                        if (articleEvent.EventType != null)
                        {
                            cmd.Parameters.Add("EventType", SqlDbType.TinyInt).Value = articleEvent.EventType;
                            cmd.Parameters.Add("MaxNumberOfTickets", SqlDbType.Int).Value = articleEvent.MaxNumberOfTickets == null ? (object)DBNull.Value : (object)articleEvent.MaxNumberOfTickets;
                            cmd.Parameters.Add("EnableDaysBeforeStartDate", SqlDbType.Int).Value = articleEvent.EnableDaysBeforeStartDate == null ? (object)DBNull.Value : (object)articleEvent.EnableDaysBeforeStartDate;
                            cmd.Parameters.Add("DisableDaysBeforeStartDate", SqlDbType.Int).Value = articleEvent.DisableDaysBeforeStartDate == null ? (object)DBNull.Value : (object)articleEvent.DisableDaysBeforeStartDate;
                            cmd.Parameters.Add("EventRegisterMinTickets", SqlDbType.Int).Value = articleEvent.EventRegisterMinTickets == null ? (object)DBNull.Value : (object)articleEvent.EventRegisterMinTickets;
                            cmd.Parameters.Add("EventRegisterMaxTickets", SqlDbType.Int).Value = articleEvent.EventRegisterMaxTickets == null ? (object)DBNull.Value : (object)articleEvent.EventRegisterMaxTickets;
                            cmd.Parameters.Add("RegistrationType", SqlDbType.TinyInt).Value = articleEvent.RegistrationType == null ? (object)DBNull.Value : (object)articleEvent.RegistrationType;

                            // The RegistrationTypeRole column is filled from the
                            // EventRegistrationRole property.
                            cmd.Parameters.Add("RegistrationTypeRole", SqlDbType.Int).Value = articleEvent.EventRegistrationRole == null ? (object)DBNull.Value : (object)articleEvent.EventRegistrationRole;
                            cmd.Parameters.Add("RegistrationApproval", SqlDbType.Bit).Value = articleEvent.RegistrationApproval == null ? (object)DBNull.Value : (object)articleEvent.RegistrationApproval;
                            cmd.Parameters.Add("DisableFurtherRegistration", SqlDbType.Bit).Value = articleEvent.DisableFurtherRegistration == null ? (object)DBNull.Value : (object)articleEvent.DisableFurtherRegistration;
                            cmd.Parameters.Add("ShowRegistredUsersRole", SqlDbType.Int).Value = articleEvent.ShowRegistredUsersRole == null ? (object)DBNull.Value : (object)articleEvent.ShowRegistredUsersRole;
                            cmd.Parameters.Add("ShowRegistredUsersTo", SqlDbType.Int).Value = articleEvent.ShowRegistredUsersTo == null ? (object)DBNull.Value : (object)articleEvent.ShowRegistredUsersTo;
                        }
                        else
                        {
                            cmd.Parameters.Add("EventType", SqlDbType.TinyInt).Value = DBNull.Value;
                            cmd.Parameters.Add("MaxNumberOfTickets", SqlDbType.Int).Value = DBNull.Value;
                            cmd.Parameters.Add("EnableDaysBeforeStartDate", SqlDbType.Int).Value = DBNull.Value;
                            cmd.Parameters.Add("DisableDaysBeforeStartDate", SqlDbType.Int).Value = DBNull.Value;
                            cmd.Parameters.Add("EventRegisterMinTickets", SqlDbType.Int).Value = DBNull.Value;
                            cmd.Parameters.Add("EventRegisterMaxTickets", SqlDbType.Int).Value = DBNull.Value;
                            cmd.Parameters.Add("RegistrationType", SqlDbType.TinyInt).Value = DBNull.Value;
                            cmd.Parameters.Add("RegistrationTypeRole", SqlDbType.Int).Value = DBNull.Value;
                            cmd.Parameters.Add("RegistrationApproval", SqlDbType.Bit).Value = DBNull.Value;
                            cmd.Parameters.Add("DisableFurtherRegistration", SqlDbType.Bit).Value = DBNull.Value;
                            cmd.Parameters.Add("ShowRegistredUsersRole", SqlDbType.Int).Value = DBNull.Value;
                            cmd.Parameters.Add("ShowRegistredUsersTo", SqlDbType.Int).Value = DBNull.Value;
                        }
                        // Set outside both branches, so the cancel flag is stored even when
                        // EventType is null.
                        cmd.Parameters.Add("EnableCancelRegistrations", SqlDbType.Bit).Value = articleEvent.EnableCancelRegistrations;
                        // Convert.ToInt32 turns the RecCount value into an int. For example, a
                        // count of 1 after updating or inserting the one row sets
                        // updateOtherEvents to true, while 0 leaves it false.
                        updateOtherEvents = Convert.ToInt32(cmd.ExecuteScalar()) > 0;
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs with the current portal's settings, not the portalSettings argument, and
                // swallows the error. The method then returns without touching the occurrences,
                // because updateOtherEvents is still false.
                DataAccess.LogException(ex, "InsertUpdateEventToArticle", 1, PortalController.GetCurrentPortalSettings());
            }

            // The refresh runs only after a save that reported at least one affected row. It
            // converts each occurrence with the same portal settings and DST offset the event
            // itself used.
            if (updateOtherEvents)
            {
                DataSet events = new DataSet();
                using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // Loads every occurrence row of the article into a DataSet table named "tb",
                    // which becomes Tables[0]. This load and its connection are outside any try,
                    // so a database error here propagates to the caller.
                    string query = @"SELECT * FROM " + qualifier + "QuasaRia_ArticleEvents WHERE ArticleID = @ArticleID";
                    using (SqlCommand cmd = new SqlCommand(query, conn))
                    {
                        cmd.Parameters.Add("ArticleID", SqlDbType.Int).Value = articleEvent.ArticleID;
                        using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                            da.Fill(events, "tb");
                    }
                }
                // Both checks are needed: an article with no occurrence rows yields an empty
                // table, and then no update connection is opened.
                if (events.Tables.Count > 0 && events.Tables[0].Rows.Count > 0)
                {
                    try
                    {
                        using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
                        {
                            // Only the UTC columns are rewritten. Each row's local StartDate and
                            // EndDate are read, converted and written back into StartDateUTC and
                            // EndDateUTC of the same ArticleEventID.
                            string query = @"UPDATE " + qualifier + "QuasaRia_ArticleEvents SET StartDateUTC=@StartDate, EndDateUTC=@EndDate WHERE ArticleEventID=@ArticleEventID";
                            using (SqlCommand cmd = new SqlCommand(query, conn))
                            {
                                cmd.Parameters.Add("ArticleID", SqlDbType.Int).Value = articleEvent.ArticleID;
                                // The parameters are declared once without values, and the loop
                                // assigns fresh values for each row before executing the same
                                // command again.
                                cmd.Parameters.Add("ArticleEventID", SqlDbType.Int);
                                cmd.Parameters.Add("StartDate", SqlDbType.DateTime);
                                cmd.Parameters.Add("EndDate", SqlDbType.DateTime);
                                foreach (DataRow dr in events.Tables[0].Rows)
                                {
                                    cmd.Parameters["ArticleEventID"].Value = Convert.ToInt32(dr["ArticleEventID"]);
                                    // Convert.ToDateTime throws on a DBNull value. A row with no
                                    // StartDate or EndDate would therefore stop the loop and land
                                    // in the catch below.
                                    cmd.Parameters["StartDate"].Value = CommonHelper.DateTimeHelper.ConvertDateTimeToUTC(Convert.ToDateTime(dr["StartDate"]), portalSettings, DSTOffsetMinutes);
                                    cmd.Parameters["EndDate"].Value = CommonHelper.DateTimeHelper.ConvertDateTimeToUTC(Convert.ToDateTime(dr["EndDate"]), portalSettings, DSTOffsetMinutes);
                                    // Each row is updated by its own statement with no surrounding
                                    // transaction. If a later row fails, the rows already updated
                                    // keep their new UTC values.
                                    cmd.ExecuteNonQuery();
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Logs under the name "RefreshEvents" and swallows the error. The event
                        // row saved earlier stays in place even when some occurrences were not
                        // refreshed.
                        DataAccess.LogException(ex, "RefreshEvents", 1, PortalController.GetCurrentPortalSettings());
                    }
                }
            }
        }
        #endregion
    }
}
