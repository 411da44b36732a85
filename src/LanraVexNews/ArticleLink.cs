/*
 * Plain mutable record implementing IArticleLink that carries what is needed to link to an
 * article: the article, portal, module and tab ids, an optional recurring id, the title and its
 * link, and the detail-type text. Each property reads and writes its own backing field with no
 * checks.
 */
namespace EvriRen.Modules.LanraVexNews
{
    public class ArticleLink : IArticleLink
    {
        private int _ArticleID;
        private int _PortalID;
        /// <summary>
        /// Nullable, unlike the other ids, so it can stay unset; the int ids default to 0 and the
        /// strings to null until assigned.
        /// </summary>
        private int? _RecurringID;
        private string _ArticleTitle;
        private string _TitleLink;
        private string _DetailType;
        private string _DetailTypeData;
        private int _LinkModuleId;
        private int _LinkTabId;

        public int ArticleId
        {
            get { return _ArticleID; }
            set { _ArticleID = value; }
        }
        public int PortalId
        {
            get { return _PortalID; }
            set { _PortalID = value; }
        }
        public int? RecurringId
        {
            get { return _RecurringID; }
            set { _RecurringID = value; }
        }
        public string Title
        {
            get { return _ArticleTitle; }
            set { _ArticleTitle = value; }
        }
        public string TitleLink
        {
            get { return _TitleLink; }
            set { _TitleLink = value; }
        }
        public string DetailType
        {
            get { return _DetailType; }
            set { _DetailType = value; }
        }
        public string DetailTypeData
        {
            get { return _DetailTypeData; }
            set { _DetailTypeData = value; }
        }
        public int LinkModuleId
        {
            get { return _LinkModuleId; }
            set { _LinkModuleId = value; }
        }
        public int LinkTabId
        {
            get { return _LinkTabId; }
            set { _LinkTabId = value; }
        }
    }
}
