using System;
using System.Web;
using DotNetNuke.Entities.Portals;

namespace Host
{
    /// <summary>
    /// Does DNN's part at the start of each request: the portal's settings and the signed-in user
    /// go into the request's items, where the module's handlers read them.
    /// </summary>
    public sealed class SiteModule : IHttpModule
    {
        public void Init(HttpApplication application)
        {
            application.BeginRequest += OnBeginRequest;
        }

        private static void OnBeginRequest(object sender, EventArgs e)
        {
            SiteSetup.EnsureSetUp();
            HttpContext context = ((HttpApplication)sender).Context;
            context.Items["PortalSettings"] = PortalController.GetCurrentPortalSettings();
            context.Items["UserInfo"] = SiteSetup.User;
        }

        public void Dispose()
        {
        }
    }
}
