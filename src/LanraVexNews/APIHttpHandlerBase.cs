using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using System;
using System.Web;
using System.Web.Script.Serialization;
using System.Collections.Generic;

namespace EvriRen.Modules.LanraVexNews
{
    public class APIHttpHandlerBase : IHttpHandler
    {
        #region Base Members
        protected PortalSettings PortalSettings;
        protected UserInfo UserInfo;
        protected int PortalId;
        protected int TabId;
        protected int ModuleId;
        protected string Action;
        protected JavaScriptSerializer JavaScriptSerializer;
        protected bool ValidBaseParameters;
        #endregion

        public APIHttpHandlerBase()
        {
            JavaScriptSerializer = new JavaScriptSerializer();
            ValidBaseParameters = true;
        }

        #region Base Process Methods
        public void ProcessRequest(HttpContext context)
        {
            // Action must match one of these names exactly, including case, or the request is
            // marked invalid; ThemeSelection, the handler built on this base, reads the last two.
            List<string> Actions = new List<string>() { "UploadFileFleuploader", "RemoveFleuploader", "getthemes", "savetheme" };

            //*** RETRIEVE DNN CONTEXT OBJECTS FROM CURRENT USER CONTEXT ***//
            PortalSettings = context.Items["PortalSettings"] as PortalSettings;
            if (PortalSettings == null)
            {
                ValidBaseParameters = false;
            }
            UserInfo = context.Items["UserInfo"] as UserInfo;
            if (UserInfo == null)
            {
                ValidBaseParameters = false;
            }

            //Verify if the user is a Super User or Administrator
            if (UserInfo != null && PortalSettings != null && !UserInfo.IsSuperUser && !UserInfo.IsInRole(this.PortalSettings.AdministratorRoleName))
            {
                ValidBaseParameters = false;
            }

            // CHECK THAT THE DEFAULT PARAMETERS RECEIVED FROM THE POST WERE SENT
            // AND ALSO PARSE THEM TO THE MEMBERS 
            if (!int.TryParse(context.Request["PortalId"], out PortalId) || PortalId < 0)
            {
                ValidBaseParameters = false;
            }
            if (!int.TryParse(context.Request["TabId"], out TabId) || TabId < 0)
            {
                ValidBaseParameters = false;
            }
            if (!int.TryParse(context.Request["ModuleId"], out ModuleId) || ModuleId < 0)
            {
                ValidBaseParameters = false;
            }
            if (String.IsNullOrEmpty(context.Request["Action"]))
            {
                ValidBaseParameters = false;
            }
            else
            {
                Action = context.Request["Action"];
                if (!Actions.Contains(Action))
                {
                    ValidBaseParameters = false;
                }
            }

            //***  CONTINUE WITH THE PROCESS FROM DESCENDANT FROM OVERRIDE  ***//
            Process_Request(context);
        }

        /// <summary>
        /// This runs after all checks, even when they fail. Overrides must test ValidBaseParameters
        /// before acting on the parsed ids, Action or UserInfo.
        /// </summary>
        protected virtual void Process_Request(HttpContext context)
        {
        }

        /// <summary>
        /// Any exception from CompleteRequest is swallowed, so ending the request never throws to
        /// the caller.
        /// </summary>
        protected virtual void CompleteContext(HttpContext context)
        {
            try
            {
                context.ApplicationInstance.CompleteRequest();
            }
            catch { }
        }
        #endregion

        #region IsReusable

        /// <summary>
        /// Returns false because every field holds state for one request, and ValidBaseParameters
        /// is set to true only in the constructor. A reused instance would keep a false value from
        /// an earlier request.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
        #endregion
    }
}
