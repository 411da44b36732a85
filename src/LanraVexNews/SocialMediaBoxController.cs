/*
 * Builds the browser call `$SMB.run({...});` that sets up one media item (image, video or mp3)
 * with optional download, email, title, description, thumbnail, comments, rating, sharing,
 * uploader and like data. Which blocks appear depends on the public `smbMainSettings` and
 * `smbPermissions` objects, so callers fill those before generating. `loadSettingsAndPermissions`
 * must run before `GenerateItemScript`, because it fills the like-message texts and the email
 * markup the script embeds. The user list and both relationship lists are per-instance caches
 * shared by every `GenerateItemScript` call, so one controller reused for many items looks each
 * user or pair up only once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI.WebControls;
using DotNetNuke.Framework;
using DotNetNuke.Entities.Users;
using System.Web.Security;
using DotNetNuke.Entities.Users.Social;
using DotNetNuke.Services.Journal;
using DotNetNuke.Services.Localization;
using DotNetNuke.Common;

using System.Xml;
using DotNetNuke.Entities.Portals;

using System.Text;
using EvriRen.Modules.LanraVexNews.FrameworkHelpers;
using Newtonsoft.Json;

namespace EvriRen.Modules.LanraVexNews
{
    /// <summary>
    /// Holds one rendering context: URL bases, locale, settings, permissions and lookup caches.
    /// Instance state carries over between item scripts, so one instance should serve one page and
    /// one visitor context.
    /// </summary>
    public class SocialMediaBoxController
    {
        /// <summary>
        /// Culture code added as the `language` query parameter to the comments, rating, follow and
        /// like URLs. When it is empty, that parameter is left out.
        /// </summary>
        public string localeCode = string.Empty;
        /// <summary>
        /// Receives the comma-separated `'SMBMsgN':'text'` pairs from LoadScriptLocalizedString,
        /// without surrounding braces.
        /// </summary>
        public string localizedValues = string.Empty;
        /// <summary>
        /// Message fragments used by smbCreateLikeMesage. They are already JavaScript-escaped when
        /// loaded by LoadLikeMessageLocalization. They are replaced by loadSettingsAndPermissions.
        /// </summary>
        public LikeMessageLocalization likelocalization = new LikeMessageLocalization();

        /// <summary>
        /// Cache of users already loaded in this instance, shared by the uploader, visitor and
        /// liked-user lookups. It only grows, so a user fetched for one item is reused for later
        /// items.
        /// </summary>
        private List<UserInfo> users = new List<UserInfo>();
        /// <summary>
        /// Cache of friend-relationship lookups, keyed by the visitor and uploader user ids of each
        /// entry. A null result is stored too, so a missing relationship is not queried again.
        /// </summary>
        private List<FriendRelatios> friendRel = new List<FriendRelatios>();
        /// <summary>
        /// Same cache pattern as friendRel, but for following relationships.
        /// </summary>
        private List<FriendRelatios> followerReel = new List<FriendRelatios>();
        private UserController MyUserController = new UserController();
      
        /// <summary>
        /// Prefix for every generated comments, rating, follow and like URL; the `?g=...` query
        /// string is appended directly to it.
        /// </summary>
        private string _baseUrl = string.Empty;
        /// <summary>
        /// Email box markup. LoadScriptLocalizedString fills it only if ShowEmailLink is true at
        /// that moment; otherwise it stays empty and the email block embeds an empty string.
        /// </summary>
        private string _emailResourceHtml = string.Empty;
        /// <summary>
        /// Prefix joined to the item resource to form the share image URL for images.
        /// </summary>
        private string baseDomainUrl = string.Empty;
        /// <summary>
        /// Stores the two URL bases as given; neither is checked or normalised, so any trailing
        /// slash must already match what the query strings expect.
        /// </summary>
        public SocialMediaBoxController(string initialBaseUrl, string initbaseDomainUrl)
        {
            _baseUrl = initialBaseUrl;
            baseDomainUrl = initbaseDomainUrl;
        }

        /// <summary>
        /// Display switches read on each GenerateItemScript call: email, title, description,
        /// thumbnails, sharing, uploader info and the AvatarProvider choice.
        /// </summary>
        public SmbSettings smbMainSettings = new SmbSettings();
        /// <summary>
        /// Permission switches read on each GenerateItemScript call: download, comments, rating
        /// display and the rate link.
        /// </summary>
        public UserPremissionClass smbPermissions = new UserPremissionClass();

        public string pageURL = string.Empty;
        /// <summary>
        /// Picks the like sentence from the number of other users who liked the item, plus whether
        /// the visitor liked it. The count is expected to exclude the visitor; GenerateItemScript
        /// subtracts the visitor before calling. Example: three likes in total including the
        /// visitor gives userLikes 2 and true, which yields Youand + "2" +
        /// Otherpeoplelikedthisitem. Two likes from others alone gives "2" + Peoplelikedthisitem.
        /// </summary>
        public static string smbCreateLikeMesage(int userLikes, bool isLikedbyCurrentUser, LikeMessageLocalization likelocalization)
        {
            // The starting value is replaced in every branch below; it only matters if the
            // branches are changed.
            string likeMessage = likelocalization.Nobodylikedthisitem;
            if (userLikes == 0)
            {
                if (isLikedbyCurrentUser)
                {
                    likeMessage = likelocalization.Youlikedthisitem;
                }
                else
                {
                    likeMessage = likelocalization.Nobodylikedthisitem;
                }
            }
            else if (userLikes == 1)
            {
                if (isLikedbyCurrentUser)
                {

                    likeMessage = likelocalization.Youandoneotherperson;
                }
                else
                {
                    likeMessage = likelocalization.Onepersonlikedthisitem;
                }
            }
            else
            {
                if (isLikedbyCurrentUser)
                {
                    // The number is placed between two localized fragments, so those fragments
                    // must carry their own spacing.
                    likeMessage = likelocalization.Youand + userLikes.ToString() + likelocalization.Otherpeoplelikedthisitem;
                }
                else
                {
                    likeMessage = userLikes.ToString() + likelocalization.Peoplelikedthisitem;
                }
            }
            return likeMessage;
        }

        /// <summary>
        /// Shortcut for the JavaScript-literal form: bare keys and single-quoted, escaped string
        /// values.
        /// </summary>
        public string GenerateItemScript(SmbItemInitOptions initOptions)
        {
            return GenerateItemScript(initOptions, false);
        }

        /// <summary>
        /// Builds the whole call by appending each property with a trailing comma, then trimming
        /// the final comma before closing. Every block added here must keep that pattern: end with
        /// a comma, or close an object with "},". When jsonFormated is true, keys are wrapped in
        /// double quotes and strings go through Json.NET. Otherwise keys stay bare and strings
        /// become single-quoted escaped JavaScript.
        /// </summary>
        public string GenerateItemScript(SmbItemInitOptions initOptions, bool jsonFormated)
        {
            // Empty in literal mode, a double quote in JSON mode. Every key, and the type value,
            // is wrapped in it.
            var json_qoutes = "";
            var itemResourceJS = string.Empty;
            var itemDownladUrlJs = string.Empty;

            if (jsonFormated)
            {
                json_qoutes = @"""";
                itemResourceJS = JsonConvert.SerializeObject(initOptions.itemResource);
                // The share image URL is the domain base joined directly to the resource path
                // before serialising.
                itemDownladUrlJs = JsonConvert.SerializeObject(baseDomainUrl + initOptions.itemResource);
            }
            else
            {
                itemResourceJS = "'" + StringHelpers.EscapeJavaScriptString(initOptions.itemResource) + "'";
                itemDownladUrlJs = "'" + StringHelpers.EscapeJavaScriptString(baseDomainUrl + initOptions.itemResource) + "'";
            }

            // mediaID and type are always written and end with a comma. This guarantees at least
            // one trailing comma for the final trim on return.
            var scriptResults = "$SMB.run({"
                        + json_qoutes + "mediaID" + json_qoutes + ":" + initOptions.mediaID + ","
                        + json_qoutes + "type" + json_qoutes + ":" + json_qoutes + initOptions.type + json_qoutes + ",";


            // Only the "image", "video" and "mp3" types add a media block; any other type value
            // leaves it out.
            if (initOptions.type == "image")
            {
                scriptResults += json_qoutes + "url" + json_qoutes + ":" + itemResourceJS + ","; ;
            }
            else if (initOptions.type =="video")
            {
                // Only these four video types produce a video block; any other videoType adds
                // nothing for the video itself.
                switch (initOptions.videoType)
                {
                    case "youtube":
                    case "vimeo":
                    case "daily":
                    case "vdo":
                        scriptResults += json_qoutes + "video" + json_qoutes + ":{"
                          + json_qoutes + "inputVideoType" + json_qoutes + ":" + json_qoutes + initOptions.videoType + json_qoutes + ","
                          + json_qoutes + "url" + json_qoutes + ":" + itemResourceJS + ","
                          + json_qoutes + "width" + json_qoutes + ":" + initOptions.mWidth + ","
                          + json_qoutes + "height" + json_qoutes + ":" + initOptions.mHeight + "},";

                        break;
                }
            }
            else if(initOptions.type == "mp3")
            {
                scriptResults += json_qoutes + "mp3" + json_qoutes + ":{" + json_qoutes + "url" + json_qoutes + ":" + itemResourceJS + "},";
            }

            // A download link needs both the permission and a non-empty downloadUrl.
            if (smbPermissions.AllowToDownload && !string.IsNullOrEmpty(initOptions.downloadUrl))
            {
                scriptResults += json_qoutes + "downloadURL" + json_qoutes + ":" +
                                 (jsonFormated ? JsonConvert.SerializeObject(initOptions.downloadUrl) : "'" + StringHelpers.EscapeJavaScriptString(initOptions.downloadUrl) + "'") +
                                 ",";
            }

            if (smbMainSettings.ShowEmailLink)
            {
                // The email title joins the fixed sentence and mediaBackURL directly, with no
                // separator.
                scriptResults += "" + json_qoutes + "email" + json_qoutes + ":{" + json_qoutes + "emailURL" + json_qoutes + ":" +
                                 (jsonFormated ? JsonConvert.SerializeObject(_emailResourceHtml) : "'" + StringHelpers.EscapeJavaScriptString(_emailResourceHtml) + "'") +
                                 ","+json_qoutes + "emailTitle" + json_qoutes + ":" +
                              (jsonFormated ? JsonConvert.SerializeObject("You must be logged in to send email." + initOptions.mediaBackURL) : "'" + StringHelpers.EscapeJavaScriptString("You must be logged in to send email." + initOptions.mediaBackURL) + "'") +
                                 "},";
            }

            if (smbMainSettings.ShowTitle)
            {
                scriptResults += "" + json_qoutes + "title" + json_qoutes + ":" +
                                 (jsonFormated ? JsonConvert.SerializeObject(initOptions.title) : "'" + StringHelpers.EscapeJavaScriptString(initOptions.title) + "'") +
                                 ",";
            }

            if (smbMainSettings.ShowDescription)
            {
                scriptResults += "" + json_qoutes + "description" + json_qoutes + ":" +
                                 (jsonFormated ? JsonConvert.SerializeObject(initOptions.description) : "'" + StringHelpers.EscapeJavaScriptString(initOptions.description) + "'") +
                                 ",";
            }

            if (smbMainSettings.ShowThumbnails)
            {
                scriptResults += "" + json_qoutes + "thumbURL" + json_qoutes + ":{" + json_qoutes + "url" + json_qoutes + ":" +
                                 (jsonFormated ? JsonConvert.SerializeObject(initOptions.thumbnailPath) : "'" + StringHelpers.EscapeJavaScriptString(initOptions.thumbnailPath) + "'") +
                                 "},";
            }

            // Builds the comments URL. Only backurl is URL-encoded; the other values are inserted
            // as they are. Example: _baseUrl "h.ashx", portal 0, article 5, module 7, empty
            // locale, no journal id, media 12, tab 3 gives
            // "h.ashx?g=comments&portalID=0&articleID=5&moduleID=7&mediakeyid=12&noskin=1&tabid=3&backurl=..."
            // and then journalmoduleid only if it has a value.
            if (smbPermissions.ShowComments)
            {
                // A journal id switches the item key to readmore plus journalKeyID; otherwise
                // mediakeyid is used.
                var backUrlComment = _baseUrl +
                                "?g=comments&portalID=" + initOptions.portalID + "&articleID=" + initOptions.articleID + "&moduleID=" + initOptions.moduleID + (string.IsNullOrEmpty(localeCode) ? "" : "&language=" + localeCode) + (initOptions.journaID.HasValue ? ("&readmore=true&journalKeyID=" + initOptions.journaID) : ("&mediakeyid=" + initOptions.mediaID)) + "&noskin=1&tabid=" + initOptions.tabID +
                                "&backurl=" + HttpUtility.UrlEncode(initOptions.mediaBackURL) +
                                (initOptions.journalModuleId.HasValue ? ("&journalmoduleid=" + initOptions.journalModuleId) : "");

                scriptResults += "" + json_qoutes + "comments" + json_qoutes + ":{" + json_qoutes + "commentsURL" + json_qoutes + ":" +
                                 (jsonFormated ? JsonConvert.SerializeObject(backUrlComment) : "'" + StringHelpers.EscapeJavaScriptString(backUrlComment) + "'") +
                                 "},";
            }

            // The ratingStar object is written whenever ratings are shown. rateUrl is added inside
            // it only when the user may rate, so a read-only viewer still gets the value and the
            // rated flag.
            if (smbPermissions.ShowRating)
            {
                scriptResults += "" + json_qoutes + "ratingStar" + json_qoutes + ":{";
                var backUrlRating = _baseUrl +
                                "?g=rating&portalID=" + initOptions.portalID + "&articleID=" + initOptions.articleID + "&moduleID=" + initOptions.moduleID + (string.IsNullOrEmpty(localeCode) ? "" : "&language=" + localeCode) + "&mediakeyid=" + initOptions.mediaID;
                if (smbPermissions.AllowToRate)
                {
                    scriptResults += "" + json_qoutes + "rateUrl" + json_qoutes + ":" +
                                   (jsonFormated ? JsonConvert.SerializeObject(backUrlRating) : "'" + StringHelpers.EscapeJavaScriptString(backUrlRating) + "'") +
                                   ",";
                }
                // These values are concatenated with their default string conversion and no
                // quoting.
                scriptResults += "" + json_qoutes + "ratingValue" + json_qoutes + ":" + initOptions.ratingValue + "," +
                       "" + json_qoutes + "isUserRated" + json_qoutes + ":" + initOptions.isRatedByCurrentUser + "},";

            }


            // shareIMGURL is added only for images, using the domain-based URL built at the top.
            if (smbMainSettings.ShowSocialSharing)
            {
                scriptResults += "" + json_qoutes + "share" + json_qoutes + ":{" + json_qoutes + "pageURL" + json_qoutes + ":" +
                                (jsonFormated ? JsonConvert.SerializeObject(initOptions.mediaBackURL) : "'" + StringHelpers.EscapeJavaScriptString(initOptions.mediaBackURL) + "'") +
                                (initOptions.type == "image" ? "," + json_qoutes + "shareIMGURL" + json_qoutes + ":" + itemDownladUrlJs : "") +
                                "},";
            }
            // The uploader block needs the setting on and a real uploader id; -1 skips it
            // entirely. If the user lookup returns null, the block is skipped too.
            if (smbMainSettings.ShowUploaderInfo && initOptions.userIDUploader != -1)
            {
                var myUploader = new UserInfo();
                // Checks the instance cache first; only a miss goes to the user store, and a found
                // user is cached for later calls.
                var usrIdx = users.FindIndex(x => x.UserID == initOptions.userIDUploader);
                if (usrIdx != -1)
                    myUploader = users[usrIdx];
                else
                {
                    myUploader = MyUserController.GetUser(initOptions.portalID, initOptions.userIDUploader);
                    if (myUploader != null)
                    {
                        users.Add(myUploader);
                    }
                }
                if (myUploader != null)
                {
                    var profilePicture = "";
                    // AvatarProvider 1 builds a Gravatar URL from the MD5 hash of the trimmed
                    // email, lower-cased. AvatarProvider 2 uses the profile picture handler at
                    // width 40. Any other value leaves the picture empty.
                    if (smbMainSettings.AvatarProvider == 1)
                    {

                        var stringForHashing = FormsAuthentication.HashPasswordForStoringInConfigFile(myUploader.Email.Trim(), "MD5");
                        profilePicture = string.Format("http://www.gravatar.com/avatar/{0}", stringForHashing.Trim().ToLower());
                    }
                    else if (smbMainSettings.AvatarProvider == 2)
                    {
                        profilePicture = ProfilePictureHandler.GetProfilePictureHandler() + "?uid=" + myUploader.UserID + "&width=40";
                    }

                    // avatarSrc is left out when AvatarProvider is 0. The upload date uses
                    // ToShortDateString, so its format follows the server's current culture. Every
                    // field ends with a comma, which the trim after the owner and relationship
                    // fields relies on.
                    scriptResults += "" + json_qoutes + "uploaderInfo" + json_qoutes + ":{" +
                            "" + json_qoutes + "uploaderID" + json_qoutes + ":" + initOptions.userIDUploader + "," +
                        (smbMainSettings.AvatarProvider == 0 ? "" : "" + json_qoutes + "avatarSrc" + json_qoutes + ":" +
                                                              (jsonFormated ? JsonConvert.SerializeObject(profilePicture) : "'" + StringHelpers.EscapeJavaScriptString(profilePicture) + "'") +
                                                              ",") +
                            "" + json_qoutes + "name" + json_qoutes + ":" + (jsonFormated ? JsonConvert.SerializeObject(myUploader.DisplayName) : "'" + StringHelpers.EscapeJavaScriptString(myUploader.DisplayName) + "'") + "," +
                        "" + json_qoutes + "uploaderDate" + json_qoutes + ":" + (jsonFormated ? JsonConvert.SerializeObject(initOptions.DateUploaded.ToShortDateString()) : "'" + StringHelpers.EscapeJavaScriptString(initOptions.DateUploaded.ToShortDateString()) + "'") + "," +
                            "" + json_qoutes + "profileLNK" + json_qoutes + ":" + (jsonFormated ? JsonConvert.SerializeObject(Globals.UserProfileURL(myUploader.UserID)) : "'" + StringHelpers.EscapeJavaScriptString(Globals.UserProfileURL(myUploader.UserID)) + "'") + ",";
                    // Comparing ids marks the uploader viewing their own item. In that case the
                    // friend and follow fields are not written.
                    if (initOptions.userIDUploader == initOptions.userIDVisitor)
                    {
                        scriptResults += json_qoutes + "isOwner" + json_qoutes + ":true,";
                    }
                    else
                    {
                        scriptResults += json_qoutes + "isOwner" + json_qoutes + ":false,";
                        // An anonymous visitor (id -1) gets only isOwner:false; the relationship
                        // and follow data below are produced only for a signed-in visitor who is
                        // not the uploader.
                        if (initOptions.userIDVisitor != -1)
                        {
                            // The freshly built placeholder stays in place when no cached user
                            // matches. The UserID -1 check below then sends that case to the user
                            // store.
                            var myVisitor = new UserInfo();
                            foreach (var usr in users)
                            {
                                if (usr.UserID == initOptions.userIDVisitor)
                                {
                                    myVisitor = usr;
                                    break;
                                }
                            }
                            if (myVisitor.UserID == -1)
                            {
                                myVisitor = this.MyUserController.GetUser(initOptions.portalID, initOptions.userIDVisitor);
                                users.Add(myVisitor);
                            }


                            var myFreindRelatios = default(UserRelationship);
                            var bRelationDeclared = false;

                            // Looks for a cached lookup for this exact visitor and uploader pair
                            // before asking the relationship service.
                            foreach (var rel in friendRel)
                            {
                                if (rel.userIDVisitor == myVisitor.UserID && rel.userIDUploader == myUploader.UserID)
                                {
                                    myFreindRelatios = rel.usersRaltionShip;
                                    bRelationDeclared = true;
                                    break;
                                }
                            }
                            if (!bRelationDeclared)
                            {
                                // The friend lookup passes the uploader first and the visitor
                                // second; the following lookup further down passes them the other
                                // way round.
                                myFreindRelatios = DotNetNuke.Framework.ServiceLocator<DotNetNuke.Entities.Users.Social.IRelationshipController, DotNetNuke.Entities.Users.Social.RelationshipController>.Instance.GetFriendRelationship(myUploader, myVisitor);

                                var frRel = new FriendRelatios();
                                frRel.userIDUploader = myUploader.UserID;
                                frRel.userIDVisitor = myVisitor.UserID;
                                frRel.usersRaltionShip = myFreindRelatios;
                                friendRel.Add(frRel);
                            }


                            // A relationship counts only if it is non-null, has RelationshipId 1
                            // and has the given status. Anything else, including null or another
                            // relationship id, falls to isFriend:false.
                            if (myFreindRelatios != null  && myFreindRelatios.RelationshipId == 1 && myFreindRelatios.Status == RelationshipStatus.Accepted)// accepted friend
                            {
                                scriptResults += json_qoutes + "isFriend" + json_qoutes + ":true,";
                            }
                            else if (myFreindRelatios != null && myFreindRelatios.RelationshipId == 1 && myFreindRelatios.Status == RelationshipStatus.Pending)
                            {
                                // Which flag is written depends on which side owns the pending
                                // relationship: requsetedFriend or askYouFriendRequest.
                                if (myFreindRelatios.UserId == myVisitor.UserID)
                                {// this user i.e. visitor was the one who sent the request to upldoder
                                    scriptResults += json_qoutes + "isFriend" + json_qoutes + ":false,"
                                    + json_qoutes + "requsetedFriend" + json_qoutes + ":true,";

                                }
                                else// this user i.e. visitor was the one who got the request from uploader
                                {
                                    scriptResults += json_qoutes + "isFriend" + json_qoutes + ":false,"
                                    + json_qoutes + "askYouFriendRequest" + json_qoutes + ":true,";
                                }

                            }
                            else
                            {
                                scriptResults += json_qoutes + "isFriend" + json_qoutes + ":false,";
                            }



                            var myFollowerRelatios = default(UserRelationship);
                            var bRelationDecfollowRequestlared = false;

                            foreach (var rel in followerReel)
                            {
                                if (rel.userIDVisitor == myVisitor.UserID && rel.userIDUploader == myUploader.UserID)
                                {
                                    myFollowerRelatios = rel.usersRaltionShip;
                                    bRelationDecfollowRequestlared = true;
                                    break;
                                }
                            }
                            if (!bRelationDecfollowRequestlared)
                            {
                                // get if this visitor is following the uploader
                                myFollowerRelatios = DotNetNuke.Framework.ServiceLocator<DotNetNuke.Entities.Users.Social.IRelationshipController, DotNetNuke.Entities.Users.Social.RelationshipController>.Instance.GetFollowingRelationship(myVisitor, myUploader);

                                var frRel = new FriendRelatios();
                                frRel.userIDUploader = myUploader.UserID;
                                frRel.userIDVisitor = myVisitor.UserID;
                                frRel.usersRaltionShip = myFollowerRelatios;
                                followerReel.Add(frRel);
                            }

                            // Only RelationshipId 2 with Accepted status counts as followed; a
                            // null or pending relationship writes false.
                            if (myFollowerRelatios != null && myFollowerRelatios.RelationshipId == 2 && myFollowerRelatios.Status == RelationshipStatus.Accepted)//accepted follower
                            {
                                scriptResults += json_qoutes + "followed" + json_qoutes + ":true,";

                            }
                            else
                            {
                                scriptResults += json_qoutes + "followed" + json_qoutes + ":false,";

                            }

                            // The follow URL reuses the comments endpoint and identifies the
                            // person to follow by the uploader id in `uid`.
                            var followUrl = _baseUrl +
                                "?g=comments&portalID=" + initOptions.portalID + "&articleID=" + initOptions.articleID + "&moduleID=" + initOptions.moduleID + (string.IsNullOrEmpty(localeCode) ? "" : "&language=" + localeCode) + "&uid=" + initOptions.userIDUploader;
                            scriptResults += json_qoutes + "followURL" + json_qoutes + ":" +
                                             (jsonFormated
                                                 ? JsonConvert.SerializeObject(followUrl)
                                                 : "'" + StringHelpers.EscapeJavaScriptString(followUrl) + "'") +
                                             ",";
                        }
                    }
                    // Drops the comma left by the last uploader field and closes the uploaderInfo
                    // object with its own trailing comma.
                    scriptResults = scriptResults.Substring(0, scriptResults.Length - 1) + "},";
                }
            }

            // The like data comes only from a journal entry; items without a journal id get no
            // likes block.
            if (initOptions.journaID != null)
            {
                var returnJournal = new JournalItem();
                // The journal item is fetched by portal, uploader id and journal id. A null result
                // or one without XML leaves the count at 0 and the visitor flag false, which gives
                // the "nobody liked" message.
                returnJournal = DotNetNuke.Framework.ServiceLocator<DotNetNuke.Services.Journal.IJournalController,
                    DotNetNuke.Services.Journal.JournalController>.Instance.GetJournalItem(initOptions.portalID, initOptions.userIDUploader, (int)initOptions.journaID);

                var bVisitorLikedBefore = false;
                var totalLikesBySomeone = 0;
                var myLikedIDArr = new List<int>();

                if (returnJournal != null && returnJournal.JournalXML != null)
                {
                    // Each likeUserID child of the root element holds a user id in its Value
                    // attribute. A missing attribute or a non-numeric value throws in the
                    // conversion below.
                    var likeNodes = returnJournal.JournalXML.DocumentElement.SelectNodes("likeUserID");
                    if (likeNodes != null)
                    {
                        totalLikesBySomeone = likeNodes.Count;
                        foreach (XmlNode xn in likeNodes)
                        {
                            var userIDLiked = Convert.ToInt32(xn.Attributes["Value"].Value.ToString());
                            // The visitor's own like is counted out and kept off the list, so the
                            // count matches what smbCreateLikeMesage expects. Example: likes from
                            // 4, 7 and visitor 9 give a count of 2, the list [4, 7] and a true
                            // flag.
                            if (userIDLiked == initOptions.userIDVisitor)
                            {
                                bVisitorLikedBefore = true;
                                returnJournal.CurrentUserLikes = true;
                                totalLikesBySomeone--;//because we will skip this id and show json the rset
                            }
                            else
                            {
                                myLikedIDArr.Add(Convert.ToInt32(xn.Attributes["Value"].Value));
                            }
                        }
                    }
                }

                var likemsg = "";
                likemsg = smbCreateLikeMesage(totalLikesBySomeone, bVisitorLikedBefore, likelocalization);


                // The key named likeURL carries the localized like sentence, not a link. The link
                // goes in likeLink further down.
                scriptResults += "" + json_qoutes + "likes" + json_qoutes + ":{" +
                     "" + json_qoutes + "likeURL" + json_qoutes + ":" + (jsonFormated ? JsonConvert.SerializeObject(likemsg) : "'" + StringHelpers.EscapeJavaScriptString(likemsg) + "'") + "," +
                      "" + json_qoutes + "isLikedByCurrentUser" + json_qoutes + ":" + bVisitorLikedBefore.ToString().ToLower() + ",";


                // The likedusers array is written only when someone other than the visitor liked
                // the item.
                if (totalLikesBySomeone > 0)
                {
                    scriptResults += "" + json_qoutes + "likedusers" + json_qoutes + ":[";

                    foreach (var likeUserID in myLikedIDArr)
                    {
                        // Liked users are resolved through the same cache-then-store pattern as
                        // the visitor. Ids that the store cannot find are skipped, so the array
                        // may be shorter than the count.
                        var likedUser = new UserInfo();
                        foreach (var usr in users)
                        {
                            if (usr.UserID == likeUserID)
                            {
                                likedUser = usr;
                                break;
                            }
                        }
                        if (likedUser.UserID == -1)
                        {
                            likedUser = this.MyUserController.GetUser(initOptions.portalID, likeUserID);
                            if (likedUser == null)
                            {
                                continue;
                            }
                            users.Add(likedUser);
                        }
                        var profilePicture = "";
                        // Same avatar rule as the uploader block: 1 gives Gravatar, 2 gives the
                        // handler URL, 0 leaves avatarSrc out.
                        if (smbMainSettings.AvatarProvider == 1)
                        {
                            var stringForHashing = FormsAuthentication.HashPasswordForStoringInConfigFile(likedUser.Email.Trim(), "MD5");
                            profilePicture = string.Format("http://www.gravatar.com/avatar/{0}", stringForHashing.Trim().ToLower());
                        }
                        else if (smbMainSettings.AvatarProvider == 2)
                        {
                            profilePicture = ProfilePictureHandler.GetProfilePictureHandler() + "?uid=" + likedUser.UserID + "&width=40";
                        }

                        scriptResults += "{" +
                                        (smbMainSettings.AvatarProvider==0?"":"" + json_qoutes + "avatarSrc" + json_qoutes + ":" +
                                                                      (jsonFormated? JsonConvert.SerializeObject(profilePicture) : "'" + StringHelpers.EscapeJavaScriptString(profilePicture) + "'") +
                                                                      ",") +
                                        "" + json_qoutes +"name" + json_qoutes + ":" +
                                              (jsonFormated? JsonConvert.SerializeObject(likedUser.DisplayName) : "'" + StringHelpers.EscapeJavaScriptString(likedUser.DisplayName) + "'") + "," +
                                        "" + json_qoutes + "profileLNK" + json_qoutes + ":" + (jsonFormated?JsonConvert.SerializeObject(Globals.UserProfileURL(likedUser.UserID)) : "'" + StringHelpers.EscapeJavaScriptString(Globals.UserProfileURL(likedUser.UserID)) + "'")  +
                                         "},";
                    }


                    // Replaces the comma after the last liked-user object with the closing
                    // bracket. If no liked user could be loaded, the closing bracket follows the
                    // opening one directly.
                    scriptResults = (scriptResults.EndsWith("[") ? scriptResults : scriptResults.Substring(0, scriptResults.Length - 1)) + "],";
                }

                // A signed-in visitor gets likeLink, and that append closes the likes object
                // itself. Anonymous visitors get no link, and the trailing comma is trimmed before
                // closing instead.
                if (initOptions.userIDVisitor != -1)
                {
                    // Same endpoint and item-key rule as the comments URL, without tabid, noskin
                    // or backurl.
                    var likeUrl = _baseUrl +
                                "?g=comments&portalID=" + initOptions.portalID + "&articleID=" + initOptions.articleID + "&moduleID=" + initOptions.moduleID + (string.IsNullOrEmpty(localeCode) ? "" : "&language=" + localeCode) + (initOptions.journaID.HasValue ? ("&readmore=true&journalKeyID=" + initOptions.journaID) : ("&mediakeyid=" + initOptions.mediaID));

                    scriptResults += "" + json_qoutes + "likeLink" + json_qoutes + ":" +
                                     (jsonFormated
                                         ? JsonConvert.SerializeObject(likeUrl)
                                         : "'" + StringHelpers.EscapeJavaScriptString(likeUrl) + "'") +
                                     "},";
                }
                else
                {
                    scriptResults = scriptResults.Substring(0, scriptResults.Length - 1) + "},";
                }

            }
            // Removes the one trailing comma left by the last block and closes both the object and
            // the call. Example: "$SMB.run({mediaID:12,type:image,url:'a.jpg'," becomes
            // "$SMB.run({mediaID:12,type:image,url:'a.jpg'});".
            return scriptResults.Substring(0, scriptResults.Length - 1) +"});";
        }

        /// <summary>
        /// Stores the locale and loads both localization sets. LoadScriptLocalizedString reads
        /// ShowEmailLink, so smbMainSettings must be set before this call for the email markup to
        /// load.
        /// </summary>
        public void loadSettingsAndPermissions(int portalID, int moduleID, int userID, bool isSuperAdmin, string _localeCode, string resourceFile)
        {
            localeCode = _localeCode;
            localizedValues = LoadScriptLocalizedString(resourceFile);
            likelocalization = LoadLikeMessageLocalization(resourceFile, localeCode);
        }

        /// <summary>
        /// lable i.e.title are resource id not actual value because the value can change for script if client change language from the select box
        /// </summary>
        /// <returns></returns>
        public string LoadScriptLocalizedString(string smbresourcefile)
        {
            // Side effect: the email markup is loaded here and later read by GenerateItemScript.
            // This is the only place it gets filled.
            if (smbMainSettings.ShowEmailLink)
            {
                _emailResourceHtml = Localization.GetString("EmailBox", smbresourcefile);
            }

            // Builds single-quoted, escaped key and value pairs. Every pair except the last ends
            // with a comma, so the caller can place the result directly inside an object literal.
            // These lookups pass no language argument, unlike LoadLikeMessageLocalization.
            StringBuilder sb = new StringBuilder();
            sb.Append("'SMBMsg1':'" + StringHelpers.EscapeJavaScriptString(Localization.GetString("Details", smbresourcefile)) + "',");
            sb.Append("'SMBMsg2':'" + StringHelpers.EscapeJavaScriptString(Localization.GetString("Details_title", smbresourcefile)) + "',");
            sb.Append("'SMBMsg3':'" + StringHelpers.EscapeJavaScriptString(Localization.GetString("Max_Height", smbresourcefile)) + "',");
            sb.Append("'SMBMsg4':'" + StringHelpers.EscapeJavaScriptString(Localization.GetString("Max_Height_lbl", smbresourcefile)) + "',");
            sb.Append("'SMBMsg5':'" + StringHelpers.EscapeJavaScriptString(Localization.GetString("Max_Width", smbresourcefile)) + "',");
            sb.Append("'SMBMsg6':'" + StringHelpers.EscapeJavaScriptString(Localization.GetString("Max_Width_lbl", smbresourcefile)) + "',");
            sb.Append("'SMBMsg7':'" + StringHelpers.EscapeJavaScriptString(Localization.GetString("Description", smbresourcefile)) + "',");
            sb.Append("'SMBMsg8':'" + StringHelpers.EscapeJavaScriptString(Localization.GetString("Description_title", smbresourcefile)) + "',");
            sb.Append("'SMBMsg9':'" + StringHelpers.EscapeJavaScriptString(Localization.GetString("CommentsBox", smbresourcefile)) + "',");
            sb.Append("'SMBMsg10':'" + StringHelpers.EscapeJavaScriptString(Localization.GetString("Comments", smbresourcefile)) + "',");
            sb.Append("'SMBMsg11':'" + StringHelpers.EscapeJavaScriptString(Localization.GetString("Image", smbresourcefile)) + "',");
            sb.Append("'SMBMsg12':'" + StringHelpers.EscapeJavaScriptString(Localization.GetString("Image_title", smbresourcefile)) + "',");
            sb.Append("'SMBMsg13':'" + StringHelpers.EscapeJavaScriptString(Localization.GetString("Next", smbresourcefile)) + "',");
            sb.Append("'SMBMsg14':'" + StringHelpers.EscapeJavaScriptString(Localization.GetString("Next_lbl", smbresourcefile)) + "',");
            sb.Append("'SMBMsg15':'" + StringHelpers.EscapeJavaScriptString(Localization.GetString("Play", smbresourcefile)) + "',");
            sb.Append("'SMBMsg16':'" + StringHelpers.EscapeJavaScriptString(Localization.GetString("Play_lbl", smbresourcefile)) + "',");
            sb.Append("'SMBMsg17':'" + StringHelpers.EscapeJavaScriptString(Localization.GetString("Pause", smbresourcefile)) + "',");
            sb.Append("'SMBMsg18':'" + StringHelpers.EscapeJavaScriptString(Localization.GetString("Pause_lbl", smbresourcefile)) + "',");
            sb.Append("'SMBMsg19':'" + StringHelpers.EscapeJavaScriptString(Localization.GetString("Previous", smbresourcefile)) + "',");
            sb.Append("'SMBMsg20':'" + StringHelpers.EscapeJavaScriptString(Localization.GetString("Previous_lbl", smbresourcefile)) + "',");
            sb.Append("'SMBMsg21':'" + StringHelpers.EscapeJavaScriptString(Localization.GetString("Repeat", smbresourcefile)) + "',");
            sb.Append("'SMBMsg19':'" + StringHelpers.EscapeJavaScriptString(Localization.GetString("Previous", smbresourcefile)) + "',");
            sb.Append("'SMBMsg23':'" + StringHelpers.EscapeJavaScriptString(Localization.GetString("Repeat_Image_lbl", smbresourcefile)) + "',");
            sb.Append("'SMBMsg24':'" + StringHelpers.EscapeJavaScriptString(Localization.GetString("Repeat_List", smbresourcefile)) + "',");
            sb.Append("'SMBMsg25':'" + StringHelpers.EscapeJavaScriptString(Localization.GetString("Repeat_List_lbl", smbresourcefile)) + "',");
            sb.Append("'SMBMsg26':'" + StringHelpers.EscapeJavaScriptString(Localization.GetString("Reset", smbresourcefile)) + "',");
            sb.Append("'SMBMsg27':'" + StringHelpers.EscapeJavaScriptString(Localization.GetString("Reset_lbl", smbresourcefile)) + "',");
            sb.Append("'SMBMsg28':'" + StringHelpers.EscapeJavaScriptString(Localization.GetString("Rotate", smbresourcefile)) + "',");
            sb.Append("'SMBMsg29':'" + StringHelpers.EscapeJavaScriptString(Localization.GetString("Rotate_Image_Right", smbresourcefile)) + "',");
            sb.Append("'SMBMsg30':'" + StringHelpers.EscapeJavaScriptString(Localization.GetString("Rotate_Image_Right_lbl", smbresourcefile)) + "',");
            sb.Append("'SMBMsg31':'" + StringHelpers.EscapeJavaScriptString(Localization.GetString("Rotate_Image_Left", smbresourcefile)) + "',");
            sb.Append("'SMBMsg32':'" + StringHelpers.EscapeJavaScriptString(Localization.GetString("Rotate_Image_Left_lbl", smbresourcefile)) + "',");
            sb.Append("'SMBMsg33':'" + StringHelpers.EscapeJavaScriptString(Localization.GetString("Zoom", smbresourcefile)) + "',");
            sb.Append("'SMBMsg34':'" + StringHelpers.EscapeJavaScriptString(Localization.GetString("Zoom_In", smbresourcefile)) + "',");
            sb.Append("'SMBMsg35':'" + StringHelpers.EscapeJavaScriptString(Localization.GetString("Zoom_In_title", smbresourcefile)) + "',");
            sb.Append("'SMBMsg36':'" + StringHelpers.EscapeJavaScriptString(Localization.GetString("Zoom_Out", smbresourcefile)) + "',");
            sb.Append("'SMBMsg37':'" + StringHelpers.EscapeJavaScriptString(Localization.GetString("Zoom_Out_title", smbresourcefile)) + "',");
            sb.Append("'SMBMsg38':'" + StringHelpers.EscapeJavaScriptString(Localization.GetString("Zoom_Restore", smbresourcefile)) + "',");
            sb.Append("'SMBMsg39':'" + StringHelpers.EscapeJavaScriptString(Localization.GetString("Zoom_Restore_title", smbresourcefile)) + "',");
            sb.Append("'SMBMsg40':'" + StringHelpers.EscapeJavaScriptString(Localization.GetString("Time", smbresourcefile)) + "',");
            sb.Append("'SMBMsg41':'" + StringHelpers.EscapeJavaScriptString(Localization.GetString("Duration", smbresourcefile)) + "',");
            sb.Append("'SMBMsg42':'" + StringHelpers.EscapeJavaScriptString(Localization.GetString("Remaining", smbresourcefile)) + "',");
            sb.Append("'SMBMsg43':'" + StringHelpers.EscapeJavaScriptString(Localization.GetString("Duration", smbresourcefile)) + "',");
            sb.Append("'SMBMsg44':'" + StringHelpers.EscapeJavaScriptString(Localization.GetString("Downloads_title", smbresourcefile)) + "',");
            sb.Append("'SMBMsg45':'" + StringHelpers.EscapeJavaScriptString(Localization.GetString("Downloads_Image", smbresourcefile)) + "'");
            return sb.ToString();
        }

        /// <summary>
        /// Static, so it can be used without an instance. Each fragment is looked up for the
        /// explicit language and JavaScript-escaped before being stored.
        /// </summary>
        public static LikeMessageLocalization LoadLikeMessageLocalization(string smbresourcefile, string language)
        {
            var loc = new LikeMessageLocalization();
            loc.Nobodylikedthisitem = StringHelpers.EscapeJavaScriptString(Localization.GetString("Nobodylikedthisitem", smbresourcefile, language));
            loc.Youlikedthisitem = StringHelpers.EscapeJavaScriptString(Localization.GetString("Youlikedthisitem", smbresourcefile,language));
            loc.Youandoneotherperson = StringHelpers.EscapeJavaScriptString(Localization.GetString("Youandoneotherperson", smbresourcefile,language));
            // Youand is joined directly to the number in smbCreateLikeMesage, so the resource text
            // must carry any needed trailing space.
            loc.Youand = StringHelpers.EscapeJavaScriptString(Localization.GetString("Youand", smbresourcefile,language));
            loc.Peoplelikedthisitem = StringHelpers.EscapeJavaScriptString(Localization.GetString("Peoplelikedthisitem", smbresourcefile, language));
            loc.Otherpeoplelikedthisitem = StringHelpers.EscapeJavaScriptString(Localization.GetString("Otherpeoplelikedthisitem", smbresourcefile, language));
            loc.Onepersonlikedthisitem = StringHelpers.EscapeJavaScriptString(Localization.GetString("Onepersonlikedthisitem", smbresourcefile, language));
            return loc;
        }
    }
}
