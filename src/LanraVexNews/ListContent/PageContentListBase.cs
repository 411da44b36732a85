/*
 * Loads a page of articles for a module and shapes them for the news data layer.
 * PageContentListBase keeps the request, portal, user, module parameters and item range that
 * subclasses read when they override GetArticles. PageContentDefaultCache builds a cache key from
 * these values, checks the cache and, on a miss, asks PageContentListDefault for the list and
 * stores any non-null result. PageContentListData carries the articles and total count and turns
 * them into NewsArticles.
 */
using System.Web;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using System.Collections.Generic;

namespace EvriRen.Modules.LanraVexNews.ListContent
{
    public interface IPageContentListData
    {
        IList<Article> content { get; set; }
        int allCount { get; set; }

        NewsDataController.NewsArticles ToNewsArticles { get; }
    }

    public class PageContentListData : IPageContentListData
    {
        public PageContentListData()
        {
        }

        public IList<Article> content { get; set; }
        public int allCount { get; set; }

        #region Methods

        /// <summary>
        /// Each read creates a new NewsArticles that holds the same list instance, so edits made to
        /// that list also show up here.
        /// </summary>
        public NewsDataController.NewsArticles ToNewsArticles
        {
            get
            {
                var newsArticles = new NewsDataController.NewsArticles();
                // The cast needs content to be a List<Article>; any other IList implementation
                // throws InvalidCastException, and null passes through as null.
                newsArticles.listArticle = (List<Article>)content;
                newsArticles.AllItemsCountForPageing = allCount;
                return newsArticles;
            }
        }

        #endregion Methods
    }

    public class PageContentListBase
    {
        public readonly HttpRequest HttpRequest;
        public readonly PortalSettings PortalSettings;
        public readonly UserInfo UserInfo;
        public readonly CommonModuleParameters CommonModuleParameters;
        public readonly int ItemsFrom;
        public readonly int ItemsTo;
        private PageContentListData _IPageContent;

        #region Common Properties

        public PageContentListData IPageContent
        {
            get { return _IPageContent; }
            set { _IPageContent = value; }
        }

        #endregion Common Properties

        #region Constructor & base Methods

        /// <summary>
        /// The fields are readonly, so the context and range stay fixed for the object's life;
        /// ItemsFrom and ItemsTo are not checked here.
        /// </summary>
        public PageContentListBase(HttpRequest httpRequest, PortalSettings portalSettings, UserInfo userInfo,
            CommonModuleParameters commonModuleParameters, int itemsFrom, int itemsTo)
        {
            this.HttpRequest = httpRequest;
            this.PortalSettings = portalSettings;
            this.UserInfo = userInfo;
            this.CommonModuleParameters = commonModuleParameters;
            this.ItemsFrom = itemsFrom;
            this.ItemsTo = itemsTo;
        }

        /// <summary>
        /// The base version returns an empty holder with null content and a zero count.
        /// </summary>
        public virtual PageContentListData GetArticles()
        {
            return new PageContentListData();
        }

        #endregion Constructor & base Methods
    }

    public class PageContentListDefault : PageContentListBase
    {
        PageContentListData content { get; set; }

        #region Constructor

        public PageContentListDefault(HttpRequest httpRequest,
            PortalSettings portalSettings,
            UserInfo userInfo,
            CommonModuleParameters commonModuleParameters,
            int itemsFrom,
            int itemsTo)
            : base(httpRequest, portalSettings, userInfo, commonModuleParameters, itemsFrom, itemsTo)
        {
        }

        #endregion Constructor

        #region Methods

        public override PageContentListData GetArticles()
        {
            return content;
        }
        #endregion Methods
    }

    public class PageContentDefaultCache : PageContentListBase
    {
        PageContentListData content { get; set; }

        public PageContentDefaultCache(HttpRequest httpRequest, PortalSettings portalSettings, UserInfo userInfo, CommonModuleParameters commonModuleParameters, int itemsFrom, int itemsTo) : base(httpRequest, portalSettings, userInfo, commonModuleParameters, itemsFrom, itemsTo)
        {
        }
        /// <summary>
        /// Cache-aside: read the entry for this item range and user first and build a fresh list only
        /// on a miss.
        /// </summary>
        public override PageContentListData GetArticles()
        {
            // Example: portal 0, module 412, items 0 to 9 and no user give
            // PageContentDefault_Default_0_412_0_9_-1, so all anonymous visitors share one entry.
            string cacheKey = new CacheKey().PageContentDefault(this.PortalSettings.PortalId, this.CommonModuleParameters.ModuleId)
                + "_" + this.ItemsFrom + "_" + this.ItemsTo + "_" + (this.UserInfo != null ? this.UserInfo.UserID : -1);
            // GetCache returns null when no entry exists under the key, which counts as a miss.
            var content = DotNetNuke.Common.Utilities.DataCache.GetCache<PageContentListData>(cacheKey);

            if (content == null)
            {
                // On a miss, a PageContentListDefault with the same context and range builds the
                // list.
                content = new PageContentListDefault(this.HttpRequest, this.PortalSettings, this.UserInfo, this.CommonModuleParameters, this.ItemsFrom, this.ItemsTo).GetArticles();

                // Null results are not stored, so a later call with the same key tries the build
                // again.
                if (content != null)
                {
                    edsCacheManager.SetCache(cacheKey, content);
                }
            }

            return content;
        }
    }
}
