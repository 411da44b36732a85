/*
 * Chooses the culture and resource files for a GetContentList response, and matches articles
 * against the current one. The constructor fills in folder paths, empty strings and the
 * friendly-URL flag. SetCultureAndResxFiles then checks the requested culture and sets the thread
 * culture. For the main, Success, Warning and Error .resx files, it looks on disk for the
 * requested culture first and then the portal default language. Small predicates compare articles
 * with CurrentArticleId, some also with ExcludedRecurringId, and ResponsMeta holds the parts of a
 * response.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Web;
using System.Web.Security;
using System.Web.SessionState;

using System.Security.Cryptography;

using System.IO;

using System.Xml.Xsl;

using System.Web.UI.WebControls;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.ComponentModel;

using DotNetNuke.Common;
using System.Security.Principal;
using DotNetNuke.Security;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Users;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Framework;
using DotNetNuke.Services.Url.FriendlyUrl;
using DotNetNuke.Entities.Host;

using DotNetNuke.Entities.Users.Social;

using DotNetNuke.Services.Localization;


using System.Web.Script.Serialization;


using System.IO.Compression;

using System.Security.AccessControl;
using System.Net.Http;

using System.Data.Common;


using DotNetNuke.Entities.Tabs;

using System.Net.NetworkInformation;


using System.Timers;

using EvriRen.Modules.LanraVexNews.FrameworkHelpers;

using System.Collections.Concurrent;
using System.Linq.Expressions;

using ImageProcessor;
using EvriRen.Modules.LanraVexnews.Library;

namespace EvriRen.Modules.LanraVexNews.ListContent.Services
{
    public partial class GetContentList : HttpHandlerBase, IRequiresSessionState
    {
        private void SetCultureAndResxFiles(string cultureName)
        {
            // This holds the same path as contentListResourcesFolder. The existence checks below
            // use this local, but the final paths at the end of the method use the field, so the
            // two must stay equal.
            string resourcesFolder = @"\DesktopModules\EasyDNNNews\Resources\AppLocalResources\ContentList";

            // The name must match a specific culture's name exactly and with the same case.
            // "de-DE" passes, but "de" (a neutral culture) and "de-de" fail and go to the
            // default-language branch.
            if (!string.IsNullOrEmpty(cultureName) && CultureInfo.GetCultures(CultureTypes.SpecificCultures).Any(culture => culture.Name == cultureName))
            {
                CultureName = cultureName;

                // Only CurrentCulture is set, and it controls how dates and numbers are formatted
                // on this request thread.
                Thread.CurrentThread.CurrentCulture = new CultureInfo(CultureName);

                // All four files are chosen in the same order: the requested culture first, then
                // the portal default language. If neither file exists, the field keeps its earlier
                // value. For CultureName "de-DE" and default "en-US", ContentList\de-DE.resx is
                // tried first, then ContentList\en-US.resx.
                if (File.Exists(Globals.ApplicationMapPath + resourcesFolder + @"\" + CultureName + ".resx"))
                {
                    // Only a leading backslash and the file name are stored here; the folder is
                    // added at the end of the method.
                    LocalResourceFile = @"\" + CultureName + ".resx";
                }
                else if (File.Exists(Globals.ApplicationMapPath + resourcesFolder + @"\" + portalSettings.DefaultLanguage + ".resx"))
                {
                    LocalResourceFile = @"\" + portalSettings.DefaultLanguage + ".resx";
                }

                if (File.Exists(Globals.ApplicationMapPath + resourcesFolder + @"\Success." + CultureName + ".resx"))
                {
                    successResxFile = @"\Success." + CultureName + ".resx";
                }
                else if (File.Exists(Globals.ApplicationMapPath + resourcesFolder + @"\Success." + portalSettings.DefaultLanguage + ".resx"))
                {
                    successResxFile = @"\Success." + portalSettings.DefaultLanguage + ".resx";
                }

                if (File.Exists(Globals.ApplicationMapPath + resourcesFolder + @"\Warning." + CultureName + ".resx"))
                {
                    warningResxFile = @"\Warning." + CultureName + ".resx";
                }
                else if (File.Exists(Globals.ApplicationMapPath + resourcesFolder + @"\Warning." + portalSettings.DefaultLanguage + ".resx"))
                {
                    warningResxFile = @"\Warning." + portalSettings.DefaultLanguage + ".resx";
                }

                if (File.Exists(Globals.ApplicationMapPath + resourcesFolder + @"\Error." + CultureName + ".resx"))
                {
                    errorResxFile = @"\Error." + CultureName + ".resx";
                }
                else if (File.Exists(Globals.ApplicationMapPath + resourcesFolder + @"\Error." + portalSettings.DefaultLanguage + ".resx"))
                {
                    errorResxFile = @"\Error." + portalSettings.DefaultLanguage + ".resx";
                }
            }
            else
            {
                // Each file is looked up for the portal default language only on this path.
                Thread.CurrentThread.CurrentCulture = new CultureInfo(portalSettings.DefaultLanguage);

                if (File.Exists(Globals.ApplicationMapPath + resourcesFolder + @"\Success." + portalSettings.DefaultLanguage + ".resx"))
                {
                    successResxFile = @"\Success." + portalSettings.DefaultLanguage + ".resx";
                }
                if (File.Exists(Globals.ApplicationMapPath + resourcesFolder + @"\Warning." + portalSettings.DefaultLanguage + ".resx"))
                {
                    warningResxFile = @"\Warning." + portalSettings.DefaultLanguage + ".resx";
                }
                if (File.Exists(Globals.ApplicationMapPath + resourcesFolder + @"\" + portalSettings.DefaultLanguage + ".resx"))
                {
                    LocalResourceFile = @"\" + portalSettings.DefaultLanguage + ".resx";
                }
                if (File.Exists(Globals.ApplicationMapPath + resourcesFolder + @"\Error." + portalSettings.DefaultLanguage + ".resx"))
                {
                    errorResxFile = @"\Error." + portalSettings.DefaultLanguage + ".resx";
                }
            }

            // Both branches end here. Each field becomes contentListResourcesFolder plus the
            // chosen name and is passed to LocalizationHelper.GetResxFile with the custom resx
            // folder. portalSettings and NewsModuleSettings must therefore be available before
            // this method runs.
            warningResxFile = LocalizationHelper.GetResxFile(contentListResourcesFolder + warningResxFile, NewsModuleSettings.CustomResxFolder);
            successResxFile = LocalizationHelper.GetResxFile(contentListResourcesFolder + successResxFile, NewsModuleSettings.CustomResxFolder);
            LocalResourceFile = LocalizationHelper.GetResxFile(contentListResourcesFolder + LocalResourceFile, NewsModuleSettings.CustomResxFolder);
            errorResxFile = LocalizationHelper.GetResxFile(contentListResourcesFolder + errorResxFile, NewsModuleSettings.CustomResxFolder);
        }

        public GetContentList()
        {
            appLocalResourcesFolder = @"\DesktopModules\EasyDNNNews\Resources\AppLocalResources";

            contentListResourcesFolder = @"\DesktopModules\EasyDNNNews\Resources\AppLocalResources\ContentList";
            // These values stay in use for any file that SetCultureAndResxFiles does not find on
            // disk.
            successResxFile = @"\DesktopModules\EasyDNNNews\Resources\AppLocalResources\SystemMsgs";
            LocalResourceFile = @"\DesktopModules\EasyDNNNews\Resources\AppLocalResources\SystemMsgs\Warning";
            warningResxFile = @"\DesktopModules\EasyDNNNews\Resources\AppLocalResources\SystemMsgs\Success";
            errorResxFile = @"\DesktopModules\EasyDNNNews\Resources\AppLocalResources\SystemMsgs\Error";
            AkMYNiYbA5 = string.Empty;
            OAGYe6urrS = string.Empty;
            // Starts as null, so IsListToDisplay and IsListToRemove throw until a value is
            // assigned.
            ExcludedRecurringId = null;
            settings = new SettingsController();
            RtIxUNngpd = string.Empty;
            CultureName = string.Empty;
            // Read once when the handler is built, so this instance keeps the host setting as it
            // was at that moment.
            useFriendlyUrls = Host.UseFriendlyUrls;
        }

        /// <summary>
        /// Holds one list response: the rendered content, a secondary list, the number of items
        /// still remaining and the text for the next action.
        /// </summary>
        [System.Serializable]
        public class ResponsMeta
        {
            public string content { get; set; }
            public string secondaryListContent { get; set; }
            public int itemsRemaining { get; set; }
            public string newActionText { get; set; }


        }

        /// <summary>
        /// Throws InvalidOperationException when ExcludedRecurringId has no value, because Nullable.Value is
        /// read directly.
        /// </summary>
        bool IsListToDisplay(Article arti)
        {

            return arti.ArticleID == CurrentArticleId && arti.RecurringID == ExcludedRecurringId.Value;
        }

        /// <summary>
        /// Uses the same ID and RecurringID test as IsListToDisplay, with the same requirement that
        /// ExcludedRecurringId has a value.
        /// </summary>
        bool IsListToRemove(Article arti)
        {

            return arti.ArticleID == CurrentArticleId && arti.RecurringID == ExcludedRecurringId.Value;
        }
        /// <summary>
        /// Matches on ArticleID alone, so every recurrence of the current article qualifies. The
        /// two predicates above also require the RecurringID. SimpleClone uses the same test as
        /// this one.
        /// </summary>
        bool PreExReg(Article arti)
        {
            return arti.ArticleID == CurrentArticleId;
        }
        bool SimpleClone(Article arti)
        {
            return arti.ArticleID == CurrentArticleId;

        }

        /// <summary>
        /// Maps a category to its CategoryID in a form that can be passed as a selector delegate.
        /// </summary>
        static int SelectCategory(EvriRen.Modules.LanraVexNews.Categories.Category cat)
        {
            return cat.CategoryID;
        }

    }
}
