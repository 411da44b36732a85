/*
 * Serves a JSON reply with recent-comment list HTML for a module, meant for AJAX/JSONP callers.
 * CustomValidate reads the query values "n" and "totalCounts" and loads the recent-comments,
 * portal and module settings into fields. Process_Request then uses those fields to build a
 * RecentCommentsPageController and writes its list-item HTML, plus the total count when asked for.
 * Empty results and caught exceptions both give a 204 with no body instead of an error.
 */
using System.Text;
using System.Web;
using System.Web.SessionState;

using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Modules;

using EvriRen.Modules.LanraVexNews.Comments;
using EvriRen.Modules.LanraVexnews;
using EvriRen.Modules.LanraVexnews.Library;

namespace EvriRen.Modules.LanraVexNews.Widgets.RecentComments.Services
{
    /// <summary>
    /// Defines an HttpHandler for Recent Comments accessible via JavaScript AJAX/JSONP
    /// </summary>
    public class RecentCommentsHtml : HttpHandlerBase, IRequiresSessionState
    {
        /// <summary>
        /// Comment count parsed from the "n" query value; CustomValidate rejects anything below 1.
        /// </summary>
        private int numberOfCommentsToShow = 0;
        private bool getTotalCounts = false;

        /// <summary>
        /// These three settings objects are filled in CustomValidate and read later by
        /// Process_Request.
        /// </summary>
        private RecentCommentsSettings recentCommentsSettings { get; set; }
        private SettingsController.NewsPortalSettings NewsPortalSettings { get; set; }
        private SettingsController.NewsModuleSettings NewsModuleSettings { get; set; }

        /// <summary>
        /// Validates conditions specific to this handler
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        protected override bool CustomValidate(HttpContext context)
        {
            // Returning true here means validation failed: for example "n=0" or "n=abc" stops
            // processing.
            if (!int.TryParse(context.Request["n"], out this.numberOfCommentsToShow) || this.numberOfCommentsToShow < 1) { return true; }
            // A missing "totalCounts" value fails too, because bool.TryParse accepts only values
            // such as "true" or "false".
            if (!bool.TryParse(context.Request["totalCounts"], out this.getTotalCounts)) { return true; }

            //validate the settings
            this.recentCommentsSettings = new RecentCommentsController().GetSettings(this.portalId, this.moduleId);
            if (this.recentCommentsSettings == null) { return true; }

            //validate the settings
            SettingsController settingsController = new SettingsController();
            this.NewsPortalSettings = settingsController.GetPortalSettings(this.portalId);
            if (this.NewsPortalSettings == null) { return true; }

            // Module settings come from the module named by OpenInModuleId in the recent-comments
            // settings, not from this handler's module, and they need the portal settings loaded
            // just above.
            this.NewsModuleSettings = settingsController.GetModuleSettings(this.NewsPortalSettings, this.recentCommentsSettings.OpenInModuleId);
            if (this.NewsModuleSettings == null) { return true; }

            //at this point all is valid
            return false;
        }

        /// <summary>
        /// Builds the data and writes to the client
        /// </summary>
        /// <param name="context"></param>
        protected override void Process_Request(HttpContext context)
        {
            // The body is JSON, but the content type is set to text/plain.
            context.Response.ContentType = "text/plain";
            context.Response.ContentEncoding = Encoding.UTF8;

            try
            {
                if (!validBaseParameters) //fail validation
                {
                    context.Response.StatusCode = 400;//bad request
                    CompleteContext(context);
                    return;
                }

                // An Expires value of -1 marks the reply as already expired, so clients fetch
                // fresh comments on each call.
                context.Response.Expires = -1; //disable client caching
                context.Response.StatusCode = 200;//OK

                //setup a RecentComments Page Controller and allow it to render the Raw HTML for output
                RecentCommentsPageController controller = new RecentCommentsPageController(
                                                                    context,
                                                                    new ModuleController().GetModule(this.moduleId, Null.NullInteger),
                                                                    this.portalSettings,
                                                                    this.userInfo,
                                                                    this.NewsModuleSettings,
                                                                    this.NewsPortalSettings,
                                                                    new PermissionsController().GetPermissions(this.portalSettings, this.userInfo, this.NewsModuleSettings),
                                                                    this.recentCommentsSettings,
                                                                    this.numberOfCommentsToShow
                                                                    );

                // With no comments, the reply stops at 204 before any HTML is built.
                if (controller.CommentsPage.RecentCommentList.Count == 0)
                {
                    //if nothing to show send back a 204 No content and stop processing
                    context.Response.StatusCode = 204; //No Content
                    CompleteContext(context);
                    return;
                }

                StringBuilder recentCommentsHtml = new StringBuilder(controller.GetListItemsHtml());

                if (recentCommentsHtml.Length > 0)
                {
                    // Builds the reply object, for example
                    // {"html":"<li>…</li>","totalComments":42} when totalCounts=true.
                    var returnData = new System.Collections.Generic.Dictionary<string, object> { { "html", recentCommentsHtml.ToString() } };

                    if (this.getTotalCounts)
                    {
                        returnData.Add("totalComments", controller.CommentsPage.AllCount);
                    }

                    context.Response.Write(JsonHelper.Serialize(returnData));
                }
                else
                {
                    // The list had comments but rendered to empty HTML, so the reply is 204 with
                    // no body.
                    context.Response.StatusCode = 204;
                }
            }
            catch (System.Exception ex)
            {
                // Errors are logged and reported as 204, so the client sees no content and not a
                // server error.
                context.Response.StatusCode = 204;
                DataAccess.LogException(ex, "RecentComments Service: GetRecentCommentsHtml", 1, this.portalSettings);
            }

            // Reached after success, empty HTML and caught exceptions; the early-return paths call
            // CompleteContext themselves.
            CompleteContext(context);
        }

    }
}
