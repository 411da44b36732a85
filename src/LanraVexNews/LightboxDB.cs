/*
 * Reads and writes lightbox gallery settings in SQL Server for a portal, optionally narrowed to a
 * module and an article. InsertUpdateSettings and GetSettings call stored procedures through a
 * command text that names the procedure and lists its parameter placeholders. GetSettingsByControl
 * runs an inline SELECT over the control tables. All three get their connection and
 * owner/qualifier prefix from QuasaRiaConnectionManager. Both readers map one result row onto a
 * LightboxController.LightboxSettings and return null when no row comes back, so callers must
 * handle null.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace EvriRen.Modules.LanraVexNews
{
    /// -----------------------------------------------------------------------------
    /// <summary>
    /// The LightBoxDB class that provides data access for lightbox settings
    /// </summary>
    /// -----------------------------------------------------------------------------
    public class LightBoxDB
    {
        /// -----------------------------------------------------------------------------
        /// <summary>
        /// Save new / Modify some lightbox settings
        /// </summary>
        /// -----------------------------------------------------------------------------
        public static void InsertUpdateSettings(LightboxController.LightboxSettings lightboxSettings)
        {
            // Every failure, such as a failed connection, is rethrown here, so callers learn
            // that the save did not happen.
            try
            {
                // The prefix is placed between "dbo." and the procedure name. For example, a
                // prefix of "x_" gives "dbo.x_sp_lightbox_insupdate".
                string sOwner = QuasaRiaConnectionManager.GetOwnerAndQualifier();
                using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // The text is the procedure name followed by placeholders, so SQL Server runs
                    // it as a call with positional arguments. The placeholders must stay in the
                    // procedure's parameter order. The order of the Parameters.Add calls below
                    // does not matter, because those parameters are bound by name.
                    SqlCommand cmd = new SqlCommand("dbo." + sOwner + "sp_lightbox_insupdate"
                    + " @fPortalID_IN," +
                        " @fModuleID_IN," +
                        " @fArticleID_IN," +

                        " @fThumbWidth_IN," +
                        " @fThumbHeight_IN," +
                        " @fItemsPerPage_IN," +
                        " @fNumOfColumns_IN," +
                        " @fGalleryTheme_IN," +

                        " @fShowTitle_IN," +
                        " @fShowDescription_IN," +
                        " @fShowLightBoxTitle_IN," +
                        " @fShowLightBoxDescription_IN," +
                        " @fResponsive_IN," +

                        " @fThumbnailResizeMethod_IN," +
                        " @fGalleryLightbox_IN," +
                        " @fJpegQuality_IN", cn);

                    cmd.Parameters.Add("@fPortalID_IN", SqlDbType.Int).Value = lightboxSettings.PortalID;
                    // A null ModuleID is sent as DBNull with @fGlobalSettings_IN set to 1. A value
                    // is sent as is with the flag set to 0.
                    if (lightboxSettings.ModuleID == null)
                    {
                        cmd.Parameters.Add("@fModuleID_IN", SqlDbType.Int).Value = DBNull.Value;
                        cmd.Parameters.Add("@fGlobalSettings_IN", SqlDbType.Int).Value = 1;
                    }
                    else
                    {
                        cmd.Parameters.Add("@fModuleID_IN", SqlDbType.Int).Value = lightboxSettings.ModuleID;
                        cmd.Parameters.Add("@fGlobalSettings_IN", SqlDbType.Int).Value = 0;
                    }
                    // ArticleID follows the same pattern, using @fModuleGlobalSettings_IN as its
                    // flag.
                    if (lightboxSettings.ArticleID == null)
                    {
                        cmd.Parameters.Add("@fArticleID_IN", SqlDbType.Int).Value = DBNull.Value;
                        cmd.Parameters.Add("@fModuleGlobalSettings_IN", SqlDbType.Int).Value = 1;
                    }
                    else
                    {
                        cmd.Parameters.Add("@fArticleID_IN", SqlDbType.Int).Value = lightboxSettings.ArticleID;
                        cmd.Parameters.Add("@fModuleGlobalSettings_IN", SqlDbType.Int).Value = 0;
                    }

                    cmd.Parameters.Add("@fThumbWidth_IN", SqlDbType.Int).Value = lightboxSettings.ThumbWidth;
                    cmd.Parameters.Add("@fThumbHeight_IN", SqlDbType.Int).Value = lightboxSettings.ThumbHeight;
                    cmd.Parameters.Add("@fItemsPerPage_IN", SqlDbType.Int).Value = lightboxSettings.ItemsPerPage;
                    cmd.Parameters.Add("@fNumOfColumns_IN", SqlDbType.Int).Value = lightboxSettings.NumOfColumns;
                    // With an explicit size of 50, a longer theme string is cut to 50 characters
                    // when it is sent.
                    cmd.Parameters.Add("@fGalleryTheme_IN", SqlDbType.NVarChar, 50).Value = lightboxSettings.GalleryTheme;

                    cmd.Parameters.Add("@fShowTitle_IN", SqlDbType.Bit).Value = lightboxSettings.ShowTitle;
                    cmd.Parameters.Add("@fShowDescription_IN", SqlDbType.Bit).Value = lightboxSettings.ShowDescription;
                    cmd.Parameters.Add("@fShowLightBoxTitle_IN", SqlDbType.Bit).Value = lightboxSettings.ShowLightBoxTitle;
                    cmd.Parameters.Add("@fShowLightBoxDescription_IN", SqlDbType.Bit).Value = lightboxSettings.ShowLightBoxDescription;
                    cmd.Parameters.Add("@fResponsive_IN", SqlDbType.Bit).Value = lightboxSettings.Responsive;

                    // Both enums go out as tinyint, and the readers below unbox them as byte.
                    // Their values must therefore stay within 0 to 255 to round-trip.
                    cmd.Parameters.Add("@fThumbnailResizeMethod_IN", SqlDbType.TinyInt).Value = lightboxSettings.ThumbnailResizeMethod;
                    cmd.Parameters.Add("@fGalleryLightbox_IN", SqlDbType.TinyInt).Value = (byte)lightboxSettings.GalleryLightbox;
                    cmd.Parameters.Add("@fJpegQuality_IN", SqlDbType.Int).Value = lightboxSettings.JpegQuality;

                    // Runs the procedure; any value it returns is ignored.
                    cmd.ExecuteScalar();
                    cmd.Dispose();
                }
            }
            catch
            {
                throw;
            }
        }

        /// -----------------------------------------------------------------------------
        /// <summary>
        /// selects lightbox settings with given portalId, moduleId and articleId 
        /// </summary>
        /// -----------------------------------------------------------------------------
        public static LightboxController.LightboxSettings GetSettings(int PortalID, int? ModuleID, int? ArticleID)
        {
            // Starts as a default instance and is filled from the row the query returns.
            LightboxController.LightboxSettings lightboxSettings = new LightboxController.LightboxSettings();

            // Errors are rethrown to the caller; only an empty result gives null.
            try
            {
                // The using block closes the connection on every path, including the exception
                // path that rethrows.
                using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // Same call pattern as InsertUpdateSettings, with the procedure name and
                    // positional placeholders in the command text.
                    SqlCommand cmd = new SqlCommand("dbo." + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "sp_lightbox_get"
                        + " @fPortalID_IN,"
                        + " @fModuleID_IN,"
                        + " @fArticleID_IN", cn);

                    cmd.Parameters.Add("@fPortalID_IN", SqlDbType.Int).Value = PortalID;

                    // Null module and article IDs are encoded exactly as InsertUpdateSettings
                    // encodes them: DBNull plus a flag of 1.
                    if (ModuleID == null)
                    {
                        cmd.Parameters.Add("@fModuleID_IN", SqlDbType.Int).Value = DBNull.Value;
                        cmd.Parameters.Add("@fGlobalSettings_IN", SqlDbType.Int).Value = 1;
                    }
                    else
                    {
                        cmd.Parameters.Add("@fModuleID_IN", SqlDbType.Int).Value = ModuleID;
                        cmd.Parameters.Add("@fGlobalSettings_IN", SqlDbType.Int).Value = 0;
                    }

                    if (ArticleID == null)
                    {
                        cmd.Parameters.Add("@fArticleID_IN", SqlDbType.Int).Value = DBNull.Value;
                        cmd.Parameters.Add("@fModuleGlobalSettings_IN", SqlDbType.Int).Value = 1;
                    }
                    else
                    {
                        cmd.Parameters.Add("@fArticleID_IN", SqlDbType.Int).Value = ArticleID;
                        cmd.Parameters.Add("@fModuleGlobalSettings_IN", SqlDbType.Int).Value = 0;
                    }

                    // Read is called only once, so if the procedure returns more than one row,
                    // only the first is used.
                    SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.SingleRow);
                    if (dr.HasRows)
                    {
                        dr.Read();

                        // Convert.ToInt32 and Convert.ToBoolean throw on DBNull. Id, PortalID, the
                        // size and count columns, the show flags and JpegQuality must therefore be
                        // non-NULL, or the error reaches the caller.
                        lightboxSettings.Id = Convert.ToInt32(dr["Id"]);
                        lightboxSettings.PortalID = Convert.ToInt32(dr["PortalID"]);

                        // ModuleID and ArticleID are the only columns checked for NULL. When
                        // either is NULL, its property keeps the value from the fresh default
                        // instance.
                        if (dr["ModuleID"] != DBNull.Value)
                        {
                            lightboxSettings.ModuleID = Convert.ToInt32(dr["ModuleID"]);
                        }

                        if (dr["ArticleID"] != DBNull.Value)
                        {
                            lightboxSettings.ArticleID = Convert.ToInt32(dr["ArticleID"]);
                        }

                        lightboxSettings.ThumbWidth = Convert.ToInt32(dr["ThumbWidth"]);
                        lightboxSettings.ThumbHeight = Convert.ToInt32(dr["ThumbHeight"]);
                        lightboxSettings.ItemsPerPage = Convert.ToInt32(dr["ItemsPerPage"]);
                        lightboxSettings.NumOfColumns = Convert.ToInt32(dr["NumOfColumns"]);
                        // A NULL theme becomes an empty string, because DBNull.ToString() returns
                        // one.
                        lightboxSettings.GalleryTheme = dr["GalleryTheme"].ToString();

                        lightboxSettings.ShowTitle = Convert.ToBoolean(dr["ShowTitle"]);
                        lightboxSettings.ShowDescription = Convert.ToBoolean(dr["ShowDescription"]);
                        lightboxSettings.ShowLightBoxTitle = Convert.ToBoolean(dr["ShowLightBoxTitle"]);
                        lightboxSettings.ShowLightBoxDescription = Convert.ToBoolean(dr["ShowLightBoxDescription"]);
                        lightboxSettings.Responsive = Convert.ToBoolean(dr["Responsive"]);

                        // The columns must come back as tinyint; an unboxing cast to byte throws
                        // for any other column type, and the error reaches the caller.
                        lightboxSettings.ThumbnailResizeMethod = (LightboxResizeMethods)(byte)dr["ThumbnailResizeMethod"];
                        lightboxSettings.GalleryLightbox = (GalleryLightboxType)(byte)dr["GalleryLightbox"];
                        lightboxSettings.JpegQuality = Convert.ToInt32(dr["JpegQuality"]);

                        dr.Close();
                    }
                    else
                    {
                        cmd.Dispose();
                        // When no row comes back, this returns null rather than the default
                        // instance created above.
                        return null;
                    }
                    cmd.Dispose();
                }
            }
            catch
            {
                throw;
            }

            // Reached only after a row was read, so every mapped property holds a value from the
            // database.
            return lightboxSettings;
        }

        /// -----------------------------------------------------------------------------
        /// <summary>
        /// Select lightbox settings for the control
        /// </summary>
        /// -----------------------------------------------------------------------------
        public static LightboxController.LightboxSettings GetSettingsByControl(int PortalID, int ModuleID, int ArticleID)
        {
            // Table names get the owner/qualifier prefix but, unlike the procedure calls above, no
            // "dbo." in front of it. There is no try/catch here, so errors reach the caller
            // unchanged.
            string sOwner = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            LightboxController.LightboxSettings lightboxSettings = new LightboxController.LightboxSettings();
            using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
            {
                // The query keeps the portal's control rows whose module filter is global or
                // equals ModuleID, and whose article filter is global or equals ArticleID. The
                // inner join drops any core row with no order entry. The DESC sort puts the
                // highest DisplayOrder first, and that is the row that gets read. For example, a
                // global row with DisplayOrder 1 and a row for this module with DisplayOrder 3
                // give the order-3 row.
                SqlCommand cmd = new SqlCommand("SELECT cc.*" +
                    " FROM " + sOwner + "rb_lightbox_control_core cc" +
                    " INNER JOIN " + sOwner + "rb_lightbox_control_order co ON cc.ID = co.CoreControlID" +
                    " WHERE cc.PortalID=@fPortalID_IN" +
                    " AND ((cc.ModuleGlobalSettings = 1)" +
                    " OR ((cc.ModuleGlobalSettings = 0)" +
                    " AND (cc.ModuleID=@fModuleID_IN)))" +
                    " AND ((cc.ArticleGlobalSettings = 1)" +
                    " OR ((cc.ArticleGlobalSettings = 0)" +
                    " AND (cc.ArticleID=@fArticleID_IN)))" +
                    " ORDER BY co.DisplayOrder DESC", cn);

                // Module and article are required ints here, so this query has no NULL path. A
                // non-global row matches only its own ID.
                cmd.Parameters.Add("@fPortalID_IN", SqlDbType.Int).Value = PortalID;
                cmd.Parameters.Add("@fModuleID_IN", SqlDbType.Int).Value = ModuleID;
                cmd.Parameters.Add("@fArticleID_IN", SqlDbType.Int).Value = ArticleID;

                // Together with the ORDER BY, reading only the first row picks the best-ranked
                // match.
                SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.SingleRow);
                if (dr.HasRows)
                {
                    dr.Read();
                    // Mapped by the same column names as in GetSettings, so cc.* must provide
                    // every one of them, with the same non-NULL rules.
                    lightboxSettings.Id = Convert.ToInt32(dr["Id"]);
                    lightboxSettings.PortalID = Convert.ToInt32(dr["PortalID"]);

                    if (dr["ModuleID"] != DBNull.Value)
                    {
                        lightboxSettings.ModuleID = Convert.ToInt32(dr["ModuleID"]);
                    }
                    if (dr["ArticleID"] != DBNull.Value)
                    {
                        lightboxSettings.ArticleID = Convert.ToInt32(dr["ArticleID"]);
                    }

                    lightboxSettings.ThumbWidth = Convert.ToInt32(dr["ThumbWidth"]);
                    lightboxSettings.ThumbHeight = Convert.ToInt32(dr["ThumbHeight"]);
                    lightboxSettings.ItemsPerPage = Convert.ToInt32(dr["ItemsPerPage"]);
                    lightboxSettings.NumOfColumns = Convert.ToInt32(dr["NumOfColumns"]);
                    lightboxSettings.GalleryTheme = dr["GalleryTheme"].ToString();

                    lightboxSettings.ShowTitle = Convert.ToBoolean(dr["ShowTitle"]);
                    lightboxSettings.ShowDescription = Convert.ToBoolean(dr["ShowDescription"]);
                    lightboxSettings.ShowLightBoxTitle = Convert.ToBoolean(dr["ShowLightBoxTitle"]);
                    lightboxSettings.ShowLightBoxDescription = Convert.ToBoolean(dr["ShowLightBoxDescription"]);
                    lightboxSettings.Responsive = Convert.ToBoolean(dr["Responsive"]);
                    lightboxSettings.JpegQuality = Convert.ToInt32(dr["JpegQuality"]);

                    // The same byte unboxing as GetSettings, so these columns must also come back
                    // as tinyint.
                    lightboxSettings.ThumbnailResizeMethod = (LightboxResizeMethods)(byte)dr["ThumbnailResizeMethod"];
                    lightboxSettings.GalleryLightbox = (GalleryLightboxType)(byte)dr["GalleryLightbox"];
                    dr.Close();
                }
                else
                {
                    cmd.Dispose();
                    // Returns null when no control row matches.
                    return null;
                }
                cmd.Dispose();
            }
            return lightboxSettings;
        }
    }
}
