/*
 * Reads and writes payment rows for event registrations, payment process log entries, per-portal
 * tax rates and per-article cost lines in SQL Server. Each method opens its own connection from
 * QuasaRiaConnectionManager and puts the owner-and-qualifier prefix it returns in front of every
 * table name. Caller-supplied values always go in as typed parameters. The single-row readers
 * build one object from the first row, round money to two places, and return null when no row
 * matches. The update methods report success through a trailing SELECT, and the cost method
 * returns an id. Every method except GetPortalEventTaxes logs errors from its try block through
 * DataAccess.LogException and returns a default instead of throwing.
 */
using System;

using System.Xml.Linq;
using DotNetNuke.Entities.Portals;
using System.Data.SqlClient;
using System.Data;
using System.Globalization;

namespace EvriRen.Modules.LanraVexNews.Events
{
    public static partial class EventsDataDB
    {

        /// <summary>
        /// Loads the payment row for one registration, including its InvoiceGUID, which the two
        /// Info readers below do not select. Returns null when no row matches or when any step
        /// inside the try fails. For example, a NULL money or InvoiceGUID column throws on
        /// conversion, and so does a PaymentStatus column that does not unbox as a byte.
        /// </summary>
        public static EventPayment GetEventPayment(int registrationId)
        {
            EventPayment eventPaymentInfo = null;

            // This call sits before the try, so a failure here reaches the caller instead of being
            // logged.
            string ownerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            try
            {

                string spQuery = "";
                spQuery += " SELECT EventUserItemID,InvoiceGUID,SubTotal,Discount,TaxValue,EstimatedTotal,PaymentXML,PaymentStatus";
                // The prefix is concatenated into the SQL text because object names cannot be
                // parameters. The registration id itself is bound as @EventUserItemID below.
                spQuery += " FROM " + ownerAndQualifier + "garratra_EventPayments";
                spQuery += " WHERE EventUserItemID=@EventUserItemID";
                

                using (var sqlConnection = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (var cmd = new SqlCommand(spQuery, sqlConnection))
                    {
                        cmd.Parameters.Add("@EventUserItemID", SqlDbType.Int).Value = registrationId;
                        // SingleRow asks the provider for one row only. If several payment rows
                        // shared the id, only the first one returned would be read.
                        using (var dataReader = cmd.ExecuteReader(CommandBehavior.SingleRow))
                        {
                            if (dataReader.HasRows)
                            {
                                dataReader.Read();
                                // Money values are rounded to two places away from zero, so a
                                // stored 12.345 becomes 12.35 instead of the 12.34 that
                                // Math.Round's default banker's rounding gives. InvoiceGUID and
                                // PaymentStatus are unboxed directly, so their columns must come
                                // back as uniqueidentifier and tinyint.
                                eventPaymentInfo = new EventPaymentInfo
                                {
                                    EventUserItemID = registrationId,
                                    InvoiceGUID = (Guid)dataReader["InvoiceGUID"],
                                    SubTotal = Math.Round(Convert.ToDecimal(dataReader["SubTotal"], CultureInfo.InvariantCulture), 2, MidpointRounding.AwayFromZero),
                                    Discount = Math.Round(Convert.ToDecimal(dataReader["Discount"], CultureInfo.InvariantCulture), 2, MidpointRounding.AwayFromZero),
                                    TaxValue = Math.Round(Convert.ToDecimal(dataReader["TaxValue"], CultureInfo.InvariantCulture), 2, MidpointRounding.AwayFromZero),
                                    EstimatedTotal = Math.Round(Convert.ToDecimal(dataReader["EstimatedTotal"], CultureInfo.InvariantCulture), 2, MidpointRounding.AwayFromZero),
                                    PaymentStatus = (payment_status)(byte)dataReader["PaymentStatus"]
                                };

                                // A NULL column reads as DBNull, whose ToString is empty, so
                                // PaymentXML stays unset. Any non-empty text must be well-formed
                                // XML, or XDocument.Parse throws and the catch returns null.
                                if (!string.IsNullOrEmpty(dataReader["PaymentXML"].ToString()))
                                {
                                    eventPaymentInfo.PaymentXML = XDocument.Parse(dataReader["PaymentXML"].ToString());
                                }
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {

                // The variable is already assigned by the time XML parsing runs, so this reset
                // keeps a half-filled object from reaching the caller when parsing throws.
                eventPaymentInfo = null;
                DataAccess.LogException(ex, "EventsDataDB.GetEventPayment", DataAccess.NewsLogType.Error, PortalController.GetCurrentPortalSettings());

            }

            return eventPaymentInfo;
        }


        /// <summary>
        /// Does the same read as GetEventPayment but leaves out InvoiceGUID. It also sets
        /// TransactionExists, which shows whether a transaction row references the registration.
        /// </summary>
        public static EventPaymentInfo GetEventPaymentInfo(int registrationId)
        {
            EventPaymentInfo eventPaymentInfo = null;

            string ownerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            try
            {

                string spQuery = "";
                spQuery += " SELECT EventUserItemID,SubTotal,Discount,TaxValue,EstimatedTotal,PaymentXML,PaymentStatus,tn.TransactionID AS TransactionExists";
                spQuery += " FROM " + ownerAndQualifier + "garratra_EventPayments";
                // The LEFT JOIN keeps the payment row even with no transaction, and the aliased
                // TransactionID then comes back NULL. Several transactions for one registration
                // give several joined rows, and SingleRow keeps only the first.
                spQuery += " LEFT JOIN " + ownerAndQualifier + "garratra_EventTransactions AS tn";
                spQuery += " ON EventUserItemID = tn.RegistrationID";
                spQuery += " WHERE EventUserItemID=@EventUserItemID";
                

                using (var sqlConnection = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (var cmd = new SqlCommand(spQuery, sqlConnection))
                    {
                        cmd.Parameters.Add("@EventUserItemID", SqlDbType.Int).Value = registrationId;
                        using (var dataReader = cmd.ExecuteReader(CommandBehavior.SingleRow))
                        {
                            if (dataReader.HasRows)
                            {
                                dataReader.Read();
                                eventPaymentInfo = new EventPaymentInfo
                                {
                                    EventUserItemID = registrationId,
                                    SubTotal = Math.Round(Convert.ToDecimal(dataReader["SubTotal"], CultureInfo.InvariantCulture), 2, MidpointRounding.AwayFromZero),
                                    Discount = Math.Round(Convert.ToDecimal(dataReader["Discount"], CultureInfo.InvariantCulture), 2, MidpointRounding.AwayFromZero),
                                    TaxValue = Math.Round(Convert.ToDecimal(dataReader["TaxValue"], CultureInfo.InvariantCulture), 2, MidpointRounding.AwayFromZero),
                                    EstimatedTotal =  Math.Round(Convert.ToDecimal(dataReader["EstimatedTotal"], CultureInfo.InvariantCulture), 2, MidpointRounding.AwayFromZero),
                                    PaymentStatus = (payment_status)(byte)dataReader["PaymentStatus"],
                                  
                                };

                                if (!string.IsNullOrEmpty(dataReader["PaymentXML"].ToString()))
                                {
                                    eventPaymentInfo.PaymentXML = XDocument.Parse(dataReader["PaymentXML"].ToString());
                                }

                                // This is true when the joined row carried a TransactionID value.
                                // A payment with no matching transaction yields DBNull here and so
                                // false.
                                eventPaymentInfo.TransactionExists = !(dataReader["TransactionExists"] is DBNull);

                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {

                eventPaymentInfo = null;
                DataAccess.LogException(ex, "EventsDataDB.GetEventPaymentInfo", DataAccess.NewsLogType.Error, PortalController.GetCurrentPortalSettings());

            }

            return eventPaymentInfo;
        }

        /// <summary>
        /// Works like GetEventPaymentInfo, but the row must also carry the given invoice GUID. A
        /// correct registration id paired with a different invoice returns null. The GUID is only
        /// used to filter and is not copied into the result.
        /// </summary>
        public static EventPaymentInfo GetPaymentData(int RegistrationID,Guid InvoiceGUID)
        {
            EventPaymentInfo eventPaymentInfo = null;

            string ownerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            try
            {

                string spQuery = "";
                spQuery += " SELECT EventUserItemID,SubTotal,Discount,TaxValue,EstimatedTotal,PaymentXML,PaymentStatus,tn.TransactionID AS TransactionExists";
                spQuery += " FROM " + ownerAndQualifier + "garratra_EventPayments";
                spQuery += " LEFT JOIN " + ownerAndQualifier + "garratra_EventTransactions AS tn";
                spQuery += " ON EventUserItemID = tn.RegistrationID";
                spQuery += " WHERE EventUserItemID=@EventUserItemID and InvoiceGUID=@InvoiceGUID";


                using (var sqlConnection = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (var cmd = new SqlCommand(spQuery, sqlConnection))
                    {
                        cmd.Parameters.Add("@EventUserItemID", SqlDbType.Int).Value = RegistrationID;
                        // The GUID is bound as UniqueIdentifier, so SQL Server compares GUID to
                        // GUID and not against text.
                        cmd.Parameters.Add("@InvoiceGUID", SqlDbType.UniqueIdentifier).Value = InvoiceGUID;
                        using (var dataReader = cmd.ExecuteReader(CommandBehavior.SingleRow))
                        {
                            if (dataReader.HasRows)
                            {
                                dataReader.Read();
                                eventPaymentInfo = new EventPaymentInfo
                                {
                                    EventUserItemID = RegistrationID,
                                    SubTotal = Math.Round(Convert.ToDecimal(dataReader["SubTotal"], CultureInfo.InvariantCulture), 2, MidpointRounding.AwayFromZero),
                                    Discount = Math.Round(Convert.ToDecimal(dataReader["Discount"], CultureInfo.InvariantCulture), 2, MidpointRounding.AwayFromZero),
                                    TaxValue = Math.Round(Convert.ToDecimal(dataReader["TaxValue"], CultureInfo.InvariantCulture), 2, MidpointRounding.AwayFromZero),
                                    EstimatedTotal = Math.Round(Convert.ToDecimal(dataReader["EstimatedTotal"], CultureInfo.InvariantCulture), 2, MidpointRounding.AwayFromZero),
                                    PaymentStatus = (payment_status)(byte)dataReader["PaymentStatus"],
                                };

                                if (!string.IsNullOrEmpty(dataReader["PaymentXML"].ToString()))
                                {
                                    eventPaymentInfo.PaymentXML = XDocument.Parse(dataReader["PaymentXML"].ToString());
                                }

                                eventPaymentInfo.TransactionExists = !(dataReader["TransactionExists"] is DBNull);

                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {

                eventPaymentInfo = null;
                DataAccess.LogException(ex, "EventsDataDB.GetPaymentData", DataAccess.NewsLogType.Error, PortalController.GetCurrentPortalSettings());

            }

            return eventPaymentInfo;
        }

        /// <summary>
        /// Reads one process-log entry for a registration from the view, or returns null. There is
        /// no explicit reset in the catch, and none is needed: the variable is only assigned once
        /// the whole object initializer has run, so a failed conversion leaves it null.
        /// </summary>
        public static EventPaymentProcessData GetEventPaymentProcessData(int RegistrationID)
        {
            EventPaymentProcessData eventPaymentProcessData = null;
            try
            {

                string spQuery = "";
                // SELECT * means the mapping below depends on the view exposing Id, TransactionID,
                // ProcessDateTime, Message and PaymentStatus under those names. There is no ORDER
                // BY, so with several entries per registration the server decides which row comes
                // first.
                spQuery += " SELECT * FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "garratra_EventPaymentProcessData_View";
                spQuery += " WHERE EventUserItemID=@RegistrationID";
                                

                using (var sqlConnection = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (var cmd = new SqlCommand(spQuery, sqlConnection))
                    {
                        cmd.Parameters.Add("@RegistrationID", SqlDbType.Int).Value = RegistrationID;
                        using (var dataReader = cmd.ExecuteReader(CommandBehavior.SingleRow))
                        {
                            if (dataReader.HasRows)
                            {
                                dataReader.Read();
                                // TransactionID, Message and PaymentStatus use ToString, so NULLs
                                // become empty strings. Id and ProcessDateTime go through Convert,
                                // which throws on DBNull and sends control to the catch.
                                eventPaymentProcessData = new EventPaymentProcessData
                                {
                                    Id = Convert.ToInt32(dataReader["Id"]),
                                    EventUserItemID = RegistrationID,
                                    TransactionID = dataReader["TransactionID"].ToString(),
                                    ProcessDateTime = Convert.ToDateTime(dataReader["ProcessDateTime"]),
                                    Message = dataReader["Message"].ToString(),
                                    PaymentStatus = dataReader["PaymentStatus"].ToString(),
                                };

                             
                            }
                        }
                    }
                }

            }
            catch(Exception ex)
            {
                DataAccess.LogException(ex, "EventsDataDB.GetEventPaymentProcessData", DataAccess.NewsLogType.Error, PortalController.GetCurrentPortalSettings());
            }

            return eventPaymentProcessData;
        }

        /// <summary>
        /// Overwrites the four amounts and the payment XML of an existing payment row and leaves
        /// PaymentStatus and InvoiceGUID as they are. Returns true only when a row with the given
        /// EventUserItemID exists, and false on a missing row or a logged error.
        /// </summary>
        public static bool UpdateEventUserPaymentDetails(EventPayment eventPaymentInfo)
        {
            bool UpdateSuccess = false;

            try
            {

                string ownerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();

                string sqlQuery = "";
                sqlQuery += " UPDATE " + ownerAndQualifier + "[garratra_EventPayments]";
                sqlQuery += " SET[SubTotal] = @SubTotal";
                sqlQuery += " ,[Discount] = @Discount";
                sqlQuery += " ,[TaxValue] = @TaxValue";
                sqlQuery += " ,[EstimatedTotal] = @EstimatedTotal";
                sqlQuery += " ,[PaymentXML] = @PaymentXML";
                sqlQuery += " WHERE EventUserItemID = @EventUserItemID";
                // The trailing SELECT makes ExecuteScalar return 1 when the row exists and null
                // when it does not. Convert.ToBoolean turns these into true and false. The result
                // confirms the row is there, not that any value actually changed.
                sqlQuery += $" SELECT TOP 1 1 from {ownerAndQualifier}garratra_EventPayments WHERE EventUserItemID = @EventUserItemID";

                using (var sqlConnection = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (var cmd = new SqlCommand(sqlQuery, sqlConnection))
                    {
                        cmd.Parameters.Add("@EventUserItemID", SqlDbType.Int).Value = eventPaymentInfo.EventUserItemID;
                        cmd.Parameters.Add("@SubTotal", SqlDbType.Money).Value = eventPaymentInfo.SubTotal;
                        cmd.Parameters.Add("@Discount", SqlDbType.Money).Value = eventPaymentInfo.Discount;
                        cmd.Parameters.Add("@TaxValue", SqlDbType.Money).Value = eventPaymentInfo.TaxValue;
                        cmd.Parameters.Add("@EstimatedTotal", SqlDbType.Money).Value = eventPaymentInfo.EstimatedTotal;
                        // CreateReader is called on PaymentXML, so a null document throws here,
                        // gets logged, and the method returns false. SqlXml wraps the reader so
                        // the XML goes into an Xml-typed parameter.
                        cmd.Parameters.Add("@PaymentXML", SqlDbType.Xml).Value = new System.Data.SqlTypes.SqlXml(eventPaymentInfo.PaymentXML.CreateReader());

                        UpdateSuccess = Convert.ToBoolean(cmd.ExecuteScalar());
                    }
                }

            }
            catch (Exception ex)
            {
                // The logged name is UpdateEventPaymentDetails, not the method's own name, so log
                // searches for this method must use that string.
                DataAccess.LogException(ex, "EventsDataDB.UpdateEventPaymentDetails", DataAccess.NewsLogType.Error, PortalController.GetCurrentPortalSettings());

            }

            return UpdateSuccess;
        }

        /// <summary>
        /// Appends one entry to the payment process log for a registration. Failures are only
        /// logged and nothing is returned, so the caller cannot tell whether the row was written.
        /// </summary>
        public static void InsertEventPaymentProcessData(EventPaymentProcessData eventPaymentProcessData)
        {
            try
            {
                string ownerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();

                string sqlQuery = "";
                sqlQuery += " INSERT INTO " + ownerAndQualifier + "garratra_EventPaymentProcessData";
                sqlQuery += " (EventUserItemID,TransactionID,[Message],IPNMessage,PaymentStatus)";
                sqlQuery += " VALUES";
                sqlQuery += " (@EventUserItemID,@TransactionID,@Message,@IPNMessage,@PaymentStatus)";

                using (var sqlConnection = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (var cmd = new SqlCommand(sqlQuery, sqlConnection))
                    {
                        cmd.Parameters.Add("@EventUserItemID", SqlDbType.Int).Value = eventPaymentProcessData.EventUserItemID;
                        // A null TransactionID is stored as an empty string, and a null Message is
                        // stored as SQL NULL. IPNMessage and PaymentStatus are passed through
                        // unchanged.
                        cmd.Parameters.Add("@TransactionID", SqlDbType.NVarChar,50).Value = eventPaymentProcessData.TransactionID== null ? "" : eventPaymentProcessData.TransactionID;
                        cmd.Parameters.Add("@Message", SqlDbType.NVarChar,4000).Value = (object)eventPaymentProcessData.Message ?? DBNull.Value;
                        cmd.Parameters.Add("@IPNMessage", SqlDbType.NVarChar,4000).Value = eventPaymentProcessData.IPNMessage;
                        cmd.Parameters.Add("@PaymentStatus", SqlDbType.NVarChar,50).Value = eventPaymentProcessData.PaymentStatus;

                        cmd.ExecuteNonQuery();
                    }
                }

            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, "EventsDataDB.InsertEventPaymentProcessData", DataAccess.NewsLogType.Error, PortalController.GetCurrentPortalSettings());
            }
        }

      

        /// <summary>
        /// Sets only PaymentStatus for one registration. It stores the enum's byte value in a
        /// tinyint column, which matches the (byte) unboxing the readers use to cast it back.
        /// Returns true when the row exists, using the same trailing SELECT and Convert.ToBoolean
        /// step as UpdateEventUserPaymentDetails.
        /// </summary>
        public static bool UpdatePaymentStatusByRegistrationID(int RegistrationID, payment_status PaymentStatus)
        {
            bool UpdateSuccess = false;

            try
            {

                string ownerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();

                string sqlQuery = "";
                sqlQuery += " UPDATE " + ownerAndQualifier + "[garratra_EventPayments]";
                sqlQuery += " SET[PaymentStatus] = @PaymentStatus";
                sqlQuery += " WHERE EventUserItemID = @EventUserItemID";
                sqlQuery += " SELECT TOP 1 1 from " + ownerAndQualifier + "garratra_EventPayments WHERE EventUserItemID = @EventUserItemID";

                using (var sqlConnection = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (var cmd = new SqlCommand(sqlQuery, sqlConnection))
                    {
                        cmd.Parameters.Add("@EventUserItemID", SqlDbType.Int).Value = RegistrationID;
                        cmd.Parameters.Add("@PaymentStatus", SqlDbType.TinyInt).Value = (byte)PaymentStatus;

                        UpdateSuccess = Convert.ToBoolean(cmd.ExecuteScalar());
                    }
                }

            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, "EventsDataDB.UpdatePaymentStatusByRegistrationID", DataAccess.NewsLogType.Error, PortalController.GetCurrentPortalSettings());

            }

            return UpdateSuccess;
        }

        /// <summary>
        /// Adds a tax rate for a portal, country and region triple only if no row for that triple
        /// exists. A repeat call leaves the stored TaxValue unchanged and reports nothing. Within
        /// this file, replacing a rate therefore takes DeletePortalEventTaxe followed by this
        /// insert.
        /// </summary>
        public static void InsertEventTaxToPortal(int PortalID,string Country, string Region, decimal TaxValue)
        {
            try
            {

                string ownerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();

                string sqlQuery = "";
                // The existence check and the INSERT run as one batch, so the INSERT executes only
                // when the SELECT finds no row.
                sqlQuery += " IF NOT EXISTS (SELECT TOP 1 1 FROM " + ownerAndQualifier + "garratra_EventTaxes WHERE PortalID=@PortalID and Country=@Country and Region=@Region)";
                sqlQuery += " INSERT INTO " + ownerAndQualifier + "garratra_EventTaxes";
                sqlQuery += " (PortalID,Country,Region,TaxValue)";
                sqlQuery += " VALUES";
                sqlQuery += " (@PortalID,@Country,@Region,@TaxValue)";

                using (var sqlConnection = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (var cmd = new SqlCommand(sqlQuery, sqlConnection))
                    {
                        cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                        cmd.Parameters.Add("@Country", SqlDbType.NVarChar, 8).Value = Country;
                        cmd.Parameters.Add("@Region", SqlDbType.NVarChar, 8).Value = Region;
                        // No precision or scale is set on this Decimal parameter, so the provider
                        // infers them from the value passed.
                        cmd.Parameters.Add("@TaxValue", SqlDbType.Decimal).Value = TaxValue;

                        cmd.ExecuteNonQuery();
                    }
                }

            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, "EventsDataDB.InsertEventTaxToPortal", DataAccess.NewsLogType.Error, PortalController.GetCurrentPortalSettings());
            }
        }

        /// <summary>
        /// Returns the tax rows of one portal as a DataSet holding a table named Taxes with
        /// Country, Region and TaxValue. There is no try/catch here, so connection and query errors
        /// go straight to the caller.
        /// </summary>
        public static DataSet GetPortalEventTaxes(int PortalID)
        {
            DataSet ds = new DataSet();
            using (var sqlConnection = QuasaRiaConnectionManager.GetDBConnection())
            {
                string ownerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();

                string spQuery = "";
                spQuery += " SELECT Country,Region,TaxValue";
                spQuery += " FROM " + ownerAndQualifier + "garratra_EventTaxes" + "";
                spQuery += " WHERE PortalID=@PortalID";

                using (var cmd = new SqlCommand(spQuery, sqlConnection))
                {
                    cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;

                    using (var sqlDataAdap = new SqlDataAdapter(cmd))
                    {
                        sqlDataAdap.Fill(ds, "Taxes");
                    }
                }
            }

            return ds;
        }

        /// <summary>
        /// Looks up one rate by portal, country and region. When nothing matches, or a logged error
        /// occurs, the TaxTableValue comes back as constructed, with neither Exists nor Value set
        /// here. Callers should check Exists before trusting Value.
        /// </summary>
        public static TaxTableValue GetPortalEventTax(int PortalID, string Country, string Region)
        {
            TaxTableValue result = new TaxTableValue();

            try
            {
                using (var sqlConnection = QuasaRiaConnectionManager.GetDBConnection())
                {
                    string ownerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();

                    string spQuery = "";
                    spQuery += " SELECT TaxValue";
                    spQuery += " FROM " + ownerAndQualifier + "garratra_EventTaxes" + "";
                    spQuery += " WHERE PortalID=@PortalID and Country=@Country and Region=@Region";

                    using (var cmd = new SqlCommand(spQuery, sqlConnection))
                    {
                        cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                        // Null and empty country or region are both sent as an empty string. They
                        // match rows stored with empty text, never rows holding SQL NULL, because
                        // = never matches NULL.
                        cmd.Parameters.Add("@Country", SqlDbType.NVarChar, 8).Value = string.IsNullOrEmpty(Country) ? "" : Country;
                        cmd.Parameters.Add("@Region", SqlDbType.NVarChar, 8).Value = string.IsNullOrEmpty(Region) ? "" : Region;

                        using (var dataReader = cmd.ExecuteReader(CommandBehavior.SingleRow))
                        {
                            if (dataReader.HasRows)
                            {
                                dataReader.Read();
                                result.Exists = true;
                                // Unlike the payment amounts, the rate is returned as stored,
                                // without rounding.
                                result.Value = Convert.ToDecimal(dataReader["TaxValue"], CultureInfo.InvariantCulture);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, "EventsDataDB.GetPortalEventTax", DataAccess.NewsLogType.Error, PortalController.GetCurrentPortalSettings());
            }
             
            return result;
        }

        /// <summary>
        /// Deletes the rate for an exact portal, country and region match. A triple with no row
        /// deletes nothing and is not reported. Unlike GetPortalEventTax, this method does not turn
        /// null or empty country and region into empty strings.
        /// </summary>
        public static void DeletePortalEventTaxe(int PortalID, string Country, string Region)
        {
            try
            {
                using (var sqlConnection = QuasaRiaConnectionManager.GetDBConnection())
                {
                    string ownerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();

                    string sqlQuery = "";
                    sqlQuery += " DELETE FROM " + ownerAndQualifier + "garratra_EventTaxes";
                    sqlQuery += " WHERE PortalID=@PortalID and Country=@Country and Region=@Region";

                    using (var cmd = new SqlCommand(sqlQuery, sqlConnection))
                    {
                        cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                        cmd.Parameters.Add("@Country", SqlDbType.NVarChar, 8).Value = Country;
                        cmd.Parameters.Add("@Region", SqlDbType.NVarChar, 8).Value = Region;

                        cmd.ExecuteNonQuery();
                    }
                }

            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, "EventsDataDB.DeletePortalEventTaxe", DataAccess.NewsLogType.Error, PortalController.GetCurrentPortalSettings());
            }
        }

        /// <summary>
        /// When eventPaymentCost.Id is 0, inserts a new cost line for the article and returns its
        /// identity. Otherwise it updates that line and returns the passed Id. A logged error
        /// returns 0, the same value as the insert marker.
        /// </summary>
        public static int InsertUpdateEventPaymentCost(int ArticleID, EventPaymentCost eventPaymentCost)
        {
            int index = 0; 
            try
            {

                string ownerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();

                string sqlQuery = "";
                sqlQuery += " IF (@Id = 0)";
                sqlQuery += " BEGIN";
                sqlQuery += " INSERT INTO " + ownerAndQualifier + "garratra_EventPaymentCosts";
                sqlQuery += " (ArticleID,CostName,CostValue,Position)";
                sqlQuery += " VALUES";
                sqlQuery += " (@ArticleID,@CostName,@CostValue,@Position)";
                // SCOPE_IDENTITY gives the id created by this INSERT in this scope as a decimal.
                // Convert.ToInt32 below turns it into an int, so a new row 57 comes back as 57.0
                // and leaves as 57.
                sqlQuery += " SELECT SCOPE_IDENTITY()";
                sqlQuery += " END";
                sqlQuery += " ELSE";
                sqlQuery += " BEGIN";
                sqlQuery += " UPDATE " + ownerAndQualifier + "garratra_EventPaymentCosts";
                sqlQuery += " SET CostName=@CostName,CostValue=@CostValue,Position=@Position";
                // The ArticleID condition limits the update to lines of the given article. SELECT
                // @Id still returns the passed Id when no row matched, so a non-zero result does
                // not prove that a row changed.
                sqlQuery += " WHERE ArticleID=@ArticleID and Id=@Id";                
                sqlQuery += " SELECT @Id";
                sqlQuery += " END";
                
                using (var sqlConnection = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (var cmd = new SqlCommand(sqlQuery, sqlConnection))
                    {
                        cmd.Parameters.Add("@Id", SqlDbType.Int).Value = eventPaymentCost.Id;
                        cmd.Parameters.Add("@ArticleID", SqlDbType.Int).Value = ArticleID;
                        cmd.Parameters.Add("@CostName", SqlDbType.NVarChar,256).Value = eventPaymentCost.Name;
                        cmd.Parameters.Add("@CostValue", SqlDbType.Money).Value = eventPaymentCost.Value;
                        // Position is sent as TinyInt, which holds values from 0 to 255.
                        cmd.Parameters.Add("@Position", SqlDbType.TinyInt).Value = eventPaymentCost.Position;

                        index = Convert.ToInt32(cmd.ExecuteScalar());
                    }
                }

            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, "EventsDataDB.InsertUpdateEventPaymentCost", DataAccess.NewsLogType.Error, PortalController.GetCurrentPortalSettings());
            }

            return index;
        }

    }
    
}
