/*
 * Parses one conditional template token into a name, an operator and a value, and evaluates it
 * against a value supplied at run time. The token is a begin prefix, then name, operator and value
 * separated by colons, then one closing character. The constructor splits the token once, and
 * IsValid accepts it only when it has a non-empty name and one of eight known operators. The
 * ExpressionCompareResult overloads are chosen by the type of the value being tested, and each
 * parses Value again on every call. An operator an overload does not handle gives false rather
 * than an error, and EndToken gives the closing tag that pairs with this token.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Web;

namespace EvriRen.Modules.LanraVexNews.Tokens
{
    /// <summary>
    /// used in templates to expree sections or ececute raw html only if a condition is true
    /// </summary>
    /// 
    public class ExpressionInfo
    {
        /// <summary>
        /// Only its length is used here, to cut the prefix from the front of the token.
        /// </summary>
        private readonly string _beginExpressionPrefix;
        /// <summary>
        /// Put before TokenName to build EndToken.
        /// </summary>
        private readonly string _endExpressionPrefix;

        private string _token;
        private string _tokenName;
        private string _operator;
        /// <summary>
        /// Raw text after the operator's colon; it may itself contain colons and keeps any
        /// quotation marks.
        /// </summary>
        private string _value;

        /// <summary>
        /// Expects token to start with the begin prefix and to end in a single closing character; a
        /// token shorter than the prefix makes Remove throw, and the scan in
        /// TokenExpressions.Initialize catches that.
        /// </summary>
        public ExpressionInfo(string token, string beginExpressionPrefix, string endExpressionPrefix)
        {
            this.Token = token;
            this._beginExpressionPrefix = beginExpressionPrefix;
            this._endExpressionPrefix = endExpressionPrefix;


            // Example: with a begin prefix of "[if:", the token "[if:Status:is:'Open']" becomes
            // "Status:is:'Open'" after these two removals.
            token = token.Remove(0, this._beginExpressionPrefix.Length);
            token = token.Remove(token.Length - 1, 1);
            // With no colon no name is set, so IsValid is false; with only one colon the name is
            // set but Operator stays null, which IsValid also rejects.
            if (token.Contains(":"))
            {
                this.TokenName = token.Substring(0, token.IndexOf(":")).Trim();
                var len = token.IndexOf(":");
                var newToken = token.Substring(len + 1);

                if (newToken.Contains(":"))
                {
                    // Only the first colon of the remainder splits operator from value, so the
                    // value keeps any later colons. The operator is lower-cased so its match
                    // ignores case, while TokenName keeps its case; the example gives Operator
                    // "is" and Value "'Open'".
                    this.Operator = newToken.Substring(0, newToken.IndexOf(":")).Trim().ToLower();
                    this.Value = newToken.Substring(newToken.IndexOf(":") + 1).Trim();
                }
            }
        }

        /// <summary>
        /// Eight operator names are accepted, but no single overload handles all of them; isinlist
        /// and notinlist, for example, only have meaning in the list overloads.
        /// </summary>
        private bool IsOperatorSupported()
        {
            return this.Operator == "is" || this.Operator == "isnot" || this.Operator == "equals" ||
                   this.Operator == "notequals" ||this.Operator == "lessthen" ||this.Operator == "lessthenorequal" || this.Operator == "isinlist" ||this.Operator == "notinlist";
        }

        /// <summary>
        /// Only "true" and "1", in any case, give true; any other text gives false, so "isnot:yes"
        /// tested against true evaluates to true.
        /// </summary>
        private bool ParseBoolValue(string v)
        {
            switch (v.ToLower())
            {
                case "true":
                case "1":
                    return true;
                case "false":
                case "0":
                    return false;
                default:
                    return false;
            }
        }

        public string Token
        {
            get => this._token;
            private set => this._token = value;
        }

        public string EndToken
        {
            // Example: an end prefix of "[/if:" with TokenName "Status" gives "[/if:Status]", with
            // the name exactly as parsed.
            get => this._endExpressionPrefix + this.TokenName + "]";
        }

        public string TokenName
        {
            get => this._tokenName;
            private set => this._tokenName = value;
        }

        public string Operator
        {
            get => this._operator;
            private set => this._operator = value;
        }

        public string Value
        {
            get => this._value;
            private set => this._value = value;
        }

        /// <summary>
        /// Value is not checked, so a token with an empty value still counts as valid.
        /// </summary>
        public bool IsValid => !string.IsNullOrEmpty(this.TokenName) && this.IsOperatorSupported();

        /// <summary>
        /// Ordinal, case-sensitive comparison against Value after
        /// StringHelpers.RemoveQuotationMarks; operators other than is and isnot return false.
        /// </summary>
        public bool ExpressionCompareResult(string valueToCompare)
        {
            if (this.Operator == "is")
            {
                return valueToCompare == StringHelpers.RemoveQuotationMarks(this.Value);
            }
            else if (this.Operator == "isnot")
            {
                return valueToCompare != StringHelpers.RemoveQuotationMarks(this.Value);
            }

            return false;
        }

        /// <summary>
        /// is and isinlist are treated alike, as are isnot and notinlist; List.Contains uses
        /// default string equality, so case matters, and a null list throws.
        /// </summary>
        public bool ExpressionCompareResult(List<string> valuesToCompare)
        {
            if (Operator == "is" || Operator == "isinlist")
            {
                return valuesToCompare.Contains(StringHelpers.RemoveQuotationMarks(this.Value));
            }
            else if (Operator == "isnot" || this.Operator == "notinlist")
            {
                return !valuesToCompare.Contains(StringHelpers.RemoveQuotationMarks(this.Value));
            }

            return false;
        }

        /// <summary>
        /// Value is parsed as it stands, without quotation-mark removal, so a quoted number fails
        /// to parse and every operator then returns false.
        /// </summary>
        public bool ExpressionCompareResult(int valueToCompare)
        {
            int intValue;
            if (int.TryParse(this.Value, out intValue) == false)
            {
                return false;
            }

            if (this.Operator == "is")
            {
                return valueToCompare == intValue;
            } else if (this.Operator == "isnot")
            {
                return valueToCompare != intValue;
            } else if (this.Operator == "equals")
            {
                return valueToCompare == intValue;
            } else if (this.Operator == "notequals")
            {
                return valueToCompare != intValue;
            } else if (this.Operator == "lessthen")
            {
                // Value is the right-hand side: with Value "10" and 7 passed in, lessthen is true.
                return valueToCompare < intValue;
            } else if (this.Operator == "lessthenorequal")
            {
                return valueToCompare <= intValue;
            }

            return false;
        }

        /// <summary>
        /// A one-element list is compared like a scalar. An empty list falls into the multi-element
        /// branch, where isnot and notinlist give true and every other operator gives false.
        /// </summary>
        public bool ExpressionCompareResult(List<int> valueToCompare)
        {
            int intValue;
            if (int.TryParse(this.Value, out intValue) == false)
            {
                return false;
            }

            if (valueToCompare.Count == 1)
            {
                if (this.Operator == "is" || this.Operator == "isinlist")
                {
                    return valueToCompare[0] == intValue;
                }
                else if (this.Operator == "isnot" || this.Operator == "notinlist")
                {
                    return valueToCompare[0] != intValue;
                } else if (this.Operator == "equals")
                {
                    return valueToCompare[0] == intValue;
                } else if (this.Operator == "notequals")
                {
                    return valueToCompare[0] != intValue;
                } else if (this.Operator == "lessthen")
                {
                    return valueToCompare[0] < intValue;
                } else if (this.Operator == "lessthenorequal")
                {
                    return valueToCompare[0] <= intValue;
                }
            }
            else
            {
                if (this.Operator == "is" || this.Operator == "isinlist")
                {
                    return valueToCompare.Contains(intValue);
                }
                else if (this.Operator == "isnot" || this.Operator == "notinlist")
                {
                    return !valueToCompare.Contains(intValue);
                } else if (this.Operator == "equals")
                {
                    return valueToCompare.Any(i => i == intValue);
                }
                else if (this.Operator == "notequals")
                {
                    // In this branch each comparison means "any element": with Value "3" and the
                    // list [3, 5], notequals is true because 5 differs, even though equals is also
                    // true.
                    return valueToCompare.Any(i => i != intValue);
                }
                else if (this.Operator == "lessthen")
                {
                    return valueToCompare.Any(i => i < intValue);
                }
                else if (this.Operator == "lessthenorequal")
                {
                    return valueToCompare.Any(i => i <= intValue);
                }
            }

            return false;
        }

        /// <summary>
        /// Parses with NumberStyles.Any and the invariant culture, so "." is the decimal separator
        /// whatever the current culture; isinlist and notinlist give false.
        /// </summary>
        public bool ExpressionCompareResult(decimal valueToCompare)
        {
            decimal intValue;
            if (decimal.TryParse(this.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out intValue) == false)
            {
                return false;
            }

            if (this.Operator == "is")
            {
                return valueToCompare == intValue;
            } else if (this.Operator == "isnot")
            {
                return valueToCompare != intValue;
            } else if (this.Operator == "equals")
            {
                return valueToCompare == intValue;
            } else if (this.Operator == "notequals")
            {
                return valueToCompare != intValue;
            } else if (this.Operator == "lessthen")
            {
                return valueToCompare < intValue;
            } else if (this.Operator == "lessthenorequal")
            {
                return valueToCompare <= intValue;
            }

            return false;
        }

        public bool ExpressionCompareResult(DateTime valueToCompare)
        {
            DateTime dateValue;
            try
            {
                // The sortable "s" pattern is tried first. On any exception, including a null
                // Value, the looser invariant TryParse is the fallback, and only its failure
                // returns false.
                dateValue = DateTime.ParseExact(this.Value, "s",
                    CultureInfo.InvariantCulture); // yyyy-MM-ddTHH:mm:ss
            }
            catch
            {
                if (DateTime.TryParse(this.Value, CultureInfo.InvariantCulture, DateTimeStyles.None, out dateValue) ==
                    false)
                    return false;
            }

            // DateTime equality and ordering compare ticks only, so the Kind of either value is
            // ignored.
            if (this.Operator == "is")
            {
                return valueToCompare == dateValue;
            } else if (this.Operator == "isnot")
            {
                return valueToCompare != dateValue;
            } else if (this.Operator == "equals")
            {
                return valueToCompare == dateValue;
            } else if (this.Operator == "notequals")
            {
                return valueToCompare != dateValue;
            } else if (this.Operator == "lessthen")
            {
                return valueToCompare < dateValue;
            } else if (this.Operator == "lessthenorequal")
            {
                return valueToCompare <= dateValue;
            }

            return false;
        }


        /// <summary>
        /// Value is not stripped of quotation marks here, so a quoted 'true' reads as false.
        /// </summary>
        public bool ExpressionCompareResult(bool valueToCompare)
        {
            if (this.Operator == "is")
            {
                return valueToCompare == this.ParseBoolValue(this.Value);
            }
            else if (this.Operator == "isnot")
            {
                return valueToCompare != this.ParseBoolValue(this.Value);
            }

            return false;
        }
    }
}
