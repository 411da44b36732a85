/*
 * Reads and writes the news module's subscription data in SQL Server: per-module widget settings,
 * subscriber records, and each subscriber's portal, category and author subscriptions. Each method
 * opens its own connection, runs one parameterized batch, and returns either a mapped object, a
 * flag or a filled DataSet. Subscriber rows are keyed by portal and email, and their Id is the
 * SubscribedUserId used by every subscription table. A caller therefore inserts or looks up the
 * subscriber first and then enables or disables subscriptions with the Id written back by
 * InsertSubscriptionUser. Re-subscribing flips an Enabled bit instead of adding a second row.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web.Security;

namespace EvriRen.Modules.LanraVexNews.Widgets
{
    /// <summary>
    /// Static data access for the subscription widget. Each call uses its own connection from
    /// QuasaRiaConnectionManager, and table names are prefixed with the owner and qualifier, so
    /// every table reference must keep that prefix.
    /// </summary>
    public class SubscriptionsDB
    {
        /// <summary>
        /// Loads the settings row for one module, or returns null when no row exists or when
        /// anything in the read throws, because the catch swallows every exception; callers cannot
        /// tell those two cases apart.
        /// </summary>
        public static SubscriptionsSettings GetSubscriptionsSettings(int ModuleID)
        {
            // The instance is filled only when a row is found; both failure paths replace it with
            // null before returning.
            SubscriptionsSettings subSettings = new SubscriptionsSettings();


            try
            {
                using (SqlConnection con = QuasaRiaConnectionManager.GetDBConnection())
                {
                    SqlCommand cmd = new SqlCommand("SELECT * FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexNews_Subscriptions_Settings WHERE ModuleID = @ModuleID", con);
                    cmd.Parameters.Add("ModuleID", SqlDbType.Int).Value = ModuleID;

                    // SingleRow lets the provider stop after the first match, so only one settings
                    // row per ModuleID is ever read.
                    SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.SingleRow);

                    if (dr.HasRows)
                    {
                        dr.Read();

                        subSettings.ModuleID = Convert.ToInt32(dr["ModuleID"]);
                        // A NULL SharingPortalID leaves the property at its default, so the
                        // nullable value round-trips with SaveSubscriptionsSettings, which writes
                        // DBNull back for null.
                        if (dr["SharingPortalID"] != DBNull.Value)
                        {
                            subSettings.SharingPortalID = (int?)dr["SharingPortalID"];
                        }
                        // ToString on a DBNull column yields an empty string, so NULL text columns
                        // come back as "" rather than null.
                        subSettings.Theme = dr["Theme"].ToString();
                        subSettings.ThemeStyle = dr["ThemeStyle"].ToString();
                        subSettings.HTMLTemplate = dr["HTMLTemplate"].ToString();
                        // Convert.ToBoolean throws on DBNull, and the catch then turns the whole
                        // result into null; these bit columns must therefore be non-null for a row
                        // to load.
                        subSettings.EnablePortalSubscription = Convert.ToBoolean(dr["EnablePortalSubscription"]);
                        subSettings.ShowAllCategories = Convert.ToBoolean(dr["ShowAllCategories"]);
                        subSettings.ShowAllAuthors = Convert.ToBoolean(dr["ShowAllAuthors"]);
                        subSettings.Imported = Convert.ToBoolean(dr["Imported"]);
                        subSettings.EnableCategorySubscription = Convert.ToBoolean(dr["EnableCategorySubscription"]);
                        subSettings.EnableAuthorSubscription = Convert.ToBoolean(dr["EnableAuthorSubscription"]);
                        subSettings.EnterFirstAndLastName = Convert.ToBoolean(dr["EnterFirstAndLastName"]);
                        subSettings.FirstAndLastNameRequired = Convert.ToBoolean(dr["FirstAndLastNameRequired"]);

                        dr.Close();
                    }
                    else
                    {
                        subSettings = null;

                        dr.Close();

                        cmd.Dispose();
                    }

                    cmd.Dispose();
                }
            }
            catch
            {
                subSettings = null;
            }


            return subSettings;
        }

        /// <summary>
        /// Upserts the settings row for subSettings.ModuleID in one batch: it updates when the
        /// module already has a row and inserts otherwise. There is no catch here, so a database
        /// error reaches the caller, and the method returns true whenever it finishes.
        /// </summary>
        public static bool SaveSubscriptionsSettings(SubscriptionsSettings subSettings)
        {
            string ownerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            using (SqlConnection con = QuasaRiaConnectionManager.GetDBConnection())
            {
                SqlCommand cmd = new SqlCommand(@"IF EXISTS(SELECT * FROM " + ownerAndQualifier + @"LanraVexNews_Subscriptions_Settings WHERE ModuleID = @ModuleID)
                          UPDATE " + ownerAndQualifier + @"LanraVexNews_Subscriptions_Settings SET SharingPortalID=@SharingPortalID,[Theme]=@Theme,ThemeStyle = @ThemeStyle,HTMLTemplate = @HTMLTemplate,EnablePortalSubscription=@EnablePortalSubscription,ShowAllCategories=@ShowAllCategories,ShowAllAuthors=@ShowAllAuthors,Imported=@Imported,EnableCategorySubscription=@EnableCategorySubscription,EnableAuthorSubscription=@EnableAuthorSubscription,EnterFirstAndLastName=@EnterFirstAndLastName,FirstAndLastNameRequired=@FirstAndLastNameRequired WHERE ModuleID = @ModuleID
                       ELSE
                       INSERT INTO " + ownerAndQualifier + @"LanraVexNews_Subscriptions_Settings(ModuleID,SharingPortalID,Theme,ThemeStyle,HTMLTemplate,EnablePortalSubscription,ShowAllCategories,ShowAllAuthors,Imported,EnableCategorySubscription,EnableAuthorSubscription,EnterFirstAndLastName,FirstAndLastNameRequired)
                                 VALUES (@ModuleID,@SharingPortalID,@Theme,@ThemeStyle,@HTMLTemplate,@EnablePortalSubscription,@ShowAllCategories,@ShowAllAuthors,@Imported,@EnableCategorySubscription,@EnableAuthorSubscription,@EnterFirstAndLastName,@FirstAndLastNameRequired)", con);

                cmd.Parameters.Add("ModuleID", SqlDbType.Int).Value = subSettings.ModuleID;
                // A null SharingPortalID is sent as DBNull explicitly, which stores SQL NULL for
                // "no sharing portal".
                if (subSettings.SharingPortalID == null)
                {
                    cmd.Parameters.Add("SharingPortalID", SqlDbType.Int).Value = DBNull.Value;
                }
                else
                {
                    cmd.Parameters.Add("SharingPortalID", SqlDbType.Int).Value = subSettings.SharingPortalID;
                }

                // Theme, ThemeStyle and HTMLTemplate are declared with size 250, so at most 250
                // characters of each are sent to the server.
                cmd.Parameters.Add("Theme", SqlDbType.NVarChar, 250).Value = subSettings.Theme;
                cmd.Parameters.Add("ThemeStyle", SqlDbType.NVarChar, 250).Value = subSettings.ThemeStyle;
                cmd.Parameters.Add("HTMLTemplate", SqlDbType.NVarChar, 250).Value = subSettings.HTMLTemplate;
                cmd.Parameters.Add("EnablePortalSubscription", SqlDbType.Bit).Value = subSettings.EnablePortalSubscription;
                cmd.Parameters.Add("ShowAllCategories", SqlDbType.Bit).Value = subSettings.ShowAllCategories;
                cmd.Parameters.Add("ShowAllAuthors", SqlDbType.Bit).Value = subSettings.ShowAllAuthors;
                cmd.Parameters.Add("Imported", SqlDbType.Bit).Value = subSettings.Imported;
                cmd.Parameters.Add("EnableCategorySubscription", SqlDbType.Bit).Value = subSettings.EnableCategorySubscription;
                cmd.Parameters.Add("EnableAuthorSubscription", SqlDbType.Bit).Value = subSettings.EnableAuthorSubscription;
                cmd.Parameters.Add("EnterFirstAndLastName", SqlDbType.Bit).Value = subSettings.EnterFirstAndLastName;
                cmd.Parameters.Add("FirstAndLastNameRequired", SqlDbType.Bit).Value = subSettings.FirstAndLastNameRequired;

                cmd.ExecuteNonQuery();

                cmd.Dispose();
            }

            return true;
        }

        /// <summary>
        /// Returns true when a portal user account with exactly this email is linked to the given
        /// portal through UserPortals. The batch always returns one row, 1 or 0, so the int cast on
        /// the scalar never sees null.
        /// </summary>
        public static bool IsThisRegistratedUserEmail(int PortalID, string Email)
        {
            string ownerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            bool retVal = false;

            using (SqlConnection con = QuasaRiaConnectionManager.GetDBConnection())
            {
                SqlCommand cmd = new SqlCommand(@"IF EXISTS(SELECT u.Email FROM " + ownerAndQualifier + @"Users u
                            INNER JOIN " + ownerAndQualifier + @"UserPortals up ON up.UserID = u.UserID
                     WHERE u.Email = @Email AND up.PortalID = @PortalID)
                     SELECT 1 ELSE SELECT 0", con);

                cmd.Parameters.Add("Email", SqlDbType.NVarChar, 256).Value = Email;
                cmd.Parameters.Add("PortalID", SqlDbType.Int).Value = PortalID;

                retVal = ((int)cmd.ExecuteScalar() == 1);

                cmd.Dispose();
            }

            return retVal;
        }

        /// <summary>
        /// Finds or creates the subscriber row for the PortalID and Email pair, and writes its Id
        /// back into subUser through the ref parameter. If a row with that pair already exists, its
        /// Id is returned and none of the other fields passed in are stored, so names, approval,
        /// hash and locale are not updated for a returning subscriber.
        /// </summary>
        public static void InsertSubscriptionUser(ref SubscriptionUser subUser)
        {
            string ownerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            using (SqlConnection con = QuasaRiaConnectionManager.GetDBConnection())
            {
                // TOP 1 guards against several rows sharing a portal and email; the first one
                // found supplies the Id.
                SqlCommand cmd = new SqlCommand(@"IF EXISTS(SELECT 1 FROM " + ownerAndQualifier + @"LanraVexNews_Subs_Users WHERE PortalID = @PortalID AND Email = @Email)
                  SELECT TOP 1 Id FROM " + ownerAndQualifier + @"LanraVexNews_Subs_Users WHERE PortalID = @PortalID AND Email = @Email
                ELSE
                BEGIN
                 INSERT INTO " + ownerAndQualifier + @"LanraVexNews_Subs_Users (PortalID,DNNUserID,FirstName,LastName,Email,IPAddress,Approved,Hash,PreferredLocale,CreatedOnDate)
                 VALUES(@PortalID,@DNNUserID,@FirstName,@LastName,@Email,@IPAddress,@Approved,@Hash,@PreferredLocale,GETDATE());
                  SELECT  SCOPE_IDENTITY();
                END", con);

                cmd.Parameters.Add("PortalID", SqlDbType.Int).Value = subUser.PortalID;
                // A null DNNUserID marks a subscriber with no portal user account; it is stored as
                // NULL, and the lookups that join on DNNUserID then never match this row.
                if (subUser.DNNUserID == null)
                {
                    cmd.Parameters.Add("DNNUserID", SqlDbType.Int).Value = DBNull.Value;
                }
                else {
                    cmd.Parameters.Add("DNNUserID", SqlDbType.Int).Value = subUser.DNNUserID;
                }
                // Empty or null first and last names are both stored as NULL, so the table never
                // holds an empty string for them.
                if (string.IsNullOrEmpty(subUser.FirstName))
                {
                    cmd.Parameters.Add("FirstName", SqlDbType.NVarChar,50).Value = DBNull.Value;
                }
                else
                {
                    cmd.Parameters.Add("FirstName", SqlDbType.NVarChar, 50).Value = subUser.FirstName;
                }
                if (string.IsNullOrEmpty(subUser.LastName))
                {
                    cmd.Parameters.Add("LastName", SqlDbType.NVarChar, 50).Value = DBNull.Value;
                }
                else
                {
                    cmd.Parameters.Add("LastName", SqlDbType.NVarChar, 50).Value = subUser.LastName;
                }
                cmd.Parameters.Add("Email", SqlDbType.NVarChar, 256).Value = subUser.Email;
                cmd.Parameters.Add("IPAddress", SqlDbType.NVarChar, 50).Value = subUser.IPAddress;
                cmd.Parameters.Add("Approved", SqlDbType.Bit).Value = subUser.Approved;
                // Hash is limited to 32 characters by the parameter size.
                cmd.Parameters.Add("Hash", SqlDbType.NVarChar, 32).Value = subUser.Hash;
                // The value comes from LocaleCode but is stored in the PreferredLocale column,
                // again as NULL when empty.
                if (string.IsNullOrEmpty(subUser.LocaleCode))
                {
                    cmd.Parameters.Add("PreferredLocale", SqlDbType.NVarChar, 50).Value = DBNull.Value;
                }
                else
                {
                    cmd.Parameters.Add("PreferredLocale", SqlDbType.NVarChar, 50).Value = subUser.LocaleCode;
                }
                // The existing-row branch returns an int while SCOPE_IDENTITY returns a decimal;
                // Convert.ToInt32 handles both where a direct cast would fail on the decimal.
                subUser.Id = Convert.ToInt32(cmd.ExecuteScalar());
                cmd.Dispose();
            }
        }

        /// <summary>
        /// Ensures the subscriber is subscribed to the whole portal: an existing row for the pair
        /// is re-enabled, otherwise a new enabled row is inserted, so repeated calls never
        /// duplicate the pair.
        /// </summary>
        public static void InsertOrEnablePortalSubscrptionByUser(int PortalID, int SubscribedUserId)
        {
            string ownerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            using (SqlConnection con = QuasaRiaConnectionManager.GetDBConnection())
            {
                SqlCommand cmd = new SqlCommand(@"IF EXISTS(SELECT 1 FROM  " + ownerAndQualifier + @"LanraVexNews_Subs_PortalSubscribedUsers WHERE PortalID = @PortalID AND SubscribedUserId = @SubscribedUserId)
                   UPDATE " + ownerAndQualifier + @"LanraVexNews_Subs_PortalSubscribedUsers SET [Enabled] = 1 WHERE PortalID = @PortalID AND SubscribedUserId = @SubscribedUserId
                ELSE
                   INSERT INTO " + ownerAndQualifier + @"LanraVexNews_Subs_PortalSubscribedUsers (PortalID,SubscribedUserId,[Enabled])
                   VALUES (@PortalID,@SubscribedUserId,1)", con);

                cmd.Parameters.Add("PortalID", SqlDbType.Int).Value = PortalID;
                cmd.Parameters.Add("SubscribedUserId", SqlDbType.Int).Value = SubscribedUserId;

                cmd.ExecuteNonQuery();

                cmd.Dispose();
            }
        }

        /// <summary>
        /// Returns whether the portal user with UserId has an enabled portal subscription. The
        /// joins require a subscriber row linked to that user and an existing Users row; without a
        /// match the result is false.
        /// </summary>
        public static bool GetPortalSubscrptionByDNNUserID(int PortalID, int UserId)
        {
            string ownerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            bool retVal = false;

            using (SqlConnection con = QuasaRiaConnectionManager.GetDBConnection())
            {
                 SqlCommand cmd = new SqlCommand(@"SELECT psu.[Enabled] FROM " + ownerAndQualifier + @"LanraVexNews_Subs_PortalSubscribedUsers psu
                     INNER JOIN " + ownerAndQualifier + @"LanraVexNews_Subs_Users u ON u.Id = psu.SubscribedUserId
                     INNER JOIN " + ownerAndQualifier + @"Users du ON du.UserID = u.DNNUserID
                 WHERE psu.PortalID = @PortalID AND u.DNNUserID = @UserId", con);

                cmd.Parameters.Add("PortalID", SqlDbType.Int).Value = PortalID;
                cmd.Parameters.Add("UserId", SqlDbType.Int).Value = UserId;

                // ExecuteScalar returns the bit as a bool, which Convert.ToString turns into
                // "True" or "False" and TryParse reads back. With no matching row the scalar is
                // null, the string is empty, TryParse fails and retVal stays false. Example:
                // Enabled = 1 gives "True", then true.
                bool.TryParse(Convert.ToString(cmd.ExecuteScalar()), out retVal);
                cmd.Dispose();
            }

            return retVal;
        }

        /// <summary>
        /// Sets Enabled to 0 for the pair and never inserts, so calling it for a pair with no row
        /// changes nothing.
        /// </summary>
        public static void DisablePortalSubscrptionByUser(int PortalID, int SubscribedUserId)
        {
            string ownerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            using (SqlConnection con = QuasaRiaConnectionManager.GetDBConnection()) {
                SqlCommand cmd = new SqlCommand(@"UPDATE " + ownerAndQualifier + @"LanraVexNews_Subs_PortalSubscribedUsers SET [Enabled] = 0 WHERE PortalID = @PortalID AND SubscribedUserId = @SubscribedUserId", con);

                cmd.Parameters.Add("PortalID", SqlDbType.Int).Value = PortalID;
                cmd.Parameters.Add("SubscribedUserId", SqlDbType.Int).Value = SubscribedUserId;

                cmd.ExecuteNonQuery();

                cmd.Dispose();
            }
        }

        /// <summary>
        /// Same enable-or-insert pattern as the portal subscription, keyed by CategoryID and
        /// subscriber Id.
        /// </summary>
        public static void InsertOrEnableCategorySubscrptionByUser(int CategoryID, int SubscribedUserId)
        {
            string ownerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            using (SqlConnection con = QuasaRiaConnectionManager.GetDBConnection()) {
                SqlCommand cmd = new SqlCommand(@"IF EXISTS(SELECT 1 FROM " + ownerAndQualifier + @"LanraVexNews_Subs_CategorySubUsers WHERE CategoryID = @CategoryID AND SubscribedUserId = @SubscribedUserId)
                       UPDATE " + ownerAndQualifier + @"LanraVexNews_Subs_CategorySubUsers SET [Enabled] = 1 WHERE CategoryID = @CategoryID AND SubscribedUserId = @SubscribedUserId
                ELSE
                       INSERT INTO " + ownerAndQualifier + @"LanraVexNews_Subs_CategorySubUsers (CategoryID,SubscribedUserId,[Enabled])
                       VALUES (@CategoryID,@SubscribedUserId,1)", con);

                cmd.Parameters.Add("CategoryID", SqlDbType.Int).Value = CategoryID;
                cmd.Parameters.Add("SubscribedUserId", SqlDbType.Int).Value = SubscribedUserId;

                cmd.ExecuteNonQuery();

                cmd.Dispose();
            }
        }

        /// <summary>
        /// Unsubscribes by clearing Enabled; the row is kept, so a later
        /// InsertOrEnableCategorySubscrptionByUser updates it instead of inserting.
        /// </summary>
        public static void DisableCategorySubscrptionByUser(int CategoryID, int SubscribedUserId)
        {
            string ownerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            using (SqlConnection con = QuasaRiaConnectionManager.GetDBConnection()) {
                SqlCommand cmd = new SqlCommand(@"UPDATE " + ownerAndQualifier + "LanraVexNews_Subs_CategorySubUsers SET [Enabled] = 0 WHERE CategoryID = @CategoryID AND SubscribedUserId = @SubscribedUserId", con);

                cmd.Parameters.Add("CategoryID", SqlDbType.Int).Value = CategoryID;
                cmd.Parameters.Add("SubscribedUserId", SqlDbType.Int).Value = SubscribedUserId;

                cmd.ExecuteNonQuery();

                cmd.Dispose();
            }
        }

        /// <summary>
        /// Returns active categories for the portal that belong either to this module or to Module
        /// = -1, each with a 0/1 Subscribed column for the portal user UserID, in a table named
        /// "Categories" ordered by SortOrder. When allCategories is false, only categories the user
        /// has an enabled subscription to are returned.
        /// </summary>
        public static DataSet GetCategoriesWithUserSubscription(int PortalID, int ModuleID, int UserID, bool allCategories)
        {
            string ownerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            DataSet ds = new DataSet();

            using (SqlConnection con = QuasaRiaConnectionManager.GetDBConnection())
            {
                // The SQL is assembled from text fragments: the optional INNER JOIN and its
                // matching Enabled filter are both added only when allCategories is false, so the
                // two fragments must change together.
                SqlCommand cmd = new SqlCommand(@"SELECT c._SortOrder,c.SortOrder,c.CategoryID,c.PortalID,c.[Module],c.ModuleID,c.ParentId,c.[Name],c.[Description],c.Active,c.CreatedByUserID,c.CreatedOnDate,c.CustomURL,c.DisplayOnMenu, c.ImageURL, CASE WHEN csu.[Enabled] = 1 THEN 1 ELSE 0 END AS [Subscribed] FROM " + ownerAndQualifier + @"LanraVexNews_Category c
               LEFT JOIN " + ownerAndQualifier + @"LanraVexNews_Subs_Users su ON su.DNNUserID = @UserID AND su.PortalID = @PortalID" + (allCategories ? "" : @"
               INNER JOIN " + ownerAndQualifier + @"LanraVexNews_Subs_CategorySubUsers scsu ON c.CategoryID = scsu.CategoryID AND scsu.SubscribedUserId = su.Id") + @"
               LEFT JOIN " + ownerAndQualifier + @"LanraVexNews_Subs_CategorySubUsers csu ON c.CategoryID = csu.CategoryID AND csu.SubscribedUserId = su.Id
               WHERE c.PortalID = @PortalID AND (c.[Module] = -1 OR c.[Module] = @ModuleID) AND c.Active = 1" + (allCategories ? "" : " AND scsu.[Enabled] = 1")
               + @" ORDER BY [SortOrder]", con);

                cmd.Parameters.Add("PortalID", SqlDbType.Int).Value = PortalID;
                cmd.Parameters.Add("UserID", SqlDbType.Int).Value = UserID;
                cmd.Parameters.Add("ModuleID", SqlDbType.Int).Value = ModuleID;

                // Fill opens and closes the connection on its own if needed and adds the rows
                // under the given table name, which callers use to find the table.
                SqlDataAdapter adp = new SqlDataAdapter(cmd);

                adp.Fill(ds, "Categories");

                cmd.Dispose();
            }

            return ds;
        }

        /// <summary>
        /// Returns active author profiles for the portal with a 0/1 Subscribed column for portal
        /// user UserID, in a table named "Authors" ordered by last name and then first name. When
        /// allAuthors is false, only authors the user has an enabled subscription to are kept.
        /// </summary>
        public static DataSet GetAuthorsWithUserSubscription(int PortalID, int ModuleID, int UserID, bool allAuthors)
        {
            string ownerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            DataSet ds = new DataSet();

            using (SqlConnection con = QuasaRiaConnectionManager.GetDBConnection())
            {
                // DISTINCT collapses rows that the joins would otherwise repeat for the same
                // author and subscription state.
                SqlCommand cmd = new SqlCommand(@"SELECT DISTINCT ap.AuthorProfileID,u.UserID,ap.AllowEmailSubscription,u.PortalID,u.Email,u.FirstName,u.LastName,ap.[Description],ap.ImageURL,CASE WHEN asu.[Enabled] = 1 THEN 1 ELSE 0 END AS [Subscribed] FROM " + ownerAndQualifier + @"LanraVexNews_AuthorProfile ap
               LEFT JOIN " + ownerAndQualifier + @"Users u ON ap.UserID = u.UserID
               LEFT JOIN " + ownerAndQualifier + @"LanraVexNews_Subs_Users su ON su.DNNUserID = @UserID AND su.PortalID = @PortalID" + (allAuthors ? "" : @"
               INNER JOIN " + ownerAndQualifier + @"LanraVexNews_Subs_AuthorSubUsers sasu ON ap.AuthorProfileID = sasu.AuthorProfileID AND sasu.SubscribedUserId = su.Id") + @"
               LEFT JOIN " + ownerAndQualifier + @"LanraVexNews_Subs_AuthorSubUsers asu ON ap.AuthorProfileID = asu.AuthorProfileID AND asu.SubscribedUserId = su.Id
               WHERE u.PortalID = @PortalID AND ap.Active = 1" + (allAuthors ? "" : " AND sasu.[Enabled] = 1")
               + @" ORDER BY u.LastName,u.FirstName", con);

                cmd.Parameters.Add("PortalID", SqlDbType.Int).Value = PortalID;
                cmd.Parameters.Add("UserID", SqlDbType.Int).Value = UserID;
                cmd.Parameters.Add("ModuleID", SqlDbType.Int).Value = ModuleID;

                SqlDataAdapter adp = new SqlDataAdapter(cmd);
                adp.Fill(ds, "Authors");

                cmd.Dispose();
            }

            return ds;
        }

        /// <summary>
        /// Enable-or-insert for an author subscription, keyed by AuthorProfileId and subscriber Id,
        /// so each pair has at most one row created through this path.
        /// </summary>
        public static void InsertOrEnableAuthorSubscrptionByUser(int AuthorProfileID, int SubscribedUserId)
        {
            string ownerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            using (SqlConnection con = QuasaRiaConnectionManager.GetDBConnection()) {
                SqlCommand cmd = new SqlCommand(@"IF EXISTS(SELECT 1 FROM " + ownerAndQualifier + @"LanraVexNews_Subs_AuthorSubUsers WHERE AuthorProfileId = @AuthorProfileId AND SubscribedUserId = @SubscribedUserId)
                     UPDATE " + ownerAndQualifier + @"LanraVexNews_Subs_AuthorSubUsers SET [Enabled] = 1 WHERE AuthorProfileId = @AuthorProfileId AND SubscribedUserId = @SubscribedUserId
                ELSE
                    INSERT INTO " + ownerAndQualifier + @"LanraVexNews_Subs_AuthorSubUsers (AuthorProfileId,SubscribedUserId,[Enabled])
                    VALUES (@AuthorProfileId,@SubscribedUserId,1)", con);

                cmd.Parameters.Add("AuthorProfileId", SqlDbType.Int).Value = AuthorProfileID;
                cmd.Parameters.Add("SubscribedUserId", SqlDbType.Int).Value = SubscribedUserId;

                cmd.ExecuteNonQuery();

                cmd.Dispose();
            }
        }

        /// <summary>
        /// Clears Enabled for the author subscription; like the other disable methods it does
        /// nothing when no row exists for the pair.
        /// </summary>
        public static void DisableAuthorSubscrptionByUser(int AuthorProfileID, int SubscribedUserId)
        {
            string ownerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            using (SqlConnection con = QuasaRiaConnectionManager.GetDBConnection()) {
                SqlCommand cmd = new SqlCommand(@"UPDATE " + ownerAndQualifier + @"LanraVexNews_Subs_AuthorSubUsers SET [Enabled] = 0 WHERE AuthorProfileId =@AuthorProfileId AND SubscribedUserId =@SubscribedUserId", con);

                cmd.Parameters.Add("AuthorProfileId", SqlDbType.Int).Value = AuthorProfileID;
                cmd.Parameters.Add("SubscribedUserId", SqlDbType.Int).Value = SubscribedUserId;

                cmd.ExecuteNonQuery();

                cmd.Dispose();
            }
        }
    }
}
