/*
 * Reads and writes article state and related rows for the news module through ADO.NET against SQL
 * Server: publish, approve, feature and new-published flags, publish and expire dates, view
 * counts, ratings and votes, the per-portal character replacement list, author groups, category
 * counts, tag relations and single comments. Each method opens its own connection from
 * QuasaRiaConnectionManager and prefixes each table or procedure name with GetOwnerAndQualifier.
 * Every value is sent as a typed parameter, except the comma-separated article ID lists, which
 * ToSafeIdList reduces to integers before they are put into the SQL text. The two moderation
 * methods, AddArticleToCategory and DeleteAllArticleTags log exceptions and return a default,
 * while the other methods let database errors reach the caller.
 */
namespace EvriRen.Modules.LanraVexNews
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Globalization;
    using DotNetNuke.Common.Utilities;
    using DotNetNuke.Entities.Portals;

    /// <summary>
    /// This class implements direct access to SQL methods to get News list
    /// </summary>
    public static partial class DataAccess
    {
        /// <summary>
        /// Moderates change publish state
        /// </summary>
        /// <param name="moderatePublished">The moderate publish parameters.</param>
        /// <returns>The result returned by the stored procedure.</returns>
        public static byte EditArticlePublishState(ModeratePublished moderatePublished)
        {
            // Stays 0 when the procedure call throws, so callers cannot tell a failure from a
            // result of 0.
            byte intResult = 0;

            try
            {
                // Create a connection
                using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // Create the command and set its properties
                    using (SqlCommand command = new SqlCommand(string.Concat(QuasaRiaConnectionManager.GetOwnerAndQualifier(), "[QuasaRia_mgmt_ModeratePublished]"), connection))
                    {
                        // The command text is only the qualified procedure name, so the type must
                        // be StoredProcedure for SQL Server to run it rather than parse it as a
                        // batch.
                        command.CommandType = CommandType.StoredProcedure;

                        // These four parameters are always sent; the permission flags below are
                        // sent only in some cases.
                        command.Parameters.Add("@PortalID", SqlDbType.Int).Value = moderatePublished.PortalID;
                        command.Parameters.Add("@CurrentUserID", SqlDbType.Int).Value = moderatePublished.UserID;
                        command.Parameters.Add("@ArticleID", SqlDbType.Int).Value = moderatePublished.ArticleID;
                        command.Parameters.Add("@NewsModuleID", SqlDbType.Int).Value = moderatePublished.NewsModuleID;

                        // Each permission flag is added only when it is true, so a false flag is
                        // not passed at all and the procedure gets no value from this code for it.
                        if (moderatePublished.Perm_EditAllCategores)
                        {
                            command.Parameters.Add("@_Perm_EditAllCategores", SqlDbType.Bit).Value = moderatePublished.Perm_EditAllCategores;
                        }

                        if (moderatePublished.AdminOrSuperUser)
                        {
                            command.Parameters.Add("@_AdminOrSuperUser", SqlDbType.Bit).Value = moderatePublished.AdminOrSuperUser;
                        }

                        if (moderatePublished.EditOnlyAsOwner)
                        {
                            command.Parameters.Add("@_EditOnlyAsOwner", SqlDbType.Bit).Value = moderatePublished.EditOnlyAsOwner;
                        }

                        // Unlike the flags above, this one is sent only when it is false; when
                        // true it is left out.
                        if (!moderatePublished.PermissionSettingsSource)
                        {
                            command.Parameters.Add("@_PermissionSettingsSource", SqlDbType.Bit).Value = moderatePublished.PermissionSettingsSource;
                        }

                        // A null ForceState adds no parameter, so the procedure gets no forced
                        // state; true or false is sent as a bit.
                        if (moderatePublished.ForceState != null)
                        {
                            command.Parameters.Add("@ForceState", SqlDbType.Bit).Value = moderatePublished.ForceState;
                        }

                        // The first column of the first row the procedure returns is converted to
                        // a byte; a value outside 0 to 255 makes Convert.ToByte throw, which the
                        // catch below logs, and 0 is returned.
                        intResult = System.Convert.ToByte(command.ExecuteScalar());
                    }
                }
            }
            catch (System.Exception exc)
            {
                // The exception is logged, not rethrown, so a failed moderation shows up only as
                // the 0 return value.
                LogException(exc, "DataAccess.EditArticlePublishState", 1, PortalController.GetCurrentPortalSettings());
            }

            // Holds 0 after a logged exception, otherwise the byte the procedure returned.
            return intResult;
        }

        /// <summary>
        /// Edits the state of the article feature.
        /// </summary>
        /// <param name="ArticleID">The article ID.</param>
        /// <param name="ForceState">New State. true = featured, null clears the state</param>
        public static void EditArticleFeatureState(int ArticleID, bool? ForceState)
        {
            // Create a connection
            using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
            {
                // Sets IsFeatured for one article; the call has no try block, so connection or SQL
                // errors reach the caller.
                using (SqlCommand command = new SqlCommand("UPDATE " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "[QuasaRia_Articles] SET [IsFeatured] = @ForceState WHERE [ArticleID] = @ArticleID", connection))
                {
                    command.Parameters.Add("@ArticleID", SqlDbType.Int).Value = ArticleID;
                    // A null ForceState is written as DBNull, which stores SQL NULL in IsFeatured
                    // instead of true or false.
                    command.Parameters.Add("@ForceState", SqlDbType.Bit).Value = ForceState != null ? ((bool)ForceState) : ((object)DBNull.Value);

                    // When no article has this ID the update touches no rows and nothing signals
                    // it.
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Edits the state of the article approved.
        /// </summary>
        /// <param name="ArticleID">The article ID.</param>
        /// <param name="ForceState">New State. true = approved, null clears the state</param>
        public static void EditArticleApproveState(int ArticleID, bool? ForceState)
        {
            // Create a connection
            using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
            {
                // Same pattern as EditArticleFeatureState, but writes IsApproved; this overload
                // runs plain SQL, while the ModerateApproved overload goes through a stored
                // procedure with permission checks.
                using (SqlCommand command = new SqlCommand("UPDATE " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "[QuasaRia_Articles] SET [IsApproved] = @ForceState WHERE [ArticleID] = @ArticleID", connection))
                {
                    command.Parameters.Add("@ArticleID", SqlDbType.Int).Value = ArticleID;
                    // Null maps to DBNull, so the column can be cleared as well as set to true or
                    // false.
                    command.Parameters.Add("@ForceState", SqlDbType.Bit).Value = ForceState != null ? ((bool)ForceState) : ((object)DBNull.Value);

                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Edits the state of the article new published.
        /// </summary>
        /// <param name="ArticleID">The article ID.</param>
        /// <param name="ForceState">New State. true = new published, null clears the state</param>
        public static void EditArticleNewPublishedState(int ArticleID, bool? ForceState)
        {
            // Create a connection
            using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
            {
                // Writes IsNewPublished in the same way as the feature and approve setters.
                using (SqlCommand command = new SqlCommand("UPDATE " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "[QuasaRia_Articles] SET [IsNewPublished] = @ForceState WHERE [ArticleID] = @ArticleID", connection))
                {
                    command.Parameters.Add("@ArticleID", SqlDbType.Int).Value = ArticleID;
                    // Null writes SQL NULL, true or false writes a bit.
                    command.Parameters.Add("@ForceState", SqlDbType.Bit).Value = ForceState != null ? ((bool)ForceState) : ((object)DBNull.Value);

                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Moderates approving
        /// </summary>
        /// <param name="moderateApproved">The moderate approved.</param>
        /// <returns>The result returned by the stored procedure.</returns>
        public static byte EditArticleApproveState(ModerateApproved moderateApproved)
        {
            // Returned as 0 if the procedure call throws and the catch logs the exception.
            byte intResult = 0;

            try
            {
                // Create a connection
                using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // Create the command and set its properties
                    using (SqlCommand command = new SqlCommand(string.Concat(QuasaRiaConnectionManager.GetOwnerAndQualifier(), "[QuasaRia_mgmt_ModerateApproved]"), connection))
                    {
                        command.CommandType = CommandType.StoredProcedure;

                        command.Parameters.Add("@PortalID", SqlDbType.Int).Value = moderateApproved.PortalID;
                        command.Parameters.Add("@CurrentUserID", SqlDbType.Int).Value = moderateApproved.UserID;
                        command.Parameters.Add("@ArticleID", SqlDbType.Int).Value = moderateApproved.ArticleID;
                        command.Parameters.Add("@NewsModuleID", SqlDbType.Int).Value = moderateApproved.NewsModuleID;

                        // As in EditArticlePublishState, each flag is sent only when true; here
                        // the category flag is the view permission, not the edit permission.
                        if (moderateApproved.Perm_ViewAllCategores)
                        {
                            command.Parameters.Add("@_Perm_ViewAllCategores", SqlDbType.Bit).Value = moderateApproved.Perm_ViewAllCategores;
                        }

                        if (moderateApproved.AdminOrSuperUser)
                        {
                            command.Parameters.Add("@_AdminOrSuperUser", SqlDbType.Bit).Value = moderateApproved.AdminOrSuperUser;
                        }

                        if (moderateApproved.UserCanApprove)
                        {
                            command.Parameters.Add("@_UserCanApprove", SqlDbType.Bit).Value = moderateApproved.UserCanApprove;
                        }

                        // Sent only when false, matching the publish method's handling of this
                        // flag.
                        if (!moderateApproved.PermissionSettingsSource)
                        {
                            command.Parameters.Add("@_PermissionSettingsSource", SqlDbType.Bit).Value = moderateApproved.PermissionSettingsSource;
                        }

                        if (moderateApproved.ForceState != null)
                        {
                            command.Parameters.Add("@ForceState", SqlDbType.Bit).Value = moderateApproved.ForceState;
                        }

                        // The procedure's first result value becomes the return byte; a value that
                        // does not fit a byte throws and is logged like any other failure.
                        intResult = System.Convert.ToByte(command.ExecuteScalar());
                    }
                }
            }
            catch (System.Exception exc)
            {
                // Logged under this method's own name so failures can be told apart from the
                // publish moderation ones.
                LogException(exc, "DataAccess.EditArticleApproveState", 1, PortalController.GetCurrentPortalSettings());
            }

            return intResult;
        }

        /// <summary>
        /// Edit Update Publish Date.
        /// </summary>
        /// <param name="PortalID">Portal ID</param>
        /// <param name="ArticlesIDs">Articles IDs.</param>
        /// <param name="PublishDate">The publish date.</param>
        public static void EditArticleUpdatePublishDate(int PortalID, string ArticlesIDs, System.DateTime PublishDate)
        {
            using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
            {
                // The ID list is put into the SQL text after ToSafeIdList has reduced it to
                // integers, since a list cannot be sent as a single int parameter; the PortalID
                // test keeps rows of other portals unchanged even if their IDs appear in the list.
                using (SqlCommand command = new SqlCommand("UPDATE " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "[QuasaRia_Articles] " +
                "SET [PublishDate] = @PublishDate " +
                "WHERE PortalID = @PortalID AND [ArticleID] IN (" + ToSafeIdList(ArticlesIDs) + ")", connection))
                {
                    // For example, PortalID 2 with ArticlesIDs "5, 9" runs IN (5,9) and sets
                    // PublishDate on those two rows of portal 2.
                    command.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                    command.Parameters.Add("@PublishDate", SqlDbType.DateTime).Value = PublishDate;

                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Edit Update Expire Date.
        /// </summary>
        /// <param name="PortalID">Portal ID</param>
        /// <param name="ArticlesIDs">Articles IDs.</param>
        /// <param name="ExpireDate">The expire date.</param>
        public static void EditArticleUpdateExpireDate(int PortalID, string ArticlesIDs, System.DateTime ExpireDate)
        {
            using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
            {
                // Same pattern as EditArticleUpdatePublishDate, but writes ExpireDate; an empty or
                // fully invalid list becomes IN (NULL), which matches no row.
                using (SqlCommand command = new SqlCommand("UPDATE " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "[QuasaRia_Articles] " +
                "SET [ExpireDate] = @ExpireDate " +
                "WHERE PortalID = @PortalID AND [ArticleID] IN (" + ToSafeIdList(ArticlesIDs) + ")", connection))
                {
                    // PublishDate and ExpireDate use SqlDbType.DateTime, so the value must fall
                    // within the SQL datetime range or the command fails.
                    command.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                    command.Parameters.Add("@ExpireDate", SqlDbType.DateTime).Value = ExpireDate;

                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Turns a comma separated list of IDs into a list that holds only integers.
        /// </summary>
        /// <param name="ids">The comma separated IDs.</param>
        /// <returns>The validated list, or NULL when no valid ID is given.</returns>
        private static string ToSafeIdList(string ids)
        {
            // Collects each accepted ID again as invariant-culture text, so only digits and an
            // optional minus sign reach the SQL.
            List<string> safeIds = new List<string>();
            if (!string.IsNullOrEmpty(ids))
            {
                // Splits on commas only; empty pieces, as in "3,,4", fail to parse and are
                // dropped.
                foreach (string id in ids.Split(','))
                {
                    int value;
                    // NumberStyles.Integer allows surrounding spaces and a leading sign, so " 7"
                    // gives 7 and "-3" gives -3, while "7a", "1.5" or values beyond the int range
                    // are skipped.
                    if (int.TryParse(id.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
                    {
                        // Duplicates are kept, so "4,4" yields "4,4", which IN treats the same as
                        // a single 4.
                        safeIds.Add(value.ToString(CultureInfo.InvariantCulture));
                    }
                }
            }

            // For example, "5, x,12" returns "5,12" and null or "" returns "NULL"; IN (NULL)
            // matches no rows, so the update does nothing instead of failing on an empty IN list.
            return safeIds.Count > 0 ? string.Join(",", safeIds) : "NULL";
        }

        /// <summary>
        /// Selects the article author.
        /// </summary>
        /// <param name="ArticleID">The article ID.</param>
        public static int SelectArticleAuthor(int ArticleID)
        {
            // Returned as 0 when the article does not exist or its UserID is NULL.
            int intResult = 0;
            using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand command = new SqlCommand("SELECT [UserID] FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "[QuasaRia_Articles] WHERE [ArticleID] = @ArticleID", connection))
                {
                    command.Parameters.Add("@ArticleID", SqlDbType.Int).Value = ArticleID;
                    object obj = command.ExecuteScalar();
                    // ExecuteScalar gives null when no row matches and DBNull when the column is
                    // NULL; both cases keep the default of 0.
                    if ((obj != null) && (obj != System.DBNull.Value))
                    {
                        intResult = System.Convert.ToInt32(obj);
                    }
                }
            }

            return intResult;
        }

        /// <summary>
        /// Selects the article title.
        /// </summary>
        /// <param name="ArticleID">The article ID.</param>
        public static string SelectArticleTitle(int ArticleID)
        {
            // Convert.ToString turns both a missing row (null) and a NULL title (DBNull) into an
            // empty string, so callers see "" rather than null.
            string strResult = "";
            using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand command = new SqlCommand("SELECT [Title] FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "[QuasaRia_Articles] WHERE [ArticleID] = @ArticleID", connection))
                {
                    command.Parameters.Add("@ArticleID", SqlDbType.Int).Value = ArticleID;
                    strResult = System.Convert.ToString(command.ExecuteScalar());
                }
            }

            return strResult;
        }

        /// <summary>
        /// Updates the number of views in database
        /// </summary>
        /// <param name="ArticleID">The article ID.</param>
        public static void UpdateArticleNumberOfViews(int ArticleID)
        {
            // Create a connection
            using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
            {
                // The increment happens inside one UPDATE statement, so the new count is computed
                // in the database from the stored value, not from a value read earlier into the
                // application.
                using (SqlCommand command = new SqlCommand("UPDATE " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "[QuasaRia_Articles] SET [ViewsCount] = ([ViewsCount]+1) WHERE [ArticleID] = @ArticleID", connection))
                {
                    command.Parameters.Add("@ArticleID", SqlDbType.Int).Value = ArticleID;
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Adds the char to list.
        /// </summary>
        /// <param name="PortalID">The portal ID.</param>
        /// <param name="OriginalChar">The original char.</param>
        /// <param name="NewChar">The new char.</param>
        public static void AddCharToList(int PortalID, string OriginalChar, string NewChar)
        {
            string tblPrefix = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
            {
                // Inserts one replacement pair per call; the table is keyed later by ItemID, which
                // DeleteCharFromList uses.
                using (SqlCommand command = new SqlCommand("INSERT INTO " + tblPrefix + "[QuasaRia_CharList] (PortalID, OriginalChar, NewChar) VALUES (@PortalID, @OriginalChar, @NewChar)", connection))
                {
                    command.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                    // With size 3, ADO.NET sends at most three characters, so a longer
                    // OriginalChar or NewChar is cut to its first three.
                    command.Parameters.Add("@OriginalChar", SqlDbType.NVarChar, 3).Value = OriginalChar;
                    command.Parameters.Add("@NewChar", SqlDbType.NVarChar, 3).Value = NewChar;
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Deletes the char from list.
        /// </summary>
        /// <param name="ItemID">The item ID.</param>
        public static void DeleteCharFromList(int ItemID)
        {
            using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
            {
                // Removes a single entry by ItemID without checking the portal, so the caller must
                // pass an ID from the right portal.
                using (SqlCommand command = new SqlCommand("DELETE FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "[QuasaRia_CharList] WHERE [ItemID] = @ItemID", connection))
                {
                    command.Parameters.Add("@ItemID", SqlDbType.Int).Value = ItemID;
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Gets the chars from list.
        /// </summary>
        /// <param name="PortalID">The portal ID.</param>
        public static DataSet GetCharsFromList(int PortalID)
        {
            DataSet dataSet = new DataSet();

            using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
            {
                // Rows are ordered by ItemID, which puts pairs in the order they were inserted if
                // ItemID grows with each insert.
                using (SqlCommand command = new SqlCommand("SELECT * FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "[QuasaRia_CharList] WHERE PortalID = @PortalID ORDER BY ItemID", connection))
                {
                    command.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;

                    using (SqlDataAdapter ad = new SqlDataAdapter(command))
                    {
                        // The table is filled under the name QuasaRia_CharList. Callers read it
                        // from the DataSet by that name.
                        ad.Fill(dataSet, "QuasaRia_CharList");
                    }
                }
            }

            return dataSet;
        }

        /// <summary>
        /// Gets the chars from list for ODS.
        /// </summary>
        /// <param name="PortalID">The portal ID.</param>
        public static DataSet GetCharsFromListForODS(int PortalID)
        {
            // Returns the same table name as GetCharsFromList, but with only the OriginalChar
            // column.
            DataSet dataSet = new DataSet();

            using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
            {
                // Ordered by ItemID like GetCharsFromList, so row positions line up between the
                // two result sets for the same portal.
                using (SqlCommand command = new SqlCommand("SELECT OriginalChar FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "[QuasaRia_CharList] WHERE PortalID = @PortalID ORDER BY ItemID", connection))
                {
                    command.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;

                    using (SqlDataAdapter ad = new SqlDataAdapter(command))
                    {
                        ad.Fill(dataSet, "QuasaRia_CharList");
                    }
                }
            }

            return dataSet;
        }

        /// <summary>
        /// The function assigned an article to a category.
        /// </summary>
        /// <param name="ArticleID">The article ID.</param>
        /// <param name="CategoryID">The category ID.</param>
        public static byte AddArticleToCategory(int ArticleID, int CategoryID)
        {
            // Stays 0 if the batch throws; the exception is logged instead.
            byte bytResult = 0;
            try
            {
                string tblPrefix = QuasaRiaConnectionManager.GetOwnerAndQualifier();

                // Create a connection
                using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // The output parameter @bytResult is declared in the batch and not added
                    // to Parameters. The byte result is taken from the first column of the first
                    // result set, which is the procedure's own or else the selected @bytResult.
                    using (SqlCommand command = new SqlCommand("DECLARE @bytResult tinyint; EXECUTE " + tblPrefix + "[QuasaRia_Assignments_AddArticleToCategory] @ArticleID, @CategoryID, @bytResult = @bytResult OUTPUT; SELECT @bytResult", connection))
                    {
                        command.Parameters.Add("@ArticleID", SqlDbType.Int).Value = ArticleID;
                        command.Parameters.Add("@CategoryID", SqlDbType.Int).Value = CategoryID;

                        // Convert.ToByte accepts the tinyint value; a NULL from the procedure
                        // makes the conversion throw, which the catch below logs, and 0 is
                        // returned.
                        bytResult = System.Convert.ToByte(command.ExecuteScalar());
                    }
                }
            }
            catch (System.Exception exc)
            {
                // Logging here instead of rethrowing means a failed assignment looks like a 0
                // result to callers.
                LogException(exc, "DataAccess.AddArticleToCategory", 1, PortalController.GetCurrentPortalSettings());
            }

            return bytResult;
        }

        /// <summary>
        /// Sets the article rating.
        /// </summary>
        /// <param name="ArticleID">The article ID.</param>
        /// <param name="RatingValue">The rating value.</param>
        public static decimal SetArticleRating(int ArticleID, decimal RatingValue)
        {
            // The update and the follow-up select run as one batch on one command, so the returned
            // rating is read right after the update.
            decimal decResult = new decimal(0);

            // Create a connection
            using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
            {
                // Create the commands and set its properties
                using (SqlCommand commandRate = new SqlCommand("UPDATE " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "[QuasaRia_ArticlesDetails] SET [Rating] = (((([Ratings]*[Rating]) + @RatingValue)/([Ratings]+1))), [Ratings] = ([Ratings]+1) WHERE [ArticleID] = @ArticleID; SELECT [Rating] FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "[QuasaRia_ArticlesDetails] WHERE [ArticleID] = @ArticleID", connection))
                {
                    // The update keeps a running average: with Ratings 3 and Rating 4, a new value
                    // of 5 gives (3*4 + 5)/(3+1) = 4.25 and Ratings becomes 4; SQL evaluates every
                    // SET expression with the old row values, so the old count 3 is used in the
                    // average.
                    commandRate.Parameters.Add("@ArticleID", SqlDbType.Int).Value = ArticleID;
                    // The decimal parameter has no precision or scale set here, so ADO.NET takes
                    // them from the value; the stored result is rounded to whatever the Rating
                    // column holds.
                    commandRate.Parameters.Add("@RatingValue", SqlDbType.Decimal).Value = RatingValue;

                    // The article must already have a row in QuasaRia_ArticlesDetails; otherwise
                    // the SELECT returns nothing, ExecuteScalar yields null and the unboxing cast
                    // throws.
                    decResult = (decimal)commandRate.ExecuteScalar();
                }
            }

            return decResult;
        }

        /// <summary>
        /// Adds the good votes.
        /// </summary>
        /// <param name="ArticleID">The article ID.</param>
        public static int AddArticleGoodVote(int ArticleID)
        {
            // The update and the read of the new count run as one batch, so the count returned
            // includes this vote.
            int intResult = 0;

            // Create a connection
            using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
            {
                // Create the commands and set its properties
                using (SqlCommand commandRate = new SqlCommand("UPDATE " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "[QuasaRia_ArticlesDetails] SET [UsefullGood] = ([UsefullGood]+1) WHERE [ArticleID] = @ArticleID; SELECT [UsefullGood] FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "[QuasaRia_ArticlesDetails] WHERE [ArticleID] = @ArticleID", connection))
                {
                    commandRate.Parameters.Add("@ArticleID", SqlDbType.Int).Value = ArticleID;

                    // The unboxing cast needs the column to be a SQL int and the details row to
                    // exist; a missing row gives null and the cast throws.
                    intResult = (int)commandRate.ExecuteScalar();
                }
            }

            return intResult;
        }

        /// <summary>
        /// Adds the bad votes.
        /// </summary>
        /// <param name="ArticleID">The article ID.</param>
        public static int AddArticleBadVote(int ArticleID)
        {
            // Mirrors AddArticleGoodVote, but increments and returns UsefullBad.
            int intResult = 0;

            // Create a connection
            using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
            {
                // Create the commands and set its properties
                using (SqlCommand commandRate = new SqlCommand("UPDATE " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "[QuasaRia_ArticlesDetails] SET [UsefullBad] = ([UsefullBad]+1) WHERE [ArticleID] = @ArticleID; SELECT [UsefullBad] FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "[QuasaRia_ArticlesDetails] WHERE [ArticleID] = @ArticleID", connection))
                {
                    commandRate.Parameters.Add("@ArticleID", SqlDbType.Int).Value = ArticleID;

                    // Same precondition as the good vote: an existing details row whose UsefullBad
                    // is a SQL int.
                    intResult = (int)commandRate.ExecuteScalar();
                }
            }

            return intResult;
        }

        /// <summary>
        /// Gets the author groups.
        /// </summary>
        /// <param name="PortalID">The portal ID.</param>
        public static DataSet GetAuthorGroups(int PortalID)
        {
            DataSet dataSet = new DataSet();

            using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
            {
                // Author groups are filtered on E_PortalID, not PortalID, and ordered by
                // AuthorGroupID.
                using (SqlCommand command = new SqlCommand("SELECT * FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "[QuasaRia_AuthorGroups] WHERE E_PortalID = @PortalID ORDER BY AuthorGroupID", connection))
                {
                    command.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;

                    using (SqlDataAdapter ad = new SqlDataAdapter(command))
                    {
                        ad.Fill(dataSet, "QuasaRia_AuthorGroups");
                    }
                }
            }

            return dataSet;
        }

        /// <summary>
        /// Gets the number of cats in cat list.
        /// </summary>
        /// <param name="PortalID">The portal ID.</param>
        public static int GetNumberOfCatsInCatList(int PortalID)
        {
            int intResult = 0;

            using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
            {
                // COUNT over CategoryName skips rows whose name is NULL, so such categories are
                // not counted.
                using (SqlCommand command = new SqlCommand("SELECT Count([CategoryName]) AS NumberOfCategories FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "[QuasaRia_Categories] WHERE [E_PortalID] = @PortalID", connection))
                {
                    command.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;

                    // COUNT always returns one int row, even for a portal with no categories, so
                    // the cast gets 0 in that case and does not fail.
                    intResult = (int)command.ExecuteScalar();
                }
            }

            return intResult;
        }

        /// <summary>
        /// Deletes the all article tags.
        /// </summary>
        /// <param name="ArticleID">The article ID.</param>
        public static void DeleteAllArticleTags(int ArticleID)
        {
            // Create a connection
            try
            {
                // The prefix is read once and reused many times in the long statement below.
                string tblPrefix = QuasaRiaConnectionManager.GetOwnerAndQualifier();

                using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // The batch has two statements: first it removes the article's tag relations
                    // whose tag exists with the same module ID, then it deletes every tag row that
                    // no relation references by TagID and none by module ID, which can remove tags
                    // left unused by other articles too.
                    using (SqlCommand command = new SqlCommand("DELETE FROM " + tblPrefix + "[QuasaRia_TagsRelations] WHERE [ArticleID] = @ArticleID AND [QuasaRia_TagsRelations].[TagID] IN (Select " + tblPrefix + "[QuasaRia_Tags].[TagID] FROM " + tblPrefix + "[QuasaRia_Tags] WHERE " + tblPrefix + "[QuasaRia_Tags].[TagID] = " + tblPrefix + "[QuasaRia_TagsRelations].[TagID] AND " + tblPrefix + "[QuasaRia_TagsRelations].[ModuleID] = " + tblPrefix + "[QuasaRia_Tags].[E_ModuleID] AND " + tblPrefix + "[QuasaRia_TagsRelations].[ModuleID] = " + tblPrefix + "[QuasaRia_Tags].[E_ModuleID]) DELETE FROM " + tblPrefix + "[QuasaRia_Tags] WHERE NOT EXISTS (SELECT [TagID] From " + tblPrefix + "[QuasaRia_TagsRelations] WHERE " + tblPrefix + "[QuasaRia_Tags].[TagID] = " + tblPrefix + "[QuasaRia_TagsRelations].[TagID]) AND NOT EXISTS (SELECT " + tblPrefix + "[QuasaRia_TagsRelations].[ModuleID] From " + tblPrefix + "[QuasaRia_TagsRelations] WHERE " + tblPrefix + "[QuasaRia_Tags].[E_ModuleID] = " + tblPrefix + "[QuasaRia_TagsRelations].[ModuleID])", connection))
                    {
                        // Only the article ID is a parameter; all table names come from the prefix
                        // read above.
                        command.Parameters.Add("@ArticleID", SqlDbType.Int).Value = ArticleID;

                        command.ExecuteNonQuery();
                    }
                }
            }
            catch (System.Exception exc)
            {
                LogException(exc, "DataAccess.DeleteAllArticleTags", 1, PortalController.GetCurrentPortalSettings());
            }
        }

        /// <summary>
        /// Selects the single comment by comment ID.
        /// </summary>
        /// <param name="CommentID">The comment ID.</param>
        public static DataSet SelectSingleCommentByCommentID(int CommentID)
        {
            DataSet dataSet = new DataSet();

            using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
            {
                // The correlated subquery adds the author's name from QuasaRia_AuthorsDetails; it
                // gives NULL when the user has no details row, and the query fails if a user has
                // more than one.
                using (SqlCommand command = new SqlCommand("SELECT *, (SELECT AuthorName FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "[QuasaRia_AuthorsDetails] WHERE [UserID] = [QuasaRia_Comments].[UserID]) AS [AuthorName] FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "[QuasaRia_Comments] WHERE [CommentID] = @CommentID", connection))
                {
                    // A comment ID that does not exist gives a table with columns but no rows, not
                    // an error.
                    command.Parameters.Add("@CommentID", SqlDbType.Int).Value = CommentID;

                    using (SqlDataAdapter ad = new SqlDataAdapter(command))
                    {
                        // The table is named QuasaRia_PostsPreview, and callers must use that name
                        // rather than the source table name.
                        ad.Fill(dataSet, "QuasaRia_PostsPreview");
                    }
                }
            }

            return dataSet;
        }
    }
}
