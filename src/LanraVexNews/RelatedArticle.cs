using System;
using System.Collections.Generic;
using DotNetNuke.Entities.Users;

namespace EvriRen.Modules.LanraVexNews
{
    /// <summary>
    /// Contains base data about related article
    /// </summary>
    [Serializable]
    public sealed class RelatedArticle
    {
        private Events.ArticleEventShortData _relatedEventArticle;
        private bool _triedToFetchedFromDB;

        public System.Collections.Generic.List<Article.Category> Categories;
        public int ArticleID { get; set; } 
        public int PortalID { get; set; }
        public int? UserID { get; set; }
        public string Title { get; set; }
        public string SubTitle { get; set; }
        public string Summary { get; set; }
        public string Article { get; set; }
        public string ArticleImage { get; set; }
        public DateTime PublishDate { get; set; }
        public string TitleLink { get; set; }
        /// <summary>
        /// Author name
        /// </summary>
        public string AuthorAliasName { get; set; }
        public string DetailType { get; set; }
        public string DetailTypeData { get; set; }
        public string WhereToOpenLink { get; set; }
        public int? CFGroupeID { get; set; }
        /// <summary>
        /// True, if article is an event
        /// </summary>
        public bool EventArticle { get; set; }
        /// <summary>
        /// If ArticleID is event then this property indicate RecurringID.
        /// </summary>
        public int? RecurringID { get; set; }
        /// <summary>
        /// Contains event data for article. Null if article is not an event.
        /// </summary>
        public Events.ArticleEventShortData EventInfo
        {
            get
            {
                // The lookup runs at most once per object, so a missing event does not cause a
                // database call on every read.
                if (!_triedToFetchedFromDB)
                {
                    //for the purpose to not slow down data fetching we will fetch event info only if it's necessary
                    if (this._relatedEventArticle == null)
                    {
                        // Uses LocaleCode, so that value must be set before EventInfo is first
                        // read.
                        this._relatedEventArticle = Events.EventsDataDB.GetArticleEventViewData(ArticleID, RecurringID, LocaleCode);
                        _triedToFetchedFromDB = true;
                        // When no event data is found, EventArticle is set back to false so that
                        // the two values agree.
                        if (_relatedEventArticle == null) EventArticle = false;
                    }
                }
                return _relatedEventArticle;
            }
            // A value set here is returned as is, without any lookup, as long as no lookup has
            // happened yet. After a lookup that found nothing, the stored value is returned.
            set { _relatedEventArticle = value; }
        }
        /// <summary>
        /// Current module locale code
        /// </summary>
        public string LocaleCode { get; set; }
        /// <summary>
        /// Passes to the parameterless constructor first, so the string defaults and Categories are
        /// set before LocaleCode.
        /// </summary>
        public RelatedArticle(string localeCode = null)
            : this()
        {
            LocaleCode = localeCode;
        }
        public RelatedArticle()
        {
            // String fields start empty rather than null. Title and TitleLink are left null.
            Categories = new List<Article.Category>();
            SubTitle = String.Empty;
            Summary = String.Empty;
            Article = String.Empty;
            ArticleImage = String.Empty;
            AuthorAliasName = String.Empty;
            DetailType = String.Empty;
            DetailTypeData = String.Empty;
            WhereToOpenLink = String.Empty;
           
        }
    }
}
