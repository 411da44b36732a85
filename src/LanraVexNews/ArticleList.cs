/*
 * Sets up the per-request state for the ArticleList article renderer and caches event registration
 * lookups. Every constructor overload funnels into the full constructor, which fills in defaults.
 * It copies the request, portal, user, settings and permission inputs into fields, resolves
 * localized status labels and works out the tab and module that article links target. It builds a
 * category-link helper and pre-parses the HTML template into token expressions once, so rendering
 * can reuse them. GetEventUserShortInfo memoizes database lookups per user, article, recurrence
 * and item, for the lifetime of the instance.
 */
namespace EvriRen.Modules.LanraVexNews
{
	using DotNetNuke.Entities.Host;
	using DotNetNuke.Entities.Portals;
	using DotNetNuke.Entities.Users;
	using DotNetNuke.Security.Roles;
	using DotNetNuke.Services.Localization;
	using EvriRen.Modules.LanraVexNews.Authors;
	using EvriRen.Modules.LanraVexNews.Categories;
	using EvriRen.Modules.LanraVexNews.Comments;
	using EvriRen.Modules.LanraVexNews.Common.View;
	using EvriRen.Modules.LanraVexNews.Documents;
	using EvriRen.Modules.LanraVexNews.Events;
	using EvriRen.Modules.LanraVexNews.Tokens;
	using EvriRen.Modules.LanraVexNews.Workflows;
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Linq;
	using System.Text;
	using System.Web;

	public sealed partial class ArticleList
	{
		/// <summary>
		/// Comes from the caller when one is supplied, otherwise from the module settings'
		/// TokenAnalizerOptions().
		/// </summary>
		private readonly TokenAnalizerOptions _TokenAnalizerOptions;
		private readonly UrlMeta _UrlMeta;
		private readonly RequestControlMeta _RequestControlMeta;
		private readonly CultureInfo _CultureInfo;
		/// <summary>
		/// Built from the template only after query string expressions in it have been replaced.
		/// </summary>
		private TokenExpressions _TokenExpressions;
		/// <summary>
		/// Memo for GetEventUserShortInfo, keyed by a composite string of registered user, article,
		/// recurrence and event item ids.
		/// </summary>
		private Dictionary<string, EventUserShortInfo> _eventUserDictionary = new Dictionary<string, EventUserShortInfo>();
		private Dictionary<int, SharingInfo> _sharingInfoDictionary = new Dictionary<int, SharingInfo>();

		#region Dependencies

		/// <summary>
		/// Passes null token options, so the full constructor falls back to the module settings;
		/// image absolute URLs and Facebook data are both off.
		/// </summary>
		public ArticleList(
			HttpRequest request,
			PortalSettings portalSettings,
			UserInfo userInfo,
			SettingsController.NewsPortalSettings newsPortalSettings,
			SettingsController.NewsModuleSettings newsModuleSettings,
			PermissionsController.Permissions userPermissions,
			UrlMeta urlMeta,
			RequestControlMeta requestControlMeta,
			string contentFilterQueryString,
			string newsModuleRootPath,
			int NumberOfListArticles,
			string SelectedLang,
			string SocialParams,
			string controlResxFile,
			string eventRegistrationResxFile,
			string mainControlResxFile,
			string commentsResxFile,
			bool isSecondaryList,
			string htmlTemplate)
			: this(
				request,
				portalSettings,
				userInfo,
				newsPortalSettings,
				newsModuleSettings,
				userPermissions,
				urlMeta,
				requestControlMeta,
				null,
				contentFilterQueryString,
				newsModuleRootPath,
				NumberOfListArticles,
				SelectedLang,
				SocialParams,
				controlResxFile,
				eventRegistrationResxFile,
				mainControlResxFile,
				commentsResxFile,
				isSecondaryList,
				htmlTemplate,
				false,
				false)
		{}

		/// <summary>
		/// Like the simplest overload, but the caller chooses whether image URLs are generated as
		/// absolute URLs.
		/// </summary>
		public ArticleList(
			HttpRequest request,
			PortalSettings portalSettings,
			UserInfo userInfo,
			SettingsController.NewsPortalSettings newsPortalSettings,
			SettingsController.NewsModuleSettings newsModuleSettings,
			PermissionsController.Permissions userPermissions,
			UrlMeta urlMeta,
			RequestControlMeta requestControlMeta,
			string contentFilterQueryString,
			string newsModuleRootPath,
			int NumberOfListArticles,
			string SelectedLang,
			string SocialParams,
			string controlResxFile,
			string eventRegistrationResxFile,
			string mainControlResxFile,
			string commentsResxFile,
			bool isSecondaryList,
			string htmlTemplate,
			bool generateImageAbsoluteUrl)
			: this(
				request,
				portalSettings,
				userInfo,
				newsPortalSettings,
				newsModuleSettings,
				userPermissions,
				urlMeta,
				requestControlMeta,
				null,
				contentFilterQueryString,
				newsModuleRootPath,
				NumberOfListArticles,
				SelectedLang,
				SocialParams,
				controlResxFile,
				eventRegistrationResxFile,
				mainControlResxFile,
				commentsResxFile,
				isSecondaryList,
				htmlTemplate,
				generateImageAbsoluteUrl,
				false)
		{}

		/// <summary>
		/// The caller supplies the token analyzer options; absolute image URLs and Facebook data
		/// stay off.
		/// </summary>
		public ArticleList(
			HttpRequest request,
			PortalSettings portalSettings,
			UserInfo userInfo,
			SettingsController.NewsPortalSettings newsPortalSettings,
			SettingsController.NewsModuleSettings newsModuleSettings,
			PermissionsController.Permissions userPermissions,
			UrlMeta urlMeta,
			RequestControlMeta requestControlMeta,
			TokenAnalizerOptions tokenAnalizerOptions,
			string contentFilterQueryString,
			string newsModuleRootPath,
			int NumberOfListArticles,
			string SelectedLang,
			string SocialParams,
			string controlResxFile,
			string eventRegistrationResxFile,
			string mainControlResxFile,
			string commentsResxFile,
			bool isSecondaryList,
			string htmlTemplate)
			: this(
				request,
				portalSettings,
				userInfo,
				newsPortalSettings,
				newsModuleSettings,
				userPermissions,
				urlMeta,
				requestControlMeta,
				tokenAnalizerOptions,
				contentFilterQueryString,
				newsModuleRootPath,
				NumberOfListArticles,
				SelectedLang,
				SocialParams,
				controlResxFile,
				eventRegistrationResxFile,
				mainControlResxFile,
				commentsResxFile,
				isSecondaryList,
				htmlTemplate,
				false,
				false)
		{}

		/// <summary>
		/// Full constructor that every overload chains to. The order matters: the portal id must be
		/// set before the SEO characters are fetched, and the template must have its query string
		/// expressions replaced before it is tokenized.
		/// </summary>
		public ArticleList(
			HttpRequest request,
			PortalSettings portalSettings,
			UserInfo userInfo,
			SettingsController.NewsPortalSettings newsPortalSettings,
			SettingsController.NewsModuleSettings newsModuleSettings,
			PermissionsController.Permissions userPermissions,
			UrlMeta urlMeta,
			RequestControlMeta requestControlMeta,
			TokenAnalizerOptions tokenAnalizerOptions,
			string contentFilterQueryString,
			string newsModuleRootPath,
			int NumberOfListArticles,
			string SelectedLang,
			string SocialParams,
			string controlResxFile,
			string eventRegistrationResxFile,
			string mainControlResxFile,
			string commentsResxFile,
			bool isSecondaryList,
			string htmlTemplate,
			bool generateImageAbsoluteUrl,
			bool renderFacebookData)
		{
			_UrlMeta = urlMeta;
			_RequestControlMeta = requestControlMeta;

			if (tokenAnalizerOptions == null)
				_TokenAnalizerOptions = newsModuleSettings.TokenAnalizerOptions();
			else
				_TokenAnalizerOptions = tokenAnalizerOptions;

			_PortalSettings = portalSettings;
			_UserInfo = userInfo;
			_Request = request;
			// portalSettings and userInfo are dereferenced here, so both must be non-null.
			_PortalId = portalSettings.PortalId;
			_UserId = userInfo.UserID;
			_NewsModuleSettings = newsModuleSettings;
			_NewsSettings = newsPortalSettings;
			_UserPermissions = userPermissions;
			_SocialParams = SocialParams;
			// The host-wide friendly URL setting is read once and reused for every link built by
			// this instance, including the CategoryLink below.
			_UseFriendlyUrls = Host.UseFriendlyUrls;

			_ControlResxFile = controlResxFile;
			_EventRegistrationResxFile = eventRegistrationResxFile;
			_MainControlResxFile = mainControlResxFile;
			_CommentsResxFile = commentsResxFile;

			// The status labels are localized once from the control resource file, rather than for
			// each article.
			_Pending = Localization.GetString("pending.Text", _ControlResxFile);
			_Active = Localization.GetString("active.Text", _ControlResxFile);
			_Deactivated = Localization.GetString("deactivated.Text", _ControlResxFile);
			_Published = Localization.GetString("published.Text", _ControlResxFile);

			// A null or empty language becomes string.Empty, so _SelectedLang is never null.
			if (String.IsNullOrEmpty(SelectedLang))
				_SelectedLang = string.Empty;
			else
				_SelectedLang = SelectedLang;

			// The inline centering style applies only when ShrinkThumb is set; otherwise the field
			// keeps its empty default.
			if (_NewsModuleSettings.ShrinkThumb)
				_DefaultShrinkStyle = "style=\"vertical-align: middle; margin: auto;\"";

			if (_NewsModuleSettings.ShrinkMain)
				_MainShrinkStyle = "style=\"vertical-align: middle; margin: auto;\"";

			_ContentFilterQueryString = contentFilterQueryString;
			_IsSecondaryList = isSecondaryList;

			_HtmlTemplate = htmlTemplate;

			_NewsModuleRootPath = newsModuleRootPath;

			// Fetched per portal and passed on to CategoryLink, so it depends on _PortalId having
			// been assigned above.
			_SEOReplaceCharacters = edsCacheManager.GetSEOReplaceCharacters(_PortalId);

			_NumberOfListArticles = NumberOfListArticles;

			_GenerateImageAbsoluteUrl = generateImageAbsoluteUrl;

			_RenderFacebookData = renderFacebookData;

			// Only the ArticleDetails and Catalog control types honour OpenInTab; every other type
			// links back to the news module's own tab and module.
			if (_RequestControlMeta.NewsControlType == NewsControlType.ArticleDetails || _RequestControlMeta.NewsControlType == NewsControlType.Catalog)
			{
				// OpenInTab is expected as "<tabId>x<moduleId>", so "57x412" gives tab 57 and
				// module 412. With no "x", or a side that is not an integer such as "57x", the
				// fallback below overwrites both ids, including any value TryParse had already
				// written. The || short-circuits, so IndexOf runs only after Contains has found
				// the "x".
				if (!_NewsModuleSettings.OpenInTab.Contains("x") || !Int32.TryParse(_NewsModuleSettings.OpenInTab.Substring(0, _NewsModuleSettings.OpenInTab.IndexOf("x")), out _DestinationTabId) || !Int32.TryParse(_NewsModuleSettings.OpenInTab.Substring(_NewsModuleSettings.OpenInTab.IndexOf("x") + 1), out _DestinationModuleId))
				{
					_DestinationTabId = urlMeta.NewsModuleTabId;
					_DestinationModuleId = urlMeta.NewsModuleId;
				}
			}
			else
			{
				_DestinationTabId = urlMeta.NewsModuleTabId;
				_DestinationModuleId = urlMeta.NewsModuleId;
			}

			// Category links use the news module's own tab and module id, not the OpenInTab
			// destination.
			_CategoryLink = new CategoryLink(
				_PortalSettings,
				_NewsModuleSettings,
				_UrlMeta.NewsModuleId,
				_UrlMeta.NewsModuleTabId,
				_UseFriendlyUrls,
				SocialParams,
				contentFilterQueryString,
				_SEOReplaceCharacters);

			// Gallery integration turns on only when the display data is "desc", integration is
			// enabled and CheckForGallery finds a gallery for this portal; otherwise the flag
			// stays false.
			if (_NewsModuleSettings.GalleryDisplayData == "desc" && _NewsModuleSettings.EnableGalleryIntegration && GalleryDataAccess.CheckForGallery(_PortalId))
				_UseExorecGallery = true;

			// Query string expressions in the template are resolved from the current request
			// first, so tokenization works on the substituted text.
			_HtmlTemplate = TokenReplace.QueryStringExpressionReplacer(_HtmlTemplate, _Request.QueryString);

			// The template is split into token expressions once, using the configured begin and
			// end markers.
			_TokenExpressions = new TokenExpressions(_HtmlTemplate, Injections.TemplateTokenBegin, Injections.TemplateTokenEnd);

			// _CultureInfo is assigned only when payments are enabled, so it stays null otherwise
			// and code that formats prices must allow for that.
			if (_NewsSettings.PaymentEnabled)
				_CultureInfo = StringHelpers.GetCultureInfo(_NewsSettings.PaymentCurrency);
		}

		#endregion

		#region Private Members
		private readonly CategoryLink _CategoryLink;
		private readonly PortalSettings _PortalSettings;
		private readonly UserInfo _UserInfo;
		private readonly HttpRequest _Request;
		private readonly SettingsController.NewsModuleSettings _NewsModuleSettings;
		private readonly SettingsController.NewsPortalSettings _NewsSettings;
		private readonly PermissionsController.Permissions _UserPermissions;
		private readonly int _PortalId;
		private readonly int _UserId;
		/// <summary>
		/// Together with _DestinationModuleId, the tab that article links point to, as resolved
		/// from OpenInTab or the URL meta in the constructor.
		/// </summary>
		private readonly int _DestinationTabId;
		private readonly int _DestinationModuleId;
		private readonly bool _UseFriendlyUrls;
		private readonly string _ControlResxFile;
		private readonly string _EventRegistrationResxFile;
		private readonly string _MainControlResxFile;
		private readonly string _CommentsResxFile;
		private readonly string _Pending;
		private readonly string _Active;
		private readonly string _Deactivated;
		private readonly string _Published;
		private readonly string _SocialParams;
		/// <summary>
		/// Holds the centering style attribute when thumbnail shrinking is enabled, and an empty
		/// string otherwise.
		/// </summary>
		private string _DefaultShrinkStyle = string.Empty;
		private readonly string _MainShrinkStyle = string.Empty;
		private readonly string _SelectedLang;
		private readonly string _NewsModuleRootPath;
		private readonly string _ContentFilterQueryString;
		private readonly Dictionary<string, string> _SEOReplaceCharacters;
		private readonly int _NumberOfListArticles;
		private readonly int _ArticlesOffset;
		private readonly int? _CurrentArticleId;
		private readonly bool _IsSecondaryList;
		private readonly bool _GenerateImageAbsoluteUrl;
		private readonly bool _RenderFacebookData;
		private List<int> _ArticleIDs = new List<int>();
		private bool _UseExorecGallery;
		private List<string> _ImageExtensions = new List<string>();
		private int _OnlyShowImgsElseTake;
		private int _UseVSsArticleFieldsNumber;
		private int _UseVSiArticleFieldsNumber;
		public readonly string _HtmlTemplate;
		private bool _RenderSocial;
		private bool _RenderCategories;
		private bool _RenderTags;
		private bool _getImgPT;
		private bool _getNoImgPT;
		private string _MetaOGImage;

		#endregion

		/// <summary>
		/// Returns the current viewer's registration details for an event article, or null for an
		/// anonymous viewer (_UserId -1), without caching in that case. The key joins the ids with
		/// underscores. For user 5, article 12, recurrence 3 and no event item, the key is
		/// "_5_12_3__", because a null item id concatenates as empty. Whatever the database
		/// returns, null included, is stored, so a repeat call with the same key makes no further
		/// query.
		/// </summary>
		private EventUserShortInfo GetEventUserShortInfo(int eventRegedUserID, Article c)
		{
			// The leading, trailing and separating underscores keep the parts apart, so user 1
			// with article 23 and user 12 with article 3 give different keys.
			var key = "_" + eventRegedUserID + "_" + c.ArticleID + "_" + c.RecurringID + "_" + c.EventUserItemId + "_";

			if (_eventUserDictionary.ContainsKey(key))
				return _eventUserDictionary[key];

			// The check uses the current user's id, not eventRegedUserID, so an anonymous viewer
			// gets null even when a registered user id is passed.
			if (_UserId != -1)
			{
				// A specific event item id takes precedence; without one, the lookup falls back to
				// the article and recurrence ids.
				if (c.EventUserItemId != null)
					_eventUserDictionary[key] = EventsDataDB.GetEventUserShortInfo(eventRegedUserID, (int)c.EventUserItemId);
				else
					_eventUserDictionary[key] = EventsDataDB.GetEventUserShortInfo(eventRegedUserID, c.ArticleID, c.RecurringID);
			}
			else
				return null;

			return _eventUserDictionary[key];
		}
	}
}
