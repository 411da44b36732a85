/*
 * Runs as a DNN scheduled task that emails queued article posts to their recipients. It loads the
 * pending post entries and walks them in order. It reloads the portal and news settings only when
 * the portal changes, and it picks comment and reply paging per category. Then it fetches the
 * article and, for each recipient, builds a body and subject by replacing user, portal and article
 * tokens, and sends the mail through the host SMTP settings. The portal state, the paging
 * defaults, the sender and the log buffer are shared across loop iterations. After handling an
 * entry whose article was found, it records the entry's status.
 */
#region using

using System;
using System.Threading;

using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Scheduling;
using System.Globalization;
using DotNetNuke.Entities.Portals;
using System.Text;
using DotNetNuke.Entities.Host;
using System.IO;
using System.Collections.Generic;
using System.Web;
using EvriRen.Modules.LanraVexNews.Events;

#endregion

namespace EvriRen.Modules.LanraVexNews.Scheduler
{
    /// <summary>
    /// Built by the DNN scheduler with a history item. DoWork reports progress, notes and success
    /// or failure only through that item.
    /// </summary>
    public sealed class PostController : SchedulerClient
    {
        /// <summary>
        /// Stores the history item so that Progressing, AddLogNote and Errored in DoWork write to
        /// this run's history.
        /// </summary>
        public PostController(ScheduleHistoryItem scheduleHistoryItem)
        {
            ScheduleHistoryItem = scheduleHistoryItem;
        }

        public override void DoWork()
        {
            try
            {
                Progressing();
                string strMessage = string.Empty;
                // With no SMTP server, the run ends as a success before any entries are read, so
                // no entry has its status updated.
                if (string.IsNullOrEmpty(Host.SMTPServer))
                {
                    ScheduleHistoryItem.AddLogNote("SMTPDisabled");
                    ScheduleHistoryItem.Succeeded = true; 
                    return;
                }
                // These variables live outside the entry loop so that consecutive entries for the
                // same portal reuse the settings, paging defaults, category map and sender loaded
                // for the first of them.
                SettingsController.NewsPortalSettings portalSettings = null;
                PortalSettings objPortalSettings = null;
                var curPortalID = -1;
                var lastPortalID = -1;
                var newsDefaultNumberOfCommentsPerPage = 0;
                var newsDefaultNumberOfRepliesPerComment = 0;
                var lstWhereToOpen = new Dictionary<int, int[]>();
                var lstToUpdate = EventsDataDB.GetProcessPostSettings();
                if (lstToUpdate.Count > 0)
                {
                    var logfile = new StringBuilder();
                    var absUrl = string.Empty;
                    string[] parts;
                    foreach (EventPostSettingsInfo objInfo in lstToUpdate)
                    {
                        // Settings are reloaded only when PortalID differs from the previous
                        // entry's. This is cheap when entries arrive grouped by portal.
                        curPortalID = objInfo.PortalID;
                        if (lastPortalID != curPortalID)
                        {
                            objPortalSettings = new PortalSettings(curPortalID);
                            portalSettings = (new SettingsController()).GetPortalSettings(curPortalID);
                            // Resetting lastPortalID to -1 forces the next entry, even one from
                            // the same portal, to try loading the settings again. The skipped
                            // entry gets no status update.
                            if (portalSettings == null)
                            {
                                lastPortalID = -1;
                                continue;
                            }
                            lastPortalID = curPortalID;
                            lstWhereToOpen = EventsDataDB.GetPortalPostCategoriesWhereToOpen(curPortalID);
                            if (!string.IsNullOrEmpty(portalSettings.EventPostWhereToOpen))
                            {
                                // The setting is read as "comments,replies". For example, "10,5"
                                // gives 10 comments per page and 5 replies per comment. A part
                                // that fails to parse becomes 0, and a value without exactly two
                                // parts leaves both numbers as they were.
                                parts = portalSettings.EventPostWhereToOpen.Split(',');
                                if (parts.Length == 2)
                                {
                                    int.TryParse(parts[0], out newsDefaultNumberOfCommentsPerPage);
                                    int.TryParse(parts[1], out newsDefaultNumberOfRepliesPerComment);
                                }
                            }
                            // The sender is worked out once per portal and used for every mail
                            // sent for that portal.
                            absUrl = GetFromMail(portalSettings, objPortalSettings);
                        }
                        if (objPortalSettings != null)
                        {
                            // The thread culture follows the portal's default language, so the
                            // dates and numbers formatted into the article HTML match the portal.
                            Thread.CurrentThread.CurrentCulture = new CultureInfo(objPortalSettings.DefaultLanguage);
                            var objArticle = NewsDataController.GetArticle(
                                objInfo.ArticleID, curPortalID, objPortalSettings, portalSettings != null && portalSettings.DaylightSavingTime);
                            if (objArticle != null)
                            {
                                int[] parameters;
                                // A category entry overrides the portal defaults. In both cases
                                // index 0 is comments per page and index 1 is replies per comment,
                                // and they are passed to GenerateArticleHtml in the order replies,
                                // comments.
                                if (!lstWhereToOpen.TryGetValue(objInfo.CategoryID, out parameters))
                                {
                                    parameters = new int[2];
                                    parameters[0] = newsDefaultNumberOfCommentsPerPage;
                                    parameters[1] = newsDefaultNumberOfRepliesPerComment;
                                }
                                // Event attendees are included only for post type 1 with the
                                // attendee flag set.
                                bool bSendToAtendees = objInfo.PostType == 1 && objInfo.SendToEventAtendees;
                                var lstUsers = EventsDataDB.GetProcessPostUsers(
                                    objInfo.Id, bSendToAtendees, objInfo.ArticleID, objInfo.RecurringID);
                                if (lstUsers.Count > 0)
                                {
                                    try
                                    {
                                        // The template is HTML-decoded and its tokens are parsed
                                        // once per entry, then reused for every recipient.
                                        var tokenReplace = new LiteralTemplateValuesParsing(HttpUtility.HtmlDecode(objInfo.Template));
                                        string body;
                                        foreach (SendToUserInfo objUser in lstUsers)
                                        {
                                            // Recipients whose address is empty or has no "@" are
                                            // skipped without any log entry.
                                            if (string.IsNullOrEmpty(objUser.Email) || !objUser.Email.Contains("@"))
                                            {
                                                continue;
                                            }
                                            // Only the user tokens are replaced here. The later
                                            // steps add portal, sender and article content on top
                                            // of this per-user text.
                                            body = tokenReplace.ReplaceTemplateTokens(objUser);
                                            try
                                            {
                                                // A failure while building the URL is swallowed,
                                                // which leaves the token in the body.
                                                if (body.Contains("**ModuleLogoUrl**"))
                                                {
                                                    // AbsoluteUri on a host-only alias ends with "/",
                                                    // and the portal logo path is appended to it.
                                                    var uri = new Uri("http://" + objPortalSettings.DefaultPortalAlias);
                                                    body = body.Replace("**ModuleLogoUrl**", uri.AbsoluteUri + FrameworkHelpers.PortalLogoHelper.GetPortalLogoURL(objPortalSettings));
                                                }
                                            }
                                            catch { }
                                            try
                                            {
                                                if (body.Contains("**ModuleHomeTabUrl**"))
                                                {
                                                    var uri1 = new Uri("http://" + objPortalSettings.DefaultPortalAlias);
                                                    body = body.Replace("**ModuleHomeTabUrl**", uri1.AbsoluteUri);
                                                }
                                            }
                                            catch
                                            {}
                                            Tokens.TokenReplace.ReplacePortalNameToken(ref body, objPortalSettings);
                                            body = body.Replace("**EmailFrom**", objPortalSettings.Email);

                                            // The article tokens are resolved last, after the
                                            // user, URL, portal name and sender tokens. The
                                            // recipient's registration and user IDs are passed
                                            // along for per-user article content.
                                            body = ArticleDetailsTokens.GenerateArticleHtml(
                                                objPortalSettings, portalSettings, portalSettings, body, objArticle,
                                                objInfo.RecurringID, parameters[1], parameters[0], objUser.RegistrationID, objUser.UserId);
                                            // The subject goes through the same user, portal name,
                                            // sender and home-URL replacements as the body, with
                                            // no logo token. Its article tokens are resolved
                                            // further down.
                                            var subject = new LiteralTemplateValuesParsing(objInfo.EmailSubject);
                                            var strSubject = subject.ReplaceTemplateTokens(objUser);
                                            Tokens.TokenReplace.ReplacePortalNameToken(ref strSubject, objPortalSettings);
                                            strSubject = strSubject.Replace("**EmailFrom**", objPortalSettings.Email);
                                            try
                                            {
                                                if (strSubject.Contains("**ModuleHomeTabUrl**"))
                                                {
                                                    var uri2 = new Uri("http://" + objPortalSettings.DefaultPortalAlias);
                                                    strSubject = strSubject.Replace("**ModuleHomeTabUrl**", uri2.AbsoluteUri);
                                                }
                                            }
                                            catch{}                                     

                                            // The article title, with "<" escaped, is added as a
                                            // header line, and a closing rule is appended. This
                                            // happens after the body's article tokens have already
                                            // been generated.
                                            var strMailFrom = "<a href=''>" + objArticle.Title.Replace("<", "&lt;") + "</a><br><hr>";
                                            body = strMailFrom + body + "<br><br><hr>";
                                            strSubject = ArticleDetailsTokens.GenerateArticleHtml(
                                                objPortalSettings, portalSettings, portalSettings, strSubject, objArticle,
                                                objInfo.RecurringID, parameters[1], parameters[0], objUser.RegistrationID, objUser.UserId);
                                            try
                                            {
                                                // The sender comes from GetFromMail, the reply-to
                                                // address from the portal's news settings, and the
                                                // server and credentials from the host. The message
                                                // is sent as UTF-8 HTML with no attachments.
                                                var strSendResult = DotNetNuke.Services.Mail.Mail.SendMail(
                                                    absUrl, objUser.Email, "", "", portalSettings.DefaultReplyTo, DotNetNuke.Services.Mail.MailPriority.Normal,
                                                    strSubject, DotNetNuke.Services.Mail.MailFormat.Html, Encoding.UTF8, body, new string[0], Host.SMTPServer,
                                                    Host.SMTPAuthentication, Host.SMTPUsername, Host.SMTPPassword, Host.EnableSMTPSSL);

                                                //Record the result of the send when the post log file is enabled.
                                                if (portalSettings.CreatePostLogFile)
                                                {
                                                    //when we send back "" from the send email, then we have succesfully sent an email.
                                                    if (string.IsNullOrEmpty(strSendResult))
                                                    {
                                                        logfile.Append("Successfully Sent To: " + objUser.Email + " - " + objArticle.ArticleID + " - Title: " + objArticle.Title);
                                                        logfile.AppendLine();
                                                    }
                                                    else //We have had an error, which we will log.
                                                    {
                                                        logfile.Append("Failed to Send To: " + objUser.Email + " - " + objArticle.ArticleID + " - Title: " + objArticle.Title + " - Error: " + strSendResult);
                                                        logfile.AppendLine();
                                                    }
                                                }

                                            }
                                            catch(Exception ex) //Error with the send mail, so log it and continue.
                                            {
                                                // An exception thrown by a single send is logged,
                                                // and the loop moves on to the next recipient.
                                                DataAccess.LogException(ex, "PostController.DoWork", 1, PortalController.GetCurrentPortalSettings());
                                            }
                                        }
                                    }
                                    catch (Exception exc)
                                    {
                                        // An exception outside the per-send handler stops the
                                        // remaining recipients of this entry. The log file is
                                        // still written and the status is still updated.
                                        DataAccess.LogException(exc, "PostController.DoWork", 1, PortalController.GetCurrentPortalSettings());
                                    }
                                    //Write to logfile that we have completed creating the emails.
                                    if (portalSettings.CreatePostLogFile && logfile.Length > 0)
                                    {
                                        try
                                        {
                                            // The log is written only if the portal home directory
                                            // exists. Its Logs subfolder is created when missing.
                                            var strPath = VirtualPathUtility.ToAbsolute("~/" + objPortalSettings.HomeDirectory);
                                            if (Directory.Exists(System.Web.Hosting.HostingEnvironment.MapPath(strPath)))
                                            {
                                                var homePath = VirtualPathUtility.ToAbsolute("~/" + objPortalSettings.HomeDirectory + "Logs/");
                                                if (!Directory.Exists(System.Web.Hosting.HostingEnvironment.MapPath(homePath)))
                                                {
                                                    Directory.CreateDirectory(System.Web.Hosting.HostingEnvironment.MapPath(homePath));
                                                }
                                                // The name is the UTC time to five fractional-second
                                                // digits plus the entry Id, so each entry gets its
                                                // own file.
                                                var filename = DateTime.UtcNow.ToString("yyyyMMddHHmmss-fffff", CultureInfo.InvariantCulture) + "-" + objInfo.Id;
                                                var extension = ".txt";
                                                File.WriteAllText(System.Web.Hosting.HostingEnvironment.MapPath(homePath + filename + extension), logfile.ToString(), Encoding.UTF8);
                                            }
                                        }
                                        catch (Exception exc)
                                        {
                                            DataAccess.LogException(exc, "PostController.WriteLogFile", 1, PortalController.GetCurrentPortalSettings());
                                        }
                                        // Clearing the buffer keeps one entry's lines out of the
                                        // next entry's file.
                                        logfile.Clear();
                                    }
                                }
                                // This runs whenever the article was found, even with no
                                // recipients or failed sends. An entry whose article is missing is
                                // left unchanged.
                                EventsDataDB.UpdateProcessPostStatus(objInfo.Id, objInfo.ArticleID, objInfo.RecurringID);
                            }
                        }
                    }
                }
                // strMessage is never assigned after initialisation, so the success note is an
                // empty string.
                ScheduleHistoryItem.Succeeded = true;
                ScheduleHistoryItem.AddLogNote(strMessage);
            }
            catch (Exception exc)
            {
                // Any exception not caught inside the loop ends the whole run. It is logged, the
                // run is marked failed, the full exception details go into the history note, and
                // Errored is called.
                Exceptions.LogException(exc);
                ScheduleHistoryItem.Succeeded = false;
                ScheduleHistoryItem.AddLogNote(
                    "EXCEPTION: " + exc + Environment.NewLine + exc.Data + Environment.NewLine +
                    exc.Source + Environment.NewLine + exc.InnerException + Environment.NewLine +
                    exc.StackTrace + Environment.NewLine + exc.Message);
                Errored(ref exc);
            }
        }

        /// <summary>
        /// With both name and address set, the result is "Name &lt;address&gt;". With neither set,
        /// it is the portal name with the host email in angle brackets. With only one set, that
        /// value is returned alone, so a name without an address yields just the name.
        /// </summary>
        private String GetFromMail(SettingsController.NewsPortalSettings n, PortalSettings p)
        {
            if (!String.IsNullOrEmpty(n.DefaultPostFromName) && !String.IsNullOrEmpty(n.DefaultPostFromMail))
            {
                return n.DefaultPostFromName + " <" + n.DefaultPostFromMail + ">";
            }
            else
            {
                if (String.IsNullOrEmpty(n.DefaultPostFromName) && String.IsNullOrEmpty(n.DefaultPostFromMail))
                {
                    return p.PortalName + " <" + Host.HostEmail + ">";
                }
                else
                {
                    if (String.IsNullOrEmpty(n.DefaultPostFromName))
                    {
                        return n.DefaultPostFromMail;
                    }
                    else
                    {
                        return n.DefaultPostFromName;
                    }
                }
            }
        }

        /// <summary>
        /// Holds one template and the names found inside its [EVENT-POST:NAME] tokens, so a single
        /// parse can serve many recipients.
        /// </summary>
        private class LiteralTemplateValuesParsing
        {
            private List<string> _Tokens;
            private string _Value;
            public LiteralTemplateValuesParsing(string value)
            {
                _Tokens = new List<string>();
                _Value = value;

                // Scans for each "[EVENT-POST:" and takes the text up to the next "]". For
                // example, "Dear [EVENT-POST:FIRSTNAME]," yields FIRSTNAME.
                var indexStart = value.IndexOf("[EVENT-POST:");
                var indexEnd = -1;
                while (indexStart != -1)
                {
                    indexEnd = value.IndexOf("]", indexStart);
                    // An opening marker with no closing bracket ends the scan, and that text stays
                    // in the template as written.
                    if (indexEnd == -1)
                    {
                        break;
                    }
                    // A token that appears twice is stored twice. Because StringBuilder.Replace
                    // replaces every occurrence, the repeat does nothing extra.
                    _Tokens.Add(value.Substring(indexStart + "[EVENT-POST:".Length, indexEnd - (indexStart + "[EVENT-POST:".Length)));
                    // The search resumes at the closing bracket, so tokens are collected left to
                    // right without overlapping.
                    indexStart = value.IndexOf("[EVENT-POST:", indexEnd);
                }
            }

            public string ReplaceTemplateTokens(SendToUserInfo objUserInfo)
            {
                // A fresh builder is made on every call, so the stored template is never changed
                // between recipients.
                var res = new StringBuilder(_Value);
                foreach (string str in _Tokens)
                {
                    // The match is case-sensitive, and only EMAIL, FIRSTNAME and LASTNAME are
                    // filled in. Any other EVENT-POST token is left in the text.
                    switch (str)
                    {
                        case "EMAIL":
                            res.Replace("[EVENT-POST:" + str + "]", objUserInfo.Email);
                            break;
                        case "FIRSTNAME":
                            res.Replace("[EVENT-POST:" + str + "]", objUserInfo.FirstName);
                            break;
                        case "LASTNAME":
                            res.Replace("[EVENT-POST:" + str + "]", objUserInfo.LastName);
                            break;
                    }
                }
                return res.ToString();
            }
        }
    }
}
