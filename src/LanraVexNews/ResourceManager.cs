/*
 * Registers scripts and stylesheets for a DotNetNuke page and works out which theme stylesheets
 * that page needs. An instance wraps one Page, also held as CDefault, and passes its calls to
 * static overloads that go through ClientResourceManager or ASP.NET ClientScript. Two counters
 * give each script and stylesheet registered through an instance a rising priority, so they keep
 * the order of the calls. Theme handling needs SetTheme first: it fills the directory, name and
 * portal fields that LoadThemeAndStyle and ThemeCssRebuildNeeded read, and SetStyleFromFilename
 * sets the style id and type they combine with. EdsJs script tags are written straight into the
 * page header, with a minor version number and merged settings.
 */
using System;
using System.Web;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using DotNetNuke.Framework;
using DotNetNuke.Web.Client.ClientResourceManagement;
using System.IO;
using System.Web.UI.HtmlControls;
using System.IO.Compression;
using System.Web.Script.Serialization;
using Newtonsoft.Json;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Services.Localization;

namespace EvriRen.Modules.LanraVexNews
{
    public sealed class ResourceManager
    {
        /// <summary>
        /// The page that every instance overload registers into; set once by the constructor.
        /// </summary>
        public Page Page;
        public CDefault Cdefault;
        #region Properties
        /// <summary>
        /// Last folder of the path given to SetTheme. It stays empty until then, and
        /// ThemeCssRebuildNeeded and LoadThemeAndStyle throw while it is empty.
        /// </summary>
        public string ThemeName;
        /// <summary>
        /// Folder just above ThemeName in the SetTheme path.
        /// </summary>
        public string ThemePortal;
        public string ThemeClientBaseDirectory;
        /// <summary>
        /// Physical path of ThemeClientBaseDirectory from Server.MapPath, used only for the file
        /// existence checks.
        /// </summary>
        public string ThemeServerBaseDirectory;


        /// <summary>
        /// Together with type "template", the value "default" means no extra style:
        /// GenerateStyleClasses returns "" and LoadThemeAndStyle registers no second stylesheet.
        /// </summary>
        public string ThemeStyleId = "default";
        /// <summary>
        /// Next priority for scripts registered through the instance overloads. It starts at 100
        /// and rises by one per call, so the first file gets 100, the next 101, and so on.
        /// </summary>
        private int __javascriptCount = 100;
        private int __stylesheetCount = 100;
        private string _themeStyleType = "template";

        public string ThemeStyleType
        {
            get
            {
                return _themeStyleType;
            }
            // Any value other than "template" or "custom" is silently ignored and the previous
            // value kept; for example "Custom" with a capital C changes nothing.
            set
            {
                if (value == "template" || value == "custom")
                {
                    _themeStyleType = value;
                }
            }
        }
        #endregion

        #region Constructors
        public ResourceManager(Page page)
        {
            Page = page;
            // The cast throws InvalidCastException if the page is not a CDefault, so an instance
            // can only be built for such pages.
            Cdefault = (CDefault) page;
        }
        #endregion

        #region Script Methods
        /// <summary>
        /// Reduces the path to its bare file name, then looks for it among the DnnJsInclude
        /// controls. For example "~/js/lib/b.js" becomes "b.js", which matches an include whose
        /// path contains both "clientscripts" and "b.js", ignoring case.
        /// </summary>
        public static bool IsScriptRegistered(Page page, string path)
        {
            string tscript = path;
            if (path.StartsWith("~"))
            {
                tscript = path.TrimStart('~');
            }
            if (tscript.Contains("/"))
            {
                tscript = tscript.Substring(tscript.LastIndexOf("/") + 1);
            }

            // Search for the control
            Control inc = page.FindControl("ClientDependencyScripts");
            // The lookup needs a control with ID "ClientDependencyScripts" on the page, since its
            // children are read without a null check.
            foreach (Control objControl in inc.Controls)
            {
                // Controls are matched by type name, not by type, before the cast.
                if (objControl.GetType().Name == "DnnJsInclude")
                {
                    // Pull me an "Include" class
                    DnnJsInclude includedScript = (DnnJsInclude)objControl;
                    // If we find the path in there, bow out. Casing desn't seem to make a difference as it
                    // gets converted to a file object based on the current platform
                    if (includedScript.FilePath.ToLowerInvariant().Contains("ClientScripts".ToLowerInvariant()) &&
                        includedScript.FilePath.ToLowerInvariant().Contains(tscript.ToLowerInvariant()))
                    {
                        return true;
                    }
                }
            }
            // Otherwise it didn't exist
            return false;
        }
        public bool IsScriptRegistered(string path)
        {
            return IsScriptRegistered(this.Page, path);
        }

        public void ExplicitlyRegisterScript(string file)
        {
            ExplicitlyRegisterScript(this.Page, file);
        }

        /// <summary>
        /// A leading "~" is turned into an absolute URL and also serves as the key. For example,
        /// with ApplicationPath "/app", "~/js/x.js" gives key "/js/x.js" and URL "/app/js/x.js";
        /// with ApplicationPath "/", the URL is "/js/x.js".
        /// </summary>
        public static void ExplicitlyRegisterScript(Page page, string file)
        {
            string fileKey = file;
            if (file.StartsWith("~"))
            {
                fileKey = file.TrimStart('~');
                file = page.Request.ApplicationPath.TrimEnd('/') + fileKey;
            }
            ((CDefault)page).ClientScript.RegisterClientScriptInclude(fileKey, file);
        }
        public static void RegisterScriptWithoutCheckup(Page page, string file, int priority)
        {
            if (page == null)
            {
                throw new Exception("Page is null.");
            }
            ClientResourceManager.RegisterScript(page, file, priority);
        }
        public void RegisterScriptWithoutCheckup(string file)
        {
            // Post-increment: this call uses the current counter value and the next call gets one
            // more.
            RegisterScriptWithoutCheckup(Page, file, __javascriptCount++);
        }
        /// <summary>
        /// A file counts as already registered only when IsScriptRegistered finds an include under
        /// a ClientScripts path with the same file name.
        /// </summary>
        public void RegisterScript(string file)
        {
            if (!this.IsScriptRegistered(file))
            {
                this.RegisterScriptWithoutCheckup(file);
            }
        }
        /// <summary>
        /// The duplicate check uses scriptKey, not file. Priority 5 and the page header provider
        /// place the script in the head, ahead of the counter-based scripts that start at 100.
        /// </summary>
        public void RegisterJqueryScript(string scriptKey, string file)
        {
            if (!this.IsScriptRegistered(scriptKey))
            {
                ClientResourceManager.RegisterScript(Page, file, 5, "DnnPageHeaderProvider");
            }
        }
        #endregion
        #region StyleSheet Methods
        public static void RegisterStyleSheet(Page page, string file)
        {
            if (page == null)
            {
                throw new Exception("Page is null.");
            }
            ClientResourceManager.RegisterStyleSheet(page, file);
        }
        public static void RegisterStyleSheet(Page page, string file, int priority)
        {
            if (page == null)
            {
                throw new Exception("Page is null.");
            }
            ClientResourceManager.RegisterStyleSheet(page, file, priority);
        }
        /// <summary>
        /// Uses the stylesheet counter, which, like the script counter, starts at 100 and rises per
        /// call.
        /// </summary>
        public void RegisterStyleSheet(string file)
        {
            RegisterStyleSheet(Page, file, __stylesheetCount++);
        }
        public void RegisterStyleSheet(string file, int priority)
        {
            RegisterStyleSheet(Page, file, priority);
        }
        #endregion
        #region Themes
        /// <summary>
        /// The argument must end with "/"; any other value throws. For example "/Skins/P1/Blue/"
        /// gives ThemeName "Blue" and ThemePortal "P1".
        /// </summary>
        public void SetTheme(string themeClientBaseDirectory)
        {
            if (!themeClientBaseDirectory.EndsWith("/"))
            {
                throw new Exception("The themeClientBaseDirectory mustn't end with the '/' character.");
            }
            //set theme server base directory
            ThemeClientBaseDirectory = themeClientBaseDirectory;
            // MapPath runs on the path with its trailing slash, before the trimming below reuses
            // the parameter.
            ThemeServerBaseDirectory = Page.Server.MapPath(themeClientBaseDirectory);
            themeClientBaseDirectory = themeClientBaseDirectory.TrimEnd('/');
            int lastIndexOfSlash = themeClientBaseDirectory.LastIndexOf('/');
            ThemeName = themeClientBaseDirectory.Substring(lastIndexOfSlash + 1);
            themeClientBaseDirectory = themeClientBaseDirectory.Remove(lastIndexOfSlash);
            ThemePortal = themeClientBaseDirectory.Substring(themeClientBaseDirectory.LastIndexOf('/') + 1);
        }

        public bool ThemeCssRebuildNeeded()
        {
            if (string.IsNullOrEmpty(ThemeName))
            {
                throw new Exception("A Theme hasn't been applied yet.");
            }
            if (string.IsNullOrEmpty(ThemeServerBaseDirectory))
            {
                throw new Exception("A Theme hasn't been applied yet.");
            }

            // True only when a style.less source exists and the compiled ThemeName + ".css" does
            // not yet exist in the theme folder.
            return (File.Exists(ThemeServerBaseDirectory + "style.less")
                && !File.Exists(ThemeServerBaseDirectory + ThemeName + ".css"));
        }


        /// <summary>
        /// Needs SetTheme to have run and throws otherwise. The theme's own CSS gets fixed priority
        /// 16 and a selected style gets 17, both below the counters' starting value of 100.
        /// </summary>
        public void LoadThemeAndStyle()
        {
            if (string.IsNullOrEmpty(ThemePortal))
            {
                throw new Exception("A Theme hasn't been applied yet.");
            }
            if (string.IsNullOrEmpty(ThemeName))
            {
                throw new Exception("A Theme hasn't been applied yet.");
            }

            if (string.IsNullOrEmpty(ThemeClientBaseDirectory))
            {
                throw new Exception("A Theme hasn't been set yet. use SetTheme");
            }

            string themeLocation = "/CCT/CustomThemes/" + ThemePortal + '_' + ThemeName;

            //Always load the theme.
            this.RegisterStyleSheet(ThemeClientBaseDirectory + ThemeName + ".css", 16);

            //if theme style type and id are set. hidden controls should be used.
            if ((!string.IsNullOrEmpty(ThemeStyleType) && ThemeStyleType != "template") || (!string.IsNullOrEmpty(ThemeStyleId) && ThemeStyleId != "default"))
            {
                string stylePath = themeLocation + ".Styles." + ThemeStyleType + '_' + ThemeStyleId;

                // For example, with base "/Skins/P1/Blue/", type "custom" and id "Dark", this
                // gives "/Skins/P1/Blue/UserSettings/Styles/Custom_Dark.css".
                string stylePath2 = ThemeClientBaseDirectory + "UserSettings/Styles/" + (ThemeStyleType == "custom" ? "Custom_" : "") + ThemeStyleId + ".css";
                this.RegisterStyleSheet(stylePath2, 17);
            }
        }


        /// <summary>
        /// Parses a stored style file name into ThemeStyleId and ThemeStyleType. For example
        /// "Custom_Dark.css" gives id "Dark" and type "custom", and "Light.min.css" gives id
        /// "Light.min" and type "template".
        /// </summary>
        public void SetStyleFromFilename(string styleFilename)
        {
            string styleType = "template";
            // Only the empty string resets to the defaults; null reaches the next check and
            // throws.
            if (styleFilename == "")
            {
                ThemeStyleId = "default";
                ThemeStyleType = "template";
                return;
            }
            if (styleFilename == null || !styleFilename.Contains("."))
            {
                throw new Exception("The styleFilename must contain a '.' character.");
            }
            // Only the text after the last dot is removed.
            string styleId = styleFilename.Remove(styleFilename.LastIndexOf('.'));
            if (styleId.StartsWith("Custom_"))
            {
                styleType = "custom";
                // Removes the seven characters of "Custom_".
                styleId = styleId.Remove(0, 7);
            }
            // Reached by names such as ".css" or "Custom_.css", which leave no id.
            if (string.IsNullOrEmpty(styleId))
            {
                throw new Exception("Empty styleFilename is not allowed.");
            }
            ThemeStyleId = styleId;
            ThemeStyleType = styleType;
        }

        /// <summary>
        /// Builds CSS class names for the current style, or returns "" for the default style. For
        /// example ThemeName "Blue", type "custom" and id "Dark" give "Blue_cntStyle_Custom_Dark
        /// custom_dark".
        /// </summary>
        public string GenerateStyleClasses()
        {
            if (this.ThemeStyleType == "template" && this.ThemeStyleId == "default")
            {
                return "";
            }

            return ThemeName + "_cntStyle_" + (ThemeStyleType == "custom" ? "Custom_" : "") + ThemeStyleId + " " + ThemeStyleType + '_' + ThemeStyleId.ToLower();
        }

        #endregion

        #region Javascript
        /// <summary>
        /// If the header already holds an EdsJsControl1 tag with readable data-init JSON, the new
        /// settings are merged into it and no new tag is added. Otherwise setScriptControl adds the
        /// tag, or updates the existing one, with minor version 0.
        /// </summary>
        public static void loadEdsJs(Page page, string version, EdsJs.EdsJsSettings initSettings)
        {
            var jsControlId = "";
            var scriptPath = "";
            var minorVersion = 0;
            jsControlId = "EdsJsControl1";
            scriptPath = page.Request.ApplicationPath.TrimEnd('/') + "/Components/JQuery/EdsJsFunctions.min.js";
            minorVersion = 0;

            //search in portal header first.
            JavaScriptSerializer serializer = new JavaScriptSerializer();

            // The cast assumes any control found with this ID is an HtmlGenericControl.
            HtmlGenericControl hg = (HtmlGenericControl)page.Header.FindControl(jsControlId);
            if (hg != null)
            {
                var settings_string = hg.Attributes["data-init"];
                if (!string.IsNullOrEmpty(settings_string))
                {
                    EdsJs.EdsJsSettings currentSettings = null;
                    try
                    {
                        currentSettings = serializer.Deserialize<EdsJs.EdsJsSettings>(settings_string);
                    }
                    catch { }
                    if (currentSettings != null)
                    {
                        // An existing maps API key is kept; it is filled from initSettings only
                        // when it is empty.
                        if (string.IsNullOrEmpty(currentSettings.google.maps.api.key) && !string.IsNullOrEmpty(initSettings.google.maps.api.key))
                        {
                            currentSettings.google.maps.api.key = initSettings.google.maps.api.key;
                        }
                        if (currentSettings.google.maps.api.libraries == null)
                        {
                            currentSettings.google.maps.api.libraries = initSettings.google.maps.api.libraries;
                        }
                        else if (initSettings.google.maps.api.libraries != null)
                        {
                            // Union also drops duplicate library names, so repeated loads do not
                            // grow the list.
                            currentSettings.google.maps.api.libraries = currentSettings.google.maps.api.libraries.Union(initSettings.google.maps.api.libraries).ToList();
                        }
                        hg.Attributes["data-init"] = serializer.Serialize(currentSettings);
                        hg.Dispose();
                        // Returning here skips setScriptControl, since the tag is already present.
                        return;
                    }
                }
            }
            setScriptControl(page, jsControlId, scriptPath, minorVersion,
                            new Dictionary<string, string> { { "data-init", serializer.Serialize(initSettings) } });
        }

        public void loadEdsJs(string version, EdsJs.EdsJsSettings initSettings)
        {
            loadEdsJs(Page, version, initSettings);
        }
        public void loadEdsJs(EdsJs.EdsJsSettings initSettings)
        {
            // Passes null as the version.
            loadEdsJs(null, initSettings);
        }

        public static void setScriptControl(Page page, string controlId, string scriptPath, int minorVersion)
        {
            setScriptControl(page, controlId, scriptPath, minorVersion, null);
        }
        /// <summary>
        /// Adds a script tag with the given ID to the page header, or, if one exists, replaces its
        /// src only when the stored minor version is lower. For example, a stored version of 1 is
        /// upgraded by a call with 2 and left alone by a call with 0 or 1.
        /// </summary>
        public static void setScriptControl(Page page, string controlId, string scriptPath, int minorVersion, Dictionary<string, string> attributes)
        {
            var hg = (HtmlGenericControl)page.Header.FindControl(controlId);//search a javascript with this ID in the header
            if (hg == null)
            {
                hg = new HtmlGenericControl("script");
                hg.Attributes.Add("src", scriptPath);//put the script source
                hg.Attributes.Add("type", "text/javascript");//put the script source
                hg.ID = controlId;
                hg.Attributes.Add("data-minorVersion", minorVersion.ToString());//store the minor version
                page.Header.Controls.Add(hg);
            }
            else
            {
                var reqMinorVersionString = hg.Attributes["data-minorVersion"];//search for the minor version
                int reqMinorVersion = 0;
                // If the stored version is missing or not a number, src is never replaced.
                if (reqMinorVersionString != null && int.TryParse(reqMinorVersionString, out reqMinorVersion))
                {
                    if (reqMinorVersion < minorVersion)
                    {
                        hg.Attributes["src"] = scriptPath;
                        hg.Attributes["data-minorVersion"] = minorVersion.ToString();
                    }
                }
            }
            if (attributes != null)//add the desired attributes
            {
                foreach (var x in attributes)
                {
                    // These keys are managed by the version logic above, so a caller cannot
                    // override them through attributes; every other key overwrites any existing
                    // value.
                    if (x.Key == "src" || x.Key == "data-minorVersion" || x.Key == "type") continue;//as for the script, all set
                    hg.Attributes[x.Key] = x.Value;//put the desired attribute
                }
            }
            hg.Dispose();//release the Header object
        }
        #endregion
        #region DateTime Picker

        /// <summary>
        /// Loads the datetimepicker files, then a language file for localeCode if one exists. The
        /// file is looked for on disk under controlPath, trying the full code first and then the
        /// part before the hyphen, in lower case; for example "fr-CA" tries "fr-CA", then "fr".
        /// </summary>
        public void LoadDatePicker(string controlPath, string localeCode)
        {
            this.RegisterStyleSheet("~/DesktopModules/EvriRen/LanraVexnews/js/LanraVexDatePicker/jquery.datetimepicker.css");

            this.RegisterScript("~/DesktopModules/EvriRen/LanraVexNews/js/LanraVexDatePicker/jquery.datetimepicker.full.min.js");
            this.RegisterScript("~/DesktopModules/EvriRen/LanraVexNews/js/LanraVexDatePicker/LanraVexDatePicker.js");

            //Get current culture and load the file.
            if (!string.IsNullOrEmpty(localeCode))
            {
                if (File.Exists(HttpContext.Current.Server.MapPath(controlPath + "/js/LanraVexDatePicker/i18n/jquery.datetimepicker-" + localeCode + ".js")))
                {
                    this.RegisterScript("~/DesktopModules/EvriRen/LanraVexNews/js/LanraVexDatePicker/i18n/jquery.datetimepicker-" + localeCode + ".js");
                }
                else
                {
                    var locale = localeCode;
                    // A code without a hyphen that has no file of its own loads no language file.
                    if (localeCode.Contains("-"))
                    {
                        locale = locale.Substring(0, locale.IndexOf("-")).ToLower();
                        if (File.Exists(HttpContext.Current.Server.MapPath(controlPath + "/js/LanraVexDatePicker/i18n/jquery.datetimepicker-" + locale + ".js")))
                        {
                            this.RegisterScript("~/DesktopModules/EvriRen/LanraVexNews/js/LanraVexDatePicker/i18n/jquery.datetimepicker-" + locale + ".js");
                        }
                    }
                }
            }
        }



        /// <summary>
        /// Moment is registered first, so its counter priority is lower than the picker scripts
        /// that depend on it. The bundle with all locales is chosen when a locale is given or
        /// loadMomentWithLocales is true.
        /// </summary>
        public void LoadBootstrapDateTimePicker(string localeCode, bool loadMomentWithLocales = false)
        {


            if (!string.IsNullOrEmpty(localeCode) || loadMomentWithLocales)
            {
                this.RegisterScript("~/DesktopModules/EvriRen/LanraVexNews/js/LanraVexDatePicker/MomentLocales/AllLocales.min.js");
            }
            else
            {
                this.RegisterScript("~/DesktopModules/EvriRen/LanraVexNews/js/LanraVexDatePicker/Moment.min.js");
            }

            this.RegisterStyleSheet("~/DesktopModules/EvriRen/LanraVexNews/js/LanraVexDatePicker/build23/css/bootstrap-datetimepicker-dnn.css");
            this.RegisterStyleSheet("/Resources/Shared/stylesheets/dnndefault/7.0.0/default.css");

            this.RegisterScript("~/DesktopModules/EvriRen/LanraVexNews/js/LanraVexDatePicker/build23/js/bootstrap-datetimepicker.js");
            this.RegisterScript("~/DesktopModules/EvriRen/LanraVexNews/js/LanraVexDatePicker/LanraVexBootstrapDatePicker.js");
        }
        #endregion
    }
}
