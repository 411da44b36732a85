/*
 * Loads and saves one module's filter menu settings in SQL Server with plain ADO.NET command
 * batches. `GetFilterMenuSettings` runs two SELECTs in one command and fills a
 * `FilterMenuSettings` object from the FilterMenu row and its `PortalSharingIdList` from the
 * FilterMenu_PortalSharing rows. `SaveFilterMenuSettings` sends one batch that updates the
 * FilterMenu row, deletes the module's sharing rows and inserts one row per list entry. Both
 * methods catch every exception, log it with the current portal settings, and report failure as
 * null or false instead of throwing. The save only updates, so it never creates a FilterMenu row
 * for a new module.
 */
using DotNetNuke.Entities.Portals;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web;

namespace EvriRen.Modules.LanraVexNews.Widgets.FilterMenu
{
    public static class FilterMenuDB
    {
        #region Public methods
        /// <summary>
        /// Returns null when no FilterMenu row matches `moduleId`, and also after any exception, so
        /// a caller cannot tell "no settings" from a failed read by the result alone.
        /// </summary>
        public static FilterMenuController.FilterMenuSettings GetFilterMenuSettings(int moduleId)
        {
            FilterMenuController.FilterMenuSettings filterMenuSettings = null;

            try
            {
                // Nothing in this method opens the connection, and `ExecuteReader` needs an open
                // one, so the connection from `GetDBConnection` must already be open.
                using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // Two SELECT statements share one command text, separated only by whitespace.
                    // The reader returns their result sets in this order, settings row first and
                    // sharing rows second, which the `NextResult` call below depends on.
                    using (SqlCommand cmd = new SqlCommand(
                        "SELECT " +
                            "ModuleID, " +
                            "ThemeName, " +
                            "Style, " +
                            "HTMLTemplate, " +
                            "ShowAllCategories, " +
                            "AutoAddChildCategories, " +
                            "OpenInTabID, " +
                            "OpenInModuleID, " +
                            "DisplayAllAuthors, " +
                            "Imported, " +
                            "SelectionType, " +
                            "PostBackType, " +
                            "ShowOrderBy, " +
                            "OrderBySelection, " +
                            "ShowCategoryFilter, " +
                            "ShowAuthorFilter, " +
                            "ExpandAllCategories, " +
                            "ExpandAllAuthors, " +
                            "ArticlesCountByCategory, " +
                            "ArticlesCountByAuthor, " +
                            "FilterByArticles, " +
                            "FilterByEvents, " +
                            "FilterByEventsLimitByDays, " +
                            "UseANDOperatorByCategory, " +
                            "Visibility, " +
                            "EventsFilterType " +
                        "FROM " +
                            QuasaRiaConnectionManager.GetOwnerAndQualifier() + "[FilterMenu] " +
                        "WHERE " +
                            "ModuleID = @ModuleID  " +
                        
                        "SELECT " +
                            "PortalID " +
                        "FROM " +
                            QuasaRiaConnectionManager.GetOwnerAndQualifier() + "[FilterMenu_PortalSharing] " +
                        "WHERE " +
                            "ModuleID = @ModuleID  "

                        , connection))
                    {
                        // The single `@ModuleID` parameter serves both SELECTs in the batch.
                        cmd.Parameters.Add("@ModuleID", SqlDbType.Int).Value = moduleId;

                        using (SqlDataReader data = cmd.ExecuteReader())
                        {
                            // With no matching settings row the object is never created and the
                            // method returns null; the sharing result set is not read at all.
                            if (data.HasRows)
                            {
                                filterMenuSettings = new FilterMenuController.FilterMenuSettings();

                                // `Read` is called once, so if several FilterMenu rows had the
                                // same `ModuleID` only the first would be used.
                                data.Read();

                                filterMenuSettings.ModuleID = Convert.ToInt32(data["ModuleID"]);
                                filterMenuSettings.Theme = data["ThemeName"].ToString();
                                filterMenuSettings.ThemeStyle = data["Style"].ToString();
                                filterMenuSettings.HTMLTemplate = data["HTMLTemplate"].ToString();
                                filterMenuSettings.ShowAllCategories = Convert.ToBoolean(data["ShowAllCategories"]);
                                filterMenuSettings.AutoAddChildCategories = Convert.ToBoolean(data["AutoAddChildCategories"]);

                                // Both open-in IDs are assigned only when both columns are
                                // non-NULL. For example, `OpenInTabID` = 5 with `OpenInModuleID`
                                // NULL leaves both properties at their defaults.
                                if (data["OpenInTabID"] != DBNull.Value && data["OpenInModuleID"] != DBNull.Value)
                                {
                                    filterMenuSettings.OpenInTabID = Convert.ToInt32(data["OpenInTabID"]);
                                    filterMenuSettings.OpenInModuleID = Convert.ToInt32(data["OpenInModuleID"]);
                                }

                                filterMenuSettings.DisplayAllAuthors = Convert.ToBoolean(data["DisplayAllAuthors"]);
                                filterMenuSettings.Imported = Convert.ToBoolean(data["Imported"]);
                                // `Convert.ToByte` throws `OverflowException` for values outside
                                // 0–255, which the catch below turns into a null result.
                                filterMenuSettings.SelectionType = Convert.ToByte(data["SelectionType"]);
                                filterMenuSettings.PostBackType = Convert.ToByte(data["PostBackType"]);
                                filterMenuSettings.ShowOrderBy = Convert.ToBoolean(data["ShowOrderBy"]);
                                filterMenuSettings.OrderBySelection = data["OrderBySelection"].ToString();
                                filterMenuSettings.ShowCategoryFilter = Convert.ToBoolean(data["ShowCategoryFilter"]);
                                filterMenuSettings.ShowAuthorFilter = Convert.ToBoolean(data["ShowAuthorFilter"]);
                                filterMenuSettings.ExpandAllCategories = Convert.ToBoolean(data["ExpandAllCategories"]);
                                filterMenuSettings.ExpandAllAuthors = Convert.ToBoolean(data["ExpandAllAuthors"]);
                                filterMenuSettings.ArticlesCountByCategory = Convert.ToBoolean(data["ArticlesCountByCategory"]);
                                filterMenuSettings.ArticlesCountByAuthor = Convert.ToBoolean(data["ArticlesCountByAuthor"]);
                                filterMenuSettings.FilterByArticles = Convert.ToBoolean(data["FilterByArticles"]);
                                filterMenuSettings.FilterByEvents = Convert.ToBoolean(data["FilterByEvents"]);
                                // A NULL day limit leaves the property without a value; the save
                                // writes `DBNull` in that case, so NULL survives a load/save round
                                // trip.
                                if (data["FilterByEventsLimitByDays"] != DBNull.Value)
                                {
                                    filterMenuSettings.FilterByEventsLimitByDays = Convert.ToInt32(data["FilterByEventsLimitByDays"]);
                                }
                                filterMenuSettings.UseANDOperatorByCategory = Convert.ToBoolean(data["UseANDOperatorByCategory"]);
                                // These are unboxing casts, so the columns must come back as
                                // `byte` (tinyint). A NULL or any other integer type throws
                                // `InvalidCastException`, and the method returns null.
                                filterMenuSettings.Visibility = (Visibility)((byte)data["Visibility"]);
                                filterMenuSettings.EventsFilterType = (EventsFilterType)((byte)data["EventsFilterType"]);

                                // Moves to the second result set, which holds the module's
                                // FilterMenu_PortalSharing rows.
                                data.NextResult();

                                if (data.HasRows)
                                {
                                    while (data.Read())
                                    {
                                        // The `(int)` unboxing cast requires `PortalID` to be an
                                        // int column. IDs are appended in the order the query
                                        // returns them, with no de-duplication.
                                        filterMenuSettings.PortalSharingIdList.Add((int)data["PortalID"]);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Discards any partly filled object, so a failure midway never hands back
                // half-loaded settings.
                filterMenuSettings = null;
                // The exception is logged and not rethrown, so callers see only the null return.
                DataAccess.LogException(ex, "GetFilterMenuSettings", 1, PortalController.GetCurrentPortalSettings());
            }

            return filterMenuSettings;
        }

        /// <summary>
        /// Returns true whenever the batch runs without throwing. Rows affected are not checked, so
        /// an UPDATE that matches no FilterMenu row still returns true.
        /// </summary>
        public static bool SaveFilterMenuSettings(FilterMenuController.FilterMenuSettings filterMenuSettings)
        {
            try
            {
                string ownerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();

                // Builds one INSERT per list entry, numbering the parameter names by position. For
                // example, the list [3, 7] yields two INSERTs that use `@PortalID0` and
                // `@PortalID1`; the ID values themselves are bound later as parameters, not put in
                // the text.
                string portalSharingInserts = string.Empty;
                int portalIndex = 0;
                foreach (int portalId in filterMenuSettings.PortalSharingIdList)
                {
                    portalSharingInserts +=
                        "INSERT INTO " +
                            ownerAndQualifier + "[FilterMenu_PortalSharing] " +
                        "(ModuleID, PortalID) " +
                        "VALUES " +
                            "(@ModuleID, @PortalID" + portalIndex + ") ";
                    portalIndex++;
                }

                // Like the read path, this relies on `GetDBConnection` returning an open
                // connection, because `ExecuteNonQuery` is called without `Open`.
                using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // The statements run in order: UPDATE, then DELETE, then the generated
                    // INSERTs. Deleting first makes the saved list replace the stored one, and an
                    // empty list leaves the module with no sharing rows.
                    using (SqlCommand cmd = new SqlCommand(
                        "UPDATE " +
                            ownerAndQualifier + "[FilterMenu] " +
                        "SET " +
                            "ThemeName = @ThemeName, " +
                            "Style = @Style, " +
                            "HTMLTemplate = @HTMLTemplate, " +
                            "ShowAllCategories = @ShowAllCategories, " +
                            "AutoAddChildCategories = @AutoAddChildCategories, " +
                            "OpenInTabID = @OpenInTabID, " +
                            "OpenInModuleID = @OpenInModuleID, " +
                            "DisplayAllAuthors = @DisplayAllAuthors, " +
                            "Imported = @Imported, " +
                            "SelectionType = @SelectionType, " +
                            "PostbackType = @PostbackType, " +
                            "ShowOrderBy = @ShowOrderBy, " +
                            "OrderBySelection = @OrderBySelection, " +
                            "ShowCategoryFilter = @ShowCategoryFilter, " +
                            "ShowAuthorFilter = @ShowAuthorFilter, " +
                            "ExpandAllCategories = @ExpandAllCategories, " +
                            "ExpandAllAuthors = @ExpandAllAuthors, " +
                            "ArticlesCountByCategory = @ArticlesCountByCategory, " +
                            "ArticlesCountByAuthor = @ArticlesCountByAuthor, " +
                            "FilterByArticles = @FilterByArticles, " +
                            "FilterByEvents = @FilterByEvents, " +
                            "FilterByEventsLimitByDays = @FilterByEventsLimitByDays, " +
                            "UseANDOperatorByCategory = @UseANDOperatorByCategory, " +
                            "Visibility = @Visibility, " +
                            "EventsFilterType = @EventsFilterType " +
                        "WHERE " +
                            "ModuleID = @ModuleID  " +

                        "DELETE FROM " +
                            ownerAndQualifier + "[FilterMenu_PortalSharing] " +
                        "WHERE " +
                            "ModuleID = @ModuleID " +

                        portalSharingInserts

                        , connection))
                    {
                        cmd.Parameters.Add("@ModuleID", SqlDbType.Int).Value = filterMenuSettings.ModuleID;
                        // The batch clears every sharing row for the module and then inserts one
                        // row for each entry of PortalSharingIdList.
                        int portalParamIndex = 0;
                        // This loop must enumerate the same list in the same order as the
                        // text-building loop, so that `@PortalID<n>` here matches `@PortalID<n>`
                        // in the SQL. The list must not change between the two loops, or a
                        // parameter would be missing or extra.
                        foreach (int portalId in filterMenuSettings.PortalSharingIdList)
                        {
                            cmd.Parameters.Add("@PortalID" + portalParamIndex, SqlDbType.Int).Value = portalId;
                            portalParamIndex++;
                        }
                        cmd.Parameters.Add("@ThemeName", SqlDbType.NVarChar, 250).Value = filterMenuSettings.Theme;
                        cmd.Parameters.Add("@Style", SqlDbType.NVarChar, 250).Value = filterMenuSettings.ThemeStyle;
                        cmd.Parameters.Add("@HTMLTemplate", SqlDbType.NVarChar, 250).Value = filterMenuSettings.HTMLTemplate;
                        cmd.Parameters.Add("@ShowAllCategories", SqlDbType.Bit).Value = filterMenuSettings.ShowAllCategories;
                        cmd.Parameters.Add("@AutoAddChildCategories", SqlDbType.Bit).Value = filterMenuSettings.AutoAddChildCategories;
                        // A missing open-in ID is stored as 0, not NULL. When the row is loaded
                        // again, 0 is non-NULL, so the property comes back as 0 rather than
                        // without a value.
                        cmd.Parameters.Add("@OpenInTabID", SqlDbType.Int).Value = !filterMenuSettings.OpenInTabID.HasValue ? 0 : filterMenuSettings.OpenInTabID;
                        cmd.Parameters.Add("@OpenInModuleID", SqlDbType.Int).Value = !filterMenuSettings.OpenInModuleID.HasValue ? 0 : filterMenuSettings.OpenInModuleID;
                        cmd.Parameters.Add("@DisplayAllAuthors", SqlDbType.Bit).Value = filterMenuSettings.DisplayAllAuthors;
                        cmd.Parameters.Add("@Imported", SqlDbType.Bit).Value = filterMenuSettings.Imported;
                        // The byte values map to tinyint columns, matching the `Convert.ToByte`
                        // reads in `GetFilterMenuSettings`.
                        cmd.Parameters.Add("@SelectionType", SqlDbType.TinyInt).Value = filterMenuSettings.SelectionType;
                        cmd.Parameters.Add("@PostbackType", SqlDbType.TinyInt).Value = filterMenuSettings.PostBackType;
                        cmd.Parameters.Add("@ShowOrderBy", SqlDbType.Bit).Value = filterMenuSettings.ShowOrderBy;
                        cmd.Parameters.Add("@OrderBySelection", SqlDbType.NVarChar, 100).Value = filterMenuSettings.OrderBySelection;
                        cmd.Parameters.Add("@ShowCategoryFilter", SqlDbType.Bit).Value = filterMenuSettings.ShowCategoryFilter;
                        cmd.Parameters.Add("@ShowAuthorFilter", SqlDbType.Bit).Value = filterMenuSettings.ShowAuthorFilter;
                        cmd.Parameters.Add("@ExpandAllCategories", SqlDbType.Bit).Value = filterMenuSettings.ExpandAllCategories;
                        cmd.Parameters.Add("@ExpandAllAuthors", SqlDbType.Bit).Value = filterMenuSettings.ExpandAllAuthors;
                        cmd.Parameters.Add("@ArticlesCountByCategory", SqlDbType.Bit).Value = filterMenuSettings.ArticlesCountByCategory;
                        cmd.Parameters.Add("@ArticlesCountByAuthor", SqlDbType.Bit).Value = filterMenuSettings.ArticlesCountByAuthor;
                        cmd.Parameters.Add("@FilterByArticles", SqlDbType.Bit).Value = filterMenuSettings.FilterByArticles;
                        cmd.Parameters.Add("@FilterByEvents", SqlDbType.Bit).Value = filterMenuSettings.FilterByEvents;
                        // The `(object)` cast lets both branches of the conditional share a type,
                        // so that "no value" is sent as `DBNull` (NULL) instead of 0.
                        cmd.Parameters.Add("@FilterByEventsLimitByDays", SqlDbType.Int).Value = !filterMenuSettings.FilterByEventsLimitByDays.HasValue ? (object)DBNull.Value : filterMenuSettings.FilterByEventsLimitByDays;
                        cmd.Parameters.Add("@UseANDOperatorByCategory", SqlDbType.Bit).Value = filterMenuSettings.UseANDOperatorByCategory;
                        // The read path unboxes these columns straight to `byte` before casting to
                        // the enums, so only values 0–255 can be stored and read back.
                        cmd.Parameters.Add("@Visibility", SqlDbType.TinyInt).Value = filterMenuSettings.Visibility;
                        cmd.Parameters.Add("@EventsFilterType", SqlDbType.TinyInt).Value = filterMenuSettings.EventsFilterType;

                        // Runs the whole batch in one round trip; any failing statement throws
                        // into the catch below.
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, "SavePostSettings", 1, PortalController.GetCurrentPortalSettings());
                // Failure is reported only as false after logging; the exception is not rethrown.
                return false;
            }

            // Reached only when the save did not throw; a logged failure returns false above.
            return true;
        }
        #endregion
    }
}
