/*
 * Reads and writes per-article custom field values in SQL Server tables. Dates go in
 * LanraVexnewsCFArticle, localized rows in LanraVexnewsCFArticleLoc, the chosen drop-down element
 * in LanraVexnewsCFfeDDL, multi-value rows in LanraVexnewsCFfeMAT, and the field's element list in
 * LanraVexnewsCFfeElement. Each method opens its own connection from QuasaRiaConnectionManager and
 * puts the owner-and-qualifier prefix in front of each table name. IDs go in as typed parameters;
 * apart from that prefix, the only values placed directly in SQL text are integers rebuilt by
 * ToSafeIdList. Most write methods catch every exception, pass it to DataAccess.LogException and
 * return normally, so callers cannot tell a failed write from a successful one.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using DotNetNuke.Entities.Portals;
using System.Collections.Generic;
using System.Globalization;

namespace EvriRen.Modules.LanraVexNews.CustomFields
{
    public static partial class CustomFieldsDB
    {
        /// <summary>
        /// Writes or clears one article's date for one custom field. A non-null date only updates
        /// an existing LanraVexnewsCFArticle row; no row is created here, so without an existing
        /// row the call changes nothing. A null date deletes the article's row for that field
        /// instead.
        /// </summary>
        public static void InsertUpdateDeleteCustomFieldDateTime(int CustomFieldID, int ArticleID, DateTime? DateTime)
        {
            // The prefix is read once and used for both table names in the update batch.
            string ownerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            string QueryString = string.Empty;
            if (DateTime != null) {
                // The UPDATE runs only when the SELECT finds a row with IsDateField <> 0 for this
                // field ID, which sets @DFieldDateTime.
                QueryString = "DECLARE @DFieldDateTime int SELECT @DFieldDateTime = CustomFieldID FROM " + ownerAndQualifier + "LanraVexnewsCustomField WHERE IsDateField <> 0 AND CustomFieldID = @CustomFieldID IF @DFieldDateTime IS NOT NULL UPDATE " + ownerAndQualifier + "LanraVexnewsCFArticle " +
                    "SET ArticleDateTime = @DateTime WHERE CustomFieldID = @CustomFieldID AND ArticleID = @ArticleID";
            } else {
                // The delete path has no IsDateField check, so it removes the row whatever kind of
                // field it belongs to.
                QueryString = "DELETE FROM " + ownerAndQualifier + "LanraVexnewsCFArticle" +
                    " WHERE CustomFieldID = @CustomFieldID AND ArticleID = @ArticleID";
            }
            try {
                using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand cmd = new SqlCommand(QueryString,conn))
                    {
                        cmd.Parameters.Add("@CustomFieldID",SqlDbType.Int).Value = CustomFieldID;
                        cmd.Parameters.Add("@ArticleID",SqlDbType.Int).Value = ArticleID;
                        // @DateTime is added only on the update path, because the DELETE text has
                        // no such placeholder.
                        if (DateTime != null) {
                            cmd.Parameters.Add("@DateTime",SqlDbType.DateTime).Value = DateTime;
                        }
                        cmd.ExecuteNonQuery();
                    }
                }
            } catch (Exception ex) {
                // The error is logged and swallowed, and the method returns normally in either
                // case.
                DataAccess.LogException(ex,"CustomFieldsDB_InsertUpdateDeleteCustomFieldDateTime()",1,PortalController.GetCurrentPortalSettings());
            }
        }

        /// <summary>
        /// Sets the date on an existing row without the IsDateField check that
        /// InsertUpdateDeleteCustomFieldDateTime makes, so it writes to the row for any field of
        /// this article. If no row matches, nothing changes.
        /// </summary>
        public static void UpdateCustomFieldBit(int CustomFieldID, int ArticleID, DateTime DateTime)
        {
            string ownerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            try {
                using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand cmd = new SqlCommand("UPDATE " + ownerAndQualifier + "LanraVexnewsCFArticle " + "SET ArticleDateTime = @DateTime WHERE CustomFieldID = @CustomFieldID AND ArticleID = @ArticleID", conn))
                    {
                        cmd.Parameters.Add("@CustomFieldID",SqlDbType.Int).Value = CustomFieldID;
                        cmd.Parameters.Add("@ArticleID",SqlDbType.Int).Value = ArticleID;
                        cmd.Parameters.Add("@DateTime",SqlDbType.DateTime).Value = DateTime;
                        cmd.ExecuteNonQuery();
                    }
                }
            } catch (Exception ex) {
                DataAccess.LogException(ex,"CustomFieldsDB_UpdateCustomFieldBit()",1,PortalController.GetCurrentPortalSettings());
            }
        }

        /// <summary>
        /// Removes the value row for one field of one article. The one-argument overload below
        /// removes the rows of every field for the article.
        /// </summary>
        public static void DeleteCustomFieldArticleValue(int CustomFieldID, int ArticleID)
        {
            try {
                using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand cmd = new SqlCommand("DELETE FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexnewsCFArticle WHERE CustomFieldID = @CustomFieldID AND ArticleID = @ArticleID",conn))
                    {
                        cmd.Parameters.Add("@CustomFieldID",SqlDbType.Int).Value = CustomFieldID;
                        cmd.Parameters.Add("@ArticleID",SqlDbType.Int).Value = ArticleID;
                        cmd.ExecuteNonQuery();
                    }
                }
            } catch (Exception ex) {
                DataAccess.LogException(ex,"CustomFieldsDB_DeleteCustomFieldArticleValue()",1,PortalController.GetCurrentPortalSettings());
            }
        }

        public static void DeleteCustomFieldArticleValue(int ArticleID)
        {
            try {
                using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand cmd = new SqlCommand("DELETE FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexnewsCFArticle WHERE ArticleID = @ArticleID",conn))
                    {
                        cmd.Parameters.Add("@ArticleID",SqlDbType.Int).Value = ArticleID;
                        cmd.ExecuteNonQuery();
                    }
                }
            } catch (Exception ex) {
                DataAccess.LogException(ex,"CustomFieldsDB_DeleteCustomFieldArticleValue()",1,PortalController.GetCurrentPortalSettings());
            }
        }

        /// <summary>
        /// Clears the article's rows in LanraVexnewsCFArticleLoc for all locale codes. The overload
        /// that takes LocaleCode narrows this to one locale.
        /// </summary>
        public static void DeleteCustomFieldArticleValueLoc(int ArticleID)
        {
            try {
                using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand cmd = new SqlCommand("DELETE FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexnewsCFArticleLoc WHERE ArticleID = @ArticleID",conn))
                    {
                        cmd.Parameters.Add("@ArticleID",SqlDbType.Int).Value = ArticleID;
                        cmd.ExecuteNonQuery();
                    }
                }
            } catch (Exception ex) {
                DataAccess.LogException(ex,"CustomFieldsDB_DeleteCustomFieldArticleValueLoc()",1,PortalController.GetCurrentPortalSettings());
            }
        }

        /// <summary>
        /// Only rows whose LocaleCode equals the given string are deleted; the article's other
        /// locales stay.
        /// </summary>
        public static void DeleteCustomFieldArticleValueLoc(int ArticleID, string LocaleCode)
        {
            try {
                using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand cmd = new SqlCommand("DELETE FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexnewsCFArticleLoc WHERE ArticleID = @ArticleID AND LocaleCode = @LocaleCode",conn))
                    {
                        cmd.Parameters.Add("@ArticleID",SqlDbType.Int).Value = ArticleID;
                        cmd.Parameters.Add("@LocaleCode",SqlDbType.NVarChar,20).Value = LocaleCode;
                        cmd.ExecuteNonQuery();
                    }
                }
            } catch (Exception ex) {
                DataAccess.LogException(ex,"CustomFieldsDB_DeleteCustomFieldArticleValueLoc()",1,PortalController.GetCurrentPortalSettings());
            }
        }

        /// <summary>
        /// Adds a row recording the chosen element of a drop-down field. It does not look for an
        /// existing row for the same field and article first. CheckCustomFieldDdlSelectedValue
        /// reports how many such rows exist, and UpdateCustomFieldDdlSelectedVal changes an
        /// existing row instead of adding another.
        /// </summary>
        public static void InsertCustomFieldDdlSelectedVal(int FieldElementID, int CustomFieldID, int ArticleID)
        {
            string ownerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            try {
                using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand cmd = new SqlCommand("INSERT INTO " + ownerAndQualifier + "LanraVexnewsCFfeDDL (FieldElementID,CustomFieldID,ArticleID) VALUES (@FieldElementID,@CustomFieldID,@ArticleID)",conn))
                    {
                        cmd.Parameters.Add("@FieldElementID",SqlDbType.Int).Value = FieldElementID;
                        cmd.Parameters.Add("@CustomFieldID",SqlDbType.Int).Value = CustomFieldID;
                        cmd.Parameters.Add("@ArticleID",SqlDbType.Int).Value = ArticleID;
                        cmd.ExecuteNonQuery();
                    }
                }
            } catch (Exception ex) {
                DataAccess.LogException(ex,"CustomFieldsDB_InsertCustomFieldDdlSelectedVal()",1,PortalController.GetCurrentPortalSettings());
            }
        }

        /// <summary>
        /// Returns how many drop-down rows exist for the field and article: for example 0 before
        /// the first insert and 1 after it. Database errors are not caught here and reach the
        /// caller.
        /// </summary>
        public static int CheckCustomFieldDdlSelectedValue(int CustomFieldID, int ArticleID)
        {
            int output = 0;
            string ownerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand cmd = new SqlCommand("SELECT count(articleID) FROM " + ownerAndQualifier + "LanraVexnewsCFfeDDL WHERE CustomFieldID = @CustomFieldID AND ArticleID = @ArticleID",conn))
                {
                    cmd.Parameters.Add("@CustomFieldID",SqlDbType.Int).Value = CustomFieldID;
                    cmd.Parameters.Add("@ArticleID",SqlDbType.Int).Value = ArticleID;
                    output = Convert.ToInt32(cmd.ExecuteScalar());
                }
            }
            return output;
        }

        /// <summary>
        /// Returns FieldElementID from the first row the query yields. When no row matches,
        /// ExecuteScalar returns null and Convert.ToInt32 turns it into 0, so 0 also means no
        /// selection is stored. Errors are not caught.
        /// </summary>
        public static int SelectCustomFieldDdlSelectedValue(int CustomFieldID, int ArticleID)
        {
            int output = 0;
            string ownerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand cmd = new SqlCommand("SELECT FieldElementID FROM " + ownerAndQualifier + "LanraVexnewsCFfeDDL WHERE " + "CustomFieldID = @CustomFieldID AND ArticleID = @ArticleID",conn))
                {
                    cmd.Parameters.Add("@CustomFieldID",SqlDbType.Int).Value = CustomFieldID;
                    cmd.Parameters.Add("@ArticleID",SqlDbType.Int).Value = ArticleID;
                    output = Convert.ToInt32(cmd.ExecuteScalar());
                }
            }
            return output;
        }

        /// <summary>
        /// Changes the chosen element on every row for this field and article. With no matching row
        /// it affects nothing and adds nothing.
        /// </summary>
        public static void UpdateCustomFieldDdlSelectedVal(int FieldElementID, int CustomFieldID, int ArticleID)
        {
            string ownerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            try {
                using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand cmd = new SqlCommand("UPDATE " + ownerAndQualifier + "LanraVexnewsCFfeDDL " + "SET FieldElementID = @FieldElementID WHERE CustomFieldID = @CustomFieldID AND ArticleID = @ArticleID",conn))
                    {
                        cmd.Parameters.Add("@FieldElementID",SqlDbType.Int).Value = FieldElementID;
                        cmd.Parameters.Add("@CustomFieldID",SqlDbType.Int).Value = CustomFieldID;
                        cmd.Parameters.Add("@ArticleID",SqlDbType.Int).Value = ArticleID;
                        cmd.ExecuteNonQuery();
                    }
                }
            } catch (Exception ex) {
                DataAccess.LogException(ex,"CustomFieldsDB_UpdateCustomFieldDdlSelectedVal()",1,PortalController.GetCurrentPortalSettings());
            }
        }

        /// <summary>
        /// Removes all multi-value rows for one field of one article from LanraVexnewsCFfeMAT. Rows
        /// for other fields and other articles stay.
        /// </summary>
        public static void CleanCustomFieldMultivaluesByArticle(int CustomFieldID, int ArticleID)
        {
            try {
                using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand cmd = new SqlCommand("DELETE FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexnewsCFfeMAT WHERE CustomFieldID = @CustomFieldID AND ArticleID = @ArticleID",conn))
                    {
                        cmd.Parameters.Add("@CustomFieldID",SqlDbType.Int).Value = CustomFieldID;
                        cmd.Parameters.Add("@ArticleID",SqlDbType.Int).Value = ArticleID;
                        cmd.ExecuteNonQuery();
                    }
                }
            } catch (Exception ex) {
                DataAccess.LogException(ex,"CustomFieldsDB_CleanCustomFieldMultivaluesByArticle()",1,PortalController.GetCurrentPortalSettings());
            }
        }

        /// <summary>
        /// Deletes only when all three IDs match, so an out-of-date FieldElementID leaves the row
        /// in place. The one-argument overload below removes every drop-down row for the article,
        /// whatever the field.
        /// </summary>
        public static void DeleteCustomFieldDdlSelectedVal(int FieldElementID, int CustomFieldID, int ArticleID)
        {
            try {
                using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand cmd = new SqlCommand("DELETE FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexnewsCFfeDDL WHERE FieldElementID = @FieldElementID AND CustomFieldID = @CustomFieldID AND ArticleID = @ArticleID",conn))
                    {
                        cmd.Parameters.Add("@FieldElementID",SqlDbType.Int).Value = FieldElementID;
                        cmd.Parameters.Add("@CustomFieldID",SqlDbType.Int).Value = CustomFieldID;
                        cmd.Parameters.Add("@ArticleID",SqlDbType.Int).Value = ArticleID;
                        cmd.ExecuteNonQuery();
                    }
                }
            } catch (Exception ex) {
                DataAccess.LogException(ex,"CustomFieldsDB_DeleteCustomFieldDdlSelectedVal()",1,PortalController.GetCurrentPortalSettings());
            }
        }

        public static void DeleteCustomFieldDdlSelectedVal(int ArticleID)
        {
            try {
                using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand cmd = new SqlCommand("DELETE FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexnewsCFfeDDL WHERE ArticleID = @ArticleID",conn))
                    {
                        cmd.Parameters.Add("@ArticleID",SqlDbType.Int).Value = ArticleID;
                        cmd.ExecuteNonQuery();
                    }
                }
            } catch (Exception ex) {
                DataAccess.LogException(ex,"CustomFieldsDB_DeleteCustomFieldDdlSelectedVal()",1,PortalController.GetCurrentPortalSettings());
            }
        }

        /// <summary>
        /// Clears IsParent on every element of the field that no element points to through
        /// FEParentID. Elements that still have children keep their current value, and no element
        /// is set to 1. The subquery's child count is not limited to this field. Errors are not
        /// caught.
        /// </summary>
        public static void CheckAndRemoveIsParentAtributeFromCF(int CustomFieldID)
        {
            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand cmd = new SqlCommand("UPDATE " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexnewsCFfeElement " + "SET LanraVexnewsCFfeElement.IsParent = 0 WHERE CustomFieldID = @CustomFieldID AND " + "(SELECT COUNT(fe2.FieldElementID) FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexnewsCFfeElement fe2 WHERE fe2.FEParentID = LanraVexnewsCFfeElement.FieldElementID) = 0",conn))
                {
                    cmd.Parameters.Add("@CustomFieldID",SqlDbType.Int).Value = CustomFieldID;
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Marks one element as selected by default, but only if no element names it as FEParentID,
        /// so a parent element is left unchanged. The other elements keep their flags, unlike in
        /// UpdateSelectedMultiElements, which resets the whole field first.
        /// </summary>
        public static void UpdateSelectedMultiElement(int FieldElementID, int CustomFieldID)
        {
            string ownerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            try {
                using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand cmd = new SqlCommand("UPDATE " + ownerAndQualifier + "LanraVexnewsCFfeElement SET DefaultSelected = 1 " + "WHERE FieldElementID = @FieldElementID AND CustomFieldID = @CustomFieldID AND " + "(SELECT count(fe.FieldElementID) FROM " + ownerAndQualifier + "LanraVexnewsCFfeElement fe WHERE fe.FEParentID = LanraVexnewsCFfeElement.FieldElementID) = 0",conn))
                    {
                        cmd.Parameters.Add("@FieldElementID",SqlDbType.Int).Value = FieldElementID;
                        cmd.Parameters.Add("@CustomFieldID",SqlDbType.Int).Value = CustomFieldID;
                        cmd.ExecuteNonQuery();
                    }
                }
            } catch (Exception ex) {
                DataAccess.LogException(ex,"CustomFieldsDB_UpdateSelectedMultiElement()",1,PortalController.GetCurrentPortalSettings());
            }
        }

        /// <summary>
        /// Runs two updates in one batch: first every element of the field gets DefaultSelected =
        /// 0, then the listed IDs get 1. For FieldElementIDs "7, 9" and field 3, all of field 3's
        /// elements are cleared and then 7 and 9 are set. An empty or wholly unparsable list leaves
        /// only the clearing statement, so the field ends with nothing selected. Unlike
        /// UpdateSelectedMultiElement, this makes no child check.
        /// </summary>
        public static void UpdateSelectedMultiElements(string FieldElementIDs, int CustomFieldID)
        {
            string ownerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            try {
                // The ID string is rebuilt from parsed integers because it goes straight into the
                // IN list rather than being passed as a parameter.
                string safeIDs = ToSafeIdList(FieldElementIDs);
                using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand cmd = new SqlCommand("UPDATE " + ownerAndQualifier + "LanraVexnewsCFfeElement SET DefaultSelected = 0 " + "WHERE CustomFieldID = @CustomFieldID " + (string.IsNullOrEmpty(safeIDs) ? "" : "UPDATE " + ownerAndQualifier + "LanraVexnewsCFfeElement SET DefaultSelected = 1 WHERE CustomFieldID = @CustomFieldID AND FieldElementID IN(" + safeIDs + ")"),conn))
                    {
                        cmd.Parameters.Add("@CustomFieldID",SqlDbType.Int).Value = CustomFieldID;
                        cmd.ExecuteNonQuery();
                    }
                }
            } catch (Exception ex) {
                DataAccess.LogException(ex,"CustomFieldsDB_UpdateSelectedMultiElements()",1,PortalController.GetCurrentPortalSettings());
            }
        }

        /// <summary>
        /// Splits on commas, trims each part, keeps the parts that parse as invariant-culture
        /// integers and joins them again. "3, x ,-4,99999999999" becomes "3,-4": "x" fails to
        /// parse, NumberStyles.Integer allows the leading sign, and the last part overflows int and
        /// is dropped. Duplicates are kept. Null or empty input gives an empty string.
        /// </summary>
        private static string ToSafeIdList(string ids)
        {
            if (string.IsNullOrEmpty(ids)) {
                return string.Empty;
            }
            List<string> parts = new List<string>();
            foreach (string part in ids.Split(',')) {
                int id;
                if (int.TryParse(part.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out id)) {
                    parts.Add(id.ToString(CultureInfo.InvariantCulture));
                }
            }
            return string.Join(",", parts);
        }

        /// <summary>
        /// Returns true when the field has at least one element row. Any exception is swallowed
        /// without logging and gives false, so false can mean either that there are no elements or
        /// that the query failed.
        /// </summary>
        public static bool CheckIfMultiCFHasElements(int CustomFieldID)
        {
            bool output = false;
            try {
                using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand cmd = new SqlCommand("SELECT count(FieldElementID) FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexnewsCFfeElement WHERE CustomFieldID = @CustomFieldID",conn))
                    {
                        cmd.Parameters.Add("@CustomFieldID",SqlDbType.Int).Value = CustomFieldID;
                        // COUNT returns an int, so the direct cast does not fail. The method is
                        // true for any count above zero.
                        output = (int)cmd.ExecuteScalar() > 0;
                    }
                }
                return output;
            } catch {
                return output;
            }
        }

        /// <summary>
        /// Runs the same update as CheckAndRemoveIsParentAtributeFromCF: elements of the field with
        /// no children get IsParent = 0, and the others keep their value. Errors are not caught and
        /// reach the caller.
        /// </summary>
        public static void ResetMultiElementsParent(int CustomFieldID)
        {
            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand cmd = new SqlCommand("UPDATE " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexnewsCFfeElement " + "SET LanraVexnewsCFfeElement.IsParent = 0 WHERE CustomFieldID = @CustomFieldID AND " + "(SELECT COUNT(fe2.FieldElementID) FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexnewsCFfeElement fe2 WHERE fe2.FEParentID = LanraVexnewsCFfeElement.FieldElementID) = 0",conn))
                {
                    cmd.Parameters.Add("@CustomFieldID",SqlDbType.Int).Value = CustomFieldID;
                    cmd.ExecuteNonQuery();
                }
            }
        }

        public static int IUMultiControlElementNEKORISTITI(int CustomFieldID, int FieldElementID, int? FEParentID, string Text, bool DefSelected, int Position)
        {
            return 0;
        }

        /// <summary>
        /// Calls the stored procedure LanraVexnewsGetFEParentID with the element's data and returns
        /// the procedure's integer return value. The result is 0 when the procedure returns 0, and
        /// also when an error is caught and logged.
        /// </summary>
        public static int IUMultiControlElementManualyWithoutODS(int CustomFieldID, int FieldElementID, int? FEParentID, bool IsChilde, string Text, bool DefSelected, int Position)
        {
            int output = 0;
            try {
                using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand cmd = new SqlCommand(QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexnewsGetFEParentID",conn))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.Add("@CustomFieldID",SqlDbType.Int).Value = CustomFieldID;
                        cmd.Parameters.Add("@FieldElementID",SqlDbType.Int).Value = FieldElementID;
                        // @FEParentID is sent only for a non-null, non-zero parent. Otherwise the
                        // parameter is left out, so a parent of 0 and no parent reach the
                        // procedure the same way.
                        if (FEParentID != null) {
                            if (FEParentID != 0 & FEParentID != null) {
                                cmd.Parameters.Add("@FEParentID",SqlDbType.Int).Value = FEParentID;
                            }
                        }
                        cmd.Parameters.Add("@Text",SqlDbType.NVarChar,300).Value = Text;
                        cmd.Parameters.Add("@DefaultSelected",SqlDbType.Bit).Value = DefSelected;
                        cmd.Parameters.Add("@IsChilde",SqlDbType.Bit).Value = IsChilde;
                        // Marked as ReturnValue, this parameter receives the procedure's RETURN
                        // result after ExecuteNonQuery, not a selected column.
                        SqlParameter ReturnValue = cmd.Parameters.Add("@FElementID",SqlDbType.Int);
                        ReturnValue.Direction = ParameterDirection.ReturnValue;
                        cmd.ExecuteNonQuery();
                        if (Convert.ToInt32(ReturnValue.Value) != 0) {
                            output = Convert.ToInt32(ReturnValue.Value);
                        }
                    }
                }
            } catch (Exception ex) {
                DataAccess.LogException(ex,"CustomFieldsDB_IUMultiControlElementManualyWithoutODS()",1,PortalController.GetCurrentPortalSettings());
            }
            return output;
        }
    }
}
