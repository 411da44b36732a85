// ReSharper disable once CheckNamespace
namespace EvriRen.Modules.LanraVexNews.DetailsContent
{
    /// <summary>
    /// Base class for displaying details.
    /// </summary>
    public class PageDetailsContentBase
    {
        /// <summary>
        /// HttpRequest for parameters from query string and headers
        /// </summary>
        public readonly System.Web.HttpRequest HttpRequest;
        
        /// <summary>
        /// DotNetNuke PortalSettings for any current portal
        /// </summary>
        public readonly DotNetNuke.Entities.Portals.PortalSettings PortalSettings;

        /// <summary>
        /// DotNetNuke UserInfo for current user
        /// </summary>
        public readonly DotNetNuke.Entities.Users.UserInfo UserInfo;
        
        /// <summary>
        /// Common parameters for items query
        /// </summary>
        public readonly ListContent.CommonModuleParameters CommonModuleParameters;

        /// <summary>
        /// Number of first item, first item has number 1
        /// </summary>
        public readonly int ItemsFrom;

        /// <summary>
        /// Number of last item
        /// </summary>
        public readonly int ItemsTo;

        /// <summary>
        /// Holds the list that a subclass builds for this detail page; it stays null until
        /// something sets it, since the constructor never does.
        /// </summary>
        private ListContent.PageContentListData _pageContent;

        /// <summary>
        /// Plain get and set over the field, with no copy, so callers share the same list instance.
        /// </summary>
        public ListContent.PageContentListData IPageContent
        {
            get { return _pageContent; }
            set { _pageContent = value; }
        }

        /// <summary>
        /// Class constructor, fills readonly properties
        /// </summary>
        /// <param name="httpRequest">HttpRequest for parameters from query string and headers</param>
        /// <param name="portalSettings">DotNetNuke PortalSettings for any current portal</param>
        /// <param name="userInfo">DotNetNuke UserInfo for current user</param>
        /// <param name="commonModuleParameters">Common parameters for items query</param>
        /// <param name="itemsFrom">Number of first item, first item has number 1</param>
        /// <param name="itemsTo">Number of last item</param>
        public PageDetailsContentBase(System.Web.HttpRequest httpRequest, DotNetNuke.Entities.Portals.PortalSettings portalSettings, DotNetNuke.Entities.Users.UserInfo userInfo, ListContent.CommonModuleParameters commonModuleParameters, int itemsFrom, int itemsTo)
        {
            // Stores the request and portal context once so that overriding GetArticles can read
            // the query string, portal and user without taking them as arguments.
            this.HttpRequest = httpRequest;
            this.PortalSettings = portalSettings;
            this.UserInfo = userInfo;
            this.CommonModuleParameters = commonModuleParameters;

            // Range bounds are kept as given, with 1 as the first item; the constructor does not
            // check that ItemsFrom is at most ItemsTo.
            this.ItemsFrom = itemsFrom;
            this.ItemsTo = itemsTo;
        }

        /// <summary>
        /// The virtual method that can be overriden for each content type (it returns by default empty list)
        /// </summary>
        /// <returns>Content list with displayed articles</returns>
        public virtual ListContent.PageContentListData GetArticles()
        {
            // Returns a new empty list on every call, so a content type that does not override
            // this shows nothing rather than failing.
            return new ListContent.PageContentListData();
        }
    }
}
