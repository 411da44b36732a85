/*
 * Static data-access methods that store and read per-portal settings in SQL Server: notification
 * category links, payment settings, custom portal roles, and portal sharing and filter data. Each
 * method gets a connection from QuasaRiaConnectionManager and builds a text command from procedure
 * names, the GetOwnerAndQualifier suffix and parameter placeholders. It binds typed parameters and
 * then executes the command or reads its results. Several methods chain two or more procedures
 * into one batch that shares the same parameters. The three role readers, AddCustomPortalRole,
 * UpdateCFFilterFlag and GetPortalSharingIdList log failures through DataAccess.LogException and
 * return what they have; the other methods let exceptions reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Modules;

namespace EvriRen.Modules.LanraVexNews
{
    /// <summary>
    /// Database Access point for app settings 
    /// </summary>
    public static partial class  SettingsDB
    {

        /// <summary>
        /// static.delete: notification category links.
        /// Deletes entries related to a portal
        /// </summary>
        /// <param name="portalId"></param>        
        public static void DeleteNotificationCategoryLinks(int portalId)
        {
            // The using block disposes the connection when the block ends, whether the delete
            // succeeds or throws.
            using (SqlConnection myConnection = QuasaRiaConnectionManager.GetDBConnection())
            {
                // The command text is a procedure call written as SQL text: the procedure name,
                // the qualifier suffix, then the @PortalID placeholder that the parameter below
                // fills.
                using (SqlCommand cmd = new SqlCommand("dbo.FensaVia_NotificationCategoryLink_DELETE" + QuasaRiaConnectionManager.GetOwnerAndQualifier() + " @PortalID", myConnection))
                {
                    cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = portalId;
                    // There is no try/catch here, so a database error propagates to the caller
                    // instead of being logged.
                    cmd.ExecuteNonQuery();
                }
            }
        }// eof DeleteNotificationCategoryLinks
        

        /// <summary>
        /// static.read: notification category links of a portal
        /// </summary>
        /// <param name="portalId"></param>        
        /// <returns></returns>
        public static List<NotificationCategoryLink> GetNotificationCategoryLinks(int portalId)
        {
            // The list is created up front, so a portal without links yields an empty list rather
            // than null.
            List<NotificationCategoryLink> returnList = new List<NotificationCategoryLink>();
            string ownerQ = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            
            using (SqlConnection myConnection = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand cmd = new SqlCommand("dbo.FensaVia_NotificationCategoryLink_SELECT" + QuasaRiaConnectionManager.GetOwnerAndQualifier() + " @PortalID", myConnection))
                {
                    cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = portalId;

                    using (SqlDataReader dr = cmd.ExecuteReader())
                    {
                        // The HasRows test only skips the loop; with no rows the loop would add
                        // nothing anyway.
                        if (dr.HasRows)
                        {
                            while (dr.Read())
                            {
                                // Each row becomes one link. The casts require CategoryID, TabID
                                // and ModuleID to be non-null integer columns; a DBNull in any of
                                // them makes the cast throw, and the exception leaves the method.
                                returnList.Add(new NotificationCategoryLink() { CategoryId = (int)dr["CategoryID"], TabId = (int)dr["TabID"], ModuleId = (int)dr["ModuleID"] });
                            }
                        }
                    }
                }
            }
            return returnList;
        }// eof GetNotificationCategoryLinks


        /// <summary>
        /// static.insert: notification category link        
        /// </summary>
        /// <param name="portalId"></param>
        /// <param name="categoryId"></param>
        /// <param name="moduleId"></param>
        /// <param name="tabId"></param>
        public static void InsertNotificationCategoryLink(int portalId, int categoryId, int moduleId, int tabId)
        {

            string strQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            using (SqlConnection myConnection = QuasaRiaConnectionManager.GetDBConnection())
            {
                // Both procedures run in one batch: the DELETE first removes every link of the
                // portal, then the INSERT adds the new one. A call therefore replaces the portal's
                // links rather than adding to them. For example, a portal with links to categories
                // 2 and 4, called with category 7, is left with only the link to 7.
                using (SqlCommand cmd = new SqlCommand("dbo.FensaVia_NotificationCategoryLink_DELETE" + strQualifier + " @PortalID "
                    + "dbo.FensaVia_NotificationCategoryLink_INSERT" + strQualifier + " @PortalID,@CategoryID,@ModuleID,@TabID",
                    myConnection))
                {
                    // @PortalID is bound once and is read by both the DELETE and the INSERT
                    // statements in the batch.
                    cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = portalId;
                    cmd.Parameters.Add("@CategoryID", SqlDbType.Int).Value = categoryId;
                    cmd.Parameters.Add("@ModuleID", SqlDbType.Int).Value = moduleId;
                    cmd.Parameters.Add("@TabID", SqlDbType.Int).Value = tabId;

                    cmd.ExecuteNonQuery();
                }
            }
        }// eof InsertNotificationCategoryLink


        /// <summary>
        /// static.update: payment settings
        /// </summary>
        /// <param name="paymentSettings"></param>
        public static void UpdatePaymentSettings(SettingsController.PaymentSettings paymentSettings)
        {
            using (SqlConnection myConnection = QuasaRiaConnectionManager.GetDBConnection())
            {
                // The command text names all twelve placeholders, so every branch below adds each
                // of them, with DBNull.Value for fields that do not apply.
                using (SqlCommand cmd = new SqlCommand("dbo.QuasaRiaSetting_PAYMENT_UPDATE" + QuasaRiaConnectionManager.GetOwnerAndQualifier() + " @PortalID, @PaymentEnabled, @PaymentType, @PayPalKey, @PayPalSandBoxMode, @StoreRegion, @StoreCountry, @PaymentCurrency, @PaymentTaxType, @HomeCountry, @HomeState, @TaxValue",
                    myConnection))
                {
                    // PortalID is the only value sent in every case; all other fields depend on
                    // whether payment is enabled.
                    cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = paymentSettings.PortalID;
                    if (paymentSettings.PaymentEnabled)
                    {
                        cmd.Parameters.Add("@PaymentEnabled", SqlDbType.Bit).Value = paymentSettings.PaymentEnabled;
                        // The enum is cast to byte to match the TinyInt column, so its values must
                        // lie in the 0 to 255 range.
                        cmd.Parameters.Add("@PaymentType", SqlDbType.TinyInt).Value = (byte)paymentSettings.PaymentType;
                        // PayPal credentials are stored only for the PayPal payment type; any
                        // other type clears them to NULL.
                        if (paymentSettings.PaymentType == PaymentType.PayPal)
                        {
                            cmd.Parameters.Add("@PayPalKey", SqlDbType.NVarChar, 4000).Value = paymentSettings.PayPalKey;
                            cmd.Parameters.Add("@PayPalSandBoxMode", SqlDbType.Bit).Value = paymentSettings.PayPalSandBoxMode;
                        }
                        else
                        {
                            cmd.Parameters.Add("@PayPalKey", SqlDbType.NVarChar, 4000).Value = DBNull.Value;
                            cmd.Parameters.Add("@PayPalSandBoxMode", SqlDbType.Bit).Value = DBNull.Value;
                        }
                        // An empty or null region or country is sent as NULL rather than as an
                        // empty string.
                        cmd.Parameters.Add("@StoreRegion", SqlDbType.NVarChar, 8).Value = string.IsNullOrEmpty(paymentSettings.StoreRegion) ? DBNull.Value : (object)paymentSettings.StoreRegion;
                        cmd.Parameters.Add("@StoreCountry", SqlDbType.NVarChar, 8).Value = string.IsNullOrEmpty(paymentSettings.StoreCountry) ? DBNull.Value : (object)paymentSettings.StoreCountry;
                        // The currency is passed as is, without the empty-to-NULL mapping used for
                        // region and country.
                        cmd.Parameters.Add("@PaymentCurrency", SqlDbType.NVarChar, 16).Value = paymentSettings.PaymentCurrency;
                        cmd.Parameters.Add("@PaymentTaxType", SqlDbType.TinyInt).Value = (byte)paymentSettings.PaymentTaxType;
                        // The tax type decides which tax fields keep values. HomeStateOnly keeps
                        // country, state and rate; TaxTables clears all three; StandardTax keeps
                        // only the rate; any other value clears all three. For example,
                        // StandardTax with TaxValue 8.5 stores NULL, NULL and 8.5.
                        if (paymentSettings.PaymentTaxType == PaymentTaxType.HomeStateOnly)
                        {
                            // HomeCountry is passed directly, while an empty HomeState is turned
                            // into NULL on the next line.
                            cmd.Parameters.Add("@HomeCountry", SqlDbType.NVarChar, 8).Value = paymentSettings.HomeCountry;
                            cmd.Parameters.Add("@HomeState", SqlDbType.NVarChar, 8).Value =  string.IsNullOrEmpty(paymentSettings.HomeState)? DBNull.Value : (object)paymentSettings.HomeState;
                            cmd.Parameters.Add("@TaxValue", SqlDbType.Decimal).Value = paymentSettings.TaxValue;
                        }
                        else if (paymentSettings.PaymentTaxType == PaymentTaxType.TaxTables)
                        {
                            cmd.Parameters.Add("@HomeCountry", SqlDbType.NVarChar, 8).Value = DBNull.Value;
                            cmd.Parameters.Add("@HomeState", SqlDbType.NVarChar, 8).Value =  DBNull.Value;
                            cmd.Parameters.Add("@TaxValue", SqlDbType.Decimal).Value = DBNull.Value;
                        }
                        else if (paymentSettings.PaymentTaxType == PaymentTaxType.StandardTax)
                        {
                            cmd.Parameters.Add("@HomeCountry", SqlDbType.NVarChar, 8).Value = DBNull.Value;
                            cmd.Parameters.Add("@HomeState", SqlDbType.NVarChar, 8).Value =  DBNull.Value;
                            cmd.Parameters.Add("@TaxValue", SqlDbType.Decimal).Value = paymentSettings.TaxValue;
                        }
                        else
                        {
                            cmd.Parameters.Add("@HomeCountry", SqlDbType.NVarChar, 8).Value = DBNull.Value;
                            cmd.Parameters.Add("@HomeState", SqlDbType.NVarChar, 8).Value = DBNull.Value;
                            cmd.Parameters.Add("@TaxValue", SqlDbType.Decimal).Value = DBNull.Value;
                        }
                    }
                    else
                    {
                        // With payment disabled, every field other than PortalID is sent as NULL,
                        // including PaymentEnabled itself, so the stored row does not keep the
                        // earlier payment data.
                        cmd.Parameters.Add("@PaymentEnabled", SqlDbType.Bit).Value = DBNull.Value;
                        cmd.Parameters.Add("@PaymentType", SqlDbType.TinyInt).Value = DBNull.Value;
                        cmd.Parameters.Add("@PayPalKey", SqlDbType.NVarChar, 4000).Value = DBNull.Value;
                        cmd.Parameters.Add("@PayPalSandBoxMode", SqlDbType.Bit).Value = DBNull.Value;
                        cmd.Parameters.Add("@StoreRegion", SqlDbType.NVarChar, 8).Value = DBNull.Value;
                        cmd.Parameters.Add("@StoreCountry", SqlDbType.NVarChar, 8).Value = DBNull.Value;
                        cmd.Parameters.Add("@PaymentCurrency", SqlDbType.NVarChar, 16).Value = DBNull.Value;
                        cmd.Parameters.Add("@PaymentTaxType", SqlDbType.TinyInt).Value = DBNull.Value;
                        cmd.Parameters.Add("@HomeCountry", SqlDbType.NVarChar, 8).Value = DBNull.Value;
                        cmd.Parameters.Add("@HomeState", SqlDbType.NVarChar, 8).Value = DBNull.Value;
                        cmd.Parameters.Add("@TaxValue", SqlDbType.Decimal).Value = DBNull.Value;
                    }
                    cmd.ExecuteNonQuery();
                }
            }
        }// eof UpdatePaymentSettings


        #region Portal Custom Roles

        /// <summary>
        /// static.read: get all roles of a portal
        /// </summary>
        /// <param name="PortalID"></param>
        /// <param name="AdminstratorRoleId"></param>
        /// <param name="RegisteredRoleId"></param>
        /// <returns></returns>
        public static System.Data.DataSet GetAllPortalRoles(int PortalID, int AdminstratorRoleId, int RegisteredRoleId)
        {
            System.Data.DataSet dataSet = new System.Data.DataSet();
            string ownerQ = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            try
            {
                using (SqlConnection MyConnection = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // The batch runs two SELECT procedures, so the adapter receives two result
                    // sets: the portal's roles, filtered by the administrator and registered role
                    // ids, and then the custom role rows.
                    using (SqlCommand cmd = new SqlCommand("dbo.FensaVia_PortalRoles_SELECT" + ownerQ
                        +" @PortalID, @AdminstratorRoleId, @RegisteredRoleId " + "dbo.FensaVia_PortalCustomRoles_SELECT" + ownerQ + " @PortalID ", MyConnection))
                    {

                    cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                    cmd.Parameters.Add("@AdminstratorRoleId", SqlDbType.Int).Value = AdminstratorRoleId;
                    cmd.Parameters.Add("@RegisteredRoleId", SqlDbType.Int).Value = RegisteredRoleId;
                        using (System.Data.SqlClient.SqlDataAdapter dataAdapter = new System.Data.SqlClient.SqlDataAdapter(cmd))
                        {
                            // For a batch with several result sets, Fill names the tables from the
                            // given name: the first becomes "PortalRoles" and the second
                            // "PortalRoles1".
                            dataAdapter.Fill(dataSet, "PortalRoles");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, so a failure returns an empty DataSet,
                // or the tables filled before the error.
                DataAccess.LogException(ex, "MSSQL_DB:Settings.DB:GetAllPortalRoles", 1, PortalController.GetCurrentPortalSettings());
            }

            return dataSet;
        }// eof GetAllPortalRoles

        /// <summary>
        /// static.read: get the custom roles of a portal
        /// </summary>
        /// <param name="PortalID"></param>
        /// <param name="AdminstratorRoleId"></param>
        /// <param name="RegisteredRoleId"></param>
        /// <returns></returns>
        public static System.Data.DataSet GetAllCustomPortalRoles(int PortalID, int AdminstratorRoleId, int RegisteredRoleId)
        {
            System.Data.DataSet dataSet = new System.Data.DataSet();
            string ownerQ = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            try
            {
                using (SqlConnection MyConnection = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // This batch passes only @PortalID and @AdminstratorRoleId to the roles
                    // procedure and then selects the custom roles. Its results go into the DataSet
                    // in the same way as in GetAllPortalRoles.
                    using (SqlCommand cmd = new SqlCommand("dbo.FensaVia_PortalRoles_SELECT" + ownerQ
                        + " @PortalID, @AdminstratorRoleId "
                        + "dbo.FensaVia_PortalCustomRoles_SELECT" + ownerQ + " @PortalID ", MyConnection))
                    {

                        cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                        cmd.Parameters.Add("@AdminstratorRoleId", SqlDbType.Int).Value = AdminstratorRoleId;
                        cmd.Parameters.Add("@RegisteredRoleId", SqlDbType.Int).Value = RegisteredRoleId;
                        using (System.Data.SqlClient.SqlDataAdapter dataAdapter = new System.Data.SqlClient.SqlDataAdapter(cmd))
                        {
                            dataAdapter.Fill(dataSet, "PortalRoles");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // As in GetAllPortalRoles, errors are logged and the DataSet, possibly empty, is
                // still returned.
                DataAccess.LogException(ex, "MSSQL_DB:Settings.DB:GetAllCustomPortalRoles", 1, PortalController.GetCurrentPortalSettings());
            }

            return dataSet;
        }// eof GetAllCustomPortalRoles


        /// <summary>
        /// static.read: get the custom roles of a portal as id/name pairs
        /// </summary>
        /// <param name="PortalID"></param>
        /// <param name="AdminstratorRoleId"></param>
        public static Dictionary<int, string> GetAllCustomPortalRoles(int PortalID, int AdminstratorRoleId)
        {
            Dictionary<int, string> dictionary = new Dictionary<int, string>();
            string ownerQ = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            try
            {
                using (SqlConnection MyConnection = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // The batch is the same two-procedure call as in the DataSet overload, but the
                    // results are read with a data reader instead of an adapter.
                    using (SqlCommand cmd = new SqlCommand("dbo.FensaVia_PortalRoles_SELECT" + ownerQ
                        + " @PortalID, @AdminstratorRoleId "
                        + "dbo.FensaVia_PortalCustomRoles_SELECT" + ownerQ + " @PortalID ", MyConnection))
                    {

                        cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                        cmd.Parameters.Add("@AdminstratorRoleId", SqlDbType.Int).Value = AdminstratorRoleId;

                        using (SqlDataReader myReader = cmd.ExecuteReader())
                        {
                            if (myReader.HasRows)
                            {
                                // The loop reads the rows of the first result set returned by the
                                // batch.
                                while (myReader.Read())
                                {
                                    // Dictionary.Add throws on a repeated RoleID. The catch below
                                    // then logs it, and the method returns the pairs added before
                                    // the duplicate.
                                    dictionary.Add((int)myReader["RoleID"], myReader["RoleName"].ToString());
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so callers get an empty or partly filled
                // dictionary on failure.
                DataAccess.LogException(ex, "MSSQL_DB:Settings.DB:GetAllCustomPortalRoles", 1, PortalController.GetCurrentPortalSettings());
            }

            return dictionary;
        }// eof GetAllCustomPortalRoles


        public static void DeleteCustomPortalRoles(int PortalID)
        {
            using (SqlConnection myConnection = QuasaRiaConnectionManager.GetDBConnection())
            {
                // There is no try/catch, so a failed delete propagates to the caller, unlike
                // AddCustomPortalRole.
                using (SqlCommand cmd = new SqlCommand("dbo.FensaVia_PortalCustomRoles_DELETE" + QuasaRiaConnectionManager.GetOwnerAndQualifier() + " @PortalID", myConnection))
                {
                    cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                    
                    cmd.ExecuteNonQuery();
                }
            }
        }// eof DeleteCustomPortalRoles

        public static void AddCustomPortalRole(int PortalID, int RoleID)
        {
            try
            {
                using (SqlConnection MyConnection = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // Each call inserts one portal and role pair; calling it once per role after
                    // DeleteCustomPortalRoles rebuilds the portal's role set.
                    using (SqlCommand cmd = new SqlCommand("dbo.FensaVia_PortalCustomRoles_INSERT" + QuasaRiaConnectionManager.GetOwnerAndQualifier() + " @PortalID, @RoleID", MyConnection))
                    {

                        cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                        cmd.Parameters.Add("@RoleID", SqlDbType.Int).Value = RoleID;
                       cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed, so the caller cannot tell whether the role
                // was added.
                DataAccess.LogException(ex, "MSSQL_DB:Settings.DB:AddCustomPortalRole", 1, PortalController.GetCurrentPortalSettings());
            }
        
        }// eof AddCustomPortalRole

        #endregion portal custom roles

        #region Portal Sharing

        /// <summary>
        /// static.read: CfFilterSettingsInicialization
        /// </summary>
        /// <param name="portalId"></param>
        /// <param name="moduleId"></param>
        /// <returns></returns>
        public static CfFilterSettingsInicialization GetCfFilterSettingsInicialization(int portalId, int moduleId)
        {
            string ownerQ = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            // The method returns null when the query yields no row, so callers must check for null
            // before using the result.
            CfFilterSettingsInicialization returnObject = null;

           
            using (SqlConnection myConnection = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand cmd = new SqlCommand("dbo.FensaVia_PortalSharing_SELECT" + ownerQ + " @PortalID, @ModuleID "
                    + "dbo.FensaVia_PortalSearchWordsBlock_SELECT" + ownerQ + " @PortalID, @ModuleID", myConnection))
                {
                    using (SqlDataAdapter MyDataAdapter = new SqlDataAdapter(cmd))
                    {

                                cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = portalId;
                                cmd.Parameters.Add("@ModuleID", SqlDbType.Int).Value = moduleId;

                                // CommandBehavior.SingleRow tells the provider that only the first
                                // row of the first result set is needed.
                                using (SqlDataReader myReader = cmd.ExecuteReader(CommandBehavior.SingleRow))
                                {
                                    if (myReader.HasRows)
                                    {
                                        returnObject = new CfFilterSettingsInicialization();
                                        myReader.Read();
                                        // The flag column is cast straight to bool, so a NULL
                                        // IsPortalSettingsSource value makes the cast throw, and
                                        // no catch here stops it.
                                        returnObject.IsPortalFilterSettingsSource = (bool)myReader["IsPortalSettingsSource"];
                                    }
                                }
                          }
                }
            }
            return returnObject;
        }//eof GetCfFilterSettingsInicialization



        // updates the common filter settings flag for either a portal or a module instance
        public static void UpdateCFFilterFlag(int? PortalID, int? ModuleID)
        {
            // Exactly one of the two ids must be given: both missing or both present makes the
            // method return without touching the database. For example, (5, null) runs the portal
            // update and (null, 12) runs the module update.
            if ((!PortalID.HasValue && !ModuleID.HasValue)||(PortalID.HasValue && ModuleID.HasValue)) { return; }
            try
            {
                using (SqlConnection MyConnection = QuasaRiaConnectionManager.GetDBConnection())
                {
                    string sql = string.Empty;
                    // The same update procedure is called in both cases; only the bound parameter
                    // name and value differ.
                    if (PortalID.HasValue)
                    {
                        sql = "dbo.FensaVia_PortalSearchWordsBlock_UPDATE" + QuasaRiaConnectionManager.GetOwnerAndQualifier() + " @PortalID";
                    }
                    else
                    {
                        sql = "dbo.FensaVia_PortalSearchWordsBlock_UPDATE" + QuasaRiaConnectionManager.GetOwnerAndQualifier() + " @ModuleID";
                    }

                    using (SqlCommand cmd = new SqlCommand(sql, MyConnection))
                    {
                        if (PortalID.HasValue)
                        {
                            // PortalID is known to have a value here, so the boxed int is sent and
                            // not a null.
                            cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                        }
                        else
                        {
                            cmd.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                        }
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so a failed update is invisible to the
                // caller.
                DataAccess.LogException(ex, "MSSQL_DB:Settings.DB:UpdateCFFilterFlag", 1, PortalController.GetCurrentPortalSettings());
            }
        }// eof UpdateCFFilterFlag

        /// <summary>
        /// static.read: ids of the portals shared with a module instance, 
        /// empty when the only one is the given portal
        /// </summary>
        /// <param name="portalId"></param>
        /// <param name="moduleId"></param>
        /// <returns></returns>
        public static List<int> GetPortalSharingIdList(int portalId, int moduleId)
        {
            List<int> returnList = new List<int>();
            try
            {
                using (SqlConnection myConnection = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand cmd = new SqlCommand("dbo.FensaVia_PortalSharing_SELECT" + QuasaRiaConnectionManager.GetOwnerAndQualifier() + " @PortalID, @ModuleID", myConnection))
                    {

                        cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = portalId;
                        cmd.Parameters.Add("@ModuleID", SqlDbType.Int).Value = moduleId;

                        // CommandBehavior.SingleResult limits reading to the first result set,
                        // which holds the shared portal ids.
                        using (SqlDataReader myReader = cmd.ExecuteReader(CommandBehavior.SingleResult))
                        {

                            if (myReader.HasRows)
                            {
                                while (myReader.Read())
                                {
                                    returnList.Add((int)myReader["PortalID"]);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, "MSSQL_DB:Settings.DB:GetPortalSharingIdList", 1, PortalController.GetCurrentPortalSettings());
            }

            // This check runs after the catch, so it also applies to a list that was cut short by
            // an error. A list holding only the caller's own portal counts as no sharing and
            // becomes empty. For example, [3] with portalId 3 becomes [], while [3, 7] and [7] are
            // returned unchanged.
            if (returnList.Count == 1 && returnList[0] ==portalId)
            {
                returnList.RemoveAt(0);
            }

            return returnList;
        }// eof GetPortalSharingIdList

        /// <summary>
        /// static.delete: portal sharing data of a portal
        /// </summary>
        /// <param name="PortalID"></param>        
        public static void DeletePortalSharing(int PortalID)
        {
            string strQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            using (SqlConnection myConnection = QuasaRiaConnectionManager.GetDBConnection())
            {
                // Five delete procedures run in one batch in this order: sharing, search-word
                // block, comment filter words by destination portal, portal mapping, then news
                // list settings. All of them read the single @PortalID parameter.
                using (SqlCommand cmd = new SqlCommand("dbo.FensaVia_PortalSharing_DELETE" + strQualifier + " @PortalID "
                    + "dbo.FensaVia_PortalSearchWordsBlock_DELETE" + strQualifier + " @PortalID "
                    + "dbo.FensaVia_CommentFilterWord_DELETEByDestinationPortal" + strQualifier + " @PortalID "
                    + "dbo.FensaVia_PortalMapping_DELETE" + strQualifier + " @PortalID "
                    + "dbo.FensaVia_PortalNewsListSetting_DELETE" + strQualifier + " @PortalID",
                    myConnection))
                {
                    cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                    // There is no try/catch, so an error in any statement of the batch reaches the
                    // caller.
                    cmd.ExecuteNonQuery();
                }
            }
        }// eof DeletePortalSharing

        #endregion portal sharing
    }// eof SettingsDB
}
