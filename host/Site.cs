using System;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Hosting;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Services.Scheduling;

namespace Host
{
    /// <summary>
    /// The site, living in the ASP.NET application domain: what DNN does for the module there.
    /// </summary>
    public sealed class Site : MarshalByRefObject
    {
        /// <summary>The business controller class that the module's definition names to DNN.</summary>
        public const string BusinessControllerClass = "EvriRen.Modules.LanraVexNews.LanraVexNewsController, EvriRen.Modules.LanraVexNews";

        public string Run(string[] args)
        {
            SiteSetup.EnsureSetUp();
            switch (args[0].ToLowerInvariant())
            {
                case "export":
                    return BusinessController<IPortable>().ExportModule(SiteSetup.ModuleId);
                case "import":
                    BusinessController<IPortable>().ImportModule(SiteSetup.ModuleId, File.ReadAllText(args[1]), SiteSetup.ModuleVersion, SiteSetup.UserId);
                    return "imported" + Environment.NewLine;
                case "search":
                    var documents = BusinessController<ModuleSearchBase>().GetModifiedSearchDocuments(SiteSetup.Module, DateTime.MinValue);
                    return string.Join(Environment.NewLine, documents.Select(d => d.UniqueKey + " " + d.Title)) + Environment.NewLine;
                case "upgrade":
                    return BusinessController<IUpgradeable>().UpgradeModule(args.Length > 1 ? args[1] : SiteSetup.ModuleVersion) + Environment.NewLine;
            }
            Type task = Type.GetType(BusinessControllerClass, true).Assembly.GetTypes()
                .FirstOrDefault(t => t.Name == args[0] && typeof(SchedulerClient).IsAssignableFrom(t));
            if (task != null)
                return RunTask(task);
            return args.Length > 2 ? Request(args[0], args[1], File.ReadAllBytes(args[2])) : Request(args[0]);
        }

        /// <summary>
        /// Serves one request ("path?query") through ASP.NET and the site's web.config; with a body
        /// (of the given content type) it is a POST.
        /// </summary>
        public string Request(string pathAndQuery, string contentType = null, byte[] body = null)
        {
            SiteSetup.EnsureSetUp();
            int q = pathAndQuery.IndexOf('?');
            string page = q < 0 ? pathAndQuery : pathAndQuery.Substring(0, q);
            string query = q < 0 ? string.Empty : pathAndQuery.Substring(q + 1);
            var output = new StringWriter();
            HttpRuntime.ProcessRequest(new SiteRequest(page, query, output, contentType, body));
            output.Flush();
            return output.ToString();
        }

        /// <summary>
        /// Runs a scheduler task as DNN's scheduler does: built with a history item, then DoWork.
        /// </summary>
        private static string RunTask(Type task)
        {
            var history = new ScheduleHistoryItem();
            var client = (SchedulerClient)Activator.CreateInstance(task, history);
            // DNN's scheduler threads map site paths without a request; Mono's HostingEnvironment
            // maps them only with a current HttpContext, so the task gets an empty one.
            HttpContext.Current = new HttpContext(new SimpleWorkerRequest(string.Empty, string.Empty, TextWriter.Null));
            client.DoWork();
            return (history.Succeeded ? "succeeded" : "failed") + Environment.NewLine + history.LogNotes + Environment.NewLine;
        }

        private static T BusinessController<T>() where T : class
        {
            return (T)Activator.CreateInstance(Type.GetType(BusinessControllerClass, true));
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
