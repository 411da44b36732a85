/*
 * Reads per-portal currency data (one exchange row by currency code, the portal's base-currency
 * settings, and the currency mapped to a locale), lists the orderable custom fields of a portal or
 * of a set of sharing portals, and inserts a new custom field row, returning its generated id.
 * Each method opens its own connection from QuasaRiaConnectionManager and prefixes every table
 * name with the owner/qualifier string it returns. Nested using blocks dispose the connection,
 * command and reader. The three currency readers take at most one row, return null when nothing
 * matches and let database errors propagate. The list and insert methods catch every exception,
 * log it through DataAccess.LogException and return whatever they have, an empty or partial list
 * or 0.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using System.Data.SqlTypes;
using System.Xml;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Common.Utilities;

namespace EvriRen.Modules.LanraVexNews.CustomFields
{
    public static partial class CustomFieldsDB
    {


        /// <summary>
        /// Gets the currency short details to an currency ACode
        /// </summary>
        /// <param name="ACode">The ACode.</param>
        /// <param name="PortalID">The portal ID.</param>
        /// <returns>One CurrencyExchangeRate class</returns>
        public static CFExchangeRateShort GetCFExchangeRateByCurrencyShort(string ACode, int PortalID)
        {
            // Stays null when no exchange row exists for this portal and code, so callers must
            // check for null.
            CFExchangeRateShort CFER = null;
            using (SqlConnection dbcon = QuasaRiaConnectionManager.GetDBConnection())
            {
                // Only the schema prefix is concatenated into the SQL; the portal and currency
                // code go in as typed parameters.
                using (SqlCommand cmd = new SqlCommand("SELECT Unit, ExchangeRate, DisplayFormat FROM "
                        + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "quasaria_cfcurrency_exchange WHERE (PortalID = @PortalID) AND (ACode = @ACode)",
                       dbcon))
                {
                    cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                    // The code parameter is declared as NVarChar with size 5, so longer values are
                    // cut to five characters before they are sent.
                    cmd.Parameters.Add("@ACode", SqlDbType.NVarChar, 5).Value = ACode;
                    // SingleRow means that if several rows match, only the first one is read.
                    using (SqlDataReader rdr = cmd.ExecuteReader(CommandBehavior.SingleRow))
                    {
                        // HasRows is tested before Read, so the single Read is expected to land on
                        // a row and its return value is not checked.
                        if (rdr.HasRows)
                        {
                            CFER = new CFExchangeRateShort();
                            rdr.Read();
                            // Convert.ToInt32 and Convert.ToDecimal throw on DBNull, so Unit and
                            // ExchangeRate must be non-null in the row; a null DisplayFormat
                            // becomes an empty string through Convert.ToString.
                            CFER.Unit = Convert.ToInt32(rdr["Unit"]);
                            CFER.ExchangeRate = Convert.ToDecimal(rdr["ExchangeRate"]);
                            CFER.DisplayFormat = Convert.ToString(rdr["DisplayFormat"]);
                        }
                    }
                }
            }
            return CFER;
        }
        /// <summary>
        /// Gets the currency base settings.
        /// </summary>
        /// <param name="PortalID">The portal ID.</param>
        /// <returns>One CurrencyBaseSettings class</returns>
        public static CurrencyBaseSettings BaseCurrencySettings(int PortalID)
        {
            // Stays null when the portal has no base-currency row.
            CurrencyBaseSettings CBS = null;
            using (SqlConnection dbcon = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand cmd = new SqlCommand("SELECT ACodeBase, ServiceUrl, UpdateRate, UpdateSource " +
                        "FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "quasaria_cfcurrency_base WHERE (PortalID = @PortalID)",
                       dbcon))
                {
                    cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                    using (SqlDataReader rdr = cmd.ExecuteReader(CommandBehavior.SingleRow))
                    {
                        if (rdr.HasRows)
                        {
                            CBS = new CurrencyBaseSettings();
                            rdr.Read();
                            // ACodeBase and UpdateSource are cast directly, so a DBNull in either
                            // column raises InvalidCastException; ServiceUrl and UpdateRate are
                            // optional and keep the object's defaults when null.
                            CBS.ACodeBase = (string)rdr["ACodeBase"];
                            if (rdr["ServiceUrl"] != DBNull.Value) { CBS.ServiceUrl = (String)rdr["ServiceUrl"]; }
                            if (rdr["UpdateRate"] != DBNull.Value) { CBS.UpdateRate = (DateTime)rdr["UpdateRate"]; }
                            CBS.UpdateSource = (bool)rdr["UpdateSource"];
                        }
                    }
                }
            }
            return CBS;
        }
        /// <summary>
        /// Gets the default Currency by language locale.
        /// </summary>
        /// <param name="PortalID">The portal identifier.</param>
        /// <param name="LocaleKey">The locale key.</param>
        /// <returns>One LocaleCurrencyItem class</returns>
        public static LocaleCurrencyItem GetCurrencyByLanguageLocale(int PortalID, string LocaleKey)
        {
            LocaleCurrencyItem LCI = null;
            using (SqlConnection dbcon = QuasaRiaConnectionManager.GetDBConnection())
            {
                // The three tables are joined on PortalID, and the locale's currency code must
                // also match an exchange row. A locale therefore yields a result only if the
                // portal has a base row, a locale mapping and an exchange row for that code.
                using (SqlCommand cmd = new SqlCommand("SELECT cfcb.ACodeBase, cfcl.ACode, cfcex.DisplayFormat FROM "
                        + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "quasaria_cfcurrency_base cfcb "
                        + "INNER JOIN " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "quasaria_cfcurrency_locale cfcl ON "
                        + "cfcb.PortalID = cfcl.PortalID INNER JOIN " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "quasaria_cfcurrency_exchange cfcex ON "
                        + "cfcb.PortalID = cfcex.PortalID AND cfcl.ACode = cfcex.ACode "
                        + "WHERE (cfcb.PortalID = @PortalID) AND (cfcl.[Locale] = @Locale)",
                       dbcon))
                {
                    cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                    // The locale key is sent as NVarChar with size 10.
                    cmd.Parameters.Add("@Locale", SqlDbType.NVarChar, 10).Value = LocaleKey;
                    // If several rows match, only the first is taken and the rest are ignored.
                    using (SqlDataReader rdr = cmd.ExecuteReader(CommandBehavior.SingleRow))
                    {
                        if (rdr.HasRows)
                        {
                            LCI = new LocaleCurrencyItem();
                            rdr.Read();
                            // Unlike GetCFExchangeRateByCurrencyShort, these use direct casts, so
                            // a NULL DisplayFormat here throws instead of becoming an empty
                            // string.
                            LCI.ACodeBase = (string)rdr["ACodeBase"];
                            LCI.ACode = (string)rdr["ACode"];
                            LCI.DisplayFormat = (string)rdr["DisplayFormat"];
                        }
                    }
                }
            }
            return LCI;
        }
        /// <summary>
        /// Gets the list with orderable fields by portal
        /// </summary>
        /// <param name="PortalID">The portal id</param>
        public static List<EvriRen.Modules.LanraVexNews.CustomFields.CustomFieldItem> GetOrderableCustomFields(int PortalID)
        {
            // Passes no sharing list; the overload then filters on PortalID whenever the joined
            // list string comes back null or empty.
            return GetOrderableCustomFields(PortalID, null);
        }
        /// <summary>
        /// Gets the list with orderable fields by portal and sharing portals
        /// </summary>
        /// <param name="PortalID">The portal id</param>
        /// <param name="SharingPortalList">Sharing portal list</param>
        public static List<EvriRen.Modules.LanraVexNews.CustomFields.CustomFieldItem> GetOrderableCustomFields(int PortalID, List<Int32> SharingPortalList)
        {
            // SPID is spliced straight into an IN clause. For example, if SPID is "0,3" the filter
            // becomes cf.PortalID IN (0,3), and the PortalID argument is then not used at all.
            string SPID = StringHelpers.ToString(SharingPortalList, ',');
            List<EvriRen.Modules.LanraVexNews.CustomFields.CustomFieldItem> temp = new List<EvriRen.Modules.LanraVexNews.CustomFields.CustomFieldItem>();
            try
            {
                using (SqlConnection dbcon = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // Results are sorted by name. Only rows with IsOrderable = 1 are returned,
                    // whichever portal filter is chosen.
                    using (SqlCommand cmd = new SqlCommand(
                                        "SELECT cf.CustomFieldID, cf.[Name] FROM "
                                        + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "quasaria_customfields AS cf WHERE cf.IsOrderable = 1 "
                                        + (string.IsNullOrEmpty(SPID) ? "AND cf.PortalID = @PortalID" : "AND cf.PortalID IN (" + SPID + ")")
                                        + " ORDER By cf.[Name]"
                                        , dbcon))
                    {
                        // @PortalID is added only in the single-portal branch, because the IN form
                        // of the query has no such placeholder.
                        if (string.IsNullOrEmpty(SPID))
                        {
                            cmd.Parameters.Add("@PortalID", System.Data.SqlDbType.Int).Value = PortalID;
                        }
                        using (SqlDataReader rdr = cmd.ExecuteReader(CommandBehavior.SingleResult))
                        {
                            if (rdr.HasRows)
                            {
                                while (rdr.Read())
                                {
                                    // CustomFieldID is cast directly to int, while Name goes
                                    // through ToString, so a NULL name becomes an empty string.
                                    temp.Add(
                                        new CustomFieldItem
                                        {
                                            Id = (int)rdr["CustomFieldID"],
                                            Name = rdr["Name"].ToString()
                                        });
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // Any failure, including one in the middle of reading, is logged and swallowed, so
                // the rows already added are still returned.
                DataAccess.LogException(exc, "CONTROLTYPES_UNABLE_TO_LOAD", 1, PortalController.GetCurrentPortalSettings());
            }
            // Never null: the list is empty when nothing matched or when the query failed before
            // the first row.
            return temp;
        }
        /// <summary>
        /// Inserts the custom field.
        /// </summary>
        /// <param name="cf">The cf.</param>
        /// <returns>the new custom fields id</returns>
        public static int InsertCustomField(CustomFieldsController.CustomField cf)
        {            
            // Remains 0 if anything throws, and 0 is then what the method returns.
            int modID = 0;
            string owner = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            try
            {
                using (SqlConnection dbcon = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // OUTPUT INSERTED.CustomFieldID makes the INSERT return the new row's id as a
                    // one-row result, which ExecuteScalar reads. The column list and the VALUES
                    // list must keep the same order and count, and every placeholder needs a
                    // matching parameter below.
                    using (SqlCommand cmd = new SqlCommand(
                                        "INSERT INTO " + owner + "quasaria_customfields "
                                        + "(ControlTypeID, IsParent ,[Name], PortalID, [Token], DefText, DefRichText, DefDecimal, DefInteger, DefBool, DefDtime, "
                                        + "ShowLabel, LabelValue, LabelHelp, IsPublished, IsHidden, IsSearchable, IsRequired, ValidationType, "
                                        + "RegularExpression, ValidationErrorMsg, ValidationFocusOnError, RangeSource, FromLabel, FromValue, ToLabel, ToValue, ACode, DisplayFormat,CommonDataID,"
                                        + "ShowAllMultiElements, IsChilde, SearchLogicalOperator, IsOrderable, Options)"
                                        + " OUTPUT INSERTED.CustomFieldID "
                                        + "VALUES (@ControlTypeID, @IsParent ,@Name, @PortalID, @Token, @DefText, @DefRichText, @DefDecimal, @DefInteger, @DefBool, @DefDtime, "
                                        + "@ShowLabel, @LabelValue, @LabelHelp, @IsPublished, @IsHidden, @IsSearchable, @IsRequired, @ValidationType, "
                                        + "@RegularExpression, @ValidationErrorMsg, @ValidationFocusOnError, @RangeSource, @FromLabel, @FromValue, @ToLabel, @ToValue, @ACode, @DisplayFormat, @CommonDataID, "
                                        + "@ShowAllMultiElements, @IsChilde, @SearchLogicalOperator, @IsOrderable, @Options)"
                                        , dbcon))
                    {
                        cmd.Parameters.Add("@ControlTypeID", System.Data.SqlDbType.Int).Value = cf.ControlTypeID;
                        cmd.Parameters.Add("@IsParent", System.Data.SqlDbType.Bit).Value = cf.IsParent;
                        // Name and Token are assigned without a DBNull fallback. A null here
                        // leaves the parameter unsupplied as far as SqlClient is concerned, the
                        // command fails, and the method returns 0.
                        cmd.Parameters.Add("@Name", System.Data.SqlDbType.NVarChar, 300).Value = cf.Name;
                        cmd.Parameters.Add("@PortalID", System.Data.SqlDbType.Int).Value = cf.PortalID;
                        cmd.Parameters.Add("@Token", System.Data.SqlDbType.NVarChar, 250).Value = cf.Token;
                        // Null or empty default texts are stored as NULL rather than as empty
                        // strings. Size -1 on DefRichText declares an nvarchar(max) parameter.
                        cmd.Parameters.Add("@DefText", System.Data.SqlDbType.NVarChar, 4000).Value = !string.IsNullOrEmpty(cf.DefText) ? (object)cf.DefText : DBNull.Value;
                        cmd.Parameters.Add("@DefRichText", System.Data.SqlDbType.NVarChar, -1).Value = !string.IsNullOrEmpty(cf.DefRichText) ? (object)cf.DefRichText : DBNull.Value;
                        // Nullable numeric and date defaults become NULL when they have no value,
                        // while DefBool is always written as a bit.
                        cmd.Parameters.Add("@DefDecimal", System.Data.SqlDbType.Decimal).Value = (!cf.DefDecimal.HasValue ? DBNull.Value : (object)cf.DefDecimal);
                        cmd.Parameters.Add("@DefInteger", System.Data.SqlDbType.Int).Value = (!cf.DefInteger.HasValue ? DBNull.Value : (object)cf.DefInteger);
                        cmd.Parameters.Add("@DefBool", System.Data.SqlDbType.Bit).Value = cf.DefBool;
                        cmd.Parameters.Add("@DefDtime", System.Data.SqlDbType.DateTime).Value = (!cf.DefDtime.HasValue ? DBNull.Value : (object)cf.DefDtime);
                        cmd.Parameters.Add("@ShowLabel", System.Data.SqlDbType.Bit).Value = cf.ShowLabel;
                        // Like Name and Token, the label, help, regular expression and error
                        // message strings have no DBNull fallback, so each must be non-null for
                        // the insert to succeed.
                        cmd.Parameters.Add("@LabelValue", System.Data.SqlDbType.NVarChar, 500).Value = cf.LabelValue;
                        cmd.Parameters.Add("@LabelHelp", System.Data.SqlDbType.NVarChar, 500).Value = cf.LabelHelp;
                        cmd.Parameters.Add("@IsPublished", System.Data.SqlDbType.Bit).Value = cf.IsPublished;
                        cmd.Parameters.Add("@IsHidden", System.Data.SqlDbType.Bit).Value = cf.IsHidden;
                        cmd.Parameters.Add("@IsSearchable", System.Data.SqlDbType.Bit).Value = cf.IsSearchable;
                        cmd.Parameters.Add("@IsRequired", System.Data.SqlDbType.Bit).Value = cf.IsRequired;
                        cmd.Parameters.Add("@ValidationType", System.Data.SqlDbType.Int).Value = cf.ValidationType;
                        cmd.Parameters.Add("@RegularExpression", System.Data.SqlDbType.NVarChar, 500).Value = cf.RegularExpression;
                        cmd.Parameters.Add("@ValidationErrorMsg", System.Data.SqlDbType.NVarChar, 300).Value = cf.ValidationErrorMsg;
                        cmd.Parameters.Add("@ValidationFocusOnError", System.Data.SqlDbType.Bit).Value = cf.ValidationFocusOnError;
                        // RangeSource is a nullable bit; having no value stores NULL.
                        cmd.Parameters.Add("@RangeSource", System.Data.SqlDbType.Bit).Value = (!cf.RangeSource.HasValue ? (object)DBNull.Value : (object)cf.RangeSource);
                        // Range bounds are stored as text (100 characters) and their labels as
                        // 250-character strings; empty ones become NULL.
                        cmd.Parameters.Add("@FromLabel", System.Data.SqlDbType.NVarChar, 250).Value = (!string.IsNullOrEmpty(cf.FromLabel) ? (object)cf.FromLabel : DBNull.Value);
                        cmd.Parameters.Add("@FromValue", System.Data.SqlDbType.NVarChar, 100).Value = (!string.IsNullOrEmpty(cf.FromValue) ? (object)cf.FromValue : DBNull.Value);
                        cmd.Parameters.Add("@ToLabel", System.Data.SqlDbType.NVarChar, 250).Value = (!string.IsNullOrEmpty(cf.ToLabel) ? (object)cf.ToLabel : DBNull.Value);
                        cmd.Parameters.Add("@ToValue", System.Data.SqlDbType.NVarChar, 100).Value = (!string.IsNullOrEmpty(cf.ToValue) ? (object)cf.ToValue : DBNull.Value);
                        cmd.Parameters.Add("@ACode", System.Data.SqlDbType.NVarChar, 5).Value = (!string.IsNullOrEmpty(cf.ACode) ? (object)cf.ACode : DBNull.Value);
                        // DisplayFormat is kept only when a currency code is also set. For
                        // example, ACode "" with DisplayFormat "N2" stores NULL for both.
                        cmd.Parameters.Add("@DisplayFormat", System.Data.SqlDbType.NVarChar, 10).Value = (!string.IsNullOrEmpty(cf.ACode) && cf.DisplayFormat != null ? (object)cf.DisplayFormat : DBNull.Value);
                        // A null CommonDataID is written as NULL instead of a link.
                        cmd.Parameters.Add("@CommonDataID", System.Data.SqlDbType.Int).Value = (cf.CommonDataID == null ? DBNull.Value : (object)cf.CommonDataID);
                        cmd.Parameters.Add("@ShowAllMultiElements", System.Data.SqlDbType.Bit).Value = cf.ShowAllMultiElements;
                        cmd.Parameters.Add("@IsChilde", System.Data.SqlDbType.Bit).Value = cf.IsChilde;
                        // TinyInt holds 0 to 255, so the operator value must fit that range.
                        cmd.Parameters.Add("@SearchLogicalOperator", System.Data.SqlDbType.TinyInt).Value = cf.SearchLogicalOperator;
                        cmd.Parameters.Add("@IsOrderable", System.Data.SqlDbType.Bit).Value = cf.IsOrderable;
                        // Options is streamed into a SqlXml through its CreateReader(); when there
                        // are no options the column is NULL.
                        cmd.Parameters.Add("@Options", System.Data.SqlDbType.Xml).Value = ((cf.Options != null) ? (object)new SqlXml(cf.Options.CreateReader()) : DBNull.Value);

                        // ExecuteScalar returns the first column of the first row, which the
                        // OUTPUT clause fills with the new CustomFieldID.
                        modID = System.Convert.ToInt32(cmd.ExecuteScalar());
                    }
                }
            }
            catch (Exception exc)
            {
                // The error is logged against the current portal's settings, not against
                // cf.PortalID, and the caller receives 0.
                DataAccess.LogException(exc, "CONTROLTYPES_UNABLE_TO_LOAD", 1, PortalController.GetCurrentPortalSettings());
            }
            return modID;
        }
    }
}
