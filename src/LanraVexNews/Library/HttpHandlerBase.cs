/*
 * Base ASP.NET handler that gathers DNN portal and user context from HttpContext.Items and portal,
 * module and tab ids from the request on each call. It records in validBaseParameters whether any
 * of these is missing or invalid, lets a subclass hook add its own checks, then passes control to
 * Process_Request. The base class never stops a request itself, so subclasses must read the flag
 * and respond.
 */
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using System;
using System.Web;
namespace EvriRen.Modules.LanraVexnews.Library
{
    /// <summary>
    /// Summary description for HttpHandlerBase
    /// </summary>
    public class HttpHandlerBase : IHttpHandler
    {
        #region Vars

        protected DotNetNuke.Entities.Portals.PortalSettings portalSettings;
        protected DotNetNuke.Entities.Users.UserInfo userInfo;
        protected int portalId;
        protected int moduleId;
        protected int tabId;

        /// <summary>
        /// Starts true and is only ever cleared, so any single failed check marks the whole request
        /// invalid.
        /// </summary>
        protected bool validBaseParameters;
        #endregion

        public HttpHandlerBase()
        {
            validBaseParameters = true;
        }

        public void ProcessRequest(HttpContext context)
        {
            portalSettings = context.Items["PortalSettings"] as PortalSettings;
            if (portalSettings == null)
                validBaseParameters = false;
            userInfo = context.Items["UserInfo"] as UserInfo;
            if (userInfo == null)
                validBaseParameters = false;

            // On a failed parse TryParse leaves the field at 0, so a missing id shows up as 0 with
            // the flag cleared; negative ids are rejected, but 0 is accepted.
            if (!int.TryParse(context.Request["PortalId"], out portalId) || portalId < 0)
                validBaseParameters = false;
            if (!int.TryParse(context.Request["ModuleId"], out moduleId) || moduleId < 0)
                validBaseParameters = false;
            if (!int.TryParse(context.Request["TabId"], out tabId) || tabId < 0)
                validBaseParameters = false;


            // Custom validation 
            if (CustomValidate(context))
                validBaseParameters = false;

            // Runs whatever the flag says, after CustomValidate has had the parsed ids and context
            // to work with.
            Process_Request(context);
        }

        /// <summary>
        /// An override returns true to mark the request invalid. It runs even when the base checks
        /// have already failed, so it may see ids of 0 and null context fields.
        /// </summary>
        protected virtual bool CustomValidate(HttpContext context)
        {
            return false;
        }

        protected virtual void Process_Request(HttpContext context)
        {
        }

        /// <summary>
        /// Ends the ASP.NET pipeline for this request once a response has been written, and
        /// swallows any exception the call raises.
        /// </summary>
        protected virtual void CompleteContext(HttpContext context)
        {
            try
            {
                context.ApplicationInstance.CompleteRequest();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// False makes ASP.NET build a new handler for each request, which the per-request instance
        /// fields depend on.
        /// </summary>
        public bool IsReusable
        {
            get { return false; }
        }

    }
}
