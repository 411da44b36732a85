/*
 * Reads and writes the search module's settings, its category-to-field-template mappings and a
 * portal user lookup, each as one parameterized SQL batch with QuasaRiaConnectionManager's owner
 * and qualifier prefixed to every table name. InsertUpdateSettings and GetSearchSettings mirror
 * each other column for column: enums travel as tinyint bytes, nullable ints as DBNull and
 * SettingsJson as text, while the shared-portal ID list is read from a second table the save never
 * writes. Most methods log failures and return a default (null, an empty DataSet or an empty
 * list). DeleteCategoryFieldItems and GetFieldTemplateByCategoryID catch nothing, so their errors
 * reach the caller.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Data;

namespace EvriRen.Modules.LanraVexNews 
{
    using EvriRen.Modules.LanraVexNews.FrameworkHelpers;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.ServiceModel;
    using System.Web.UI.HtmlControls;
    using System;
    using DotNetNuke.Entities.Portals;
    using DotNetNuke.Entities.Users;
    using System.Data;
    using System.Collections.Generic;
    using System.Linq;
    using DotNetNuke.Services.Localization;
    using DotNetNuke.Entities.Modules;
    using DotNetNuke.Common.Utilities;
    using DotNetNuke.Entities.Tabs;

    public static class SearchDB
    {
        /// <summary>
        /// Updates the module's settings row, or inserts one when the module has none, and then
        /// copies the module's GUID from the Modules table onto it. Errors are logged and swallowed,
        /// so a caller cannot tell whether the save happened.
        /// </summary>
        public static void InsertUpdateSettings(SearchController.SearchSettings searchSettings)
        {
            // Fetched once and concatenated into the SQL text, because table names cannot be
            // passed as parameters; every value goes through a parameter instead.
            string qualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
    
            try
            {
                // One batch does the upsert and then the GUID copy, which runs after either
                // branch. If Modules has no row for the ID, @GUID keeps its initial NULL and the
                // settings row gets a NULL GUID.
                using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
                using (SqlCommand comm = new SqlCommand(@"if exists (select [ModuleID] from " + qualifier + @"LanraVexNewsSearchSettings where [ModuleID] = @ModuleID) update " + qualifier + @"LanraVexNewsSearchSettings set [SharingPortalID] = @SharingPortalID, [DisplayAllAuthors] = @DisplayAllAuthors, [SearchButtonPosition] = @SearchButtonPosition, [DisplayStyle] = @DisplayStyle, [HTMLTemplate] = @HTMLTemplate, [SearchTemplate] = @SearchTemplate, [SearchWay] = @SearchWay, [DisplayResults] = @DisplayResults, [ShowAllCategories] = @ShowAllCategories, [AutoAddChildCategories] = @AutoAddChildCategories, [IsSocialInstance] = @IsSocialInstance, [HideUnlocalizedItems] = @HideUnlocalizedItems, [AutoComplete] = @AutoComplete, [Imported] = @Imported, [FieldsTemplateID] = @FieldsTemplateID, [DisplayHeader] = @DisplayHeader, [SearchType] = @SearchType, [UseCategoriesFieldTemplates] = @UseCategoriesFieldTemplates, [SearchArticles] = @SearchArticles, [SearchEvents] = @SearchEvents, [SearchEventsLimitByDays] = @SearchEventsLimitByDays, [SearchOnlySelectedCFGroup] = @SearchOnlySelectedCFGroup, [Visibility] = @Visibility, [ResetButtonVisible] = @ResetButtonVisible, [SearchBarOrientation] = @SearchBarOrientation, [EventsFilterType] = @EventsFilterType, [SettingsJson] = @SettingsJson, [AutocompleteLinkFromNewsDetails] = @AutocompleteLinkFromNewsDetails, [CFUseORBetweenElements] = @CFUseORBetweenElements, [ShowCFUseORBetweenElements] = @ShowCFUseORBetweenElements where [ModuleID] = @ModuleID else insert into " + qualifier + @"LanraVexNewsSearchSettings ([ModuleID], [SharingPortalID], [DisplayAllAuthors], [SearchButtonPosition], [DisplayStyle], [HTMLTemplate], [SearchTemplate], [SearchWay], [DisplayResults], [ShowAllCategories], [AutoAddChildCategories], [IsSocialInstance], [HideUnlocalizedItems], [AutoComplete], [Imported], [FieldsTemplateID], [DisplayHeader], [SearchType], [UseCategoriesFieldTemplates], [SearchArticles], [SearchEvents], [SearchEventsLimitByDays], [SearchOnlySelectedCFGroup], [Visibility], [ResetButtonVisible], [SearchBarOrientation], [EventsFilterType], [SettingsJson], [AutocompleteLinkFromNewsDetails], [CFUseORBetweenElements], [ShowCFUseORBetweenElements]) values " +
                    "(@ModuleID, @SharingPortalID, @DisplayAllAuthors, @SearchButtonPosition, @DisplayStyle, @HTMLTemplate, @SearchTemplate, @SearchWay, @DisplayResults, @ShowAllCategories, @AutoAddChildCategories, @IsSocialInstance, @HideUnlocalizedItems, @AutoComplete, @Imported, @FieldsTemplateID, @DisplayHeader, @SearchType, @UseCategoriesFieldTemplates, @SearchArticles, @SearchEvents, @SearchEventsLimitByDays, @SearchOnlySelectedCFGroup, @Visibility, @ResetButtonVisible, @SearchBarOrientation, @EventsFilterType, @SettingsJson, @AutocompleteLinkFromNewsDetails, @CFUseORBetweenElements, @ShowCFUseORBetweenElements); declare @GUID uniqueidentifier; select @GUID = GUID from " + qualifier + "Modules where ModuleID = @ModuleID; update " + qualifier + "LanraVexNewsSearchSettings set GUID = @GUID where ModuleId = @ModuleId", conn))
                {
                    comm.Parameters.Add("@ModuleId", SqlDbType.Int).Value = searchSettings.ModuleID;
                    // A null Value would make SqlClient report the parameter as not supplied, so a
                    // missing SharingPortalID is sent as DBNull to store SQL NULL.
                    if (searchSettings.SharingPortalID == null)
                    {
                        comm.Parameters.Add("@SharingPortalID", SqlDbType.Int).Value = DBNull.Value;
                    }
                    else
                    {
                        comm.Parameters.Add("@SharingPortalID", SqlDbType.Int).Value = searchSettings.SharingPortalID;
                    }
                    comm.Parameters.Add("@DisplayAllAuthors", SqlDbType.Bit).Value = searchSettings.DisplayAllAuthors;
                    // With an explicit size of 50, SqlClient cuts longer strings to their first 50
                    // characters instead of failing, and the same holds for the five string
                    // parameters after this one. A null string here raises the not-supplied error,
                    // which the catch logs.
                    comm.Parameters.Add("@SearchButtonPosition", SqlDbType.NVarChar,50).Value = searchSettings.SearchButtonPosition; 
                    comm.Parameters.Add("@DisplayStyle", SqlDbType.NVarChar,50).Value = searchSettings.DisplayStyle;
                    comm.Parameters.Add("@HTMLTemplate", SqlDbType.NVarChar,50).Value = searchSettings.HTMLTemplate;
                    comm.Parameters.Add("@SearchTemplate", SqlDbType.NVarChar, 50).Value = searchSettings.SearchTemplate;
                    comm.Parameters.Add("@SearchWay", SqlDbType.NVarChar, 50).Value = searchSettings.SearchWay;
                    comm.Parameters.Add("@DisplayResults", SqlDbType.NVarChar, 50).Value = searchSettings.DisplayResults;
                    comm.Parameters.Add("@ShowAllCategories", SqlDbType.Bit).Value = searchSettings.ShowAllCategories;
                    comm.Parameters.Add("@AutoAddChildCategories", SqlDbType.Bit).Value = searchSettings.AutoAddChildCategories;
                    comm.Parameters.Add("@IsSocialInstance", SqlDbType.Bit).Value = searchSettings.IsSocialInstance;
                    comm.Parameters.Add("@HideUnlocalizedItems", SqlDbType.Bit).Value = searchSettings.HideUnlocalizedItems;
                    comm.Parameters.Add("@AutoComplete", SqlDbType.Bit).Value = searchSettings.AutoComplete;
                    comm.Parameters.Add("@Imported", SqlDbType.Bit).Value = searchSettings.Imported;
                    // Same DBNull rule as SharingPortalID; GetSearchSettings leaves the property
                    // unset when it reads the NULL back.
                    if (searchSettings.FieldsTemplateID == null)
                    {
                        comm.Parameters.Add("@FieldsTemplateID", SqlDbType.Int).Value = DBNull.Value;
                    }
                    else
                    {
                        comm.Parameters.Add("@FieldsTemplateID", SqlDbType.Int).Value = searchSettings.FieldsTemplateID;
                    }
                    comm.Parameters.Add("@DisplayHeader", SqlDbType.Bit).Value = searchSettings.DisplayHeader;
                    // Enums are narrowed to byte for the tinyint column, and outside a checked
                    // context the cast wraps, so an enum value of 256 would be stored as 0.
                    // GetSearchSettings casts the byte back to the enum.
                    comm.Parameters.Add("@SearchType", SqlDbType.TinyInt).Value = (byte)searchSettings.SearchType;
                    comm.Parameters.Add("@UseCategoriesFieldTemplates", SqlDbType.Bit).Value = searchSettings.UseCategoriesFieldTemplates;
                    comm.Parameters.Add("@SearchArticles", SqlDbType.Bit).Value = searchSettings.SearchArticles;
                    comm.Parameters.Add("@SearchEvents", SqlDbType.Bit).Value = searchSettings.SearchEvents;
                    // The (object) cast gives both branches of the conditional one type, since
                    // DBNull and int? share none otherwise.
                    comm.Parameters.Add("@SearchEventsLimitByDays", SqlDbType.Int).Value = searchSettings.SearchEventsLimitByDays == null ? DBNull.Value : (object) searchSettings.SearchEventsLimitByDays;
                    comm.Parameters.Add("@SearchOnlySelectedCFGroup", SqlDbType.Bit).Value = searchSettings.SearchOnlySelectedCFGroup;
                    comm.Parameters.Add("@Visibility", SqlDbType.TinyInt).Value = (byte) searchSettings.Visibility;
                    comm.Parameters.Add("@ResetButtonVisible", SqlDbType.Bit).Value = searchSettings.ResetButtonVisible;
                    comm.Parameters.Add("@SearchBarOrientation", SqlDbType.TinyInt).Value = (byte) searchSettings.SearchBarOrientation;
                    comm.Parameters.Add("@EventsFilterType", SqlDbType.TinyInt).Value = (byte) searchSettings.EventsFilterType;
                    // Size -1 maps to nvarchar(max), so the text is not cut. ToString is called
                    // with no null check: a null SettingsJson throws NullReferenceException, the
                    // catch logs it and nothing is saved.
                    comm.Parameters.Add("@SettingsJson", SqlDbType.NVarChar, -1).Value = searchSettings.SettingsJson.ToString();
                    comm.Parameters.Add("@AutocompleteLinkFromNewsDetails", SqlDbType.Bit).Value = searchSettings.AutocompleteLinkFromNewsDetails;
                    comm.Parameters.Add("@CFUseORBetweenElements", SqlDbType.Bit).Value = searchSettings.CFUseORBetweenElements;
                    comm.Parameters.Add("@ShowCFUseORBetweenElements", SqlDbType.Bit).Value = searchSettings.ShowCFUseORBetweenElements;

                    // The affected row count is discarded, so success shows only as the absence of
                    // a logged exception.
                    comm.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, "SearchDB/InsertUpdateSettings", 1, PortalController.GetCurrentPortalSettings());
            }
        }

        /// <summary>
        /// Loads one module's settings plus the IDs of its shared portals in a single round trip.
        /// Returns null when the module has no settings row or when anything fails.
        /// </summary>
        public static SearchController.SearchSettings GetSearchSettings(int moduleId)
        {
            SearchController.SearchSettings searchSettings = null;
            try
            {
                using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
                using (SqlCommand comm = new SqlCommand(@"select * from " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + @"LanraVexNewsSearchSettings where ModuleID = @ModuleId; select * from " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + @"LanraVexNewsSearchSharedPortals where SearchSettingsID = (select SearchSettingsID from " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + @"LanraVexNewsSearchSettings where ModuleID = @ModuleId)", conn))
                {
                    comm.Parameters.Add("@ModuleId", SqlDbType.Int).Value = moduleId;
                    using (SqlDataReader reader = comm.ExecuteReader())
                    {
                        // With no settings row, searchSettings stays null and the second result
                        // set is never read.
                        if (reader.HasRows)
                        {
                            searchSettings = new SearchController.SearchSettings();

                            // Only the first row is read; any further rows for the same module are
                            // ignored.
                            reader.Read();
                            searchSettings.ModuleID = System.Convert.ToInt32(reader["ModuleID"]);
                            if (reader["SharingPortalID"] != DBNull.Value)
                            {
                                // The direct cast unboxes, so it succeeds only when the column
                                // holds a SQL int; any other numeric type throws
                                // InvalidCastException. A NULL column leaves the property at its
                                // default.
                                searchSettings.SharingPortalID = (int?) reader["SharingPortalID"];
                            }
                            searchSettings.DisplayAllAuthors = System.Convert.ToBoolean(reader["DisplayAllAuthors"]);
                            searchSettings.SearchButtonPosition = reader["SearchButtonPosition"].ToString();
                            searchSettings.DisplayStyle = reader["DisplayStyle"].ToString();
                            searchSettings.HTMLTemplate = reader["HTMLTemplate"].ToString();
                            searchSettings.SearchTemplate = reader["SearchTemplate"].ToString();
                            searchSettings.SearchWay = reader["SearchWay"].ToString();
                            searchSettings.DisplayResults = reader["DisplayResults"].ToString();
                            searchSettings.ShowAllCategories = System.Convert.ToBoolean(reader["ShowAllCategories"]);
                            searchSettings.AutoAddChildCategories = System.Convert.ToBoolean(reader["AutoAddChildCategories"]);
                            searchSettings.IsSocialInstance = System.Convert.ToBoolean(reader["IsSocialInstance"]);
                            searchSettings.HideUnlocalizedItems = System.Convert.ToBoolean(reader["HideUnlocalizedItems"]);
                            searchSettings.AutoComplete = System.Convert.ToBoolean(reader["AutoComplete"]);
                            searchSettings.Imported = System.Convert.ToBoolean(reader["Imported"]);
                            if (reader["FieldsTemplateID"] != DBNull.Value)
                            {
                                searchSettings.FieldsTemplateID = (int?) reader["FieldsTemplateID"];
                            }
                            // The stored byte is cast straight to the enum with no range check, so
                            // a value with no named member still loads.
                            searchSettings.SearchType = (SearchType)System.Convert.ToByte(reader["SearchType"]);
                            searchSettings.DisplayHeader = System.Convert.ToBoolean(reader["DisplayHeader"]);
                            searchSettings.UseCategoriesFieldTemplates = System.Convert.ToBoolean(reader["UseCategoriesFieldTemplates"]);
                            searchSettings.SearchArticles = System.Convert.ToBoolean(reader["SearchArticles"]);
                            searchSettings.SearchEvents = System.Convert.ToBoolean(reader["SearchEvents"]);
                            if (reader["SearchEventsLimitByDays"] != DBNull.Value)
                            {
                                searchSettings.SearchEventsLimitByDays = System.Convert.ToInt32(reader["SearchEventsLimitByDays"]);
                            }
                            searchSettings.SearchOnlySelectedCFGroup = System.Convert.ToBoolean(reader["SearchOnlySelectedCFGroup"]);
                            searchSettings.Visibility = (Visibility)System.Convert.ToByte(reader["Visibility"]);
                            searchSettings.ResetButtonVisible = System.Convert.ToBoolean(reader["ResetButtonVisible"]);
                            searchSettings.SearchBarOrientation = (SearchBarOrientation) System.Convert.ToByte(reader["SearchBarOrientation"]);
                            searchSettings.EventsFilterType = (EventsFilterType) System.Convert.ToByte(reader["EventsFilterType"]);
                            // A NULL column leaves SettingsJson untouched. If that leaves it null,
                            // a later InsertUpdateSettings with this object fails at its ToString
                            // call.
                            if (reader["SettingsJson"] != DBNull.Value)
                            {
                                searchSettings.SettingsJson = EvriRen.Modules.LanraVexnews.FrameworkHelpers.DataContractHelper.Deserialize<SearchController.SettingsJson>(reader["SettingsJson"].ToString());
                            }
                            searchSettings.AutocompleteLinkFromNewsDetails = System.Convert.ToBoolean(reader["AutocompleteLinkFromNewsDetails"]);
                            searchSettings.CFUseORBetweenElements = System.Convert.ToBoolean(reader["CFUseORBetweenElements"]);
                            searchSettings.ShowCFUseORBetweenElements = System.Convert.ToBoolean(reader["ShowCFUseORBetweenElements"]);
                            // The reader is forward only, so NextResult can move to the
                            // shared-portal rows only after the settings row has been consumed.
                            reader.NextResult();
                            if (reader.HasRows)
                            {
                                while (reader.Read())
                                {
                                    // Each row adds one portal ID. The Add relies on
                                    // PortalSharingIdList already existing; otherwise the
                                    // NullReferenceException goes to the catch and the whole
                                    // result becomes null.
                                    searchSettings.PortalSharingIdList.Add((int) reader["SharingPortalID"]);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Reset so that a half-filled object is never returned after a failure partway
                // through reading.
                searchSettings = null;
                DataAccess.LogException(ex, "SearchDB/GetSearchSettings", 1, PortalController.GetCurrentPortalSettings());
            }
            return searchSettings;
        }

        /// <summary>
        /// Returns all category-to-template rows for a module in a table named CategoryFieldItem.
        /// On failure the DataSet comes back empty, possibly without that table, so callers reading
        /// Tables["CategoryFieldItem"] get null.
        /// </summary>
        public static DataSet GetCategoryFieldItems(int ModuleID)
        {

            DataSet DS = new DataSet();

            try
            {
                using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
                using (SqlCommand comm = new SqlCommand(@"select * from " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + @"LanraVexNewsCategoryFieldTemplates where ModuleId = @ModuleId", conn))
                {
                    comm.Parameters.Add("@ModuleId", SqlDbType.Int).Value = ModuleID;

                    using (SqlDataAdapter sda = new SqlDataAdapter(comm))
                    {
                        // Fill opens and closes the connection itself when it is closed, and
                        // builds the CategoryFieldItem table from the result's columns.
                        sda.Fill(DS, "CategoryFieldItem");
                    }
                }
            }
            catch (Exception ex)
            {
                // Logged under the source name SearchDB/GetFieldItems rather than this method's
                // own name.
                DataAccess.LogException(ex, "SearchDB/GetFieldItems", 1, PortalController.GetCurrentPortalSettings());
            }

            return DS;

        }

        /// <summary>
        /// Adds one mapping row with no existence check, so repeating a pair stores a duplicate. To
        /// replace a module's mappings, DeleteCategoryFieldItems has to run before the inserts.
        /// </summary>
        public static void InsertCategoryFieldItem(int ModuleID, int CategoryID, int FieldsTemplateID)
        {

            try
            {
                // The insert names no columns, so values bind by position. The table's insertable
                // columns must be exactly ModuleId, CategoryID and FieldsTemplateID, in that
                // order.
                using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
                using (SqlCommand comm = new SqlCommand(@"insert into " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + @"LanraVexNewsCategoryFieldTemplates values (@ModuleId, @CategoryID, @FieldsTemplateID)", conn))
                {
                    comm.Parameters.Add("@ModuleId", SqlDbType.Int).Value = ModuleID;
                    comm.Parameters.Add("@CategoryID", SqlDbType.Int).Value = CategoryID;
                    comm.Parameters.Add("@FieldsTemplateID", SqlDbType.Int).Value = FieldsTemplateID;

                    comm.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, "SearchDB/InsertCategoryFieldItem", 1, PortalController.GetCurrentPortalSettings());
            }

        }

        /// <summary>
        /// Removes every mapping of the module; a module with no rows is a no-op. Unlike most
        /// methods here there is no try/catch, so a SQL error propagates to the caller.
        /// </summary>
        public static void DeleteCategoryFieldItems(int ModuleID)
        {

            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            using (SqlCommand comm = new SqlCommand(@"delete from " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexNewsCategoryFieldTemplates where ModuleID = @ModuleId", conn))
            {
                comm.Parameters.Add("@ModuleId", SqlDbType.Int).Value = ModuleID;

                comm.ExecuteNonQuery();
            }

        }

        /// <summary>
        /// ExecuteScalar returns null when no row matches, and Convert.ToInt32(null) is 0, so 0
        /// means no mapping. With duplicate rows, the first row returned wins. Errors are not
        /// caught.
        /// </summary>
        public static int GetFieldTemplateByCategoryID(int ModuleID, int CategoryID)
        {

            int FieldTemplateID = 0;

            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            using (SqlCommand comm = new SqlCommand("select FieldsTemplateID from " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexNewsCategoryFieldTemplates where ModuleID = @ModuleID and CategoryID = @CategoryID", conn))
            {
                comm.Parameters.Add("@ModuleId", SqlDbType.Int).Value = ModuleID;
                comm.Parameters.Add("@CategoryID", SqlDbType.Int).Value = CategoryID;

                FieldTemplateID = System.Convert.ToInt32(comm.ExecuteScalar());

            }

            return FieldTemplateID;
        }

        /// <summary>
        /// Finds users of one portal whose display name matches searchCondition as a LIKE pattern,
        /// used as given. The caller supplies the wildcards: "an%" finds names starting with "an",
        /// while "%an%" finds names containing it. Returns an empty list on no match or on error.
        /// </summary>
        public static List<EvriRen.Modules.LanraVexnews.Administration.Users.UserListItem> SearchUsers(int portalId, string searchCondition)
        {
            var searchResult = new List<EvriRen.Modules.LanraVexnews.Administration.Users.UserListItem>();
            // UserName is the trimmed display name followed by the email in parentheses. Under SQL
            // Server's default null concatenation, a NULL email makes the whole value NULL, which
            // ToString turns into an empty string.
            string commandString = "select u.UserID, LTRIM(RTRIM(DisplayName)) + ' ('+ RTRIM(Email)+')' AS UserName " +
                @"from " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + @"Users as u inner join " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + @"UserPortals as up on u.UserID = up.UserID where up.PortalID = @PortalId and " +
                @"u.DisplayName like @SearchCondition";

            try
            {
                using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
                using (SqlCommand comm = new SqlCommand(commandString, conn))
                {
                    comm.Parameters.Add("@PortalId", SqlDbType.Int).Value = portalId;
                    // Size 300 truncates a longer pattern, which can drop a trailing wildcard.
                    comm.Parameters.Add("@SearchCondition", SqlDbType.NVarChar, 300).Value = searchCondition;
                    // SingleResult tells the provider that only one result set is expected.
                    using (SqlDataReader reader = comm.ExecuteReader(CommandBehavior.SingleResult))
                    {
                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                searchResult.Add(new EvriRen.Modules.LanraVexnews.Administration.Users.UserListItem { Id = System.Convert.ToInt32(reader["UserID"]), Name = reader["UserName"].ToString() });
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, "SearchDB/SearchUsers", 1, PortalController.GetCurrentPortalSettings());
            }
            return searchResult;
        }


    }
}
