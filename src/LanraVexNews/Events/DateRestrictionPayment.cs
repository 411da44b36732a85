/*
 * Holds an event's price grid, where each column carries a registration deadline and each row a
 * named price line, and turns it into registration HTML, price summaries and a checked price for a
 * posted choice. The constructor deserializes the same grid string twice: MatrixMembers is the
 * copy the Convert methods rewrite between stored invariant form and display form, while Metadata
 * keeps the stored form and feeds rendering, pricing and validation. Stored dates are treated as
 * UTC and compared with the current time in portal time. The constructor enables the first column
 * whose deadline is still ahead; ViewHtml greys out columns that are not enabled, and
 * GetSelectedValue rejects them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using System.Runtime.Serialization;
using EvriRen.Modules.LanraVexNews.CommonHelper;
using System.Globalization;
using EvriRen.Modules.LanraVexnews.FrameworkHelpers;
using EvriRen.Modules.LanraVexNews.FrameworkHelpers;
namespace EvriRen.Modules.LanraVexNews.Events
{
    public class DateRestrictionPayment
    {

        /// <summary>
        /// Tax settings for the current visitor. TaxValue is multiplied straight into prices as a
        /// fraction and is also sent to the client in the hidden taxValue field.
        /// </summary>
        private readonly TaxInfo _taxInfoLoggedUser;
        private readonly string _resXFile;
        private DateTime[][] _dates = null;
        private readonly PortalSettings _portalSettings;
        private readonly CultureInfo _cultureInfo;

        /// <summary>
        /// Cached result of GetLowestPrice. The companion flag separates "not computed yet" from
        /// "computed and found nothing", so a null result is not recomputed.
        /// </summary>
        private decimal? _lowestPrice;
        private bool _lowestPriceGet = false;

        private decimal? _highestPrice;
        private bool _highestPriceGet = false;

        /// <summary>
        /// Stored-form copy of the grid. Apart from the column enabling done in the constructor, no
        /// method here writes to it, so its dates stay UTC and its prices stay invariant for
        /// parsing.
        /// </summary>
        private MatrixMembers Metadata { get; set; }

        /// <summary>
        /// Working copy of the grid. ConvertToInvariant, ConvertToCurrentCulture and
        /// ConvertToViewSpecificData rewrite its cells in place.
        /// </summary>
        [DataMember(Name = "matrixMeta")]
        public MatrixMembers MatrixMembers { get; set; }

        public DateRestrictionPayment(PortalSettings portalSettings, UserInfo userInfo, SettingsController.NewsPortalSettings newsPortalSettings, string matrixMembers, string eventRegistrationResxFile)
        {
            // The last argument is false when UserID is -1, the id the platform gives an anonymous
            // visitor.
            _taxInfoLoggedUser = newsPortalSettings.GetPortalTaxInfo(userInfo, StringHelpers.IsVersion733OrGreater(), !userInfo.UserID.Equals(-1));
            _resXFile = eventRegistrationResxFile; 
            _portalSettings = portalSettings;
            // Every amount shown to the user is formatted with this culture rather than the thread
            // culture.
            _cultureInfo = StringHelpers.GetCultureInfo(newsPortalSettings.PaymentCurrency);

            // Two separate deserializations give two independent object graphs. Rewriting
            // MatrixMembers therefore leaves Metadata in its stored form, and both start with the
            // same shape, so indexes taken from one are valid for the other.
            MatrixMembers = DataContractHelper.Deserialize<MatrixMembers>(matrixMembers);
            Metadata = DataContractHelper.Deserialize<MatrixMembers>(matrixMembers);

            #region Pre check of dates
            // With deadlines D0 < now < D1 < D2, column 0 is skipped because its deadline has
            // passed, and column 1 is enabled. Columns whose value does not parse as a date are
            // skipped.
            DateTime currentTimeInPortalTime = DateTimeHelper.ConvertDateTimeFromUTC(DateTime.UtcNow, _portalSettings, null);

            for (int x = 0; x < Metadata.Structure.x.Count; x++)
            {
                DateTime date;
                if (DateTime.TryParse(Metadata.Structure.x[x].Value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out date))
                {
                    if (currentTimeInPortalTime < DateTimeHelper.ConvertDateTimeFromUTC(date, portalSettings, null))
                    {
                        Metadata.Structure.x[x].EnableColumn();
                        // Returning here enables only the first future column. Later columns keep
                        // whatever state they were deserialized with.
                        return;
                    }
                }
            }
            #endregion
        }

        /// <summary>
        /// Reads user-entered values in the current culture from MatrixMembers and rewrites them in
        /// place into the stored form that Metadata is later read in.
        /// </summary>
        public void ConvertToInvariant()
        {
            for (int i = 0; i < MatrixMembers.Structure.x.Count; i++)
            {
                DateTime date;
                if (DateTime.TryParse(MatrixMembers.Structure.x[i].Value, out date))
                {
                    // The deadline becomes the last second of the entered day in portal time,
                    // converted to UTC. An entered day therefore stays open until 23:59:59 local
                    // time.
                    MatrixMembers.Structure.x[i].Value = DateTimeHelper.ConvertDateTimeToUTC(new DateTime(date.Year, date.Month, date.Day, 23, 59, 59), _portalSettings, null).ToString(CultureInfo.InvariantCulture);
                }
            }

            for (int i = 0; i < MatrixMembers.Matrix.Length; i++)
            {
                for (int j = 0; j < MatrixMembers.Matrix[i].Length; j++)
                {
                    decimal value;
                    if (decimal.TryParse(MatrixMembers.Matrix[i][j].Trim(), NumberStyles.Any, CultureInfo.CurrentCulture, out value))
                    {
                        // Prices are rounded half away from zero to two places. For example,
                        // 12.345 is stored as "12.35", and 7 is stored as "7".
                        MatrixMembers.Matrix[i][j] = Math.Round(value, 2, MidpointRounding.AwayFromZero).ToString(CultureInfo.InvariantCulture);
                    }
                }
            }
        }

        /// <summary>
        /// Reads the stored form from Metadata and writes display strings into MatrixMembers.
        /// Because its source is never changed, calling it twice gives the same result.
        /// </summary>
        public void ConvertToCurrentCulture()
        {
            for (int i = 0; i < Metadata.Structure.x.Count; i++)
            {
                DateTime date;
                if (DateTime.TryParse(Metadata.Structure.x[i].Value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out date))
                {
                    // Dates are shown as short dates in portal time, so the time of day written by
                    // ConvertToInvariant is dropped.
                    MatrixMembers.Structure.x[i].Value = DateTimeHelper.ConvertDateTimeFromUTC(date, _portalSettings, null).ToShortDateString();
                }
            }

            for (int i = 0; i < Metadata.Matrix.Length; i++)
            {
                for (int j = 0; j < Metadata.Matrix[i].Length; j++)
                {
                    decimal value;
                    if (decimal.TryParse(Metadata.Matrix[i][j].Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out value))
                    {
                        // The plain ToString formats with the current culture, which is the form
                        // ConvertToInvariant and ConvertToViewSpecificData expect to parse.
                        MatrixMembers.Matrix[i][j] = value.ToString();
                    }
                }
            }
        }
        /// <summary>
        /// Expects MatrixMembers cells in current-culture form, for example after
        /// ConvertToCurrentCulture. It reformats them with the payment culture's number format, so
        /// in a culture using a comma separator, 12.5 becomes "12,5". Cells that do not parse are
        /// left unchanged.
        /// </summary>
        public void ConvertToViewSpecificData()
        {
            for (int i = 0; i < MatrixMembers.Matrix.Length; i++)
            {
                for (int j = 0; j < MatrixMembers.Matrix[i].Length; j++)
                {
                    decimal value;
                    if (decimal.TryParse(MatrixMembers.Matrix[i][j].Trim(), NumberStyles.Any, CultureInfo.CurrentCulture, out value))
                    {
                        MatrixMembers.Matrix[i][j] = string.Format(_cultureInfo, "{0}", value);
                    }
                }
            }
        }

        private string GetGridTypeUniqueName(int moduleId, int articleId)
        {
            // For moduleId 5 and articleId 12 this returns "_5_12_". The prefix keeps element ids
            // distinct when several grids appear on one page.
            return "_" + moduleId + "_" + articleId + "_";
        }

        private string GetNameRadioButton(int moduleId, int articleId, int x, int y)
        {
            // For moduleId 5, articleId 12, column 1 and row 0 this returns "ctr_5_12__1_0_".
            return "ctr" + this.GetGridTypeUniqueName(moduleId, articleId) + "_" + x + "_" + y + "_";
        }

        /// <summary>
        /// Parses a column's stored date and shows it in portal time, either as a full date and
        /// time or as a short date. An unparseable value yields an empty string.
        /// </summary>
        private string GetDateFromRow(xValue x, bool dateTime)
        {
            DateTime date;
            if (DateTime.TryParse(x.Value, DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None, out date))
            {
                if (dateTime)
                    return DateTimeHelper.ConvertDateTimeFromUTC(date, _portalSettings, null).ToString();
                else
                    return DateTimeHelper.ConvertDateTimeFromUTC(date, _portalSettings, null).ToShortDateString();
            }

            return string.Empty;
        }

        /// <summary>
        /// Turns a stored invariant price into a number in the payment culture. Text that does not
        /// parse, including an empty cell, becomes an empty string rather than 0.
        /// </summary>
        private string CurrencyParser(string value)
        {
            decimal value2;
            if (decimal.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out value2))
            {
                return string.Format(_cultureInfo, "{0}", value2);
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// An unparseable value leaves totalPrice at 0. Tax is computed on the unrounded price, and
        /// both figures are rounded only at the end: 9.99 at TaxValue 0.2 gives tax 1.998, shown as
        /// 2.00, and a total of 11.988, shown as 11.99.
        /// </summary>
        private string GetWithTax(string value)
        {
            decimal totalPrice;
            decimal.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out totalPrice);
            decimal valueParsedDecimal = totalPrice;
            decimal tax = 0.00M;           
            if (_taxInfoLoggedUser.TaxExists)
            {
                tax = (totalPrice * _taxInfoLoggedUser.TaxValue);
                totalPrice += tax;
                tax = Math.Round(tax, 2, MidpointRounding.AwayFromZero);
                totalPrice = Math.Round(totalPrice, 2, MidpointRounding.AwayFromZero);
            }

            return "<div class='simpleDnnPaymentRow'><div class='simpleDnnPaymentDescription'>" + DotNetNuke.Services.Localization.Localization.GetString("strPriceBeforeTax", _resXFile) + ":</div><div class='simpleDnnPaymentAmount'>" + string.Format(_cultureInfo, "{0}", valueParsedDecimal) + "</div></div>"
                + "<div class='simpleDnnPaymentRow'><div class='simpleDnnPaymentDescription'>" + DotNetNuke.Services.Localization.Localization.GetString("strTaxCharge", _resXFile) + ":</div><div class='simpleDnnPaymentAmount'>" + string.Format(_cultureInfo, "{0}", tax) + "</div></div>"
                + "<div class='simpleDnnPaymentRow'><div class='simpleDnnPaymentDescription'>" + DotNetNuke.Services.Localization.Localization.GetString("strTotalPrice", _resXFile) + ":</div><div class='simpleDnnPaymentAmount'>" + string.Format(_cultureInfo, "{0}", totalPrice) + "</div></div>";
        }

        /// <summary>
        /// JSON of the escaped tax labels, placed in the hidden i18n field that ViewHtml writes for
        /// client-side price display.
        /// </summary>
        protected string I18n_dateRestriction
        {
            get
            {
                return EvriRen.Modules.LanraVexNews.JsonHelper.Serialize(this.GetI18nDictionary());
            }
        }

        private Dictionary<string, string> GetI18nDictionary()
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();

            dict.Add("strPriceBeforeTax", StringHelpers.EscapeJavaScriptString(DotNetNuke.Services.Localization.Localization.GetString("strPriceBeforeTax", _resXFile)));
            dict.Add("strTotalPrice", StringHelpers.EscapeJavaScriptString(DotNetNuke.Services.Localization.Localization.GetString("strTotalPrice", _resXFile)));
            dict.Add("strTaxCharge", StringHelpers.EscapeJavaScriptString(DotNetNuke.Services.Localization.Localization.GetString("strTaxCharge", _resXFile)));
           
            return dict;
        }

        /// <summary>
        /// Returns a block of hidden fields that tells client script which element ids, currency
        /// format, tax rate and ticket limits to use, followed by the price grid with one radio
        /// button per cell.
        /// </summary>
        public string ViewHtml(int moduleId, int articleId, int? recurringId, string mainDivWrapperId, string hiddenFieldId, string numberOfAttendeesId, string registerButtonId, int minNumberOfTickets, int maxNumberOfTickets)
        {
            bool isSpecific = false;

            StringBuilder html = new StringBuilder();

            string gridTypeUniqueName = "egt" + this.GetGridTypeUniqueName(moduleId, articleId);
            string hiddenFieldCurrencyId = "hiddenFieldCurrency" + this.GetGridTypeUniqueName(moduleId, articleId);
            string radioButtonsPrice = "radioButtonsPrice" + this.GetGridTypeUniqueName(moduleId, articleId);

            string rows = "";

            // The matrix is indexed [column][row], so Metadata.Matrix[x][y] is the price of row y
            // under deadline column x. Only enabled columns contribute entries.
            for (int y = 0; y < Metadata.Structure.y.Count; y++)
            {
                for (int x = 0; x < Metadata.Structure.x.Count; x++)
                {
                    if (Metadata.Structure.x[x].IsEnabled())
                    {
                        rows += "<input type=\"radio\" id=\"" + this.GetNameRadioButton(moduleId, articleId, x, y) + "\" value=\"" + Metadata.Matrix[x][y] + "\" />,";
                    }
                }
            }

            // Drops the trailing comma left by the loop. When no column is enabled, rows is empty
            // and nothing is removed.
            if (rows.Length > 1)
            {
                rows = rows.Remove(rows.Length - 1, 1);
            }

            // A zero-valued placeholder entry, checked by default, is appended after the cell
            // entries.
            rows += "<input type=\"radio\" id=\"nothingSelected\" value=\"0\" checked=\"checked\" />";

            // The values are put inside single-quoted attributes. This is why the i18n strings are
            // escaped and why rows uses double quotes for its own attributes.
            string harcodedData = "<div id='divHarcodedData" + gridTypeUniqueName + "'>"
                + "<input type='hidden' name='defaultWrapper' value='" + mainDivWrapperId + "' />"
                + "<input type='hidden' name='hiddenField' value='" + hiddenFieldId + "' />"
                + "<input type='hidden' name='numberOfAttendees' value='" + numberOfAttendeesId + "' />"
                + "<input type='hidden' name='registerButton' value='" + registerButtonId + "' />"
                + "<input type='hidden' name='radioButtonsPrice' value='" + radioButtonsPrice + "' />"
                + "<input type='hidden' name='hiddenFieldCurrency' value='" + hiddenFieldCurrencyId + "' />"
                + "<input type='hidden' name='i18n' value='" + I18n_dateRestriction + "' />"
                + "<input type='hidden' name='currencySymbol' value='" + _cultureInfo.NumberFormat.CurrencySymbol + "' />"
                + "<input type='hidden' name='currencyDecimalSeparator' value='" + _cultureInfo.NumberFormat.CurrencyDecimalSeparator + "' />"
                + "<input type='hidden' name='currencyGroupSeparator' value='" + _cultureInfo.NumberFormat.CurrencyGroupSeparator + "' />"
                + "<input type='hidden' name='currencyDecimalDigits' value='" + _cultureInfo.NumberFormat.CurrencyDecimalDigits + "' />"
                + "<input type='hidden' name='currencyPrefixPattern' value='" + CurrencyHelper.PrefixPattern(_cultureInfo) + "' />"
                + "<input type='hidden' name='taxValue' value='" + _taxInfoLoggedUser.TaxValue.ToString(CultureInfo.InvariantCulture) + "' />"
                + "<input type='hidden' name='minNumberOfTickets' value='" + minNumberOfTickets + "' />"
                + "<input type='hidden' name='maxNumberOfTickets' value='" + maxNumberOfTickets + "' />"
                + "<input type='hidden' name='rows' value='" + rows + "' />"
                + "</div>";

            html.AppendLine("<div id='paymentFormWrapper" + gridTypeUniqueName + "'>");
            html.AppendLine("<div id='" + radioButtonsPrice + "'>" + DotNetNuke.Services.Localization.Localization.GetString("strSelectPrice", _resXFile) + "</td>");
            html.AppendLine("<div class='DateRestrictionPaymentTable' style='border-collapse:collapse'>");

            // Each grid row is emitted as a line of price cells, then the row's name, then a line
            // of radio cells. Disabled columns get the enabledCol class, a disabled price span and
            // a disabled radio.
            for (int row = 0; row < Metadata.Structure.y.Count; row++)
            {
                html.AppendLine("\t <div class='DateRestrictionPaymentRow'>");

                for (int col = 0; col < Metadata.Structure.x.Count; col++)
                {
                    // The date label uses the short date, because isSpecific is always false here.
                    html.AppendLine("\t\t <div class='DateRestrictionPaymentColumn" + (Metadata.Structure.x[col].IsEnabled() ? string.Empty : " enabledCol") + "'><span class='priceValue " + (Metadata.Structure.x[col].IsEnabled() ? "" : "disabled ") + "'>" + this.CurrencyParser(Metadata.Matrix[col][row]) + "</span><span class='priceDates'>" + string.Format(DotNetNuke.Services.Localization.Localization.GetString("strBasedOnRegBefore", _resXFile), this.GetDateFromRow(Metadata.Structure.x[col], isSpecific)) + "</span></div>");
                }

                html.AppendLine("\t </div>");

                html.AppendLine("\t <div class='DateRestrictionPaymentRowTitle'> " + Metadata.Structure.y[row].Name + "</div>");

                for (int col = 0; col < Metadata.Structure.x.Count; col++)
                {
                    html.AppendLine("\t\t <div class='DateRestrictionPaymentColumn" + (Metadata.Structure.x[col].IsEnabled() ? string.Empty : " enabledCol") + "'><span class='priceRadioButtons'><input type='radio' name='" + hiddenFieldCurrencyId + "' " + (Metadata.Structure.x[col].IsEnabled() ? "" : "disabled ") + "id='" + this.GetNameRadioButton(moduleId, articleId, col, row) + "' /><label for='" + this.GetNameRadioButton(moduleId, articleId, col, row) + "'>" + this.GetNameRadioButton(moduleId, articleId, col, row) + "</label></span></div>");
                }

                html.AppendLine("\t </div>");
            }

            html.AppendLine("\t <div class='paymentLabelShow'>No payment info</div>");
            html.AppendLine("</div>");

            // Only the grid markup is HTML-decoded. The hidden-field block is prepended as built.
            return harcodedData + System.Web.HttpUtility.HtmlDecode(html.ToString());
        }

        /// <summary>
        /// Builds a summary table with one line per grid row, showing its price or price range in
        /// the given culture. Every column counts, whether or not it is enabled.
        /// </summary>
        public string PaymentInfo(CultureInfo cultureInfo)
        {
            StringBuilder html = new StringBuilder();

            if (Metadata.Structure.x.Count == 1 && Metadata.Structure.y.Count == 1)
            {
                html.Append("<div class=\"paymentInfoContainer\"><table border='1px'  class=\"paymentInfoTable\">");
            }
            else
            {
                html.Append("<div class=\"paymentInfoContainer\"><table border='1px' class=\"paymentInfoTable\">");
            }

            html.Append("<tr><th></th><th></th></tr>");

            for (int i = 0; i < Metadata.Structure.y.Count; i++)
            {
                html.Append("<tr>");
                html.Append("<td>" + Metadata.Structure.y[i].Name + "</td>");

                decimal? minPrice = null;
                decimal? maxPrice = null;

                for (int j = 0; j < Metadata.Structure.x.Count; j++)
                {
                    decimal currentPrice;
                    if (decimal.TryParse(Metadata.Matrix[j][i].Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out currentPrice))
                    {
                        if (!minPrice.HasValue)
                        {
                            minPrice = currentPrice;
                        }
                        else if (currentPrice < minPrice && minPrice != null)
                        {
                            minPrice = currentPrice;
                        }

                        if (!maxPrice.HasValue)
                        {
                            maxPrice = currentPrice;
                        }
                        else if (currentPrice > maxPrice && maxPrice != null)
                        {
                            maxPrice = currentPrice;
                        }
                    }
                }

                // A row with no parseable price shows 0.
                if (!minPrice.HasValue)
                {
                    minPrice = 0;
                }

                if (!maxPrice.HasValue)
                {
                    maxPrice = 0;
                }

                // Row prices of 10, 15 and 12 give "10 - 15". Prices that are all equal, such as 8
                // and 8, show just "8".
                if (minPrice == maxPrice)
                {
                    html.Append("<td>" + string.Format(cultureInfo, "{0}", minPrice) + "</td>");
                }
                else
                {
                    html.Append("<td>" + string.Format(cultureInfo, "{0}", minPrice) + " - " + string.Format(cultureInfo, "{0}", maxPrice) + "</td>");
                }

                html.Append("</tr>");
            }

            html.Append("</table></div>");

            return html.ToString();
        }

        /// <summary>
        /// Reports only whether the id parses into two integers. Bounds and the enabled state are
        /// checked by GetSelectedValue.
        /// </summary>
        public bool ValidSelection(string radioButtonId)
        {
            var res = this.GetSelectedValueFromHtml(radioButtonId);

            return res.IsSelected;
        }

        public decimal GetSelectedValue(string radioButtonId)
        {
            SelectedElement selectedValue = this.GetSelectedValueFromHtml(radioButtonId);

            decimal value;
            // The checks run in order, so IsSelected guards SelectedValue, which is null
            // otherwise, and each bound guards the index after it. A cell in a column that is not
            // enabled, or a price that does not parse, yields 0.
            if (selectedValue.IsSelected
                && selectedValue.SelectedValue[0] >= 0 && selectedValue.SelectedValue[0] < Metadata.Structure.x.Count && selectedValue.SelectedValue[0] < Metadata.Matrix.Length
                && Metadata.Structure.x[selectedValue.SelectedValue[0]].IsEnabled()
                && selectedValue.SelectedValue[1] >= 0 && selectedValue.SelectedValue[1] < Metadata.Matrix[selectedValue.SelectedValue[0]].Length
                && decimal.TryParse(Metadata.Matrix[selectedValue.SelectedValue[0]][selectedValue.SelectedValue[1]].Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out value))
            {
                return value;
            }

            return 0;
        }

        /// <summary>
        /// Reads the column and row from the text after the last "ctr". The column is the digits
        /// before the first underscore; the row is everything after it with all underscores
        /// removed. For example, "ctr2_1_" gives [2, 1], and "ctr2_1_3" gives [2, 13]. Anything
        /// else leaves IsSelected false.
        /// </summary>
        public SelectedElement GetSelectedValueFromHtml(string radioButtonId)
        {
            SelectedElement selectedValue = new SelectedElement();

            if (!string.IsNullOrEmpty(radioButtonId) && radioButtonId.Contains("ctr"))
            {
                string x = radioButtonId.Substring(radioButtonId.LastIndexOf("ctr") + 3);

                if (x.Contains("_"))
                {
                    string strY = x.Substring(x.IndexOf("_") + 1).Replace("_", "");
                    int intX, intY;

                    if (int.TryParse(x.Substring(0, x.IndexOf("_")), out intX) && int.TryParse(strY, out intY))
                    {
                        selectedValue.IsSelected = true;
                        selectedValue.SelectedValue = new int[2] { intX, intY };
                    }
                }
            }

            return selectedValue;
        }

        /// <summary>
        /// Returns 0 when no price is available, such as when every deadline has passed.
        /// </summary>
        public decimal LowestPrice
        {
            get
            {
                var lowestPrice = this.GetLowestPrice();

                if (lowestPrice.HasValue)
                {
                    return lowestPrice.Value;
                }

                return 0;
            }
        }

        /// <summary>
        /// Looks only at the first column whose deadline is still ahead, the same column the
        /// constructor enables. It takes the minimum parseable price in that column. The result,
        /// even if null, is cached for the life of the instance, so a deadline passing later is not
        /// picked up.
        /// </summary>
        public decimal? GetLowestPrice()
        {
            if (_lowestPriceGet)
            {
                return _lowestPrice;
            }

            DateTime currentTimeInPortalTime = DateTimeHelper.ConvertDateTimeFromUTC(DateTime.UtcNow, _portalSettings, null);

            for (int x = 0; x < Metadata.Structure.x.Count; x++)
            {
                DateTime date;
                if (DateTime.TryParse(Metadata.Structure.x[x].Value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out date))
                {
                    if (currentTimeInPortalTime < DateTimeHelper.ConvertDateTimeFromUTC(date, _portalSettings, null))
                    {
                        for (int y = 0; y < Metadata.Matrix[x].Length; y++)
                        {
                            decimal currentPrice;
                            if (decimal.TryParse(Metadata.Matrix[x][y].Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out currentPrice))
                            {
                                if (!_lowestPrice.HasValue)
                                {
                                    _lowestPrice = currentPrice;
                                }
                                else if (currentPrice < _lowestPrice && _lowestPrice != null)
                                {
                                    _lowestPrice = currentPrice;
                                }
                            }
                        }

                        // Stops after the first future column, so later, possibly cheaper columns
                        // are ignored.
                        break;
                    }
                }
            }

            _lowestPriceGet = true;
            return _lowestPrice;
        }

        public decimal HighestPrice
        {
            get
            {
                var highestPrice = this.GetHighestPrice();

                if (highestPrice.HasValue)
                    return highestPrice.Value;

                return 0;
            }
        }

        /// <summary>
        /// Mirrors GetLowestPrice, taking the maximum of the first future column instead, with its
        /// own cache and flag.
        /// </summary>
        public decimal? GetHighestPrice()
        {
            if (_highestPriceGet)
            {
                return _highestPrice;
            }

            DateTime currentTimeInPortalTime = DateTimeHelper.ConvertDateTimeFromUTC(DateTime.UtcNow, _portalSettings, null);

            for (int x = 0; x < Metadata.Structure.x.Count; x++)
            {
                DateTime date;
                if (DateTime.TryParse(Metadata.Structure.x[x].Value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out date))
                {
                    if (currentTimeInPortalTime < DateTimeHelper.ConvertDateTimeFromUTC(date, _portalSettings, null))
                    {
                        for (int y = 0; y < Metadata.Matrix[x].Length; y++)
                        {
                            decimal currentPrice;
                            if (decimal.TryParse(Metadata.Matrix[x][y].Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out currentPrice))
                            {
                                if (!_highestPrice.HasValue)
                                {
                                    _highestPrice = currentPrice;
                                }
                                else if (currentPrice > _highestPrice && _highestPrice != null)
                                {
                                    _highestPrice = currentPrice;
                                }
                            }
                        }

                        break;
                    }
                }
            }

            _highestPriceGet = true;
            return _highestPrice;
        }


        /// <summary>
        /// True when any column's parseable deadline is still ahead of the current portal time. An
        /// empty grid or all-past deadlines give false.
        /// </summary>
        public bool IsRegistrationActive()
        {
            bool result = false;

            DateTime currentTimeInPortalTime = DateTimeHelper.ConvertDateTimeFromUTC(DateTime.UtcNow, _portalSettings, null);

            for (int x = 0; x < Metadata.Structure.x.Count; x++)
            {
                DateTime date;
                if (DateTime.TryParse(Metadata.Structure.x[x].Value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out date))
                {
                    if (currentTimeInPortalTime < DateTimeHelper.ConvertDateTimeFromUTC(date, _portalSettings, null))
                    {
                        result = true;
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// The default value has IsSelected false and SelectedValue null. Callers must test
        /// IsSelected before indexing, as GetSelectedValue does.
        /// </summary>
        public struct SelectedElement
        {
            private bool _isSelected;
            private int[] _selectedValue;

            public bool IsSelected
            {
                get { return _isSelected; }
                set { _isSelected = value; }
            }

            public int[] SelectedValue
            {
                get { return _selectedValue; }
                set { _selectedValue = value; }
            }
        }
    }

}
