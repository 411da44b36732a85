/*
 * Declares serializable data holders, nested in a sealed controller class, for portal-scoped
 * custom fields and their related records, plus two builders of cache keys for advanced search.
 * The records link by ids, not by references. CustomFieldID ties a field to its choice elements,
 * its localized labels and its template memberships, and FieldElementID ties an element to its
 * localized text. ACodeBase with PortalID ties currency settings to exchange rates and locale
 * formats. Only the field and template classes set defaults in constructors, so the strings of the
 * other classes stay null until assigned.
 */
using System;
using System.Xml.Linq;
using System.Data.SqlClient;

using DotNetNuke.Services;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Services.Localization;
using DotNetNuke.Framework.Providers;
using DotNetNuke.Entities.Users;

using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace EvriRen.Modules.LanraVexNews.CustomFields
{
    /// <summary>
    /// Class providing dynamic custom fields functionality.
    /// </summary>
    public sealed class CustomFieldsController
    {
        /// <summary>
        /// Definition of one custom field. Its nullable members (DefDecimal, DefInteger, DefDtime,
        /// RangeSource, CommonDataID) can be left unset, while DefBool and the other value-typed
        /// flags always hold a value.
        /// </summary>
        [Serializable]
        public sealed class CustomField
        {
            public int CustomFieldID { get; set; }
            public int ControlTypeID { get; set; }
            public bool IsParent { get; set; }
            public string Name { get; set; }
            public int PortalID { get; set; }
            public string Token { get; set; }
            public string DefText { get; set; }
            public string DefRichText { get; set; }
            public decimal? DefDecimal { get; set; }
            public int? DefInteger { get; set; }
            public bool DefBool { get; set; }
            public DateTime? DefDtime { get; set; }
            public bool ShowLabel { get; set; }
            public string LabelValue { get; set; }
            public string LabelHelp { get; set; }
            public string IconURL { get; set; }
            public bool IsPublished { get; set; }
            public bool IsHidden { get; set; }
            public bool IsSearchable { get; set; }
            public bool IsRequired { get; set; }
            public int ValidationType { get; set; }
            public string RegularExpression { get; set; }
            public string ValidationErrorMsg { get; set; }
            public bool ValidationFocusOnError { get; set; }
            public bool? RangeSource { get; set; }
            public string FromLabel { get; set; }
            public string FromValue { get; set; }
            public string ToLabel { get; set; }
            public string ToValue { get; set; }
            public string ACode { get; set; }
            public string DisplayFormat { get; set; }
            public int? CommonDataID { get; set; }
            public bool ShowAllMultiElements { get; set; }
            public bool IsChilde { get; set; }
            public byte SearchLogicalOperator { get; set; }
            public bool IsOrderable { get; set; }

            /// <summary>
            /// Free-form XML options; the constructor does not set it, so it is null until
            /// assigned.
            /// </summary>
            public XDocument Options { get; set; }

            /// <summary>
            /// Sets Name, Token, DefText, DefRichText, LabelValue, LabelHelp, IconURL,
            /// RegularExpression and ValidationErrorMsg to empty rather than null, turns ShowLabel,
            /// IsPublished and ValidationFocusOnError on, and sets SearchLogicalOperator to 1.
            /// FromLabel, FromValue, ToLabel, ToValue, ACode, DisplayFormat and Options stay null,
            /// ids stay 0 and the nullable defaults stay null.
            /// </summary>
            public CustomField()
            {
                Name = string.Empty;
                Token = string.Empty;
                DefText = string.Empty;
                DefRichText = string.Empty;
                ShowLabel = true;
                LabelValue = string.Empty;
                LabelHelp = string.Empty;
                IconURL = string.Empty;
                IsPublished = true;
                RegularExpression = string.Empty;
                ValidationErrorMsg = string.Empty;
                ValidationFocusOnError = true;
                SearchLogicalOperator = 1;
            }

            /// <summary>
            /// The field types a feed value can be stored under, numbered as CFControlType. No
            /// control type holds an embedded video yet; it takes the next free number.
            /// </summary>
            public enum LanraVexNewsCustomFieldType : byte
            {
                /// <summary>
                /// Each member takes its number from CFControlType, so casting a value from one
                /// enum to the other keeps the same number. Because the underlying type is byte,
                /// each of those numbers must lie from 0 to 255.
                /// </summary>
                Text = CFControlType.Text,
                RichText = CFControlType.HTML,
                Int = CFControlType.Integer,
                Decimal = CFControlType.Decimal,
                Money = CFControlType.Money,
                Date = CFControlType.DateTimePicker,
                Link = CFControlType.Hyperlink,
                EmbedVideo = 11,
                Bit = CFControlType.CheckBox
            }
        }
        
        /// <summary>
        /// One selectable element of a multi-element field, linked to its field by CustomFieldID.
        /// FEParentID is nullable, so an element can carry no parent element id.
        /// </summary>
        [Serializable]
        public sealed class CustomFieldMultiElement
        {
            public int FieldElementID { get; set; }
            public int CustomFieldID { get; set; }
            public int? FEParentID { get; set; }
            public string Text { get; set; }
            public int Position { get; set; }
            public bool DefSelected { get; set; }
        }

        [Serializable]
        public sealed class CustomFieldsTemplate
        {
            public int FieldsTemplateID { get; set; }
            public int PortalID { get; set; }
            public string Name { get; set; }
            public string Description { get; set; }
            public string CssURL { get; set; }
            public string HTMLURL { get; set; }

            /// <summary>
            /// Starts every string member empty rather than null; FieldsTemplateID and PortalID
            /// stay 0.
            /// </summary>
            public CustomFieldsTemplate()
            {
                Name = string.Empty;
                Description = string.Empty;
                CssURL = string.Empty;
                HTMLURL = string.Empty;
            }
        }

        [Serializable]
        public sealed class CurrencySettings
        {
            public string ACodeBase { get; set; }
            public int PortalID { get; set; }
            public string ServiceUrl { get; set; }
            public DateTime UpdateRate { get; set; }
            public bool UpdateSource { get; set; }
        }

        [Serializable]
        public sealed class ExchangeRate
        {
            public string ACodeBase { get; set; }
            public int PortalID { get; set; }
            public string ACode { get; set; }
            public int Unit { get; set; }
            public decimal ExchangeRateValue { get; set; }
            public DateTime DateTime { get; set; }
            public int Position { get; set; }
            public bool DisplayOnReport { get; set; }
            public string DisplayFormat { get; set; }
        }

        [Serializable]
        public sealed class LocalesCurrencyItem
        {
            public string ACodeBase { get; set; }
            public string ACode { get; set; }
            public int PortalID { get; set; }
            public string LocaleKey { get; set; }
            public string LocaleName { get; set; }
            public string DisplayFormat { get; set; }
        }

        /// <summary>
        /// Per-locale label, help and error text for one field, matched by CustomFieldID and
        /// LocaleCode. No constructor sets these strings, so they are null until assigned.
        /// </summary>
        [Serializable]
        public sealed class CustomFieldLocalization
        {
            public int CustomFieldID { get; set; }
            public string LocaleCode { get; set; }
            public string LabelValue { get; set; }
            public string LabelHelp { get; set; }
            public string ValidationErrorMsg { get; set; }
        }

        [Serializable]
        public sealed class MultiElementsLocalization
        {
            public int FieldElementID { get; set; }
            public string LocaleCode { get; set; }
            public string Text { get; set; }
        }

        /// <summary>
        /// Pairs one template with one field by their ids, so a template with several fields needs
        /// one item per field.
        /// </summary>
        [Serializable]
        public sealed class FieldsTemplateItem
        {
            public int FieldsTemplateID { get; set; }
            public int CustomFieldID { get; set; }
        }

        /// <summary>
        /// The key ends at "-M" so that every per-module key of one portal starts with this prefix;
        /// portal 3 gives "QuasaRia-AdvancedSearchItem-P3-M".
        /// </summary>
        public static string AdvancedSearchCacheKeyPrefix(int portalId) { return "QuasaRia-AdvancedSearchItem-P" + portalId + "-M"; }
        /// <summary>
        /// Portal 3, module 12 and locale "en-US" give "QuasaRia-AdvancedSearchItem-P3-M12-en-US",
        /// so each module and locale pair caches its own entry.
        /// </summary>
        public static string AdvancedSearchCacheKey(int portalId, int moduleId, string localeCode) { return AdvancedSearchCacheKeyPrefix(portalId) + moduleId + "-" + localeCode; }
    }
}
