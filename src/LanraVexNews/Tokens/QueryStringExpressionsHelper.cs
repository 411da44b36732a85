/*
 * Evaluates one comparison of the form token, operator and value once, in the constructor, and
 * exposes the boolean outcome through ExpressionResult. The constructor checks the operator, then
 * uses the lower-cased token name to choose how to read both sides: as strings, integers, full
 * dates, months, years, or, for unknown names, by the shape of the operands. The parsed values go
 * to a typed compare method that reads the stored operator. If validation or parsing fails, result
 * keeps its default of false.
 */
namespace EvriRen.Modules.LanraVexNews.Tokens
{
    using System;
    using global::EvriRen.Modules.LanraVexNews.CommonHelper;

    public class QueryStringExpressionsHelper
    {
        /// <summary>
        /// Read-only after construction. It is false both for a comparison that evaluates to false
        /// and for an expression that could not be validated or parsed, so callers cannot tell
        /// these cases apart.
        /// </summary>
        public bool ExpressionResult
        {
            get
            {
                return this.result;
            }
        }

        /// <summary>
        /// The tokenName and _operator fields must be set before IsValidQueryStringExpression and
        /// the compare methods run, because all of them read these fields rather than parameters.
        /// The value parameter is always the left operand and valueToCompare the right.
        /// </summary>
        public QueryStringExpressionsHelper(string tokenName, string _operator, string value, string valueToCompare)
        {
            this.tokenName = tokenName;
            this._operator = _operator;

            if (IsValidQueryStringExpression())
            {
                string valueToCompareNoQuotationMarks;
                int valueInt,
                    valueToCompareInt;
                string[] valueStringArray;
                int month,
                    day,
                    year;
                DateTime valueDate,
                    valueToCompareDate;
                string[] valueToCompareStringArray;
                int valueMonth,
                    valueYear;
                int valueCalendarYear;

                // ToLower makes token matching case-insensitive, so "ArticleID" and "articleid"
                // take the same branch.
                switch (tokenName.ToLower())
                {
                    case "category":
                    case "articlecategory":
                    case "categoryid":
                    case "articlecategoryid":
                        {
                            // A quoted right-hand side is unwrapped before comparing. Because
                            // CompareStringValues handles only == and !=, a category compared with
                            // ">" yields false.
                            if (StringHelpers.RemoveQuotationMarks(valueToCompare, out valueToCompareNoQuotationMarks))
                                result = CompareStringValues(value, valueToCompareNoQuotationMarks);
                            else
                                result = CompareStringValues(value, valueToCompare);

                            break;
                        }
                    case "articleid":
                    case "articleviews":
                    case "articleposition":
                    case "articlestatus":
                    case "modulesettingsid":
                    case "themesettingsid":
                    case "articlescount":
                    case "targetarticlescount":
                    case "equallydividedartciles":

                        // Both sides must parse as int. If either fails, result stays false
                        // whatever the operator.
                        if (int.TryParse(value, out valueInt) && int.TryParse(valueToCompare, out valueToCompareInt))
                            result = CompareIntValues(valueInt, valueToCompareInt);

                        break;

                    case "articledate":

                        // The value is split on dots and the three parts are passed last first, so
                        // for 05.03.2020 the helper receives "2020", "03", "05", with outputs
                        // year, month, day. Empty segments are dropped, so "05..03.2020" still
                        // gives three parts.
                        valueStringArray = value.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
                        month = 0;
                        day = 0;
                        year = 0;

                        if (valueStringArray.Length == 3 && DateTimeHelper.SqlValidDate(valueStringArray[2], valueStringArray[1], valueStringArray[0], out year, out month, out day))
                        {
                            // valueDate is built now because the second SqlValidDate call below
                            // reuses year, month and day as out arguments and overwrites them.
                            valueDate = new DateTime(year, month, day, 0, 0, 0);

                            valueToCompareStringArray = valueToCompare.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries);

                            if (valueToCompareStringArray.Length == 3 && DateTimeHelper.SqlValidDate(valueToCompareStringArray[2], valueToCompareStringArray[1], valueToCompareStringArray[0], out year, out month, out day))
                            {
                                valueToCompareDate = new DateTime(year, month, day, 0, 0, 0);
                                result = CompareDateTimeValues(valueDate, valueToCompareDate);
                            }
                        }

                        break;

                    case "articlemonth":

                        valueStringArray = value.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
                        valueMonth = 0;
                        valueCalendarYear = 0;

                        // Month values have two dot-separated parts, passed last first. Both sides
                        // are set to the first day of their month, so only month and year affect
                        // the comparison.
                        if (valueStringArray.Length == 2 && DateTimeHelper.SqlValidDate(valueStringArray[1], valueStringArray[0], out valueCalendarYear, out valueMonth))
                        {
                            valueDate = new DateTime(valueCalendarYear, valueMonth, 1, 0, 0, 0);

                            valueToCompareStringArray = valueToCompare.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries);

                            if (valueToCompareStringArray.Length == 2 && DateTimeHelper.SqlValidDate(valueToCompareStringArray[1], valueToCompareStringArray[0], out valueCalendarYear, out valueMonth))
                            {
                                valueToCompareDate = new DateTime(valueCalendarYear, valueMonth, 1, 0, 0, 0);
                                result = CompareDateTimeValues(valueDate, valueToCompareDate);
                            }
                        }

                        break;

                    case "articleyear":

                        // Years become 1 January of that year. valueYear is reused for the right
                        // side after valueDate has been built from it.
                        if (DateTimeHelper.SqlValidYear(value, out valueYear))
                        {
                            valueDate = new DateTime(valueYear, 1, 1, 0, 0, 0);

                            if (DateTimeHelper.SqlValidYear(valueToCompare, out valueYear))
                            {
                                valueToCompareDate = new DateTime(valueYear, 1, 1, 0, 0, 0);
                                result = CompareDateTimeValues(valueDate, valueToCompareDate);
                            }
                        }

                        break;
                    default:

                        // Fallback order: a quoted right side forces a string comparison, then two
                        // parsable integers compare numerically, else a plain string comparison.
                        // For "10" > "9" the result is true, but for "10" > "\"9\"" the quotes
                        // force the string path and the result is false.
                        if (StringHelpers.RemoveQuotationMarks(valueToCompare, out valueToCompareNoQuotationMarks))
                            result = CompareStringValues(value, valueToCompareNoQuotationMarks);
                        else if (int.TryParse(value, out valueInt) && int.TryParse(valueToCompare, out valueToCompareInt))
                            result = CompareIntValues(valueInt, valueToCompareInt);
                        else
                            result = CompareStringValues(value, valueToCompare);

                        break;
                }
            }
        }

        #region private

        string _operator;
        string tokenName;
        bool result;

        private bool IsValidQueryStringExpression()
        {
            // Operators must match one of these six strings exactly, with no trimming. " =="
            // fails, and then no branch runs.
            return !String.IsNullOrEmpty(tokenName) && (_operator == "==" || _operator == "!=" || _operator == ">" || _operator == ">=" || _operator == "<" || _operator == "<=");
        }

        /// <summary>
        /// Equality here ignores case. Ordering operators fall through to false.
        /// </summary>
        private bool CompareStringValues(string stringToCompare, string valueToCompare)
        {
            if (_operator == "==")
                return String.Equals(stringToCompare, valueToCompare, StringComparison.OrdinalIgnoreCase);
            else if (_operator == "!=")
                return !String.Equals(stringToCompare, valueToCompare, StringComparison.OrdinalIgnoreCase);

            return false;
        }

        /// <summary>
        /// Each of the six valid operators has its own branch. The final return is reached only for
        /// an operator outside that set.
        /// </summary>
        private bool CompareIntValues(int intToCompare, int valueToCompare)
        {
            if (_operator == "==")
                return intToCompare == valueToCompare;
            else if (_operator == "!=")
                return intToCompare != valueToCompare;
            else if (_operator == ">")
                return intToCompare > valueToCompare;
            else if (_operator == ">=")
                return intToCompare >= valueToCompare;
            else if (_operator == "<")
                return intToCompare < valueToCompare;
            else if (_operator == "<=")
                return intToCompare <= valueToCompare;

            return false;
        }

        /// <summary>
        /// Dates from the branches above all have a zero time part, so only calendar values are
        /// compared.
        /// </summary>
        private bool CompareDateTimeValues(DateTime dateTimeToCompare, DateTime valueToCompare)
        {
            if (_operator == "==")
                return dateTimeToCompare == valueToCompare;
            else if (_operator == "!=")
                return dateTimeToCompare != valueToCompare;
            else if (_operator == ">")
                return dateTimeToCompare > valueToCompare;
            else if (_operator == ">=")
                return dateTimeToCompare >= valueToCompare;
            else if (_operator == "<")
                return dateTimeToCompare < valueToCompare;
            else if (_operator == "<=")
                return dateTimeToCompare <= valueToCompare;

            return false;
        }

        /// <summary>
        /// Returns true only for "0" or "false" in any letter case. Any other text, including an
        /// empty string, gives false.
        /// </summary>
        private bool IsCurrentValueFalse(string value)
        {
            switch (value.ToLower())
            {
                case "0":
                case "false":
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Compares valueToCompare with the result of IsCurrentValueFalse, not with the parsed
        /// truth of value. With == and valueToCompare true, the value "0" gives true and "1" gives
        /// false. Operators other than == and != give false.
        /// </summary>
        private bool CompareBoolValues(string value, bool valueToCompare)
        {
            if (_operator == "==")
            {
                return valueToCompare == IsCurrentValueFalse(value);
            }
            else if (_operator == "!=")
            {
                return valueToCompare != IsCurrentValueFalse(value);
            }

            return false;
        }

        #endregion
    }
}
