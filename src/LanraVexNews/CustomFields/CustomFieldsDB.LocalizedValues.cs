/*
 * Reads and stores per-locale labels and values of custom fields in SQL Server, with every table
 * or procedure name prefixed by the string from QuasaRiaConnectionManager.GetOwnerAndQualifier().
 * Each method stands alone: it takes a connection from
 * QuasaRiaConnectionManager.GetDBConnection(), runs one command with typed parameters, and
 * disposes the command and connection before returning. Lookups return a label object, an untyped
 * DataSet holding a table named CustomFields, or a list of Field objects built row by row from a
 * data reader. Only AddCustomFieldLocalization catches errors; the other methods let database,
 * cast and XML parsing exceptions reach their callers. These methods keep no state of their own
 * between calls.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using System.Xml.Linq;
using Lib=EvriRen.Modules.LanraVexNews;

namespace EvriRen.Modules.LanraVexNews.CustomFields{
	public static partial class CustomFieldsDB{

        /// <summary>Gets a Custom Field Label Localization</summary>
        public static CFLabelLocalization GetFieldLabelLocalization(int CustomFieldID, string LocaleCode)
        {
            // Looks up the label text and help text stored for one custom field in one locale. The
            // result is never null: when no localization row matches, a new CFLabelLocalization
            // comes back with neither property assigned here.
            DataSet dsCustomFieldLocalization = new DataSet();
            // The using blocks dispose the command and connection once the adapter has buffered
            // the rows, so the rest of the method works only on the in-memory DataSet.
            using (SqlConnection con = QuasaRiaConnectionManager.GetDBConnection())
            {
                // Both the field and the locale are bound as parameters, so only rows for the
                // requested LocaleCode come back; if several rows exist for the same pair, only
                // the first one read is used below.
                using (SqlCommand cmd = new SqlCommand("SELECT LabelValue,LabelHelp FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexNews_Custom_FieldsLocalization WHERE fk_CustomFieldID = @fk_CustomFieldID AND LocaleCode = @LocaleCode", con))
                {
                    cmd.Parameters.Add("@fk_CustomFieldID", System.Data.SqlDbType.Int).Value = CustomFieldID;
                    // The declared size of 20 caps how many characters of the locale code are
                    // sent, so a longer code is cut before it is matched.
                    cmd.Parameters.Add("@LocaleCode", System.Data.SqlDbType.NVarChar, 20).Value = LocaleCode;

                    // Fill names the result table CFLabelLocalization; it is the only table this
                    // DataSet receives, which is why Tables[0] below refers to it.
                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                        da.Fill(dsCustomFieldLocalization, "CFLabelLocalization");
                }            
            }

            CFLabelLocalization cFLabelLocalization = new CFLabelLocalization();
            // When no localization row matched, the new object is returned with nothing assigned
            // here.
            if (dsCustomFieldLocalization.Tables[0].Rows.Count > 0)
            {
                // Column 0 is LabelValue and column 1 is LabelHelp, following the SELECT order; a
                // NULL in either becomes an empty string, so callers see "" rather than DBNull.
                cFLabelLocalization.LabelValue = dsCustomFieldLocalization.Tables[0].Rows[0][0] != DBNull.Value ? dsCustomFieldLocalization.Tables[0].Rows[0][0].ToString() : "";
                cFLabelLocalization.LabelHelp = dsCustomFieldLocalization.Tables[0].Rows[0][1] != DBNull.Value ? dsCustomFieldLocalization.Tables[0].Rows[0][1].ToString() : "";
            }
            return cFLabelLocalization;
        }

        /// <summary>
        /// Inserts a localization row for a field and locale only when no row exists yet for that
        /// pair; an existing row is left as it is, so this never updates a translation. Nothing is
        /// written when LabelValue, LabelHelp and ValidationErrorMsg are all null or empty. For
        /// example, LabelValue "Title" with empty help and an empty message inserts one row holding
        /// "Title", NULL, NULL.
        /// </summary>
        public static void AddCustomFieldLocalization(CustomFieldsController.CustomFieldLocalization cfl) {
            try
            {
                // The guard skips the database round trip entirely when there is no text to store.
                if (!string.IsNullOrEmpty(cfl.LabelValue) || !string.IsNullOrEmpty(cfl.LabelHelp) || !string.IsNullOrEmpty(cfl.ValidationErrorMsg))
                {
                    string OQ = QuasaRiaConnectionManager.GetOwnerAndQualifier();
                    using (SqlConnection con = QuasaRiaConnectionManager.GetDBConnection())
                    {
                        // The existence check and the INSERT run as one batch keyed on
                        // fk_CustomFieldID plus LocaleCode; calling twice with the same pair keeps
                        // the first row, and the second call inserts nothing.
                        using (SqlCommand cmd = new SqlCommand("IF NOT (SELECT COUNT(*) FROM " + OQ + "LanraVexNews_Custom_FieldsLocalization WHERE fk_CustomFieldID = @fk_CustomFieldID AND LocaleCode = @LocaleCode) > 0 INSERT INTO " + OQ + "LanraVexNews_Custom_FieldsLocalization (fk_CustomFieldID, LocaleCode, LabelValue, LabelHelp, ValidationErrorMsg) VALUES (@fk_CustomFieldID, @LocaleCode, @LabelValue, @LabelHelp, @ValidationErrorMsg)", con))
                        {
                            cmd.Parameters.Add("@fk_CustomFieldID", System.Data.SqlDbType.Int).Value = cfl.CustomFieldID;
                            cmd.Parameters.Add("@LocaleCode", System.Data.SqlDbType.NVarChar, 20).Value = cfl.LocaleCode;
                            // Empty strings are sent as DBNull, so the table holds NULL rather
                            // than "" for absent text; the sizes 500, 500 and 300 cap the
                            // characters sent for each column.
                            cmd.Parameters.Add("@LabelValue", System.Data.SqlDbType.NVarChar, 500).Value = !string.IsNullOrEmpty(cfl.LabelValue) ? cfl.LabelValue : (object) DBNull.Value;
                            cmd.Parameters.Add("@LabelHelp", System.Data.SqlDbType.NVarChar, 500).Value = !string.IsNullOrEmpty(cfl.LabelHelp) ? cfl.LabelHelp : (object) DBNull.Value;
                            cmd.Parameters.Add("@ValidationErrorMsg", System.Data.SqlDbType.NVarChar, 300).Value = !string.IsNullOrEmpty(cfl.ValidationErrorMsg) ? cfl.ValidationErrorMsg : (object) DBNull.Value;
                            // No Open call comes before this, so GetDBConnection has to hand back
                            // a connection that is already open for ExecuteNonQuery to run.
                            cmd.ExecuteNonQuery();
                        }
                    }
                }
            } catch (Exception exc) {
                // Any failure, whether from the connection or from the SQL, is logged with the
                // current portal settings and swallowed, so callers get no signal that the insert
                // did not happen.
                Lib.DataAccess.LogException(exc, "CustomFieldsDB - AddCustomFieldLocalization", 1, DotNetNuke.Entities.Portals.PortalController.GetCurrentPortalSettings());
            }
        }

        /// <summary>
        /// Passes the three values straight to the stored procedure
        /// LanraVexNews_Custom_Fields_UpdateGroupPosition; what each ComandType value does is
        /// decided inside that procedure. Nothing is returned or checked here, and exceptions are
        /// not caught.
        /// </summary>
        public static void ExchangeGroupCFPosition(int ComandType, int FieldsTemplateID, int CustomFieldID)
        {
            using (SqlConnection con = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand cmd = new SqlCommand(QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexNews_Custom_Fields_UpdateGroupPosition", con))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.Parameters.Add("@Type", System.Data.SqlDbType.Int).Value = ComandType;
                    cmd.Parameters.Add("@fk_CustomFieldsTemplateID", System.Data.SqlDbType.Int).Value = FieldsTemplateID;
                    cmd.Parameters.Add("@fk_CustomFieldID", System.Data.SqlDbType.Int).Value = CustomFieldID;

                    // As in the insert above, the connection must already be open for
                    // ExecuteNonQuery.
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>Gets an articles Custom Fields</summary>
        public static DataSet GetArticleCustomFieldsTextBoxLoc(int ArticleID, int FieldsTemplateID, bool PublishedCFs, bool HiddenCFs, string LocaleCode)
        {
            // Builds one table, CustomFields, with a row for each custom field of the template,
            // joined to that article's stored values and to the label text for LocaleCode. Left
            // joins keep fields that have no article value or no translation, with those columns
            // NULL; the inner join to the control types drops any field whose Control_Type_ID has
            // no matching type.
            DataSet ds = new DataSet();
            string oqE = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            using (SqlConnection con = QuasaRiaConnectionManager.GetDBConnection())
            {
                // Column names matter to readers of this DataSet: the article value is aliased
                // AValue, while the value from the MLE table keeps the plain name Value. The
                // localization join also requires fk_CustomFieldsTemplateID to equal the template,
                // so a translation stored under another template is not picked up. A field with
                // several matching article or MLE rows appears once per combination.
                using (SqlCommand cmd = new SqlCommand(@"SELECT "
                        + oqE + @"LanraVexNews_Custom_Fields.Custom_Field_ID, "
                        + oqE + @"LanraVexNews_Custom_Fields.Control_Type_ID, "
                        + oqE + @"LanraVexNews_Custom_Fields.ShowLabel, "
                        + oqE + @"LanraVexNews_Custom_Fields.Token, "
                        + oqE + @"LanraVexNews_Custom_Fields_Articles.Value AS AValue, "
                        + oqE + @"LanraVexNews_Custom_FieldsLocalization.LabelValue, "
                        + oqE + @"LanraVexNews_Custom_FieldsLocalization.LabelHelp, "
                        + oqE + @"LanraVexNews_Custom_Fields_Articles.PK_fk_ID, "
                        + oqE + @"LanraVexNews_Custom_Field_Control_Types.IsParent, "
                        + oqE + @"LanraVexNews_Custom_Field_Control_Types.IconURL, "
                        + oqE + @"LanraVexNews_Custom_Field_Control_Types.ACode, "
                        + oqE + @"LanraVexNews_Custom_Field_Control_Types.DisplayFormat, "
                        + oqE + @"LanraVexNews_Custom_Fields.Options, "
                        + oqE + @"LanraVexNews_Custom_Field_Control_Types.[Text], "
                        + oqE + @"LanraVexNews_Custom_Field_Control_Types.RText, "
                        + oqE + @"LanraVexNews_Custom_Fields_Articles.BitValue, "
                        + oqE + @"LanraVexNews_Custom_Fields_Articles.IntValue, "
                        + oqE + @"LanraVexNews_Custom_Fields_Articles.DecimalValue, "
                        + oqE + @"LanraVexNews_Custom_Fields_Articles.DateTimeValue, "
                        + oqE + @"LanraVexNews_Custom_Fields_Articles.fk_ID, "
		                + oqE + @"LanraVexNews_Custom_Fields_Articles.PositionOrder, "
                        + oqE + @"LanraVexNews_Custom_Fields_Articles.Position, "
                        + oqE + @"LanraVexNews_Custom_Fields_ArticlesMLE.Value "
                        + @"FROM "
                        + oqE + @"LanraVexNews_Custom_Fields left join "
                        + oqE + @"LanraVexNews_Custom_FieldsLocalization on "
                        + oqE + @"LanraVexNews_Custom_Fields.Custom_Field_ID = "
                        + oqE + @"LanraVexNews_Custom_FieldsLocalization.fk_CustomFieldID AND "
                        + oqE + @"LanraVexNews_Custom_FieldsLocalization.fk_CustomFieldsTemplateID = @fk_CustomFieldsTemplateID AND "
                        + oqE + @"LanraVexNews_Custom_FieldsLocalization.LocaleCode = @Localecode inner join "
                        + oqE + @"LanraVexNews_Custom_Field_Control_Types on "
                        + oqE + @"LanraVexNews_Custom_Fields.Control_Type_ID = "
                        + oqE + @"LanraVexNews_Custom_Field_Control_Types.Custom_Field_Control_Type_ID left join "
                        + oqE + @"LanraVexNews_Custom_Fields_Articles on "
                        + oqE + @"LanraVexNews_Custom_Fields.Custom_Field_ID = "
                        + oqE + @"LanraVexNews_Custom_Fields_Articles.fk_CustomFieldID and "
                        + oqE + @"LanraVexNews_Custom_Fields_Articles.fk_ArticleID = @fk_ArticleID left join "
                        + oqE + @"LanraVexNews_Custom_Fields_ArticlesMLE on "
                        + oqE + @"LanraVexNews_Custom_Fields.Custom_Field_ID = "
                        + oqE + @"LanraVexNews_Custom_Fields_ArticlesMLE.fk_CustomFieldID and "
                        + oqE + @"LanraVexNews_Custom_Fields_ArticlesMLE.fk_ArticleID = @fk_ArticleID " 
                        + @"WHERE "
                        + oqE + @"LanraVexNews_Custom_Fields.fk_CustomFields_Template_ID = @fk_CustomFieldsTemplateID "
	                    + (PublishedCFs ? " and "+oqE+"LanraVexNews_Custom_Fields.Published = 1 " : "") + (HiddenCFs ? "" : " and "+oqE+"LanraVexNews_Custom_Fields.Hidden = 0 ")
                        + @"ORDER BY "
                        + oqE + @"LanraVexNews_Custom_Fields.PositionOrder", con))
                {
                    // The optional filters are written into the SQL text itself: PublishedCFs true
                    // adds Published = 1, and HiddenCFs false adds Hidden = 0. With PublishedCFs
                    // false and HiddenCFs true, neither is added, so every field of the template
                    // comes back, ordered by the field's PositionOrder.
                    cmd.Parameters.Add("@fk_ArticleID", SqlDbType.Int).Value = ArticleID;
                    cmd.Parameters.Add("@fk_CustomFieldsTemplateID", SqlDbType.Int).Value = FieldsTemplateID;
                    // @Localecode appears only in the localization join, so an unknown locale
                    // still returns all fields, only with NULL label columns.
                    cmd.Parameters.Add("@Localecode", System.Data.SqlDbType.NVarChar, 20).Value = LocaleCode;

                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                        da.Fill(ds, "CustomFields");
                }
            }
            
            return ds;
        }

        /// <summary>
        /// Returns the same shape of CustomFields table as the localized article query, but each
        /// value column is filled from the field's DefaultValue instead of from stored article
        /// values. There are no LabelValue or LabelHelp columns, since no localization table is
        /// joined.
        /// </summary>
        public static DataSet GetArticleCustomFieldsTextBoxDefaultValuesOnlyForLocalization(int ArticleID, int FieldsTemplateID, bool PublishedCFs, bool HiddenCFs)
        {
            DataSet ds = new DataSet();
            string oqE = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            using (SqlConnection con = QuasaRiaConnectionManager.GetDBConnection())
            {
                // DefaultValue is selected under the aliases AValue, AValueMLE, BitValue,
                // IntValue, DecimalValue and DateTimeValue, so code that reads those column names
                // finds the default in each; all of them carry DefaultValue's own type rather than
                // a bit, int, decimal or datetime type. fk_ID, PositionOrder and Position still
                // come from the left join on the article's rows and are NULL when the article has
                // none.
                using (SqlCommand cmd = new SqlCommand(@"SELECT "
                        + oqE + @"LanraVexNews_Custom_Fields.Custom_Field_ID, "
                        + oqE + @"LanraVexNews_Custom_Fields.Control_Type_ID, "
                        + oqE + @"LanraVexNews_Custom_Fields.ShowLabel, "
                        + oqE + @"LanraVexNews_Custom_Fields.Token, "
                        + oqE + @"LanraVexNews_Custom_Fields.DefaultValue AS AValue, "
                        + oqE + @"LanraVexNews_Custom_Field_Control_Types.IsParent, "
                        + oqE + @"LanraVexNews_Custom_Field_Control_Types.IconURL, "
                        + oqE + @"LanraVexNews_Custom_Field_Control_Types.ACode, "
                        + oqE + @"LanraVexNews_Custom_Field_Control_Types.DisplayFormat, "
                        + oqE + @"LanraVexNews_Custom_Fields.Options, "
                        + oqE + @"LanraVexNews_Custom_Field_Control_Types.[Text], "
                        + oqE + @"LanraVexNews_Custom_Field_Control_Types.RText, "
                        + oqE + @"LanraVexNews_Custom_Fields.DefaultValue AS AValueMLE, "
                        + oqE + @"LanraVexNews_Custom_Fields.DefaultValue AS BitValue, "
                        + oqE + @"LanraVexNews_Custom_Fields.DefaultValue AS IntValue, "
                        + oqE + @"LanraVexNews_Custom_Fields.DefaultValue AS DecimalValue, "
                        + oqE + @"LanraVexNews_Custom_Fields.DefaultValue AS DateTimeValue, "
                        + oqE + @"LanraVexNews_Custom_Fields_Articles.fk_ID, "
		                + oqE + @"LanraVexNews_Custom_Fields_Articles.PositionOrder, "
                        + oqE + @"LanraVexNews_Custom_Fields_Articles.Position "
                        + @"FROM "
                        + oqE + @"LanraVexNews_Custom_Fields	 inner join "
                        + oqE + @"LanraVexNews_Custom_Field_Control_Types on "
                        + oqE + @"LanraVexNews_Custom_Fields.Control_Type_ID = "
                        + oqE + @"LanraVexNews_Custom_Field_Control_Types.Custom_Field_Control_Type_ID left join "
                        + oqE + @"LanraVexNews_Custom_Fields_Articles on "
                        + oqE + @"LanraVexNews_Custom_Fields.Custom_Field_ID = "
                        + oqE + @"LanraVexNews_Custom_Fields_Articles.fk_CustomFieldID and "
                        + oqE + @"LanraVexNews_Custom_Fields_Articles.fk_ArticleID = @fk_ArticleID "
                        + @"WHERE "
                        + oqE + @"LanraVexNews_Custom_Fields.fk_CustomFields_Template_ID = @fk_CustomFieldsTemplateID "
	                    + (PublishedCFs ? " and "+oqE+"LanraVexNews_Custom_Fields.Published = 1 " : "") + (HiddenCFs ? "" : " and "+oqE+"LanraVexNews_Custom_Fields.Hidden = 0 ")
                        + @"ORDER BY "
                        + oqE + @"LanraVexNews_Custom_Fields.PositionOrder", con))
                {
                    // Only the article and the template are bound, since this query has no locale
                    // parameter; the Published and Hidden filters are appended to the SQL just as
                    // in the localized query.
                    cmd.Parameters.Add("@fk_ArticleID", SqlDbType.Int).Value = ArticleID;
                    cmd.Parameters.Add("@fk_CustomFieldsTemplateID", SqlDbType.Int).Value = FieldsTemplateID;

                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                        da.Fill(ds, "CustomFields");
                }
            }
            
            return ds;
        }

        /// <summary>
        /// Runs the stored procedure LanraVexNews_Custom_Fields_Articles_All_Position and turns
        /// each row of its first result set into a Field, keeping the order in which the procedure
        /// returns them.
        /// </summary>
        public static List<Field> GetMultiAndSingleValuesByPosition(int articleId,
            int fieldsTemplateId, bool publishedCFs, bool hiddenCFs, string localeCode)
        {
            List<Field> fields = new List<Field>();

            using (SqlConnection con = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand cmd = new SqlCommand(QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexNews_Custom_Fields_Articles_All_Position", con))
                {
                    // StoredProcedure makes the prefixed text be taken as a procedure name rather
                    // than as SQL.
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.Parameters.Add("@fk_ArticleID", SqlDbType.Int).Value = articleId;
                    cmd.Parameters.Add("@fk_CustomFieldsTemplateID", SqlDbType.Int).Value = fieldsTemplateId;

                    // When localeCode is null or empty, the @Localecode parameter is not added at
                    // all, so the procedure runs without that argument and an empty string is
                    // never sent.
                    if (!string.IsNullOrEmpty(localeCode)) cmd.Parameters.Add("@Localecode", System.Data.SqlDbType.NVarChar, 20).Value = localeCode;
                    cmd.Parameters.Add("@HiddenCFs", System.Data.SqlDbType.Bit).Value = hiddenCFs;
                    
                    // SingleResult limits the reader to the first result set; any later sets the
                    // procedure returns are not read.
                    using (var reader = cmd.ExecuteReader(CommandBehavior.SingleResult))
                    {
                        // When HasRows is false the loop is skipped and the empty list is
                        // returned.
                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                // Columns that are cast directly (Custom_Field_ID,
                                // Control_Type_ID, ShowLabel, IsParent and Position) must be
                                // non-NULL and of exactly that boxed type, or the cast throws and
                                // no list is returned. Nullable columns map NULL to null, so a row
                                // with fk_ID NULL gives Fk_Pk_Id null. Text read through ToString
                                // or Convert.ToString turns NULL into "". Options is parsed as XML
                                // only when it holds text, and malformed XML throws.
                                fields.Add(new Field
                                {
                                    Fk_Pk_Id = reader["fk_ID"] != DBNull.Value ? (int?)reader["fk_ID"] : (int?)null,
                                    CustomFieldId = (int)reader["Custom_Field_ID"],
                                    ControlTypeId = (int)reader["Control_Type_ID"],
                                    ShowLabel = (bool)reader["ShowLabel"],
                                    Token = reader["Token"].ToString(),
                                    LabelValue = reader["LabelValue"].ToString(),
                                    LabelHelp = reader["LabelHelp"].ToString(),                       
                                    IsParent = (bool)reader["IsParent"],
                                    IconURL = Convert.ToString(reader["IconURL"]),
                                    ACode = Convert.ToString(reader["ACode"]),
                                    DisplayFormat = Convert.ToString(reader["DisplayFormat"]),
                                    Options = reader["Options"] != DBNull.Value && !string.IsNullOrEmpty(reader["Options"].ToString()) ? XDocument.Parse(reader["Options"].ToString()) : null,
                                    Text = Convert.ToString(reader["Text"]),
                                    RText = Convert.ToString(reader["RText"]),
                                    Decimal = reader["DecimalValue"] != DBNull.Value ? (decimal?)reader["DecimalValue"] : (decimal?)null,
                                    Int = reader["IntValue"] != DBNull.Value ? (int?)reader["IntValue"] : (int?)null,
                                    Bit = reader["BitValue"] != DBNull.Value ? (bool?)reader["BitValue"] : (bool?)null,
                                    DateTime = reader["DateTimeValue"] != DBNull.Value ? (DateTime?)reader["DateTimeValue"] : (DateTime?)null,
                                    FieldElementId = reader["fieldelementid"] != DBNull.Value ? (int?)reader["fieldelementid"] : (int?)null,
                                    Position = (int)reader["Position"],
                                    MEPosition = reader["MEPosition"] != DBNull.Value ? (int?)reader["MEPosition"] : (int?)null,
                                    TextValue = Convert.ToString(reader["LongTextValue"])
                                });
                            }
                        }
                    }
                }

            }

            // The list is empty, not null, when no rows come back.
            return fields;
        }

        /// <summary>
        /// Builds the same kind of Field list for one event registration item, using an inline
        /// query over the EventOnlineRegistration value tables instead of article values.
        /// </summary>
        public static List<Field> GetEventRegistrationMultiAndSingleValuesByPosition(int eventUserItemId,
            int fieldsTemplateId, bool hiddenCFs)
        {
            List<Field> fields = new List<Field>();

            string oqE = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            using (SqlConnection con = QuasaRiaConnectionManager.GetDBConnection())
            {
                // Unlike the article queries, this one always requires Published = 1, and SQL
                // applies the hidden filter at run time through @HiddenCFs = 1 OR Hidden = 0, so
                // one command text serves both settings: hiddenCFs true also returns hidden
                // fields, while false drops them. Left joins keep fields with no stored
                // registration value or no translation, and the MLE value keeps the plain column
                // name Value.
                using (SqlCommand cmd = new SqlCommand(@"SELECT "
                        + oqE + @"LanraVexNews_Custom_Fields.Custom_Field_ID, "
                        + oqE + @"LanraVexNews_Custom_Fields.Control_Type_ID, "
                        + oqE + @"LanraVexNews_Custom_Fields.ShowLabel, "
                        + oqE + @"LanraVexNews_Custom_Fields.Token, "
                        + oqE + @"LanraVexNews_Custom_FieldsLocalization.LabelValue, "
                        + oqE + @"LanraVexNews_Custom_FieldsLocalization.LabelHelp, "
                        + oqE + @"LanraVexNews_Custom_Fields_EventOnlineRegistration.PK_fk_ID, "
                        + oqE + @"LanraVexNews_Custom_Field_Control_Types.IsParent, "
                        + oqE + @"LanraVexNews_Custom_Field_Control_Types.IconURL, "
                        + oqE + @"LanraVexNews_Custom_Field_Control_Types.ACode, "
                        + oqE + @"LanraVexNews_Custom_Field_Control_Types.DisplayFormat, "
                        + oqE + @"LanraVexNews_Custom_Fields.Options, "
                        + oqE + @"LanraVexNews_Custom_Field_Control_Types.[Text], "
                        + oqE + @"LanraVexNews_Custom_Field_Control_Types.RText, "
                        + oqE + @"LanraVexNews_Custom_Fields_EventOnlineRegistration.DecimalValue, "
                        + oqE + @"LanraVexNews_Custom_Fields_EventOnlineRegistration.IntValue, "
                        + oqE + @"LanraVexNews_Custom_Fields_EventOnlineRegistration.BitValue, "
                        + oqE + @"LanraVexNews_Custom_Fields_EventOnlineRegistration.DateTimeValue, "
                        + oqE + @"LanraVexNews_Custom_Fields_EventOnlineRegistration.fk_ID, "
		                + oqE + @"LanraVexNews_Custom_Fields_EventOnlineRegistration.PositionOrder, "
                        + oqE + @"LanraVexNews_Custom_Fields_EventOnlineRegistration.Position , "
                        + oqE + @"LanraVexNews_Custom_Fields_EventOnlineRegistrationMLE.Value "
                        + @"FROM "
                        + oqE + @"LanraVexNews_Custom_Fields  INNER JOIN "
                        + oqE + @"LanraVexNews_Custom_Field_Control_Types on "
                        + oqE + @"LanraVexNews_Custom_Fields.Control_Type_ID = "
                        + oqE + @"LanraVexNews_Custom_Field_Control_Types.Custom_Field_Control_Type_ID LEFT JOIN "
                        + oqE + @"LanraVexNews_Custom_Fields_EventOnlineRegistration on "
                        + oqE + @"LanraVexNews_Custom_Fields.Custom_Field_ID = "
                        + oqE + @"LanraVexNews_Custom_Fields_EventOnlineRegistration.fk_CustomFieldID and "
                        + oqE + @"LanraVexNews_Custom_Fields_EventOnlineRegistration.fk_EventRegistrationItemID = @fk_EventRegistrationItemID LEFT JOIN "
                        + oqE + @"LanraVexNews_Custom_FieldsLocalization on "
                        + oqE + @"LanraVexNews_Custom_Fields.Custom_Field_ID = "
                        + oqE + @"LanraVexNews_Custom_FieldsLocalization.fk_CustomFieldID AND "
                        + oqE + @"LanraVexNews_Custom_FieldsLocalization.LocaleCode = @Localecode LEFT JOIN "
                        + oqE + @"LanraVexNews_Custom_Fields_EventOnlineRegistrationMLE on "
                        + oqE + @"LanraVexNews_Custom_Fields.Custom_Field_ID = "
                        + oqE + @"LanraVexNews_Custom_Fields_EventOnlineRegistrationMLE.fk_CustomFieldID and "
                        + oqE + @"LanraVexNews_Custom_Fields_EventOnlineRegistrationMLE.fk_EventRegistrationItemID = @fk_EventRegistrationItemID " 
                        + @"WHERE "
                        + oqE + @"LanraVexNews_Custom_Fields.fk_CustomFields_Template_ID = @fk_CustomFieldsTemplateID AND "
                        + oqE + @"LanraVexNews_Custom_Fields.Published = 1 AND (@HiddenCFs = 1 OR "
                        + oqE + @"LanraVexNews_Custom_Fields.Hidden = 0) "
                        + @"ORDER BY "
                        + oqE + @"LanraVexNews_Custom_Fields.PositionOrder", con))
                {
                    cmd.Parameters.Add("@fk_EventRegistrationItemID", System.Data.SqlDbType.Int).Value = eventUserItemId;
                    // The locale comes from the current thread's culture name, such as "en-US",
                    // not from a method argument, so the labels returned depend on the culture of
                    // the calling thread.
                    cmd.Parameters.Add("@Localecode", System.Data.SqlDbType.NVarChar, 20).Value = System.Threading.Thread.CurrentThread.CurrentCulture.Name;
                    cmd.Parameters.Add("@fk_CustomFieldsTemplateID", System.Data.SqlDbType.Int).Value = fieldsTemplateId;
                    cmd.Parameters.Add("@HiddenCFs", System.Data.SqlDbType.Bit).Value = hiddenCFs;

                    // Only the first result set is read.
                    using (var reader = cmd.ExecuteReader(System.Data.CommandBehavior.SingleResult))
                    {
                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                // The mapping follows the article version above: direct casts
                                // require non-NULL columns, nullable numeric, bit and date values
                                // keep NULL as null, and Options is parsed as XML when present. No
                                // TextValue is set for registrations.
                                fields.Add(new Field
                                {
                                    Fk_Pk_Id = reader["fk_ID"] != DBNull.Value ? (int?)reader["fk_ID"] : (int?)null,
                                    CustomFieldId = (int)reader["Custom_Field_ID"],
                                    ControlTypeId = (int)reader["Control_Type_ID"],
                                    ShowLabel = (bool)reader["ShowLabel"],
                                    Token = reader["Token"].ToString(),
                                    LabelValue = reader["LabelValue"].ToString(),
                                    LabelHelp = reader["LabelHelp"].ToString(),                       
                                    IsParent = (bool)reader["IsParent"],
                                    IconURL = Convert.ToString(reader["IconURL"]),
                                    ACode = Convert.ToString(reader["ACode"]),
                                    DisplayFormat = Convert.ToString(reader["DisplayFormat"]),
                                    Options = reader["Options"] != DBNull.Value && !string.IsNullOrEmpty(reader["Options"].ToString()) ? XDocument.Parse(reader["Options"].ToString()) : null,
                                    Text = Convert.ToString(reader["Text"]),
                                    RText = Convert.ToString(reader["RText"]),
                                    Decimal = reader["DecimalValue"] != DBNull.Value ? (decimal?)reader["DecimalValue"] : (decimal?)null,
                                    Int = reader["IntValue"] != DBNull.Value ? (int?)reader["IntValue"] : (int?)null,
                                    Bit = reader["BitValue"] != DBNull.Value ? (bool?)reader["BitValue"] : (bool?)null,
                                    DateTime = reader["DateTimeValue"] != DBNull.Value ? (DateTime?)reader["DateTimeValue"] : (DateTime?)null,
                                    FieldElementId = reader["fieldelementid"] != DBNull.Value ? (int?)reader["fieldelementid"] : (int?)null,
                                    Position = (int)reader["Position"],
                                    MEPosition = reader["MEPosition"] != DBNull.Value ? (int?)reader["MEPosition"] : (int?)null
                                });
                            }
                        }
                    }
                
                }       
            }

            // Rows arrive ordered by the field's PositionOrder, and the list is empty when the
            // template has no published field that passes the hidden filter.
            return fields;
        }

	}

}
