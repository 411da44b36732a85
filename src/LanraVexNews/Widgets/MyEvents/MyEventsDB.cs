/*
 * Loads and saves one module's event-widget settings in SQL Server, keyed by module id. Get sends
 * a batch of two SELECTs: the first joins the main settings row with its HTMLTemplate and
 * TemplateGroup rows from the advanced-settings table, and the second lists shared remote portal
 * ids, which the reader walks in that order. CreateOrUpdate writes the same fields back in one
 * batch of UPDATEs. Both methods catch every exception, log it through the platform's exception
 * service and report failure as a value instead of throwing: null from Get, false from
 * CreateOrUpdate.
 */
namespace EvriRen.Modules.LanraVexNews.Widgets.MyEvents
{
    /// <summary>
    /// Callers reach these two SQL-backed methods through the repository interface; the class holds
    /// no state between calls, and each call gets its own connection from the connection manager
    /// and disposes it.
    /// </summary>
    public class MyEventsDB : IMyEventsRepository
    {
        /// <summary>
        /// Get setings in DB
        /// </summary>
        /// <param name="moduleId"></param>
        /// <returns></returns>
        public MyEventsSettings Get(int moduleId)
        {
            // Stays null unless the first result set has a row, so a module with no main row, or
            // missing either advanced key, gets null exactly as a failed query does.
            MyEventsSettings settings = null;
            try
            {
                // The three tables are joined only through their per-table filters, so a row comes
                // back only when the main row and both keyed rows exist. Duplicate keys for one
                // module would multiply the rows, and only the first is read.
                using( var conn = QuasaRiaConnectionManager.GetDBConnection() )
                using(var comm = new System.Data.SqlClient.SqlCommand("Select M1.*, M2.[Value] As HtmlTemplate,M3.[value] As 'TemplateGroup' FROM "
                                + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "GarleRioMyEvents M1, "
                                + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "GarleRioMyEvents_AdvanceSettings M2, "
                                + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "GarleRioMyEvents_AdvanceSettings M3"
                                + " WHERE M1.ModuleId=@ModuleId AND M2.ModuleId=@ModuleId AND M3.ModuleId=@ModuleId And M2.[Key]='HTMLTemplate' AND M3.[Key]='TemplateGroup';"
                                + " SELECT M4.RemotePortalId FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "GarleRioMyEvents_PortalSharing M4 WHERE M4.ModuleId=@ModuleId"
                       , conn))
                    {
                        // One parameter serves every @ModuleId reference in both statements of the
                        // batch.
                        comm.Parameters.Add("@ModuleId", System.Data.SqlDbType.Int).Value = moduleId;
                        using (var reader = comm.ExecuteReader())
                        {
                            // At this point HasRows covers only the first result set; the second
                            // is checked after NextResult below.
                            if (reader.HasRows)
                            {
                                settings = new MyEventsSettings();
                                reader.Read(); //return first result
                                // Convert.ToInt32 and Convert.ToBoolean throw on DBNull, so a NULL
                                // in any of these columns sends control to the catch block and a
                                // null result.
                                settings.ModuleId = System.Convert.ToInt32(reader["ModuleId"]);
                                settings.Theme = reader["Theme"].ToString();
                                settings.ThemeStyle = reader["ThemeStyle"].ToString();
                                settings.ShowAllCategories = System.Convert.ToBoolean(reader["ShowAllCategories"]);
                                settings.AutoAddChildCategories = System.Convert.ToBoolean(reader["AutoAddChildCategories"]);
                                settings.OpenInTabId = System.Convert.ToInt32(reader["OpenInTabId"]);
                                settings.OpenInModuleId = System.Convert.ToInt32(reader["OpenInModuleId"]);                                
                                settings.DisplayAllAuthors = System.Convert.ToBoolean(reader["DisplayAllAuthors"]);
                                settings.DisplayHeader = System.Convert.ToBoolean(reader["DisplayHeader"]);
                                settings.IsSocialInstance = System.Convert.ToBoolean(reader["IsSocialInstance"]);
                                settings.HideUnlocalizedItems = System.Convert.ToBoolean(reader["HideUnlocalizedItems"]);
                                settings.Imported = System.Convert.ToBoolean(reader["Imported"]);
                                settings.HtmlTemplate = reader["HtmlTemplate"].ToString();
                                settings.TemplateGroup = reader["TemplateGroup"].ToString();
                                // Only three columns are read as possibly NULL; when one is NULL,
                                // its nullable property keeps whatever the new settings object
                                // starts with.
                                if(reader["FilterByEventsLimitByDays"] != System.DBNull.Value)
                                    settings.FilterByEventsLimitByDays = System.Convert.ToInt32(reader["FilterByEventsLimitByDays"]);
                                if (reader["OrderByCustomFieldId"] != System.DBNull.Value)
                                    settings.OrderByCustomFieldId = System.Convert.ToInt32(reader["OrderByCustomFieldId"]);
                                settings.ArticlesOrderBy = reader["ArticlesOrderBy"].ToString();
                                settings.ArticlesOrderByDirection = reader["ArticlesOrderByDirection"].ToString();                                
                                settings.FeaturedOnTop = System.Convert.ToBoolean(reader["FeaturedOnTop"]);
                                settings.FilterOnlyFeatured = System.Convert.ToBoolean(reader["FilterOnlyFeatured"]);
                                settings.ItemsPerPage = System.Convert.ToInt32(reader["ItemsPerPage"]);
                                // Converted to a 16-bit value, so a stored number outside
                                // -32768..32767 throws OverflowException, which is caught below.
                                if (reader["RestrictionByDateRange"] != System.DBNull.Value)
                                    settings.RestrictionByDateRange = System.Convert.ToInt16(reader["RestrictionByDateRange"]);
                                settings.IsPaginationEnabled = System.Convert.ToBoolean(reader["IsPaginationEnabled"]);
                                // The (Byte) cast unboxes, so it works only when the column comes
                                // back as a byte (a SQL tinyint); any other integer type throws
                                // InvalidCastException before the enum cast runs.
                                settings.Visibility = (Visibility)(System.Byte)reader["Visibility"];
                                settings.EventsFilterType = (EventsFilterType)(System.Byte)reader["EventsFilterType"];
                                // Needed because the reader still sits in the first result set
                                // after the single Read above; this moves it to the portal-id
                                // rows.
                                reader.NextResult();
                                if (reader.HasRows)
                                {
                                    while (reader.Read()) //multiple result set
                                    {
                                        // The (int) unbox needs RemotePortalId to be an int
                                        // column. For example, rows 3 and 7 append 3 and then 7 in
                                        // whatever order the server returns them, since the query
                                        // has no ORDER BY.
                                        settings.PortalSharingIdList.Add((int)reader["RemotePortalId"]);
                                    }
                                }
                            }
                        }
                }
            }
            catch(System.Exception ex)
            {
                // Throws away a partly filled object, so a caller never gets settings that were
                // read only up to the failing column.
                settings = null;
                DotNetNuke.Services.Exceptions.Exceptions.LogException(ex);
            }
            return settings;
        }
        /// <summary>
        /// Create/Update settings
        /// </summary>
        /// <param name="settings"></param>
        /// <returns></returns>
        public bool CreateOrUpdate(MyEventsSettings settings)
        {
            // The batch runs only UPDATE statements. A module with no existing row in
            // GarleRioMyEvents, or no HTMLTemplate and TemplateGroup keys, gets nothing written and
            // raises no error.
            try
            {
                // Fetched once and reused for all three table names in the batch.
                var qualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
                // One connection and one command carry all three UPDATE statements, and this code
                // opens no transaction around them.
                using (var conn = QuasaRiaConnectionManager.GetDBConnection())
                {
                     //Update module setings in GarleRioMyEvents
                    using(var comm = new System.Data.SqlClient.SqlCommand("UPDATE " + qualifier + "GarleRioMyEvents"
                         + " SET Theme=@Theme, ThemeStyle=@ThemeStyle, ShowAllCategories=@ShowAllCategories, AutoAddChildCategories=@AutoAddChildCategories,"
                         + " OpenInModuleId=@OpenInModuleId, OpenInTabId=@OpenInTabId,"
                         + " DisplayAllAuthors=@DisplayAllAuthors, DisplayHeader=@DisplayHeader, IsSocialInstance=@IsSocialInstance, HideUnlocalizedItems=@HideUnlocalizedItems, Imported=@Imported,"
                         + " FilterByEventsLimitByDays=@FilterByEventsLimitByDays, OrderByCustomFieldId=@OrderByCustomFieldId, ArticlesOrderBy=@ArticlesOrderBy, ArticlesOrderByDirection=@ArticlesOrderByDirection,"
                         + " FeaturedOnTop=@FeaturedOnTop, FilterOnlyFeatured=@FilterOnlyFeatured,"
                         + " ItemsPerPage=@ItemsPerPage, RestrictionByDateRange=@RestrictionByDateRange, IsPaginationEnabled=@IsPaginationEnabled, Visibility=@Visibility, EventsFilterType=@EventsFilterType"
                         + " WHERE ModuleId=@ModuleId;"
                         + " UPDATE " + qualifier + "GarleRioMyEvents_AdvanceSettings SET [Value]=@HTMLTemplate WHERE ModuleId=@ModuleId AND [Key]='HTMLTemplate';"
                         + " UPDATE " + qualifier + "GarleRioMyEvents_AdvanceSettings SET [Value]=@TemplateGroup WHERE ModuleId=@ModuleId AND [Key]='TemplateGroup'"
                         , conn))
                    {
                        // A null settings argument throws NullReferenceException here, inside the
                        // try, so it ends as a logged exception and false.
                        comm.Parameters.Add("@ModuleId", System.Data.SqlDbType.Int).Value = settings.ModuleId;
                        // A null string leaves the parameter with no value, which SQL Server
                        // reports as a parameter that was not supplied. The call then logs the
                        // error and returns false, and the same holds for every string parameter
                        // here.
                        comm.Parameters.Add("@Theme", System.Data.SqlDbType.NVarChar, 250).Value = settings.Theme;
                        comm.Parameters.Add("@ThemeStyle", System.Data.SqlDbType.NVarChar, 250).Value = settings.ThemeStyle;
                        comm.Parameters.Add("@ShowAllCategories", System.Data.SqlDbType.Bit).Value = settings.ShowAllCategories;
                        comm.Parameters.Add("@AutoAddChildCategories", System.Data.SqlDbType.Bit).Value = settings.AutoAddChildCategories;
                        comm.Parameters.Add("@OpenInModuleId", System.Data.SqlDbType.Int).Value = settings.OpenInModuleId;
                        comm.Parameters.Add("@OpenInTabId", System.Data.SqlDbType.Int).Value = settings.OpenInTabId;
                        comm.Parameters.Add("@DisplayAllAuthors", System.Data.SqlDbType.Bit).Value = settings.DisplayAllAuthors;
                        comm.Parameters.Add("@DisplayHeader", System.Data.SqlDbType.Bit).Value = settings.DisplayHeader;
                        comm.Parameters.Add("@IsSocialInstance", System.Data.SqlDbType.Bit).Value = settings.IsSocialInstance;
                        comm.Parameters.Add("@HideUnlocalizedItems", System.Data.SqlDbType.Bit).Value = settings.HideUnlocalizedItems;
                        comm.Parameters.Add("@Imported", System.Data.SqlDbType.Bit).Value = settings.Imported;
                        // Nullable values with no value become DBNull.Value and are written as SQL
                        // NULL; the (object) cast gives both branches of the conditional a common
                        // type.
                        comm.Parameters.Add("@FilterByEventsLimitByDays", System.Data.SqlDbType.Int).Value = (settings.FilterByEventsLimitByDays.HasValue ? (object)settings.FilterByEventsLimitByDays.Value : System.DBNull.Value);
                        comm.Parameters.Add("@OrderByCustomFieldId", System.Data.SqlDbType.Int).Value = (settings.OrderByCustomFieldId.HasValue ? (object)settings.OrderByCustomFieldId.Value : System.DBNull.Value);
                        comm.Parameters.Add("@ArticlesOrderBy", System.Data.SqlDbType.NVarChar,50).Value = settings.ArticlesOrderBy;
                        // Declared as a 4-character varchar, the only non-Unicode string parameter
                        // here.
                        comm.Parameters.Add("@ArticlesOrderByDirection", System.Data.SqlDbType.VarChar, 4).Value = settings.ArticlesOrderByDirection;
                        // With an explicit Size, SqlClient sends at most that many characters, so
                        // a template value longer than 250 characters is cut rather than rejected.
                        comm.Parameters.Add("@HTMLTemplate", System.Data.SqlDbType.NVarChar, 250).Value = settings.HtmlTemplate;
                        comm.Parameters.Add("@TemplateGroup", System.Data.SqlDbType.NVarChar, 150).Value = settings.TemplateGroup;
                        comm.Parameters.Add("@FeaturedOnTop", System.Data.SqlDbType.Bit).Value = settings.FeaturedOnTop;
                        comm.Parameters.Add("@FilterOnlyFeatured", System.Data.SqlDbType.Bit).Value = settings.FilterOnlyFeatured;
                        comm.Parameters.Add("@ItemsPerPage", System.Data.SqlDbType.Int).Value = settings.ItemsPerPage;
                        comm.Parameters.Add("@RestrictionByDateRange", System.Data.SqlDbType.Int).Value = (settings.RestrictionByDateRange.HasValue ? (object)settings.RestrictionByDateRange.Value : System.DBNull.Value);
                        comm.Parameters.Add("@IsPaginationEnabled", System.Data.SqlDbType.Bit).Value = settings.IsPaginationEnabled;
                        // Sent as TinyInt to match Get, which reads the column back by unboxing a
                        // byte.
                        comm.Parameters.Add("@Visibility", System.Data.SqlDbType.TinyInt).Value = settings.Visibility;
                        comm.Parameters.Add("@EventsFilterType", System.Data.SqlDbType.TinyInt).Value = settings.EventsFilterType;
                        //Execute command
                        comm.ExecuteNonQuery();
                    }
                   
                }
            }
            catch(System.Exception ex)
            {
                // Every failure, including the null-argument and missing-parameter cases, is
                // logged and turned into false; the exception is not rethrown.
                DotNetNuke.Services.Exceptions.Exceptions.LogException(ex);
                return false;
            }
            // true means only that the batch ran without an exception, not that any row changed.
            return true;
        }
    }
}
