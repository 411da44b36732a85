/*
 * Reads and writes the links between a custom field and the news categories, author profiles and
 * author groups it offers, plus two lookups of the template behind a field. Each method opens its
 * own connection from QuasaRiaConnectionManager and puts the owner-and-qualifier string it returns
 * in front of every table name, so the SQL targets the configured schema. The three InsertUpdate
 * methods replace a field's whole link set in one transaction and stamp the field's type in
 * QuasaRia_CustomFields_Settings. The GetSelected methods return those links as ID strings, and
 * the other readers join the links to categories, authors or groups to build typed objects.
 * Writers log and swallow exceptions, while readers let them propagate to the caller.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Data;
using System.Data.SqlClient;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Entities.Users;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Common;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Framework.Providers;
using System.Data.SqlTypes;
using EvriRen.Modules.LanraVexNews.Categories;
using EvriRen.Modules.LanraVexNews.Authors;


namespace EvriRen.Modules.LanraVexNews.CustomFields
{
    public static partial class CustomFieldsDB
    {

        #region News Categories

        /// <summary>
        /// Replaces every category linked to a field with the IDs in CategoryList, a
        /// semicolon-separated string, and sets the field's type to NEWSCATEGORIES. The delete,
        /// insert and update run as one batch inside one transaction. Because the old links are
        /// deleted first, repeating a call with the same list leaves the same rows rather than
        /// adding more.
        /// </summary>
        public static void InsertUpdateSearchCustomFieldNewsCategories(int CustomFieldID, string CategoryList)
        {
            // Any failure, from opening the connection to the commit, is logged through
            // DataAccess.LogException and not rethrown. Callers therefore cannot tell from the
            // call whether the save took effect.
            try
            {
                // Every table name in the batch is prefixed with this owner string, so it is
                // fetched once and reused.
                string owner = QuasaRiaConnectionManager.GetOwnerAndQualifier();
                using (SqlConnection con = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // Each item that dbo.SplitString yields for the list, split on ';', becomes
                    // one (CustomFieldID, CategoryID) row. For example, for field 12 and the list
                    // '4;9', if SplitString returns the items 4 and 9, the rows (12, 4) and (12,
                    // 9) are written.
                    SqlCommand cmd = new SqlCommand("DELETE FROM " + owner + "QuasaRia_CustomFields_NewsCategories WHERE CustomFieldID = @CustomFieldID; INSERT INTO " + owner +
                                                    "QuasaRia_CustomFields_NewsCategories (CustomFieldID, CategoryID) SELECT @CustomFieldID, items FROM dbo.SplitString(@CategoryList, ';'); UPDATE " + owner + 
                                                    "QuasaRia_CustomFields_Settings SET CustomFieldType='NEWSCATEGORIES' WHERE CustomFieldID = @CustomFieldID;", con);
                    try
                    {
                        cmd.Parameters.Add("@CustomFieldID", SqlDbType.Int).Value = CustomFieldID;
                        // Size -1 makes the parameter NVARCHAR(MAX), so a long list is not
                        // truncated.
                        cmd.Parameters.Add("@CategoryList", SqlDbType.NVarChar, -1).Value = CategoryList;
                        // A SqlCommand on a connection with a pending local transaction must carry
                        // that transaction, so it is assigned before execution. BeginTransaction
                        // also requires the connection to be open at this point.
                        cmd.Transaction = con.BeginTransaction();
                        cmd.ExecuteNonQuery();
                        // If ExecuteNonQuery throws, Commit is skipped. The uncommitted
                        // transaction is then rolled back when the connection is disposed, so a
                        // failed insert does not leave the field with its old links deleted.
                        cmd.Transaction.Commit();
                    }
                    finally
                    {
                        // cmd is not in a using block, so this finally disposes it whether or not
                        // execution threw.
                        if (cmd != null) cmd.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs under a label naming this method, with the current portal's settings; the
                // exception goes no further.
                DataAccess.LogException(ex, "NEWS DB CustomFields InsertUpdateSearchCustomFieldNewsCategories", 1, PortalController.GetCurrentPortalSettings());
            }
        }

        /// <summary>
        /// Returns each CategoryID linked to the field as a string, in whatever order the database
        /// yields them, since the query has no ORDER BY. A field with no links gives an empty list,
        /// never null, and database exceptions reach the caller.
        /// </summary>
        public static List<string> GetSelectedCategories(int CustomFieldID)
        {
            List<string> ret = new List<string>();
            using (SqlConnection con = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand cmd = new SqlCommand(
                    "SELECT CategoryID FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + 
                    "QuasaRia_CustomFields_NewsCategories WHERE CustomFieldID = @CustomFieldID", con))
                {
                    cmd.Parameters.Add("@CustomFieldID", SqlDbType.Int).Value = CustomFieldID;
                    // SingleResult tells the provider that only one result set is expected.
                    using (SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.SingleResult))
                    {
                        if (dr.HasRows)
                        {
                            while (dr.Read())
                            {
                                // The integer ID is turned into its text form, so CategoryID 7 is
                                // added as "7".
                                ret.Add(dr["CategoryID"].ToString());
                            }
                        }
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Same pattern as GetSelectedCategories, but it reads the AuthorProfileID links of the
        /// field from QuasaRia_CustomFields_NewsAuthors. It returns an empty list when the field
        /// has no author links.
        /// </summary>
        public static List<string> GetSelectedAuthors(int CustomFieldID)
        {
            List<string> ret = new List<string>();
            using (SqlConnection con = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand cmd = new SqlCommand(
                    "SELECT AuthorProfileID FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() +
                    "QuasaRia_CustomFields_NewsAuthors WHERE CustomFieldID = @CustomFieldID", con))
                {
                    cmd.Parameters.Add("@CustomFieldID", SqlDbType.Int).Value = CustomFieldID;
                    using (SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.SingleResult))
                    {
                        if (dr.HasRows)
                        {
                            while (dr.Read())
                            {
                                // AuthorProfileID 15, for example, is added as "15", without any
                                // prefix.
                                ret.Add(dr["AuthorProfileID"].ToString());
                            }
                        }
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Reads the author-group links of a field and returns them as prefixed strings. No links
        /// gives an empty list.
        /// </summary>
        public static List<string> GetSelectedGroups(int CustomFieldID)
        {
            List<string> ret = new List<string>();
            using (SqlConnection con = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand cmd = new SqlCommand(
                    "SELECT GroupID FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() +
                    "QuasaRia_CustomFields_AuthorGroups WHERE CustomFieldID = @CustomFieldID", con))
                {
                    cmd.Parameters.Add("@CustomFieldID", SqlDbType.Int).Value = CustomFieldID;
                    using (SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.SingleResult))
                    {
                        if (dr.HasRows)
                        {
                            while (dr.Read())
                            {
                                // Each ID gets a "Group-" prefix, so GroupID 5 becomes "Group-5".
                                // This keeps group entries distinguishable from the bare author
                                // IDs that GetSelectedAuthors returns.
                                ret.Add("Group-" + dr["GroupID"].ToString());
                            }
                        }
                    }
                }
            }
            return ret;
        }


        /// <summary>
        /// Loads the Category objects linked to one field in one fields template, filtered by
        /// locale and ordered for tree display. Because of the inner joins, a link is returned only
        /// if its category, the field's settings row and the template row all exist, and the
        /// settings row must belong to fieldsTemplateId. Only ID, portal, name, position, parent,
        /// level and Show come from the database.
        /// </summary>
        public static List<Category> GetCustomFieldNewsCategories(int fieldsTemplateId, int customFieldId, string localeCode)
        {
            List<Category> ret = new List<Category>();
            string owner = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            using (SqlConnection con = QuasaRiaConnectionManager.GetDBConnection())
            {
                // The locale table is LEFT JOINed, so categories without locale rows survive the
                // join with NULL locale columns. ORDER BY Level, then ParentCategoryID, then
                // Position lists all categories of one level before the next level. Siblings under
                // the same parent come together in their Position order.
                var cmd = new SqlCommand(
                    "SELECT " + owner + "QuasaRia_Categories.CategoryID, " + owner + "QuasaRia_Categories.PortalID, " + owner + "QuasaRia_Categories.CategoryName, "
                            + "" + owner + "QuasaRia_Categories.Position, " + owner + "QuasaRia_Categories.ParentCategoryID, " + owner + "QuasaRia_Categories.Level, " 
                            + "" + owner + "QuasaRia_Categories.Show FROM " + owner + "QuasaRia_CustomFields_Settings "
                            + "INNER JOIN " + owner + "QuasaRia_CustomFields_NewsCategories ON " + owner + "QuasaRia_CustomFields_NewsCategories.CustomFieldID = " + owner + "QuasaRia_CustomFields_Settings.CustomFieldID "
                            + "INNER JOIN " + owner + "QuasaRia_Categories ON " + owner + "QuasaRia_Categories.CategoryID = " + owner + "QuasaRia_CustomFields_NewsCategories.CategoryID "
                            + "INNER JOIN " + owner + "QuasaRia_CustomFields_Templates ON " + owner + "QuasaRia_CustomFields_Templates.FieldsTemplateID = " + owner + "QuasaRia_CustomFields_Settings.FieldsTemplateID "
                            + "LEFT JOIN " + owner + "QuasaRia_Categories_Locale ON " + owner + "QuasaRia_Categories_Locale.CategoryID = " + owner + "QuasaRia_Categories.CategoryID "
                            + "WHERE " + owner + "QuasaRia_CustomFields_Settings.FieldsTemplateID = @FieldsTemplateID AND " + owner + "QuasaRia_CustomFields_Settings.CustomFieldID = @CustomFieldID AND " +
                                "((NEP_LocaleCode IS NULL AND NP_LocaleCode IS NULL) OR (NEP_LocaleCode = @LocaleCode AND (NP_LocaleCode IS NULL OR NP_LocaleCode = @LocaleCode))) " + 
                            "ORDER BY " + owner + "QuasaRia_Categories.Level, " + owner + "QuasaRia_Categories.ParentCategoryID, " + owner + "QuasaRia_Categories.Position", con);
                try
                {
                    cmd.Parameters.Add("@FieldsTemplateID", SqlDbType.Int).Value = fieldsTemplateId;
                    cmd.Parameters.Add("@CustomFieldID", SqlDbType.Int).Value = customFieldId;
                    // A null or empty localeCode is sent as DB NULL. Because a comparison with
                    // NULL is never true in SQL, only rows whose two locale columns are both NULL
                    // pass the filter. A code such as "en-US" also admits rows localized to that
                    // code.
                    cmd.Parameters.Add("@LocaleCode", SqlDbType.NVarChar, 20).Value = !string.IsNullOrEmpty(localeCode) ? localeCode : (object)DBNull.Value;
                    using (SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.SingleResult))
                    {
                        if (dr.HasRows)
                        {
                            while (dr.Read())
                            {
                                Category newCategory = new Category();
                                // These direct casts require non-NULL integer columns. A NULL in
                                // any of them throws InvalidCastException and aborts the whole
                                // read, so no partial list is returned.
                                newCategory.CategoryID = (int)dr["CategoryID"];
                                newCategory.PortalID = (int)dr["PortalID"];
                                newCategory.CategoryName = dr["CategoryName"].ToString();
                                newCategory.Position = (int)dr["Position"];
                                newCategory.ParentCategoryID = (int)dr["ParentCategoryID"];
                                newCategory.Level = (int)dr["Level"];

                                // The query does not select these fields, so they get empty
                                // strings and zeros rather than being left unset.
                                newCategory.CategoryURL = string.Empty;
                                newCategory.CategoryImage = string.Empty;
                                newCategory.CategoryText = string.Empty;
                                // Show must be a non-NULL bit column for this cast to succeed.
                                newCategory.Show = (bool)dr["Show"];
                                newCategory.NewsModuleID = 0;
                                newCategory.TabID = 0;
                                newCategory.Count = 0;
                                ret.Add(newCategory);
                            }
                        }
                    }
                }
                finally
                {
                    // Disposes the command even when ExecuteReader or a cast throws; the
                    // connection is closed by its using block.
                    if (cmd != null) cmd.Dispose();
                }
            }
            return ret;
        }

        
        /// <summary>
        /// Builds a portal's candidate categories for a field, each carrying any saved link to that
        /// field. The three SELECTs cover, first, the module's categories the user may view, then
        /// syndicated categories from any module in the portal that allows syndication, and last
        /// the module's categories the user may edit. UNION merges the three and drops duplicate
        /// rows, so a category that is both viewable and editable appears once. The result is then
        /// LEFT JOINed to the field's saved links, so categories the field has not selected are
        /// still returned.
        /// </summary>
        public static List<Category> GetCustomFieldNewsCategories_NE_KORISTITI(int portalId, int moduleId, int userId, int customFieldId, string localeCode, bool isAdminOrSuperUser, bool checkPermissions)
        {
            List<Category> ret = new List<Category>();
            string owner = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            using (SqlConnection con = QuasaRiaConnectionManager.GetDBConnection())
            {
                // When checkPermissions is false, the view test is skipped. When
                // isAdminOrSuperUser is true, the edit test is skipped. A ViewPermissions or
                // EditPermissions value of '-1' passes its test for any user. Rows are ordered by
                // level, parent and position, as in GetCustomFieldNewsCategories.
                var cmd = new SqlCommand(
                    "SELECT (CASE WHEN " + owner + "QuasaRia_CustomFields_NewsCategories.CategoryID IS NOT NULL THEN " + owner + "QuasaRia_CustomFields_NewsCategories.CategoryID " + 
                        " ELSE ParentCategoryID END), * FROM (SELECT " + owner + "QuasaRia_Categories.CategoryID, " + owner + "QuasaRia_Categories.PortalID, " + owner + "QuasaRia_Categories.CategoryName, "
                            + "" + owner + "QuasaRia_Categories.Position, " + owner + "QuasaRia_Categories.ParentCategoryID, " + owner + "QuasaRia_Categories.Level, " 
                            + "" + owner + "QuasaRia_Categories.Show FROM " + owner + "QuasaRia_Categories "
                            + "LEFT JOIN " + owner + "QuasaRia_Categories_Locale ON " + owner + "QuasaRia_Categories_Locale.CategoryID = " + owner + "QuasaRia_Categories.CategoryID "
                            + "WHERE PortalID = @PortalID AND QuasaRia_Categories.ModuleID = @ModuleID AND (@CheckPermissions = 0 OR " + owner + "QuasaRia_Categories.ViewPermissions = '-1' OR " + owner + "QuasaRia_Categories.ViewPermissions IN (SELECT ''' + " + owner + "UserRoles.RoleID + ''' FROM " + owner + "UserRoles WHERE UserID = @UserID)) AND " +
                                "((NEP_LocaleCode IS NULL AND NP_LocaleCode IS NULL) OR (NEP_LocaleCode = @LocaleCode AND (NP_LocaleCode IS NULL OR NP_LocaleCode = @LocaleCode))) "
                            + "UNION " 
                            + "SELECT " + owner + "QuasaRia_Categories.CategoryID, " + owner + "QuasaRia_Categories.PortalID, " + owner + "QuasaRia_Categories.CategoryName, "
                            + "" + owner + "QuasaRia_Categories.Position, " + owner + "QuasaRia_Categories.ParentCategoryID, " + owner + "QuasaRia_Categories.Level, " 
                            + "" + owner + "QuasaRia_Categories.Show FROM " + owner + "QuasaRia_Modules "  
                            + "INNER JOIN " + owner + "QuasaRia_Categories ON " + owner + "QuasaRia_Categories.ModuleID = " + owner + "QuasaRia_Modules.ModuleID "
                            + "LEFT JOIN " + owner + "QuasaRia_Categories_Locale ON " + owner + "QuasaRia_Categories_Locale.CategoryID = " + owner + "QuasaRia_Categories.CategoryID "
                            + "WHERE CategoryType = 1 AND SyndicateCategory = 1 AND QuasaRia_Categories.PortalID = @PortalID AND AllowSyndication = 1 AND (@CheckPermissions = 0 OR ViewPermissions = '-1' OR ViewPermissions IN (SELECT ''' + " + owner + "UserRoles.RoleID + ''' FROM " + owner + "UserRoles WHERE UserID = @UserID)) AND " +
                                "((NEP_LocaleCode IS NULL AND NP_LocaleCode IS NULL) OR (NEP_LocaleCode = @LocaleCode AND (NP_LocaleCode IS NULL OR NP_LocaleCode = @LocaleCode))) " +
                            "UNION " +
                            "SELECT " + owner + "QuasaRia_Categories.CategoryID, " + owner + "QuasaRia_Categories.PortalID, " + owner + "QuasaRia_Categories.CategoryName, "
                            + "" + owner + "QuasaRia_Categories.Position, " + owner + "QuasaRia_Categories.ParentCategoryID, " + owner + "QuasaRia_Categories.Level, " 
                            + "" + owner + "QuasaRia_Categories.Show FROM " + owner + "QuasaRia_Categories "
                            + "LEFT JOIN " + owner + "QuasaRia_Categories_Locale ON " + owner + "QuasaRia_Categories_Locale.CategoryID = " + owner + "QuasaRia_Categories.CategoryID "
                            + "WHERE PortalID = @PortalID AND QuasaRia_Categories.ModuleID = @ModuleID AND (@IsAdminOrSuperUser = 1 OR " + owner + "QuasaRia_Categories.EditPermissions = '-1' OR " + owner + "QuasaRia_Categories.EditPermissions IN (SELECT ''' + " + owner + "UserRoles.RoleID + ''' FROM " + owner + "UserRoles WHERE UserID = @UserID)) AND " +
                                "((NEP_LocaleCode IS NULL AND NP_LocaleCode IS NULL) OR (NEP_LocaleCode = @LocaleCode AND (NP_LocaleCode IS NULL OR NP_LocaleCode = @LocaleCode))) "
                            + ") AS Categories2 "
                        + "LEFT JOIN " + owner + "QuasaRia_CustomFields_NewsCategories ON " + owner + "QuasaRia_CustomFields_NewsCategories.CustomFieldID = @CustomFieldID "
                        + "AND " + owner + "QuasaRia_CustomFields_NewsCategories.CategoryID = Categories2.CategoryID "
                        + "ORDER BY Level, ParentCategoryID, Position", con);
                try
                {
                    cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = portalId;
                    cmd.Parameters.Add("@ModuleID", SqlDbType.Int).Value = moduleId;
                    cmd.Parameters.Add("@UserID", SqlDbType.Int).Value = userId;
                    cmd.Parameters.Add("@CustomFieldID", SqlDbType.Int).Value = customFieldId;
                    // The same NULL rule as in GetCustomFieldNewsCategories applies: with no
                    // localeCode, only rows whose locale columns are both NULL are returned.
                    cmd.Parameters.Add("@LocaleCode", SqlDbType.NVarChar, 20).Value = !string.IsNullOrEmpty(localeCode) ? localeCode : (object)DBNull.Value;
                    // The two flags are sent as bits, so true and false become 1 and 0 for the
                    // comparisons in the SQL.
                    cmd.Parameters.Add("@IsAdminOrSuperUser", SqlDbType.Bit).Value = isAdminOrSuperUser;
                    cmd.Parameters.Add("@CheckPermissions", SqlDbType.Bit).Value = checkPermissions;
                    using (SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.SingleResult))
                    {
                        if (dr.HasRows)
                        {
                            while (dr.Read())
                            {
                                Category newCategory = new Category();
                                newCategory.CategoryID = (int)dr["CategoryID"];
                                // PortalID is taken from the argument instead of the row. Every
                                // branch of the union filters on @PortalID, so the two values
                                // agree.
                                newCategory.PortalID = portalId;
                                newCategory.CategoryName = dr["CategoryName"].ToString();
                                newCategory.Position = (int)dr["Position"];
                                newCategory.ParentCategoryID = (int)dr["ParentCategoryID"];
                                newCategory.Level = (int)dr["Level"];

                                newCategory.CategoryURL = string.Empty;
                                newCategory.CategoryImage = string.Empty;
                                newCategory.CategoryText = string.Empty;
                                // As in GetCustomFieldNewsCategories, only the selected columns
                                // are filled, and the rest are set to empty strings or zero.
                                newCategory.Show = (bool)dr["Show"];
                                newCategory.NewsModuleID = 0;
                                newCategory.TabID = 0;
                                newCategory.Count = 0;
                                ret.Add(newCategory);
                            }
                        }
                    }
                }
                finally
                {
                    if (cmd != null) cmd.Dispose();
                }
            }
            return ret;
        }

        #endregion



        #region  News Authors & Groups
        /// <summary>
        /// Loads the authors and author groups selected for one field in one template with a single
        /// batch of two SELECTs, read in order. Author rows need a matching QuasaRia_AuthorProfiles
        /// row, and group rows need a matching QuasaRia_AuthorGroups row. Both sets are limited to
        /// the given template and field, so a wrong template ID yields two empty lists.
        /// </summary>
        public static AuthorsAndGroups GetCustomFieldNewsAuthorsAndGroups(int CustomFieldID, int FieldsTemplateID)
        {
            AuthorsAndGroups ret = new AuthorsAndGroups();
            string owner = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            using (SqlConnection con = QuasaRiaConnectionManager.GetDBConnection())
            {
                var cmd = new SqlCommand(
                    "SELECT " + owner + "QuasaRia_CustomFields_NewsAuthors.AuthorProfileID AS AuthorProfileID, NEP_DisplayName, NEP_GroupID AS GroupID FROM " + owner + "QuasaRia_CustomFields_Settings "
                            + "INNER JOIN " + owner + "QuasaRia_CustomFields_NewsAuthors ON " + owner + "QuasaRia_CustomFields_NewsAuthors.CustomFieldID = " + owner + "QuasaRia_CustomFields_Settings.CustomFieldID "
                            + "INNER JOIN " + owner + "QuasaRia_AuthorProfiles ON " + owner + "QuasaRia_AuthorProfiles.AuthorProfileID = " + owner + "QuasaRia_CustomFields_NewsAuthors.AuthorProfileID "
                            + "INNER JOIN " + owner + "QuasaRia_CustomFields_Templates ON " + owner + "QuasaRia_CustomFields_Templates.FieldsTemplateID = " + owner + "QuasaRia_CustomFields_Settings.FieldsTemplateID "
                            + "WHERE " + owner + "QuasaRia_CustomFields_Settings.FieldsTemplateID = @FieldsTemplateID AND " + owner + "QuasaRia_CustomFields_Settings.CustomFieldID = @CustomFieldID; "
                    + "SELECT " + owner + "QuasaRia_CustomFields_AuthorGroups.GroupID, GroupName FROM " + owner + "QuasaRia_CustomFields_Settings "
                            + "INNER JOIN " + owner + "QuasaRia_CustomFields_AuthorGroups ON " + owner + "QuasaRia_CustomFields_AuthorGroups.CustomFieldID = " + owner + "QuasaRia_CustomFields_Settings.CustomFieldID "
                            + "INNER JOIN " + owner + "QuasaRia_AuthorGroups ON " + owner + "QuasaRia_AuthorGroups.GroupID = " + owner + "QuasaRia_CustomFields_AuthorGroups.GroupID "
                            + "INNER JOIN " + owner + "QuasaRia_CustomFields_Templates ON " + owner + "QuasaRia_CustomFields_Templates.FieldsTemplateID = " + owner + "QuasaRia_CustomFields_Settings.FieldsTemplateID "
                            + "WHERE " + owner + "QuasaRia_CustomFields_Settings.FieldsTemplateID = @FieldsTemplateID AND " + owner + "QuasaRia_CustomFields_Settings.CustomFieldID = @CustomFieldID; "
                    + "", con);
                try
                {
                    cmd.Parameters.Add("@CustomFieldID", SqlDbType.Int).Value = CustomFieldID;
                    cmd.Parameters.Add("@FieldsTemplateID", SqlDbType.Int).Value = FieldsTemplateID;
                    // SingleResult is not used here because the batch returns two result sets, and
                    // the second is reached with NextResult.
                    using (SqlDataReader dr = cmd.ExecuteReader())
                    {
                        if (dr.HasRows)
                        {
                            while (dr.Read())
                            {
                                Author newAuthor = new Author();
                                newAuthor.AuthorProfileID = (int)dr["AuthorProfileID"];
                                newAuthor.DisplayName = dr["NEP_DisplayName"].ToString();
                                // NEP_GroupID can be NULL for an author with no group. The author
                                // is still added, with GroupID left at the Author default.
                                if (dr["GroupID"] != DBNull.Value)
                                    newAuthor.GroupID = (int)dr["GroupID"];
                                ret.authorList.Add(newAuthor);
                            }
                        }

                        // Moves from the author set to the group set. This must come after the
                        // author loop, and it still works when the author set was empty, because
                        // the batch always returns both sets.
                        dr.NextResult();
                        if (dr.HasRows)
                        {
                            while (dr.Read())
                            {
                                AuthorGroup newGroup = new AuthorGroup();
                                // GroupID is cast directly; the inner join guarantees a matching
                                // group row, but a NULL value would still throw.
                                newGroup.GroupID = (int)dr["GroupID"];
                                newGroup.GroupName = dr["GroupName"].ToString();
                                ret.authorGroupList.Add(newGroup);
                            }
                        }
                    }
                }
                finally
                {
                    if (cmd != null) cmd.Dispose();
                }
            }
            return ret;
        }


        /// <summary>
        /// Replaces a field's author links with the AuthorProfileIDs in AuthorsList, a
        /// semicolon-separated string, and sets the field's type to NEWSSELECTEDAUTHORS. It follows
        /// the same delete, insert, update and commit sequence as the category version. Failures
        /// are logged and not rethrown.
        /// </summary>
        public static void InsertUpdateSearchCustomFieldNewsAuthors(int CustomFieldID, string AuthorsList)
        {
            try
            {
                string owner = QuasaRiaConnectionManager.GetOwnerAndQualifier();
                using (SqlConnection con = QuasaRiaConnectionManager.GetDBConnection())
                {
                    SqlCommand cmd = new SqlCommand("DELETE FROM " + owner + "QuasaRia_CustomFields_NewsAuthors WHERE CustomFieldID = @CustomFieldID; INSERT INTO " + owner +
                                                    "QuasaRia_CustomFields_NewsAuthors (CustomFieldID, AuthorProfileID) SELECT @CustomFieldID, items FROM dbo.SplitString(@CategoryList, ';'); " +
                                                    "UPDATE " + owner + "QuasaRia_CustomFields_Settings SET CustomFieldType='NEWSSELECTEDAUTHORS' WHERE CustomFieldID = @CustomFieldID;", con);
                    try
                    {
                        cmd.Parameters.Add("@CustomFieldID", SqlDbType.Int).Value = CustomFieldID;
                        // The author list is bound to the parameter named @CategoryList, the name
                        // the SQL text above uses.
                        cmd.Parameters.Add("@CategoryList", SqlDbType.NVarChar, -1).Value = AuthorsList;
                        // The delete, insert and type update commit together. An exception before
                        // Commit leaves the transaction uncommitted, and it is rolled back when
                        // the connection is disposed.
                        cmd.Transaction = con.BeginTransaction();
                        cmd.ExecuteNonQuery();
                        cmd.Transaction.Commit();
                    }
                    finally
                    {
                        if (cmd != null) cmd.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, "NEWS DB CustomFields InsertUpdateSearchCustomFieldNewsAuthors", 1, PortalController.GetCurrentPortalSettings());
            }
        }

        /// <summary>
        /// Replaces a field's author-group links with the GroupIDs in AuthorGroupsList and sets the
        /// field's type to NEWSSELECTEDGROUPS, using the same transactional batch as the other two
        /// writers. The items are stored as bare GroupIDs; the "Group-" prefix appears only in what
        /// GetSelectedGroups builds on read.
        /// </summary>
        public static void InsertUpdateSearchCustomFieldNewsAuthorGroups(int CustomFieldID, string AuthorGroupsList)
        {
            try
            {
                string owner = QuasaRiaConnectionManager.GetOwnerAndQualifier();
                using (SqlConnection con = QuasaRiaConnectionManager.GetDBConnection())
                {
                    SqlCommand cmd = new SqlCommand("DELETE FROM " + owner + "QuasaRia_CustomFields_AuthorGroups WHERE CustomFieldID = @CustomFieldID; INSERT INTO " + owner +
                                                    "QuasaRia_CustomFields_AuthorGroups (CustomFieldID, GroupID) SELECT @CustomFieldID, items FROM dbo.SplitString(@CategoryList, ';'); " +
                                                    "UPDATE " + owner + "QuasaRia_CustomFields_Settings SET CustomFieldType='NEWSSELECTEDGROUPS' WHERE CustomFieldID = @CustomFieldID;", con);
                    try
                    {
                        cmd.Parameters.Add("@CustomFieldID", SqlDbType.Int).Value = CustomFieldID;
                        cmd.Parameters.Add("@CategoryList", SqlDbType.NVarChar, -1).Value = AuthorGroupsList;
                        // All three statements share this transaction, so the field never ends up
                        // with its links cleared but its type not updated.
                        cmd.Transaction = con.BeginTransaction();
                        cmd.ExecuteNonQuery();
                        cmd.Transaction.Commit();
                    }
                    finally
                    {
                        if (cmd != null) cmd.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                // As in the other writers, the exception is logged and swallowed.
                DataAccess.LogException(ex, "NEWS DB CustomFields InsertUpdateSearchCustomFieldNewsAuthorGroups", 1, PortalController.GetCurrentPortalSettings());
            }
        }
        #endregion


        #region Custom Fields //Search

        /// <summary>
        /// Returns the template ID and its effective date for a field, in a DataSet table named
        /// "tblCustomFields". The inner join drops fields whose template has no matching
        /// QuasaRia_Templates row.
        /// </summary>
        public static DataSet GetParentCustomFieldsByChildeCFID(int CustomFieldID)
        {
            DataSet ret = new DataSet();
            string owner = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            using (SqlConnection con = QuasaRiaConnectionManager.GetDBConnection())
            {
                // TemplateDate is ModifiedDate when it differs from AddedDate, otherwise
                // AddedDate. If ModifiedDate is NULL, the comparison is not true, so AddedDate is
                // used. This gives the latest known change date of the template.
                var cmd = new SqlCommand(
                    "SELECT " + owner + "QuasaRia_CustomFields_Settings.FieldsTemplateID, (CASE WHEN " + owner + "QuasaRia_CustomFields_Templates.AddedDate <> " + owner + "QuasaRia_CustomFields_Templates.ModifiedDate THEN " + owner + "QuasaRia_CustomFields_Templates.ModifiedDate ELSE " + owner + "QuasaRia_CustomFields_Templates.AddedDate END) AS TemplateDate " + 
                        "FROM " + owner + "QuasaRia_CustomFields_Settings " +
                        "INNER JOIN " + owner + "QuasaRia_CustomFields_Templates ON " + owner + "QuasaRia_CustomFields_Templates.FieldsTemplateID = " + owner + "QuasaRia_CustomFields_Settings.FieldsTemplateID " +
                        "INNER JOIN " + owner + "QuasaRia_Templates ON " + owner + "QuasaRia_Templates.TemplateID = " + owner + "QuasaRia_CustomFields_Templates.TemplateID " + 
                    "WHERE CustomFieldID = @CustomFieldID", con);
                try
                {
                    cmd.Parameters.Add("@CustomFieldID", SqlDbType.Int).Value = CustomFieldID;
                    // Fill puts the rows into a table named "tblCustomFields" inside the DataSet.
                    // A field with no matching template gives that table with zero rows.
                    using (var sqlAdapter = new SqlDataAdapter(cmd)) sqlAdapter.Fill(ret, "tblCustomFields");
                }
                finally
                {
                    // Disposes the command even if Fill throws; the connection is released by its
                    // using block.
                    if (cmd != null) cmd.Dispose();
                }
            }
            return ret;
        }

        /// <summary>
        /// Runs the same query as GetParentCustomFieldsByChildeCFID and returns the same
        /// "tblCustomFields" table shape. It holds the field's FieldsTemplateID and the template's
        /// effective date, and a field without a matching QuasaRia_Templates row yields no rows.
        /// </summary>
        public static DataSet GetCustomFieldsElementsByParentCF(int CustomFieldID)
        {
            DataSet ret = new DataSet();
            string owner = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            using (SqlConnection con = QuasaRiaConnectionManager.GetDBConnection())
            {
                // The CASE picks ModifiedDate only when it differs from AddedDate. When the two
                // dates are equal or ModifiedDate is NULL, AddedDate is returned as TemplateDate.
                var cmd = new SqlCommand(
                    "SELECT " + owner + "QuasaRia_CustomFields_Settings.FieldsTemplateID, (CASE WHEN " + owner + "QuasaRia_CustomFields_Templates.AddedDate <> " + owner + "QuasaRia_CustomFields_Templates.ModifiedDate THEN " + owner + "QuasaRia_CustomFields_Templates.ModifiedDate ELSE " + owner + "QuasaRia_CustomFields_Templates.AddedDate END) AS TemplateDate " +
                        "FROM " + owner + "QuasaRia_CustomFields_Settings " +
                        "INNER JOIN " + owner + "QuasaRia_CustomFields_Templates ON " + owner + "QuasaRia_CustomFields_Templates.FieldsTemplateID = " + owner + "QuasaRia_CustomFields_Settings.FieldsTemplateID " +
                        "INNER JOIN " + owner + "QuasaRia_Templates ON " + owner + "QuasaRia_Templates.TemplateID = " + owner + "QuasaRia_CustomFields_Templates.TemplateID " +
                    "WHERE CustomFieldID = @CustomFieldID", con);
                try
                {
                    cmd.Parameters.Add("@CustomFieldID", SqlDbType.Int).Value = CustomFieldID;
                    // The adapter runs the command and loads its rows into the table named
                    // "tblCustomFields"; the DataSet is returned even when it has no rows.
                    using (var sqlAdapter = new SqlDataAdapter(cmd)) sqlAdapter.Fill(ret, "tblCustomFields");
                }
                finally
                {
                    if (cmd != null) cmd.Dispose();
                }
            }
            return ret;
        }

        #endregion
    }
}
