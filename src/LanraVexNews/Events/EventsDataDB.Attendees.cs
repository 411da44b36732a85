/*
 * Data access for event registrations: counting events that have registrations, saving and looking
 * up one user's registration, and reading attendee lists and recurring-event data. Each method
 * gets a connection from QuasaRiaConnectionManager and builds its own command, with table or
 * procedure names prefixed by the owner/qualifier string. Only values come from parameters; the
 * qualifier is concatenated into the SQL text. Most methods catch any exception, log it through
 * DataAccess.LogException with the current portal settings and return a default (0, false, an
 * empty list or an empty DataSet). GetEventAttendess and GetEventAttendessCount build the same
 * filter, so a page of attendees and the total count agree.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web.UI.WebControls;
using EvriRen.Modules.LanraVexNews.Tokens;


using System.Xml.XPath;


namespace EvriRen.Modules.LanraVexNews.Events
{
    public static partial class EventsDataDB
    {

        //**********************************************************EVENTS********************************************************************
        public static int GetEventsWithRegistrationCount(int PortalID, int ModuleID, int UserID, int OnlyOneCategory, int FilterByAuthor,
                                           int FilterByGroupID, bool EditOnlyAsOwner, bool UserCanApprove, bool Perm_ViewAllCategores,
                                           bool Perm_EditAllCategores, bool AdminOrSuperUser, bool PermissionSettingsSource,
                                           string OrderBy, string OrderBy2,
                                           int Featured, int Payed, int Published, int Approved, int ArticleType, int PermissionsByArticle,
                                           DateTime StartDate, int startingArticle, int numberOfPostsperPage)
        {
            // Stays 0 unless the procedure returns a value, so a failed call and a real count of
            // zero look the same to the caller.
            int returnItem = 0;
            try
            {
                using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // The procedure name is prefixed with the owner/qualifier string so it
                    // resolves in the configured schema, like the table names in the other
                    // methods.
                    using (SqlCommand command = new SqlCommand(QuasaRiaConnectionManager.GetOwnerAndQualifier() + "net_Event_GetEventsWithRegistrationCount", connection))
                    {

                        command.CommandType = CommandType.StoredProcedure;

                        command.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                        command.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                        command.Parameters.Add("@UserID", SqlDbType.Int).Value = UserID;

                        //starting article number
                        command.Parameters.Add("@ArticleOffset", SqlDbType.Int).Value = startingArticle + 1;
                        //ending article number
                        command.Parameters.Add("@ArticleNumber", SqlDbType.Int).Value = numberOfPostsperPage + startingArticle;

                        // The two values above turn the zero-based startingArticle and the page
                        // size into an inclusive 1-based row range: startingArticle 20 with 10 per
                        // page gives @ArticleOffset 21 and @ArticleNumber 30.
                        command.Parameters.Add("@OnlyOneCategory", SqlDbType.Int).Value = OnlyOneCategory;
                        command.Parameters.Add("@FilterByAuthor", SqlDbType.Int).Value = FilterByAuthor;
                        command.Parameters.Add("@FilterByGroupID", SqlDbType.Int).Value = FilterByGroupID;
                        // Permission flags are sent to the procedure unchanged as Bit values; all
                        // permission filtering happens inside the procedure.
                        command.Parameters.Add("@EditOnlyAsOwner", SqlDbType.Bit).Value = EditOnlyAsOwner;
                        command.Parameters.Add("@UserCanApprove", SqlDbType.Bit).Value = UserCanApprove;
                        command.Parameters.Add("@Perm_ViewAllCategores", System.Data.SqlDbType.Bit).Value = Perm_ViewAllCategores;
                        command.Parameters.Add("@Perm_EditAllCategores", System.Data.SqlDbType.Bit).Value = Perm_EditAllCategores;
                        command.Parameters.Add("@AdminOrSuperUser", SqlDbType.Bit).Value = AdminOrSuperUser;
                        command.Parameters.Add("@PermissionSettingsSource", SqlDbType.Bit).Value = PermissionSettingsSource;


                        command.Parameters.Add("@OrderBy", SqlDbType.NVarChar, 30).Value = OrderBy;
                        command.Parameters.Add("@OrderBy2", SqlDbType.NVarChar, 30).Value = OrderBy2;

                        // These filters are ints sent as TinyInt, which holds only 0 to 255.
                        command.Parameters.Add("@Featured", SqlDbType.TinyInt).Value = Featured;
                        command.Parameters.Add("@Payed", SqlDbType.TinyInt).Value = Payed;
                        command.Parameters.Add("@Published", System.Data.SqlDbType.TinyInt).Value = Published;
                        command.Parameters.Add("@Approved", SqlDbType.TinyInt).Value = Approved;
                        command.Parameters.Add("@ArticleType", SqlDbType.TinyInt).Value = ArticleType;
                        command.Parameters.Add("@PermissionsByArticle", SqlDbType.TinyInt).Value = PermissionsByArticle;

                        // When StartDate fails the helper's range check, the current UTC time is
                        // sent instead, so the parameter is never left unset.
                        if (StringHelpers.CheckSQLDateTimeRange(StartDate)) command.Parameters.Add("@StartDate", SqlDbType.DateTime).Value = StartDate;
                        else command.Parameters.Add("@StartDate", SqlDbType.DateTime).Value =  System.DateTime.UtcNow;

                        // The result is unboxed with a cast, so a null scalar (no row) throws
                        // here; the catch below then logs it and 0 is returned.
                        returnItem = (int)command.ExecuteScalar();
                    }
                }
            }
            catch (Exception exc)
            {
                // The exception is logged and not rethrown; the method always returns normally.
                DataAccess.LogException(exc, "LanraVexNews.Events.EventsDataDB.GetEventsWithRegistrationCount", 1, DotNetNuke.Entities.Portals.PortalController.GetCurrentPortalSettings());
            }
            return returnItem;
        }





        /// <summary>
        /// Creates or updates the registration of one event user for one event date, keyed by
        /// ArticleID, RecurringID and EventUserID. Returns true once the batch has run, whether it
        /// inserted or updated, and false when anything throws.
        /// </summary>
        public static bool UpdateRegisterUserToEvent(EventUserItem eventUserItem)
        {
            try
            {
                string qualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();

                using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // One SQL batch does the upsert: it counts rows with the same ArticleID,
                    // RecurringID and EventUserID; when the count is 0 it inserts a new row,
                    // otherwise it updates tickets, message and status and stamps LastUpdatedDate
                    // with GETUTCDATE(). LastUpdatedDate is set only on the update path. The
                    // RecurringID test uses IS NULL on both sides because NULL = NULL is not true
                    // in SQL.
                    SqlCommand command = new SqlCommand("IF ((((select Count(*) from dbo." + qualifier + "net_RegistredUsertoEvent "
                                                            + "WHERE ArticleID =@ArticleID AND (RecurringID =@RecurringID OR (RecurringID IS NULL AND @RecurringID IS NULL)) AND EventUserID =@EventUserID))) =0)"
                                                            + "BEGIN INSERT INTO dbo." + qualifier + "net_RegistredUsertoEvent (ArticleID, RecurringID, EventUserID, NumberOfTickets, Message, UserStatus) "
                                                            + "VALUES(@ArticleID, @RecurringID, @EventUserID, @NumberOfTickets, @Message, @UserStatus) END "
                                                            + "ELSE "
                                                            + "BEGIN "
                                                            + "UPDATE dbo." + qualifier + "net_RegistredUsertoEvent SET NumberOfTickets = @NumberOfTickets, Message = @Message, UserStatus = @UserStatus, LastUpdatedDate = GETUTCDATE() WHERE "
                                                            + "ArticleID =@ArticleID AND (RecurringID =@RecurringID OR (RecurringID IS NULL AND @RecurringID IS NULL)) AND EventUserID =@EventUserID END", connection);

                    try
                    {
                        command.Parameters.Add("@ArticleID", SqlDbType.Int).Value = eventUserItem.ArticleID;
                        // A null RecurringID is sent as DBNull and matches rows without a recurrence.
                        command.Parameters.Add("@RecurringID", SqlDbType.Int).Value = eventUserItem.RecurringID.HasValue ? eventUserItem.RecurringID : (object)DBNull.Value;
                        command.Parameters.Add("@EventUserID", SqlDbType.Int).Value = eventUserItem.EventUserID;
                        // NumberOfTickets goes out as SmallInt and is read back with
                        // Convert.ToInt16 in GetEventRegistratedUsers.
                        command.Parameters.Add("@NumberOfTickets", System.Data.SqlDbType.SmallInt).Value = eventUserItem.NumberOfTickets;
                        // Both null and empty messages are stored as NULL, so the table does not
                        // distinguish the two.
                        command.Parameters.Add("@Message", System.Data.SqlDbType.NVarChar, 1024).Value = !string.IsNullOrEmpty(eventUserItem.Message) ? eventUserItem.Message : (object)DBNull.Value;
                        command.Parameters.Add("@UserStatus", System.Data.SqlDbType.TinyInt).Value = eventUserItem.UserStatus;

                        // The affected-row count is not used; success is judged only by the
                        // absence of an exception.
                        command.ExecuteNonQuery();
                    }
                    finally
                    {
                        // The finally block disposes the command even when execution throws; the
                        // connection is disposed by the enclosing using.
                        if (command != null)
                        {
                            command.Dispose();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and reported as false, so the caller knows the registration
                // was not saved.
                DataAccess.LogException(ex, "LanraVexNews.Events.EventsDataDB.UpdateRegisterUserToEvent", 1, DotNetNuke.Entities.Portals.PortalController.GetCurrentPortalSettings());
                return false;
            }
            return true;
        }


        /// <summary>
        /// Returns the ID of the registration row for the same ArticleID, RecurringID and
        /// EventUserID key that UpdateRegisterUserToEvent writes, so it can be called after an
        /// upsert to learn which row was touched. Returns 0 when there is no such row or on error.
        /// </summary>
        public static int GetRegistredUserToEventItemID(int ArticleID, int? RecurringID, int EventUserID)
        {

            int returnValue = 0;
            try
            {
                string qualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();

                using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
                {

                    SqlCommand command = new SqlCommand("SELECT ID FROM dbo." + qualifier + "net_RegistredUsertoEvent WHERE "
                                                           + "ArticleID =@ArticleID AND (RecurringID =@RecurringID OR (RecurringID IS NULL AND @RecurringID IS NULL)) AND EventUserID =@EventUserID", connection);

                    try
                    {
                        command.Parameters.Add("@ArticleID", SqlDbType.Int).Value = ArticleID;
                        // A null RecurringID matches rows without a recurrence, as above.
                        command.Parameters.Add("@RecurringID", SqlDbType.Int).Value = RecurringID.HasValue ? RecurringID : (object)DBNull.Value;
                        command.Parameters.Add("@EventUserID", SqlDbType.Int).Value = EventUserID;

                        // ExecuteScalar returns null when no row matches, and
                        // Convert.ToInt32(null) gives 0, so a missing registration yields 0
                        // instead of an exception.
                        returnValue = Convert.ToInt32(command.ExecuteScalar());
                    }
                    finally
                    {
                        if (command != null)
                        {
                            command.Dispose();
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, "LanraVexNews.Events.EventsDataDB.GetRegistredUserToEventItemID", 1, DotNetNuke.Entities.Portals.PortalController.GetCurrentPortalSettings());
            }
            return returnValue;

        }



        /// <summary>
        /// Looks up the email-authenticated user row for a portal by exact Email match. The result
        /// is 0 when no row exists, because Convert.ToInt32 of a null scalar is 0, and it is also 0
        /// when the query throws.
        /// </summary>
        public static int GetEmailAuthenticatedUserID(int PortalID, string Email)
        {
            int returnValue = 0;
            try
            {
                string qualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();

                using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand command = new SqlCommand("SELECT ID FROM dbo." + qualifier + "net_RegisterUserForEmailAuthentication WHERE PortalID=@PortalID AND Email=@Email", connection))
                    {
                        command.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                        // Email is sent as NVarChar with size 256.
                        command.Parameters.Add("@Email", System.Data.SqlDbType.NVarChar, 256).Value = Email;
                        returnValue = Convert.ToInt32(command.ExecuteScalar());
                    }
                }
            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, "LanraVexNews.Events.EventsDataDB.GetEmailAuthenticatedUserID", 1, DotNetNuke.Entities.Portals.PortalController.GetCurrentPortalSettings());
            }
            return returnValue;
        }





        /// <summary>
        /// Reads the registrations of one event, or of one date of a recurring event, joined with
        /// each event user's name and email, in ascending registration ID order.
        /// </summary>
        public static List<EventRegistredUserInfo> GetEventRegistratedUsers(ArticleEventShortData articleEvent)
        {

            string qualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            // The list is created before the try block, so callers always get a list, never null.
            // It is empty when there are no rows or when the query fails before any row is read.
            var returnValue = new List<EventRegistredUserInfo>();
            try
            {

                using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
                {


                    // The RecurringID column is selected only when the event is recurring, and in
                    // that case the WHERE clause also filters on @RecurringID, so only
                    // registrations for that date are returned.
                    string sqlComandText = "SELECT" + (articleEvent.RecurringID.HasValue ? " r.ID, r.RecurringID, " : " r.ID, ")
                                         + "NumberOfTickets, Message, u.ID AS EventUserID, DNNUserID, EmailAuthenticatedUserID, FirstName, LastName, u.Email "
                                         + "FROM dbo." + qualifier + "net_View_RegistredUsertoEvent AS r "
                                         + "INNER JOIN dbo." + qualifier + "net_EventUser AS u ON r.EventUserID = u.ID WHERE ArticleID = @ArticleID "
                                         + (articleEvent.RecurringID.HasValue ? "AND r.RecurringID = @RecurringID " : "")
                                         + (articleEvent.PaymentEnabled ? "AND userStatus = 3 " : "")// show only payed users if payment enabled
                                         + "ORDER BY r.ID ASC";

                    SqlCommand command = new SqlCommand(sqlComandText, connection);

                    try
                    {
                        command.Parameters.Add("@ArticleID", SqlDbType.Int).Value = articleEvent.ArticleID;
                        command.Parameters.Add("@RecurringID", SqlDbType.Int).Value = articleEvent.RecurringID.HasValue ? articleEvent.RecurringID : (object)DBNull.Value;

                        // SingleResult is requested because the text holds a single SELECT.
                        using (SqlDataReader dbReader = command.ExecuteReader(CommandBehavior.SingleResult))
                        {
                            // With no rows, the loop is skipped and the empty list is returned.
                            if (dbReader.HasRows)
                            {
                                while (dbReader.Read())
                                {
                                    var userEvent = new EventRegistredUserInfo();
                                    userEvent.EventUser.Id = (int)dbReader["EventUserID"];
                                    // A row holds either a DNN user ID or an email-authenticated
                                    // user ID: when DNNUserID is NULL, EmailAuthenticatedUserID is
                                    // read instead.
                                    if (dbReader["DNNUserID"] != System.DBNull.Value) userEvent.EventUser.DNNUserID = (int)dbReader["DNNUserID"];
                                    else userEvent.EventUser.EmailAuthenticatedUserID = (int)dbReader["EmailAuthenticatedUserID"];
                                    userEvent.EventUser.FirstName = dbReader["FirstName"].ToString();
                                    userEvent.EventUser.LastName = dbReader["LastName"].ToString();
                                    userEvent.EventUser.Email = dbReader["Email"].ToString();
                                    // Convert.ToString turns a NULL Message into an empty string,
                                    // so a message stored as NULL by the upsert comes back as "".
                                    userEvent.NumberOfTickets = Convert.ToInt16(dbReader["NumberOfTickets"]);
                                    userEvent.Message = Convert.ToString(dbReader["Message"]);

                                    returnValue.Add(userEvent);
                                }
                            }
                        }
                    }
                    finally
                    {
                        if (command != null)
                        {
                            command.Dispose();
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                DataAccess.LogException(exc, "LanraVexNews.Events.EventsDataDB.GetEventRegistratedUsers", 1, DotNetNuke.Entities.Portals.PortalController.GetCurrentPortalSettings());
            }
            return returnValue;
        }




        /// <summary>
        /// Returns the recurrence dates of an event together with their status-3 registrations in a
        /// DataSet table named "RecurringInfo". This method has no catch block, so database errors
        /// reach the caller rather than being logged here.
        /// </summary>
        public static System.Data.DataSet GetRecurringEventsByArticle(int ArticleID)
        {
            string qualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            DataSet ds = new DataSet();

            using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
            {
                // The article and UserStatus = 3 conditions are in the ON clause of the LEFT OUTER
                // JOIN, so dates with no status-3 registration still appear with null registration
                // columns, and other dates give one row per paid registration; newest RecurringID
                // first.
                // er.Attendees is selected again after *, so the column appears twice in the
                // table.
                SqlCommand command = new SqlCommand("SELECT *, er.Attendees "
                                                          + "FROM dbo." + qualifier + "net_EventRecurring AS er LEFT OUTER JOIN dbo." + qualifier + "net_RegistredUsertoEvent AS rue ON rue.RecurringID = er.RecurringID "
                                                          + "AND rue.ArticleID = @ArticleID AND rue.UserStatus = 3 "
                                                          + "WHERE er.NetEventID = @ArticleID ORDER BY er.RecurringID DESC", connection);
                try
                {
                    command.Parameters.Add("@ArticleID", SqlDbType.Int).Value = ArticleID;
                    // Fill loads the rows into the "RecurringInfo" table; callers read them from
                    // ds.Tables["RecurringInfo"].
                    SqlDataAdapter adapter = new SqlDataAdapter(command);

                    try
                    {
                        adapter.Fill(ds, "RecurringInfo");
                    }
                    finally
                    {
                        // The adapter and then the command are disposed in nested finally blocks,
                        // and the connection by the using block.
                        if (adapter != null)
                        {
                            adapter.Dispose();
                        }
                    }
                }
                finally
                {
                    if (command != null)
                    {
                        command.Dispose();
                    }
                }
            }
            return ds;
        }






        /// <summary>
        /// Returns one page of an event's attendees, those with UserStatus other than 0, in a
        /// DataSet table named "EventAttendes". RecurringID 0 means the event is not recurring; any
        /// other value limits the page to that recurrence.
        /// </summary>
        public static System.Data.DataSet GetEventAttendess(int ArticleID, int RecurringID, int startingArticle, int numberOfPostsperPage)
        {
            DataSet ds = new DataSet();
            try
            {
                string qualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
                using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
                {

                    // The inner query numbers the rows with ROW_NUMBER, ordered by er.ID for a
                    // recurring event or by rte.ID otherwise, and the outer query keeps only rows
                    // numbered from @ArticleOffset to @ArticleNumber. For a recurring event,
                    // net_EventRecurring is joined and filtered on the same RecurringID as the
                    // registrations. The outer query joins net_EventUser again, so SELECT *
                    // returns the event user's columns next to the numbered row's columns, and
                    // u.Email is listed twice.
                    string sqlComandText = "SELECT *, u.Email FROM ( "
                                              + (RecurringID != 0 ? "SELECT ROW_NUMBER() OVER(ORDER BY er.ID ASC) AS 'num', er.RecurringID, " //if event is recurringg
                                              : "SELECT ROW_NUMBER() OVER(ORDER BY rte.ID ASC) AS 'num', ")
                                              + "rte.ID AS RegistrationID, rte.EventUserID AS EventUserID, NumberOfTickets, Message, DNNUserID, EmailAuthenticatedUserID, FirstName, LastName "
                                              + "from dbo." + qualifier + "net_RegistredUsertoEvent AS rte INNER JOIN dbo." + qualifier + "net_EventUser AS u ON rte.EventUserID=u.ID "
                                              + (RecurringID != 0 ? "INNER JOIN dbo." + qualifier + "net_EventRecurring AS er ON rte.ArticleID = er.NetEventID " : "") //if event is recurringg
                                              + "WHERE  rte.ArticleID = @ArticleID AND rte.UserStatus != 0 "
                                              + (RecurringID != 0 ? "AND rte.RecurringID = @RecurringID AND er.RecurringID = @RecurringID " : "") //if event is recurring
                                              + ") AS t INNER JOIN dbo." + qualifier + "net_EventUser AS u ON t.[EventUserID]=u.[ID] WHERE num BETWEEN @ArticleOffset AND @ArticleNumber ORDER BY num";


                    SqlCommand command = new SqlCommand(sqlComandText, connection);
                    try
                    {
                        command.Parameters.Add("@ArticleID", SqlDbType.Int).Value = ArticleID;

                        // @RecurringID is added only when the query text refers to it, that is
                        // when RecurringID is not 0.
                        if (RecurringID != 0)
                        {
                            command.Parameters.Add("@RecurringID", SqlDbType.Int).Value = RecurringID;
                        }

                        // Same 1-based inclusive paging as above: startingArticle 0 with 10 per
                        // page gives rows 1 to 10.
                        command.Parameters.Add("@ArticleOffset", SqlDbType.Int).Value = startingArticle + 1;
                        //ending article number
                        command.Parameters.Add("@ArticleNumber", SqlDbType.Int).Value = numberOfPostsperPage + startingArticle;

                        SqlDataAdapter adapter = new SqlDataAdapter(command);
                        try
                        {
                            // The page is loaded into a table named "EventAttendes", which callers
                            // look up by that name.
                            adapter.Fill(ds, "EventAttendes");
                        }
                        finally
                        {
                            if (adapter != null)
                            {
                                adapter.Dispose();
                            }
                        }
                    }
                    finally
                    {
                        if (command != null)
                        {
                            command.Dispose();
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                DataAccess.LogException(exc, "LanraVexNews.Events.EventsDataDB.GetEventAttendess", 1, DotNetNuke.Entities.Portals.PortalController.GetCurrentPortalSettings());
            }
            // On error the DataSet is returned empty, with no "EventAttendes" table, so callers
            // need to check that the table exists.
            return ds;
        }





        /// <summary>
        /// Counts the attendees that GetEventAttendess pages through, using the same joins and
        /// filters: UserStatus other than 0, plus the recurrence filter when RecurringID is not 0.
        /// Returns 0 on error.
        /// </summary>
        public static int GetEventAttendessCount(int ArticleID, int RecurringID, int startingArticle, int numberOfPostsperPage)
        {

            int returnItem = 0;

            try
            {

                string qualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
                // The two query forms mirror the recurring and non-recurring forms of
                // GetEventAttendess, so the total count matches the pages.
                string sqlComandText = (RecurringID != 0
                                          ? "SELECT COUNT(*)"
                                          + "from dbo." + qualifier + "net_RegistredUsertoEvent AS rte INNER JOIN dbo." + qualifier + "net_EventUser AS u ON rte.EventUserID=u.ID "
                                          + "INNER JOIN dbo." + qualifier + "net_EventRecurring AS er ON rte.ArticleID = er.NetEventID "
                                          + "WHERE  rte.ArticleID = @ArticleID AND rte.UserStatus != 0 AND rte.RecurringID = @RecurringID AND er.RecurringID = @RecurringID"
                                          : "SELECT COUNT(*)"
                                          + "from dbo." + qualifier + "net_RegistredUsertoEvent AS rte INNER JOIN dbo." + qualifier + "net_EventUser AS u ON rte.EventUserID=u.ID "
                                          + "WHERE  rte.ArticleID = @ArticleID AND rte.UserStatus != 0");

                using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand command = new SqlCommand(sqlComandText, connection))
                    {
                        command.Parameters.Add("@ArticleID", SqlDbType.Int).Value = ArticleID;

                        if (RecurringID != 0)
                        {
                            command.Parameters.Add("@RecurringID", SqlDbType.Int).Value = RecurringID;
                        }

                        // COUNT(*) always yields one row, so the cast gets an int; for an event
                        // with no attendees it is 0.
                        returnItem = (int)command.ExecuteScalar();
                    }
                }
            }
            catch (Exception exc)
            {
                DataAccess.LogException(exc, "LanraVexNews.Events.EventsDataDB.GetEventAttendessCount", 1, DotNetNuke.Entities.Portals.PortalController.GetCurrentPortalSettings());
            }

            return returnItem;
        }
        //**********************************************************EVENTS********************************************************************



    }
}
