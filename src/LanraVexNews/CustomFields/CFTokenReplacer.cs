/*
 * Fills custom field tokens in article and event-user templates with stored field values, and
 * resolves the conditional blocks that depend on those values. A public entry point first sets the
 * marker strings. ReplaceTokensWithValues then evaluates [IF ...] expressions and collects the
 * block and token lists through CheckCFIF. It builds the list for the [ANY] placeholder, settles
 * EXISTS and MISSING blocks in CheckAndProcessIfTokens, and substitutes single tokens in
 * RemoveCFValues, rescanning once for tokens that earlier steps uncovered. Without a group id,
 * RemoveCFTokens strips the same markup without loading any values. The steps share state through
 * the marker fields and four instance lists, so call order matters and one instance carries state
 * from call to call.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Web;
using System.Xml.Linq;
using DotNetNuke.Entities.Portals;
using EvriRen.Modules.LanraVexNews.Common.View;
using EvriRen.Modules.LanraVexNews.CommonHelper;
using EvriRen.Modules.LanraVexNews.FrameworkHelpers;
using EvriRen.Modules.LanraVexNews.Tokens;
using Exception = System.Exception;

namespace EvriRen.Modules.LanraVexNews.CustomFields
{
    /// <summary>
    /// The token replacer class for replacing Custom Fields on news details page
    /// </summary>
    public sealed class CFTokenReplacer : TokenReplacer
    {
        #region Enums
        /// <summary>
        /// Selects which query loads the field values and how upload file paths are built. Article
        /// rows come from the language-aware article query and give paths relative to the sharing
        /// home directory. EventUser rows come from the event registration query and give absolute
        /// URLs that include the event user id as an extra folder.
        /// </summary>
        [DefaultValue(CFSource.Article)]
        private enum CFSource
        {
            Article = 0,
            EventUser = 1
        }

        #endregion
        #region Variables
        /// <summary>
        /// Read only in ArticleTokenReplace: the detail view fills the gallery token, any other
        /// view removes the detail click token.
        /// </summary>
        private readonly NewsViewMode _newsViewMode;
        private readonly PortalSettings _portalSettings;
        /// <summary>
        /// Passed to the article value query and used by DecimalFormatWithConverter to pick the
        /// currency of the language. An empty value means money is shown in the currency it was
        /// stored in.
        /// </summary>
        private readonly string _selectedLang;
        /// <summary>
        /// When true, the generated [ANY] list skips fields whose markup is empty or an empty
        /// &lt;strong&gt;&lt;/strong&gt; pair, so unfilled fields vanish together with their
        /// labels.
        /// </summary>
        private readonly bool _cfShowOnlyFilledItems;
        private readonly string _modulePath;
        /// <summary>
        /// Copied from the portal settings in the constructor. Every currency setting and exchange
        /// rate lookup in DecimalFormatWithConverter is scoped by it.
        /// </summary>
        private readonly int _portalId;

        /// <summary>
        /// The marker strings are mutable fields rather than constants because
        /// EventUserTokenReplace swaps them for the event-user variants. Every scan and replacement
        /// reads them at call time, so their current values decide which markup is recognised.
        /// </summary>
        private string _cFTemplateFieldStart;
        private string _cFTemplateFieldEnd;
        private string _cFTagEnd;
        private string _ifStart;
        private string _ifEnd;
        private string _ifNoneStart;
        private string _ifNoneEnd;
        private string _ifAllStart;
        private string _ifAllEnd;
        private string _ifExistsStart;
        private string _ifExistsEnd;
        /// <summary>
        /// There is no separate end marker for MISSING blocks. They close with _ifExistsEnd
        /// followed by the token name and _cFTagEnd, exactly like EXISTS blocks, so both block
        /// kinds share one closing form.
        /// </summary>
        private string _ifNotExistsStart;

        /// <summary>
        /// Names of plain [CF:name] tokens found in the template that still await a value.
        /// RemoveCFValues removes each name once it has been replaced and strips from the template
        /// whatever names are left without a matching row.
        /// </summary>
        private List<string> _itemsToRemove;
        /// <summary>
        /// Tokens that carry a parameter, such as [CF:Price[/CF:show withlabel], are split into
        /// Token Price and a Parameter that starts with [/CF:. Each entry is removed as soon as its
        /// token has been replaced, and CheckCFIF empties the list before every scan.
        /// </summary>
        private readonly List<TokenParameter> _removeParametersList;
        /// <summary>
        /// EXISTS and MISSING blocks with their exact text. CheckAndRemoveUnNecessaryIFBlocks
        /// clears and refills this list on every scan, including the rescans inside
        /// CheckAndProcessIfTokens.
        /// </summary>
        private readonly List<TokenParameter> _cfIfRemoveParametersList;
        /// <summary>
        /// [ALL] blocks and the spans from [/ANY] to [/ALL] collected by CheckCFIF. No shown code
        /// clears this list, so its entries persist across calls on the same instance.
        /// </summary>
        private readonly List<TokenParameter> _ifCFRemoveParametersList;
        #endregion

        /// <summary>
        ///  Initialised the token replacer.
        /// </summary>
        /// <param name="newsViewMode">the news view mode</param>
        /// <param name="portalSettings">the portal settings</param>
        /// <param name="selectedLang">the selected language locale</param>
        /// <param name="cfShowOnlyFilledItems">flag if only the filled custom fields should be shown</param>
        /// <param name="modulePath">the module path</param>
        public CFTokenReplacer(NewsViewMode newsViewMode, PortalSettings portalSettings, string selectedLang, bool cfShowOnlyFilledItems, string modulePath)
        {
            _selectedLang = string.Empty;
            // These defaults are the article markers. EventUserTokenReplace later replaces every
            // marker except _ifStart and _ifEnd, so [IF ...] expressions look the same in both
            // modes.
            _cFTemplateFieldStart = "[CF:";
            _cFTemplateFieldEnd = "[/CF]";
            _cFTagEnd = "]";
            _ifStart = "[IF ";
            _ifEnd = "[/IF]";
            _ifNoneStart = "[ANY]";
            _ifNoneEnd = "[/ANY]";
            _ifAllStart = "[ALL]";
            _ifAllEnd = "[/ALL]";
            _ifExistsStart = "[EXISTS:";
            _ifExistsEnd = "[/EXISTS]";
            _ifNotExistsStart = "[MISSING:";
            _itemsToRemove = new List<string>();
            _removeParametersList = new List<TokenParameter>();
            _cfIfRemoveParametersList = new List<TokenParameter>();
            _ifCFRemoveParametersList = new List<TokenParameter>();

            _newsViewMode = newsViewMode;
            _portalSettings = portalSettings;
            _selectedLang = selectedLang;
            _cfShowOnlyFilledItems = cfShowOnlyFilledItems;
            _modulePath = modulePath;
            // portalSettings must not be null, since its PortalId is read here and its other
            // members are used by the date and URL helpers later.
            _portalId = portalSettings.PortalId;
        }

        #region Public Methods

        /// <summary>
        /// Remove non matching token entries
        /// </summary>
        /// <param name="template">the template</param>
        /// <returns>the cleand up template</returns>
        public string EventUserTokenCleanUp(string template)
        {
            // With a null group id, EventUserTokenReplace never reaches the value lookup, so the
            // fixed ids only fill the signature and the new SharingInfo is not read. The net
            // effect is to switch to the event-user markers and strip all event-user markup
            // through RemoveCFTokens.
            const int eventUserItemId = 1;
            const int articleId = 0;
            return EventUserTokenReplace(template, articleId, eventUserItemId, null, new SharingInfo(_portalSettings.PortalId));
        }

        /// <summary>
        /// Processes event user template and replaces CF tokens
        /// </summary>
        /// <param name="template">event user template</param>
        /// <param name="articleId">article identifier</param>
        /// <param name="eventUserItemId">event user item identifier</param>
        /// <param name="cfGroupeId">custom field group identifier for template</param>
        /// <param name="sharingInfo">object containing sharing data info</param>
        /// <returns>string with replaced tokens</returns>
        public string EventUserTokenReplace(string template, int articleId, int eventUserItemId, int? cfGroupeId, SharingInfo sharingInfo)
        {
            // Switches this instance to the event-user markers, for example [CFE:name] instead of
            // [CF:name]. Nothing switches them back, so every later call on the same instance,
            // ArticleTokenReplace included, scans for the event-user markers.
            _cFTemplateFieldStart = "[CFE:";
            _cFTagEnd = "]";
            _cFTemplateFieldEnd = "[/CF]";
            _ifNoneStart = "[ANYE]";
            _ifNoneEnd = "[/ANYE]";
            _ifAllStart = "[ALLE]";
            _ifAllEnd = "[/ALLE]";
            _ifExistsStart = "[EXISTSE:";
            _ifExistsEnd = "[/EXISTSE]";
            _ifNotExistsStart = "[MISSINGE:";
            // With a group id the values are filled in. Without one there is nothing to show, so
            // the template is only cleaned: EXISTS blocks vanish, MISSING blocks keep their
            // content and single tokens are removed.
            if (cfGroupeId != null)
            {
                ReplaceTokensWithValues(ref template, articleId, eventUserItemId, cfGroupeId.Value, CFSource.EventUser, sharingInfo);
                return template;
            }
            return RemoveCFTokens(template);
        }

        /// <summary>
        /// Processes article template and replaces article specific CF tokens
        /// </summary>
        /// <param name="template">the clean news item template</param>
        /// <param name="articleId">article identifier</param>
        /// <param name="cfGroupeId">custom field group identifier</param>
        /// <param name="sharingInfo">object containing sharing data info</param>
        /// <param name="cacheKey">cache key that can be used to store custom fields in cache</param>
        /// <returns>string with replaced tokens</returns>
        public string ArticleTokenReplace(string template, int articleId, int? cfGroupeId, SharingInfo sharingInfo, string cacheKey = "")
        {
            // The same split as for event users applies here: a group id leads to value
            // replacement, while a null id leads to RemoveCFTokens, which skips the gallery and
            // detail click handling below.
            if (cfGroupeId != null)
            {
                // The cache key is passed only on this path, so only article rows are read from
                // and stored in the cache.
                ReplaceTokensWithValues(ref template, articleId, null, cfGroupeId.Value, CFSource.Article, sharingInfo, cacheKey);
                // The gallery token is filled after the custom fields, for this article and from
                // the sharing home directory. List views drop the detail click token instead.
                if (_newsViewMode == NewsViewMode.Detail)
                {
                    TokenReplace.ReplaceGalleryToken(ref template, _portalSettings, articleId, _selectedLang, _modulePath, 
                        sharingInfo.HomeDirectory, string.Empty, false, 95);
                }
                else
                {
                    StringHelpers.RemoveSingleToken("[ANM:Detail:Click]", "]", ref template);
                }
                return template;
            }
            return RemoveCFTokens(template);
        }

        /// <summary>
        /// Removing the [CF][/CF] Tokens and the token entries
        /// </summary>
        /// <param name="template">the template with custom field tokens</param>
        public string RemoveCFTokens(string template)
        {
            // [IF ...] expressions are cleared before CheckCFIF scans, so none of the scans below
            // meets expression markup.
            RemoveExpressionTokens(ref template);
            // CheckCFIF only fills the instance lists and reports whether an [ANY] placeholder is
            // present. The template passed to it is a local copy and stays unchanged here.
            var showCFIFBlock = CheckCFIF(template);
            //should be replaced after removing the tokens where complete [CF]...[/CF] has to be replaced with string.empty
            if (showCFIFBlock || _ifCFRemoveParametersList.Count > 0)
            {
                // Without values an ALL block counts as having nothing to show. Exists entries are
                // cut out with their content. Not-exists spans are replaced by their own text
                // after removing the marker strings built from the entry's token.
                if (_ifCFRemoveParametersList.Count > 0)
                {
                    foreach (var parameter in _ifCFRemoveParametersList)
                    {
                        if (parameter.IfExists)
                        {
                            template = template.Replace(parameter.ExistsTemplate, string.Empty);
                        }
                        else if (parameter.IfNotExists)
                        {
                            var localTemplate = parameter.NotExistsTemplate;
                            localTemplate = localTemplate.Replace(_ifNotExistsStart + parameter.Token + _cFTagEnd, string.Empty);
                            localTemplate = localTemplate.Replace(_ifExistsEnd + parameter.Token + _cFTagEnd, string.Empty);
                            template = template.Replace(parameter.NotExistsTemplate, localTemplate);
                        }
                    }
                }

                // Any [ALL]...[/ALL] markup still in the template is removed together with its
                // content, and [ANY] placeholders are dropped because there is no list to put
                // there.
                StringHelpers.RemovePartTokens(_ifAllStart, _ifAllEnd, ref template);

                template = template.Replace(_ifNoneStart, string.Empty);
            }

            // With no values every EXISTS test fails and every MISSING test succeeds. EXISTS
            // blocks are therefore removed with their content, while MISSING blocks lose their
            // markers and keep the body: [MISSING:Color]n/a[/EXISTS]Color] becomes n/a.
            if (_cfIfRemoveParametersList.Count > 0)
            {
                foreach (var parameter in _cfIfRemoveParametersList)
                {
                    if (parameter.IfExists)
                    {
                        template = template.Replace(parameter.ExistsTemplate, string.Empty);
                    }
                    else if (parameter.IfNotExists)
                    {
                        var localTemplate = parameter.NotExistsTemplate;
                        localTemplate = localTemplate.Replace(_ifNotExistsStart + parameter.Token + _cFTagEnd, string.Empty);
                        localTemplate = localTemplate.Replace(_ifExistsEnd + parameter.Token + _cFTagEnd, string.Empty);
                        template = template.Replace(parameter.NotExistsTemplate, localTemplate);
                    }
                }
            }

            // Single tokens collected by CheckCFIF are removed without a value, so [CF:Color]
            // becomes an empty string wherever it occurs.
            if (_itemsToRemove.Count > 0)
            {
                //remove cf tokens
                foreach (var item in _itemsToRemove)
                {
                    template = template.Replace(_cFTemplateFieldStart + item + _cFTagEnd, string.Empty);
                }

                // Emptied so the next template on this instance starts without pending names.
                _itemsToRemove.Clear();

                //remove parameters using IF and CF
                if (_removeParametersList.Count > 0)
                {
                    foreach (var parameter in _removeParametersList)
                    {
                        // Parameterised tokens are rebuilt from both parts and removed: Token
                        // Price with Parameter [/CF:show withlabel gives [CF:Price[/CF:show
                        // withlabel]. This runs only inside the branch for pending names. That
                        // branch is entered whenever a parameter was collected, because
                        // CheckAndRemoveEmptyIFBlocks also queues the token name.
                        template = template.Replace(_cFTemplateFieldStart + parameter.Token + parameter.Parameter + _cFTagEnd, string.Empty);
                    }
                    _removeParametersList.Clear();
                }
            }

            return template;
        }
        #endregion // Public Methods

        #region Private Methods

        /// <summary>
        /// Loads the rows for one group from CustomFieldsDB. The article query takes the language,
        /// while the event registration query ignores selectedLang and needs eventUserId to have a
        /// value. Multi-value fields come as several rows with the same CustomFieldId, and the
        /// callers group consecutive rows of this kind into one list.
        /// </summary>
        private List<Field> CfReplaceTokensValues(int articleId, int? eventUserId, int cfGroupeId, string selectedLang, CFSource cfSource)
        {
            return cfSource == CFSource.Article ? 
                CustomFieldsDB.GetMultiAndSingleValuesByPosition(articleId, cfGroupeId, true, false, selectedLang): 
                cfSource == CFSource.EventUser ? 
                    CustomFieldsDB.GetEventRegistrationMultiAndSingleValuesByPosition(eventUserId.Value, cfGroupeId, false): new List<Field>();
        }

        /// <summary>
        /// Substitutes every pending single token with its field value, then strips the tokens that
        /// found no row. ReplaceTokensWithValues calls it twice: the second call handles tokens
        /// that the rescan in CheckAndRemoveEmptyIFBlocks found after blocks were unwrapped.
        /// </summary>
        private void RemoveCFValues(ref List<Field> cfValues, ref string template, int articleId, int? eventUserId, int cfGroupeId, CFSource cfSource, SharingInfo sharingInfo)
        {
            // Returns before any database call when nothing is pending, so a template without
            // tokens never loads values on this path.
            if (_itemsToRemove.Count == 0)
            {
                return;
            }
            // cfValues is shared by ref among all steps, so the rows are loaded at most once per
            // replacement run and the caller can cache the same list afterwards.
            if (cfValues == null)
            {
                cfValues = CfReplaceTokensValues(articleId, eventUserId, cfGroupeId, _selectedLang, cfSource);
            }
            if (cfValues.Count > 0)
            {
                for (var i = 0; i < cfValues.Count; i++)
                {
                    // Only the first row of a token is used, because its name leaves the pending
                    // list at once. Later rows with the same token are ignored, except check box
                    // list rows, which are folded into the first one below.
                    if (_itemsToRemove.Contains(cfValues[i].Token))
                    {
                        _itemsToRemove.Remove(cfValues[i].Token);
                        var fileUrl = string.Empty;
                        var startIndex = 0;

                        switch (cfValues[i].ControlType)
                        {
                            case CFControlType.Text:
                                // Text-like values are HTML-encoded before they reach the
                                // template. HTML fields insert RText as stored, without encoding.
                                ReplaceTokensWithValues(cfValues[i].Token, cfValues[i].LabelValue, HttpUtility.HtmlEncode(cfValues[i].Text), cfValues[i].IconURL, ref template);
                                break;
                            case CFControlType.HTML:
                                ReplaceTokensWithValues(cfValues[i].Token, cfValues[i].LabelValue, cfValues[i].RText, cfValues[i].IconURL, ref template);
                                break;
                            case CFControlType.Integer:
                                // Int is nullable, so a missing number prints as an empty string
                                // and the token is blanked.
                                ReplaceTokensWithValues(cfValues[i].Token, cfValues[i].LabelValue, cfValues[i].Int.ToString(), cfValues[i].IconURL, ref template);
                                break;
                            case CFControlType.Decimal:
                                if (cfValues[i].Decimal != null)
                                {
                                    // F2 always gives two decimals, so 3.5 becomes 3.50, with the
                                    // decimal separator of the current culture. A missing value
                                    // blanks the token.
                                    ReplaceTokensWithValues(cfValues[i].Token, cfValues[i].LabelValue, cfValues[i].Decimal.Value.ToString("F2"), cfValues[i].IconURL, ref template);
                                }
                                else
                                {
                                    ReplaceTokensWithValues(cfValues[i].Token, cfValues[i].LabelValue, string.Empty, cfValues[i].IconURL, ref template);
                                }
                                break;
                            case CFControlType.Money:
                                if (cfValues[i].Decimal != null)
                                {
                                    // Money uses the overload that reads CURRENCY= and
                                    // DECIMALPLACES= parameters and converts currencies. The
                                    // decimal travels as text and is parsed back there with
                                    // Convert.ToDecimal.
                                    ReplaceTokensWithValues(cfValues[i].Token, cfValues[i].LabelValue, cfValues[i].Decimal.Value.ToString(), cfValues[i].IconURL, cfValues[i].ACode, cfValues[i].DisplayFormat, ref template, cfValues[i].Options);
                                }
                                else
                                {
                                    ReplaceTokensWithValues(cfValues[i].Token, cfValues[i].LabelValue, string.Empty, cfValues[i].IconURL, ref template);
                                }
                                break;
                            case CFControlType.Email:
                                ReplaceTokensWithValues(cfValues[i].Token, cfValues[i].LabelValue, HttpUtility.HtmlEncode(cfValues[i].Text), cfValues[i].IconURL, ref template);
                                break;
                            case CFControlType.ColorPicker:
                                ReplaceTokensWithValues(cfValues[i].Token, cfValues[i].LabelValue, HttpUtility.HtmlEncode(cfValues[i].Text), cfValues[i].IconURL, ref template);
                                break;
                            case CFControlType.Password:
                                ReplaceTokensWithValues(cfValues[i].Token, cfValues[i].LabelValue, HttpUtility.HtmlEncode(cfValues[i].Text), cfValues[i].IconURL, ref template);
                                break;
                            case CFControlType.DateTimePicker:
                                if (cfValues[i].DateTime != null)
                                {
                                    // The value is converted from UTC to portal time. The short
                                    // date is used only when the options contain WithTimePicker
                                    // and it parses as false. Missing options or a missing element
                                    // show both date and time.
                                    if (cfValues[i].Options != null && cfValues[i].Options.Root.Element("WithTimePicker") != null && !Convert.ToBoolean(cfValues[i].Options.Root.Element("WithTimePicker").Value))
                                    {
                                        ReplaceTokensWithValues(cfValues[i].Token, cfValues[i].LabelValue,
                                            DateTimeHelper.ConvertDateTimeFromUTC(cfValues[i].DateTime.Value, _portalSettings, null).ToShortDateString(), cfValues[i].IconURL, ref template);
                                    }
                                    else
                                    {
                                        ReplaceTokensWithValues(cfValues[i].Token, cfValues[i].LabelValue,
                                            DateTimeHelper.ConvertDateTimeFromUTC(cfValues[i].DateTime.Value, _portalSettings, null).ToString(), cfValues[i].IconURL, ref template);
                                    }
                                }
                                else
                                {
                                    // With no date, the nullable's ToString yields an empty
                                    // string, so the token is blanked.
                                    ReplaceTokensWithValues(cfValues[i].Token, cfValues[i].LabelValue,
                                        cfValues[i].DateTime.ToString(), cfValues[i].IconURL, ref template);
                                }
                                break;
                            case CFControlType.Hyperlink:
                                ReplaceTokensWithValues(cfValues[i].Token, cfValues[i].LabelValue, HttpUtility.HtmlEncode(cfValues[i].Text), cfValues[i].IconURL, ref template);
                                break;
                            case CFControlType.CheckBox:
                                // Bit is a nullable bool, so the token becomes True, False or an
                                // empty string.
                                ReplaceTokensWithValues(cfValues[i].Token, cfValues[i].LabelValue, cfValues[i].Bit.ToString(), cfValues[i].IconURL, ref template);
                                break;
                            case CFControlType.DropDownList:
                                ReplaceTokensWithValues(cfValues[i].Token, cfValues[i].LabelValue, HttpUtility.HtmlEncode(cfValues[i].Text), cfValues[i].IconURL, ref template);
                                break;
                            case CFControlType.RadioButtonList:
                                ReplaceTokensWithValues(cfValues[i].Token, cfValues[i].LabelValue, HttpUtility.HtmlEncode(cfValues[i].Text), cfValues[i].IconURL, ref template);
                                break;
                            case CFControlType.ListBox:
                                ReplaceTokensWithValues(cfValues[i].Token, cfValues[i].LabelValue, HttpUtility.HtmlEncode(cfValues[i].Text), cfValues[i].IconURL, ref template);
                                break;
                            case CFControlType.CheckBoxList:
                                // The check box list consumes every following row with the same
                                // CustomFieldId and advances i, so the outer loop skips those
                                // rows. Rows without Fk_Pk_Id get an arrow icon. Three consecutive
                                // rows A, B and C of one field become one <ul> with three <li>
                                // items.
                                var strCFControlType = "<ul>" +
                                    "<li>" + (cfValues[i].Fk_Pk_Id != null ? string.Empty : "<i class=\"ext-icon-arrow-right\"></i>") + "<strong>" + HttpUtility.HtmlEncode(cfValues[i].Text) + "</strong>" + "</li>";
                                for (startIndex = i; startIndex < cfValues.Count - 1; startIndex++)
                                {
                                    if (cfValues[i].CustomFieldId == cfValues[startIndex + 1].CustomFieldId)
                                    {
                                        i++;
                                        strCFControlType += "<li>" + (cfValues[startIndex + 1].Fk_Pk_Id != null ? string.Empty : "<i class=\"ext-icon-arrow-right\"></i>") + "<strong>" + HttpUtility.HtmlEncode(cfValues[startIndex + 1].Text) + "</strong>" + "</li>";
                                    }
                                    else break;
                                }
                                strCFControlType += "</ul>";
                                // After grouping, i points at the last row of the group, and that
                                // row's token, label and icon are used for the replacement.
                                ReplaceTokensWithValues(cfValues[i].Token, cfValues[i].LabelValue, strCFControlType, cfValues[i].IconURL, ref template);
                                break;
                            case CFControlType.UploadField:
                                // Article uploads give the relative path
                                // {home}TokenResources/{articleId}/{file}. Event-user uploads add
                                // the event user id as a folder and are turned into an absolute
                                // URL. That URL comes from the current request when one exists and
                                // from the portal settings otherwise.
                                if (cfSource == CFSource.Article)
                                {
                                    fileUrl = sharingInfo.HomeDirectory + "TokenResources/" + articleId + @"/" + cfValues[i].Text;
                                }
                                else if (HttpContext.Current == null)
                                {
                                    fileUrl = UrlHelper.GetResourceAbsoluteUrl(_portalSettings,
                                        sharingInfo.HomeDirectory + "TokenResources/" + articleId + "/" + eventUserId + @"/" + cfValues[i].Text);
                                }
                                else
                                {
                                    fileUrl = UrlHelper.GetResourceAbsoluteUrl(HttpContext.Current,
                                        sharingInfo.HomeDirectory + "TokenResources/" + articleId + "/" + eventUserId + @"/" + cfValues[i].Text);
                                }
                                ReplaceTokensWithValues(cfValues[i].Token, cfValues[i].LabelValue, HttpUtility.HtmlEncode(fileUrl), cfValues[i].IconURL, ref template);
                                break;
                        }
                    }
                }
            }

            // Tokens still pending had no matching row and are removed, together with all queued
            // parameterised forms. The lists are emptied here only when something was left;
            // otherwise each matched entry was already removed one by one.
            if (_itemsToRemove.Count > 0)
            {
                foreach (var item in _itemsToRemove)
                {
                    template = template.Replace(_cFTemplateFieldStart + item + _cFTagEnd, string.Empty);
                }
                _itemsToRemove.Clear();

                //remove parameters using IF and CF
                if (_removeParametersList.Count > 0)
                {
                    foreach (var parameter in _removeParametersList)
                    {
                        template = template.Replace(_cFTemplateFieldStart + parameter.Token + parameter.Parameter + _cFTagEnd, string.Empty);
                    }
                    _removeParametersList.Clear();
                }
            }
        }

        /// <summary>
        /// Decides the EXISTS and MISSING blocks collected by CheckCFIF against the field rows and
        /// rewrites the template. A block that is kept has its inner tokens filled by HandleIfToken
        /// before it replaces the original block text.
        /// </summary>
        private void CheckAndProcessIfTokens(ref string template, ref List<Field> cfValues, int articleId, int? eventUserId, int cfGroupeId, CFSource cfSource, SharingInfo sharingInfo)
        {
            if (_cfIfRemoveParametersList.Count == 0)
            {
                return;
            }

            if (cfValues == null)
            {
                cfValues = CfReplaceTokensValues(articleId, eventUserId, cfGroupeId, _selectedLang, cfSource);
            }

            // Each pass settles the blocks currently listed and then rescans. Nested blocks
            // surface one level per pass, so at most 30 levels are handled, and anything deeper
            // stays in the template.
            var maxLoop = 30;
            if (cfValues.Count > 0)
            {
                while (_cfIfRemoveParametersList.Count > 0 && maxLoop > 0)
                {
                    for (var i = 0; _cfIfRemoveParametersList.Count > i; i++)
                    {
                        var tokenTemplate = _cfIfRemoveParametersList[i];
                        if (tokenTemplate.IfExists)
                        {
                            // The rows for the token are ordered by Position and then MEPosition,
                            // so fields[0] in HandleIfToken is the first row in display order.
                            var existsExpression = cfValues.Where(p => p.Token == tokenTemplate.Token).OrderBy(o => o.Position).ThenBy(b => b.MEPosition).ToList();
                            var isBoolType = false;
                            var checkBoolType = false;
                            // A check box counts as present only when ticked, and Bit.Value is
                            // read without a null check. Any other type counts as present once it
                            // has a row, whatever the row holds.
                            if (existsExpression.Count > 0 && existsExpression[0].ControlType == CFControlType.CheckBox)
                            {
                                isBoolType = existsExpression[0].Bit.Value;
                                checkBoolType = true;
                            }

                            if (existsExpression.Count > 0 && (!checkBoolType || isBoolType))
                            {
                                var templateCFIF = tokenTemplate.ExistsTemplate;

                                // The start and end markers are stripped so only the body remains.
                                // [EXISTS:Color]<b>[CF:Color]</b>[/EXISTS]Color] becomes
                                // <b>[CF:Color]</b> before HandleIfToken fills the token.
                                templateCFIF = templateCFIF.Replace(_ifExistsStart + tokenTemplate.Token + _cFTagEnd, string.Empty);
                                templateCFIF = templateCFIF.Replace(_ifExistsEnd + tokenTemplate.Token + _cFTagEnd, string.Empty);

                                HandleIfToken(ref tokenTemplate, existsExpression, ref templateCFIF, articleId, eventUserId, sharingInfo, cfSource);

                                // The block is located by its exact text, so every identical copy
                                // of it in the template is replaced at once.
                                template = template.Replace(tokenTemplate.ExistsTemplate, templateCFIF);
                            }
                            else
                            {
                                // A failed EXISTS test removes the whole block with its body.
                                template = template.Replace(tokenTemplate.ExistsTemplate, string.Empty);
                            }
                        }
                        else
                        {
                            // Entries that are not EXISTS entries are MISSING entries. The body
                            // survives only when the field has no row or is an unticked check box;
                            // otherwise the whole block goes.
                            var expression = cfValues.Where(p => p.Token == tokenTemplate.Token).OrderBy(o => o.Position).ThenBy(b => b.MEPosition).ToList();
                            var isBoolType = false;
                            var checkBoolType = false;
                            if (expression.Count > 0 && expression[0].ControlType == CFControlType.CheckBox)
                            {
                                isBoolType = expression[0].Bit.Value;
                                checkBoolType = true;
                            }

                            if (expression.Count == 0 || (checkBoolType && !isBoolType)) //nothing or false will be return
                            {
                                var localTemplate = tokenTemplate.NotExistsTemplate;
                                localTemplate = localTemplate.Replace(_ifNotExistsStart + tokenTemplate.Token + _cFTagEnd, string.Empty);
                                localTemplate = localTemplate.Replace(_ifExistsEnd + tokenTemplate.Token + _cFTagEnd, string.Empty);
                                template = template.Replace(tokenTemplate.NotExistsTemplate, localTemplate);
                            }
                            else
                            {
                                template = template.Replace(tokenTemplate.NotExistsTemplate, string.Empty);
                            }
                        }
                    }

                    //collect the nested blocks left in the template
                    var tempTemplate = template;
                    // The rescan works on a copy. It only refills _cfIfRemoveParametersList with
                    // blocks still present, such as blocks nested inside bodies just kept, and the
                    // loop ends once none are found.
                    CheckAndRemoveUnNecessaryIFBlocks(ref tempTemplate);
                    maxLoop--;
                }
            }
            else
            {
                // With no rows at all, every EXISTS block is dropped and every MISSING block is
                // unwrapped, repeating for nested blocks up to the same 30 passes.
                while (_cfIfRemoveParametersList.Count > 0 && maxLoop > 0)
                {
                    foreach (var parameter in _cfIfRemoveParametersList)
                    {
                        if (parameter.IfExists)
                        {
                            template = template.Replace(parameter.ExistsTemplate, string.Empty);
                        }
                        else if (parameter.IfNotExists)
                        {
                            var templateCFIF1 = parameter.NotExistsTemplate;
                            templateCFIF1 = templateCFIF1.Replace(_ifNotExistsStart + parameter.Token + _cFTagEnd, string.Empty);
                            templateCFIF1 = templateCFIF1.Replace(_ifExistsEnd + parameter.Token + _cFTagEnd, string.Empty);
                            template = template.Replace(parameter.NotExistsTemplate, templateCFIF1);
                        }
                    }

                    var tempTemplateA = template;
                    CheckAndRemoveUnNecessaryIFBlocks(ref tempTemplateA);
                    maxLoop--;
                }
            }
        }

        /// <summary>
        /// Evaluates each [IF ...]...[/IF] expression parsed by TokenExpressions against the first
        /// row whose token matches. The inner content is kept when the comparison holds, and the
        /// whole block is removed otherwise. This runs first in ReplaceTokensWithValues, so later
        /// steps see only kept content.
        /// </summary>
        private void CheckAndProcessIfExpressionTokens(ref string template, ref List<Field> cfValues, int articleId, int? eventUserId, int cfGroupeId, CFSource cfSource)
        {
            var expressionTokens = new TokenExpressions(template, _ifStart, _ifEnd);
            if (expressionTokens.ExpressionTokenList.Count == 0)
            {
                return;
            }
            // Rows are loaded only when at least one expression exists, and the loaded list is
            // handed back through cfValues for the later steps.
            if (cfValues == null)
            {
                cfValues = CfReplaceTokensValues(articleId, eventUserId, cfGroupeId, _selectedLang, cfSource);
            }

            foreach (ExpressionInfo expressionInfo in expressionTokens.ExpressionTokenList)
            {
                var field = cfValues
                    .Where(t => t.Token == expressionInfo.TokenName)
                    .FirstOrDefault();

                // A field without any row is treated as null: only an expression with operator =
                // and value null keeps its content, and every other test removes the block.
                if (field == null)
                {
                    if (expressionInfo.Operator == "=" && expressionInfo.Value == "null")
                    {
                        StringHelpers.RemoveOnlyAsPairTokens(expressionInfo.Token, expressionInfo.EndToken, ref template); // not available so only remove tokens [IF][/IF] but inner content will remain
                    }
                    else
                    {
                        StringHelpers.RemovePartTokens(expressionInfo.Token, expressionInfo.EndToken, ref template); // not available so remove content between inner and outer tokens
                    }
                    continue;
                }
                switch (field.ControlType)
                {
                    case CFControlType.Text:
                    case CFControlType.Email:
                    case CFControlType.ColorPicker:
                    case CFControlType.Password:
                    case CFControlType.Hyperlink:
                        // Text, email, colour, password and hyperlink fields are compared by the
                        // row's TextValue.
                        if (expressionInfo.ExpressionCompareResult(field.TextValue))
                        {
                            StringHelpers.RemoveOnlyAsPairTokens(expressionInfo.Token, expressionInfo.EndToken, ref template); // result true so only remove tokens [IF][/IF] but inner content will remain
                        }
                        else
                        {
                            StringHelpers.RemovePartTokens(expressionInfo.Token, expressionInfo.EndToken, ref template); // result false so remove content between inner and outer tokens
                        }
                        break;
                    case CFControlType.HTML:
                        if (expressionInfo.ExpressionCompareResult(field.RText))
                        {
                            StringHelpers.RemoveOnlyAsPairTokens(expressionInfo.Token, expressionInfo.EndToken, ref template); // result true so only remove tokens [IF][/IF] but inner content will remain
                        }
                        else
                        {
                            StringHelpers.RemovePartTokens(expressionInfo.Token, expressionInfo.EndToken, ref template); // result false so remove content between inner and outer tokens
                        }
                        break;
                    case CFControlType.Integer:
                        // Int and Bit are read with .Value, so this assumes the row for these
                        // control types carries a value.
                        if (expressionInfo.ExpressionCompareResult(field.Int.Value))
                        {
                            StringHelpers.RemoveOnlyAsPairTokens(expressionInfo.Token, expressionInfo.EndToken, ref template); // result true so only remove tokens [IF][/IF] but inner content will remain
                        }
                        else
                        {
                            StringHelpers.RemovePartTokens(expressionInfo.Token, expressionInfo.EndToken, ref template); // result false so remove content between inner and outer tokens
                        }
                        break;
                    case CFControlType.Decimal:
                    case CFControlType.Money:
                        // A decimal or money field with no amount fails every comparison, whatever
                        // the operator.
                        if (field.Decimal != null)
                        {
                            if (expressionInfo.ExpressionCompareResult(field.Decimal.Value))
                            {
                                StringHelpers.RemoveOnlyAsPairTokens(expressionInfo.Token, expressionInfo.EndToken, ref template); // result true so only remove tokens [IF][/IF] but inner content will remain
                            }
                            else
                            {
                                StringHelpers.RemovePartTokens(expressionInfo.Token, expressionInfo.EndToken, ref template); // result false so remove content between inner and outer tokens
                            }
                        }
                        else
                        {
                            StringHelpers.RemovePartTokens(expressionInfo.Token, expressionInfo.EndToken, ref template); // result false so remove content between inner and outer tokens
                        }
                        break;
                    case CFControlType.DateTimePicker:
                        // Dates are compared in portal time after conversion from UTC. A missing
                        // date fails the comparison.
                        if (field.DateTime != null && expressionInfo.ExpressionCompareResult(DateTimeHelper.ConvertDateTimeFromUTC(field.DateTime.Value, _portalSettings, null)))
                        {
                            StringHelpers.RemoveOnlyAsPairTokens(expressionInfo.Token, expressionInfo.EndToken, ref template); // result true so only remove tokens [IF][/IF] but inner content will remain
                        }
                        else
                        {
                            StringHelpers.RemovePartTokens(expressionInfo.Token, expressionInfo.EndToken, ref template); // result false so remove content between inner and outer tokens
                        }
                        break;
                    case CFControlType.CheckBox:
                        if (expressionInfo.ExpressionCompareResult(field.Bit.Value))
                        {
                            StringHelpers.RemoveOnlyAsPairTokens(expressionInfo.Token, expressionInfo.EndToken, ref template); // result true so only remove tokens [IF][/IF] but inner content will remain
                        }
                        else
                        {
                            StringHelpers.RemovePartTokens(expressionInfo.Token, expressionInfo.EndToken, ref template); // result false so remove content between inner and outer tokens
                        }
                        break;
                    case CFControlType.DropDownList:
                        // Drop-down and radio lists compare only when FieldElementId is set;
                        // otherwise the block is removed.
                        if (field.FieldElementId != null && expressionInfo.ExpressionCompareResult(field.TextValue))
                        {
                            StringHelpers.RemoveOnlyAsPairTokens(expressionInfo.Token, expressionInfo.EndToken, ref template); // result true so only remove tokens [IF][/IF] but inner content will remain
                        }
                        else
                        {
                            StringHelpers.RemovePartTokens(expressionInfo.Token, expressionInfo.EndToken, ref template); // result false so remove content between inner and outer tokens
                        }
                        break;
                    case CFControlType.RadioButtonList:
                        if (field.FieldElementId != null && expressionInfo.ExpressionCompareResult(field.TextValue))
                        {
                            StringHelpers.RemoveOnlyAsPairTokens(expressionInfo.Token, expressionInfo.EndToken, ref template); // result true so only remove tokens [IF][/IF] but inner content will remain
                        }
                        else
                        {
                            StringHelpers.RemovePartTokens(expressionInfo.Token, expressionInfo.EndToken, ref template); // result false so remove content between inner and outer tokens
                        }
                        break;
                    case CFControlType.ListBox:
                        // List boxes and uploads are not compared at all, so their expression
                        // blocks are always removed, as are blocks for any type without a case
                        // here.
                        StringHelpers.RemovePartTokens(expressionInfo.Token, expressionInfo.EndToken, ref template); // invalid comparison so remove content between inner and outer tokens
                        break;
                    case CFControlType.CheckBoxList:
                        // Collects the TextValue of every row for the token. The filter tests the
                        // first row's FieldElementId, so when that is null the list is empty and
                        // the block is removed.
                        var items = (from p in cfValues
                            where (p.Token == expressionInfo.TokenName && field.FieldElementId != null)
                            select p.TextValue).ToList();

                        if (items.Count == 0)
                        {
                            StringHelpers.RemovePartTokens(expressionInfo.Token, expressionInfo.EndToken, ref template); // result false so remove content between inner and outer tokens
                            break;
                        }

                        // The comparison receives the whole list of chosen values rather than a
                        // single value.
                        if (expressionInfo.ExpressionCompareResult(items))
                        {
                            StringHelpers.RemoveOnlyAsPairTokens(expressionInfo.Token, expressionInfo.EndToken, ref template); // result true so only remove tokens [IF][/IF] but inner content will remain
                        }
                        else
                        {
                            StringHelpers.RemovePartTokens(expressionInfo.Token, expressionInfo.EndToken, ref template); // result false so remove content between inner and outer tokens
                        }
                        break;
                    case CFControlType.UploadField:
                        StringHelpers.RemovePartTokens(expressionInfo.Token, expressionInfo.EndToken, ref template); // invalid comparison so remove content between inner and outer tokens
                        break;
                    default:
                        StringHelpers.RemovePartTokens(expressionInfo.Token, expressionInfo.EndToken, ref template); // invalid comparison  so remove content between inner and outer tokens
                        break;
                }
            }
        }

        /// <summary>
        /// Used on the path without values. It returns the template with the expression tokens
        /// cleared by TokenExpressions, so no [IF ...] markup reaches the later scans.
        /// </summary>
        private void RemoveExpressionTokens(ref string template)
        {
            template = new TokenExpressions(template, _ifStart, _ifEnd).ClearExpressionTokens();
        }

        /// <summary>
        /// Runs the whole replacement for one template in this order: expressions, the [ANY] list
        /// and ALL blocks, EXISTS and MISSING blocks, single tokens, a rescan and a second
        /// single-token pass. cfValues starts from the cache when a key is given and is otherwise
        /// loaded by the first step that needs it.
        /// </summary>
        private void ReplaceTokensWithValues(ref string template, int articleId, int? eventUserId, int cfGroupeId, CFSource cfSource, SharingInfo sharingInfo, string cacheKey = "")
        {
            List<Field> cfValues = null;

            if (!string.IsNullOrEmpty(cacheKey))
            {
                // A cache miss, or a cached object that is not a List<Field>, leaves cfValues
                // null, so the rows are loaded from the database later.
                cfValues = DotNetNuke.Common.Utilities.DataCache.GetCache(cacheKey) as List<Field>;
            }
            // Expressions go first, so the content of failed [IF] blocks is gone before any block
            // or token is collected.
            CheckAndProcessIfExpressionTokens(ref template, ref cfValues, articleId, eventUserId, cfGroupeId, cfSource);

            //Custom Field Template replacement
            var showCFIFBlock = CheckCFIF(template);
            //for replacing the tokens where complete [CF]...[/CF] has to be replaced with html ul.li
            if (showCFIFBlock || _ifCFRemoveParametersList.Count > 0)
            {
                // Rows are needed here only when the template has an [ANY] placeholder or ALL
                // entries are queued.
                if (cfValues == null)
                {
                    cfValues = CfReplaceTokensValues(articleId, eventUserId, cfGroupeId, _selectedLang, cfSource);
                }

                // liStart stays empty when there are no rows, and the ALL handling below uses its
                // Length to decide which entries stay.
                var liStart = new StringBuilder();
                if (cfValues.Count > 0)
                {
                    // Each row, or each run of check box list rows, becomes one <li>, with its
                    // label when ShowLabel is set, unless the filled-only filter skips it.
                    liStart.Append("<ul class=\"eds-ul\">");
                    for (var i = 0; i < cfValues.Count; i++)
                    {
                        var elm = string.Empty;
                        switch (cfValues[i].ControlType)
                        {
                            case CFControlType.Text:
                                elm = "<strong>" + HttpUtility.HtmlEncode(cfValues[i].Text) + "</strong>";
                                break;
                            case CFControlType.HTML:
                                elm = "<strong>" + cfValues[i].RText + "</strong>";
                                break;
                            case CFControlType.Integer:
                                // A null Int concatenates as nothing, giving <strong></strong>,
                                // which the filled-only filter treats as empty.
                                elm = "<strong>" + cfValues[i].Int + "</strong>";
                                break;
                            case CFControlType.Decimal:
                                elm = "<strong>" + (cfValues[i].Decimal != null ? cfValues[i].Decimal.Value.ToString("F2") : string.Empty) + "</strong>";
                                break;
                            case CFControlType.Money:
                                {
                                    if (cfValues[i].Decimal != null)
                                    {
                                        //Default to 2 decimal places unless specified in Options
                                        var decimalPlaces = 2;

                                        // When options exist they must contain a DecimalPlaces
                                        // element, whose text is converted with Convert.ToInt16.
                                        // Without options, 2 places are used.
                                        if (cfValues[i].Options != null)
                                        {
                                            decimalPlaces = Convert.ToInt16(cfValues[i].Options.Root.Element("DecimalPlaces").Value);
                                        }

                                        // List mode has no CURRENCY= parameter, so the selected
                                        // currency is empty and conversion depends only on the
                                        // selected language.
                                        elm = "<strong>" + DecimalFormatWithConverter(cfValues[i].Decimal.Value, cfValues[i].ACode, cfValues[i].DisplayFormat, string.Empty, decimalPlaces) + "</strong>";
                                    }
                                    else
                                    {
                                        elm = "<strong></strong>";
                                    }
                                    break;
                                }
                            case CFControlType.Email:
                                // The encoded address appears twice, as the mailto target and as
                                // the link text.
                                elm = "<a rel=\"nofollow\" href=\"mailto:" + HttpUtility.HtmlEncode(cfValues[i].Text) + "\">" + HttpUtility.HtmlEncode(cfValues[i].Text) + "</a>";
                                break;
                            case CFControlType.ColorPicker:
                                elm = "<strong>" + HttpUtility.HtmlEncode(cfValues[i].Text) + "</strong>";
                                break;
                            case CFControlType.Password:
                                elm = "<strong>" + HttpUtility.HtmlEncode(cfValues[i].Text) + "</strong>";
                                break;
                            case CFControlType.DateTimePicker:
                                if (cfValues[i].DateTime == null)
                                {
                                    elm = "<strong></strong>";
                                }
                                else if (cfValues[i].Options != null && cfValues[i].Options.Root.Element("WithTimePicker") != null && !Convert.ToBoolean(cfValues[i].Options.Root.Element("WithTimePicker").Value))
                                {
                                    elm = "<strong>" + DateTimeHelper.ConvertDateTimeFromUTC(cfValues[i].DateTime.Value, _portalSettings, null).ToShortDateString() + "</strong>";
                                }
                                else
                                {
                                    elm = "<strong>" + DateTimeHelper.ConvertDateTimeFromUTC(cfValues[i].DateTime.Value, _portalSettings, null) + "</strong>";
                                }
                                break;
                            case CFControlType.Hyperlink:
                                // The link text drops everything up to and including the first
                                // ://, so an address with a scheme shows without it. The href
                                // keeps the full encoded value.
                                string linkTitle = cfValues[i].Text;
                                if (linkTitle.Contains("://"))
                                {
                                    linkTitle = linkTitle.Substring(linkTitle.IndexOf("://") + 3);
                                }
                                // A Target option that parses as true opens the link in a new
                                // window. rel=nofollow is set either way.
                                if (cfValues[i].Options != null && cfValues[i].Options.Root.Element("Target") != null && Convert.ToBoolean(cfValues[i].Options.Root.Element("Target").Value))
                                {
                                    elm = "<a rel=\"nofollow\" href=\"" + HttpUtility.HtmlEncode(cfValues[i].Text) + "\" target=\"_blank\">" + HttpUtility.HtmlEncode(linkTitle) + "</a>";
                                }
                                else
                                {
                                    elm = "<a rel=\"nofollow\" href=\"" + HttpUtility.HtmlEncode(cfValues[i].Text) + "\">" + HttpUtility.HtmlEncode(linkTitle) + "</a>";
                                }
                                break;
                            case CFControlType.CheckBox:
                                // A check box shows an icon instead of text, and Bit.Value is read
                                // without a null check.
                                elm = "<strong>" + (cfValues[i].Bit.Value ? "<i class=\"ext-icon-ok\"></i>" : "<i class=\"ext-icon-cancel\"></i>") + "</strong>";
                                break;
                            case CFControlType.DropDownList:
                                elm = "<strong>" + HttpUtility.HtmlEncode(cfValues[i].Text) + "</strong>";
                                break;
                            case CFControlType.RadioButtonList:
                                elm = "<strong>" + HttpUtility.HtmlEncode(cfValues[i].Text) + "</strong>";
                                break;
                            case CFControlType.ListBox:
                                elm = "<strong>" + HttpUtility.HtmlEncode(cfValues[i].Text) + "</strong>";
                                break;
                            case CFControlType.CheckBoxList:
                                elm = "<ul>" +
                                      "<li>" + (cfValues[i].Fk_Pk_Id != null ? string.Empty : "<i class=\"ext-icon-arrow-right\"></i>") + "<strong>" + HttpUtility.HtmlEncode(cfValues[i].Text) + "</strong>" + "</li>";
                                // The same grouping as in RemoveCFValues applies: consecutive rows
                                // with one CustomFieldId form a nested list, and i skips past
                                // them.
                                for (var j = i; j < cfValues.Count - 1; j++)
                                {
                                    if (cfValues[i].CustomFieldId == cfValues[j + 1].CustomFieldId)
                                    {
                                        i++;
                                        elm += "<li>" + (cfValues[j + 1].Fk_Pk_Id != null ? string.Empty : "<i class=\"ext-icon-arrow-right\"></i>") + "<strong>" + HttpUtility.HtmlEncode(cfValues[j + 1].Text) + "</strong>" + "</li>";
                                    }
                                    else break;
                                }
                                elm += "</ul>";
                                break;
                            case CFControlType.UploadField:
                                var fileUrl = string.Empty;
                                if (cfSource == CFSource.Article)
                                {
                                    fileUrl = sharingInfo.HomeDirectory + "TokenResources/" + articleId + @"/" + cfValues[i].Text;
                                }
                                else if (HttpContext.Current == null)
                                {
                                    fileUrl = UrlHelper.GetResourceAbsoluteUrl(_portalSettings,
                                        sharingInfo.HomeDirectory + "TokenResources/" + articleId + "/" + eventUserId.Value + @"/" + cfValues[i].Text);
                                }
                                else
                                {
                                    fileUrl = UrlHelper.GetResourceAbsoluteUrl(HttpContext.Current,
                                        sharingInfo.HomeDirectory + "TokenResources/" + articleId + "/" + eventUserId.Value + @"/" + cfValues[i].Text);
                                }
                                var strFileUrl = string.Empty;
                                // Upload rows read the ShowImage option without null checks. Only
                                // the exact text True shows an <img>; any other value gives a link
                                // labelled with the file name.
                                if (cfValues[i].Options.Root.Element("ShowImage").Value != "True")
                                {
                                    strFileUrl = "<a rel=\"nofollow\" href=\"" + HttpUtility.HtmlEncode(fileUrl) + "\">" + HttpUtility.HtmlEncode(cfValues[i].Text) + "</a>";
                                }
                                else
                                {
                                    strFileUrl = "<img src=\"" + HttpUtility.HtmlEncode(fileUrl) + "\" />";
                                }
                                elm = "<strong>" + strFileUrl + "</strong>";
                                break;
                        }

                        // With the filled-only setting, an empty elm (a control type without a
                        // case above) or an empty <strong></strong> skips the item entirely, label
                        // included.
                        if (_cfShowOnlyFilledItems && (String.IsNullOrEmpty(elm) || elm == "<strong></strong>"))
                            continue;

                        liStart.Append(GetListElementString(cfValues[i].Token, cfValues[i].ShowLabel, cfValues[i].LabelValue, elm,
                            cfValues[i].IconURL, string.Empty));
                    }
                    // The list tags are added only when rows exist. With rows that are all
                    // filtered out, the list is still <ul class="eds-ul"></ul>, whose Length is
                    // not zero.
                    liStart.Append("</ul>");
                }
                if (showCFIFBlock)
                {
                    // String.Replace puts the same list into every [ANY] placeholder in the
                    // template.
                    template = template.Replace(_ifNoneStart, liStart.ToString());
                }

                // An exists entry is rewritten with its [ANY] filled when the list has content and
                // removed when the list is empty. A not-exists entry is removed when the list has
                // content and kept otherwise.
                if (_ifCFRemoveParametersList.Count > 0)
                {
                    foreach (var parameter in _ifCFRemoveParametersList)
                    {
                        if (parameter.IfExists)
                        {
                            if (liStart.Length > 0)
                            {
                                var templateCFIF = parameter.ExistsTemplate;

                                templateCFIF = templateCFIF.Replace(_ifExistsStart + parameter.Token + _cFTagEnd, string.Empty);
                                templateCFIF = templateCFIF.Replace(_ifExistsEnd + parameter.Token + _cFTagEnd, string.Empty);

                                template = template.Replace(parameter.ExistsTemplate, templateCFIF.Replace(_ifNoneStart, liStart.ToString()));
                            }
                            else
                            {
                                template = template.Replace(parameter.ExistsTemplate, string.Empty);
                            }
                        }
                        else if (parameter.IfNotExists)
                        {
                            if (liStart.Length > 0)
                            {
                                template = template.Replace(parameter.NotExistsTemplate, string.Empty);
                            }
                            else
                            {
                                var localTemplate = parameter.NotExistsTemplate;
                                localTemplate = localTemplate.Replace(_ifNotExistsStart + parameter.Token + _cFTagEnd, string.Empty);
                                localTemplate = localTemplate.Replace(_ifExistsEnd + parameter.Token + _cFTagEnd, string.Empty);
                                template = template.Replace(parameter.NotExistsTemplate, localTemplate);
                            }
                        }
                    }
                }
            }
            // Blocks are decided before single tokens, so tokens inside removed blocks are never
            // looked up.
            CheckAndProcessIfTokens(ref template, ref cfValues, articleId, eventUserId, cfGroupeId, cfSource, sharingInfo);
            // First pass: the tokens that CheckCFIF collected outside every block.
            RemoveCFValues(ref cfValues, ref template, articleId, eventUserId, cfGroupeId, cfSource, sharingInfo);
            // Rescans the current template for [CF: tokens, such as those inside MISSING or EXISTS
            // bodies that were unwrapped, and queues them for the second pass below.
            CheckAndRemoveEmptyIFBlocks(template);
            RemoveCFValues(ref cfValues, ref template, articleId, eventUserId, cfGroupeId, cfSource, sharingInfo);
            // Rows are cached only when a key was given and some step loaded them;
            // edsCacheManager.SetCache stores them under the key read above.
            if (!string.IsNullOrEmpty(cacheKey) && cfValues != null)
            {
                edsCacheManager.SetCache(cacheKey, cfValues);
            }
        }

        /// <summary>
        /// Changes no template. It walks each [CF: token in the given string, up to 1000 of them,
        /// and queues it. [CF:Price[/CF:show withlabel] is split into Token Price and Parameter
        /// [/CF:show withlabel, and Price is also queued as a plain name.
        /// </summary>
        private void CheckAndRemoveEmptyIFBlocks(string template)
        {
            var startIndex = template.IndexOf(_cFTemplateFieldStart);
            var maxLoopA = 1000;
            var loopCountA = 0;
            while (startIndex != -1 && loopCountA < maxLoopA)
            {
                var endIndex = template.IndexOf(_cFTagEnd, startIndex);
                // An opening marker without a following ] ends the scan early; tokens after it are
                // not queued.
                if (endIndex == -1)
                {
                    return;
                }
                var token = template.Substring(startIndex + _cFTemplateFieldStart.Length,
                    endIndex - (startIndex + _cFTemplateFieldStart.Length));
                if (token.Contains("[/CF:"))
                {
                    var newParameter = new TokenParameter();
                    newParameter.Parameter = token.Substring(token.IndexOf("[/CF:"));
                    newParameter.Token = token.Substring(0, token.IndexOf("[/CF:"));
                    if (!_removeParametersList.Contains(newParameter))
                    {
                        _removeParametersList.Add(newParameter);
                    }
                    if (!_itemsToRemove.Contains(newParameter.Token))
                    {
                        _itemsToRemove.Add(newParameter.Token);
                    }
                }
                else if (!_itemsToRemove.Contains(token))
                {
                    _itemsToRemove.Add(token);
                }

                // The search resumes just past the marker, so each [CF: occurrence is visited
                // once, even when tokens sit back to back.
                startIndex = template.IndexOf(_cFTemplateFieldStart, startIndex + _cFTemplateFieldStart.Length);
                loopCountA = loopCountA + 1;
            }
        }

        /// <summary>
        /// Rebuilds _cfIfRemoveParametersList from the given text. Each EXISTS and MISSING block is
        /// recorded with its exact text and cut from the local copy. The cut lets the loops advance
        /// and hides tokens inside blocks from the token scan that follows in CheckCFIF.
        /// </summary>
        private void CheckAndRemoveUnNecessaryIFBlocks(ref string template)
        {
            _cfIfRemoveParametersList.Clear();

            // from single [IF][/IF]
            var counter = 0;
            while (template.Contains(_ifExistsStart) && template.Contains(_ifExistsEnd) && counter < 1000)
            {
                var exists = new TokenParameter();

                // The name runs from after the start marker to the first ], and a [/CF: part
                // becomes the Parameter. For [EXISTS:Color]<b>[CF:Color]</b>[/EXISTS]Color], the
                // token is Color, the end marker is [/EXISTS]Color] and the body is
                // <b>[CF:Color]</b>.
                var exitstTemp = template.Substring(template.IndexOf(_ifExistsStart) + _ifExistsStart.Length);
                exists.Token = exitstTemp.Substring(0, exitstTemp.IndexOf(_cFTagEnd));

                if (exists.Token.Contains("[/CF:"))
                {
                    exists.Parameter = exists.Token.Substring(exists.Token.IndexOf("[/CF:"));
                    exists.Token = exists.Token.Substring(0, exists.Token.IndexOf("[/CF:"));
                }
                exitstTemp = exitstTemp.Substring(exitstTemp.IndexOf(_cFTagEnd) + _cFTagEnd.Length);

                // If no matching end marker exists, nothing is cut, the same start is found again,
                // and the loop repeats until the counter reaches 1000.
                if (template.Contains(_ifExistsEnd + exists.Token + exists.Parameter + _cFTagEnd))
                {

                    var existsTemp = exitstTemp.Substring(0, exitstTemp.IndexOf(_ifExistsEnd + exists.Token + exists.Parameter + _cFTagEnd));

                    exists.IfExists = true;
                    exists.ExistsTemplate = _ifExistsStart + exists.Token + exists.Parameter + _cFTagEnd;
                    exists.ExistsTemplate = exists.ExistsTemplate + existsTemp;

                    exists.ExistsTemplate = exists.ExistsTemplate + _ifExistsEnd + exists.Token + exists.Parameter + _cFTagEnd;

                    // Cutting the block also removes nested blocks inside it from this copy. Those
                    // blocks surface only in the rescans after the outer block has been settled.
                    template = template.Replace(exists.ExistsTemplate, string.Empty);

                    _cfIfRemoveParametersList.Add(exists);
                }

                counter += 1;
            }

            counter = 0;

            // from single [IF][/IF]
            while (template.Contains(_ifNotExistsStart) && template.Contains(_ifExistsEnd) && counter < 1000)
            {
                // MISSING blocks are parsed the same way, with [MISSING: as the start and the same
                // [/EXISTS]name] end marker as EXISTS blocks.
                var notExists = new TokenParameter();

                var notExitstTemp = template.Substring(template.IndexOf(_ifNotExistsStart) + _ifNotExistsStart.Length);
                notExists.Token = notExitstTemp.Substring(0, notExitstTemp.IndexOf(_cFTagEnd));
                if (notExists.Token.Contains("[/CF:"))
                {
                    notExists.Parameter = notExists.Token.Substring(notExists.Token.IndexOf("[/CF:"));
                    notExists.Token = notExists.Token.Substring(0, notExists.Token.IndexOf("[/CF:"));
                }

                notExitstTemp = notExitstTemp.Substring(notExitstTemp.IndexOf(_cFTagEnd) + _cFTagEnd.Length);

                if (template.Contains(_ifExistsEnd + notExists.Token + notExists.Parameter + _cFTagEnd))
                {
                    var notExistsTemp = notExitstTemp.Substring(0, notExitstTemp.IndexOf(_ifExistsEnd + notExists.Token + notExists.Parameter + _cFTagEnd));
                    notExists.IfNotExists = true;
                    notExists.NotExistsTemplate = _ifNotExistsStart + notExists.Token + notExists.Parameter + _cFTagEnd;
                    notExists.NotExistsTemplate = notExists.NotExistsTemplate + notExistsTemp;

                    notExists.NotExistsTemplate = notExists.NotExistsTemplate + _ifExistsEnd + notExists.Token + notExists.Parameter + _cFTagEnd;

                    template = template.Replace(notExists.NotExistsTemplate, string.Empty);

                    _cfIfRemoveParametersList.Add(notExists);
                }

                counter += 1;
            }
        }

        /// <summary>
        /// Works on a local copy and only fills the instance lists, in order: ALL blocks and
        /// [/ANY]-to-[/ALL] spans, then EXISTS and MISSING blocks, then the single tokens left
        /// outside all of them. Returns true when an [ANY] placeholder remains outside the cut
        /// blocks.
        /// </summary>
        private bool CheckCFIF(string template)
        {
            // Parameter entries from the previous scan are dropped here; _itemsToRemove is not
            // cleared, and names pending from earlier remain queued.
            _removeParametersList.Clear();

            var showCFIFBlock = false;
            var counter = 0;
            while (template.Contains(_ifAllStart) && template.Contains(_ifAllEnd) && counter < 1000)
            {
                var exists = new TokenParameter();
                var exitstTemp = template.Substring(template.IndexOf(_ifAllStart) + _ifAllStart.Length);
                // ALL entries use [/CF] as their token. The text from the first [ALL] to the first
                // [/ALL] after it, both markers included, is stored as the exists template and cut
                // from the copy.
                exists.Token = _cFTemplateFieldEnd;
                exists.IfExists = true;
                exists.ExistsTemplate = _ifAllStart;
                exists.ExistsTemplate = exists.ExistsTemplate + exitstTemp.Substring(0, exitstTemp.IndexOf(_ifAllEnd));
                exists.ExistsTemplate = exists.ExistsTemplate + _ifAllEnd;

                template = template.Replace(exists.ExistsTemplate, string.Empty);

                _ifCFRemoveParametersList.Add(exists);

                counter += 1;
            }

            counter = 0;

            while (template.Contains(_ifNoneEnd) && template.Contains(_ifAllEnd) && counter < 1000)
            {
                var notExists = new TokenParameter();
                // A not-exists span runs from [/ANY] up to the next [/ALL] and includes both
                // markers.
                var notExitstTemp = template.Substring(template.IndexOf(_ifNoneEnd) + _ifNoneEnd.Length);
                notExists.Token = _cFTemplateFieldEnd;
                notExists.IfNotExists = true;
                notExists.NotExistsTemplate = _ifNoneEnd;
                notExists.NotExistsTemplate = notExists.NotExistsTemplate + notExitstTemp.Substring(0, notExitstTemp.IndexOf(_ifAllEnd));
                notExists.NotExistsTemplate = notExists.NotExistsTemplate + _ifAllEnd;

                template = template.Replace(notExists.NotExistsTemplate, string.Empty);
                _ifCFRemoveParametersList.Add(notExists);

                counter += 1;
            }

            // Blocks are cut before the [ANY] check and the token scan, so placeholders and tokens
            // inside EXISTS or MISSING blocks do not count here.
            CheckAndRemoveUnNecessaryIFBlocks(ref template);

            if (template.Contains(_ifNoneStart))
            {
                showCFIFBlock = true;
                // [ANY] is removed only from the copy, so the return value is the only place where
                // its presence is reported.
                template = template.Replace(_ifNoneStart, string.Empty);
            }

            CheckAndRemoveEmptyIFBlocks(template);

            return showCFIFBlock;
        }

        /// <summary>
        /// Formats amount as currency in the culture named by cultureCode with decimalDigits
        /// decimals, so 1234.5 in de-DE with 2 digits gives 1.234,50 €. The culture is created
        /// fresh per call, so changing its NumberFormat affects only this result, and an unknown
        /// culture name makes CreateSpecificCulture throw.
        /// </summary>
        private string GetDecimalFormat(decimal amount, string cultureCode, int decimalDigits, string currencySymbol)
        {
            var numberFormatInfo = System.Globalization.CultureInfo.CreateSpecificCulture(cultureCode).NumberFormat;
            // For en-AU with the symbol $, the symbol becomes AU$, and CurrencyPositivePattern 1
            // puts it after the number, giving 1,234.50AU$.
            if (cultureCode == "en-AU" && currencySymbol == "$")
            {
                numberFormatInfo.CurrencySymbol = "AU$";
                numberFormatInfo.CurrencyPositivePattern = 1;
            }
            numberFormatInfo.CurrencyDecimalDigits = decimalDigits;
            return string.Format(numberFormatInfo, "{0:c}", amount);
        }

        /// <summary>
        /// Returns the amount formatted as currency, converted when possible. With a selected
        /// currency from a CURRENCY= parameter it converts into that currency; without one it
        /// converts into the currency of the selected language. Every missing rate, unparsable rate
        /// or absent setting falls back to the unconverted amount in the field's own display
        /// format. GetDecimalFormat receives displayFormat as the culture name and the field's
        /// currency code as the symbol.
        /// </summary>
        private string DecimalFormatWithConverter(decimal amount, string cultureCode, string displayFormat, 
            string selectedCurrenyCode, int decimalPlaces)
        {
            var converted = string.Empty;
            if (!String.IsNullOrEmpty(selectedCurrenyCode))
            {
                // Nothing is converted when the field is already in the selected currency.
                if (cultureCode != selectedCurrenyCode)
                {
                    var currencySettings = CustomFieldsDB.BaseCurrencySettings(_portalId);
                    if (currencySettings != null)
                    {
                        // The selected currency's rate row supplies the display format for the
                        // converted result.
                        var cfExRates = CustomFieldsDB.GetCFExchangeRateByCurrencyShort(selectedCurrenyCode, _portalId);
                        if (cfExRates != null)
                        {
                            if (cultureCode != currencySettings.ACodeBase)
                            {
                                // Rate rows are string arrays: element 0 is a unit count, element
                                // 1 the rate, and element 2 is used below as a display format.
                                var exchangeRate = CustomFieldsDB.GetExchangeRateByCurrency(currencySettings.ACodeBase, cultureCode, _portalId);
                                if (!String.IsNullOrEmpty(exchangeRate[0]))
                                {
                                    decimal exchangeRate2;
                                    int unit2;
                                    // Both parts are parsed in the current culture, and a failure
                                    // falls back to the unconverted format.
                                    if (int.TryParse(exchangeRate[0], out unit2) && decimal.TryParse(exchangeRate[1], out exchangeRate2))
                                    {
                                        // The conversion takes two steps through the base
                                        // currency. Amount 100 with rows 1/0.9 and 1/1.2 gives
                                        // temp = 1 × 0.9 × 100 = 90 and result = 1 / 1.2 × 90 =
                                        // 75. A rate of 0 in the second row throws
                                        // DivideByZeroException.
                                        var temp = (unit2 * exchangeRate2) * amount;
                                        var exchangeRate3 = CustomFieldsDB.GetExchangeRateByCurrency(currencySettings.ACodeBase, selectedCurrenyCode, _portalId);
                                        if (!String.IsNullOrEmpty(exchangeRate3[0]))
                                        {
                                            decimal exchangeRate4;
                                            if (int.TryParse(exchangeRate3[0], out unit2) && decimal.TryParse(exchangeRate3[1], out exchangeRate4))
                                            {
                                                var result = (unit2 / exchangeRate4) * temp;
                                                converted = GetDecimalFormat(result, cfExRates.DisplayFormat, decimalPlaces, cultureCode);
                                            }
                                            else
                                            {
                                                converted = GetDecimalFormat(amount, displayFormat, decimalPlaces, cultureCode);
                                            }
                                        }
                                        else
                                        {
                                            converted = GetDecimalFormat(amount, displayFormat, decimalPlaces, cultureCode);
                                        }
                                    }
                                    else
                                    {
                                        converted = GetDecimalFormat(amount, displayFormat, decimalPlaces, cultureCode);
                                    }
                                }
                                else
                                {
                                    converted = GetDecimalFormat(amount, displayFormat, decimalPlaces, cultureCode);
                                }
                            }
                            else
                            {
                                // The field is in the base currency, so one rate suffices: unit 1
                                // and rate 1.25 turn 100 into 1 / 1.25 × 100 = 80.
                                var exchangeRate = CustomFieldsDB.GetExchangeRateByCurrency(currencySettings.ACodeBase, selectedCurrenyCode, _portalId);
                                if (!String.IsNullOrEmpty(exchangeRate[0]))
                                {
                                    decimal exchangeRate2;
                                    int unit2;
                                    if (int.TryParse(exchangeRate[0], out unit2) && decimal.TryParse(exchangeRate[1], out exchangeRate2))
                                    {
                                        var result = (unit2 / exchangeRate2) * amount;
                                        converted = GetDecimalFormat(result, exchangeRate[2], decimalPlaces, cultureCode);
                                    }
                                    else
                                    {
                                        converted = GetDecimalFormat(amount, displayFormat, decimalPlaces, cultureCode);
                                    }
                                }
                                else
                                {
                                    converted = GetDecimalFormat(amount, displayFormat, decimalPlaces, cultureCode);
                                }
                            }
                        }
                        else
                        {
                            converted = GetDecimalFormat(amount, displayFormat, decimalPlaces, cultureCode);
                        }
                    }
                    else
                    {
                        converted = GetDecimalFormat(amount, displayFormat, decimalPlaces, cultureCode);
                    }
                }
                else
                {
                    converted = GetDecimalFormat(amount, displayFormat, decimalPlaces, cultureCode);
                }
            }
            else
            {
                // Without a selected currency, the plain format computed here stays the result
                // whenever the language path below finds no usable rate row.
                converted = GetDecimalFormat(amount, displayFormat, decimalPlaces, cultureCode);
            }

            // A target currency given as a parameter decides the result above; the language's
            // currency applies only without one.
            if (!String.IsNullOrEmpty(selectedCurrenyCode))
            {
                return converted;
            }

            // With no selected language, the stored amount is formatted as it is.
            if (string.IsNullOrEmpty(_selectedLang))
            {
                converted = GetDecimalFormat(amount, displayFormat, decimalPlaces, cultureCode);
            }
            else
            {
                // The language maps to a currency setting. A null setting, or a currency equal to
                // the field's, shows the amount as stored.
                var locale = CustomFieldsDB.GetCurrencyByLanguageLocale(_portalId, _selectedLang);
                if (locale != null)
                {
                    if (locale.ACode != cultureCode)
                    {
                        var currencySettings = CustomFieldsDB.BaseCurrencySettings(_portalId);
                        if (currencySettings != null)
                        {
                            if (cultureCode != currencySettings.ACodeBase)
                            {
                                // The same two-step conversion as above, but through
                                // locale.ACodeBase into locale.ACode, formatted with the locale's
                                // display format. An empty unit here skips the else branch and
                                // leaves the plain result from before.
                                var exchangeRate = CustomFieldsDB.GetExchangeRateByCurrency(locale.ACodeBase, cultureCode, _portalId);
                                if (!String.IsNullOrEmpty(exchangeRate[0]))
                                {
                                    decimal exchangeRate2;
                                    int unit2;
                                    if (int.TryParse(exchangeRate[0], out unit2) && decimal.TryParse(exchangeRate[1], out exchangeRate2))
                                    {
                                        var temp = (unit2 * exchangeRate2) * amount;
                                        var exchangeRate3 = CustomFieldsDB.GetExchangeRateByCurrency(locale.ACodeBase, locale.ACode, _portalId);
                                        if (!String.IsNullOrEmpty(exchangeRate3[0]))
                                        {
                                            decimal exchangeRate4;
                                            if (int.TryParse(exchangeRate3[0], out unit2) && decimal.TryParse(exchangeRate3[1], out exchangeRate4))
                                            {
                                                var result = (unit2 / exchangeRate4) * temp;
                                                converted = GetDecimalFormat(result, locale.DisplayFormat, decimalPlaces, cultureCode);
                                            }
                                            else
                                            {
                                                converted = GetDecimalFormat(amount, displayFormat, decimalPlaces, cultureCode);
                                            }
                                        }
                                        else
                                        {
                                            converted = GetDecimalFormat(amount, displayFormat, decimalPlaces, cultureCode);
                                        }
                                    }
                                    else
                                    {
                                        converted = GetDecimalFormat(amount, displayFormat, decimalPlaces, cultureCode);
                                    }
                                }
                            }
                            else
                            {
                                // The field is in the base currency, so a single division by the
                                // locale's rate converts it.
                                var exchangeRate = CustomFieldsDB.GetExchangeRateByCurrency(locale.ACodeBase, locale.ACode, _portalId);
                                if (!String.IsNullOrEmpty(exchangeRate[0]))
                                {
                                    decimal exchangeRate2;
                                    int unit2;
                                    if (int.TryParse(exchangeRate[0], out unit2) && decimal.TryParse(exchangeRate[1], out exchangeRate2))
                                    {
                                        var result = (unit2 / exchangeRate2) * amount;
                                        converted = GetDecimalFormat(result, locale.DisplayFormat, decimalPlaces, cultureCode);
                                    }
                                    else
                                    {
                                        converted = GetDecimalFormat(amount, displayFormat, decimalPlaces, cultureCode);
                                    }
                                }
                                else
                                {
                                    converted = GetDecimalFormat(amount, displayFormat, decimalPlaces, cultureCode);
                                }
                            }
                        }
                        else
                        {
                            converted = GetDecimalFormat(amount, displayFormat, decimalPlaces, cultureCode);
                        }
                    }
                    else
                    {
                        converted = GetDecimalFormat(amount, displayFormat, decimalPlaces, cultureCode);
                    }
                }
                else
                {
                    converted = GetDecimalFormat(amount, displayFormat, decimalPlaces, cultureCode);
                }
            }
            return converted;
        }

        /// <summary>
        /// Replaces both the parameterised and the plain forms of one token with a value. Each
        /// matching parameter entry is handled and removed from _removeParametersList, and j and k
        /// are lowered so the loop neither skips an entry nor reads past the end.
        /// </summary>
        private void ReplaceTokensWithValues(string token, string replaceTokenValue, string originalValue, string icon, ref string template)
        {
            var tokenParameterString = string.Empty;
            for (int j = _removeParametersList.Count, k = 0; k < j; k++)
            {
                var tokenParameter = _removeParametersList[k];
                if (tokenParameter.Token == token)
                {
                    // FORMAT[ applies only to values that parse as a DateTime:
                    // [CF:Date[/CF:FORMAT[dd.MM.yyyy] uses the format dd.MM.yyyy. A value that
                    // does not parse as a date keeps its text.
                    tokenParameterString = originalValue; //default value
                    if (string.IsNullOrEmpty(tokenParameter.Parameter) == false)
                    {
                        var formatStartIndex = tokenParameter.Parameter.IndexOf("FORMAT[", StringComparison.OrdinalIgnoreCase);
                        if (formatStartIndex != -1)
                        {
                            var format = string.Empty;
                            format = tokenParameter.Parameter.Substring(formatStartIndex + 7);
                            format = format.Contains("[/CF:")
                                ? format.Substring(0, format.IndexOf("[/CF:"))
                                : format;
                            DateTime d;
                            if (DateTime.TryParse(originalValue, out d))
                            {
                                tokenParameterString = d.ToString(format);
                            }
                        }

                        // Label and icon are applied after formatting, so show withlabel puts the
                        // label before the formatted value.
                        var parameterString = tokenParameter.Parameter.ToLower();

                        HandleConditionTokens(parameterString, replaceTokenValue, icon, ref tokenParameterString);
                    }

                    // The replacement text is rebuilt from the entry's own Parameter, so every
                    // occurrence of that exact parameter form is replaced at once.
                    template = template.Replace(_cFTemplateFieldStart + token + tokenParameter.Parameter + _cFTagEnd, tokenParameterString);
                    _removeParametersList.Remove(tokenParameter);
                    j = j - 1;
                    k = k - 1;
                }
            }

            // The plain [CF:name] form always receives the unformatted value.
            if (template.Contains(_cFTemplateFieldStart + token + _cFTagEnd))
            {
                template = template.Replace(_cFTemplateFieldStart + token + _cFTagEnd, originalValue); //normal
            }
        }

        /// <summary>
        /// Prefixes the value with the label and/or the icon of the custom field, depending on the token parameter.
        /// </summary>
        /// <param name="parameterString">the parameter string</param>
        /// <param name="labelValue">the label of the custom field</param>
        /// <param name="iconURL">the icon URL of the custom field</param>
        /// <param name="tokenParameterString">the pre formated value</param>
        private void HandleConditionTokens(string parameterString, string labelValue, string iconURL, ref string tokenParameterString)
        {
            if (String.IsNullOrEmpty(parameterString))
            {
                return;
            }
            // Only parameters containing show add anything, checked in this order: withlabel,
            // withicon, withall, onlylabel, and otherwise the label. With label Size, icon i.png
            // and value 42: withlabel gives Size 42, withicon gives i.png 42, withall gives i.png
            // Size 42, and onlylabel gives Size.
            if (StringHelpers.Contains(parameterString, "show", StringComparison.OrdinalIgnoreCase))
            {
                if (StringHelpers.Contains(parameterString, "withlabel", StringComparison.OrdinalIgnoreCase))
                {
                    tokenParameterString = labelValue + " " + tokenParameterString;
                    return;
                }
                if (StringHelpers.Contains(parameterString, "withicon", StringComparison.OrdinalIgnoreCase))
                {
                    tokenParameterString = iconURL + " " + tokenParameterString;
                    return;
                }
                if (StringHelpers.Contains(parameterString, "withall", StringComparison.OrdinalIgnoreCase))
                {
                    tokenParameterString = iconURL + " " + labelValue + " " + tokenParameterString;
                    return;
                }
                if (StringHelpers.Contains(parameterString, "onlylabel", StringComparison.OrdinalIgnoreCase))
                {
                    tokenParameterString = labelValue;
                    return;
                }
                tokenParameterString = labelValue + " " + tokenParameterString;
            }
        }

        /// <summary>
        /// Money variant of the token replacement. Parameterised forms read CURRENCY= and
        /// DECIMALPLACES= from the parameter and go through DecimalFormatWithConverter. The plain
        /// form uses the options' DecimalPlaces, or 2 when there are no options.
        /// </summary>
        private void ReplaceTokensWithValues(string token, string replaceTokenValue, string originalValue, string icon, string currencyCode, string displayFormat, ref string template, XDocument options)
        {
            var tokenParameterString = string.Empty;
            for (int j = _removeParametersList.Count, k = 0; k < j; k++)
            {
                var tokenParameter = _removeParametersList[k];
                if (tokenParameter.Token == token)
                {
                    tokenParameterString = originalValue; //default value
                    var decimalPlacesTokenParameter = 2;
                    if (!string.IsNullOrEmpty(tokenParameter.Parameter))
                    {
                        var selectedCurrencyCode = string.Empty;
                        var currencyStartIndex = tokenParameter.Parameter.IndexOf("CURRENCY=", StringComparison.OrdinalIgnoreCase);
                        if (currencyStartIndex != -1)
                        {
                            // The code runs to the next [/CF: or to the end:
                            // [/CF:CURRENCY=EUR[/CF:DECIMALPLACES=3 yields EUR here, and the next
                            // block reads 3.
                            selectedCurrencyCode = tokenParameter.Parameter.Substring(currencyStartIndex + 9);
                            selectedCurrencyCode = selectedCurrencyCode.Contains("[/CF:")
                                ? selectedCurrencyCode.Substring(0, selectedCurrencyCode.IndexOf("[/CF:"))
                                : selectedCurrencyCode;
                        }
                        var decimalPlacesTokenStartIndexParameter = tokenParameter.Parameter.IndexOf("DECIMALPLACES=", StringComparison.OrdinalIgnoreCase);
                        if (decimalPlacesTokenStartIndexParameter != -1)
                        {
                            var decimalPlacestokenParameter = tokenParameter.Parameter.Substring(decimalPlacesTokenStartIndexParameter + 14);
                            decimalPlacestokenParameter = decimalPlacestokenParameter.Contains("[/CF:")
                                ? decimalPlacestokenParameter.Substring(0, decimalPlacestokenParameter.IndexOf("[/CF:"))
                                : decimalPlacestokenParameter;
                            // Only 0 to 4 decimals are accepted from the parameter, so 7 or abc
                            // falls back to 2. A parameter without DECIMALPLACES= uses the
                            // options' value, which is not range-checked.
                            if ((!int.TryParse(decimalPlacestokenParameter, out decimalPlacesTokenParameter)) ||
                                (decimalPlacesTokenParameter < 0 || decimalPlacesTokenParameter > 4))
                            {
                                decimalPlacesTokenParameter = 2;
                            }
                        }
                        else if (options != null)
                        {
                            decimalPlacesTokenParameter = Convert.ToInt16(options.Root.Element("DecimalPlaces").Value);
                        }
                        // originalValue is the decimal's ToString in the current culture and is
                        // parsed back by Convert.ToDecimal in the same culture.
                        tokenParameterString = DecimalFormatWithConverter(Convert.ToDecimal(originalValue), currencyCode, displayFormat, selectedCurrencyCode, decimalPlacesTokenParameter);
                    }
                    else
                    {
                        if (options != null)
                        {
                            decimalPlacesTokenParameter = Convert.ToInt16(options.Root.Element("DecimalPlaces").Value);
                        }
                        tokenParameterString = DecimalFormatWithConverter(Convert.ToDecimal(originalValue), currencyCode, displayFormat, string.Empty, decimalPlacesTokenParameter);
                    }

                    // Label and icon are applied to the converted text. The parameter is not
                    // lowered here, but the checks ignore case.
                    HandleConditionTokens(tokenParameter.Parameter, replaceTokenValue, icon, ref tokenParameterString);

                    template = template.Replace(_cFTemplateFieldStart + token + tokenParameter.Parameter + _cFTagEnd, tokenParameterString);
                    _removeParametersList.Remove(tokenParameter);
                    j = j - 1;
                    k = k - 1;
                }
            }

            // The plain form is also converted, but only by the language currency, since no
            // currency is selected for it.
            if (template.Contains(_cFTemplateFieldStart + token + _cFTagEnd))
            {
                var decimalPlaces = 2;
                if (options != null)
                {
                    decimalPlaces = Convert.ToInt16(options.Root.Element("DecimalPlaces").Value);
                }
                originalValue = DecimalFormatWithConverter(Convert.ToDecimal(originalValue), currencyCode, displayFormat, string.Empty, decimalPlaces);
                template = template.Replace(_cFTemplateFieldStart + token + _cFTagEnd, originalValue);
            }
        }

        /// <summary>
        /// Money handling inside a kept EXISTS block. For exists entries, the parameter is read
        /// from the block text itself, from the [CF:name[/CF: occurrence up to the next ], and
        /// stored in tokenTemplate.Parameter. The rest matches the money overload, without touching
        /// _removeParametersList.
        /// </summary>
        private void HandleTokenCF(ref TokenParameter tokenTemplate, string token, string replaceTokenValue, string originalValue, string iconURL, string currencyCode, string displayFormat, XDocument options, ref string template)
        {
            //parameter replacement
            if (tokenTemplate.IfExists)
            {
                var startIndexParameter = tokenTemplate.ExistsTemplate.IndexOf(_cFTemplateFieldStart + tokenTemplate.Token + "[/CF:");
                if (startIndexParameter != -1)
                {
                    // The parameter keeps its leading [/CF:, so the rebuilt [CF: + name +
                    // parameter + ] matches the text that was found.
                    var parameter = tokenTemplate.ExistsTemplate.Substring(startIndexParameter + tokenTemplate.Token.Length + _cFTemplateFieldStart.Length);
                    tokenTemplate.Parameter = parameter.Substring(0, parameter.IndexOf(_cFTagEnd));
                }
            }

            var tokenParameterString = string.Empty;
            // Only the first parameterised form in the block is handled here. Without a parameter,
            // only the plain form below is replaced.
            if (tokenTemplate.Parameter.Length > 0)
            {
                tokenParameterString = originalValue; //default value

                var parameterString = tokenTemplate.Parameter.ToLower();

                var decimalPlacesTokenParameter = 2;
                var selectedCurrencyCode = string.Empty;
                var currencyStartIndex = tokenTemplate.Parameter.IndexOf("CURRENCY=", StringComparison.OrdinalIgnoreCase);
                if (currencyStartIndex != -1)
                {
                    selectedCurrencyCode = tokenTemplate.Parameter.Substring(currencyStartIndex + 9);
                    selectedCurrencyCode = selectedCurrencyCode.Contains("[/CF:")
                        ? selectedCurrencyCode.Substring(0, selectedCurrencyCode.IndexOf("[/CF:"))
                        : selectedCurrencyCode;
                }
                var decimalPlacesTokenStartIndexParameter = tokenTemplate.Parameter.IndexOf("DECIMALPLACES=", StringComparison.OrdinalIgnoreCase);
                if (decimalPlacesTokenStartIndexParameter != -1)
                {
                    var decimalPlacestokenParameter = tokenTemplate.Parameter
                        .Substring(decimalPlacesTokenStartIndexParameter + 14);
                    decimalPlacestokenParameter = decimalPlacestokenParameter.Contains("[/CF:")
                        ? decimalPlacestokenParameter.Substring(0, decimalPlacestokenParameter.IndexOf("[/CF:"))
                        : decimalPlacestokenParameter;
                    if ((!int.TryParse(decimalPlacestokenParameter, out decimalPlacesTokenParameter)) ||
                        (decimalPlacesTokenParameter < 0 || decimalPlacesTokenParameter > 4))
                    {
                        decimalPlacesTokenParameter = 2;
                    }
                }
                else if (options != null)
                {
                    decimalPlacesTokenParameter = Convert.ToInt16(options.Root.Element("DecimalPlaces").Value);
                }
                tokenParameterString = DecimalFormatWithConverter(Convert.ToDecimal(originalValue), currencyCode, displayFormat, selectedCurrencyCode, decimalPlacesTokenParameter);

                HandleConditionTokens(parameterString, replaceTokenValue, iconURL, ref tokenParameterString);

                //replacement
                template = template.Replace(_cFTemplateFieldStart + token + tokenTemplate.Parameter + _cFTagEnd, tokenParameterString);
            }

            if (template.Contains(_cFTemplateFieldStart + token + _cFTagEnd))
            {
                var decimalPlaces = 2;
                if (options != null)
                {
                    decimalPlaces = Convert.ToInt16(options.Root.Element("DecimalPlaces").Value);
                }
                originalValue = DecimalFormatWithConverter(Convert.ToDecimal(originalValue), currencyCode, displayFormat, string.Empty, decimalPlaces);
                template = template.Replace(_cFTemplateFieldStart + token + _cFTagEnd, originalValue);
            }
        }

        /// <summary>
        /// Date handling inside a kept block, with the parameter read from the block as in
        /// HandleTokenCF. FORMAT[ applies a custom format directly to the portal time. Otherwise,
        /// and for the plain form, ignoreCustomFormat true prints date and time and false prints
        /// the short date.
        /// </summary>
        private void HandleTokenDate(ref TokenParameter tokenTemplate, string token, string replaceTokenValue, DateTime originalValue, string iconURL, ref string template, bool ignoreCustomFormat)
        {
            //parameter replacement
            if (tokenTemplate.IfExists)
            {
                var startIndexParameter = tokenTemplate.ExistsTemplate.IndexOf(_cFTemplateFieldStart + tokenTemplate.Token + "[/CF:");
                if (startIndexParameter != -1)
                {
                    var parameter = tokenTemplate.ExistsTemplate.Substring(startIndexParameter + tokenTemplate.Token.Length + _cFTemplateFieldStart.Length);
                    tokenTemplate.Parameter = parameter.Substring(0, parameter.IndexOf(_cFTagEnd));
                }
            }

            var tokenParameterString = string.Empty;
            if (tokenTemplate.Parameter.Length > 0)
            {
                var parameterString = tokenTemplate.Parameter.ToLower();
                var startIndexParameter = tokenTemplate.Parameter.IndexOf("FORMAT[", StringComparison.OrdinalIgnoreCase);
                if (startIndexParameter != -1)
                {
                    var format = string.Empty;
                    format = tokenTemplate.Parameter.Substring(startIndexParameter + 7);
                    format = format.Contains("[/CF:")
                        ? format.Substring(0, format.IndexOf("[/CF:"))
                        : format;
                    tokenParameterString = originalValue.ToString(format);
                }
                else
                {
                    // HandleIfToken passes true exactly when the WithTimePicker option parses as
                    // true.
                    tokenParameterString = ignoreCustomFormat ? originalValue.ToString() : originalValue.ToShortDateString();
                }

                HandleConditionTokens(parameterString, replaceTokenValue, iconURL, ref tokenParameterString);

                //replacement
                template = template.Replace(_cFTemplateFieldStart + token + tokenTemplate.Parameter + _cFTagEnd, tokenParameterString);
            }

            if (template.Contains(_cFTemplateFieldStart + token + _cFTagEnd))
            {
                template = template.Replace(_cFTemplateFieldStart + token + _cFTagEnd, ignoreCustomFormat ? originalValue.ToString() : originalValue.ToShortDateString());
            }
        }

        /// <summary>
        /// Builds one &lt;li&gt; for the [ANY] list: the label when showLabel is set, a space, then
        /// the value markup.
        /// </summary>
        private string GetListElementString(string token, bool showLabel, string labelValue, string value, string icon, string extraClass)
        {
            return "<li>" + (showLabel ? labelValue : string.Empty) + " " +
                      value + "</li>";
        }

        /// <summary>
        /// Fills the tokens of one kept EXISTS block from its field's rows, which are already
        /// filtered to the token and sorted. Most types use fields[0] only. A check box list joins
        /// all rows, and money and dates go to their own handlers, which also read a parameter from
        /// the block.
        /// </summary>
        private void HandleIfToken(ref TokenParameter tokenTemplate, List<Field> fields, ref string template, int articleId, int? eventUserId, SharingInfo sharingInfo, CFSource cfSource)
        {
            switch (fields[0].ControlType)
            {
                case CFControlType.Text:
                    ReplaceIfTokensWithValues(fields[0].Token, fields[0].LabelValue, HttpUtility.HtmlEncode(fields[0].Text), fields[0].IconURL, ref template);
                    break;
                case CFControlType.HTML:
                    ReplaceIfTokensWithValues(fields[0].Token, fields[0].LabelValue, fields[0].RText, fields[0].IconURL, ref template);
                    break;
                case CFControlType.Integer:
                    ReplaceIfTokensWithValues(fields[0].Token, fields[0].LabelValue, fields[0].Int.ToString(), fields[0].IconURL, ref template);
                    break;
                case CFControlType.Decimal:
                    if (fields[0].Decimal != null)
                    {
                        ReplaceIfTokensWithValues(fields[0].Token, fields[0].LabelValue, fields[0].Decimal.Value.ToString("F2"), fields[0].IconURL, ref template);
                    }
                    else
                    {
                        ReplaceIfTokensWithValues(fields[0].Token, fields[0].LabelValue, string.Empty, fields[0].IconURL, ref template);
                    }
                    break;
                case CFControlType.Money:
                    // A money field with an amount uses HandleTokenCF, which can take a parameter
                    // from the block text; a missing amount blanks the token.
                    if (fields[0].Decimal != null)
                    {
                        HandleTokenCF(ref tokenTemplate, fields[0].Token, fields[0].LabelValue, fields[0].Decimal.Value.ToString(), fields[0].IconURL, fields[0].ACode, fields[0].DisplayFormat, fields[0].Options, ref template);
                    }
                    else
                    {
                        ReplaceIfTokensWithValues(fields[0].Token, fields[0].LabelValue, string.Empty, fields[0].IconURL, ref template);
                    }
                    break;
                case CFControlType.Email:
                    ReplaceIfTokensWithValues(fields[0].Token, fields[0].LabelValue, HttpUtility.HtmlEncode(fields[0].Text), fields[0].IconURL, ref template);
                    break;
                case CFControlType.ColorPicker:
                    ReplaceIfTokensWithValues(fields[0].Token, fields[0].LabelValue, HttpUtility.HtmlEncode(fields[0].Text), fields[0].IconURL, ref template);
                    break;
                case CFControlType.Password:
                    ReplaceIfTokensWithValues(fields[0].Token, fields[0].LabelValue, HttpUtility.HtmlEncode(fields[0].Text), fields[0].IconURL, ref template);
                    break;
                case CFControlType.DateTimePicker:
                    if (fields[0].DateTime == null)
                    {
                        ReplaceIfTokensWithValues(fields[0].Token, fields[0].LabelValue, string.Empty, fields[0].IconURL, ref template);
                        break;
                    }
                    HandleTokenDate(ref tokenTemplate, fields[0].Token, fields[0].LabelValue,
                        DateTimeHelper.ConvertDateTimeFromUTC(fields[0].DateTime.Value, _portalSettings, null), fields[0].IconURL, ref template,
                        fields[0].Options != null && fields[0].Options.Root.Element("WithTimePicker") != null && Convert.ToBoolean(fields[0].Options.Root.Element("WithTimePicker").Value));
                    break;
                case CFControlType.Hyperlink:
                    ReplaceIfTokensWithValues(fields[0].Token, fields[0].LabelValue, HttpUtility.HtmlEncode(fields[0].Text), fields[0].IconURL, ref template);
                    break;
                case CFControlType.CheckBox:
                    ReplaceIfTokensWithValues(fields[0].Token, fields[0].LabelValue, fields[0].Bit.ToString(), fields[0].IconURL, ref template);
                    break;
                case CFControlType.DropDownList:
                    ReplaceIfTokensWithValues(fields[0].Token, fields[0].LabelValue, HttpUtility.HtmlEncode(fields[0].Text), fields[0].IconURL, ref template);
                    break;
                case CFControlType.RadioButtonList:
                    ReplaceIfTokensWithValues(fields[0].Token, fields[0].LabelValue, HttpUtility.HtmlEncode(fields[0].Text), fields[0].IconURL, ref template);
                    break;
                case CFControlType.ListBox:
                    ReplaceIfTokensWithValues(fields[0].Token, fields[0].LabelValue, HttpUtility.HtmlEncode(fields[0].Text), fields[0].IconURL, ref template);
                    break;
                case CFControlType.CheckBoxList:
                    // Every row passed in belongs to this token, so all of them become list items
                    // without a CustomFieldId check.
                    var checkBoxListValue = "<ul>" +
                        "<li>" + (fields[0].Fk_Pk_Id != null ? string.Empty : "<i class=\"ext-icon-arrow-right\"></i>") + "<strong>" + HttpUtility.HtmlEncode(fields[0].Text) + "</strong>" + "</li>";
                    for (var k = 1; k < fields.Count; k++)
                    {
                        checkBoxListValue += "<li>" + (fields[k].Fk_Pk_Id != null ? string.Empty : "<i class=\"ext-icon-arrow-right\"></i>") + "<strong>" + HttpUtility.HtmlEncode(fields[k].Text) + "</strong>" + "</li>";
                    }
                    checkBoxListValue += "</ul>";
                    ReplaceIfTokensWithValues(fields[0].Token, fields[0].LabelValue, checkBoxListValue, fields[0].IconURL, ref template);
                    break;
                case CFControlType.UploadField:
                    string fileUrl;
                    // Paths are built as in RemoveCFValues. For event users eventUserId.Value is
                    // read here, so it must be set.
                    if (cfSource == CFSource.Article)
                    {
                        fileUrl = sharingInfo.HomeDirectory + "TokenResources/" + articleId + @"/" + fields[0].Text;
                    }
                    else if (HttpContext.Current == null)
                    {
                        fileUrl = UrlHelper.GetResourceAbsoluteUrl(_portalSettings,
                            sharingInfo.HomeDirectory + "TokenResources/" + articleId + "/" + eventUserId.Value + @"/" + fields[0].Text);
                    }
                    else
                    {
                        fileUrl = UrlHelper.GetResourceAbsoluteUrl(HttpContext.Current,
                            sharingInfo.HomeDirectory + "TokenResources/" + articleId + "/" + eventUserId.Value + @"/" + fields[0].Text);
                    }
                    ReplaceIfTokensWithValues(fields[0].Token, fields[0].LabelValue, HttpUtility.HtmlEncode(fileUrl), fields[0].IconURL, ref template);
                    break;
            }
        }

        /// <summary>
        /// Token replacement inside kept blocks. A parameter form found directly in the block goes
        /// through HandleConditionTokens with an empty value, in a loop capped at 1000 passes. Then
        /// the queued entries and the plain form are replaced as in the five-argument
        /// ReplaceTokensWithValues.
        /// </summary>
        private void ReplaceIfTokensWithValues(string token, string replacementTokenValue, string originalValue, string icon, ref string template)
        {
            var tokenParameterString = string.Empty;
            if (template.Contains(_cFTemplateFieldStart + token + "[/CF:"))
            {
                var endToken = template.Substring(template.IndexOf(_cFTemplateFieldStart + token + "[/CF:") + _cFTemplateFieldStart.Length + 1 + token.Length);
                var tokenWithParameter = endToken.Substring(0, endToken.IndexOf(_cFTagEnd));
                if (!string.IsNullOrEmpty(tokenWithParameter))
                {
                    for (var loopCount = 0; template.Contains(tokenWithParameter) && loopCount < 1000; loopCount++)
                    {
                        tokenParameterString = string.Empty;
                        var conditionString = tokenWithParameter.ToLower();
                        HandleConditionTokens(conditionString, replacementTokenValue, icon, ref tokenParameterString);
                        template = template.Replace(_cFTemplateFieldStart + token + "[/CF:" + tokenWithParameter + _cFTagEnd, tokenParameterString);
                    }
                }
            }

            tokenParameterString = string.Empty;
            // Queued parameter entries for this token are formatted, replaced and removed exactly
            // as in the five-argument overload, with both counters lowered after each removal.
            for (int i = _removeParametersList.Count, j = 0; j < i; j++)
            {
                var tokenParameter = _removeParametersList[j];
                if (tokenParameter.Token == token)
                {
                    tokenParameterString = originalValue; //default value
                    if (string.IsNullOrEmpty(tokenParameter.Parameter) == false)
                    {
                        var tokenParameterStartIndex = tokenParameter.Parameter.IndexOf("FORMAT[", StringComparison.OrdinalIgnoreCase);
                        if (tokenParameterStartIndex != -1)
                        {
                            var format = string.Empty;
                            format = tokenParameter.Parameter.Substring(tokenParameterStartIndex + 7);
                            format = format.Contains("[/CF:")
                                ? format.Substring(0, format.IndexOf("[/CF:"))
                                : format;
                            DateTime d;
                            if (DateTime.TryParse(originalValue, out d))
                            {
                                tokenParameterString = d.ToString(format);
                            }
                        }

                        var parameterString = tokenParameter.Parameter.ToLower();

                        HandleConditionTokens(parameterString, replacementTokenValue, icon, ref tokenParameterString);
                    }

                    template = template.Replace(_cFTemplateFieldStart + token + tokenParameter.Parameter + _cFTagEnd, tokenParameterString);
                    _removeParametersList.Remove(tokenParameter);
                    j = j - 1;
                    i = i - 1;
                }
            }
            if (template.Contains(_cFTemplateFieldStart + token + _cFTagEnd))
            {
                template = template.Replace(_cFTemplateFieldStart + token + _cFTagEnd, originalValue); //normal
            }
        }
        #endregion

        /// <summary>
        /// One collected token or block. Token and Parameter together rebuild the token text. For
        /// blocks, IfExists or IfNotExists says whether ExistsTemplate or NotExistsTemplate holds
        /// the exact block text to find in the template.
        /// </summary>
        private class TokenParameter
        {
            public string Token { get; set; }
            public string Parameter { get; set; }
            public bool IfExists { get; set; }
            public bool IfNotExists { get; set; }
            public string ExistsTemplate { get; set; }
            public string NotExistsTemplate { get; set; }

            /// <summary>
            /// The strings start empty, so concatenation and checks such as Parameter.Length never
            /// meet null.
            /// </summary>
            public TokenParameter()
            {
                Token = string.Empty;
                Parameter = string.Empty;
                ExistsTemplate = string.Empty;
                NotExistsTemplate = string.Empty;
            }
        }
    }
}
