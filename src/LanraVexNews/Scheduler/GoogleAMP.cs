using System;
using System.IO;
using System.Collections.Generic;
using System.Web.Hosting;
using System.Net;

using DotNetNuke.Services.Scheduling;

using EvriRen.Modules.LanraVexNews.GoogleAMP;
using EvriRen.Modules.LanraVexNews.Defaults;

namespace EvriRen.Modules.LanraVexNews.Scheduler
{
    /// <summary>
    /// Defines a scheduled task responsible for notifying Google of changes to AMP articles.
    /// </summary>
    public sealed class GoogleAMP : SchedulerClient
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GoogleAMP"/> class.
        /// </summary>
        /// <param name="scheduleHistoryItem">The ScheduleHistoryItem.</param>
        public GoogleAMP(ScheduleHistoryItem scheduleHistoryItem)
        {
            this.ScheduleHistoryItem = scheduleHistoryItem;
        }

        /// <summary>
        /// Executes the scheduled task.
        /// </summary>
        public override void DoWork()
        {
            try
            {
                //notification that the event is progressing
                Progressing();

                // Each subfolder of the AMP folder holds one portal's cached AMP pages; if the
                // folder is missing the run does nothing and still succeeds.
                DirectoryInfo ampDir = new DirectoryInfo(HostingEnvironment.MapPath(AMPArticles.DefaultFolder));
                if (ampDir.Exists)
                {
                    List<int> articleIds = GoogleAMPController.GetUpdatedArticles();
                    DirectoryInfo[] portalFolders = ampDir.GetDirectories();
                    // The portal folders are listed once per run and reused for every article.
                    foreach (int articleId in articleIds)
                    {
                        //due to blank directories, we cannot simply look at the first item on the last
                        foreach (DirectoryInfo portalFolder in portalFolders)
                        {
                            // The same article id can have a cached page in more than one portal
                            // folder, so every folder is searched.
                            FileInfo[] ampFiles = portalFolder.GetFiles("amp-" + articleId + ".htm");//pattern
                            foreach (FileInfo ampFile in ampFiles)
                            {
                                // A failure on one file is swallowed so the remaining files and
                                // articles are still processed.
                                try
                                {
                                    List<string> canonicalUrls = GoogleAMPController.GetCanonicalUrlFromAmpArticle(ampFile.FullName);
                                    foreach (string canonicalUrl in canonicalUrls)
                                    {
                                        if (!string.IsNullOrEmpty(canonicalUrl))
                                        {
                                            // Requesting the canonical page causes the site to
                                            // regenerate it; the response body is never read.
                                            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(canonicalUrl);
                                            //give it a taste!
                                            using (HttpWebResponse response = request.GetResponse() as HttpWebResponse) { }
                                        }
                                    }
                                }
                                catch { }//unexpected issue
                            }
                        }
                        // The article is taken off the updated list even if its requests failed,
                        // so a failed request is not retried on the next run.
                        GoogleAMPController.DeleteUpdatedArticle(articleId);
                    }
                }
                //even if nothing happens, this was done effectively
                ScheduleHistoryItem.Succeeded = true;
            }
            catch (Exception ex)
            {
                DotNetNuke.Services.Exceptions.Exceptions.LogException(ex);
                ScheduleHistoryItem.Succeeded = false;
                // ex.Source or ex.StackTrace can be null, and calling ToString on null throws
                // inside this catch.
                ScheduleHistoryItem.AddLogNote("GoogleAMP Task Failure: " + ex.ToString() + "\r\n"
                    + ex.Data.ToString() + "\r\n"
                    + ex.Source.ToString() + "\r\n"
                    + ex.InnerException + "\r\n"
                    + ex.StackTrace.ToString() + "\r\n"
                    + ex.Message.ToString());
                Errored(ref ex);
            }
        }
    }
}
