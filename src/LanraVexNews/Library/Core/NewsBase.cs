using System;
using System.Globalization;
using System.Linq;

namespace EvriRen.Modules.LanraVexNews.Library.Core {
    using System;
    using System.Linq;
    using System.Text;
    using DotNetNuke.Entities.Modules;
    using System.Threading;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;

    using DotNetNuke.Entities.Portals;
    using DotNetNuke.Entities.Users;
    using DotNetNuke.Services.Exceptions;
    using DotNetNuke.Common.Utilities;
    using DotNetNuke.Entities.Host;
    using DotNetNuke.Common;
    using DotNetNuke.Security.Permissions;
    using DotNetNuke.Services.Localization;

    using EvriRen.Modules.LanraVexNews;

    /// <summary>
    /// A custom base mater for all modules
    /// </summary>
    public class NewsBase : DotNetNuke.Entities.Modules.PortalModuleBase {
        /// <summary>
        /// These names are compared with DesktopModule.ModuleName in _IsModuleValid, so they must
        /// match the registered module names exactly.
        /// </summary>
        public const string _NewsModuleName = "GarleRio";
        public const string _NewsCalendarModuleName = "GarleRio Calendar";

        private string _localeCode;

        public string LocaleCode {
            get {
                // Computed once per control instance, so a culture change later in the request is
                // not reflected.
                if (_localeCode == null) {
                    // An empty code means the default language or a portal without locales, so
                    // callers can treat it as no locale filter.
                    if (PortalSettings.DefaultLanguage != Thread.CurrentThread.CurrentCulture.Name &&
                        new LocaleController().GetLocales(PortalId).Any()) {
                        _localeCode = Thread.CurrentThread.CurrentCulture.Name;
                    }
                    else {
                        _localeCode = string.Empty;
                    }
                }
                return _localeCode;
            }
        }

        public string _ControlPath {
            get {
                return this.ControlPath;
            }
        }

        public bool _UseFriendlyUrls {
            get {
                return Host.UseFriendlyUrls;
            }
        }

        public int _HostPerformanceSetting {
            get {
                return Convert.ToInt32(Host.PerformanceSetting);
            }
        }

        ModuleInfo getModuleByIdWithoutTab(int moduleId) {
            ModuleController mc = new ModuleController();
            // Null.NullInteger asks for the module without tying it to a tab, so a module placed
            // on any tab is found.
            return mc.GetModule(moduleId, Null.NullInteger);
        }

        ModuleInfo getModuleById(int moduleId, int tabId) {
            ModuleController mc = new ModuleController();
            return mc.GetModule(moduleId, tabId); 
        }

        /// <summary>
        /// Validates that the module is correct.
        /// </summary>
        /// <param name="moduleId"></param>
        /// <param name="moduleName"></param>
        /// <returns></returns>
        public bool _IsModuleValid(int moduleId, string moduleName) {
            ModuleInfo module = getModuleByIdWithoutTab(moduleId);

            // A deleted module, or one belonging to another module type, is rejected, so an id
            // taken from the request cannot point at a foreign module.
            if (module == null || module.IsDeleted || module.DesktopModule.ModuleName != moduleName) {
                return false;
            }

            return true;
        }


        /// <summary>
        /// Validates that the module in the tab is correct.
        /// </summary>
        /// <param name="moduleId"></param>
        /// <param name="tabId"></param>
        /// <param name="moduleName"></param>
        /// <returns></returns>
        public bool _IsModuleValid(int moduleId, int tabId, string moduleName) {
            // This overload also requires the module to be found for the given tab.
            ModuleInfo module = getModuleById(moduleId, tabId);

            if (module == null || module.IsDeleted || module.DesktopModule.ModuleName != moduleName) {
                return false;
            }

            return true;
        }

        bool? _hasEditPermissions = null;

        /// <summary>
        /// Return true if the current user can edit the module instance in DNN.
        /// </summary>
        public bool HasDnnEditPermissions {
            get {
                // The permission check runs at most once per control instance and the result is
                // cached.
                if (_hasEditPermissions == null) {
                    _hasEditPermissions = ModulePermissionController.CanEditModuleContent(new ModuleController().GetModule(this.ModuleId, Null.NullInteger));
                }
                return _hasEditPermissions.Value;
            }
        }

        /// <summary>
        /// Redirects the user to a different page.
        /// The response is not ended; the request is completed instead.
        /// </summary>
        /// <param name="link">The Url to navigate to.</param>
        public void Redirect(string link) {
            // Passing false avoids the thread abort that ending the response would raise;
            // CompleteRequest then skips the remaining pipeline events, although code after the
            // call in the page still runs.
            this.Response.Redirect(link, false);
            this.Context.ApplicationInstance.CompleteRequest();
        }

        /// <summary>
        /// Translate the specified key.
        /// This is a shortcut method for DotNetNuke.Services.Localization.Localization.GetString(key, LocalResourceFile).
        /// </summary>
        /// <param name="key">The Reasource key to lookup. Example: MyLableText.Text</param>
        /// <returns>The translated string</returns>
        public string _(string key) {
            // The lookup uses this control's LocalResourceFile, so keys resolve per control.
            return Localization.GetString(key, this.LocalResourceFile);
        }

        /// <summary>
        /// Translate the specified key.
        /// This is a shortcut method for DotNetNuke.Services.Localization.Localization.GetString(key, LocalResourceFile).
        /// </summary>
        /// <param name="key">The Reasource key to lookup. Example: "MyLableText.Text"</param>
        /// <param name="encodeHtml">Enable/Disable html encoding.</param>
        /// <returns>The translated string</returns>
        public string _(string key, bool encodeHtml) {
            if (encodeHtml) {
                // Encode whenever the text goes into markup, so translations cannot inject HTML.
                return HttpUtility.HtmlEncode(_(key));
            }
            return _(key);
        }
    }
}
