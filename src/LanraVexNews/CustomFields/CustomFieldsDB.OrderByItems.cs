using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Services.Log.EventLog;
using DotNetNuke.Entities.Users;
using System.Web.Mail;
using System.Net.Mail;
using System.Data.SqlTypes;
using System.Drawing.Imaging;

namespace EvriRen.Modules.LanraVexNews.CustomFields
{
    /// <summary>
    /// Provides all database specific functionallity for the Custom Fields LanraVexNews module
    /// </summary>                    
    public static partial class CustomFieldsDB
    {
        /// <summary>                                             
        /// Retrieves collection of Custom Fields Elements (of type MultiChoiceCheckBox and MultiChoiceDropDown) based on a filter which consits of optional parent
        /// Custom Field (which owns the Custom Fields Elements from the Customd Fields collection within the result set) and other parameters. 
        /// </summary>
        /// <param name="CustomFieldID">Custom Field ID whose Custom Fields Elements are wishted in the DataSet</param>
        /// <param name="ParentCFID">Optional parent Custom Field ID</param>
        /// <param name="ParentCFELID">Optional parent Custom Field Element ID</param>
        /// <returns>System.Data.DataSet which contains the requested Custom Fields Elements</returns>
        public static DataSet GetElementsByFilter(
            int CustomFieldID,
            int ParentCFID,
            int ParentCFELID)
        {
            DataSet ds = new DataSet();
            string OAQ = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            using (SqlConnection Conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                // Both joins are LEFT joins. An element with no localized row still appears once,
                // with NULL Loc columns. An element with several localized rows appears once per
                // row. Rows come back ordered by element Position.
                SqlCommand Comm =
                    new SqlCommand("SELECT * FROM " + OAQ + "LanraVexNewsCustomFieldsElements " +
                                    "LEFT JOIN " + OAQ + "LanraVexNewsCustomFields " +
                                        "ON " + OAQ + "LanraVexNewsCustomFieldsElements.CustomFieldID=" + OAQ + "LanraVexNewsCustomFields.CustomFieldID " +
                                    "LEFT JOIN " + OAQ + "LanraVexNewsCustomFieldsElementsLoc " +
                                        "ON " + OAQ + "LanraVexNewsCustomFieldsElements.CustomFieldElementID=" + OAQ + "LanraVexNewsCustomFieldsElementsLoc.CustomFieldElementID " +
                                    "WHERE " + OAQ + "LanraVexNewsCustomFieldsElements.CustomFieldID=@CustomFieldID " +
                                        "AND (" + OAQ + "LanraVexNewsCustomFieldsElements.ParentCFID=@ParentCFID OR " + OAQ + "LanraVexNewsCustomFieldsElements.ParentCFID is NULL) " +
                                        "AND (" + OAQ + "LanraVexNewsCustomFieldsElements.ParentCFELID=@ParentCFELID OR " + OAQ + "LanraVexNewsCustomFieldsElements.ParentCFELID is NULL) " +
                                    "ORDER BY " + OAQ + "LanraVexNewsCustomFieldsElements.Position", Conn);

                try
                {
                    Comm.Parameters.Add("@CustomFieldID", SqlDbType.Int).Value = CustomFieldID;
                    // A 0 for either parent ID is sent as NULL. "= NULL" never matches in SQL, so
                    // with 0 only elements whose ParentCFID is NULL pass this filter. A non-zero
                    // ID matches both that parent and elements with no parent.
                    Comm.Parameters.Add("@ParentCFID", SqlDbType.Int).Value = ParentCFID == 0 ? DBNull.Value : (object)ParentCFID;
                    Comm.Parameters.Add("@ParentCFELID", SqlDbType.Int).Value = ParentCFELID == 0 ? DBNull.Value : (object)ParentCFELID;

                    // The adapter opens and closes the connection itself if it is closed. The
                    // DataSet holds a single table named "CustomFieldsElements".
                    SqlDataAdapter adpt = new SqlDataAdapter(Comm);

                    try
                    {
                        adpt.Fill(ds, "CustomFieldsElements");
                    }
                    finally
                    {
                        if (adpt != null)
                            adpt.Dispose();
                    }
                }
                finally
                {
                    if (Comm != null)
                        Comm.Dispose();
                }
            }

            return ds;
        }

        /// <summary>                                       
        /// Fatches all the siblign Custom Fields Elements based on provided child Custom Fields Element ID.  
        /// Siblings are Custom Fields Elemetns with same parent Custom Fields Element ID (which is parent of the child Custom Fields Elemetns).
        /// Note that siblign search is provided for one level up only. If the child Custom Fields Element doesn't have a parent element this method returns empty collection.
        /// </summary>
        /// <param name="CustomFieldElementID">Child Custom Fields Element ID</param>
        /// <returns>List with all siblings of the provided Custom Fields Element</returns>
        public static List<CFMultiElementShort> GetCustomFieldsElementsSibblingsByParentElementID(int CustomFieldElementID)
        {
            List<CFMultiElementShort> list = new List<CFMultiElementShort>();

            string OAQ = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            using (SqlConnection Conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                // The inner query yields the parent of the given element, and the outer query
                // returns every element under that parent. The given element is part of its own
                // result. If its ParentCFELID is NULL, IN (NULL) matches nothing and the list is
                // empty. The same happens when the ID is unknown.
                SqlCommand Comm =
                    new SqlCommand("SELECT FromEfn.FieldElementID, FromEfn.CustomFieldID, FromEfn.Text FROM " + OAQ + "LanraVexNewsCustomFieldsElements FromEfn " + 
                                   "WHERE FromEfn.ParentCFELID IN ( " +
                                   "SELECT FromEfn.ParentCFELID FROM  " + OAQ + "LanraVexNewsCustomFieldsElements FromEfn " + 
                                                                 "WHERE FromEfn.FieldElementID = @CustomFieldElementID)", Conn);
                try
                {
                    Comm.Parameters.Add("@CustomFieldElementID", SqlDbType.Int).Value = CustomFieldElementID;

                    // The reader is used without an explicit Open here. The connection returned by
                    // GetDBConnection must already be open.
                    SqlDataReader dr = Comm.ExecuteReader(CommandBehavior.SingleResult);

                    try
                    {
                        if (dr.HasRows)
                        {
                            while (dr.Read())
                            {
                                CFMultiElementShort rs = new CFMultiElementShort();
                                // The direct casts require FieldElementID and CustomFieldID to be
                                // non-null int columns. Otherwise an InvalidCastException leaves
                                // this method unhandled.
                                rs.FieldElementID = (int)dr["FieldElementID"];
                                rs.CustomFieldID = (int)dr["CustomFieldID"];
                                rs.Text = dr["Text"].ToString();
                                list.Add(rs);
                            }

                        }
                    }
                    finally
                    {
                        if (dr != null)
                            ((IDisposable)dr).Dispose();
                    }
                }
                finally
                {
                    if (Comm != null)
                        Comm.Dispose();
                }
            }

            return list;
        }

        /// <summary>
        /// Gets the search logical operator of a Custom Field.
        /// </summary>
        /// <param name="CustomFieldID">Custom Field ID</param>
        /// <returns>Search logical operator, 1 if it can't be read</returns>
        public static byte GetSearchLogicalOperator(int CustomFieldID)
        {
            // The fallback 1 survives only when an exception is thrown, for example on a NULL
            // column, where Convert.ToByte(DBNull) fails. When no row matches, ExecuteScalar
            // returns null and Convert.ToByte(null) yields 0. A stored value above 255 overflows
            // and is also caught.
            byte SearchOp = 1; //Assume also it can't be found.

            try
            {
                using (SqlConnection Conn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand Comm = new SqlCommand("SELECT SearchElementValue FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() +
                                                            "LanraVexNewsCustomFields WHERE LanraVexNewsCustomFields.CustomFieldID = @CustomFieldID", Conn))
                    {
                        Comm.Parameters.Add("@CustomFieldID", SqlDbType.Int).Value = CustomFieldID;
                        SearchOp = Convert.ToByte(Comm.ExecuteScalar()); // execute the command
                    }
                }
            }
            catch (Exception exc)
            {
                // Errors are logged and swallowed, so callers always get a byte back.
                DataAccess.LogException(exc, "CustomFieldsDB.GetSearchLogicalOperator", 1, PortalController.GetCurrentPortalSettings());
            }

            return SearchOp;
        }

        #region CFOrderByItems
        /// <summary>                                             
        /// Retrieves collection of Order By Items (custom properties)
        /// </summary>
        /// <param name="CustomFieldID">Custom Field ID whose Order By Items are wishted in the list</param>
        /// <returns>List which contains the requested Order By Items</returns>
        public static List<OrderByItem> GetOrderByItems(int CustomFieldID)
        {
            List<OrderByItem> list = new List<OrderByItem>();
            string OAQ = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            using (SqlConnection Conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                SqlCommand Comm =
                    new SqlCommand("SELECT FromEfn.*, FromCfs.Name FROM " + OAQ + "LanraVexNewsCustomFieldsOrderBy FromEfn " +
                                    "LEFT JOIN " + OAQ + "LanraVexNewsCustomFieldsSysIDOrder FromCfs " +
                                        "ON FromCfs.SysIdOrderable=FromEfn.SysIdOrderable " +
                                   "WHERE FromEfn.CustomFieldID=@CustomFieldID " +
                                   "ORDER BY FromEfn.Position", Conn);

                try
                {
                    Comm.Parameters.Add("@CustomFieldID", SqlDbType.Int).Value = CustomFieldID;

                    SqlDataReader dr = Comm.ExecuteReader(CommandBehavior.SingleResult);

                    try
                    {
                        if (dr.HasRows)
                        {
                            while (dr.Read())
                            {
                                OrderByItem rs = new OrderByItem();
                                // CustomFieldID is copied from the argument, not read from the
                                // row. The WHERE clause guarantees they are equal.
                                rs.CustomFieldID = CustomFieldID;
                                rs.Id = (int)dr["Id"];
                                rs.SortOrder = dr["SortOrder"].ToString();
                                // CFIdOrderable takes precedence over SysIdOrderable. A row with
                                // both NULL is skipped entirely and never reaches the list.
                                if (dr["CFIdOrderable"] != DBNull.Value)
                                {
                                    rs.CfIdOrderable = (int)dr["CFIdOrderable"];
                                    // Only custom-field based items get a ready-made ORDER BY
                                    // fragment. For example, definition "X" with SortOrder "DESC"
                                    // gives "X, DESC". System-based items leave OrderByDefinition
                                    // unset.
                                    rs.OrderByDefinition = dr["CFIdOrderDefinition"].ToString() + ", " + rs.SortOrder;
                                }
                                else if (dr["SysIdOrderable"] != DBNull.Value)
                                {
                                    rs.SysIdOrderable = (int)dr["SysIdOrderable"];
                                }
                                else
                                {
                                    continue;
                                }

                                // Name comes from the row after the LEFT JOIN. It can be empty
                                // when no SysIDOrder row matches, because ToString on DBNull gives
                                // "".
                                rs.Name = dr["Name"].ToString();
                                // The byte cast requires Position to be a tinyint column. Any
                                // other numeric type throws here.
                                rs.Position = (byte)dr["Position"];
                                list.Add(rs);

                            }
                        }
                    }
                    finally
                    {
                        if (dr != null)
                            ((IDisposable)dr).Dispose();
                    }
                }
                finally
                {
                    if (Comm != null)
                        Comm.Dispose();
                }
            }

            return list;
        }

        /// <summary>
        /// Delete a single CF Order By Item from the database (table)       
        /// </summary>
        /// <param name="Id">The ID in the database (table)</param>
        /// <param name="CustomFieldID">The CustomFieldID in the database (table)</param>
        public static void DeleteOrderByItem(int Id, int CustomFieldID)
        {
            string OAQ = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            using (SqlConnection Conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                // The steps are sent as one batch and must stay in this order. The row is deleted
                // first, so that ROW_NUMBER renumbers only the remaining items. Positions 1, 3, 4
                // left after deleting 2 become 1, 2, 3. IsCFOrderable is cleared for the field
                // whatever kind of item was deleted. If Id does not belong to CustomFieldID,
                // nothing is deleted, but the flag is still cleared and the positions are still
                // renumbered.
                SqlCommand Comm = new SqlCommand("DELETE FROM " + OAQ + "LanraVexNewsCustomFieldsOrderBy WHERE Id = @Id AND CustomFieldID = @CustomFieldID;" +
                                                 //Each CF can be CF Orderable only once, so delete that id from Orderables
                                                 "UPDATE " + OAQ + "LanraVexNewsCustomFields SET IsCFOrderable = 0 WHERE CustomFieldID = @CustomFieldID; " +
                                                 //Reorder the postions
                                                 "DECLARE @newpos TABLE (id int, pos int); " +
                                                 "INSERT @newpos (id, pos) SELECT Id, Position FROM (SELECT Id, ROW_NUMBER() OVER (ORDER BY Position ASC) AS Position " +
                                                                                    "FROM " + OAQ + "LanraVexNewsCustomFieldsOrderBy WHERE CustomFieldID = @CustomFieldID) AS foo; " +
                                                 "UPDATE " + OAQ + "LanraVexNewsCustomFieldsOrderBy SET Position = np.pos FROM @newpos np WHERE " + OAQ + "LanraVexNewsCustomFieldsOrderBy.Id = np.id", Conn);
                try
                {
                    // Both keys are required, so an Id from another custom field deletes nothing.
                    Comm.Parameters.Add("@Id", SqlDbType.Int).Value = Id;
                    Comm.Parameters.Add("@CustomFieldID", SqlDbType.Int).Value = CustomFieldID;
                    Comm.ExecuteNonQuery();
                }
                finally
                {
                    if (Comm != null)
                        Comm.Dispose();
                }
            }
        }

        /// <summary>
        /// Insert or Update CF Order By Item in to the database (table). Not in use, always returns 0.
        /// </summary> 
        /// <param name="Id">The ID in the database (table)</param>
        /// <param name="CustomFieldID">The CustomFieldID in the database (table)</param>
        /// <param name="Name">The Name in the database (table)</param>
        /// <param name="Position">The Position in the database (table)</param>
        /// <returns>Always 0.</returns>
        public static int IUOrderByItemNEKORISTITI(int Id, int CustomFieldID, string Name, int Position)
        {
            // No database work is done, and the arguments are ignored.
            int retVal = 0;

            return retVal;
        }

        /// <summary>
        /// Insert a single CF Order By Item to the desired database (table)  
        /// </summary> 
        /// <param name="orderByItem">Object of the type OrderByItem</param>
        /// <returns>0 if nothing inserted, Id newly inserted row in case of insert.</returns>
        public static int InsertOrderByItem(OrderByItem orderByItem)
        {
            int retVal = 0;

            // An item with neither orderable source set returns 0 without touching the database.
            if (!orderByItem.SysIdOrderable.HasValue && !orderByItem.CfIdOrderable.HasValue)
                return 0;

            try
            {
                string OAQ = QuasaRiaConnectionManager.GetOwnerAndQualifier();

                using (SqlConnection Conn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // The guard compares SysIdOrderable with "=". For a custom-field item
                    // @SysIdOrderable is NULL, so the guard finds no row and never blocks that
                    // insert. Call CheckOrderByItemAlreadyAdded beforehand for that case. Position
                    // is not supplied, so the new row gets whatever the table provides.
                    SqlCommand Comm = new SqlCommand(
                               "IF NOT EXISTS(SELECT * FROM " + OAQ + "LanraVexNewsCustomFieldsOrderBy WHERE CustomFieldID = @CustomFieldID AND " +
                                                                                    "SysIdOrderable = @SysIdOrderable AND SortOrder = @SortOrder) " +
                                  "BEGIN " +
                                    "INSERT INTO " + OAQ + "LanraVexNewsCustomFieldsOrderBy (CustomFieldID, SysIdOrderable, CfIdOrderable, Name, SortOrder) " +
                                    "VALUES (@CustomFieldID, @SysIdOrderable, @CfIdOrderable, @Name, @SortOrder); " +
                                    "SELECT Id = CONVERT(int, SCOPE_IDENTITY()); " +
                                    //Update CF to be flaged as CF Orderable
                                    "UPDATE " + OAQ + "LanraVexNewsCustomFields SET IsCFOrderable = 1 WHERE CustomFieldID = @CustomFieldID " +
                                  "end ", Conn);

                    try
                    {
                        Comm.Parameters.Add("@CustomFieldID", SqlDbType.Int).Value = orderByItem.CustomFieldID;
                        // Exactly one of the two IDs is sent, and the other is bound as NULL. When
                        // both are set, the custom-field ID wins, matching the precedence in
                        // GetOrderByItems.
                        if (orderByItem.CfIdOrderable.HasValue)
                        {
                            Comm.Parameters.Add("@CfIdOrderable", SqlDbType.Int).Value = orderByItem.CfIdOrderable.Value;
                            Comm.Parameters.Add("@SysIdOrderable", SqlDbType.Int).Value = DBNull.Value;
                        } else if(orderByItem.SysIdOrderable.HasValue)
                        {
                            Comm.Parameters.Add("@CfIdOrderable", SqlDbType.Int).Value = DBNull.Value;
                            Comm.Parameters.Add("@SysIdOrderable", SqlDbType.Int).Value = orderByItem.SysIdOrderable.Value;
                        }

                        // The lengths limit what is stored. Name gets 256 characters and SortOrder
                        // 4, which fits "ASC" or "DESC".
                        Comm.Parameters.Add("@Name", SqlDbType.NVarChar, 256).Value = orderByItem.Name;
                        Comm.Parameters.Add("@SortOrder", SqlDbType.VarChar, 4).Value = orderByItem.SortOrder;
                        // When the IF guard finds a duplicate, the batch selects nothing.
                        // ExecuteScalar then returns null and Convert.ToInt32(null) gives 0, so 0
                        // means both "not inserted" and "failed".
                        retVal = Convert.ToInt32(Comm.ExecuteScalar()); // execute the command
                    }
                    finally
                    {
                        if (Comm != null)
                            Comm.Dispose();
                    }
                }
            }
            catch (Exception exc)
            {
                // Errors are logged and swallowed, and retVal stays 0.
                DataAccess.LogException(exc, "CustomFieldsDB.InsertOrderByItem", 1, PortalController.GetCurrentPortalSettings());
            }

            return retVal;
        }

        /// <summary>
        /// Checks Order By Item Name Aveilibility in DB  
        /// </summary>
        /// <param name="CustomFieldID">The CustomFieldID in the database (table)</param>
        /// <param name="Name">The Name in the database (table)</param>
        /// <returns>true if name exists, otherwise false</returns>
        public static bool CheckOrderByItemNameAveilibility(int CustomFieldID, string Name)
        {
            bool retVal = false;

            try
            {
                using (SqlConnection Conn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // Despite the method name, the result is true when the name is already taken
                    // for this custom field. The comparison follows the column collation, so case
                    // sensitivity depends on the database.
                    using (SqlCommand Comm = new SqlCommand("IF EXISTS (SELECT * FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() +
                                                            "LanraVexNewsCustomFieldsOrderBy WHERE CustomFieldID = @CustomFieldID AND Name = @Name) " +
                                                             "SELECT CAST(1 AS BIT) ELSE SELECT CAST(0 AS BIT)", Conn))
                    {
                        Comm.Parameters.Add("@CustomFieldID", SqlDbType.Int).Value = CustomFieldID;
                        Comm.Parameters.Add("@Name", SqlDbType.NVarChar, 256).Value = Name;
                        retVal = (bool)Comm.ExecuteScalar(); // execute the command
                    }
                }
            }
            catch (Exception exc)
            {
                // On an error this returns false, which reads as "name not taken".
                DataAccess.LogException(exc, "CustomFieldsDB.CheckOrderByItemNameAveilibility", 1, PortalController.GetCurrentPortalSettings());
            }

            return retVal;
        }

        /// <summary>
        /// Before inserting new item check does this item already exists in the DB
        /// </summary>  
        /// <param name="orderByItem">Object of the type OrderByItem</param>
        /// <returns>true if item exists, otherwise false</returns>
        public static bool CheckOrderByItemAlreadyAdded(OrderByItem orderByItem)
        {
            bool retVal = false;

            try
            {
                using (SqlConnection Conn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    string t_sql = string.Empty;                                           

                    // The column checked follows the same precedence as the insert: CFIdOrderable
                    // when set, otherwise SysIdOrderable.
                    if(orderByItem.CfIdOrderable.HasValue)
                    {
                         t_sql = "IF EXISTS (SELECT * FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() +
                                    "LanraVexNewsCustomFieldsOrderBy WHERE CustomFieldID = @CustomFieldID AND CFIdOrderable = @CfIdOrderable AND SortOrder = @SortOrder) " +
                                     "SELECT CAST(1 AS BIT) ELSE SELECT CAST(0 AS BIT)";
                    } else
                    {
                        t_sql = "IF EXISTS (SELECT * FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() +
                                  "LanraVexNewsCustomFieldsOrderBy WHERE CustomFieldID = @CustomFieldID AND SysIdOrderable = @SysIdOrderable AND SortOrder = @SortOrder) " +
                                   "SELECT CAST(1 AS BIT) ELSE SELECT CAST(0 AS BIT)"; 
                    }  

                    using (SqlCommand Comm = new SqlCommand(t_sql, Conn))
                    {
                        Comm.Parameters.Add("@CustomFieldID", SqlDbType.Int).Value = orderByItem.CustomFieldID;
                        if (orderByItem.CfIdOrderable.HasValue)
                        {
                            Comm.Parameters.Add("@CfIdOrderable", SqlDbType.Int).Value = orderByItem.CfIdOrderable.Value;                            
                        }
                        else
                        {
                            // With neither ID set, .Value throws InvalidOperationException. It is
                            // caught below and the method returns false.
                            Comm.Parameters.Add("@SysIdOrderable", SqlDbType.Int).Value = orderByItem.SysIdOrderable.Value;                            
                        }
                       
                        Comm.Parameters.Add("@SortOrder", SqlDbType.VarChar, 4).Value = orderByItem.SortOrder;
                        retVal = (bool)Comm.ExecuteScalar(); // execute the command
                    }
                }
            }
            catch (Exception exc)
            {
                DataAccess.LogException(exc, "CustomFieldsDB.CheckOrderByItemAlreadyAdded", 1, PortalController.GetCurrentPortalSettings());
            }

            return retVal;
        }

        /// <summary>
        /// Exchange Order By Items Positions 
        /// </summary>        
        /// <param name="ComandType">-1 falls from current element, +1 rise from current element</param>         
        /// <param name="Id">ID form DB</param>
        /// <param name="CustomFieldID">CF ID form DB</param>
        public static void ExchangeOrderByItemsPositions(int ComandType, int Id, int CustomFieldID)
        {
            string OAQ = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            using (SqlConnection Conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                // ComandType is the step: -1 moves the item one place toward the start and +1 one
                // place toward the end. The item swaps positions with whichever row holds the
                // target position. For example, item at 3 with +1 and a neighbour at 4 gives item
                // 4 and neighbour 3. An unknown Id leaves @curpos NULL, so the range test is never
                // true and nothing changes. A move past the first or last position is also a
                // no-op. If no row holds the target position, @nexid stays 0 and no row is
                // updated. Positions are TINYINT, limited to 0..255.
                SqlCommand Comm = new SqlCommand(
                                "DECLARE @curpos TINYINT  " +
                                "SELECT @curpos = MAX(Position) FROM " + OAQ + "LanraVexNewsCustomFieldsOrderBy WHERE CustomFieldID = @CustomFieldID AND Id = @Id  " +
                                "DECLARE @newpos TINYINT " +
                                "SET @newpos = @curpos + @ComandType  " +
                                "DECLARE @minpos TINYINT  " +
                                "DECLARE @maxpos TINYINT  " +
                                "SELECT @minpos = MIN(Position), @maxpos = MAX(Position) FROM " + OAQ + "LanraVexNewsCustomFieldsOrderBy WHERE CustomFieldID = @CustomFieldID  " +
                                "IF @newpos >= @minpos AND  @newpos <= @maxpos " +
                                "BEGIN " +
                                "DECLARE @nexid INT = 0 " +
                                "SELECT @nexid = Id FROM " + OAQ + "LanraVexNewsCustomFieldsOrderBy WHERE CustomFieldID = @CustomFieldID AND Position = @newpos  " +
                                "If (@nexid != 0) " +
                                "BEGIN " +
                                "UPDATE " + OAQ + "LanraVexNewsCustomFieldsOrderBy SET Position = @newpos WHERE Id = @Id  " +
                                "UPDATE " + OAQ + "LanraVexNewsCustomFieldsOrderBy SET Position = @curpos WHERE Id = @nexid  " +
                                "END " +
                                "END", Conn);

                try
                {
                    // The step is not validated here. A value other than ±1 jumps further, but
                    // only within the min..max range.
                    Comm.Parameters.Add("@ComandType", SqlDbType.Int).Value = ComandType;
                    Comm.Parameters.Add("@Id", SqlDbType.Int).Value = Id;
                    Comm.Parameters.Add("@CustomFieldID", SqlDbType.Int).Value = CustomFieldID;
                    Comm.ExecuteNonQuery();
                }
                finally
                {
                    if (Comm != null)
                        Comm.Dispose();
                }
            }
        }

        /// <summary>
        /// Updates a single CF Order By Item Name to the database (table)       
        /// </summary>
        /// <param name="Id">The ID in the database (table)</param>
        /// <param name="CustomFieldID">The CustomFieldID in the database (table)</param>
        /// <param name="Name">The Name in the database (table)</param>
        public static void UpdateOrderByItem(int Id, int CustomFieldID, string Name)
        {
            try
            {
                using (SqlConnection Conn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // Only the base Name is changed. Translated names live in the Loc table and
                    // are set through InsertUpdateOrderByItemLoc.
                    using (SqlCommand Comm = new SqlCommand("UPDATE " + QuasaRiaConnectionManager.GetOwnerAndQualifier() +
                                                            "LanraVexNewsCustomFieldsOrderBy SET Name = @Name WHERE (Id = @Id AND CustomFieldID = @CustomFieldID)", Conn))
                    {
                        Comm.Parameters.Add("@Id", SqlDbType.Int).Value = Id;
                        Comm.Parameters.Add("@CustomFieldID", SqlDbType.Int).Value = CustomFieldID;
                        Comm.Parameters.Add("@Name", SqlDbType.NVarChar, 256).Value = Name;
                        Comm.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception exc)
            {
                DataAccess.LogException(exc, "CustomFieldsDB.UpdateOrderByItem", 1, PortalController.GetCurrentPortalSettings());
            }
        }

        /// <summary>
        /// Gettinng Order By Item Localized Name
        /// </summary> 
        /// <param name="Id">The ID in the database (table)</param> 
        /// <param name="LocaleCode">The Language code</param>
        public static string OrderByItemLocalizedName(int Id, string LocaleCode)
        {
            string name = System.String.Empty;

            using (SqlConnection Conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand Comm = new SqlCommand("SELECT Name FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() +
                                                        "LanraVexNewsCustomFieldsOrderByLoc WHERE Id = @Id AND LocaleCode = @LocaleCode", Conn))
                {
                    Comm.Parameters.Add("@Id", SqlDbType.Int).Value = Id;
                    Comm.Parameters.Add("@LocaleCode", SqlDbType.NVarChar, 20).Value = LocaleCode;
                    // A missing row and a NULL Name both come back as an empty string, so callers
                    // cannot tell them apart. Exceptions are not caught here, unlike most methods
                    // in this class.
                    name = Convert.ToString(Comm.ExecuteScalar());
                }
            }
            return name;
        }

        /// <summary>
        /// Inserting or Updating Order By Item Localized Name
        /// </summary> 
        /// <param name="Id">The ID in the database (table)</param>
        /// <param name="Name">The LocalizedName in DB (table)</param>
        /// <param name="LocaleCode">The Language code</param>
        public static void InsertUpdateOrderByItemLoc(int Id, string Name, string LocaleCode)
        {
            try
            {
                string OAQ = QuasaRiaConnectionManager.GetOwnerAndQualifier();

                using (SqlConnection Conn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // The row is updated if the (Id, LocaleCode) pair exists and inserted
                    // otherwise. The check and the write are two statements in one batch.
                    SqlCommand Comm =
                        new SqlCommand("IF EXISTS(SELECT * FROM " + OAQ + "LanraVexNewsCustomFieldsOrderByLoc " +
                                     "WHERE Id = @Id AND LocaleCode = @LocaleCode) UPDATE " + OAQ + "LanraVexNewsCustomFieldsOrderByLoc " +
                                     "SET Name=@Name WHERE Id=@Id AND LocaleCode = @LocaleCode " +
                                     "ELSE INSERT INTO " + OAQ + "LanraVexNewsCustomFieldsOrderByLoc (Id, Name, LocaleCode) VALUES " +
                                     "(@Id, @Name, @LocaleCode)", Conn);
                    try
                    {
                        Comm.Parameters.Add(new SqlParameter("@Id", SqlDbType.Int)).Value = Id;
                        // Name is bound as 300 characters here, while the base Name elsewhere is
                        // bound as 256.
                        Comm.Parameters.Add(new SqlParameter("@Name", SqlDbType.NVarChar, 300)).Value = Name;
                        Comm.Parameters.Add(new SqlParameter("@LocaleCode", SqlDbType.NVarChar, 20)).Value = LocaleCode;

                        Comm.ExecuteNonQuery();
                    }
                    finally
                    {
                        if (Comm != null)
                            Comm.Dispose();
                    }
                }
            }
            catch (Exception exc)
            {
                DataAccess.LogException(exc, "CustomFieldsDB.InsertUpdateOrderByItemLoc", 1, PortalController.GetCurrentPortalSettings());
            }
        }

        /// <summary>
        /// Deleting Order By Item Localized Name
        /// </summary> 
        /// <param name="Id">The ID in the database (table)</param>   
        /// <param name="LocaleCode">The Language code</param>
        public static void DeleteOrderByItemLoc(int Id, string LocaleCode)
        {
            try
            {
                using (SqlConnection Conn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand Comm = new SqlCommand("DELETE FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() +
                                                            "LanraVexNewsCustomFieldsOrderByLoc WHERE Id = @Id AND LocaleCode = @LocaleCode", Conn))
                    {
                        Comm.Parameters.Add("@Id", SqlDbType.Int).Value = Id;
                        Comm.Parameters.Add("@LocaleCode", SqlDbType.NVarChar, 20).Value = LocaleCode;
                        Comm.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception exc)
            {
                DataAccess.LogException(exc, "CustomFieldsDB.DeleteOrderByItemLoc", 1, PortalController.GetCurrentPortalSettings());
            }
        }

        /// <summary>
        /// Deleting Order By Items per CFID due Localization 
        /// </summary>   
        /// <param name="CustomFieldID">The CustomFieldID in the database (table)</param>
        public static void DeleteOrderByItems(int CustomFieldID)
        {
            try
            {
                using (SqlConnection Conn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // Only the localized names of the field's items are deleted. The
                    // LanraVexNewsCustomFieldsOrderBy rows themselves remain. The subquery needs
                    // those rows, so this must run before any delete of the items.
                    using (SqlCommand Comm = new SqlCommand("DELETE FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() +
                                                            "LanraVexNewsCustomFieldsOrderByLoc WHERE Id IN (SELECT Id FROM " +
                                                            QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexNewsCustomFieldsOrderBy " +
                                                            "WHERE CustomFieldID = @CustomFieldID)", Conn))
                    {
                        Comm.Parameters.Add("@CustomFieldID", SqlDbType.Int).Value = CustomFieldID;
                        Comm.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception exc)
            {
                // Errors are logged and swallowed, so a failed cleanup is not reported to the
                // caller.
                DataAccess.LogException(exc, "CustomFieldsDB.DeleteOrderByItems", 1, PortalController.GetCurrentPortalSettings());
            }
        }
        #endregion
    }
}
