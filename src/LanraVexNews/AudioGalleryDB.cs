/*
 * Stores and reads audio gallery display settings in the LanraVexNewsAudioGallery table, keyed by
 * portal, module and article. The SQL text is built around the owner prefix from
 * QuasaRiaConnectionManager. InsertUpdateSettings inserts a row or overwrites the matching one in
 * a single batch. GetSettings and GetSettingsByControl run the same lookup, copy the first
 * matching row into an AudioGallerySettings object, and return null when nothing matches. All
 * three find a row by PortalID plus ModuleID and ArticleID, where a missing module or article id
 * matches only a row whose column is NULL. Each call opens its own connection inside a using
 * block.
 */
using System;
using System.Web;
using System.Data.SqlClient;
using System.Data;
using System.Data.Common;

namespace EvriRen.Modules.LanraVexNews
{
    /// <summary>
    /// Manages the audio gallery settings in the database.
    /// </summary>
    public class AudioGalleryDB
    {
        /// <summary>
        /// Inserts or updates the settings of an audio gallery.
        /// </summary>
        /// <param name="Settings">Settings of the audio gallery</param>
        public static void InsertUpdateSettings(AudioGalleryController.AudioGallerySettings Settings)
        {           
            // The prefix is joined straight onto the table name with no separator added, so it
            // must carry any trailing dot itself.
            String owner = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            // The catch only rethrows with throw;, so failures from opening the connection or
            // running the batch reach the caller with their original stack trace.
            try
            {
                using (SqlConnection ECS_dbConnection = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // The IF NOT EXISTS test and the UPDATE's WHERE use the same match as
                    // GetSettings, so an update touches the rows that GetSettings searches. The IS
                    // NULL pairs are needed because ArticleID = NULL is never true in SQL. For
                    // example, PortalID 3 with no module and article 12 matches only the row with
                    // PortalID 3, ModuleID NULL and ArticleID 12. DefaultAll is written only by
                    // the INSERT, so an update keeps the value set when the row was created.
                    SqlCommand ECS_dbCommand = new SqlCommand("IF NOT EXISTS (SELECT AudioGalleryID FROM " + owner + "LanraVexNewsAudioGallery WHERE PortalID = @PortalID AND ((@ArticleID IS NULL AND ArticleID IS NULL) OR (ArticleID = @ArticleID)) AND ((@ModuleID IS NULL AND ModuleID IS NULL) OR (ModuleID = @ModuleID))) INSERT INTO " + owner + "LanraVexNewsAudioGallery (PortalID, ModuleID, ArticleID, ThumbWidth, ThumbHeight, ItemsPerPage, NumOfColumns, GalleryTheme, DefaultAll, ShowTitle, ShowDescription) VALUES (@PortalID, @ModuleID, @ArticleID, @ThumbWidth, @ThumbHeight, @ItemsPerPage, @NumOfColumns, @GalleryTheme, @DefaultAll, @ShowTitle, @ShowDescription) ELSE UPDATE " + owner + "LanraVexNewsAudioGallery SET ThumbWidth = @ThumbWidth, ThumbHeight = @ThumbHeight, ItemsPerPage = @ItemsPerPage, NumOfColumns = @NumOfColumns, GalleryTheme = @GalleryTheme, ShowTitle = @ShowTitle, ShowDescription = @ShowDescription WHERE PortalID = @PortalID AND ((@ArticleID IS NULL AND ArticleID IS NULL) OR (ArticleID = @ArticleID)) AND ((@ModuleID IS NULL AND ModuleID IS NULL) OR (ModuleID = @ModuleID))", ECS_dbConnection);
                    ECS_dbCommand.Parameters.Add("@PortalID", SqlDbType.Int).Value = Settings.PortalID;

                    // Without a module id the row is stored with a NULL ModuleID and DefaultAll 1;
                    // with one, DefaultAll is 0.
                    if (!Settings.ModuleID.HasValue) //set parameters based on settings to control
                    {
                        ECS_dbCommand.Parameters.Add("@ModuleID", SqlDbType.Int).Value = DBNull.Value;
                        ECS_dbCommand.Parameters.Add("@DefaultAll", SqlDbType.Int).Value = 1;
                    }
                    else
                    {
                        // Assigning a nullable int that has a value boxes the plain integer, so
                        // the parameter receives an int.
                        ECS_dbCommand.Parameters.Add("@ModuleID", SqlDbType.Int).Value = Settings.ModuleID;
                        ECS_dbCommand.Parameters.Add("@DefaultAll", SqlDbType.Int).Value = 0;
                    }

                    // The inserted ArticleID column takes @ArticleID, the id or NULL, as the lookups
                    // compare the column against it; @ArticleID_AllowNull (1 or 0) is not used.
                    if (!Settings.ArticleID.HasValue)
                    {
                        ECS_dbCommand.Parameters.Add("@ArticleID", SqlDbType.Int).Value = DBNull.Value;
                        ECS_dbCommand.Parameters.Add("@ArticleID_AllowNull", SqlDbType.Int).Value = 1;
                    }
                    else
                    {
                        ECS_dbCommand.Parameters.Add("@ArticleID", SqlDbType.Int).Value = Settings.ArticleID;
                        ECS_dbCommand.Parameters.Add("@ArticleID_AllowNull", SqlDbType.Int).Value = 0;
                    }

                    // Sizes and layout counts are sent exactly as given; nothing here rejects zero
                    // or negative values.
                    ECS_dbCommand.Parameters.Add("@ThumbWidth", SqlDbType.Int).Value = Settings.ThumbWidth;
                    ECS_dbCommand.Parameters.Add("@ThumbHeight", SqlDbType.Int).Value = Settings.ThumbHeight;
                    ECS_dbCommand.Parameters.Add("@ItemsPerPage", SqlDbType.Int).Value = Settings.ItemsPerPage;
                    ECS_dbCommand.Parameters.Add("@NumOfColumns", SqlDbType.Int).Value = Settings.NumOfColumns;
                    // The parameter is declared as nvarchar of size 50, so SqlClient sends at most
                    // 50 characters of the theme name.
                    ECS_dbCommand.Parameters.Add("@GalleryTheme", SqlDbType.NVarChar, 50).Value = Settings.GalleryTheme;
                    ECS_dbCommand.Parameters.Add("@ShowTitle", SqlDbType.Bit).Value = Settings.ShowTitle;
                    ECS_dbCommand.Parameters.Add("@ShowDescription", SqlDbType.Bit).Value = Settings.ShowDescription;

                    // ExecuteScalar runs the whole IF/INSERT/ELSE/UPDATE batch. Its return value
                    // is discarded, so the caller learns nothing about whether a row was inserted
                    // or updated.
                    ECS_dbCommand.ExecuteScalar();
                    ECS_dbCommand.Dispose();
                }
            }
            catch { throw; }
        }

        /// <summary>
        /// Gets the settings of an audio gallery.
        /// </summary>
        /// <param name="PortalID">Portal id</param>
        /// <param name="ModuleID">Module id</param>
        /// <param name="ArticleID">Article id</param>
        /// <returns>The settings of the audio gallery.</returns>
        public static AudioGalleryController.AudioGallerySettings GetSettings(int PortalID, int? ModuleID, int? ArticleID)
        {
            // This object is filled only when a row is found. On no match the method returns null
            // instead, so callers have to check for null.
            AudioGalleryController.AudioGallerySettings AudioGallerySettings = new AudioGalleryController.AudioGallerySettings();

            try
            {
                using (SqlConnection ECS_dbConnection = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // Uses the same match as the upsert. A null ModuleID or ArticleID selects only
                    // rows whose column is NULL, not rows for every module or article.
                    SqlCommand ECS_dbCommand = new SqlCommand("SELECT * FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexNewsAudioGallery WHERE PortalID = @PortalID AND ((@ArticleID IS NULL AND ArticleID IS NULL) OR (ArticleID = @ArticleID)) AND ((@ModuleID IS NULL AND ModuleID IS NULL) OR (ModuleID = @ModuleID))", ECS_dbConnection);
                    ECS_dbCommand.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;

                    // A null argument becomes DBNull, so the IS NULL branches of the WHERE clause
                    // take effect.
                    if (!ModuleID.HasValue) //set parameters based on settings to control
                    {
                        ECS_dbCommand.Parameters.Add("@ModuleID", SqlDbType.Int).Value = DBNull.Value;
                        ECS_dbCommand.Parameters.Add("@DefaultAll", SqlDbType.Int).Value = 1;
                    }
                    else
                    {
                        ECS_dbCommand.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                        ECS_dbCommand.Parameters.Add("@DefaultAll", SqlDbType.Int).Value = 0;
                    }

                    if (!ArticleID.HasValue)
                    {
                        ECS_dbCommand.Parameters.Add("@ArticleID", SqlDbType.Int).Value = DBNull.Value;
                        ECS_dbCommand.Parameters.Add("@ArticleID_AllowNull", SqlDbType.Int).Value = 1;
                    }
                    else
                    {
                        ECS_dbCommand.Parameters.Add("@ArticleID", SqlDbType.Int).Value = ArticleID;
                        ECS_dbCommand.Parameters.Add("@ArticleID_AllowNull", SqlDbType.Int).Value = 0;
                    }

                    // Only the first row is read below. The query has no ORDER BY, so if several
                    // rows match, the server decides which one comes first.
                    SqlDataReader ECS_dr = ECS_dbCommand.ExecuteReader(CommandBehavior.SingleRow);

                    if (ECS_dr.HasRows)
                    {
                        ECS_dr.Read();
                        AudioGallerySettings.Id = Convert.ToInt32(ECS_dr["AudioGalleryID"]);
                        AudioGallerySettings.PortalID = Convert.ToInt32(ECS_dr["PortalID"]);

                        // A NULL ModuleID or ArticleID column leaves that property at whatever
                        // value the new settings object starts with.
                        if (ECS_dr["ModuleID"] != DBNull.Value)
                        {
                            AudioGallerySettings.ModuleID = Convert.ToInt32(ECS_dr["ModuleID"]);
                        }

                        if (ECS_dr["ArticleID"] != DBNull.Value)
                        {
                            AudioGallerySettings.ArticleID = Convert.ToInt32(ECS_dr["ArticleID"]);
                        }

                        // Convert.ToInt32 and Convert.ToBoolean throw InvalidCastException on a
                        // NULL column, so these columns need values in every row that is read.
                        AudioGallerySettings.ThumbWidth = Convert.ToInt32(ECS_dr["ThumbWidth"]);
                        AudioGallerySettings.ThumbHeight = Convert.ToInt32(ECS_dr["ThumbHeight"]);
                        AudioGallerySettings.ItemsPerPage = Convert.ToInt32(ECS_dr["ItemsPerPage"]);
                        AudioGallerySettings.NumOfColumns = Convert.ToInt32(ECS_dr["NumOfColumns"]);
                        AudioGallerySettings.GalleryTheme = ECS_dr["GalleryTheme"].ToString();
                        AudioGallerySettings.ShowTitle = Convert.ToBoolean(ECS_dr["ShowTitle"]);
                        AudioGallerySettings.ShowDescription = Convert.ToBoolean(ECS_dr["ShowDescription"]);
                        ECS_dr.Close();
                    }
                    else //if no result found, then return null
                    {
                        // Returning from inside the using block still closes the connection before
                        // null reaches the caller.
                        ECS_dbCommand.Dispose();
                        return null;
                    }
                    ECS_dbCommand.Dispose();
                }
            }
            catch { throw; }

            return AudioGallerySettings;
        }

        /// <summary>
        /// Gets the settings of an audio gallery for a specific control (article or module)
        /// </summary>
        /// <param name="PortalID">Portal id</param>
        /// <param name="ModuleID">Module id</param>
        /// <param name="ArticleID">Article id</param>
        /// <returns>The settings of the audio gallery.</returns>
        public static AudioGalleryController.AudioGallerySettings GetSettingsByControl(int PortalID, int ModuleID, int ArticleID)
        {
            AudioGalleryController.AudioGallerySettings AudioGallerySettings = new AudioGalleryController.AudioGallerySettings();
            // There is no try/catch here. Because GetSettings only rethrows, failures reach
            // callers the same way from both methods.
            var owner = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            using (SqlConnection ECS_dbConnection = QuasaRiaConnectionManager.GetDBConnection())
            {
                // Both ids are plain ints, so @ModuleID and @ArticleID are never NULL and the IS
                // NULL branches never apply. Only a row with exactly this module id and this
                // article id matches, and a row stored with NULL in either column is not found by
                // this method.
                SqlCommand ECS_dbCommand = new SqlCommand("SELECT * FROM " + owner + "LanraVexNewsAudioGallery WHERE PortalID = @PortalID AND ((@ArticleID IS NULL AND ArticleID IS NULL) OR (ArticleID = @ArticleID)) AND ((@ModuleID IS NULL AND ModuleID IS NULL) OR (ModuleID = @ModuleID))", ECS_dbConnection);
                ECS_dbCommand.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                ECS_dbCommand.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                ECS_dbCommand.Parameters.Add("@ArticleID", SqlDbType.Int).Value = ArticleID;

                // Reads the row the same way as GetSettings, and a missing row again yields null.
                SqlDataReader ECS_dr = ECS_dbCommand.ExecuteReader(CommandBehavior.SingleRow);

                if (ECS_dr.HasRows)
                {
                    ECS_dr.Read();
                    AudioGallerySettings.Id = Convert.ToInt32(ECS_dr["AudioGalleryID"]);
                    AudioGallerySettings.PortalID = Convert.ToInt32(ECS_dr["PortalID"]);

                    if (ECS_dr["ModuleID"] != DBNull.Value)
                    {
                        AudioGallerySettings.ModuleID = Convert.ToInt32(ECS_dr["ModuleID"]);
                    }

                    if (ECS_dr["ArticleID"] != DBNull.Value)
                    {
                        AudioGallerySettings.ArticleID = Convert.ToInt32(ECS_dr["ArticleID"]);
                    }

                    AudioGallerySettings.ThumbWidth = Convert.ToInt32(ECS_dr["ThumbWidth"]);
                    AudioGallerySettings.ThumbHeight = Convert.ToInt32(ECS_dr["ThumbHeight"]);
                    AudioGallerySettings.ItemsPerPage = Convert.ToInt32(ECS_dr["ItemsPerPage"]);
                    AudioGallerySettings.NumOfColumns = Convert.ToInt32(ECS_dr["NumOfColumns"]);
                    AudioGallerySettings.GalleryTheme = ECS_dr["GalleryTheme"].ToString();
                    AudioGallerySettings.ShowTitle = Convert.ToBoolean(ECS_dr["ShowTitle"]);
                    AudioGallerySettings.ShowDescription = Convert.ToBoolean(ECS_dr["ShowDescription"]);
                    ECS_dr.Close();
                }
                else //if no result found, then return null
                {
                    ECS_dbCommand.Dispose();
                    return null;
                }
                ECS_dbCommand.Dispose();
            }

            return AudioGallerySettings;
        }
    }
}
