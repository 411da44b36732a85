/*
 * Reads and writes the values that a registration gives to custom fields, using two tables. The
 * first is a value table keyed by custom field id and registration user item id, with one column
 * per kind of value. The second is a multivalue table whose IntValue rows hold selected element
 * ids. Each writer gets a connection from QuasaRiaConnectionManager and prefixes every table with
 * the owner qualifier it returns. It then either runs an IF EXISTS / UPDATE / ELSE INSERT batch or
 * deletes the keyed row, and it logs failures through DataAccess.LogException without rethrowing
 * them. The readers have no catch, so their errors reach the caller; they join selected ids back
 * to their field elements and return them in a DataSet table named ElementsWithValues.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace EvriRen.Modules.LanraVexNews.CustomFields
{
    public static partial class CustomFieldsDB
    {
        #region Custom Fields
        /// <summary>
        /// inserts or update the event CustomField
        /// </summary>
        public static void InsertUpdateEventRegistrationCustomFieldText(int customFieldId, int eventUserItemId, string text)
        {
            // Any exception raised inside, from a database error or from a null text at the Trim
            // call, is logged by the catch and then swallowed. The caller gets no sign that the
            // write failed.
            try
            {
                // This local string is named SqlCommand, yet the later new SqlCommand(...) still
                // resolves to the SqlClient class, because the name is used there in a type
                // position.
                string SqlCommand;
                // The owner qualifier is read once and put before every table name in whichever
                // statement is built below.
                string OwnerQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
                using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // Empty or whitespace-only text deletes the whole row for this field and
                    // registration, not just its TextValue. Every typed writer here uses that same
                    // keyed row, so any IntValue, DecimalValue, BitValue, RText or DateTimeValue
                    // on it goes too. Non-empty text updates only TextValue on an existing row, or
                    // inserts a row holding just the keys and TextValue.
                    if (string.IsNullOrEmpty(text.Trim()))
                        SqlCommand = "DELETE FROM " + OwnerQualifier + "EasyDNNNewsCustomRegistrationsFieldValues WHERE CustomFiledID = @CustomFiledID AND RegistrationUserItemID = @RegistrationUserItemID";
                    else
                        SqlCommand = "IF EXISTS(SELECT 1 FROM " + OwnerQualifier + "EasyDNNNewsCustomRegistrationsFieldValues(nolock) WHERE CustomFiledID = @CustomFiledID AND RegistrationUserItemID = @RegistrationUserItemID) " +
                                      "UPDATE " + OwnerQualifier + "EasyDNNNewsCustomRegistrationsFieldValues SET TextValue = @TextValue WHERE CustomFiledID = @CustomFiledID AND RegistrationUserItemID = @RegistrationUserItemID ELSE " +
                                      "INSERT INTO " + OwnerQualifier + "EasyDNNNewsCustomRegistrationsFieldValues (CustomFiledID, RegistrationUserItemID, TextValue) VALUES (@CustomFiledID, @RegistrationUserItemID, @TextValue)";

                    // Both statements use the two key parameters, so those are always added. Only
                    // the upsert branch refers to @TextValue.
                    using (SqlCommand cmd = new SqlCommand(SqlCommand, conn))
                    {
                        cmd.Parameters.Add("@CustomFiledID", SqlDbType.Int).Value = customFieldId;
                        cmd.Parameters.Add("@RegistrationUserItemID", SqlDbType.Int).Value = eventUserItemId;

                        // The same trim test picks the statement and decides this parameter, so
                        // @TextValue exists exactly when the upsert was built. The stored value is
                        // the untrimmed text: "  Blue " is saved with its spaces. The parameter is
                        // sized at 4000 characters, and longer input is sent cut to that length.
                        if (!string.IsNullOrEmpty(text.Trim()))
                            cmd.Parameters.Add("@TextValue", SqlDbType.NVarChar, 4000).Value = text;

                        // A single round trip runs either the DELETE or the whole IF EXISTS batch.
                        // Deleting a row that is not there, like an update that matches nothing,
                        // affects zero rows and raises no error.
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (System.Exception ex)
            {
                // The method-name string tags the log entry. Once logged, the exception ends here
                // and the method returns normally.
                DataAccess.LogException(ex, "CustomFieldsDB.InsertUpdateEventRegistrationCustomFieldText", ErrorLog.ErrorLogType.Error, DotNetNuke.Entities.Portals.PortalController.GetCurrentPortalSettings());
            }
        }

        /// <summary>
        /// Reads the TextValue for one field and registration.
        /// </summary>
        public static string GetEventRegistrationCustomFieldTextValue(int CustomFieldID, int EventUserItemID)
        {
            string retVal = string.Empty;
            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                // The (nolock) hint lets the read skip waiting on locks held by a concurrent write
                // to this row.
                using (SqlCommand cmd = new SqlCommand("SELECT TextValue FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "EasyDNNNewsCustomRegistrationsFieldValues(nolock) WHERE CustomFiledID = @CustomFiledID AND RegistrationUserItemID = @RegistrationUserItemID", conn))
                {
                    cmd.Parameters.Add("@CustomFiledID", SqlDbType.Int).Value = CustomFieldID;
                    cmd.Parameters.Add("@RegistrationUserItemID", SqlDbType.Int).Value = EventUserItemID;

                    // ExecuteScalar returns null when no row matches and DBNull when TextValue is
                    // NULL. Convert.ToString turns both into an empty string, so a caller cannot
                    // tell a missing row from an empty value. A stored value comes back unchanged.
                    retVal = Convert.ToString(cmd.ExecuteScalar());
                }
            }
            return retVal;
        }

        /// <summary>
        /// inserts or update the event RText CustomField
        /// </summary>
        public static void InsertUpdateEventRegistrationCustomFieldRText(int CustomFieldID, int EventUserItemID, string RText)
        {
            // Works like the TextValue writer but targets the RText column. Its parameter is
            // declared NVarChar with size -1, which maps to nvarchar(max), so the value is not cut
            // at 4000 characters the way TextValue is.
            try
            {
                string SqlCommand;
                string OwnerQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
                using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // As with TextValue, blank input deletes the whole row this method shares with
                    // the other value columns, clearing them as well.
                    if (string.IsNullOrEmpty(RText.Trim()))
                        SqlCommand = "DELETE FROM " + OwnerQualifier + "EasyDNNNewsCustomRegistrationsFieldValues WHERE CustomFiledID = @CustomFiledID AND RegistrationUserItemID = @RegistrationUserItemID";
                    else
                        SqlCommand = "IF EXISTS(SELECT 1 FROM " + OwnerQualifier + "EasyDNNNewsCustomRegistrationsFieldValues(nolock) WHERE CustomFiledID = @CustomFiledID AND RegistrationUserItemID = @RegistrationUserItemID) " +
                                        "UPDATE " + OwnerQualifier + "EasyDNNNewsCustomRegistrationsFieldValues SET RText = @RText WHERE CustomFiledID = @CustomFiledID AND RegistrationUserItemID = @RegistrationUserItemID ELSE " +
                                        "INSERT INTO " + OwnerQualifier + "EasyDNNNewsCustomRegistrationsFieldValues (CustomFiledID, RegistrationUserItemID, RText) VALUES (@CustomFiledID, @RegistrationUserItemID, @RText)";

                    using (SqlCommand cmd = new SqlCommand(SqlCommand, conn))
                    {
                        cmd.Parameters.Add("@CustomFiledID", SqlDbType.Int).Value = CustomFieldID;
                        cmd.Parameters.Add("@RegistrationUserItemID", SqlDbType.Int).Value = EventUserItemID;

                        // @RText is added only with the upsert statement, because the DELETE does
                        // not refer to it.
                        if (!string.IsNullOrEmpty(RText.Trim()))
                            cmd.Parameters.Add("@RText", SqlDbType.NVarChar, -1).Value = RText;

                        // The DELETE or the upsert batch runs here. Either one affecting zero rows
                        // is not an error.
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Each writer logs under its own method name, so log entries show which value kind
                // failed to save.
                DataAccess.LogException(ex, "CustomFieldsDB.InsertUpdateEventRegistrationCustomFieldRText", ErrorLog.ErrorLogType.Error, DotNetNuke.Entities.Portals.PortalController.GetCurrentPortalSettings());
            }
        }

        /// <summary>
        /// Deletes the CustomField ArticleValue for the specified Event
        /// </summary>
        public static void DeleteEventRegistrationCustomFieldArticleValue(int CustomFieldID, int EventUserItemID)
        {
            // Removes the entire value row for the pair, whichever columns hold data, and a
            // missing row is not an error. Only the value table is touched. Multivalue selections
            // stay until CleanEventRegistrationCustomFieldMultivaluesByArticle removes them.
            try
            {
                using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand cmd = new SqlCommand("DELETE FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "EasyDNNNewsCustomRegistrationsFieldValues WHERE CustomFiledID = @CustomFiledID AND RegistrationUserItemID = @RegistrationUserItemID", conn))
                    {
                        cmd.Parameters.Add("@CustomFiledID", SqlDbType.Int).Value = CustomFieldID;
                        cmd.Parameters.Add("@RegistrationUserItemID", SqlDbType.Int).Value = EventUserItemID;

                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (System.Exception ex)
            {
                DataAccess.LogException(ex, "CustomFieldsDB.DeleteEventRegistrationCustomFieldArticleValue", ErrorLog.ErrorLogType.Error, DotNetNuke.Entities.Portals.PortalController.GetCurrentPortalSettings());
            }
        }

        /// <summary>
        /// Sets IntValue with no delete branch, so every successful call leaves a row holding the
        /// value. For example, 0 is stored as 0 rather than removing the row. On an existing row
        /// the UPDATE sets only IntValue, so the other value columns stay as they were.
        /// </summary>
        public static void InsertUpdateEventRegistrationCustomFieldInt(int CustomFieldID, int EventUserItemID, int Int)
        {
            try
            {
                string OwnerQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
                using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // IF EXISTS picks UPDATE when a row with both keys is present and INSERT
                    // otherwise. A second call with the same keys therefore updates the row the
                    // first call inserted instead of adding another.
                    using (SqlCommand cmd = new SqlCommand("IF EXISTS(SELECT 1 FROM " + OwnerQualifier + "EasyDNNNewsCustomRegistrationsFieldValues(nolock) WHERE CustomFiledID = @CustomFiledID AND RegistrationUserItemID = @RegistrationUserItemID) " +
                                    "UPDATE " + OwnerQualifier + "EasyDNNNewsCustomRegistrationsFieldValues SET IntValue = @IntValue WHERE CustomFiledID = @CustomFiledID AND RegistrationUserItemID = @RegistrationUserItemID ELSE " +
                                    "INSERT INTO " + OwnerQualifier + "EasyDNNNewsCustomRegistrationsFieldValues (CustomFiledID, RegistrationUserItemID, IntValue) VALUES (@CustomFiledID, @RegistrationUserItemID, @IntValue)", conn))
                    {
                        cmd.Parameters.Add("@CustomFiledID", SqlDbType.Int).Value = CustomFieldID;
                        cmd.Parameters.Add("@RegistrationUserItemID", SqlDbType.Int).Value = EventUserItemID;
                        cmd.Parameters.Add("@IntValue", SqlDbType.Int).Value = Int;

                        // Exceptions from the batch, such as a connection failure, end in the
                        // catch below and are only logged.
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (System.Exception ex)
            {
                DataAccess.LogException(ex, "CustomFieldsDB.InsertUpdateEventRegistrationCustomFieldInt", ErrorLog.ErrorLogType.Error, DotNetNuke.Entities.Portals.PortalController.GetCurrentPortalSettings());
            }
        }

        /// <summary>
        /// Uses the same upsert pattern for DecimalValue. There is no delete path, so a value of
        /// zero is stored rather than removing the row.
        /// </summary>
        public static void InsertUpdateEventRegistrationCustomFieldDecimal(int CustomFieldID, int EventUserItemID, decimal Decimal)
        {
            try
            {
                string OwnerQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
                using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // When the row exists, only DecimalValue changes; when it does not, an
                    // inserted row holds just the keys and the decimal.
                    using (SqlCommand cmd = new SqlCommand("IF EXISTS(SELECT 1 FROM " + OwnerQualifier + "EasyDNNNewsCustomRegistrationsFieldValues(nolock) WHERE CustomFiledID = @CustomFiledID AND RegistrationUserItemID = @RegistrationUserItemID) " +
                                    "UPDATE " + OwnerQualifier + "EasyDNNNewsCustomRegistrationsFieldValues SET DecimalValue = @DecimalValue WHERE CustomFiledID = @CustomFiledID AND RegistrationUserItemID = @RegistrationUserItemID ELSE " +
                                    "INSERT INTO " + OwnerQualifier + "EasyDNNNewsCustomRegistrationsFieldValues (CustomFiledID, RegistrationUserItemID, DecimalValue) VALUES (@CustomFiledID, @RegistrationUserItemID, @DecimalValue)", conn))
                    {
                        cmd.Parameters.Add("@CustomFiledID", SqlDbType.Int).Value = CustomFieldID;
                        cmd.Parameters.Add("@RegistrationUserItemID", SqlDbType.Int).Value = EventUserItemID;
                        cmd.Parameters.Add("@DecimalValue", SqlDbType.Decimal).Value = Decimal;

                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (System.Exception ex)
            {
                DataAccess.LogException(ex, "CustomFieldsDB.InsertUpdateEventRegistrationCustomFieldDecimal", ErrorLog.ErrorLogType.Error, DotNetNuke.Entities.Portals.PortalController.GetCurrentPortalSettings());
            }
        }

        /// <summary>
        /// Uses the same upsert pattern for BitValue. False is written as 0 and does not delete the
        /// row, so after any successful call a row exists for the pair.
        /// </summary>
        public static void InsertUpdateEventRegistrationCustomFieldBit(int CustomFieldID, int EventUserItemID, bool Bit)
        {
            try
            {
                string OwnerQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
                using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand cmd = new SqlCommand("IF EXISTS(SELECT 1 FROM " + OwnerQualifier + "EasyDNNNewsCustomRegistrationsFieldValues(nolock) WHERE CustomFiledID = @CustomFiledID AND RegistrationUserItemID = @RegistrationUserItemID) " +
                                    "UPDATE " + OwnerQualifier + "EasyDNNNewsCustomRegistrationsFieldValues SET BitValue = @BitValue WHERE CustomFiledID = @CustomFiledID AND RegistrationUserItemID = @RegistrationUserItemID ELSE " +
                                    "INSERT INTO " + OwnerQualifier + "EasyDNNNewsCustomRegistrationsFieldValues (CustomFiledID, RegistrationUserItemID, BitValue) VALUES (@CustomFiledID, @RegistrationUserItemID, @BitValue)", conn))
                    {
                        cmd.Parameters.Add("@CustomFiledID", SqlDbType.Int).Value = CustomFieldID;
                        cmd.Parameters.Add("@RegistrationUserItemID", SqlDbType.Int).Value = EventUserItemID;
                        // SqlDbType.Bit sends true as 1 and false as 0.
                        cmd.Parameters.Add("@BitValue", SqlDbType.Bit).Value = Bit;

                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (System.Exception ex)
            {
                DataAccess.LogException(ex, "CustomFieldsDB.InsertUpdateEventRegistrationCustomFieldBit", ErrorLog.ErrorLogType.Error, DotNetNuke.Entities.Portals.PortalController.GetCurrentPortalSettings());
            }
        }

        /// <summary>
        /// A null argument deletes the shared value row, removing every value column for the pair,
        /// as blank text does. A value sets DateTimeValue on an existing row or inserts a new one.
        /// </summary>
        public static void InsertUpdateDeleteEventRegistrationCustomFieldDateTime(int CustomFieldID, int EventUserItemID, DateTime? DateTime)
        {
            try
            {
                string OwnerQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
                using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // Always replaced by one of the two branches below before the command is
                    // built.
                    string SqlCommand = string.Empty;
                    if (DateTime.HasValue)
                        SqlCommand = "IF EXISTS(SELECT 1 FROM " + OwnerQualifier + "EasyDNNNewsCustomRegistrationsFieldValues(nolock) WHERE CustomFiledID = @CustomFiledID AND RegistrationUserItemID = @RegistrationUserItemID) " +
                                    "UPDATE " + OwnerQualifier + "EasyDNNNewsCustomRegistrationsFieldValues SET DateTimeValue = @DateTimeValue WHERE CustomFiledID = @CustomFiledID AND RegistrationUserItemID = @RegistrationUserItemID ELSE " +
                                    "INSERT INTO " + OwnerQualifier + "EasyDNNNewsCustomRegistrationsFieldValues (CustomFiledID, RegistrationUserItemID, DateTimeValue) VALUES (@CustomFiledID, @RegistrationUserItemID, @DateTimeValue)";
                    else
                        SqlCommand = "DELETE FROM " + OwnerQualifier + "EasyDNNNewsCustomRegistrationsFieldValues WHERE CustomFiledID = @CustomFiledID AND RegistrationUserItemID = @RegistrationUserItemID";

                    using (SqlCommand cmd = new SqlCommand(SqlCommand, conn))
                    {
                        cmd.Parameters.Add("@CustomFiledID", SqlDbType.Int).Value = CustomFieldID;
                        cmd.Parameters.Add("@RegistrationUserItemID", SqlDbType.Int).Value = EventUserItemID;
                        // This repeats the HasValue test that chose the statement, so the
                        // parameter is only supplied to the upsert. SqlDbType.DateTime accepts
                        // years 1753 through 9999. An earlier value such as DateTime.MinValue
                        // fails when the command runs and ends in the logged catch.
                        if (DateTime.HasValue)
                            cmd.Parameters.Add("@DateTimeValue", SqlDbType.DateTime).Value = DateTime;

                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (System.Exception ex)
            {
                DataAccess.LogException(ex, "CustomFieldsDB.InsertUpdateDeleteEventRegistrationCustomFieldDateTime", ErrorLog.ErrorLogType.Error, DotNetNuke.Entities.Portals.PortalController.GetCurrentPortalSettings());
            }
        }

        /// <summary>
        /// Deletes every multivalue row for the pair in one statement. For example, three selected
        /// elements mean three rows removed. The value table is not touched. Without this call,
        /// existing selections stay and are returned by the readers below.
        /// </summary>
        public static void CleanEventRegistrationCustomFieldMultivaluesByArticle(int CustomFieldID, int EventUserItemID)
        {
            try
            {
                using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand cmd = new SqlCommand("DELETE FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "EasyDNNNewsCustomRegistrationsFieldMultivalues WHERE CustomFiledID = @CustomFiledID AND RegistrationUserItemID = @RegistrationUserItemID", conn))
                    {
                        cmd.Parameters.Add("@CustomFiledID", SqlDbType.Int).Value = CustomFieldID;
                        cmd.Parameters.Add("@RegistrationUserItemID", SqlDbType.Int).Value = EventUserItemID;

                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (System.Exception ex)
            {
                DataAccess.LogException(ex, "CustomFieldsDB.CleanEventRegistrationCustomFieldMultivaluesByArticle", ErrorLog.ErrorLogType.Error, DotNetNuke.Entities.Portals.PortalController.GetCurrentPortalSettings());
            }
        }

        /// <summary>
        /// Saves one selected element id in the multivalue table's IntValue. If any rows exist for
        /// the pair, all of them are set to this id; otherwise one row is inserted. For example,
        /// prior rows holding 5 and 7 both become 9. Calling
        /// CleanEventRegistrationCustomFieldMultivaluesByArticle first leaves exactly one row. The
        /// element id comes first in the argument list, unlike the other writers.
        /// </summary>
        public static void UpdateEventRegistrationCustomFieldDdlSelectedVal(int FieldElementID, int CustomFieldID, int EventUserItemID)
        {
            try
            {
                string OwnerQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
                using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand cmd = new SqlCommand("IF EXISTS(SELECT 1 FROM " + OwnerQualifier + "EasyDNNNewsCustomRegistrationsFieldMultivalues(nolock) WHERE CustomFiledID = @CustomFiledID AND RegistrationUserItemID = @RegistrationUserItemID) " +
                                    "UPDATE " + OwnerQualifier + "EasyDNNNewsCustomRegistrationsFieldMultivalues SET IntValue = @IntValue WHERE CustomFiledID = @CustomFiledID AND RegistrationUserItemID = @RegistrationUserItemID ELSE " +
                                    "INSERT INTO " + OwnerQualifier + "EasyDNNNewsCustomRegistrationsFieldMultivalues (CustomFiledID, RegistrationUserItemID, IntValue) VALUES (@CustomFiledID, @RegistrationUserItemID, @IntValue)", conn))
                    {
                        // Parameters are matched by name, so adding @IntValue before the key
                        // parameters does not change the result.
                        cmd.Parameters.Add("@IntValue", SqlDbType.Int).Value = FieldElementID;
                        cmd.Parameters.Add("@CustomFiledID", SqlDbType.Int).Value = CustomFieldID;
                        cmd.Parameters.Add("@RegistrationUserItemID", SqlDbType.Int).Value = EventUserItemID;

                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (System.Exception ex)
            {
                DataAccess.LogException(ex, "CustomFieldsDB.UpdateEventRegistrationCustomFieldDdlSelectedVal", ErrorLog.ErrorLogType.Error, DotNetNuke.Entities.Portals.PortalController.GetCurrentPortalSettings());
            }
        }

        /// <summary>
        /// Returns the selected elements of one field for one registration, limited to elements
        /// whose ParentElementID is -1. Elements join to the field row on CustomFiledID, and then
        /// to multivalue rows whose IntValue equals the element's FieldElementID. Because both
        /// joins are inner, unselected elements are dropped, and a registration with no selections
        /// gives an empty table. Each row carries every element column plus IntValue and the
        /// field's MultiCtlLocEdit_ddl. The argument order, registration then field, is the reverse
        /// of the writers'.
        /// </summary>
        public static DataSet GetMultiControlsElementsLocEditArticlesWithValue(int EventUserItemID, int CustomFieldID)
        {
            DataSet ds = new DataSet();
            string OwnerQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand cmd = new SqlCommand("SELECT " + OwnerQualifier + "EasyDNNNewsCustomRegistrationsFieldElements.*, " + OwnerQualifier + "EasyDNNNewsCustomRegistrationsFieldMultivalues.IntValue, " +
                    OwnerQualifier + "EasyDNNNewsCustomRegistrationsFields.MultiCtlLocEdit_ddl FROM " + OwnerQualifier + "EasyDNNNewsCustomRegistrationsFieldElements INNER JOIN " + OwnerQualifier + "EasyDNNNewsCustomRegistrationsFields ON " +
                    OwnerQualifier + "EasyDNNNewsCustomRegistrationsFields.CustomFiledID = " + OwnerQualifier + "EasyDNNNewsCustomRegistrationsFieldElements.CustomFiledID INNER JOIN " + OwnerQualifier + "EasyDNNNewsCustomRegistrationsFieldMultivalues ON " +
                    OwnerQualifier + "EasyDNNNewsCustomRegistrationsFieldMultivalues.IntValue = " + OwnerQualifier + "EasyDNNNewsCustomRegistrationsFieldElements.FieldElementID WHERE " + OwnerQualifier + "EasyDNNNewsCustomRegistrationsFields.CustomFiledID = @CustomFiledID " +
                    "AND " + OwnerQualifier + "EasyDNNNewsCustomRegistrationsFieldMultivalues.RegistrationUserItemID = @RegistrationUserItemID AND " + OwnerQualifier + "EasyDNNNewsCustomRegistrationsFieldElements.ParentElementID = -1", conn))
                {
                    cmd.Parameters.Add("@CustomFiledID", SqlDbType.Int).Value = CustomFieldID;
                    cmd.Parameters.Add("@RegistrationUserItemID", SqlDbType.Int).Value = EventUserItemID;

                    // Fill creates the ElementsWithValues table even when no rows match, so the
                    // returned DataSet always holds that table, possibly empty.
                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                        da.Fill(ds, "ElementsWithValues");
                }
            }
            return ds;
        }

        /// <summary>
        /// Runs the same join as the method above, but matches ParentElementID to the given parent
        /// id instead of -1. It returns only the selected children of that one element.
        /// </summary>
        public static DataSet GetMultiControlsElementsLocEditArticlesWithValuesByParentElementID(int EventUserItemID, int CustomFieldID, int ParentElementID)
        {
            DataSet ds = new DataSet();
            string OwnerQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand cmd = new SqlCommand("SELECT " + OwnerQualifier + "EasyDNNNewsCustomRegistrationsFieldElements.*, " + OwnerQualifier + "EasyDNNNewsCustomRegistrationsFieldMultivalues.IntValue, " +
                    OwnerQualifier + "EasyDNNNewsCustomRegistrationsFields.MultiCtlLocEdit_ddl FROM " + OwnerQualifier + "EasyDNNNewsCustomRegistrationsFieldElements INNER JOIN " + OwnerQualifier + "EasyDNNNewsCustomRegistrationsFields ON " +
                    OwnerQualifier + "EasyDNNNewsCustomRegistrationsFields.CustomFiledID = " + OwnerQualifier + "EasyDNNNewsCustomRegistrationsFieldElements.CustomFiledID INNER JOIN " + OwnerQualifier + "EasyDNNNewsCustomRegistrationsFieldMultivalues ON " +
                    OwnerQualifier + "EasyDNNNewsCustomRegistrationsFieldMultivalues.IntValue = " + OwnerQualifier + "EasyDNNNewsCustomRegistrationsFieldElements.FieldElementID WHERE " + OwnerQualifier + "EasyDNNNewsCustomRegistrationsFields.CustomFiledID = @CustomFiledID " +
                    "AND " + OwnerQualifier + "EasyDNNNewsCustomRegistrationsFieldMultivalues.RegistrationUserItemID = @RegistrationUserItemID AND " + OwnerQualifier + "EasyDNNNewsCustomRegistrationsFieldElements.ParentElementID = @ParentElementID", conn))
                {
                    cmd.Parameters.Add("@CustomFiledID", SqlDbType.Int).Value = CustomFieldID;
                    cmd.Parameters.Add("@RegistrationUserItemID", SqlDbType.Int).Value = EventUserItemID;
                    // The parent id is compared exactly. A parent with no selected children gives
                    // an empty table, not an error.
                    cmd.Parameters.Add("@ParentElementID", SqlDbType.Int).Value = ParentElementID;

                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                        da.Fill(ds, "ElementsWithValues");
                }
            }
            return ds;
        }

        /// <summary>
        /// Expects ParentElementIDs as a comma-separated string. The string and ',' are passed to
        /// fn_SplitRowsIntoColumn, and each element's ParentElementID is tested against that
        /// function's Element column. For example, "4,9" returns selected elements under 4 or under
        /// 9. Its SQL and parameters are the same as
        /// GetMultiControlsElementsLocEditArticlesWithValuesByParentElementIDs.
        /// </summary>
        public static DataSet GetMultiControlsElementsLocEditArticlesWithValuesByParentElementIDList(int EventUserItemID, int CustomFieldID, string ParentElementIDs)
        {
            DataSet ds = new DataSet();
            string OwnerQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand cmd = new SqlCommand("SELECT " + OwnerQualifier + "EasyDNNNewsCustomRegistrationsFieldElements.*, " + OwnerQualifier + "EasyDNNNewsCustomRegistrationsFieldMultivalues.IntValue, " +
                                                       OwnerQualifier + "EasyDNNNewsCustomRegistrationsFields.MultiCtlLocEdit_ddl FROM " + OwnerQualifier + "EasyDNNNewsCustomRegistrationsFieldElements INNER JOIN " + OwnerQualifier + "EasyDNNNewsCustomRegistrationsFields ON " +
                                                       OwnerQualifier + "EasyDNNNewsCustomRegistrationsFields.CustomFiledID = " + OwnerQualifier + "EasyDNNNewsCustomRegistrationsFieldElements.CustomFiledID INNER JOIN " + OwnerQualifier + "EasyDNNNewsCustomRegistrationsFieldMultivalues ON " +
                                                       OwnerQualifier + "EasyDNNNewsCustomRegistrationsFieldMultivalues.IntValue = " + OwnerQualifier + "EasyDNNNewsCustomRegistrationsFieldElements.FieldElementID WHERE " + OwnerQualifier + "EasyDNNNewsCustomRegistrationsFields.CustomFiledID = @CustomFiledID " +
                                                       "AND " + OwnerQualifier + "EasyDNNNewsCustomRegistrationsFieldMultivalues.RegistrationUserItemID = @RegistrationUserItemID AND " + OwnerQualifier + "EasyDNNNewsCustomRegistrationsFieldElements.ParentElementID IN " +
                                                       "(SELECT Element FROM " + OwnerQualifier + "fn_SplitRowsIntoColumn(@ParentElementID, ','))", conn))
                {
                    cmd.Parameters.Add("@CustomFiledID", SqlDbType.Int).Value = CustomFieldID;
                    cmd.Parameters.Add("@RegistrationUserItemID", SqlDbType.Int).Value = EventUserItemID;
                    // The list is bound as a single NVarChar parameter sized to 1000 characters,
                    // so the ids go through as data rather than being joined into the SQL text.
                    cmd.Parameters.Add("@ParentElementID", SqlDbType.NVarChar, 1000).Value = ParentElementIDs;

                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                        da.Fill(ds, "ElementsWithValues");
                }
            }
            return ds;
        }

        /// <summary>
        /// Runs the same join with no parent filter. It returns every selected element of the field
        /// at any level, each row still carrying IntValue and MultiCtlLocEdit_ddl.
        /// </summary>
        public static DataSet GetMultiControlsElementsLocEditArticlesWithValues(int EventUserItemID, int CustomFieldID)
        {
            DataSet ds = new DataSet();
            string OwnerQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand cmd = new SqlCommand("SELECT " + OwnerQualifier + "EasyDNNNewsCustomRegistrationsFieldElements.*, " + OwnerQualifier + "EasyDNNNewsCustomRegistrationsFieldMultivalues.IntValue, " +
                    OwnerQualifier + "EasyDNNNewsCustomRegistrationsFields.MultiCtlLocEdit_ddl FROM " + OwnerQualifier + "EasyDNNNewsCustomRegistrationsFieldElements INNER JOIN " + OwnerQualifier + "EasyDNNNewsCustomRegistrationsFields ON " +
                    OwnerQualifier + "EasyDNNNewsCustomRegistrationsFields.CustomFiledID = " + OwnerQualifier + "EasyDNNNewsCustomRegistrationsFieldElements.CustomFiledID INNER JOIN " + OwnerQualifier + "EasyDNNNewsCustomRegistrationsFieldMultivalues ON " +
                    OwnerQualifier + "EasyDNNNewsCustomRegistrationsFieldMultivalues.IntValue = " + OwnerQualifier + "EasyDNNNewsCustomRegistrationsFieldElements.FieldElementID WHERE " + OwnerQualifier + "EasyDNNNewsCustomRegistrationsFields.CustomFiledID = @CustomFiledID " +
                    "AND " + OwnerQualifier + "EasyDNNNewsCustomRegistrationsFieldMultivalues.RegistrationUserItemID = @RegistrationUserItemID", conn))
                {
                    cmd.Parameters.Add("@CustomFiledID", SqlDbType.Int).Value = CustomFieldID;
                    cmd.Parameters.Add("@RegistrationUserItemID", SqlDbType.Int).Value = EventUserItemID;

                    // Rows come back in whatever order the server produces, because the query has
                    // no ORDER BY.
                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                        da.Fill(ds, "ElementsWithValues");
                }
            }
            return ds;
        }

        /// <summary>
        /// Builds the same SQL, with the same parameters and result table name, as
        /// GetMultiControlsElementsLocEditArticlesWithValuesByParentElementIDList. Both methods
        /// return the same rows for the same input.
        /// </summary>
        public static DataSet GetMultiControlsElementsLocEditArticlesWithValuesByParentElementIDs(int EventUserItemID, int CustomFieldID, string ParentElementIDs)
        {
            DataSet ds = new DataSet();
            string OwnerQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand cmd = new SqlCommand("SELECT " + OwnerQualifier + "EasyDNNNewsCustomRegistrationsFieldElements.*, " + OwnerQualifier + "EasyDNNNewsCustomRegistrationsFieldMultivalues.IntValue, " +
                                OwnerQualifier + "EasyDNNNewsCustomRegistrationsFields.MultiCtlLocEdit_ddl FROM " + OwnerQualifier + "EasyDNNNewsCustomRegistrationsFieldElements INNER JOIN " + OwnerQualifier + "EasyDNNNewsCustomRegistrationsFields ON " +
                                OwnerQualifier + "EasyDNNNewsCustomRegistrationsFields.CustomFiledID = " + OwnerQualifier + "EasyDNNNewsCustomRegistrationsFieldElements.CustomFiledID INNER JOIN " + OwnerQualifier + "EasyDNNNewsCustomRegistrationsFieldMultivalues ON " +
                                OwnerQualifier + "EasyDNNNewsCustomRegistrationsFieldMultivalues.IntValue = " + OwnerQualifier + "EasyDNNNewsCustomRegistrationsFieldElements.FieldElementID WHERE " + OwnerQualifier + "EasyDNNNewsCustomRegistrationsFields.CustomFiledID = @CustomFiledID " +
                                "AND " + OwnerQualifier + "EasyDNNNewsCustomRegistrationsFieldMultivalues.RegistrationUserItemID = @RegistrationUserItemID AND " + OwnerQualifier + "EasyDNNNewsCustomRegistrationsFieldElements.ParentElementID IN " +
                                "(SELECT Element FROM " + OwnerQualifier + "fn_SplitRowsIntoColumn(@ParentElementID, ','))", conn))
                {
                    cmd.Parameters.Add("@CustomFiledID", SqlDbType.Int).Value = CustomFieldID;
                    cmd.Parameters.Add("@RegistrationUserItemID", SqlDbType.Int).Value = EventUserItemID;
                    // As in the list variant, the comma-separated ids go through a 1000-character
                    // NVarChar parameter and are split on the server.
                    cmd.Parameters.Add("@ParentElementID", SqlDbType.NVarChar, 1000).Value = ParentElementIDs;

                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                        da.Fill(ds, "ElementsWithValues");
                }
            }
            // Like the other readers, this returns the DataSet even when it is empty. Errors are
            // not caught here and reach the caller.
            return ds;
        }
        #endregion
    }
}
