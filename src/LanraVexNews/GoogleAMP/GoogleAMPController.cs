/*
 * Passes the tracking of updated articles and the per-portal AMP creation option through to
 * GoogleAMPDB. It also works on generated AMP files on disk: it reads canonical link targets out
 * of a saved AMP page and removes a module's whole AMP folder.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Web.Hosting;

namespace EvriRen.Modules.LanraVexNews.GoogleAMP
{
    public sealed class GoogleAMPController
    {

        public static void InsertUpdatedArticle(int articleId)
        {
            GoogleAMPDB.InsertUpdatedArticle(articleId);
        }

        public static List<int> GetUpdatedArticles()
        {
            return GoogleAMPDB.GetUpdatedArticles();
        }

        public static void DeleteUpdatedArticle(int articleId)
        {
            GoogleAMPDB.DeleteUpdatedArticle(articleId);
        }

        public static bool GetCreateAMPArticlesOption(int portalId)
        {
            return GoogleAMPDB.GetCreateAMPArticlesOption(portalId);
        }

        public static List<string> GetCanonicalUrlFromAmpArticle(string articlePath)
        {
            List<string> canonicalUrlList = new List<string>();
            string articleContent = FileHelper.ReadFile(articlePath);
            if (!String.IsNullOrEmpty(articleContent))
            {
                string startingWord = "link rel=\"canonical\" href=\"";
                string finalWord = "\"";
                int wordPosition = articleContent.IndexOf(startingWord);
                while (wordPosition != -1)
                {
                    // Dropping everything up to the consumed marker makes the next IndexOf start
                    // after it; a marker with no closing quote ends the scan.
                    articleContent = articleContent.Substring(wordPosition + startingWord.Length);
                    int endingWordPosition = articleContent.IndexOf(finalWord);
                    if (endingWordPosition != -1)
                    {
                        canonicalUrlList.Add(articleContent.Substring(0, endingWordPosition));
                        wordPosition = articleContent.IndexOf(startingWord);
                    }
                    else break;
                }
            }
            return canonicalUrlList;
        }

        public static void DeleteCreatedAMPPages(int moduleId)
        {
            var ampDirectory = new DirectoryInfo(HostingEnvironment.MapPath(Defaults.AMPArticles.DefaultFolder + moduleId));
            // Deletes the module's folder recursively along with every file in it; a missing
            // folder is a no-op.
            if (ampDirectory.Exists) ampDirectory.Delete(true);
        }

    }
}
