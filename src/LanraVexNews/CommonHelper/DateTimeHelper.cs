using System;
using System.Data.SqlTypes;
using System.Globalization;
using System.Threading;
using DotNetNuke.Entities.Portals;

namespace EvriRen.Modules.LanraVexNews.CommonHelper
{
    /// <summary>
    /// Prüft die von DNN erhalten DateTime Values auf ihre Gültigkeit und konvertiert Sie in UTC
    /// </summary>
    public static class DateTimeHelper
    {
        /// <summary>
        /// Parst einen String auf DateTime.
        /// </summary>
        /// <param name="value">Der zu parsende String</param>
        /// <returns>Ein ungültiges nullable <see cref="DateTime"/>, falls der Parse scheitert.</returns>
        private static DateTime? TryParse(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }
            DateTime result;
            // Parsing uses the current thread culture, so "03/04/2020" yields a different date
            // under en-US than under de-DE; surrounding whitespace is trimmed first.
            return DateTime.TryParse(value.Trim(), out result) ? result : (DateTime?)null;
        }

        /// <summary>
        /// Prüft ein Datum auf die Einhaltung der SQL Grenzen
        /// </summary>
        /// <param name="value">das zu prüfende Datum.</param>
        /// <returns>true, falls das Datum innerhalb der SQL Grenzen liegt</returns>
        private static bool IsInValidSqlRange(this DateTime? value) { return value.HasValue && (SqlDateTime.MaxValue.Value >= value && SqlDateTime.MinValue.Value <= value) && true; }

        /// <summary>
        /// Prüft ein Datum auf die Einhaltung der SQL Grenzen
        /// </summary>
        /// <param name="datetime">das zu prüfende Datum.</param>
        /// <returns>true, falls das Datum innerhalb der SQL Grenzen liegt</returns>
        public static bool IsInValidSqlRange(this DateTime datetime)
        {
            // SqlDateTime spans 1753-01-01 through 9999-12-31 23:59:59.997, so any DateTime before
            // 1753 fails this check.
            return SqlDateTime.MaxValue.Value >= datetime && SqlDateTime.MinValue.Value <= datetime;
        }

        /// <summary>
        /// Erstellt ein Datetimevalue auf der Gültigkeit zu prüfen und den Wert zurückzugeben
        /// </summary>
        /// <param name="Value">Den Wert gegen den geprüft werden soll</param>
        /// <returns>den geprüften Wert</returns>
        public static DateTime? GetValidatedValue(string Value)
        {
            var value = TryParse(Value);
            if (!value.HasValue)
            {
                return null;
            }
            // A parsable date outside the SqlDateTime range, such as year 1700, is turned into
            // null instead of being returned.
            return IsInValidSqlRange(value) ? value : null;
        }

        /// <summary>
        /// Konvertiert den Timeoffset eines DateTimes Objekt nach UTC, entfernt den DST Wert und passt die Sommer/Winterzeit an.
        /// </summary>
        /// <param name="dateTime">die zu konvertierende Zeit.</param>
        /// <param name="portalsettings">das aktuelle portalsettings objekt</param>
        /// <param name="DSTOffsetMinutes">Der DST Wert aus der URL Query</param>
        /// <returns>ein neues UTC DateTime Objekt.</returns>
        [Obsolete("This methode is obsolete. Use ConvertDateTimeToUTC instead.")]
        public static DateTime ConvertToUTCAndRemoveDST(DateTime dateTime, PortalSettings portalsettings, Int32? DSTOffsetMinutes)
        {
            return ConvertDateTimeToUTC(dateTime, portalsettings, DSTOffsetMinutes);
        }

        /// <summary>
        /// Konvertiert ein Object von UTC nach lokaler Zeit.
        /// </summary>
        /// <param name="dateTime">die zu konvertierende Zeit.</param>
        /// <param name="portalsettings">das aktuelle portalsettings objekt</param>
        /// <param name="DSTOffsetMinutes">Der DST Wert aus der URL Query</param>
        /// <returns>ein neues lokales DateTime Objekt</returns>
        public static DateTime ConvertDateTimeFromUTC(DateTime dateTime, PortalSettings portalsettings, Int32? DSTOffsetMinutes)
        {
            // The DST offset argument is not used; the portal time zone alone decides the offset,
            // daylight saving included.
            return TimeZoneInfo.ConvertTimeFromUtc(dateTime, portalsettings.TimeZone);
        }

        /// <summary>
        /// Konvertiert ein Object von lokaler Zeit nach UTC
        /// </summary>
        /// <param name="dateTime">The date time.</param>
        /// <param name="portalsettings">The portalsettings.</param>
        /// <param name="DSTOffsetMinutes">The DST offset minutes.</param>
        /// <returns>DateTime.</returns>
        public static DateTime ConvertDateTimeToUTC(DateTime dateTime, PortalSettings portalsettings, Int32? DSTOffsetMinutes)
        {
            // ConvertTimeToUtc throws if the value's Kind is Local and the zone is not the local
            // zone, or if the time falls into a skipped daylight-saving hour.
            return TimeZoneInfo.ConvertTimeToUtc(dateTime, portalsettings.TimeZone);
        }

        /// <summary>
        /// Erstellt aus einem Integerwert ein DateTime Objekt welches um Int auf dem tatsächlichen Date in der Vergangenheit liegt und gibt dieses als UTC zurück.
        /// </summary>
        /// <param name="PastEventsLimitDays">Die anzahl der Tage die Ein Event in der Vergangenheit liegen muss um nicht Angezeigt zu werden.</param>
        /// <param name="portalsettings">Das aktuelle portalsettings Objekt.</param>
        /// <param name="TimeOffsetMinutes">Der Timeoffset aus der URL Query</param>
        /// <returns>ein UTC DateTime Objekt</returns>
        public static DateTime CreateStartDate(int PastEventsLimitDays, PortalSettings portalsettings, Int32? TimeOffsetMinutes)
        {
            // The date part comes from the UTC clock, and that midnight is then read as
            // portal-local time; near midnight the UTC date can differ from the portal date by one
            // day.
            var now = DateTime.UtcNow;
            // With a limit of 7 and a UTC date of 2020-05-10, this gives 2020-05-03 00:00 with
            // Kind Unspecified, so the portal time zone conversion below accepts it.
            now = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0).AddDays(-PastEventsLimitDays);

            return TimeZoneInfo.ConvertTimeToUtc(now, portalsettings.TimeZone);
        }

        public static bool Is24HourClock(this CultureInfo cultureInfo)
        {
            // A culture counts as 24-hour only when its short time pattern has no lowercase "h",
            // the 12-hour specifier; patterns such as "HH:mm" count as 24-hour.
            return !cultureInfo.DateTimeFormat.ShortTimePattern.Contains("h");
        }

        public static string ToLocalTimeString(this DateTime value)
        {
            var Ergebnis=string.Empty;
            var Stunde = value.Hour;
            Boolean bAM;
            Boolean bPM;
            // On the 24-hour path the hour and minute are padded to two digits by hand, so 9:05
            // becomes "09:05".
            if (Is24HourClock(Thread.CurrentThread.CurrentCulture))
            {
                if (Stunde.ToString().Length == 1)
                {
                    Ergebnis = "0" + Stunde.ToString();
                }
                else
                {
                    Ergebnis = Stunde.ToString();
                }
                if (value.Minute.ToString().Length == 1)
                {
                    Ergebnis = Ergebnis + ":0" + value.Minute.ToString();
                }
                else
                {
                    Ergebnis = Ergebnis + ":" + value.Minute.ToString();
                }
            }
            else
            {
                // The AM/PM marker is taken from the en-US rendering of the full value, which
                // always ends with " am" or " pm"; the current culture's designators are never
                // used.
                var Test = value.ToString(new CultureInfo("en-US")).ToLower();
                var ClockMode = DateTimeHelper.Is24HourClock(Thread.CurrentThread.CurrentCulture);

                bAM = Test.EndsWith(" am");
                bPM = Test.EndsWith(" pm");

                // Hour 13 becomes 1 and hour 12 stays 12, so 13:30 gives "01:30 PM".
                if ((bPM) && (Stunde > 12))
                {
                    Stunde = Stunde - 12;
                }

                // Midnight is shown as hour 12, so 00:15 gives "12:15 AM".
                if ((bAM) && (Stunde == 0))
                {
                    Stunde = Stunde + 12;
                }

                if (Stunde.ToString().Length == 1)
                {
                    Ergebnis = "0" + Stunde.ToString();
                }
                else
                {
                    Ergebnis = Stunde.ToString();
                }
                if (value.Minute.ToString().Length == 1)
                {
                    Ergebnis = Ergebnis + ":0" + value.Minute.ToString();
                }
                else
                {
                    Ergebnis = Ergebnis + ":" +value.Minute.ToString();
                }

                if (bAM)
                {
                    Ergebnis = Ergebnis + " AM";
                }
                else if (bPM)
                {
                    Ergebnis = Ergebnis + " PM";
                }
            }

            return Ergebnis;

        }

        /// <summary>
        /// Sets the clock time of date from a text such as "14:30" or "2:30 pm" and returns true
        /// only when hour and minute both parse; otherwise date stays unchanged.
        /// </summary>
        public static Boolean CheckAndAddTime(ref DateTime date, string time)
        {
            Boolean ret = false;
              // Zerlege den String nach :
            if (time.Contains(":"))
            {
                // Only the first two parts are read, so seconds in "10:20:30" are ignored.
                string[] arrtimes = time.Split(":".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                // A text such as ":30" leaves a single part after empty entries are removed and is
                // rejected here.
                if (arrtimes.Length >= 2)
                {
                    int hour = 0;
                    int minutes = 0;

                    // entferne Am Und Pm
                    arrtimes[1] = arrtimes[1].ToLower().Replace(" am", "").Replace(" pm", "").Replace("\u00a0", "");

                    // Prüfe, ob eine gültige Zeit existiert
                    if ((int.TryParse(arrtimes[0], out hour)) && (int.TryParse(arrtimes[1], out minutes)) && hour >= 0 && hour <= 23 && minutes >= 0 && minutes <= 59)
                    {
                        // Wir haben einen gültigen Zeitwert, addiere diesen auf das Datum.
                        date = new DateTime(date.Year, date.Month, date.Day, hour, minutes, 0);

                        // Prüfe auf Am oder Pm eintrag.
                        if ((time.ToLower().Contains(" am")) && (hour == 12))
                        {
                            // 12 am means hour 0, so "12:10 am" becomes 00:10.
                            date = date.AddHours(-12);
                        }
                        else
                        {
                            if ((time.ToLower().Contains(" pm")) && (hour != 12))
                            {
                                // Any pm hour except 12 moves forward by 12 hours, so "3:00 pm"
                                // becomes 15:00; "12:00 pm" remains noon.
                                date = date.AddHours(12);
                            }
                        }

                        ret = true;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Prüft den Wert eines Integers ob dieser im gültigen Wertebereich einen Tages Liegt.
        /// </summary>
        /// <param name="day">Der Integer der Geprüft werden soll.</param>
        /// <returns>true, falls dieser im gültigen Wertebereich liegt.</returns>
        public static bool SqlValidDay(this int day)
        {
            // This compares only against the day of the limit dates (1 and 31), so it accepts 1 to
            // 31 regardless of month.
            return day >= SqlDateTime.MinValue.Value.Day && day <= SqlDateTime.MaxValue.Value.Day;
        }

        /// <summary>
        /// Prüft den Wert eines Integers ob dieser im gültigen Wertebereich einen Monat liegt.
        /// </summary>
        /// <param name="month">Der Integer der Geprüft werden soll.</param>
        /// <returns>true, falls dieser im gültigen Wertebereich liegt.</returns>
        public static bool SqlValidMonth(this int month)
        {
            // The limit months are January and December, so this accepts 1 to 12.
            return month >= SqlDateTime.MinValue.Value.Month && month <= SqlDateTime.MaxValue.Value.Month;
        }

        /// <summary>
        /// Prüft den Wert eines Integers ob dieser im gültigen Wertebereich einen Jahr liegt.
        /// </summary>
        /// <param name="year">Der Integer der Geprüft werden soll.</param>
        /// <returns>true, falls dieser im gültigen Wertebereich liegt.</returns>
        public static bool SqlValidYear(this int year)
        {
            // Accepts 1753 to 9999.
            return year >= SqlDateTime.MinValue.Value.Year && year <= SqlDateTime.MaxValue.Value.Year;
        }

        /// <summary>
        /// Prüft den Wert eines Strings ob dieser im gültigen Wertebereich einen Jahr liegt.
        /// </summary>
        /// <param name="year">Der String der Geprüft werden soll.</param>
        /// <param name="_year">Den Integer in den gecastet werden soll.</param>
        /// <returns>true, falls dieser im gültigen Wertebereich liegt.</returns>
        public static bool SqlValidYear(this string year, out int _year)
        {
            if (int.TryParse(year, out _year) && _year.SqlValidYear())
            {
                return true;
            }

            // On failure the out value becomes 1753 rather than the parsed number.
            _year = SqlDateTime.MinValue.Value.Year;
            return false;
        }

        /// <summary>
        /// Prüft ein DateTime ob das Datum im DateTime gültigen Wertebereich Liegt.
        /// </summary>
        /// <param name="datetime">Das DateTime das Geprüft werden soll.</param>
        /// <returns>true, falls das Datum im gültigen Wertebereich liegt.</returns>
        public static bool SqlValidDateTime(this DateTime datetime)
        {
            return SqlDateTime.MaxValue.Value >= datetime && SqlDateTime.MinValue.Value <= datetime;
        }

        /// <summary>
        /// Prüft drei Strings ob sie sich in einen gültigen Datetime casten lassen.
        /// </summary>
        /// <param name="year">Eine Zeichenkette, die ein zu konvertierendes Jahr enthält.</param>
        /// <param name="month">Eine Zeichenkette, die einen zu konvertierenden Monat enthält.</param>
        /// <param name="day">Eine Zeichenfolge, die einen zu konvertierenden Tag enthält.</param>
        /// <returns>true, falls das Datum im gültigen Wertebereich liegt.</returns>
        public static bool SqlValidDate(string year, string month, string day) 
        { 
            // A month or day out of range, such as month 13 or 31 February, makes this return
            // false.
            return int.TryParse(year, out int _year) && int.TryParse(month, out int _month) && int.TryParse(day, out int _day) && _year.SqlValidYear() && _month.SqlValidMonth() && _day >= 1 && _day <= DateTime.DaysInMonth(_year, _month) && new DateTime(_year, _month, _day).SqlValidDateTime(); 
        }

        /// <summary>
        /// Prüft drei Strings ob sie sich in einen gültigen Datetime casten lassen.
        /// </summary>
        /// <param name="year">Eine Zeichenkette, die ein zu konvertierendes Jahr enthält.</param>
        /// <param name="month">Eine Zeichenkette, die einen zu konvertierenden Monat enthält.</param>
        /// <param name="day">Eine Zeichenfolge, die einen zu konvertierenden Tag enthält.</param>
        /// <param name="_year">Das Jahr als Integer, falls der Cast erfolgt.</param>
        /// <param name="_month">Der Monat als Integer, falls der Cast erfolgt.</param>
        /// <param name="_day">Der Tag als Integer, falls der Cast erfolgt.</param>
        /// <returns>true, falls das Datum im gültigen Wertebereich liegt.</returns>
        public static bool SqlValidDate(string year, string month, string day, out int _year, out int _month, out int _day)
        {
            if (int.TryParse(year, out _year) && int.TryParse(month, out _month) && int.TryParse(day, out _day) && _year.SqlValidYear() && _month.SqlValidMonth() && _day >= 1 && _day <= DateTime.DaysInMonth(_year, _month) && new DateTime(_year, _month, _day).SqlValidDateTime())
            {
                return true;
            }

            _day = 0;
            _month = 0;
            _year = 0;
            return false;
        }

        /// <summary>
        /// Prüft drei Strings ob sie sich in einen gültigen Datetime casten lassen.
        /// </summary>
        /// <param name="year">Eine Zeichenkette, die ein zu konvertierendes Jahr enthält.</param>
        /// <param name="month">Eine Zeichenkette, die einen zu konvertierenden Monat enthält.</param>
        /// <param name="_year">Das Jahr als Integer, falls der Cast erfolgt.</param>
        /// <param name="_month">Der Monat als Integer, falls der Cast erfolgt.</param>
        /// <returns>true, falls das Datum im gültigen Wertebereich liegt.</returns>
        public static bool SqlValidDate(string year, string month, out int _year, out int _month)
        {
            // Day 1 is used for the check, so only year and month are validated; month 0 or 13
            // yields false here.
            if (int.TryParse(year, out _year) && int.TryParse(month, out _month) && _year.SqlValidYear() && _month.SqlValidMonth() && new DateTime(_year, _month, 1).SqlValidDateTime())
            {
                return true;
            }

            _month = 0;
            _year = 0;
            return false;
        }
    }
}
