/*
 * Lists the article-template themes found on disk and saves a module's theme choice, as an HTTP
 * handler with two actions chosen by Action. "getthemes" scans the Admin theme folder and then the
 * current portal's theme folder, and builds two parallel theme lists: one for article lists and
 * one for article details. It matches the module's stored settings against those lists and writes
 * everything back as JSON. "savetheme" reads a posted JSON selection of the same shape as the
 * returned saved-data objects, copies it into the module settings, stores them and clears the
 * portal's news cache. Both actions share the templates root path, which is computed first.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using DotNetNuke.Entities.Modules;
using Newtonsoft.Json;
using DotNetNuke.Services.Localization;
using System.Web.Hosting;

namespace EvriRen.Modules.LanraVexNews.ThemeSelection.Services
{
    /// <summary>
    /// Handler whose whole behaviour lives in Process_Request. IsReusable returning false means
    /// ASP.NET does not pool or share an instance of it between requests.
    /// </summary>
    public class ThemeSelection : APIHttpHandlerBase
    {
        /// <summary>
        /// Every outcome is written to the response: theme JSON, a status JSON, or a plain-text
        /// message when the base parameters fail validation. When Action is neither known value, or
        /// whatTheme is neither "list" nor "details", nothing is written at all.
        /// </summary>
        protected override void Process_Request(System.Web.HttpContext context)
        {
            if (this.ValidBaseParameters)
            {
                // ApplicationPath is "/" at the site root and "/name" under a virtual directory.
                // Only the second case needs a slash appended before the relative folder path is
                // joined.
                string appPath = context.Request.ApplicationPath;
                if (appPath.Length > 1)
                    appPath += "/";
                // Example: "/" gives "/DesktopModules/.../ListTemplates", and "/site" becomes
                // "/site/" and then "/site/DesktopModules/.../ListTemplates". Both actions build
                // physical paths from this virtual root with HostingEnvironment.MapPath.
                string themesRootPath = appPath + "DesktopModules/GarleRio/Templates/ListTemplates";
                // Collapses any doubled slash left by the join, for example from an application
                // path that already ends in "/". Otherwise MapPath would receive "//" inside the
                // virtual path.
                themesRootPath = themesRootPath.Replace("//", "/");

                // Builds the theme catalogue and the module's current selections, then serializes
                // them for the client.
                if (Action == "getthemes")
                {
                    SettingsController moduleSettingsController = new SettingsController();
                    SettingsController.NewsPortalSettings portalSettings = new SettingsController.NewsPortalSettings();
                    SettingsController.NewsModuleSettings newsModuleSettings = new SettingsController.NewsModuleSettings();
                    // A missing portal settings row is replaced by a blank object with PortalID
                    // -1. This lets GetModuleSettings always receive a non-null portal settings
                    // argument.
                    portalSettings = moduleSettingsController.GetPortalSettings(this.PortalId, false);
                    if (portalSettings == null)
                    {
                        portalSettings = new SettingsController.NewsPortalSettings();
                        portalSettings.PortalID = -1;
                    }
                    newsModuleSettings = moduleSettingsController.GetModuleSettings(portalSettings, this.ModuleId, false);

                    // This flag decides which ArticleList files are offered. When it is true only
                    // files starting with "CM_" are listed, and when it is false only files
                    // starting with "DM_". It is evaluated once and applies to every theme in both
                    // passes.
                    bool useCssForDisplayStyle = newsModuleSettings.ArticleDisplayControl == "-1";

                    // First pass: each immediate subdirectory of the Admin folder is treated as
                    // one theme. If Admin does not exist, this pass adds nothing.
                    DirectoryInfo dirInfo = new DirectoryInfo(HostingEnvironment.MapPath(themesRootPath + "/Admin"));
                    // The two lists are filled in lockstep, one entry per theme directory in each.
                    // lstThemeNames becomes the list-view catalogue and lstResources the
                    // details-view catalogue, so the same index refers to the same theme in both.
                    List<ThemeData> lstThemeNames = new List<ThemeData>();
                    List<ThemeData> lstResources = new List<ThemeData>();
                        // The Exists check keeps GetDirectories from throwing on a missing folder.
                        // It applies the same way to each sub-folder probe below.
                        if (dirInfo.Exists)
                        {
                            // get the theme dirs first
                            DirectoryInfo[] dirs = dirInfo.GetDirectories();
                            if (dirs.Length > 0)
                            {
                                foreach (DirectoryInfo tDir in dirs)
                                {
                                    // The Label gets an " (Admin)" suffix, and the Value is the
                                    // folder path relative to the templates root. Example:
                                    // directory "Blue" gives Label "Blue (Admin)" and Value
                                    // "Admin/Blue". That Value is what gets compared with
                                    // TemplatesFolder later and stored by savetheme.
                                    ThemeData themeData = new ThemeData { Label = tDir.Name + " (Admin)", Value = "Admin/" + tDir.Name };
                                    ThemeData resource = new ThemeData { Label = tDir.Name + " (Admin)", Value = "Admin/" + tDir.Name };
                                    // Every per-theme template list is created only if its folder
                                    // exists. When ArticleList is absent, the theme is still added
                                    // below, but all of its template lists and DisplayStyleData
                                    // stay unset.
                                    DirectoryInfo subDirInfo = new DirectoryInfo(HostingEnvironment.MapPath(themesRootPath + "/Admin/" + tDir.Name + "/ArticleList"));
                                    if (subDirInfo.Exists)
                                    {
                                        themeData.TemplateData = new List<TemplateData>();
                                        resource.TemplateData = new List<TemplateData>();
                                        IEnumerable<FileInfo> fi = null;
                                        //get all html template files for Theme dropdown
                                        if (useCssForDisplayStyle)
                                        {
                                            // GetFiles runs once here and returns an array. The
                                            // Where filters are lazy, so Any() and the foreach
                                            // each re-run the filter over that array without
                                            // touching the disk again. A file passes only if its
                                            // extension is in FileExtensions.HtmlExtensions and
                                            // its name has the prefix in the stated case, so
                                            // "cm_x.html" is skipped.
                                            fi = subDirInfo.GetFiles().Where(a => FileExtensions.HtmlExtensions.Contains(a.Extension)
                                ).Where(a => a.Name.StartsWith("CM_"));
                                            if (fi != null && fi.Any())
                                            {
                                                foreach (FileInfo f in fi)
                                                {
                                                    TemplateData tm = new TemplateData();
                                                    tm.Label = f.Name;
                                                    tm.Value = f.Name;
                                                    // In the list catalogue, CM_ files are typed
                                                    // "ListTemplate" and DM_ files "DetailsTemplate".
                                                    // The details catalogue below types both kinds
                                                    // "DetailsTemplate".
                                                    tm.TemplateType = "ListTemplate";
                                                    themeData.TemplateData.Add(tm);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            fi = subDirInfo.GetFiles().Where(a => FileExtensions.HtmlExtensions.Contains(a.Extension)
                                ).Where(a => a.Name.StartsWith("DM_"));
                                            if (fi != null && fi.Any())
                                            {
                                                foreach (FileInfo f in fi)
                                                {
                                                    TemplateData tm = new TemplateData();
                                                    tm.Label = f.Name;
                                                    tm.Value = f.Name;
                                                    tm.TemplateType = "DetailsTemplate";
                                                    themeData.TemplateData.Add(tm);
                                                }
                                            }
                                        }

                                        //get all html template files for Resource dropdown
                                        fi = null;
                                        // Same ArticleList filter as above, but the entries go
                                        // into the details catalogue. The chosen prefix is still
                                        // governed by the same flag, so both catalogues offer the
                                        // same file names for a given theme.
                                        if (useCssForDisplayStyle)
                                        {
                                            fi = subDirInfo.GetFiles().Where(a => FileExtensions.HtmlExtensions.Contains(a.Extension)
                                ).Where(a => a.Name.StartsWith("CM_"));
                                            if (fi != null && fi.Any())
                                            {
                                                foreach (FileInfo f in fi)
                                                {
                                                    TemplateData tm = new TemplateData();
                                                    tm.Label = f.Name;
                                                    tm.Value = f.Name;
                                                    tm.TemplateType = "DetailsTemplate";
                                                    resource.TemplateData.Add(tm);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            fi = subDirInfo.GetFiles().Where(a => FileExtensions.HtmlExtensions.Contains(a.Extension)
                                ).Where(a => a.Name.StartsWith("DM_"));
                                            if (fi != null && fi.Any())
                                            {
                                                foreach (FileInfo f in fi)
                                                {
                                                    TemplateData tm = new TemplateData();
                                                    tm.Label = f.Name;
                                                    tm.Value = f.Name;
                                                    tm.TemplateType = "DetailsTemplate";
                                                    resource.TemplateData.Add(tm);
                                                }
                                            }
                                        }

                                        // Documents, Links and RelatedArticles take every
                                        // HTML-extension file without a prefix filter. Each
                                        // TemplateData object created in these loops is added to
                                        // both catalogues, so the same instance is referenced
                                        // twice and serialized in both lists.
                                        DirectoryInfo subDirInfo1 = new DirectoryInfo(HostingEnvironment.MapPath(themesRootPath + "/Admin/" + tDir.Name + "/Documents"));
                                        if (subDirInfo1.Exists)
                                        {
                                            themeData.DocumentsTemplateData = new List<TemplateData>();
                                            resource.DocumentsTemplateData = new List<TemplateData>();
                                            //get all html template files for Documents dropdown
                                            fi = subDirInfo1.GetFiles().Where(a => FileExtensions.HtmlExtensions.Contains(a.Extension));
                                            foreach (FileInfo f in fi)
                                            {
                                                TemplateData tm = new TemplateData();
                                                tm.Label = f.Name;
                                                tm.Value = f.Name;
                                                tm.TemplateType = "DocumentsTemplate";
                                                themeData.DocumentsTemplateData.Add(tm);
                                                resource.DocumentsTemplateData.Add(tm);
                                            }
                                        }

                                        // Same pattern as Documents; each entry is typed
                                        // "LinksTemplate" and shared between both catalogues.
                                        DirectoryInfo subDirInfo2 = new DirectoryInfo(HostingEnvironment.MapPath(themesRootPath + "/Admin/" + tDir.Name + "/Links"));
                                        if (subDirInfo2.Exists)
                                        {
                                            themeData.LinksTemplateData = new List<TemplateData>();
                                            resource.LinksTemplateData = new List<TemplateData>();
                                            //get all html template files for Links dropdown
                                            fi = subDirInfo2.GetFiles().Where(a => FileExtensions.HtmlExtensions.Contains(a.Extension));
                                            foreach (FileInfo f in fi)
                                            {
                                                TemplateData tm = new TemplateData();
                                                tm.Label = f.Name;
                                                tm.Value = f.Name;
                                                tm.TemplateType = "LinksTemplate";
                                                themeData.LinksTemplateData.Add(tm);
                                                resource.LinksTemplateData.Add(tm);
                                            }
                                        }

                                        // Same pattern; each entry is typed
                                        // "RelatedArticlesTemplate" and shared between both
                                        // catalogues.
                                        DirectoryInfo subDirInfo3 = new DirectoryInfo(HostingEnvironment.MapPath(themesRootPath + "/Admin/" + tDir.Name + "/RelatedArticles"));
                                        if (subDirInfo3.Exists)
                                        {
                                            themeData.RelatedArticlesTemplateData = new List<TemplateData>();
                                            resource.RelatedArticlesTemplateData = new List<TemplateData>();
                                            //get all html template files for RelatedArticles dropdown
                                            fi = subDirInfo3.GetFiles().Where(a => FileExtensions.HtmlExtensions.Contains(a.Extension));
                                            foreach (FileInfo f in fi)
                                            {
                                                TemplateData tm = new TemplateData();
                                                tm.Label = f.Name;
                                                tm.Value = f.Name;
                                                tm.TemplateType = "RelatedArticlesTemplate";
                                                themeData.RelatedArticlesTemplateData.Add(tm);
                                                resource.RelatedArticlesTemplateData.Add(tm);
                                            }
                                        }

                                        // The comments options come from one of two sources. If
                                        // ArticleDetails exists, its HTML files feed both
                                        // catalogues. Otherwise the list catalogue reads the
                                        // Comments folder and the details catalogue reads DM_*.css
                                        // files from ArticleList.
                                        DirectoryInfo subDirInfo41 = new DirectoryInfo(HostingEnvironment.MapPath(themesRootPath + "/Admin/" + tDir.Name + "/ArticleDetails"));
                                        if (subDirInfo41.Exists)
                                        {
                                            DirectoryInfo subDirInfo4 = new DirectoryInfo(HostingEnvironment.MapPath(themesRootPath + "/Admin/" + tDir.Name + "/ArticleDetails"));
                                            if (subDirInfo4.Exists)
                                            {
                                                themeData.CommentsTemplateData = new List<TemplateData>();
                                                resource.CommentsTemplateData = new List<TemplateData>();
                                                //get all html template files for Comments dropdown
                                                fi = subDirInfo4.GetFiles().Where(a => FileExtensions.HtmlExtensions.Contains(a.Extension));
                                                foreach (FileInfo f in fi)
                                                {
                                                    TemplateData tm = new TemplateData();
                                                    tm.Label = f.Name;
                                                    // Stores a path that climbs two levels and enters
                                                    // ArticleDetails, while the label stays the bare
                                                    // file name. Example: "Comments.html" gets Value
                                                    // "../../ArticleDetails/Comments.html". Saved
                                                    // comment settings are matched against this full
                                                    // Value, not against the file name.
                                                    tm.Value = "../../ArticleDetails/" + f.Name;
                                                    tm.TemplateType = "Core";
                                                    themeData.CommentsTemplateData.Add(tm);
                                                    resource.CommentsTemplateData.Add(tm);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Only the list catalogue is filled in this branch. If
                                            // Comments is missing, themeData.CommentsTemplateData
                                            // stays null and no comments selection is restored for
                                            // the list view.
                                            DirectoryInfo subDirInfo5 = new DirectoryInfo(HostingEnvironment.MapPath(themesRootPath + "/Admin/" + tDir.Name + "/Comments"));
                                            if (subDirInfo5.Exists)
                                            {
                                                themeData.CommentsTemplateData = new List<TemplateData>();
                                                //get all html template files for Comments dropdown
                                                fi = subDirInfo5.GetFiles().Where(a => FileExtensions.HtmlExtensions.Contains(a.Extension));
                                                foreach (FileInfo f in fi)
                                                {
                                                    TemplateData tm = new TemplateData();
                                                    tm.Label = f.Name;
                                                    tm.Value = f.Name;
                                                    tm.TemplateType = "Core";
                                                    themeData.CommentsTemplateData.Add(tm);
                                                }
                                            }
                                            // This is the same ArticleList folder whose existence
                                            // already gated this block, so the details catalogue
                                            // normally gets a comments list here, even if it is
                                            // empty.
                                            DirectoryInfo subDirInfo6 = new DirectoryInfo(HostingEnvironment.MapPath(themesRootPath + "/Admin/" + tDir.Name + "/ArticleList"));
                                            if (subDirInfo6.Exists)
                                            {
                                                resource.CommentsTemplateData = new List<TemplateData>();
                                                //get all css template files for Comments dropdown
                                                fi = subDirInfo6.GetFiles("DM_*.css");
                                                foreach (FileInfo f in fi)
                                                {
                                                    TemplateData tm = new TemplateData();
                                                    tm.Label = f.Name;
                                                    tm.Value = f.Name;
                                                    tm.TemplateType = "Core";
                                                    resource.CommentsTemplateData.Add(tm);
                                                }
                                            }
                                        }

                                        // Both display-style lists always start with one shared
                                        // "Theme Defaults" entry. Its Value is the text "null",
                                        // not a null reference. The selection fallbacks below use
                                        // index 0, so they land on this entry.
                                        themeData.DisplayStyleData = new List<TemplateData>();
                                        resource.DisplayStyleData = new List<TemplateData>();
                                        TemplateData templateNullranked = new TemplateData();
                                        templateNullranked.Label = "Theme Defaults";
                                        templateNullranked.Value = "null";
                                        templateNullranked.TemplateType = "Core";
                                        themeData.DisplayStyleData.Add(templateNullranked);
                                        resource.DisplayStyleData.Add(templateNullranked);

                                        // Only files whose extension is exactly ".css" are added,
                                        // after the default entry and in file-system order. The
                                        // comparison is case-sensitive, so "Wide.CSS" is not
                                        // listed.
                                        DirectoryInfo subDirInfo7 = new DirectoryInfo(HostingEnvironment.MapPath(themesRootPath + "/Admin/" + tDir.Name + "/ArticleList/Feature"));
                                        if (subDirInfo7.Exists)
                                        {
                                            var files = subDirInfo7.GetFiles();
                                            foreach (FileInfo file in files.Where(a => a.Extension == ".css"))
                                            {
                                                TemplateData templateranked = new TemplateData();
                                                templateranked.Label = file.Name;
                                                templateranked.Value = file.Name;
                                                templateranked.TemplateType = "Core";
                                                themeData.DisplayStyleData.Add(templateranked);
                                                resource.DisplayStyleData.Add(templateranked);
                                            }
                                        }
                                    }
                                    // Each theme directory is added to both lists, whether or not
                                    // its sub-folders exist.
                                    lstThemeNames.Add(themeData);
                                    lstResources.Add(resource);
                                }
                            }
                        }

                    // Second pass over this portal's own folder, named "Portal" plus the numeric
                    // id. Example: PortalId 3 scans ".../ListTemplates/Portal3". Portal themes are
                    // appended after all Admin themes.
                    dirInfo = new DirectoryInfo(HostingEnvironment.MapPath(themesRootPath + "/Portal" + PortalId.ToString()));
                    if (dirInfo.Exists)
                    {
                        // get the theme dirs first
                        DirectoryInfo[] dirs = dirInfo.GetDirectories();
                        if (dirs.Length > 0)
                        {
                            foreach (DirectoryInfo tDir in dirs)
                            {
                                // The Value is "<portalId>/<dir>" without the "Portal" word.
                                // Example: "3/Blue". savetheme restores the full path by inserting
                                // "/Portal" for any folder that does not start with "Admin/",
                                // giving ".../Portal3/Blue".
                                ThemeData themeData = new ThemeData { Label = tDir.Name + " (Portal)", Value = PortalId.ToString() + "/" + tDir.Name };
                                ThemeData resource = new ThemeData { Label = tDir.Name + " (Portal)", Value = PortalId.ToString() + "/" + tDir.Name };
                                // From here on the portal pass builds each theme exactly like the
                                // Admin pass, just under the Portal folder. Keep the two blocks in
                                // step when changing either.
                                var subDirInfo = new DirectoryInfo(HostingEnvironment.MapPath(themesRootPath + "/Portal" + PortalId.ToString() + "/" + tDir.Name + "/ArticleList"));
                                if (subDirInfo.Exists)
                                {
                                    themeData.TemplateData = new List<TemplateData>();
                                    resource.TemplateData = new List<TemplateData>();
                                    IEnumerable<FileInfo> fi = null;
                                    //get all html template files for Theme dropdown
                                    if (useCssForDisplayStyle)
                                    {
                                        // Same prefix filter and typing as in the Admin pass: CM_
                                        // files are "ListTemplate" and DM_ files are
                                        // "DetailsTemplate" in the list catalogue.
                                        fi = subDirInfo.GetFiles().Where(a => FileExtensions.HtmlExtensions.Contains(a.Extension)
                                    ).Where(a => a.Name.StartsWith("CM_"));
                                        if (fi != null && fi.Any())
                                        {
                                            foreach (FileInfo f in fi)
                                            {
                                                TemplateData tm = new TemplateData();
                                                tm.Label = f.Name;
                                                tm.Value = f.Name;
                                                tm.TemplateType = "ListTemplate";
                                                themeData.TemplateData.Add(tm);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        fi = subDirInfo.GetFiles().Where(a => FileExtensions.HtmlExtensions.Contains(a.Extension)
                            ).Where(a => a.Name.StartsWith("DM_"));
                                        if (fi != null && fi.Any())
                                        {
                                            foreach (FileInfo f in fi)
                                            {
                                                TemplateData tm = new TemplateData();
                                                tm.Label = f.Name;
                                                tm.Value = f.Name;
                                                tm.TemplateType = "DetailsTemplate";
                                                themeData.TemplateData.Add(tm);
                                            }
                                        }
                                    }
                                    //get all html template files for Resource dropdown
                                    fi = null;
                                    // The details catalogue again uses the same prefix, and every
                                    // entry is typed "DetailsTemplate".
                                    if (useCssForDisplayStyle)
                                    {
                                        fi = subDirInfo.GetFiles().Where(a => FileExtensions.HtmlExtensions.Contains(a.Extension)
                                    ).Where(a => a.Name.StartsWith("CM_"));
                                        if (fi != null && fi.Any())
                                        {
                                            foreach (FileInfo f in fi)
                                            {
                                                TemplateData tm = new TemplateData();
                                                tm.Label = f.Name;
                                                tm.Value = f.Name;
                                                tm.TemplateType = "DetailsTemplate";
                                                resource.TemplateData.Add(tm);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        fi = subDirInfo.GetFiles().Where(a => FileExtensions.HtmlExtensions.Contains(a.Extension)
                            ).Where(a => a.Name.StartsWith("DM_"));
                                        if (fi != null && fi.Any())
                                        {
                                            foreach (FileInfo f in fi)
                                            {
                                                TemplateData tm = new TemplateData();
                                                tm.Label = f.Name;
                                                tm.Value = f.Name;
                                                tm.TemplateType = "DetailsTemplate";
                                                resource.TemplateData.Add(tm);
                                            }
                                        }
                                    }

                                    var subDirInfo1 = new DirectoryInfo(HostingEnvironment.MapPath(themesRootPath + "/Portal" + PortalId.ToString() + "/" + tDir.Name + "/Documents"));
                                    if (subDirInfo1.Exists)
                                    {
                                        themeData.DocumentsTemplateData = new List<TemplateData>();
                                        resource.DocumentsTemplateData = new List<TemplateData>();
                                        //get all html template files for Documents dropdown
                                        fi = subDirInfo1.GetFiles().Where(a => FileExtensions.HtmlExtensions.Contains(a.Extension))
                                            ;
                                        foreach (FileInfo f in fi)
                                        {
                                            TemplateData tm = new TemplateData();
                                            tm.Label = f.Name;
                                            tm.Value = f.Name;
                                            tm.TemplateType = "DocumentsTemplate";
                                            themeData.DocumentsTemplateData.Add(tm);
                                            resource.DocumentsTemplateData.Add(tm);
                                        }
                                    }

                                    var subDirInfo2 = new DirectoryInfo(HostingEnvironment.MapPath(themesRootPath + "/Portal" + PortalId.ToString() + "/" + tDir.Name + "/Links"));
                                    if (subDirInfo2.Exists)
                                    {
                                        themeData.LinksTemplateData = new List<TemplateData>();
                                        resource.LinksTemplateData = new List<TemplateData>();
                                        //get all html template files for Links dropdown
                                        fi = subDirInfo2.GetFiles().Where(a => FileExtensions.HtmlExtensions.Contains(a.Extension));
                                        foreach (FileInfo f in fi)
                                        {
                                            TemplateData tm = new TemplateData();
                                            tm.Label = f.Name;
                                            tm.Value = f.Name;
                                            tm.TemplateType = "LinksTemplate";
                                            themeData.LinksTemplateData.Add(tm);
                                            resource.LinksTemplateData.Add(tm);
                                        }
                                    }

                                    var subDirInfo3 = new DirectoryInfo(HostingEnvironment.MapPath(themesRootPath + "/Portal" + PortalId.ToString() + "/" + tDir.Name + "/RelatedArticles"));
                                    if (subDirInfo3.Exists)
                                    {
                                        themeData.RelatedArticlesTemplateData = new List<TemplateData>();
                                        resource.RelatedArticlesTemplateData = new List<TemplateData>();
                                        //get all html template files for RelatedArticles dropdown
                                        fi = subDirInfo3.GetFiles().Where(a => FileExtensions.HtmlExtensions.Contains(a.Extension));
                                        foreach (FileInfo f in fi)
                                        {
                                            TemplateData tm = new TemplateData();
                                            tm.Label = f.Name;
                                            tm.Value = f.Name;
                                            tm.TemplateType = "RelatedArticlesTemplate";
                                            themeData.RelatedArticlesTemplateData.Add(tm);
                                            resource.RelatedArticlesTemplateData.Add(tm);
                                        }
                                    }

                                    // Same comments rule as in the Admin pass. ArticleDetails,
                                    // when present, wins and gives "../../ArticleDetails/" values.
                                    // Otherwise the two catalogues split between the Comments
                                    // folder and the DM_*.css files.
                                    var subDirInfo4 = new DirectoryInfo(HostingEnvironment.MapPath(themesRootPath + "/Portal" + PortalId.ToString() + "/" + tDir.Name + "/ArticleDetails"));
                                    if (subDirInfo4.Exists)
                                    {
                                        var subDirInfo41 = new DirectoryInfo(HostingEnvironment.MapPath(themesRootPath + "/Portal" + PortalId.ToString() + "/" + tDir.Name + "/ArticleDetails"));
                                        if (subDirInfo41.Exists)
                                        {
                                            themeData.CommentsTemplateData = new List<TemplateData>();
                                            resource.CommentsTemplateData = new List<TemplateData>();
                                            //get all html template files for Comments dropdown
                                            fi = subDirInfo41.GetFiles().Where(a => FileExtensions.HtmlExtensions.Contains(a.Extension));
                                            foreach (FileInfo f in fi)
                                            {
                                                TemplateData tm = new TemplateData();
                                                tm.Label = f.Name;
                                                tm.Value = "../../ArticleDetails/" + f.Name;
                                                tm.TemplateType = "Core";
                                                themeData.CommentsTemplateData.Add(tm);
                                                resource.CommentsTemplateData.Add(tm);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        var subDirInfo5 = new DirectoryInfo(HostingEnvironment.MapPath(themesRootPath + "/Portal" + PortalId.ToString() + "/" + tDir.Name + "/Comments"));
                                        if (subDirInfo5.Exists)
                                        {
                                            themeData.CommentsTemplateData = new List<TemplateData>();
                                            //get all html template files for Comments dropdown
                                            fi = subDirInfo5.GetFiles().Where(a => FileExtensions.HtmlExtensions.Contains(a.Extension));
                                            foreach (FileInfo f in fi)
                                            {
                                                TemplateData tm = new TemplateData();
                                                tm.Label = f.Name;
                                                tm.Value = f.Name;
                                                tm.TemplateType = "Core";
                                                themeData.CommentsTemplateData.Add(tm);
                                            }
                                        }
                                        var subDirInfo6 = new DirectoryInfo(HostingEnvironment.MapPath(themesRootPath + "/Portal" + PortalId.ToString() + "/" + tDir.Name + "/ArticleList"));
                                        if (subDirInfo6.Exists)
                                        {
                                            resource.CommentsTemplateData = new List<TemplateData>();
                                            //get all css template files for Comments dropdown
                                            fi = subDirInfo6.GetFiles("DM_*.css");
                                            foreach (FileInfo f in fi)
                                            {
                                                TemplateData tm = new TemplateData();
                                                tm.Label = f.Name;
                                                tm.Value = f.Name;
                                                tm.TemplateType = "Core";
                                                resource.CommentsTemplateData.Add(tm);
                                            }
                                        }
                                    }

                                    // The "Theme Defaults" entry comes first here too, so the
                                    // index-0 fallback behaves the same for portal themes.
                                    themeData.DisplayStyleData = new List<TemplateData>();
                                    resource.DisplayStyleData = new List<TemplateData>();
                                    TemplateData templateNullranked = new TemplateData();
                                    templateNullranked.Label = "Theme Defaults";
                                    templateNullranked.Value = "null";
                                    templateNullranked.TemplateType = "Core";
                                    themeData.DisplayStyleData.Add(templateNullranked);
                                    resource.DisplayStyleData.Add(templateNullranked);

                                    var subDirInfo7 = new DirectoryInfo(HostingEnvironment.MapPath(themesRootPath + "/Portal" + PortalId.ToString() + "/" + tDir.Name + "/ArticleList/Feature"));
                                    if (subDirInfo7.Exists)
                                    {
                                        var files = subDirInfo7.GetFiles();
                                        foreach (FileInfo file in files.Where(a => a.Extension == ".css"))
                                        {
                                            TemplateData templateranked = new TemplateData();
                                            templateranked.Label = file.Name;
                                            templateranked.Value = file.Name;
                                            templateranked.TemplateType = "Core";
                                            themeData.DisplayStyleData.Add(templateranked);
                                            resource.DisplayStyleData.Add(templateranked);
                                        }
                                    }
                                }
                                lstThemeNames.Add(themeData);
                                lstResources.Add(resource);
                            }
                        }
                    }

                    // Wraps each catalogue in a ThemesInfo so the client receives list and details
                    // themes as separate objects.
                    ThemesInfo listTemplates = new ThemesInfo();
                    listTemplates.ThemeDatas = lstThemeNames;
                    ThemesInfo detailTemplates = new ThemesInfo();
                    detailTemplates.ThemeDatas = lstResources;

                    // This object is filled only when the stored TemplatesFolder equals some
                    // theme's Value. Otherwise it is sent with its members unset. FirstOrDefault
                    // cannot return null after the Any check, because it uses the same predicate.
                    SaveData savedListData = new SaveData();
                    if (lstThemeNames.Any(x => x.Value == newsModuleSettings.TemplatesFolder))
                    {
                        ThemeData themeData = lstThemeNames.FirstOrDefault(x => x.Value == newsModuleSettings.TemplatesFolder);
                        savedListData.savedThemeData = themeData;
                        savedListData.selectedTheme = new TemplateData();
                        savedListData.selectedTheme.Value = newsModuleSettings.TemplatesFolder;
                        // The label comes from ArticleListTemplate, which savetheme fills from
                        // selectedTheme.Label. The client therefore gets back the label it saved,
                        // not one rebuilt from the folder name.
                        savedListData.selectedTheme.Label = newsModuleSettings.ArticleListTemplate;

                        // Picks the stored display style when its exact value is listed, and
                        // otherwise the first entry, which is "Theme Defaults". Example: savetheme
                        // stores String.Empty for a non-CSS choice. That matches nothing here, so
                        // the default entry is selected.
                        if (themeData.DisplayStyleData != null && themeData.DisplayStyleData.Any(x => x.Value == newsModuleSettings.ArticleListDisplayStyle))
                        {
                            savedListData.selectedDisplayStyleTemplate = themeData.DisplayStyleData.FirstOrDefault(x => x.Value == newsModuleSettings.ArticleListDisplayStyle);
                        }
                        else if (themeData.DisplayStyleData != null && themeData.DisplayStyleData.Count > 0)
                        {
                            savedListData.selectedDisplayStyleTemplate = themeData.DisplayStyleData[0];
                        }

                        // There is no fallback for the main template. If the stored file no longer
                        // exists in the theme, selectedTemplate stays unset.
                        if (themeData.TemplateData != null && themeData.TemplateData.Any(x => x.Value == newsModuleSettings.ArticleListTheme))
                        {
                            savedListData.selectedTemplate = themeData.TemplateData.FirstOrDefault(x => x.Value == newsModuleSettings.ArticleListTheme);
                        }

                        // Documents, Links and RelatedArticles are restored only on an exact value
                        // match, with no default when the stored file is gone.
                        if (themeData.DocumentsTemplateData != null && themeData.DocumentsTemplateData.Any(x => x.Value == newsModuleSettings.ListDocumentsTemplate))
                        {
                            savedListData.selectedDocumentTemplate = themeData.DocumentsTemplateData.FirstOrDefault(x => x.Value == newsModuleSettings.ListDocumentsTemplate);
                        }
                        if (themeData.LinksTemplateData != null && themeData.LinksTemplateData.Any(x => x.Value == newsModuleSettings.ListLinksTemplate))
                        {
                            savedListData.selectedLinksTemplate = themeData.LinksTemplateData.FirstOrDefault(x => x.Value == newsModuleSettings.ListLinksTemplate);
                        }
                        if (themeData.RelatedArticlesTemplateData != null && themeData.RelatedArticlesTemplateData.Any(x => x.Value == newsModuleSettings.ListRelatedArticlesTemplate))
                        {
                            savedListData.selectedRelatedArticlesTemplate = themeData.RelatedArticlesTemplateData.FirstOrDefault(x => x.Value == newsModuleSettings.ListRelatedArticlesTemplate);
                        }

                        // Comments fall back to the first listed option when the stored value is
                        // not found. Because of the ArticleDetails prefixing, a bare file name
                        // saved earlier will not match a "../../ArticleDetails/..." value and will
                        // fall back here.
                        if ((themeData.CommentsTemplateData != null) && themeData.CommentsTemplateData.Any(x => x.Value == newsModuleSettings.ListCommentsTemplate))
                        {
                            savedListData.selectedCommentsTemplate = themeData.CommentsTemplateData.FirstOrDefault(x => x.Value == newsModuleSettings.ListCommentsTemplate);
                        }
                        else if ((themeData.CommentsTemplateData != null) && themeData.CommentsTemplateData.Count > 0)
                        {
                            savedListData.selectedCommentsTemplate = themeData.CommentsTemplateData[0];
                        }
                    }

                    // Mirrors the list restoration against the details catalogue. It uses
                    // TemplatesFolderDetails, ArticleDetailsTemplate and the Details* and
                    // ArticleComments settings.
                    SaveData savedDetailsData = new SaveData();
                    if (lstResources.Any(x => x.Value == newsModuleSettings.TemplatesFolderDetails))
                    {
                        ThemeData themeData = lstResources.FirstOrDefault(x => x.Value == newsModuleSettings.TemplatesFolderDetails);
                        savedDetailsData.savedThemeData = themeData;
                        savedDetailsData.selectedTheme = new TemplateData();
                        savedDetailsData.selectedTheme.Value = newsModuleSettings.TemplatesFolderDetails;
                        savedDetailsData.selectedTheme.Label = newsModuleSettings.ArticleDetailsTemplate;

                        if (themeData.DisplayStyleData != null && themeData.DisplayStyleData.Any(x => x.Value == newsModuleSettings.ArticleDetailsDisplayStyle))
                        {
                            savedDetailsData.selectedDisplayStyleTemplate = themeData.DisplayStyleData.FirstOrDefault(x => x.Value == newsModuleSettings.ArticleDetailsDisplayStyle);
                        }
                        else if (themeData.DisplayStyleData != null && themeData.DisplayStyleData.Count > 0)
                        {
                            savedDetailsData.selectedDisplayStyleTemplate = themeData.DisplayStyleData[0];
                        }

                        if (themeData.TemplateData != null && themeData.TemplateData.Any(x => x.Value == newsModuleSettings.ArticleDetailsTheme))
                        {
                            savedDetailsData.selectedTemplate = themeData.TemplateData.FirstOrDefault(x => x.Value == newsModuleSettings.ArticleDetailsTheme);
                        }

                        if (themeData.DocumentsTemplateData != null && themeData.DocumentsTemplateData.Any(x => x.Value == newsModuleSettings.DetailsDocumentsTemplate))
                        {
                            savedDetailsData.selectedDocumentTemplate = themeData.DocumentsTemplateData.FirstOrDefault(x => x.Value == newsModuleSettings.DetailsDocumentsTemplate);
                        }
                        if (themeData.LinksTemplateData != null && themeData.LinksTemplateData.Any(x => x.Value == newsModuleSettings.DetailsLinksTemplate))
                        {
                            savedDetailsData.selectedLinksTemplate = themeData.LinksTemplateData.FirstOrDefault(x => x.Value == newsModuleSettings.DetailsLinksTemplate);
                        }
                        if (themeData.RelatedArticlesTemplateData != null && themeData.RelatedArticlesTemplateData.Any(x => x.Value == newsModuleSettings.DetailsRelatedArticlesTemplate))
                        {
                            savedDetailsData.selectedRelatedArticlesTemplate = themeData.RelatedArticlesTemplateData.FirstOrDefault(x => x.Value == newsModuleSettings.DetailsRelatedArticlesTemplate);
                        }
                        if ((themeData.CommentsTemplateData != null) && themeData.CommentsTemplateData.Any(x => x.Value == newsModuleSettings.ArticleCommentsTemplate))
                        {
                            savedDetailsData.selectedCommentsTemplate = themeData.CommentsTemplateData.FirstOrDefault(x => x.Value == newsModuleSettings.ArticleCommentsTemplate);
                        }
                        else if ((themeData.CommentsTemplateData != null) && themeData.CommentsTemplateData.Count > 0)
                        {
                            savedDetailsData.selectedCommentsTemplate = themeData.CommentsTemplateData[0];
                        }
                    }

                    // The sub-title prefix is read from the settings store, and a built-in English
                    // phrase is used when it is null or empty.
                    string subTitlePrefix = DataAccess.SelectSettingsData(25);
                    if (String.IsNullOrEmpty(subTitlePrefix))
                        subTitlePrefix = "Read more about ";
                    // Bundles the user, portal, tab and module context with both catalogues, both
                    // saved selections, the trimmed theme list text, the virtual templates root
                    // and the prefix into one object for the client.
                    var clientAppSettings = new ClientAppSettings(this.UserInfo, this.PortalSettings, this.TabId, this.ModuleId, listTemplates, detailTemplates, savedListData, savedDetailsData, ThemesInfoData.ThemesList.Trim(), themesRootPath, subTitlePrefix);
                    // The body is JSON, but it is labelled text/plain with UTF-8.
                    context.Response.ContentType = "text/plain; charset=utf-8";
                    string j = JsonConvert.SerializeObject(clientAppSettings);
                    context.Response.Write(j);
                }
                else if (Action == "savetheme")
                {
                    // Reads the whole request body, expected to be a JSON SaveData as produced by
                    // getthemes. Members such as selectedTemplate, selectedTheme and the document,
                    // link and related selections are dereferenced below without null checks, so
                    // they must be present.
                    string data = new StreamReader(context.Request.InputStream).ReadToEnd();
                    SaveData items = new SaveData();
                    items = JsonConvert.DeserializeObject<SaveData>(data);

                    // Loads the current settings the same way getthemes does, including the
                    // PortalID -1 fallback, so unchanged fields are written back as they were.
                    SettingsController moduleSettingsController = new SettingsController();
                    SettingsController.NewsPortalSettings portalSettings = new SettingsController.NewsPortalSettings();
                    SettingsController.NewsModuleSettings newsModuleSettings = new SettingsController.NewsModuleSettings();
                    portalSettings = moduleSettingsController.GetPortalSettings(this.PortalId, false);
                    if (portalSettings == null)
                    {
                        portalSettings = new SettingsController.NewsPortalSettings();
                        portalSettings.PortalID = -1;
                    }
                    newsModuleSettings = moduleSettingsController.GetModuleSettings(portalSettings, this.ModuleId, false);
                    // Switches the module away from portal-provided theme settings before saving.
                    // After this step ThemePMSource is false, so the list branch's check below
                    // always passes.
                    if (newsModuleSettings.ThemePMSource == true)
                    {
                        //for the module level override when portal setting options are set
                        newsModuleSettings.ThemePMSource = false;
                        newsModuleSettings.UseGeneralSettingsAll = false;
                    }
                    // HttpRequest's indexer looks the key up across query string, form, cookies
                    // and server variables. Only "list" and "details" lead to a save.
                    string whatTheme = context.Request["whatTheme"];
                    if (whatTheme == "list")
                    {
                        if (!newsModuleSettings.ThemePMSource)
                        {
                            // The text "null" is the same placeholder Value that getthemes uses
                            // for empty choices. A selected template carrying it is rejected with
                            // an error JSON, and no settings are changed.
                            if (items.selectedTemplate.Value != "null")
                            {
                                newsModuleSettings.ArticleListTemplate = items.selectedTheme.Label;
                                newsModuleSettings.TemplatesFolder = items.selectedTheme.Value;
                                // Only a value containing ".css" is kept. The "Theme Defaults"
                                // value "null" is stored as String.Empty, which getthemes later
                                // maps back to the default entry.
                                if ((items.selectedDisplayStyleTemplate != null) && items.selectedDisplayStyleTemplate.Value.Contains(".css"))
                                {
                                    newsModuleSettings.ArticleListDisplayStyle = items.selectedDisplayStyleTemplate.Value;
                                }
                                else
                                {
                                    newsModuleSettings.ArticleListDisplayStyle = String.Empty;
                                }
                                newsModuleSettings.ArticleListTheme = items.selectedTemplate.Value;
                                // Builds the physical path of the chosen ArticleList file and
                                // derives its template group from it. Example: folder "Admin/Blue"
                                // and file "CM_Grid.html" give root +
                                // "/Admin/Blue/ArticleList/CM_Grid.html". Folder "3/Blue" gives
                                // root + "/Portal3/Blue/ArticleList/CM_Grid.html".
                                newsModuleSettings.ArticleListTemplateGroup = Themes.getFileTemplateGroup(HostingEnvironment.MapPath(themesRootPath + (newsModuleSettings.TemplatesFolder.StartsWith("Admin/") ? "/" : "/Portal") + newsModuleSettings.TemplatesFolder + "/ArticleList/" + newsModuleSettings.ArticleListTheme));
                                newsModuleSettings.ListDocumentsTemplate = items.selectedDocumentTemplate.Value;
                                newsModuleSettings.ListLinksTemplate = items.selectedLinksTemplate.Value;
                                newsModuleSettings.ListRelatedArticlesTemplate = items.selectedRelatedArticlesTemplate.Value;
                                // A missing or empty comments choice leaves the previously stored
                                // comments template unchanged, instead of clearing it.
                                if ((items.selectedCommentsTemplate != null) && !String.IsNullOrEmpty(items.selectedCommentsTemplate.Value))
                                {
                                    newsModuleSettings.ListCommentsTemplate = items.selectedCommentsTemplate.Value;
                                }
                                // Settings are stored before the portal's news and rotator cache
                                // is cleared, so anything rebuilt after the clear reads the new
                                // values.
                                newsModuleSettings.InsertUpdateNewsModuleSettings(newsModuleSettings);
                                edsCacheManager.ClearNewsAndRotatorCacheByPortal(this.PortalId);
                                context.Response.ContentType = "text/plain; charset=utf-8";
                                ResponseInfo response = new ResponseInfo();
                                response.Status = "success";
                                response.Message = "saved!";
                                string data2 = JsonConvert.SerializeObject(response);
                                context.Response.Write(data2);
                                return;
                            }
                            // Error replies are written without setting a content type, unlike the
                            // success reply.
                            ResponseInfo response1 = new ResponseInfo();
                            response1.Status = "error";
                            response1.Message = "Selected list theme folder does not exist";
                            string data1 = JsonConvert.SerializeObject(response1);
                            context.Response.Write(data1);
                            return;
                        }
                    }
                    else if (whatTheme == "details")
                    {
                        // Same flow as the list save, but it writes the details fields. The
                        // template-group path is still built under the ArticleList folder, because
                        // that is where the scan found the details-catalogue templates.
                        if (items.selectedTemplate.Value != "null")
                        {
                            newsModuleSettings.ArticleDetailsTemplate = items.selectedTheme.Label;
                            newsModuleSettings.TemplatesFolderDetails = items.selectedTheme.Value;
                            if ((items.selectedDisplayStyleTemplate != null) && items.selectedDisplayStyleTemplate.Value.Contains(".css"))
                            {
                                newsModuleSettings.ArticleDetailsDisplayStyle = items.selectedDisplayStyleTemplate.Value;
                            }
                            else
                            {
                                newsModuleSettings.ArticleDetailsDisplayStyle = String.Empty;
                            }
                            newsModuleSettings.ArticleDetailsTheme = items.selectedTemplate.Value;
                            // Uses the same "Admin/" versus "Portal" path rule as the list save,
                            // but applied to TemplatesFolderDetails and ArticleDetailsTheme.
                            newsModuleSettings.ArticleListTemplateGroup = Themes.getFileTemplateGroup(HostingEnvironment.MapPath(themesRootPath + (newsModuleSettings.TemplatesFolderDetails.StartsWith("Admin/") ? "/" : "/Portal") + newsModuleSettings.TemplatesFolderDetails + "/ArticleList/" + newsModuleSettings.ArticleDetailsTheme));

                            newsModuleSettings.DetailsDocumentsTemplate = items.selectedDocumentTemplate.Value;
                            newsModuleSettings.DetailsLinksTemplate = items.selectedLinksTemplate.Value;
                            newsModuleSettings.DetailsRelatedArticlesTemplate = items.selectedRelatedArticlesTemplate.Value;
                            // A non-empty comments choice is written to both CommentsTheme and
                            // ArticleCommentsTemplate. getthemes restores the details comments
                            // selection from ArticleCommentsTemplate.
                            if ((items.selectedCommentsTemplate != null) && !String.IsNullOrEmpty(items.selectedCommentsTemplate.Value))
                            {
                                newsModuleSettings.CommentsTheme = items.selectedCommentsTemplate.Value;
                                newsModuleSettings.ArticleCommentsTemplate = items.selectedCommentsTemplate.Value;
                            }
                            // Store first and then clear the portal cache, in the same order as
                            // the list save.
                            newsModuleSettings.InsertUpdateNewsModuleSettings(newsModuleSettings);
                            edsCacheManager.ClearNewsAndRotatorCacheByPortal(this.PortalId);
                            context.Response.ContentType = "text/plain; charset=utf-8";
                            ResponseInfo response = new ResponseInfo();
                            response.Status = "success";
                            response.Message = "saved!";
                            string data2 = JsonConvert.SerializeObject(response);
                            context.Response.Write(data2);
                            return;
                        }
                        ResponseInfo response1 = new ResponseInfo();
                        response1.Status = "error";
                        response1.Message = "Selected list theme folder does not exist";
                        string data1 = JsonConvert.SerializeObject(response1);
                        context.Response.Write(data1);
                        return;
                    }
                }
            }
            else
            {
                // Reached when ValidBaseParameters is false; the reply is plain text rather than
                // JSON.
                context.Response.ContentType = "text/plain; charset=utf-8";
                context.Response.Write("base parameters were null");
            }
        }

        /// <summary>
        /// Returning false tells ASP.NET to create a fresh handler for each request, so per-request
        /// state such as Action is never seen by another request.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
}
