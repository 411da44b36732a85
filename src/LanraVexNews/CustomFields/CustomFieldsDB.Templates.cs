/*
 * Reads and writes custom field templates and their field definitions in SQL Server tables, as
 * static methods of a partial data-access class. Every method gets its own connection from
 * QuasaRiaConnectionManager and prefixes each table name with GetOwnerAndQualifier, binding ids
 * and text through typed parameters. Only the insert and the update catch exceptions: they log
 * them through DataAccess.LogException and return a default number, while every reader lets
 * exceptions reach its caller. Several readers take a CFTemplateType that picks a query filtering
 * on the Searchable, addEdit or newsFilter column of the joined fields, or applies no field filter
 * at all.
 */
using DotNetNuke.Entities.Portals;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI.WebControls;
using EvriRen.Modules.LanraVexNews.CustomFields;
using System.Data.SqlClient;

namespace EvriRen.Modules.LanraVexNews.CustomFields
{
    public static partial class CustomFieldsDB
    {
        /// <summary>
        /// Inserts one template row and returns its new identity, or 0 when anything in the block
        /// throws, since the exception is logged and swallowed.
        /// </summary>
        public static int InsertCustomFieldsTemplate(CustomFieldsController.CustomFieldsTemplate cft)
        {
            int returnId = 0;

            try
            {
                // The using blocks dispose the command and connection even when ExecuteScalar
                // throws, before control reaches the catch.
                using (SqlConnection cnn = QuasaRiaConnectionManager.GetDBConnection())//important to Connect each time for each call to funcitons in this class, so as to get the correct connection string in case of sharing connections
                {
                    #region Query
                    // The INSERT and SELECT SCOPE_IDENTITY run as one batch on the same command,
                    // so the identity read is the one made by this insert and not by another
                    // session's.
                    using (SqlCommand cmd = new SqlCommand(@"INSERT INTO " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + @"LanraVexNews_CustomFieldsTemplates(
                                                    PortalID, 
                                                    Name,
                                                    Description,
                                                    CssURL,
                                                    HTMLURL
                                                    ) 
                                     VALUES (@PortalID, @Name, @Description, @CssURL,@HTMLURL); SELECT SCOPE_IDENTITY()", cnn))
                    {
                        #endregion

                        #region Parameters
                        // Parameters are matched by name, so their order here need not follow the
                        // column list; the NVarChar sizes cap each value at 250, 1000, 500 and 500
                        // characters.
                        cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = cft.PortalID;
                        cmd.Parameters.Add("@Name", SqlDbType.NVarChar, 250).Value = cft.Name;
                        cmd.Parameters.Add("@Description", SqlDbType.NVarChar, 1000).Value = cft.Description;
                        cmd.Parameters.Add("@CssURL", SqlDbType.NVarChar, 500).Value = cft.CssURL;
                        cmd.Parameters.Add("@HTMLURL", SqlDbType.NVarChar, 500).Value = cft.HTMLURL;
                        #endregion

                        // SCOPE_IDENTITY comes back as a decimal, and Convert.ToInt32 turns it
                        // into an int; for example, a new row with identity 42 makes this method
                        // return 42.
                        returnId = Convert.ToInt32(cmd.ExecuteScalar());
                    }
                }
            }
            catch (Exception ex)
            {
                // The method name is passed as text so the log entry shows where the failure came
                // from; the current portal settings are read at the time of logging.
                DataAccess.LogException(ex, "Class: CustomFieldsDB Method: InsertCustomFieldsTemplate", 1, PortalController.GetCurrentPortalSettings());
            }

            return returnId;
        }

        /// <summary>
        /// Overwrites every column of the row whose FieldsTemplateID matches cft.FieldsTemplateID,
        /// including PortalID, so the object must carry all values and not just the changed ones.
        /// </summary>
        public static int UpdateCustomFieldsTemplate(CustomFieldsController.CustomFieldsTemplate cft)
        {
            // If the block throws before the assignment from ExecuteScalar, this starting value of
            // 1 is what the caller receives.
            int returnId = 1;

            try
            {
                using (SqlConnection cnn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    #region Query
                    // The WHERE clause matches on the key alone, so an id with no row changes
                    // nothing and raises no error.
                    using (SqlCommand cmd = new SqlCommand(@"UPDATE " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + @"LanraVexNews_CustomFieldsTemplates SET 
                                                    PortalID = @PortalID, 
                                                    Name = @Name,
                                                    Description = @Description,
                                                    CssURL = @CssURL,
                                                    HTMLURL = @HTMLURL
                                                    where FieldsTemplateID = @FieldsTemplateID  ", cnn))
                    {
                        #endregion

                        #region Parameters
                        // FieldsTemplateID is bound only for the WHERE clause; the column itself
                        // is not in the SET list.
                        cmd.Parameters.Add("@FieldsTemplateID", SqlDbType.Int).Value = cft.FieldsTemplateID;
                        cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = cft.PortalID;
                        cmd.Parameters.Add("@Name", SqlDbType.NVarChar, 250).Value = cft.Name;
                        cmd.Parameters.Add("@Description", SqlDbType.NVarChar, 1000).Value = cft.Description;
                        cmd.Parameters.Add("@CssURL", SqlDbType.NVarChar, 500).Value = cft.CssURL;
                        cmd.Parameters.Add("@HTMLURL", SqlDbType.NVarChar, 500).Value = cft.HTMLURL;
                        #endregion

                        // An UPDATE produces no result set, so ExecuteScalar gives null here.
                        object result = cmd.ExecuteScalar();
                        // Convert.ToInt32 turns a null into 0, and that is the value stored in
                        // returnId.
                        returnId = Convert.ToInt32(result);
                    }
                }
            }
            catch (Exception ex)
            {
                // Logged and swallowed as in the insert, so callers learn of a failure only
                // through the returned number.
                DataAccess.LogException(ex, "Class: CustomFieldsDB Method: UpdateCustomFieldsTemplate", 1, PortalController.GetCurrentPortalSettings());
            }

            return returnId;
        }

        public static List<CfTemplateItem> GetCustomFieldTemplates(int PortalID, CFTemplateType CFTemplateType)
        {
            return GetCustomFieldTemplates(PortalID, null, CFTemplateType);
        }

        /// <summary>
        /// Lists template ids and names for a portal plus any sharing portals, filtered by the kind
        /// of field the caller wants.
        /// </summary>
        public static List<CfTemplateItem> GetCustomFieldTemplates(int PortalID, List<int> SharingPortalList, CFTemplateType CFTemplateType)
        {
            // The sharing portal ids are joined with commas and placed into each SQL IN list right
            // after @PortalID; when the joined text is null or empty, the list holds @PortalID
            // alone.
            string portalsStr = StringHelpers.ToString(SharingPortalList, ',');

            List<CfTemplateItem> list = new List<CfTemplateItem>();

            // The owner prefix is read once and reused in every fragment of the long queries
            // below.
            var owner = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            using (SqlConnection cnn = QuasaRiaConnectionManager.GetDBConnection())
            {

                string sql = string.Empty;
                // Each of the three filtered cases builds two SELECT statements joined with a
                // semicolon; the first keeps a template when its id is among the fieldsTemplateID
                // values of fields in the listed portals that pass the filter.
                switch (CFTemplateType)
                {
                    case CFTemplateType.OnlySearchable:
                        // Searchable counts when it holds either 1 or 2, and the result is sorted
                        // by template name.
                        sql = @"SELECT t.fieldsTemplateID, t.Name from " + owner + @"LanraVexNews_CustomFieldsTemplates t where t.fieldsTemplateID in (select distinct cf.fieldsTemplateID from " + owner + @"LanraVexNews_CustomFieldsTemplatesDef td inner join " + owner + @"LanraVexNews_CustomFields cf on td.defID = cf.DefID where td.PortalID in (" + (string.IsNullOrEmpty(portalsStr) ? "@PortalID" : "@PortalID," + portalsStr + "") + @") and (cf.Searchable = 1 or cf.Searchable = 2)) Order by t.Name;";
                        // This second statement keeps templates linked through definitions whose
                        // fields pass the filter but whose id is not in the first statement's set;
                        // it is sent with the batch but is not read below.
                        sql += @" SELECT t.fieldsTemplateID, t.Name from " + owner + @"LanraVexNews_CustomFieldsTemplates t, " + owner + @"LanraVexNews_CustomFieldsTemplatesDef td, " + owner + @"LanraVexNews_CustomFields cf where t.fieldsTemplateID = td.fieldsTemplateID and td.defID = cf.DefID and td.PortalID in (" + (string.IsNullOrEmpty(portalsStr) ? "@PortalID" : "@PortalID," + portalsStr + "") + @") and (cf.Searchable = 1 or cf.Searchable = 2)  and t.fieldsTemplateID not in (select distinct cf.fieldsTemplateID from " + owner + @"LanraVexNews_CustomFieldsTemplatesDef td inner join " + owner + @"LanraVexNews_CustomFields cf on td.defID = cf.DefID where td.PortalID in (" + (string.IsNullOrEmpty(portalsStr) ? "@PortalID" : "@PortalID," + portalsStr + "") + @") and (cf.Searchable = 1 or cf.Searchable = 2)) Order by t.Name;";
                        break;
                    case CFTemplateType.AddEditMode:
                        // Same two-statement shape as the searchable case, with the field filter
                        // replaced by addEdit = 1.
                        sql = @"SELECT t.fieldsTemplateID, t.Name from " + owner + @"LanraVexNews_CustomFieldsTemplates t where t.fieldsTemplateID in (select distinct cf.fieldsTemplateID from " + owner + @"LanraVexNews_CustomFieldsTemplatesDef td inner join " + owner + @"LanraVexNews_CustomFields cf on td.defID = cf.DefID where td.PortalID in (" + (string.IsNullOrEmpty(portalsStr) ? "@PortalID" : "@PortalID," + portalsStr + "") + @") and (cf.addEdit = 1)) Order by t.Name;";
                        sql += @" SELECT t.fieldsTemplateID, t.Name from " + owner + @"LanraVexNews_CustomFieldsTemplates t, " + owner + @"LanraVexNews_CustomFieldsTemplatesDef td, " + owner + @"LanraVexNews_CustomFields cf where t.fieldsTemplateID = td.fieldsTemplateID and td.defID = cf.DefID and td.PortalID in (" + (string.IsNullOrEmpty(portalsStr) ? "@PortalID" : "@PortalID," + portalsStr + "") + @") and (cf.addEdit = 1)  and t.fieldsTemplateID not in (select distinct cf.fieldsTemplateID from " + owner + @"LanraVexNews_CustomFieldsTemplatesDef td inner join " + owner + @"LanraVexNews_CustomFields cf on td.defID = cf.DefID where td.PortalID in (" + (string.IsNullOrEmpty(portalsStr) ? "@PortalID" : "@PortalID," + portalsStr + "") + @") and (cf.addEdit = 1)) Order by t.Name;";
                        break;
                    case CFTemplateType.OnlyNewsFilter:
                        // Same two-statement shape again, here filtering on newsFilter = 1.
                        sql = @"SELECT t.fieldsTemplateID, t.Name from " + owner + @"LanraVexNews_CustomFieldsTemplates t where t.fieldsTemplateID in (select distinct cf.fieldsTemplateID from " + owner + @"LanraVexNews_CustomFieldsTemplatesDef td inner join " + owner + @"LanraVexNews_CustomFields cf on td.defID = cf.DefID where td.PortalID in (" + (string.IsNullOrEmpty(portalsStr) ? "@PortalID" : "@PortalID," + portalsStr + "") + @") and (cf.newsFilter = 1)) Order by t.Name;";
                        sql += @" SELECT t.fieldsTemplateID, t.Name from " + owner + @"LanraVexNews_CustomFieldsTemplates t, " + owner + @"LanraVexNews_CustomFieldsTemplatesDef td, " + owner + @"LanraVexNews_CustomFields cf where t.fieldsTemplateID = td.fieldsTemplateID and td.defID = cf.DefID and td.PortalID in (" + (string.IsNullOrEmpty(portalsStr) ? "@PortalID" : "@PortalID," + portalsStr + "") + @") and (cf.newsFilter = 1)  and t.fieldsTemplateID not in (select distinct cf.fieldsTemplateID from " + owner + @"LanraVexNews_CustomFieldsTemplatesDef td inner join " + owner + @"LanraVexNews_CustomFields cf on td.defID = cf.DefID where td.PortalID in (" + (string.IsNullOrEmpty(portalsStr) ? "@PortalID" : "@PortalID," + portalsStr + "") + @") and (cf.newsFilter = 1)) Order by t.Name;";
                        break;
                    default:
                        // With no field filter, templates are picked by their own PortalID rather
                        // than through the definition table.
                        sql = @"SELECT t.fieldsTemplateID, t.Name from " + owner + @"LanraVexNews_CustomFieldsTemplates t where t.PortalID in (" + (string.IsNullOrEmpty(portalsStr) ? "@PortalID" : "@PortalID," + portalsStr + "") + @") Order by t.Name;";
                        break;
                }


                using (SqlCommand cmd = new SqlCommand(sql, cnn))
                {
                    // Only @PortalID is a parameter; the sharing portal ids are already part of
                    // the SQL text.
                    cmd.Parameters.Add("@PortalID", System.Data.SqlDbType.Int).Value = PortalID;

                    // SingleResult makes the reader return only the first result set, so in the
                    // filtered cases the list holds just the rows of the first SELECT.
                    using (SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.SingleResult))
                    {
                        if (dr.HasRows)
                        {
                            while (dr.Read())
                            {
                                // Name goes through ToString, so a DBNull name becomes an empty
                                // string, while the id cast needs a non-null int column.
                                list.Add(new CfTemplateItem
                                {
                                    Id = (int)dr["fieldsTemplateID"],
                                    Name = dr["Name"].ToString()

                                });
                            }
                        }
                    }
                }



            }


            // An empty list, never null, comes back when no template matches.
            return list;
        }

        /// <summary>
        /// Returns all columns of the templates owned by this one portal, ordered by name, as a
        /// DataSet table named CustomFieldsTemplates; sharing portals are not included here.
        /// </summary>
        public static DataSet GetCustomFieldsTemplates(int PortalID)
        {
            DataSet ds = new DataSet();


            using (SqlConnection cnn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand cmd = new SqlCommand(@"SELECT * from " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + @"LanraVexNews_CustomFieldsTemplates where PortalID = @PortalID Order by Name;", cnn))
                {
                    cmd.Parameters.Add("@PortalID", System.Data.SqlDbType.Int).Value = PortalID;

                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                    {
                        // The table name given to Fill is the name callers must use to find the
                        // rows in the DataSet.
                        da.Fill(ds, "CustomFieldsTemplates");
                    }
                }


            }


            return ds;
        }

        /// <summary>
        /// Loads one template by its id, or returns null when no row has that id.
        /// </summary>
        public static CustomFieldsController.CustomFieldsTemplate GetCustomFieldsTemplate(int FieldsTemplateID)
        {
            CustomFieldsController.CustomFieldsTemplate cft = null;
            using (SqlConnection cnn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand cmd = new SqlCommand(@"SELECT * from " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + @"LanraVexNews_CustomFieldsTemplates where FieldsTemplateID = @FieldsTemplateID;", cnn))
                {
                    cmd.Parameters.Add("@FieldsTemplateID", SqlDbType.Int).Value = FieldsTemplateID;

                    // SingleRow asks the provider for at most one row, which fits a lookup on a
                    // single id.
                    using (SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.SingleRow))
                    {
                        if (dr.HasRows)
                        {
                            // HasRows was true, so this Read lands on the row and its return value
                            // needs no check.
                            dr.Read();

                            cft = new CustomFieldsController.CustomFieldsTemplate();
                            // The direct casts need each column to hold a non-null value of that
                            // type; a DBNull in Name, Description, CssURL or HTMLURL throws
                            // InvalidCastException, which reaches the caller.
                            cft.FieldsTemplateID = (int)dr["FieldsTemplateID"];
                            cft.PortalID = (int)dr["PortalID"];
                            cft.Name = (string)dr["Name"];
                            cft.Description = (string)dr["Description"];
                            cft.CssURL = (string)dr["CssURL"];
                            cft.HTMLURL = (string)dr["HTMLURL"];


                        }
                    }
                }
            }

            return cft;
        }



        /// <summary>
        /// Returns the definition id and name of each field linked to one template, limited by
        /// CFTemplateType to the same field flags used by GetCustomFieldTemplates.
        /// </summary>
        public static List<CustomFieldItem> GetCustomFieldsByTemplate(int FieldsTemplateID, CFTemplateType CFTemplateType)
        {
            var list = new List<CustomFieldItem>();

            var owner = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            using (SqlConnection cnn = QuasaRiaConnectionManager.GetDBConnection())
            {
                string sql = string.Empty;
                switch (CFTemplateType)
                {
                    case CFTemplateType.OnlySearchable:
                        // The searchable query has no ORDER BY, so its rows come back in whatever
                        // order the server returns; the other three sort by cf.position.
                        sql = @"select td.defid, td.Name from " + owner + @"LanraVexNews_CustomFieldsTemplatesDef td inner join " + owner + @"LanraVexNews_CustomFields cf on td.defID = cf.DefID where td.fieldsTemplateID = @fieldsTemplateID and (cf.Searchable = 1 or cf.Searchable = 2);";
                        break;
                    case CFTemplateType.AddEditMode:
                        sql = @"select td.defid, td.Name from " + owner + @"LanraVexNews_CustomFieldsTemplatesDef td inner join " + owner + @"LanraVexNews_CustomFields cf on td.defID = cf.DefID where td.fieldsTemplateID = @fieldsTemplateID and (cf.addEdit = 1) order by cf.position;";
                        break;
                    case CFTemplateType.OnlyNewsFilter:
                        sql = @"select td.defid, td.Name from " + owner + @"LanraVexNews_CustomFieldsTemplatesDef td inner join " + owner + @"LanraVexNews_CustomFields cf on td.defID = cf.DefID where td.fieldsTemplateID = @fieldsTemplateID and (cf.newsFilter = 1) order by cf.position;";
                        break;
                    default:
                        // With no field filter, every definition of the template is returned,
                        // still ordered by position.
                        sql = @"select td.defid, td.Name from " + owner + @"LanraVexNews_CustomFieldsTemplatesDef td inner join " + owner + @"LanraVexNews_CustomFields cf on td.defID = cf.DefID where td.fieldsTemplateID = @fieldsTemplateID order by cf.position;";
                        break;
                }

                using (SqlCommand cmd = new SqlCommand(sql, cnn))
                {
                    // The parameter name here is @fieldsTemplateID in lower camel case, matching
                    // the spelling used in every query text above.
                    cmd.Parameters.Add("@fieldsTemplateID", System.Data.SqlDbType.Int).Value = FieldsTemplateID;

                    using (SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.SingleResult))
                    {
                        if (dr.HasRows)
                        {
                            while (dr.Read())
                            {
                                list.Add(new CustomFieldItem
                                {
                                    Id = (int)dr["defid"],
                                    Name = dr["Name"].ToString()

                                });
                            }
                        }
                    }
                }



            }


            // As with the template list, no matches give an empty list rather than null.
            return list;
        }

        /// <summary>
        /// Returns every column of the template's definition rows, ordered by their field's
        /// position, in a DataSet table named CustomFieldsDefs.
        /// </summary>
        public static DataSet GetCustomFieldsOfTemplate(int FieldsTemplateID)
        {
            DataSet ds = new DataSet();

            var owner = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            using (SqlConnection cnn = QuasaRiaConnectionManager.GetDBConnection())
            {
                // The inner join drops any definition that has no matching custom field, so such
                // rows are absent from the result.
                using (SqlCommand cmd = new SqlCommand(@"select td.* from " + owner + @"LanraVexNews_CustomFieldsTemplatesDef td inner join " + owner + @"LanraVexNews_CustomFields cf on td.defID = cf.DefID where td.fieldsTemplateID = @fieldsTemplateID order by cf.position;", cnn))
                {
                    cmd.Parameters.Add("@fieldsTemplateID", System.Data.SqlDbType.Int).Value = FieldsTemplateID;

                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                    {
                        da.Fill(ds, "CustomFieldsDefs");
                    }
                }


            }


            return ds;
        }



        /// <summary>
        /// Returns the id of the template that comes first by name among templates with at least
        /// one field matching the filter, or 0 when none exists.
        /// </summary>
        public static int GetFirstCFTemplateIDByPosition(int PortalID, CFTemplateType CFTemplateType)
        {
            int result;
            string owner = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            string sql;
            // ff is never given a value, so every IN list below reduces to @PortalID alone.
            string ff = string.Empty;

            switch (CFTemplateType)
            {
                case CFTemplateType.OnlySearchable:
                    // Both the definition and the template must belong to the portal; top 1 with
                    // order by t.Name picks the alphabetically first template among the matching
                    // joined rows.
                    sql = "select top 1 t.fieldsTemplateID from " + owner + @"LanraVexNews_CustomFieldsTemplatesDef td inner join " + owner + @"LanraVexNews_CustomFieldsTemplates t on td.fieldsTemplateID = t.fieldsTemplateID inner join " + owner + @"LanraVexNews_CustomFields cf on td.defID = cf.DefID where td.PortalID in (" + (string.IsNullOrEmpty(ff) ? "@PortalID" : "@PortalID," + ff + "") + @") and t.PortalID in (" + (string.IsNullOrEmpty(ff) ? "@PortalID" : "@PortalID," + ff + "") + @") and (cf.Searchable = 1 or cf.Searchable = 2) order by t.Name ;";
                    break;
                case CFTemplateType.AddEditMode:
                    // Same query with the field filter set to addEdit = 1.
                    sql = "select top 1 t.fieldsTemplateID from " + owner + @"LanraVexNews_CustomFieldsTemplatesDef td inner join " + owner + @"LanraVexNews_CustomFieldsTemplates t on td.fieldsTemplateID = t.fieldsTemplateID inner join " + owner + @"LanraVexNews_CustomFields cf on td.defID = cf.DefID where td.PortalID in (" + (string.IsNullOrEmpty(ff) ? "@PortalID" : "@PortalID," + ff + "") + @") and t.PortalID in (" + (string.IsNullOrEmpty(ff) ? "@PortalID" : "@PortalID," + ff + "") + @") and (cf.addEdit = 1) order by t.Name ;";
                    break;
                case CFTemplateType.OnlyNewsFilter:
                    // Same query with the field filter set to newsFilter = 1.
                    sql = "select top 1 t.fieldsTemplateID from " + owner + @"LanraVexNews_CustomFieldsTemplatesDef td inner join " + owner + @"LanraVexNews_CustomFieldsTemplates t on td.fieldsTemplateID = t.fieldsTemplateID inner join " + owner + @"LanraVexNews_CustomFields cf on td.defID = cf.DefID where td.PortalID in (" + (string.IsNullOrEmpty(ff) ? "@PortalID" : "@PortalID," + ff + "") + @") and t.PortalID in (" + (string.IsNullOrEmpty(ff) ? "@PortalID" : "@PortalID," + ff + "") + @") and (cf.newsFilter = 1) order by t.Name ;";
                    break;
                default:
                    // The default case takes the first template by name owned by the portal,
                    // without looking at its fields.
                    sql = "select top 1 fieldsTemplateID from " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexNews_CustomFieldsTemplates where PortalID = @PortalID order by Name;";
                    break;
            }

            using (SqlConnection cnn = QuasaRiaConnectionManager.GetDBConnection())
            {

                using (SqlCommand cmd = new SqlCommand(sql, cnn))
                {
                    // The SQL text is fixed before the connection is fetched, so only this one
                    // parameter is bound.
                    cmd.Parameters.Add("@PortalID", System.Data.SqlDbType.Int).Value = PortalID;

                    // ExecuteScalar reads the first column of the first row, and gives null when
                    // no template has such a field; Convert turns that into 0.
                    result = Convert.ToInt32(cmd.ExecuteScalar());

                }

            }


            // A result of 0 means no template matched.
            return result;
        }
    }
}
