/*
 * Answers AJAX requests from a news module about comments, comment votes, ratings, likes,
 * friendships, follows and a journal feed, and writes one JSON string back for each request.
 * ProcessRequest checks the module and portal ids, reads the portal settings and current user from
 * the request context, picks the culture and resource file, loads permissions into objUPClass, and
 * then calls ProcessMethod, which picks one action by the method parameter. Actions put their
 * output in the shared commentJSON field instead of returning it, and the finally block of
 * ProcessRequest writes that field to the response. All per-request state lives in instance
 * fields, so IsReusable returns false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.SessionState;
using EvriRen.Modules.LanraVexNews;
using EvriRen.Modules.LanraVexNews.FrameworkHelpers;
using System.Data;
using System.IO;
using System.Web.Security;
using System.Text;
using System.Globalization;
using DotNetNuke.Entities.Users;
using DotNetNuke.Common;
using DotNetNuke.Entities.Users.Social;
using DotNetNuke.Services.Journal;
using DotNetNuke.Security.Roles;
using System.Xml;
using System.Threading;
using Newtonsoft.Json;

namespace EvriRen.Modules.LanraVexNews.Services
{
    /// <summary>
    /// Summary description for SocialMediaBox
    /// </summary>
    public class SocialMediaBox : IHttpHandler, IRequiresSessionState
    {
        /// <summary>
        /// Permission flags that the actions check. ProcessRequest fills them just before it calls
        /// ProcessMethod, so they are always set before any action reads them.
        /// </summary>
        UserPremissionClass objUPClass = new UserPremissionClass();
        /// <summary>
        /// Module settings loaded in ProcessRequest. The actions read the avatar provider, the
        /// journal-comment switch, the comments switch and the resource paths from here.
        /// </summary>
        SettingsController.NewsModuleSettings _settings;

        // DN portal settings.
        DotNetNuke.Entities.Portals.PortalSettings _portalSettings;
        // Current User.
        DotNetNuke.Entities.Users.UserInfo _currentUser;
        // User's settings.
        DotNetNuke.Entities.Users.UserInfo _userUser;

        /// <summary>
        /// Data access for the module's own comments: listing, insert, update, delete, voting and
        /// single-comment lookup.
        /// </summary>
        CommentController objDmc = new CommentController();
        /// <summary>
        /// Culture name taken from the request's culture parameter. Empty when the request has
        /// none, in which case date formatting falls back to a portal language.
        /// </summary>
        string strCulture = string.Empty;

        /// <summary>
        /// JSON string with recordset holding the comments
        /// </summary>
        string commentJSON = string.Empty;
        /// <summary>
        /// Localization resource file.
        /// </summary>
        string LocalResourceFile = "~/DesktopModules/MVC/EasyDNNnews/App_LocalResources/EditMediaComment.ascx.resx";

        /// <summary>
        /// Current context (Reference to pass to different functions).
        /// </summary>
        HttpContext _context;
        /// <summary>
        /// Replaced in ProcessRequest. For anonymous users the cache manager fills it through a ref
        /// argument, and for registered users PermissionsController returns a new value.
        /// </summary>
        PermissionsController.Permissions permissions = new PermissionsController.Permissions();


        /// <summary>
        /// Parsed from the request and only passed to GetArticle. Every other portal lookup uses
        /// _portalSettings.PortalId.
        /// </summary>
        int portalId = 0;
        /// <summary>
        /// Parsed from the request, used to load module settings and permissions, and written into
        /// the handler URLs that LoadJournalItems builds.
        /// </summary>
        int moduleId = 0;
        /// <summary>
        /// Always ends with a slash, so it can be put directly in front of relative paths: "/"
        /// stays "/", while "/site" becomes "/site/".
        /// </summary>
        string applicationPath = string.Empty;

        /// <summary>
        /// Returns the comments for one item as JSON: a users array followed by a comments array.
        /// The PictureID parameter selects journal comments, and JournalItemID selects the module's
        /// own comments. Any other request, and any failure inside either branch, gives "[]".
        /// </summary>
        public void ListComments()
        {
            try
            {
                int pictureID = 0;
                // The PictureID branch always returns after it runs, so the JournalItemID branch
                // runs only when PictureID is absent or not an integer.
                if (int.TryParse(_context.Request[GarratraStrings.PictureID], out pictureID))
                {
                    try
                    {
                        DataSet data = objDmc.GetJournalCommentsByJournalID(_portalSettings.PortalId, pictureID);
                        // With no table or no rows there is nothing to list. Returning here also
                        // means the comma trimming below always has at least one entry to trim.
                        if (data.Tables.Count == 0 || data.Tables[0].Rows.Count == 0)
                        {
                            commentJSON = "[]";
                            return;
                        }
                        StringBuilder commentJSONBuilder = new StringBuilder();
                        commentJSONBuilder.Append("[");
                        // ToTable(true, ...) keeps one row for each distinct
                        // UserId/Displayname/Username combination, so a user who wrote three
                        // comments appears once in the users array.
                        DataTable commentsUsers = data.Tables[0].DefaultView.ToTable(true, "UserId","Displayname","Username");
                        foreach (DataRow user in commentsUsers.Rows)
                        {
                            // UserId is added without quotes, so the client receives it as a
                            // number. The display name goes through SerializeObject so that quotes
                            // and backslashes in it are escaped.
                            commentJSONBuilder.Append("{\"UserID\":" + user["UserId"] + ",");
                            commentJSONBuilder.Append("\"DisplayName\":");
                            commentJSONBuilder.Append(JsonConvert.SerializeObject(user["Displayname"]));
                            // The avatar URL is the profile picture handler path followed by "/"
                            // and the user id.
                            commentJSONBuilder.Append(",\"ProfilePic\":\"" + ProfilePictureHandler.GetProfilePictureHandler() + "/" + user["UserId"].ToString() + "\"");
                            commentJSONBuilder.Append(",\"ProfileLink\":" +
                              JsonConvert.SerializeObject(Globals.UserProfileURL(Convert.ToInt32(user["UserId"]))));
                            commentJSONBuilder.Append("},");
                        }
                        // Drops the comma after the last user object. There is at least one user
                        // here because the empty case returned above.
                        commentJSONBuilder.Remove(commentJSONBuilder.Length - 1, 1);
                        commentJSONBuilder.Append("],'comments':[");
                        // Builds one comment object per row, in the order the query returned them.
                        // Each one refers to its author by UserID, which matches an entry in the
                        // users array.
                        foreach (DataRow comment in data.Tables[0].Rows)
                        {
                            commentJSONBuilder.Append("{\"CommentID\":" + comment["CommentId"] + ",");
                            commentJSONBuilder.Append("\"UserID\":" + comment["UserID"] + ",");
                            // Formats DateCreated with a specific culture and no time zone
                            // conversion. If strCulture is "de-DE" the German format is used; if
                            // it is empty the portal's DefaultLanguage is used.
                            commentJSONBuilder.Append("\"DateTimeFormated\":" + JsonConvert.SerializeObject(Convert.ToDateTime(comment["DateCreated"]).ToString(CultureInfo.CreateSpecificCulture(string.IsNullOrEmpty(strCulture) ? _portalSettings.DefaultLanguage : strCulture))) + ",");
                            // The text is cleaned and sent as HTML: CRLF becomes LF, backslashes
                            // are removed, the text is HTML-encoded, and LF becomes <br />. For
                            // example "a\r\nb" becomes <div class="rtecenter">a<br />b</div>.
                            commentJSONBuilder.Append("\"DateTimeLocal\":" + JsonConvert.SerializeObject(@"<div class=""rtecenter"">" + HttpUtility.HtmlEncode(comment["Comment"].ToString().Replace("\r\n", "\n").Replace(@"\", "")).Replace("\n", "<br />") + "</div>") + ",");
                            // Carries the cleaned text without HTML encoding, under the key
                            // "Approved".
                            commentJSONBuilder.Append("\"Approved\":" + JsonConvert.SerializeObject(comment["Comment"].ToString().Replace("\r\n", "\n").Replace(@"\", "")) + "},");
                        }
                        commentJSONBuilder.Remove(commentJSONBuilder.Length - 1, 1);
                        commentJSONBuilder.Append("]}");
                        commentJSON = commentJSONBuilder.ToString();
                        // The table and DataSet are disposed only on this success path. When an
                        // exception occurs, the catch below just sets "[]".
                        commentsUsers.Dispose();
                        data.Dispose();
                    }
                    catch
                    {
                        // Any failure in the query or in building the JSON is reported as an empty
                        // list, not as an error message.
                        commentJSON = "[]";
                    }
                    return;
                }
                // Reuses pictureID to hold the journal item id for the module-comment branch.
                if (int.TryParse(_context.Request[GarratraStrings.JournalItemID], out pictureID))
                {
                    // ShowComments comes from the module's AllowComments setting. When it is off,
                    // the list is returned empty and the query is never run.
                    if (!objUPClass.ShowComments)
                    {
                        commentJSON = "[]";
                        return;
                    }
                    try
                    {
                        DataSet data = objDmc.GetCommentsByPictureID(_portalSettings.PortalId, pictureID);
                        if (data.Tables.Count > 0 && data.Tables[0].Rows.Count > 0)
                        {
                            StringBuilder commentsUsersBuilder = new StringBuilder();
                            commentsUsersBuilder.Append("[");
                            // Distinct rows by UserId, Displayname and Email. Anonymous comments
                            // all share an empty UserId, so they collapse into at most one such
                            // row, which the check below skips.
                            DataTable commentsUsers = data.Tables[0].DefaultView.ToTable(true, "UserId", "Displayname", "Email");
                            foreach (DataRow user in commentsUsers.Rows)
                            {
                                // A DBNull UserId turns into an empty string, so only registered
                                // authors are added in this loop. Anonymous authors are added one
                                // by one in the comments loop.
                                if (!string.IsNullOrEmpty(user["UserId"].ToString())) //Let's check if the comment is associated with a local user
                                {
                                    commentsUsersBuilder.Append("{\"UserID\":" + user["UserId"] + ",");
                                    commentsUsersBuilder.Append("\"DisplayName\":");
                                    commentsUsersBuilder.Append(JsonConvert.SerializeObject(user["Displayname"]));
                                    var src = "";
                                    // In Gravatar mode the avatar is the lower-cased MD5 hex of
                                    // the trimmed email, with a 64-pixel size and an identicon
                                    // fallback. Otherwise the avatar is the profile picture
                                    // handler URL with the square format.
                                    if (_settings.CommentsAvatarProvider == "Gravatar")
                                    {
                                        var md5 = FormsAuthentication.HashPasswordForStoringInConfigFile(
                                            user["Email"].ToString().Trim(), "md5");
                                        src = String.Format("https://www.gravatar.com/avatar/{0}?s=64&d=identicon",
                                            md5.Trim().ToLower());
                                    }
                                    else
                                        src = ProfilePictureHandler.GetProfilePictureHandler() + "/" + user["UserId"].ToString() +
                                              "?fmt=sq";
                                    // src is added between plain quotes, not serialized.
                                    commentsUsersBuilder.Append(",\"ProfilePic\":\"" + src + "\"");
                                    commentsUsersBuilder.Append(",\"ProfileLink\":" + JsonConvert.SerializeObject(Globals.UserProfileURL(Convert.ToInt32(user["UserId"]))));
                                    commentsUsersBuilder.Append("},");
                                }
                            }

                            // Comments go into a separate builder because anonymous authors are
                            // appended to the users builder inside this loop. The two builders are
                            // joined at the end.
                            StringBuilder commentsBuilder = new StringBuilder();
                            commentsBuilder.Append("'comments':[");
                            foreach (DataRow comment in data.Tables[0].Rows)
                            {
                                commentsBuilder.Append("{\"CommentID\":" + comment["CommentId"] + ",");
                                // For an anonymous comment the CommentId serves as the author's
                                // UserID, both in the new users entry and in the comment itself.
                                // This gives every anonymous comment its own author entry for the
                                // client to match.
                                if (string.IsNullOrEmpty(comment["UserId"].ToString())) //The comment is associated with a non local user
                                {
                                    commentsUsersBuilder.Append("{\"UserID\":" + comment["CommentId"] + ",");
                                    commentsUsersBuilder.Append("\"DisplayName\":");
                                    commentsUsersBuilder.Append(JsonConvert.SerializeObject(comment["DisplayName"]));
                                    var src = "";
                                        // Anonymous authors always get a Gravatar image, whatever
                                        // CommentsAvatarProvider is set to.
                                        var md5 = FormsAuthentication.HashPasswordForStoringInConfigFile(
                                            comment["Email"].ToString().Trim(), "md5");
                                       src = String.Format("https://www.gravatar.com/avatar/{0}?s=64&d=identicon",
                                            md5.Trim().ToLower());
                                    commentsUsersBuilder.Append(",\"ProfilePic\":");
                                    commentsUsersBuilder.Append("\"" + src + "\"");
                                    commentsUsersBuilder.Append("},");
                                    commentsBuilder.Append("\"UserID\":" + comment["CommentId"] + ",");
                                }
                                else
                                {
                                    commentsBuilder.Append("\"UserID\":" + comment["UserID"] + ",");
                                }
                                // Treats DateCreated as UTC, converts it to the portal's time
                                // zone, and then formats it in the request culture or the portal's
                                // default language.
                                commentsBuilder.Append("\"DateTimeFormated\":" + JsonConvert.SerializeObject(Convert.ToDateTime(TimeZoneInfo.ConvertTimeFromUtc(Convert.ToDateTime(comment["DateCreated"]), _portalSettings.TimeZone)).ToString(CultureInfo.CreateSpecificCulture(string.IsNullOrEmpty(strCulture) ? _portalSettings.DefaultLanguage : strCulture))) + ",");
                                // The DateTimeLocal column is serialized as stored, with no
                                // further formatting.
                                commentsBuilder.Append("\"DateTimeLocal\":" + JsonConvert.SerializeObject(comment["DateTimeLocal"]) + ",");
                                commentsBuilder.Append("\"Approved\":" + JsonConvert.SerializeObject(comment["Comment"]) + "},");
                            }
                            // Every row either has a UserId that the distinct loop wrote out or
                            // adds an anonymous entry above, so the last character removed here is
                            // always a comma.
                            commentsUsersBuilder.Remove(commentsUsersBuilder.Length - 1, 1);
                            commentsUsersBuilder.Append("]");
                            // Removes the comma after the last comment. At least one exists
                            // because the row count was checked.
                            commentsBuilder.Remove(commentsBuilder.Length - 1, 1);
                            commentsBuilder.Append("]}");
                            // The response is the users array immediately followed by the comments
                            // section that commentsBuilder opened and closed.
                            commentJSON = commentsUsersBuilder.ToString() + commentsBuilder.ToString();
                            commentsUsers.Dispose();
                            data.Dispose();
                        }
                        else
                        {
                            commentJSON = "[]";
                        }   
                    }
                    catch
                    {
                        commentJSON = "[]";
                    }
                    return;
                }
                else
                {
                    // A request with neither a numeric PictureID nor a numeric JournalItemID gets
                    // an empty list.
                    commentJSON = "[]";
                    return;
                }
            }
            catch (Exception ex)
            {
                // Both inner branches catch their own failures, so this mainly handles errors
                // while reading request values or before an inner try starts.
                commentJSON = "{\"success\":false,\"message\":" + JsonConvert.SerializeObject(ex.Message) + "}";
            }

        }
        /// <summary>
        /// Stores a new comment and returns it as JSON. A numeric PictureID makes it a comment on a
        /// platform journal item, after checking that the item is visible to the user. Otherwise a
        /// numeric JournalItemID makes it a module comment, which can also be posted as a journal
        /// entry when EnableJournalComment is on.
        /// </summary>
        public void AddComment()
        {
            // A missing comment becomes empty and a present one is trimmed, so a comment of only
            // whitespace is rejected below as empty.
            var newComment = _context.Request.Params[GarratraStrings.NewComment];
            if(newComment == null)
                newComment = string.Empty;
            else
                newComment = newComment.Trim();
            var isJournal = _context.Request.Params[GarratraStrings.IsJournal];
            // Journal mode is on only when the IsJournal parameter is exactly the lowercase string
            // "true".
            var initJouranal =  isJournal != null && (isJournal == "true");
            try
            {
                //lets check data first
                if (string.IsNullOrEmpty(newComment))
                    commentJSON = "{\"success\":false,\"message\":" + JsonConvert.SerializeObject(
                        DotNetNuke.Services.Localization.Localization.GetString(
                            "CommentIsEmpty", LocalResourceFile, strCulture)) + "}";
                else
                {
                    // Long comments are cut rather than rejected. A 2500-character comment keeps
                    // its first 2000 characters, and this cut happens before line endings are
                    // normalized.
                    if (newComment.Length > 2000)
                    {
                        newComment = newComment.Substring(0, 2000);
                    }

                    //Create an object so we can call insert in the data layer 
                    newComment = newComment.Replace("\r\n", "\n").Replace(@"\", "");
                    // The delegate below captures entry and reads it when called, not when
                    // created. It must therefore be invoked only after TryParse has written the
                    // target id into entry.
                    var entry = 0;
                    // Builds a MediaComment from the current request and user. Both branches below
                    // call it after entry holds the parsed id.
                    Func<MediaComment> createComment = delegate {
                        MediaComment oMediaCommentInfo = new MediaComment();
                        oMediaCommentInfo.PortalID = _portalSettings.PortalId;
                        oMediaCommentInfo.PictureID = entry;

                        var authorName = _context.Request.Params["comment_author"];
                        var authorEmail = _context.Request.Params["comment_email"];

                        // For a registered user, non-empty comment_author and comment_email values
                        // from the request override the profile's display name and email.
                        if (_currentUser.UserID != -1)
                        {
                            oMediaCommentInfo.UserID = _currentUser.UserID;
                            oMediaCommentInfo.IsAuthorRegistrated = true;
                            oMediaCommentInfo.AuthorName = String.IsNullOrEmpty(authorName) ? _currentUser.DisplayName : authorName;
                            oMediaCommentInfo.AuthorEmail = String.IsNullOrEmpty(authorEmail) ? _currentUser.Email : authorEmail;
                        }
                        else
                        {
                            // An anonymous comment has a null UserID and takes its name and email
                            // only from the request, or "" when they are missing.
                            oMediaCommentInfo.UserID = null;
                            oMediaCommentInfo.IsAuthorRegistrated = false;
                            oMediaCommentInfo.AuthorName = String.IsNullOrEmpty(authorName) ? "" : authorName;
                            oMediaCommentInfo.AuthorEmail = String.IsNullOrEmpty(authorEmail) ? "" : authorEmail;
                        }
                        oMediaCommentInfo.AuthorIP = _context.Request.UserHostAddress.ToString();
                        oMediaCommentInfo.RawComment = newComment;
                        // Same cleaning and <br /> wrapping that ListComments and the response
                        // use, so stored and listed HTML match.
                        oMediaCommentInfo.FormatedComment = @"<div class=""rtecenter"">" + HttpUtility.HtmlEncode(newComment).Replace("\n", "<br />") + "</div>";
                        // Stored in UTC. The module-comment response converts it to the portal
                        // time zone.
                        oMediaCommentInfo.DateAdded = DateTime.UtcNow;
                        // New comments are marked approved straight away.
                        oMediaCommentInfo.Approved = true;
                        return oMediaCommentInfo;
                    };
                    // PictureID path: the comment goes to a platform journal item whose id is now
                    // in entry.
                    if (int.TryParse(_context.Request[GarratraStrings.PictureID], out entry))
                    {

                        // Chooses which journal query checks that the item is visible to this
                        // user.
                        var aliasDateFieldName = _context.Request.Form["aliasDateFieldName"];
                        //validate journal
                        var journalId = _context.Request[GarratraStrings.JournalModuleId];
                        int journalModuleId;
                        int aliasGroupId;
                        // A journal module id is required to run any of the journal queries.
                        if (journalId == null || !int.TryParse(journalId, out journalModuleId))
                        {
                            commentJSON = "{\"success\":false,\"message\":" + JsonConvert.SerializeObject(
                                                DotNetNuke.Services.Localization.Localization.GetString(
                                                    "JournalIsMissing", LocalResourceFile, strCulture)) + "}";
                            return;
                        }
                        var authorized = false;
                        var isAdmin = false;
                        // Only users with a positive id may comment on journal items.
                        // Administrators are noted so the group case can let them through.
                        if (_currentUser.UserID > 0)
                        {
                            isAdmin = _currentUser.IsInRole(_portalSettings.AdministratorRoleName);

                            authorized = true;
                        }
                        else
                        {
                            commentJSON = "{\"success\":false,\"message\":" + JsonConvert.SerializeObject(
                                                DotNetNuke.Services.Localization.Localization.GetString(
                                                    "UnauthorizedCommenting", LocalResourceFile, strCulture)) + "}";
                            return;
                        }

                        // Starts as an empty DataSet. Each valid case of the switch replaces it,
                        // and every other case returns first.
                        var journal = new DataSet();
                        // The using block disposes the connection when the switch finishes,
                        // including on the early returns inside it.
                        using (var connection = QuasaRiaConnectionManager.GetDBConnection())
                        {
                            // The match is case-sensitive: "DateUpdated" uses the summary list,
                            // "DateCreated" the profile list, and "dateCreatedGroup" the group
                            // list.
                            switch (aliasDateFieldName)
                            {
                                case "DateUpdated":
                                    // The single entry id is passed as the id-list string that
                                    // these queries also accept in LoadJournalItems.
                                    journal = SocialMediaBoxDB.Journal_ListForSummary(_portalSettings.PortalId, journalModuleId, _currentUser.UserID, entry.ToString());
                                    break;
                                case "DateCreated":
                                    // journalId is reused to hold the aliasGroupid form value,
                                    // which is the profile owner's id for this query.
                                    journalId = _context.Request.Form["aliasGroupid"];
                                    if (journalId == null || !int.TryParse(journalId, out aliasGroupId))
                                    {
                                        commentJSON = "{\"success\":false,\"message\":" + JsonConvert.SerializeObject(
                                                            DotNetNuke.Services.Localization.Localization.GetString(
                                                                "UsertIDMissing", LocalResourceFile, strCulture)) + "}";
                                        return;
                                    }
                                    journal = SocialMediaBoxDB.Journal_ListForProfile(aliasGroupId, _portalSettings.PortalId, journalModuleId, _currentUser.UserID, entry.ToString());
                                    break;
                                case "dateCreatedGroup":
                                    journalId = _context.Request.Form["aliasGroupid"];
                                    
                                    if (journalId == null || !int.TryParse(journalId, out aliasGroupId))
                                    {
                                        commentJSON = "{\"success\":false,\"message\":" + JsonConvert.SerializeObject(
                                                            DotNetNuke.Services.Localization.Localization.GetString(
                                                                "GroupIDMissing", LocalResourceFile, strCulture)) + "}";
                                             return;
                                    }

                                    journal = SocialMediaBoxDB.Journal_ListForGroup(aliasGroupId, _portalSettings.PortalId, journalModuleId, _currentUser.UserID, entry.ToString());
                                    // For a group item, authorized is cleared unless the user is
                                    // an administrator or belongs to the group's role.
                                    var aliasRole = new RoleController().GetRole(aliasGroupId, _portalSettings.PortalId );
                                  
                                    if (!(isAdmin || _currentUser.UserID != -1 && _currentUser.IsInRole(aliasRole.RoleName)))
                                        authorized = false;
                 
                                    break;
                                // An unknown or missing aliasDateFieldName ends the request with
                                // an empty list and adds no comment.
                                default:
                                    commentJSON = "[]";
                                    return;
                            }
           
                        }
                        // Zero rows means the chosen query does not show this item to the user.
                        // Both that case and a cleared authorized flag give the same unauthorized
                        // message.
                        if (journal.Tables[0].Rows.Count == 0 || !authorized)
                        {
                            commentJSON = "{\"success\":false,\"message\":" + JsonConvert.SerializeObject(
                                        DotNetNuke.Services.Localization.Localization.GetString(
                                            "UnauthorizedCommenting", LocalResourceFile, strCulture)) + "}";
                            return;
                        }

                      
                        //add comment
                        try
                        {
                            // The journal comment is tied to the journal item through entry. Its
                            // creation and update times use server local time, not UTC.
                            var oJournalItemInfo = new DotNetNuke.Services.Journal.CommentInfo();
                            oJournalItemInfo.JournalId = entry;
                            oJournalItemInfo.Comment = newComment;
                            DotNetNuke.Services.Journal.CommentInfo commentInfo = oJournalItemInfo;
                            commentInfo.DateCreated = commentInfo.DateUpdated = DateTime.Now;
                            commentInfo.UserId = _currentUser.UserID;
                            // The CommentId read from commentInfo after this save is the one that
                            // goes into the response.
                            EDSJournalController.SaveComment(commentInfo);
                            MediaComment oMedia = createComment();
                            oMedia.CommentID = commentInfo.CommentId;
                            oMedia.DateAdded = commentInfo.DateCreated;
                                // The success payload has the user, the new CommentID, the HTML
                                // form of the comment and its date. The date falls back to the
                                // portal's CultureCode, not DefaultLanguage.
                                commentJSON =
                                    "{\"success\":true,\"data\":{\"UserID\":" +
                                    _currentUser.UserID + ",\"DisplayName\":" +
                                    JsonConvert.SerializeObject(_currentUser.DisplayName) + ",\"ProfilePic\":\"" +
                                    ProfilePictureHandler.GetProfilePictureHandler() + "/" + _currentUser.UserID +
                                    "\",\"ProfileLink\":" + JsonConvert.SerializeObject(Globals.UserProfileURL(_currentUser.UserID)) +
                                    "},\"CommentID\":" + commentInfo.CommentId +
                                    ",\"FormatedComment\":" + JsonConvert.SerializeObject(@"<div class=""rtecenter"">" + HttpUtility.HtmlEncode(commentInfo.Comment).Replace("\n", "<br />") + "</div>") +
                                    ",\"DateTimeFormated\":" + JsonConvert.SerializeObject(commentInfo.DateCreated.ToString(CultureInfo.CreateSpecificCulture(string.IsNullOrEmpty(strCulture) ? _portalSettings.CultureCode : strCulture))) +
                                    "}";
                        }
                        catch (Exception)
                        {
                            // Any failure while saving gives the localized InternalError message
                            // instead of the exception text.
                            commentJSON = "{\"success\":false,\"message\":" + JsonConvert.SerializeObject(
                                    DotNetNuke.Services.Localization.Localization.GetString(
                                        "InternalError", LocalResourceFile, strCulture)) + "}";
                        }
                        return;
                    }
                    else
                    {
                        // Module-comment path. AllowToComment comes from the user's permissions.
                        if (!objUPClass.AllowToComment)
                        {
                            commentJSON = "{\"success\":false,\"message\":" + JsonConvert.SerializeObject(
                                    DotNetNuke.Services.Localization.Localization.GetString(
                                        "UnauthorizedCommenting", LocalResourceFile, strCulture)) + "}";
                            return;
                        }
                        // This writes the target id into entry, which createComment reads on the
                        // next call.
                        if (!int.TryParse(_context.Request[GarratraStrings.JournalItemID], out entry))
                        {
                            commentJSON = "{\"success\":false,\"message\":" + JsonConvert.SerializeObject(
                                    DotNetNuke.Services.Localization.Localization.GetString(
                                        "JournalItemIDMissing", LocalResourceFile, strCulture)) + "}";
                            return;
                        }
                        MediaComment oMedia = createComment();
                        // Insert returns the new comment id, and 0 signals failure.
                        var commentID = objDmc.Insert(oMedia);
                        if (commentID == 0)
                        {
                            commentJSON = "{\"success\":false,\"message\":" + JsonConvert.SerializeObject(
                                    DotNetNuke.Services.Localization.Localization.GetString(
                                        "InternalError", LocalResourceFile, strCulture)) + "}";
                            return;
                        }
                        oMedia.CommentID = commentID;

                        var src = "";
                        // In Gravatar mode every author gets a Gravatar image. Otherwise anonymous
                        // authors still get Gravatar, and registered users get their square
                        // profile picture.
                        if (_settings.CommentsAvatarProvider == "Gravatar")
                        {
                            var md5 = FormsAuthentication.HashPasswordForStoringInConfigFile(oMedia.AuthorEmail.ToString().Trim(), "md5");
                            src = String.Format("https://www.gravatar.com/avatar/{0}?s=64&d=identicon", md5.Trim().ToLower());
                        }
                        else
                            if (!oMedia.UserID.HasValue)
                            {
                                var gravatar_pic = FormsAuthentication.HashPasswordForStoringInConfigFile(oMedia.AuthorEmail.ToString().Trim(), "md5");
                                src = String.Format("https://www.gravatar.com/avatar/{0}?s=64&d=identicon", gravatar_pic.Trim().ToLower());
                            }
                            else
                                src = ProfilePictureHandler.GetProfilePictureHandler() + "/" + _currentUser.UserID + "?fmt=sq";

                        // Anonymous authors are sent with the comment id as UserID, the same
                        // scheme ListComments uses. The UTC DateAdded is converted to the portal
                        // time zone before formatting.
                        commentJSON =
                            "{'success':true,'data':{'UserID':" + 
                            (!oMedia.UserID.HasValue ? commentID.ToString() : oMedia.UserID.ToString()) + 
                            ",'DisplayName':" +
                            JsonConvert.SerializeObject(oMedia.AuthorName) + ",'ProfilePic':" +
                            JsonConvert.SerializeObject(src) +
                            ",'ProfileLink':" +
                            JsonConvert.SerializeObject(Globals.UserProfileURL(_currentUser.UserID))
                            + "},'CommentID':" + commentID + ",'FormatedComment':" +
                            JsonConvert.SerializeObject(oMedia.FormatedComment) +
                            ",'DateTimeFormated':" +
                            JsonConvert.SerializeObject(
                                TimeZoneInfo.ConvertTimeFromUtc(oMedia.DateAdded, _portalSettings.TimeZone).ToString(
                                    CultureInfo.CreateSpecificCulture(string.IsNullOrEmpty(strCulture)
                                        ? _portalSettings.DefaultLanguage
                                        : strCulture))) + "}";

                        // Both halves need EnableJournalComment and together cover both values of
                        // initJouranal, so the block runs whenever that setting is on.
                        if ((!initJouranal && _settings.EnableJournalComment) || (initJouranal && _settings.EnableJournalComment))
                        {
                            
                            // Only registered users get a journal entry. Anonymous comments stop
                            // here with the success response already set.
                            if (_currentUser.UserID != -1)
                            {
                                int sourceId;
                                // The comment is already stored at this point. A missing or
                                // non-numeric sourceId replaces the success response with this
                                // error, and no journal item is created.
                                if (!Int32.TryParse(_context.Request.Params["sourceId"], out sourceId))
                                {
                                    commentJSON = "{\"success\":false,\"message\":" + JsonConvert.SerializeObject(
                                    DotNetNuke.Services.Localization.Localization.GetString(
                                        "SourceIdMissing", LocalResourceFile, strCulture)) + "}";
                                    return;
                                }
                                // The countReview value becomes the journal item's URL.
                                var countReview = _context.Request.Params["countReview"];
                                if (String.IsNullOrEmpty(countReview))
                                {
                                    commentJSON = "{\"success\":false,\"message\":" + JsonConvert.SerializeObject(
                                    DotNetNuke.Services.Localization.Localization.GetString(
                                        "CountReviewMissing", LocalResourceFile, strCulture)) + "}";
                                    return;
                                }

                                var itemUrl = countReview;
                                // In journal mode any fragment is replaced with the comment id.
                                // For example, "/news/item#c5" with commentID 42 becomes
                                // "/news/item#42".
                                if (initJouranal)
                                {
                                    if (countReview.IndexOf('#') != -1)
                                        itemUrl = countReview.Remove(countReview.IndexOf('#'));
                                    itemUrl += "#" + commentID;
                                }

                                // The entry is private to the user's profile unless all of these
                                // hold: idgroup is "1", the field name is dateCreatedGroup, the
                                // group id parses, the role exists, and the user is a superuser or
                                // a member of that role.
                                var privateJournal = true;
                                var itemJournal = new DotNetNuke.Services.Journal.JournalItem();
                                itemJournal.UserId = _currentUser.UserID;
                                int groupId;
                                if (_context.Request.Form["idgroup"] == "1" && _context.Request.Form["aliasDateFieldName"] == "dateCreatedGroup" && int.TryParse(_context.Request.Form["aliasGroupid"], out groupId))
                                {
                                    var roleInfo = new RoleController().GetRole(groupId, _portalSettings.PortalId);
                                    if (roleInfo != null)
                                    {
                                        if (_currentUser.IsSuperUser || _currentUser.IsInRole(roleInfo.RoleName))
                                        {
                                            privateJournal = false;
                                            itemJournal.SocialGroupId = groupId;
                                        }
                                    }
                                }
                                // A private entry goes on the commenter's own profile. A group
                                // entry has SocialGroupId set instead.
                                if (privateJournal)
                                    itemJournal.ProfileId = _currentUser.UserID;
                                itemJournal.PortalId = _portalSettings.PortalId;
                                // Links the journal entry to the module comment that was just
                                // inserted.
                                itemJournal.ContentItemId = commentID;
                                itemJournal.JournalTypeId = 18;
                                itemJournal.SecuritySet = "";
                                itemJournal.Title = DotNetNuke.Services.Localization.Localization.GetString(
                                            "JournalTitle", LocalResourceFile, strCulture);
                                itemJournal.ItemData = new DotNetNuke.Services.Journal.ItemData();
                                itemJournal.ItemData.Url = itemUrl;
                                // Saves the item with the request's sourceId as the second
                                // argument.
                                JournalController.Instance.SaveJournalItem(itemJournal, sourceId);
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Unexpected errors are returned with their exception message.
                commentJSON = "{\"success\":false,\"message\":" + JsonConvert.SerializeObject(ex.Message) + "}";
            }

        }
        /// <summary>
        /// Replaces the text of an existing module comment. Access depends on CommentEditing, which
        /// ProcessRequest takes from the ApproveComments permission, and the comment id comes from
        /// the commentID parameter.
        /// </summary>
        public void EditComment()
        {

            if (!objUPClass.CommentEditing)
            {
                commentJSON = "{\"success\":false,\"message\":" + JsonConvert.SerializeObject(
                                    DotNetNuke.Services.Localization.Localization.GetString(
                                        "UnauthorizedCommenting", LocalResourceFile, strCulture)) + "}";
                return;
            }
            // Same trimming and empty check as AddComment, so a comment of only whitespace is
            // rejected.
            var editComment = _context.Request.Params[GarratraStrings.NewComment];
            if (editComment == null)
                editComment = string.Empty;
            else
                editComment = editComment.Trim();
            try
            {
                // A missing or non-numeric commentID is reported before the text is checked.
                int commentId = 0;
                //lets check data first
                if (!Int32.TryParse(_context.Request.Params["commentID"], out commentId))
                {
                   
                        commentJSON = "{\"success\":false,\"message\":" + JsonConvert.SerializeObject(
                                        DotNetNuke.Services.Localization.Localization.GetString(
                                            "CommentIDMissing", LocalResourceFile, strCulture)) + "}";
                        return;
                   
                }
                if (string.IsNullOrEmpty(editComment))
                    commentJSON = "{\"success\":false,\"message\":" + JsonConvert.SerializeObject(
                        DotNetNuke.Services.Localization.Localization.GetString(
                            "CommentIsEmpty", LocalResourceFile, strCulture)) + "}";
                else
                {
                    // Same 2000-character cut and line-ending cleanup as AddComment, so edited
                    // comments follow the same rules.
                    if (editComment.Length > 2000)
                    {
                        editComment = editComment.Substring(0, 2000);
                    }

                    editComment = editComment.Replace("\r\n", "\n").Replace(@"\", "");
                         
                            // A CommentID of 0 on the returned object means no comment has that
                            // id.
                            MediaComment oMediaCommentInfo = objDmc.GetComment(commentId);
                            if (oMediaCommentInfo.CommentID == 0)
                            {
                                commentJSON = "{\"success\":false,\"message\":" + JsonConvert.SerializeObject(
                                            DotNetNuke.Services.Localization.Localization.GetString(
                                                "CommentNotExist", LocalResourceFile, strCulture)) + "}";
                                return;
                            }
                           
                            // The editor's IP replaces the stored one. DateAdded and the author
                            // fields are kept.
                            oMediaCommentInfo.AuthorIP = _context.Request.UserHostAddress.ToString();
                            oMediaCommentInfo.RawComment = editComment;
                            oMediaCommentInfo.FormatedComment = @"<div class=""rtecenter"">" + HttpUtility.HtmlEncode(editComment).Replace("\n", "<br />") + "</div>";
                            oMediaCommentInfo.Approved = true;

                            // Update returns 0 on failure.
                            int nMediaID = objDmc.Update(oMediaCommentInfo);
                            if (nMediaID != 0)
                            {
                                // The response returns the new HTML and the original DateAdded,
                                // formatted in the request or default culture without time zone
                                // conversion.
                                commentJSON = "{'success':true,'data':{'FormatedComment':" +
                                              JsonConvert.SerializeObject(oMediaCommentInfo.FormatedComment) +
                                              ",'DateTimeFormated':" +
                                              JsonConvert.SerializeObject(
                                                  oMediaCommentInfo.DateAdded.ToString(
                                                      CultureInfo.CreateSpecificCulture(string.IsNullOrEmpty(strCulture)
                                                          ? _portalSettings.DefaultLanguage
                                                          : strCulture))) + "}}";
                            }
                            else
                            {
                                commentJSON = "{\"success\":false,\"message\":" + JsonConvert.SerializeObject(
                                            DotNetNuke.Services.Localization.Localization.GetString(
                                                "InternalError", LocalResourceFile, strCulture)) + "}";
                            }
                        }
                    
            }
            catch (Exception ex)
            {
                commentJSON = "{\"success\":false,\"message\":" + JsonConvert.SerializeObject(ex.Message) + "}";
            }

        }

        /// <summary>
        /// Records an up or down vote on a module comment, with the session tracking each comment's
        /// last vote. It computes two deltas for VoteOnComment from the requested direction and the
        /// earlier session vote, then updates the session so a second identical click cancels the
        /// first.
        /// </summary>
        public void CommentVote()
        {
            try
            {
                int pictureCommentID = 0;
                if (
                    !int.TryParse(_context.Request.Params[GarratraStrings.PictureCommentId],
                        out pictureCommentID))
                {
                    commentJSON = "{\"success\":false,\"message\":" + JsonConvert.SerializeObject(DotNetNuke.Services.Localization.Localization.GetString("CommentIDMissing", LocalResourceFile, strCulture)) + "}";
                    return;
                }
                else
                {
                    // Any direction other than the Down value counts as an up vote.
                    var vote = GarratraStrings.Up;
                    if (_context.Request.Params[GarratraStrings.Direction] == GarratraStrings.Down)
                        vote = GarratraStrings.Down;

                    // By default an up vote sends (1, 0) and a down vote sends (0, 1) as
                    // numberOfVotes and upDown.
                    var numberOfVotes = 1;
                    var upDown = 0;
                    if (vote == GarratraStrings.Down)
                    {
                        numberOfVotes = 0;
                        upDown = 1;
                    }

                    // The earlier vote in this session cancels itself. After an earlier Up,
                    // numberOfVotes becomes -1: up again sends (-1, 0) and down sends (-1, 1).
                    // After an earlier Down, upDown becomes -1: up sends (1, -1) and down again
                    // sends (0, -1).
                    if (_context.Session[GarratraStrings.CommentVote + pictureCommentID.ToString()] != null)
                    {
                        if (_context.Session[GarratraStrings.CommentVote + pictureCommentID.ToString()].ToString() == GarratraStrings.Up)
                            numberOfVotes = -1;
                        else if (_context.Session[GarratraStrings.CommentVote + pictureCommentID.ToString()].ToString() == GarratraStrings.Down)
                            upDown = -1;
                    }

                    // The vote is sent before the comment is checked for existence, and the lookup
                    // afterwards only decides which response is returned.
                    objDmc.VoteOnComment(pictureCommentID, numberOfVotes, upDown);
                    var oMediaCommentInfo = objDmc.GetComment(pictureCommentID);
                    if (oMediaCommentInfo.CommentID == 0)
                    {
                        commentJSON = "{\"success\":false,\"message\":" + JsonConvert.SerializeObject(DotNetNuke.Services.Localization.Localization.GetString("CommentNotExist", LocalResourceFile, strCulture)) + "}";
                        return;
                    }
                    else
                    {
                        // The session follows the result: a new up vote stores Up, a repeated up
                        // clears it, a new down vote stores Down, and a repeated down clears it.
                        // For example, Up then Down stores Down, because upDown is 1 in that case.
                        if (vote == GarratraStrings.Up)
                        {
                            if (numberOfVotes == 1)
                                _context.Session[GarratraStrings.CommentVote + pictureCommentID.ToString()] = GarratraStrings.Up;
                            else if (numberOfVotes == -1)
                                _context.Session[GarratraStrings.CommentVote + pictureCommentID.ToString()] = null;
                        }
                        else if (upDown == 1)
                            _context.Session[GarratraStrings.CommentVote + pictureCommentID.ToString()] = GarratraStrings.Down;
                        else if (upDown == -1)
                            _context.Session[GarratraStrings.CommentVote + pictureCommentID.ToString()] = null;

                        commentJSON = "{\"success\":true}";
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                commentJSON = "{\"success\":false,\"message\":" + JsonConvert.SerializeObject(ex.Message) + "}";
            }
        }

        /// <summary>
        /// Deletes a comment. With a numeric PictureID it deletes a platform journal comment, which
        /// only its author or an administrator may do. Without one it deletes a module comment,
        /// which needs the CommentDeleting flag.
        /// </summary>
        public void DeleteComment()
        {
            try
            {
                int commentId = 0;
                if (!int.TryParse(_context.Request.Params["commentID"], out commentId))
                {
                    // This lookup passes no culture, unlike most messages in this class.
                    commentJSON = "{\"success\":false,\"message\":" + JsonConvert.SerializeObject(DotNetNuke.Services.Localization.Localization.GetString("CommentIDMissing", LocalResourceFile)) + "}";
                    return;
                }
                var journalId = 0;
                // Delete as a Journal
                if (int.TryParse(_context.Request[GarratraStrings.PictureID], out journalId))
                {
                    
                    // The stored comment is read first so its author can be compared with the
                    // current user.
                    var itemJournal = EDSJournalController.GetComment(commentId);
                    if (_currentUser.UserID == itemJournal.UserId || _currentUser.IsInRole(_portalSettings.AdministratorRoleName))
                    {
                        EDSJournalController.DeleteComment(journalId, commentId);
                        commentJSON = "{\"success\":true}";
                    }
                    else
                    {
                        commentJSON = "{\"success\":false,\"message\":" + JsonConvert.SerializeObject(
                                    DotNetNuke.Services.Localization.Localization.GetString(
                                        "UnauthorizedCommenting", LocalResourceFile, strCulture)) + "}";
                    }
                    return;
                }
                // Delete as a gallery comment
                if (!objUPClass.CommentDeleting)
                {
                    commentJSON = "{\"success\":false,\"message\":" + JsonConvert.SerializeObject(
                                        DotNetNuke.Services.Localization.Localization.GetString(
                                            "UnauthorizedCommenting", LocalResourceFile, strCulture)) + "}";
                    return;
                }
                // Delete results 0 and 1 both count as success, and -1 means the item does not
                // exist. Any other value leaves commentJSON unchanged.
                switch (objDmc.Delete(commentId))
                {
                    case 0:
                    case 1:
                        commentJSON = "{\"success\":true}";
                        break;
                    case -1:
                        commentJSON = "{\"success\":false,\"message\":" + JsonConvert.SerializeObject(DotNetNuke.Services.Localization.Localization.GetString("PictureNotExist", LocalResourceFile, strCulture)) + "}";
                        break;
                }


            }
            catch (Exception ex)
            {
                commentJSON = "{\"success\":false,\"message\":" + JsonConvert.SerializeObject(ex.Message) + "}";
            }
        }
        /// <summary>
        /// Rates a journal item from 1 to 5 and returns the new average. AllowToRate is always set
        /// to true in ProcessRequest before any action runs.
        /// </summary>
        private void JournalRating()
        {
            if (!objUPClass.AllowToRate)
            {
                commentJSON = "{\"success\":false,\"message\":" + JsonConvert.SerializeObject(DotNetNuke.Services.Localization.Localization.GetString("UnauthorizedVoting", LocalResourceFile)) + "}";
                return;
            }
            try
            {
                int entry = 0;
                if (!int.TryParse(_context.Request[GarratraStrings.JournalItemID], out entry))
                {
                    commentJSON = "{\"success\":false,\"message\":" + JsonConvert.SerializeObject(DotNetNuke.Services.Localization.Localization.GetString("JournalItemIDMissing", LocalResourceFile, strCulture)) + "}";
                    return;
                }

                int rating = 0;
                if (!int.TryParse(_context.Request.Params[GarratraStrings.Rate], out rating))
                {
                    commentJSON = "{\"success\":false,\"message\":" + JsonConvert.SerializeObject(DotNetNuke.Services.Localization.Localization.GetString("RatingIsMissing", LocalResourceFile, strCulture)) + "}";
                    return;
                }
                else
                {
                    // Values outside 1 to 5, such as 0 or 6, are rejected before anything is
                    // stored.
                    if (rating < 1 || rating > 5)
                    {
                        commentJSON = "{\"success\":false,\"message\":" + JsonConvert.SerializeObject(DotNetNuke.Services.Localization.Localization.GetString("InvalidRating", LocalResourceFile, strCulture)) + "}";
                        return;
                    }
                    else
                    {
                        // This session key blocks repeat ratings only for anonymous users, because
                        // it is set only when the user id is -1. Registered users skip this check.
                        if (_context.Session["mediaRating" + entry.ToString()] == null)
                        {
                            // UpdateMediaRating returns -1 on failure.
                            if (GravityGalleryController.UpdateMediaRating(_currentUser.UserID, entry, rating) != -1)
                            {
                                // Computed only to be passed as the resource file argument of the
                                // NoRating lookup below.
                                var absLocation = System.Web.VirtualPathUtility.ToAbsolute(
                                    "~/" + DotNetNuke.Common.Globals.glbImagePath + "spacer.gif");

                                var mediaRating = GravityGalleryController.GetMediaRating(entry);
                                // A non-zero average is written without quotes using the format
                                // "0.#" in the invariant culture, so 3.5 stays "3.5" and 4.0
                                // becomes "4". A zero average uses the NoRating text.
                                commentJSON = "{\"success\":true,\"message\":" + (mediaRating == 0 ? DotNetNuke.Services.Localization.Localization.GetString("NoRating", absLocation) : mediaRating.ToString(@"0.#", CultureInfo.InvariantCulture)) + "}";
                                if (_currentUser.UserID == -1)
                                    _context.Session["mediaRating" + entry.ToString()] = rating;
                            }
                            else
                            {
                                commentJSON = "{\"success\":false,\"message\":" + JsonConvert.SerializeObject(
                                            DotNetNuke.Services.Localization.Localization.GetString(
                                                "VotingFailed", LocalResourceFile, strCulture)) + "}";
                            }
                        }
                        else
                        {
                            commentJSON = "{\"success\":false,\"message\":" + JsonConvert.SerializeObject(
                                        DotNetNuke.Services.Localization.Localization.GetString(
                                            "VotingFailed", LocalResourceFile, strCulture)) + "}";
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                commentJSON = "{\"success\":false,\"message\":" + JsonConvert.SerializeObject(ex.Message) + "}";
            }
        }
        /// <summary>
        /// Follows or unfollows the user in _userUser. FollowerMethod "1" follows and "0"
        /// unfollows. Asking for the state that already exists still reports success and makes no
        /// call.
        /// </summary>
        private void RelationshipFollow()
        {
            var action = _context.Request.Params["FollowerMethod"];
            // && binds tighter than ||, so this rejects a missing value or any value other than
            // "1" and "0".
            if (action == null || action != "1" && action != "0")
            {
                commentJSON = "{\"success\":false}";
                return;
            }
            try
            {
                // Looks up whether a following relationship already exists between _userUser and
                // the current user, before deciding whether to call FollowUser or UnFollowUser.
                var followingRelationship = RelationshipController.Instance.GetFollowingRelationship(_userUser, _currentUser);
                if (followingRelationship == null)
                {
                    if (action == "1")
                    {
                        FollowersController.Instance.FollowUser(_userUser);
                        commentJSON = "{\"success\":true}";
                    }
                    else
                        commentJSON = "{\"success\":true}";
                }

                else
                {
                    if (action == "1")
                        commentJSON = "{\"success\":true}";
                    else
                    {
                        FollowersController.Instance.UnFollowUser(_userUser);
                        commentJSON = "{\"success\":true}";
                    }
                }
            }
            catch (Exception ex)
            {
                commentJSON = "{\"success\":false,\"message\":" + JsonConvert.SerializeObject(ex.Message) + "}";
            }
        }
        /// <summary>
        /// Changes the friendship with _userUser and returns canSendRequest, which tells the client
        /// whether a new request can be sent. With no relationship, "1" sends a request. With an
        /// existing one, "1" leaves it unchanged if accepted or sent by the current user, accepts
        /// it if the other user sent it, or asks again for any other status. "0" deletes any
        /// existing relationship.
        /// </summary>
        private void RelationshipFriend()
        {
            var action = _context.Request.Params["FriendAction"];
            if (action == null || action != "1" && action != "0")
            {
                commentJSON = "{\"success\":false}";
                return;
            }
            try
            {
                // The friend relationship is looked up with the current user first and the target
                // user second.
                var friendRelationship = RelationshipController.Instance.GetFriendRelationship(_currentUser, _userUser);
                if (friendRelationship == null)
                {
                    if (action == "1")
                    {
                        FriendsController.Instance.AddFriend(_userUser);
                        commentJSON = "{\"success\":true,\"canSendRequest\":false}";
                    }
                    else
                        commentJSON = "{\"success\":true,\"canSendRequest\":true}";
                }
                else
                {
                    if (action == "1")
                    {
                        if (friendRelationship.Status == RelationshipStatus.Accepted)
                            commentJSON = "{\"success\":true,\"canSendRequest\":true}";
                        else if (friendRelationship.Status == RelationshipStatus.Pending)
                        {
                            // A pending request that the current user created stays pending, so no
                            // second request can be sent yet.
                            if (friendRelationship.CreatedByUserID == _currentUser.UserID)
                                commentJSON = "{\"success\":true,\"canSendRequest\":false}";
                            else
                            {
                                // A pending request from the other user is accepted by this call,
                                // after which canSendRequest is true.
                                FriendsController.Instance.AcceptFriend(_userUser);
                                commentJSON = "{\"success\":true,\"canSendRequest\":true}";
                            }
                        }
                        else
                        {
                            FriendsController.Instance.AddFriend(_userUser);
                            commentJSON = "{\"success\":true,\"canSendRequest\":false}";
                        }
                    }
                    else
                    {
                        FriendsController.Instance.DeleteFriend(_userUser);
                        commentJSON = "{\"success\":true,\"canSendRequest\":true}";
                    }
                }
            }
            catch (Exception ex)
            {
                commentJSON = "{\"success\":false,\"message\":" + JsonConvert.SerializeObject(ex.Message) + "}";
            }
        }
        /// <summary>
        /// Builds the JSON feed for a comma-separated list of journal item ids. The
        /// aliasDateFieldName form value picks the summary, profile or group query. Each visible
        /// item with a Title gets its link, its author with friendship and following status, and
        /// its likes. Users and relationships are cached per request so that repeated authors and
        /// likers are looked up once.
        /// </summary>
        private void LoadJournalItems()
        {
            var journalItemIds = _context.Request.Form["journalIds"];
            var journalId = _context.Request.Form[GarratraStrings.JournalModuleId];
            var aliasDateFieldName = _context.Request.Form["aliasDateFieldName"];
            string aliasGroup;
            var idList = string.Empty;
            int journalModuleId;
            int aliasGroupId;
            var isAdmin = false;
            var authorized = false;
            if (journalId == null || !int.TryParse(journalId, out journalModuleId))
            {
                commentJSON = "{\"success\":false,\"message\":" + JsonConvert.SerializeObject(
                                    DotNetNuke.Services.Localization.Localization.GetString(
                                        "JournalIsMissing", LocalResourceFile, strCulture)) + "}";
                return;
            }
            if (journalItemIds == null)
            {
                commentJSON = "{\"success\":false,\"message\":" + JsonConvert.SerializeObject(
                                    DotNetNuke.Services.Localization.Localization.GetString(
                                        "JournalItemIDMissing", LocalResourceFile, strCulture)) + "}";
                return;
            }
            int itemId;
            // Items that are not integers are skipped, so "12,x,15" becomes "12,15," and then
            // "12,15" after the trailing comma is removed.
            foreach (var value in journalItemIds.Split(','))
            {
                if (int.TryParse(value, out itemId))
                    idList = idList + itemId.ToString() + ",";
            }
            // When no id survives parsing the result is an empty list, not an error.
            if (idList.Length == 0)
            {
                commentJSON = "[]";
                return;
            }
            idList = idList.Remove(idList.Length - 1);
            // Only users with a positive id may comment. The group case below can clear this
            // again.
            if (_currentUser.UserID > 0)
            {
                isAdmin = _currentUser.IsInRole(_portalSettings.AdministratorRoleName);
                authorized = true;
            }

            var journal = new DataSet();
            using (var connection = QuasaRiaConnectionManager.GetDBConnection())
            {
                switch (aliasDateFieldName)
                {
                    case "DateUpdated":
                        journal = SocialMediaBoxDB.Journal_ListForSummary(_portalSettings.PortalId, journalModuleId, _currentUser.UserID, idList);
                        break;
                    case "DateCreated":
                        aliasGroup = _context.Request.Form["aliasGroupid"];
                        if (aliasGroup == null || !int.TryParse(aliasGroup, out aliasGroupId))
                        {
                            commentJSON = "{\"success\":false,\"message\":" + JsonConvert.SerializeObject(
                                                DotNetNuke.Services.Localization.Localization.GetString(
                                                    "UsertIDMissing", LocalResourceFile, strCulture)) + "}";
                            return;
                        }
                        journal = SocialMediaBoxDB.Journal_ListForProfile(aliasGroupId, _portalSettings.PortalId, journalModuleId, _currentUser.UserID, idList);
                        break;
                    case "dateCreatedGroup":
                        aliasGroup = _context.Request.Form["aliasGroupid"];
                        if (aliasGroup == null || !int.TryParse(aliasGroup, out aliasGroupId))
                        {
                            commentJSON = "{\"success\":false,\"message\":" + JsonConvert.SerializeObject(
                                                DotNetNuke.Services.Localization.Localization.GetString(
                                                    "GroupIDMissing", LocalResourceFile, strCulture)) + "}";
                            return;
                        }
                        journal = SocialMediaBoxDB.Journal_ListForGroup(aliasGroupId, _portalSettings.PortalId, journalModuleId, _currentUser.UserID, idList);
                        var aliasRole = new RoleController().GetRole(aliasGroupId, _portalSettings.PortalId);
                        // Group items need administrator rights or membership in the group's role,
                        // otherwise CanComment and the item URL are withheld.
                        if (!(isAdmin || _currentUser.UserID > 0 && _currentUser.IsInRole(aliasRole.RoleName)))
                            authorized = false;
                        break;
                    default:
                        commentJSON = "[]";
                        return;
                }
            }
            // No visible item gives an empty list.
            if (journal.Tables[0].Rows.Count == 0)
            {
                commentJSON = "[]";
                return;
            }

            var items = string.Empty;
            var title = string.Empty;
            // Authors and likers share this cache, keyed by the user id as a string. The
            // relationship caches are keyed by the author's id.
            var users = new Dictionary<string, UserInfo>();
            var friendships = new Dictionary<int, UserRelationship>();
            var followings = new Dictionary<int, UserRelationship>();
            foreach (DataRow row in journal.Tables[0].Rows)
            {
                // ItemData is JSON deserialized into a string dictionary. Rows whose ItemData has
                // no Title are left out of the output entirely.
                var itemData = JsonConvert.DeserializeObject<Dictionary<string, string>>(row["ItemData"].ToString());
                if (itemData.ContainsKey("Title"))
                {
                    title = JsonConvert.SerializeObject(itemData["Title"]);
                    UserInfo author;
                    if (users.ContainsKey(row["UserId"].ToString()))
                        author = users[row["UserId"].ToString()];
                    else
                    {
                        // The cast needs the UserId column to hold an int.
                        author = UserController.GetUserById(_portalSettings.PortalId, (int)row["UserId"]);
                        users.Add(row["UserId"].ToString(), author);
                    }
                    // Links.Url points back at this handler with the item's journalid and
                    // journalmoduleid. CanComment and IsAdmin are written as lowercase true or
                    // false.
                    items = items + "{\"Journal\":{\"ID\":" + row["JournalId"] + ",\"Title\":" + title +
                            ",\"Summary\":" + JsonConvert.SerializeObject(row["Summary"]) +
                            ",\"Share\":{\"Title\":" + title + "},\"Links\":{\"Url\":\"" + applicationPath +
                            "DesktopModules/EasyDNNnews/SocialMediaBox.ashx?portalid=" + _portalSettings.PortalId +
                            "&moduleid=" + moduleId + "&language=" + strCulture + "&journalid=" + row["JournalId"] +
                            "&journalmoduleid=" + journalId + "\",\"CanComment\":" + authorized.ToString().ToLower() +
                            ",\"IsAdmin\":" + isAdmin.ToString().ToLower() + "}},";
                    // The Author object is written only when the user lookup found a user.
                    if (author != null)
                    {
                        items = items + "\"Author\":{\"ID\":" + author.UserID.ToString() + ",\"ProfilePic\":\"" +
                                ProfilePictureHandler.GetProfilePictureHandler() + "/" + author.UserID.ToString() +
                                "\",\"DisplayName\":" + JsonConvert.SerializeObject(author.DisplayName) +
                                ",\"DateTimeFormated\":" + JsonConvert.SerializeObject(((DateTime)row["DateCreated"]).ToShortDateString()) +
                                ",\"ProfileLink\":" + JsonConvert.SerializeObject(Globals.UserProfileURL(author.UserID)) + ",";
                        // The author is the current user only when someone is logged in and the
                        // ids match. Relationship fields are written only for other authors and
                        // only for a logged-in viewer.
                        if (_currentUser.UserID != -1 && _currentUser.UserID == author.UserID)
                            items += "\"IsCurrentUser\":true,";
                        else
                        {
                            items += "\"IsCurrentUser\":false,";
                            if (_currentUser.UserID != -1)
                            {
                                UserRelationship friendship;
                                if (friendships.ContainsKey(author.UserID))
                                    friendship = friendships[author.UserID];
                                else
                                {
                                    friendship = RelationshipController.Instance.GetFriendRelationship(_currentUser, author);
                                    friendships.Add(author.UserID, friendship);
                                }
                                // Friendship becomes "None" when there is no relationship or its
                                // status is neither Accepted nor Pending. A pending one is "Sent"
                                // when its UserId is the current user's and "Received" otherwise.
                                if (friendship == null)
                                    items += "\"Friendship\":\"None\",";
                                else if (friendship.Status == RelationshipStatus.Accepted)
                                    items += "\"Friendship\":\"Accepted\",";
                                else if (friendship.Status == RelationshipStatus.Pending)
                                {
                                    if (friendship.UserId == _currentUser.UserID)
                                        items += "\"Friendship\":\"Sent\",";
                                    else
                                        items += "\"Friendship\":\"Received\",";
                                }
                                else
                                    items += "\"Friendship\":\"None\",";

                                UserRelationship following;
                                if (followings.ContainsKey(author.UserID))
                                    following = followings[author.UserID];
                                else
                                {
                                    // Following is true only when a relationship exists and its
                                    // status is Accepted.
                                    following = RelationshipController.Instance.GetFollowingRelationship(author, _currentUser);
                                    followings.Add(author.UserID, following);
                                }
                                if (following == null || following.Status != RelationshipStatus.Accepted)
                                    items += "\"Following\":false,";
                                else
                                    items += "\"Following\":true,";
                                // This URL lets the client call the friend and follow actions for
                                // this author.
                                items = items + "\"Url\":\"" + applicationPath +
                                        "DesktopModules/EasyDNNnews/SocialMediaBox.ashx?portalid=" + _portalSettings.PortalId +
                                        "&moduleid=" + moduleId + "&language=" + strCulture + "&userid=" + author.UserID.ToString() + "\",";
                            }
                        }
                        // Every Author field ends with a comma, so the last one is always replaced
                        // by the closing brace.
                        items = items.Remove(items.Length - 1) + "},";
                    }

                    // Loads the journal item to read its likes from the item's JournalXML.
                    var journalItem = JournalController.Instance.GetJournalItem(_portalSettings.PortalId, _currentUser.UserID, (int)row["JournalId"]);
                    var currentUserLikes = false;
                    var likingUsers = new List<UserInfo>();
                    if (journalItem.JournalXML != null)
                    {
                        // Each node selected by LikeAddNote stands for one like, with the liker's
                        // id in its UserIdEn attribute.
                        XmlNodeList likeNodes = journalItem.JournalXML.DocumentElement.SelectNodes(GarratraStrings.LikeAddNote);
                        if (likeNodes != null)
                        {
                            foreach (XmlNode likeNode in likeNodes)
                            {
                                var likeUserId = Convert.ToInt32(likeNode.Attributes[GarratraStrings.UserIdEn].Value);
                                UserInfo likeUser;
                                if (users.ContainsKey(likeUserId.ToString()))
                                    likeUser = users[likeUserId.ToString()];
                                else
                                {
                                    likeUser = UserController.GetUserById(_portalSettings.PortalId, likeUserId);
                                    users.Add(likeUserId.ToString(), likeUser);
                                }
                                // The current user's own like is tracked separately, so
                                // likingUsers and the message count only other users.
                                if (_currentUser.UserID == likeUserId)
                                    currentUserLikes = true;
                                else
                                    likingUsers.Add(likeUser);
                            }
                        }
                    }
                    // The message text comes from smbCreateLikeMesage, using the number of other
                    // likers and whether the current user likes the item.
                    items = items + "\"Likes\":{\"Message\":" +
                            JsonConvert.SerializeObject(SocialMediaBoxController.smbCreateLikeMesage(likingUsers.Count, currentUserLikes, SocialMediaBoxController.LoadLikeMessageLocalization(LocalResourceFile, strCulture))) +
                            ",\"UserLikes\":" + currentUserLikes.ToString().ToLower() + ",";
                    // The like URL is added only when the viewer may comment.
                    if (authorized)
                    {
                        items = items + "\"Url\":\"" + applicationPath +
                                "DesktopModules/EasyDNNnews/SocialMediaBox.ashx?portalid=" + _portalSettings.PortalId +
                                "&moduleid=" + moduleId + "&language=" + strCulture + "&journalid=" + row["JournalId"] + "\",";
                    }
                    if (likingUsers.Count > 0)
                    {
                        items += "\"Users\":[";
                        foreach (UserInfo likingUser in likingUsers)
                        {
                            items = items + "{\"ProfilePic\":\"" + ProfilePictureHandler.GetProfilePictureHandler() + "/" +
                                    likingUser.UserID.ToString() + "\",\"DisplayName\":" +
                                    JsonConvert.SerializeObject(likingUser.DisplayName) + ",\"ProfileLink\":" +
                                    JsonConvert.SerializeObject(Globals.UserProfileURL(likingUser.UserID)) + "},";
                        }
                        // Removes the comma after the last liker and closes the Users array.
                        items = items.Remove(items.Length - 1) + "],";
                    }
                    // Replaces the trailing comma of the Likes section with "}}", which closes
                    // Likes and the item.
                    items = items.Remove(items.Length - 1) + "}},";
                }
            }
            // Rows can exist without any having a Title, which leaves items empty.
            if (items.Length == 0)
            {
                commentJSON = "[]";
                return;
            }
            commentJSON = "{\"success\":true,\"items\":[" + items.Remove(items.Length - 1) + "]}";
        }
        /// <summary>
        /// Sets or clears the current user's like on a journal item and returns a localized like
        /// message. It counts the existing likes that belong to other users, calls LikeJournalItem
        /// only when the requested state differs from the current one, and reports the count with
        /// the resulting state.
        /// </summary>
        private void JournalItemLike()
        {
            int entry = 0;
            if (!int.TryParse(_context.Request[GarratraStrings.PictureID], out entry))
            {
                commentJSON = "{\"success\":false,\"message\":" + JsonConvert.SerializeObject(DotNetNuke.Services.Localization.Localization.GetString("InvalidJournalitemId", LocalResourceFile)) + "}";
                return;
            }
            var setActionLike = false;
            // The action must be "true" or "false", in any letter case.
            if (!bool.TryParse(_context.Request[GarratraStrings.Action], out setActionLike))
            {
                commentJSON = "{\"success\":false,\"message\":" + JsonConvert.SerializeObject(DotNetNuke.Services.Localization.Localization.GetString("InvalidActionLike", LocalResourceFile)) + "}";
                return;
            }
            var itemJournal = JournalController.Instance.GetJournalItem(_portalSettings.PortalId, _currentUser.UserID, entry);
            var likeUser = false;
            var total = 0;
            // total counts the other users' likes. For example, 5 like nodes, one of them the
            // current user's, gives total 4 and likeUser true.
            if (itemJournal.JournalXML != null)
            {
                XmlNodeList likeNodes = itemJournal.JournalXML.DocumentElement.SelectNodes(GarratraStrings.LikeAddNote);
                if (likeNodes != null)
                {
                    total = likeNodes.Count;
                    foreach (XmlNode chkNode in likeNodes)
                    {
                        if (System.Convert.ToInt32(chkNode.Attributes[GarratraStrings.UserIdEn].Value.ToString()) ==
                            _currentUser.UserID)
                        {
                            likeUser = true;
                            total--;
                        }
                    }
                }
            }
            try
            {
                // The same LikeJournalItem call is made in both directions, and only when the
                // requested state differs from the current one. A repeated like or unlike
                // therefore makes no call.
                if (setActionLike)
                {
                    if (!likeUser)
                    {
                        EDSJournalController.LikeJournalItem(entry,_currentUser.UserID, _currentUser.DisplayName);
                        likeUser = true;
                    }
                }
                else
                    if (likeUser)
                    {
                        EDSJournalController.LikeJournalItem(entry, _currentUser.UserID, _currentUser.DisplayName);
                        likeUser = false;
                    }
            }
            catch (Exception)
            {
                commentJSON = "{\"success\":false,\"message\":" + JsonConvert.SerializeObject(
                                        DotNetNuke.Services.Localization.Localization.GetString(
                                            "InternalError", LocalResourceFile, strCulture)) + "}";
                return;
            }
            // The like message is sent under the key DisplayName.
            commentJSON = "{\"success\":true,\"DisplayName\":" + JsonConvert.SerializeObject(SocialMediaBoxController.smbCreateLikeMesage(total, likeUser, SocialMediaBoxController.LoadLikeMessageLocalization(LocalResourceFile, strCulture))) + "}";
        }

        /// <summary>
        /// Adds or removes a like on a gallery media item and returns its like count and the user's
        /// vote. Anonymous users are tracked through a session key for each media item.
        /// </summary>
        public void GalleryMediaLike()
        {
            if (!objUPClass.AllowToLike)
            {
                commentJSON = "{\"success\":false,\"message\":" + JsonConvert.SerializeObject(DotNetNuke.Services.Localization.Localization.GetString("UnauthorizedLiking", LocalResourceFile, strCulture)) + "}";
                return;
            }
            try
            {
                int mediaID = 0;
                if (!int.TryParse(_context.Request.Params[GarratraStrings.MediaID], out mediaID))
                    commentJSON = "{\"success\":false,\"message\":" + JsonConvert.SerializeObject(DotNetNuke.Services.Localization.Localization.GetString("PictureIDMissing", LocalResourceFile, strCulture)) + "}";
                else
                {
                    // int.TryParse sets action to 0 when the Action parameter is missing or not
                    // numeric, so the default of 1 lasts only while the parse succeeds.
                    var action = 1;
                    int.TryParse(_context.Request.Params[GarratraStrings.Action], out action);
                    // An anonymous user who already liked this item in the session is switched to
                    // action -1, and the session value is changed so this branch does not fire
                    // again.
                    if (_currentUser.UserID == -1 && _context.Session["likeMessage" + mediaID.ToString()] != null && (string)_context.Session["likeMessage" + mediaID.ToString()] == GarratraStrings.Up)
                    {
                        _context.Session["likeMessage" + mediaID.ToString()] = GarratraStrings.ResultDown + GarratraStrings.Up;
                        action = -1;
                    }

                    var resultLikes = GravityGalleryController.IncreaseNumberOfLikes(mediaID, _currentUser.UserID, action);
                    // Only an anonymous user whose resulting vote is 1 is marked in the session as
                    // having liked.
                    if (_currentUser.UserID == -1 && resultLikes.userVote == 1)
                        _context.Session["likeMessage" + mediaID.ToString()] = GarratraStrings.Up;
                    commentJSON = "{\"success\":true,\"mediaID\":" + JsonConvert.SerializeObject(mediaID) +
                        ",\"mediaLikes\":" + JsonConvert.SerializeObject(resultLikes.mediaLikes) +
                        ",\"userVote\":" + JsonConvert.SerializeObject(resultLikes.userVote) +
                        "}";
                }
            }
            catch (Exception ex)
            {
                commentJSON = "{\"success\":false,\"message\":" + JsonConvert.SerializeObject(ex.Message) + "}";
            }
        }

        /// <summary>
        /// Entry point for each request. It validates ids, portal settings and the current user,
        /// sets the culture and resource file, loads permissions and the article, then dispatches.
        /// The finally block writes commentJSON even after an early return or an exception.
        /// </summary>
        public void ProcessRequest(HttpContext context)
        {
            try
            {
                //Initialize variable to access the context to pass to different functions
                if (!int.TryParse(context.Request[GarratraStrings.ModuleId], out moduleId))
                {
                    // Messages returned this early use the default resource file and an empty
                    // culture, because those are only set further down.
                    commentJSON = "{\"success\":false,\"message\":" + JsonConvert.SerializeObject(
                                        DotNetNuke.Services.Localization.Localization.GetString(
                                            "ModuleIDMissing", LocalResourceFile, strCulture)) + "}";
                    return;
                }
                if (!int.TryParse(context.Request[GarratraStrings.PortalId], out portalId))
                {
                    commentJSON = "{\"success\":false,\"message\":" + JsonConvert.SerializeObject(
                                        DotNetNuke.Services.Localization.Localization.GetString(
                                            "PortalIDMissing", LocalResourceFile, strCulture)) + "}";
                    return;
                }
                // Portal settings and the current user are read from HttpContext.Items. If either
                // is missing the request ends with an error.
                _portalSettings = (DotNetNuke.Entities.Portals.PortalSettings)context.Items["PortalSettings"];
                if (_portalSettings == null)
                {
                    commentJSON = "{\"success\":false,\"message\":" + JsonConvert.SerializeObject(
                                       DotNetNuke.Services.Localization.Localization.GetString(
                                           "PortalSettingsMissing", LocalResourceFile, strCulture)) + "}";
                    return;
                }
                _currentUser = (DotNetNuke.Entities.Users.UserInfo)context.Items[GarratraStrings.CurrentUser];
                if (_currentUser == null)
                {
                    commentJSON = "{\"success\":false,\"message\":" + JsonConvert.SerializeObject(
                                       DotNetNuke.Services.Localization.Localization.GetString(
                                           "UserINfoMissing", LocalResourceFile, strCulture)) + "}";
                    return;
                }
                if (context.Request[GarratraStrings.Culture] != null)
                {
                    strCulture = context.Request[GarratraStrings.Culture];
                }
                // _context is set only after these checks pass. Every action reads the request
                // through it.
                _context = context;

                // Only a root application path has length 1, so only "/" is left without an extra
                // slash.
                applicationPath = context.Request.ApplicationPath + (context.Request.ApplicationPath.Length == 1 ? string.Empty : "/");

                SettingsController objSettings = new SettingsController();
                // Portal-level news settings are loaded first because the module settings are
                // derived from them.
                SettingsController.NewsPortalSettings _mainSettings = objSettings.GetPortalSettings(_portalSettings.PortalId);
                _settings = objSettings.GetModuleSettings(_mainSettings, moduleId);

                // The virtual path used for resource files, while the existence checks below use
                // ApplicationMapPath.
                string localResourcePath = this.applicationPath + _settings.ControlsPath;

                // Enable localization system with current culture.
                if (context.Request[GarratraStrings.Culture] != null)
                {
                    // Only a specific culture name matches, so "fr-FR" is accepted while a neutral
                    // "fr" falls through to the portal's default language.
                    CultureInfo[] cultures = CultureInfo.GetCultures(CultureTypes.SpecificCultures);
                    if (cultures.Any(culture => culture.Name == _context.Request[GarratraStrings.Culture].ToString()))
                    {
                        Thread.CurrentThread.CurrentCulture = new CultureInfo(_context.Request[GarratraStrings.Culture]);
                        // Resource files are looked for in order: the requested culture's resx,
                        // then the default language's resx. If neither exists, the initial
                        // LocalResourceFile value is kept.
                        if (File.Exists(DotNetNuke.Common.Globals.ApplicationMapPath + "/" + _settings.ControlsPath + ControlConstants.LocalResourceFileLocation + _context.Request[GarratraStrings.Culture] + ".resx"))
                            LocalResourceFile = localResourcePath + ControlConstants.LocalResourceFileLocation + _context.Request[GarratraStrings.Culture] + ".resx";
                        else if (File.Exists(DotNetNuke.Common.Globals.ApplicationMapPath + "/" + _settings.ControlsPath + ControlConstants.LocalResourceFileLocation + _portalSettings.DefaultLanguage + ".resx"))
                            LocalResourceFile = localResourcePath + ControlConstants.LocalResourceFileLocation + _portalSettings.DefaultLanguage + ".resx";
                    }
                    else
                    {
                        Thread.CurrentThread.CurrentCulture = new CultureInfo(_portalSettings.DefaultLanguage);
                        if (File.Exists(DotNetNuke.Common.Globals.ApplicationMapPath + "/" + _settings.ControlsPath + ControlConstants.LocalResourceFileLocation + _portalSettings.DefaultLanguage + ".resx"))
                            LocalResourceFile = localResourcePath + ControlConstants.LocalResourceFileLocation + _portalSettings.DefaultLanguage + ".resx";
                    }
                }
                else
                {
                    Thread.CurrentThread.CurrentCulture = new CultureInfo(_portalSettings.DefaultLanguage);
                    if (File.Exists(DotNetNuke.Common.Globals.ApplicationMapPath + "/" + _settings.ControlsPath + ControlConstants.LocalResourceFileLocation + _portalSettings.DefaultLanguage + ".resx"))
                        LocalResourceFile = localResourcePath + ControlConstants.LocalResourceFileLocation + _portalSettings.DefaultLanguage + ".resx";
                }
                // Applied last, to whichever resource file was chosen, using the module's
                // CustomResxFolder setting.
                LocalResourceFile = LocalizationHelper.GetResxFile(LocalResourceFile, this._settings.CustomResxFolder);

                //Get user permissions
               PermissionsController objPermissions = new PermissionsController();
                // Anonymous users (id -1) get cached permissions, at portal or module level
                // depending on PermissionsPMSource.
                if (_currentUser.UserID == -1)
                {
                    if (_settings.PermissionsPMSource)
                        edsCacheManager.GetUnregisteredUserPortalPermissionsFromCache(_portalSettings.PortalId, objPermissions, ref permissions, _currentUser, _portalSettings);
                    else
                        edsCacheManager.GetUnregisteredUserModulePermissionsFromCache(_portalSettings.PortalId, objPermissions, ref permissions, _currentUser, _portalSettings, moduleId);
                }
                else
                {
                    // Passing null as the module id requests portal-level permissions when
                    // PermissionsPMSource is set.
                    permissions = objPermissions.GetPermissions(_portalSettings.PortalId,
                        _settings.PermissionsPMSource ? null : (int?)moduleId, _currentUser, _portalSettings);
                }

                NewsDataController objDataController = new NewsDataController(_portalSettings, _currentUser, _mainSettings.DaylightSavingTime);
                
                // When no article is returned no action runs, and commentJSON keeps its current
                // value, which is empty unless an error set it.
                var objArticle = objDataController.GetArticle(_portalSettings.PortalId, _settings, permissions, portalId);
                
                if (objArticle != null)
                {
                    // Liking, rating and showing ratings are always allowed. Commenting follows
                    // AllowToComment, showing comments follows the module's AllowComments setting,
                    // and both editing and deleting follow ApproveComments.
                    objUPClass.AllowToDownload = permissions.DocumentDownload;
                    
                    objUPClass.AllowToLike = true;

                    objUPClass.AllowToRate = true;

                    objUPClass.AllowToComment = permissions.AllowToComment;

                    objUPClass.ShowComments = _settings.AllowComments;

                    objUPClass.CommentEditing = permissions.ApproveComments;

                    objUPClass.CommentDeleting = permissions.ApproveComments;

                    objUPClass.ShowRating = true;

                    objUPClass.UserID = _currentUser.UserID;

                    // A missing method parameter reaches the default case of ProcessMethod and
                    // gets MethodNotFound.
                    var method = context.Request.Params[GarratraStrings.Method];
                    ProcessMethod(method);
                }

            }
            catch (Exception ex)
            {
                // Any error that no action caught is reported with its exception message.
                commentJSON = "{\"success\":false,\"message\":" + JsonConvert.SerializeObject(ex.Message) + "}";
            }
            finally
            {
                // Runs on every path, so each request gets a UTF-8 JSON response, empty when
                // nothing set commentJSON.
                context.Response.ContentType = "application/json;charset=utf-8";
                context.Response.ContentEncoding = System.Text.Encoding.UTF8;
                context.Response.Write(commentJSON);
            }

        }

        /// <summary>
        /// Routes the method name to one action. It first rejects anonymous users for the friend,
        /// follow and journal-like actions, and loads the target user into _userUser for the friend
        /// and follow actions.
        /// </summary>
        private void ProcessMethod(string method)
        {
            if (_currentUser.UserID == -1)
            {
                // Anonymous users (id -1) get a bare success:false for these three methods, with
                // no message.
                if (method == "FriendMethod" || method == "FollowerMethod" || method == "JournalItemLike")
                {
                    commentJSON = "{\"success\":false}";
                    return;
                }
            }
            if (method == "FriendMethod" || method == "FollowerMethod")
            {
                int userID;
                // The friend and follow actions need a numeric target user id, which is resolved
                // to _userUser before RelationshipFriend or RelationshipFollow reads it.
                if (_context.Request[GarratraStrings.UserId] == null || !int.TryParse(_context.Request[GarratraStrings.UserId], out userID))
                {
                    commentJSON = "{\"success\":false,\"message\":" + JsonConvert.SerializeObject(
                                        DotNetNuke.Services.Localization.Localization.GetString(
                                            "UsertIDMissing", LocalResourceFile, strCulture)) + "}";
                    return;
                }
                _userUser = UserController.GetUserById(_portalSettings.PortalId, userID);
                if (_userUser == null)
                {
                    commentJSON = "{\"success\":false,\"message\":" + JsonConvert.SerializeObject(
                                        DotNetNuke.Services.Localization.Localization.GetString(
                                            "UserNotExist", LocalResourceFile, strCulture)) + "}";
                    return;
                }
            }
            // The comparison is case-sensitive. JournalAddFeed runs LoadJournalItems.
            switch (method)
            {
                case "ListComments":
                    ListComments();
                    break;
                case "EditComment":
                    EditComment();
                    break;
                case "DeleteComment":
                    DeleteComment();
                    break;
                case "AddComment":
                    AddComment();
                    break;
                case "JournalRating":
                    JournalRating();
                    break;
                case "CommentVote":
                    CommentVote();
                    break;
                case "GalleryMediaLike":
                    GalleryMediaLike();
                    break;
                case "FriendMethod":
                    RelationshipFriend();
                    break;
                case "FollowerMethod":
                    RelationshipFollow();
                    break;
                case "JournalItemLike":
                    JournalItemLike();
                    break;
                case "JournalAddFeed":
                    LoadJournalItems();
                    break;
                default:
                    // Unknown method names get a localized MethodNotFound message, looked up
                    // without a culture.
                    commentJSON = "{\"success\":false,\"message\":" + JsonConvert.SerializeObject(DotNetNuke.Services.Localization.Localization.GetString("MethodNotFound", LocalResourceFile)) + "}";
                    break;

            }
        }
        /// <summary>
        /// Returns false because the handler keeps per-request state in instance fields.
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
