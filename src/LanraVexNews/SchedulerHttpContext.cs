/*
 * Gives code that runs outside a web request a usable HttpContext.Current by building one from a
 * SimpleWorkerRequest. The application's physical path comes from the "APPPATH" entry in the
 * current AppDomain's data and is cached in a static field. That entry is cleared on every call,
 * so the first call must find it set and later calls depend on the cached path.
 */
using System;
using System.Web;
using System.Web.Hosting;
using System.Threading;

namespace EvriRen.Modules.LanraVexNews
{
    public static class SchedulerHttpContext
    {
        private static String m_ApplicationPhysicalPath;
        
        /// <summary>
        /// Makes a simulated request to an application and sets
        /// HttpContext.Current.
        /// </summary>
        public static void setHttpContextWithSimulatedRequest()
        {
            String applicationid = "/";
            
            if ( m_ApplicationPhysicalPath == null)
            {
                if (Thread.GetDomain().GetData("APPPATH") != null)
                {
                    m_ApplicationPhysicalPath = Thread.GetDomain().GetData("APPPATH").ToString();
                }
                else
                    throw new Exception("SchedulerHttpContext Error: ApplicationPhysicalPath is not defined!");
            }
            
            // A cached empty path triggers one more read of "APPPATH", which succeeds only if the
            // entry has been set again since it was last cleared.
            if (m_ApplicationPhysicalPath.Length == 0)
            {
                if (Thread.GetDomain().GetData("APPPATH") != null)
                {
                    m_ApplicationPhysicalPath = Thread.GetDomain().GetData("APPPATH").ToString();
                }
                else
                    throw new Exception("SchedulerHttpContext Error: ApplicationPhysicalPath has zero-length!");
            }

            Thread.GetDomain().SetData("APPPATH", null);

            
            // TrimStart removes every leading slash: a root virtual path "/" gives
            // "//Default.aspx" and then "Default.aspx", while "/site" gives "site/Default.aspx".
            String appVirtualDir = (HttpRuntime.AppDomainAppVirtualPath + "/Default.aspx")
                .TrimStart("/".ToCharArray());   // Trim the leading forward slash.
            String queryString = "";               // Query string for request

            System.IO.StringWriter sw =           // Output stream for response
                new System.IO.StringWriter();

            // Response output goes to the StringWriter above, which nothing reads afterwards.
            SimpleWorkerRequest wr =
                new SimpleWorkerRequest(applicationid, m_ApplicationPhysicalPath,
                appVirtualDir, queryString, sw);

            // Replaces whatever HttpContext.Current held on this thread.
            HttpContext.Current = new HttpContext(wr);
        }
    }
}
