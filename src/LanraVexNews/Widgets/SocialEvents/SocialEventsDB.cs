/*
 * Loads and saves the social events widget settings, one row per module ID in the
 * lanravexnews_social_widget table, using connections and the table owner prefix from
 * QuasaRiaConnectionManager. GetSocialEventsSettings maps that row onto a SocialEventsSettings
 * object. It returns null when no row exists or when reading fails. SaveSocialEventsSettings
 * replaces the module's row with a delete followed by an insert and reports success as a bool.
 * Both methods log errors through DataAccess.LogException with the current portal settings.
 */
using System;
using System.Data.SqlClient;
using DotNetNuke.Entities.Portals;

namespace EvriRen.Modules.LanraVexNews.Widgets.SocialEvents
{
    public static class SocialEventsDB
    {
        public static SocialEventsSettings GetSocialEventsSettings(int moduleId)
        {
            SocialEventsSettings socialEventsSettings = null;

            try
            {

                using (SqlConnection dbConnection = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // The owner and qualifier prefix is joined into the table name as text, while
                    // the module ID is passed as a parameter; TOP 1 together with SingleRow means
                    // only one row is read even if duplicates exist.
                    using (SqlCommand dbCommand = new SqlCommand("SELECT TOP 1 * FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "lanravexnews_social_widget WHERE ModuleID = @ModuleID", dbConnection))
                    {
                        dbCommand.Parameters.Add("@ModuleID", System.Data.SqlDbType.Int).Value = moduleId;

                        using (SqlDataReader dataReader = dbCommand.ExecuteReader(System.Data.CommandBehavior.SingleRow))
                        {
                            // With no matching row the object is never created, so the method
                            // returns null just as it does on error.
                            if (dataReader.HasRows)
                            {
                                dataReader.Read();                                
                                socialEventsSettings = new SocialEventsSettings();

                                // Convert.ToInt32 and Convert.ToBoolean throw on a DBNull column,
                                // which sends control to the catch and makes the result null
                                // rather than a partly filled object.
                                socialEventsSettings.ModuleID = Convert.ToInt32(dataReader["ModuleID"]);
                                socialEventsSettings.NewsModuleID = Convert.ToInt32(dataReader["NewsModuleID"]);
                                socialEventsSettings.Theme = dataReader["Theme"].ToString();
                                socialEventsSettings.ThemeStyle = dataReader["ThemeStyle"].ToString();
                                socialEventsSettings.HTMLTemplate = dataReader["HTMLTemplate"].ToString();
                                socialEventsSettings.ShowActionBar = Convert.ToBoolean(dataReader["ShowActionBar"]);
                                socialEventsSettings.ShowGoingUsers = Convert.ToBoolean(dataReader["ShowGoingUsers"]);
                                socialEventsSettings.ShowNotGoingUsers = Convert.ToBoolean(dataReader["ShowNotGoingUsers"]);
                                socialEventsSettings.ShowMaybeGoingUsers = Convert.ToBoolean(dataReader["ShowMaybeGoingUsers"]);
                                socialEventsSettings.Imported = Convert.ToBoolean(dataReader["Imported"]);
                            }
                        }//using 
                    }//using
                }//using
            }//try
            catch (Exception ex)
            {
                socialEventsSettings = null;
                DataAccess.LogException(ex, "SocialEventsDB.GetSocialEventsSettings", 1, PortalController.GetCurrentPortalSettings());
            }
            return socialEventsSettings;
        }//method


        public static bool SaveSocialEventsSettings(SocialEventsSettings socialEventsSettings)
        {
            try
            {
                string ownerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();

                //handling connections
                using (SqlConnection dbConnection = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // Both statements run as one batch on a single ExecuteNonQuery. After a
                    // successful run exactly one row remains for the module, which is the row the
                    // TOP 1 read above returns.
                    using (SqlCommand dbCommand = new SqlCommand("DELETE FROM " + ownerAndQualifier + "lanravexnews_social_widget WHERE ModuleID = @ModuleID; " +
                                                                 "INSERT INTO " + ownerAndQualifier + "lanravexnews_social_widget (ModuleID, NewsModuleID, Theme, ThemeStyle, HTMLTemplate, ShowActionBar, ShowGoingUsers, ShowNotGoingUsers, ShowMaybeGoingUsers, Imported ) " +
                                                                 "VALUES(@ModuleID, @NewsModuleID, @Theme, @ThemeStyle, @HTMLTemplate, @ShowActionBar, @ShowGoingUsers, @ShowNotGoingUsers, @ShowMaybeGoingUsers, @Imported ); "
                                                                , dbConnection))
                    {
                        dbCommand.Parameters.Add("@ModuleID", System.Data.SqlDbType.Int).Value = socialEventsSettings.ModuleID;
                        dbCommand.Parameters.Add("@NewsModuleID", System.Data.SqlDbType.Int).Value = socialEventsSettings.NewsModuleID;
                        // A null string property leaves its parameter without a value, so SQL
                        // Server rejects the batch and the method returns false.
                        dbCommand.Parameters.Add("@Theme", System.Data.SqlDbType.NVarChar, 256).Value = socialEventsSettings.Theme;
                        dbCommand.Parameters.Add("@ThemeStyle", System.Data.SqlDbType.NVarChar, 256).Value = socialEventsSettings.ThemeStyle;
                        dbCommand.Parameters.Add("@HTMLTemplate", System.Data.SqlDbType.NVarChar, 256).Value = socialEventsSettings.HTMLTemplate;
                        dbCommand.Parameters.Add("@ShowActionBar", System.Data.SqlDbType.Bit).Value = socialEventsSettings.ShowActionBar;
                        dbCommand.Parameters.Add("@ShowGoingUsers", System.Data.SqlDbType.Bit).Value = socialEventsSettings.ShowGoingUsers;
                        dbCommand.Parameters.Add("@ShowNotGoingUsers", System.Data.SqlDbType.Bit).Value = socialEventsSettings.ShowNotGoingUsers;
                        dbCommand.Parameters.Add("@ShowMaybeGoingUsers", System.Data.SqlDbType.Bit).Value = socialEventsSettings.ShowMaybeGoingUsers;
                        dbCommand.Parameters.Add("@Imported", System.Data.SqlDbType.Bit).Value = socialEventsSettings.Imported;
                        dbCommand.ExecuteNonQuery();
                    }
                }
            }//try
            catch (Exception ex)
            {
                socialEventsSettings = null;
                DataAccess.LogException(ex, "SocialEventsDB.TrySaveSocialEventsSettings", 1, PortalController.GetCurrentPortalSettings());
                // The failure is logged under the name TrySaveSocialEventsSettings, not the
                // method's own name, so search the log for that text.
                return false;
            }
            // It returns false when the save failed and was logged, and true otherwise.
            return true;
        }//method               
    }//class
}//namespace
