/*
 * Pairs an article's IDs, title, finished link and image; the constructor sets every value once,
 * and the private setters stop any other code from changing them afterwards.
 */
namespace EvriRen.Modules.LanraVexNews
{
    public sealed class ArticleLinkInfo
    {
        #region Constructors

        /// <summary>
        /// Stores the arguments without checks, so a null string passed in stays null.
        /// </summary>
        public ArticleLinkInfo(int articleID, int portalID, string title, string link, string articleImage)
        {
            ArticleID = articleID;
            PortalID = portalID;
            Title = title;
            Link = link;
            ArticleImage = articleImage;
        }

        #endregion

        #region Public Properties

        public int ArticleID
        {
            get;
            private set;
        }

        public int PortalID
        {
            get;
            private set;
        }

        public string Title
        {
            get;
            private set;
        }

        public string Link
        {
            get;
            private set;
        }

        public string ArticleImage
        {
            get;
            private set;
        }

        #endregion
    }

}
