/*
 * Routes comment, like and journal-post actions for news articles into the DNN journal service.
 * The four comment and like helpers each look up a method by name on the internal journal
 * controller first, then on the public one, and invoke it by reflection on whichever has it; if
 * neither has it, the call does nothing. PostToJournal builds a journal item from an article and
 * the combined module settings, resolves one security set from the article's stored social
 * security entries, saves the item through the public journal controller and then records a
 * statistic row.
 */
using System;
using System.Collections.Generic;

using System.Linq;
using System.Web;
using DotNetNuke.Framework;
using DotNetNuke.Services.Journal;
using DotNetNuke.Entities.Portals;
using System.Web.UI;
using DotNetNuke.Entities.Users;

namespace EvriRen.Modules.LanraVexNews
{
    public static class EDSJournalController
    {
        public static void SaveComment(CommentInfo ci)
        {
            // The public controller is consulted only when the internal one has no SaveComment, so
            // at most one of the two is invoked per call.
            if (ServiceLocator<DotNetNuke.Services.Journal.Internal.IInternalJournalController, DotNetNuke.Services.Journal.Internal.InternalJournalController>.Instance.HasMethod("SaveComment"))
            {
                // Exceptions raised inside the invoked method reach the caller wrapped in a
                // TargetInvocationException, since the call goes through MethodInfo.Invoke.
                ServiceLocator<DotNetNuke.Services.Journal.Internal.IInternalJournalController, DotNetNuke.Services.Journal.Internal.InternalJournalController>.Instance.GetType().GetMethod("SaveComment").Invoke(ServiceLocator<DotNetNuke.Services.Journal.Internal.IInternalJournalController, DotNetNuke.Services.Journal.Internal.InternalJournalController>.Instance, new object[] { ci });
            }
            else
            {
                if (ServiceLocator<DotNetNuke.Services.Journal.IJournalController, DotNetNuke.Services.Journal.JournalController>.Instance.HasMethod("SaveComment"))
                {
                    ServiceLocator<DotNetNuke.Services.Journal.IJournalController, DotNetNuke.Services.Journal.JournalController>.Instance.GetType().GetMethod("SaveComment").Invoke(ServiceLocator<DotNetNuke.Services.Journal.IJournalController, DotNetNuke.Services.Journal.JournalController>.Instance, new object[] { ci });
                }
            }
        }

        public static CommentInfo GetComment(int commentId)
        {
            // Starting from a new empty CommentInfo means the caller gets a blank object, not
            // null, when neither controller exposes GetComment.
            CommentInfo ci = new CommentInfo();
            if (ServiceLocator<DotNetNuke.Services.Journal.Internal.IInternalJournalController, DotNetNuke.Services.Journal.Internal.InternalJournalController>.Instance.HasMethod("GetComment"))
            {
                // The reflection result is cast directly, so a null return from the invoked method
                // makes ci null.
                ci = (CommentInfo)ServiceLocator<DotNetNuke.Services.Journal.Internal.IInternalJournalController, DotNetNuke.Services.Journal.Internal.InternalJournalController>.Instance.GetType().GetMethod("GetComment").Invoke(ServiceLocator<DotNetNuke.Services.Journal.Internal.IInternalJournalController, DotNetNuke.Services.Journal.Internal.InternalJournalController>.Instance, new object[] { commentId });
            }
            else
            {
                if (ServiceLocator<DotNetNuke.Services.Journal.IJournalController, DotNetNuke.Services.Journal.JournalController>.Instance.HasMethod("GetComment"))
                {
                    ci = (CommentInfo)ServiceLocator<DotNetNuke.Services.Journal.IJournalController, DotNetNuke.Services.Journal.JournalController>.Instance.GetType().GetMethod("GetComment").Invoke(ServiceLocator<DotNetNuke.Services.Journal.IJournalController, DotNetNuke.Services.Journal.JournalController>.Instance, new object[] { commentId });
                }
            }
            return ci;
        }

        public static void LikeJournalItem(int journalId, int userID, string displayName)
        {
            // The argument array order journalId, userID, displayName must match the target
            // method's parameters, otherwise Invoke throws.
            if (ServiceLocator<DotNetNuke.Services.Journal.Internal.IInternalJournalController, DotNetNuke.Services.Journal.Internal.InternalJournalController>.Instance.HasMethod("LikeJournalItem"))
            {
                ServiceLocator<DotNetNuke.Services.Journal.Internal.IInternalJournalController, DotNetNuke.Services.Journal.Internal.InternalJournalController>.Instance.GetType().GetMethod("LikeJournalItem").Invoke(ServiceLocator<DotNetNuke.Services.Journal.Internal.IInternalJournalController, DotNetNuke.Services.Journal.Internal.InternalJournalController>.Instance, new object[] { journalId, userID, displayName });
            }
            else
            {
                if (ServiceLocator<DotNetNuke.Services.Journal.IJournalController, DotNetNuke.Services.Journal.JournalController>.Instance.HasMethod("LikeJournalItem"))
                {
                    ServiceLocator<DotNetNuke.Services.Journal.IJournalController, DotNetNuke.Services.Journal.JournalController>.Instance.GetType().GetMethod("LikeJournalItem").Invoke(ServiceLocator<DotNetNuke.Services.Journal.IJournalController, DotNetNuke.Services.Journal.JournalController>.Instance, new object[] { journalId, userID, displayName });
                }
            }
        }

        public static void DeleteComment(int journalId, int commentId)
        {
            // Same internal-then-public lookup as the other helpers, passing the journal id before
            // the comment id.
            if (ServiceLocator<DotNetNuke.Services.Journal.Internal.IInternalJournalController, DotNetNuke.Services.Journal.Internal.InternalJournalController>.Instance.HasMethod("DeleteComment"))
            {
                ServiceLocator<DotNetNuke.Services.Journal.Internal.IInternalJournalController, DotNetNuke.Services.Journal.Internal.InternalJournalController>.Instance.GetType().GetMethod("DeleteComment").Invoke(ServiceLocator<DotNetNuke.Services.Journal.Internal.IInternalJournalController, DotNetNuke.Services.Journal.Internal.InternalJournalController>.Instance, new object[] { journalId, commentId });
            }
            else
            {
                if (ServiceLocator<DotNetNuke.Services.Journal.IJournalController, DotNetNuke.Services.Journal.JournalController>.Instance.HasMethod("DeleteComment"))
                {
                    ServiceLocator<DotNetNuke.Services.Journal.IJournalController, DotNetNuke.Services.Journal.JournalController>.Instance.GetType().GetMethod("DeleteComment").Invoke(ServiceLocator<DotNetNuke.Services.Journal.IJournalController, DotNetNuke.Services.Journal.JournalController>.Instance, new object[] { journalId, commentId });
                }
            }
        }

        public static void PostToJournal(PortalSettings PortalSettings, SettingsController.NewsModuleSettings CombinedNewsSettings, int PortalId, int TabId, DateTime PostDateTime, string ArticleLink, int SocialGroupID, Article article, UserInfo tempUser)
        {
            // Without an author id nothing is posted and no statistic is written.
            if (article.UserID == null)
            {
                return;
            }
            // Any exception while building, saving or recording is caught and discarded, so the
            // caller gets no signal that the post failed.
            try
            {
                JournalItem ji = new JournalItem();
                ji.PortalId = PortalId;
                // Both the profile and the acting user are the article's author.
                ji.ProfileId = article.UserID.Value;
                ji.UserId = article.UserID.Value;
                ji.ContentItemId = article.ArticleID;
                ji.Title = article.Title;
                // Zero means no group, and SocialGroupId keeps its default.
                if (SocialGroupID != 0)
                {
                    ji.SocialGroupId = SocialGroupID;
                }
                ItemData JournalData = new ItemData();
                JournalData.Title = article.Title;
                JournalData.Url = ArticleLink;
                // The literal prefix is joined to the title with no separator, so the title
                // "Spring" gives "LanraVexNewsSpring".
                JournalData.Description = "LanraVexNews" + article.Title;
                ji.ItemData = JournalData;
                ji.ItemData.Url = ArticleLink;
                ji.DateCreated = DateTime.Now;
                // Summary and Body are built in parallel, each enabled setting appending the same
                // fragment to both in fixed order: title, subtitle, image, summary.
                if (CombinedNewsSettings.PostTitleToJournal)
                {
                    ji.Summary = ji.Summary + "<h2 class=\'edsnews_news_title\'>" + article.Title + "</h2>";
                    ji.Body = ji.Body + "<h2 class=\'edsnews_news_title\'>" + article.Title + "</h2>";
                }
                if (CombinedNewsSettings.PostSubtitleToJournal)
                {
                    ji.Summary = ji.Summary + "<h6 class=\'edsnews_news_subtitle\'>" + article.SubTitle + "</h6>";
                    ji.Body = ji.Body + "<h6 class=\'edsnews_news_subtitle\'>" + article.SubTitle + "</h6>";
                }
                // The image is added only when its file name is longer than three characters. The
                // path is HomeDirectory, "/", ArticleID, "/", file name, so article 42 with
                // "a.jpg" gives HomeDirectory followed by "/42/a.jpg".
                if (CombinedNewsSettings.PostImageToJournal && article.ArticleImage.Length > 3)
                {
                    ji.Summary = ji.Summary + "<img src=\'" + PortalSettings.HomeDirectory + "/" + article.ArticleID + "/" + article.ArticleImage + "\' />";
                    ji.Body = ji.Body + "<img src=\'" + PortalSettings.HomeDirectory + "/" + article.ArticleID + "/" + article.ArticleImage + "\' />";
                }
                if (CombinedNewsSettings.PostSummaryToJournal)
                {
                    // Tokens are stripped first and then the whole fragment is HTML-decoded, so
                    // entity-encoded markup stored in the summary becomes real tags in the journal
                    // text.
                    ji.Summary += HttpUtility.HtmlDecode("<h6 class=\'edsnews_news_subtitle\'>" + StringHelpers.RemoveTokensFromArticle(article.Summary) + "</h6>");
                    ji.Body += HttpUtility.HtmlDecode("<h6 class=\'edsnews_news_subtitle\'>" + StringHelpers.RemoveTokensFromArticle(article.Summary) + "</h6>");
                }
                // The same 21 or 15 choice, depending on EventArticle, is passed again as the type
                // to the statistic below.
                ji.JournalTypeId = (article.EventArticle == true ? 21 : 15);

                List<string> sslist = DataAccess.GetnewsSocialSecurityByArticle(article.ArticleID);
                string sstype = string.Empty;

                if (sslist.Count > 0)
                {
                    // Each entry adds the first keyword it contains. FriendsOfFriends is tested
                    // before Friends because any entry containing it also contains Friends.
                    // Entries matching no keyword add nothing.
                    foreach (string sss in sslist)
                    {
                        if (sss.Contains("Standard"))
                        {
                            sstype = sstype + "Standard";
                        }
                        else if (sss.Contains("Everyone"))
                        {
                            sstype = sstype + "Everyone";
                        }
                        else if (sss.Contains("FriendsOfFriends"))
                        {
                            sstype = sstype + "FriendsOfFriends";
                        }
                        else if (sss.Contains("Friends"))
                        {
                            sstype = sstype + "Friends";
                        }
                    }

                    // The concatenation is collapsed to one value by priority Standard, Everyone,
                    // FriendsOfFriends, Friends. For example, entries "Friends" and "Everyone"
                    // give "FriendsEveryone", which resolves to Everyone. Entries
                    // "FriendsOfFriends" and "Friends" give "FriendsOfFriendsFriends", which
                    // resolves to FriendsOfFriends.
                    if (sstype.Contains("Standard"))
                    {
                        sstype = "Standard";
                    }
                    else if (sstype.Contains("Everyone"))
                    {
                        sstype = "Everyone";
                    }
                    else if (sstype.Contains("FriendsOfFriends"))
                    {
                        sstype = "FriendsOfFriends";
                    }
                    else if (sstype.Contains("Friends"))
                    {
                        sstype = "Friends";
                    }
                    else
                    {
                        // Entries exist, but none contains a known keyword.
                        sstype = "Standard";
                    }
                }
                else
                {
                    // An article with no stored security entries is posted as Standard.
                    sstype = "Standard";
                }

                ji.SecuritySet = sstype;

                // The save calls the public journal controller directly rather than through the
                // reflection lookup, passing the tab the item belongs to.
                DotNetNuke.Framework.ServiceLocator<DotNetNuke.Services.Journal.IJournalController, DotNetNuke.Services.Journal.JournalController>.Instance.SaveJournalItem(ji, TabId);

                // This runs after the save, so an exception here leaves the journal item saved
                // without its statistic row. The resolved security set and the same journal type
                // id are recorded alongside the poster's user name and the post time.
                DataAccess.InsertSocialNetworkPostStatistic(article.ArticleID, article.UserID, 3, sstype, tempUser.Username, (article.EventArticle == true ? 21 : 15), PostDateTime);
            }
            catch
            {
            }
        }
    }
}
