/*
 * Reads and writes the currency tables for a portal: CurrencyItems holds currency definitions,
 * ExchangeRate holds each portal's rates against a base currency, and LocaleCurrencies maps
 * locales to currency codes. Every method builds SQL with the owner-and-qualifier prefix, runs one
 * parameterised command on a connection from QuasaRiaConnectionManager, and disposes the
 * connection when its using block ends. The base-currency methods maintain the ExchangeRate row
 * for the base code, with rate 1 and unit 1, while the add, update and remove methods manage the
 * rows for other codes. Some methods catch, log and return 0; the rest let database exceptions
 * reach the caller.
 */
using System;
using System.Collections.Generic;

using System.Data;
using System.Data.SqlClient;

namespace EvriRen.Modules.LanraVexNews.CustomFields
{
    public static partial class CustomFieldsDB
    {
        /// <summary>
        /// Seeds one currency definition under PortalID -1, so only one row exists for each ACode.
        /// Because the existence check and the insert run as a single batch, calling this
        /// repeatedly with the same ACode adds nothing after the first call. No Open call appears,
        /// so the connection from GetDBConnection must already be open.
        /// </summary>
        public static void InsertCurrencyFromIsoXML(string ACode, int NCode, string Currency)
        {
            string Owner;
            Owner = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                // Owner is placed directly in front of each bracketed table name, so its value
                // must carry its own trailing separator or be empty.
                string sql = "IF NOT EXISTS (SELECT 1 FROM " + Owner;
                sql += "[CurrencyItems] WHERE [ACode] = @ACode AND [PortalID] = -1) ";
                sql += "INSERT INTO ";
                sql += Owner;
                sql += "[CurrencyItems] ([ACode], [NCode], [Currency], [PortalID]) ";
                sql += "VALUES (@ACode, @NCode, @Currency, -1)";
                SqlCommand cmd = new SqlCommand(sql, conn);
                // The ACode parameter is NVarChar(5), matching the width used for currency codes
                // in every other method here. NCode is stored as an int.
                cmd.Parameters.Add("@ACode", SqlDbType.NVarChar, 5).Value = ACode;
                cmd.Parameters.Add("@NCode", SqlDbType.Int).Value = NCode;
                cmd.Parameters.Add("@Currency", SqlDbType.NVarChar, 250).Value = Currency;
                cmd.ExecuteNonQuery();
                cmd.Dispose();
            }
        }

        /// <summary>
        /// Returns every CurrencyItems row for all PortalID values, sorted by the Currency name.
        /// NCode is read back as a string, so an int column 978 becomes "978". If the table is
        /// empty, the result is an empty list, never null.
        /// </summary>
        public static List<FieldsCurrency> CurrencyList()
        {
            List<FieldsCurrency> cl = new List<FieldsCurrency>();

            string Owner;
            Owner = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                string sql = "SELECT [ACode], [NCode], [Currency] FROM ";
                sql += Owner;
                sql += "[CurrencyItems] ORDER BY [Currency]";

                using (SqlCommand cmd = new SqlCommand(sql, conn))
                {
                    using (SqlDataReader rdr = cmd.ExecuteReader(CommandBehavior.SingleResult))
                    {
                        if (rdr.HasRows)
                        {
                            while (rdr.Read())
                            {
                                // ToString on a DBNull column yields an empty string, so a null
                                // column gives an empty string rather than an exception.
                                cl.Add(new FieldsCurrency
                                {
                                    ACode = rdr["ACode"].ToString(),
                                    NCode = rdr["NCode"].ToString(),
                                    Currency = rdr["Currency"].ToString()
                                });
                            }
                        }
                    }
                }
            }

            return cl;
        }

        /// <summary>
        /// Returns the currencies that the given portal has not yet added to ExchangeRate, so a
        /// picker never offers a code that is already present. For example, if the portal already
        /// has rows for EUR and USD, both are left out and every other CurrencyItems row is
        /// returned, sorted by name.
        /// </summary>
        public static List<FieldsCurrency> AddCurrencyList(int portalId)
        {
            List<FieldsCurrency> cl = new List<FieldsCurrency>();

            string Owner;
            Owner = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                string sql = "SELECT [ACode], [NCode], [Currency] FROM ";
                sql += Owner;
                // The subquery is limited to the portal, so codes used by other portals are still
                // offered.
                sql += "[CurrencyItems] WHERE [ACode] NOT IN (SELECT [ACode] FROM ";
                sql += Owner;
                sql += "[ExchangeRate] WHERE [PortalID] = @PortalID) ORDER BY [Currency]";
                using (SqlCommand cmd = new SqlCommand(sql, conn))
                {
                    cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = portalId;

                    using (SqlDataReader rdr = cmd.ExecuteReader(CommandBehavior.SingleResult))
                    {
                        if (rdr.HasRows)
                        {
                            while (rdr.Read())
                            {
                                cl.Add(new FieldsCurrency
                                {
                                    ACode = rdr["ACode"].ToString(),
                                    NCode = rdr["NCode"].ToString(),
                                    Currency = rdr["Currency"].ToString()
                                });
                            }
                        }
                    }
                }
            }

            return cl;
		}

        /// <summary>
        /// Counts the portal's ExchangeRate rows that have DisplayOnReport = 1 and returns true
        /// only when that count is exactly 1. A count of 0, or of 2 or more, gives false.
        /// </summary>
        public static bool BaseCurrencyExists(Int32 PortalID)
        {
            bool retValue = false;
            string Owner;
            Owner = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                string sql = "SELECT COUNT(*) FROM ";
                sql += Owner;
                sql += "[ExchangeRate] WHERE [PortalID] = @PortalID AND [DisplayOnReport] = 1";
                SqlCommand cmd = new SqlCommand(sql, conn);
                cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                // ExecuteScalar returns COUNT(*) as an int, so the direct cast matches the SQL
                // type.
                retValue = (int)cmd.ExecuteScalar() == 1 ? true : false;
                cmd.Dispose();
            }
            return retValue;
        }

        /// <summary>
        /// Adds the base-currency row for a portal unless a displayed row for that code already
        /// exists. The row uses the base code as both ACodeBase and ACode, with unit 1, rate 1.0
        /// and format '#,##0.00'. It returns the affected-row count, so 1 means the row was
        /// inserted.
        /// </summary>
        public static int InsertBaseCurrency(string ACodeBase, Int32 PortalID)
        {
            int retValue = 0;
            string Owner;
            Owner = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                // The guard checks only displayed rows (DisplayOnReport = 1), so a hidden row for
                // the same code does not stop a second insert.
                string sql = "IF NOT EXISTS (SELECT 1 FROM ";
                sql += Owner;
                sql += "[ExchangeRate] WHERE [ACode] = @ACodeBase AND [PortalID] = @PortalID AND [DisplayOnReport] = 1) ";
                sql += "INSERT INTO ";
                sql += Owner;
                sql += "[ExchangeRate] ([ACodeBase], [PortalID], [ACode], [Unit], [ExchangeRate], [DateTime], [Position], [DisplayOnReport], [DisplayFormat]) ";
                // The position is the portal's highest Position plus one. With positions 1, 2 and
                // 3 it becomes 4, and with no rows IsNull gives 0 + 1 = 1.
                sql += "VALUES (@ACodeBase, @PortalID, @ACodeBase, 1, 1.0, GETDATE(), (SELECT IsNull(MAX([Position]), 0) + 1 FROM ";
                sql += Owner;
                sql += "[ExchangeRate] WHERE [PortalID] = @PortalID), 1, '#,##0.00')";
                SqlCommand cmd = new SqlCommand(sql, conn);
                cmd.Parameters.Add("@ACodeBase", SqlDbType.NVarChar, 5).Value = ACodeBase;
                cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                retValue = cmd.ExecuteNonQuery();
                cmd.Dispose();
            }
            return retValue;
        }

		/// <summary>
		/// Makes ACodeBase the portal's single displayed base currency. The three statements run in
		/// order in one batch: hide every other code, reset the base row to rate 1, unit 1 and
		/// position 1, and insert that row if it is missing. The first UPDATE must run before the
		/// insert so that the new base row is not hidden again.
		/// </summary>
		public static int ResetBaseCurrency(string ACodeBase, Int32 PortalID)
		{
            int retValue = 0;
            string Owner;
            Owner = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
			{
                string sql = "UPDATE ";
                sql += Owner;
                // This hides other codes without deleting them, so their rates stay in the table
                // for later.
                sql += "[ExchangeRate] SET [DisplayOnReport] = 0 WHERE [ACode] != @ACodeBase AND [PortalID] = @PortalID; ";
                sql += "UPDATE ";
                sql += Owner;
                // The existing row for the base code becomes rate 1 with unit 1 and takes position
                // 1, which puts it first when GetExchangeRateList sorts by Position.
                sql += "[ExchangeRate] SET [ExchangeRate] = 1, [Unit] = 1, [DisplayOnReport] = 1, [DateTime] = GetDate(), [Position] = 1 ";
                sql += "WHERE [ACode] = @ACodeBase AND [PortalID] = @PortalID; ";
                // The inserted row has no DisplayFormat column, unlike the one from
                // InsertBaseCurrency.
                sql += "IF NOT EXISTS (SELECT 1 FROM ";
                sql += Owner;
                sql += "[ExchangeRate] WHERE [ACode] = @ACodeBase AND [PortalID] = @PortalID) ";
                sql += "INSERT INTO ";
                sql += Owner;
                sql += "[ExchangeRate] ([ACodeBase], [PortalID], [ACode], [Unit], [ExchangeRate], [DateTime], [Position], [DisplayOnReport]) ";
                sql += "VALUES (@ACodeBase, @PortalID, @ACodeBase, 1, 1.0, GETDATE(), 1, 1)";
                SqlCommand cmd = new SqlCommand(sql, conn);
                cmd.Parameters.Add("@ACodeBase", SqlDbType.NVarChar, 5).Value = ACodeBase;
                cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                // The count is summed over the batch's statements. For example, hiding 3 other
                // rows and updating the base row returns 4, while a fresh insert with nothing else
                // to hide returns 1.
                retValue = cmd.ExecuteNonQuery();
                cmd.Dispose();
			}
			return retValue;
		}

        /// <summary>
        /// Returns the portal's exchange rates in Position order, each joined to its currency name.
        /// Because the join is an inner join, a rate whose ACode has no CurrencyItems row is left
        /// out.
        /// </summary>
        public static List<FieldsExchangeRate> GetExchangeRateList(Int32 portalId)
        {
            List<FieldsExchangeRate> erl = new List<FieldsExchangeRate>();
            string Owner;
            Owner = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                // PortalID and ACode appear in both tables, so they are qualified with ER to
                // select the ExchangeRate values.
                string sql = "SELECT [ACodeBase], [ER].[PortalID], [ER].[ACode], [Unit], [ExchangeRate], [CI].[Currency], [DateTime], [Position], [DisplayOnReport], [DisplayFormat] FROM ";
                sql += Owner;
                sql += "[ExchangeRate] AS ER INNER JOIN ";
                sql += Owner;
                sql += "[CurrencyItems] AS CI ON ER.ACode = CI.ACode WHERE [ER].[PortalID] = @PortalID ORDER BY [Position]";
                using (SqlCommand cmd = new SqlCommand(sql, conn))
                {
                    cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = portalId;
                    using (SqlDataReader rdr = cmd.ExecuteReader(CommandBehavior.SingleResult))
                    {
                        if (rdr.HasRows)
                        {
                            while (rdr.Read())
                            {
                                // The direct casts need non-null columns of matching SQL types
                                // (int, decimal, datetime, bit). DisplayFormat goes through
                                // Convert.ToString instead, so a null format becomes an empty
                                // string.
                                erl.Add(new FieldsExchangeRate
                                {
                                    ACodeBase = rdr["ACodeBase"].ToString(),
                                    PortalID = (int)rdr["PortalID"],
                                    ACode = rdr["ACode"].ToString(),
                                    Unit = (int)rdr["Unit"],
                                    ExchangeRate = (decimal)rdr["ExchangeRate"],
                                    DateTime = (System.DateTime)rdr["DateTime"],
                                    Position = (int)rdr["Position"],
                                    DisplayOnReport = (bool)rdr["DisplayOnReport"],
                                    DisplayFormat = Convert.ToString(rdr["DisplayFormat"]),
                                    Currency = rdr["Currency"].ToString()
                                });
                            }
                        }
                    }
                }
            }
            return erl;
        }
        
        /// <summary>
        /// Adds a rate through the stored procedure prExchangeRateList_ADD, always with
        /// DisplayOnReport set to true. It returns the procedure's return code, and 0 stays 0.
        /// </summary>
        public static int AddToExchangeRateList(string ACodeBase, Int32 PortalID, string ACode, Int32 UnitOf, decimal ExchangeRate, string DisplayFormat)
        {
            int retValue = 0;
            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                // For a stored procedure, the owner prefix is placed in front of the procedure
                // name rather than a table name.
                SqlCommand cmd = new SqlCommand(QuasaRiaConnectionManager.GetOwnerAndQualifier() + "prExchangeRateList_ADD", conn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@ACodeBase", SqlDbType.NVarChar, 5).Value = ACodeBase;
                cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                cmd.Parameters.Add("@ACode", SqlDbType.NVarChar, 5).Value = ACode;
                cmd.Parameters.Add("@ExchangeRate", SqlDbType.Decimal).Value = ExchangeRate;
                cmd.Parameters.Add("@Unit", SqlDbType.Int).Value = UnitOf;
                cmd.Parameters.Add("@DisplayOnReport", SqlDbType.Bit).Value = true;
                cmd.Parameters.Add("@DisplayFormat", SqlDbType.NVarChar, 10).Value = DisplayFormat;
                // A ReturnValue parameter receives the integer the procedure passes back with
                // RETURN, and that value is available once ExecuteNonQuery has completed.
                SqlParameter sp = cmd.Parameters.Add("@ReturnVal", SqlDbType.Int);
                sp.Direction = ParameterDirection.ReturnValue;
                cmd.ExecuteNonQuery();
                if ((int)sp.Value != 0)
                {
                    retValue = (int)sp.Value;
                }
                cmd.Dispose();
            }
            return retValue;
        }

        /// <summary>
        /// Inserts a rate from an ExchangeRate object, with the timestamp in UTC and the position
        /// placed after the portal's current maximum. Any exception is logged against the current
        /// portal settings and 0 is returned, so callers cannot tell a failure from that value
        /// alone.
        /// </summary>
        public static int AddToExchangeRateList(CustomFieldsController.ExchangeRate er)
        {
            int retValue = 0;
            try
            {
                string Owner;
                Owner = QuasaRiaConnectionManager.GetOwnerAndQualifier();
                using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    string sql = "INSERT INTO " + Owner;
                    sql += "[ExchangeRate] ([ACodeBase], [PortalID], [ACode], [Unit], [ExchangeRate], [DateTime], [Position], [DisplayOnReport], [DisplayFormat]) ";
                    // GETUTCDATE is used here, while the base-currency methods use GETDATE, so
                    // timestamps from the two paths can be in different time zones.
                    sql += "VALUES (@ACodeBase, @PortalID, @ACode, @Unit, @ExchangeRate, GETUTCDATE(), (SELECT IsNull(MAX([Position]), 0) + 1 FROM ";
                    sql += Owner;
                    sql += "[ExchangeRate] WHERE [PortalID] = @PortalID), @DisplayOnReport, @DisplayFormat)";
                    SqlCommand cmd = new SqlCommand(sql, conn);
                    cmd.Parameters.Add("@ACodeBase", SqlDbType.NVarChar, 5).Value = er.ACodeBase;
                    cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = er.PortalID;
                    cmd.Parameters.Add("@ACode", SqlDbType.NVarChar, 5).Value = er.ACode;
                    cmd.Parameters.Add("@ExchangeRate", SqlDbType.Decimal).Value = er.ExchangeRateValue;
                    cmd.Parameters.Add("@Unit", SqlDbType.Int).Value = er.Unit;
                    cmd.Parameters.Add("@DisplayOnReport", SqlDbType.Bit).Value = true;
                    cmd.Parameters.Add("@DisplayFormat", SqlDbType.NVarChar, 10).Value = er.DisplayFormat;
                    // ExecuteScalar reads the first column of a result set, and Convert.ToInt32
                    // turns a null scalar into 0.
                    retValue = Convert.ToInt32(cmd.ExecuteScalar());
                    cmd.Dispose();
                }
            }
            catch (Exception ex)
            {
                // The number 1 and the portal settings are passed to the logger as given. The
                // method itself continues and returns retValue.
                DataAccess.LogException(ex, "CustomFieldsDB.AddToExchangeRateList", 1, DotNetNuke.Entities.Portals.PortalController.GetCurrentPortalSettings());
            }

            return retValue;
        }

        /// <summary>
        /// Updates one rate row, found by base code, portal and code, with the new rate, unit,
        /// format and a UTC timestamp. It returns the number of rows changed: 0 means either no row
        /// matched or an exception was logged.
        /// </summary>
        public static int UpdateExchangeRateListItem(string ACodeBase, Int32 PortalID, string ACode, Int32 Unit, decimal ExchangeRate, string DisplayFormat)
        {
            int retValue = 0;
            try
            {
                using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    string sql = "UPDATE " + QuasaRiaConnectionManager.GetOwnerAndQualifier();
                    sql += "[ExchangeRate] SET [ExchangeRate] = @ExchangeRate, [DateTime] = @DateTime, [Unit] = @Unit, [DisplayFormat] = @DisplayFormat ";
                    sql += "WHERE [ACodeBase] = @ACodeBase AND [PortalID] = @PortalID AND [ACode] = @ACode";
                    SqlCommand cmd = new SqlCommand(sql, conn);
                    cmd.Parameters.Add("@ACodeBase", SqlDbType.NVarChar, 5).Value = ACodeBase;
                    cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                    cmd.Parameters.Add("@ACode", SqlDbType.NVarChar, 5).Value = ACode;
                    cmd.Parameters.Add("@ExchangeRate", SqlDbType.Decimal).Value = ExchangeRate;
                    // The timestamp comes from the application clock as DateTime.UtcNow, not from
                    // the database server.
                    cmd.Parameters.Add("@DateTime", SqlDbType.DateTime).Value = DateTime.UtcNow;
                    cmd.Parameters.Add("@Unit", SqlDbType.Int).Value = Unit;
                    cmd.Parameters.Add("@DisplayFormat", SqlDbType.NVarChar, 10).Value = DisplayFormat;
                    retValue = cmd.ExecuteNonQuery();
                    cmd.Dispose();
                }
            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, "CustomFieldsDB.UpdateExchangeRateListItem", 1, DotNetNuke.Entities.Portals.PortalController.GetCurrentPortalSettings());
            }

            return retValue;
        }

        /// <summary>
        /// Deletes the single rate row found by base code, portal and code, and returns the number
        /// of rows deleted. DisplayFormat plays no part in the statement.
        /// </summary>
        public static int RemoveExchangeRateListItem(string ACodeBase, Int32 PortalID, string ACode, string DisplayFormat)
        {
            int retValue = 0;
            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                string sql = "DELETE FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier();
                sql += "[ExchangeRate] WHERE [ACodeBase] = @ACodeBase AND [PortalID] = @PortalID AND [ACode] = @ACode";
                SqlCommand cmd = new SqlCommand(sql, conn);
                cmd.Parameters.Add("@ACodeBase", SqlDbType.NVarChar, 5).Value = ACodeBase;
                cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                cmd.Parameters.Add("@ACode", SqlDbType.NVarChar, 5).Value = ACode;
                retValue = cmd.ExecuteNonQuery();
                cmd.Dispose();
            }
            return retValue;
        }

        /// <summary>
        /// Returns the portal's locale-to-currency mappings as a DataSet with one table named
        /// "LocaleCurrencies", sorted by LocaleName.
        /// </summary>
        public static DataSet GetLocaleToCurrencyList(Int32 PortalID)
        {
            DataSet retValue = new DataSet();
            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                string sql = "SELECT [LocaleKey], [LocaleName], ER.[ACode], [Currency], ER.[PortalID], [DisplayFormat] FROM ";
                sql += QuasaRiaConnectionManager.GetOwnerAndQualifier();
                sql += "[LocaleCurrencies] AS ER LEFT JOIN ";
                sql += QuasaRiaConnectionManager.GetOwnerAndQualifier();
                // With a LEFT JOIN, a mapping row that has no CurrencyItems row for the same PortalID
                // stays in the result with a null Currency. Seeded items carry PortalID -1, so
                // they only match rows with that PortalID.
                sql += "[CurrencyItems] AS CI ON ER.[ACode] = CI.[ACode] AND ER.[PortalID] = CI.[PortalID] ";
                sql += "WHERE ER.[PortalID] = @PortalID ORDER BY [LocaleName]";
                using (SqlCommand cmd = new SqlCommand(sql, conn))
                {
                    cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                    // SqlDataAdapter.Fill opens and closes the connection itself if it is closed,
                    // and leaves it open if it was already open.
                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                    {
                        da.Fill(retValue, "LocaleCurrencies");
                    }
                }
            }
            return retValue;
        }

        /// <summary>
        /// Inserts one locale mapping and returns the number of rows inserted. There is no
        /// existence check in the SQL, so any rule against duplicate mappings must come from the
        /// table itself.
        /// </summary>
        public static int AddToLocaleToCurrencyList(string ACodeBase, string ACode, Int32 PortalID, string LocaleKey, string LocaleName, string DisplayFormat)
        {
            int retValue = 0;
            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                string sql = "INSERT INTO " + QuasaRiaConnectionManager.GetOwnerAndQualifier();
                sql += "[LocaleCurrencies] ([ACodeBase], [ACode], [PortalID], [LocaleKey], [LocaleName], [DisplayFormat]) ";
                sql += "VALUES (@ACodeBase, @ACode, @PortalID, @LocaleKey, @LocaleName, @DisplayFormat)";
                SqlCommand cmd = new SqlCommand(sql, conn);
                cmd.Parameters.Add("@ACodeBase", SqlDbType.NVarChar, 5).Value = ACodeBase;
                cmd.Parameters.Add("@ACode", SqlDbType.NVarChar, 5).Value = ACode;
                cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                cmd.Parameters.Add("@LocaleKey", SqlDbType.NVarChar, 10).Value = LocaleKey;
                cmd.Parameters.Add("@LocaleName", SqlDbType.NVarChar, 250).Value = LocaleName;
                cmd.Parameters.Add("@DisplayFormat", SqlDbType.NVarChar, 10).Value = DisplayFormat;
                retValue = cmd.ExecuteNonQuery();
                cmd.Dispose();
            }
            return retValue;
        }

        /// <summary>
        /// Inserts the same mapping from a LocalesCurrencyItem object, but returns nothing:
        /// exceptions are logged and not rethrown, so callers get no signal of success or failure.
        /// </summary>
        public static void AddToLocaleToCurrencyList(CustomFieldsController.LocalesCurrencyItem lci)
        {
            try
            {
                string Owner;
                Owner = QuasaRiaConnectionManager.GetOwnerAndQualifier();
                using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    string sql = "INSERT INTO " + Owner;
                    sql += "[LocaleCurrencies] ([ACodeBase], [ACode], [PortalID], [LocaleKey], [LocaleName], [DisplayFormat]) ";
                    sql += "VALUES (@ACodeBase, @ACode, @PortalID, @LocaleKey, @LocaleName, @DisplayFormat)";
                    using (SqlCommand cmd = new SqlCommand(sql, conn))
                    {
                        cmd.Parameters.Add("@ACodeBase", SqlDbType.NVarChar, 5).Value = lci.ACodeBase;
                        cmd.Parameters.Add("@ACode", SqlDbType.NVarChar, 5).Value = lci.ACode;
                        cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = lci.PortalID;
                        cmd.Parameters.Add("@LocaleKey", SqlDbType.NVarChar, 10).Value = lci.LocaleKey;
                        cmd.Parameters.Add("@LocaleName", SqlDbType.NVarChar, 250).Value = lci.LocaleName;
                        cmd.Parameters.Add("@DisplayFormat", SqlDbType.NVarChar, 10).Value = lci.DisplayFormat;
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, "CustomFieldsDB.AddToLocaleToCurrencyList", 1, DotNetNuke.Entities.Portals.PortalController.GetCurrentPortalSettings());
            }
        }

        /// <summary>
        /// Deletes the mappings that match the code, portal and locale key, and returns how many
        /// rows were removed. The LocaleKey parameter is declared NVarChar(5), while the insert
        /// methods declare it NVarChar(10).
        /// </summary>
        public static int RemoveLocaleToCurrencyList(string ACode, Int32 PortalID, string LocaleKey)
        {
            int retValue = 0;
            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                string sql = "DELETE FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier();
                sql += "[LocaleCurrencies] WHERE [ACode] = @ACode AND [PortalID] = @PortalID AND [LocaleKey] = @LocaleKey";
                using (SqlCommand cmd = new SqlCommand(sql, conn))
                {
                    cmd.Parameters.Add("@ACode", SqlDbType.NVarChar, 5).Value = ACode;
                    cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                    cmd.Parameters.Add("@LocaleKey", SqlDbType.NVarChar, 5).Value = LocaleKey;
                    retValue = cmd.ExecuteNonQuery();
                }
            }
            return retValue;
        }

        /// <summary>
        /// Looks up one ExchangeRate row by portal and currency code and returns { ACodeBase,
        /// ACode, DisplayFormat }. If no row matches, the array still has three elements, all null.
        /// </summary>
        public static string[] GetCurrencyByCurrencyCode(Int32 PortalID, string CurrencyCode)
        {
            string[] retValue = new string[3];
            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                string sql = "SELECT [ACodeBase], [ACode], [DisplayFormat] ";
                sql += "FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier();
                sql += "[ExchangeRate] WHERE [PortalID] = @PortalID AND [ACode] = @CurrencyCode";
                using (SqlCommand cmd = new SqlCommand(sql, conn))
                {
                    cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                    cmd.Parameters.Add("@CurrencyCode", SqlDbType.NVarChar, 5).Value = CurrencyCode;
                    // SingleRow reads at most the first matching row. The string casts throw
                    // InvalidCastException if DisplayFormat is null in that row.
                    using (SqlDataReader rdr = cmd.ExecuteReader(CommandBehavior.SingleRow))
                    {
                        if (rdr.HasRows)
                        {
                            rdr.Read();
                            retValue[0] = (string)rdr["ACodeBase"];
                            retValue[1] = (string)rdr["ACode"];
                            retValue[2] = (string)rdr["DisplayFormat"];
                        }
                    }
                }
            }
            return retValue;
        }
    }
}
