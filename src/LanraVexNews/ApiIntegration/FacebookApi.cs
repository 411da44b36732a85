/*
 * Posts an article to Facebook through the Facebook SDK client and records a social post statistic
 * once the post has gone out. The stored FacebookPostToIDAndToken setting picks the path. The
 * value "0" sends a link post to the account's own feed using FacebookAccessToken, with a caption,
 * a trimmed summary and an optional picture. Any other value supplies a target ID and its token,
 * and only the name parameter is sent to that target's feed.
 */
using System;
using System.Collections.Generic;
using System.Web;
using DotNetNuke.Services.Scheduling;
using Facebook;

namespace EvriRen.Modules.LanraVexNews.ApiIntegration {
    public static class FacebookApi {
        public static void PostOnFacebook(SettingsController.NewsModuleSettings newsModuleSettings, Article openedArticle, string articleLink, string imageUrl)
        {
            //Allow newer secrity protocol on this thread to communicate with FB
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12;


            string postToFacebookToken = "";
            string facebookpostToTypeAndID = "";

            //set up the params for status post
            var parameters = new Dictionary<string, object>();
            parameters.Add("name", articleLink);

            if (newsModuleSettings.FacebookPostToIDAndToken != "0")
            {
                // Example: "123456:tokenABC" gives target "123456" and token "tokenABC", so the
                // post goes to me/123456/feed; parts after the second are ignored, and a value
                // with no colon leaves both variables as initialised above.
                var typeAndIDandToken = newsModuleSettings.FacebookPostToIDAndToken.Split(':');
                if (typeAndIDandToken.Length > 1)
                {
                    facebookpostToTypeAndID = typeAndIDandToken[0];
                    postToFacebookToken = typeAndIDandToken[1];
                }
            }
            else
            {
                postToFacebookToken = newsModuleSettings.FacebookAccessToken;
                facebookpostToTypeAndID = "0";

                //set up the rest of the params for link post
                parameters.Add("link", articleLink);
                parameters.Add("caption", openedArticle.Title);
                // The summary is HTML-decoded and stripped of article tokens, then passed to
                // StringCut with a limit of 200 before being sent as the description.
                parameters.Add("description", StringHelpers.StringCut(StringHelpers.RemoveTokensFromArticle(HttpUtility.HtmlDecode(openedArticle.Summary)), 200));
                if (!string.IsNullOrEmpty(imageUrl))
                {
                    parameters.Add("picture", imageUrl);
                }
            }

            try
            {
                var fb = new FacebookClient(postToFacebookToken);
                string postType = string.Empty;
                if (facebookpostToTypeAndID == "0")
                {
                    // The post is sent synchronously, so a failed post reaches the catch below
                    // before the statistic is recorded.
                    fb.Post("me/feed", parameters);
                    postType = "LINK";
                }
                else
                {
                    fb.Post("me/" + facebookpostToTypeAndID + "/feed", parameters);
                    postType = "STATUS";
                }

                // A failure to record the statistic is swallowed here, so a post that already went
                // out is not logged as a failed post by the outer catch.
                try
                {
                    DataAccess.InsertSocialNetworkPostStatistic(openedArticle.ArticleID, openedArticle.UserID, 1,
                                                                facebookpostToTypeAndID, postType,
                                                                openedArticle.EventArticle ? (int)ContentDataType.event_utcstarttime : (int)ContentDataType.publishondate, DateTime.UtcNow);
                }
                catch { }
            }
            catch (Exception fbEx)
            {
                // A failed post is logged here and not passed up to the caller.
                DataAccess.LogException(fbEx, "FacebookAPI.PostOnFacebook", 1, new DotNetNuke.Entities.Portals.PortalSettings());
            }
        }
    }
}
