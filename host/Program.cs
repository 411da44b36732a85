// The host example: does what DNN does for this module, and no more. It starts ASP.NET in-process
// on the site folder (the parent of this program's folder, which holds web.config), sets up a
// portal, a page, a module instance and a signed-in user in the DNN stand-in, and then, by the word
// on its command line, serves a request to a module handler or calls what DNN calls on the
// module's business controller and scheduler tasks. It prints what comes back.
using System;
using System.IO;
using System.Web.Hosting;

namespace Host
{
    public static class Program
    {
        public const string Usage =
            "usage: Host.exe <handler path>[?query] [<content type> <file to post>] | export | import <file> | search | upgrade <version> | <scheduler task>";

        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine(Usage);
                return 2;
            }
            Console.Write(Start().Run(args));
            return 0;
        }

        /// <summary>
        /// Starts ASP.NET in a new application domain on the site folder (by default the parent of
        /// this program's folder), as a web server would.
        /// </summary>
        public static Site Start(string siteDir = null)
        {
            siteDir = Path.GetFullPath(siteDir ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ".."));
            return (Site)ApplicationHost.CreateApplicationHost(typeof(Site), "/", siteDir);
        }
    }
}
