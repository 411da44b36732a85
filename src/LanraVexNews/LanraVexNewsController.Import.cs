/*
 * Imports a news module's settings from an XML package as the IPortable import step of this
 * controller. It first checks that the target module, its portal and the required XML sections
 * exist. It then decides whether the package came from the same portal by comparing portal GUIDs.
 * Portal-wide settings, generated role permissions and portal gallery integration are written only
 * when the portal has no news settings yet or the package forces a reset. Module settings are
 * saved next and the module's old filters are cleared, before role and user permissions and, for
 * same-portal imports, category, author, group, tag, article and custom-field filters are read
 * back. Most steps sit in their own try/catch that logs through DataAccess.LogException and
 * carries on, so one failed section does not stop the others.
 */
#region "Usings"

using System;
using System.Data;
using System.Data.SqlClient;

using System.Web;

using DotNetNuke.Services.Search;
using DotNetNuke.Security;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Users;
using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Services.Tokens;
using DotNetNuke.Services.Social.Notifications;

using System.Collections.Generic;
using System.Linq;
using System.Xml;
using DotNetNuke.Common.Lists;


using System.IO;

using DotNetNuke.Web.Client;

using System.Runtime.Serialization.Json;
using Newtonsoft.Json;

using System.Xml.Linq;
using DotNetNuke.Security.Roles;
using System.Web.Script.Serialization;
using System.Web.UI;
using DotNetNuke.Framework;

using System.Drawing.Imaging;
using System.Drawing.Design;

using DataAccess = EvriRen.Modules.LanraVexNews.DataAccess;


using ImageProcessor;
using ImageProcessor.Imaging;
using ImageProcessor.Plugins.WebP.Imaging.Formats;
using ImageProcessor.Imaging.Formats;

using DotNetNuke.Entities.Host;

using System.Text.RegularExpressions;

using TweetSharp;

using EvriRen.Modules.LanraVexNews.CustomFields;

#endregion

namespace EvriRen.Modules.LanraVexNews
{
    public partial class LanraVexNewsController : ModuleSearchBase, IUpgradeable, IPortable
    {

        #region "IPortable Members"

        // Import
        public void ImportModule(int moduleId, string content, string version, int userId)
        {
            // Everything below runs inside one outer try. An exception that no inner handler
            // catches, such as one from a malformed content string, ends the import at that point.
            // It is logged, and the method then returns normally instead of rethrowing.
            try
            {
                // Looks the target module up with Null.NullInteger as the tab argument. If the
                // module can't be found, the import stops silently, because every later step needs
                // its PortalID.
                ModuleInfo modInfo = new ModuleController().GetModule(moduleId, Null.NullInteger);
                if (modInfo == null) return;

                // The portal record supplies the GUID used for the same-portal test and the
                // administrator role ID used when default permissions are built. Without it
                // nothing is imported.
                ImportExportDB.DnnPortalSetting dnnPortal = ImportExportDB.getDnnPortalSettings(modInfo.PortalID);
                if (dnnPortal == null) return;

                // Globals.GetContent loads the content string as XML and returns the NewsModule
                // node. If that node is absent, the result is null and the next line throws, which
                // the outer handler logs.
                XmlNode xmlContent = DotNetNuke.Common.Globals.GetContent(content, "NewsModule");

                // Both top-level sections must exist and have child nodes. A package lacking
                // either one is ignored as a whole, even if the other part could have been
                // applied.
                if (xmlContent.SelectSingleNode("NewsSettings") == null || !xmlContent.SelectSingleNode("NewsSettings").HasChildNodes) return;

                if (xmlContent.SelectSingleNode("ForModuleSettings") == null || !xmlContent.SelectSingleNode("ForModuleSettings").HasChildNodes) return;

                XmlNode forModuleSettingsNode = xmlContent.SelectSingleNode("ForModuleSettings");
                XmlNode xmlNewsSettings = xmlContent.SelectSingleNode("NewsSettings");
                // The nested NewsSettings node holds the portal-level settings. It is required
                // here even when the portal already has settings and this section will not be
                // read.
                if (xmlNewsSettings.SelectSingleNode("NewsSettings") == null || !xmlNewsSettings.SelectSingleNode("NewsSettings").HasChildNodes)
                    return;
                // Role permissions are likewise required up front, although they are only read
                // later when the module does not take permissions from the portal.
                if (forModuleSettingsNode.SelectSingleNode("PremissionsSettings") == null || !forModuleSettingsNode.SelectSingleNode("PremissionsSettings").HasChildNodes)
                    return;

                // isInPortal is true only when the exported PortalGUID text equals the target
                // portal's GUID. An absent or empty PortalGUID leaves it false, so the package is
                // handled as coming from another portal. The flag decides whether module links are
                // reset, whether sharing lists are restored and whether filters are refilled.
                bool isInPortal = false;
                if (forModuleSettingsNode.SelectSingleNode("PortalGUID") != null && forModuleSettingsNode.SelectSingleNode("PortalGUID").HasChildNodes)
                {
                    // The test is an exact string match against Guid.ToString() output, which is
                    // lowercase with hyphens. A GUID written in another format, such as uppercase
                    // or with braces, does not match.
                    if (dnnPortal.GUID.ToString() == forModuleSettingsNode.SelectSingleNode("PortalGUID").InnerText) isInPortal = true;
                }

                bool resetSettings = false;
                // ForceReset is compared after ToLower, so "True" and "TRUE" also trigger it. Any
                // other text, or an empty node, leaves existing portal settings untouched.
                if (xmlNewsSettings.SelectSingleNode("ForceReset") != null && xmlNewsSettings.SelectSingleNode("ForceReset").HasChildNodes
                    && xmlNewsSettings.SelectSingleNode("ForceReset").InnerText.ToLower() == "true")
                    resetSettings = true;
                
                // The same SettingsController instance is reused later to clear and refill the
                // module's article ID filter.
                SettingsController sc = new SettingsController();
                // A null result means the portal has no news settings yet, which is one of the two
                // triggers for rebuilding them.
                SettingsController.NewsPortalSettings newsPortalSettings = sc.GetPortalSettings(modInfo.PortalID);


                // Portal-wide settings are rebuilt only on the first import into a portal or on a
                // forced reset. Otherwise the existing portal settings, portal permissions and
                // portal gallery integration stay as they are, and only the module part below
                // runs.
                if (newsPortalSettings == null || resetSettings)
                {
                    // Delete old portal settings:
                    if (newsPortalSettings != null)
                    {
                        // On a forced reset, the portal's existing category, author and group
                        // filter rows are removed first, so the newly imported settings don't
                        // combine with old filter data.
                        DataAccess.DeletePortalFilterCategories(modInfo.PortalID);
                        DataAccess.DeletePortalAuthorItems(modInfo.PortalID);
                        DataAccess.DeletePortalGroupItems(modInfo.PortalID);
                        // Remove filter tags" for the portal if "Filter article by tags - By Tag" isn't used,
                        DataAccess.RemoveAllFilterTagsByPortal(modInfo.PortalID);
                        // Deleting pre-defined article list for portal filtering:
                        sc.DelAtricleIDsFromPortalFilter(modInfo.PortalID);

                    } else
                    if (newsPortalSettings == null)
                    {
                        // With no stored settings, a blank object is created so FillObjectFromXML
                        // has something to populate. PortalID is set to the target portal at once.
                        newsPortalSettings = new SettingsController.NewsPortalSettings();
                        newsPortalSettings.PortalID = modInfo.PortalID;
                    }

                    XmlNode portalSettingsNode = xmlNewsSettings.SelectSingleNode("NewsSettings");
                    try
                    {
                        // FillObjectFromXML populates the object from the XML node and returns it.
                        // PortalID is assigned again afterwards because the exported value belongs
                        // to the source portal.
                        newsPortalSettings = (SettingsController.NewsPortalSettings)SettingsController.FillObjectFromXML(newsPortalSettings, portalSettingsNode);
                        newsPortalSettings.PortalID = modInfo.PortalID;

                        // reseting Settings:
                        newsPortalSettings.OpenLinksInPage = "36";
                        // These resets apply whether or not isInPortal is set. Portal settings
                        // rebuilt here always drop the module links and the category, author, tag
                        // and article-ID filtering, even when the package comes from this same
                        // portal.
                        newsPortalSettings.ModuleToOpenUserActivity = 0;
                        newsPortalSettings.ModuleToOpenGroupActivity = 0;
                        newsPortalSettings.ModuleToOpenTwitterDetails = 0;
                        newsPortalSettings.ModuleToOpenFacebookDetails = 0;
                        newsPortalSettings.ShowAllCategories = true;
                        newsPortalSettings.AutoAddChildCategories = false;
                        newsPortalSettings.ShowAllAuthors = true;
                        newsPortalSettings.FilterByTags = false;
                        newsPortalSettings.FilterByArticleID = false;
                        // The gallery category is looked up or created in the target portal rather
                        // than taken from the package, so the stored ID belongs to this portal.
                        newsPortalSettings.GalleryCategoryID = GalleryDataAccess.GetOrCreateDefaultNewsGalleryCategoryID(modInfo.PortalID);

                    } catch (Exception ex) { DataAccess.LogException(ex, "ImportLanraVexsNewsModuleSetting", 1, PortalController.Instance.GetCurrentPortalSettings()); }

                    // If FillObjectFromXML returned null, a blank settings object for this portal
                    // is saved instead, so the portal still gets a settings row. If the call
                    // threw, the object keeps whatever it held before the call.
                    if (newsPortalSettings == null)
                    {
                        newsPortalSettings = new SettingsController.NewsPortalSettings();
                        newsPortalSettings.PortalID = modInfo.PortalID;
                    }
                    try
                    {
                        // Saving has its own try, so a database error here is logged and the
                        // permission and gallery setup below still run.
                        SettingsDB.InsertUpdateNewsPortalSettings(newsPortalSettings, false);
                    } catch (Exception ex) { DataAccess.LogException(ex, "ImportLanraVexsNewsModuleSetting", 1, PortalController.Instance.GetCurrentPortalSettings()); }

                    // Portal-level role permissions are generated from the portal's roles rather
                    // than read from the package.
                    PermissionsController pc = new PermissionsController();

                    // portal premissions
                    DataSet ds = pc.GetRolePermissionAndUnregistredsSettings(modInfo.PortalID, null, dnnPortal.AdministratorRoleID, false);
                    // An empty DataSet skips permission creation. Only the first table's rows are
                    // used.
                    if (ds.Tables.Count > 0)
                    {
                        foreach (DataRow row in ds.Tables[0].Rows)
                        {
                            int roleID = -1;
                            // Rows whose RoleID does not parse as an integer are skipped without
                            // logging.
                            if (int.TryParse(row["RoleID"].ToString(), out roleID))
                            {
                                // A new Permissions object per row keeps the administrator's flags
                                // from carrying over into the next role.
                                PermissionsController.Permissions p = new PermissionsController.Permissions();
                                // set all premissions
                                p.PortalID = modInfo.PortalID;
                                // A null ModuleID marks the record as portal-wide rather than tied
                                // to one module instance.
                                p.ModuleID = null;
                                p.RoleID = roleID;

                                // Only the portal's administrator role, and only when its ID is
                                // positive, gets the full set of flags. AddPerArticle is the one
                                // flag in that set left false.
                                if (dnnPortal.AdministratorRoleID == roleID && roleID > 0)
                                {
                                    p.DocumentUpload = true;
                                    p.DocumentDownload = true;
                                    p.AddEditCategories = true;
                                    p.AllowToComment = true;
                                    p.ApproveComments = true;
                                    p.ViewPaidContent = true;
                                    p.ShowSharedGallery = true;
                                    p.ShowCustomGallery = true;
                                    p.AddPerArticle = false;
                                    p.PostToSocialNetwork = true;
                                    p.AddArticleToAll = true;
                                    p.ShowAllCategories = true;
                                    p.AddCustomFields = true;
                                    p.ShowCustomFields = true;

                                    // The field flags from here down are all enabled for the
                                    // administrator role.
                                    p.SubTitle = true;
                                    p.SEO = true;
                                    p.Summary = true;
                                    p.Text = true;
                                    p.Page = true;

                                    p.File = true;
                                    p.Link = true;
                                    p.None = true;

                                    p.Tags = true;
                                    p.ArticleGallery = true;
                                    p.GoogleMap = true;
                                    p.Events = true;
                                    p.Featured = true;
                                    p.PublishExpire = true;
                                    p.ChangeTemplate = true;
                                    p.AllowComments = true;
                                    p.CustomFields = true;
                                    p.Links = true;
                                } else
                                {
                                    // Every other returned role only gets ShowAllCategories set.
                                    // Its remaining flags keep whatever a new Permissions object
                                    // holds.
                                    p.ShowAllCategories = true;
                                }

                                // One record is written for each role that parsed, whether it is
                                // the administrator role or not.
                                pc.InsertUpdateRolesPermission(p);
                            }
                        }
                    }

                    // Portal gallery integration is imported only inside the rebuild branch. Three
                    // things must hold: the package has the section, the imported portal settings
                    // enable integration, and CheckForGallery reports a gallery for the portal.
                    if (xmlNewsSettings.SelectSingleNode("PortalGalleryToModuleIntegration") != null && xmlNewsSettings.SelectSingleNode("PortalGalleryToModuleIntegration").HasChildNodes)
                    {
                        if (newsPortalSettings.EnableGalleryIntegration) // if GalleryIntegration is enabled and gallerydb exits, add integration settings.
                        {
                            if (GalleryDataAccess.CheckForGallery(modInfo.PortalID))
                            {
                                XmlNode galleryIntegrationNode = xmlNewsSettings.SelectSingleNode("PortalGalleryToModuleIntegration");
                                if (galleryIntegrationNode.SelectSingleNode("GalleryType") != null && galleryIntegrationNode.SelectSingleNode("GalleryType").Attributes["Value"] != null)
                                {
                                    // The GalleryType Value attribute selects which settings
                                    // element is read. A type other than Photos, Lightbox, Audio
                                    // or Video matches no case and imports nothing. Each case
                                    // reads only its own element name, so a package whose element
                                    // doesn't fit its type is skipped.
                                    switch (galleryIntegrationNode.SelectSingleNode("GalleryType").Attributes["Value"].Value)
                                    {
                                        case "Photos":
                                            // Photos reads ChamelonSettings and, unlike the other
                                            // cases, saves through CalculateAndSaveSettings
                                            // instead of InsertUpdateSettings.
                                            if (galleryIntegrationNode.SelectSingleNode("ChamelonSettings") != null && galleryIntegrationNode.SelectSingleNode("ChamelonSettings").HasChildNodes)
                                            {
                                                XmlNode settingNode = galleryIntegrationNode.SelectSingleNode("ChamelonSettings");
                                                try
                                                {
                                                    ChameleonController cc = new ChameleonController();
                                                    ChameleonController.ChameleonSettings settings = new ChameleonController.ChameleonSettings();
                                                    settings = (ChameleonController.ChameleonSettings)SettingsController.FillObjectFromXML(settings, settingNode);
                                                    settings.PortalID = modInfo.PortalID;
                                                    // A null ModuleID and ArticleID scope these gallery
                                                    // settings to the whole portal, matching the
                                                    // portal-level permissions above.
                                                    settings.ModuleID = null;
                                                    settings.ArticleID = null;
                                                    cc.CalculateAndSaveSettings(settings);
                                                }
                                                catch (Exception ex) { DataAccess.LogException(ex, "ImportLanraVexsNewsModuleSetting (Gallery Integration)", 1, PortalController.Instance.GetCurrentPortalSettings()); }
                                            }
                                            break;

                                        case "Lightbox":
                                            // Lightbox reads LightboxSettings. A failure while
                                            // filling or saving is logged, and the switch still
                                            // ends normally.
                                            if (galleryIntegrationNode.SelectSingleNode("LightboxSettings") != null && galleryIntegrationNode.SelectSingleNode("LightboxSettings").HasChildNodes)
                                            {
                                                XmlNode settingNode = galleryIntegrationNode.SelectSingleNode("LightboxSettings");
                                                try
                                                {
                                                    LightboxController lightboxController = new LightboxController();
                                                    LightboxController.LightboxSettings settings = new LightboxController.LightboxSettings();
                                                    settings = (LightboxController.LightboxSettings)SettingsController.FillObjectFromXML(settings, settingNode);
                                                    settings.PortalID = modInfo.PortalID;
                                                    settings.ModuleID = null;
                                                    settings.ArticleID = null;
                                                    lightboxController.InsertUpdateSettings(settings);
                                                }
                                                catch (Exception ex) { DataAccess.LogException(ex, "ImportLanraVexsNewsModuleSetting (Gallery Integration)", 1, PortalController.Instance.GetCurrentPortalSettings()); }
                                            }
                                            break;

                                        case "Audio":
                                            // Audio reads AudioGalleryItemSettings and applies the
                                            // same portal-wide scope.
                                            if (galleryIntegrationNode.SelectSingleNode("AudioGalleryItemSettings") != null && galleryIntegrationNode.SelectSingleNode("AudioGalleryItemSettings").HasChildNodes)
                                            {
                                                XmlNode settingNode = galleryIntegrationNode.SelectSingleNode("AudioGalleryItemSettings");
                                                try
                                                {
                                                    AudioGalleryController audioController = new AudioGalleryController();
                                                    AudioGalleryController.AudioGallerySettings settings = new AudioGalleryController.AudioGallerySettings();
                                                    settings = (AudioGalleryController.AudioGallerySettings)SettingsController.FillObjectFromXML(settings, settingNode);
                                                    settings.PortalID = modInfo.PortalID;
                                                    settings.ModuleID = null;
                                                    settings.ArticleID = null;
                                                    audioController.InsertUpdateSettings(settings);
                                                }
                                                catch (Exception ex) { DataAccess.LogException(ex, "ImportLanraVexsNewsModuleSetting (Gallery Integration)", 1, PortalController.Instance.GetCurrentPortalSettings()); }
                                            }
                                            break;

                                        case "Video":
                                            // Video reads VideoGalleryItemSettings. As in the
                                            // other cases, the element must have child nodes, so
                                            // an empty element imports nothing.
                                            if (galleryIntegrationNode.SelectSingleNode("VideoGalleryItemSettings") != null && galleryIntegrationNode.SelectSingleNode("VideoGalleryItemSettings").HasChildNodes)
                                            {
                                                XmlNode settingNode = galleryIntegrationNode.SelectSingleNode("VideoGalleryItemSettings");
                                                try
                                                {
                                                    VideoGalleryController videoController = new VideoGalleryController();
                                                    VideoGalleryController.VideoGallerySettings settings = new VideoGalleryController.VideoGallerySettings();
                                                    settings = (VideoGalleryController.VideoGallerySettings)SettingsController.FillObjectFromXML(settings, settingNode);
                                                    settings.PortalID = modInfo.PortalID;
                                                    settings.ModuleID = null;
                                                    settings.ArticleID = null;
                                                    videoController.InsertUpdateSettings(settings);
                                                }
                                                catch (Exception ex) { DataAccess.LogException(ex, "ImportLanraVexsNewsModuleSetting (Gallery Integration)", 1, PortalController.Instance.GetCurrentPortalSettings()); }
                                            }
                                            break;
                                    }
                                }
                            }
                        }
                    }
                }

                // create module settings:
                SettingsController.NewsModuleSettings newsModuleSettings = new SettingsController.NewsModuleSettings();
                {
                    {
                        // newmodule settings
                        {
                            // Without a NewsSettings node under ForModuleSettings, no module
                            // settings are saved. The later steps still run against the default
                            // values of the new settings object, including the filter clearing.
                            if (forModuleSettingsNode.SelectSingleNode("NewsSettings") != null && forModuleSettingsNode.SelectSingleNode("NewsSettings").HasChildNodes)
                            {
                                XmlNode settingNode = forModuleSettingsNode.SelectSingleNode("NewsSettings");
                                // moduleSettingsIDToImport keeps the exporting module's ID for the
                                // mapping row. It stays 0 if filling throws before the ID is read.
                                int moduleSettingsIDToImport = 0;
                                try
                                {
                                    newsModuleSettings = (SettingsController.NewsModuleSettings)SettingsController.FillObjectFromXML(newsModuleSettings, settingNode);
                                    moduleSettingsIDToImport = newsModuleSettings.ModuleID;
                                    // ModuleID is replaced with the target module's ID, so the
                                    // save below writes this module's row.
                                    newsModuleSettings.ModuleID = moduleId;

                                    // Cross-portal imports reset module links and filtering to the
                                    // same values used by the portal rebuild. Same-portal imports
                                    // keep the exported values as they are.
                                    if (!isInPortal)
                                    {
                                        newsModuleSettings.OpenLinksInPage = "36";
                                        newsModuleSettings.ModuleToOpenUserActivity = 0;
                                        newsModuleSettings.ModuleToOpenGroupActivity = 0;
                                        newsModuleSettings.ModuleToOpenTwitterDetails = 0;
                                        newsModuleSettings.ModuleToOpenFacebookDetails = 0;
                                        newsModuleSettings.ShowAllCategories = true;
                                        newsModuleSettings.AutoAddChildCategories = false;
                                        newsModuleSettings.ShowAllAuthors = true;
                                        newsModuleSettings.FilterByTags = false;
                                        newsModuleSettings.FilterByArticleID = false;
                                        // As at portal level, the gallery category comes from the
                                        // target portal.
                                        newsModuleSettings.GalleryCategoryID = GalleryDataAccess.GetOrCreateDefaultNewsGalleryCategoryID(modInfo.PortalID);
                                    }
                                } catch (Exception ex) { DataAccess.LogException(ex, "ImportLanraVexsNewsModuleSetting: (NewsSettings)", 1, PortalController.Instance.GetCurrentPortalSettings()); }

                                try
                                {
                                    // Cross-portal imports force PermissionsPMSource to true,
                                    // which later makes the permissions region skip reading role
                                    // and user permissions from the package.
                                    if (!isInPortal)
                                    {
                                        // disable loading settings from portal:
                                        newsModuleSettings.PermissionsPMSource = true;
                                    }
                                    // The settings object saves itself. If this call throws, the
                                    // mapping and sharing steps below are skipped too, because
                                    // they share this try.
                                    newsModuleSettings.InsertUpdateNewsModuleSettings(newsModuleSettings);

                                    // The mapping row links the source module ID to this module in
                                    // the target portal. If filling failed, the source ID recorded
                                    // is 0.
                                    if (!isInPortal) // mapping
                                    {
                                        ImportExportDB.InsertNewsModuleIDMapper(modInfo.PortalID, moduleSettingsIDToImport, moduleId);
                                    }

                                    // Sharing lists are restored only within the same portal,
                                    // where the listed module IDs come from this portal.
                                    if (isInPortal)
                                    {
                                        // sharing modules
                                        try
                                        {
                                            if (forModuleSettingsNode.SelectSingleNode("Modules") != null && forModuleSettingsNode.SelectSingleNode("Modules").HasChildNodes)
                                            {
                                                // Only Module elements with an integer Value
                                                // attribute are collected; others are dropped
                                                // without logging. A Modules node that has children
                                                // but no valid entries still saves an empty list.
                                                XmlNodeList sharedModulesNodes = forModuleSettingsNode.SelectSingleNode("Modules").SelectNodes("Module");
                                                List<int> sharedModules = new List<int>();
                                                int sharedModuleID;
                                                foreach (XmlNode sharedModuleNode in sharedModulesNodes)
                                                {
                                                    if (sharedModuleNode.Attributes["Value"] != null && int.TryParse(sharedModuleNode.Attributes["Value"].Value, out sharedModuleID))
                                                    {
                                                        sharedModules.Add(sharedModuleID);
                                                    }
                                                }
                                                // The list is saved under
                                                // newsModuleSettings.ModuleID, which now holds the
                                                // target moduleId.
                                                SettingsDB.InsertUpdatePortalSharingModuleSettings(modInfo.PortalID, newsModuleSettings.ModuleID, sharedModules);
                                            }
                                        }
                                        catch (Exception ex) { DataAccess.LogException(ex, "ImportLanraVexsNewsModuleSetting (mapping):", 1, PortalController.Instance.GetCurrentPortalSettings()); }
                                    }

                               } catch (Exception ex) { DataAccess.LogException(ex, "ImportLanraVexsNewsModuleSetting: (NewsSettings)", 1, PortalController.Instance.GetCurrentPortalSettings()); }
                            }


                            // Module gallery integration is imported only when all four conditions
                            // hold. The module must not take gallery settings from the portal, the
                            // package must have the section, the module settings must enable
                            // integration, and the portal must have a gallery. This also runs when
                            // the NewsSettings node was absent, using a new object's defaults.
                            if (!newsModuleSettings.LanraVexGalleryIntegrationPMSource)  // only if Gallery module settings was set in module
                            {
                                if (forModuleSettingsNode.SelectSingleNode("PortalGalleryToModuleIntegration") != null && forModuleSettingsNode.SelectSingleNode("PortalGalleryToModuleIntegration").HasChildNodes
                                    && newsModuleSettings.EnableGalleryIntegration && GalleryDataAccess.CheckForGallery(modInfo.PortalID))
                                {
                                    XmlNode galleryIntegrationNode = forModuleSettingsNode.SelectSingleNode("PortalGalleryToModuleIntegration");
                                    if (galleryIntegrationNode.SelectSingleNode("GalleryType") != null && galleryIntegrationNode.SelectSingleNode("GalleryType").Attributes["Value"] != null)
                                    {
                                        // This is the same type switch as the portal branch. Here
                                        // the settings are read from under ForModuleSettings and
                                        // scoped to this module.
                                        switch (galleryIntegrationNode.SelectSingleNode("GalleryType").Attributes["Value"].Value)
                                        {
                                            case "Photos":
                                                if (galleryIntegrationNode.SelectSingleNode("ChamelonSettings") != null && galleryIntegrationNode.SelectSingleNode("ChamelonSettings").HasChildNodes)
                                                {
                                                    XmlNode settingNode = galleryIntegrationNode.SelectSingleNode("ChamelonSettings");
                                                    try
                                                    {
                                                        ChameleonController cc = new ChameleonController();
                                                        ChameleonController.ChameleonSettings settings = new ChameleonController.ChameleonSettings();
                                                        settings = (ChameleonController.ChameleonSettings)SettingsController.FillObjectFromXML(settings, settingNode);
                                                        settings.PortalID = modInfo.PortalID;
                                                        // Setting ModuleID to moduleId ties these Photos
                                                        // settings to this module instance. ArticleID null
                                                        // keeps them module-wide rather than per article.
                                                        settings.ModuleID = moduleId;
                                                        settings.ArticleID = null;
                                                        cc.CalculateAndSaveSettings(settings);
                                                    }
                                                    catch (Exception ex) { DataAccess.LogException(ex, "ImportLanraVexsNewsModuleSetting (Gallery Integration)", 1, PortalController.Instance.GetCurrentPortalSettings()); }
                                                }
                                                break;

                                            case "Lightbox":
                                                // Lightbox settings here are likewise scoped to this
                                                // module, with errors logged and the switch ending
                                                // normally.
                                                if (galleryIntegrationNode.SelectSingleNode("LightboxSettings") != null && galleryIntegrationNode.SelectSingleNode("LightboxSettings").HasChildNodes)
                                                {
                                                    XmlNode settingNode = galleryIntegrationNode.SelectSingleNode("LightboxSettings");
                                                    try
                                                    {
                                                        LightboxController lightboxController = new LightboxController();
                                                        LightboxController.LightboxSettings settings = new LightboxController.LightboxSettings();
                                                        settings = (LightboxController.LightboxSettings)SettingsController.FillObjectFromXML(settings, settingNode);
                                                        settings.PortalID = modInfo.PortalID;
                                                        settings.ModuleID = moduleId;
                                                        settings.ArticleID = null;
                                                        lightboxController.InsertUpdateSettings(settings);
                                                    }
                                                    catch (Exception ex) { DataAccess.LogException(ex, "ImportLanraVexsNewsModuleSetting (Gallery Integration)", 1, PortalController.Instance.GetCurrentPortalSettings()); }
                                                }
                                                break;

                                            case "Audio":
                                                // Audio settings read from the module section get
                                                // the same module scope.
                                                if (galleryIntegrationNode.SelectSingleNode("AudioGalleryItemSettings") != null && galleryIntegrationNode.SelectSingleNode("AudioGalleryItemSettings").HasChildNodes)
                                                {
                                                    XmlNode settingNode = galleryIntegrationNode.SelectSingleNode("AudioGalleryItemSettings");
                                                    try
                                                    {
                                                        AudioGalleryController audioController = new AudioGalleryController();
                                                        AudioGalleryController.AudioGallerySettings settings = new AudioGalleryController.AudioGallerySettings();
                                                        settings = (AudioGalleryController.AudioGallerySettings)SettingsController.FillObjectFromXML(settings, settingNode);
                                                        settings.PortalID = modInfo.PortalID;
                                                        settings.ModuleID = moduleId;
                                                        settings.ArticleID = null;
                                                        audioController.InsertUpdateSettings(settings);
                                                    }
                                                    catch (Exception ex) { DataAccess.LogException(ex, "ImportLanraVexsNewsModuleSetting (Gallery Integration)", 1, PortalController.Instance.GetCurrentPortalSettings()); }
                                                }
                                                break;

                                            case "Video":
                                                // Video settings read from the module section get
                                                // the same module scope and need a non-empty
                                                // element.
                                                if (galleryIntegrationNode.SelectSingleNode("VideoGalleryItemSettings") != null && galleryIntegrationNode.SelectSingleNode("VideoGalleryItemSettings").HasChildNodes)
                                                {
                                                    XmlNode settingNode = galleryIntegrationNode.SelectSingleNode("VideoGalleryItemSettings");
                                                    try
                                                    {
                                                        VideoGalleryController videoController = new VideoGalleryController();
                                                        VideoGalleryController.VideoGallerySettings settings = new VideoGalleryController.VideoGallerySettings();
                                                        settings = (VideoGalleryController.VideoGallerySettings)SettingsController.FillObjectFromXML(settings, settingNode);
                                                        settings.PortalID = modInfo.PortalID;
                                                        settings.ModuleID = moduleId;
                                                        settings.ArticleID = null;
                                                        videoController.InsertUpdateSettings(settings);
                                                    }
                                                    catch (Exception ex) { DataAccess.LogException(ex, "ImportLanraVexsNewsModuleSetting (Gallery Integration)", 1, PortalController.Instance.GetCurrentPortalSettings()); }
                                                }
                                                break;
                                        }
                                    }
                                }
                            }

                            // remove all previous filter Values:
                            DataAccess.DeleteModuleCategories(moduleId);
                            // The clearing runs in every branch. A cross-portal import, or one
                            // where ArticlePMSource is set, skips the refill below, so the module
                            // is left with no stored filters of these kinds.
                            DataAccess.DeleteModuleAuthorItems(moduleId);
                            DataAccess.DeleteModuleGroupItems(moduleId);
                            DataAccess.RemoveAllFilterTagsByInstance(moduleId);
                            sc.DelAtricleIDsFromModuleFilter(moduleId);
                            // Both custom-field filter stores are cleared for this module before
                            // any CustomFieldFilter entries are inserted, so an import replaces
                            // those filters rather than merging with them.
                            CustomFieldsDB.DeleteUnusedFiltersByMultiCF(null, moduleId, null);
                            CustomFieldsDB.DeleteUnusedFiltersBySingleCF(null, moduleId, null);

                            #region "Premissions"

                            // Permissions are read from the package only when PermissionsPMSource
                            // is false. A cross-portal import that had a NewsSettings node always
                            // set it to true above, so this branch serves same-portal imports
                            // whose settings keep module-level permissions.
                            if (!newsModuleSettings.PermissionsPMSource) // Disable global premission pm source
                            {
                                try
                                {
                                    if (forModuleSettingsNode.SelectSingleNode("PremissionsSettings") != null && forModuleSettingsNode.SelectSingleNode("PremissionsSettings").HasChildNodes)
                                    {
                                        XmlNode pmNode = forModuleSettingsNode.SelectSingleNode("PremissionsSettings");
                                        if (pmNode != null)
                                        {
                                            // Each Premission element carries one role's flags,
                                            // read by FillObjectFromXML, and the role ID in its
                                            // Value attribute.
                                            XmlNodeList nodes = pmNode.SelectNodes("Premission");
                                            int roleID = 0;

                                            PermissionsController.Permissions p = new PermissionsController.Permissions();
                                            PermissionsController pc = new PermissionsController();

                                            foreach (XmlNode node in nodes)
                                            {
                                                // A new object per element keeps one role's flags
                                                // from leaking into the next.
                                                p = new PermissionsController.Permissions();
                                                p = (PermissionsController.Permissions)SettingsController.FillObjectFromXML(p, node);
                                                p.PortalID = modInfo.PortalID;
                                                p.ModuleID = moduleId;

                                                // A missing or non-numeric Value still stores the
                                                // permission, with a null RoleID. User permissions
                                                // below skip such elements instead.
                                                if (node.Attributes["Value"] != null && int.TryParse(node.Attributes["Value"].Value, out roleID))
                                                {
                                                    p.RoleID = roleID;
                                                }
                                                else
                                                {
                                                    p.RoleID = null;
                                                }

                                                // The returned permission ID keys the category role
                                                // lists. Those lists are cleared for it before being
                                                // filled again, so repeated imports don't pile up
                                                // entries.
                                                int permissionID = pc.InsertUpdateRolesPermission(p);


                                                pc.DeleteRoleShowCategoryPermission(permissionID);

                                                // The show-category list is restored only when the
                                                // permission doesn't grant all categories. With
                                                // ShowAllCategories true, the cleared list stays
                                                // empty.
                                                if (!p.ShowAllCategories)
                                                {
                                                    if (node.SelectSingleNode("RolesToShowCategory") != null && node.SelectSingleNode("RolesToShowCategory").HasChildNodes)
                                                    {
                                                        XmlNode rolesShowCategoryNode = node.SelectSingleNode("RolesToShowCategory");
                                                        if (rolesShowCategoryNode != null)
                                                        {
                                                            XmlNodeList rolesToShowCategoryNodes = rolesShowCategoryNode.SelectNodes("Role");
                                                            int rolesToShowCategory = 0;
                                                            foreach (XmlNode rolesShowCategoryRoleIDNode in rolesToShowCategoryNodes)
                                                            {
                                                                // Role entries with a missing or non-integer Value
                                                                // are ignored. Repeated values are each inserted as
                                                                // they appear.
                                                                if (rolesShowCategoryRoleIDNode.Attributes["Value"] != null && int.TryParse(rolesShowCategoryRoleIDNode.Attributes["Value"].Value, out rolesToShowCategory))
                                                                {
                                                                    pc.InsertRoleShowCategoryPermission(permissionID, rolesToShowCategory);
                                                                }
                                                            }
                                                        }
                                                    }
                                                }


                                                // The add-to-category list follows the same
                                                // clear-then-fill rule, driven by AddArticleToAll.
                                                pc.DeleteRoleAddToCategoryPermission(permissionID);

                                                if (!p.AddArticleToAll)
                                                {
                                                    if (node.SelectSingleNode("RolesAddToCategory") != null && node.SelectSingleNode("RolesAddToCategory").HasChildNodes)
                                                    {
                                                        XmlNode rolesAddtotCategoryNode = node.SelectSingleNode("RolesAddToCategory");
                                                        if (rolesAddtotCategoryNode != null)
                                                        {
                                                            XmlNodeList rolesAddToCategoryNodes = rolesAddtotCategoryNode.SelectNodes("Role");
                                                            int rolesAddToCategory = 0;
                                                            foreach (XmlNode rolesAddtotCategoryRoleIDNode in rolesAddToCategoryNodes)
                                                            {
                                                                if (rolesAddtotCategoryRoleIDNode.Attributes["Value"] != null && int.TryParse(rolesAddtotCategoryRoleIDNode.Attributes["Value"].Value, out rolesAddToCategory))
                                                                {
                                                                    pc.InsertRoleAddToCategoryPermission(permissionID, rolesAddToCategory);
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }

                                        }
                                    }
                                } catch (Exception ex) { DataAccess.LogException(ex, "ImportLanraVexsNewsModuleSetting: (Permissions)", 1, PortalController.Instance.GetCurrentPortalSettings()); }


                                
                                // User permissions have their own try, so a failure in the role
                                // permissions above doesn't stop them.
                                try
                                {
                                    if (forModuleSettingsNode.SelectSingleNode("UserPremissionsSetting") != null && forModuleSettingsNode.SelectSingleNode("UserPremissionsSetting").HasChildNodes)
                                    {
                                        XmlNode pmNode = forModuleSettingsNode.SelectSingleNode("UserPremissionsSetting");
                                        if (pmNode != null)
                                        {
                                            XmlNodeList nodes = pmNode.SelectNodes("Premission");
                                            int userID = 0;

                                            PermissionsController.Permissions p = new PermissionsController.Permissions();
                                            PermissionsController pc = new PermissionsController();

                                            foreach (XmlNode node in nodes)
                                            {
                                                // A user permission is created only when Value
                                                // parses as an integer user ID. Other elements are
                                                // skipped entirely.
                                                if (node.Attributes["Value"] != null && int.TryParse(node.Attributes["Value"].Value, out userID))
                                                {
                                                    p = new PermissionsController.Permissions();
                                                    p = (PermissionsController.Permissions)SettingsController.FillObjectFromXML(p, node);
                                                    p.PortalID = modInfo.PortalID;
                                                    p.ModuleID = moduleId;
                                                    p.UserID = userID;


                                                    // User permissions are saved through
                                                    // InsertUpdateUserPremissions. The returned ID keys
                                                    // the per-user category lists that are cleared and
                                                    // filled below.
                                                    int permissionID = pc.InsertUpdateUserPremissions(p);

                                                    pc.DeleteUserShowCategoryPermission(permissionID);

                                                    if (!p.ShowAllCategories)
                                                    {
                                                        if (node.SelectSingleNode("RolesToShowCategory") != null && node.SelectSingleNode("RolesToShowCategory").HasChildNodes)
                                                        {
                                                            XmlNode rolesShowCategoryNode = node.SelectSingleNode("RolesToShowCategory");
                                                            if (rolesShowCategoryNode != null)
                                                            {
                                                                XmlNodeList rolesToShowCategoryNodes = rolesShowCategoryNode.SelectNodes("Role");
                                                                int rolesToShowCategory = 0;
                                                                foreach (XmlNode rolesShowCategoryRoleIDNode in rolesToShowCategoryNodes)
                                                                {
                                                                    // The child element names match the role
                                                                    // permissions. Each integer Role Value is inserted
                                                                    // against this user permission's ID.
                                                                    if (rolesShowCategoryRoleIDNode.Attributes["Value"] != null && int.TryParse(rolesShowCategoryRoleIDNode.Attributes["Value"].Value, out rolesToShowCategory))
                                                                    {
                                                                        pc.InsertUserShowCategoryPermission(permissionID, rolesToShowCategory);
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }


                                                    pc.DeleteUserAddToCategoryPermission(permissionID);

                                                    // As for roles, the add-to-category list is filled
                                                    // only when AddArticleToAll is false.
                                                    if (!p.AddArticleToAll)
                                                    {
                                                        if (node.SelectSingleNode("RolesAddToCategory") != null && node.SelectSingleNode("RolesAddToCategory").HasChildNodes)
                                                        {
                                                            XmlNode rolesAddtotCategoryNode = node.SelectSingleNode("RolesAddToCategory");
                                                            if (rolesAddtotCategoryNode != null)
                                                            {
                                                                XmlNodeList rolesAddToCategoryNodes = rolesAddtotCategoryNode.SelectNodes("Role");
                                                                int rolesAddToCategory = 0;
                                                                foreach (XmlNode rolesAddtotCategoryRoleIDNode in rolesAddToCategoryNodes)
                                                                {
                                                                    if (rolesAddtotCategoryRoleIDNode.Attributes["Value"] != null && int.TryParse(rolesAddtotCategoryRoleIDNode.Attributes["Value"].Value, out rolesAddToCategory))
                                                                    {
                                                                        pc.InsertUserAddToCategoryPermission(permissionID, rolesAddToCategory);
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }

                                                }
                                            }
                                        }
                                    }
                                } catch (Exception ex) { DataAccess.LogException(ex, "ImportLanraVexsNewsModuleSetting: (Permissions)", 1, PortalController.Instance.GetCurrentPortalSettings()); }
                            }

                            #endregion

                            #region "Filters"
                            // Filters are restored only for same-portal imports and only when
                            // ArticlePMSource is false. Otherwise the module keeps the empty
                            // filter set left by the clearing above.
                            if (isInPortal && !(newsModuleSettings.ArticlePMSource)) // load only filters that are stored with module settings, if module is in portal and article pm source is disabled
                            {

                                try
                                {
                                    // Category, author and group filters are each handed as a
                                    // whole node to a SettingsController helper. Each helper runs
                                    // in its own try, so one bad section doesn't block the rest.
                                    if (forModuleSettingsNode.SelectSingleNode("CategoriesFilter") != null && forModuleSettingsNode.SelectSingleNode("CategoriesFilter").HasChildNodes)
                                    {
                                        // set filter
                                        SettingsController.FillCategoryFilter(moduleId, forModuleSettingsNode.SelectSingleNode("CategoriesFilter"));
                                    }
                                }
                                catch (Exception ex) { DataAccess.LogException(ex, "ImportLanraVexsNewsModuleSetting: (Permissions)", 1, PortalController.Instance.GetCurrentPortalSettings()); }

                                try
                                {
                                    if (forModuleSettingsNode.SelectSingleNode("AuthorFilter") != null && forModuleSettingsNode.SelectSingleNode("AuthorFilter").HasChildNodes)
                                    {
                                        // set filter
                                        SettingsController.FillAuthorFilter(moduleId, forModuleSettingsNode.SelectSingleNode("AuthorFilter"));
                                    }
                                }
                                catch (Exception ex) { DataAccess.LogException(ex, "ImportLanraVexsNewsModuleSetting: (Author Filter)", 1, PortalController.Instance.GetCurrentPortalSettings()); }

                                try
                                {
                                    if (forModuleSettingsNode.SelectSingleNode("GroupFilter") != null && forModuleSettingsNode.SelectSingleNode("GroupFilter").HasChildNodes)
                                    {
                                        // set filter
                                        SettingsController.FillGroupFilter(moduleId, forModuleSettingsNode.SelectSingleNode("GroupFilter"));
                                    }
                                }
                                catch (Exception ex) { DataAccess.LogException(ex, "ImportLanraVexsNewsModuleSetting: (Group Filter)", 1, PortalController.Instance.GetCurrentPortalSettings()); }

                                try
                                {
                                    if (forModuleSettingsNode.SelectSingleNode("TagsFilter") != null && forModuleSettingsNode.SelectSingleNode("TagsFilter").HasChildNodes)
                                    {
                                        XmlNode tagsIDsNode = forModuleSettingsNode.SelectSingleNode("TagsFilter");
                                        if (tagsIDsNode != null)
                                        {
                                            // Tag IDs come from the Value attributes of ID
                                            // elements. Non-integer values are skipped.
                                            XmlNodeList tagsIDNodes = tagsIDsNode.SelectNodes("ID");
                                            int tagsID = 0;
                                            foreach (XmlNode tagID in tagsIDNodes)
                                            {
                                                if (tagID.Attributes["Value"] != null && int.TryParse(tagID.Attributes["Value"].Value, out tagsID))
                                                {
                                                    DataAccess.InsertFilterTagByInstance(moduleId, tagsID);
                                                }
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex) { DataAccess.LogException(ex, "ImportLanraVexsNewsModuleSetting: (Tags Filter)", 1, PortalController.Instance.GetCurrentPortalSettings()); }

                                try
                                {
                                    if (forModuleSettingsNode.SelectSingleNode("ArticleIDFilter") != null && forModuleSettingsNode.SelectSingleNode("ArticleIDFilter").HasChildNodes)
                                    {
                                        XmlNode articleIDsNode = forModuleSettingsNode.SelectSingleNode("ArticleIDFilter");
                                        if (articleIDsNode != null)
                                        {
                                            XmlNodeList articleIDNodes = articleIDsNode.SelectNodes("ID");
                                            int articleID = 0;
                                            // Each article ID insert has its own empty catch. An
                                            // ID that can't be inserted is passed over without
                                            // logging, and the remaining IDs are still processed.
                                            foreach (XmlNode articleIDInstanceNode in articleIDNodes)
                                            {
                                                if (articleIDInstanceNode.Attributes["Value"] != null && int.TryParse(articleIDInstanceNode.Attributes["Value"].Value, out articleID))
                                                {
                                                    try
                                                    {
                                                        sc.InsertArticleIDToModuleFilter(moduleId, articleID);
                                                    } catch {}
                                                }
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex) { DataAccess.LogException(ex, "ImportLanraVexsNewsModuleSetting: (Article ID Filter)", 1, PortalController.Instance.GetCurrentPortalSettings()); }

                                // Custom-field filters are imported only when the module settings
                                // enable FilterByCustomFields. This block has no local try, so an
                                // exception here goes to the outer handler and ends the import.
                                if (newsModuleSettings.FilterByCustomFields)
                                {
                                    if (forModuleSettingsNode.SelectSingleNode("CustomFieldFilter") != null && forModuleSettingsNode.SelectSingleNode("CustomFieldFilter").HasChildNodes)
                                    {
                                        XmlNode cfFilterNode = forModuleSettingsNode.SelectSingleNode("CustomFieldFilter");

                                        // Int:
                                        if (cfFilterNode.SelectSingleNode("Bits") != null && cfFilterNode.SelectSingleNode("Bits").HasChildNodes)
                                        {
                                            // Each Filter element under Bits is filled into a
                                            // CFFilterBit and saved for this module through
                                            // InsertUpdateCFFilterBit.
                                            foreach (XmlNode node in cfFilterNode.SelectSingleNode("Bits").SelectNodes("Filter"))
                                            {
                                                CFFilterBit filter = new CFFilterBit();
                                                filter = (CFFilterBit)SettingsController.FillObjectFromXML(filter, node);
                                                CustomFieldsDB.InsertUpdateCFFilterBit(null, moduleId, filter);
                                            }
                                        }

                                        // Decimal
                                        if (cfFilterNode.SelectSingleNode("Decimals") != null && cfFilterNode.SelectSingleNode("Decimals").HasChildNodes)
                                        {
                                            // Decimals use CFFilterDecimal and
                                            // InsertUpdateCFFilterDecimal, with one save per
                                            // Filter element.
                                            foreach (XmlNode node in cfFilterNode.SelectSingleNode("Decimals").SelectNodes("Filter"))
                                            {
                                                CFFilterDecimal filter = new CFFilterDecimal();
                                                filter = (CFFilterDecimal)SettingsController.FillObjectFromXML(filter, node);
                                                CustomFieldsDB.InsertUpdateCFFilterDecimal(null, moduleId, filter);
                                            }
                                        }

                                        // Bool
                                        if (cfFilterNode.SelectSingleNode("Booleans") != null && cfFilterNode.SelectSingleNode("Booleans").HasChildNodes)
                                        {
                                            // Booleans use the same CFFilterBit type and
                                            // InsertUpdateCFFilterBit call as Bits.
                                            foreach (XmlNode node in cfFilterNode.SelectSingleNode("Booleans").SelectNodes("Filter"))
                                            {
                                                CFFilterBit filter = new CFFilterBit();
                                                filter = (CFFilterBit)SettingsController.FillObjectFromXML(filter, node);
                                                CustomFieldsDB.InsertUpdateCFFilterBit(null, moduleId, filter);
                                            }
                                        }

                                        // List
                                        if (cfFilterNode.SelectSingleNode("MultiCF") != null && cfFilterNode.SelectSingleNode("MultiCF").HasChildNodes)
                                        {
                                            foreach (XmlNode node in cfFilterNode.SelectSingleNode("MultiCF").SelectNodes("Filter"))
                                            {
                                                // A MultiCF filter needs numeric MultiCFID text and
                                                // a Values node with children. Anything less skips
                                                // that filter without logging.
                                                if (node.SelectSingleNode("MultiCFID") != null && node.SelectSingleNode("MultiCFID").HasChildNodes)
                                                {
                                                    int multiCFID = 0;
                                                    if (Int32.TryParse(node.SelectSingleNode("MultiCFID").InnerText, out multiCFID))
                                                    {
                                                        if (node.SelectSingleNode("Values") != null && node.SelectSingleNode("Values").HasChildNodes)
                                                        {
                                                            // values starts as a single comma, and each accepted
                                                            // ID is appended with a trailing comma, so every
                                                            // entry is wrapped in commas. That lets Contains
                                                            // test for a whole ID: for ",15," the check for 5
                                                            // looks for ",5," and finds no match.
                                                            string values = ",";
                                                            foreach (XmlNode valueNode in node.SelectSingleNode("Values").SelectNodes("ValueID"))
                                                            {
                                                                int valueID = 0;
                                                                // Repeated IDs are dropped. For example, ValueIDs 5,
                                                                // 7, 5 build ",5,7," because the second 5 is already
                                                                // present. Non-numeric values are skipped.
                                                                if (valueNode.Attributes["Value"] != null && Int32.TryParse(valueNode.Attributes["Value"].Value, out valueID) && !values.Contains("," + valueID + ","))
                                                                {
                                                                    values += valueID + ",";

                                                                }
                                                            }

                                                            // A length above 1 means at least one ID was
                                                            // appended. A list that is still just "," is not
                                                            // saved.
                                                            if (values.Length > 1) // at least one filter vlaue
                                                            {
                                                                // Operand defaults to OR. Otherwise it is taken as
                                                                // written from the Operand node text, without
                                                                // checking its value.
                                                                string operand = "OR";
                                                                if (node.SelectSingleNode("Operand") != null && node.SelectSingleNode("Operand").HasChildNodes)
                                                                {
                                                                    operand = node.SelectSingleNode("Operand").InnerText;
                                                                }

                                                                // before adding first and last "," char should be removed
                                                                values = values.Remove(0, 1);
                                                                // Removing the leading and trailing comma turns
                                                                // ",5,7," into "5,7", the plain comma-separated list
                                                                // passed on with the operand.
                                                                values = values.Remove(values.Length - 1, 1);

                                                                CustomFieldsDB.InsertUpdateFilterByMultiCF(null, moduleId, multiCFID, values, operand);
                                                            }

                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }

                            }

                            #endregion
                        }
                    }
                }

                
            } catch (Exception ex) { DataAccess.LogException(ex, "ImportLanraVexsNModuleSetting", 1, PortalController.Instance.GetCurrentPortalSettings()); }
        }
        #endregion
    }
}
