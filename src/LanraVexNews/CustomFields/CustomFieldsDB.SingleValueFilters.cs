/*
 * Stores and removes per-scope filter rules for custom fields in three tables:
 * LanraVexnews_CFFilterDecimal, LanraVexnews_CFFilterDateTime and LanraVexnews_CFFilterBit. Rows
 * are keyed by CustomFieldID plus either PortalID or ModuleID, and every method first requires
 * exactly one of the two to have a value. The InsertUpdate methods each send one batch that runs
 * an UPDATE and then, only if no row matched, an INSERT, so saving the same field twice in one
 * scope overwrites rather than adds. DeleteUnusedFiltersBySingleCF prunes rows for fields missing
 * from a given list, and CFFilterCheckIfAnyExists asks whether any of the three tables holds a row
 * for the scope. The upserts and the check log and swallow database errors, while the delete lets
 * them reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using DotNetNuke.Entities.Portals;

namespace EvriRen.Modules.LanraVexNews.CustomFields
{
    public static partial class CustomFieldsDB
    {
        #region Filtering

        /// <summary>
        /// Upserts a decimal range rule for one custom field, scoped to a portal when PortalID is
        /// given and to a module when ModuleID is given. A rule is either one condition or two
        /// conditions joined by LogicalOperator, decided by whether ValueTwo has a value.
        /// </summary>
        public static void InsertUpdateCFFilterDecimal(int? PortalID, int? ModuleID, CFFilterDecimal cFFilterDecimal)
        {
            // Returns silently when both IDs are null or both are set, so a call such as (5, 12,
            // f) writes nothing and reports nothing to the caller.
            if ((!PortalID.HasValue && !ModuleID.HasValue) || (PortalID.HasValue && ModuleID.HasValue))
                return;
            try
            {
                // The owner prefix is concatenated into the table name, so the statement targets
                // the schema the connection manager reports rather than the default one.
                string owner = QuasaRiaConnectionManager.GetOwnerAndQualifier();
                // There is no Open call in this method, so the command runs on the connection
                // exactly as GetDBConnection returns it; disposing it at the end of the using
                // block closes it.
                using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // The WHERE clause and the INSERT column list use only the column for the
                    // chosen scope. Portal-level and module-level rows are therefore separate, and
                    // a module save never touches a portal row for the same field. IF @@ROWCOUNT =
                    // 0 sees the UPDATE's count, so for field 7 in module 12 the first call
                    // inserts and later calls update.
                    SqlCommand cmd = new SqlCommand("UPDATE " + owner + ".LanraVexnews_CFFilterDecimal " +
                        "SET ValueOne = @ValueOne, " +
                        "ValueTwo = @ValueTwo, " +
                        "ComparisonOperatorOne = @ComparisonOperatorOne, " +
                        "ComparisonOperatorTwo = @ComparisonOperatorTwo, " +
                        "LogicalOperatorOne = @LogicalOperatorOne, " +
                        "QueryRule = @QueryRule " +
                        "WHERE " + (PortalID.HasValue ? "PortalID = @PortalID " : "ModuleID = @ModuleID ") +
                        "AND CustomFieldID = @CustomFieldID " +
                        "IF @@ROWCOUNT = 0 " +
                        "INSERT INTO " + owner + ".LanraVexnews_CFFilterDecimal " +
                        "(" + (PortalID.HasValue ? "PortalID" : "ModuleID") + ", CustomFieldID, ValueOne, ValueTwo, ComparisonOperatorOne, ComparisonOperatorTwo, LogicalOperatorOne, QueryRule) " +
                        "VALUES (" + (PortalID.HasValue ? "@PortalID" : "@ModuleID") + ", @CustomFieldID, @ValueOne, @ValueTwo, @ComparisonOperatorOne, @ComparisonOperatorTwo, @LogicalOperatorOne, @QueryRule)",
                        cn);
                    try
                    {
                        // Both scope parameters are always added, with the unused one set to
                        // DBNull. The SQL text references only one of them, so the extra parameter
                        // is sent but never read.
                        if (PortalID.HasValue)
                        {
                            cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                            cmd.Parameters.Add("@ModuleID", SqlDbType.Int).Value = DBNull.Value;
                        }
                        else
                        {
                            cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = DBNull.Value;
                            cmd.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                        }
                        cmd.Parameters.Add("@CustomFieldID", SqlDbType.Int).Value = cFFilterDecimal.CustomFieldID;
                        // ValueOne is always written, unlike the second-condition values that
                        // follow.
                        cmd.Parameters.Add("@ValueOne", SqlDbType.Decimal).Value = cFFilterDecimal.ValueOne;
                        // The size of 2 limits the operator text. SqlClient trims a longer string
                        // to the declared parameter size, so only two-character operators such as
                        // ">=" or "<>" are stored whole.
                        cmd.Parameters.Add("@ComparisonOperatorOne", SqlDbType.NVarChar, 2).Value = cFFilterDecimal.ComparisonOperatorOne;
                        // The whole second condition depends only on ValueTwo. With ValueTwo null,
                        // any ComparisonOperatorTwo or LogicalOperator set on the object is
                        // discarded and all three columns are written as NULL, which clears a
                        // second condition saved earlier.
                        if (cFFilterDecimal.ValueTwo.HasValue)
                        {
                            cmd.Parameters.Add("@ValueTwo", SqlDbType.Decimal).Value = cFFilterDecimal.ValueTwo;
                            cmd.Parameters.Add("@ComparisonOperatorTwo", SqlDbType.NVarChar, 2).Value = cFFilterDecimal.ComparisonOperatorTwo;
                            // The object's LogicalOperator property is stored in the
                            // LogicalOperatorOne column.
                            cmd.Parameters.Add("@LogicalOperatorOne", SqlDbType.NVarChar, 10).Value = cFFilterDecimal.LogicalOperator;
                        }
                        else
                        {
                            cmd.Parameters.Add("@ValueTwo", SqlDbType.Decimal).Value = DBNull.Value;
                            cmd.Parameters.Add("@ComparisonOperatorTwo", SqlDbType.NVarChar, 2).Value = DBNull.Value;
                            cmd.Parameters.Add("@LogicalOperatorOne", SqlDbType.NVarChar, 10).Value = DBNull.Value;
                        }
                        // QueryRule is saved with the values in the same row, so each stored rule
                        // keeps its own rule text next to its operands.
                        cmd.Parameters.Add("@QueryRule", SqlDbType.NVarChar, 512).Value = cFFilterDecimal.QueryRule;

                        // UPDATE and INSERT go to the server as one batch in a single round trip.
                        // They are not wrapped in a transaction here, so two simultaneous first
                        // saves for the same key could both reach the INSERT.
                        cmd.ExecuteNonQuery();
                    }
                    finally
                    {
                        if (cmd != null)
                            cmd.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, whether connection, SQL or conversion, is logged with the current
                // portal settings and swallowed. The method still returns normally, and the caller
                // cannot tell a failed save from a successful one.
                DataAccess.LogException(ex, "Error InsertUpdateCFFilterDecimal in DnnLanraVexSimpleForum",
                    1, PortalController.GetCurrentPortalSettings());
            }
        }

        /// <summary>
        /// Same scope rule and upsert pattern as the decimal version, with DateTime values in
        /// LanraVexnews_CFFilterDateTime.
        /// </summary>
        public static void InsertUpdateCFFilterDateTime(int? PortalID, int? ModuleID, CFFilterDateTime cFFilterDecimal)
        {
            // Same guard as the decimal method: without exactly one scope ID, nothing is written.
            if ((!PortalID.HasValue && !ModuleID.HasValue) || (PortalID.HasValue && ModuleID.HasValue))
                return;
            try
            {
                string owner = QuasaRiaConnectionManager.GetOwnerAndQualifier();
                using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // The statement text matches the decimal version except for the table name, so
                    // both tables must keep the same column names.
                    SqlCommand cmd = new SqlCommand("UPDATE " + owner + ".LanraVexnews_CFFilterDateTime " +
                        "SET ValueOne = @ValueOne, " +
                        "ValueTwo = @ValueTwo, " +
                        "ComparisonOperatorOne = @ComparisonOperatorOne, " +
                        "ComparisonOperatorTwo = @ComparisonOperatorTwo, " +
                        "LogicalOperatorOne = @LogicalOperatorOne, " +
                        "QueryRule = @QueryRule " +
                        "WHERE " + (PortalID.HasValue ? "PortalID = @PortalID " : "ModuleID = @ModuleID ") +
                        "AND CustomFieldID = @CustomFieldID " +
                        "IF @@ROWCOUNT = 0 " +
                        "INSERT INTO " + owner + ".LanraVexnews_CFFilterDateTime " +
                        "(" + (PortalID.HasValue ? "PortalID" : "ModuleID") + ", CustomFieldID, ValueOne, ValueTwo, ComparisonOperatorOne, ComparisonOperatorTwo, LogicalOperatorOne, QueryRule) " +
                        "VALUES (" + (PortalID.HasValue ? "@PortalID" : "@ModuleID") + ", @CustomFieldID, @ValueOne, @ValueTwo, @ComparisonOperatorOne, @ComparisonOperatorTwo, @LogicalOperatorOne, @QueryRule)",
                        cn);
                    try
                    {
                        if (PortalID.HasValue)
                        {
                            // As in the decimal method, the parameter for the scope not in use is
                            // added as DBNull and never referenced by the SQL.
                            cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                            cmd.Parameters.Add("@ModuleID", SqlDbType.Int).Value = DBNull.Value;
                        }
                        else
                        {
                            cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = DBNull.Value;
                            cmd.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                        }
                        cmd.Parameters.Add("@CustomFieldID", SqlDbType.Int).Value = cFFilterDecimal.CustomFieldID;
                        // SqlDbType.DateTime accepts only dates from 1753 to 9999. A value outside
                        // that range, such as DateTime.MinValue, makes the execute fail, and that
                        // error is logged and swallowed by the catch below.
                        cmd.Parameters.Add("@ValueOne", SqlDbType.DateTime).Value = cFFilterDecimal.ValueOne;
                        cmd.Parameters.Add("@ComparisonOperatorOne", SqlDbType.NVarChar, 2).Value = cFFilterDecimal.ComparisonOperatorOne;
                        // With no ValueTwo, the row is stored as a single-condition rule and the
                        // second operator and logical operator are cleared.
                        if (cFFilterDecimal.ValueTwo.HasValue)
                        {
                            cmd.Parameters.Add("@ValueTwo", SqlDbType.DateTime).Value = cFFilterDecimal.ValueTwo;
                            cmd.Parameters.Add("@ComparisonOperatorTwo", SqlDbType.NVarChar, 2).Value = cFFilterDecimal.ComparisonOperatorTwo;
                            cmd.Parameters.Add("@LogicalOperatorOne", SqlDbType.NVarChar, 10).Value = cFFilterDecimal.LogicalOperator;
                        }
                        else
                        {
                            cmd.Parameters.Add("@ValueTwo", SqlDbType.DateTime).Value = DBNull.Value;
                            cmd.Parameters.Add("@ComparisonOperatorTwo", SqlDbType.NVarChar, 2).Value = DBNull.Value;
                            cmd.Parameters.Add("@LogicalOperatorOne", SqlDbType.NVarChar, 10).Value = DBNull.Value;
                        }
                        cmd.Parameters.Add("@QueryRule", SqlDbType.NVarChar, 512).Value = cFFilterDecimal.QueryRule;

                        cmd.ExecuteNonQuery();
                    }
                    finally
                    {
                        if (cmd != null)
                            cmd.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so the method never throws to its caller.
                DataAccess.LogException(ex, "Error InsertUpdateCFFilterDateTime in DnnLanraVexSimpleForum",
                    1, PortalController.GetCurrentPortalSettings());
            }
        }

        /// <summary>
        /// Upserts a boolean rule for one custom field. It has a single Value and no operators,
        /// because a bit field is matched only by equality with true or false.
        /// </summary>
        public static void InsertUpdateCFFilterBit(int? PortalID, int? ModuleID, CFFilterBit cFFilterBit)
        {
            // Same exactly-one-scope guard as the other upserts.
            if ((!PortalID.HasValue && !ModuleID.HasValue) || (PortalID.HasValue && ModuleID.HasValue))
                return;
            try
            {
                string owner = QuasaRiaConnectionManager.GetOwnerAndQualifier();
                using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // The batch uses the same UPDATE-then-conditional-INSERT pattern, limited to
                    // Value and QueryRule.
                    SqlCommand cmd = new SqlCommand("UPDATE " + owner + ".LanraVexnews_CFFilterBit " +
                        "SET Value = @Value, " +
                        "QueryRule = @QueryRule " +
                        "WHERE " + (PortalID.HasValue ? "PortalID = @PortalID " : "ModuleID = @ModuleID ") +
                        "AND CustomFieldID = @CustomFieldID " +
                        "IF @@ROWCOUNT = 0 " +
                        "INSERT INTO " + owner + ".LanraVexnews_CFFilterBit " +
                        "(" + (PortalID.HasValue ? "PortalID" : "ModuleID") + ", CustomFieldID, Value, QueryRule) " +
                        "VALUES (" + (PortalID.HasValue ? "@PortalID" : "@ModuleID") + ", @CustomFieldID, @Value, @QueryRule)",
                        cn);
                    try
                    {
                        if (PortalID.HasValue)
                        {
                            cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                            cmd.Parameters.Add("@ModuleID", SqlDbType.Int).Value = DBNull.Value;
                        }
                        else
                        {
                            cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = DBNull.Value;
                            cmd.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                        }
                        cmd.Parameters.Add("@CustomFieldID", SqlDbType.Int).Value = cFFilterBit.CustomFieldID;
                        // The Bit parameter sends the field's boolean value as 1 or 0.
                        cmd.Parameters.Add("@Value", SqlDbType.Bit).Value = cFFilterBit.Value;
                        cmd.Parameters.Add("@QueryRule", SqlDbType.NVarChar, 512).Value = cFFilterBit.QueryRule;

                        cmd.ExecuteNonQuery();
                    }
                    finally
                    {
                        if (cmd != null)
                            cmd.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed here as in the other upserts.
                DataAccess.LogException(ex, "Error InsertUpdateCFFilterBit in DnnLanraVexSimpleForum",
                    1, PortalController.GetCurrentPortalSettings());
            }
        }

        /// <summary>
        /// Deletes stored rules in one scope whose custom field is absent from CFFilterList, so
        /// that after saving a set of rules the tables hold only those fields. Unlike the upserts
        /// it has no catch, so SQL errors reach the caller.
        /// </summary>
        public static void DeleteUnusedFiltersBySingleCF(int? PortalID, int? ModuleID, List<CFFilter> CFFilterList)
        {
            if ((!PortalID.HasValue && !ModuleID.HasValue) || (PortalID.HasValue && ModuleID.HasValue))
                return;
            string owner = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
            {
                // Each non-empty ID group adds one DELETE statement, and the statements run
                // together as a single batch.
                string delCmd = string.Empty;
                // This branch is taken only when the list contains at least one "decimal", "int",
                // "datetime" or "bit" entry. A null or empty list, or one without such an entry,
                // falls to the branches below, which remove every rule in scope from all three tables.
                if (CFFilterList != null && CFFilterList.Count > 0 && CFFilterList.Any(cff => cff.DataType == "decimal" || cff.DataType == "int" || cff.DataType == "datetime" || cff.DataType == "bit"))
                {
                    // Fields of type "int" and "decimal" share the decimal table, so their IDs are
                    // collected together. For int field 3 and decimal field 5, the clause becomes
                    // NOT IN (3,5).
                    List<int> cfids = CFFilterList.Where(cff => cff.DataType == "decimal" || cff.DataType == "int").Select(cff => cff.CustomFieldID).ToList();
                    // A type missing from the list produces no statement. If the list holds only
                    // field 9 of type "bit", the decimal and datetime tables keep all their rows
                    // and only the bit table is pruned to field 9.
                    if (cfids.Count() > 0)
                    {
                        string ids = string.Empty;
                        foreach (int i in cfids)
                            ids += i + ",";
                        // Removes the trailing comma, turning "3,5," into "3,5". The group is
                        // known to be non-empty here, so Length - 1 is never negative.
                        ids = ids.Remove(ids.Length - 1, 1);
                        // The IDs are ints, so the concatenated list holds only digits, commas and
                        // possibly minus signs.
                        delCmd += "DELETE " + owner + ".LanraVexnews_CFFilterDecimal WHERE " + (PortalID.HasValue ? "PortalID = @PortalID " : "ModuleID = @ModuleID ") +
                                "AND CustomFieldID NOT IN (" + ids + ") ";
                    }
                    // DateTime rules are pruned only against the IDs of "datetime" entries.
                    cfids = CFFilterList.Where(cff => cff.DataType == "datetime").Select(cff => cff.CustomFieldID).ToList();
                    if (cfids.Count() > 0)
                    {
                        string ids = string.Empty;
                        foreach (int i in cfids)
                            ids += i + ",";
                        ids = ids.Remove(ids.Length - 1, 1);
                        delCmd += "DELETE " + owner + ".LanraVexnews_CFFilterDateTime WHERE " + (PortalID.HasValue ? "PortalID = @PortalID " : "ModuleID = @ModuleID ") +
                            "AND CustomFieldID NOT IN (" + ids + ") ";
                    }
                    // Bit rules are pruned only against the IDs of "bit" entries.
                    cfids = CFFilterList.Where(cff => cff.DataType == "bit").Select(cff => cff.CustomFieldID).ToList();
                    if (cfids.Count() > 0)
                    {
                        string ids = string.Empty;
                        foreach (int i in cfids)
                            ids += i + ",";
                        ids = ids.Remove(ids.Length - 1, 1);
                        delCmd += "DELETE " + owner + ".LanraVexnews_CFFilterBit WHERE " + (PortalID.HasValue ? "PortalID = @PortalID " : "ModuleID = @ModuleID ") +
                            "AND CustomFieldID NOT IN (" + ids + ") ";
                    }
                }
                else if(PortalID.HasValue)
                    delCmd = "DELETE " + owner + ".LanraVexnews_CFFilterDecimal WHERE PortalID = @PortalID " +
                        "DELETE " + owner + ".LanraVexnews_CFFilterDateTime WHERE PortalID = @PortalID " +
                        "DELETE " + owner + ".LanraVexnews_CFFilterBit WHERE PortalID = @PortalID ";
                else
                    delCmd = "DELETE " + owner + ".LanraVexnews_CFFilterDecimal WHERE ModuleID = @ModuleID " +
                        "DELETE " + owner + ".LanraVexnews_CFFilterDateTime WHERE ModuleID = @ModuleID " +
                        "DELETE " + owner + ".LanraVexnews_CFFilterBit WHERE ModuleID = @ModuleID ";

                // Only the parameter for the scope in use is added, which matches the single
                // placeholder the built statements reference.
                using (SqlCommand cmd = new SqlCommand(delCmd, cn))
                {
                    if (PortalID.HasValue)
                        cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                    if (ModuleID.HasValue)
                        cmd.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                    // Returns nothing. The number of deleted rows is not read, and an empty scope
                    // simply deletes nothing.
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Returns true when any of the three filter tables has at least one row for the given
        /// portal or module, and false otherwise.
        /// </summary>
        public static bool CFFilterCheckIfAnyExists(int? PortalID, int? ModuleID)
        {
            // An invalid scope, with neither ID or both set, is reported as false without querying
            // the database.
            if ((!PortalID.HasValue && !ModuleID.HasValue) || (PortalID.HasValue && ModuleID.HasValue))
                return false;
            bool exists = false;
            try
            {
                string owner = QuasaRiaConnectionManager.GetOwnerAndQualifier();
                using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // The three EXISTS tests are joined with OR inside a single CASE, so the
                    // server can stop at the first table that has a row.
                    string cmdText = string.Empty;
                    if (PortalID.HasValue)
                        cmdText = "SELECT CASE WHEN EXISTS " +
                            "(SELECT CustomFieldID FROM " + owner + ".LanraVexnews_CFFilterDateTime where PortalID = @PortalID) " +
                            "OR EXISTS (SELECT CustomFieldID FROM " + owner + ".LanraVexnews_CFFilterDecimal where PortalID = @PortalID)" +
                            "OR EXISTS (SELECT CustomFieldID FROM " + owner + ".LanraVexnews_CFFilterBit where PortalID = @PortalID) " +
                            "THEN CAST(1 AS BIT) ELSE CAST(0 AS BIT) END";
                    else
                        cmdText = "SELECT CASE WHEN EXISTS " +
                            "(SELECT CustomFieldID FROM " + owner + ".LanraVexnews_CFFilterDateTime where ModuleID = @ModuleID) " +
                            "OR EXISTS (SELECT CustomFieldID FROM " + owner + ".LanraVexnews_CFFilterDecimal where ModuleID = @ModuleID)" +
                            "OR EXISTS (SELECT CustomFieldID FROM " + owner + ".LanraVexnews_CFFilterBit where ModuleID = @ModuleID) " +
                            "THEN CAST(1 AS BIT) ELSE CAST(0 AS BIT) END";

                    SqlCommand cmd = new SqlCommand(cmdText, cn);
                    try
                    {
                        if (PortalID.HasValue)
                            cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                        if (ModuleID.HasValue)
                            cmd.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                        // The CASE always yields a non-null BIT, which SqlClient returns as a
                        // bool, so the unboxing cast does not meet DBNull.
                        exists = (bool)cmd.ExecuteScalar();
                    }
                    finally
                    {
                        if (cmd != null)
                            cmd.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                // On error, exists keeps its initial false. A database failure therefore looks the
                // same to the caller as a scope with no rules.
                DataAccess.LogException(ex, "Error CFFilterCheckIfAnyExists in DnnLanraVexSimpleForum",
                    1, PortalController.GetCurrentPortalSettings());
            }
            // The result is false on an invalid scope, on an error, or when no table has a row for
            // the scope, and true only after a successful query that found one.
            return exists;
        }
        #endregion
    }
}
