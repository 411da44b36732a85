/*
 * Exports the people registered for one event article as a semicolon-separated download. The
 * handler checks portal, user and edit rights, loads the event and its registration rows, and
 * turns upload-field XML into file URLs. It then adds readable fee and status columns, writes the
 * table to a uniquely named file in the portal home directory, streams it back and deletes it.
 * WriteDataTableToExcel builds the text through CsvCellString and XmlSaveString, which quote cells
 * and neutralise leading formula characters.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Web;
using System.IO;
using System.Globalization;
using System.Threading;

using DotNetNuke.Common.Utilities;
using EvriRen.Modules.LanraVexNews;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using System.Xml.Linq;

namespace EvriRen.Modules.LanraVexNews.Events.Services
{
    /// <summary>
    /// HTTP handler that writes an event article's registrations to a semicolon-separated file
    /// under the portal home directory, sends it as a download and deletes it. Failures are
    /// reported as "-1" in the response body, and a non-event article as "-2".
    /// </summary>
    public class GetRegistratedUsersExcel : IHttpHandler
    {

        /// <summary>
        /// Early returns without a body happen for a missing portal, an anonymous user, a portal
        /// mismatch or missing rights. A missing parameter, missing event data or an empty result
        /// gives "-1". Any exception is logged rather than returned.
        /// </summary>
        public void ProcessRequest(HttpContext context)
        {
            PortalSettings ps = null;
            try
            {
                ps = context.Items["PortalSettings"] as PortalSettings;
                if (ps == null)
                {
                    return;
                }
                UserInfo currentUser = context.Items["UserInfo"] as UserInfo;
                if (currentUser == null || currentUser.UserID == Null.NullInteger)
                {
                    return;
                }
                int mid, pid, moduleId, articleId;
                int? cfArticleId = null;
                // All four of mid, pid, moduleid and articleid must parse as integers. The
                // cfarticleid parameter is optional and stays null when it is absent or not
                // numeric.
                if (!Int32.TryParse(context.Request["mid"], out mid) || !Int32.TryParse(context.Request["pid"], out pid) || !Int32.TryParse(context.Request["moduleid"], out moduleId) || !Int32.TryParse(context.Request["articleid"], out articleId))
                {
                    context.Response.Write("-1");
                    return;
                }
                int xCFArticleId;
                if (context.Request["cfarticleid"] != null && Int32.TryParse(context.Request["cfarticleid"], out xCFArticleId))
                {
                    cfArticleId = xCFArticleId;
                }

                // The pid in the query must match the portal resolved for the request, so settings
                // from another portal are never read.
                if (ps.PortalId != pid)
                {
                    return;
                }
                SettingsController sc = new SettingsController();
                var portalLanraVexNewsSettings = sc.GetPortalSettings(pid);
                var settings = sc.GetModuleSettings(portalLanraVexNewsSettings, mid);
                var permissions = new PermissionsController().GetPermissions(ps, currentUser, settings);
                // Superusers and portal administrators skip this check. Other users need module
                // settings plus either AddArticleToAll or edit rights on this specific article.
                if (!currentUser.IsSuperUser && !currentUser.IsInRole(ps.AdministratorRoleName))
                {
                    if (settings == null || (!permissions.AddArticleToAll && !new PermissionsController().HasUserEditPermissionsByArticleID(pid, mid, currentUser.UserID, articleId, permissions.AddEditCategories, currentUser.IsSuperUser || currentUser.IsInRole(ps.AdministratorRoleName), settings.UserCanEditOnlyTheirArticles, settings.PermissionsPMSource)))
                    {
                        return;
                    }
                }

                ArticleEventShortData eventInfo = EventsDataDB.GetArticleEventViewData(articleId, cfArticleId, string.Empty);
                if (eventInfo == null)
                {
                    context.Response.Write("-1");
                    return;
                }
                // An event type of 0 marks the module's own registration form, which is the only
                // case whose upload fields are rewritten below.
                bool isOwnRegForm = (eventInfo.EventType.Value == 0);

                // Payment columns are requested only when payments are enabled both for the portal
                // and for this event. The same combined condition gates the fee formatting and the
                // header's sum.
                DataSet ds = EventsDataDB.GetRegistratedUsersData(articleId, cfArticleId, isOwnRegForm, portalLanraVexNewsSettings.PaymentEnabled && eventInfo.PaymentEnabled);
                if (ds.Tables.Count == 0)
                {
                    context.Response.Write("-1");
                    return;
                }
                if (ds.Tables[0].Rows.Count == 0)
                {
                    context.Response.Write("-1");
                    return;
                }

                var dataController = new NewsDataController(ps, currentUser, portalLanraVexNewsSettings.DaylightSavingTime);
                Article article = dataController.GetArticle(pid, settings, permissions, articleId);
                if (article != null)
                {
                    if (!article.EventArticle)
                    {
                        context.Response.Write("-2"); // not an event article
                        return;
                    }

                    #region cf rules creations
                    if (isOwnRegForm)
                    {

                        // Each listed upload field is matched against every result column. Columns
                        // are normalised to the "_namex" form, so a column "Photo" and a column
                        // "_Photox" both match the field "_Photox".
                        List<string> cfFileFields = EventsDataDB.GetCfUploadFieldColumnInfo(article.ArticleID);
                        if (cfFileFields.Count > 0)
                        {

                            foreach (string file in cfFileFields)
                            {
                                for (int i = 0; i < ds.Tables[0].Columns.Count; i++)
                                {
                                    string fieldName = (ds.Tables[0].Columns[i].ColumnName.StartsWith("_") && ds.Tables[0].Columns[i].ColumnName.EndsWith("x") ? ds.Tables[0].Columns[i].ColumnName : "_" + ds.Tables[0].Columns[i].ColumnName + "x");
                                    if (fieldName == file)
                                    {

                                        foreach (DataRow dr in ds.Tables[0].Rows)
                                        {
                                            if (dr[i] != DBNull.Value)
                                            {
                                                string fieldString = dr[i].ToString();
                                                if (!string.IsNullOrEmpty(fieldString))
                                                {
                                                    fieldString = fieldString.Trim();
                                                    // Only a trimmed value that looks like an XML
                                                    // element and mentions lanraVexupload is parsed.
                                                    // Other values in an upload column are exported
                                                    // unchanged.
                                                    if (fieldString.StartsWith("<") && fieldString.EndsWith(">") && fieldString.Contains("lanraVexupload"))
                                                    {
                                                        try
                                                        {
                                                            // The root's lanraVexupload attribute holds the
                                                            // stored file name. It is replaced with a download
                                                            // URL built from the article ID, the row's ID column
                                                            // and that name.
                                                            XDocument xDoc = XDocument.Parse(dr[i].ToString());
                                                            if (xDoc.Root.Attribute("lanraVexupload") != null)
                                                            {
                                                                dr[i] = GenerateFileUrl(ps, article.ArticleID, Convert.ToInt32(dr["ID"]), xDoc.Root.Attribute("lanraVexupload").Value);
                                                            }
                                                        }
                                                        catch { break; }
                                                    }
                                                }
                                            }

                                        }

                                    }

                                }
                            }
                        }
                    }
                    #endregion

                    // The sum reads IsPaid and numeric Amount values, so it has to run before the
                    // loop below rewrites Amount as text and IsPaid is removed.
                    decimal sum = 0;
                    CultureInfo culture = Thread.CurrentThread.CurrentCulture;

                    if (portalLanraVexNewsSettings.PaymentEnabled && eventInfo.PaymentEnabled)
                    {
                        if (ds.Tables[0].Columns.Contains("Amount"))
                        {
                            // Only rows with IsPaid equal to 1 count. For example, paid amounts of
                            // 10.5 and 4 plus one unpaid 7 give a sum of 14.5.
                            sum = ds.Tables[0].AsEnumerable().Where(a => a.Field<byte?>("IsPaid") == 1).Sum(a => a.Field<decimal>("Amount"));
                        }
                        ds.Tables[0].Columns.Add("RegistrationFee_String", typeof(string));
                        // Money values are rounded to two decimals and formatted with the thread
                        // culture. RegistrationFee_String shows the portal's decoded PaymentDone
                        // text for paid rows and "n/a" otherwise. Rows with a null RegistrationFee
                        // are left unchanged.
                        ds.Tables[0].Select().ToList().ForEach(r =>
                        {

                            if (r["RegistrationFee"] != DBNull.Value)
                            {
                                r["RegistrationFee"] = Math.Round(Convert.ToDecimal(r["RegistrationFee"]), 2).ToString(culture);
                                r["RegistrationFee_Original"] = Math.Round(Convert.ToDecimal(r["RegistrationFee_Original"]), 2).ToString(culture);
                                r["Amount"] = Math.Round(Convert.ToDecimal(r["Amount"]), 2).ToString(culture);
                                r["PaymentAmount"] = Math.Round(Convert.ToDecimal(r["PaymentAmount"]), 2).ToString(culture);
                                r["RegistrationFee_String"] = (Convert.ToByte(r["IsPaid"]) == 1 ? context.Server.HtmlDecode(portalLanraVexNewsSettings.PaymentDone) : "n/a");
                            }
                        });
                        ds.Tables[0].Columns.Remove("IsPaid");
                    }
                    ds.Tables[0].Columns.Add("RegStatus", typeof(string));
                    ds.Tables[0].Select().ToList().ForEach(r =>
                    {
                        // The cast unboxes the value as a byte. A value of another type or a null
                        // throws, and the outer catch logs the exception. Codes 0, 1 and 2 map to
                        // the event's not-registered, registered and assistant texts, and any
                        // other code maps to the waiting-list text.
                        switch ((byte)r["RegStat"])
                        {

                            case 0:
                                r["RegStatus"] = context.Server.HtmlDecode(eventInfo.NotRegisteredString);
                                break;
                            case 1:
                                r["RegStatus"] = context.Server.HtmlDecode(eventInfo.RegisteredString);
                                break;
                            case 2:
                                r["RegStatus"] = context.Server.HtmlDecode(eventInfo.AssistantString);
                                break;
                            default:
                                r["RegStatus"] = context.Server.HtmlDecode(eventInfo.WaitingListString);
                                break;


                        }
                    });
                    // The raw status code and the waiting-list number are dropped once RegStatus
                    // carries the readable text.
                    ds.Tables[0].Columns.Remove("RegStat");
                    ds.Tables[0].Columns.Remove("WaitinListNumber");

                    //check if folder exists
                    if (!Directory.Exists(HttpContext.Current.Server.MapPath(ps.HomeDirectory + "registration-exports/")))
                    {
                        Directory.CreateDirectory(HttpContext.Current.Server.MapPath(ps.HomeDirectory + "registration-exports/"));
                    }

                    //create the file
                    string fileName = ("Article-" + article.ArticleID + (cfArticleId.HasValue ? "-CF-" + cfArticleId : ""));
                    int increment = 1;
                    string extension = ".csv";
                    string absFileName = fileName;
                    string path = HttpContext.Current.Server.MapPath(ps.HomeDirectory + "registration-exports/" + absFileName + extension);
                    // An existing file gets a counter appended directly to the base name. For
                    // example, "Article-12-CF-3.csv" is followed by "Article-12-CF-31.csv" and
                    // then "Article-12-CF-32.csv", so concurrent exports do not overwrite each
                    // other.
                    while (File.Exists(path))
                    {
                        absFileName = fileName + increment.ToString();
                        path = HttpContext.Current.Server.MapPath(ps.HomeDirectory + "registration-exports/" + absFileName + extension);
                        increment++;
                    }
                    fileName = absFileName + extension;

                    // The first line of the file holds the title, the start date and, when
                    // payments apply, the word "Suma" with the paid total rounded to two decimals.
                    WriteDataTableToExcel(ds, path, article.Title + ";" + eventInfo.StartDate + ";" + (portalLanraVexNewsSettings.PaymentEnabled && eventInfo.PaymentEnabled ? "Suma" + "; " + Math.Round(sum, 2).ToString(culture) : ""));

                    //deliver the file
                    FileInfo toDownload = new FileInfo(path);
                    if (toDownload.Exists)
                    {
                        // Clearing the response drops anything already buffered, so only the CSV
                        // bytes follow the headers.
                        context.Response.Clear();
                        // Content-Length is taken from the file on disk, which matches the bytes
                        // written below.
                        context.Response.AddHeader("Content-Length", toDownload.Length.ToString());
                        context.Response.ContentType = "text/csv";
                        try
                        {
                            context.Response.Charset = Encoding.UTF8.EncodingName;
                            context.Response.ContentEncoding = Encoding.UTF8;
                            context.Response.AddHeader("content-disposition", "attachment;filename=" + fileName);
                            // Headers are flushed before the file's bytes are written.
                            // CompleteRequest then ends the pipeline so no further output is
                            // appended.
                            context.Response.Flush();
                            context.Response.BinaryWrite(File.ReadAllBytes(toDownload.FullName));
                            context.ApplicationInstance.CompleteRequest();
                        }
                        catch { }
                        finally
                        {
                            // The file is in a served folder, so it is not left there.
                            toDownload.Delete();
                        }
                    }
                    else
                    {
                        // This plain-text message is sent only when the file written above cannot
                        // be found on disk.
                        context.Response.Write("The file was not found or does not exists");
                    }
                }
                else
                {
                    context.Response.Write("-1"); // no article found
                    return;
                }
            }
            catch (Exception exc)
            {
                DataAccess.LogException(exc, "GetRegistratedUsersExcel error", 1, ps);
            }
        }

        /// <summary>
        /// The page URL is the request's absolute URI with its path and query replaced by "/",
        /// which leaves the scheme and host. A home directory of "/home/0" becomes "home/0/", so
        /// article 12, row 45 and file "a.pdf" give that base followed by
        /// "home/0/lanravex%20upload/12/45/a.pdf".
        /// </summary>
        private string GenerateFileUrl(PortalSettings ps, int articleID, int fldID, string targetName)
        {
            string pageUrl = System.Web.HttpContext.Current.Request.Url.AbsoluteUri.Replace(System.Web.HttpContext.Current.Request.Url.PathAndQuery, "/");

            string serverPath = ps.HomeDirectory.EndsWith("/") ? ps.HomeDirectory : ps.HomeDirectory + "/";
            serverPath = serverPath.StartsWith("/") ? serverPath.Substring(1) : serverPath;

            // The extra slash is added only when the base does not already end with one, so the
            // joined URL never has a doubled separator.
            string finalPath = pageUrl + (pageUrl.EndsWith("/") ? "" : "/") + serverPath + "lanravex%20upload/" + articleID + "/" + fldID + "/" + targetName;

            return finalPath;
        }

        /// <summary>
        /// The file holds the header line, a line containing only "; " and a column-name line,
        /// followed by one line per row. Every cell is followed by "; ", and the final space on
        /// each line is removed, so each line ends with a semicolon. Cells are HTML-decoded before
        /// they are quoted, and the file is written as UTF-8.
        /// </summary>
        private void WriteDataTableToExcel(DataSet ds, string path, string header)
        {
            StringBuilder sb = new StringBuilder();

            // The header line is escaped with XmlSaveString only. This means its own ';'
            // separators are not quoted and it splits into several cells.
            sb.AppendLine(XmlSaveString(header) + "; ");
            sb.AppendLine("; ");
            foreach (DataColumn column in ds.Tables[0].Columns)
            {
                sb.Append(CsvCellString(column.ColumnName));
                sb.Append("; ");
            }
            // Removing one character strips only the trailing space of the last "; " separator.
            sb.Remove(sb.Length - 1, 1);
            sb.AppendLine();

            foreach (DataRow row in ds.Tables[0].Rows)
            {
                foreach (DataColumn column in ds.Tables[0].Columns)
                {
                    sb.Append(CsvCellString(HttpContext.Current.Server.HtmlDecode(row[column].ToString())));
                    sb.Append("; ");
                }
                sb.Remove(sb.Length - 1, 1);
                sb.AppendLine();
            }
            File.WriteAllText(path, sb.ToString(), Encoding.UTF8);
        }

        /// <summary>
        /// Returns an empty string for null input. A value starting with '=', '+', '-', '@', a tab
        /// or a carriage return gets an apostrophe prefix unless it parses as a number in the
        /// current culture. For example, "-5" stays as it is, while "=SUM(A1)" becomes "'=SUM(A1)"
        /// and is not read as a formula.
        /// </summary>
        private static string XmlSaveString(string input)
        {
            if (input == null)
                return "";
            if (input.Length > 0 && "=+-@\t\r".IndexOf(input[0]) >= 0)
            {
                decimal number;
                if (!decimal.TryParse(input, NumberStyles.Number, CultureInfo.CurrentCulture, out number))
                {
                    input = "'" + input;
                }
            }
            // Inner quotes are doubled before the value is wrapped in quotes, so the quoting can
            // be undone when the file is read. For example, 5"x becomes "5""x".
            if (input.Contains("\""))
            {
                input = input.Replace("\"", "\"\"");
            }
            // Only a comma, a quote or a newline triggers wrapping here. Semicolons are handled by
            // CsvCellString.
            if (input.IndexOfAny(new char[] { ',', '\"', '\n' }) >= 0)
            {
                input = "\"" + input + "\"";
            }
            return input;
        }

        /// <summary>
        /// Adds quoting for semicolons and carriage returns, because the semicolon is the file's
        /// separator. A value already wrapped by XmlSaveString is not wrapped again. For example,
        /// "a;b" becomes "\"a;b\"", while "x,y;z" is quoted once.
        /// </summary>
        private static string CsvCellString(string input)
        {
            string value = XmlSaveString(input);
            if (!value.StartsWith("\"") && value.IndexOfAny(new char[] { ';', '\r' }) >= 0)
            {
                value = "\"" + value + "\"";
            }
            return value;
        }


        /// <summary>
        /// Returning false means ASP.NET does not reuse a handler instance for another request.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
}
