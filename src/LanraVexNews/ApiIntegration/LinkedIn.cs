/*
 * Shares a news article on a LinkedIn member profile and then records who posted it.
 * ShareOnLinkeIn runs only when the stored access token contains '|' and the post target is
 * "PROFILE". It splits the token so that the part before the first '|' becomes the person id in
 * the author URN and the next part becomes the bearer token. It cleans the article text, POSTs a
 * hand-built JSON share to the v2 ugcPosts endpoint, reads the member's name and id from /v2/me
 * into Profile, and passes them on for a statistic row. Any exception is logged and swallowed, so
 * callers never see a failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Collections.Specialized;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using Newtonsoft.Json;
using System.Xml.Linq;
using System.Runtime.Serialization.Json;
using System.Web.Script.Serialization;

namespace EvriRen.Modules.LanraVexNews.ApiIntegration
{
    public static class LinkedIn
    {
        #region Classes

        public class Value
        {
            public string id { get; set; }
            public string name { get; set; }
        }

        /// <summary>
        /// Shape of a list of id/name pairs together with a _total count, as in a LinkedIn JSON
        /// listing.
        /// </summary>
        public class CompanyList
        {
            public int _total { get; set; }
            public List<Value> values { get; set; }
        }

        /// <summary>
        /// Filled from the /v2/me response. The JsonProperty attributes only affect Newtonsoft, but
        /// the property names already match the JSON keys for the JavaScriptSerializer used below.
        /// </summary>
        public class Profile
        {
            [JsonProperty("localizedLastName")]
            public string localizedLastName { get; set; }
            [JsonProperty("id")]
            public string id { get; set; }
            [JsonProperty("localizedFirstName")]
            public string localizedFirstName { get; set; }
        }

        #endregion

        public static void ShareOnLinkeIn(SettingsController.NewsModuleSettings newsModuleSettings, SettingsController.NewsPortalSettings newsPortalSettings, Article article, string articleLink, string fullImageURL)
        {
            try
            {

                if (newsModuleSettings.LinkedInAccessToken.Contains("|")
                    && (newsModuleSettings.LinkedInPostToID == "PROFILE"))
                {

                    //ENABLE TLS 1.2 if available
                    try
                    {
                        // This assigns the process-wide protocol setting, so it affects every
                        // later request in the app domain. If the runtime rejects the value, the
                        // share still goes ahead with the existing setting.
                        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    }
                    catch
                    { }

                    // For example, "abc|xyz" gives arr[0]="abc" and arr[1]="xyz". Any segments
                    // after the second are ignored.
                    var arr = newsModuleSettings.LinkedInAccessToken.Split('|');
                    string url = "https://api.linkedin.com/v2/ugcPosts";

                    // The summary becomes the media description and is cut to 250 characters
                    // below. The description is cut to 690 characters and used as the share
                    // commentary.
                    string summary = StringHelpers.RemoveTokensFromArticle(HttpUtility.HtmlDecode(article.Summary));
                    summary = Regex.Replace(summary, @"(<IMG[^>]*>)", String.Empty, RegexOptions.Singleline);
                    summary = StringHelpers.DecodeAndCleanHtml(summary);

                    //grab at least something if summary empty
                    string description = String.Empty;
                    // A null or empty Summary falls back to the full ArticleText, so the
                    // commentary is rarely blank.
                    if (String.IsNullOrEmpty(article.Summary))
                    {
                        description = article.ArticleText;
                    }
                    else
                    {
                        description = article.Summary;
                    }

                    //clean text from html tags/mark up etc.
                    description = StringHelpers.RemoveTokensFromArticle(HttpUtility.HtmlDecode(description));
                    description = Regex.Replace(description, @"(<IMG[^>]*>)", String.Empty, RegexOptions.Singleline);
                    description = StringHelpers.DecodeAndCleanHtml(description);

                    using (WebClient client = new WebClient())
                    {
                        // X-Restli-Protocol-Version 2.0.0 is sent with the JSON content type for
                        // the ugcPosts call.
                        var requestHeaders = new NameValueCollection
                        {
                            { "Content-Type", "application/json; charset=utf-8" },
                            { "x-li-format", "json" },
                            { "X-Restli-Protocol-Version", "2.0.0" }
                        };

                        //https://docs.microsoft.com/de-de/linkedin/shared/references/v2/ugc-post-api
                        string articleMetaData = "{\"author\":\"urn:li:person:" + arr[0] + "\"," +
                                                 "\"lifecycleState\":\"PUBLISHED\"," +
                                                 "\"specificContent\":" +
                                                    "{\"com.linkedin.ugc.ShareContent\":" +
                                                    "{\"shareCommentary\":" +
                                                        "{\"text\":\"" + HttpUtility.JavaScriptStringEncode(StringHelpers.StringCut(description, 690)) + "\"}," +
                                                     "\"shareMediaCategory\":\"ARTICLE\"," +
                                                     "\"media\":" +
                                                        "[{\"status\":\"READY\"," +
                                                        "\"description\":" +
                                                            "{\"text\":\"" + HttpUtility.JavaScriptStringEncode(StringHelpers.StringCut(summary, 250)) + "\"}," +
                                                        "\"originalUrl\":\"" + articleLink + "\"," +
                                                        "\"title\":" +
                                                            "{\"text\":\"" + HttpUtility.JavaScriptStringEncode(article.Title) + "\"}" +
                                                        "}]}}," +
                                                 "\"visibility\":{\"com.linkedin.ugc.MemberNetworkVisibility\":\"PUBLIC\"}}";

                        var postObjectJSONOptions = new JsonSerializerSettings();
                        postObjectJSONOptions.NullValueHandling = NullValueHandling.Ignore;
                        // Text fields are JSON-escaped with JavaScriptStringEncode, but
                        // articleLink is inserted as given, so it must already be valid inside a
                        // JSON string.
                        string json = articleMetaData;

                        client.Headers.Add(requestHeaders);
                        client.Headers[HttpRequestHeader.Authorization] = string.Format("Bearer {0}", arr[1]);
                        client.Encoding = Encoding.UTF8;
                        // A non-success status makes UploadString throw a WebException, which
                        // skips the profile lookup and the statistic.
                        client.UploadString(url, "POST", json);

                        //Make a second request to get the poster name and id
                        //create a new request to LinkedIn passing the URL
                        HttpWebRequest request = (HttpWebRequest)WebRequest.Create("https://api.linkedin.com/v2/me?oauth2_access_token=" + arr[1]);

                        // The profile lookup authenticates with the same token, sent as a query
                        // parameter instead of a header.
                        HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                        string responseString = new StreamReader(response.GetResponseStream()).ReadToEnd();
                        LinkedIn.Profile profile = new JavaScriptSerializer().Deserialize<LinkedIn.Profile>(responseString);

                        // If article.UserID has no value, .Value throws after the share has
                        // already been published, so no statistic is stored. The event flag only
                        // chooses between the two numeric codes passed here.
                        DataAccess.InsertSocialNetworkPostStatistic(article.ArticleID, article.UserID.Value, 4, profile.id, profile.localizedFirstName + " " + profile.localizedLastName, article.EventArticle ? 21 : 15, DateTime.UtcNow);
                    }
                }
            }
            catch (Exception ex)
            {
                // A freshly constructed PortalSettings is passed to the logger rather than the
                // current portal's settings.
                DataAccess.LogException(ex, "LinkedIn API", 1, new DotNetNuke.Entities.Portals.PortalSettings());
            }
        }
    }
}
