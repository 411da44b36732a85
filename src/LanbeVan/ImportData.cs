/*
 * Part of a DotNetNuke scheduled task that stores per-article custom field values and formats date
 * strings. The constructor hands the run's history item to the base SchedulerClient.
 * AddCustomFeedValues walks a list of field values and sends each to the CustomFieldsDB call that
 * matches its type id, first parsing or pattern-checking the text. A value that fails its check is
 * skipped without any error. The remaining helpers only turn dates or compact date strings into
 * text.
 */
namespace LanbeVan
{
    using System;
    using System.Text.RegularExpressions;
    using System.Globalization;
    using System.Security.Cryptography;
    using DotNetNuke.Common.Utilities;
    using DotNetNuke.Entities.Portals;
    using DotNetNuke.Entities.Users;
    using DotNetNuke.Services.Localization;
    using DotNetNuke.Services.Log.EventLog;
    using DotNetNuke.Services.Scheduling;
    using System.Collections.Generic;
    using System.Linq;
    using DotNetNuke.Entities.Host;

    public partial class ImportData : SchedulerClient
    {
        public ImportData(ScheduleHistoryItem scheduleHistoryItem)
        {
            // Keeps the history item on the base SchedulerClient property, where the DotNetNuke
            // scheduler reads a run's progress and result.
            ScheduleHistoryItem = scheduleHistoryItem;
        }

        /// <summary>
        /// Static, so one value is shared by every instance of this class in the process. It starts
        /// as null.
        /// </summary>
        static int? lineCounter = null;
        /// <summary>
        /// The switch compares each CFTypeId with a type enum cast to byte. A type id that matches
        /// no case is ignored. Text goes through an Insert call, while the other types use
        /// InsertUpdate variants.
        /// </summary>
        static void AddCustomFeedValues(List<CfCustomFieldValues> feedFields, int articleId, PortalSettings PortalSettings)
        {
            foreach (var customField in feedFields)
            {
                switch (customField.CFTypeId)
                {
                    case (byte)EvriRen.Modules.LanraVexNews.CustomFields.CustomFieldsController.CustomField.LanraVexNewsCustomFieldType.Text:
                        {
                            EvriRen.Modules.LanraVexNews.CustomFields.CustomFieldsDB.InsertCustomFieldText(customField.CFId, articleId, customField.CFValue);
                            break;
                        }
                    case (byte)EvriRen.Modules.LanraVexNews.CustomFields.CustomFieldsController.CustomField.LanraVexNewsCustomFieldType.RichText:
                        {
                            EvriRen.Modules.LanraVexNews.CustomFields.CustomFieldsDB.InsertUpdateCustomFieldRText(customField.CFId, articleId, customField.CFValue);
                            break;
                        }
                    case (byte)EvriRen.Modules.LanraVexNews.CustomFields.CustomFieldsController.CustomField.LanraVexNewsCustomFieldType.Int:
                        {
                            int intVal;
                            // The value is trimmed before parsing, so " 42 " stores 42. "4.2"
                            // fails int parsing, and nothing is stored.
                            if (int.TryParse(customField.CFValue.Trim(), out intVal))
                                EvriRen.Modules.LanraVexNews.CustomFields.CustomFieldsDB.InsertUpdateCustomFieldInt(customField.CFId, articleId, intVal);
                            break;
                        }
                    case (byte)EvriRen.Modules.LanraVexNews.CustomFields.CustomFieldsController.CustomField.LanraVexNewsCustomFieldType.Money:
                        {
                            // Both '.' and ',' become the portal culture's decimal separator. With
                            // a culture whose separator is ',', "12.50" becomes "12,50" and parses
                            // as 12.5. The rewritten text is written back into the caller's list
                            // item.
                            var nfi = new CultureInfo(PortalSettings.CultureCode);
                            customField.CFValue = customField.CFValue.Trim().Replace(".", nfi.NumberFormat.NumberDecimalSeparator).Replace(",", nfi.NumberFormat.NumberDecimalSeparator);
                            decimal decimalVal;
                            if (decimal.TryParse(customField.CFValue.Trim(), NumberStyles.Any, nfi, out decimalVal))
                                EvriRen.Modules.LanraVexNews.CustomFields.CustomFieldsDB.InsertUpdateCustomFieldDecimal(customField.CFId, articleId, decimalVal);
                            break;
                        }
                    case (byte)EvriRen.Modules.LanraVexNews.CustomFields.CustomFieldsController.CustomField.LanraVexNewsCustomFieldType.Decimal:
                        {
                            // Same normalisation and parsing as Money. The result is stored
                            // through the same decimal call.
                            var nfi = new CultureInfo(PortalSettings.CultureCode);
                            customField.CFValue = customField.CFValue.Trim().Replace(".", nfi.NumberFormat.NumberDecimalSeparator).Replace(",", nfi.NumberFormat.NumberDecimalSeparator);
                            decimal decimalVal;
                            if (decimal.TryParse(customField.CFValue.Trim(), NumberStyles.Any, nfi, out decimalVal))
                                EvriRen.Modules.LanraVexNews.CustomFields.CustomFieldsDB.InsertUpdateCustomFieldDecimal(customField.CFId, articleId, decimalVal);
                            break;
                        }
                    case (byte)EvriRen.Modules.LanraVexNews.CustomFields.CustomFieldsController.CustomField.LanraVexNewsCustomFieldType.Link:
                        {
                            // Needs an http, https or ftp scheme and a host with at least one dot.
                            // The pattern is not anchored at the end, so extra trailing text still
                            // passes.
                            if (Regex.IsMatch(customField.CFValue, @"^(http|ftp|https):\/\/([\w\-_]+(?:(?:\.[\w\-_]+)+))([\w\-\.,@?^=%&amp;:/~\+#]*[\w\-\@?^=%&amp;/~\+#])?"))
                                EvriRen.Modules.LanraVexNews.CustomFields.CustomFieldsDB.InsertUpdateCustomFieldText(customField.CFId, articleId, customField.CFValue);
                            break;
                        }
                    case (byte)EvriRen.Modules.LanraVexNews.CustomFields.CustomFieldsController.CustomField.LanraVexNewsCustomFieldType.Date:
                        {
                            DateTime dateTime;
                            // This TryParse overload uses the thread's current culture. A
                            // day/month order such as 03/04 therefore reads differently on servers
                            // set to different cultures.
                            if (DateTime.TryParse(customField.CFValue, out dateTime))
                            {
                                EvriRen.Modules.LanraVexNews.CustomFields.CustomFieldsDB.InsertUpdateDeleteCustomFieldDateTime(customField.CFId, articleId, dateTime);
                            }
                            break;
                        }
                    case (byte)EvriRen.Modules.LanraVexNews.CustomFields.CustomFieldsController.CustomField.LanraVexNewsCustomFieldType.EmbedVideo:
                        {
                            // Accepts one or more tokens made only of letters, digits, '_' or '-',
                            // separated by whitespace. A full URL contains ':' or '/', so it is
                            // rejected.
                            if (Regex.IsMatch(customField.CFValue, @"^[0-9a-zA-Z_-]+(\s+[0-9a-zA-Z_-]+)*$"))
                            {
                                EvriRen.Modules.LanraVexNews.CustomFields.CustomFieldsDB.InsertUpdateCustomFieldText(customField.CFId, articleId, customField.CFValue);
                            }
                            break;
                        }
                    case (byte)EvriRen.Modules.LanraVexNews.CustomFields.CustomFieldsController.CustomField.LanraVexNewsCustomFieldType.Bit:
                        {
                            // Unlike the other typed cases, a bit value is always written. Turning
                            // the text into a boolean is left to ConvertToBoolean.
                            EvriRen.Modules.LanraVexNews.CustomFields.CustomFieldsDB.InsertUpdateCustomFieldBit(customField.CFId, articleId, EvriRen.Modules.LanraVexNews.SettingsController.ConvertToBoolean(customField.CFValue));
                            break;
                        }
                }
            }

        }

        static string getFormattedDate(DateTime date)
        {
            // In a custom .NET format, '/' is the culture's date separator. A culture using '.'
            // therefore gets dots instead of slashes.
            return date.ToString("yyyy/MM/dd");
        }

        static string getFormattedDateTime(DateTime date, bool startDate)
        {
            // A start date gets the fixed suffix 12:00 AM and an end date gets 11:59 PM, covering
            // the whole day.
            return date.ToString("yyyy/MM/dd") + (startDate ? " 12:00 AM" : " 11:59 PM");
        }

        /// <summary>
        /// Expects eight date digits, then a space, then six time digits. For example, a time part
        /// of "134500" becomes "13:45:00", giving "yyyy-MM-dd HH:mm:ss".
        /// </summary>
        static string getFormatedXmlDate(string dateToFormat)
        {
            try
            {
                var year = dateToFormat.Substring(0, 4);
                var month = dateToFormat.Substring(4, 2);
                var day = dateToFormat.Substring(6, 2);
                string toReturn = year + '-' + month + '-' + day + ' ';

                // With no space, IndexOf returns -1, so the whole input is taken as the time part.
                var hours = dateToFormat.Substring(dateToFormat.IndexOf(' ') + 1);
                hours = hours.Insert(2, ":");
                hours = hours.Insert(5, ":");
                toReturn += hours;
                return toReturn;
            }
            catch (Exception)
            {
                // Input that is too short throws from Substring or Insert. That case returns the
                // formatted DateTime.MaxValue as a sentinel.
                return string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.MaxValue).Replace("T", " ");
            }
        }

    }
}
