/*
 * Reads and writes author profiles, author groups and the links between them in SQL Server tables
 * that all share a prefix from QuasaRiaConnectionManager.GetOwnerAndQualifier(). Every method
 * opens its own connection from QuasaRiaConnectionManager.GetDBConnection(), runs one
 * parameterised SQL batch and maps the results into AuthorProfileMeta, AuthorProfileGroup or
 * AuthorGroup objects. Both upsert methods decide between insert and update inside a single batch
 * and return the row key. They swallow exceptions and return 0 on failure, while the other methods
 * let exceptions propagate. Image columns are handled by separate update and clear methods, so a
 * profile or group row has to exist before its image can be set.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Data;
using System.Data.SqlClient;

namespace EvriRen.Modules.LanraVexNews.Authors
{
    /// <summary>
    /// Static and stateless, with no fields. Methods depend on each other only through the rows
    /// they leave behind. For example, UpdateAuthorProfileImage changes nothing until
    /// InsertUpdateAuthorProfile has created the row for that user and portal. Table names are
    /// built by string concatenation from the owner and qualifier prefix, while every
    /// caller-supplied value goes in as a typed SqlParameter.
    /// </summary>
    public static class AuthorsDB
    {
        #region Authors
        /// <summary>
        /// Inserts or a new Author Profile in the database. If it alread exists it is instead updated
        /// </summary>
        /// <returns>AuthorProfile.AuthorProfileID</returns>
        public static int InsertUpdateAuthorProfile(AuthorProfile authorProfile)
        {
            // Stays 0 until ExecuteScalar succeeds. Because the catch block also returns 0,
            // callers must read 0 as "no key obtained".
            int insertedID = 0;

            try
            {
                // The prefix is read once into a local and reused across the batch text, so every
                // table name in the statement gets the same owner and qualifier.
                string owenerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
                using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // This is a single batch that inserts or updates, keyed on UserID and PortalID
                    // together. The insert branch returns the new key through SCOPE_IDENTITY().
                    // The update branch returns AuthorProfileID from a SELECT filtered on UserID
                    // and PortalID. ProfileImage is written only when inserting; the update branch leaves
                    // it unchanged, so images are set through UpdateAuthorProfileImage.
                    using (SqlCommand cmd = new SqlCommand("IF NOT EXISTS(SELECT * FROM " + owenerAndQualifier + "GarleRioAuthorProfile WHERE UserID = @UserID AND PortalID = @PortalID) BEGIN INSERT INTO " + QuasaRiaConnectionManager.GetOwnerAndQualifier() 
                            + "GarleRioAuthorProfile (PortalID, UserID, ProfileImage, ShortInfo, FullInfo, FacebookURL, TwitterURL, "
                            + "GooglePlusURL, LinkedInURL, Active,LinkType,AuthorURL,YouTubeURL,InstagramURL,WebsiteURL) "
                            + "VALUES (@PortalID, @UserID, @ProfileImage,@ShortInfo, @FullInfo, @FacebookURL, @TwitterURL, "
                            + "@GooglePlusURL, @LinkedInURL, @Active,@LinkType,@AuthorURL,@YouTubeURL,@InstagramURL,@WebsiteURL) SELECT SCOPE_IDENTITY() END ELSE BEGIN UPDATE " 
                            + owenerAndQualifier + "GarleRioAuthorProfile " +
                    "SET ShortInfo = @ShortInfo," +
                    "FullInfo = @FullInfo," +
                    "FacebookURL = @FacebookURL," +
                    "TwitterURL = @TwitterURL," +
                    "GooglePlusURL = @GooglePlusURL," +
                    "LinkedInURL = @LinkedInURL," +
                    "Active = @Active," +
                    "LinkType = @LinkType,"+
                    "AuthorURL = @AuthorURL," +
                    "YouTubeURL = @YouTubeURL," +
                    "InstagramURL = @InstagramURL," +
                    "WebsiteURL = @WebsiteURL " +
                    "WHERE UserID = @UserID AND PortalID = @PortalID " +
                    "SELECT AuthorProfileID FROM " + owenerAndQualifier + "GarleRioAuthorProfile WHERE UserID = @UserID AND PortalID = @PortalID END", conn))
                    {
                        cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = authorProfile.PortalID;
                        cmd.Parameters.Add("@UserID", SqlDbType.Int).Value = authorProfile.UserID;
                        cmd.Parameters.Add("@ShortInfo", SqlDbType.NVarChar, 4000).Value = authorProfile.ShortInfo;
                        cmd.Parameters.Add("@FullInfo", SqlDbType.NVarChar, 4000).Value = authorProfile.FullInfo;
                        // A null image becomes an empty string. New rows then store '', which is
                        // the same "no image" value that DeleteAuthorProfileImages writes.
                        cmd.Parameters.Add("@ProfileImage", SqlDbType.NVarChar, 1000).Value = authorProfile.ProfileImage == null? "": authorProfile.ProfileImage;
                        cmd.Parameters.Add("@FacebookURL", SqlDbType.NVarChar, 1000).Value = authorProfile.FacebookURL;
                        cmd.Parameters.Add("@TwitterURL", SqlDbType.NVarChar, 1000).Value = authorProfile.TwitterURL;
                        cmd.Parameters.Add("@GooglePlusURL", SqlDbType.NVarChar, 1000).Value = authorProfile.GooglePlusURL;
                        cmd.Parameters.Add("@LinkedInURL", SqlDbType.NVarChar, 1000).Value = authorProfile.LinkedInURL;
                        cmd.Parameters.Add("@Active", SqlDbType.Bit).Value = authorProfile.Active;
                        cmd.Parameters.Add("@LinkType", SqlDbType.Int).Value = authorProfile.LinkType;
                        // LinkType 0 forces AuthorURL to SQL NULL whatever the object holds. For
                        // example, LinkType 0 with AuthorURL "x" stores NULL, while LinkType 1
                        // stores "x". On read-back, Convert.ToString turns that NULL into "".
                        if (authorProfile.LinkType == 0)
                        {
                            cmd.Parameters.Add("@AuthorURL", SqlDbType.NVarChar, 1000).Value = DBNull.Value;        
                        }
                        else
	                    {
                            cmd.Parameters.Add("@AuthorURL", SqlDbType.NVarChar, 1000).Value = authorProfile.AuthorURL;
	                    }
                        
                        cmd.Parameters.Add("@YouTubeURL", SqlDbType.NVarChar, 1000).Value = authorProfile.YouTubeURL;
                        cmd.Parameters.Add("@InstagramURL", SqlDbType.NVarChar, 1000).Value = authorProfile.InstagramURL;
                        cmd.Parameters.Add("@WebsiteURL", SqlDbType.NVarChar, 1000).Value = authorProfile.WebsiteURL;
                        // ExecuteScalar takes the first column of the first row of the first
                        // result set. Neither the INSERT nor the UPDATE returns rows, so the
                        // trailing SELECT supplies the value. SCOPE_IDENTITY() comes back as a
                        // decimal, such as 42, and Convert.ToInt32 turns it into 42. The update
                        // branch returns the existing AuthorProfileID directly.
                        insertedID = Convert.ToInt32(cmd.ExecuteScalar());
                    }
                }
            }
            catch (Exception)
            {
                // Any failure, whether connection, SQL, or conversion of the scalar, ends here.
                // The exception is discarded and the caller only sees 0.
                return 0;
            }

            return insertedID;
        }
        /// <summary>
        /// Adds an AuthorProfile to an AuthorProfileGroup
        /// </summary>
        public static void AddProfileToGroup(int groupId, int authorProfileId)
        {
            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                // Adds one membership row linking a profile to a group. Nothing in this method
                // checks whether the pair already exists before inserting. Exceptions propagate to
                // the caller.
                using (SqlCommand cmd = new SqlCommand("INSERT INTO " + QuasaRiaConnectionManager.GetOwnerAndQualifier()
                            + "GarleRioAuthorProfileGroups (GroupID, AuthorProfileID, DateAdded) "
                            + "VALUES (@GroupID, @AuthorProfileID, @DateAdded)", conn))
                {
                    cmd.Parameters.Add("@GroupID", SqlDbType.Int).Value = groupId;
                    cmd.Parameters.Add("@AuthorProfileID", SqlDbType.Int).Value = authorProfileId;
                    // DateAdded is stamped with the server's current UTC time, not a value
                    // supplied by the caller.
                    cmd.Parameters.Add("@DateAdded", SqlDbType.DateTime).Value = DateTime.UtcNow;

                    cmd.ExecuteNonQuery();                   
                }
            }
        }

        /// <summary>
        /// Sets the image for the one profile matching both UserID and PortalID. If no such row
        /// exists, the UPDATE touches zero rows and nothing is reported, because the affected-row
        /// count is ignored.
        /// </summary>
        public static void UpdateAuthorProfileImage(int userId, string profileImage, int portalid)
        {
            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand cmd = new SqlCommand("UPDATE " + QuasaRiaConnectionManager.GetOwnerAndQualifier()
                            + "GarleRioAuthorProfile "
                            + "SET ProfileImage = @ProfileImage "
                            + "WHERE UserID = @UserID AND PortalID = @PortalID", conn))
                {
                    cmd.Parameters.Add("@UserID", SqlDbType.Int).Value = userId;
                    cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = portalid;
                    cmd.Parameters.Add("@ProfileImage", SqlDbType.NVarChar, 1000).Value = profileImage;
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Returns null when the user has no profile in the portal. Otherwise it returns one
        /// AuthorProfileMeta combining profile columns, one group's ID and name, and the user's
        /// name fields.
        /// </summary>
        public static AuthorProfileMeta GetAuthorProfileMeta(int portalId, int userId)
        {
            AuthorProfileMeta authorProfileMeta = null;

            string owenerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                // All three joins are LEFT JOINs, so a profile is still returned when it has no
                // group membership or no matching Users row. In that case the group and user
                // columns come back as NULL.
                SqlCommand cmd = new SqlCommand("SELECT AP.AuthorProfileID, AP.PortalID, AP.UserID, AP.ShortInfo, AP.FullInfo, AP.ProfileImage, AP.FacebookURL," +
                    "AP.TwitterURL, AP.GooglePlusURL, AP.LinkedInURL, AP.DateAdded, AP.Active, AP.ArticleCount, AP.LinkType, AP.AuthorURL," +
                    "AP.YouTubeURL, AP.InstagramURL, AP.WebsiteURL, GR.GroupID, GR.GroupName, USR.Username, USR.FirstName, USR.LastName " +
                    ", USR.DisplayName FROM " + owenerAndQualifier + "GarleRioAuthorProfile AP LEFT JOIN " + owenerAndQualifier + "GarleRioAuthorProfileGroups AP_GR ON AP_GR.AuthorProfileID = AP.AuthorProfileID " +
                    "LEFT JOIN " + owenerAndQualifier + "GarleRioAuthorProfileGroup GR ON GR.GroupID = AP_GR.GroupID " +
                    "LEFT JOIN " + owenerAndQualifier + "Users USR ON USR.UserID = AP.UserID WHERE AP.PortalId = @PortalID AND AP.UserID = @UserID", conn);
                // The command is not in a using block, so this try/finally is what disposes it
                // even when parameter setup or reading throws. The connection is still disposed by
                // the outer using.
                try
	            {	 
		            cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = portalId;
                    cmd.Parameters.Add("@UserID", SqlDbType.Int).Value = userId;

                    // SingleRow hints that only one row is wanted, and only one row is read. A
                    // profile with several membership rows therefore yields just one GroupID and
                    // GroupName, and no ORDER BY fixes which one.
                    using (SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.SingleRow))
                    {
                        // HasRows guards the single Read. Without it, an empty result would leave
                        // authorProfileMeta as null, which is the intended "not found" value.
                        if (dr.HasRows)
                        {
                            dr.Read();

                            // Convert.ToString maps DBNull to "", so text fields never come back
                            // null. Convert.ToInt32, ToDateTime, ToBoolean and ToByte throw on
                            // DBNull, so those columns must hold values, and LinkType must fit
                            // 0–255. GroupId is guarded explicitly because the LEFT JOIN yields
                            // NULL when there is no membership. The "GroupId" lookup still
                            // resolves the GroupID column because the reader falls back to a
                            // case-insensitive name match.
                            authorProfileMeta = new AuthorProfileMeta
                            {
                                AuthorProfileID = Convert.ToInt32(dr["AuthorProfileID"]),
                                PortalID = Convert.ToInt32(dr["PortalID"]),
                                UserID = Convert.ToInt32(dr["UserID"]),
                                ShortInfo = Convert.ToString(dr["ShortInfo"]),
                                FullInfo = Convert.ToString(dr["FullInfo"]),
                                ProfileImage = Convert.ToString(dr["ProfileImage"]),
                                FacebookURL = Convert.ToString(dr["FacebookURL"]),
                                TwitterURL = Convert.ToString(dr["TwitterURL"]),
                                GooglePlusURL = Convert.ToString(dr["GooglePlusURL"]),
                                LinkedInURL = Convert.ToString(dr["LinkedInURL"]),
                                DateAdded = Convert.ToDateTime(dr["DateAdded"]),
                                Active = Convert.ToBoolean(dr["Active"]),
                                ArticleCount = Convert.ToInt32(dr["ArticleCount"]),
                                LinkType = Convert.ToByte(dr["LinkType"]),
                                AuthorURL = Convert.ToString(dr["AuthorURL"]),
                                YouTubeURL = Convert.ToString(dr["YouTubeURL"]),
                                InstagramURL = Convert.ToString(dr["InstagramURL"]),
                                WebsiteURL = Convert.ToString(dr["WebsiteURL"]),
                                GroupId = dr["GroupId"] == DBNull.Value ? 0 : Convert.ToInt32(dr["GroupID"]),
                                GroupName= Convert.ToString(dr["GroupName"]),
                                Username = Convert.ToString(dr["Username"]),
                                FirstName = Convert.ToString(dr["FirstName"]),
                                LastName = Convert.ToString(dr["LastName"]),
                                DisplayName = Convert.ToString(dr["DisplayName"])
                            };

                        }
                    }
	            }
	            finally
	            {
		            if (cmd != null)
                     cmd.Dispose();
	            }
            }
            // Either null, when no row was found, or the populated object. Exceptions from the
            // query are not caught here.
            return authorProfileMeta;
        }

        /// <summary>
        /// Returns one page of a portal's profiles sorted by DisplayName, using a zero-based
        /// startRowIndex and a page size. It is meant to be paired with
        /// SelectTotalNumberAuthorsINportalODs for the total count.
        /// </summary>
        public static List<AuthorProfileMeta> GetAllAuthorProfilesInPortalODS(int PortalID, int maximumRows, int startRowIndex)
        {
            string owenerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            var  authorProfileList = new List<AuthorProfileMeta>();

            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                // ROW_NUMBER numbers the joined rows 1, 2, 3… in DisplayName order, and the outer
                // query keeps a numbered window. Profiles without a Users row have a NULL
                // DisplayName, which SQL Server sorts first in ascending order.
                SqlCommand cmd = new SqlCommand("SELECT * " + 
                     "FROM ( SELECT ROW_NUMBER() OVER (ORDER BY DisplayName) AS Row," +
                    "AP.AuthorProfileID, AP.PortalID, AP.UserID, AP.ShortInfo, AP.FullInfo, AP.ProfileImage, AP.FacebookURL," +
                    "AP.TwitterURL, AP.GooglePlusURL, AP.LinkedInURL, AP.DateAdded, AP.Active, AP.ArticleCount, AP.LinkType, AP.AuthorURL," +
                    "AP.YouTubeURL, AP.InstagramURL, AP.WebsiteURL, GR.GroupID, GR.GroupName, USR.Username, USR.FirstName, USR.LastName " +
                    ", USR.DisplayName FROM " + owenerAndQualifier + "GarleRioAuthorProfile AP LEFT JOIN " + owenerAndQualifier + "GarleRioAuthorProfileGroups AP_GR ON AP_GR.AuthorProfileID = AP.AuthorProfileID " +
                    "LEFT JOIN " + owenerAndQualifier + "GarleRioAuthorProfileGroup GR ON GR.GroupID = AP_GR.GroupID " +
                    "LEFT JOIN " + owenerAndQualifier + "Users USR ON USR.UserID = AP.UserID WHERE AP.PortalID = @PortalID)" +
                    "AS TEMP WHERE Row <= @maximumRows AND Row >= @startRowIndex " +
                    "ORDER BY DisplayName", conn);
                try
	            {	 
		            cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                    // The window limits are converted from zero-based start plus count to
                    // one-based inclusive row numbers. For example, startRowIndex 20 and
                    // maximumRows 10 give @startRowIndex 21 and @maximumRows 30, which selects
                    // rows 21 through 30, ten rows in all.
                    cmd.Parameters.Add("@maximumRows", SqlDbType.Int).Value = startRowIndex + maximumRows;
                    cmd.Parameters.Add("@startRowIndex", SqlDbType.Int).Value = startRowIndex + 1;

                    // One list item is built per joined row. A profile with two membership rows
                    // therefore produces two items, each carrying its own GroupId and GroupName.
                    // An empty window returns an empty list rather than null.
                    using (SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.SingleResult))
                    {
                        if (dr.HasRows)
                        {
                            while (dr.Read())
                            {
                                authorProfileList.Add(new AuthorProfileMeta
                                {
                                    AuthorProfileID = Convert.ToInt32(dr["AuthorProfileID"]),
                                    PortalID = Convert.ToInt32(dr["PortalID"]),
                                    UserID = Convert.ToInt32(dr["UserID"]),
                                    ShortInfo = Convert.ToString(dr["ShortInfo"]),
                                    FullInfo = Convert.ToString(dr["FullInfo"]),
                                    ProfileImage = Convert.ToString(dr["ProfileImage"]),
                                    FacebookURL = Convert.ToString(dr["FacebookURL"]),
                                    TwitterURL = Convert.ToString(dr["TwitterURL"]),
                                    GooglePlusURL = Convert.ToString(dr["GooglePlusURL"]),
                                    LinkedInURL = Convert.ToString(dr["LinkedInURL"]),
                                    DateAdded = Convert.ToDateTime(dr["DateAdded"]),
                                    Active = Convert.ToBoolean(dr["Active"]),
                                    ArticleCount = Convert.ToInt32(dr["ArticleCount"]),
                                    LinkType = Convert.ToByte(dr["LinkType"]),
                                    AuthorURL = Convert.ToString(dr["AuthorURL"]),
                                    YouTubeURL = Convert.ToString(dr["YouTubeURL"]),
                                    InstagramURL = Convert.ToString(dr["InstagramURL"]),
                                    WebsiteURL = Convert.ToString(dr["WebsiteURL"]),
                                    GroupId = dr["GroupId"] == DBNull.Value ? 0 : Convert.ToInt32(dr["GroupID"]),
                                    GroupName= Convert.ToString(dr["GroupName"]),
                                    Username = Convert.ToString(dr["Username"]),
                                    FirstName = Convert.ToString(dr["FirstName"]),
                                    LastName = Convert.ToString(dr["LastName"]),
                                    DisplayName = Convert.ToString(dr["DisplayName"])
                                });
                            }

                        }
                    }
	            }
	            finally
	            {
		            if (cmd != null)
                     cmd.Dispose();
	            }
            }
            // Always a non-null list, which may be empty.
            return authorProfileList;
        }

        /// <summary>
        /// Counts every profile row in the portal without any joins.
        /// </summary>
        public static int SelectTotalNumberAuthorsINportalODs(int PortalID, int maximumRows, int startRowIndex)
        {
            int totalRows = 0;

            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand cmd = new SqlCommand("SELECT    Count(AuthorProfileID) FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "GarleRioAuthorProfile  "+
                    "WHERE  (PortalID = @PortalID) ", conn))
                {
                    cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;

                    // COUNT returns an int and yields 0 for a portal with no profiles, never NULL,
                    // so the direct cast to int is valid.
                    totalRows = (int)cmd.ExecuteScalar();
                }
            }
            return totalRows;
        }

        /// <summary>
        /// Clears the image to '' for every profile this user has, in every portal, because there
        /// is no PortalID filter. Rows are kept and only ProfileImage changes.
        /// </summary>
        public static void DeleteAuthorProfileImages(int userId)
        {
            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand cmd = new SqlCommand("UPDATE " + QuasaRiaConnectionManager.GetOwnerAndQualifier()
                            + "GarleRioAuthorProfile "
                            + "SET ProfileImage = '' "
                            + "WHERE UserID = @UserID", conn))
                {
                    cmd.Parameters.Add("@UserID", SqlDbType.Int).Value = userId;
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// This deletes the user's profile in every portal and returns the number of rows removed,
        /// which is 0 when none existed. Membership rows in GarleRioAuthorProfileGroups are not
        /// touched here.
        /// </summary>
        public static int DeleteAuthorProfile(int UserID)
        {
            int rowsAffected = 0;
            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand cmd = new SqlCommand("DELETE FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier()
                            + "GarleRioAuthorProfile "
                            + "WHERE UserID = @UserID", conn))
                {
                    cmd.Parameters.Add("@UserID", SqlDbType.Int).Value = UserID;
                    rowsAffected = cmd.ExecuteNonQuery();
                }
            }
            return rowsAffected;
        }

        /// <summary>
        /// Reports whether a profile row exists for this exact user and portal pair. It uses the
        /// same key as the upsert's IF NOT EXISTS test.
        /// </summary>
        public static bool AuthorProfileExists(int UserID, int PortalID)
        {
           //returns true if the entry for Author Profile Exists

            bool AuthorProfileExists = false;

            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand cmd = new SqlCommand("SELECT CASE WHEN EXISTS (SELECT * FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier()
                            + "GarleRioAuthorProfile WHERE UserID = @UserID AND PortalID = @PortalID) "
                            + "THEN CAST(1 AS BIT) "
                            + "ELSE CAST(0 AS BIT) END", conn))
                {
                    cmd.Parameters.Add("@UserID", SqlDbType.Int).Value = UserID;
                    cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                    // The CASE returns a BIT, which arrives as a bool. Convert.ToInt32 maps true
                    // to 1, so the comparison yields true only when the row exists.
                    AuthorProfileExists = Convert.ToInt32(cmd.ExecuteScalar()) == 1;
                }
            }
            return AuthorProfileExists;

        }
        #endregion

        #region Groups
        /// <summary>
        /// Creates or updates a group, keyed on GroupID and PortalID together, and returns the
        /// group's ID. It returns 0 if anything throws.
        /// </summary>
        public static int InsertUpdateAuthorProfileGroup(AuthorProfileGroup authorProfileGroup)
        {
            int insertedID = 0;

            try
            {
                string owenerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
                using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // If no row matches the GroupID and PortalID pair, the batch inserts a new row
                    // and returns SCOPE_IDENTITY(); the supplied GroupID is not written. If a row
                    // matches, the batch updates that row and returns the GroupID. The update
                    // leaves Level, GroupImage, Parent and Position untouched. The insert never
                    // sets GroupImage, Parent or Position, so those start with whatever the table
                    // defaults to. Parent and Position are changed by
                    // ExchangeAuthorGroupPositions, and images are set by UpdateGroupProfileImage.
                    using (SqlCommand cmd = new SqlCommand("IF NOT EXISTS(SELECT * FROM " + owenerAndQualifier + "GarleRioAuthorProfileGroup WHERE GroupID = @GroupID AND PortalID = @PortalID) BEGIN INSERT INTO "
                            + QuasaRiaConnectionManager.GetOwnerAndQualifier()
                            + "GarleRioAuthorProfileGroup (PortalID, GroupName, GroupInfo, FacebookURL, TwitterURL, "
                            + "GooglePlusURL, LinkedInURL, Level,GroupContactEmail,LinkType,GroupURL,YouTubeURL,InstagramURL,WebsiteURL) "
                            + "VALUES (@PortalID, @GroupName, @GroupInfo, @FacebookURL, @TwitterURL, "
                            + "@GooglePlusURL, @LinkedInURL, @Level,@GroupContactEmail,@LinkType,@GroupURL,@YouTubeURL,@InstagramURL,@WebsiteURL) SELECT SCOPE_IDENTITY() END ELSE BEGIN UPDATE "
                            + owenerAndQualifier + "GarleRioAuthorProfileGroup " +
                    "SET GroupName = @GroupName," +
                    "GroupInfo = @GroupInfo," +
                    "FacebookURL = @FacebookURL," +
                    "TwitterURL = @TwitterURL," +
                    "GooglePlusURL = @GooglePlusURL," +
                    "LinkedInURL = @LinkedInURL," +
                    "GroupContactEmail = @GroupContactEmail," +
                    "LinkType = @LinkType,"+
                    "GroupURL = @GroupURL," +
                    "YouTubeURL = @YouTubeURL," +
                    "InstagramURL = @InstagramURL," +
                    "WebsiteURL = @WebsiteURL " +                    
                    "WHERE GroupID = @GroupID AND PortalID = @PortalID " +
                    "SELECT GroupID FROM " + owenerAndQualifier + "GarleRioAuthorProfileGroup WHERE GroupID = @GroupID END", conn))
                    {
                        // Only the GroupID and PortalID pair decides the branch. Passing a GroupID
                        // that is absent in this portal creates a new group with a new key.
                        cmd.Parameters.Add("@GroupID", SqlDbType.Int).Value = authorProfileGroup.GroupID;
                        cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = authorProfileGroup.PortalID;
                        cmd.Parameters.Add("@GroupName", SqlDbType.NVarChar, 4000).Value = authorProfileGroup.GroupName;
                        cmd.Parameters.Add("@GroupInfo", SqlDbType.NVarChar, 4000).Value = authorProfileGroup.GroupInfo;
                        
                        cmd.Parameters.Add("@FacebookURL", SqlDbType.NVarChar, 1000).Value = authorProfileGroup.FacebookURL;
                        cmd.Parameters.Add("@TwitterURL", SqlDbType.NVarChar, 1000).Value = authorProfileGroup.TwitterURL;
                        cmd.Parameters.Add("@GooglePlusURL", SqlDbType.NVarChar, 1000).Value = authorProfileGroup.GooglePlusURL;
                        cmd.Parameters.Add("@LinkedInURL", SqlDbType.NVarChar, 1000).Value = authorProfileGroup.LinkedInURL;
                        // @Level is used only by the INSERT branch, so changing Level on an
                        // existing group through this method has no effect.
                        cmd.Parameters.Add("@Level", SqlDbType.Int).Value = authorProfileGroup.Level;
                        cmd.Parameters.Add("@GroupContactEmail", SqlDbType.NVarChar, 100).Value = authorProfileGroup.GroupContactEmail;
                        cmd.Parameters.Add("@LinkType", SqlDbType.Int).Value = authorProfileGroup.LinkType;
                        // Same rule as for profiles: LinkType 0 stores NULL in GroupURL, and any
                        // other LinkType stores the supplied URL.
                        if (authorProfileGroup.LinkType == 0)
                        {
                            cmd.Parameters.Add("@GroupURL", SqlDbType.NVarChar, 1000).Value = DBNull.Value;
                        }
                        else
                        {
                            cmd.Parameters.Add("@GroupURL", SqlDbType.NVarChar, 1000).Value = authorProfileGroup.GroupURL;
                        }
                        cmd.Parameters.Add("@YouTubeURL", SqlDbType.NVarChar, 1000).Value = authorProfileGroup.YouTubeURL;
                        cmd.Parameters.Add("@InstagramURL", SqlDbType.NVarChar, 1000).Value = authorProfileGroup.InstagramURL;
                        cmd.Parameters.Add("@WebsiteURL", SqlDbType.NVarChar, 1000).Value = authorProfileGroup.WebsiteURL;

                        // The insert branch's decimal identity and the update branch's int GroupID
                        // both go through Convert.ToInt32.
                        insertedID = Convert.ToInt32(cmd.ExecuteScalar());
                    }
                }
            }
            catch(Exception)
            {
                // Every failure collapses to 0 with the exception discarded, matching
                // InsertUpdateAuthorProfile.
                return 0;
            }

            return insertedID;
        }

        /// <summary>
        /// Returns only ID and name pairs for a portal's groups, in no defined order since there is
        /// no ORDER BY. A portal with no groups yields an empty list.
        /// </summary>
        public static List<AuthorGroup> GetAllProfileGroupsInPortal(int portalId)
        {
            var authorGroups = new List<AuthorGroup>();

            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand cmd = new SqlCommand("SELECT GroupID, GroupName FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier()
                            + "GarleRioAuthorProfileGroup "
                            + "WHERE PortalID = @PortalID", conn))
                {
                    cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = portalId;

                    using (SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.SingleResult))
                    {
                        if (dr.HasRows)
                        {
                            while(dr.Read())
                            {
                                // Unlike the Convert calls elsewhere, these direct casts throw
                                // InvalidCastException if GroupID or GroupName is NULL.
                                authorGroups.Add(new AuthorGroup
                                {
                                    GroupID = (int)dr["GroupID"],
                                    GroupName = (string)dr["GroupName"]
                                });
                            }
                        }    
                    }                        
                }
            }
            return authorGroups;
        }

        /// <summary>
        /// Removes all of one profile's membership rows in GarleRioAuthorProfileGroups. The profile
        /// and the groups themselves remain.
        /// </summary>
        public static void DeleteAuthorProfileGroups(int authorProfileId)
        {
            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand cmd = new SqlCommand("DELETE FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier()
                            + "GarleRioAuthorProfileGroups "
                            + "WHERE AuthorProfileID = @AuthorProfileID", conn))
                {
                    cmd.Parameters.Add("@AuthorProfileID", SqlDbType.Int).Value = authorProfileId;
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Sets GroupImage by GroupID alone, without a portal filter. A non-existent GroupID
        /// updates nothing and raises no error.
        /// </summary>
        public static void UpdateGroupProfileImage(int groupId, string groupImage)
        {
            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand cmd = new SqlCommand("UPDATE " + QuasaRiaConnectionManager.GetOwnerAndQualifier()
                            + "GarleRioAuthorProfileGroup "
                            + "SET GroupImage = @GroupImage "
                            + "WHERE GroupID = @GroupID", conn))
                {
                    cmd.Parameters.Add("@GroupID", SqlDbType.Int).Value = groupId;
                    cmd.Parameters.Add("@GroupImage", SqlDbType.NVarChar, 1000).Value = groupImage;
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Loads every column of one group, or returns null when no row has that GroupID.
        /// </summary>
        public static AuthorProfileGroup GetAuthorProfileGroup(int groupID)
        {
            AuthorProfileGroup authorProfileGroup = null;

            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand cmd = new SqlCommand("SELECT * FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier()
                            + "GarleRioAuthorProfileGroup "
                            + "WHERE GroupID = @GroupID", conn))
                {
                    cmd.Parameters.Add("@GroupID", SqlDbType.Int).Value = groupID;

                    using (SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.SingleRow))
                    {
                        if(dr.HasRows)
                        {
                            dr.Read();

                            // Parent is the only nullable field mapped here and becomes null for a
                            // NULL column. Level, Position and LinkType must be non-null, and
                            // LinkType must fit in a byte, or the Convert calls throw.
                            authorProfileGroup = new AuthorProfileGroup
                            {
                                PortalID = Convert.ToInt32(dr["PortalID"]),
                                GroupID =  Convert.ToInt32(dr["GroupID"]),
                                GroupName = Convert.ToString(dr["GroupName"]),
                                GroupInfo = Convert.ToString(dr["GroupInfo"]),
                                GroupImage = Convert.ToString(dr["GroupImage"]),
                                FacebookURL = Convert.ToString(dr["FacebookURL"]),
                                TwitterURL = Convert.ToString(dr["TwitterURL"]),
                                GooglePlusURL = Convert.ToString(dr["GooglePlusURL"]),
                                LinkedInURL = Convert.ToString(dr["LinkedInURL"]),
                                Parent = dr["Parent"] != DBNull.Value ? (int?)Convert.ToInt32(dr["Parent"]) : null,
                                Level = Convert.ToInt32(dr["Level"]),
                                Position = Convert.ToInt32(dr["Position"]),
                                GroupContactEmail = Convert.ToString(dr["GroupContactEmail"]),
                                LinkType = Convert.ToByte(dr["LinkType"]),
                                GroupURL = Convert.ToString(dr["GroupURL"]),
                                YouTubeURL = Convert.ToString(dr["YouTubeURL"]),
                                InstagramURL = Convert.ToString(dr["InstagramURL"]),
                                WebsiteURL = Convert.ToString(dr["WebsiteURL"])
                            };
                        }
                    }
                }
            }
            return authorProfileGroup;
        }

        /// <summary>
        /// Resets GroupImage to '' for the given GroupID and returns how many rows changed. A
        /// result of 0 means no such group.
        /// </summary>
        public static int DeleteAuthorGroupProfileImages(int groupId)
        {
            int rowsAffected = 0;
            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand cmd = new SqlCommand("UPDATE " + QuasaRiaConnectionManager.GetOwnerAndQualifier()
                            + "GarleRioAuthorProfileGroup "
                            + "SET GroupImage = '' "
                            + "WHERE GroupID = @GroupID", conn))
                {
                    cmd.Parameters.Add("@GroupID", SqlDbType.Int).Value = groupId;
                    rowsAffected = cmd.ExecuteNonQuery();
                }
            }
            return rowsAffected;
        }

        /// <summary>
        /// Same mapping as GetAuthorProfileGroup, but for every group in the portal. Without an
        /// ORDER BY, the list order is whatever SQL Server returns.
        /// </summary>
        public static List<AuthorProfileGroup> GetAllAuthorProfileGroupsInPortal(int portalId)
        {
            var authorGroups = new List<AuthorProfileGroup>();

            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand cmd = new SqlCommand("SELECT * FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier()
                            + "GarleRioAuthorProfileGroup "
                            + "WHERE PortalID = @PortalID", conn))
                {
                    cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = portalId;

                    using (SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.SingleResult))
                    {
                        if (dr.HasRows)
                        {
                            while (dr.Read())
                            {
                                authorGroups.Add(new AuthorProfileGroup
                                {
                                    PortalID = Convert.ToInt32(dr["PortalID"]),
                                    GroupID = Convert.ToInt32(dr["GroupID"]),
                                    GroupName = Convert.ToString(dr["GroupName"]),
                                    GroupInfo = Convert.ToString(dr["GroupInfo"]),
                                    GroupImage = Convert.ToString(dr["GroupImage"]),
                                    FacebookURL = Convert.ToString(dr["FacebookURL"]),
                                    TwitterURL = Convert.ToString(dr["TwitterURL"]),
                                    GooglePlusURL = Convert.ToString(dr["GooglePlusURL"]),
                                    LinkedInURL = Convert.ToString(dr["LinkedInURL"]),
                                    Parent = dr["Parent"] != DBNull.Value ? (int?)Convert.ToInt32(dr["Parent"]) : null,
                                    Level = Convert.ToInt32(dr["Level"]),
                                    Position = Convert.ToInt32(dr["Position"]),
                                    GroupContactEmail = Convert.ToString(dr["GroupContactEmail"]),
                                    LinkType = Convert.ToByte(dr["LinkType"]),
                                    GroupURL = Convert.ToString(dr["GroupURL"]),
                                    YouTubeURL = Convert.ToString(dr["YouTubeURL"]),
                                    InstagramURL = Convert.ToString(dr["InstagramURL"]),
                                    WebsiteURL = Convert.ToString(dr["WebsiteURL"])
                                });
                            }
                        }
                    }
                }
            }
            return authorGroups;
        }

        public static void ExchangeAuthorGroupPositions(int portalId, int groupId, int comandType)
        {
            string owenerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                // The adjacent sibling is taken with TOP 1 and ORDER BY; the fallback SELECT @var =
                // ... with no ORDER BY leaves the chosen row unspecified when several match.
                // Parent = @currParent never matches a NULL Parent, so a group with no Parent finds
                // no sibling and @newPosition stays 0.
                SqlCommand cmd = new SqlCommand("DECLARE @currPosition INT, @currParent INT, @newPosition INT, @newParent INT, @currLevel INT, @newLevel INT "
                        + "SET @newPosition = 0 SELECT @currPosition = Position, @currParent=Parent,@currLevel=Level "
                        + "FROM " + owenerAndQualifier + "GarleRioAuthorProfileGroup WHERE GroupID = @GroupID IF @CommandType = 0 BEGIN "
                        + "SELECT TOP 1 @newPosition=Position, @newParent=Parent, @newLevel=Level FROM "
                        + owenerAndQualifier +  "GarleRioAuthorProfileGroup "
                        + "WHERE Position < @currPosition AND Parent = @currParent AND PortalID = @PortalID ORDER BY Position DESC IF @newPosition = 0 BEGIN SELECT @newPosition=Position, "
                        + "@newParent=Parent, @newLevel=Level FROM " + owenerAndQualifier + "GarleRioAuthorProfileGroup "
                        + "WHERE Parent = @currParent AND PortalID = @PortalID END END ELSE BEGIN SELECT TOP 1 @newPosition=Position,"
                        + "@newParent=Parent, @newLevel=Level FROM " + owenerAndQualifier + "GarleRioAuthorProfileGroup "
                        + "WHERE Position > @currPosition AND Parent = @currParent AND PortalID = @PortalID ORDER BY Position IF @newPosition = 0 "
                        + "BEGIN SELECT @newPosition=Position,@newParent=Parent, @newLevel=Level FROM "
                        + owenerAndQualifier + "GarleRioAuthorProfileGroup "
                        + "WHERE Parent = @currParent AND PortalID = @PortalID END END IF @newPosition > 0 "
                        + "BEGIN UPDATE " + owenerAndQualifier + "GarleRioAuthorProfileGroup "
                        + "SET Position = @newPosition, Parent = @newParent WHERE GroupID = @GroupID "
                        + "UPDATE " + owenerAndQualifier + "GarleRioAuthorProfileGroup "
                        + "SET Position = @currPosition, Parent = @currParent WHERE Position = @newPosition AND GroupID <> @GroupID AND PortalID = @PortalID "
                        + "END ELSE BEGIN IF @CommandType = 1 BEGIN UPDATE " + owenerAndQualifier + "GarleRioAuthorProfileGroup "
                        + "SET Parent=@currParent,Level=@currLevel WHERE GroupID = @GroupID END ELSE "
                        + "BEGIN IF @CommandType = 0 BEGIN SET @newLevel = @currLevel - 1 "
                        + "END ELSE BEGIN SET @newLevel = @currLevel END "
                        + "UPDATE " + owenerAndQualifier + "GarleRioAuthorProfileGroup SET Parent=@currParent,Level=@newLevel "
                        + "WHERE GroupID = @GroupID END END ", conn);
                // @newPosition is SET to 0 first because a SELECT @var = … that matches no rows
                // leaves the variable unchanged. Zero is therefore the "no neighbour" marker. A
                // sibling whose Position is 0 or below is treated the same as no sibling.
                try
	            {	 
		            cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = portalId;
                    cmd.Parameters.Add("@GroupID", SqlDbType.Int).Value = groupId;
                    // 0 looks toward lower Positions, and any other value looks toward higher
                    // ones. When no neighbour is found, 1 rewrites Parent and Level with their
                    // current values, and 0 lowers Level by one, for example from 3 to 2. Any
                    // other value sets Level to the current Level.
                    cmd.Parameters.Add("@CommandType", SqlDbType.Int).Value = comandType;
                    cmd.ExecuteNonQuery();                   
	            }
	            finally
	            {
		            if (cmd != null)
                     cmd.Dispose();
	            }
            }
        }

        /// <summary>
        /// Deletes the group row by GroupID. Membership rows that reference it and groups whose
        /// Parent points to it are not touched by this statement.
        /// </summary>
        public static int DeleteProfileGroup(int groupId)
        {
            int rowsAffected;
            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand cmd = new SqlCommand("DELETE FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier()
                            + "GarleRioAuthorProfileGroup "
                            + "WHERE GroupID = @GroupID", conn))
                {
                    cmd.Parameters.Add("@GroupID", SqlDbType.Int).Value = groupId;
                    // ExecuteNonQuery's count is returned as-is. 0 means no group had that ID.
                    rowsAffected = cmd.ExecuteNonQuery();
                }
            }
            return rowsAffected;
        }
        #endregion
    }
}
