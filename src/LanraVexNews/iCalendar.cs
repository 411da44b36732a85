/*
 * Serves an iCalendar (.ics) download, either for one event article or for the upcoming events of
 * a calendar category. ProcessRequest reads the current user and portal settings from the request
 * items and parses the query string. Which values parse decides the branch: a complete set of
 * category values wins, and otherwise a valid portal, module and article selects the
 * single-article path. Both paths load data through the settings and news data controllers,
 * convert event times to UTC, and write properties one at a time with CRLF separators, folding
 * free text through cleanCalendarText. Errors are logged when portal settings are known, and the
 * request is then ended through CompleteRequest.
 */
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using EvriRen.Modules.LanraVexNews.Calendar;
using EvriRen.Modules.LanraVexNews.CommonHelper;
using EvriRen.Modules.LanraVexNews.Events;
using System;
using System.Collections.Generic;
using System.Text;
using System.Web;

namespace EvriRen.Modules.LanraVexNews
{
    /// <summary>
    /// Implements IHttpHandler, so ASP.NET calls ProcessRequest for each request to this handler;
    /// the class holds no fields, so nothing carries over between calls.
    /// </summary>
    public class iCalendar : IHttpHandler
    {
        #region IHttpHandler Members

        /// <summary>
        /// Folds long text into iCalendar continuation lines. textToClean must not be null, because
        /// Length is read first. Input shorter than 61 characters comes back unchanged, so its
        /// paragraph tags and newlines are left in place. Longer text has each newline turned into
        /// a literal backslash-n followed by a real newline and a space, and its &lt;p&gt; and
        /// &lt;/p&gt; tags removed. The loop then inserts a newline and a tab, which marks a
        /// continuation line, after the 59th character and after every later character whose
        /// position is a multiple of 73.
        /// </summary>
        private string cleanCalendarText(string textToClean)
        {
            if (textToClean.Length < 61)
            {
                return textToClean;
            }

            // These replacements run before the loop, so the inserted escapes and leading spaces
            // count toward the 59 and 73 positions.
            textToClean = textToClean.Replace(System.Environment.NewLine, "\\n" + System.Environment.NewLine + " ");
            textToClean = textToClean.Replace("<p>", "");
            textToClean = textToClean.Replace("</p>", "");
            

            StringBuilder sb = new StringBuilder();

            char[] chars = textToClean.ToCharArray();

            bool firstLine = true;

            // i starts at 1 and counts over the whole string, not from the last break. For 200
            // characters, breaks follow characters 59, 73 and 146, since firstLine switches off at
            // the first break and only multiples of 73 count after that.
            for (int i = 1; i <= chars.Length; i++)
            {
                sb.Append(chars[i - 1]);

                if (firstLine)
                {
                    if (i % 59 == 0)
                    {
                        sb.Append(System.Environment.NewLine + "\t");
                        firstLine = false;
                    }
                }
                else
                {
                    if (i % 73 == 0)
                    {
                        sb.Append(System.Environment.NewLine + "\t");
                    }
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Eight digits (year, month, day) that form the date part of an iCalendar date-time such
        /// as DTSTART or DTSTAMP.
        /// </summary>
        private string getShortDistinctDateString(DateTime date)
        {
            return date.ToString("yyyyMMdd");
        }

        /// <summary>
        /// HH always gives 24-hour time, whatever the flag says; the flag only decides whether a
        /// trailing Z (UTC) is added. For example, 14:05:09 gives 140509Z when it is true. Every
        /// caller passes true with a UTC value.
        /// </summary>
        private string getDayTimeString(DateTime date, bool convertTo24hr)
        {
            return date.ToString("HHmmss") + (convertTo24hr == false ? "" : "Z");
        }

        /// <summary>
        /// If UserInfo or PortalSettings is missing from context.Items, nothing is written and the
        /// cleared response is ended empty.
        /// </summary>
        public void ProcessRequest(HttpContext context)
        {
            // Clearing first keeps anything already buffered out of the .ics body.
            context.Response.Clear();

            UserInfo user;
            // Declared outside the try so the catch can tell whether logging is possible.
            PortalSettings portalSettings = null;

            try
            {
                user = (UserInfo)context.Items["UserInfo"];

                portalSettings = (PortalSettings)context.Items["PortalSettings"];

                if (user != null && portalSettings != null)
                {
                    // A failed TryParse leaves its out value at 0, so these are still used below
                    // even when a flag has been cleared. For example, a missing PortalID still
                    // calls GetPortalSettings with 0.
                    int portalID, moduleID, articleID, categoryID, userProfileID;

                    int socialUserID = 0;

                    // Both flags start true, and any failed parse clears them. isSingleArticle
                    // needs PortalID, ModuleID and ArticleID. allChecksOnCalendarValid needs
                    // PortalID, ModuleID, CategoryID, isSocialInstance, UserProfileID,
                    // SocialGroupID and WithDetails.
                    bool isSingleArticle = true;

                    bool allChecksOnArticleValid = true;

                    bool allChecksOnCalendarValid = true;

                    bool downloadCalendarWithRecurringEventDetailsIncluded = false;

                    bool isSocialInstance = false;

                    // PortalID and ModuleID are needed by both paths, so a failure here clears
                    // both flags.
                    if (!int.TryParse(context.Request["PortalID"], out portalID))
                    {
                        isSingleArticle = false;
                        allChecksOnCalendarValid = false;
                    }

                    if (!int.TryParse(context.Request["ModuleID"], out moduleID))
                    {
                        isSingleArticle = false;
                        allChecksOnCalendarValid = false;
                    }

                    if (!int.TryParse(context.Request["ArticleID"], out articleID))
                    {
                        isSingleArticle = false;
                    }

                    if (!int.TryParse(context.Request["CategoryID"], out categoryID))
                    {
                        allChecksOnCalendarValid = false;
                    }

                    if (!bool.TryParse(context.Request["isSocialInstance"], out isSocialInstance))
                    {
                        allChecksOnCalendarValid = false;
                    }

                    if (!int.TryParse(context.Request["UserProfileID"], out userProfileID))
                    {
                        allChecksOnCalendarValid = false;
                    }

                    // SocialGroupID is read into socialUserID, which later selects the
                    // group-filtered event query.
                    if (!int.TryParse(context.Request["SocialGroupID"], out socialUserID))
                    {
                        allChecksOnCalendarValid = false;
                    }

                    if (!bool.TryParse(context.Request["WithDetails"], out downloadCalendarWithRecurringEventDetailsIncluded))
                    {
                        allChecksOnCalendarValid = false;
                    }

                    SettingsController scSC = new SettingsController();

                    // Everything below depends on these portal-level news settings; if they are
                    // null the response stays empty.
                    SettingsController.NewsPortalSettings npsList = scSC.GetPortalSettings(portalID);

                    if (npsList != null)
                    {
                        // The portal's daylight saving setting goes to the data controller that
                        // both branches use.
                        NewsDataController ndcITM = new NewsDataController(portalSettings, user, npsList.DaylightSavingTime);

                        // This path runs only when the article values parse and the full category
                        // set does not. A request carrying every value takes the category path
                        // even if it names an article, while PortalID, ModuleID and ArticleID
                        // alone lead here.
                        if (isSingleArticle && !allChecksOnCalendarValid)
                        {
                            // The headers are set before the module settings and article are
                            // checked. If either is missing, or the article is not an event, the
                            // client still receives an empty VCALENDAR.ics attachment.
                            context.Response.AddHeader("Content-Disposition", "attachment; filename=VCALENDAR.ics");

                            context.Response.ContentType = "text/calendar";

                            // An Expires of -1 marks the response as already expired, so it is not
                            // reused from cache.
                            context.Response.Expires = -1;

                            SettingsController.NewsModuleSettings vnSettings = scSC.GetModuleSettings(npsList, moduleID);

                            if (vnSettings != null)
                            {
                                // GetArticle receives this user's permissions along with the
                                // module settings; a null result or a non-event article writes no
                                // calendar body.
                                PermissionsController.Permissions perm = new PermissionsController().GetPermissions(portalSettings, user, vnSettings);

                                Article a = ndcITM.GetArticle(portalID, vnSettings, perm, articleID);

                                if (a != null && a.EventArticle)
                                {
                                    // TimeZone accepts an integer, or "multiple" in any letter
                                    // case, which maps to -1. Any other value, or no value, leaves
                                    // it null.
                                    int? timeZoneForDisplay = null;

                                    if(context.Request["TimeZone"] != null)
                                    {
                                        int temp;
                                        if(int.TryParse(context.Request["TimeZone"], out temp))
                                        {
                                            timeZoneForDisplay = temp;
                                        }
                                        else if(context.Request["TimeZone"].ToString().ToLower() == "multiple")
                                        {
                                            timeZoneForDisplay = -1;
                                        }
                                    }

                                    ArticleEventShortData aesd = Events.EventsDataDB.GetArticleEventViewData(a.ArticleID, timeZoneForDisplay, string.Empty);
                                    
                                    if (aesd != null)
                                    {
                                        // Converted once here and used in DTSTART and DTEND at the
                                        // end of the event, which carry the Z suffix.
                                        DateTime start = DateTimeHelper.ConvertDateTimeToUTC(aesd.StartDate, portalSettings, null);
                                        DateTime end = DateTimeHelper.ConvertDateTimeToUTC(aesd.EndDate, portalSettings, null);

                                        // Each property is written without a line ending, and the
                                        // CRLF that iCalendar requires is written separately
                                        // before the next one. For that reason the optional
                                        // LOCATION brings its own leading CRLF.
                                        context.Response.Write("BEGIN:VCALENDAR");
                                        context.Response.Write("\r\n");
                                        context.Response.Write("VERSION:2.0");
                                        context.Response.Write("\r\n");
                                        context.Response.Write("PRODID:-//LanraVexnews");

                                        context.Response.Write("\r\n");
                                        context.Response.Write("BEGIN:VEVENT");
                                        context.Response.Write("\r\n");
                                        context.Response.Write("SEQUENCE:0");
                                        context.Response.Write("\r\n");
                                        context.Response.Write("CLASS:PUBLIC");
                                        context.Response.Write("\r\n");
                                        context.Response.Write("STATUS:CONFIRMED");
                                        context.Response.Write("\r\n");
                                        context.Response.Write("PRIORITY:5");
                                        context.Response.Write("\r\n");
                                        // The article ID alone is enough for the UID because this
                                        // path writes a single event.
                                        context.Response.Write("UID:" + a.ArticleID.ToString());
                                        context.Response.Write("\r\n");
                                        // DTSTAMP is the current UTC time, with the "Z" suffix.
                                        context.Response.Write("DTSTAMP:" + getShortDistinctDateString(DateTime.UtcNow) + "T" + getDayTimeString(DateTime.UtcNow, true));
                                        context.Response.Write("\r\n");
                                        // Title and summary pass through DecodeAndCleanHtml and
                                        // then cleanCalendarText. The summary is also HTML-decoded
                                        // first and has newlines and <br /> or <br/> tags removed,
                                        // so cleanCalendarText finds no newlines to escape in it.
                                        context.Response.Write("SUMMARY;LANGUAGE=en-US:" + cleanCalendarText(StringHelpers.DecodeAndCleanHtml(a.Title)));
                                        context.Response.Write("\r\n");
                                        context.Response.Write("DESCRIPTION:" + cleanCalendarText(StringHelpers.DecodeAndCleanHtml(System.Web.HttpUtility.HtmlDecode(a.Summary)).Replace(System.Environment.NewLine, "").Replace("<br />", "").Replace("<br/>", "")));

                                        // The article's map point data is fetched separately and
                                        // turned into a comma-separated LOCATION value.
                                        string locations = DataAccess.SelectArticleGoogleMapPointData(a.ArticleID);

                                        if (!string.IsNullOrEmpty(locations))
                                        {
                                            List<string> temp;
                                            temp = StringHelpers.Getlocation(locations);
                                            locations = "";


                                            foreach (string s in temp)
                                            {
                                                // Every part gets ", " appended; the last
                                                // separator is cut below ("A, B, " becomes "A, B").
                                                locations += s + ", ";
                                            }

                                            // If Getlocation returns no items, the string stays
                                            // empty, the trim is skipped and a LOCATION line with
                                            // no value is still written.
                                            if (locations.Length > 2)
                                            {
                                                locations = locations.Substring(0, locations.Length - 2);
                                            }

                                            context.Response.Write("\r\n");
                                            context.Response.Write("LOCATION:" + locations);
                                        }

                                        context.Response.Write("\r\n");
                                        context.Response.Write("TRANSP:OPAQUE");
                                        context.Response.Write("\r\n");
                                        // start and end are the event's portal-local times
                                        // converted to UTC, as in the category branch.
                                        context.Response.Write("DTSTART:" + getShortDistinctDateString(start) + "T" + getDayTimeString(start, true));
                                        context.Response.Write("\r\n");
                                        context.Response.Write("DTEND:" + getShortDistinctDateString(end) + "T" + getDayTimeString(end, true));
                                        context.Response.Write("\r\n");                                     
                                        context.Response.Write("END:VEVENT");
                                        context.Response.Write("\r\n");
                                        context.Response.Write("END:VCALENDAR");
                                        context.Response.Write("\r\n");
                                    }
                                }
                            }
                        }
                        else if (allChecksOnCalendarValid)
                        {
                            // Calendar settings for this portal and category; if there are none,
                            // no headers or body are written.
                            CalendarSettings settings = new CalendarController().GetSettings(portalID, categoryID);

                            if (settings != null)
                            {
                                context.Response.AddHeader("Content-Disposition", "attachment; filename=VCALENDAR.ics");

                                context.Response.ContentType = "text/calendar";

                                context.Response.Expires = -1;

                                // The event limit is set to 500 on this settings object before the
                                // query, whatever the stored value is.
                                settings.NumberOfEventsToShow = 500;

                                List<NewsDataController.UpcomingEvent> upcomingEvents = new List<NewsDataController.UpcomingEvent>();

                                // Social instances filter by group when SocialGroupID is non-zero
                                // and otherwise by user profile. With both zero no query runs and
                                // the calendar has no events. The choice here uses
                                // settings.IsSocialInstance, not the parsed query value.
                                if(settings.IsSocialInstance)
                                {
                                    if(socialUserID != 0)
                                    {
                                        upcomingEvents = ndcITM.CalendarGetUpcomingEvents(portalID, categoryID, settings, 0, socialUserID, null, true);
                                    }
                                    else if(userProfileID != 0)
                                    {
                                        upcomingEvents = ndcITM.CalendarGetUpcomingEvents(portalID, categoryID, settings, userProfileID, 0, null, true);
                                    }
                                }
                                else
                                {
                                    upcomingEvents = ndcITM.CalendarGetUpcomingEvents(portalID, categoryID, settings, 0, 0, null, true);
                                }

                                context.Response.Write("BEGIN:VCALENDAR");
                                context.Response.Write("\r\n");
                                context.Response.Write("VERSION:2.0");
                                context.Response.Write("\r\n");
                                context.Response.Write("PRODID:-//LanraVexnews");

                                context.Response.Write("\r\n");
                                context.Response.Write("CALSCALE:GREGORIAN");
                                context.Response.Write("\r\n");
                                context.Response.Write("METHOD:PUBLISH");
                                context.Response.Write("\r\n");
                                // The portal name becomes the calendar's display name.
                                context.Response.Write("X-WR-CALNAME:" + portalSettings.PortalName);

                                // Each event opens with its own CRLF because the line before it,
                                // X-WR-CALNAME or the previous END:VEVENT, has none.
                                if (upcomingEvents.Count > 0)
                                {
                                    foreach (var e in upcomingEvents)
                                    {
                                        DateTime start = DateTimeHelper.ConvertDateTimeToUTC(e.StartDate, portalSettings, null);

                                        DateTime end = DateTimeHelper.ConvertDateTimeToUTC(e.EndDate, portalSettings, null);

                                        context.Response.Write("\r\n");
                                        context.Response.Write("BEGIN:VEVENT");
                                        context.Response.Write("\r\n");
                                        context.Response.Write("SEQUENCE:0");
                                        context.Response.Write("\r\n");
                                        context.Response.Write("CLASS:PUBLIC");
                                        context.Response.Write("\r\n");
                                        context.Response.Write("STATUS:CONFIRMED");
                                        context.Response.Write("\r\n");
                                        context.Response.Write("PRIORITY:5");
                                        context.Response.Write("\r\n");
                                        // The recurrence ID is appended so occurrences from the
                                        // same article get distinct UIDs; for example, article 12
                                        // occurrence 3 gives 12_3.
                                        if (e.RecurringID.HasValue)
                                        {
                                            context.Response.Write("UID:" + e.ArticleID + "_" + e.RecurringID);
                                        }
                                        else
                                        {
                                            context.Response.Write("UID:" + e.ArticleID);
                                        }

                                        context.Response.Write("\r\n");
                                        context.Response.Write("DTSTAMP:" + getShortDistinctDateString(DateTime.UtcNow) + "T" + getDayTimeString(DateTime.UtcNow, true));
                                        context.Response.Write("\r\n");
                                        context.Response.Write("SUMMARY;LANGUAGE=en-US:" + cleanCalendarText(StringHelpers.DecodeAndCleanHtml(e.Title)));
                                        context.Response.Write("\r\n");
                                        // Same cleaning as the single-article summary, except that
                                        // only the spaced <br /> form is removed here.
                                        context.Response.Write("DESCRIPTION:" + cleanCalendarText(StringHelpers.DecodeAndCleanHtml(System.Web.HttpUtility.HtmlDecode(e.Summary)).Replace(System.Environment.NewLine, "").Replace("<br />", "")));

                                        // Same join-and-trim as the single-article path, but using
                                        // the map data carried on each event.
                                        if (!string.IsNullOrEmpty(e.GoogleMapData))
                                        {
                                            List<string> temp;
                                            temp = StringHelpers.Getlocation(e.GoogleMapData);
                                            string locationsgl = string.Empty;


                                            foreach (string s in temp)
                                            {
                                                locationsgl += s + ", ";
                                            }

                                            if (locationsgl.Length > 2)
                                            {
                                                locationsgl = locationsgl.Substring(0, locationsgl.Length - 2);
                                            }

                                            context.Response.Write("\r\n");
                                            context.Response.Write("LOCATION:" + locationsgl);
                                        }

                                        context.Response.Write("\r\n");
                                        context.Response.Write("TRANSP:OPAQUE");
                                        context.Response.Write("\r\n");
                                        context.Response.Write("DTSTART:" + getShortDistinctDateString(start) + "T" + getDayTimeString(start, true));
                                        context.Response.Write("\r\n");
                                        context.Response.Write("DTEND:" + getShortDistinctDateString(end) + "T" + getDayTimeString(end, true));
                                        context.Response.Write("\r\n");
                                        context.Response.Write("END:VEVENT");
                                    }
                                }

                                // Written even when the list is empty, so the calendar keeps its
                                // header properties and a closing END:VCALENDAR.
                                context.Response.Write("\r\n");
                                context.Response.Write("END:VCALENDAR");
                                context.Response.Write("\r\n");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception above ends up here. It is logged only if portal settings were
                // read, and whatever was already written stays in the response.
                if (portalSettings != null)
                {
                    DataAccess.LogException(ex, "iCalendar.ashx.cs - Error Outputing iCalendar to RESPONSE", 1, portalSettings);
                }
            }

            try
            {
                // Ends the ASP.NET pipeline for this request once output is written; any exception
                // it throws is swallowed.
                context.ApplicationInstance.CompleteRequest();
            }
            catch
            {
                //do nothing - some error while ending the response stream
            }
        }

        /// <summary>
        /// False, so ASP.NET does not reuse this handler instance for another request.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }

        #endregion
    }
}
