using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Services.Search;
using DotNetNuke.Entities.Users;
using System.Data;
using DotNetNuke.Common.Utilities;
using System.Data.SqlClient;
using System.Globalization;
using System.Web;

namespace EvriRen.Modules.LanraVexNews.CustomFields
{
    /// <summary>
    /// Container class for all methods which access the database directly.
    /// </summary>
    public static partial class CustomFieldsDB
    {
        #region "Get Field Min/Max Value"

        /// <summary>Function used to get the min/max value of a given text or number custom field ID</summary>
        /// <param name="portalSettings">The current portal's settings</param>
        /// <param name="customFieldId">The ID of the Custom Field to get the min/max value of</param>
        /// <param name="columnName">The table column name of the Custom Field to get the min/max value of (i.e. '[Number1])</param>
        /// <param name="searchSettings">An object containing the settings required for searching articles</param>
        /// <param name="newsModuleId">The Module ID of the current News instance</param>
        /// <param name="userInfo">The current user's information</param>
        /// <param name="userDnnId">The DNN User ID to return articles related to</param>
        /// <param name="groupDnnId">The (optional) DNN Group ID to return articles related to</param>
        /// <param name="startDate">(optional) An optional date passed to the query as a range start</param>
        /// <param name="queryStringLoadFieldsTemplateId">Only custom fields related to this template are taken into account</param>
        /// <returns>The RangeMinMax whose minimum and maximum values are the lowest and highest values for the given custom field ID</returns>
        public static RangeMinMax GetCustomFieldMinMaxValue(PortalSettings portalSettings, int customFieldId, string columnName, SearchController.SearchSettings searchSettings, int newsModuleId, UserInfo userInfo, int userDnnId, int groupDnnId, DateTime? startDate, int queryStringLoadFieldsTemplateId)
        {
            RangeMinMax minMaxValue = new RangeMinMax();
            // A missing column name returns the default RangeMinMax without touching the database.
            if (String.IsNullOrEmpty(columnName))
            { return minMaxValue; } // Nothing else we can do.
            // The column name is concatenated into the SQL text, so it must be a single identifier
            // of letters, digits and underscores, optionally in brackets. "[Number1]" passes,
            // while "Number1;x" or "a.b" return the empty result.
            if (!Regex.IsMatch(columnName, @"^\[?[A-Za-z0-9_]+\]?$"))
            { return minMaxValue; } // Only plain column names are accepted.
            try
            {
                // Get settings
                SettingsController controller = new SettingsController();
                SettingsController.NewsPortalSettings settingsPortal = controller.GetPortalSettings(portalSettings.PortalId);
                SettingsController.NewsModuleSettings settingsModule = controller.GetModuleSettings(settingsPortal, newsModuleId);

                //Determine permissions
                PermissionsController permissionsController = new PermissionsController();
                PermissionsController.Permissions currentUserPermissions = permissionsController.GetPermissions(portalSettings, userInfo, settingsModule);

                // Get the database owner and object qualifier
                string objectsQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();

                // Setup min/max search query
                StringBuilder qSearch = new StringBuilder();

                // Open database connection
                using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // MIN and MAX aggregate over the derived table x. With no matching rows the
                    // query still returns one row, with both values NULL, so callers get empty
                    // strings or unchanged defaults rather than an error.
                    qSearch.Append("SELECT MIN(x." + columnName + ") AS MinValue, MAX(x." + columnName + ") AS MaxValue " +
                                    "FROM (SELECT q2.* FROM " + objectsQualifier + "EasyDNNNews n " +
                                    "INNER JOIN " + objectsQualifier + "EasyDNNNewsModules ON n.ModuleID = " + objectsQualifier + "EasyDNNNewsModules.ModuleID ");

                    // A user filter takes precedence over a group filter. The group join is used
                    // only when userDnnId is 0, and zero means "no filter" for both.
                    if (userDnnId != 0)
                    {
                        qSearch.Append("INNER JOIN " + objectsQualifier + "Users ON n.CreatedByUserID = " + objectsQualifier + "Users.UserID ");
                    }
                    else if (groupDnnId != 0)
                    {
                        qSearch.Append("INNER JOIN " + objectsQualifier + "Users ON n.CreatedByUserID = " + objectsQualifier + "Users.UserID " +
                                       "INNER JOIN " + objectsQualifier + "UserRoles ur ON ur.UserID = n.CreatedByUserID AND ur.RoleID = @14 ");
                    }

                    // @0503 appears in the SQL only when SearchOnlySelectedCFGroup is set, but the
                    // parameter is always added. Unreferenced parameters are harmless to SQL
                    // Server.
                    string customFieldsJoin = "INNER JOIN (SELECT cf.* FROM " + objectsQualifier + "EasyDNNNewsCustomFields cf " +
                                "WHERE cf.Q2ID = @0" +
                                (searchSettings.SearchOnlySelectedCFGroup ? " AND cf.LoadFieldsTemplateId = @0503" : "") +
                                ") q2 ON q2.EasyDNNNewsId = n.EasyDNNNewsId ";
                    // A NULL @16 means no start limit. Otherwise an event qualifies if it starts
                    // or ends on or after @16. When SearchEventsLimitByDays has a value, only its
                    // presence matters: events must not have ended yet, or, with no end date, must
                    // not have started yet.
                    string eventsFilter = "SELECT e.EasyDNNNewsId FROM " + objectsQualifier + "EasyDNNNews_Events e " +
                                "WHERE (@16 IS NULL OR e.EventStartDate >= @16 OR e.EventEndDate >= @16)" +
                                (searchSettings.SearchEventsLimitByDays.HasValue ? " AND (e.EventEndDate >= GETDATE() OR (e.EventEndDate IS NULL AND e.EventStartDate >= GETDATE()))" : "");

                    // With both flags set, plain articles (those with no event row) are combined
                    // with events that pass the event filter.
                    if (searchSettings.SearchArticles & searchSettings.SearchEvents)
                    {
                        qSearch.Append(customFieldsJoin +
                                "WHERE " + objectsQualifier + "EasyDNNNewsModules.PortalID = @1 " +                 // News Module Instances
                                "AND (n.EasyDNNNewsId NOT IN (SELECT EasyDNNNewsId FROM " + objectsQualifier + "EasyDNNNews_Events) " +
                                "OR n.EasyDNNNewsId IN (" + eventsFilter + "))");
                    }
                    else if (searchSettings.SearchArticles)
                    {
                        qSearch.Append(customFieldsJoin +
                                "WHERE " + objectsQualifier + "EasyDNNNewsModules.PortalID = @1 " +                  // News Module Instances
                                "AND n.EasyDNNNewsId NOT IN (SELECT EasyDNNNewsId FROM " + objectsQualifier + "EasyDNNNews_Events)");
                    }
                    else
                    {
                        qSearch.Append(customFieldsJoin +
                                "WHERE " + objectsQualifier + "EasyDNNNewsModules.PortalID = @1 " +
                                "AND n.EasyDNNNewsId IN (" + eventsFilter + ")");
                    }
                    // The closing parenthesis ends the derived table x and must stay last, after
                    // the optional user condition.
                    qSearch.Append((userDnnId != 0 ? " AND n.CreatedByUserID = @13" : "") + ") x");

                    using (SqlCommand cmdIdx = new SqlCommand(qSearch.ToString(), cn))
                    {
                        cmdIdx.Parameters.Add("@0", SqlDbType.Int).Value = customFieldId;         // Custom Field Search ID
                        cmdIdx.Parameters.Add("@1", SqlDbType.Int).Value = portalSettings.PortalId;   // Current Portal ID
                        cmdIdx.Parameters.Add("@2", SqlDbType.Int).Value = newsModuleId;    // Current Module Instance ID
                        cmdIdx.Parameters.Add("@6", SqlDbType.Int).Value = userInfo.UserID;        // Current user ID (if logged in)
                        cmdIdx.Parameters.Add("@10", SqlDbType.Bit).Value = (userInfo.IsSuperUser || userInfo.IsInRole(portalSettings.AdministratorRoleName));
                        cmdIdx.Parameters.Add("@11", SqlDbType.Bit).Value = settingsModule.PermissionsPMSource;                // Currently Set PM Source
                        cmdIdx.Parameters.Add("@12", SqlDbType.Bit).Value = currentUserPermissions.ShowAllCategories;          // Allow unlimited category display
                        cmdIdx.Parameters.Add("@7", SqlDbType.Bit).Value = currentUserPermissions.AddEditCategories;          // Editor Permissions
                        cmdIdx.Parameters.Add("@8", SqlDbType.Bit).Value = settingsModule.UserCanEditOnlyTheirArticles;        // Limit editing to their own posts only
                        cmdIdx.Parameters.Add("@24", SqlDbType.Bit).Value = currentUserPermissions.ApproveArticles;             // Allow users to Approve Articles
                        // 0 means all categories, 2 means selected categories plus their children,
                        // and 1 means selected categories only.
                        cmdIdx.Parameters.Add("@0501", SqlDbType.TinyInt).Value = (byte)(searchSettings.ShowAllCategories ? 0 : searchSettings.AutoAddChildCategories ? 2 : 1);
                        cmdIdx.Parameters.Add("@0502", SqlDbType.Int).Value = searchSettings.ModuleID;
                        cmdIdx.Parameters.Add("@0503", SqlDbType.Int).Value = queryStringLoadFieldsTemplateId;
                        cmdIdx.Parameters.Add("@0504", SqlDbType.Bit).Value = searchSettings.DisplayAllAuthors;
                        cmdIdx.Parameters.Add("@13", SqlDbType.Int).Value = userDnnId;                               // User Filter (if applicable)
                        cmdIdx.Parameters.Add("@14", SqlDbType.Int).Value = groupDnnId;                              // Group Filter (if applicable)
                        // The nullable date is boxed when present. DBNull makes @16 IS NULL true,
                        // which disables the date condition.
                        cmdIdx.Parameters.Add("@16", SqlDbType.DateTime).Value = startDate.HasValue ? (object)startDate : System.DBNull.Value;   // Range Start (if applicable)

                        // The aggregate yields at most one row, so SingleRow loses nothing.
                        using (SqlDataReader rdrMinMax = cmdIdx.ExecuteReader(System.Data.CommandBehavior.SingleRow))
                        {
                            if (rdrMinMax.HasRows)
                            {
                                rdrMinMax.Read();
                                // Conversion errors for this column are caught and logged locally,
                                // so the reader still closes normally and the method returns
                                // whatever values were set before the failure.
                                if (columnName == "Q10")
                                {
                                    try
                                    {
                                        if (rdrMinMax["MinValue"] != System.DBNull.Value) { minMaxValue.MinValue = Convert.ToDateTime(rdrMinMax["MinValue"], CultureInfo.InvariantCulture).ToString("yyyy/MM/dd", CultureInfo.InvariantCulture); }
                                        if (rdrMinMax["MaxValue"] != System.DBNull.Value) { minMaxValue.MaxValue = Convert.ToDateTime(rdrMinMax["MaxValue"], CultureInfo.InvariantCulture).ToString("yyyy/MM/dd", CultureInfo.InvariantCulture); }
                                        // When every value is the same, the minimum is replaced
                                        // with the formatted earliest date, so the filter shows a range
                                        // rather than a single point.
                                        if (rdrMinMax["MinValue"] != System.DBNull.Value && rdrMinMax["MaxValue"] != System.DBNull.Value && minMaxValue.MinValue == minMaxValue.MaxValue)
                                        { minMaxValue.MinValue = DateTime.MinValue.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture); }
                                    }
                                    catch (Exception exc)
                                    {
                                        DataAccess.LogException(exc, "Error in GetCustomFieldMinMaxValue: converting Q10", 1, PortalController.GetCurrentPortalSettings());
                                    }
                                }
                                else if (columnName == "SDate1")
                                {
                                    // For this column, values are set only when both ends exist
                                    // and differ. Otherwise both stay at the RangeMinMax defaults.
                                    if (rdrMinMax["MinValue"] != System.DBNull.Value && rdrMinMax["MaxValue"] != System.DBNull.Value && rdrMinMax["MinValue"].ToString() != rdrMinMax["MaxValue"].ToString())
                                    {
                                        minMaxValue.MinValue = rdrMinMax["MinValue"].ToString();
                                        minMaxValue.MaxValue = rdrMinMax["MaxValue"].ToString();
                                    }
                                }
                                else
                                {
                                    // DBNull.ToString() gives an empty string, so an empty result
                                    // yields empty min and max here.
                                    minMaxValue.MinValue = rdrMinMax["MinValue"].ToString();
                                    minMaxValue.MaxValue = rdrMinMax["MaxValue"].ToString();
                                    // For equal non-null ends the minimum drops to "0", giving a
                                    // range such as 0 to 5 instead of 5 to 5.
                                    if (rdrMinMax["MinValue"] != System.DBNull.Value && rdrMinMax["MaxValue"] != System.DBNull.Value && minMaxValue.MinValue == minMaxValue.MaxValue)
                                    { minMaxValue.MinValue = "0"; }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // Any failure, including settings, permissions or connection errors, is only
                // logged. The caller always receives a RangeMinMax, possibly partly filled.
                DataAccess.LogException(exc, "Error in GetCustomFieldMinMaxValue", 1, PortalController.GetCurrentPortalSettings());
            }
            return minMaxValue;
        }

        #endregion
    }
}
