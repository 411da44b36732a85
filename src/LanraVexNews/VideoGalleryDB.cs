/*
 * Saves and reads video gallery display settings in the LanraVexNews_VideoGallery_Settings table,
 * whose name is prefixed with the owner and qualifier from QuasaRiaConnectionManager. A row
 * belongs to a portal and optionally to a module and an article, with a null ModuleID or ArticleID
 * marking a wider default. A save always inserts a new row and uses the ModuleGallerySetting and
 * ArticleGallerySetting flags to mark which null-scoped row is current. GetSettings reads those
 * same flags to find that row. Both readers map at most one row onto a VideoGallerySettings and
 * return null when their query finds none.
 */
using System;
using System.Linq;
using System.Xml.XPath;
using System.Data;
using System.Data.SqlClient;


using DotNetNuke.Services;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Services.Localization;
using DotNetNuke.Entities.Users;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Tabs;


namespace EvriRen.Modules.LanraVexNews
{
    public class VideoGalleryDB 
    {

        /// <summary>
        /// Adds a settings row and takes the flags off the earlier rows of the same module and
        /// article. ModuleGallerySetting is 1 only when ModuleID is null, and ArticleGallerySetting
        /// is 1 only when ArticleID is null.
        /// </summary>
        public static void InsertUpdateSettings(VideoGalleryController.VideoGallerySettings Settings)
        {
            string owner = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            try
            {
                using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // The two updates run before the insert, in the same batch, so that after a
                    // save no earlier row of the same module and article keeps either flag at 1;
                    // the rows of the portal default and of other modules and articles keep theirs.
                    SqlCommand cmd = new SqlCommand("Update " + owner + "LanraVexNews_VideoGallery_Settings Set ModuleGallerySetting=0 where ([PortalID]=@PortalID) and ((ModuleID=@ModuleID) or (ModuleID is null and @ModuleID is null)) and ((ArticleID=@ArticleID) or (ArticleID is null and @ArticleID is null)) " +
                                                    "Update " + owner + "LanraVexNews_VideoGallery_Settings Set ArticleGallerySetting=0 where ([PortalID]=@PortalID) and ((ModuleID=@ModuleID) or (ModuleID is null and @ModuleID is null)) and ((ArticleID=@ArticleID) or (ArticleID is null and @ArticleID is null)) " +
                                                    "INSERT INTO " + owner + "LanraVexNews_VideoGallery_Settings ([PortalID], [ModuleID], [ArticleID], [ThumbWidth], [ThumbHeight], [ItemsPerPage], [NumOfColumns], [GalleryTheme], [ShowTitle], [ShowDescription], [ModuleGallerySetting], [ArticleGallerySetting]) " +
                                                    "VALUES (@PortalID, @ModuleID, @ArticleID, @ThumbWidth, @ThumbHeight, @ItemsPerPage, @NumOfColumns, @GalleryTheme, @ShowTitle, @ShowDescription, @ModuleGallerySetting, @ArticleGallerySetting) ", conn);

                    cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = Settings.PortalID;
                    // Example: saving portal 3 with no module and article 7 sends ModuleID as NULL
                    // with ModuleGallerySetting 1, and ArticleID 7 with ArticleGallerySetting 0.
                    // The new row is then the one that GetSettings(3, null, 7) finds through its
                    // module flag.
                    if (Settings.ModuleID == null)
                    {
                        cmd.Parameters.Add("@ModuleID", SqlDbType.Int).Value = DBNull.Value;
                        cmd.Parameters.Add("@ModuleGallerySetting", SqlDbType.Int).Value = 1;
                    }
                    else
                    {
                        cmd.Parameters.Add("@ModuleID", SqlDbType.Int).Value = Settings.ModuleID;
                        cmd.Parameters.Add("@ModuleGallerySetting", SqlDbType.Int).Value = 0;
                    }

                    if (Settings.ArticleID == null)
                    {
                        cmd.Parameters.Add("@ArticleID", SqlDbType.Int).Value = DBNull.Value;
                        cmd.Parameters.Add("@ArticleGallerySetting", SqlDbType.Int).Value = 1;
                    }
                    else
                    {
                        cmd.Parameters.Add("@ArticleID", SqlDbType.Int).Value = Settings.ArticleID;
                        cmd.Parameters.Add("@ArticleGallerySetting", SqlDbType.Int).Value = 0;
                    }

                    cmd.Parameters.Add("@ThumbWidth", SqlDbType.Int).Value = Settings.ThumbWidth;
                    cmd.Parameters.Add("@ThumbHeight", SqlDbType.Int).Value = Settings.ThumbHeight;
                    cmd.Parameters.Add("@ItemsPerPage", SqlDbType.Int).Value = Settings.ItemsPerPage;
                    cmd.Parameters.Add("@NumOfColumns", SqlDbType.Int).Value = Settings.NumOfColumns;
                    cmd.Parameters.Add("@GalleryTheme", SqlDbType.NVarChar, 50).Value = Settings.GalleryTheme;
                    cmd.Parameters.Add("@ShowTitle", SqlDbType.Bit).Value = Settings.ShowTitle;
                    cmd.Parameters.Add("@ShowDescription", SqlDbType.Bit).Value = Settings.ShowDescription;

                    // ExecuteScalar runs both updates and the insert as one batch; its return
                    // value is not needed and is discarded.
                    cmd.ExecuteScalar();
                    cmd.Dispose();
                }
            }
            catch { throw; }
        }

        /// <summary>
        /// Builds each scope test so that a given id matches only rows with that id, while a null
        /// id matches only rows whose flag for that scope is 1. The side that is not used gets
        /// DBNull, which makes its comparison unknown, so it can never select a row.
        /// </summary>
        public static VideoGalleryController.VideoGallerySettings GetSettings(int PortalID, int? ModuleID, int? ArticleID)
        {
            VideoGalleryController.VideoGallerySettings Settings = new VideoGalleryController.VideoGallerySettings();
            
            try
            {
                using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    SqlCommand cmd = new SqlCommand("Select * from " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexNews_VideoGallery_Settings where ([PortalID]=@PortalID) and ((ModuleID = @ModuleID) or (ModuleGallerySetting = @ModuleGallerySetting)) and ((ArticleID = @ArticleID) or (ArticleGallerySetting = @ArticleGallerySetting))", conn);

                    cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;

                    // Example: GetSettings(3, 12, null) sends ModuleID 12 with a NULL module flag,
                    // and a NULL ArticleID with article flag 1. This matches the rows of module 12
                    // whose ArticleGallerySetting is still 1. After InsertUpdateSettings, that is
                    // the row saved last for module 12 with no article.
                    if (ModuleID == null)
                    {
                        cmd.Parameters.Add("@ModuleID", SqlDbType.Int).Value = DBNull.Value;
                        cmd.Parameters.Add("@ModuleGallerySetting", SqlDbType.Int).Value = 1;
                    }
                    else
                    {
                        cmd.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                        cmd.Parameters.Add("@ModuleGallerySetting", SqlDbType.Int).Value = DBNull.Value;
                    }

                    if (ArticleID == null)
                    {
                        cmd.Parameters.Add("@ArticleID", SqlDbType.Int).Value = DBNull.Value;
                        cmd.Parameters.Add("@ArticleGallerySetting", SqlDbType.Int).Value = 1;
                    }
                    else
                    {
                        cmd.Parameters.Add("@ArticleID", SqlDbType.Int).Value = ArticleID;
                        cmd.Parameters.Add("@ArticleGallerySetting", SqlDbType.Int).Value = DBNull.Value;
                    }

                    // SingleRow makes the reader return at most the first matching row. When there
                    // is none, the method returns null instead of an empty settings object.
                    SqlDataReader reader = cmd.ExecuteReader(CommandBehavior.SingleRow);
                    if (reader.HasRows)
                    {
                        reader.Read();
                        Settings.Id = Convert.ToInt32(reader["ID"]);
                        Settings.PortalID = Convert.ToInt32(reader["PortalID"]);
                        // The nullable scope columns are copied only when they are set, so a NULL
                        // leaves ModuleID or ArticleID at whatever a new VideoGallerySettings
                        // starts with.
                        if (reader["ModuleID"] != DBNull.Value)
                        {
                            Settings.ModuleID = Convert.ToInt32(reader["ModuleID"]);
                        }
                        if (reader["ArticleID"] != DBNull.Value)
                        {
                            Settings.ArticleID = Convert.ToInt32(reader["ArticleID"]);
                        }
                        Settings.ThumbWidth = Convert.ToInt32(reader["ThumbWidth"]);
                        Settings.ThumbHeight = Convert.ToInt32(reader["ThumbHeight"]);
                        Settings.ItemsPerPage = Convert.ToInt32(reader["ItemsPerPage"]);
                        Settings.NumOfColumns = Convert.ToInt32(reader["NumOfColumns"]);
                        Settings.GalleryTheme = reader["GalleryTheme"].ToString();
                        Settings.ShowTitle = Convert.ToBoolean(reader["ShowTitle"]);
                        Settings.ShowDescription = Convert.ToBoolean(reader["showDescription"]);
                        reader.Close();

                    }
                    else
                    {
                        reader.Close();
                        cmd.Dispose();
                        return null;
                    }
                    cmd.Dispose();
                }
            }
            catch { throw; }

            return Settings;
        }

        /// <summary>
        /// Ignores the gallery flags. It takes one row of the portal with this ModuleID and one row
        /// with this ArticleID, joins them with UNION, which drops the duplicate when both are the
        /// same row, and maps a row of the result. Both ids are plain ints, so rows whose ModuleID
        /// or ArticleID is NULL never match.
        /// </summary>
        public static VideoGalleryController.VideoGallerySettings GetSettingsByControl(int PortalID, int ModuleID, int ArticleID)
        {
            string owner = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            VideoGalleryController.VideoGallerySettings Settings = new VideoGalleryController.VideoGallerySettings();

            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                SqlCommand cmd = new SqlCommand("select * from " + owner + "LanraVexNews_VideoGallery_Settings t1 " +
                                                " where t1.ID in (select top 1 t2.ID from " + owner + "LanraVexNews_VideoGallery_Settings t2 where ([PortalID]=@PortalID) and (ModuleID=@ModuleID)) " +
                                                " UNION select * from " + owner + "LanraVexNews_VideoGallery_Settings t3 " +
                                                " where t3.ID in (select top 1 t4.ID from " + owner + "LanraVexNews_VideoGallery_Settings t4 where ([PortalID]=@PortalID) and (ArticleID=@ArticleID)) ", conn);

                // Example: GetSettingsByControl(3, 12, 7) can find a row of module 12 and a row of
                // article 7. If no row in portal 3 has either id, the reader is empty and the
                // method returns null.
                cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                cmd.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                cmd.Parameters.Add("@ArticleID", SqlDbType.Int).Value = ArticleID;

                // Only one row of the union is read and mapped, even when both halves found a row.
                SqlDataReader reader = cmd.ExecuteReader(CommandBehavior.SingleRow);
                if (reader.HasRows)
                {
                    reader.Read();
                    Settings.Id = Convert.ToInt32(reader["ID"]);
                    Settings.PortalID = Convert.ToInt32(reader["PortalID"]);
                    if (reader["ModuleID"] != DBNull.Value)
                    {
                        Settings.ModuleID = Convert.ToInt32(reader["ModuleID"]);
                    }
                    if (reader["ArticleID"] != DBNull.Value)
                    {
                        Settings.ArticleID = Convert.ToInt32(reader["ArticleID"]);
                    }
                    Settings.ThumbWidth = Convert.ToInt32(reader["ThumbWidth"]);
                    Settings.ThumbHeight = Convert.ToInt32(reader["ThumbHeight"]);
                    Settings.ItemsPerPage = Convert.ToInt32(reader["ItemsPerPage"]);
                    Settings.NumOfColumns = Convert.ToInt32(reader["NumOfColumns"]);
                    Settings.GalleryTheme = reader["GalleryTheme"].ToString();
                    Settings.ShowTitle = Convert.ToBoolean(reader["ShowTitle"]);
                    Settings.ShowDescription = Convert.ToBoolean(reader["showDescription"]);
                    reader.Close();
                }
                else
                {
                    reader.Close();
                    cmd.Dispose();
                    return null;
                }
                cmd.Dispose();
            }

            return Settings;
        }
    }
}
