/*
 * Answers a document search for the current user with a JSON array. It takes the portal and user
 * from the request's context items, requires integer moduleid, id and contype values and a
 * non-empty term, then turns the term into a space-separated search string for
 * DocumentController.SearchDocumentsByUser. Each result row becomes a three-element array of link,
 * extension and path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EvriRen.Modules.LanraVexNews;
using System.Web;
using System.Data;
using DataAccess = EvriRen.Modules.LanraVexNews.DataAccess;
using System.Web.Script.Serialization;

namespace EvriRen.Modules.LanraVexNews.Documents
{

    public class SearchDocuments : IHttpHandler
    {
        /// <summary>
        /// These fields hold per-request state set in ProcessRequest. IsReusable returns false so
        /// that one instance does not serve two requests and mix these values.
        /// </summary>
        DotNetNuke.Entities.Portals.PortalSettings _PortalSettings = null;
        DotNetNuke.Entities.Users.UserInfo _UserInfo = null;

        public void ProcessRequest(HttpContext context)
        {
            StringBuilder sb = new StringBuilder();

            try
            {
                context.Response.ContentType = "application/json";

                _PortalSettings = context.Items["PortalSettings"] as DotNetNuke.Entities.Portals.PortalSettings;
                // Returning inside the try skips the final Response.Write, so the client gets an
                // empty body with the JSON content type.
                if (_PortalSettings == null) return;

                _UserInfo = context.Items["UserInfo"] as DotNetNuke.Entities.Users.UserInfo;
                if (_UserInfo == null) return;

                int moduleId;
                if (!int.TryParse(context.Request["moduleid"], out moduleId)) return;

                int controlId;
                if (!int.TryParse(context.Request["id"], out controlId)) return;

                int controlType;
                if (!int.TryParse(context.Request["contype"], out controlType)) return;

                string term = context.Request["term"];
                if (string.IsNullOrEmpty(term)) return;

                string val = string.Empty;
                List<string> phrases = new List<string>();
                string phrase = string.Empty;
                // Pulls out each quoted phrase. For the term a "b c" d, the phrase b c is added
                // and the term becomes a  d. Replace drops every copy of that quoted text at once,
                // and an unmatched quote is deleted, which ends the loop.
                while (term.Contains("\""))
                {
                    phrase = term.Substring(term.IndexOf("\"") + 1);
                    if (phrase.Contains("\""))
                    {
                        phrase = phrase.Substring(0, phrase.IndexOf("\""));
                        term = term.Replace("\"" + phrase + "\"", "");
                        phrase = phrase.Trim();
                        if (string.IsNullOrEmpty(phrase) == false)
                        {
                            phrases.Add(phrase.Trim());
                        }
                    }
                    else
                    {
                        term = term.Replace("\"", "");
                    }
                }


                if (phrases.Count > 0)
                {
                    foreach (string p in phrases)
                    {
                        // Phrases come first, then single words, each preceded by a space, so the
                        // example yields " b c a d" with the phrase's inner space kept.
                        val = val + " " + p;
                    }
                }
                string[] terms = term.Split(" ".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                if (terms.Length > 0)
                {
                    foreach (string t in terms)
                    {
                        val = val + " " + t;
                    }
                }

                // This is empty only when the term held nothing but quotes and spaces.
                if (string.IsNullOrEmpty(val)) return;

                DataSet ds = DocumentController.SearchDocumentsByUser(_UserInfo.UserID, _PortalSettings.PortalId, val);

                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                {
                    sb.Append("[");
                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        // JavaScriptSerializer quotes and escapes each string, so every row is
                        // written as a JSON array. The comma after the last row is removed once
                        // the loop ends.
                        sb.Append("[" + new JavaScriptSerializer().Serialize("<a href=\"" + dr["Path"].ToString() + "\">" + dr["FileName"].ToString() + dr["Extension"].ToString() + "</a>") + "," +
                            new JavaScriptSerializer().Serialize(dr["Extension"].ToString()) + "," + new JavaScriptSerializer().Serialize(dr["Path"].ToString()) + "],");
                    }
                    sb.Remove(sb.Length - 1, 1);
                    sb.Append("]");
                }
            }
            catch (Exception exc)
            {
                // On an error the exception is logged and whatever sb holds is still written,
                // which is empty unless the failure came while rows were being appended.
                DataAccess.LogException(exc, "Search Documents", 1, _PortalSettings);
            }

            context.Response.Write(sb.ToString());
        }

        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
}
