/*
 * Reads and writes custom field definitions in the garratra_News_CustomFields table and joins it
 * with related tables to build lookup lists. Every method gets a connection from
 * QuasaRiaConnectionManager, puts the owner/qualifier prefix in front of each table name, and
 * passes all values as typed parameters. GetCustomField maps one row into a
 * CustomFieldsController.CustomField, and UpdateCustomField writes most of those same columns
 * back, so the NULL handling on each side has to match. Only UpdateCustomField and GetCustomField
 * catch and log exceptions, returning false or null; the delete and DataSet readers let exceptions
 * reach the caller.
 */
using System;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using EvriRen.Modules.LanraVexNews.CustomFields;
using DotNetNuke.Entities.Portals;
using System.Xml.Linq;

namespace EvriRen.Modules.LanraVexNews.CustomFields
{
    public static partial class CustomFieldsDB
    {
        /// <summary>
        /// Overwrites the editable columns of one existing row, matched by CustomFieldID;
        /// ControlTypeID, PortalID and Active are not in the SET list, so this never changes them.
        /// Returns true only when the statement touched at least one row.
        /// </summary>
        public static bool UpdateCustomField(CustomFieldsController.CustomField cf)
        {
            bool result = false;
            // Read before the try block so the catch can pass the same qualifier to the logger.
            string sOwnerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier(); // database object qualifier

            try
            {
                // The command runs without calling Open, so GetDBConnection must return a
                // connection that is already open, or ExecuteNonQuery throws and the catch below
                // logs it.
                using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand cmd = new SqlCommand("UPDATE " + sOwnerAndQualifier + "garratra_News_CustomFields SET IsParent = @IsParent, IsChilde = @IsChilde, [Name] = @Name, Token = @Token, DefText = @DefText, DefRichText = @DefRichText, DefDecimal = @DefDecimal, DefInteger = @DefInteger, DefBool = @DefBool, DefDtime = @DefDtime, ShowLabel = @ShowLabel, LabelValue = @LabelValue, LabelHelp = @LabelHelp, IsPublished = @IsPublished, IsHidden = @IsHidden, IsSearchable = @IsSearchable, IsRequired = @IsRequired, ValidationType = @ValidationType, RegularExpression = @RegularExpression, ValidationErrorMsg = @ValidationErrorMsg, ValidationFocusOnError = @ValidationFocusOnError, RangeSource = @RangeSource, FromLabel = @FromLabel, FromValue = @FromValue, ToLabel = @ToLabel, ToValue = @ToValue, ACode = @ACode, DisplayFormat = @DisplayFormat, CommonDataID = @CommonDataID, ShowAllMultiElements = @ShowAllMultiElements, SearchLogicalOperator = @SearchLogicalOperator, IsOrderable = @IsOrderable, [Options] = @Options WHERE CustomFieldID = @CustomFieldID", cn))
                    {
                        cmd.Parameters.Add("@CustomFieldID", SqlDbType.Int).Value = cf.CustomFieldID;
                        cmd.Parameters.Add("@IsParent", SqlDbType.Bit).Value = cf.IsParent;
                        cmd.Parameters.Add("@IsChilde", SqlDbType.Bit).Value = cf.IsChilde;
                        cmd.Parameters.Add("@Name", SqlDbType.NVarChar, 300).Value = cf.Name;
                        cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = cf.PortalID;
                        cmd.Parameters.Add("@Token", SqlDbType.NVarChar, 250).Value = cf.Token;
                        // Null and empty strings are both stored as NULL; GetCustomField reads
                        // NULL back through Convert.ToString as "", so an empty default
                        // round-trips as "" -> NULL -> "".
                        cmd.Parameters.Add("@DefText", SqlDbType.NVarChar, 4000).Value = !String.IsNullOrEmpty(cf.DefText) ? cf.DefText : (object)DBNull.Value;
                        // A size of -1 maps to nvarchar(max), so rich text has no length cap here,
                        // unlike DefText at 4000.
                        cmd.Parameters.Add("@DefRichText", SqlDbType.NVarChar, -1).Value = !String.IsNullOrEmpty(cf.DefRichText) ? cf.DefRichText : (object)DBNull.Value;
                        // The nullable numeric and date defaults go in as NULL when unset, and
                        // GetCustomField then leaves the matching property unset.
                        cmd.Parameters.Add("@DefDecimal", SqlDbType.Decimal).Value = cf.DefDecimal == null ? DBNull.Value : (object)cf.DefDecimal;
                        cmd.Parameters.Add("@DefInteger", SqlDbType.Int).Value = cf.DefInteger == null ? DBNull.Value : (object)cf.DefInteger;
                        cmd.Parameters.Add("@DefBool", SqlDbType.Bit).Value = cf.DefBool;
                        cmd.Parameters.Add("@DefDtime", SqlDbType.DateTime).Value = cf.DefDtime == null ? DBNull.Value : (object)cf.DefDtime;
                        cmd.Parameters.Add("@ShowLabel", SqlDbType.Bit).Value = cf.ShowLabel;
                        cmd.Parameters.Add("@LabelValue", SqlDbType.NVarChar, 500).Value = cf.LabelValue;
                        cmd.Parameters.Add("@LabelHelp", SqlDbType.NVarChar, 500).Value = cf.LabelHelp;
                        cmd.Parameters.Add("@IsPublished", SqlDbType.Bit).Value = cf.IsPublished;
                        cmd.Parameters.Add("@IsHidden", SqlDbType.Bit).Value = cf.IsHidden;
                        cmd.Parameters.Add("@IsSearchable", SqlDbType.Bit).Value = cf.IsSearchable;
                        cmd.Parameters.Add("@IsRequired", SqlDbType.Bit).Value = cf.IsRequired;
                        cmd.Parameters.Add("@ValidationType", SqlDbType.Int).Value = cf.ValidationType;
                        cmd.Parameters.Add("@RegularExpression", SqlDbType.NVarChar, 500).Value = cf.RegularExpression;
                        cmd.Parameters.Add("@ValidationErrorMsg", SqlDbType.NVarChar, 300).Value = cf.ValidationErrorMsg;
                        cmd.Parameters.Add("@ValidationFocusOnError", SqlDbType.Bit).Value = cf.ValidationFocusOnError;
                        // RangeSource is a nullable bool: null is stored as NULL rather than as
                        // false.
                        cmd.Parameters.Add("@RangeSource", SqlDbType.Bit).Value = cf.RangeSource == null ? DBNull.Value : (object)cf.RangeSource;
                        cmd.Parameters.Add("@FromLabel", SqlDbType.NVarChar, 250).Value = !String.IsNullOrEmpty(cf.FromLabel) ? cf.FromLabel : (object)DBNull.Value;
                        cmd.Parameters.Add("@FromValue", SqlDbType.NVarChar, 100).Value = !String.IsNullOrEmpty(cf.FromValue) ? cf.FromValue : (object)DBNull.Value;
                        cmd.Parameters.Add("@ToLabel", SqlDbType.NVarChar, 250).Value = !String.IsNullOrEmpty(cf.ToLabel) ? cf.ToLabel : (object)DBNull.Value;
                        cmd.Parameters.Add("@ToValue", SqlDbType.NVarChar, 100).Value = !String.IsNullOrEmpty(cf.ToValue) ? cf.ToValue : (object)DBNull.Value;
                        // An empty ACode is stored as NULL, which also affects the next parameter.
                        cmd.Parameters.Add("@ACode", SqlDbType.NVarChar, 5).Value = !String.IsNullOrEmpty(cf.ACode) ? cf.ACode : (object)DBNull.Value;
                        // DisplayFormat is only kept when ACode is non-empty. For example, ACode
                        // "" with DisplayFormat "N2" stores NULL for both, and a DisplayFormat of
                        // "" with a non-empty ACode is stored as "" rather than NULL.
                        cmd.Parameters.Add("@DisplayFormat", SqlDbType.NVarChar, 10).Value = !String.IsNullOrEmpty(cf.ACode) && cf.DisplayFormat != null ? cf.DisplayFormat : (object)DBNull.Value;
                        cmd.Parameters.Add("@CommonDataID", SqlDbType.Int).Value = cf.CommonDataID == null ? DBNull.Value : (object)cf.CommonDataID;
                        cmd.Parameters.Add("@ShowAllMultiElements", SqlDbType.Bit).Value = cf.ShowAllMultiElements;
                        cmd.Parameters.Add("@SearchLogicalOperator", SqlDbType.TinyInt).Value = cf.SearchLogicalOperator;
                        cmd.Parameters.Add("@IsOrderable", SqlDbType.Bit).Value = cf.IsOrderable;
                        // The XDocument is passed through an XmlReader wrapped in SqlXml so it
                        // binds to the xml column; a null Options clears the column to NULL.
                        cmd.Parameters.Add("@Options", SqlDbType.Xml).Value = cf.Options != null ? new SqlXml(cf.Options.CreateReader()) : (object)DBNull.Value;

                        // A CustomFieldID with no matching row affects 0 rows and yields false
                        // without an exception.
                        result = cmd.ExecuteNonQuery() > 0;
                    }
                }
            }
            catch (Exception ex)
            {
                // After logging, result is still false, so the caller sees a failure exactly as it
                // would see a missing row.
                DataAccess.LogException(ex, sOwnerAndQualifier, 1, PortalController.GetCurrentPortalSettings());
            }

            return result;
        }


        /// <summary>
        /// Removes the row by ID without checking how many rows were affected, so an unknown ID is
        /// silently a no-op. Database errors are not caught here and reach the caller.
        /// </summary>
        public static void DeleteCustomField(int CustomFieldID)
        {
            using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand cmd = new SqlCommand("DELETE FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "garratra_News_CustomFields WHERE CustomFieldID = @CustomFieldID", cn))
                {
                    cmd.Parameters.Add("@CustomFieldID", SqlDbType.Int).Value = CustomFieldID;
                    cmd.ExecuteNonQuery();
                }
            }
        }


        /// <summary>
        /// Returns the active fields of a portal in a DataSet table named "CustomFields", with each
        /// row widened by its control name and two usage counts. Passing true limits the rows to
        /// searchable fields; passing false returns every active field, not just the non-searchable
        /// ones.
        /// </summary>
        public static DataSet GetCustomFields(Int32 PortalID, Boolean IsSearchable)
        {
            DataSet ds = new DataSet();
            string sqlIsSearchable = String.Empty;
            string sOwnerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier(); // database object qualifier

            if (IsSearchable == true)
            {
                // The filter is only appended to the SQL when true. @IsSearchable is still bound
                // below either way, but the false case never references it.
                sqlIsSearchable = " AND IsSearchable = @IsSearchable";
            }

            using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
            {
                // B adds the control type name, and the INNER JOIN drops any field whose
                // ControlTypeID has no type row. C counts assigned rows that name this field as
                // their CFParent, and D counts classes that use it. Both are LEFT joins wrapped in
                // ISNULL, so a field never used as a parent or by a class gets 0 instead of NULL.
                using (SqlCommand cmd = new SqlCommand("SELECT A.*, B.ContrlName, ISNULL(C.CFParentCnt, 0) AS CFParentCnt, ISNULL(D.UsedNewClassesCnt, 0) AS UsedNewClassesCnt FROM " + sOwnerAndQualifier + "garratra_News_CustomFields A INNER JOIN " + sOwnerAndQualifier + "garratra_News_CustomFieldTypes B ON A.ControlTypeID = B.CFTypeID LEFT OUTER JOIN (SELECT CFParent, COUNT(CustomFieldID) AS CFParentCnt FROM " + sOwnerAndQualifier + "garratra_News_CustomFieldsAssigned WHERE CFParent IS NOT NULL GROUP BY CFParent) C ON A.CustomFieldID = C.CFParent LEFT OUTER JOIN (SELECT CustomFieldID, COUNT(ClassID) AS UsedNewClassesCnt FROM " + sOwnerAndQualifier + "garratra_News_CustomClassesAssigned GROUP BY CustomFieldID) D ON A.CustomFieldID = D.CustomFieldID WHERE PortalID = @PortalID AND Active = 1" + sqlIsSearchable, cn))
                {
                    cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                    cmd.Parameters.Add("@IsSearchable", SqlDbType.Bit).Value = IsSearchable;

                    using (SqlDataAdapter adapter = new SqlDataAdapter(cmd))
                    {
                        adapter.Fill(ds, "CustomFields");
                    }
                }
            }

            return ds;
        }


        /// <summary>
        /// Lists the fields assigned within one group under the given parent field, ordered by
        /// their assignment Order. Only control type IDs 4, 5 and 8 are included, and Name is taken
        /// from the assigned row rather than from the field definition.
        /// </summary>
        public static DataSet GetCustomFieldsByParent(Int32 GroupID, Int32 CFParentID, Int32 NEKORISTITIIVSE)
        {
            DataSet ds = new DataSet();
            string sOwnerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier(); // database object qualifier

            using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
            {
                // The WHERE clause uses A.CFParent = @CFParentID, so assignments with a NULL
                // CFParent never match.
                using (SqlCommand cmd = new SqlCommand("SELECT A.CustomFieldID, A.Name FROM " + sOwnerAndQualifier + "garratra_News_CustomFieldsAssigned A INNER JOIN " + sOwnerAndQualifier + "garratra_News_CustomFields B ON A.CustomFieldID = B.CustomFieldID WHERE A.GroupID = @GroupID AND A.CFParent = @CFParentID AND B.ControlTypeID IN(4,5,8) ORDER BY A.[Order]", cn))
                {
                    cmd.Parameters.Add("@GroupID", SqlDbType.Int).Value = GroupID;
                    cmd.Parameters.Add("@CFParentID", SqlDbType.Int).Value = CFParentID;

                    using (SqlDataAdapter adapter = new SqlDataAdapter(cmd))
                    {
                        adapter.Fill(ds, "CustomFields");
                    }
                }
            }

            return ds;
        }


        /// <summary>
        /// Lists the other active fields in a portal that share the given control type, sorted by
        /// name, with the type's Default_IsTextField flag and how many assignments use each field
        /// as a parent. CurrentCFID is excluded so a field does not list itself.
        /// </summary>
        public static DataSet GetCustomFieldsByControlType(Int32 PortalID, Int32 ControlTypeID, Int32 CurrentCFID)
        {
            DataSet ds = new DataSet();
            string sOwnerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier(); // database object qualifier

            using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
            {
                // The parent count uses the same grouped subquery and ISNULL fallback as
                // GetCustomFields, so a field with no children reports 0.
                using (SqlCommand cmd = new SqlCommand("SELECT A.CustomFieldID, A.Name, B.Default_IsTextField, ISNULL(C.CFParentCnt, 0) AS CFParentCnt FROM " + sOwnerAndQualifier + "garratra_News_CustomFields A INNER JOIN " + sOwnerAndQualifier + "garratra_News_CustomFieldTypes B ON A.ControlTypeID = B.CFTypeID LEFT OUTER JOIN (SELECT CFParent, COUNT(CustomFieldID) AS CFParentCnt FROM " + sOwnerAndQualifier + "garratra_News_CustomFieldsAssigned WHERE CFParent IS NOT NULL GROUP BY CFParent) C ON A.CustomFieldID = C.CFParent WHERE A.PortalID = @PortalID AND A.CustomFieldID < > @CurrentCFId AND A.ControlTypeID = @ControlTypeID AND A.Active = 1 ORDER BY A.Name", cn))
                {
                    cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                    cmd.Parameters.Add("@ControlTypeID", SqlDbType.Int).Value = ControlTypeID;
                    cmd.Parameters.Add("@CurrentCFID", SqlDbType.Int).Value = CurrentCFID;

                    using (SqlDataAdapter adapter = new SqlDataAdapter(cmd))
                    {
                        adapter.Fill(ds, "CustomFields");
                    }
                }
            }

            return ds;
        }

        
        /// <summary>
        /// Returns ID, Name and Token for every active field in the portal, in a table named
        /// "CustomFieldsTokens". No ORDER BY is applied, so row order is whatever the database
        /// returns.
        /// </summary>
        public static DataSet GetCustomFieldsTokens(Int32 PortalID)
        {
            DataSet ds = new DataSet();

            using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand cmd = new SqlCommand("SELECT CustomFieldID, Name, Token FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "garratra_News_CustomFields WHERE PortalID = @PortalID AND Active = 1", cn))
                {
                    cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                    using (SqlDataAdapter adapter = new SqlDataAdapter(cmd))
                    {
                        adapter.Fill(ds, "CustomFieldsTokens");
                    }
                }
            }

            return ds;
        }


        /// <summary>
        /// Loads one field definition by ID. Returns null when no row matches or when any read,
        /// cast or XML parse fails.
        /// </summary>
        public static CustomFieldsController.CustomField GetCustomField(Int32 CustomFieldID)
        {
            CustomFieldsController.CustomField result = null;
            string sOwnerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier(); // database object qualifier

            try
            {
                using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand cmd = new SqlCommand("SELECT * FROM " + sOwnerAndQualifier + "garratra_News_CustomFields WHERE CustomFieldID = @CustomFieldID", cn))
                    {
                        cmd.Parameters.Add("@CustomFieldID", SqlDbType.Int).Value = CustomFieldID;

                        // SingleRow tells the provider that at most one row is expected, which
                        // fits a lookup by the table's ID.
                        using (SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.SingleRow))
                        {
                            // With no matching row, result stays null and is returned as is.
                            if (dr.HasRows)
                            {
                                dr.Read();

                                result = new CustomFieldsController.CustomField();
                                // Direct casts such as (String) throw InvalidCastException when
                                // the column is NULL. Such a failure lands in the catch and makes
                                // the whole load return null.
                                result.CustomFieldID = (Int32)dr["CustomFieldID"];
                                result.ControlTypeID = (Int32)dr["ControlTypeID"];
                                result.IsParent = (Boolean)dr["IsParent"];
                                result.Name = (String)dr["Name"];
                                result.PortalID = (Int32)dr["PortalID"];
                                result.Token = (String)dr["Token"];
                                // Convert.ToString turns DBNull into "", matching how
                                // UpdateCustomField stores "" as NULL.
                                result.DefText = Convert.ToString(dr["DefText"]);
                                result.DefRichText = Convert.ToString(dr["DefRichText"]);

                                Decimal decimalvalue;
                                // The value is formatted and parsed with the invariant culture, so
                                // a stored 12.50 becomes "12.50" and parses back to 12.50
                                // regardless of the server's locale. When the column is NULL,
                                // DefDecimal keeps whatever the new object already held.
                                if (dr["DefDecimal"] != DBNull.Value && Decimal.TryParse(Convert.ToString(dr["DefDecimal"], System.Globalization.CultureInfo.InvariantCulture), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out decimalvalue))
                                {
                                    result.DefDecimal = decimalvalue;
                                }


                                if (dr["DefDtime"] != DBNull.Value)
                                {
                                    result.DefDtime = (DateTime)dr["DefDtime"];
                                }

                                // The boxed int unboxes directly to Int32?. When the column is
                                // NULL, the property keeps the value the new object already had.
                                result.DefInteger = (dr["DefInteger"] != DBNull.Value) ? (Int32?)dr["DefInteger"] : result.DefInteger;
                                result.DefBool = (Boolean)dr["DefBool"];
                                result.ShowLabel = (Boolean)dr["ShowLabel"];
                                result.LabelValue = (String)dr["LabelValue"];
                                result.LabelHelp = (String)dr["LabelHelp"];
                                result.IsPublished = (Boolean)dr["IsPublished"];
                                result.IsHidden = (Boolean)dr["IsHidden"];
                                result.IsSearchable = (Boolean)dr["IsSearchable"];
                                result.IsRequired = (Boolean)dr["IsRequired"];
                                result.ValidationType = (Int32)dr["ValidationType"];
                                // NULL validation text becomes "", so callers can test these
                                // strings without checking for null.
                                result.RegularExpression = (dr["RegularExpression"] != DBNull.Value) ? (String)dr["RegularExpression"] : "";
                                result.ValidationErrorMsg = (dr["ValidationErrorMsg"] != DBNull.Value) ? (String)dr["ValidationErrorMsg"] : "";
                                // A missing ValidationFocusOnError is read as true, not false.
                                result.ValidationFocusOnError = (dr["ValidationFocusOnError"] != DBNull.Value) ? (Boolean)dr["ValidationFocusOnError"] : true;
                                // This and the following optional columns use the same pattern: on
                                // NULL, the object's existing value is kept rather than
                                // overwritten.
                                result.RangeSource = (dr["RangeSource"] != DBNull.Value) ? (Boolean?)dr["RangeSource"] : result.RangeSource;
                                result.FromLabel = (dr["FromLabel"] != DBNull.Value) ? (String)dr["FromLabel"] : result.FromLabel;
                                // ToString is used here instead of a cast, so the value loads
                                // whatever CLR type the column returns.
                                result.FromValue = (dr["FromValue"] != DBNull.Value) ? dr["FromValue"].ToString() : result.FromValue;
                                result.ToLabel = (dr["ToLabel"] != DBNull.Value) ? (String)dr["ToLabel"] : result.ToLabel;
                                result.ToValue = (dr["ToValue"] != DBNull.Value) ? dr["ToValue"].ToString() : result.ToValue;
                                result.ACode = (dr["ACode"] != DBNull.Value) ? (String)dr["ACode"] : result.ACode;
                                result.DisplayFormat = (dr["DisplayFormat"] != DBNull.Value) ? (String)dr["DisplayFormat"] : result.DisplayFormat;
                                result.ShowAllMultiElements = (Boolean)dr["ShowAllMultiElements"];
                                result.IsChilde = (Boolean)dr["IsChilde"];
                                // The cast to Byte matches the TinyInt type used when saving this
                                // column; it requires the column to come back as a byte.
                                result.SearchLogicalOperator = (Byte)dr["SearchLogicalOperator"];
                                result.IsOrderable = (Boolean)dr["IsOrderable"];

                                // Options are parsed only when the column has text. Malformed XML
                                // makes XDocument.Parse throw, so the catch returns null for the
                                // whole field.
                                if (dr["Options"] != DBNull.Value && !String.IsNullOrEmpty(dr["Options"].ToString()))
                                {
                                    result.Options = XDocument.Parse(dr["Options"].ToString());
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Resetting to null stops a half-filled object from being returned when a later
                // column fails.
                result = null;
                DataAccess.LogException(ex, sOwnerAndQualifier, 1, PortalController.GetCurrentPortalSettings());
            }

            return result;
        }
    }
}
