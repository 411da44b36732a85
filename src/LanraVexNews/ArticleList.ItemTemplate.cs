using DotNetNuke.Services.Exceptions;
using EvriRen.Modules.LanraVexNews.Tokens;
using EvriRen.Modules.LanraVexNews.Documents;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using System.Collections.Generic;
using System.Web;
using EvriRen.Modules.LanraVexNews.Categories;
using EvriRen.Modules.LanraVexNews.Common.View;

namespace EvriRen.Modules.LanraVexNews
{
    public sealed partial class ArticleList
    {
        // The files of this class read through these names the fields that the constructor
        // (ArticleList.cs) sets.
        private SettingsController.NewsModuleSettings NewsModuleSettings => _NewsModuleSettings;
        private SettingsController.NewsPortalSettings NewsSettings => _NewsSettings;
        private PortalSettings CurrentPortalSettings => _PortalSettings;
        private UserInfo CurrentUser => _UserInfo;
        private PermissionsController.Permissions UserPermissions => _UserPermissions;
        private RequestControlMeta moduleConfiguration => _RequestControlMeta;
        private UrlMeta CurrentUrlMeta => _UrlMeta;
        private HttpRequest Request => _Request;
        private int CurrentPortalId => _PortalId;
        private int CurrentUserId => _UserId;
        private string SelectedLanguage => _SelectedLang;
        private string NewsModuleRootPath => _NewsModuleRootPath;
        private string ControlResxFile => _ControlResxFile;
        private string SocialParameters => _SocialParams;
        private string DefaultShrinkStyle => _DefaultShrinkStyle;
        private bool UseFriendlyUrls => _UseFriendlyUrls;
        private bool GenerateImageAbsoluteUrl => _GenerateImageAbsoluteUrl;
        private CategoryLink CategoryLinkBuilder => _CategoryLink;
        private Dictionary<int, SharingInfo> SharingInfoDictionary => _sharingInfoDictionary;
        private int? TimeZoneInfoDifference => _TimeZoneInfoDifference;

        // Members that only one file reads; nothing sets those that keep their defaults.
        private int? _TimeZoneInfoDifference;
        private List<string> _TemplateTokens = new List<string>();
        private int _StartIndex;
        private int _EndIndex;
        private bool _TemplatePreview;
        private bool _IncludeAddThis;
        private bool _InitContactForm;
        private bool _InitAuthorFullInfo;
        private bool _InitGravityGallery;
        private bool _InitHtmlComments;
        private string _AddThisProfileId;
        private string imageResizeType = string.Empty;
        private bool UseTemplateCaching;

        /// <summary>
        /// Renders one article of the list: the item part of the template (the secondary-list part
        /// for a secondary list) filled by the article tokens, the image token and the gallery
        /// markers, and the article meta data.
        /// </summary>
        public string GetHTMLDisplayListBySettings(Article article, int index, UserInfo userInfo, string pageTitle, PortalSettings portalSettings, bool cacheTab)
        {
            var html = GetItemTemplate();
            if (string.IsNullOrEmpty(html))
                return string.Empty;

            _ArticleIDs.Add(article.ArticleID);
            if (!_sharingInfoDictionary.ContainsKey(article.PortalID))
                _sharingInfoDictionary.Add(article.PortalID, new SharingInfo(article.PortalID, _Request.ApplicationPath));
            var sharingInfo = _sharingInfoDictionary[article.PortalID];

            html = ArticleDetailsTokens.GenerateArticleHtml(portalSettings, _NewsSettings, _NewsSettings, html, article, article.RecurringID, _DestinationModuleId, _DestinationTabId, article.EventUserItemId, userInfo.UserID);
            Tokens.TokenReplace.ReplaceImageToken(_NewsModuleSettings, ref html, string.Empty, _DestinationModuleId, article.ArticleID, article.ArticleImage ?? string.Empty, _DefaultShrinkStyle, sharingInfo.HomeDirectory, sharingInfo.portalInfo.HomeDirectoryMapPath);
            fillGravityGallery(article, ref html, NewsViewMode.List);

            var articleLink = GarleRioLinkManager.CreateArticleLink(_UseFriendlyUrls, _PortalId, article.ArticleID.ToString(), article.RecurringID, article.Title, article.TitleLink, article.DetailType, article.DetailTypeData, _DestinationModuleId, _DestinationTabId, _SocialParams, string.Empty, null, article.PortalID);
            Tokens.TokenReplace.ReplaceArticleMetaDataAtribute(article, pageTitle, portalSettings, ref html, articleLink, _NewsSettings);
            return html;
        }

        /// <summary>
        /// The template without its secondary-list part, or for a secondary list only that part;
        /// the handlers mark it "[SecondaryListStart]...[SecondaryListEnd]" or
        /// "[SECONDARY_LIST_START]...[SECONDARY_LIST_END]".
        /// </summary>
        private string GetItemTemplate()
        {
            foreach (var markers in new[] { new[] { "[SecondaryListStart]", "[SecondaryListEnd]" }, new[] { "[SECONDARY_LIST_START]", "[SECONDARY_LIST_END]" } })
            {
                var start = _HtmlTemplate.IndexOf(markers[0]);
                var end = start == -1 ? -1 : _HtmlTemplate.IndexOf(markers[1], start);
                if (end > start)
                    return _IsSecondaryList
                        ? _HtmlTemplate.Substring(start + markers[0].Length, end - start - markers[0].Length)
                        : _HtmlTemplate.Remove(start, end + markers[1].Length - start);
            }
            return _IsSecondaryList ? string.Empty : _HtmlTemplate;
        }

        /// <summary>
        /// The links template as the DNN cache holds it under its file name (empty when it does
        /// not).
        /// </summary>
        private string GetCachedTemplate(string templateFile)
        {
            return DotNetNuke.Common.Utilities.DataCache.GetCache(templateFile) as string ?? string.Empty;
        }
    }
}
