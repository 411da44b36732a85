/*
 * Serves one page of an events list as a response carrying rendered HTML and an optional item
 * count. CustomValidate parses the page number and the count flag from the request, then loads
 * into fields the list settings, the portal and target-module news settings, and the user's
 * permissions. Process_Request reads the HTML template, picks a culture, fetches the rows for the
 * requested page and renders them through the list content controller. Invalid base parameters get
 * status 400; an empty template, empty output or any exception gets 204; a written result gets
 * 200.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Text;
using System.Web;
using System.Web.Script.Serialization;
using EvriRen.Modules.LanraVexNews.FrameworkHelpers;
using DotNetNuke.Entities.Users;
using System.Web.SessionState;
using System.Threading;
using System.Globalization;
using EvriRen.Modules.LanraVexNews.Widgets.MyEvents;
using EvriRen.Modules.LanraVexNews.Tokens;
using EvriRen.Modules.LanraVexnews.Library;
using EvriRen.Modules.LanraVexnews.FrameworkHelpers;

namespace EvriRen.Modules.LanraVexNews.ListContent.Services
{
    /// <summary>
    /// Handler for events.. List Widget module to load page with appropriate data.
    /// </summary>
    public class GetEventsList : HttpHandlerBase, IRequiresSessionState
    {
        /// <summary>
        /// Names the serialized object "response" and its members "contentHtml" and "contentCount",
        /// so the client sees those keys rather than the property names.
        /// </summary>
        [DataContract(Name = "response")]
        public class ResponseInfo
        {
            public ResponseInfo(string contentHtml, int? contentCount)
            {
                ContentHtml = contentHtml;
                ContentCount = contentCount;
            }

            [DataMember(Name = "contentHtml")]
            public string ContentHtml { get; set; }

            [DataMember(Name = "contentCount")]
            public int? ContentCount { get; set; }
        }

        /// <summary>
        /// Filled by CustomValidate and read by Process_Request without null checks.
        /// </summary>
        private MyEventsSettings _EventsListSettings = null;
        private SettingsController.NewsPortalSettings _PortalSettings;
        private SettingsController.NewsModuleSettings _ModuleSettings;
        private PermissionsController.Permissions _Permissions;

        // received params
        private string _SortField = "datefrom";
        private int _CurrentPage;
        private bool _NeedTotalItemsCount;

        /// <summary>
        /// Returns true as soon as the page number is missing, non-numeric or below 1, the count
        /// flag is not a parsable bool, or any settings lookup yields null; it returns false only
        /// after every field has been loaded.
        /// </summary>
        protected override bool CustomValidate(HttpContext context)
        {
            // bool.TryParse accepts only "true" or "false" in any letter case, so a value such as
            // "1" counts as a failure.
            if (!int.TryParse(context.Request["CurrentPage"], out _CurrentPage) || _CurrentPage < 1 ||
                !bool.TryParse(context.Request["NeedTotalItemsCount"], out _NeedTotalItemsCount))
            {
                return true;
            }

            _EventsListSettings = new MyEventsController().GetSettings(portalId, moduleId);
            if (_EventsListSettings == null)
            {
                return true;
            }

            SettingsController settingsController = new SettingsController();
            _PortalSettings = settingsController.GetPortalSettings(portalId);

            if (_PortalSettings == null)
            {
                return true;
            }

            // Module settings come from the module the list opens items in (OpenInModuleId), not
            // from the module that hosts this list.
            _ModuleSettings = settingsController.GetModuleSettings(_PortalSettings, _EventsListSettings.OpenInModuleId);

            if (_ModuleSettings == null)
            {
                return true;
            }

            // Permissions are evaluated against the target module's settings loaded in the step
            // above.
            _Permissions = new PermissionsController().GetPermissions(portalSettings, userInfo, _ModuleSettings);

            return false;
        }
        
        protected override void Process_Request(HttpContext context)
        {
            // Set before the try so the error paths below send the same content type.
            context.Response.ContentType = "application/json";
            context.Response.ContentEncoding = System.Text.Encoding.UTF8;

            try
            {
                if (!validBaseParameters)
                {
                    context.Response.StatusCode = 400;
                    CompleteContext(context);
                    return;
                }

                // The template path is resolved per portal and mapped to disk; an empty read ends
                // the request with 204.
                string htmlTemplate = FileHelper.ReadFile(System.Web.HttpContext.Current.Server.MapPath(_EventsListSettings.GetHtmlTemplateRelativePath(portalId)));
                if (string.IsNullOrEmpty(htmlTemplate))
                {
                    context.Response.StatusCode = 204;
                    CompleteContext(context);
                    return;
                }
                // Query-string expressions in the template are replaced before rendering, so the
                // template can reflect request parameters.
                htmlTemplate = TokenReplace.QueryStringExpressionReplacer(htmlTemplate, context.Request.QueryString);
                
                string sLang = string.Empty;
                if (!string.IsNullOrEmpty(context.Request["userLang"]))
                {
                    // userLang must match a specific culture name exactly, case included: "de-DE"
                    // is accepted, while "de" (a neutral culture) or "de-de" falls back to the
                    // portal's default language. Only CurrentCulture changes here, not
                    // CurrentUICulture.
                    CultureInfo[] Allcultures = CultureInfo.GetCultures(CultureTypes.SpecificCultures);

                    if (Allcultures.Any(culture => culture.Name == context.Request["userLang"].ToString()))
                    {
                        sLang = context.Request["userLang"];
                        Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(sLang);
                    }
                    else
                        Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(portalSettings.DefaultLanguage);
                }
                else
                    Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(portalSettings.DefaultLanguage);

                var commonModuleParameters = _EventsListSettings.CommonModuleParameters;

                // Only the exact value "All" widens the filter to every event; any other value
                // keeps the configured filter type.
                if (context.Request["EventView"] != null && context.Request["EventView"] == "All")
                {
                    commonModuleParameters.EventsFilterType = EventsFilterType.ShowAll;
                }

                var totalItemsCount = new int?(0);

                // With ItemsPerPage 10 and CurrentPage 3, rows 21 through 30 are requested; row
                // numbers start at 1.
                var startRowNumber = _EventsListSettings.ItemsPerPage * (_CurrentPage - 1) + 1;
                var endRowNumber = _EventsListSettings.ItemsPerPage * _CurrentPage;

                var newsArticles = new NewsDataController(portalSettings, userInfo, _PortalSettings.DaylightSavingTime).
                    GetEvents(portalId, _ModuleSettings, _Permissions,
                        commonModuleParameters, startRowNumber, endRowNumber, 0, 0);


                // With pagination on and a count requested, the count is the total across all
                // pages; with pagination off it is the number of rows returned. The null step
                // below blanks it whenever the client did not ask for it.
                if (_NeedTotalItemsCount && _EventsListSettings.IsPaginationEnabled)
                {
                    totalItemsCount = new int?(newsArticles.AllItemsCountForPageing);
                }
                
                if (!_EventsListSettings.IsPaginationEnabled) {
                    totalItemsCount = new int?(newsArticles.listArticle.Count);
                }

                // An Expires value of -1 marks the response as already expired, so clients fetch
                // it again instead of caching a page.
                context.Response.Expires = -1;
                context.Response.StatusCode = 200;

                StringBuilder htmlBuilder = new StringBuilder(new ListContentController.ListContent(
                    context.Request,
                    portalSettings,
                    userInfo,
                    _PortalSettings,
                    _ModuleSettings,
                    new PermissionsController().GetPermissions(portalSettings, userInfo, _ModuleSettings),
                    new UrlMeta(
                        _EventsListSettings.OpenInTabId,
                        _EventsListSettings.OpenInModuleId),
                    new RequestControlMeta(
                        NewsControlType.MyEvents,
                        tabId,
                        moduleId,
                        _EventsListSettings.ShowAllCategories,
                        "BraleZo News Service Module 2.0 - Handler events.. List Widget module to load page with appropriate data."),
                    newsArticles.listArticle,
                    "datefrom",
                    _SortField,
                    htmlTemplate,
                    true,
                    ""
                    ).HtmlTemplateMeta.TemplateHtml);

                // Empty rendered HTML is answered with 204 and no body rather than with a JSON
                // object.
                if (htmlBuilder.Length > 0)
                {
                    if (!_NeedTotalItemsCount)
                    {
                        totalItemsCount = null;
                    }

                    var responseData = DataContractHelper.Serialize(new ResponseInfo(htmlBuilder.ToString(), totalItemsCount));

                    context.Response.Write(responseData);
                }
                else
                {
                    context.Response.StatusCode = 204;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and answered with 204, so the status alone does not tell a
                // failure from an empty page.
                context.Response.StatusCode = 204;
                DataAccess.LogException(ex, "BraleZo News Service Module 2.0 - Handler events.. List Widget module to load page with appropriate data.", 1, portalSettings);
            }

            // Reached by every path that did not return early, including the catch.
            CompleteContext(context);
        }
    }
}
