/*
 * Reads and writes the option elements of multi-choice custom fields and the per-locale texts of
 * field labels and validation messages, all in SQL Server tables. Elements form a tree: each row
 * points to its parent through FEParentID, and top-level rows have a NULL parent. Every method
 * takes its own connection from QuasaRiaConnectionManager and puts the owner/qualifier prefix in
 * front of each table, function or procedure name it uses. Some methods catch, log and return an
 * empty result, while others let database errors reach the caller, so callers must handle both.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Services.Log.EventLog;

namespace EvriRen.Modules.LanraVexNews.CustomFields
{
    public static partial class CustomFieldsDB
    {
        /// <summary>
        /// Gets the child elements of several parents at once, each joined to the value and text
        /// stored for one article. The LEFT JOINs keep every element even when the article has no
        /// value or no text for it; in that case the joined columns are NULL and Text comes back
        /// empty. There is no catch here, so database errors reach the caller.
        /// </summary>
        public static List<CFMultiElementInfo> GetMultiControlsElementsLocEditArticlesWithValuesByParentElementIDs(int articleId, int customFieldId, string localeCode, string parentElementIds)
        {
            var elements = new List<CFMultiElementInfo>();

            // The owner/qualifier prefix goes into the SQL text itself, because object names
            // cannot be passed as parameters.
            string OwnerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                SqlCommand dbCommand = new SqlCommand("SELECT FieldElementID, CustomFieldID, MultiControlsElements.FEParentID " +
                    ", ArticleFieldElementTexts.Text " +
                    ", [Position] " +
                    ", DefSelected " +
                    ", HasChildes " +
                    ", ArticleFieldElementValues.FEParentID " +
                    "FROM " + OwnerAndQualifier + "EasyDNNnews_MultiControlsElements AS MultiControlsElements " +
                    "LEFT JOIN " + OwnerAndQualifier + "EasyDNNnews_ArticleFieldElementValues AS ArticleFieldElementValues ON FieldElementID = ArticleFieldElementValues.FEValueID AND ArticleFieldElementValues.ArticleID = @ArticleID " +
                    "LEFT JOIN " + OwnerAndQualifier + "EasyDNNnews_ArticleFieldElementTexts AS ArticleFieldElementTexts ON ArticleFieldElementValues.FEValueID = ArticleFieldElementTexts.FEValueID AND ArticleFieldElementTexts.LocaleCode = @LocaleCode" +
                    " WHERE MultiControlsElements.FEParentID IN (SELECT * FROM " + OwnerAndQualifier + "GetIntTableFromStrIntListNotNull(@parentElementIds))", conn);
                try
                {
                    dbCommand.Parameters.Add("@CustomFieldID", SqlDbType.Int).Value = customFieldId;
                    dbCommand.Parameters.Add("@ArticleID", SqlDbType.Int).Value = articleId;
                    dbCommand.Parameters.Add("@parentElementIds", SqlDbType.NVarChar, 1000).Value = parentElementIds;  // Set Parameter Value
                    // An empty or null localeCode is sent as DBNull. An equality join against NULL
                    // matches no row, so every Text is then empty.
                    dbCommand.Parameters.Add("@LocaleCode", SqlDbType.NVarChar, 20).Value = !String.IsNullOrEmpty(localeCode) ? localeCode : (object)DBNull.Value;

                    // SingleResult is enough because the batch is one SELECT.
                    using (SqlDataReader reader = dbCommand.ExecuteReader(CommandBehavior.SingleResult))
                    {
                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                // Text uses ToString, so a DBNull from a missing join becomes an
                                // empty string rather than throwing. FEParentID is the only column
                                // here that is checked for DBNull.
                                elements.Add(new CFMultiElementInfo
                                {
                                    FieldElementID = (int)reader["FieldElementID"],
                                    CustomFieldID = (int)reader["CustomFieldID"],
                                    FEParentID = reader["FEParentID"] == DBNull.Value ? null : (int?)reader["FEParentID"],
                                    Text = reader["Text"].ToString(),
                                    Position = (int)reader["Position"],
                                    DefSelected = (bool)reader["DefSelected"],
                                    HasChildes = (bool)reader["HasChildes"]
                                });
                            }
                        }
                    }
                }
                finally
                {
                    // The command is disposed explicitly because it is not inside a using block;
                    // the reader and connection have their own using blocks.
                    dbCommand.Dispose();
                }
            }

            return elements;
        }

        /// <summary>
        /// Returns the direct children of one parent within one custom field, as a DataSet with a
        /// table named "Elements" sorted by Position. FEParentID is compared with =, so this cannot
        /// return top-level elements, whose parent is NULL. Errors are not caught.
        /// </summary>
        public static DataSet GetMultiControlsElementsByParent(int CustomFieldID, int FEParentID)
        {
            DataSet ds = new DataSet();

            string OwnerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                SqlCommand dbCommand = new SqlCommand("SELECT FieldElementID " +
                    ", Text " +
                    ", [Position] " +
                    ", DefSelected " +
                    ", HasChildes " +
                    "FROM " + OwnerAndQualifier + "EasyDNNnews_MultiControlsElements " +
                    "WHERE CustomFieldID = @CustomFieldID AND FEParentID = @FEParentID " +
                    "ORDER BY [Position]", conn);
                try
                {
                    dbCommand.Parameters.Add("@CustomFieldID", SqlDbType.Int).Value = CustomFieldID;  // Set Parameter Value
                    dbCommand.Parameters.Add("@FEParentID", SqlDbType.Int).Value = FEParentID;  // Set Parameter Value

                     // The adapter fills the DataSet through the command's connection; the
                     // "Elements" name is what callers use to find the table.
                     using (SqlDataAdapter da = new SqlDataAdapter(dbCommand))
                    {
                        da.Fill(ds, "Elements");
                    }
                }
                finally
                {
                    dbCommand.Dispose();
                }
            }

            return ds;
        }

        /// <summary>
        /// Returns the default-selected top-level element of a field, or null when there is none.
        /// </summary>
        public static CustomFieldsController.CustomFieldMultiElement GetSelectedMultiControlsElement(int CustomFieldID)
        {
            CustomFieldsController.CustomFieldMultiElement selectedEl = null;
            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand dbCommand = new SqlCommand("SELECT FieldElementID , CustomFieldID , Text , [Position] , DefSelected, FEParentID " +
                    "FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "EasyDNNnews_MultiControlsElements " +
                    "WHERE CustomFieldID = @CustomFieldID " +
                    "AND DefSelected = 1 AND FEParentID IS NULL", conn))
                {
                    dbCommand.Parameters.Add("@CustomFieldID", SqlDbType.Int).Value = CustomFieldID;  // Set Parameter Value

                    // SingleRow with no ORDER BY means that if several top-level rows are marked
                    // DefSelected, only one of them is returned, and which one is not defined.
                    using (SqlDataReader reader = dbCommand.ExecuteReader(CommandBehavior.SingleRow))
                    {
                        if (reader.HasRows)
                        {
                            // HasRows was checked just above, so this single Read is sure to land
                            // on a row.
                            reader.Read();
                            selectedEl = new CustomFieldsController.CustomFieldMultiElement();
                            selectedEl.FieldElementID = (int)reader["FieldElementID"];
                            selectedEl.CustomFieldID = (int)reader["CustomFieldID"];
                            selectedEl.FEParentID = reader["FEParentID"] == DBNull.Value ? null : (int?)reader["FEParentID"];
                            selectedEl.Text = reader["Text"].ToString();
                            selectedEl.Position = (int)reader["Position"];
                            selectedEl.DefSelected = (bool)reader["DefSelected"];
                        }
                    }
                }
            }

            return selectedEl;
        }

        /// <summary>
        /// Returns every default-selected element below the top level, at any depth, for one field.
        /// When nothing matches it returns null, not an empty list, so callers must check for null
        /// before iterating.
        /// </summary>
        public static List<CustomFieldsController.CustomFieldMultiElement> GetSelectedMultiControlsElements(int CustomFieldID)
        {
            List<CustomFieldsController.CustomFieldMultiElement> selectedEl = null;
            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand dbCommand = new SqlCommand("SELECT FieldElementID , CustomFieldID , Text , [Position] , DefSelected , FEParentID " +
                    "FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "EasyDNNnews_MultiControlsElements " +
                    "WHERE CustomFieldID = @CustomFieldID " +
                    "AND DefSelected = 1 AND FEParentID IS NOT NULL", conn))
                {
                    dbCommand.Parameters.Add("@CustomFieldID", SqlDbType.Int).Value = CustomFieldID;  // Set Parameter Value

                    using (SqlDataReader reader = dbCommand.ExecuteReader(CommandBehavior.SingleResult))
                    {
                        if (reader.HasRows)
                        {
                            // The list is created only once a row is known to exist, which is why
                            // the no-row case stays null.
                            selectedEl = new List<CustomFieldsController.CustomFieldMultiElement>();
                            while (reader.Read())
                            {
                                selectedEl.Add(new CustomFieldsController.CustomFieldMultiElement()
                                {
                                    FieldElementID = (int)reader["FieldElementID"],
                                    CustomFieldID = (int)reader["CustomFieldID"],
                                    FEParentID = reader["FEParentID"] == DBNull.Value ? null : (int?)reader["FEParentID"],
                                    Text = reader["Text"].ToString(),
                                    Position = (int)reader["Position"],
                                    DefSelected = (bool)reader["DefSelected"]
                                });
                            }
                        }
                    }
                }
            }

            return selectedEl;
        }

        /// <summary>
        /// Same filter and ordering as the DataSet overload above, but without the HasChildes
        /// column. Any exception is logged and swallowed; the returned DataSet may then have no
        /// "Elements" table, so callers should check before indexing it.
        /// </summary>
        public static DataSet GetMultiControlsElementsByParentAndCustomField(int ElementParentID
            , int CustomFieldID)
        {
            var ds = new DataSet();
            try
            {
                using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (var da = new SqlCommand("SELECT FieldElementID " +
                        ", Text, [Position], DefSelected " +
                        "FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "EasyDNNnews_MultiControlsElements " +
                        "WHERE FEParentID = @ElementParentID AND CustomFieldID = @CustomFieldID " +  // Select commands
                        "ORDER BY [Position]", conn))
                    {
                        da.Parameters.Add("@ElementParentID", SqlDbType.Int).Value = ElementParentID;  // Set Parameter Value
                        da.Parameters.Add("@CustomFieldID", SqlDbType.Int).Value = CustomFieldID;

                        using (var sda = new SqlDataAdapter(da))
                        {
                            sda.Fill(ds, "Elements");
                        }
                    }
                }
            }
            catch (Exception exc)  // Module failed to load
            {
                // The log call records the error against the current portal settings and then lets
                // the method return the partly or fully empty DataSet.
                DataAccess.LogException(exc, "GetMultiControlsElementsByParent",
                    (int)ExceptionLogController.ExceptionLogType.MODULE_LOAD_EXCEPTION,
                    PortalController.GetCurrentPortalSettings());
            }

            return ds;
        }

        /// <summary>
        /// Runs a stored procedure that returns the elements under a parent, filtered by control
        /// type, fields template, parent list and locale. Errors are logged rather than thrown, so
        /// the caller gets whatever rows were added before the failure, possibly none.
        /// </summary>
        public static List<CFMultiElementInfo> GetMultiControlsElementsByParent(int parentCustomFieldId, int fieldElementId, int controlTypeId, int fieldsTemplateId,
            string parentList, string localeCode)
        {
            List<CFMultiElementInfo> elements = new List<CFMultiElementInfo>();
            try
            {
                using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (var dbCommand = new SqlCommand(QuasaRiaConnectionManager.GetOwnerAndQualifier() + "EasyDNNnews_MultiControlsElementsGetByParent", conn))
                    {
                        dbCommand.CommandType = CommandType.StoredProcedure;
                        dbCommand.Parameters.Add("@ParentCustomFieldID", SqlDbType.Int).Value = parentCustomFieldId;
                        dbCommand.Parameters.Add("@FieldElementID", SqlDbType.Int).Value = fieldElementId;
                        dbCommand.Parameters.Add("@ControlTypeID", SqlDbType.Int).Value = controlTypeId;
                        // parentList goes to the procedure as text declared with a size of 1000,
                        // like parentElementIds above.
                        dbCommand.Parameters.Add("@ParentList", SqlDbType.NVarChar, 1000).Value = parentList;
                        dbCommand.Parameters.Add("@FieldsTemplateID", SqlDbType.Int).Value = fieldsTemplateId;
                        // As in the article query, an empty localeCode is sent as DBNull so the
                        // procedure receives NULL instead of an empty string.
                        dbCommand.Parameters.Add("@LocaleCode", SqlDbType.NVarChar, 20).Value = !String.IsNullOrEmpty(localeCode) ? localeCode : (object)DBNull.Value;

                        using (SqlDataReader reader = dbCommand.ExecuteReader(CommandBehavior.SingleResult))
                        {
                            if (reader.HasRows)
                            {
                                while (reader.Read())
                                {
                                    // Unlike the other readers, every nullable column here has a
                                    // fallback: FieldElementID 0, DefSelected and HasChildes
                                    // false, and Text empty through Convert.ToString. Position is
                                    // not read, so it keeps its default value.
                                    elements.Add(new CFMultiElementInfo()
                                    {
                                        CustomFieldID = (int)reader["CustomFieldID"],
                                        FieldElementID = reader["FieldElementID"] != DBNull.Value ? (int)reader["FieldElementID"] : 0,
                                        FEParentID = reader["FEParentID"] == DBNull.Value ? null : (int?)reader["FEParentID"],
                                        Text = Convert.ToString(reader["Text"]),
                                        DefSelected = reader["DefSelected"] != DBNull.Value ? (bool)reader["DefSelected"] : false,
                                        HasChildes = reader["HasChildes"] != DBNull.Value ? (bool)reader["HasChildes"] : false
                                    });
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                DataAccess.LogException(exc, "GetMultiControlsElementsByParent",
                    (int)ExceptionLogController.ExceptionLogType.MODULE_LOAD_EXCEPTION,
                    PortalController.GetCurrentPortalSettings());
            }

            return elements;
        }

        /// <summary>
        /// Returns the direct children of a parent, plus each element whose OptGroupID points to
        /// one of those children, as a DataSet table named "Elements". For example, if parent 5 has
        /// child 12 and element 40 has OptGroupID 12, both 12 and 40 are returned. There is no
        /// ORDER BY, so row order is not fixed. Errors are logged and an empty DataSet is returned.
        /// </summary>
        public static DataSet GetMultiControlsElementsByCustomFieldByParent(int ElementParentID, int OVOISONIJEDOBRO)
        {
            var ds = new DataSet();
            try
            {
                string OwnerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
                using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (var da = new SqlCommand("SELECT FieldElementID, Text, [Position], DefSelected " +
                        "FROM " + OwnerAndQualifier + "EasyDNNnews_MultiControlsElements WHERE FEParentID = @ElementParentID " +  // Select commands
                        "UNION ALL SELECT MCE.FieldElementID, MCE.Text, MCE.[Position], MCE.DefSelected " +
                        "FROM " + OwnerAndQualifier + "EasyDNNnews_MultiControlsElements AS MCE " +
                        "INNER JOIN " + OwnerAndQualifier + "EasyDNNnews_MultiControlsElements AS MCE2 ON MCE.OptGroupID = MCE2.FieldElementID " +
                        "WHERE MCE2.FEParentID = @ElementParentID", conn))
                    {
                        da.Parameters.Add("@ElementParentID", SqlDbType.Int).Value = ElementParentID;  // Set Parameter Value

                        using (var sda = new SqlDataAdapter(da))
                        {
                            sda.Fill(ds, "Elements");
                        }
                    }
                }
            }
            catch (Exception exc)  // Module failed to load
            {
                DataAccess.LogException(exc, "GetMultiControlsElementsByCustomFieldByParent",
                    (int)ExceptionLogController.ExceptionLogType.MODULE_LOAD_EXCEPTION,
                    PortalController.GetCurrentPortalSettings());
            }

            return ds;
        }

        /// <summary>
        /// Asks a stored procedure to move an element's position; ComandType is passed through
        /// unchanged, and its meaning is decided inside the procedure. Errors are not caught.
        /// </summary>
        public static void ExchangeMultiElementsPositions(int ComandType,
            int FieldElementID, int CustomFieldID, int? FEParentID)
        {
            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand dbCommand = new SqlCommand(QuasaRiaConnectionManager.GetOwnerAndQualifier() + "EasyDNNnews_ExchangeMultiElementsPositions", conn))
                {
                    dbCommand.CommandType = CommandType.StoredProcedure;

                    dbCommand.Parameters.Add("@ComandType", SqlDbType.Int).Value = ComandType;
                    dbCommand.Parameters.Add("@FieldElementID", SqlDbType.Int).Value = FieldElementID;
                    dbCommand.Parameters.Add("@CustomFieldID", SqlDbType.Int).Value = CustomFieldID;
                    // When FEParentID is null, the parameter is left out altogether rather than
                    // sent as DBNull, so the procedure receives no value for it.
                    if (FEParentID.HasValue)
                        dbCommand.Parameters.Add("@FEParentID", SqlDbType.Int).Value = FEParentID;

                    dbCommand.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Saves a field's label and help text for one locale as an upsert: it tries an UPDATE
        /// first and inserts only if no row was changed. Errors are logged and swallowed, so the
        /// caller cannot tell a failed save from a successful one.
        /// </summary>
        public static void InsertUpdateFieldLabelLocalization(int CustomFieldID, string LocaleCode
            , string LabelValue, string LabelHelp)
        {
            string OwnerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            try
            {
                using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // @@ROWCOUNT is read straight after the UPDATE in the same batch. Any
                    // statement placed between them would change its value. The INSERT lists no
                    // columns, so it depends on the table's column order being field ID, locale,
                    // label, help text.
                    SqlCommand dbCommand = new SqlCommand("UPDATE " + OwnerAndQualifier + "EasyDNNnews_FieldsLang SET LabelValue = @LabelVal, LabelHelpText = @LabelHelp " +
                         "WHERE CustomFieldID = @CustomFieldID AND LocaleCode = @LocaleCode " +
                         "IF @@ROWCOUNT = 0 BEGIN INSERT INTO " + OwnerAndQualifier + "EasyDNNnews_FieldsLang VALUES (@CustomFieldID, @LocaleCode, @LabelVal, @LabelHelp)" +
                         " END", conn);
                    try
                    {
                        dbCommand.Parameters.Add("@CustomFieldID", SqlDbType.Int).Value = CustomFieldID;
                        dbCommand.Parameters.Add("@LocaleCode", SqlDbType.NVarChar, 20).Value = LocaleCode;
                        // A null label or help text is stored as NULL; an empty string is stored
                        // as an empty string.
                        if (LabelValue == null)
                            dbCommand.Parameters.Add("@LabelVal", SqlDbType.NVarChar, 500).Value = DBNull.Value;
                        else
                            dbCommand.Parameters.Add("@LabelVal", SqlDbType.NVarChar, 500).Value = LabelValue;
                        if (LabelHelp == null)
                            dbCommand.Parameters.Add("@LabelHelp", SqlDbType.NVarChar, 500).Value = DBNull.Value;
                        else
                            dbCommand.Parameters.Add("@LabelHelp", SqlDbType.NVarChar, 500).Value = LabelHelp;

                        dbCommand.ExecuteNonQuery();
                    }
                    finally
                    {
                        dbCommand.Dispose();
                    }
                }
            }
            catch (Exception exc)  // Module failed to load
            {
                DataAccess.LogException(exc, "InsertUpdateFieldLabelLocalization",
                    (int)ExceptionLogController.ExceptionLogType.MODULE_LOAD_EXCEPTION,
                    PortalController.GetCurrentPortalSettings());
            }
        }

        /// <summary>
        /// Same update-then-insert pattern as the label method, applied to a field's validation
        /// error message for one locale. Errors are logged, not thrown.
        /// </summary>
        public static void InsertUpdateValidationLocalization(int CustomFieldID, string LocaleCode
            , string ValidationErrorMsg)
        {
            string OwnerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            try
            {
                using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    SqlCommand dbCommand = new SqlCommand("UPDATE " + OwnerAndQualifier + "EasyDNNnews_FieldValidationLang SET ValidationErrorMsg = @ValidationErrorMsg " +
                         "WHERE CustomFieldID = @CustomFieldID AND LocaleCode = @LocaleCode " +
                         "IF @@ROWCOUNT = 0 BEGIN INSERT INTO " + OwnerAndQualifier + "EasyDNNnews_FieldValidationLang VALUES (@CustomFieldID, @LocaleCode, @ValidationErrorMsg) " +
                         "END", conn);
                    try
                    {
                        dbCommand.Parameters.Add("@CustomFieldID", SqlDbType.Int).Value = CustomFieldID;
                        dbCommand.Parameters.Add("@LocaleCode", SqlDbType.NVarChar, 20).Value = LocaleCode;
                        // A null message becomes NULL in the row rather than an empty string.
                        if (ValidationErrorMsg == null)
                            dbCommand.Parameters.Add("@ValidationErrorMsg", SqlDbType.NVarChar, 500).Value = DBNull.Value;
                        else
                            dbCommand.Parameters.Add("@ValidationErrorMsg", SqlDbType.NVarChar, 500).Value = ValidationErrorMsg;

                        dbCommand.ExecuteNonQuery();
                    }
                    finally
                    {
                        dbCommand.Dispose();
                    }
                }
            }
            catch (Exception exc)  // Module failed to load
            {
                DataAccess.LogException(exc, "InsertUpdateValidationLocalization",
                    (int)ExceptionLogController.ExceptionLogType.MODULE_LOAD_EXCEPTION,
                    PortalController.GetCurrentPortalSettings());
            }
        }

        /// <summary>
        /// Returns the translated text of one element for one locale. When no row exists,
        /// ExecuteScalar gives null, and when the column is NULL it gives DBNull; Convert.ToString
        /// turns both into an empty string, so callers cannot tell a missing translation from an
        /// empty one. Errors are not caught.
        /// </summary>
        public static string GetMultiControlsElementLocalizedText(int FieldElementID, string LocaleCode)
        {
            string result = String.Empty;
            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand dbCommand = new SqlCommand("SELECT Text " +
                    "FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "EasyDNNnews_MultiControlsElementsLang " +
                    "WHERE FieldElementID = @FieldElementID AND LocaleCode = @LocaleCode", conn))
                {
                    dbCommand.Parameters.Add("@FieldElementID", SqlDbType.Int).Value = FieldElementID;  // Set Parameter Value
                    dbCommand.Parameters.Add("@LocaleCode", SqlDbType.NVarChar, 20).Value = LocaleCode;

                    result = Convert.ToString(dbCommand.ExecuteScalar());
                }
            }

            return result;
        }

        /// <summary>
        /// Returns a field's validation message for one locale, using the same empty-string result
        /// for a missing row or a NULL value as the element text lookup. Errors are not caught.
        /// </summary>
        public static string GetFieldValidationLocalization(int CustomFieldID, string LocaleCode)
        {
            string result = String.Empty;
            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand dbCommand = new SqlCommand("SELECT ValidationErrorMsg " +
                    "FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "EasyDNNnews_FieldValidationLang " +
                    "WHERE CustomFieldID = @CustomFieldID AND LocaleCode = @LocaleCode", conn))
                {
                    dbCommand.Parameters.Add("@CustomFieldID", SqlDbType.Int).Value = CustomFieldID;  // Set Parameter Value
                    dbCommand.Parameters.Add("@LocaleCode", SqlDbType.NVarChar, 20).Value = LocaleCode;

                    result = Convert.ToString(dbCommand.ExecuteScalar());
                }
            }

            return result;
        }
    }
}
