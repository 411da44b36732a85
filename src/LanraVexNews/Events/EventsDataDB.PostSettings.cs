/*
 * Reads and writes SQL Server rows for event registrations and for event post settings, which are
 * named email post configurations with a subject, template, send type and interval, and which are
 * linked to portals, articles, roles and user subscriptions. Every method opens its own connection
 * from QuasaRiaConnectionManager, prefixes each table name with GetOwnerAndQualifier, and binds
 * every caller value as a typed parameter. No method throws to its caller: each catches all
 * exceptions, logs them through DataAccess.LogException under the "EventsDataDB" label with the
 * current portal settings, and returns a fallback value. The fallback is null, -1, an empty list,
 * an empty DataSet or the incoming Id, depending on the method. InsertUpdateEventPostSettings
 * supplies the row Id that the link, role and lookup methods take as their key.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using DotNetNuke.Entities.Portals;

namespace EvriRen.Modules.LanraVexNews.Events
{
    public static partial class EventsDataDB
    {
        /// <summary>
        /// Loads one registration row by its primary key and returns null both when no row matches
        /// and when anything throws, so callers cannot tell a missing row from a failed query.
        /// </summary>
        public static EventUserItem GetRegistratedEventUserInfo(int eventUserItemId)
        {
            // Stays null unless the reader reports a row, which is what makes an unmatched Id come
            // back as null.
            EventUserItem eui = null;
            try
            {
                // Nothing here opens the connection, so ExecuteReader relies on GetDBConnection
                // returning one that is already open; the using blocks dispose the connection and
                // the command even when mapping throws.
                using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
                using (SqlCommand cmd = new SqlCommand(@"SELECT [Id]
                                                        ,[EventUserID]
                                                        ,[ArticleID]
                                                        ,[RecurringArticleID]
                                                        ,[RecurringID]
                                                        ,[ApproveStatus]
                                                        ,[NumberOfTickets]
                                                        ,[CreatedOnDate]
                                                        ,[LastModifiedDate]
                                                        ,[Message]
                                                        ,[UserStatus]
                                                        ,[IsDeletedStatus]
                                                        ,[DeleteRequestDateUtc]
                                                        FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + @"[EasyDNNnewsEventUsers]
                                                        Where Id = @eventUserItemId", cn))
                {
                    cmd.Parameters.Add("@eventUserItemId", SqlDbType.Int).Value = eventUserItemId;
                    // SingleRow lets the provider stop after the first row; Id is the key, so at
                    // most one row is expected.
                    using (SqlDataReader rst = cmd.ExecuteReader(CommandBehavior.SingleRow))
                    {
                        // HasRows is checked before Read, so Read's return value is not needed
                        // here.
                        if (rst.HasRows)
                        {
                            eui = new EventUserItem();
                            rst.Read();
                            eui.Id = Convert.ToInt32(rst["Id"]);
                            eui.EventUserID = Convert.ToInt32(rst["EventUserID"]);
                            // ArticleID, RecurringArticleID, RecurringID and DeleteRequestDateUtc
                            // are nullable columns, so each is assigned only when not DBNull and
                            // otherwise keeps the item's default.
                            if(rst["ArticleID"] != DBNull.Value)
                            {
                                eui.ArticleID = Convert.ToInt32(rst["ArticleID"]);
                            }
                            if(rst["RecurringArticleID"] != DBNull.Value)
                            {
                                eui.RecurringArticleID = Convert.ToInt32(rst["RecurringArticleID"]);
                            }
                            if(rst["RecurringID"] != DBNull.Value)
                            {
                                eui.RecurringID = Convert.ToInt32(rst["RecurringID"]);
                            }
                            // ApproveStatus goes through Convert.ToByte before the enum cast, so
                            // any numeric column type that fits in a byte maps onto the enum.
                            eui.ApproveStatus = (ApproveStatus)Convert.ToByte(rst["ApproveStatus"]);
                            eui.CreatedOnDate = Convert.ToDateTime(rst["CreatedOnDate"]);
                            eui.LastModifiedDate = Convert.ToDateTime(rst["LastModifiedDate"]);
                            eui.NumberOfTickets = Convert.ToInt16(rst["NumberOfTickets"]);
                            // Convert.ToString turns a DBNull message into an empty string instead
                            // of null.
                            eui.Message = Convert.ToString(rst["Message"]);
                            eui.UserStatus = Convert.ToByte(rst["UserStatus"]);
                            // Unlike the lines above, this is a direct unboxing cast, so it works
                            // only when the column comes back as a boxed byte (tinyint); any other
                            // type throws and the whole method returns null.
                            eui.IsDeletedStatus = (IsDeletedStatus)(byte)rst["IsDeletedStatus"];
                            if(rst["DeleteRequestDateUtc"] != DBNull.Value)
                            {
                                eui.DeleteRequestDateUtc = (DateTime?)rst["DeleteRequestDateUtc"];
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Discards any item that was partly filled before the failure, so callers never
                // receive half-mapped data.
                eui = null;
                DataAccess.LogException(ex, "EventsDataDB", 1, PortalController.GetCurrentPortalSettings());
            }
            return eui;
        }

        /// <summary>
        /// Returns the UserID stored on a registration row, or null when the row is missing, its
        /// UserID is NULL, or the query fails.
        /// </summary>
        public static int? GetRegistratedUserIDByEventUserID(int eventUserId)
        {
            int? result = null;
            try
            {
                using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
                using (SqlCommand cmd = new SqlCommand(@"SELECT [UserID] FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + @"[EasyDNNnewsEventUsers] Where Id = @ID", cn))
                {
                    cmd.Parameters.Add("@ID", SqlDbType.Int).Value = eventUserId;
                    // ExecuteScalar returns null when no row matches and DBNull.Value when the row
                    // exists but the column is NULL; both cases leave result as null.
                    object r = cmd.ExecuteScalar();
                    if (!(r == null) && !(r == DBNull.Value))
                    {
                        // Unboxing cast, so the column must come back as an int; any other type
                        // throws, is logged, and returns null.
                        result = (int)r;
                    }
                }
            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, "EventsDataDB", 1, PortalController.GetCurrentPortalSettings());
            }
            return result;
        }

        /// <summary>
        /// Returns a registration status number for a user on an article, with -1 left in place
        /// whenever the query or the final cast throws.
        /// </summary>
        public static short GetEventRegistratedUserStatus(int ArticleID, int? RecurringID, int UserID)
        {
            // The sentinel -1 is what callers get when the lookup fails.
            short UserStatus = -1;
            string OwnerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            try
            {
                string strQuery;

                // Null and 0 are both treated as "no recurrence", so the second subquery matches
                // rows whose RecurringID IS NULL instead of a specific occurrence.
                if (RecurringID == null || RecurringID == 0)
                {
                    // The scalar is the SQL sum of two TOP (1) subqueries: the first matches on
                    // article and user only, the second narrows to the non-recurring row. In SQL,
                    // NULL plus anything is NULL, so if either subquery finds no row the scalar is
                    // NULL.
                    strQuery = @"SELECT (SELECT TOP (1) [UserStatus] FROM " + OwnerAndQualifier + @"[EasyDNNnewsEventUsers] WHERE ArticleID = @ArticleID AND UserID = @UserID) 
                                    + (SELECT TOP (1) [UserStatus] FROM " + OwnerAndQualifier + @"[EasyDNNnewsEventUsers] WHERE RecurringID IS NULL AND ArticleID = @ArticleID AND UserID = @UserID)";
                }
                else
                {
                    // Same shape as above, but the second subquery is restricted to the given
                    // occurrence, for example RecurringID = 5.
                    strQuery = @"SELECT (SELECT TOP (1) [UserStatus] FROM " + OwnerAndQualifier + @"[EasyDNNnewsEventUsers] WHERE ArticleID = @ArticleID AND UserID = @UserID) 
                                    + (SELECT TOP (1) [UserStatus] FROM " + OwnerAndQualifier + @"[EasyDNNnewsEventUsers] WHERE RecurringID = @RecurringID AND ArticleID = @ArticleID AND UserID = @UserID)";
                }

                using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
                using (SqlCommand cmd = new SqlCommand(strQuery, cn))
                {
                    cmd.Parameters.Add("@ArticleID", SqlDbType.Int).Value = ArticleID;
                    cmd.Parameters.Add("@UserID", SqlDbType.Int).Value = UserID;
                    // @RecurringID is bound only when the recurring query text was chosen; the two
                    // conditions must stay identical, or the SQL refers to an undeclared
                    // parameter.
                    if (RecurringID != null && RecurringID != 0)
                    {
                        cmd.Parameters.Add("@RecurringID", SqlDbType.Int).Value = RecurringID;
                    }
                    // Unboxing cast to short; a NULL result or a column of another type throws
                    // here, is caught below, and leaves -1.
                    UserStatus = (short)cmd.ExecuteScalar();
                }
            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, "EventsDataDB", 1, PortalController.GetCurrentPortalSettings());
            }
            return UserStatus;
        }

        /// <summary>
        /// Collects the email addresses of portal users whose roles grant access type 7 on any
        /// category the article belongs to, and leaves out the article author when an author Id is
        /// given.
        /// </summary>
        public static List<string> GetEventRegistrationAdminEmails(int portalId, int articleId, int? articleAuthorId)
        {
            // The list is created up front, so a failed query returns an empty list rather than
            // null.
            List<string> admins = new List<string>();
            string OwnerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();         
            try
            {
                using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
                using (SqlCommand cmd = new SqlCommand(@" SELECT us.Email from "+ OwnerAndQualifier + @"[Users] us
	                                                    inner join "+ OwnerAndQualifier + @"[UserRoles] ur on us.UserID = ur.UserID and us.PortalID = @PortalID " + (articleAuthorId.HasValue ? (" and us.UserID != @articleAuthorId ") : "") + @"
	                                                     inner join "+ OwnerAndQualifier+ @"[Roles] r on ur.RoleID = r.RoleID                                                        
		                                                 left join "+ OwnerAndQualifier + @"[EasyDNNnewsCategoryPermission] cp on r.RoleID = cp.RoleID collate SQL_Latin1_General_CP1_CI_AS
	                                                    inner join "+ OwnerAndQualifier + @"[EasyDNNnewsArticleCategory] ac on cp.CategoryID = ac.CategoryID collate SQL_Latin1_General_CP1_CI_AS                                                        
	                                                 where ac.ArticleID = @ArticleID and cp.CategoryAccessType = 7 -- ManageArticlesWithoutApproval
		                                                Order by us.UserID", cn))
                {
                    cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = portalId;
                    cmd.Parameters.Add("@ArticleID", SqlDbType.Int).Value = articleId;
                    if (articleAuthorId.HasValue)
                    {
                        // Must stay in step with the HasValue check in the query text; adding the
                        // exclusion text without this parameter makes the command fail.
                        cmd.Parameters.Add("@articleAuthorId", SqlDbType.Int).Value = articleAuthorId;
                    }
                    using (SqlDataReader rst = cmd.ExecuteReader())
                    {
                        // The HasRows check is redundant with the loop, since Read simply returns
                        // false on an empty result.
                        if (rst.HasRows)
                        {
                            while (rst.Read())
                            {
                                // ToString on a DBNull email gives an empty string, so NULL
                                // addresses come through as empty entries rather than nulls.
                                admins.Add(rst["Email"].ToString());
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, "EventsDataDB", 1, PortalController.GetCurrentPortalSettings());
            }
            return admins;
        }

        public static int InsertUpdateEventPostSettings(EventPostSettings eventPostSettings)
        {
            // Pre-set to the incoming Id, so a failed call hands back the caller's own Id, which
            // for a new item is whatever placeholder it carried.
            int result = eventPostSettings.Id;
            string OwnerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            try
            {
                using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
                using (SqlCommand cmd = new SqlCommand(@"declare @RowId as integer   
                                                         set @RowId = @ID
                                                         if not exists (select Id from " + OwnerAndQualifier + @"EasyDNNnewsEventPostSettings WITH (NOLOCK) where [Id] = @ID)
                                                        begin
                                                        INSERT INTO " + OwnerAndQualifier + @"EasyDNNnewsEventPostSettings
                                                                ([PortalID]
                                                                ,[PostType] 
                                                                ,[Name] 
                                                                ,[SentToSubscriptionUsers] 
                                                                ,[SendToEventAtendees] 
                                                                ,[EmailSubject]     
                                                                ,[Template] 
                                                                ,[SendType] 
                                                                ,[SendIntervalValue] 
                                                                ,[Active])
                                                            VALUES
                                                                (@PortalID
                                                                ,@PostType
                                                                ,@Name
                                                                ,@SentToSubscriptionUsers
                                                                ,@SendToEventAtendees
                                                                ,@EmailSubject
                                                                ,@Template
                                                                ,@SendType
                                                                ,@SendIntervalValue
                                                                ,@Active)
                                                        SET @RowId = SCOPE_IDENTITY()
                                                     end
                                                     else
                                                     begin
		                                                    UPDATE " + OwnerAndQualifier + @"EasyDNNnewsEventPostSettings                                                                
                                                            SET [PostType] = @PostType
                                                                ,[Name] = @Name
                                                                ,[SentToSubscriptionUsers] =  @SentToSubscriptionUsers
                                                                ,[SendToEventAtendees] = @SendToEventAtendees
                                                                ,[EmailSubject] = @EmailSubject
                                                                ,[Template] = @Template
                                                                ,[SendType] = @SendType
                                                                ,[SendIntervalValue] = @SendIntervalValue
                                                                ,[Active] = @Active
                                                            WHERE Id  = @RowId 
		                                            end
                                        SELECT    @RowId", cn))
                {
                    cmd.Parameters.Add("@ID", SqlDbType.Int).Value = eventPostSettings.Id;
                    cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = eventPostSettings.PortalID;
                    cmd.Parameters.Add("@PostType", SqlDbType.TinyInt).Value = eventPostSettings.PostType;
                    // The size limits 250 and 256 declare the parameter lengths sent to the
                    // server.
                    cmd.Parameters.Add("@Name", SqlDbType.NVarChar, 250).Value = eventPostSettings.Name;
                    cmd.Parameters.Add("@SentToSubscriptionUsers", SqlDbType.Bit).Value = eventPostSettings.SentToSubscriptionUsers;
                    cmd.Parameters.Add("@SendToEventAtendees", SqlDbType.Bit).Value = eventPostSettings.SendToEventAtendees;
                    cmd.Parameters.Add("@EmailSubject", SqlDbType.NVarChar, 256).Value = eventPostSettings.EmailSubject;                    
                    // A size of -1 declares the parameter as nvarchar(max), so template length is
                    // not capped here.
                    cmd.Parameters.Add("@Template", SqlDbType.NVarChar, -1).Value = eventPostSettings.Template;
                    cmd.Parameters.Add("@SendType", SqlDbType.TinyInt).Value = eventPostSettings.SendType;
                    // A missing interval is sent as DBNull so the column stores NULL; a raw null
                    // value on a SqlParameter would not be sent as NULL.
                    cmd.Parameters.Add("@SendIntervalValue", SqlDbType.Int).Value = (eventPostSettings.SendIntervalValue.HasValue == true) ? (object)eventPostSettings.SendIntervalValue : System.DBNull.Value;
                    cmd.Parameters.Add("@Active", SqlDbType.Bit).Value = eventPostSettings.Active;
                    // SELECT @RowId is the only result the batch returns, so ExecuteScalar picks it
                    // up whichever branch ran.
                    result = Convert.ToInt32(cmd.ExecuteScalar());
                    cmd.Dispose();
                }
                
            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, "EventsDataDB", 1, PortalController.GetCurrentPortalSettings());
            }
            return result;                      

        }

        /// <summary>
        /// Reads one post-settings row by Id into a new EventPostSettings. It returns null when no
        /// row matches or the read throws.
        /// </summary>
        public static EventPostSettings GetEventPostSettings(int Id)
        {
            // Created before the query, so a matched row fills this instance; the no-row branch
            // then replaces it with null.
            EventPostSettings eps = new EventPostSettings();
            string OwnerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            try
            {
                using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
                using (SqlCommand cmd = new SqlCommand(@"SELECT [Id]
                                                          ,[PortalID]
                                                          ,[Name]
                                                          ,[PostType]
                                                          ,[SentToSubscriptionUsers]
                                                          ,[SendToEventAtendees]
                                                          ,[EmailSubject]
                                                          ,[Template]
                                                          ,[SendType]
                                                          ,[SendIntervalValue]
                                                          ,[Active]
                                                      FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + @"EasyDNNnewsEventPostSettings WHERE Id= @Id", cn))
                {
                    // The SQL text uses @Id while the parameter is added as @ID; the lookup
                    // depends on the server matching parameter names regardless of case.
                    cmd.Parameters.Add("@ID", SqlDbType.Int).Value = Id;
                    // This reader is not in a using block and is closed explicitly below; if
                    // mapping throws first, disposing the connection is what releases it.
                    SqlDataReader rst = cmd.ExecuteReader(CommandBehavior.SingleRow);
                    if (rst.HasRows)
                    {

                        rst.Read();

                        eps.Id = Convert.ToInt32(rst["Id"]);
                        eps.PortalID = Convert.ToInt32(rst["PortalID"]);
                        eps.Name = Convert.ToString(rst["Name"]);
                        eps.PostType = Convert.ToByte(rst["PostType"]);
                        eps.SentToSubscriptionUsers = Convert.ToBoolean(rst["SentToSubscriptionUsers"]);
                        eps.SendToEventAtendees = Convert.ToBoolean(rst["SendToEventAtendees"]);
                        eps.EmailSubject = Convert.ToString(rst["EmailSubject"]);
                        eps.Template = Convert.ToString(rst["Template"]);
                        eps.SendType = Convert.ToByte(rst["SendType"]);
                        // SendIntervalValue is the only nullable column mapped here; it is
                        // assigned only when present, so NULL leaves the property's default.
                        if (rst["SendIntervalValue"] != DBNull.Value) eps.SendIntervalValue = Convert.ToInt32(rst["SendIntervalValue"]);                        
                        eps.Active = Convert.ToBoolean(rst["Active"]);
                    }
                    else
                    {
                        eps = null;
                    }
                    rst.Close();
                    cmd.Dispose();
                }
            }
            catch (Exception ex)
            {
                // Ensures a partly mapped object is never returned after an exception.
                eps = null;
                DataAccess.LogException(ex, "EventsDataDB", 1, PortalController.GetCurrentPortalSettings());
            }
            return eps;
        }

        /// <summary>
        /// Deletes one post-settings row by Id; a missing Id deletes nothing and raises no error.
        /// Failures are only logged.
        /// </summary>
        public static void DeleteEventPostSetting(int Id)
        {
            try
            {
                using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
                using (SqlCommand cmd = new SqlCommand(@"DELETE FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + @"EasyDNNnewsEventPostSettings WHERE Id= @Id", cn))
                {
                    // Bound as @ID against @Id in the text, which again relies on the server
                    // matching parameter names regardless of case.
                    cmd.Parameters.Add("@ID", SqlDbType.Int).Value = Id;
                    cmd.ExecuteNonQuery();
                    cmd.Dispose();
                }
            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, "EventsDataDB", 1, PortalController.GetCurrentPortalSettings());
            }
        }

        /// <summary>
        /// Adds one link row tying a post setting to a portal. Nothing here checks for an existing
        /// link, so calling it twice with the same pair tries to insert a second row.
        /// </summary>
        public static void InsertEventPostSettingToPortal(int EventPostSettingsID, int PortalID)
        {
            try
            {
                string OwnerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
                using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
                using (SqlCommand cmd = new SqlCommand(@"INSERT INTO " + OwnerAndQualifier + @"EasyDNNnewsEventPostSettingsPortals
                                                                    ([EventPostSettingsID]
                                                                    ,[PortalID])
                                                            VALUES
                                                                    (@EventPostSettingsID
                                                                    ,@PortalID)
		                                                ", cn))
                {                    
                    cmd.Parameters.Add("@EventPostSettingsID", SqlDbType.Int).Value = EventPostSettingsID;
                    cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                    cmd.ExecuteNonQuery();
                    cmd.Dispose();
                }

            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, "EventsDataDB", 1, PortalController.GetCurrentPortalSettings());
            }
        }

        /// <summary>
        /// Links a post setting to an article and, optionally, to one occurrence of it. The SQL
        /// text is built before the try, so only the database work is guarded.
        /// </summary>
        public static void InsertEventPostSettingToContent(int EventPostSettingsID, int ArticleID, int? RecurringID)
        {
            string strQuery;
            string OwnerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            // With no RecurringID the column is left out of the INSERT altogether, so the row gets
            // whatever the table supplies for an omitted column. Note that 0 counts as a real
            // value here, unlike the status lookup, which treats 0 as "no recurrence".
            if (RecurringID!=null)
            {
                strQuery = @"INSERT INTO " + OwnerAndQualifier + @"EasyDNNnewsEventPostSettingsContent
                                                         ([EventPostSettingsID]
                                                         ,[ArticleID]
                                                         ,[RecurringID])
                            VALUES
                                                         (@EventPostSettingsID
                                                         ,@ArticleID
                                                         ,@RecurringID)";
            }
            else
            {
                strQuery = @"INSERT INTO " + OwnerAndQualifier + @"EasyDNNnewsEventPostSettingsContent
                                                         ([EventPostSettingsID]
                                                         ,[ArticleID])
                            VALUES
                                                         (@EventPostSettingsID
                                                         ,@ArticleID)";
            }

            try
            {
                using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
                using (SqlCommand cmd = new SqlCommand(strQuery, cn))
                {
                    cmd.Parameters.Add("@EventPostSettingsID", SqlDbType.Int).Value = EventPostSettingsID;
                    cmd.Parameters.Add("@ArticleID", SqlDbType.Int).Value = ArticleID;
                    // Mirrors the query choice above; @RecurringID exists only in the three-column
                    // INSERT.
                    if (RecurringID != null)
                    {
                        cmd.Parameters.Add("@RecurringID", SqlDbType.Int).Value = RecurringID;
                    }
                    cmd.ExecuteNonQuery();
                    cmd.Dispose();
                }

            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, "EventsDataDB", 1, PortalController.GetCurrentPortalSettings());
            }
        }

        /// <summary>
        /// Removes every role link for one post setting. A caller can clear the links here and
        /// re-add them one at a time with InsertEventPostSettingsRole.
        /// </summary>
        public static void DeleteEventPostSettingsRoles(int EventPostSettingsID)
        {
            try
            {
                using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
                using (SqlCommand cmd = new SqlCommand(@"DELETE FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + @"EasyDNNnewsEventPostSettingsRoles WHERE EventPostSettingsID = @EventPostSettingsID", cn))
                {
                    cmd.Parameters.Add("@EventPostSettingsID", SqlDbType.Int).Value = EventPostSettingsID;
                    cmd.ExecuteNonQuery();
                    cmd.Dispose();
                }
            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, "EventsDataDB", 1, PortalController.GetCurrentPortalSettings());
            }
        }

        /// <summary>
        /// Inserts a single role link; there is no duplicate check, so repeating a RoleID for the
        /// same setting attempts another row.
        /// </summary>
        public static void InsertEventPostSettingsRole(int EventPostSettingsID, int RoleID)
        {
            try
            {
                using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
                using (SqlCommand cmd = new SqlCommand(@"INSERT INTO " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + @"EasyDNNnewsEventPostSettingsRoles
                                                                    ([EventPostSettingsID]
                                                                    ,[RoleID])
                                                               VALUES
                                                                   (@EventPostSettingsID
                                                                   ,@RoleID)", cn))
                {
                    cmd.Parameters.Add("@EventPostSettingsID", SqlDbType.Int).Value = EventPostSettingsID;
                    cmd.Parameters.Add("@RoleID", SqlDbType.Int).Value = RoleID;
                    cmd.ExecuteNonQuery();
                    cmd.Dispose();
                }
            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, "EventsDataDB", 1, PortalController.GetCurrentPortalSettings());
            }
        }

        /// <summary>
        /// Returns the roles linked to a post setting, with RoleID, RoleGroupID and RoleName, in a
        /// DataSet table named "GetPostSettingsRoles".
        /// </summary>
        public static DataSet GetPostSettingsRoles(int Id)
        {
            string OwnerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            // The DataSet exists before the query, so a failure returns it without the named
            // table; callers that index the table by name should check that it is present.
            DataSet ds = new DataSet();
            try
            {
                using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
                using (SqlCommand cmd = new SqlCommand(@"SELECT r.[RoleID]
                                                              ,r.[RoleGroupID]
                                                              ,r.[RoleName]
                                                          FROM " + OwnerAndQualifier + @"[Roles] r 
                                                          inner join " + OwnerAndQualifier + @"[EasyDNNnewsEventPostSettingsRoles]	eps on r.RoleID = eps.RoleID
                                                          WHERE eps.EventPostSettingsID = @ID", cn))
                {
                    cmd.Parameters.Add("@ID", SqlDbType.Int).Value = Id;
                    // Fill opens and closes the connection itself if it is closed, and otherwise
                    // leaves its state alone.
                    using (SqlDataAdapter sda = new SqlDataAdapter(cmd))
                    {
                        sda.Fill(ds, "GetPostSettingsRoles");
                    }
                }
            }
            catch (Exception ex)
            {                
                DataAccess.LogException(ex, "EventsDataDB", 1, PortalController.GetCurrentPortalSettings());
            }
            return ds;


        }

        /// <summary>
        /// Returns the subscriptions tied to a post setting, one row per link. Each row joins the
        /// subscription with its article (Id, Title, BeginDate) and user (UserID, DisplayName,
        /// Email), in a DataSet table named "GetPostSettingsUsers".
        /// </summary>
        public static DataSet GetPostSettingsUsers(int Id)
        {
            string OwnerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            DataSet ds = new DataSet();
            try
            {
                using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
                using (SqlCommand cmd = new SqlCommand(@"SELECT [UserSubscriptionID]
                                                              ,EPSU.[PortalID]
                                                              ,A.[Id] AS ArticleID
	                                                          ,A.Title AS ArticleTitle
	                                                          ,A.BeginDate
	                                                          ,us.UserID 
	                                                          ,us.DisplayName  AS UserName
	                                                          ,us.Email as UserEmail
                                                          FROM " + OwnerAndQualifier + @"[EasyDNNnewsUserSubscriptions] EUS
                                                            INNER JOIN " + OwnerAndQualifier + @"[EasyDNNnewsEventPostSettingsUsers] EPSU ON EUS.Id = EPSU.UserSubscriptionId
                                                            INNER JOIN " + OwnerAndQualifier + @"[EasyDNNnewsArticle] A ON EUS.ArticleId = A.Id
                                                            INNER JOIN " + OwnerAndQualifier + @"[Users] US ON US.UserID = EUS.UserId
                                                         WHERE EPSU.EventPostSettingsID = @ID", cn))
                {
                    cmd.Parameters.Add("@ID", SqlDbType.Int).Value = Id;
                    using (SqlDataAdapter sda = new SqlDataAdapter(cmd))
                    {
                        // As with the roles query, a failure before Fill creates the table returns
                        // an empty DataSet without "GetPostSettingsUsers".
                        sda.Fill(ds, "GetPostSettingsUsers");
                    }
                }
            }
            catch (Exception ex)
            {                
                DataAccess.LogException(ex, "EventsDataDB", 1, PortalController.GetCurrentPortalSettings());
            }
            return ds;

        }

    }
}
