/*
 * Reads and writes the list-filter settings of custom fields using hand-built SQL over connections
 * from QuasaRiaConnectionManager, with each table name prefixed by its owner-and-qualifier string.
 * OrderByItems and GetFilterCustomFieldsByList are plain reads, while GetFilterCustomFields
 * returns each custom field of a scope joined with its saved filter and parses the stored element
 * list as XML. The three writers take either a portal id or a module id, exactly one of them, and
 * return without touching the database when given neither or both. InsertUpdateFilterByMultiCF
 * upserts a list-type filter, InsertUpdateCFFilterInteger upserts a 'ValRangeInteger' range
 * filter, and DeleteUnusedFiltersByMultiCF removes the list filters of a scope that are missing
 * from a keep list. GetFilterCustomFields and the two upserts log exceptions and return normally;
 * the other three methods let exceptions reach the caller.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using DotNetNuke.Entities.Portals;
using System.Data;
using System;
using System.Linq;
using System.Xml.Linq;
using EvriRen.Modules.LanraVexNews.FrameworkHelpers;

namespace EvriRen.Modules.LanraVexNews.CustomFields
{
    public static partial class CustomFieldsDB
    {
        /// <summary>
        /// Returns the sort options of one custom field. With no locale, each option's stored name
        /// is returned; with a locale, each option gets its localized name when it has one for
        /// that locale, and otherwise its default name.
        /// </summary>
        public static List<CfOrderByItem> OrderByItems(int CustomFieldID, string LocaleCode)
        {
            //create the object model list that we'll populate and return
            List<CfOrderByItem> CfModelList = new List<CfOrderByItem>();

            //build sql connection and command
            string DatabaseOwner = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
            {
            
                string sqlCommand = string.Empty;

                //if no localecode passed in, return results without localization
                if (string.IsNullOrEmpty(LocaleCode))
                {
                    // Plain branch: each item's stored default name, in whatever order the server
                    // returns rows, since there is no ORDER BY.
                    sqlCommand = @"SELECT [OrderByItemID],[Name] FROM " + DatabaseOwner + @"[CustomFieldOrderByItems] where [CustomFieldID] = @CustomFieldID;";
                }
                else
                {
                    //If localecode passed in, return values specific to that locale if they exist,
                    //otherwise, return the default name
                    sqlCommand = @"SELECT
                    [OrderByItemID],
                    CASE WHEN EXISTS(SELECT * FROM  " + DatabaseOwner + @"CustomFieldOrderByItems CF
                    INNER JOIN " + DatabaseOwner + @"[CustomFieldOrderByItemLocalizeds] CFLOC
                    ON CF.OrderByItemID = CFLOC.CustomFieldOrderByItemID
                    WHERE CF.OrderByItemID = CFO.OrderByItemID AND CFLOC.Locale = @LocaleCode)
                    THEN (SELECT TOP 1
                    CFLOC.[Name]
	                FROM " + DatabaseOwner + @"[CustomFieldOrderByItems] CF
                    INNER JOIN " + DatabaseOwner + @"[CustomFieldOrderByItemLocalizeds] CFLOC
                    ON CF.OrderByItemID = CFLOC.CustomFieldOrderByItemID
                      WHERE CF.OrderByItemID = CFO.OrderByItemID AND CFLOC.Locale = @LocaleCode)
                    ELSE  (SELECT
                      CF.[Name]
                    FROM " + DatabaseOwner + @"[CustomFieldOrderByItems] CF
                      WHERE CF.OrderByItemID = CFO.OrderByItemID) END AS [Name]
                    FROM " + DatabaseOwner + @"[CustomFieldOrderByItems] CFO
                    WHERE CFO.CustomFieldID = @CustomFieldID;";
                }

                // In the localized query the CASE first checks for a localized row of the same
                // item in the requested locale, takes TOP 1 of those rows, and otherwise falls
                // back to the item's own Name. For example, an item with only a 'de-DE' row gets
                // its default name when 'fr-FR' is asked for. If several localized rows share one
                // locale, TOP 1 without ORDER BY picks one in no defined order.
                using (SqlCommand command = new SqlCommand(sqlCommand, connection))
                {
                    //add parameters 
                    command.Parameters.Add("@CustomFieldID", SqlDbType.Int).Value = CustomFieldID; 

                    // @LocaleCode is added only when the localized query, the only one that
                    // references it, was chosen.
                    if (!string.IsNullOrEmpty(LocaleCode))
                    {
                        command.Parameters.Add("@LocaleCode", SqlDbType.NVarChar, 20).Value = LocaleCode;
                    }

                    using (SqlDataReader reader = command.ExecuteReader(CommandBehavior.SingleResult))
                    {
                        // With no matching rows HasRows is false and the empty list is returned.
                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                // The cast unboxes the id, so the column must come back as int; a
                                // NULL Name becomes an empty string because DBNull.ToString()
                                // returns an empty string.
                                CfModelList.Add(new CfOrderByItem
                                {
                                    Id = (int)reader["OrderByItemID"],
                                    Name = reader["Name"].ToString()
                                });
                            }
                        }
                    }
                }


            }

            //the results
            return CfModelList;
        }


        /// <summary>
        /// Returns the id, control type, name and token of the listed custom fields that belong to
        /// portalId. idList is spliced into the IN clause of the SQL text rather than passed as a
        /// parameter, so it is first reduced to the comma-separated parts that int.TryParse
        /// accepts.
        /// </summary>
        public static List<CFFilter> GetFilterCustomFieldsByList(int portalId, string idList)
        {
            //create the object model list that we'll populate and return
            List<CFFilter> CfModelList = new List<CFFilter>();

            //build sql connection and command
            string DatabaseOwner = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            //keep only numeric ids
            string safeIdList = string.Join(",", (idList ?? string.Empty).Split(',').Select(id => id.Trim()).Where(id => { int parsedId; return int.TryParse(id, out parsedId); }));

            using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
            {
                // Example: " 4, x,12" is split, trimmed and filtered to "4,12", giving IN (4,12).
                // Duplicates are kept, and rows come back in the server's order, not the order of
                // idList.
                string sqlCommand =
                    @"SELECT [CustomFieldID],[ControlType],[Name],[Token] FROM " + DatabaseOwner + @"CustomFields WHERE CustomFieldID IN (" + safeIdList + @") And [PortalID] = @portalId";

                using (SqlCommand command = new SqlCommand(sqlCommand, connection))
                {
                    //add parameters 
                    command.Parameters.Add("@portalId", SqlDbType.Int).Value = portalId;


                    using (SqlDataReader reader = command.ExecuteReader(CommandBehavior.SingleResult))
                    {
                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                CFFilter model = new CFFilter();
                                CFControlType controlType;
                                // Rows whose stored ControlType does not parse as a CFControlType
                                // are skipped entirely, so the result can be shorter than the id
                                // list. A NULL Token becomes an empty string.
                                if (reader["ControlType"].ToString().TryParseEnum<CFControlType>(out controlType))
                                {
                                    model.CustomFieldID = (int)reader["CustomFieldID"];
                                    model.ControlType = controlType;
                                    model.Name = reader["Name"].ToString();                                   
                                    model.Token = reader["Token"].ToString();
                                    CfModelList.Add(model);
                                }
                            }
                        }
                    }
                }
            }

            //the results
            return CfModelList;
        }

        /// <summary>
        /// Returns every custom field of a portal, each joined with its saved filter if it has one,
        /// for either the portal or a module. With portalId set, the join uses the portal and
        /// moduleId is ignored even when given. With only moduleId, the join uses the module and
        /// the fields are limited to the portal from the current portal settings.
        /// </summary>
        public static List<CFFilter> GetFilterCustomFields(int? portalId, int? moduleId)
        {
            List<CFFilter> CfModelList = new List<CFFilter>();

            // With neither scope the empty list is returned and no database call is made.
            if (!portalId.HasValue && !moduleId.HasValue)
            {
                return CfModelList;
            }            

            //build sql connection and command
            string DatabaseOwner = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            

            try
            {
                
                using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
                {
                    //Si es por portal tomara null en el moduleid y viceversa
                    string sqlCommand = string.Empty;
                    if (portalId.HasValue)
                    {
                        // The LEFT JOIN keeps custom fields that have no saved filter; for them
                        // FieldElementIDs and LogicalOperator come back NULL.
                        sqlCommand = @"SELECT
	                        CFR.[CustomFieldID],
                            CFR.[ControlType],
	                        CFR.[Name],
                            CFF.[FieldElementIDs],
                            CFR.[Token],
	                        CFF.[LogicalOperator],
	                        CFF.[Filter]       

	                        FROM " + DatabaseOwner + @"[LanraVexNews_CustomFields] CFR
                            LEFT JOIN " + DatabaseOwner + @"[LanraVexNews_CustomFieldsFilters] CFF ON CFF.[CustomFieldID] = CFR.[CustomFieldID] And CFF.[PortalID] = @portalId                               
                            WHERE CFR.[PortalID] = @portalId";
                    }
                    else
                    {
                        // Same columns as the portal query, but the join condition uses @moduleId.
                        // The WHERE still needs @portalId, which is why both parameters are added
                        // below in this case.
                        sqlCommand = @"SELECT
	                        CFR.[CustomFieldID],
                            CFR.[ControlType],
	                        CFR.[Name],
                            CFF.[FieldElementIDs],
                            CFR.[Token],
	                        CFF.[LogicalOperator],
	                        CFF.[Filter]       

	                        FROM " + DatabaseOwner + @"[LanraVexNews_CustomFields] CFR
                            LEFT JOIN " + DatabaseOwner + @"[LanraVexNews_CustomFieldsFilters] CFF ON CFF.[CustomFieldID] = CFR.[CustomFieldID] And CFF.[ModuleID] = @moduleId                               
                            WHERE CFR.[PortalID] = @portalId";
                    }                                                  

                    using (SqlCommand command = new SqlCommand(sqlCommand, connection))
                    {
                        //add parameters
                        if (portalId.HasValue)
                        {
                            command.Parameters.Add("@portalId", SqlDbType.Int).Value = portalId;
                        }
                        else
                        {
                            command.Parameters.Add("@moduleId", SqlDbType.Int).Value = moduleId;
                            // The caller gave no portal here, so the portal of the current portal
                            // settings bounds which fields are read.
                            command.Parameters.Add("@portalId", SqlDbType.Int).Value = PortalController.GetCurrentPortalSettings().PortalId;
                        }
                        

                        using (SqlDataReader reader = command.ExecuteReader(CommandBehavior.SingleResult))
                        {
                            if (reader.HasRows)
                            {
                                while (reader.Read())
                                {
                                    CFFilter model = new CFFilter();
                                    CFControlType controlType;
                                    if (reader["ControlType"].ToString().TryParseEnum<CFControlType>(out controlType))
                                    {
                                        model.CustomFieldID = (int)reader["CustomFieldID"];
                                        model.ControlType = controlType;
                                        model.Name = reader["Name"].ToString();                                        
                                        // Values is set only when the stored element list is
                                        // non-empty; otherwise it keeps whatever CFFilter starts
                                        // with. Malformed XML makes XDocument.Parse throw, and the
                                        // catch below logs it; the method then returns the fields
                                        // read before that row.
                                        if (reader["FieldElementIDs"] != DBNull.Value && !string.IsNullOrEmpty(reader["FieldElementIDs"].ToString()))
                                        {
                                            model.Values = XDocument.Parse(reader["FieldElementIDs"].ToString());
                                        }
                                        model.Token = reader["Token"].ToString();
                                        // A NULL LogicalOperator, as on fields with no saved
                                        // filter, becomes an empty string.
                                        model.LogicalOperator = reader["LogicalOperator"].ToString();
                                        CfModelList.Add(model);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // The exception is logged and swallowed, so the caller gets a possibly partial
                // list and cannot tell a failure from an empty result.
                DataAccess.LogException(exc, "Error", 1, PortalController.GetCurrentPortalSettings());
            }

            //the results
            return CfModelList;
        }





        /// <summary>
        /// Creates or updates the saved element list and logical operator of one custom field's
        /// filter for a portal or a module. Exactly one of PortalID and ModuleID must be set;
        /// otherwise the method returns without doing anything.
        /// </summary>
        public static void InsertUpdateFilterByMultiCF(int? PortalID, int? ModuleID, int CustomFieldID, string FieldElementIDs, string LogicalOperator)
        {
            if ((!PortalID.HasValue &&
                !ModuleID.HasValue) || (PortalID.HasValue &&
                ModuleID.HasValue))
            {
                return;
            }

            //update
            try
            {
                //build sql connection and command
                string DatabaseOwner = QuasaRiaConnectionManager.GetOwnerAndQualifier();                

                //new database stuff
                using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // The unused scope parameter is sent as DBNull, and under the default
                    // ANSI_NULLS setting a comparison with NULL is never true, so the OR matches
                    // only rows of the given scope. When a row exists, the UPDATE changes it only
                    // if its ControlType is one of the five listed types; otherwise nothing
                    // changes. When no row exists, the INSERT copies ControlType from the custom
                    // field and inserts nothing if no custom field has that id.
                    string sqlCommand =
                        "IF EXISTS(SELECT [CustomFieldFilterID] FROM " + DatabaseOwner + @"[CustomFieldFilters]" +
                        " WHERE CustomFieldID = @CustomFieldID AND (PortalID = @portalId OR ModuleID = @moduleId)) " +
                        "BEGIN " +
                            "UPDATE " + DatabaseOwner + "[CustomFieldFilters] SET FieldElementIDs = @FieldElementIDs, LogicalOperator = @LogicalOperator " +
                                "WHERE CustomFieldID = @CustomFieldID AND (PortalID = @portalId OR ModuleID = @moduleId) " +
                            "AND ([ControlType] = 'ComboCheckResponsive' OR [ControlType] = 'ListBoxSingleResponsive' " +
                            "OR [ControlType] = 'ListBoxResponsive' OR [ControlType] = 'ComboBoxResponsive' " +
                            "OR [ControlType] = 'MultiDataBinderResponsive') " +
                        "END " +
                        "ELSE BEGIN " +
                            "INSERT INTO " + DatabaseOwner + "[CustomFieldFilters] " +
                                "(PortalID, ModuleID, CustomFieldID, FieldElementIDs, LogicalOperator, ControlType) " +
                                "SELECT @portalId, @moduleId, @CustomFieldID, @FieldElementIDs, @LogicalOperator, cf.ControlType " +
                                "FROM " + DatabaseOwner + "[CustomFields] cf WHERE cf.CustomFieldID = @CustomFieldID " +
                        "END";

                    using (SqlCommand command = new SqlCommand(sqlCommand, connection))
                    {
                        //add parameters
                        if (PortalID.HasValue)
                        {
                            command.Parameters.Add("@portalId", SqlDbType.Int).Value = PortalID;
                            command.Parameters.Add("@moduleId", SqlDbType.Int).Value = DBNull.Value;
                        }
                        else
                        {
                            command.Parameters.Add("@portalId", SqlDbType.Int).Value = DBNull.Value;
                            command.Parameters.Add("@moduleId", SqlDbType.Int).Value = ModuleID;
                        }
                        command.Parameters.Add("@CustomFieldID", SqlDbType.Int).Value = CustomFieldID;
                        // FieldElementIDs and LogicalOperator are bound as given, with sizes 4000
                        // and 10. A C# null is not turned into DBNull here, and ADO.NET treats a
                        // parameter with a null value as not supplied, so the command fails and
                        // the catch below logs it.
                        command.Parameters.Add("@FieldElementIDs", SqlDbType.NVarChar, 4000).Value = FieldElementIDs;
                        command.Parameters.Add("@LogicalOperator", SqlDbType.NVarChar, 10).Value = LogicalOperator;                        
                        command.ExecuteNonQuery();                        
                    }
                }
            }
            catch (Exception exc)
            {
                // The failure is logged and not rethrown, so the caller gets no signal that the
                // save did not happen.
                DataAccess.LogException(exc, "Error", 1, PortalController.GetCurrentPortalSettings());
            }
           
        }

        /// <summary>
        /// Deletes the filters of a portal or a module whose custom field is not in CFFilterList,
        /// with the same one-scope rule as the upserts. Unlike them it has no catch, so SQL errors
        /// reach the caller.
        /// </summary>
        public static void DeleteUnusedFiltersByMultiCF(int? PortalID, int? ModuleID, List<CFFilter> CFFilterList)
        {
            if ((!PortalID.HasValue &&
                !ModuleID.HasValue) || (PortalID.HasValue &&
                ModuleID.HasValue))
            {
                return;
            }

            //build sql connection and command            
            using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
            {
                string sqlCommand = string.Empty;

                // ValueRange entries are left out of the keep list, and the DELETE itself skips
                // 'ValRangeInteger' rows, so number-range filters survive this branch. When the
                // list is null or empty, the else branch deletes every filter of the scope, range
                // filters included; a list of only ValueRange entries keeps the range filters.
                if (CFFilterList != null && CFFilterList.Count > 0 && CFFilterList.Any(c => c.ControlType != CFControlType.ValueRange))
                {
                    string strCustomFieldIDs = string.Empty;
                    // Example: entries with ids 3, 7 (ValueRange) and 9 build "3,9,", and the
                    // trailing comma is then removed to give NOT IN (3,9). The branch condition
                    // guarantees at least one id, so the Remove below never runs on an empty
                    // string.
                    foreach (var item in CFFilterList.Where(c => c.ControlType != CFControlType.ValueRange).Select(c => c.CustomFieldID).ToList())
                    {
                        strCustomFieldIDs += item + ",";
                    }
                    strCustomFieldIDs = strCustomFieldIDs.Remove(strCustomFieldIDs.Length - 1, 1);

                    if (PortalID.HasValue)
                    {
                        sqlCommand = @"DELETE FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + @"[CustomFieldFilters] WHERE PortalID = @portalId 
                                AND CustomFieldID NOT IN (" + strCustomFieldIDs + ") AND ControlType != 'ValRangeInteger'";
                    }
                    else
                    {
                        sqlCommand = @"DELETE FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + @"[CustomFieldFilters] WHERE ModuleID = @moduleId 
                                AND CustomFieldID NOT IN (" + strCustomFieldIDs + ") AND ControlType != 'ValRangeInteger'";
                    }                    
                }
                else
                {
                    if (PortalID.HasValue)
                    {
                        sqlCommand = @"DELETE FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + @"[CustomFieldFilters] WHERE PortalID = @portalId";
                    }
                    else
                    {
                        sqlCommand = @"DELETE FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + @"[CustomFieldFilters] WHERE ModuleID = @moduleId";
                    }
                    // Reaching this point with a non-empty list means every entry in it was
                    // ValueRange.
                    if (CFFilterList != null && CFFilterList.Count > 0)
                    {
                        sqlCommand += " AND ControlType != 'ValRangeInteger'";
                    }
                }                
                
                using (SqlCommand command = new SqlCommand(sqlCommand, connection))
                {
                    //add parameters
                    if(PortalID.HasValue)
                    {
                        command.Parameters.Add("@portalId", SqlDbType.Int).Value = PortalID;
                    }
                    if (ModuleID.HasValue)
                    {
                        command.Parameters.Add("@moduleId", SqlDbType.Int).Value = ModuleID;
                    }                                    
                    command.ExecuteNonQuery();                    
                }
            }
        }


        /// <summary>
        /// Creates or updates the 'ValRangeInteger' range filter of one custom field for a portal
        /// or a module, with the same one-scope rule as above. Errors are logged and not rethrown.
        /// </summary>
        public static void InsertUpdateCFFilterInteger(int? PortalID, int? ModuleID, CFFilterInteger cFFilterInteger)
        {
            if ((!PortalID.HasValue &&
                !ModuleID.HasValue) || (PortalID.HasValue &&
                ModuleID.HasValue))
            {
                return;
            }

            //update
            try
            {
                //build sql connection and command
                string DatabaseOwner = QuasaRiaConnectionManager.GetOwnerAndQualifier();

                //new database stuff
                using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // Either the scope placeholder or a literal NULL is written into the SQL text,
                    // so for PortalID 2 the select list starts "@portalId, NULL" and the existence
                    // test reads cff.PortalID = @portalId. The INSERT runs only when the field is
                    // a 'ValRangeInteger' field and the scope has no range filter for it yet.
                    // @@ROWCOUNT is saved right after the INSERT, before the next statement resets
                    // it, and a count of 0 runs the UPDATE. The UPDATE touches only existing
                    // 'ValRangeInteger' rows of that scope and field, and leaves QueryRule as
                    // first inserted.
                    string sqlCommand =
                        @"DECLARE @ROW tinyint
						INSERT INTO " + DatabaseOwner + @"[CustomFieldFilters] (PortalID, ModuleID, CustomFieldID, 
                            ValueOne, ComparisonOperatorOne, ValueTwo, ComparisonOperatorTwo, 
                            LogicalOperator, QueryRule, ControlType)
						SELECT " + (PortalID.HasValue ? "@portalId" : "NULL") + @", " +
                           (PortalID.HasValue ? "NULL" : "@moduleId") + @",
							cf.CustomFieldID, 
							@ValueOne, @ComparisonOperatorOne, @ValueTwo, @ComparisonOperatorTwo,
							@LogicalOperator, @QueryRule, cf.ControlType
						FROM " + DatabaseOwner + @"[CustomFields] cf
						WHERE cf.CustomFieldID = @CustomFieldID
						AND cf.ControlType = 'ValRangeInteger'
						AND NOT EXISTS
						(SELECT * FROM " + DatabaseOwner + @"[CustomFieldFilters] cff WHERE 
				        " + (PortalID.HasValue ? " cff.PortalID = @portalId " : " cff.ModuleID = @moduleId") + @"
						AND cff.CustomFieldID = @CustomFieldID
						AND cff.ControlType = 'ValRangeInteger')
						SET @ROW = @@ROWCOUNT

						IF @ROW = 0 BEGIN
							UPDATE " + DatabaseOwner + @"[CustomFieldFilters]
							SET ValueOne = @ValueOne,
							ComparisonOperatorOne = @ComparisonOperatorOne,
							ValueTwo = @ValueTwo,
							ComparisonOperatorTwo = @ComparisonOperatorTwo,
							LogicalOperator = @LogicalOperator
							WHERE " + (PortalID.HasValue ? " PortalID = @portalId" : " ModuleID = @moduleId") + @"
							AND CustomFieldID = @CustomFieldID
							AND ControlType = 'ValRangeInteger'
						END";

                    using (SqlCommand command = new SqlCommand(sqlCommand, connection))
                    {
                        //add parameters
                        if(PortalID.HasValue)
                        {
                            command.Parameters.Add("@portalId", SqlDbType.Int).Value = PortalID;
                            // The unused scope parameter is bound as DBNull even though the
                            // generated text never reads it.
                            command.Parameters.Add("@moduleId", SqlDbType.Int).Value = DBNull.Value;
                        }
                        else
                        {
                            command.Parameters.Add("@portalId", SqlDbType.Int).Value = DBNull.Value;
                            command.Parameters.Add("@moduleId", SqlDbType.Int).Value = ModuleID;
                        }
                        
                        command.Parameters.Add("@CustomFieldID", SqlDbType.Int).Value = cFFilterInteger.CustomFieldID;
                        // ValueOne and ComparisonOperatorOne are always sent, with the operator
                        // parameter declared at size 2.
                        command.Parameters.Add("@ValueOne", SqlDbType.Int).Value = cFFilterInteger.ValueOne;
                        command.Parameters.Add("@ComparisonOperatorOne", SqlDbType.NVarChar, 2).Value = cFFilterInteger.ComparisonOperatorOne;

                        // Without ValueTwo the filter is one-sided: ValueTwo,
                        // ComparisonOperatorTwo and LogicalOperator are all stored as NULL,
                        // whatever the object holds for them.
                        if (cFFilterInteger.ValueTwo != null)
                        {
                            command.Parameters.Add("@ValueTwo", SqlDbType.Int).Value = cFFilterInteger.ValueTwo;
                            command.Parameters.Add("@ComparisonOperatorTwo", SqlDbType.NVarChar, 2).Value = cFFilterInteger.ComparisonOperatorTwo;
                            command.Parameters.Add("@LogicalOperator", SqlDbType.NVarChar, 10).Value = cFFilterInteger.LogicalOperator;
                        }
                        else
                        {
                            command.Parameters.Add("@ValueTwo", SqlDbType.Int).Value = DBNull.Value;
                            command.Parameters.Add("@ComparisonOperatorTwo", SqlDbType.NVarChar, 2).Value = DBNull.Value;
                            command.Parameters.Add("@LogicalOperator", SqlDbType.NVarChar, 10).Value = DBNull.Value;
                        }

                        // QueryRule is bound on every call but read only by the INSERT branch.
                        command.Parameters.Add("@QueryRule", SqlDbType.NVarChar, 512).Value = cFFilterInteger.QueryRule;                        
                        command.ExecuteNonQuery();                       
                    }
                }
            }
            catch (Exception exc)
            {
                DataAccess.LogException(exc, "Error", 1, PortalController.GetCurrentPortalSettings());
            }
        }
    }
}
