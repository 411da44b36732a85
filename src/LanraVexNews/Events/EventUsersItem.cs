using System;

namespace EvriRen.Modules.LanraVexNews.Events {
    /// <summary>
    /// User data accessible registred or unregister.
    /// </summary>
    public sealed class EventUserShortInfo {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public EventUserShortInfo() {
            // New instances start unapproved and not deleted, so a registration must be approved
            // explicitly before it counts as approved.
            ApproveStatus = ApproveStatus.NotApproved;
            IsDeletedStatus = IsDeletedStatus.NotDeleted;
        }

        /// <summary>
        /// Event user primary key.
        /// </summary>
        public int EventUserID { get; set; }

        /// <summary>
        /// Indicate if user is registred user.
        /// </summary>
        public bool IsRegistrated { get; set; }

        /// <summary>
        /// Registration primary key, relationship between user and event.
        /// </summary>
        public int RegistrationID { get; set; }
        
        /// <summary>
        /// Approve status of user, can user do only approved.
        /// </summary>
        public ApproveStatus ApproveStatus { get; set; }
        
        /// <summary>
        /// Dnn user primary key.
        /// </summary>
        public int? DNNUserID { get; set; }
        
        /// <summary>
        /// Email authenticated user primary key.
        /// </summary>
        public int? EmailAuthenticatedUserID { get; set; }
        
        /// <summary>
        /// User first name.
        /// </summary>
        public string FirstName { get; set; }
        
        /// <summary>
        /// User last name.
        /// </summary>
        public string LastName { get; set; }
        
        /// <summary>
        /// User email.
        /// </summary>
        public string Email { get; set; }
        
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
            // Without a stored request date there is nothing to convert; the caller gets
            // DateTime.MinValue rather than null, so check DeleteRequestDateUtc before showing the
            // result.
            if (DeleteRequestDateUtc != null) {
                // The stored value is treated as UTC and shifted into the portal time zone;
                // portalSettings must not be null when a date is present.
                return TimeZoneInfo.ConvertTimeFromUtc(DeleteRequestDateUtc.Value, portalSettings.TimeZone);
            }
            // DateTime.MinValue stands for no delete request.
            return new DateTime();       
        }
        
        /// <summary>
        /// Number of tickets which are registrated by user.
        /// </summary>
        public Int16 NumberOfTickets { get; set; }
    }

    /// <summary>
    /// Email authenticated user.
    /// </summary>
    public sealed class EmailAuthenticatedUser {
        /// <summary>
        /// Primary key.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Portal primary key.
        /// </summary>
        public int PortalID { get; set; }
        
        /// <summary>
        /// User email.
        /// </summary>
        public string Email { get; set; }

        /// <summary>
        /// User first name.
        /// </summary>
        public string FirstName { get; set; }

        /// <summary>
        /// Userl last name.
        /// </summary>
        public string LastName { get; set; }

        /// <summary>
        /// Crreated on date.
        /// </summary>
        public DateTime CreatedOnDate { get; set; }

        /// <summary>
        /// Registration for current event IP address.
        /// </summary>
        public string IPAddress { get; set; }

        /// <summary>
        /// Indicate if user confirm his email by entered code from email send to him to verify email.
        /// </summary>
        public bool EmailConfirmed { get; set; }

        /// <summary>
        /// Insert or update user.
        /// </summary>
        /// <param name="user">User to insert or update.</param>
        /// <returns>Returns user id.</returns>
        public static int InsertUpdateUser(EmailAuthenticatedUser user) {
            // Stays 0 when the call fails, so a return of 0 means the user was not saved.
            int userId = 0;
            try {
                // The connection is disposed after the command, including when it throws.
                using (var connection = QuasaRiaConnectionManager.GetDBConnection()) {
                    // The schema prefix comes from the connection manager so the same query works
                    // under any owner and object qualifier; every user value is passed as a typed
                    // parameter.
                    using (var cmd = new System.Data.SqlClient.SqlCommand("SELECT " + QuasaRiaConnectionManager.GetOwnerAndQualifier() +
                        "InsertUpdateEmailAuthenticatedUser (@UserID, @PortalID, @Email, @FirstName, @LastName, @CreatedOnDate, @IPAddress, @EmailConfirmed);", connection)) {
                        cmd.Parameters.Add("@UserID", System.Data.SqlDbType.Int).Value = user.Id;
                        cmd.Parameters.Add("@PortalID", System.Data.SqlDbType.Int).Value = user.PortalID;
                        cmd.Parameters.Add("@Email", System.Data.SqlDbType.NVarChar, 256).Value = user.Email;
                        cmd.Parameters.Add("@FirstName", System.Data.SqlDbType.NVarChar, 50).Value = user.FirstName;
                        cmd.Parameters.Add("@LastName", System.Data.SqlDbType.NVarChar, 50).Value = user.LastName;
                        cmd.Parameters.Add("@CreatedOnDate", System.Data.SqlDbType.DateTime).Value = user.CreatedOnDate;
                        cmd.Parameters.Add("@IPAddress", System.Data.SqlDbType.NVarChar, 50).Value = user.IPAddress;
                        // A saved user always starts unconfirmed here, whatever EmailConfirmed
                        // holds on the object.
                        cmd.Parameters.Add("@EmailConfirmed", System.Data.SqlDbType.Bit).Value = false;
                        // The scalar result is read as the user id; a null or DBNull result
                        // converts to 0.
                        userId = Convert.ToInt32(cmd.ExecuteScalar());
                    }
                }
            }
            catch (Exception ex) {
                // Errors are logged against the current portal and swallowed, so callers see only
                // the 0 id.
                DataAccess.LogException(ex, "Insert User", 1, DotNetNuke.Entities.Portals.PortalController.GetCurrentPortalSettings());
            }
            return userId;
        }

        /// <summary>
        /// Get user by id.
        /// </summary>
        /// <param name="Id">Id of user.</param>
        /// <returns>Returns user.</returns>
        public static EmailAuthenticatedUser GetUser(int Id) {
            // Stays null when no row has this id, so callers must handle a null user.
            EmailAuthenticatedUser user = null;
            using (var connection = QuasaRiaConnectionManager.GetDBConnection()) {
                using (var cmd = new System.Data.SqlClient.SqlCommand("SELECT * FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "GARRATRAEmailAuthenticatedUsers WHERE Id=@Id", connection)) {
                    cmd.Parameters.Add("@Id", System.Data.SqlDbType.Int).Value = Id;
                    // SingleRow reads at most one row, since Id is matched exactly.
                    using (var reader = cmd.ExecuteReader(System.Data.CommandBehavior.SingleRow)) {
                        if(reader.HasRows) {
                            reader.Read();
                            user = new EmailAuthenticatedUser();
                            user.Id = Convert.ToInt32(reader["Id"]);
                            user.PortalID = Convert.ToInt32(reader["PortalID"]);
                            // ToString turns a DBNull column into an empty string instead of null.
                            user.Email = reader["Email"].ToString();
                            user.FirstName = reader["FirstName"].ToString();
                            user.LastName = reader["LastName"].ToString();
                            user.CreatedOnDate = Convert.ToDateTime(reader["CreatedOnDate"]);
                            user.IPAddress = reader["IPAddress"].ToString();
                            user.EmailConfirmed = Convert.ToBoolean(reader["EmailConfirmed"]);
                        }
                    }
                }
            }
            return user;
        }
    }
}
