/*
 * Reads and writes event post settings rows, the users linked to a settings row, and the
 * categories a portal's settings apply to. Each method opens its own connection through
 * QuasaRiaConnectionManager and runs one SQL text, with the table names prefixed by the string
 * from GetOwnerAndQualifier and every caller-supplied value passed as a SqlParameter. A settings
 * row is scoped to a portal, an article or a recurring article, and the query methods pick the
 * filter column from whichever ID is given. Some methods catch and log failures and return a
 * default value, while the category and existence methods let exceptions reach the caller. The
 * methods shown keep no state between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data;
using System.Data.SqlClient;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Portals;
using System.Xml.Serialization;

namespace EvriRen.Modules.LanraVexNews.Events
{
    public static partial class EventsDataDB
    {

        /// <summary>
        /// Removes every user row linked to the given settings ID; if no rows match, nothing is
        /// removed and no error is raised. Any exception, including one thrown while getting the
        /// connection, is logged through DataAccess.LogException with the current portal settings
        /// and then swallowed, so the caller gets no signal that the delete failed.
        /// </summary>
        public static void DeleteEventPostSettingsUsers(int EventPostSettingsID)
        {
            try
            {
                using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
                {

                    SqlCommand cmd = new SqlCommand("delete from " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "EasyDNNNewsEventPostSettingsUsers where EasyDNNNewsEventPostSettingsUsers.[Event_Post_Settings_ID] = @EventPostSettingsID", conn);


                    cmd.Parameters.Add("@EventPostSettingsID", SqlDbType.Int).Value = EventPostSettingsID;

                    cmd.ExecuteNonQuery();

                    // The command is disposed explicitly because it is not in a using block; if
                    // ExecuteNonQuery throws, this line is skipped and only the connection's using
                    // block runs its cleanup.
                    cmd.Dispose();
                }


            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, "Event Post Settings Users deletion", 1, PortalController.GetCurrentPortalSettings());
            }
        }

        /// <summary>
        /// Adds one link row between a settings ID and a user ID. Nothing here checks for an
        /// existing pair, so whether a second identical insert succeeds is left to the database;
        /// any error is logged and swallowed, as in the delete.
        /// </summary>
        public static void InsertEventPostSettingsUser(int EventPostSettingsID, int UserID)
        {
            try
            {
                using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
                {

                    SqlCommand cmd = new SqlCommand("insert into " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "EasyDNNNewsEventPostSettingsUsers(Event_Post_Settings_ID, User_ID) values (@EventPostSettingsID, @UserID)", conn);


                    cmd.Parameters.Add("@EventPostSettingsID", SqlDbType.Int).Value = EventPostSettingsID;
                    cmd.Parameters.Add("@UserID", SqlDbType.Int).Value = UserID;

                    cmd.ExecuteNonQuery();

                    cmd.Dispose();
                }


            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, "Event Post Settings Users Creation", 1, PortalController.GetCurrentPortalSettings());
            }
        }

        /// <summary>
        /// Returns the settings rows for one scope in a DataSet table named Event_Post_Settings.
        /// The filter follows a fixed precedence: PortalID first, then RecurringID, then ArticleID.
        /// A call with PortalID 3 and ArticleID 10 therefore selects by Portal_ID = 3 and ignores
        /// the article. With no ID at all, no query runs.
        /// </summary>
        public static DataSet GetPostSettings(int? PortalID, int? ArticleID, int? RecurringID, byte PostType, int startingArticle, int numberOfPostsperPage)
        {
            string ProcedureName;

            string MyQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            DataSet RetDS = new DataSet();

            if (PortalID.HasValue)
            {
                ProcedureName = "select " + MyQualifier + "EasyDNNNewsEvents.Event_Post_Settings.* from " + MyQualifier + "EasyDNNNewsEvents.Event_Post_Settings where Portal_ID=@PortalID";
            }
            else if (RecurringID.HasValue)
            {
                ProcedureName = "select " + MyQualifier + "EasyDNNNewsEvents.Event_Post_Settings.* from " + MyQualifier + "EasyDNNNewsEvents.Event_Post_Settings where Article_Recurring_ID=@RecurringID";
            }
            else if (ArticleID.HasValue)
            {
                ProcedureName = "select " + MyQualifier + "EasyDNNNewsEvents.Event_Post_Settings.* from " + MyQualifier + "EasyDNNNewsEvents.Event_Post_Settings where Article_ID=@ArticleID";
            }
            else
            {
                ProcedureName = null;
            }

            if (!String.IsNullOrEmpty(ProcedureName))
            {
                try
                {

                    using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
                    {

                        using (SqlCommand cmd = new SqlCommand(ProcedureName, conn))
                        {

                            // All three ID parameters are added whichever branch was chosen, with
                            // DBNull for the absent ones. The SQL text refers to only one of them,
                            // and an unreferenced parameter does not change the result.
                            cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID.HasValue ? (object)PortalID : DBNull.Value;
                            cmd.Parameters.Add("@ArticleID", SqlDbType.Int).Value = ArticleID.HasValue ? (object)ArticleID : DBNull.Value;
                            cmd.Parameters.Add("@RecurringID", SqlDbType.Int).Value = RecurringID.HasValue ? (object)RecurringID : DBNull.Value;
                            cmd.Parameters.Add("@PostType", SqlDbType.Int).Value = PostType;

                            using (SqlDataAdapter sda = new SqlDataAdapter(cmd))
                            {

                                sda.Fill(RetDS, "Event_Post_Settings");
                            }
                        }
                    }


                }
                catch (Exception ex)
                {
                    // On failure the error is logged and the DataSet is returned as Fill left it,
                    // so a table named Event_Post_Settings may be absent from the result.
                    DataAccess.LogException(ex, "EDNappointments low level", 1, PortalController.GetCurrentPortalSettings());
                }
            }
            else
            {
                // The placeholder table NoData gives callers a Tables[0] even when no scope ID was
                // given; it has no columns or rows.
                RetDS.Tables.Add("NoData");
            }

            return RetDS;
        }

        /// <summary>
        /// Counts the rows that GetPostSettings would return for the same arguments, using the same
        /// precedence of PortalID, RecurringID, then ArticleID. It returns 0 both when no ID is
        /// given and when the query fails, so a zero does not tell an empty scope apart from an
        /// error.
        /// </summary>
        public static int GetPostSettingsCount(int? PortalID, int? ArticleID, int? RecurringID, byte PostType, int startingArticle, int numberOfPostsperPage)
        {
            string ProcedureName;

            string MyQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            int RetDS = 0;

            if (PortalID.HasValue)
            {
                ProcedureName = "select count(*) from " + MyQualifier + "EasyDNNNewsEvents.Event_Post_Settings where Portal_ID=@PortalID";
            }
            else if (RecurringID.HasValue)
            {
                ProcedureName = "select count(*) from " + MyQualifier + "EasyDNNNewsEvents.Event_Post_Settings where Article_Recurring_ID=@RecurringID";
            }
            else if (ArticleID.HasValue)
            {
                ProcedureName = "select count(*) from " + MyQualifier + "EasyDNNNewsEvents.Event_Post_Settings where Article_ID=@ArticleID";
            }
            else
            {
                ProcedureName = null;
            }

            if (!String.IsNullOrEmpty(ProcedureName))
            {
                try
                {

                    using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
                    {

                        using (SqlCommand cmd = new SqlCommand(ProcedureName, conn))
                        {

                            cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID.HasValue ? (object)PortalID : DBNull.Value;
                            cmd.Parameters.Add("@ArticleID", SqlDbType.Int).Value = ArticleID.HasValue ? (object)ArticleID : DBNull.Value;
                            cmd.Parameters.Add("@RecurringID", SqlDbType.Int).Value = RecurringID.HasValue ? (object)RecurringID : DBNull.Value;
                            cmd.Parameters.Add("@PostType", SqlDbType.Int).Value = PostType;

                            // count(*) comes back from SQL Server as an int, so the direct cast
                            // holds.
                            RetDS = (int)cmd.ExecuteScalar();
                        }
                    }


                }
                catch (Exception ex)
                {
                    DataAccess.LogException(ex, "EDNappointments low level", 1, PortalController.GetCurrentPortalSettings());
                }
            }

            return RetDS;
        }

        /// <summary>
        /// Creates a settings row for the portal. In the recurring case the row's options are
        /// copied from the recurring event row whose Article_Recurring_ID equals articleId, so a
        /// missing source row inserts nothing. Otherwise one row is inserted with the portal and
        /// article IDs, fixed literal option values, and a null subject and template.
        /// </summary>
        public static void AddPortalPostSettingsToEvent(int portalId, int articleId, bool isRecurring, byte? postType)
        {

            string storedProcedureName;

            string MyQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            if (isRecurring)
            {
                storedProcedureName = "insert into " + MyQualifier + "EasyDNNNewsEvents.Event_Post_Settings(Portal_ID, Article_Recurring_ID, Send_To_Event_Subscribers, Send_To_Event_Atendees, Event_Post_Email_Subject, Event_Post_Template, Ask_Before_Sending_Email, Ignore_Users_Exiting_List, Manual_Move_Certain_Time_Before_Event, Recurring_Specific_Type, Visible_Users_In_Template) " +
                                            "(select @PortalID, Article_Recurring_ID, Send_To_Event_Subscribers, Send_To_Event_Atendees, Event_Post_Email_Subject, Event_Post_Template, Ask_Before_Sending_Email, Ignore_Users_Exiting_List, Manual_Move_Certain_Time_Before_Event, Recurring_Specific_Type, Visible_Users_In_Template from " + MyQualifier + "EasyDNNNews_ArticleRecurringEvents where Article_Recurring_ID = @ArticleID)";
            }
            else
            {
                storedProcedureName = "insert into " + MyQualifier + "EasyDNNNewsEvents.Event_Post_Settings(Portal_ID, Article_ID, Send_To_Event_Subscribers, Send_To_Event_Atendees, Event_Post_Email_Subject, Event_Post_Template, Ask_Before_Sending_Email, Ignore_Users_Exiting_List, Manual_Move_Certain_Time_Before_Event, Recurring_Specific_Type, Visible_Users_In_Template) values (@PortalID, @ArticleID, 1, 150, null, null, 0, 0, 0, 0, 0)";
            }

            try
            {

                using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
                {

                    using (SqlCommand cmd = new SqlCommand(storedProcedureName, conn))
                    {

                        cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = portalId;
                        cmd.Parameters.Add("@ArticleID", SqlDbType.Int).Value = articleId;
                        cmd.Parameters.Add("@PostType", SqlDbType.TinyInt).Value = postType.HasValue ? (object)postType.Value : DBNull.Value;
                        cmd.ExecuteNonQuery();
                    }
                }


            }
            catch (Exception ex)
            {
                // Errors are logged under this label and swallowed, so the caller cannot tell
                // whether a row was added.
                DataAccess.LogException(ex, "Portal Post Settings import function", 1, PortalController.GetCurrentPortalSettings());
            }

        }

        /// <summary>
        /// Checks whether an article, or a recurring article when isRecurring is true, has its own
        /// settings row. It returns true only when the count is exactly 1, so two or more matching
        /// rows give false, just as zero does. There is no try block, so connection or query errors
        /// reach the caller.
        /// </summary>
        public static bool PostSettingsExist(int articleId, bool isRecurring)
        {

            string storedProcedureName;

            if (isRecurring)
            {
                storedProcedureName = "select count(*) from " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "EasyDNNNewsEvents.Event_Post_Settings where Article_Recurring_ID=@ArticleID";
            }
            else
            {
                storedProcedureName = "select count(*) from " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "EasyDNNNewsEvents.Event_Post_Settings where Article_ID=@ArticleID";
            }

            bool RetBool = false;

            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {

                using (SqlCommand cmd = new SqlCommand(storedProcedureName, conn))
                {
                    cmd.Parameters.Add("@ArticleID", SqlDbType.Int).Value = articleId;

                    RetBool = (((int)cmd.ExecuteScalar()) == 1);
                }
            }

            return RetBool;

        }

        /// <summary>
        /// Returns true only when exactly one portal-wide row exists for the portal. Such a row has
        /// a matching Portal_ID with both Article_ID and Article_Recurring_ID null, so rows tied to
        /// an article are not counted.
        /// </summary>
        public static bool PortalPostSettingsExist(int PortalID)
        {
            bool RetBool = false;

            string MyQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {

                using (SqlCommand cmd = new SqlCommand("select count(*) from " + MyQualifier + "EasyDNNNewsEvents.Event_Post_Settings where Portal_ID=@PortalID and Article_ID is null and Article_Recurring_ID is null", conn))
                {
                    cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;

                    RetBool = (((int)cmd.ExecuteScalar()) == 1);

                }
            }

            return RetBool;

        }

        /// <summary>
        /// Removes every category row for the portal. Calling it before a series of
        /// InsertPortalPostCategory calls replaces the portal's category set rather than adding to
        /// it. Errors propagate to the caller.
        /// </summary>
        public static void DeletePostCategories(int PortalID)
        {

            string MyQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {

                using (SqlCommand cmd = new SqlCommand("delete from " + MyQualifier + "EasyDNNNewsEvents.Event_Post_Portals_Categories where Event_Post_Portals_Categories.Portal_ID=@PortalID", conn))
                {

                    cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                    cmd.ExecuteNonQuery();


                }
            }

        }

        /// <summary>
        /// Adds one category row with its module and tab, and makes no duplicate check. A repeated
        /// Category_ID for the same portal later makes GetPortalPostCategoriesWhereToOpen throw.
        /// </summary>
        public static void InsertPortalPostCategory(int PortalID, int CategoryID, int ModuleID, int TabID)
        {
            string MyQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {

                using (SqlCommand cmd = new SqlCommand("insert into " + MyQualifier + "EasyDNNNewsEvents.Event_Post_Portals_Categories (Portal_ID, Category_ID, Module_ID, Tab_ID) VALUES (@PortalID, @CategoryID, @ModuleID, @TabID)", conn))
                {

                    cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                    cmd.Parameters.Add("@CategoryID", SqlDbType.Int).Value = CategoryID;
                    cmd.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                    cmd.Parameters.Add("@TabID", SqlDbType.Int).Value = TabID;
                    cmd.ExecuteNonQuery();

                }
            }

        }

        /// <summary>
        /// Returns all category rows for the portal in a table named Event_Post_Categories;
        /// exceptions are not caught here.
        /// </summary>
        public static DataSet GetPortalPostCategories(int PortalID)
        {
            DataSet RetDS = new DataSet();

            string MyQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {

                using (SqlCommand cmd = new SqlCommand("select * from " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "EasyDNNNewsEvents.Event_Post_Portals_Categories where Event_Post_Portals_Categories.Portal_ID=@PortalID", conn))
                {

                    cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;

                    using (SqlDataAdapter sda = new SqlDataAdapter(cmd))
                    {

                        sda.Fill(RetDS, "Event_Post_Categories");
                    }

                }
            }
            return RetDS;
        }

        /// <summary>
        /// Maps each Category_ID of the portal to a two-element array holding Tab_ID first and
        /// Module_ID second, the reverse of the order in which InsertPortalPostCategory takes them.
        /// For a row with category 7, tab 55 and module 120, the entry is 7 mapped to [55, 120]. A
        /// portal with no rows gives an empty dictionary.
        /// </summary>
        public static Dictionary<int, int[]> GetPortalPostCategoriesWhereToOpen(int PortalID)
        {
            Dictionary<int, int[]> RetDic = new Dictionary<int, int[]>();

            string MyQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {

                using (SqlCommand cmd = new SqlCommand("select * from " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "EasyDNNNewsEvents.Event_Post_Portals_Categories where Event_Post_Portals_Categories.Portal_ID=@PortalID", conn))
                {

                    cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;

                    using (SqlDataReader sdar = cmd.ExecuteReader())
                    {

                        if (sdar.HasRows)
                        {
                            while (sdar.Read())
                            {

                                // Dictionary.Add throws ArgumentException on a repeated
                                // Category_ID, and Convert.ToInt32 throws on a DBNull column;
                                // neither exception is caught in this method.
                                RetDic.Add(Convert.ToInt32(sdar["Category_ID"]), new int[] { Convert.ToInt32(sdar["Tab_ID"]), Convert.ToInt32(sdar["Module_ID"]) });

                            }
                        }

                    }

                }
            }

            return RetDic; ;
        }

        /// <summary>
        /// Loads settings rows joined on Portal_ID to the portal's category rows. It produces one
        /// EventPostSettingsInfo for each pair of settings row and category, so a settings row
        /// whose portal has three categories yields three entries that share the same Id but differ
        /// in CategoryID.
        /// </summary>
        public static List<EventPostSettingsInfo> GetProcessPostSettings()
        {

            string MyQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            List<EventPostSettingsInfo> RetLI = new List<EventPostSettingsInfo>();

            try
            {

                using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
                {

                    // The WHERE clause keeps only rows in which exactly one of Portal_ID,
                    // Article_ID and Article_Recurring_ID is set.
                    using (SqlCommand cmd = new SqlCommand("select " + MyQualifier + "EasyDNNNewsEvents.Event_Post_Settings.*, " + MyQualifier + "EasyDNNNewsEvents.Event_Post_Portals_Categories.Category_ID from " + MyQualifier + "EasyDNNNewsEvents.Event_Post_Settings inner join " + MyQualifier + "EasyDNNNewsEvents.Event_Post_Portals_Categories on " + MyQualifier + "EasyDNNNewsEvents.Event_Post_Settings.Portal_ID = " + MyQualifier + "EasyDNNNewsEvents.Event_Post_Portals_Categories.Portal_ID WHERE ((" + MyQualifier + "EasyDNNNewsEvents.Event_Post_Settings.Portal_ID is not null and " + MyQualifier + "EasyDNNNewsEvents.Event_Post_Settings.Article_ID is null and " + MyQualifier + "EasyDNNNewsEvents.Event_Post_Settings.Article_Recurring_ID is null) OR (" + MyQualifier + "EasyDNNNewsEvents.Event_Post_Settings.Portal_ID is null and " + MyQualifier + "EasyDNNNewsEvents.Event_Post_Settings.Article_ID is not null and " + MyQualifier + "EasyDNNNewsEvents.Event_Post_Settings.Article_Recurring_ID is null) OR (" + MyQualifier + "EasyDNNNewsEvents.Event_Post_Settings.Portal_ID is null and " + MyQualifier + "EasyDNNNewsEvents.Event_Post_Settings.Article_ID is null and " + MyQualifier + "EasyDNNNewsEvents.Event_Post_Settings.Article_Recurring_ID is not null))", conn))
                    {

                        using (SqlDataReader sdar = cmd.ExecuteReader()) 
                        {

                            if (sdar.HasRows)
                            {
                                while (sdar.Read())
                                {

                                    EventPostSettingsInfo TempInfo = new EventPostSettingsInfo();

                                    TempInfo.Id = Convert.ToInt32(sdar["Event_Post_Settings_ID"]);
                                    // Portal_ID is converted without a DBNull check, so a null
                                    // there makes Convert.ToInt32 throw, and the catch below logs
                                    // the exception.
                                    TempInfo.PortalID = Convert.ToInt32(sdar["Portal_ID"]);
                                    TempInfo.PostType = Convert.ToByte(sdar["Post_Type"]);
                                    // DBNull.ToString returns an empty string, so a null Name,
                                    // subject or template becomes empty text rather than null.
                                    TempInfo.Name = sdar["Name"].ToString();
                                    TempInfo.SentToSubscriptionUsers = Convert.ToBoolean(sdar["Send_To_Event_Subscribers"]);
                                    TempInfo.SendToEventAtendees = Convert.ToBoolean(sdar["Send_To_Event_Atendees"]);
                                    TempInfo.EmailSubject = sdar["Event_Post_Email_Subject"].ToString();
                                    TempInfo.Template = sdar["Event_Post_Template"].ToString();
                                    // A site-wide row has no article; ArticleID then keeps its
                                    // default value.
                                    if (sdar["Article_ID"] != DBNull.Value)
                                    {
                                        TempInfo.ArticleID = Convert.ToInt32(sdar["Article_ID"]);
                                    }

                                    // When the recurring ID column is null, RecurringID keeps its
                                    // default value.
                                    if (sdar["Article_Recurring_ID"] != DBNull.Value)
                                    {
                                        TempInfo.RecurringID = Convert.ToInt32(sdar["Article_Recurring_ID"]);
                                    }

                                    TempInfo.CategoryID = Convert.ToInt32(sdar["Category_ID"]);

                                    RetLI.Add(TempInfo);

                                }
                            }

                        }

                    }
                }

            }
            catch (Exception ex)
            {
                // A failure partway through the reader is logged, and the entries read before it
                // stay in the returned list, so the caller may receive a partial list without
                // knowing it.
                DataAccess.LogException(ex, "GetProcessPostSettings", 1, PortalController.GetCurrentPortalSettings());
            }

            return RetLI;
        }

    }
}
