/*
 * Serializable data holders for custom fields: a field definition with its stored value, currency
 * and exchange-rate records, order-by items with per-locale names, multi-select elements, typed
 * filter criteria and min/max ranges. The types carry no logic beyond constructor defaults and one
 * computed property, Field.ControlType, which is derived from ControlTypeId on every read. The
 * [Serializable] attribute lets instances pass through .NET formatters that require it, so adding
 * a member whose type lacks the attribute would break serialization of the whole object.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace EvriRen.Modules.LanraVexNews.CustomFields
{
    [Serializable]
    public class Field
    {
        /// <summary>
        /// Sets the label and token strings to empty so callers can concatenate or compare them
        /// without null checks; other reference members such as Text, IconURL, Options and
        /// MultiSelectedValues stay null until assigned.
        /// </summary>
        public Field()
        {
            LabelValue = string.Empty;
            LabelHelp = string.Empty;
            Token = string.Empty;
        }

        /// <summary>
        /// Nullable, so an absent value is null rather than 0.
        /// </summary>
        public int? Fk_Pk_Id { get; set; }
        public int CustomFieldId { get; set; }

        public int ControlTypeId { get; set; }
        /// <summary>
        /// Read-only and recomputed from ControlTypeId on each access, so change ControlTypeId to
        /// change it; an id with no matching enum member still casts without error and yields an
        /// unnamed enum value.
        /// </summary>
        public CFControlType ControlType
        {
            get
            {
                return (CFControlType)this.ControlTypeId;
            }
        }
        public bool ShowLabel { get; set; }
        public string Token { get; set; }
        public string LabelValue { get; set; }
        public string LabelHelp { get; set; }
        public bool IsParent { get; set; }
        public string IconURL { get; set; }
        public string ACode { get; set; }
        public string DisplayFormat { get; set; }
        public XDocument Options { get; set; }

        /// <summary>
        /// Text, RText, Decimal, Int, Bit, DateTime and FieldElementId are separate typed slots;
        /// the nullable types let an unset slot be told apart from a real 0, false or minimum date.
        /// </summary>
        public string Text { get; set; }
        public string RText { get; set; }
        public decimal? Decimal { get; set; }
        public int? Int { get; set; }
        public bool? Bit { get; set; }
        public DateTime? DateTime { get; set; }
        public int? FieldElementId { get; set; }
        public int Position { get; set; }

        public int? MEPosition { get; set; }
        /// <summary>
        /// Not created by the constructor, so it is null on a new Field; create the list before
        /// adding to it.
        /// </summary>
        public List<string> MultiSelectedValues { get; set; }

        public string TextValue { get; set; }
    }

    [Serializable]
    public class FieldsCurrency
    {
        public string ACode { get; set; }
        public string NCode { get; set; }
        public string Currency { get; set; }

        public FieldsCurrency()
        {

        }
    }

    [Serializable]
    public class FieldsExchangeRate
    {
        public string ACodeBase { get; set; }
        public int PortalID { get; set; }
        public string ACode { get; set; }
        public int Unit { get; set; }
        public decimal ExchangeRate { get; set; }
        public DateTime DateTime { get; set; }
        public int Position { get; set; }
        public bool DisplayOnReport { get; set; }
        public string DisplayFormat { get; set; }
        public string Currency { get; set; }

        public FieldsExchangeRate()
        {

        }
    }

    [Serializable()]
    public sealed class OrderByItem
    {
        public int Id { get; set; }
        public int CustomFieldID { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// A public field rather than a property; the constructor gives it an empty list, so a new
        /// instance never holds null here.
        /// </summary>
        public List<OrderByItemLocalization> Localizations;
        /// <summary>
        /// Stored as a byte, so positions are limited to 0 through 255.
        /// </summary>
        public byte Position { get; set; }
        public string SortOrder { get; set; }
        public string OrderByDefinition { get; set; }
        public int? CfIdOrderable { get; set; }
        public int? SysIdOrderable { get; set; }

        public OrderByItem()
        {
            Localizations = new List<OrderByItemLocalization>();
            CfIdOrderable = null;
            SysIdOrderable = null;
        }
    }

    [Serializable()]
    public sealed class OrderByItemLocalization
    {
        public string LocaleCode { get; set; }
        public string Name { get; set; }

        public OrderByItemLocalization()
        {
        }
    }

    [Serializable()]
    public sealed class CFMultiElement
    {
        public int FieldElementID { get; set; }
        public int CustomFieldID { get; set; }
        /// <summary>
        /// Nullable, so an element can exist without a parent id.
        /// </summary>
        public int? FEParentID { get; set; }
        public string Text { get; set; }
        public int Position { get; set; }
        public bool DefSelected { get; set; }

        public CFMultiElement()
        {
        }
    }

    [Serializable()]
    public sealed class CFMultiElementInfo
    {
        public int FieldElementID { get; set; }
        public int CustomFieldID { get; set; }
        public int? FEParentID { get; set; }
        public string Text { get; set; }
        public int Position { get; set; }
        public bool DefSelected { get; set; }
        /// <summary>
        /// Repeats the CFMultiElement columns plus this flag, which nothing here computes, so
        /// whoever fills the object must set it.
        /// </summary>
        public bool HasChildes { get; set; }

        public CFMultiElementInfo()
        {
        }
    }

    [Serializable()]
    public sealed class CFMultiElementShort
    {
        public int FieldElementID { get; set; }
        public int CustomFieldID { get; set; }
        public string Text { get; set; }

        public CFMultiElementShort()
        {

        }
    }

    [Serializable()]
    public sealed class CFFilter
    {
        public int CustomFieldID { get; set; }
        /// <summary>
        /// Holds the enum directly, unlike Field, which stores an int and casts it.
        /// </summary>
        public CFControlType ControlType { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Null by default; the constructor does not create a document.
        /// </summary>
        public XDocument Values { get; set; }
        public string Token { get; set; }
        public string LogicalOperator { get; set; }
        public string DataType { get; set; }

        public CFFilter()
        {

        }
    }

    [Serializable()]
    public sealed class CFFilterInteger
    {
        public int Id { get; set; }
        public int CustomFieldID { get; set; }
        /// <summary>
        /// ValueOne is required while ValueTwo and its operator are optional, so a filter always
        /// has one comparison and may add a second joined by LogicalOperator.
        /// </summary>
        public int ValueOne { get; set; }
        public string ComparisonOperatorOne { get; set; }
        public string LogicalOperator { get; set; }
        public int? ValueTwo { get; set; }
        public string ComparisonOperatorTwo { get; set; }
        public string QueryRule { get; set; }

        public CFFilterInteger()
        {

        }
    }

    [Serializable()]
    public sealed class CFFilterDecimal
    {
        public int Id { get; set; }
        public int CustomFieldID { get; set; }
        /// <summary>
        /// Same shape as the integer filter, with decimal operands.
        /// </summary>
        public decimal ValueOne { get; set; }
        public string ComparisonOperatorOne { get; set; }
        public string LogicalOperator { get; set; }
        public decimal? ValueTwo { get; set; }
        public string ComparisonOperatorTwo { get; set; }
        public string QueryRule { get; set; }

        public CFFilterDecimal()
        {

        }
    }

    [Serializable()]
    public sealed class CFFilterDateTime
    {
        public int Id { get; set; }
        public int CustomFieldID { get; set; }
        /// <summary>
        /// Same shape as the integer filter, with DateTime operands; ValueOne defaults to
        /// DateTime.MinValue if never set.
        /// </summary>
        public DateTime ValueOne { get; set; }
        public string ComparisonOperatorOne { get; set; }
        public string LogicalOperator { get; set; }
        public DateTime? ValueTwo { get; set; }
        public string ComparisonOperatorTwo { get; set; }
        public string QueryRule { get; set; }

        public CFFilterDateTime()
        {

        }
    }

    [Serializable()]
    public sealed class CFFilterBit
    {
        public int Id { get; set; }
        public int CustomFieldID { get; set; }
        /// <summary>
        /// A single boolean with no second operand or operator.
        /// </summary>
        public bool Value { get; set; }
        public string QueryRule { get; set; }

        public CFFilterBit()
        {

        }
    }


    [Serializable()]
    public sealed class RangeMinMax
    {
        /// <summary>
        /// Both bounds are strings, so callers parse them to the type they need.
        /// </summary>
        public string MinValue { get; set; }
        public string MaxValue { get; set; }

        public RangeMinMax()
        {

        }
    }
}
