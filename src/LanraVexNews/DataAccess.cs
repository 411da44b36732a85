/*
 * Static data-access helpers for the news module, running inline SQL against the platform
 * database. Each database method gets a connection from QuasaRiaConnectionManager and prefixes
 * every table name with GetOwnerAndQualifier. It binds its parameters as typed SqlParameters, then
 * disposes the command and connection before returning. The methods share no state apart from the
 * UseCache field, so they can be called in any order. They cover event-log output, key/value
 * settings with a change history, role and user permission lookups, per-locale article text, and
 * switching an article's published flag.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Web;
using System.Web.Caching;
using DotNetNuke.Services.Log.EventLog;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Modules;
using System.Data;

namespace EvriRen.Modules.LanraVexNews
{
    /// <summary>
    /// This class is used for Data Aceess Layer
    /// </summary>
    public static partial class DataAccess
    {
        /// <summary>
        /// Static, so one value is shared by every caller in the application domain; it starts as
        /// false until something assigns it.
        /// </summary>
        public static bool UseCache;

        #region  CommonFunctions

        /// <summary>
        /// This is used for Logging Exceptions
        /// </summary>
        public static void LogException(Exception excp, string Odakle, int UserId, PortalSettings PortSet)
        {
            EventLogController objEventLog = new EventLogController();
            // The body joins the exception's message, inner exception, source and stack trace with
            // "--". A null InnerException contributes an empty string, so the separators still
            // appear. The entry is written as a host alert, with Odakle appended to the title to
            // show where the failure came from.
            objEventLog.AddLog("LanraVexNews - Exception error => " + Odakle, excp.Message + "--" + excp.InnerException + "--" + excp.Source + "--" + excp.StackTrace, EventLogController.EventLogType.HOST_ALERT);
        }

        /// <summary>
        /// This is used for Loging Msgs
        /// </summary>
        public static void LogMessage(string Messg, string Odakle, int UserId, int modID, PortalSettings PortSet)
        {
            EventLogController objEventLog = new EventLogController();
            // The title carries both Odakle and the module ID, and the body is prefixed with
            // "Msg=". For example, Odakle "Edit" and modID 42 give the title "LanraVexNews -
            // Message => Edit, ModuleID => 42".
            objEventLog.AddLog("LanraVexNews - Message => " + Odakle + ", ModuleID => " + modID, "Msg=" + Messg, EventLogController.EventLogType.HOST_ALERT);
        }       
        #endregion
        #region SettingsData

        /// <summary>
        /// Upserts one row of the settings table keyed by EntryID and also appends an audit row to
        /// the settings history table.
        /// </summary>
        public static void InsertUpdateSettingsData(int EntryID, string Value)
        {
            string sOwner = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            using (SqlConnection myConnection = QuasaRiaConnectionManager.GetDBConnection())
            {
                // The batch inserts the row if no row has that ID and updates its Value otherwise.
                // The history INSERT sits after the IF/ELSE, so every call logs a history row with
                // the server time, whether it inserted or updated.
                SqlCommand myCommand = new SqlCommand("IF NOT EXISTS (SELECT ID FROM " + sOwner + "LanraVexNewsSettings WHERE ID = @EntryID) " +
                         "INSERT INTO " + sOwner + "LanraVexNewsSettings (ID,Value) VALUES (@EntryID,@Value); " +
                         "ELSE UPDATE " + sOwner + "LanraVexNewsSettings SET Value = @Value WHERE ID=@EntryID; " +
                         "INSERT INTO " + sOwner + "LanraVexNewsSettingsHistory (Date_Changed,ID,Value) VALUES (GETDATE(),@EntryID,@Value);", myConnection);
                try
                {
                    myCommand.Parameters.Add("@EntryID", SqlDbType.Int).Value = EntryID;             
                    // A size of -1 maps the parameter to nvarchar(max), so values are not
                    // truncated to a fixed length.
                    myCommand.Parameters.Add("@Value", SqlDbType.NVarChar,-1).Value = Value;
                    myCommand.ExecuteNonQuery();
                }
                finally
                {
                    // The command is not in a using block, so it is disposed here; the outer using
                    // still closes the connection after this runs.
                    if (myCommand != null)
                        myCommand.Dispose();
                }
            }          
        }

        /// <summary>
        /// Reports whether a settings row with this ID exists.
        /// </summary>
        public static bool CheckForSettingsData(int EntryID)
        {
            bool returnValue = false;
            using (SqlConnection myConnection = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand myCommand = new SqlCommand("SELECT COUNT(ID) FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexNewsSettings WHERE ID=@EntryID", myConnection))
                {
                    myCommand.Parameters.Add("@EntryID", SqlDbType.Int).Value = EntryID;
                    // COUNT returns an int, so the direct cast works. The result is true only when
                    // the count is exactly 1; zero rows gives false, and so would two rows with
                    // the same ID.
                    returnValue = (int)myCommand.ExecuteScalar() == 1;
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Returns the stored Value for the setting, or an empty string.
        /// </summary>
        public static string SelectSettingsData(int EntryID)
        {
            string returnValue = string.Empty;
            using (SqlConnection myConnection = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand myCommand = new SqlCommand("SELECT Value FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexNewsSettings WHERE ID=@EntryID;", myConnection))
                {
                    myCommand.Parameters.Add("@EntryID", SqlDbType.Int).Value = EntryID;
                    // ExecuteScalar returns null when no row matches and DBNull when Value is
                    // NULL. Convert.ToString turns both into an empty string, so callers cannot
                    // tell a missing setting from an empty one.
                    returnValue = Convert.ToString(myCommand.ExecuteScalar());
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Reads the installation date and first-access value from the first row of the module's
        /// main table.
        /// </summary>
        public static string[] SelectInstallSettingsData()
        {
            // Both slots stay null unless a row exists and its InstallationDate is not NULL, so
            // callers should check element 0 for null before using either value.
            string[] returnValue = new string[2];

            using (SqlConnection myConnection = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand myCommand = new SqlCommand("SELECT InstallationDate,FirstAccess FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexNews;", myConnection))
                {
                    using (SqlDataReader myReader = myCommand.ExecuteReader(CommandBehavior.SingleRow))
                    {
                        if (myReader.HasRows)
                        {
                            myReader.Read();
                            // FirstAccess is read only when InstallationDate is present. If
                            // FirstAccess itself is NULL, Convert.ToString yields an empty string,
                            // not null.
                            if (myReader["InstallationDate"] != DBNull.Value)
                            {
                                returnValue[0] = Convert.ToString(myReader["InstallationDate"]);
                                returnValue[1] = Convert.ToString(myReader["FirstAccess"]);
                            }
                        }
                    }
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Reads the setting's Value and parses it as an integer.
        /// </summary>
        public static int GetSchedulerID(int EntryID)
        {
            int returnValue;     

            using (SqlConnection myConnection = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand myCommand = new SqlCommand("SELECT Value FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexNewsSettings WHERE ID=@EntryID;", myConnection))
                {
                    myCommand.Parameters.Add("@EntryID", SqlDbType.Int).Value = EntryID;
                    // If TryParse fails, returnValue is 0. A missing row ("") gives 0, a
                    // non-numeric value such as "abc" gives 0, and "17" gives 17.
                    int.TryParse(Convert.ToString(myCommand.ExecuteScalar()), out returnValue);
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Removes the settings row with this ID. Matching no row is not an error, and history rows
        /// are left untouched.
        /// </summary>
        public static void DeleteSettingsData(int EntryID)
        {
            using (SqlConnection myConnection = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand myCommand = new SqlCommand("DELETE " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexNewsSettings WHERE ID=@EntryID;", myConnection))
                {
                    myCommand.Parameters.Add("@EntryID", SqlDbType.Int).Value = EntryID;
                    myCommand.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Looks up the Version column of the platform's DesktopModules table for a module name.
        /// </summary>
        public static string SelectModuleVersion(string ModuleName)
        {
            string returnValue = string.Empty;
            using (SqlConnection myConnection = QuasaRiaConnectionManager.GetDBConnection())
            {
                // LIKE treats % and _ in ModuleName as wildcards. If several rows match,
                // ExecuteScalar returns the Version of the first row the server returns; no order
                // is specified. No match or a NULL version gives an empty string through
                // Convert.ToString.
                using (SqlCommand myCommand = new SqlCommand("SELECT Version FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + @"DesktopModules WHERE ModuleName LIKE @ModuleName", myConnection))
                {
                    myCommand.Parameters.Add("@ModuleName", SqlDbType.NVarChar, 128).Value = ModuleName;
                    returnValue = Convert.ToString(myCommand.ExecuteScalar());
                }
            }
            return returnValue;
        }
        #endregion
        #region Premissions
        /// <summary>
        /// Returns a DataSet with one table named "WithNames", holding RoleName and Value for role
        /// permissions of Type 1 under the given settings ID.
        /// </summary>
        public static DataSet GetRolePremissionsShowCategoryWithNames(int PremissionSettingsID)
        {
            string sOwner = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            DataSet dsPremissions = new DataSet();
            using (SqlConnection myConnection = QuasaRiaConnectionManager.GetDBConnection())
            {
                // The inner join drops permission rows whose RoleID has no matching role. Results
                // are sorted by Value descending, so the highest values come first.
                SqlCommand myCommand = new SqlCommand("SELECT r.RoleName, rp.Value FROM " + sOwner + "Roles AS r INNER JOIN " + sOwner +
                    "LanraVexNewsRolePremissions AS rp ON r.RoleID = rp.RoleID WHERE (rp.Type = 1) AND (rp.SettingsID = @PremissionSettingsID) ORDER BY rp.Value DESC", myConnection);
                try
                {
                    myCommand.Parameters.Add("@PremissionSettingsID", SqlDbType.Int).Value = PremissionSettingsID;
                    using (SqlDataAdapter da = new SqlDataAdapter(myCommand))
                    {
                        // Fill adds the table under the name "WithNames". A query with no matches
                        // still produces that table with zero rows, not an empty DataSet.
                        da.Fill(dsPremissions, "WithNames");
                    }
                }
                finally
                {
                    if (myCommand != null)
                        myCommand.Dispose();
                }
            }
            return dsPremissions;
        }

        /// <summary>
        /// Same query and result shape as the Type 1 role lookup, but filtered on Type 2; the two
        /// differ only in that value.
        /// </summary>
        public static DataSet GetRolePremissionsAddToCategoryWithNames(int PremissionSettingsID)
        {
            string sOwner = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            DataSet dsPremissions = new DataSet();
            using (SqlConnection myConnection = QuasaRiaConnectionManager.GetDBConnection())
            {
                SqlCommand myCommand = new SqlCommand("SELECT r.RoleName, rp.Value FROM " + sOwner + "Roles AS r INNER JOIN " + sOwner +
                    "LanraVexNewsRolePremissions AS rp ON r.RoleID = rp.RoleID WHERE (rp.Type = 2) AND (rp.SettingsID = @PremissionSettingsID) ORDER BY rp.Value DESC", myConnection);
                try
                {
                    myCommand.Parameters.Add("@PremissionSettingsID", SqlDbType.Int).Value = PremissionSettingsID;
                    using (SqlDataAdapter da = new SqlDataAdapter(myCommand))
                    {
                        da.Fill(dsPremissions, "WithNames");
                    }
                }
                finally
                {
                    if (myCommand != null)
                        myCommand.Dispose();
                }
            }
            return dsPremissions;
        }

        /// <summary>
        /// Returns a "WithNames" table of user DisplayName and Value for user permissions of Type 1
        /// under the settings ID.
        /// </summary>
        public static DataSet GetUserPremissionsShowCategoryWithNames(int PremissionSettingsID)
        {
            string sOwner = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            DataSet dsPremissions = new DataSet();
            using (SqlConnection myConnection = QuasaRiaConnectionManager.GetDBConnection())
            {
                // Unlike the role queries, rows are sorted by display name, not by Value.
                // Permission rows for user IDs missing from Users are dropped by the inner join.
                SqlCommand myCommand = new SqlCommand("SELECT u.DisplayName, up.Value FROM " + sOwner + "Users AS u INNER JOIN " + sOwner +
                    "LanraVexNewsUserPremissions AS up ON u.UserID = up.UserID WHERE (up.Type = 1) AND (up.SettingsID = @PremissionSettingsID) ORDER BY u.DisplayName", myConnection);
                try
                {
                    myCommand.Parameters.Add("@PremissionSettingsID", SqlDbType.Int).Value = PremissionSettingsID;
                    using (SqlDataAdapter da = new SqlDataAdapter(myCommand))
                    {
                        da.Fill(dsPremissions, "WithNames");
                    }
                }
                finally
                {
                    if (myCommand != null)
                        myCommand.Dispose();
                }
            }
            return dsPremissions;
        }

        /// <summary>
        /// Same as the Type 1 user lookup except that it filters on Type 2.
        /// </summary>
        public static DataSet GetUserPremissionsAddToCategoryWithNames(int PremissionSettingsID)
        {
            string sOwner = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            DataSet dsPremissions = new DataSet();
            using (SqlConnection myConnection = QuasaRiaConnectionManager.GetDBConnection())
            {
                SqlCommand myCommand = new SqlCommand("SELECT u.DisplayName, up.Value FROM " + sOwner + "Users AS u INNER JOIN " + sOwner +
                    "LanraVexNewsUserPremissions AS up ON u.UserID = up.UserID WHERE (up.Type = 2) AND (up.SettingsID = @PremissionSettingsID) ORDER BY u.DisplayName", myConnection);
                try
                {
                    myCommand.Parameters.Add("@PremissionSettingsID", SqlDbType.Int).Value = PremissionSettingsID;
                    using (SqlDataAdapter da = new SqlDataAdapter(myCommand))
                    {
                        da.Fill(dsPremissions, "WithNames");
                    }
                }
                finally
                {
                    if (myCommand != null)
                        myCommand.Dispose();
                }
            }
            return dsPremissions;
        }

        /// <summary>
        /// Deletes every user permission row for this settings ID, whatever its Type. Role
        /// permission rows are not touched.
        /// </summary>
        public static void DeleteUserPremissionsByPremissionID(int PremissionSettingsID)
        {        
            using (SqlConnection myConnection = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand myCommand = new SqlCommand("DELETE " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexNewsUserPremissions WHERE SettingsID=@PremissionSettingsID", myConnection))
                {
                    myCommand.Parameters.Add("@PremissionSettingsID", SqlDbType.Int).Value = PremissionSettingsID;
                    myCommand.ExecuteNonQuery();
                }
            }           
        }
        #endregion
        #region ArticleLocalization
        /// <summary>
        /// Loads one article's text for a single locale, or returns null when that article has no
        /// row for the locale code.
        /// </summary>
        public static ArticleLocalization GetArticleLocalization(int articleId, string localeCode)
        {
            ArticleLocalization articleLocalization = null;

            using (SqlConnection myConnection = QuasaRiaConnectionManager.GetDBConnection())
            {
                // The column list must match the reader lookups below. Adding a column here
                // without a matching assignment leaves it unread, and reading a name not selected
                // throws IndexOutOfRangeException.
                using (SqlCommand myCommand = new SqlCommand("SELECT [ArticleId], [LocaleCode], [LocaleString], [Title], [SubTitle], [Summary], [Article], [DetailType], [DetailTypeData], [TitleLink], [MetaDecription], [MetaKeywords], [MainImageTitle], [MainImageDescription], [ArticleData], [TitleTag] "+
                    "FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexNewsArticleLocalizations WHERE ArticleId=@ArticleId AND LocaleCode=@LocaleCode", myConnection))
                {
                    myCommand.Parameters.Add("@ArticleId", SqlDbType.Int).Value = articleId;
                    myCommand.Parameters.Add("@LocaleCode", SqlDbType.NVarChar,20).Value = localeCode;
                    using (SqlDataReader myReader = myCommand.ExecuteReader(CommandBehavior.SingleResult))
                    {
                        if (myReader.HasRows)
                        {                           
                            myReader.Read();
                            // Only the first row is read. A NULL string column becomes an empty
                            // string through Convert.ToString.
                            articleLocalization = new ArticleLocalization();
                            articleLocalization.ArticleId = Convert.ToInt32(myReader["ArticleId"]);
                            articleLocalization.LocaleCode = Convert.ToString(myReader["LocaleCode"]);
                            articleLocalization.LocaleString = Convert.ToString(myReader["LocaleString"]);
                            articleLocalization.Title = Convert.ToString(myReader["Title"]);
                            articleLocalization.SubTitle = Convert.ToString(myReader["SubTitle"]);
                            articleLocalization.Summary = Convert.ToString(myReader["Summary"]);
                            articleLocalization.Article = Convert.ToString(myReader["Article"]);
                            articleLocalization.DetailType = Convert.ToString(myReader["DetailType"]);
                            articleLocalization.DetailTypeData = Convert.ToString(myReader["DetailTypeData"]);
                            articleLocalization.TitleLink = Convert.ToString(myReader["TitleLink"]);
                            articleLocalization.MetaDecription = Convert.ToString(myReader["MetaDecription"]);
                            articleLocalization.MetaKeywords = Convert.ToString(myReader["MetaKeywords"]);
                            articleLocalization.MainImageTitle = Convert.ToString(myReader["MainImageTitle"]);
                            articleLocalization.MainImageDescription = Convert.ToString(myReader["MainImageDescription"]);
                            // The database column ArticleData feeds the CleanArticleData property;
                            // the names differ, so any change to either must keep this mapping.
                            articleLocalization.CleanArticleData = Convert.ToString(myReader["ArticleData"]);
                            articleLocalization.TitleTag = Convert.ToString(myReader["TitleTag"]);
                        }
                    }
                }
            }

            return articleLocalization;
        }

        /// <summary>
        /// Returns every locale row for the article, mapped field for field like the single-locale
        /// overload. An article with no localizations yields an empty list, never null.
        /// </summary>
        public static List<ArticleLocalization> GetArticleLocalization(int articleId)
        {
            List<ArticleLocalization> artLocals = new List<ArticleLocalization>();
            using (SqlConnection myConnection = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand myCommand = new SqlCommand("SELECT [ArticleId], [LocaleCode], [LocaleString], [Title], [SubTitle], [Summary], [Article], [DetailType], [DetailTypeData], [TitleLink], [MetaDecription], [MetaKeywords], [MainImageTitle], [MainImageDescription], [ArticleData], [TitleTag] " +
                    "FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexNewsArticleLocalizations WHERE ArticleId=@ArticleId", myConnection))
                {
                    myCommand.Parameters.Add("@ArticleId", SqlDbType.Int).Value = articleId;
                    using (SqlDataReader myReader = myCommand.ExecuteReader(CommandBehavior.SingleResult))
                    {
                        if (myReader.HasRows)
                        {
                            while (myReader.Read())
                            {
                                artLocals.Add(new ArticleLocalization()
                                {
                                    ArticleId = Convert.ToInt32(myReader["ArticleId"]),
                                    LocaleCode = Convert.ToString(myReader["LocaleCode"]),
                                    LocaleString = Convert.ToString(myReader["LocaleString"]),
                                    Title = Convert.ToString(myReader["Title"]),
                                    SubTitle = Convert.ToString(myReader["SubTitle"]),
                                    Summary = Convert.ToString(myReader["Summary"]),
                                    Article = Convert.ToString(myReader["Article"]),
                                    DetailType = Convert.ToString(myReader["DetailType"]),
                                    DetailTypeData = Convert.ToString(myReader["DetailTypeData"]),
                                    TitleLink = Convert.ToString(myReader["TitleLink"]),
                                    MetaDecription = Convert.ToString(myReader["MetaDecription"]),
                                    MetaKeywords = Convert.ToString(myReader["MetaKeywords"]),
                                    MainImageTitle = Convert.ToString(myReader["MainImageTitle"]),
                                    MainImageDescription = Convert.ToString(myReader["MainImageDescription"]),
                                    CleanArticleData = Convert.ToString(myReader["ArticleData"]),
                                    TitleTag = Convert.ToString(myReader["TitleTag"])
                                });
                            }
                        }
                    }
                }
            }

            return artLocals;
        }

        /// <summary>
        /// Collects the Article text of each localization of the article that contains a gallery
        /// token.
        /// </summary>
        public static List<string> GetLocalizedArticleTextWithGalleryToken(int articleId)
        {
            List<string> articleData = new List<string>();
            using (SqlConnection myConnection = QuasaRiaConnectionManager.GetDBConnection())
            {
                // CHARINDEX > 0 keeps only rows whose Article contains "{{gallery:". Rows with a
                // NULL Article fail that test and are skipped. Rows whose LocaleCode equals the
                // fixed literal in the WHERE clause are excluded.
                using (SqlCommand myCommand = new SqlCommand("SELECT [Article] FROM "+ QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexNewsArticleLocalizations WHERE ArticleId=@ArticleId AND LocaleCode<>'glb-170438' AND (CHARINDEX('{{gallery:', Article)>0)", myConnection))
                {
                    myCommand.Parameters.Add("@ArticleId", SqlDbType.Int).Value = articleId;
                    using (SqlDataReader myReader = myCommand.ExecuteReader(CommandBehavior.SingleResult))
                    {
                        if (myReader.HasRows)
                        {
                            while (myReader.Read())
                            {
                                articleData.Add(myReader["Article"].ToString());
                            }
                        }
                    }
                }
            }
            return articleData;
        }

        /// <summary>
        /// Deletes the article's row for one locale. Nothing happens if no row matches.
        /// </summary>
        public static void DeleteArticleLocalization(int articleId, string localeCode)
        {
            using (SqlConnection myConnection = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand myCommand = new SqlCommand("DELETE " + QuasaRiaConnectionManager.GetOwnerAndQualifier() +
                    "LanraVexNewsArticleLocalizations WHERE ArticleId=@ArticleId AND LocaleCode=@LocaleCode", myConnection))
                {
                    myCommand.Parameters.Add("@ArticleId", SqlDbType.Int).Value = articleId;
                    myCommand.Parameters.Add("@LocaleCode", SqlDbType.NVarChar, 20).Value = localeCode;
                    myCommand.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Maps each locale code of the article to its locale string.
        /// </summary>
        public static Dictionary<string, string> GetArticleLocalizedLanguages(int articleId)
        {
            Dictionary<string, string> localLangs = new Dictionary<string, string>();
            using (SqlConnection myConnection = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand myCommand = new SqlCommand("SELECT [LocaleCode], [LocaleString] FROM "+ QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexNewsArticleLocalizations WHERE ArticleId=@ArticleId", myConnection))
                {
                    myCommand.Parameters.Add("@ArticleId", SqlDbType.Int).Value = articleId;
                    using (SqlDataReader myReader = myCommand.ExecuteReader(CommandBehavior.SingleResult))
                    {
                        if (myReader.HasRows)
                        {
                            while (myReader.Read())
                            {
                                // Dictionary.Add throws ArgumentException if the same LocaleCode
                                // comes back twice for one article, so this relies on at most one
                                // row per article and locale.
                                localLangs.Add(myReader["LocaleCode"].ToString(), myReader["LocaleString"].ToString());
                            }
                        }
                    }
                }
            }
            return localLangs;
        }
        #endregion
        #region ArticlePublish
        /// <summary>
        /// Sets or toggles an article's IsPublished flag and returns the IsPublished and IsApproved
        /// values read before the change.
        /// </summary>
        public static ArticleStateInfo EditArticlePublishState(int ArticleID, bool? ForceState)
        {
            ArticleStateInfo artInfo = null;
            string sOwner = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            using (SqlConnection myConnection = QuasaRiaConnectionManager.GetDBConnection())
            {
                // The SELECT runs before the UPDATE in the same batch, so the values returned are
                // the pre-update state. With no force value, the CASE flips the flag: IsPublished
                // 0 becomes 1, and any other value becomes 0. When no row matches, RaisError at
                // severity 14 makes SqlClient report a SqlException to the caller.
                SqlCommand myCommand = new SqlCommand("SELECT [IsPublished], [IsApproved] FROM " + sOwner + "LanraVexNewsArticle WHERE ArticleId=@ArticleId; " +
                    "IF @@ROWCOUNT > 0 " +
                        "UPDATE " + sOwner + "LanraVexNewsArticle SET IsPublished = (CASE WHEN @PublishState IS NOT NULL THEN @PublishState WHEN IsPublished = 0 THEN 1 ELSE 0 END) WHERE ArticleId = @ArticleId " +
                    "ELSE RaisError('Entry not found', 14, -1)", myConnection);
                try
                {
                    myCommand.Parameters.Add("@ArticleId", SqlDbType.Int).Value = ArticleID;
                    // A null ForceState is sent as DBNull, which makes the CASE toggle. Passing
                    // true or false sets the flag to that value whatever it was; for example,
                    // false on an unpublished article leaves it at 0.
                    myCommand.Parameters.Add("@PublishState", SqlDbType.Bit).Value = ForceState.HasValue ? (object)ForceState.Value : DBNull.Value;
                    using (SqlDataReader myReader = myCommand.ExecuteReader(CommandBehavior.SingleRow))
                    {
                        if (myReader.HasRows)
                        {
                            artInfo = new ArticleStateInfo();
                            myReader.Read();
                            // Reading the old values lets the caller see what changed. With
                            // ForceState null and an old IsPublished of true, the article is now
                            // unpublished.
                            artInfo.IsPublished = Convert.ToBoolean(myReader["IsPublished"]);
                            artInfo.IsApproved = Convert.ToBoolean(myReader["IsApproved"]);
                        }
                    }
                }
                finally
                {
                    if (myCommand != null)
                        myCommand.Dispose();
                }
            }
            return artInfo;
        }
        #endregion
    }
}
