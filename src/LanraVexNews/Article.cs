using System;
using System.Collections.Generic;
using EvriRen.Modules.LanraVexNews.Common.View;

namespace EvriRen.Modules.LanraVexNews
{
    /// <summary>
    /// The module's article entity, as its callers use it: the data readers fill it column by
    /// column, the handlers, tokens and links read it.
    /// </summary>
    [Serializable]
    public class Article
    {
        private Events.ArticleEventShortData _eventInfo;
        private bool _triedToFetchEventInfo;
        private bool _userCanSeeList;

        public Article()
        {
            // Text fields start empty rather than null, as in RelatedArticle.
            Categories = new List<Category>();
            Localizations = new List<Localization>();
            WorkflowArticleStateList = new List<Workflows.WorkflowStateViewMeta>();
            SubTitle = string.Empty;
            Summary = string.Empty;
            ArticleText = string.Empty;
            ArticleImage = string.Empty;
            AuthorAliasName = string.Empty;
            DetailType = string.Empty;
            DetailTypeData = string.Empty;
        }

        /// <summary>
        /// The locale code is the one the event data is read in (EventInfo).
        /// </summary>
        public Article(string localeCode)
            : this()
        {
            LocaleCode = localeCode;
        }

        public int ArticleID { get; set; }
        public int PortalID { get; set; }
        public int? UserID { get; set; }
        public int? RecurringID { get; set; }
        public int CategoryID { get; set; }
        public string Title { get; set; }
        public string SubTitle { get; set; }
        public string Summary { get; set; }
        public string ArticleText { get; set; }
        public string CleanArticleData { get; set; }
        public string ArticleImage { get; set; }
        public string ArticleImageFolder { get; set; }
        public bool ArticleImageSet { get; set; }
        public string DetailsArticleImage { get; set; }
        public string MainImageTitle { get; set; }
        public string MainImageDescription { get; set; }
        public bool ShowMainImage { get; set; }
        public bool ShowMainImageFront { get; set; }
        public DateTime DateAdded { get; set; }
        public DateTime LastModified { get; set; }
        public DateTime PublishDate { get; set; }
        public DateTime ExpireDate { get; set; }
        public bool Approved { get; set; }
        public bool Featured { get; set; }
        public bool Active { get; set; }
        public bool Published { get; set; }
        public int NumberOfViews { get; set; }
        public decimal? RatingValue { get; set; }
        public int RatingCount { get; set; }
        public int GoodVotesCount { get; set; }
        public int BadVotesCount { get; set; }
        public bool AllowComments { get; set; }
        public int? NumberOfComments { get; set; }
        public string CommentsTheme { get; set; }
        public string TitleLink { get; set; }
        public string TitleTag { get; set; }
        /// <summary>
        /// How the article's link opens: "Title" (details page), "PageName", "File", "URL" or
        /// "NOLINK" (see ArticleDetailType).
        /// </summary>
        public string DetailType { get; set; }
        public string DetailTypeData { get; set; }
        public string DetailTarget { get; set; }
        public string DetailMediaType { get; set; }
        public string DetailMediaData { get; set; }
        public string DetailsTemplate { get; set; }
        public string DetailsTheme { get; set; }
        public string DetailsDocumentsTemplate { get; set; }
        public string DetailsLinksTemplate { get; set; }
        public string DetailsRelatedArticlesTemplate { get; set; }
        public string GalleryPosition { get; set; }
        public string GalleryDisplayType { get; set; }
        public bool ShowGallery { get; set; }
        public int? ArticleGalleryID { get; set; }
        public string MetaDecription { get; set; }
        public string MetaKeywords { get; set; }
        public string OpenGraphMetaTags { get; set; }
        public string TwitterCardMetaTags { get; set; }
        public string StructuredDataJSON { get; set; }
        public string DisplayStyle { get; set; }
        public int? CFGroupeID { get; set; }
        public bool ArticleFromRSS { get; set; }
        public bool HasPermissions { get; set; }
        public bool HideDefaultLocale { get; set; }
        public string AuthorAliasName { get; set; }
        public string ContactEmail { get; set; }
        public int? SimpleForumTopicId { get; set; }
        public int? WorkflowId { get; set; }
        public int RevisionHistoryEntryID { get; set; }
        public string SettingFlags { get; set; }
        /// <summary>
        /// Total number of matches of the query that read this article (for paging).
        /// </summary>
        public int Count { get; set; }
        public bool UserCanApprove { get; set; }
        public bool UserCanPublish { get; set; }
        public bool UserCanEdit { get; set; }

        /// <summary>
        /// The locale the article was read in; event data (EventInfo) is read in it.
        /// </summary>
        public string LocaleCode { get; set; }
        // Further columns of the list rows (NewsDataDB.Rows).
        public string PermissionUserIDs { get; set; }
        public string EditDateStyleMode { get; set; }
        public bool AjaxData { get; set; }
        public bool AjaxMasonryRenderData { get; set; }
        public string AdditionalFields { get; set; }
        public string SocialMediaReferences { get; set; }
        public string VideoPlaylistType { get; set; }
        public string CustomPortalField { get; set; }

        /// <summary>
        /// True if the article is an event.
        /// </summary>
        public bool EventArticle { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public bool WhloeDay { get; set; }
        public bool ShowEndDate { get; set; }
        public int? EventUserItemId { get; set; }

        public List<Category> Categories { get; set; }
        public List<Localization> Localizations { get; set; }
        public List<Workflows.WorkflowStateViewMeta> WorkflowArticleStateList { get; set; }

        /// <summary>
        /// Event data of the article, read once on first use (in the locale given to the
        /// constructor) as RelatedArticle does; null if the article is not an event.
        /// </summary>
        public Events.ArticleEventShortData EventInfo
        {
            get
            {
                if (!_triedToFetchEventInfo && _eventInfo == null && EventArticle)
                {
                    _eventInfo = Events.EventsDataDB.GetArticleEventViewData(ArticleID, RecurringID, LocaleCode);
                    _triedToFetchEventInfo = true;
                    if (_eventInfo == null) EventArticle = false;
                }
                return _eventInfo;
            }
            set { _eventInfo = value; }
        }

        /// <summary>
        /// Maps the stored DetailType text to the enum, as ArticleLocalization does for its own
        /// values; an unknown or empty DetailType is treated as Page.
        /// </summary>
        public ArticleDetailType ArticleDetailType
        {
            get
            {
                switch (this.DetailType)
                {
                    case "Title":
                        return ArticleDetailType.Text;
                    case "PageName":
                        return ArticleDetailType.Page;
                    case "File":
                        return ArticleDetailType.File;
                    case "URL":
                        return ArticleDetailType.Link;
                    case "NOLINK":
                        return ArticleDetailType.None;
                    default:
                        return ArticleDetailType.Page;
                }
            }
        }

        /// <summary>
        /// Sets the occurrence of an event article and reads its event data (EventInfo) for it,
        /// in the given locale, or the constructor's when null.
        /// </summary>
        public void CheckEventArticle(int? recurringId, string localeCode)
        {
            RecurringID = recurringId;
            if (localeCode != null) LocaleCode = localeCode;
            _eventInfo = null;
            _triedToFetchEventInfo = false;
            var eventInfo = EventInfo;
        }

        /// <summary>
        /// The searchable text of the article: the given text and summary with HTML decoded and
        /// tags removed; a null part is left out.
        /// </summary>
        public string GetCleanArticleData(string articleText, string summary)
        {
            string text = string.IsNullOrEmpty(articleText) ? string.Empty : StringHelpers.DecodeAndCleanHtml(articleText);
            if (!string.IsNullOrEmpty(summary))
                text = (text + " " + StringHelpers.DecodeAndCleanHtml(summary)).Trim();
            return text;
        }

        /// <summary>
        /// Takes the list permission column as text: "1" means the user may see the article in
        /// lists.
        /// </summary>
        public void UserCanSeeList(string value)
        {
            _userCanSeeList = value == "1";
        }

        /// <summary>
        /// Takes the author column as text; it stands for the author name when the article has no
        /// alias name of its own.
        /// </summary>
        public void SetAuthor(string authorInfo)
        {
            if (string.IsNullOrEmpty(AuthorAliasName) && !string.IsNullOrEmpty(authorInfo))
                AuthorAliasName = authorInfo;
        }

        /// <summary>
        /// Cache key of one article as a module shows it in one locale; portal-scoped like the
        /// other "edsNews-{portal}-" keys, with the occurrence added for a recurring event.
        /// </summary>
        public static string CacheKey(int portalId, int moduleId, int articleId, string localeCode, int? recurringId = null)
        {
            return "edsNews-" + portalId + "-Article:" + moduleId + ":" + articleId + ":" + localeCode
                + (recurringId.HasValue ? ":" + recurringId.Value : string.Empty);
        }

        /// <summary>
        /// One category of an article, as the category list and the tokens show it.
        /// </summary>
        [Serializable]
        public class Category
        {
            public Category(int id, int portalId, string name, string url, string color, string htmlDescription, string image)
            {
                Id = id;
                PortalID = portalId;
                Name = name;
                URL = url;
                Color = color;
                HTMLDescription = htmlDescription;
                Image = image;
            }

            public int Id { get; set; }
            public int PortalID { get; set; }
            public string Name { get; set; }
            /// <summary>
            /// Empty for the category listing; else a tab id or an address (CategoryLink).
            /// </summary>
            public string URL { get; set; }
            public string Color { get; set; }
            public string HTMLDescription { get; set; }
            /// <summary>
            /// Image file, relative to the home directory of the category's portal.
            /// </summary>
            public string Image { get; set; }

            /// <summary>
            /// The link parameters that carry this category into an article link: its id and its
            /// name, with the portal's SEO characters replaced, made fit for a URL.
            /// </summary>
            public string GetURLParameters(Dictionary<string, string> diReplaceCharacters)
            {
                return "&Cat=" + Id + "&CategoryName=" + StringHelpers.CleanNameForURLQuery(StringHelpers.ReplaceCharacters(Name, diReplaceCharacters));
            }

            /// <summary>
            /// Replaces the first token that starts with tokenStart (up to the closing
            /// EndTokenWithNumber) with the address of the category image; with no image the token
            /// is removed. The portal's home directory comes from diPortalSharing, which is filled
            /// for a portal not yet in it.
            /// </summary>
            public void ImageTokenReplace(ref string html, string tokenStart, int moduleId, Dictionary<int, SharingInfo> diPortalSharing, string applicationPath)
            {
                int start = html.IndexOf(tokenStart);
                if (start == -1)
                    return;
                int end = html.IndexOf(StringHelpers.EndTokenWithNumber, start);
                if (end == -1)
                    return;
                string token = html.Substring(start, end + StringHelpers.EndTokenWithNumber.Length - start);

                string imageUrl = string.Empty;
                if (!string.IsNullOrEmpty(Image))
                {
                    if (Image.StartsWith("/") || Image.Contains("://"))
                    {
                        imageUrl = Image;
                    }
                    else
                    {
                        SharingInfo sharingInfo;
                        if (!diPortalSharing.TryGetValue(PortalID, out sharingInfo))
                        {
                            sharingInfo = new SharingInfo(PortalID, applicationPath);
                            diPortalSharing.Add(PortalID, sharingInfo);
                        }
                        imageUrl = sharingInfo.HomeDirectory + Image;
                    }
                }
                html = html.Replace(token, imageUrl);
            }
        }

        /// <summary>
        /// One locale the article is translated to, and the user who holds that translation.
        /// </summary>
        [Serializable]
        public class Localization
        {
            public Localization(string localeCode, string userId)
            {
                LocaleCode = localeCode;
                UserID = userId;
            }

            public string LocaleCode { get; set; }
            public string UserID { get; set; }
        }
    }
}
