/*
 * Holds the data needed to build a link to one article: its IDs, title, link, detail type and
 * image, and optionally the module and tab in which it opens. The class is marked serializable, so
 * any field added later must also be serializable. Every property has a public setter, so an
 * instance can be changed after it is built.
 */
namespace EvriRen.Modules.LanraVexNews
{
    /// <summary>
    /// Remember: is serializable
    /// </summary>
    [System.Serializable]
    public sealed class ArticleLinkData
    {
        /// <summary>
        /// This constructor does not set ModuleID_WhereToOpen or TabID_WhereToOpen, so both read 0
        /// until something assigns them.
        /// </summary>
        public ArticleLinkData(int articleID, int portalID, int? recurringID, string title, string titleLink, string detailType, string detailTypeData, string articleImage)
        {
            ArticleID = articleID;
            PortalID = portalID;
            RecurringID = recurringID;
            Title = title;
            TitleLink = titleLink;
            DetailType = detailType;
            DetailTypeData = detailTypeData;
            ArticleImage = articleImage;
        }

        /// <summary>
        /// Same as the shorter constructor, but it also records the module and tab where the link
        /// should open.
        /// </summary>
        public ArticleLinkData(int articleID, int portalID, int? recurringID, string title, string titleLink, string detailType, string detailTypeData, int moduleID_WhereToOpen, int tabID_WhereToOpen, string articleImage)
        {
            ArticleID = articleID;
            PortalID = portalID;
            RecurringID = recurringID;
            Title = title;
            TitleLink = titleLink;
            DetailType = detailType;
            DetailTypeData = detailTypeData;
            ModuleID_WhereToOpen = moduleID_WhereToOpen;
            TabID_WhereToOpen = tabID_WhereToOpen;
            ArticleImage = articleImage;
        }


        #region Public Properties

        public int ArticleID { get; set; }

        public int PortalID { get; set; }

        /// <summary>
        /// This is the only nullable ID here; null is kept as given.
        /// </summary>
        public int? RecurringID { get; set; }

        public string Title { get; set; }

        public string TitleLink { get; set; }

        public string DetailType { get; set; }

        public string DetailTypeData { get; set; }

        public int ModuleID_WhereToOpen { get; set; }  //link to an article

        public int TabID_WhereToOpen { get; set; }  //link to an article

        public string ArticleImage { get; set; }

        #endregion Public Properties
    }
}
