/*
 * Stores and loads the menu module's settings, one record per module id, with table names prefixed
 * by the owner and qualifier from QuasaRiaConnectionManager. InsertUpdateSettings sends one batch
 * that updates the module's row, inserts it when nothing was updated, and clears the module's
 * portal-sharing rows. Its failures are logged and not rethrown. GetMenuSettings runs a two-result
 * query, maps the settings row onto a MenuSettings object and fills its list of sharing portal
 * ids, optionally dropping the caller's own portal.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using DotNetNuke.Entities.Users;
using System.Data.SqlClient;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Modules;
namespace EvriRen.Modules.LanraVexNews
{
    public static class MenuDB
    {
        #region InsertUpdateSettings

        /// <summary>
        /// Inserts or Updates settings for modules
        /// </summary>
        /// <param name="menuSettings">A MenuSettings object which contains all the settings for the module</param>
        public static void InsertUpdateSettings(MenuController.MenuSettings menuSettings)
        {
            //Get the query owner and qualifier
            string tablequalifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            //generate the text for the giant ugly sql insert string
            string sqlText = @"UPDATE " + tablequalifier + @"[dbo_easydnnnews_ModuleSettings] SET TemplateGroup=@TemplateGroup, ModuleID=@ModuleID, PassAuthorUserID=@PassAuthorUserID, nodeSingleExpand=@nodeExpandToLevel, nodeSingleExpandAtLevel=@nodeExpandLevel, DisplayHeader=@DisplayHeader, DisplayAllAuthors=@DisplayAllAuthors, [CategoryMenuType]=@CategoryMenuType, [AutoAddChildCategories]=@AutoAddChildCategories, DisplayStyle=@DisplayStyle, HTMLTemplate=@HTMLTemplate, WhereToOpen=@WhereToOpen, DetailsModule=@DetailsModule, ModuleTheme=@ModuleTheme, ShowAllCategories=@ShowAllCategories, ExpandAll=@ExpandAll, PermissionSource=@PermissionSource, PermissionSourceID=@PermissionSourceID, IsSocialInstance=@IsSocialInstance" + Environment.NewLine +
                            ", [HideUnlocalizedItems] = @HideUnlocalizedItems, [Imported] = @Imported" + Environment.NewLine +
                            ", [CountArticles] = @CountArticles, [CountEvents] = @CountEvents, [CountEventsLimitByDays] = @CountEventsLimitByDays" +
                            ", [Visibility] = @Visibility, [ShowEmptyCategories] = @ShowEmptyCategories, [EventsFilterType] = @EventsFilterType";
            // The UPDATE touches every row with this ModuleID, and the INSERT below runs only when
            // it touched none, so the batch acts as an upsert keyed on ModuleID.
            sqlText += " WHERE ModuleID=@ModuleID" + Environment.NewLine;
            // @@ROWCOUNT reports the statement just before it, so nothing may be placed between
            // the UPDATE and this check. Otherwise the INSERT would be decided on the wrong count.
            sqlText += @"IF @@ROWCOUNT = 0 INSERT INTO " + tablequalifier + @"[dbo_easydnnnews_ModuleSettings] (TemplateGroup, [ModuleID],[PassAuthorUserID],[nodeSingleExpand],[nodeSingleExpandAtLevel],[DisplayHeader],[DisplayAllAuthors],[CategoryMenuType],[AutoAddChildCategories],[DisplayStyle], [HTMLTemplate],[WhereToOpen],[DetailsModule],[ModuleTheme],[ShowAllCategories],[ExpandAll],[PermissionSource],[PermissionSourceID],[IsSocialInstance]";
            sqlText += ", [HideUnlocalizedItems], [Imported] ";
            sqlText += ", [CountArticles], [CountEvents], [CountEventsLimitByDays], [Visibility], [ShowEmptyCategories], [EventsFilterType]";
            // Values must follow the column list above in order. Adding a setting means changing
            // the UPDATE, this column list, these values and the parameters together.
            sqlText += @")
			VALUES(@TemplateGroup
                    ,@ModuleID
                    ,@PassAuthorUserID
                    ,@nodeExpandToLevel
                    ,@nodeExpandLevel
                    ,@DisplayHeader
                    ,@DisplayAllAuthors
                    ,@CategoryMenuType
                    ,@AutoAddChildCategories
                    ,@DisplayStyle
                    ,@HTMLTemplate
                    ,@WhereToOpen
                    ,@DetailsModule
                    ,@ModuleTheme
                    ,@ShowAllCategories
                    ,@ExpandAll
                    ,@PermissionSource
                    ,@PermissionSourceID
                    ,@IsSocialInstance
                    
                    ,@HideUnlocalizedItems
                    ,@Imported
                    ,@CountArticles
                    ,@CountEvents
                    ,@CountEventsLimitByDays
                    ,@Visibility
                    ,@ShowEmptyCategories
                    ,@EventsFilterType
                    );" + Environment.NewLine;

            // Runs in the same batch after the upsert and removes every portal-sharing row of the
            // module. Nothing in this batch writes sharing rows back, so PortalSharingIdList on
            // the passed object is not stored by this method.
            sqlText += @"DELETE FROM " + tablequalifier + @"[dbo_easydnnnews_ModuleSettings_PortalSharing] WHERE [ModuleID]=@moduleid;";
            // Any failure from the connection, the SQL or a parameter value is caught below and
            // logged. The method then returns normally, so a caller cannot tell that the save
            // failed.
            try
            {
                using (SqlConnection dbCon = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand dbCmd = new SqlCommand(sqlText, dbCon))
                    {
                        // @ModuleID is added once and serves both the UPDATE filter and the INSERT
                        // values.
                        dbCmd.Parameters.Add("@ModuleID", System.Data.SqlDbType.Int).Value = menuSettings.ModuleID;
                        dbCmd.Parameters.Add("@PortalID", System.Data.SqlDbType.Int).Value = DBNull.Value;
                        dbCmd.Parameters.Add("@PassAuthorUserID", System.Data.SqlDbType.Bit).Value = menuSettings.PassAuthorUserID;
                        // Property and column names differ here: nodeExpandToLevel is stored in
                        // nodeSingleExpand and nodeExpandLevel in nodeSingleExpandAtLevel.
                        // GetMenuSettings reads them back with the same pairing, so both places
                        // must change together.
                        dbCmd.Parameters.Add("@nodeExpandToLevel", System.Data.SqlDbType.Bit).Value = menuSettings.nodeExpandToLevel;
                        dbCmd.Parameters.Add("@nodeExpandLevel", System.Data.SqlDbType.Int).Value = menuSettings.nodeExpandLevel;
                        dbCmd.Parameters.Add("@DisplayHeader", System.Data.SqlDbType.Bit).Value = menuSettings.DisplayHeader;
                        dbCmd.Parameters.Add("@DisplayAllAuthors", System.Data.SqlDbType.Bit).Value = menuSettings.DisplayAllAuthors;

                        // The sizes on the NVarChar parameters cap what is sent, for example 250
                        // characters for HTMLTemplate. These string values are not turned into
                        // DBNull, so a null property leaves its parameter without a value and the
                        // command fails into the catch below.
                        dbCmd.Parameters.Add("@CategoryMenuType", System.Data.SqlDbType.NVarChar, 50).Value = menuSettings.CategoryMenuType;
                        dbCmd.Parameters.Add("@AutoAddChildCategories", System.Data.SqlDbType.Bit).Value = menuSettings.AutoAddChildCategories;
                        dbCmd.Parameters.Add("@DisplayStyle", System.Data.SqlDbType.NVarChar, 50).Value = menuSettings.DisplayStyle;
                        dbCmd.Parameters.Add("@HTMLTemplate", System.Data.SqlDbType.NVarChar, 250).Value = menuSettings.HTMLTemplate;
                        dbCmd.Parameters.Add("@WhereToOpen", System.Data.SqlDbType.NVarChar, 50).Value = menuSettings.WhereToOpen;
                        dbCmd.Parameters.Add("@DetailsModule", System.Data.SqlDbType.NVarChar, 50).Value = menuSettings.DetailsModule;
                        dbCmd.Parameters.Add("@ModuleTheme", System.Data.SqlDbType.NVarChar, 50).Value = menuSettings.ModuleTheme;
                        dbCmd.Parameters.Add("@ShowAllCategories", System.Data.SqlDbType.Bit).Value = menuSettings.ShowAllCategories;
                        dbCmd.Parameters.Add("@ExpandAll", System.Data.SqlDbType.Bit).Value = menuSettings.ExpandAll;
                        dbCmd.Parameters.Add("@PermissionSource", System.Data.SqlDbType.Int).Value = menuSettings.PermissionSource;
                        dbCmd.Parameters.Add("@PermissionSourceID", System.Data.SqlDbType.Int).Value = menuSettings.PermissionSourceID;
                        dbCmd.Parameters.Add("@IsSocialInstance", System.Data.SqlDbType.Bit).Value = menuSettings.IsSocialInstance;
                        dbCmd.Parameters.Add("@HideUnlocalizedItems", System.Data.SqlDbType.Bit).Value = menuSettings.HideUnlocalizedItems;
                        dbCmd.Parameters.Add("@Imported", System.Data.SqlDbType.Bit).Value = menuSettings.Imported;
                        // TemplateGroup is the one string sent as DBNull when null, so its column
                        // can hold NULL. GetMenuSettings reads such a NULL back as an empty
                        // string.
                        dbCmd.Parameters.Add("@TemplateGroup", System.Data.SqlDbType.NVarChar, 150).Value = menuSettings.TemplateGroup != null ? menuSettings.TemplateGroup : (object)DBNull.Value;
                        dbCmd.Parameters.Add("@CountArticles", System.Data.SqlDbType.Bit).Value = menuSettings.CountArticles;
                        dbCmd.Parameters.Add("@CountEvents", System.Data.SqlDbType.Bit).Value = menuSettings.CountEvents;
                        // A missing day limit is stored as NULL. A set value, for example 30, is
                        // boxed and sent as an int.
                        dbCmd.Parameters.Add("@CountEventsLimitByDays", System.Data.SqlDbType.Int).Value = !menuSettings.CountEventsLimitByDays.HasValue ? DBNull.Value : (object)menuSettings.CountEventsLimitByDays;
                        // Visibility and EventsFilterType are cast to byte to fit TinyInt columns,
                        // and GetMenuSettings casts the stored byte back to the same types.
                        dbCmd.Parameters.Add("@Visibility", System.Data.SqlDbType.TinyInt).Value = (byte)menuSettings.Visibility;
                        dbCmd.Parameters.Add("@ShowEmptyCategories", System.Data.SqlDbType.Bit).Value = menuSettings.ShowEmptyCategories;

                        dbCmd.Parameters.Add("@EventsFilterType", System.Data.SqlDbType.TinyInt).Value = (byte)menuSettings.EventsFilterType;
                        // All three statements run in this one call. This method opens no
                        // transaction around them.
                        dbCmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception e)
            {
                // Logs against the portal settings of the current request from PortalController,
                // not against anything carried in menuSettings.
                DataAccess.LogException(e, ModuleConstants.PRODUCT_NAME, 1, PortalController.GetCurrentPortalSettings());
            }

        }
        #endregion //InsertUpdateSettings

        #region GetMenuSettings
        /// <summary>
        /// Gets a settings object for a module from data. If none exists then it returns null
        /// </summary>
        /// <param name="moduleId">The ModuleID of the module from which you want the settings</param>
        /// <returns>MenuController.MenuSettings</returns>
        public static MenuController.MenuSettings GetMenuSettings(int moduleId)
        {
            // Passes no portal id, so the sharing list comes back unfiltered, even when it holds
            // only the current portal.
            return GetMenuSettings(null, moduleId);
        }

        /// <summary>
        /// Gets a settings object for a module from data. If none exists then it returns null
        /// </summary>
        /// <param name="portalId">Id of current portal</param>
        /// <param name="moduleId">The ModuleID of the module from which you want the settings</param>
        /// <returns>MenuController.MenuSettings</returns>
        public static MenuController.MenuSettings GetMenuSettings(int? portalId, int moduleId)
        {
            MenuController.MenuSettings s = null;
            // Unlike InsertUpdateSettings, nothing here catches exceptions, so connection, query
            // or conversion errors reach the caller.
            using (SqlConnection dbCon = QuasaRiaConnectionManager.GetDBConnection())
            {
                // One command returns two result sets: the module's settings row, then every
                // PortalID in the sharing table for it. The isnull turns a stored NULL
                // TemplateGroup into an empty string.
                using (SqlCommand dbCmd = new SqlCommand(@"SELECT [ModuleID], isnull(TemplateGroup,'') as TemplateGroup, [PassAuthorUserID],[nodeSingleExpand],[nodeSingleExpandAtLevel],[DisplayHeader],[DisplayAllAuthors],[CategoryMenuType],[AutoAddChildCategories],[DisplayStyle],[HTMLTemplate],[WhereToOpen],[DetailsModule],[ModuleTheme],[ShowAllCategories],[ExpandAll],[PermissionSource],[PermissionSourceID],[IsSocialInstance],[HideUnlocalizedItems], [Imported],[CountArticles],[CountEvents],[CountEventsLimitByDays],[Visibility],[ShowEmptyCategories],[EventsFilterType] FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + @"[dbo_easydnnnews_ModuleSettings] WHERE ModuleID=@ModuleID; SELECT [PortalID] FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + @"[dbo_easydnnnews_ModuleSettings_PortalSharing] WHERE [moduleid]=@ModuleID"
, dbCon))
                {
                    dbCmd.Parameters.Add("@ModuleID", System.Data.SqlDbType.Int).Value = moduleId;
                    using (SqlDataReader reader = dbCmd.ExecuteReader())
                    {
                        // HasRows here refers to the first result set. When it is empty, the
                        // sharing rows are never read and s stays null.
                        if (reader.HasRows)
                        {
                            s = new MenuController.MenuSettings();
                            // Only the first row is read; any further rows with the same ModuleID
                            // are ignored.
                            reader.Read();
                            // Apart from TemplateGroup and CountEventsLimitByDays, columns are
                            // converted without a DBNull check. Convert.ToBoolean or
                            // Convert.ToInt32 on DBNull throws InvalidCastException.
                            s.ModuleID = Convert.ToInt32(reader["ModuleID"]);
                            s.PassAuthorUserID = Convert.ToBoolean(reader["PassAuthorUserID"]);
                            s.nodeExpandToLevel = Convert.ToBoolean(reader["nodeSingleExpand"]);
                            s.nodeExpandLevel = Convert.ToInt32(reader["nodeSingleExpandAtLevel"]);
                            s.DisplayHeader = Convert.ToBoolean(reader["DisplayHeader"]);
                            s.DisplayAllAuthors = Convert.ToBoolean(reader["DisplayAllAuthors"]);
                            s.CategoryMenuType = reader["CategoryMenuType"].ToString();
                            s.AutoAddChildCategories = Convert.ToBoolean(reader["AutoAddChildCategories"]);
                            s.DisplayStyle = reader["DisplayStyle"].ToString();
                            s.HTMLTemplate = reader["HTMLTemplate"].ToString();
                            s.WhereToOpen = reader["WhereToOpen"].ToString();
                            s.DetailsModule = reader["DetailsModule"].ToString();
                            s.ModuleTheme = reader["ModuleTheme"].ToString();
                            s.ShowAllCategories = Convert.ToBoolean(reader["ShowAllCategories"]);
                            s.ExpandAll = Convert.ToBoolean(reader["ExpandAll"]);
                            s.PermissionSource = Convert.ToInt32(reader["PermissionSource"]);
                            s.PermissionSourceID = Convert.ToInt32(reader["PermissionSourceID"]);
                            s.IsSocialInstance = Convert.ToBoolean(reader["IsSocialInstance"]);
                            s.HideUnlocalizedItems = Convert.ToBoolean(reader["HideUnlocalizedItems"]);
                            s.Imported = Convert.ToBoolean(reader["Imported"]);
                            if (reader["TemplateGroup"] != DBNull.Value)
                            {
                                s.TemplateGroup = reader["TemplateGroup"].ToString();
                            }
                            s.CountArticles = Convert.ToBoolean(reader["CountArticles"]);
                            s.CountEvents = Convert.ToBoolean(reader["CountEvents"]);
                            // A NULL day limit leaves CountEventsLimitByDays at whatever value a
                            // new MenuSettings holds.
                            if (reader["CountEventsLimitByDays"] != DBNull.Value)
                            {
                                s.CountEventsLimitByDays = Convert.ToInt32(reader["CountEventsLimitByDays"]);
                            }
                            s.Visibility = (Visibility)Convert.ToByte(reader["Visibility"]);
                            s.ShowEmptyCategories = Convert.ToBoolean(reader["ShowEmptyCategories"]);
                            s.EventsFilterType = (EventsFilterType)Convert.ToByte(reader["EventsFilterType"]);

                            
                            // Moves the reader to the second result set, the sharing rows; the
                            // settings row can no longer be read after this.
                            reader.NextResult();
                            // After the loop, the current portal is dropped only when it is the
                            // single sharing entry. With portalId 3, a list of [3] becomes empty,
                            // while [3, 5] or [5, 3] is kept whole.
                            if (reader.HasRows)
                            {
                                while (reader.Read())
                                {
                                    // Each sharing row adds one portal id, in the order the server
                                    // returns them, since the query has no ORDER BY.
                                    s.PortalSharingIdList.Add(Convert.ToInt32(reader["PortalID"]));
                                }

                                /*Make sure that logged in portal is not added to shared resources*/
                                if (portalId != null && s.PortalSharingIdList.Count == 1 && s.PortalSharingIdList[0] == (int)portalId)
                                    s.PortalSharingIdList.RemoveAt(0);
                            }
                        }
                    }
                }
            }
            return s;
        }
        #endregion //GetMenuSettings
    }
}
