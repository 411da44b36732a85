/*
 * Reads and writes the elements of multi-select custom fields. Elements form a tree through
 * FEParentID, their per-locale texts live in the CustomFieldsMultiSelectLoc table, and per-article
 * selections live in the CFMultiSelectValues table. Writes go through one stored procedure plus
 * inline SQL upserts and deletes. Reads map rows into CFMultiElementInfo lists, with a HasChildes
 * flag computed in SQL. Each method opens its own connection from QuasaRiaConnectionManager and
 * prefixes every table name with GetOwnerAndQualifier. The insert, upsert and locale-delete
 * methods log and swallow exceptions, while DeleteMultiControlElement and all readers let them
 * propagate to the caller.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using DotNetNuke.Entities.Portals;

namespace EvriRen.Modules.LanraVexNews.CustomFields
{
    public static partial class CustomFieldsDB
    {

        /// <summary>
        /// Creates or edits one element through the EasyDNNnews_EditCFMultiSelectList stored
        /// procedure and returns the procedure's return value. The result is 0 both when the
        /// procedure returns 0 and when an exception is caught and logged, so callers cannot tell a
        /// failure from a zero result.
        /// </summary>
        public static int InsertMultiControlElement(CustomFieldsController.CustomFieldMultiElement me)
        {
            int result = 0;
            try
            {
                // No Open call is made before ExecuteNonQuery, so this relies on GetDBConnection
                // handing back an open connection; the same holds for every method below.
                using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand comm = new SqlCommand(QuasaRiaConnectionManager.GetOwnerAndQualifier() + @"EasyDNNnews_EditCFMultiSelectList", conn))
                    {
                        comm.CommandType = CommandType.StoredProcedure;
                        comm.Parameters.Add("@CustomFieldID", SqlDbType.Int).Value = me.CustomFieldID;

                        // A FieldElementID of 0 leaves @FieldElementID out of the call entirely
                        // rather than sending 0.
                        if (me.FieldElementID != 0)
                        {
                            comm.Parameters.Add("@FieldElementID", SqlDbType.Int).Value = me.FieldElementID;
                        }
                        // The parent is sent only when FEParentID holds a nonzero value. For
                        // example, null or 0 leaves @FEParentID out, while 12 sends 12.
                        if ((me.FEParentID.HasValue) && (me.FEParentID != 0 | me.FEParentID == null))
                        {
                            comm.Parameters.Add("@FEParentID", SqlDbType.Int).Value = me.FEParentID;
                        }
                        comm.Parameters.Add("@Text", SqlDbType.NVarChar, 300).Value = me.Text;
                        comm.Parameters.Add("@DefSelected", SqlDbType.Bit).Value = me.DefSelected;

                        // The ReturnValue direction captures the procedure's RETURN status, which
                        // is only readable after ExecuteNonQuery completes.
                        SqlParameter resultParam = comm.Parameters.Add("@Result", SqlDbType.Int);
                        resultParam.Direction = ParameterDirection.ReturnValue;

                        comm.ExecuteNonQuery();

                        // The cast expects an int return value. A return of 0 skips the assignment
                        // and leaves result at its initial 0.
                        if ((int)resultParam.Value != 0)
                        {

                            result = (int)resultParam.Value;

                        }


                    }
                }
            }
            catch (Exception exc)
            {
                // The exception is logged against the current portal's settings and not rethrown,
                // so execution falls through to return 0.
                DataAccess.LogException(exc, "InsertMultiControlElement", 1, PortalController.GetCurrentPortalSettings());
            }

            return result;
        }

        /// <summary>
        /// Upserts one element's text for one locale, keyed by the pair (FieldElementID,
        /// LocaleCode). It writes no return value, and errors are logged, not thrown.
        /// </summary>
        public static void InsertUpdateMultiControlElementLoc(int FieldElementID, string Text, string LocaleCode)
        {
            String OwnerQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            #region Build Query
            // The IF EXISTS branch updates the existing translation row. Otherwise a new row is
            // inserted, so repeated calls with the same pair overwrite CFText instead of adding
            // duplicates.
            String strSelect = "IF EXISTS ( SELECT FieldElementID FROM " + OwnerQualifier + "EasyDNNNews_CustomFieldsMultiSelectLoc WHERE FieldElementID = @FieldElementID AND LocaleCode = @LocaleCode ) ";
            strSelect += "UPDATE " + OwnerQualifier + "EasyDNNNews_CustomFieldsMultiSelectLoc SET CFText = @CFText WHERE FieldElementID = @FieldElementID AND LocaleCode = @LocaleCode ";
            strSelect += "ELSE ";
            strSelect += "INSERT INTO " + OwnerQualifier + "EasyDNNNews_CustomFieldsMultiSelectLoc (FieldElementID, CFText, LocaleCode) VALUES (@FieldElementID, @CFText, @LocaleCode) ";
            #endregion
            try
            {
                using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
                {

                    using (SqlCommand comm = new SqlCommand(@strSelect, conn))
                    {
                        comm.Parameters.Add("@FieldElementID", SqlDbType.Int).Value = FieldElementID;
                        // The text is declared as NVarChar(300) and the locale as NVarChar(20),
                        // matching the sizes used elsewhere in this class.
                        comm.Parameters.Add("@CFText", SqlDbType.NVarChar, 300).Value = Text;
                        comm.Parameters.Add("@LocaleCode", SqlDbType.NVarChar, 20).Value = LocaleCode;

                        comm.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception exc)
            {
                DataAccess.LogException(exc, "InsertUpdateMultiControlElementLoc", 1, PortalController.GetCurrentPortalSettings());
            }
        }

        /// <summary>
        /// Does the same upsert as the overload above, taking the ID, text and locale from a
        /// MultiElementsLocalization object instead of separate arguments.
        /// </summary>
        public static void InsertUpdateMultiControlElementLoc(CustomFieldsController.MultiElementsLocalization mel)
        {
            String OwnerQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            #region Build Query
            string strSelect = "IF EXISTS ( SELECT FieldElementID FROM " + OwnerQualifier + "EasyDNNNews_CustomFieldsMultiSelectLoc WHERE FieldElementID = @FieldElementID AND LocaleCode = @LocaleCode ) ";
            strSelect += "UPDATE " + OwnerQualifier + "EasyDNNNews_CustomFieldsMultiSelectLoc SET CFText = @CFText WHERE FieldElementID = @FieldElementID AND LocaleCode = @LocaleCode ";
            strSelect += "ELSE ";
            strSelect += "INSERT INTO " + OwnerQualifier + "EasyDNNNews_CustomFieldsMultiSelectLoc (FieldElementID, CFText, LocaleCode) VALUES (@FieldElementID, @CFText, @LocaleCode) ";
            #endregion
            try
            {
                using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
                {

                    using (SqlCommand comm = new SqlCommand(@strSelect, conn))
                    {
                        comm.Parameters.Add("@FieldElementID", SqlDbType.Int).Value = mel.FieldElementID;
                        comm.Parameters.Add("@CFText", SqlDbType.NVarChar, 300).Value = mel.Text;
                        comm.Parameters.Add("@LocaleCode", SqlDbType.NVarChar, 20).Value = mel.LocaleCode;

                        comm.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception exc)
            {
                // Failures are logged under the same method name as the other overload, so log
                // entries do not show which overload failed.
                DataAccess.LogException(exc, "InsertUpdateMultiControlElementLoc", 1, PortalController.GetCurrentPortalSettings());

            }
        }
        /// <summary>
        /// Removes only the translation of one element for one locale. The element row and its
        /// other locales stay in place, and exceptions are logged and swallowed.
        /// </summary>
        public static void DeleteMultiControlElementLoc(int FieldElementID, string LocaleCode)
        {
            try
            {
                using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
                {

                    using (SqlCommand comm = new SqlCommand(@"DELETE FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "EasyDNNNews_CustomFieldsMultiSelectLoc WHERE FieldElementID = @FieldElementID AND LocaleCode = @LocaleCode", conn))
                    {
                        comm.Parameters.Add("@FieldElementID", SqlDbType.Int).Value = FieldElementID;
                        comm.Parameters.Add("@LocaleCode", SqlDbType.NVarChar, 20).Value = LocaleCode;

                        comm.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception exc)
            {
                DataAccess.LogException(exc, "DeleteMultiControlElementLoc", 1, PortalController.GetCurrentPortalSettings());

            }
        }
        /// <summary>
        /// Deletes the element row by FieldElementID alone; the CustomFieldID argument is not part
        /// of the filter. This statement names only the CustomFieldsMultiSelect table, and there is
        /// no try/catch, so database errors reach the caller.
        /// </summary>
        public static void DeleteMultiControlElement(int FieldElementID, int CustomFieldID)
        {
            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {

                using (SqlCommand comm = new SqlCommand(@"DELETE FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "EasyDNNNews_CustomFieldsMultiSelect WHERE FieldElementID = @FieldElementID", conn))
                {
                    comm.Parameters.Add("@FieldElementID", SqlDbType.Int).Value = FieldElementID;

                    comm.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Returns every element of a custom field as a flat list, ordered so rows group by parent
        /// and then by Position. With an empty locale it reads base texts; otherwise it reads
        /// translated texts. Each row carries HasChildes so a caller can tell which elements have
        /// child elements.
        /// </summary>
        public static List<CFMultiElementInfo> GetMultiControlsElementsLoc(int CustomFieldID, string LocaleCode)
        {
            List<CFMultiElementInfo> tmpArr = new List<CFMultiElementInfo>();

            String OwnerQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            #region Build Query
            String strSelect = String.Empty;
            // A null or empty locale selects the untranslated query, and @LocaleCode is then never
            // added.
            if (String.IsNullOrEmpty(LocaleCode))
            {
                // The LEFT JOIN against the distinct non-null FEParentID values sets HasChildes to
                // 1 exactly when some element names this row as its parent. For example, if rows 7
                // and 8 have FEParentID 3, element 3 gets HasChildes 1 and elements 7 and 8 get 0.
                strSelect = "SELECT C.*, CAST(CASE WHEN (CC.FEParentID IS NULL) THEN 0 ELSE 1 end AS BIT) AS HasChildes FROM " + OwnerQualifier + "EasyDNNNews_CustomFieldsMultiSelect C LEFT JOIN (SELECT DISTINCT(CFM2.FEParentID) FROM " + OwnerQualifier + "EasyDNNNews_CustomFieldsMultiSelect CFM2 WHERE CFM2.FEParentID IS NOT NULL) CC ON C.FieldElementID = CC.FEParentID WHERE C.CustomFieldID = @CustomFieldID ORDER BY C.CustomFieldID, C.FEParentID, C.Position, C.FieldElementID";
            }
            else
            {
                // The INNER JOIN drops elements that have no translation in the requested locale.
                // HasChildes here is 1 only when at least one child element also has a translation
                // in that locale.
                strSelect = "SELECT C.FieldElementID, C.CustomFieldID, C.FEParentID, CF.CFText as Text, C.Position, C.DefSelected, CASE WHEN (EXISTS(SELECT NULL FROM " + OwnerQualifier + "EasyDNNNews_CustomFieldsMultiSelect TT INNER JOIN " + OwnerQualifier + "EasyDNNNews_CustomFieldsMultiSelectLoc TTT on TT.FieldElementID = TTT.FieldElementID WHERE TT.FEParentID=C.FieldElementID AND TTT.LocaleCode = @LocaleCode)) THEN CAST(1 AS BIT) ELSE CAST(0 AS BIT) END AS HasChildes FROM " + OwnerQualifier + "EasyDNNNews_CustomFieldsMultiSelect C  INNER JOIN " + OwnerQualifier + "EasyDNNNews_CustomFieldsMultiSelectLoc CF ON C.FieldElementID = CF.FieldElementID WHERE CF.LocaleCode = @LocaleCode AND C.CustomFieldID = @CustomFieldID ORDER BY C.CustomFieldID, C.FEParentID, C.Position, C.FieldElementID";
            }
            #endregion

            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand comm = new SqlCommand(@strSelect, conn))
                {
                    comm.Parameters.Add("@CustomFieldID", SqlDbType.Int).Value = CustomFieldID;
                    // The parameter is added only for the localized query, because that is the
                    // only query text that references it.
                    if (!String.IsNullOrEmpty(LocaleCode))
                    {
                        comm.Parameters.Add("@LocaleCode", SqlDbType.NVarChar, 20).Value = LocaleCode;
                    }

                    using (SqlDataReader reader = comm.ExecuteReader(CommandBehavior.SingleResult))
                    {
                        // When there are no rows the loop is skipped and an empty list is
                        // returned, never null.
                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                CFMultiElementInfo mm = new CFMultiElementInfo();
                                mm.FieldElementID = (int)reader["FieldElementID"];
                                mm.CustomFieldID = (int)reader["CustomFieldID"];
                                // Root elements have a NULL FEParentID, so the property is left
                                // unassigned for them. In SQL Server's ascending ORDER BY, these
                                // NULL parents sort ahead of numbered ones.
                                if (reader["FEParentID"] != DBNull.Value)
                                {
                                    mm.FEParentID = (int)reader["FEParentID"];
                                }
                                mm.Text = reader["Text"].ToString();
                                mm.Position = (int)reader["Position"];
                                mm.DefSelected = (bool)reader["DefSelected"];
                                mm.HasChildes = (bool)reader["HasChildes"];

                                tmpArr.Add(mm);
                            }
                        }
                    }
                }
            }

            return tmpArr;
        }

        /// <summary>
        /// Lists every translated element of the field, whether or not the article uses it.
        /// HasChildes is narrowed to children that have a translation in the locale and also a
        /// value row for the given article.
        /// </summary>
        public static List<CFMultiElementInfo> GetMultiControlsElementsLocEditArticlesWithValue(int articleId, int customFieldId, string localeCode)
        {
            List<CFMultiElementInfo> tmpArr = new List<CFMultiElementInfo>();
            String OwnerQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand comm = new SqlCommand(@"SELECT C.FieldElementID, C.CustomFieldID, C.FEParentID, CF.CFText as Text, C.Position, C.DefSelected, CASE WHEN (EXISTS(SELECT NULL FROM " + OwnerQualifier + "EasyDNNNews_CustomFieldsMultiSelect TT INNER JOIN " + OwnerQualifier + "EasyDNNNews_CustomFieldsMultiSelectLoc TTT on TT.FieldElementID = TTT.FieldElementID INNER JOIN " + OwnerQualifier + "EasyDNNNews_CFMultiSelectValues ON TT.FieldElementID = " + OwnerQualifier + "EasyDNNNews_CFMultiSelectValues.FieldElementID WHERE TT.FEParentID=C.FieldElementID AND TTT.LocaleCode = @LocaleCode AND " + OwnerQualifier + "EasyDNNNews_CFMultiSelectValues.ArticleID = @ArticleID )) THEN CAST(1 AS BIT) ELSE CAST(0 AS BIT) END AS HasChildes  FROM " + OwnerQualifier + "EasyDNNNews_CustomFieldsMultiSelect C  INNER JOIN " + OwnerQualifier + "EasyDNNNews_CustomFieldsMultiSelectLoc CF ON C.FieldElementID = CF.FieldElementID WHERE CF.LocaleCode = @LocaleCode AND C.CustomFieldID = @CustomFieldID ORDER BY C.CustomFieldID, C.FEParentID, C.Position, C.FieldElementID", conn))
                {
                    comm.Parameters.Add("@CustomFieldID", SqlDbType.Int).Value = customFieldId;
                    comm.Parameters.Add("@ArticleID", SqlDbType.Int).Value = articleId;
                    // An empty locale is sent as NULL. Under SQL Server's default ANSI_NULLS
                    // setting, the equality filter on LocaleCode then matches no row, so the
                    // result is an empty list.
                    comm.Parameters.Add("@LocaleCode", SqlDbType.NVarChar, 20).Value = (String.IsNullOrEmpty(localeCode)) ? (object)DBNull.Value : localeCode;

                    using (SqlDataReader reader = comm.ExecuteReader(CommandBehavior.SingleResult))
                    {
                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                // FEParentID maps a database NULL to a null int?, the same outcome
                                // as the if-check used in the other readers.
                                tmpArr.Add(new CFMultiElementInfo()
                                {
                                    FieldElementID = (int)reader["FieldElementID"],
                                    CustomFieldID = (int)reader["CustomFieldID"],
                                    FEParentID = (reader["FEParentID"] == DBNull.Value) ? (int?)null : (int)reader["FEParentID"],
                                    Text = reader["Text"].ToString(),
                                    Position = (int)reader["Position"],
                                    DefSelected = (bool)reader["DefSelected"],
                                    HasChildes = (bool)reader["HasChildes"]
                                });
                            }
                        }
                    }

                }
            }

            return tmpArr;
        }

        /// <summary>
        /// Narrows the query above to the direct children of one parent element. HasChildes again
        /// counts only translated children that have a value row for the article.
        /// </summary>
        public static List<CFMultiElementInfo> GetMultiControlsElementsLocEditArticlesWithValuesByParentElementID(int ArticleID, int CustomFieldID, string LocaleCode, int ParentElementID)
        {
            List<CFMultiElementInfo> tmpArr = new List<CFMultiElementInfo>();

            String OwnerQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand comm = new SqlCommand(@"SELECT C.FieldElementID, C.CustomFieldID, C.FEParentID, CF.CFText as Text, C.Position, C.DefSelected, CASE WHEN (EXISTS(SELECT NULL FROM " + OwnerQualifier + "EasyDNNNews_CustomFieldsMultiSelect TT INNER JOIN " + OwnerQualifier + "EasyDNNNews_CustomFieldsMultiSelectLoc TTT on TT.FieldElementID = TTT.FieldElementID INNER JOIN " + OwnerQualifier + "EasyDNNNews_CFMultiSelectValues ON TT.FieldElementID = " + OwnerQualifier + "EasyDNNNews_CFMultiSelectValues.FieldElementID  WHERE TT.FEParentID=C.FieldElementID AND TTT.LocaleCode = @LocaleCode AND " + OwnerQualifier + "EasyDNNNews_CFMultiSelectValues.ArticleID = @ArticleID )) THEN CAST(1 AS BIT) ELSE CAST(0 AS BIT) END AS HasChildes  FROM " + OwnerQualifier + "EasyDNNNews_CustomFieldsMultiSelect C  INNER JOIN " + OwnerQualifier + "EasyDNNNews_CustomFieldsMultiSelectLoc CF ON C.FieldElementID = CF.FieldElementID WHERE CF.LocaleCode = @LocaleCode AND C.CustomFieldID = @CustomFieldID AND C.FEParentID = @ParentElementID ORDER BY C.CustomFieldID, C.FEParentID, C.Position, C.FieldElementID", conn))
                {
                    comm.Parameters.Add("@CustomFieldID", SqlDbType.Int).Value = CustomFieldID;
                    comm.Parameters.Add("@ArticleID", SqlDbType.Int).Value = ArticleID;
                    comm.Parameters.Add("@ParentElementID", SqlDbType.Int).Value = ParentElementID;
                    // This is the same null-for-empty handling as the ternary form used in the
                    // neighbouring readers.
                    if (string.IsNullOrEmpty(LocaleCode))
                        comm.Parameters.Add("@LocaleCode", SqlDbType.NVarChar, 20).Value = DBNull.Value;
                    else
                        comm.Parameters.Add("@LocaleCode", SqlDbType.NVarChar, 20).Value = LocaleCode;

                    using (SqlDataReader reader = comm.ExecuteReader(CommandBehavior.SingleResult))
                    {
                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                CFMultiElementInfo mm = new CFMultiElementInfo();
                                mm.FieldElementID = (int)reader["FieldElementID"];
                                mm.CustomFieldID = (int)reader["CustomFieldID"];
                                if (reader["FEParentID"] != DBNull.Value)
                                {
                                    mm.FEParentID = (int)reader["FEParentID"];
                                }
                                mm.Text = reader["Text"].ToString();
                                mm.Position = (int)reader["Position"];
                                mm.DefSelected = (bool)reader["DefSelected"];
                                mm.HasChildes = (bool)reader["HasChildes"];

                                tmpArr.Add(mm);
                            }
                        }
                    }
                }
            }

            return tmpArr;
        }

        /// <summary>
        /// Works like the single-parent version, but accepts a comma-separated list of parent IDs,
        /// so the children of several parents come back in one query, grouped by FEParentID.
        /// </summary>
        public static List<CFMultiElementInfo> GetMultiControlsElementsLocEditArticlesWithValuesByParentElementIDList(int articleId, int customFieldId, string localeCode, string parentElementIds)
        {
            List<CFMultiElementInfo> tmpArr = new List<CFMultiElementInfo>();

            String OwnerQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                // The list is split inside SQL by turning it into XML. For example, "5,9" becomes
                // <M>5</M><M>9</M>, the nodes yield '5' and '9', and FEParentID is compared
                // against those values. Any character that would break the XML cast makes the
                // query fail.
                using (SqlCommand comm = new SqlCommand(@"SELECT C.FieldElementID, C.CustomFieldID, C.FEParentID, CF.CFText as Text, C.Position, C.DefSelected, CASE WHEN EXISTS (SELECT NULL FROM " + OwnerQualifier + "EasyDNNNews_CustomFieldsMultiSelect K INNER JOIN " + OwnerQualifier + "EasyDNNNews_CustomFieldsMultiSelectLoc KK ON K.FieldElementID = KK.FieldElementID INNER JOIN " + OwnerQualifier + "EasyDNNNews_CFMultiSelectValues KV ON K.FieldElementID = KV.FieldElementID WHERE K.FEParentID = C.FieldElementID AND KK.LocaleCode = @LocaleCode AND KV.ArticleID = @ArticleID ) THEN CAST(1 AS BIT) ELSE CAST(0 AS BIT) END AS HasChildes FROM " + OwnerQualifier + "EasyDNNNews_CustomFieldsMultiSelect C INNER JOIN " + OwnerQualifier + "EasyDNNNews_CustomFieldsMultiSelectLoc CF ON C.FieldElementID = CF.FieldElementID WHERE CF.LocaleCode = @LocaleCode AND C.CustomFieldID = @CustomFieldID AND C.FEParentID IN (SELECT SPLIT.a.value('.', 'VARCHAR(100)') CFElementID FROM (SELECT CAST('<M>' + REPLACE(@ListParentElementIDs,',','</M><M>') + '</M>' AS XML) AS CFElementID) AS A CROSS APPLY CFElementID.nodes('/M') AS SPLIT(a)) ORDER BY C.CustomFieldID, C.FEParentID, C.Position, C.FieldElementID", conn))
                {
                    comm.Parameters.Add("@CustomFieldID", SqlDbType.Int).Value = customFieldId;
                    comm.Parameters.Add("@ArticleID", SqlDbType.Int).Value = articleId;
                    // The list is declared as NVarChar(1000).
                    comm.Parameters.Add("@ListParentElementIDs", SqlDbType.NVarChar, 1000).Value = parentElementIds;
                    comm.Parameters.Add("@LocaleCode", SqlDbType.NVarChar, 20).Value = (String.IsNullOrEmpty(localeCode)) ? (object)DBNull.Value : localeCode;

                    using (SqlDataReader reader = comm.ExecuteReader(CommandBehavior.SingleResult))
                    {
                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                tmpArr.Add(new CFMultiElementInfo()
                                {
                                    FieldElementID = (int)reader["FieldElementID"],
                                    CustomFieldID = (int)reader["CustomFieldID"],
                                    FEParentID = (reader["FEParentID"] == DBNull.Value) ? (int?)null : (int)reader["FEParentID"],
                                    Text = reader["Text"].ToString(),
                                    Position = (int)reader["Position"],
                                    DefSelected = (bool)reader["DefSelected"],
                                    HasChildes = (bool)reader["HasChildes"]
                                });
                            }
                        }
                    }
                }
            }

            return tmpArr;
        }

        /// <summary>
        /// Returns only the translated elements for which the article has a value row, by inner
        /// joining CFMultiSelectValues on FieldElementID. Unlike the other article readers,
        /// HasChildes here ignores the article and only checks for translated children.
        /// </summary>
        public static List<CFMultiElementInfo> GetMultiControlsElementsLocEditArticlesWithValues(int articleId, int customFieldId, string localeCode)
        {
            List<CFMultiElementInfo> tmpArr = new List<CFMultiElementInfo>();

            String OwnerQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand comm = new SqlCommand(@"SELECT C.FieldElementID, C.CustomFieldID, C.FEParentID, CF.CFText as Text, C.Position, C.DefSelected, CASE WHEN (EXISTS(SELECT NULL FROM " + OwnerQualifier + "EasyDNNNews_CustomFieldsMultiSelect TT INNER JOIN " + OwnerQualifier + "EasyDNNNews_CustomFieldsMultiSelectLoc TTT on TT.FieldElementID = TTT.FieldElementID WHERE TT.FEParentID=C.FieldElementID AND TTT.LocaleCode = @LocaleCode)) THEN CAST(1 AS BIT) ELSE CAST(0 AS BIT) END AS HasChildes  FROM " + OwnerQualifier + "EasyDNNNews_CustomFieldsMultiSelect C INNER JOIN " + OwnerQualifier + "EasyDNNNews_CustomFieldsMultiSelectLoc CF ON C.FieldElementID = CF.FieldElementID INNER JOIN " + OwnerQualifier + "EasyDNNNews_CFMultiSelectValues CZ ON C.FieldElementID=CZ.FieldElementID WHERE CF.LocaleCode = @LocaleCode AND C.CustomFieldID = @CustomFieldID AND CZ.ArticleID = @ArticleID ORDER BY C.CustomFieldID, C.FEParentID, C.Position, C.FieldElementID ", conn))
                {
                    comm.Parameters.Add("@CustomFieldID", SqlDbType.Int).Value = customFieldId;
                    comm.Parameters.Add("@ArticleID", SqlDbType.Int).Value = articleId;
                    // An empty locale becomes NULL, so under the default ANSI_NULLS setting no
                    // translated row matches and the returned list is empty.
                    comm.Parameters.Add("@LocaleCode", SqlDbType.NVarChar, 20).Value = (String.IsNullOrEmpty(localeCode)) ? (object)DBNull.Value : localeCode;

                    using (SqlDataReader reader = comm.ExecuteReader(CommandBehavior.SingleResult))
                    {
                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                tmpArr.Add(new CFMultiElementInfo()
                                {
                                    FieldElementID = (int)reader["FieldElementID"],
                                    CustomFieldID = (int)reader["CustomFieldID"],
                                    FEParentID = (reader["FEParentID"] == DBNull.Value) ? (int?)null : (int)reader["FEParentID"],
                                    Text = reader["Text"].ToString(),
                                    Position = (int)reader["Position"],
                                    DefSelected = (bool)reader["DefSelected"],
                                    HasChildes = (bool)reader["HasChildes"]
                                });
                            }
                        }
                    }
                }
            }

            return tmpArr;
        }
    }
}
