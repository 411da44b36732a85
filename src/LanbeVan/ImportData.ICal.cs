namespace LanbeVan
{
    using System;
    using System.Globalization;
    using System.Linq;
    using System.Text.RegularExpressions;
    using DotNetNuke.Services.Scheduling;

    /// <summary>
    /// Helpers of the iCal feed import: date and time text as iCal writes it, folded lines and
    /// time zone names.
    /// </summary>
    public partial class ImportData : SchedulerClient
    {
        /// <summary>
        /// DST offset in minutes handed to the date helpers; they take the portal's time zone,
        /// so none is set.
        /// </summary>
        static int? LCID = null;

        /// <summary>
        /// A local iCal date ("20240105") or date and time ("20240105T134501") in the form that
        /// DateTime.Parse reads ("2024-01-05T13:45:01"). A UTC value ("...Z") and anything else
        /// come back trimmed only.
        /// </summary>
        static string iCalTimeChars(string value)
        {
            value = value.Trim();
            DateTime parsed;
            if (DateTime.TryParseExact(value, new[] { "yyyyMMdd", "yyyyMMddTHHmmss" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out parsed))
                return parsed.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
            return value;
        }

        static string GetDatePart(DateTime date)
        {
            return date.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The time as iCal writes it; utc appends "Z".
        /// </summary>
        static string GetTimePart(DateTime date, bool utc)
        {
            return date.ToString("HHmmss", CultureInfo.InvariantCulture) + (utc ? "Z" : string.Empty);
        }

        /// <summary>
        /// Unfolds iCal lines: a line break followed by a space or a tab continues the line.
        /// </summary>
        static string FixNewLines(string value)
        {
            return Regex.Replace(value, "\r?\n[ \t]", string.Empty);
        }

        /// <summary>
        /// The system time zone of an Olson name such as "Europe/Berlin" where the system knows it
        /// only by another id: the zone whose display name holds the city ("Berlin"); null when
        /// none does.
        /// </summary>
        static TimeZoneInfo OlsonTimeZoneToTimeZoneInfo(string olsonName)
        {
            string city = olsonName.Substring(olsonName.LastIndexOf('/') + 1).Replace('_', ' ');
            return TimeZoneInfo.GetSystemTimeZones().FirstOrDefault(zone => zone.DisplayName.IndexOf(city, StringComparison.OrdinalIgnoreCase) >= 0);
        }
    }
}
