/*
 * Scheduled job that takes the queue of articles waiting to be shared and posts each one to
 * Facebook, Twitter, the DNN journal or LinkedIn, then clears the queue entries. For each queued
 * row it loads portal and module settings and the article, and picks the tab that links should
 * open in. It checks that the article's author still exists and may post, validates Facebook and
 * Twitter access, and builds the absolute article and image URLs. It then sets a simulated
 * HttpContext, dispatches on the row's SocialNetworkType to the matching API class or journal
 * controller, and clears the context again. When a row finishes, its social group entries and temp
 * post entry are removed; an exception escaping any row ends the run and marks it failed.
 */
using System;
using System.Data;

using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Users;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Services.Scheduling;
using DotNetNuke.Services.FileSystem;
using DotNetNuke.Services.Exceptions;

using Newtonsoft.Json;

using Facebook;
using TweetSharp;

namespace EvriRen.Modules.LanraVexNews.Scheduler
{
    /// <summary>
    /// DNN scheduler job. DoWork marks the history item given to the constructor as succeeded or
    /// failed and writes its log note to it.
    /// </summary>
    public sealed class PostToSocialNetworks : SchedulerClient
    {
        /// <summary>
        /// CTor
        /// </summary>
        /// <param name="scheduleHistoryItem">Dnn ScheduleHistoryItem class</param> 
        public PostToSocialNetworks(ScheduleHistoryItem scheduleHistoryItem)
        {
            // Stored on the base class property, so DoWork and Errored report on this run.
            ScheduleHistoryItem = scheduleHistoryItem;
        }

        #region methods

        /// <summary>
        /// Joins the site root and a link returned by the link manager without doubling the slash
        /// between them. For example, a root ending in "/" and the relative part "/news/a" give the
        /// root followed by "news/a".
        /// </summary>
        private static string CombineUrl(string baseUrl, string relativeUrl)
        {
            // Contains is case-sensitive and matches "http" anywhere in the string, not only at
            // the start.
            if (relativeUrl.Contains("http")) // this shouldnt never happen but we check just in case
                return relativeUrl;
            else
            {
                // When only one side has the slash, or neither does, the two strings are
                // concatenated unchanged.
                if (baseUrl.EndsWith("/") && relativeUrl.StartsWith("/"))
                    return baseUrl + relativeUrl.Remove(0, 1);
                else
                    return baseUrl + relativeUrl;
            }
        }

        #endregion

        /// <summary>
        /// Executes scheduled work
        /// </summary>
        public override void DoWork()
        {
            // The whole run sits in one try, so an exception from any row stops the loop and the
            // remaining rows stay queued for a later run.
            try
            {
                // get list of articles to post to social networks
                DataSet ds = DataAccess.GetSocialNetworkArticlesToPost();

                // Each row names one article and one network to post to, read from the PortalID,
                // ArticleID, ModuleID, SocialNetworkType, PostToUser and PostToGroup columns.
                foreach (DataRow article in ds.Tables[0].Rows)
                {
                    // Convert.ToInt32 throws on a DBNull column, which ends the run through the
                    // outer catch.
                    int portalID = Convert.ToInt32(article["PortalID"]);
                    int articleID = Convert.ToInt32(article["ArticleID"]);
                    int moduleID = Convert.ToInt32(article["ModuleID"]);

                    // get dnn objects
                    PortalSettings portalSettings = new PortalSettings(portalID);
                    // Settings are loaded fresh for each row, so clearing an enable flag below
                    // affects only the current row's posting.
                    SettingsController sc = new SettingsController();
                    SettingsController.NewsPortalSettings portalNewsSettings = sc.GetPortalSettings(portalID);
                    // Module settings are derived from the portal settings object.
                    // portalNewsSettings is also kept for the Twitter consumer key and secret and
                    // for the LinkedIn call.
                    SettingsController.NewsModuleSettings newsSettings = sc.GetModuleSettings(portalNewsSettings, moduleID);
                    Article thisArticle = NewsDataController.GetArticle(articleID, portalID, portalSettings);

                    // Stays 0 if neither OpenInTab nor the module yields a tab.
                    int tabId = 0;
                    // An OpenInTab of "-1" also contains a "-", so it is excluded first and falls
                    // through to the module's tab.
                    if (newsSettings.OpenInTab != "-1" && newsSettings.OpenInTab.Contains("-"))
                    {
                        // OpenInTab must look like "<tabId>-<something>", e.g. "56-402" gives tab
                        // 56. A value with no "-" uses the module's own tab instead.
                        tabId = Convert.ToInt32(newsSettings.OpenInTab.Substring(0, newsSettings.OpenInTab.IndexOf("-")));
                    }
                    else
                    {
                        // Fallback to the tab the module sits on. If GetModule returns null, tabId
                        // stays 0.
                        ModuleController moduleController = new ModuleController();
                        ModuleInfo module = moduleController.GetModule(moduleID);
                        if (module != null)
                            tabId = module.TabID;
                    }

                    // UserID is nullable. An article with no author goes to the final else, which
                    // only clears its social groups.
                    if (thisArticle.UserID != null)
                    {
                        UserInfo currentUser = UserController.GetUserById(portalID, Convert.ToInt32(thisArticle.UserID));
                        // Permissions are fetched only for an existing user, so permissions is
                        // null exactly when currentUser is null.
                        PermissionsController.Permissions permissions = currentUser != null ? new PermissionsController().GetPermissions(portalSettings, currentUser, newsSettings) : null;

                        // The null check comes first, so permissions is never read while null.
                        // Superusers skip the PostToSocialNetwork permission check.
                        if (currentUser != null && (currentUser.IsSuperUser || permissions.PostToSocialNetwork))
                        {
                            // validate facebook access
                            if (newsSettings.EnableFacebook)
                            {
                                // Builds a client from the module's Facebook access token. An
                                // OAuth exception is logged under LanraVexNewsFacebookAuthError
                                // and clears EnableFacebook, so the Facebook case below skips
                                // posting for this row.
                                try
                                {
                                    // The client instance is not used afterwards; only whether
                                    // construction throws matters here.
                                    FacebookClient fbClient = new FacebookClient(newsSettings.FacebookAccessToken);
                                }
                                catch (FacebookOAuthException ex)
                                {
                                    // if we get an auth error then dont post to facebook for any articles for this portal
                                    DataAccess.LogException(ex, "LanraVexNewsFacebookAuthError", 1, portalSettings);
                                    newsSettings.EnableFacebook = false;
                                }
                            }
                            // validate twitter access
                            if (newsSettings.EnableTwitter)
                            {
                                try
                                {
                                    // Authenticates with the portal-wide consumer key and secret
                                    // plus the module's access token and secret. Any exception at
                                    // all clears EnableTwitter, without logging.
                                    TwitterService service = new TwitterService(new TwitterClientInfo());
                                    service.AuthenticateWith(portalNewsSettings.TwitterConsumerKey, portalNewsSettings.TwitterConsumerSecret, newsSettings.TwitterAccessToken, newsSettings.TwitterAccessSecret);
                                }
                                catch
                                {
                                    newsSettings.EnableTwitter = false;
                                }
                            }

                            // portal alias
                            Uri siteUriObj = new Uri("http://" + portalSettings.DefaultPortalAlias);

                            // image
                            string articleImage = "";
                            // When the article has no image, the image URL stays empty and that
                            // empty string is passed to the posting calls.
                            if (!string.IsNullOrEmpty(thisArticle.ArticleImage))
                            {
                                // Built from the site root's AbsoluteUri, the portal HomeDirectory
                                // without its leading slash, "/LanraVexNews/", the article id and
                                // the image file name. For example, HomeDirectory "/Portals/0",
                                // ArticleID 15 and image "a.jpg" give the root followed by
                                // "Portals/0/LanraVexNews/15/a.jpg".
                                articleImage = siteUriObj.AbsoluteUri + (portalSettings.HomeDirectory.StartsWith("/") ? portalSettings.HomeDirectory.Remove(0, 1) : portalSettings.HomeDirectory) + "/LanraVexNews/" + thisArticle.ArticleID + "/" + thisArticle.ArticleImage;
                            }

                            // Set just before the switch and cleared right after it, so the
                            // simulated context is present only while links are built and posts
                            // are sent.
                            SchedulerHttpContext.setHttpContextWithSimulatedRequest();

                            // A SocialNetworkType value matching none of the four cases posts
                            // nothing, but the row is still cleaned up below.
                            switch (Convert.ToInt32(article["SocialNetworkType"]))
                            {
                                // The Facebook and Twitter cases build the link the same way and
                                // differ only in the network type passed and the API called.
                                case (int)SocialNetworkType.Facebook:
                                    if (newsSettings.EnableFacebook)
                                    {
                                        // create link
                                        string filterName = string.Empty;
                                        // PostToUser wins over PostToGroup. With PostToUser 1,
                                        // PostToGroup 7 and author 42 the filter is
                                        // "LANRAVEX-USER-42"; with PostToUser 0 and PostToGroup 7
                                        // it is "LANRAVEX-USERGROUP-7"; with both 0 it stays
                                        // empty.
                                        if (Convert.ToInt32(article["PostToUser"]) != 0 || Convert.ToInt32(article["PostToGroup"]) != 0)
                                        {
                                            if (Convert.ToInt32(article["PostToUser"]) != 0)
                                                filterName = "LANRAVEX-USER-" + thisArticle.UserID;
                                            else if (Convert.ToInt32(article["PostToGroup"]) != 0)
                                                filterName = "LANRAVEX-USERGROUP-" + article["PostToGroup"].ToString();
                                        }

                                        // The link manager returns a link that CombineUrl then
                                        // turns into an absolute URL on the portal's default
                                        // alias.
                                        string n_url = GarleRioLinkManager.CreateSocialArticleLink(portalSettings,
                                                                                                      thisArticle,
                                                                                                      Convert.ToInt32(article["PostToGroup"]),
                                                                                                      SocialNetworkType.Facebook,
                                                                                                      filterName,
                                                                                                      moduleID,
                                                                                                      tabId,
                                                                                                      portalID,
                                                                                                      newsSettings.ModuleToOpenFacebookDetails,
                                                                                                      newsSettings.ModuleToOpenTwitterDetails,
                                                                                                      newsSettings.ModuleToOpenLinkedInDetails,
                                                                                                      newsSettings.ModuleToOpenGroupActivity,
                                                                                                      newsSettings.ModuleToOpenUserActivity,
                                                                                                      newsSettings.OpenInTab);
                                        n_url = CombineUrl(siteUriObj.AbsoluteUri, n_url);

                                        // call static function in api class
                                        EvriRen.Modules.LanraVexNews.ApiIntegration.FacebookApi.PostOnFacebook(newsSettings, thisArticle, n_url, articleImage);
                                    }

                                    break;
                                // Same link building as Facebook, with Twitter as the network
                                // type. The post also receives the portal settings, which hold the
                                // consumer credentials.
                                case (int)SocialNetworkType.Twitter:
                                    if (newsSettings.EnableTwitter)
                                    {
                                        // create link
                                        string filterName = string.Empty;
                                        if (Convert.ToInt32(article["PostToUser"]) != 0 || Convert.ToInt32(article["PostToGroup"]) != 0)
                                        {
                                            if (Convert.ToInt32(article["PostToUser"]) != 0)
                                                filterName = "LANRAVEX-USER-" + thisArticle.UserID;
                                            else if (Convert.ToInt32(article["PostToGroup"]) != 0)
                                                filterName = "LANRAVEX-USERGROUP-" + article["PostToGroup"].ToString();
                                        }

                                        string n_url = GarleRioLinkManager.CreateSocialArticleLink(portalSettings,
                                                                                                      thisArticle,
                                                                                                      Convert.ToInt32(article["PostToGroup"]),
                                                                                                      SocialNetworkType.Twitter,
                                                                                                      filterName,
                                                                                                      moduleID,
                                                                                                      tabId,
                                                                                                      portalID,
                                                                                                      newsSettings.ModuleToOpenFacebookDetails,
                                                                                                      newsSettings.ModuleToOpenTwitterDetails,
                                                                                                      newsSettings.ModuleToOpenLinkedInDetails,
                                                                                                      newsSettings.ModuleToOpenGroupActivity,
                                                                                                      newsSettings.ModuleToOpenUserActivity,
                                                                                                      newsSettings.OpenInTab);
                                        n_url = CombineUrl(siteUriObj.AbsoluteUri, n_url);

                                        // call static function in api class
                                        EvriRen.Modules.LanraVexNews.ApiIntegration.TwitterApi.PostOnTwitter(portalSettings, portalNewsSettings, newsSettings, thisArticle, n_url, articleImage);
                                    }
                                    break;
                                // Picks the link type from PostToGroup. A group id builds a
                                // GroupActivity link and posts to that group; otherwise a
                                // UserActivity link with group 0 posts for the author. Both use an
                                // empty filter name and the current UTC time, and pass the link as
                                // returned, without CombineUrl.
                                case (int)SocialNetworkType.Journal:
                                    if (newsSettings.EnableJournal)
                                    {
                                        if (Convert.ToInt32(article["PostToGroup"]) != 0)
                                        {
                                            EDSJournalController.PostToJournal(portalSettings,
                                                                               newsSettings,
                                                                               portalID,
                                                                               tabId,
                                                                               DateTime.UtcNow,
                                                                               GarleRioLinkManager.CreateSocialArticleLink(portalSettings,
                                                                                                                              thisArticle,
                                                                                                                              Convert.ToInt32(article["PostToGroup"]),
                                                                                                                              SocialNetworkType.GroupActivity,
                                                                                                                              "",
                                                                                                                              moduleID,
                                                                                                                              tabId,
                                                                                                                              portalID,
                                                                                                                              newsSettings.ModuleToOpenFacebookDetails,
                                                                                                                              newsSettings.ModuleToOpenTwitterDetails,
                                                                                                                              newsSettings.ModuleToOpenLinkedInDetails,
                                                                                                                              newsSettings.ModuleToOpenGroupActivity,
                                                                                                                              newsSettings.ModuleToOpenUserActivity,
                                                                                                                              newsSettings.OpenInTab),
                                                                               Convert.ToInt32(article["PostToGroup"]),
                                                                               thisArticle,
                                                                               currentUser);
                                        }
                                        else
                                        {
                                            EDSJournalController.PostToJournal(portalSettings,
                                                                               newsSettings,
                                                                               portalID,
                                                                               tabId,
                                                                               DateTime.UtcNow,
                                                                               GarleRioLinkManager.CreateSocialArticleLink(portalSettings,
                                                                                                                              thisArticle,
                                                                                                                              0,
                                                                                                                              SocialNetworkType.UserActivity,
                                                                                                                              "",
                                                                                                                              moduleID,
                                                                                                                              tabId,
                                                                                                                              portalID,
                                                                                                                              newsSettings.ModuleToOpenFacebookDetails,
                                                                                                                              newsSettings.ModuleToOpenTwitterDetails,
                                                                                                                              newsSettings.ModuleToOpenLinkedInDetails,
                                                                                                                              newsSettings.ModuleToOpenGroupActivity,
                                                                                                                              newsSettings.ModuleToOpenUserActivity,
                                                                                                                              newsSettings.OpenInTab),
                                                                               0,
                                                                               thisArticle,
                                                                               currentUser);
                                        }
                                    }
                                    break;
                                // Unlike the three cases above, this case tests no enable flag
                                // here. It builds its filter and link the same way as Facebook and
                                // Twitter.
                                case (int)SocialNetworkType.LinkedIn:
                                    // create link
                                    string filterName2 = string.Empty;
                                    if (Convert.ToInt32(article["PostToUser"]) != 0 || Convert.ToInt32(article["PostToGroup"]) != 0)
                                    {
                                        if (Convert.ToInt32(article["PostToUser"]) != 0)
                                            filterName2 = "LANRAVEX-USER-" + thisArticle.UserID;
                                        else if (Convert.ToInt32(article["PostToGroup"]) != 0)
                                            filterName2 = "LANRAVEX-USERGROUP-" + article["PostToGroup"].ToString();
                                    }

                                    string n_url2 = GarleRioLinkManager.CreateSocialArticleLink(portalSettings,
                                                                                                  thisArticle,
                                                                                                  Convert.ToInt32(article["PostToGroup"]),
                                                                                                  SocialNetworkType.LinkedIn,
                                                                                                  filterName2,
                                                                                                  moduleID,
                                                                                                  tabId,
                                                                                                  portalID,
                                                                                                  newsSettings.ModuleToOpenFacebookDetails,
                                                                                                  newsSettings.ModuleToOpenTwitterDetails,
                                                                                                  newsSettings.ModuleToOpenLinkedInDetails,
                                                                                                  newsSettings.ModuleToOpenGroupActivity,
                                                                                                  newsSettings.ModuleToOpenUserActivity,
                                                                                                  newsSettings.OpenInTab);
                                    // Made absolute with CombineUrl, like the Facebook and Twitter
                                    // links.
                                    n_url2 = CombineUrl(siteUriObj.AbsoluteUri, n_url2);

                                    // call static function in api class
                                    EvriRen.Modules.LanraVexNews.ApiIntegration.LinkedIn.ShareOnLinkeIn(newsSettings, portalNewsSettings, thisArticle, n_url2, articleImage);
                                    break;
                            }
                            // Clears the simulated context so the next row does not start with it.
                            System.Web.HttpContext.Current = null;

                            try
                            {
                                // Removal errors are swallowed so that the temp post entry below
                                // is still removed for this article.
                                DataAccess.RemoveAllnewsSocialGroupsByArticleID(articleID);
                            }
                            catch
                            {

                            }
                        }
                        else
                        {
                            // The author no longer exists or lacks permission to post, so the
                            // queued groups are discarded instead of being kept for retry.
                            try
                            {
                                // Nothing is posted for this row; removal errors are swallowed as
                                // after posting.
                                DataAccess.RemoveAllnewsSocialGroupsByArticleID(articleID);
                            }
                            catch
                            {

                            }
                        }
                    }
                    else // cant post author doesnt exist anymore
                    {
                        try
                        {
                            // Same swallowed removal; the temp post entry below is still cleared.
                            DataAccess.RemoveAllnewsSocialGroupsByArticleID(articleID);
                        }
                        catch
                        {

                        }
                    }

                    // update article so date posted to social networks is now
                    DataAccess.RemoveSocialNetworkPostTemp(articleID);
                }

                // Reached only when every row finished without an exception escaping.
                ScheduleHistoryItem.Succeeded = true;
            }
            catch (Exception ex)
            {
                // Logs through DNN's exception service, then records the failure on the history
                // item.
                Exceptions.LogException(ex);

                ScheduleHistoryItem.Succeeded = false;
                // The log note joins the exception's text, data, source, inner exception, stack
                // trace and message with "<br />" separators.
                ScheduleHistoryItem.AddLogNote("failed performing LanraVexNews social media schedule." + "<br />" +
                ex.ToString() + "<br />" +
                ex.Data.ToString() + "<br />" +
                ex.Source.ToString() + "<br />" +
                ex.InnerException + "<br />" +
                ex.StackTrace.ToString() + "<br />" +
                ex.Message.ToString());
                // The base class's Errored receives the exception by reference after the history
                // item is updated.
                Errored(ref ex);
            }
        }
    }
}
