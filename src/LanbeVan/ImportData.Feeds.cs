/*
 * Imports content from configured feeds into news articles. For each feed setting returned by
 * GetAllActiveRSSFeeds, Run either downloads an iCalendar file and turns each VEVENT into an event
 * article, or loads an RSS, Atom or related XML feed and turns each entry or node into an article.
 * Every new import is recorded against its feed so later runs can recognise it. Settings for the
 * feed's portal are read once per feed, and the news module's data layer saves the articles,
 * categories, tags, images, event rows and custom field values. The lck flag is raised for the
 * length of a pass and lowered when the pass ends or throws. At the end, the news and rotator
 * caches of each portal seen are cleared if anything was imported, and a report string built with
 * <br /> separators is returned.
 */
using System;
using System.Collections.Generic;
using DotNetNuke.Services.Scheduling;
using System.Xml;
using EvriRen.Modules.LanraVexNews;
using System.Linq;
using System.Web;
using System.Xml.XPath;
using Argotic.Syndication;
using System.Net;
using System.IO;
using System.Data;

using System.Text;


namespace LanbeVan
{



    public partial class ImportData : SchedulerClient
    {
        internal partial class FeedImporter
        {
            /// <summary>
            /// Builds the reader settings used for the feed downloads and the Vimeo metadata
            /// download. DtdProcessing.Parse lets a document that starts with a DOCTYPE load
            /// instead of being rejected. The null XmlResolver keeps the reader from fetching any
            /// external DTD or entity that the document references. Each call returns a new
            /// instance, so one reader never sees settings changed by another.
            /// </summary>
            private static XmlReaderSettings CreateFeedReaderSettings()
            {
                return new XmlReaderSettings { DtdProcessing = DtdProcessing.Parse, XmlResolver = null };
            }

            /// <summary>
            /// Runs one import pass over every feed setting and returns a report. The settings list
            /// is fetched before the lck check, so it is read even when the pass is skipped. When
            /// lck is already true, the method returns an empty string straight away. Otherwise lck
            /// is set, and it is cleared again either at the normal end or in the outer catch,
            /// which also logs the exception through the DNN exception service. That catch wraps
            /// the whole feed loop, so any exception not handled inside a feed's own code stops the
            /// remaining feeds, and the partly built report is still returned.
            /// </summary>
            public string Run()
            {
                EvriRen.Modules.LanraVexNews.RSSFeedImport.RSSImportController r = new EvriRen.Modules.LanraVexNews.RSSFeedImport.RSSImportController();
                List<EvriRen.Modules.LanraVexNews.RSSFeedImport.RSSFeedImportSettings> FeedSettingsList = r.GetAllActiveRSSFeeds();
                // The report grows by concatenation: error lines, "Processing" and "Successfully
                // loaded" lines, a count per RSS/Atom feed, and a closing total.
                string _resultString = string.Empty;
                if (lck) return _resultString;
                lck = true;
                try
                {
                    // Becomes true whenever an RSS or Atom article is saved, whatever its name
                    // suggests. Together with totalImports it decides whether the caches are
                    // cleared at the end.
                    bool NoActiveFeedsToProcess = false;
                    // Only the iCalendar branch increases this, once for every event article saved
                    // or updated. RSS and Atom articles are counted per feed in
                    // numberOfImportedArticles instead.
                    int totalImports = 0;
                    // Holds each distinct portal that owns at least one feed in this pass, whether
                    // or not anything was imported for it. The cache clear at the end walks this
                    // list.
                    var processedPortalIds = new List<int>();


                    try
                    {
                        // Sets TLS 1.2 for the whole application domain, so the HttpWebRequest,
                        // WebClient and XmlReader downloads below use it. If setting it throws,
                        // the failure is ignored and the downloads run with the protocol setting
                        // already in place.
                        System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
                    }
                    catch { }

                    //loop through active feeds
                    foreach (EvriRen.Modules.LanraVexNews.RSSFeedImport.RSSFeedImportSettings rsSetting in FeedSettingsList)
                    {
                        // Counts the articles created for this feed by the RSS/Atom branch. It
                        // drives the report line for the feed and the article-limit cleanup, and
                        // it stays 0 for iCalendar feeds.
                        int numberOfImportedArticles = 0;
                        if (!processedPortalIds.Contains(rsSetting.PortalID))
                        {
                            processedPortalIds.Add(rsSetting.PortalID);
                        }
                        // portalInfo supplies the home directory path for image folders and is
                        // passed to DeleteArticle. portalSettings supplies the portal time zone
                        // used for every date conversion. portalSetting and portalSettings
                        // together feed GetExpireDateValue. dic is the SEO replacement table used
                        // to build each title link.
                        var portalInfo = new DotNetNuke.Entities.Portals.PortalController().GetPortal(rsSetting.PortalID);
                        var portalSettings = new DotNetNuke.Entities.Portals.PortalSettings(rsSetting.PortalID);
                        var portalSetting = new EvriRen.Modules.LanraVexNews.SettingsController().GetPortalSettings(rsSetting.PortalID);
                        var dic = EvriRen.Modules.LanraVexNews.edsCacheManager.GetSEOReplaceCharacters(rsSetting.PortalID);

                        // RSSType is stored as text, so the enum is compared through its integer
                        // value converted to a string. Every other feed type falls through to the
                        // XML branch.
                        if (rsSetting.RSSType == Convert.ToInt32(EvriRen.Modules.LanraVexNews.RSSFeedImport.RSSFeedImportConfig.RSSFeedTypes.ICal).ToString())
                        {
                            // Downloads the whole calendar with a plain GET. Up to 200 redirects
                            // are followed, and the request times out after 100000 ms, which is
                            // 100 seconds.
                            HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(rsSetting.RSSURL);
                            request.Method = "GET";
                            request.UserAgent = "LanraVexNews RSS Services 5.4+";
                            request.Accept = "*/*";
                            request.ServicePoint.ConnectionLimit = 20;
                            request.AllowAutoRedirect = true;
                            request.MaximumAutomaticRedirections = 200;
                            request.Timeout = 100000;
                            request.KeepAlive = true;
                            request.UseDefaultCredentials = false;
                            request.Headers.Add("Cache-Control", "no-cache");

                            // If the download fails, responseString stays empty and the error goes
                            // into the report. The VCALENDAR check below then fails, so the feed
                            // is skipped and its existing articles are left untouched.
                            var responseString = string.Empty;
                            try
                            {
                                using (WebResponse response = request.GetResponse())
                                using (var srr = new StreamReader(response.GetResponseStream(), System.Text.Encoding.UTF8))
                                {
                                    // The body is decoded as UTF-8 regardless of any charset the
                                    // server sends.
                                    responseString = srr.ReadToEnd();
                                }
                            }
                            catch (Exception ex)
                            {
                                _resultString = _resultString + "<br /> ERROR LOADING - " + rsSetting.RSSURL + "  ERROR - " + ex.Message;
                            }

                            // A body is processed only if it contains both a VCALENDAR marker and
                            // at least one VEVENT marker.
                            if (responseString.Contains("BEGIN:VEVENT") && responseString.Contains("BEGIN:VCALENDAR"))
                            {
                                // Splitting on BEGIN:VEVENT gives one chunk per event, plus a
                                // leading chunk holding the calendar header. The last chunk also
                                // carries the END:VCALENDAR trailer.
                                var myEventsArray = responseString.Split(new string[] { "BEGIN:VEVENT" }, StringSplitOptions.RemoveEmptyEntries);

                                if (myEventsArray.Length > 0)
                                {
                                    // Collects the article id of each event saved or updated in
                                    // this pass. After the event loop, it is the list of articles
                                    // to keep when UpdateICalEvents is on.
                                    List<int> nrs = new List<int>();
                                    foreach (var icaldata in myEventsArray)
                                    {
                                        string _iCalData = icaldata;

                                        // Chunks without END:VEVENT, such as the leading calendar
                                        // header, are ignored.
                                        if (_iCalData.Contains("END:VEVENT"))
                                        {

                                            // Start and end both default to the current time in
                                            // the portal time zone. An event without DTSTART
                                            // therefore starts now, and the foundDtlineEvent
                                            // checks below decide what happens when DTEND is
                                            // missing.
                                            DateTime dateUtcNowEest = DateTime.SpecifyKind(TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, portalSettings.TimeZone), DateTimeKind.Unspecified);
                                            DateTime dateUtcLine2 = DateTime.SpecifyKind(TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, portalSettings.TimeZone), DateTimeKind.Unspecified);
                                            // Receives the result of the exact yyyyMMddTHHmmss
                                            // parses for both DTSTART and DTEND.
                                            DateTime _processingdateLine;

                                            string descLine = "";
                                            string destint = "";
                                            // id holds the title and starts as "Event", so an
                                            // event without SUMMARY still gets one. uid is the key
                                            // used to find this event's article on later runs, and
                                            // id2 receives the URL property.
                                            string id = "Event";
                                            string uid = "";
                                            string id2 = "";
                                            string desc = "";
                                            string desc2 = "";
                                            // foundDtlineEvent records whether DTEND was seen. The
                                            // two full-day flags mark a start or an end that is
                                            // date-only or falls exactly at midnight, and both
                                            // must be set before the event can be stored as
                                            // whole-day.
                                            bool foundDtlineEvent = false;
                                            bool isFullDayIEvent = false;
                                            bool isFullDayEndIEvent = false;

                                            // A VTIMEZONE block can sit inside a chunk, and its
                                            // STANDARD and DAYLIGHT parts carry their own DTSTART
                                            // lines, which the line loop would take as the event's
                                            // start. So the text from BEGIN:VTIMEZONE up to, but
                                            // not including, END:VTIMEZONE is cut out first.
                                            if (_iCalData.Contains("BEGIN:VTIMEZONE") && _iCalData.Contains("END:VTIMEZONE"))
                                            {

                                                string vTimeZone_remove = _iCalData.Substring(_iCalData.IndexOf("BEGIN:VTIMEZONE"));


                                                vTimeZone_remove = vTimeZone_remove.Substring(0, vTimeZone_remove.IndexOf("END:VTIMEZONE"));

                                                // Replace removes every occurrence of that exact
                                                // text in the chunk. The END:VTIMEZONE line itself
                                                // stays, but it matches none of the property checks
                                                // below.
                                                _iCalData = _iCalData.Replace(vTimeZone_remove, "");

                                            }

                                            // Each "\r"-separated piece is treated as one property
                                            // line. Every check in the loop is an independent
                                            // Contains test, so a single piece can set more than
                                            // one value.
                                            string[] itestar = _iCalData.Split(new string[] { "\r" }, StringSplitOptions.RemoveEmptyEntries);

                                            foreach (var critemline in itestar)
                                            {

                                                // Matches both the plain form DTSTART: and the
                                                // parameter form DTSTART;...: such as a TZID or
                                                // VALUE parameter.
                                                if (critemline.Contains("DTSTART:") || (critemline.Contains("DTSTART;") && critemline.Contains(":")))
                                                {
                                                    string myParameters = "";
                                                    if (critemline.Contains("DTSTART;"))
                                                    {
                                                        // Everything up to and including the last colon is
                                                        // the property name with its parameters. For
                                                        // DTSTART;TZID=Europe/Berlin:<value>, only <value>
                                                        // is left.
                                                        myParameters = critemline.Substring(0, critemline.LastIndexOf(":") + 1);
                                                        descLine = critemline.Replace(myParameters, "");
                                                    }
                                                    else
                                                    {
                                                        descLine = critemline.Replace("DTSTART:", "");
                                                    }

                                                    // A value of exactly eight characters is a date
                                                    // without a time of day, so the start is marked as a
                                                    // whole-day start.
                                                    if (descLine.Length == 8)
                                                    {
                                                        isFullDayIEvent = true;
                                                        descLine = ImportData.iCalTimeChars(descLine);

                                                        // If the value returned by ImportData.iCalTimeChars
                                                        // contains a T, only the part before it is parsed
                                                        // with TryParse. That part is taken as portal-local
                                                        // time, converted to UTC and rebuilt through
                                                        // GetDatePart and GetTimePart. If parsing fails, the
                                                        // value is left as it was.
                                                        if (descLine.Contains("T"))
                                                        {
                                                            descLine = descLine.Substring(0, descLine.IndexOf("T"));
                                                            // The value assigned here is always replaced by
                                                            // TryParse's out parameter, which becomes
                                                            // DateTime.MinValue on failure.
                                                            DateTime dateUtcLine = DateTime.SpecifyKind(TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, portalSettings.TimeZone), DateTimeKind.Utc);
                                                            if (DateTime.TryParse(descLine, out dateUtcLine))
                                                            {
                                                                dateUtcLine = TimeZoneInfo.ConvertTimeToUtc(dateUtcLine, portalSettings.TimeZone);
                                                                descLine = ImportData.GetDatePart(dateUtcLine) + "T" + ImportData.GetTimePart(dateUtcLine, true);
                                                            }
                                                        }
                                                    }

                                                    // iCalTimeChars runs once more on every start value,
                                                    // date-only or not, before the format-specific
                                                    // parsing below.
                                                    descLine = ImportData.iCalTimeChars(descLine);

                                                    // A trailing Z without a TZID parameter marks a UTC
                                                    // value. The Z is removed, and the rest must match
                                                    // yyyyMMddTHHmmss exactly, so a time part T090000Z
                                                    // gives 09:00:00. A parsed time of 00:00:00 also
                                                    // marks a whole-day start. If the exact parse fails,
                                                    // the start keeps its previous value.
                                                    if (descLine.ToLower().EndsWith("z") && !critemline.Contains("TZID="))
                                                    {
                                                        descLine = descLine.Replace("Z", "");
                                                        if (DateTime.TryParseExact(descLine, "yyyyMMddTHHmmss",
                                                           System.Globalization.DateTimeFormatInfo.InvariantInfo
                                                           , System.Globalization.DateTimeStyles.None, out _processingdateLine))
                                                        {
                                                            dateUtcNowEest = _processingdateLine;
                                                            dateUtcNowEest = DateTime.SpecifyKind(dateUtcNowEest, DateTimeKind.Unspecified);
                                                            if (dateUtcNowEest.Hour == 0 && dateUtcNowEest.Minute == 0 && dateUtcNowEest.Second == 0)
                                                            {
                                                                isFullDayIEvent = true;
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // Any other value is parsed with DateTime.Parse and
                                                        // a format object whose FullDateTimePattern is set.
                                                        // If Parse throws here, the exception is not caught
                                                        // until Run's outer handler, which ends the whole
                                                        // pass.
                                                        System.Globalization.DateTimeFormatInfo _currentDateTimeFormat = new System.Globalization.DateTimeFormatInfo();
                                                        _currentDateTimeFormat.FullDateTimePattern = "yyyyMMddTHHmmss";
                                                        dateUtcNowEest = DateTime.Parse(descLine, _currentDateTimeFormat);

                                                        if (dateUtcNowEest.Hour == 0 && dateUtcNowEest.Minute == 0 && dateUtcNowEest.Second == 0)
                                                        {
                                                            isFullDayIEvent = true;
                                                        }

                                                        // With a TZID parameter, the parsed wall-clock time
                                                        // belongs to that zone and is converted to UTC.
                                                        // Without one, the value is kept as parsed, and
                                                        // later it is treated as UTC when it is converted to
                                                        // portal time.
                                                        if (critemline.Contains("TZID="))
                                                        {
                                                            // Any failure while reading the zone name, resolving
                                                            // it or converting leaves the start as the parsed
                                                            // wall-clock value, with no conversion.
                                                            try
                                                            {
                                                                destint = critemline;

                                                                // Takes the text after TZID= up to the next colon,
                                                                // then strips quotes. For
                                                                // DTSTART;TZID="Europe/Berlin":<value> this yields
                                                                // Europe/Berlin.
                                                                destint = destint.Substring(critemline.IndexOf("TZID=") + 5);

                                                                if (destint.Contains(":"))
                                                                {
                                                                    destint = destint.Substring(0, destint.IndexOf(":"));
                                                                }

                                                                destint = destint.Replace("\"", "");

                                                                TimeZoneInfo myCalendarTimezone = null;
                                                                try
                                                                {
                                                                    // FindSystemTimeZoneById is tried first with the raw
                                                                    // name. When it throws, for example because the
                                                                    // system has no zone with that id, the name is
                                                                    // handed to ImportData.OlsonTimeZoneToTimeZoneInfo
                                                                    // instead.
                                                                    myCalendarTimezone = TimeZoneInfo.FindSystemTimeZoneById(destint);
                                                                }
                                                                catch
                                                                {
                                                                    myCalendarTimezone = ImportData.OlsonTimeZoneToTimeZoneInfo(destint);
                                                                }

                                                                // The kind is reset to Unspecified because
                                                                // ConvertTimeToUtc throws when a value's kind
                                                                // disagrees with the explicit source zone passed to
                                                                // it.
                                                                dateUtcNowEest = DateTime.SpecifyKind(dateUtcNowEest, DateTimeKind.Unspecified);
                                                                dateUtcNowEest = TimeZoneInfo.ConvertTimeToUtc(dateUtcNowEest, myCalendarTimezone);
                                                            }
                                                            catch { }
                                                        }
                                                    }
                                                }

                                                // DTEND is handled the same way as DTSTART but
                                                // writes to dateUtcLine2 and the end flag. Seeing it
                                                // also sets foundDtlineEvent, which controls the
                                                // date filter and the duration rules further down.
                                                if (critemline.Contains("DTEND:") || (critemline.Contains("DTEND;") && critemline.Contains(":")))
                                                {
                                                    string myParameters = "";
                                                    foundDtlineEvent = true;
                                                    if (critemline.Contains("DTEND;"))
                                                    {
                                                        myParameters = critemline.Substring(0, critemline.LastIndexOf(":") + 1);
                                                        descLine = critemline.Replace(myParameters, "");
                                                    }
                                                    else
                                                    {
                                                        descLine = critemline.Replace("DTEND:", "");
                                                    }

                                                    // Here any value shorter than nine characters counts
                                                    // as date-only, while the start check requires
                                                    // exactly eight.
                                                    if (descLine.Length < 9)
                                                    {
                                                        isFullDayEndIEvent = true;
                                                        descLine = ImportData.iCalTimeChars(descLine);

                                                        if (descLine.Contains("T"))
                                                        {
                                                            descLine = descLine.Substring(0, descLine.IndexOf("T"));
                                                            DateTime dateUtcLine3 = DateTime.SpecifyKind(TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, portalSettings.TimeZone), DateTimeKind.Utc);
                                                            if (DateTime.TryParse(descLine, out dateUtcLine3))
                                                            {
                                                                dateUtcLine3 = TimeZoneInfo.ConvertTimeToUtc(dateUtcLine3, portalSettings.TimeZone);
                                                                descLine = ImportData.GetDatePart(dateUtcLine3) + "T" + ImportData.GetTimePart(dateUtcLine3, true);
                                                            }
                                                        }
                                                    }

                                                    descLine = ImportData.iCalTimeChars(descLine);

                                                    // A UTC end that parses to exactly midnight, such as
                                                    // a time part T000000Z, also marks a whole-day end.
                                                    if (descLine.ToLower().EndsWith("z") && !critemline.Contains("TZID="))
                                                    {
                                                        descLine = descLine.Replace("Z", "");
                                                        if (DateTime.TryParseExact(descLine, "yyyyMMddTHHmmss",
                                                          System.Globalization.DateTimeFormatInfo.InvariantInfo
                                                          , System.Globalization.DateTimeStyles.None, out _processingdateLine))
                                                        {
                                                            dateUtcLine2 = _processingdateLine;
                                                            dateUtcLine2 = DateTime.SpecifyKind(dateUtcLine2, DateTimeKind.Unspecified);
                                                            if (dateUtcLine2.Hour == 0 && dateUtcLine2.Minute == 0 && dateUtcLine2.Second == 0)
                                                            {
                                                                isFullDayEndIEvent = true;
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        System.Globalization.DateTimeFormatInfo _currentDateTimeFormat = new System.Globalization.DateTimeFormatInfo();
                                                        _currentDateTimeFormat.FullDateTimePattern = "yyyyMMddTHHmmss";
                                                        dateUtcLine2 = DateTime.Parse(descLine, _currentDateTimeFormat);

                                                        if (dateUtcLine2.Hour == 0 && dateUtcLine2.Minute == 0 && dateUtcLine2.Second == 0)
                                                        {
                                                            isFullDayEndIEvent = true;
                                                        }

                                                        // The zone handling matches the start: the zone name
                                                        // is resolved first by system id, then by the Olson
                                                        // helper, and any failure leaves the end
                                                        // unconverted.
                                                        if (critemline.Contains("TZID="))
                                                        {
                                                            try
                                                            {
                                                                destint = critemline;

                                                                destint = destint.Substring(critemline.IndexOf("TZID=") + 5);

                                                                if (destint.Contains(":"))
                                                                {
                                                                    destint = destint.Substring(0, destint.IndexOf(":"));
                                                                }

                                                                destint = destint.Replace("\"", "");

                                                                TimeZoneInfo myCalendarTimezone = null;
                                                                try
                                                                {
                                                                    myCalendarTimezone = TimeZoneInfo.FindSystemTimeZoneById(destint);
                                                                }
                                                                catch
                                                                {
                                                                    myCalendarTimezone = ImportData.OlsonTimeZoneToTimeZoneInfo(destint);
                                                                }

                                                                dateUtcLine2 = DateTime.SpecifyKind(dateUtcLine2, DateTimeKind.Unspecified);

                                                                dateUtcLine2 = TimeZoneInfo.ConvertTimeToUtc(dateUtcLine2, myCalendarTimezone);
                                                            }
                                                            catch { }
                                                        }
                                                    }
                                                }

                                                // Any line containing SUMMARY and a colon sets the
                                                // title to the text after its first colon, so
                                                // SUMMARY;LANGUAGE=en:Party gives Party.
                                                if (critemline.Contains("SUMMARY") && critemline.Contains(":"))
                                                {
                                                    id = critemline.Substring(critemline.IndexOf(":") + 1);
                                                }
                                                // DESCRIPTION and UID are matched only in their
                                                // parameterless form. The UID value is the key
                                                // stored with the article and looked up again on
                                                // later runs.
                                                if (critemline.Contains("DESCRIPTION:"))
                                                {
                                                    desc = critemline.Replace("DESCRIPTION:", "");
                                                }
                                                if (critemline.Contains("UID:"))
                                                {
                                                    uid = critemline.Replace("UID:", "");
                                                }
                                                if (critemline.Contains("URL:"))
                                                {
                                                    // id2 is the text after the first URL: in the line.
                                                    // When it is not empty, it becomes the article's
                                                    // DetailTypeData.
                                                    id2 = critemline.Substring(critemline.IndexOf("URL:") + 4);
                                                }
                                            }

                                            // Looks the uid up among the articles already imported
                                            // from this feed. A positive result means the event
                                            // came in on an earlier run.
                                            var already = r.CheckIfImportedFeedExists(rsSetting.PortalID, rsSetting.RSSID, uid) > 0;
                                            // The date filter compares the parsed end with the
                                            // parsed start, not with the clock. An event with
                                            // DTEND passes only when its end lies after its start;
                                            // if DTSTART was missing, the start is the current
                                            // portal-local time, so the event passes only if it
                                            // ends later than that. An event without DTEND always
                                            // passes.
                                            if ((foundDtlineEvent && dateUtcLine2 > dateUtcNowEest) || (!foundDtlineEvent))
                                            {
                                                // New events are always saved. Events already
                                                // imported are rewritten only when UpdateICalEvents
                                                // is on, and are otherwise left as stored.
                                                if (!already || (already && rsSetting.UpdateICalEvents))
                                                {


                                                    // The last chunk carries the END:VCALENDAR trailer,
                                                    // and it is stripped from the chunk before the alarm
                                                    // text is cut out of it.
                                                    _iCalData = _iCalData.Replace("END:VCALENDAR", "");

                                                    // When the event has a VALARM, desc2 takes the alarm
                                                    // block from a fixed 29 characters after
                                                    // BEGIN:VALARM up to END:VALARM, passed through
                                                    // ImportData.FixNewLines. If that block has both
                                                    // DESCRIPTION: and TRIGGER;, it is narrowed to the
                                                    // text from 6 characters past DESCRIPTION: up to
                                                    // TRIGGER;, and &quot;, &nbsp, CR, LF and NewLine
                                                    // all become spaces.
                                                    if (_iCalData.Contains("BEGIN:VALARM") && _iCalData.Contains("END:VALARM"))
                                                    {
                                                        desc2 = _iCalData.Substring(_iCalData.IndexOf("BEGIN:VALARM") + 29);
                                                        desc2 = desc2.Substring(0, desc2.IndexOf("END:VALARM"));
                                                        desc2 = ImportData.FixNewLines(desc2);
                                                        if (desc2.Contains("DESCRIPTION:") && desc2.Contains("TRIGGER;"))
                                                        {
                                                            desc2 = desc2.Substring(desc2.IndexOf("DESCRIPTION:") + 6);
                                                            desc2 = desc2.Substring(0, desc2.IndexOf("TRIGGER;"));
                                                            desc2 = desc2.Replace("&quot;", " ");
                                                            desc2 = desc2.Replace("&nbsp", " ");
                                                            desc2 = desc2.Replace("\r", " ");
                                                            desc2 = desc2.Replace("\n", " ");
                                                            desc2 = desc2.Replace(Environment.NewLine, " ");
                                                        }
                                                    }


                                                    // The replacements run in this order because the
                                                    // escaped comma and the escaped semicolon must be
                                                    // matched before the lone-backslash rule removes
                                                    // their backslash. Every marker first becomes
                                                    // Environment.NewLine, and the last Replace turns
                                                    // all of those into spaces. For example, Room 4\,
                                                    // floor 2 ends up as "Room 4  floor 2", with two
                                                    // spaces.
                                                    desc = desc.Replace("\\,", Environment.NewLine);
                                                    desc = desc.Replace("\\; ", Environment.NewLine);
                                                    desc = desc.Replace("&nbsp", Environment.NewLine);
                                                    desc = desc.Replace("\r", Environment.NewLine);
                                                    desc = desc.Replace("END:VCALENDAR", Environment.NewLine);
                                                    desc = desc.Replace("; ", Environment.NewLine);
                                                    desc = desc.Replace("\\", Environment.NewLine);
                                                    desc = desc.Replace("&quot;", Environment.NewLine);
                                                    desc = desc.Replace("\n", Environment.NewLine);
                                                    desc = desc.Replace(Environment.NewLine, " ");

                                                    // ImportData.FixNewLines runs last, on the already
                                                    // flattened text.
                                                    desc = ImportData.FixNewLines(desc);

                                                    // myArticleText is taken from the VEVENT description
                                                    // before desc may be swapped for the alarm text. So
                                                    // the summary comes from DESCRIPTION, while
                                                    // ArticleText uses the alarm text whenever desc2 is
                                                    // not empty.
                                                    String myArticleText = desc;
                                                    id = id.Replace("_Event", string.Empty);
                                                    // "_Event" has already been stripped, and the link
                                                    // is built before the title is trimmed and given its
                                                    // "Event" default, so that default never reaches the
                                                    // link. If the link comes out empty, the TitleLink
                                                    // checks below skip the event.
                                                    string _titleLink = StringHelpers.ReplaceCharacters(StringHelpers.ReplaceChars(id), dic);

                                                    if (!string.IsNullOrEmpty(desc2))
                                                    {
                                                        desc = desc2;
                                                    }

                                                    // shorten summary if setting is > 0
                                                    if (rsSetting.SummaryLimit > 0)
                                                    {

                                                        // decode encoded image tag back to standard text for processing and removal
                                                        myArticleText = HttpUtility.HtmlDecode(myArticleText);

                                                        // remove all of the feed image tags so we don't have remants of tags in the text of the summary (remove <div>, <img> and all text between tags (content)
                                                        EvriRen.Modules.LanraVexNews.StringHelpers.RemovePartTokens("<figure>", "</figure>", ref myArticleText);

                                                        //remove tags
                                                        myArticleText = System.Text.RegularExpressions.Regex.Replace(myArticleText, @"<[^>]*>", String.Empty);

                                                        // With a SummaryLimit of 0 or below, none of these
                                                        // steps runs, and the summary is the whole flattened
                                                        // description. With a positive limit, StringCut
                                                        // works on the decoded text after figure blocks and
                                                        // tags are gone.
                                                        myArticleText = EvriRen.Modules.LanraVexNews.StringHelpers.StringCut(myArticleText, rsSetting.SummaryLimit);
                                                    }

                                                    // A blank or whitespace-only title becomes "Event"
                                                    // for the stored article title.
                                                    id = id.Trim();

                                                    if (id == "")
                                                    { id = "Event"; };

                                                    // Created fresh for a new event and replaced by the
                                                    // stored article in the update branch.
                                                    Article _edsArticle = new Article();

                                                    // On the update path, the stored article is fetched
                                                    // by the id recorded for this uid. Only its title,
                                                    // link, summary, text, clean data and, when present,
                                                    // URL are overwritten; every other field, including
                                                    // its dates, keeps its stored value.
                                                    if (already && rsSetting.UpdateICalEvents)
                                                    {
                                                        //get article and update it
                                                        int artId = r.GetImportedFeedArticleId(rsSetting.PortalID, rsSetting.RSSID, uid);

                                                        _edsArticle = EvriRen.Modules.LanraVexNews.NewsDataController.GetArticle(artId, rsSetting.PortalID, null, false);

                                                        _edsArticle.Title = id;
                                                        _edsArticle.TitleLink = _titleLink;
                                                        _edsArticle.Summary = HttpUtility.HtmlEncode(myArticleText);
                                                        _edsArticle.ArticleText = HttpUtility.HtmlEncode(desc);
                                                        _edsArticle.CleanArticleData = _edsArticle.GetCleanArticleData(desc, null);
                                                        if (!string.IsNullOrEmpty(id2))
                                                        {
                                                            _edsArticle.DetailTypeData = id2;
                                                        }


                                                        // A skipped update leaves the article unsaved and
                                                        // out of nrs. With UpdateICalEvents on, the cleanup
                                                        // after the event loop then deletes that article.
                                                        if (string.IsNullOrEmpty(_edsArticle.TitleLink))
                                                        {
                                                            continue;

                                                        }


                                                    }
                                                    else
                                                    {
                                                        //insert new article
                                                        _edsArticle.PortalID = rsSetting.PortalID;
                                                        // A new event article is owned by the feed's
                                                        // configured user, approved and active from the
                                                        // start, and dated at the time of import rather than
                                                        // at the event's own start.
                                                        _edsArticle.UserID = rsSetting.UserID;
                                                        _edsArticle.Title = id;
                                                        _edsArticle.SubTitle = "";
                                                        _edsArticle.Summary = HttpUtility.HtmlEncode(myArticleText);
                                                        _edsArticle.ArticleText = HttpUtility.HtmlEncode(desc);
                                                        _edsArticle.ArticleImage = "";
                                                        _edsArticle.DateAdded = DateTime.UtcNow;
                                                        _edsArticle.PublishDate = DateTime.UtcNow;

                                                        // The default expiry is 1000 years after publishing.
                                                        // GetExpireDateValue receives it together with the
                                                        // portal and module settings and returns the value
                                                        // actually stored.
                                                        var actualexpheredate = _edsArticle.PublishDate.AddYears(1000);

                                                        actualexpheredate = ImportData.GetExpireDateValue(portalSettings, portalSetting, _edsArticle.PublishDate, actualexpheredate);

                                                        _edsArticle.ExpireDate = actualexpheredate;

                                                        _edsArticle.LastModified = DateTime.UtcNow;
                                                        _edsArticle.Approved = true;
                                                        _edsArticle.Featured = false;
                                                        _edsArticle.NumberOfViews = 0;
                                                        _edsArticle.RatingValue = 0;
                                                        _edsArticle.RatingCount = 0;
                                                        _edsArticle.AllowComments = true;
                                                        _edsArticle.Active = true;

                                                        _edsArticle.TitleLink = _titleLink;
                                                        // DetailType "0" with empty DetailTypeData is the
                                                        // default, and the event URL overwrites
                                                        // DetailTypeData when one was found. The "x" values
                                                        // for template, theme, comments theme and display
                                                        // style are fixed values written for every imported
                                                        // article.
                                                        _edsArticle.DetailType = "0";
                                                        _edsArticle.DetailTypeData = "";
                                                        _edsArticle.DetailsTemplate = "x";
                                                        _edsArticle.DetailsTheme = "x";
                                                        _edsArticle.GalleryPosition = "FIRST";
                                                        _edsArticle.GalleryDisplayType = "";
                                                        _edsArticle.ShowMainImage = false;
                                                        _edsArticle.ShowMainImageFront = false;
                                                        _edsArticle.CommentsTheme = "x";
                                                        _edsArticle.ArticleImageFolder = "";
                                                        _edsArticle.ArticleImageSet = false;
                                                        _edsArticle.MetaDecription = "";
                                                        _edsArticle.MetaKeywords = "";
                                                        _edsArticle.DisplayStyle = "x";
                                                        _edsArticle.CFGroupeID = 0;
                                                        _edsArticle.DetailTarget = "_self";
                                                        _edsArticle.ArticleFromRSS = true;
                                                        _edsArticle.CleanArticleData = _edsArticle.GetCleanArticleData(desc, null);
                                                        _edsArticle.HasPermissions = false;
                                                        _edsArticle.EventArticle = true;
                                                        _edsArticle.DetailMediaType = "none";
                                                        _edsArticle.DetailMediaData = "";
                                                        _edsArticle.AuthorAliasName = "";
                                                        _edsArticle.ShowGallery = false;
                                                        _edsArticle.ArticleGalleryID = null;
                                                        _edsArticle.TwitterCardMetaTags = "";
                                                        _edsArticle.OpenGraphMetaTags = "";
                                                        // StructuredDataJSON is set to an empty ld+json
                                                        // script element.
                                                        _edsArticle.StructuredDataJSON = "<script type=\"application/ld+json\"></script>";


                                                        if (!string.IsNullOrEmpty(id2))
                                                        {
                                                            _edsArticle.DetailTypeData = id2;
                                                        }

                                                        if (string.IsNullOrEmpty(_edsArticle.TitleLink))
                                                        {
                                                            continue;
                                                        }
                                                    }

                                                    // The same InsertUpdateArticle call serves both the
                                                    // insert and the update path. A result of 0 means
                                                    // nothing was stored, and the rest of the event's
                                                    // steps are skipped.
                                                    int newArticleId = EvriRen.Modules.LanraVexNews.NewsDataDB.InsertUpdateArticle(_edsArticle);

                                                    if (newArticleId != 0)
                                                    {
                                                        // Each saved article id, new or updated, goes into
                                                        // nrs, so the cleanup below keeps that article.
                                                        nrs.Add(newArticleId);
                                                        // Categories, the InsertNewsSocialSecurity row and
                                                        // the import record are added only for new articles.
                                                        // An updated article keeps whatever it received on
                                                        // its first import.
                                                        if (!already)
                                                        {

                                                            // add categories to article
                                                            foreach (int cat in rsSetting.CategoryIDs)
                                                            {
                                                                EvriRen.Modules.LanraVexNews.DataAccess.AddArticleToCategory(newArticleId, cat);

                                                            }
                                                        }

                                                        // Add all event specific data to the events table
                                                        dateUtcNowEest = DateTime.SpecifyKind(dateUtcNowEest, DateTimeKind.Unspecified);
                                                        // Both dates are set to Unspecified before the
                                                        // arithmetic below. ConvertTimeFromUtc treats an
                                                        // Unspecified value as UTC, whereas a Local kind
                                                        // would make it throw.
                                                        dateUtcLine2 = DateTime.SpecifyKind(dateUtcLine2, DateTimeKind.Unspecified);

                                                        EvriRen.Modules.LanraVexNews.Events.ArticleEvent _edsEvent = new EvriRen.Modules.LanraVexNews.Events.ArticleEvent();
                                                        _edsEvent.ArticleID = newArticleId;
                                                        _edsEvent.ShowEndDate = true;
                                                        _edsEvent.Recurring = false;


                                                        // Without DTEND, the event lasts one hour from its
                                                        // start and is never whole-day.
                                                        if (!foundDtlineEvent)
                                                        {
                                                            dateUtcLine2 = dateUtcNowEest.AddHours(1);
                                                            _edsEvent.WhloeDay = false;
                                                        }
                                                        else if (isFullDayIEvent && isFullDayEndIEvent)
                                                        {
                                                            // Whole-day status needs both ends to be date-only
                                                            // or at midnight, and a span of whole days. Midnight
                                                            // to the next midnight gives 1 day 0:00:00, so the
                                                            // end moves back one minute to 23:59 of the first
                                                            // day and WhloeDay is set. A span of 1 day 2 hours
                                                            // stays a timed event.
                                                            TimeSpan ts = dateUtcLine2 - dateUtcNowEest;
                                                            if (ts.Days > 0 && ts.Hours == 0 && ts.Minutes == 0 && ts.Seconds == 0)
                                                            {
                                                                dateUtcLine2 = dateUtcLine2.AddMinutes(-1);
                                                                _edsEvent.WhloeDay = true;
                                                            }
                                                            else
                                                            {
                                                                _edsEvent.WhloeDay = false;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            _edsEvent.WhloeDay = false;
                                                        }

                                                        // Start and end are held as UTC up to this point and
                                                        // are stored in the portal's time zone. With a zone
                                                        // two hours ahead of UTC, 09:00 UTC is stored as
                                                        // 11:00.
                                                        _edsEvent.StartDate = TimeZoneInfo.ConvertTimeFromUtc(dateUtcNowEest, portalSettings.TimeZone);
                                                        _edsEvent.EndDate = TimeZoneInfo.ConvertTimeFromUtc(dateUtcLine2, portalSettings.TimeZone);



                                                        // The event row is written with ImportData.LCID. The
                                                        // author's article count is refreshed for new and
                                                        // updated events alike.
                                                        EvriRen.Modules.LanraVexNews.Events.EventsDataDB.InsertUpdateEventToArticle(_edsEvent, portalSettings, ImportData.LCID);
                                                        EvriRen.Modules.LanraVexNews.DataAccess.UpdateAuthorArticleCount(rsSetting.UserID, rsSetting.PortalID);
                                                        if (!already)
                                                        {
                                                            EvriRen.Modules.LanraVexNews.DataAccess.InsertNewsSocialSecurity(newArticleId, EvriRen.Modules.LanraVexNews.DataAccess.GetnewsModuleID(rsSetting.PortalID));
                                                            // The import record ties the new article to this
                                                            // feed under its uid and the ICal type value. This
                                                            // is what CheckIfImportedFeedExists and
                                                            // GetImportedFeedArticleId look up on later runs.
                                                            r.AddFeedArticle(rsSetting.RSSID, newArticleId, rsSetting.PortalID, _titleLink, uid, Convert.ToInt32(EvriRen.Modules.LanraVexNews.RSSFeedImport.RSSFeedImportConfig.RSSFeedTypes.ICal).ToString(), "");
                                                        }

                                                        // Counts new and updated events alike, and feeds
                                                        // only the closing total of the report.
                                                        totalImports++;

                                                    }
                                                }
                                            }
                                        }
                                    }

                                    // The cleanup runs only when updating is on and at least one
                                    // event was saved in this pass, so a failed download or a
                                    // calendar with no importable events deletes nothing.
                                    // Otherwise, each article imported from this feed whose id is
                                    // not in nrs is deleted. That includes events rejected by the
                                    // date filter and events skipped because their title link was
                                    // empty.
                                    if (rsSetting.UpdateICalEvents && nrs.Count > 0)
                                    {

                                        // delete older events if they don't show up anymore in feed
                                        DataSet articlesThatWereImported = r.GetAllRSSFeedArticlesWithRowNumber(rsSetting.RSSID);
                                        foreach (DataRow row in articlesThatWereImported.Tables[0].Rows)
                                        {
                                            // ArticleID is read from the first table of the
                                            // DataSet returned for this feed.
                                            int articleId = Convert.ToInt32(row["ArticleID"]);
                                            if (!nrs.Contains(articleId))
                                            {
                                                //its not there any more then delete
                                                var getArticleObject = EvriRen.Modules.LanraVexNews.NewsDataController.GetArticle(articleId, rsSetting.PortalID, null);
                                                // Rows for which GetArticle returns null are
                                                // skipped.
                                                if (getArticleObject != null)
                                                {
                                                    EvriRen.Modules.LanraVexNews.NewsDataController.DeleteArticle(getArticleObject, portalInfo);
                                                }
                                            }
                                        }

                                        articlesThatWereImported.Dispose();
                                    }
                                }

                            }
                        }
                        else
                        {
                            //if not a calendar then do feed logic

                            XPathDocument rssDocument = null;
                            XPathNavigator rssTree = null;
                            XPathNodeIterator rssIterator = null;
                            XPathNodeIterator rsspost = null;
                            XPathNavigator rssNode = null;


                            // isWebfeedsDocument switches the field lookups below to atom: names,
                            // and FeedonRecord selects the Argotic Atom path. valueOfCompare holds
                            // the previous node's duplicate key, so a repeated guid on consecutive
                            // nodes without a link is not reused as a key.
                            var isWebfeedsDocument = false;
                            var FeedonRecord = false;
                            var valueOfCompare = string.Empty;

                            _resultString += "<br />Processing - ";

                            // Stays true unless both load attempts below fail.
                            bool foundfeed = true;

                            #region load rss feed
                            // First attempt: XmlReader opens the URL itself, using the shared
                            // settings.
                            try
                            {
                                using (var feedReader = XmlReader.Create(rsSetting.RSSURL, CreateFeedReaderSettings()))
                                {
                                    rssDocument = new XPathDocument(feedReader);
                                }

                                _resultString = _resultString + "<br /> Successfully loaded - " + rsSetting.RSSURL + "";

                            }
                            catch
                            {
                                //possible WAF or firewall may block feeds that are invalid or the server can't read

                                try
                                {
                                    // Second attempt, made after any failure of the first: an
                                    // HttpWebRequest with its own User-Agent, gzip/deflate
                                    // decompression and a cookie container. This lets servers that
                                    // reject the plain reader, or that send compressed bodies,
                                    // still be read.
                                    HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(rsSetting.RSSURL);
                                    request.UserAgent = "LanraVexNews RSS Services 5.4+";
                                    request.Accept = "*/*";
                                    request.ServicePoint.ConnectionLimit = 20;
                                    request.AllowAutoRedirect = true;
                                    request.MaximumAutomaticRedirections = 200;
                                    request.Timeout = 100000;
                                    request.KeepAlive = true;
                                    request.UseDefaultCredentials = false;
                                    request.Headers.Add("Cache-Control", "no-cache");
                                    request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
                                    request.CookieContainer = new CookieContainer();

                                    using (var response = request.GetResponse())
                                    using (var stm = response.GetResponseStream())
                                    using (var feedReader = XmlReader.Create(stm, CreateFeedReaderSettings()))
                                    {
                                        rssDocument = new XPathDocument(feedReader);
                                    }

                                    _resultString = _resultString + "<br /> Successfully loaded - " + rsSetting.RSSURL + "";

                                }
                                catch (Exception ex)
                                {
                                    // When both attempts fail, the feed is reported and its
                                    // parsing is skipped. The article-limit check and the count
                                    // line below still run, and the check does nothing because no
                                    // article was created.
                                    foundfeed = false;
                                    _resultString = _resultString + "<br /> ERROR LOADING - " + rsSetting.RSSURL + "  ERROR - " + ex.Message;
                                }
                            }
                            #endregion

                            if (foundfeed)
                            {
                                // The namespace manager maps the prefixes used by the XPath
                                // queries on nodes below, such as ev:, g:, content: and media:.
                                rssTree = rssDocument.CreateNavigator();

                                //setup namespace
                                var nsManager = new XmlNamespaceManager(rssTree.NameTable);
                                nsManager.AddNamespace("atom", "http://purl.org/atom/ns#");
                                nsManager.AddNamespace("media", "http://search.yahoo.com/mrss/");
                                nsManager.AddNamespace("slash", "http://purl.org/rss/1.0/modules/slash/");
                                nsManager.AddNamespace("g", "http://base.google.com/ns/1.0");
                                nsManager.AddNamespace("atom", "http://www.w3.org/2005/Atom");
                                nsManager.AddNamespace("ev", "http://purl.org/rss/1.0/modules/event/");
                                nsManager.AddNamespace("content", "http://purl.org/rss/1.0/modules/content/");
                                nsManager.AddNamespace("georss", "http://www.georss.org/georss");

                                // //channel finds RSS channels, and //item, queried with the
                                // namespace manager, finds item elements anywhere in the document.
                                // A failure of the item query is ignored and leaves rsspost null.
                                rssIterator = rssTree.Select("//channel");
                                try
                                {
                                    rsspost = rssTree.Select("//item", nsManager);
                                }
                                catch { }

                                //check if not an RDF document and try to load an ATOM document
                                Argotic.Syndication.AtomFeed atomFeed = new Argotic.Syndication.AtomFeed();


                                // When no channel is found, Argotic retries the URL as Atom,
                                // downloading it again itself. If that fails, a document with
                                // items that mentions the webfeeds namespace is walked item by
                                // item. Anything else is handed to ImportData.AddFeedEnrty, which
                                // can set FeedonRecord through its ref parameter.
                                if (rssIterator.Count == 0)
                                {
                                    try
                                    {
                                        atomFeed = AtomFeed.Create(new Uri(rsSetting.RSSURL));
                                        FeedonRecord = true;
                                    }
                                    catch
                                    {
                                        //check for webfeeds rss type (RSS 2.0 with addtions for geo and media)
                                        if (rsspost.Count > 0 && (rssTree.OuterXml.ToLower().Contains("xmlns:webfeeds") || rssTree.OuterXml.ToLower().Contains("http://webfeeds.org/rss/1.0")))
                                        {
                                            rssIterator = rsspost;
                                            isWebfeedsDocument = true;
                                        }
                                        else if (!ImportData.AddFeedEnrty(rsSetting, atomFeed, ref FeedonRecord))
                                        {
                                            // When AddFeedEnrty returns false, an error goes into
                                            // the report. rssIterator is still empty, so the node
                                            // loop below does nothing.
                                            _resultString = _resultString + "<br /> ERROR LOADING - " + rsSetting.RSSURL + "  ERROR - feed not recognized as RSS, ATOM or FEED";
                                        }

                                    }
                                }

                                // The Atom path walks atomFeed.Entries. Otherwise each node of
                                // rssIterator is walked: the //channel matches, or the //item
                                // matches of a webfeeds document.
                                if (FeedonRecord)
                                {
                                    int c = 0;
                                    foreach (AtomEntry entry in atomFeed.Entries)
                                    {
                                        // A LimitArticlesNumber of 0 means no limit. With a limit
                                        // of 5, only the first five entries are considered, and c
                                        // also counts entries that turn out to be imported
                                        // already.
                                        if ((rsSetting.LimitArticlesNumber > 0 && c < rsSetting.LimitArticlesNumber) || rsSetting.LimitArticlesNumber == 0)
                                        {

                                            List<CfCustomFieldValues> _customFieldValueList = new List<CfCustomFieldValues>();

                                            c++;
                                            string imageToUse = "";
                                            var itemTitle = entry.Title.Content;
                                            // The description falls back from the content element,
                                            // to the summary, and finally to the title.
                                            var itemDescription = itemTitle;

                                            if (entry.Content != null)
                                            {
                                                itemDescription = entry.Content.Content;
                                            }
                                            else if (entry.Summary != null)
                                            {
                                                itemDescription = entry.Summary.Content;
                                            }

                                            string detailMediaDataLink = string.Empty;
                                            string detailType = "none";

                                            // For the Atom type, the first link becomes the media
                                            // link and its query string is cut off. A link
                                            // containing youtube.com/watch is rebuilt under the
                                            // youtube /v/ path from the text after the first "v/".
                                            // The media type is set to 2.
                                            if (rsSetting.RSSType == Convert.ToInt32(EvriRen.Modules.LanraVexNews.RSSFeedImport.RSSFeedImportConfig.RSSFeedTypes.Atom).ToString())
                                            {
                                                if (entry.Links.Count > 0)
                                                {
                                                    detailMediaDataLink = entry.Links[0].Uri.ToString();

                                                    if (detailMediaDataLink.Contains("?"))
                                                    {
                                                        detailMediaDataLink = detailMediaDataLink.Substring(0, detailMediaDataLink.IndexOf("?"));
                                                    }

                                                    if (detailMediaDataLink.Contains(("youtube.com/watch")))
                                                    {
                                                        detailMediaDataLink = detailMediaDataLink.Substring(detailMediaDataLink.IndexOf("v/") + 2);
                                                        detailMediaDataLink = "https://www.youtube.com/v/" + detailMediaDataLink;
                                                    }
                                                    //default to video
                                                    detailType = "2";
                                                }

                                                // The first extension's XML is loaded on its own. A
                                                // content:encoded element inside it, when present,
                                                // replaces the description.
                                                if (entry.Extensions.Count() > 0)
                                                {
                                                    var firstItem = entry.Extensions.ElementAt(0);

                                                    var xmlDoc = new XmlDocument();
                                                    xmlDoc.LoadXml(firstItem.ToString());

                                                    var entryNsManager = new XmlNamespaceManager(xmlDoc.NameTable);
                                                    entryNsManager.AddNamespace("content", "http://purl.org/rss/1.0/modules/content/");
                                                    var node = xmlDoc.SelectNodes("//content:encoded", entryNsManager);

                                                    if (node.Count > 0)
                                                    {
                                                        itemDescription = node[0].InnerText;
                                                    }
                                                }
                                            }
                                            else if (rsSetting.RSSType == Convert.ToInt32(EvriRen.Modules.LanraVexNews.RSSFeedImport.RSSFeedImportConfig.RSSFeedTypes.JSON).ToString() && rsSetting.RSSFeedCustomFieldList != null)
                                            {

                                                // For the JSON type with custom field mappings, the
                                                // entry's child elements are compared by name
                                                // against each mapping's RSSField. A matching
                                                // child's value becomes a custom field value
                                                // carrying the mapping's template, field and control
                                                // type ids.
                                                var onBlog = (entry.CreateNavigator());
                                                if (onBlog.MoveToFirstChild())
                                                {
                                                    var xmlitems = onBlog.SelectChildren(XPathNodeType.All);

                                                    foreach (var customfield in rsSetting.RSSFeedCustomFieldList)
                                                    {
                                                        while (xmlitems.MoveNext())
                                                        {
                                                            if (customfield.RSSField == xmlitems.Current.Name)
                                                            {

                                                                CfCustomFieldValues cftemp = new CfCustomFieldValues();
                                                                cftemp.CFGroupeId = customfield.FieldsTemplateID;
                                                                cftemp.CFId = customfield.CustomFieldID;
                                                                cftemp.CFTypeId = customfield.ControlTypeID;
                                                                cftemp.CFValue = xmlitems.Current.Value;

                                                                var _tempCfCustomfieldValue = cftemp;
                                                                _customFieldValueList.Add(_tempCfCustomfieldValue);

                                                                break;

                                                            }


                                                        }
                                                    }
                                                }


                                            }

                                            // The entry's first link is its identity: the
                                            // duplicate-check key, the key of the import record
                                            // and the stored DetailTypeData. It is read without a
                                            // count check, so each entry needs at least one link.
                                            var idOfItem = entry.Links[0];
                                            var detailsLinkOfItem = idOfItem.Uri.ToString();

                                            // With image downloading on and more than one link,
                                            // the last enclosure link ending in .jpg or .png
                                            // becomes the image to fetch.
                                            if (rsSetting.DownloadImages && entry.Links.Count > 1)
                                            {
                                                foreach (AtomLink aItem in entry.Links)
                                                {
                                                    if (aItem.Relation.ToLower() == "enclosure" && aItem.Uri != null)
                                                    {
                                                        if (aItem.Uri.ToString().ToLower().EndsWith(".jpg") || aItem.Uri.ToString().ToLower().EndsWith(".png"))
                                                        {
                                                            imageToUse = aItem.Uri.ToString();
                                                        }
                                                    }

                                                }
                                            }

                                            // A PublishedOn value with a known kind is converted
                                            // to UTC directly. An Unspecified value is
                                            // round-tripped through its string and treated as
                                            // portal-local time, so with the portal two hours
                                            // ahead of UTC, 10:00 becomes 08:00 UTC. If that parse
                                            // fails, the current UTC time is used.
                                            var _ProcessingdateString = new DateTime();
                                            if (entry.PublishedOn.Kind != DateTimeKind.Unspecified)
                                            {
                                                _ProcessingdateString = entry.PublishedOn.ToUniversalTime();
                                            }
                                            else if (DateTime.TryParse(entry.PublishedOn.ToString(), out _ProcessingdateString))
                                            {
                                                _ProcessingdateString = DateTime.SpecifyKind(_ProcessingdateString, DateTimeKind.Unspecified);
                                                _ProcessingdateString = TimeZoneInfo.ConvertTimeToUtc(_ProcessingdateString, portalSettings.TimeZone);
                                            }
                                            else
                                            {
                                                _ProcessingdateString = DateTime.UtcNow;
                                            }




                                            // A date that CheckSQLDateTimeRange rejects is
                                            // replaced by the current UTC time before anything is
                                            // stored.
                                            if (!EvriRen.Modules.LanraVexNews.StringHelpers.CheckSQLDateTimeRange(_ProcessingdateString))
                                            {
                                                _ProcessingdateString = DateTime.UtcNow;
                                            }

                                            // The duplicate check is keyed by the first link
                                            // within this feed. The result is the id of the
                                            // existing article, or 0.
                                            int _feedResult = r.CheckIfImportedFeedExists(rsSetting.PortalID, rsSetting.RSSID, detailsLinkOfItem);

                                            if (_feedResult == 0)
                                            {
                                                var _titleLink = StringHelpers.ReplaceCharacters(StringHelpers.ReplaceChars(itemTitle), dic);

                                                // CleanArticleData gets the decoded description with
                                                // every tag stripped, regardless of SummaryLimit.
                                                var resultdecode = HttpUtility.HtmlDecode(itemDescription);
                                                resultdecode = System.Text.RegularExpressions.Regex.Replace(resultdecode, @"<[^>]*>", String.Empty);
                                                var _tempsummaryText = resultdecode;

                                                // Without a positive SummaryLimit, the summary is
                                                // the raw description, markup included.
                                                var _summaryText = itemDescription;
                                                if (rsSetting.SummaryLimit > 0)
                                                {
                                                    // decode encoded image tag back to standard text for processing and removal
                                                    _summaryText = HttpUtility.HtmlDecode(_summaryText);

                                                    // remove all of the feed image tags so we don't have remants of tags in the text of the summary (remove <div>, <img> and all text between tags (content)
                                                    EvriRen.Modules.LanraVexNews.StringHelpers.RemovePartTokens("<figure>", "</figure>", ref _summaryText);

                                                    //remove tags
                                                    _summaryText = System.Text.RegularExpressions.Regex.Replace(_summaryText, @"<[^>]*>", String.Empty);

                                                    _summaryText = EvriRen.Modules.LanraVexNews.StringHelpers.StringCut(_summaryText, rsSetting.SummaryLimit);
                                                }

                                                Article _edsArticle = new Article();
                                                _edsArticle.PortalID = rsSetting.PortalID;
                                                _edsArticle.UserID = rsSetting.UserID;
                                                _edsArticle.Title = itemTitle;
                                                _edsArticle.SubTitle = "";
                                                _edsArticle.Summary = _summaryText;
                                                _edsArticle.ArticleText = itemDescription;
                                                _edsArticle.ArticleImage = "";
                                                // The entry's own publish time is used for the
                                                // added, published and last-modified dates.
                                                _edsArticle.DateAdded = _ProcessingdateString;
                                                _edsArticle.PublishDate = _ProcessingdateString;

                                                // Expiry starts 1000 years after the entry's publish
                                                // time and is then adjusted by GetExpireDateValue,
                                                // as for calendar events.
                                                var actualexpheredate = _ProcessingdateString.AddYears(1000);

                                                actualexpheredate = ImportData.GetExpireDateValue(portalSettings, portalSetting, _ProcessingdateString, actualexpheredate);

                                                _edsArticle.ExpireDate = actualexpheredate;

                                                _edsArticle.LastModified = _ProcessingdateString;
                                                _edsArticle.Approved = true;
                                                _edsArticle.Featured = false;
                                                _edsArticle.NumberOfViews = 0;
                                                _edsArticle.RatingValue = 0;
                                                _edsArticle.RatingCount = 0;
                                                _edsArticle.AllowComments = true;
                                                _edsArticle.Active = true;
                                                _edsArticle.TitleLink = _titleLink;
                                                _edsArticle.DetailType = "0";
                                                _edsArticle.DetailTypeData = detailsLinkOfItem;
                                                _edsArticle.DetailsTemplate = "x";
                                                _edsArticle.DetailsTheme = "x";
                                                _edsArticle.GalleryPosition = "FIRST";
                                                _edsArticle.GalleryDisplayType = "";
                                                _edsArticle.ShowMainImage = false;
                                                _edsArticle.ShowMainImageFront = false;
                                                _edsArticle.CommentsTheme = "x";
                                                _edsArticle.ArticleImageFolder = "";
                                                _edsArticle.ArticleImageSet = false;
                                                _edsArticle.MetaDecription = "";
                                                _edsArticle.MetaKeywords = "";
                                                _edsArticle.DisplayStyle = "x";
                                                _edsArticle.CFGroupeID = 0;
                                                _edsArticle.DetailTarget = "_self";
                                                _edsArticle.ArticleFromRSS = true;
                                                _edsArticle.CleanArticleData = _tempsummaryText;
                                                _edsArticle.HasPermissions = false;
                                                _edsArticle.EventArticle = false;
                                                _edsArticle.DetailMediaType = detailType;
                                                _edsArticle.DetailMediaData = detailMediaDataLink;
                                                _edsArticle.AuthorAliasName = "";
                                                _edsArticle.ShowGallery = false;
                                                _edsArticle.ArticleGalleryID = null;
                                                _edsArticle.TwitterCardMetaTags = "";
                                                _edsArticle.OpenGraphMetaTags = "";
                                                _edsArticle.StructuredDataJSON = "<script type=\"application/ld+json\"></script>";


                                                //custom field grouping step add here
                                                if (_customFieldValueList.Count > 0)
                                                {
                                                    // Only the first custom value's template id becomes
                                                    // the article's field group.
                                                    _edsArticle.CFGroupeID = _customFieldValueList[0].CFGroupeId;
                                                }

                                                var artId = EvriRen.Modules.LanraVexNews.NewsDataDB.InsertUpdateArticle(_edsArticle);



                                                if (artId != 0)
                                                {
                                                    // The import record stores the first link as the key
                                                    // with the type "Atom" for every article on this
                                                    // path, whatever the configured feed type.
                                                    r.AddFeedArticle(rsSetting.RSSID, artId, rsSetting.PortalID, _titleLink, detailsLinkOfItem, "Atom", "");

                                                    foreach (int cat in rsSetting.CategoryIDs)
                                                    {
                                                        EvriRen.Modules.LanraVexNews.DataAccess.AddArticleToCategory(artId, cat);

                                                    }


                                                    EvriRen.Modules.LanraVexNews.DataAccess.UpdateAuthorArticleCount(rsSetting.UserID, rsSetting.PortalID);
                                                    EvriRen.Modules.LanraVexNews.DataAccess.InsertNewsSocialSecurity(artId, EvriRen.Modules.LanraVexNews.DataAccess.GetnewsModuleID(rsSetting.PortalID));



                                                    // The enclosure image is saved under
                                                    // edsItemImages/<article id>/ in the portal home
                                                    // directory. Its file name is the last URL segment
                                                    // with "?" removed. A failed download is ignored
                                                    // after the client is disposed.
                                                    if (imageToUse != "")
                                                    {
                                                        if (!System.IO.Directory.Exists(portalInfo.HomeDirectoryMapPath + "edsItemImages/" + artId.ToString() + "/"))
                                                        {
                                                            System.IO.Directory.CreateDirectory(portalInfo.HomeDirectoryMapPath + "edsItemImages/" + artId.ToString() + "/");
                                                        }
                                                        var _webRequest = new WebClient();
                                                        var _filename = imageToUse.Substring(imageToUse.LastIndexOf('/') + 1);
                                                        _filename = Path.GetFileName(_filename.Replace("?", ""));
                                                        var _allFileName = portalInfo.HomeDirectoryMapPath + "edsItemImages/" + artId.ToString() + "/" + _filename;
                                                        try
                                                        {
                                                            _webRequest.DownloadFile(imageToUse, _allFileName);

                                                            _webRequest.Dispose();

                                                            // Records the saved file name for the article, with
                                                            // all three flags set to true.
                                                            EvriRen.Modules.LanraVexNews.DataAccess.UpdateArticleImageData(artId, _filename, true, true, true);
                                                        }
                                                        catch
                                                        {
                                                            _webRequest.Dispose();
                                                        }
                                                    }

                                                    // For the Atom type, a thumbnail is fetched for the
                                                    // media link. The youtube prefixes are rewritten to
                                                    // the img.youtube.com/vi/ host and "/0.jpg" is
                                                    // appended, so …/v/abc123 becomes …/vi/abc123/0.jpg,
                                                    // saved as abc123.jpg. If that download fails,
                                                    // images/camera.jpg from the application root is
                                                    // copied under the same name instead.
                                                    if (rsSetting.RSSType == Convert.ToInt32(EvriRen.Modules.LanraVexNews.RSSFeedImport.RSSFeedImportConfig.RSSFeedTypes.Atom).ToString())
                                                    {
                                                        var _detailImage = "";
                                                        var _filelink = detailMediaDataLink;

                                                        if (!System.IO.Directory.Exists(portalInfo.HomeDirectoryMapPath + "edsItemImages/" + artId.ToString() + "/"))
                                                        {
                                                            System.IO.Directory.CreateDirectory(portalInfo.HomeDirectoryMapPath + "edsItemImages/" + artId.ToString() + "/");
                                                        }

                                                        // The last path segment of the media link names the
                                                        // saved file.
                                                        _filelink = Path.GetFileName(_filelink.Substring(_filelink.LastIndexOf('/') + 1));

                                                        if (_filelink.Contains("v/"))
                                                        {
                                                            _filelink = _filelink.Substring(_filelink.IndexOf("v/") + 2);
                                                        }

                                                        _detailImage = detailMediaDataLink;

                                                        _detailImage = _detailImage.Replace("https://www.youtube.com/v/", "https://img.youtube.com/vi/");
                                                        _detailImage = _detailImage.Replace("https://youtu.be/", "https://img.youtube.com/vi/");
                                                        _detailImage = _detailImage.Replace("https://www.youtube.com/embed/", "https://img.youtube.com/vi/");
                                                        _detailImage += "/0.jpg";

                                                        // A link that is still in watch form is rebuilt from
                                                        // _filelink.
                                                        if (_detailImage.Contains("youtube.com/watch"))
                                                        {
                                                            _detailImage = "https://img.youtube.com/vi/" + _filelink + "/0.jpg";
                                                        }

                                                        try
                                                        {
                                                            var _webRequest = new WebClient();
                                                            var _allFileName = portalInfo.HomeDirectoryMapPath + "edsItemImages/" + artId.ToString() + "/" + _filelink + ".jpg";
                                                            _webRequest.DownloadFile(_detailImage, _allFileName);

                                                            _webRequest.Dispose();

                                                            EvriRen.Modules.LanraVexNews.DataAccess.UpdateArticleImageData(artId, _filelink + ".jpg", true, true, true);
                                                        }
                                                        catch
                                                        {
                                                            _detailImage = System.Web.Hosting.HostingEnvironment.ApplicationPhysicalPath + "images/camera.jpg";
                                                            var _allFileName = portalInfo.HomeDirectoryMapPath + "edsItemImages/" + artId.ToString() + "/" + _filelink + ".jpg";
                                                            System.IO.File.Copy(_detailImage, _allFileName);

                                                            EvriRen.Modules.LanraVexNews.DataAccess.UpdateArticleImageData(artId, _filelink + ".jpg", true, true, true);
                                                        }



                                                    }

                                                    // Custom field values are written through
                                                    // ImportData.AddCustomFeedValues only after the
                                                    // article exists, because they need its id.
                                                    if (_customFieldValueList.Count > 0)
                                                    {
                                                        ImportData.AddCustomFeedValues(_customFieldValueList, artId, portalSettings);
                                                    }




                                                    numberOfImportedArticles++;
                                                    NoActiveFeedsToProcess = true;
                                                }
                                            }
                                            else
                                            {
                                                // An already imported entry is not changed, but
                                                // AddArticleToCategory is called for each configured
                                                // category of its article on every run.
                                                foreach (int cat in rsSetting.CategoryIDs)
                                                {
                                                    EvriRen.Modules.LanraVexNews.DataAccess.AddArticleToCategory(_feedResult, cat);

                                                }

                                            }
                                        }
                                    }



                                }
                                else
                                {

                                    // i counts nodes against LimitArticlesNumber in the same way
                                    // as c on the Atom path, including nodes that turn out to be
                                    // duplicates.
                                    int i = 0;
                                    while (rssIterator.MoveNext())
                                    {
                                        if ((rsSetting.LimitArticlesNumber > 0 && i < rsSetting.LimitArticlesNumber) || rsSetting.LimitArticlesNumber == 0)
                                        {

                                            List<CfCustomFieldValues> _customFieldValueList = new List<CfCustomFieldValues>();

                                            i++;
                                            rssNode = rssIterator.Current;

                                            XPathNavigator titleNode = null;
                                            XPathNavigator descNode = null;
                                            XPathNavigator linkNode = null;
                                            XPathNavigator guidNode = null;
                                            XPathNavigator dateNode = null;
                                            XPathNavigator encodedNode = null;
                                            XPathNavigator importIdNode = null;
                                            var taglist = new List<string>();
                                            string detailMediaDataImageLink = "";

                                            // Webfeeds items use atom: child names, with link
                                            // falling back to id and published falling back to
                                            // updated. Other nodes use title, description, link,
                                            // pubDate and guid, plus g:id as an import id.
                                            // Content:encoded replaces description when it is
                                            // present.
                                            if (isWebfeedsDocument)
                                            {
                                                titleNode = rssNode.SelectSingleNode("atom:title", nsManager);
                                                descNode = rssNode.SelectSingleNode("atom:summary", nsManager);
                                                linkNode = rssNode.SelectSingleNode("atom:link", nsManager);
                                                if (linkNode == null)
                                                {
                                                    linkNode = rssNode.SelectSingleNode("atom:id", nsManager);
                                                }
                                                dateNode = rssNode.SelectSingleNode("atom:published", nsManager);
                                                if (dateNode == null)
                                                {
                                                    dateNode = rssNode.SelectSingleNode("atom:updated", nsManager);
                                                }
                                                guidNode = rssNode.SelectSingleNode("atom:id", nsManager);
                                            }
                                            else
                                            {
                                                titleNode = rssNode.SelectSingleNode("title");
                                                descNode = rssNode.SelectSingleNode("description");
                                                linkNode = rssNode.SelectSingleNode("link");
                                                dateNode = rssNode.SelectSingleNode("pubDate");
                                                guidNode = rssNode.SelectSingleNode("guid");
                                                importIdNode = rssNode.SelectSingleNode("g:id", nsManager);

                                                try
                                                {
                                                    encodedNode = rssNode.SelectSingleNode("content:encoded", nsManager);

                                                    if (encodedNode != null)
                                                    {
                                                        descNode = encodedNode;

                                                    }
                                                }
                                                catch { }
                                            }


                                            // process events (for Events and Calendars extension)
                                            XPathNavigator eventStartNode = rssNode.SelectSingleNode("ev:startdate", nsManager);
                                            // Event dates come from the ev: extension.
                                            // eventArticle is set whenever both the start and the
                                            // end element exist, and a value that TryParse can't
                                            // read stays DateTime.MinValue.
                                            XPathNavigator eventStopNode = rssNode.SelectSingleNode("ev:enddate", nsManager);

                                            DateTime eventStartDate = new DateTime();
                                            DateTime eventStopDate = new DateTime();
                                            bool eventArticle = false;


                                            if (eventStartNode != null && eventStopNode != null)
                                            {
                                                try
                                                {
                                                    DateTime.TryParse(eventStartNode.Value, out eventStartDate);
                                                    DateTime.TryParse(eventStopNode.Value, out eventStopDate);
                                                    eventArticle = true;
                                                }
                                                catch { }
                                            }

                                            // The trimmed inner XML of each category element,
                                            // cleaned of invalid hexadecimal characters, becomes a
                                            // tag. Empty names and repeated names are dropped.
                                            if (rssNode.Select("category") != null)  //for multiplue categories do more than just one
                                            {

                                                var taglist2 = rssNode.Select("category");

                                                foreach (XPathNavigator np in taglist2)
                                                {
                                                    var temptag = EvriRen.Modules.LanraVexNews.StringHelpers.CleanInvalidHexadecimalChars(np.InnerXml.Trim());

                                                    if (temptag.Length > 0 && !taglist.Contains(temptag))
                                                    {
                                                        taglist.Add(temptag);
                                                    }
                                                }
                                            }



                                            // An enclosure element is kept as its raw outer XML. A
                                            // media:content element is rewritten into the same
                                            // url="..." type="..." shape, so the url and MIME
                                            // lookups below work on both. If media:content is
                                            // missing, the attempt throws inside the try and the
                                            // string stays empty.
                                            if (rssNode.SelectSingleNode("enclosure") != null)
                                            {
                                                detailMediaDataImageLink = rssNode.SelectSingleNode("enclosure").OuterXml;
                                            }
                                            else
                                            {
                                                try
                                                {
                                                    var custom_x = rssNode.SelectSingleNode("media:content", nsManager);
                                                    detailMediaDataImageLink = "url=\"" + custom_x.GetAttribute("url", "") + "\"";
                                                    detailMediaDataImageLink = detailMediaDataImageLink + " type=\"" + custom_x.GetAttribute("type", "") + "\"";
                                                }
                                                catch { }
                                            }

                                            string detailMediaDataImageImageLink = string.Empty;
                                            // A media string is downloaded only if it mentions
                                            // "image", for example in a type of image/jpeg. The
                                            // URL is the text between url=" and the next quote, so
                                            // url="…/a.jpg" type="image/jpeg" gives …/a.jpg.
                                            if (rsSetting.DownloadImages && detailMediaDataImageLink.ToLower().Contains("image"))
                                            {
                                                detailMediaDataImageImageLink = detailMediaDataImageLink.Substring(detailMediaDataImageLink.IndexOf("url=\"") + 5);
                                                detailMediaDataImageImageLink = detailMediaDataImageImageLink.Substring(0, detailMediaDataImageImageLink.IndexOf('"'));
                                            }

                                            DateTime _ProcessingdateString = new DateTime();
                                            if (dateNode != null)
                                            {
                                                // PDT and PST are replaced with numeric offsets that
                                                // TryParse can read. A parsed offset yields a Local
                                                // value that ToUniversalTime converts, so "…
                                                // 09:00:00 PST" becomes 17:00 UTC. A value without
                                                // an offset is treated as portal-local time, and a
                                                // missing or unreadable date becomes the current UTC
                                                // time.
                                                var dateText = dateNode.Value.Replace("PDT", "-0700").Replace("PST", "-0800");
                                                if (DateTime.TryParse(dateText, out _ProcessingdateString))
                                                {
                                                    if (_ProcessingdateString.Kind == DateTimeKind.Local)
                                                    {
                                                        _ProcessingdateString = _ProcessingdateString.ToUniversalTime();
                                                    }
                                                    else
                                                    {
                                                        _ProcessingdateString = DateTime.SpecifyKind(_ProcessingdateString, DateTimeKind.Unspecified);
                                                        _ProcessingdateString = TimeZoneInfo.ConvertTimeToUtc(_ProcessingdateString, portalSettings.TimeZone);
                                                    }
                                                }
                                                else
                                                {
                                                    _ProcessingdateString = DateTime.UtcNow;
                                                }
                                            }
                                            else
                                            {
                                                _ProcessingdateString = DateTime.UtcNow;
                                            }

                                            string descriptionText = "";
                                            if (descNode != null)
                                            {
                                                descriptionText = descNode.Value;
                                            }

                                            string detailMediaDataLink = string.Empty;
                                            string detailType = "none";
                                            bool showMainImage = false;

                                            // For the Atom type, the media link is the first href
                                            // in the description. watch?v= is turned into embed/,
                                            // and the query and any &amp; tail are cut off, so
                                            // …/watch?v=abc&amp;t=1 becomes …/embed/abc.
                                            // Extraction failures are logged under XPATH ERROR,
                                            // and the media type is still set to 2 with the main
                                            // image shown.
                                            if (rsSetting.RSSType == Convert.ToInt32(EvriRen.Modules.LanraVexNews.RSSFeedImport.RSSFeedImportConfig.RSSFeedTypes.Atom).ToString())
                                            {
                                                try
                                                {
                                                    detailMediaDataLink = descriptionText.Substring(descriptionText.IndexOf("href=\"") + 6);
                                                    detailMediaDataLink = detailMediaDataLink.Substring(0, detailMediaDataLink.IndexOf('"'));
                                                    if (detailMediaDataLink.Contains("watch?v="))
                                                    {
                                                        detailMediaDataLink = detailMediaDataLink.Replace("watch?v=", "embed/");
                                                    }

                                                    if (detailMediaDataLink.Contains("?"))
                                                    {
                                                        detailMediaDataLink = detailMediaDataLink.Substring(0, detailMediaDataLink.IndexOf("?"));
                                                    }

                                                    if (detailMediaDataLink.Contains("&amp;"))
                                                    {
                                                        detailMediaDataLink = detailMediaDataLink.Substring(0, detailMediaDataLink.IndexOf("&amp;"));
                                                    }
                                                }
                                                catch
                                                {
                                                    EvriRen.Modules.LanraVexNews.DataAccess.LogMessage(rsSetting.RSSURL, "XPATH ERROR", 1, 1, new DotNetNuke.Entities.Portals.PortalSettings());
                                                }

                                                detailType = "2";
                                                showMainImage = true;
                                            }
                                            else if (rsSetting.RSSType == Convert.ToInt32(EvriRen.Modules.LanraVexNews.RSSFeedImport.RSSFeedImportConfig.RSSFeedTypes.Vimeo).ToString())
                                            {
                                                // For Vimeo, the node's link is the media link, the
                                                // media type is 3 and the main image is shown.
                                                detailMediaDataLink = linkNode.Value;
                                                detailType = "3";
                                                showMainImage = true;
                                            }
                                            else if (rsSetting.RSSType == Convert.ToInt32(EvriRen.Modules.LanraVexNews.RSSFeedImport.RSSFeedImportConfig.RSSFeedTypes.JSON).ToString() && rsSetting.RSSFeedCustomFieldList != null)
                                            {

                                                //works for attributed named individually like this <typemedia width="100" height="auto"></typemedia>
                                                foreach (var customfield in rsSetting.RSSFeedCustomFieldList)
                                                {
                                                    // For the JSON type, each mapping's RSSField is used
                                                    // as an XPath relative to the node. When the matched
                                                    // element is an enclosure, its url attribute is
                                                    // stored instead of its text.
                                                    try
                                                    {
                                                        if (rssNode.SelectSingleNode(customfield.RSSField) != null)
                                                        {
                                                            var cTempValue = rssNode.SelectSingleNode(customfield.RSSField);


                                                            CfCustomFieldValues cftemp = new CfCustomFieldValues();
                                                            cftemp.CFGroupeId = customfield.FieldsTemplateID;
                                                            cftemp.CFId = customfield.CustomFieldID;
                                                            cftemp.CFTypeId = customfield.ControlTypeID;
                                                            cftemp.CFValue = cTempValue.Value;

                                                            var _tempCfCustomfieldValue = cftemp;


                                                            //for enclosure tags use the url attribute
                                                            if (cTempValue.Name == "enclosure")
                                                            {
                                                                _tempCfCustomfieldValue.CFValue = cTempValue.GetAttribute("url", "");
                                                            }
                                                            _customFieldValueList.Add(_tempCfCustomfieldValue);
                                                        }
                                                    }
                                                    catch
                                                    {
                                                        //work for single attribute named items like <Typemedia>

                                                        if (rssNode.InnerXml.Contains("<" + customfield.RSSField) && rssNode.InnerXml.Contains("</" + customfield.RSSField + ">"))
                                                        {

                                                            // Used when the XPath select throws, for example for
                                                            // a field name that isn't valid XPath. The value is
                                                            // cut out of the node's inner XML between the end of
                                                            // the opening tag and the closing tag, so
                                                            // <Typemedia>video</Typemedia> gives video. An empty
                                                            // value is not stored.
                                                            var _tempXml = (rssNode.InnerXml.Substring(rssNode.InnerXml.IndexOf("<" + customfield.RSSField)));
                                                            if (_tempXml.Contains(">"))
                                                            {
                                                                _tempXml = _tempXml.Substring(_tempXml.IndexOf(">") + 1);
                                                                if (_tempXml.Contains("</" + customfield.RSSField + ">"))
                                                                {
                                                                    _tempXml = _tempXml.Substring(0, _tempXml.IndexOf("</" + customfield.RSSField + ">"));

                                                                    if (!string.IsNullOrEmpty(_tempXml))
                                                                    {
                                                                        CfCustomFieldValues cftemp = new CfCustomFieldValues();
                                                                        cftemp.CFGroupeId = customfield.FieldsTemplateID;
                                                                        cftemp.CFId = customfield.CustomFieldID;
                                                                        cftemp.CFTypeId = customfield.ControlTypeID;
                                                                        cftemp.CFValue = _tempXml;

                                                                        var _tempCfCustomfieldValue = cftemp;
                                                                        _customFieldValueList.Add(_tempCfCustomfieldValue);

                                                                    }
                                                                }
                                                            }

                                                        }
                                                    }


                                                }
                                            }


                                            // The duplicate key is the node's link. If the link is
                                            // an http(s) address containing .jpg and a guid
                                            // exists, the guid is used instead. Without a link,
                                            // the guid is used, unless it equals the previous
                                            // node's key, in which case the key stays empty.
                                            string detailMediaDataLink2 = "";
                                            if (linkNode != null && !string.IsNullOrEmpty(linkNode.Value))
                                            {
                                                detailMediaDataLink2 = linkNode.Value;

                                                if ((detailMediaDataLink2.ToLower().StartsWith("http://") || detailMediaDataLink2.ToLower().StartsWith("https://")) && detailMediaDataLink2.ToLower().Contains(".jpg") && guidNode != null && !string.IsNullOrEmpty(guidNode.Value))
                                                {
                                                    detailMediaDataLink2 = guidNode.Value;
                                                }
                                            }
                                            else if (guidNode != null && !string.IsNullOrEmpty(guidNode.Value) && guidNode.Value != valueOfCompare)
                                            {
                                                detailMediaDataLink2 = guidNode.Value;
                                            }

                                            valueOfCompare = detailMediaDataLink2;

                                            // The duplicate check is keyed within this feed. An
                                            // article already found only gets the feed's
                                            // categories added again.
                                            int _feedResult = r.CheckIfImportedFeedExists(rsSetting.PortalID, rsSetting.RSSID, detailMediaDataLink2);

                                            if (_feedResult == 0)
                                            {
                                                int _importedFeedItemID = 0;
                                                var _itemID = string.Empty;
                                                // A g:id value is also checked with
                                                // CheckIfEDSNewsImportedArticleExists, which takes
                                                // the portal but not the feed. An article found that
                                                // way is not created again; it receives this feed's
                                                // categories instead.
                                                if (importIdNode != null && !string.IsNullOrEmpty(importIdNode.Value))
                                                {
                                                    _itemID = importIdNode.Value;
                                                    _importedFeedItemID = r.CheckIfEDSNewsImportedArticleExists(rsSetting.PortalID, _itemID);
                                                }

                                                if (_importedFeedItemID == 0)
                                                {
                                                    string _titleLink = "";
                                                    // A missing title node leaves the link empty, and
                                                    // this is logged. The Title assignment below then
                                                    // throws, so the node ends in the catch at the end
                                                    // of this block.
                                                    try
                                                    {
                                                        _titleLink = StringHelpers.ReplaceCharacters(StringHelpers.ReplaceChars(titleNode.Value), dic);
                                                    }
                                                    catch
                                                    {
                                                        EvriRen.Modules.LanraVexNews.DataAccess.LogMessage(rsSetting.RSSURL, "XPATH ERROR", 1, 1, new DotNetNuke.Entities.Portals.PortalSettings());
                                                    }

                                                    string newItemDescription = "";
                                                    string _tempsummaryText = string.Empty;

                                                    // The summary is the raw description unless
                                                    // SummaryLimit is positive, in which case the text
                                                    // is decoded, stripped of figure blocks and tags,
                                                    // and cut. ArticleText always keeps the raw
                                                    // description.
                                                    if (descNode != null)
                                                    {
                                                        newItemDescription = descNode.Value;
                                                        _tempsummaryText = descNode.Value;

                                                        // shorten summary if setting is > 0
                                                        if (rsSetting.SummaryLimit > 0)
                                                        {

                                                            // decode encoded image tag back to standard text for processing and removal
                                                            newItemDescription = HttpUtility.HtmlDecode(newItemDescription);

                                                            // remove all of the feed image tags so we don't have remants of tags in the text of the summary (remove <div>, <img> and all text between tags (content)
                                                            EvriRen.Modules.LanraVexNews.StringHelpers.RemovePartTokens("<figure>", "</figure>", ref newItemDescription);

                                                            //remove tags
                                                            newItemDescription = System.Text.RegularExpressions.Regex.Replace(newItemDescription, @"<[^>]*>", String.Empty);

                                                            newItemDescription = EvriRen.Modules.LanraVexNews.StringHelpers.StringCut(newItemDescription, rsSetting.SummaryLimit);
                                                        }
                                                    }

                                                    // Any exception from here on is logged as an XPATH
                                                    // ERROR and the rest of this node's steps are
                                                    // skipped, even if the article was already saved.
                                                    // That covers a missing link node, a failed
                                                    // enclosure download and a failed Vimeo metadata
                                                    // load.
                                                    try
                                                    {
                                                        Article _edsArticle = new Article();
                                                        _edsArticle.PortalID = rsSetting.PortalID;
                                                        _edsArticle.UserID = rsSetting.UserID;
                                                        _edsArticle.Title = titleNode.Value;
                                                        _edsArticle.SubTitle = "";
                                                        _edsArticle.Summary = newItemDescription;
                                                        _edsArticle.ArticleText = _tempsummaryText;
                                                        _edsArticle.ArticleImage = "";
                                                        _edsArticle.DateAdded = _ProcessingdateString;
                                                        _edsArticle.PublishDate = _ProcessingdateString;

                                                        var actualexpheredate = _ProcessingdateString.AddYears(1000);

                                                        actualexpheredate = ImportData.GetExpireDateValue(portalSettings, portalSetting, _ProcessingdateString, actualexpheredate);

                                                        _edsArticle.ExpireDate = actualexpheredate;

                                                        _edsArticle.LastModified = _ProcessingdateString;
                                                        _edsArticle.Approved = true;
                                                        _edsArticle.Featured = false;
                                                        _edsArticle.NumberOfViews = 0;
                                                        _edsArticle.RatingValue = 0;
                                                        _edsArticle.RatingCount = 0;
                                                        _edsArticle.AllowComments = true;
                                                        _edsArticle.Active = true;

                                                        _edsArticle.TitleLink = _titleLink;
                                                        _edsArticle.DetailType = "0";
                                                        // DetailTypeData is the link text even when the
                                                        // duplicate key came from the guid.
                                                        _edsArticle.DetailTypeData = linkNode.Value;
                                                        _edsArticle.DetailsTemplate = "x";
                                                        _edsArticle.DetailsTheme = "x";
                                                        _edsArticle.GalleryPosition = "FIRST";
                                                        _edsArticle.GalleryDisplayType = "";

                                                        _edsArticle.ShowMainImage = showMainImage;
                                                        _edsArticle.ShowMainImageFront = false;
                                                        _edsArticle.CommentsTheme = "x";
                                                        _edsArticle.ArticleImageFolder = "";
                                                        _edsArticle.ArticleImageSet = false;
                                                        _edsArticle.MetaDecription = "";
                                                        _edsArticle.MetaKeywords = "";
                                                        _edsArticle.DisplayStyle = "x";
                                                        _edsArticle.CFGroupeID = null;
                                                        _edsArticle.DetailTarget = "_self";
                                                        _edsArticle.ArticleFromRSS = true;
                                                        // CleanArticleData is derived from the raw
                                                        // description through GetCleanArticleData.
                                                        _edsArticle.CleanArticleData = _edsArticle.GetCleanArticleData(null, _tempsummaryText);
                                                        _edsArticle.HasPermissions = false;
                                                        _edsArticle.EventArticle = eventArticle;

                                                        _edsArticle.DetailMediaType = detailType;
                                                        _edsArticle.DetailMediaData = detailMediaDataLink;

                                                        _edsArticle.AuthorAliasName = "";
                                                        _edsArticle.ShowGallery = false;
                                                        _edsArticle.ArticleGalleryID = null;
                                                        _edsArticle.TwitterCardMetaTags = "";
                                                        _edsArticle.OpenGraphMetaTags = "";
                                                        _edsArticle.StructuredDataJSON = "<script type=\"application/ld+json\"></script>";


                                                        //custom field grouping step add here
                                                        if (_customFieldValueList.Count > 0)
                                                        {
                                                            _edsArticle.CFGroupeID = _customFieldValueList[0].CFGroupeId;
                                                        }

                                                        var artId = EvriRen.Modules.LanraVexNews.NewsDataDB.InsertUpdateArticle(_edsArticle);


                                                        if (artId != 0)
                                                        {
                                                            // The import record stores the duplicate key with
                                                            // the type "RSS" and the g:id value, if any, so both
                                                            // checks above find this node on later runs.
                                                            r.AddFeedArticle(rsSetting.RSSID, artId, rsSetting.PortalID, _titleLink, detailMediaDataLink2, "RSS", _itemID);

                                                            foreach (int cat in rsSetting.CategoryIDs)
                                                            {
                                                                EvriRen.Modules.LanraVexNews.DataAccess.AddArticleToCategory(artId, cat);

                                                            }


                                                            EvriRen.Modules.LanraVexNews.DataAccess.UpdateAuthorArticleCount(rsSetting.UserID, rsSetting.PortalID);
                                                            EvriRen.Modules.LanraVexNews.DataAccess.InsertNewsSocialSecurity(artId, EvriRen.Modules.LanraVexNews.DataAccess.GetnewsModuleID(rsSetting.PortalID));

                                                            if (eventArticle)
                                                            {
                                                                EvriRen.Modules.LanraVexNews.Events.ArticleEvent _edsEvent = new EvriRen.Modules.LanraVexNews.Events.ArticleEvent();
                                                                _edsEvent.ArticleID = artId;
                                                                _edsEvent.ShowEndDate = true;
                                                                _edsEvent.Recurring = false;

                                                                _edsEvent.WhloeDay = false;



                                                                // Event dates are converted from UTC to portal time.
                                                                // A start at 00:00 together with an end at 23:59 on
                                                                // the portal clock marks the event as whole-day.
                                                                _edsEvent.StartDate = TimeZoneInfo.ConvertTimeFromUtc(eventStartDate, portalSettings.TimeZone);
                                                                _edsEvent.EndDate = TimeZoneInfo.ConvertTimeFromUtc(eventStopDate, portalSettings.TimeZone);

                                                                if (_edsEvent.StartDate.Hour == 0 && _edsEvent.StartDate.Minute == 0 && _edsEvent.EndDate.Hour == 23 && _edsEvent.EndDate.Minute == 59)
                                                                {
                                                                    _edsEvent.WhloeDay = true;
                                                                }

                                                                EvriRen.Modules.LanraVexNews.Events.EventsDataDB.InsertUpdateEventToArticle(_edsEvent, portalSettings, ImportData.LCID);

                                                            }
                                                            // Each tag is passed to AddNewTag, and a nonzero
                                                            // result is linked to the article with
                                                            // AddLanraVexNewsTagsItems.
                                                            foreach (var tag in taglist)
                                                            {
                                                                var _tagResult = EvriRen.Modules.LanraVexNews.DataAccess.AddNewTag(rsSetting.PortalID, tag);
                                                                if (_tagResult != 0)
                                                                {
                                                                    EvriRen.Modules.LanraVexNews.DataAccess.AddLanraVexNewsTagsItems(artId, _tagResult);
                                                                }
                                                            }



                                                            if (detailMediaDataImageImageLink != "")
                                                            {
                                                                if (!System.IO.Directory.Exists(portalInfo.HomeDirectoryMapPath + "edsItemImages/" + artId.ToString() + "/"))
                                                                {
                                                                    System.IO.Directory.CreateDirectory(portalInfo.HomeDirectoryMapPath + "edsItemImages/" + artId.ToString() + "/");
                                                                }
                                                                var _webRequest = new WebClient();
                                                                // The file name is the URL-decoded last segment,
                                                                // with "?" removed and anything from "&action="
                                                                // onwards cut off.
                                                                var _filename = HttpUtility.UrlDecode(detailMediaDataImageImageLink.Substring(detailMediaDataImageImageLink.LastIndexOf('/') + 1));
                                                                _filename = Path.GetFileName(_filename.Replace("?", ""));

                                                                if (_filename.Contains("&action="))
                                                                {
                                                                    _filename = _filename.Substring(0, _filename.IndexOf("&action="));
                                                                }

                                                                // The extension decides the saved name. .jpg, .png,
                                                                // .gif and .bmp are kept as they are. Otherwise a
                                                                // jpeg, gif or bmp MIME type in the media string
                                                                // adds that extension, .php is not downloaded, and
                                                                // anything else gets .jpg. For example, photo?id=7
                                                                // becomes photoid=7, which has no extension, and is
                                                                // saved as photoid=7.jpg when the type is
                                                                // image/jpeg.
                                                                var _tempExtension = Path.GetExtension(_filename).ToLowerInvariant();


                                                                var showImage = false;
                                                                if (!string.IsNullOrEmpty(_tempExtension) && (_tempExtension == ".jpg" || _tempExtension == ".png" || _tempExtension == ".gif" || _tempExtension == ".bmp"))
                                                                {
                                                                    showImage = true;
                                                                }
                                                                else if (detailMediaDataImageLink.ToLower().Contains("image/jpeg") || detailMediaDataImageLink.ToLower().Contains("image/jpg"))
                                                                {
                                                                    _filename += ".jpg";
                                                                    showImage = true;
                                                                }
                                                                else if (detailMediaDataImageLink.ToLower().Contains("image/gif"))
                                                                {
                                                                    _filename += ".gif";
                                                                    showImage = true;
                                                                }
                                                                else if (detailMediaDataImageLink.ToLower().Contains("image/bmp"))
                                                                {
                                                                    _filename += ".bmp";
                                                                    showImage = true;
                                                                }
                                                                else if (_tempExtension.ToLowerInvariant() == ".php")
                                                                {
                                                                    showImage = false;
                                                                }
                                                                else
                                                                {
                                                                    _filename += ".jpg";
                                                                    showImage = true;
                                                                }

                                                                if (showImage)
                                                                {
                                                                    var _allFileName = portalInfo.HomeDirectoryMapPath + "edsItemImages/" + artId.ToString() + "/" + _filename;
                                                                    // This download has no local try, so a failure goes
                                                                    // to the catch that wraps this node's steps.
                                                                    _webRequest.DownloadFile(detailMediaDataImageImageLink, _allFileName);

                                                                    _webRequest.Dispose();

                                                                    EvriRen.Modules.LanraVexNews.DataAccess.UpdateArticleImageData(artId, _filename, true, true, true);
                                                                }
                                                            }

                                                            // Same thumbnail rule as on the Atom path. The last
                                                            // segment of the embed link names the file, so
                                                            // …/embed/abc turns into
                                                            // img.youtube.com/vi/abc/0.jpg, saved as abc.jpg.
                                                            // images/camera.jpg is copied when the download
                                                            // fails.
                                                            if (rsSetting.RSSType == Convert.ToInt32(EvriRen.Modules.LanraVexNews.RSSFeedImport.RSSFeedImportConfig.RSSFeedTypes.Atom).ToString())
                                                            {
                                                                var _detailImage = "";
                                                                var _filelink = detailMediaDataLink;
                                                                if (!System.IO.Directory.Exists(portalInfo.HomeDirectoryMapPath + "edsItemImages/" + artId.ToString() + "/"))
                                                                {
                                                                    System.IO.Directory.CreateDirectory(portalInfo.HomeDirectoryMapPath + "edsItemImages/" + artId.ToString() + "/");
                                                                }

                                                                _filelink = _filelink.Substring(_filelink.LastIndexOf('/') + 1);
                                                                _filelink = Path.GetFileName(_filelink);

                                                                _detailImage = detailMediaDataLink;

                                                                _detailImage = _detailImage.Replace("https://www.youtube.com/v/", "https://img.youtube.com/vi/");
                                                                _detailImage = _detailImage.Replace("https://youtu.be/", "https://img.youtube.com/vi/");
                                                                _detailImage = _detailImage.Replace("https://www.youtube.com/embed/", "https://img.youtube.com/vi/");
                                                                _detailImage += "/0.jpg";

                                                                try
                                                                {
                                                                    var _webRequest = new WebClient();
                                                                    var _allFileName = portalInfo.HomeDirectoryMapPath + "edsItemImages/" + artId.ToString() + "/" + _filelink + ".jpg";
                                                                    _webRequest.DownloadFile(_detailImage, _allFileName);

                                                                    _webRequest.Dispose();

                                                                    EvriRen.Modules.LanraVexNews.DataAccess.UpdateArticleImageData(artId, _filelink + ".jpg", true, true, true);
                                                                }
                                                                catch
                                                                {
                                                                    _detailImage = System.Web.Hosting.HostingEnvironment.ApplicationPhysicalPath + "images/camera.jpg";
                                                                    var _allFileName = portalInfo.HomeDirectoryMapPath + "edsItemImages/" + artId.ToString() + "/" + _filelink + ".jpg";
                                                                    System.IO.File.Copy(_detailImage, _allFileName);

                                                                    EvriRen.Modules.LanraVexNews.DataAccess.UpdateArticleImageData(artId, _filelink + ".jpg", true, true, true);
                                                                }
                                                            }
                                                            else if (rsSetting.RSSType == Convert.ToInt32(EvriRen.Modules.LanraVexNews.RSSFeedImport.RSSFeedImportConfig.RSSFeedTypes.Vimeo).ToString())
                                                            {

                                                                if (!System.IO.Directory.Exists(portalInfo.HomeDirectoryMapPath + "edsItemImages/" + artId.ToString() + "/"))
                                                                {
                                                                    System.IO.Directory.CreateDirectory(portalInfo.HomeDirectoryMapPath + "edsItemImages/" + artId.ToString() + "/");
                                                                }

                                                                // For Vimeo, the last link segment is taken as the
                                                                // video id, and that video's metadata XML is
                                                                // requested from the Vimeo v2 API. thumbnail_medium
                                                                // is downloaded as <id>.jpg, for example 123.jpg,
                                                                // and images/camera.jpg is copied when that download
                                                                // fails.
                                                                var _filelink = Path.GetFileName(detailMediaDataLink.Substring(detailMediaDataLink.LastIndexOf('/') + 1));

                                                                XPathDocument doc;
                                                                // Loading the metadata is outside the inner try, so
                                                                // a failure here goes to the catch that wraps this
                                                                // node's steps.
                                                                using (var vimeoReader = XmlReader.Create("http://vimeo.com/api/v2/video/" + _filelink + ".xml", CreateFeedReaderSettings()))
                                                                {
                                                                    doc = new XPathDocument(vimeoReader);
                                                                }
                                                                XPathNavigator nav = doc.CreateNavigator();
                                                                var imageurl = nav.SelectSingleNode("/videos/video/thumbnail_medium").Value;


                                                                try
                                                                {
                                                                    var _webRequest = new WebClient();
                                                                    var _allFileName = portalInfo.HomeDirectoryMapPath + "edsItemImages/" + artId.ToString() + "/" + _filelink + ".jpg";
                                                                    _webRequest.DownloadFile(imageurl, _allFileName);

                                                                    _webRequest.Dispose();

                                                                    EvriRen.Modules.LanraVexNews.DataAccess.UpdateArticleImageData(artId, _filelink + ".jpg", true, true, true);
                                                                }
                                                                catch
                                                                {
                                                                    imageurl = System.Web.Hosting.HostingEnvironment.ApplicationPhysicalPath + "images/camera.jpg";
                                                                    var _allFileName = portalInfo.HomeDirectoryMapPath + "edsItemImages/" + artId.ToString() + "/" + _filelink + ".jpg";
                                                                    System.IO.File.Copy(imageurl, _allFileName);

                                                                    EvriRen.Modules.LanraVexNews.DataAccess.UpdateArticleImageData(artId, _filelink + ".jpg", true, true, true);
                                                                }
                                                            }

                                                            if (_customFieldValueList.Count > 0)
                                                            {
                                                                ImportData.AddCustomFeedValues(_customFieldValueList, artId, portalSettings);
                                                            }

                                                            numberOfImportedArticles++;
                                                            NoActiveFeedsToProcess = true;
                                                        }
                                                    }
                                                    catch
                                                    {
                                                        EvriRen.Modules.LanraVexNews.DataAccess.LogMessage(rsSetting.RSSURL, "XPATH ERROR", 1, 1, new DotNetNuke.Entities.Portals.PortalSettings());
                                                    }
                                                }
                                                else
                                                {
                                                    foreach (int cat in rsSetting.CategoryIDs)
                                                    {
                                                        EvriRen.Modules.LanraVexNews.DataAccess.AddArticleToCategory(_importedFeedItemID, cat);
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                foreach (int cat in rsSetting.CategoryIDs)
                                                {
                                                    EvriRen.Modules.LanraVexNews.DataAccess.AddArticleToCategory(_feedResult, cat);

                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            #region Limit Number of Articles
                            // After a feed that created at least one article, and only when a
                            // limit is set, each article of this feed whose RowNumber from
                            // GetAllRSSFeedArticlesWithRowNumber exceeds the limit is deleted.
                            // With a limit of 10, rows 11 and up are removed.
                            if (numberOfImportedArticles > 0 && rsSetting.LimitArticlesNumber > 0)
                            {
                                DataSet dataSetPortalAliases = r.GetAllRSSFeedArticlesWithRowNumber(rsSetting.RSSID);
                                foreach (DataRow row in dataSetPortalAliases.Tables[0].Rows)
                                {

                                    if (Convert.ToInt32(row["RowNumber"]) > rsSetting.LimitArticlesNumber)
                                    {

                                        var articleWithImageCount = EvriRen.Modules.LanraVexNews.NewsDataController.GetArticle(Convert.ToInt32(row["ArticleID"]), rsSetting.PortalID, null);

                                        if (articleWithImageCount != null)
                                        {
                                            EvriRen.Modules.LanraVexNews.NewsDataController.DeleteArticle(articleWithImageCount, portalInfo);
                                        }

                                    }
                                }
                                dataSetPortalAliases.Dispose();
                            }
                            #endregion Limit Number of Articles


                            // Appends this feed's RSS/Atom count to the report. iCalendar feeds
                            // never reach this line.
                            _resultString = _resultString + "|" + numberOfImportedArticles + "  articles imported.";

                        }

                    }

                    // The closing line carries totalImports, which counts only iCalendar event
                    // articles.
                    _resultString = _resultString + "Import results|" + totalImports + "  articles imported.";
                    //clear portals cache


                    if (NoActiveFeedsToProcess || totalImports > 0)
                    {
                        // Each portal seen in this pass has its news and rotator caches cleared
                        // once anything was imported in the pass, not only the portals whose feeds
                        // changed.
                        foreach (int processedPortalId in processedPortalIds)
                        {
                            EvriRen.Modules.LanraVexNews.edsCacheManager.ClearNewsAndRotatorCacheByPortal(processedPortalId);
                        }
                    }
                    lck = false;
                }
                catch (Exception exc)
                {
                    // lck is cleared before logging, so the next pass can start even after a
                    // failure.
                    lck = false;
                    DotNetNuke.Services.Exceptions.Exceptions.LogException(exc);
                }
                return _resultString;
            }
        }
    }
}
