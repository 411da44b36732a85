/*
 * Looks up the newest stored exchange rate for a currency pair in one portal. It also groups small
 * helpers that sort custom-field filters by control type, plus two property-bag classes. The
 * lookup runs one parameterized query and returns its columns as strings. Each filter helper
 * either tests a CFFilter's ControlType against a fixed set of types or returns its CustomFieldID,
 * so the helpers fit predicate and selector arguments. The nested classes hold values and have no
 * logic beyond constructor defaults.
 */
using EvriRen.Modules.LanraVexNews.Common;
using System;
using System.Data;
using System.Data.SqlClient;
using DotNetNuke.Common.Utilities;
using System.Xml.Serialization;

namespace EvriRen.Modules.LanraVexNews.CustomFields
{
    public static partial class CustomFieldsDB
    {
        /// <summary>
        /// Returns a three-element array holding the base code, the rate and the date, in that
        /// order. When no row matches, all three elements stay null, so callers must test elements
        /// for null rather than test the array length. Convert.ToString formats the rate and the
        /// date with the current thread culture.
        /// </summary>
        public static string[] GetExchangeRateByCurrency(string ACodeBase, string ACode, int PortalID)
        {
            string[] lstExchangeRate = new string[3];
            // The WHERE clause fixes CurrencyCodeBase, so the first ORDER BY key has no effect.
            // ConversionDate DESC with TOP 1 then picks the most recent rate: of two matching
            // rows, the one with the later date wins.
            using (SqlConnection sqlConn = QuasaRiaConnectionManager.GetDBConnection())
            using (SqlCommand comm = new SqlCommand("SELECT TOP 1 CurrencyCodeBase, ConversionRate, ConversionDate FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexnews_CurrencyExchange WHERE CurrencyCodeBase=@CurrencyCodeBase AND PortalID = @PortalID AND CurrencyCode = @ACode ORDER BY CurrencyCodeBase, ConversionDate DESC", sqlConn))
            {
                // Each filter value is bound as a parameter, and only the owner/qualifier prefix
                // is spliced into the SQL text.
                comm.Parameters.Add("@CurrencyCodeBase", SqlDbType.NVarChar, 5).Value = ACodeBase;
                comm.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                comm.Parameters.Add("@ACode", SqlDbType.NVarChar, 5).Value = ACode;
                // SingleRow matches the TOP 1 in the query. HasRows guards the Read, so an empty
                // result leaves the array untouched.
                using (SqlDataReader reader = comm.ExecuteReader(CommandBehavior.SingleRow))
                {
                    if (reader.HasRows)
                    {
                        reader.Read();
                        lstExchangeRate[0] = Convert.ToString(reader["CurrencyCodeBase"]);
                        lstExchangeRate[1] = Convert.ToString(reader["ConversionRate"]);
                        lstExchangeRate[2] = Convert.ToString(reader["ConversionDate"]);
                    }
                }
            }
            return lstExchangeRate;
        }

        /// <summary>
        /// Drop-down, check-box-list and radio-button-list controls count as list filters.
        /// IsListFilterForIds tests the same three types, and GetListFilterId is its key selector.
        /// </summary>
        private static bool IsListFilter(CFFilter a) { return a.ControlType == CFControlType.DropDownList || a.ControlType == CFControlType.CheckBoxList || a.ControlType == CFControlType.RadioButtonList; }
        private static bool IsListFilterForIds(CFFilter a) { return a.ControlType == CFControlType.DropDownList || a.ControlType == CFControlType.CheckBoxList || a.ControlType == CFControlType.RadioButtonList; }
        private static int GetListFilterId(CFFilter a) { return a.CustomFieldID; }
        /// <summary>
        /// Value filters cover integer, decimal, money, date-picker and single check-box controls,
        /// and each has a narrower predicate and id selector below. IsDecimalFilter groups Money
        /// with Decimal.
        /// </summary>
        private static bool IsValueFilter(CFFilter a) { return a.ControlType == CFControlType.Integer || a.ControlType == CFControlType.Decimal || a.ControlType == CFControlType.Money || a.ControlType == CFControlType.DateTimePicker || a.ControlType == CFControlType.CheckBox; }
        private static bool IsIntegerFilter(CFFilter a) { return a.ControlType == CFControlType.Integer; }
        private static int GetIntegerFilterId(CFFilter a) { return a.CustomFieldID; }
        private static bool IsDecimalFilter(CFFilter a) { return a.ControlType == CFControlType.Decimal || a.ControlType == CFControlType.Money; }
        private static int GetDecimalFilterId(CFFilter a) { return a.CustomFieldID; }
        private static bool IsDateFilter(CFFilter a) { return a.ControlType == CFControlType.DateTimePicker; }
        private static int GetDateFilterId(CFFilter a) { return a.CustomFieldID; }
        private static bool IsCheckBoxFilter(CFFilter a) { return a.ControlType == CFControlType.CheckBox; }
        private static int GetCheckBoxFilterId(CFFilter a) { return a.CustomFieldID; }

        /// <summary>
        /// The constructor sets ArticlesQuery and LocaleCode to empty strings, ItemsFrom to 1,
        /// ItemsTo to 10 and NumberOfItemsToList to 10. Every other member keeps its type default:
        /// StartDate, UserInfo and GoogleMapsFilter are null, the ids are 0 and both flags are
        /// false until set.
        /// </summary>
        public sealed class CustomFieldsSearchOptions
        {
            private int portalID;
            private DotNetNuke.Entities.Users.UserInfo userInfo;
            private string articlesQuery;
            private string localeCode;
            private DateTime? startDate;
            private int queryStringLoadFieldsTemplateID;
            private bool daylightSavingTime;
            private GoogleMapsFilter googleMapsFilter;
            private int itemsFrom;
            private int itemsTo;
            private int numberOfItemsToList;
            private int dnnUserID;
            private int dnnGroupID;
            private bool isOrBetweenElements;

            public CustomFieldsSearchOptions()
            {
                ArticlesQuery = string.Empty;
                LocaleCode = string.Empty;
                ItemsFrom = 1;
                ItemsTo = 10;
                NumberOfItemsToList = 10;
            }

            public int PortalID
            { get { return portalID; } set { portalID = value; } }

            public DotNetNuke.Entities.Users.UserInfo UserInfo
            { get { return userInfo; } set { userInfo = value; } }

            public string ArticlesQuery
            { get { return articlesQuery; } set { articlesQuery = value; } }

            public string LocaleCode
            { get { return localeCode; } set { localeCode = value; } }

            public DateTime? StartDate
            { get { return startDate; } set { startDate = value; } }

            public int QueryStringLoadFieldsTemplateID
            { get { return queryStringLoadFieldsTemplateID; } set { queryStringLoadFieldsTemplateID = value; } }

            public bool DaylightSavingTime
            { get { return daylightSavingTime; } set { daylightSavingTime = value; } }

            public GoogleMapsFilter GoogleMapsFilter
            { get { return googleMapsFilter; } set { googleMapsFilter = value; } }

            public int ItemsFrom
            { get { return itemsFrom; } set { itemsFrom = value; } }

            public int ItemsTo
            { get { return itemsTo; } set { itemsTo = value; } }

            public int NumberOfItemsToList
            { get { return numberOfItemsToList; } set { numberOfItemsToList = value; } }

            public int DNNUserID
            { get { return dnnUserID; } set { dnnUserID = value; } }

            public int DNNGroupID
            { get { return dnnGroupID; } set { dnnGroupID = value; } }

            public bool IsOrBetweenElements
            { get { return isOrBetweenElements; } set { isOrBetweenElements = value; } }
        }

        /// <summary>
        /// Holds a label's text and help text, and both start as null.
        /// </summary>
        public sealed class CFLabelLocalization
        {
            private string labelValue;
            private string labelHelp;

            public string LabelValue
            { get { return labelValue; } set { labelValue = value; } }

            public string LabelHelp
            { get { return labelHelp; } set { labelHelp = value; } }
        }
    }
}
