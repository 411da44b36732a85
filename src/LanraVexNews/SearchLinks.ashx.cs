/*
 * HTTP handler that returns a JSON array of links matching a search string for the user and portal
 * found in the request's context items. Quoted phrases are pulled from the "s" parameter, the
 * remainder is split on commas, and every piece is joined with spaces and passed to
 * NewsLinksDB.SearchIncludeLinksByUser. Each result row gets a link chosen by its LinkType: a
 * custom URL, a page URL from NavigateURL, or an article URL built from the row's XmlParams using
 * the "w" and "h" sizes. Any exception is logged, and whatever JSON had been built, possibly
 * nothing, is written.
 */
using System;
using System.Collections;
using System.Web;
using System.Xml;
using System.Web.Script.Serialization;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using DotNetNuke.Entities.Host;
using DotNetNuke.Common;
using System.Text;
using System.Data;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Tabs;
using System.Xml.Linq;
using System.Linq;

namespace EvriRen.Modules.LanraVexNews {
    public class SearchLinks : IHttpHandler
    {
        /// <summary>
        /// Per-request state set in ProcessRequest; this is why IsReusable must stay false.
        /// </summary>
        private PortalSettings _portalSettings;

        private UserInfo _user;
        public void ProcessRequest(HttpContext context)
        {
            StringBuilder json = new StringBuilder();
            try
            {
                // Set first, so early returns and failures still answer with a JSON content type,
                // even when the body is empty.
                context.Response.ContentType = "application/json";
                _portalSettings = (PortalSettings)context.Items["PortalSettings"];
                // Returning inside the try skips the final Response.Write, so the client gets an
                // empty body.
                if (_portalSettings == null) return;

                _user = (UserInfo)context.Items["UserInfo"];
                if (_user == null) return;

                // Convert.ToInt32 yields 0 for a missing parameter and throws FormatException for
                // non-numeric text, which the outer catch logs.
                int imageWidth = Convert.ToInt32(context.Request["w"]);
                int imageHeight = Convert.ToInt32(context.Request["h"]);
                int maximumNumberOfLinks = Convert.ToInt32(context.Request["l"]);

                string searchText = context.Request["s"];
                if (!string.IsNullOrEmpty(searchText))
                {
                    // pobierz wszystkie frazy w cudzyłowie
                    string keywords = string.Empty;
                    ArrayList frazy = new ArrayList();
                    string szukanyCiag = string.Empty;
                    // Each pass removes one quoted phrase. Example: a,"b c",d yields the phrase "b
                    // c" and leaves a,,d.
                    while (searchText.Contains("\""))
                    {
                        szukanyCiag = searchText.Substring(searchText.IndexOf("\"") + 1);
                        if (szukanyCiag.Contains("\""))
                        {
                            szukanyCiag = szukanyCiag.Substring(0, szukanyCiag.IndexOf("\""));
                            // Replace removes every copy of this quoted phrase, so a repeated
                            // phrase is collected once.
                            searchText = searchText.Replace("\"" + szukanyCiag + "\"", "");
                            szukanyCiag = szukanyCiag.Trim();
                            if (!string.IsNullOrEmpty(szukanyCiag))
                            {
                                frazy.Add(szukanyCiag.Trim());
                            }
                        }
                        else
                        {
                            // An unmatched quote makes all remaining quotes disappear, which ends
                            // the loop.
                            searchText = searchText.Replace("\"", "");
                        }
                    }

                    if (frazy.Count > 0)
                    {
                        foreach (string frazka in frazy)
                        {
                            keywords = keywords + " " + frazka;
                        }
                    }

                    // dodaj dodatkowe parametry jesli zostaly zadane
                    string[] words = searchText.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                    // Only commas separate words; spaces are kept, so a b,c gives "a b" and "c",
                    // while doubled commas leave no empty entries.
                    if (words.Length > 0)
                    {
                        foreach (string word in words)
                        {
                            keywords = keywords + " " + word;
                        }
                    }

                    // Keywords always start with a space. Continuing the example, the phrase then
                    // the words give " b c a d".
                    if (!string.IsNullOrEmpty(keywords))
                    {
                        DataSet ds = NewsLinksDB.SearchIncludeLinksByUser(_user.UserID, _portalSettings.PortalId, keywords);
                        if (ds.Tables.Count > 0)
                        {
                            if (ds.Tables[0].Rows.Count > 0)
                            {
                                json.Append("[");
                                foreach (DataRow dr in ds.Tables[0].Rows)
                                {
                                    string link = string.Empty;
                                    // Unboxing through byte requires the column to hold a byte;
                                    // any other stored type throws InvalidCastException.
                                    LinkType type = (LinkType)(byte)dr["LinkType"];
                                    switch (type)
                                    {
                                        case LinkType.CustomLink:
                                            link = dr["Url"] + " (" + dr["Target"];
                                            break;
                                        case LinkType.Page:
                                            link = Globals.NavigateURL(Convert.ToInt32(dr["TabID"]));
                                            break;
                                        case LinkType.NewsArticle:
                                            // Malformed XML, a missing "Old" node or a missing
                                            // attribute leaves link empty, but the row is still
                                            // emitted.
                                            try
                                            {
                                                if (!string.IsNullOrEmpty(dr["XmlParams"].ToString()))
                                                {
                                                    XmlDocument xDoc2 = new XmlDocument();
                                                    xDoc2.LoadXml(dr["XmlParams"].ToString());
                                                    XmlNode nav2 = xDoc2.DocumentElement;
                                                    // Only a child element named "Old" directly under
                                                    // the root is read.
                                                    XmlNode nArt2 = nav2.SelectSingleNode("Old");
                                                    if (nArt2 != null)
                                                    {
                                                        link = GarleRioLinkManager.CreateArticleLink(Host.UseFriendlyUrls, _portalSettings.PortalId, dr["ModuleId"].ToString(), null, nArt2.Attributes["Key"].Value, nArt2.Attributes["NewsContainerTabPath"].Value, nArt2.Attributes["NewsContainerTabName"].Value, nArt2.Attributes["NewsSeoName"].Value, imageWidth, imageHeight, "", "");
                                                    }
                                                }
                                            }
                                            catch { }
                                            break;
                                    }
                                    // Each row becomes a three-element array: the serialized
                                    // text-object string, then the serialized Url and Name. The
                                    // display text falls back to link when Name is empty, and
                                    // every entry ends with a comma.
                                    json.Append("[" + new JavaScriptSerializer().Serialize(@"{""text"": """ + (string.IsNullOrEmpty(dr["Name"].ToString()) ? link : dr["Name"].ToString()) + @""",
                                    ""type"": ""0"",
                                    ""id"": ""0"",
                                    ""li_attr"": { ""Url"": """ + link + @""", ""Exact_url"": """ + dr["Url"].ToString() + @""" }
                                }") + "," + new JavaScriptSerializer().Serialize(dr["Url"].ToString()) + "," + new JavaScriptSerializer().Serialize(dr["Name"].ToString()) + "],");
                                }
                                // Drops the trailing comma. This runs only when at least one row
                                // was appended, so the builder is never empty here.
                                json.Remove(json.Length - 1, 1);
                                json.Append("]");

                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // After logging, execution falls through and writes any partial JSON built before
                // the failure.
                DataAccess.LogException(ex, "SearchLinkProcess", 1, this._portalSettings);
            }
            context.Response.Write(json.ToString());
        }
        /// <summary>
        /// False makes ASP.NET create a new handler per request, which keeps the instance fields
        /// from being shared between concurrent requests.
        /// </summary>
        public bool IsReusable
        {
            get { return false; }
        }
    }
}
