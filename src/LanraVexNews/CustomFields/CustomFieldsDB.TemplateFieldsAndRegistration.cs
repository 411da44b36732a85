/*
 * Reads and maintains the custom-field templates used by the news module and stores the values a
 * user submits for those fields when registering for an event, all through direct SQL Server
 * calls. Each method opens its own connection, builds the table names by prefixing them with the
 * owner and qualifier string, and passes every caller value as a typed parameter. The template
 * readers return either one object, a DataSet holding a single table named "CustomFields", or a
 * list of field objects, and the localized readers pick label text from the localization values
 * table in either each field's default language or a requested one. The event-registration writers
 * insert one row per submitted value, each filling just one data column, and log failures instead
 * of throwing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using DotNetNuke.Entities.Portals;
using System.Xml.Linq;

namespace EvriRen.Modules.LanraVexNews.CustomFields
{
    public static partial class CustomFieldsDB
    {

        /// <summary>
        /// Loads one template row by id into a new template object; when no row matches, the object
        /// is returned exactly as its constructor left it, so callers cannot tell "not found" from
        /// an empty template by the return value alone.
        /// </summary>
        public static CustomFieldsController.CustomFieldsTemplate GetCustomFieldTemplate(int FieldsTemplateID)
        {

            CustomFieldsController.CustomFieldsTemplate CFTemplate = new CustomFieldsController.CustomFieldsTemplate();


            // The connection is used as returned, with no Open call here, so every method in this
            // class relies on the connection manager handing back one that can execute commands at
            // once.
            using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand command = new SqlCommand("SELECT * " + "FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "EasyDNNNews_CustomFieldsTemplates WHERE FieldsTemplateID = @FieldsTemplateID", connection))
                {
                    command.Parameters.Add("@FieldsTemplateID", SqlDbType.Int).Value = FieldsTemplateID;

                    // SingleRow lets the provider stop after the first row; FieldsTemplateID is
                    // expected to be unique, so at most one row is read.
                    using (SqlDataReader dr = command.ExecuteReader(CommandBehavior.SingleRow))
                    {
                        if (dr.HasRows)
                        {
                            dr.Read();

                            // These are direct casts, so a NULL in any of these columns raises an
                            // InvalidCastException out of this method rather than producing a null
                            // or default value.
                            CFTemplate.FieldsTemplateID = (int)dr["FieldsTemplateID"];
                            CFTemplate.PortalID = (int)dr["PortalID"];
                            CFTemplate.Name = (string)dr["Name"];
                            CFTemplate.Description = (string)dr["Description"];
                            CFTemplate.CssURL = (string)dr["CssURL"];
                            CFTemplate.HTMLURL = (string)dr["HTMLURL"];
                        }
                    }
                }
            }
            return CFTemplate;
        }

        /// <summary>
        /// Links a custom field to a template through a stored procedure and returns the
        /// procedure's return code; it returns 0 when the procedure returns 0 or when any exception
        /// is thrown, because exceptions are logged and swallowed here.
        /// </summary>
        public static int AddCustomFieldToTemplate(int FieldsTemplateID, int CustomFieldID)
        {

            int ret = 0;
            try
            {
                using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
                {
                    SqlCommand command = new SqlCommand(QuasaRiaConnectionManager.GetOwnerAndQualifier() + "EasyDNNNews_CustomFieldsTemplates_InsertCustomFieldToTemplate", connection);
                    command.CommandType = CommandType.StoredProcedure;
                    command.Parameters.Add("@FieldsTemplateID", SqlDbType.Int).Value = FieldsTemplateID;
                    command.Parameters.Add("@CustomFieldID", SqlDbType.Int).Value = CustomFieldID;

                    // A ReturnValue parameter captures the integer given by the procedure's RETURN
                    // statement, which is separate from any rows it affects; for example a RETURN
                    // 7 makes this method return 7.
                    SqlParameter parameterReturnValue = command.Parameters.Add("returnValue", System.Data.SqlDbType.Int);
                    parameterReturnValue.Direction = System.Data.ParameterDirection.ReturnValue;

                    command.ExecuteNonQuery();

                    // Reading Value after ExecuteNonQuery is required because output and return
                    // parameters are only filled once the command has run.
                    if ((int)parameterReturnValue.Value != 0)
                    {
                        ret = (int)parameterReturnValue.Value;
                    }

                    command.Dispose();

                }
            }
            catch (Exception ex)
            {
                // The log call passes the method name, the number 1 and the current portal
                // settings; after logging, control falls through to return the unchanged 0.
                DataAccess.LogException(ex, "AddCustomFieldToTemplate", 1, PortalController.GetCurrentPortalSettings());
            }
            return ret;


        }

        /// <summary>
        /// Removes the link between one field and one template in the link table; the field and the
        /// template themselves stay, and a pair that is not linked simply deletes zero rows.
        /// Database errors are not caught and reach the caller.
        /// </summary>
        public static void RemoveCustomFieldFromTemplate(int FieldsTemplateID, int CustomFieldID)
        {

            using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand command = new SqlCommand("DELETE FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "EasyDNNNews_CustomFieldsInTemplates WHERE (FieldsTemplateID = @FieldsTemplateID) AND (CustomFieldID = @CustomFieldID)", connection))
                {
                    command.Parameters.Add("@FieldsTemplateID", SqlDbType.Int).Value = FieldsTemplateID;
                    command.Parameters.Add("@CustomFieldID", SqlDbType.Int).Value = CustomFieldID;

                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Deletes the template row itself; this statement touches only the templates table, and
        /// any database error propagates to the caller.
        /// </summary>
        public static void DeleteCustomFieldTemplate(int FieldsTemplateID)
        {

            using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand command = new SqlCommand("DELETE FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "EasyDNNNews_CustomFieldsTemplates WHERE FieldsTemplateID = @FieldsTemplateID", connection))
                {
                    command.Parameters.Add("@FieldsTemplateID", SqlDbType.Int).Value = FieldsTemplateID;
                    command.ExecuteNonQuery();
                }
            }

        }

        /// <summary>
        /// Returns the fields linked to a template as the "CustomFields" table of a new DataSet,
        /// with only the custom-field columns selected even though the field types table is joined
        /// in.
        /// </summary>
        public static System.Data.DataSet GetCustomFieldsForTemplate(int FieldsTemplateID, int PortalID)
        {
            System.Data.DataSet ds = new System.Data.DataSet();
            string OwnerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
            {
                // The inner join with the field types table drops any field whose ControlTypeID
                // has no matching type row, and the WHERE keeps fields belonging to the given
                // portal plus any field flagged MasterPortal = 1, so shared fields appear for
                // every portal.
                SqlCommand command = new SqlCommand("SELECT " + OwnerAndQualifier + "EasyDNNNews_CustomFields.* FROM " + OwnerAndQualifier + "EasyDNNNews_CustomFields INNER JOIN (SELECT * FROM " + OwnerAndQualifier + "EasyDNNNews_CustomFieldsInTemplates WHERE (FieldsTemplateID = @FieldsTemplateID)) as Template ON " + OwnerAndQualifier + "EasyDNNNews_CustomFields.CustomFieldID = Template.CustomFieldID INNER JOIN " + OwnerAndQualifier + "EasyDNNNews_CustomFieldsTypes ON " + OwnerAndQualifier + "EasyDNNNews_CustomFields.ControlTypeID = " + OwnerAndQualifier + "EasyDNNNews_CustomFieldsTypes.CustomFieldTypeID WHERE ((PortalID = @PortalID) OR (MasterPortal = 1))", connection);
                try
                {
                    command.Parameters.Add("@FieldsTemplateID", SqlDbType.Int).Value = FieldsTemplateID;
                    command.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;

                    // The adapter uses the command's connection as it stands; Fill adds the
                    // "CustomFields" table to the DataSet, so callers read results by that name.
                    SqlDataAdapter adapter = new SqlDataAdapter(command);
                    try
                    {
                        adapter.Fill(ds, "CustomFields");
                    }
                    finally
                    {
                        // The null checks in these finally blocks come after a constructor call,
                        // so in practice the objects are always disposed here.
                        if (adapter != null)
                        {
                            adapter.Dispose();
                        }
                    }
                }
                finally
                {
                    if (command != null)
                    {
                        command.Dispose();
                    }
                }
            }
            return ds;
        }

        /// <summary>
        /// Returns a template's fields with their label and help text in each field's own default
        /// language, as the "CustomFields" table of a DataSet.
        /// </summary>
        public static System.Data.DataSet GetTemplateCustomFieldsLoc(int fieldsTemplateId)
        {
            System.Data.DataSet ds = new System.Data.DataSet();
            string OwnerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
            {
                // The result holds two ControlTypeID columns, one from CustomFields.* and one
                // aliased from the types table; the join condition makes them equal. The
                // localization join matches LabelLocID and requires LCID to equal the field's
                // DefaultLCID, so a field with no label row in its default language is left out
                // entirely.
                SqlCommand command = new SqlCommand("SELECT " + OwnerAndQualifier + "EasyDNNNews_CustomFields.*, " + OwnerAndQualifier + "EasyDNNNews_CustomFieldsTypes.CustomFieldTypeID AS ControlTypeID, " + OwnerAndQualifier + "EasyDNNNews_CustomFieldsTypes.TypeName AS ControlTypeName, " + OwnerAndQualifier + "EasyDNNNews_Localizations_Values.Value AS LabelValue, " + OwnerAndQualifier + "EasyDNNNews_Localizations_Values.Help AS LabelHelp FROM " + OwnerAndQualifier + "EasyDNNNews_CustomFields INNER JOIN (SELECT * FROM " + OwnerAndQualifier + "EasyDNNNews_CustomFieldsInTemplates WHERE (FieldsTemplateID = @FieldsTemplateID)) as Template ON " + OwnerAndQualifier + "EasyDNNNews_CustomFields.CustomFieldID = Template.CustomFieldID INNER JOIN " + OwnerAndQualifier + "EasyDNNNews_CustomFieldsTypes ON " + OwnerAndQualifier + "EasyDNNNews_CustomFields.ControlTypeID = " + OwnerAndQualifier + "EasyDNNNews_CustomFieldsTypes.CustomFieldTypeID INNER JOIN " + OwnerAndQualifier + "EasyDNNNews_Localizations_Values ON " + OwnerAndQualifier + "EasyDNNNews_Localizations_Values.LocalizationID = " + OwnerAndQualifier + "EasyDNNNews_CustomFields.LabelLocID AND " + OwnerAndQualifier + "EasyDNNNews_Localizations_Values.LCID = " + OwnerAndQualifier + "EasyDNNNews_CustomFields.DefaultLCID", connection);
                try
                {
                    command.Parameters.Add("@FieldsTemplateID", SqlDbType.Int).Value = fieldsTemplateId;

                    SqlDataAdapter adapter = new SqlDataAdapter(command);
                    try
                    {
                        adapter.Fill(ds, "CustomFields");
                    }
                    finally
                    {
                        if (adapter != null)
                        {
                            adapter.Dispose();
                        }
                    }
                }
                finally
                {
                    if (command != null)
                    {
                        command.Dispose();
                    }
                }
            }

            return ds;
        }

        /// <summary>
        /// Same result as the single-argument overload but with labels in the requested locale; a
        /// null or empty localeCode falls back to that overload and each field's default language.
        /// </summary>
        public static System.Data.DataSet GetTemplateCustomFieldsLoc(int fieldsTemplateId, string localeCode)
        {
            if (string.IsNullOrEmpty(localeCode))
                return GetTemplateCustomFieldsLoc(fieldsTemplateId);

            System.Data.DataSet ds = new System.Data.DataSet();
            string OwnerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
            {
                // This query also returns the LCID column, and the localization join is restricted
                // to @LCID, so a field lacking a label row in the requested locale does not appear
                // at all rather than appearing with an empty label.
                SqlCommand command = new SqlCommand("SELECT " + OwnerAndQualifier + "EasyDNNNews_CustomFields.*, " + OwnerAndQualifier + "EasyDNNNews_CustomFieldsTypes.CustomFieldTypeID AS ControlTypeID, " + OwnerAndQualifier + "EasyDNNNews_CustomFieldsTypes.TypeName AS ControlTypeName, " + OwnerAndQualifier + "EasyDNNNews_Localizations_Values.Value AS LabelValue, " + OwnerAndQualifier + "EasyDNNNews_Localizations_Values.Help AS LabelHelp, " + OwnerAndQualifier + "EasyDNNNews_Localizations_Values.LCID FROM " + OwnerAndQualifier + "EasyDNNNews_CustomFields INNER JOIN (SELECT * FROM " + OwnerAndQualifier + "EasyDNNNews_CustomFieldsInTemplates WHERE (FieldsTemplateID = @FieldsTemplateID)) as Template ON " + OwnerAndQualifier + "EasyDNNNews_CustomFields.CustomFieldID = Template.CustomFieldID INNER JOIN " + OwnerAndQualifier + "EasyDNNNews_CustomFieldsTypes ON " + OwnerAndQualifier + "EasyDNNNews_CustomFields.ControlTypeID = " + OwnerAndQualifier + "EasyDNNNews_CustomFieldsTypes.CustomFieldTypeID INNER JOIN " + OwnerAndQualifier + "EasyDNNNews_Localizations_Values ON " + OwnerAndQualifier + "EasyDNNNews_Localizations_Values.LocalizationID = " + OwnerAndQualifier + "EasyDNNNews_CustomFields.LabelLocID AND " + OwnerAndQualifier + "EasyDNNNews_Localizations_Values.LCID = @LCID", connection);
                try
                {
                    command.Parameters.Add("@FieldsTemplateID", SqlDbType.Int).Value = fieldsTemplateId;
                    // The locale is sent as text of up to 20 characters and compared with the LCID
                    // column as stored, so it must use the same form, for example a culture code
                    // such as "en-US" if that is how the values are saved.
                    command.Parameters.Add("@LCID", SqlDbType.NVarChar, 20).Value = localeCode;

                    SqlDataAdapter adapter = new SqlDataAdapter(command);
                    try
                    {
                        adapter.Fill(ds, "CustomFields");
                    }
                    finally
                    {
                        if (adapter != null)
                        {
                            adapter.Dispose();
                        }
                    }
                }
                finally
                {
                    if (command != null)
                    {
                        command.Dispose();
                    }
                }
            }

            return ds;
        }

        /// <summary>
        /// Lists which locales have label text for the fields in a template, as distinct pairs of
        /// FieldElementID and LCID ordered by FieldElementID, in the "CustomFields" table of a
        /// DataSet.
        /// </summary>
        public static System.Data.DataSet GetTemplateCustomFieldsLocalize(int FieldsTemplateID)
        {
            System.Data.DataSet ds = new System.Data.DataSet();
            string OwnerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
            {
                // There is no LCID filter on the localization join, so every stored language is
                // returned; a field with labels in two locales yields two rows, and fields that
                // share a FieldElementID and locale collapse into one row because of DISTINCT.
                SqlCommand command = new SqlCommand("SELECT DISTINCT " + OwnerAndQualifier + "EasyDNNNews_CustomFields.FieldElementID, " + OwnerAndQualifier + "EasyDNNNews_Localizations_Values.LCID FROM " + OwnerAndQualifier + "EasyDNNNews_CustomFields INNER JOIN (SELECT * FROM " + OwnerAndQualifier + "EasyDNNNews_CustomFieldsInTemplates WHERE (FieldsTemplateID = @FieldsTemplateID)) AS Template ON " + OwnerAndQualifier + "EasyDNNNews_CustomFields.CustomFieldID = Template.CustomFieldID INNER JOIN " + OwnerAndQualifier + "EasyDNNNews_Localizations_Values ON " + OwnerAndQualifier + "EasyDNNNews_Localizations_Values.LocalizationID = " + OwnerAndQualifier + "EasyDNNNews_CustomFields.LabelLocID ORDER BY " + OwnerAndQualifier + "EasyDNNNews_CustomFields.FieldElementID", connection);
                try
                {
                    command.Parameters.Add("@FieldsTemplateID", System.Data.SqlDbType.Int).Value = FieldsTemplateID;

                    SqlDataAdapter dataAdapter = new SqlDataAdapter(command);
                    try
                    {
                        dataAdapter.Fill(ds, "CustomFields");
                    }
                    finally
                    {
                        if (dataAdapter != null)
                        {
                            dataAdapter.Dispose();
                        }
                    }
                }
                finally
                {
                    if (command != null)
                    {
                        command.Dispose();
                    }
                }
            }
            return ds;
        }

        /// <summary>
        /// Builds a list of field objects for the searchable fields (Searchable = 1) of a template,
        /// with labels in the given locale or, when LocaleCode is null or empty, in each field's
        /// default language; fields without a label row in the chosen language are excluded by the
        /// inner join.
        /// </summary>
        public static List<CustomFieldInfo> GetTemplateCustomFieldsSearchableLoc(int FieldsTemplateID, string LocaleCode)
        {
            List<CustomFieldInfo> customFieldList = new List<CustomFieldInfo>();

            string OwnerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            // The two query texts differ only in the extra LCID column and in whether the
            // localization join compares LCID with the field's DefaultLCID or with @LCID.
            string query = string.Empty;
            if (string.IsNullOrEmpty(LocaleCode))
            {
                query = "SELECT " + OwnerAndQualifier + "EasyDNNNews_CustomFields.*, " + OwnerAndQualifier + "EasyDNNNews_CustomFieldsTypes.CustomFieldTypeID AS ControlTypeID, " + OwnerAndQualifier + "EasyDNNNews_CustomFieldsTypes.TypeName AS ControlTypeName, " + OwnerAndQualifier + "EasyDNNNews_Localizations_Values.Value AS LabelValue, " + OwnerAndQualifier + "EasyDNNNews_Localizations_Values.Help AS LabelHelp " +
                    " FROM " + OwnerAndQualifier + "EasyDNNNews_CustomFields " +
                        " INNER JOIN (SELECT * FROM " + OwnerAndQualifier + "EasyDNNNews_CustomFieldsInTemplates WHERE (FieldsTemplateID = @FieldsTemplateID)) as Template ON " + OwnerAndQualifier + "EasyDNNNews_CustomFields.CustomFieldID = Template.CustomFieldID " +
                            " INNER JOIN " + OwnerAndQualifier + "EasyDNNNews_CustomFieldsTypes ON " + OwnerAndQualifier + "EasyDNNNews_CustomFields.ControlTypeID = " + OwnerAndQualifier + "EasyDNNNews_CustomFieldsTypes.CustomFieldTypeID " +
                                " INNER JOIN " + OwnerAndQualifier + "EasyDNNNews_Localizations_Values ON " + OwnerAndQualifier + "EasyDNNNews_Localizations_Values.LocalizationID = " + OwnerAndQualifier + "EasyDNNNews_CustomFields.LabelLocID AND " + OwnerAndQualifier + "EasyDNNNews_Localizations_Values.LCID = " + OwnerAndQualifier + "EasyDNNNews_CustomFields.DefaultLCID " +
                    " WHERE " + OwnerAndQualifier + "EasyDNNNews_CustomFields.Searchable = 1 ";
            }
            else
            {
                query = "SELECT " + OwnerAndQualifier + "EasyDNNNews_CustomFields.*, " + OwnerAndQualifier + "EasyDNNNews_CustomFieldsTypes.CustomFieldTypeID AS ControlTypeID, " + OwnerAndQualifier + "EasyDNNNews_CustomFieldsTypes.TypeName AS ControlTypeName, " + OwnerAndQualifier + "EasyDNNNews_Localizations_Values.Value AS LabelValue, " + OwnerAndQualifier + "EasyDNNNews_Localizations_Values.Help AS LabelHelp, " + OwnerAndQualifier + "EasyDNNNews_Localizations_Values.LCID " +
                    " FROM " + OwnerAndQualifier + "EasyDNNNews_CustomFields " +
                        " INNER JOIN (SELECT * FROM " + OwnerAndQualifier + "EasyDNNNews_CustomFieldsInTemplates WHERE (FieldsTemplateID = @FieldsTemplateID)) as Template ON " + OwnerAndQualifier + "EasyDNNNews_CustomFields.CustomFieldID = Template.CustomFieldID " +
                            " INNER JOIN " + OwnerAndQualifier + "EasyDNNNews_CustomFieldsTypes ON " + OwnerAndQualifier + "EasyDNNNews_CustomFields.ControlTypeID = " + OwnerAndQualifier + "EasyDNNNews_CustomFieldsTypes.CustomFieldTypeID " +
                                " INNER JOIN " + OwnerAndQualifier + "EasyDNNNews_Localizations_Values ON " + OwnerAndQualifier + "EasyDNNNews_Localizations_Values.LocalizationID = " + OwnerAndQualifier + "EasyDNNNews_CustomFields.LabelLocID AND " + OwnerAndQualifier + "EasyDNNNews_Localizations_Values.LCID = @LCID " +
                     " WHERE " + OwnerAndQualifier + "EasyDNNNews_CustomFields.Searchable = 1 ";
            }

            using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand command = new SqlCommand(query, connection))
                {
                    command.Parameters.Add("@FieldsTemplateID", SqlDbType.Int).Value = FieldsTemplateID;
                    // @LCID is added only in the same case that chose the query containing it, so
                    // the parameter list always matches the SQL text; changing one condition
                    // without the other would leave an undeclared or unused parameter.
                    if (!string.IsNullOrEmpty(LocaleCode))
                        command.Parameters.Add("@LCID", SqlDbType.NVarChar, 20).Value = LocaleCode;

                    // SingleResult tells the provider that only one result set is expected; the
                    // while loop then maps every row into its own CustomFieldInfo.
                    using (SqlDataReader dr = command.ExecuteReader(CommandBehavior.SingleResult))
                    {
                        if (dr.HasRows)
                        {
                            while (dr.Read())
                            {
                                CustomFieldInfo cFinfo = new CustomFieldInfo();
                                // CustomFieldID and ControlTypeID are cast directly and must not
                                // be NULL; ControlTypeID is read by name and both columns of that
                                // name carry the same value.
                                cFinfo.CustomFieldID = (int)dr["CustomFieldID"];
                                cFinfo.ControlTypeID = (int)dr["ControlTypeID"];
                                cFinfo.IsChilde = (bool)dr["IsChilde"];
                                cFinfo.IsParent = (bool)dr["IsParent"];
                                // DBNull.ToString returns an empty string, so a NULL ParentList or
                                // Token becomes "" rather than null.
                                cFinfo.ParentList = dr["ParentList"].ToString();
                                // RangeSource is the only flag kept three-valued: NULL in the
                                // database becomes null here, while the other bit columns are cast
                                // straight to bool and must hold a value.
                                if (dr["RangeSource"] != DBNull.Value)
                                    cFinfo.RangeSource = (bool)dr["RangeSource"];
                                else
                                    cFinfo.RangeSource = null;
                                cFinfo.Token = dr["Token"].ToString();
                               
                                cFinfo.ShowLabel = (bool)dr["ShowLabel"];
                                cFinfo.LabelValue = dr["LabelValue"].ToString();
                                cFinfo.LabelHelp = dr["LabelHelp"].ToString();
                                // FromValue, ToValue and DisplayFormat are assigned only when
                                // present, so a NULL leaves whatever default the CustomFieldInfo
                                // constructor gives those properties.
                                if (dr["FromValue"] != DBNull.Value)
                                    cFinfo.FromValue = dr["FromValue"].ToString();
                                if (dr["ToValue"] != DBNull.Value)
                                    cFinfo.ToValue = dr["ToValue"].ToString();
                               
                                cFinfo.ValidationType = (int)dr["ValidationType"];
                                if (dr["DisplayFormat"] != DBNull.Value)
                                    cFinfo.DisplayFormat = dr["DisplayFormat"].ToString();
                                // Options is parsed as XML only when it is both non-NULL and
                                // non-empty; text that is not well-formed XML makes
                                // XDocument.Parse throw, and nothing in this method catches it.
                                if (dr["Options"] != DBNull.Value && !string.IsNullOrEmpty(dr["Options"].ToString()))
                                    cFinfo.Options = XDocument.Parse(dr["Options"].ToString());

                                // ValidationFocusOnError is likewise left at its default when the
                                // column is NULL.
                                if (dr["ValidationFocusOnError"] != DBNull.Value)
                                    cFinfo.ValidationFocusOnError = (bool)dr["ValidationFocusOnError"];

                                customFieldList.Add(cFinfo);
                            }
                        }
                    }
                }
            }

            return customFieldList;
        }

        /// <summary>
        /// Stores a plain-text answer for one field of one event registration; text that is empty
        /// or only whitespace, such as "  ", is skipped and no row is written.
        /// </summary>
        public static void InsertEventRegistrationCustomFieldText(int customFieldId, int eventUserItemId, string text)
        {
            if (string.IsNullOrEmpty(text.Trim()))
                return;
            try
            {
                using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // Only TextData is filled among the value columns, which is how a text answer
                    // is told apart from the other value kinds stored in the same table.
                    using (SqlCommand command = new SqlCommand("INSERT INTO " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "EasyDNNNews_EventsUsersFields (CustomFieldID, EventUserItemID, TextData) VALUES(@CustomFieldID, @EventUserItemID ,@sText)", connection))
                    {
                        command.Parameters.Add("@CustomFieldID", SqlDbType.Int).Value = customFieldId;
                        command.Parameters.Add("@EventUserItemID", SqlDbType.Int).Value = eventUserItemId;
                        // The parameter is declared as NVarChar with size 4000, the largest fixed
                        // size for nvarchar; longer answers belong in the rich-text variant.
                        command.Parameters.Add("@sText", SqlDbType.NVarChar, 4000).Value = text;
                        command.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception exc)
            {
                // Failures are logged under this method's name and swallowed, so the caller gets
                // no sign that the value was not saved.
                DataAccess.LogException(exc, "InsertEventRegistrationCustomFieldText", 1, PortalController.GetCurrentPortalSettings());
            }
        }

        /// <summary>
        /// Stores a rich-text answer in the RtextData column; as with plain text, a value that is
        /// empty after trimming writes nothing.
        /// </summary>
        public static void InsertEventRegistrationCustomFieldRText(int CustomFieldID, int EventUserItemID, string RText)
        {
            try
            {
                if (!string.IsNullOrEmpty(RText.Trim()))
                {
                    using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
                    {
                        using (SqlCommand command = new SqlCommand("INSERT INTO " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "EasyDNNNews_EventsUsersFields (CustomFieldID, EventUserItemID, RtextData) VALUES(@CustomFieldID, @EventUserItemID ,@RText)", connection))
                        {
                            command.Parameters.Add("@CustomFieldID", SqlDbType.Int).Value = CustomFieldID;
                            command.Parameters.Add("@EventUserItemID", SqlDbType.Int).Value = EventUserItemID;
                            // A size of -1 declares the parameter as nvarchar(max), so the text is
                            // not cut at 4000 characters.
                            command.Parameters.Add("@RText", SqlDbType.NVarChar, -1).Value = RText;
                            command.ExecuteNonQuery();
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                DataAccess.LogException(exc, "InsertEventRegistrationCustomFieldRText", 1, PortalController.GetCurrentPortalSettings());
            }
        }

        /// <summary>
        /// Stores an integer answer in IntData; unlike the text variants there is no skip
        /// condition, so zero is written as a real value.
        /// </summary>
        public static void InsertEventRegistrationCustomFieldInt(int CustomFieldID, int EventUserItemID, int Int)
        {
            try
            {


                using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand command = new SqlCommand("INSERT INTO " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "EasyDNNNews_EventsUsersFields (CustomFieldID, EventUserItemID, IntData) VALUES(@CustomFieldID, @EventUserItemID ,@Int)", connection))
                    {
                        command.Parameters.Add("@CustomFieldID", SqlDbType.Int).Value = CustomFieldID;
                        command.Parameters.Add("@EventUserItemID", SqlDbType.Int).Value = EventUserItemID;
                        command.Parameters.Add("@Int", SqlDbType.Int).Value = Int;
                        command.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception exc)
            {
                DataAccess.LogException(exc, "InsertEventRegistrationCustomFieldInt", 1, PortalController.GetCurrentPortalSettings());
            }
        }

        /// <summary>
        /// Stores a decimal answer in the FloatData column, sent as a SqlDbType.Decimal parameter;
        /// any conversion to the column's own type is done by SQL Server.
        /// </summary>
        public static void InsertEventRegistrationCustomFieldDecimal(int CustomFieldID, int EventUserItemID, decimal Decimal)
        {
            try
            {
                using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand command = new SqlCommand("INSERT INTO " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "EasyDNNNews_EventsUsersFields (CustomFieldID, EventUserItemID, FloatData) VALUES(@CustomFieldID, @EventUserItemID ,@Decimal)", connection))
                    {
                        command.Parameters.Add("@CustomFieldID", SqlDbType.Int).Value = CustomFieldID;
                        command.Parameters.Add("@EventUserItemID", SqlDbType.Int).Value = EventUserItemID;
                        command.Parameters.Add("@Decimal", SqlDbType.Decimal).Value = Decimal;
                        command.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception exc)
            {
                DataAccess.LogException(exc, "InsertEventRegistrationCustomFieldDecimal", 1, PortalController.GetCurrentPortalSettings());
            }
        }

        /// <summary>
        /// Stores a checkbox-style answer in BitData, writing a row for both true and false.
        /// </summary>
        public static void InsertEventRegistrationCustomFieldBit(int CustomFieldID, int EventUserItemID, bool Bit)
        {
            try
            {

                using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand command = new SqlCommand("INSERT INTO " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "EasyDNNNews_EventsUsersFields (CustomFieldID, EventUserItemID, BitData) VALUES(@CustomFieldID, @EventUserItemID ,@Bit)", connection))
                    {
                        command.Parameters.Add("@CustomFieldID", SqlDbType.Int).Value = CustomFieldID;
                        command.Parameters.Add("@EventUserItemID", SqlDbType.Int).Value = EventUserItemID;
                        command.Parameters.Add("@Bit", SqlDbType.Bit).Value = Bit;
                        command.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception exc)
            {
                DataAccess.LogException(exc, "InsertEventRegistrationCustomFieldBit", 1, PortalController.GetCurrentPortalSettings());
            }
        }

        /// <summary>
        /// Stores a drop-down choice by writing its select-text id into SelectTextDataID, together
        /// with the field and registration ids.
        /// </summary>
        public static void InsertEventRegistrationCustomFieldDdlSelectedVal(int FieldElementID, int CustomFieldID, int EventUserItemID)
        {
            try
            {

                string OwnerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();

                using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
                {

                    // The scalar subquery returns the SelectTextID equal to @FieldElementID only
                    // when such a select-text row exists and joins to an existing custom field;
                    // when nothing matches it yields NULL, so the row is inserted with a NULL
                    // SelectTextDataID unless the column forbids it, in which case the insert
                    // fails and is logged below.
                    SqlCommand command = new SqlCommand("INSERT INTO " + OwnerAndQualifier + "EasyDNNNews_EventsUsersFields (SelectTextDataID, CustomFieldID, EventUserItemID) " +
                        "VALUES(" +
                        "(SELECT " + OwnerAndQualifier + "EasyDNNNews_SelectTexts.SelectTextID FROM " + OwnerAndQualifier + "EasyDNNNews_CustomFields INNER JOIN " + OwnerAndQualifier + "EasyDNNNews_SelectTexts ON " + OwnerAndQualifier + "EasyDNNNews_CustomFields.CustomFieldID = " + OwnerAndQualifier + "EasyDNNNews_SelectTexts.CustomFieldID WHERE (" + OwnerAndQualifier + "EasyDNNNews_SelectTexts.SelectTextID = @FieldElementID)),@CustomFieldID ,@EventUserItemID)", connection);
                    try
                    {
                        command.Parameters.Add("@FieldElementID", SqlDbType.Int).Value = FieldElementID;
                        command.Parameters.Add("@CustomFieldID", SqlDbType.Int).Value = CustomFieldID;
                        command.Parameters.Add("@EventUserItemID", SqlDbType.Int).Value = EventUserItemID;

                        command.ExecuteNonQuery();
                    }
                    finally
                    {
                        // The command is disposed here while the connection is still open, since
                        // the using block around it closes the connection afterwards.
                        if (command != null)
                        {
                            command.Dispose();
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // As with the other writers, any error is logged under this method's name and not
                // rethrown.
                DataAccess.LogException(exc, "InsertEventRegistrationCustomFieldDdlSelectedVal", 1, PortalController.GetCurrentPortalSettings());
            }
        }
    }
}
