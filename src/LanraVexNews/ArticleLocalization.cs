/*
 * Holds one article's content and metadata for a single locale, such as its title, body, summary,
 * meta tags, main image text and detail type. The constructor gives most string properties an
 * empty string, so a new instance rarely returns null. CleanArticleData and TitleTag are the
 * exceptions and stay null until they are assigned. Every property is a plain backing-field
 * wrapper except ArticleDetailType, which is worked out from the DetailType string each time it is
 * read.
 */
namespace EvriRen.Modules.LanraVexNews
{
    public sealed class ArticleLocalization
    {
        /// <summary>
        /// ArticleId is left at 0 here. CleanArticleData and TitleTag are not set, so they read
        /// null while the other strings read empty.
        /// </summary>
        public ArticleLocalization()
        {
            LocaleCode = string.Empty;
            LocaleString = string.Empty;
            Title = string.Empty;
            SubTitle = string.Empty;
            Summary = string.Empty;
            Article = string.Empty;
            DetailType = string.Empty;
            DetailTypeData = string.Empty;
            TitleLink = string.Empty;
            MetaDecription = string.Empty;
            MetaKeywords = string.Empty;
            MainImageTitle = string.Empty;
            MainImageDescription = string.Empty;
            IsDeleted = false;
        }
        #region Public Properties

        public int ArticleId
        {
            get { return _ArticleId; }
            set { _ArticleId = value; }
        }
        private int _ArticleId;

        public string LocaleCode
        {
            get { return _LocaleCode; }
            set { _LocaleCode = value; }
        }
        private string _LocaleCode;

        public string LocaleString
        {
            get { return _LocaleString; }
            set { _LocaleString = value; }
        }
        private string _LocaleString;

        public string Title
        {
            get { return _Title; }
            set { _Title = value; }
        }
        private string _Title;

        public string SubTitle
        {
            get { return _SubTitle; }
            set { _SubTitle = value; }
        }
        private string _SubTitle;

        public string Summary
        {
            get { return _Summary; }
            set { _Summary = value; }
        }
        private string _Summary;

        public string Article
        {
            get { return _Article; }
            set { _Article = value; }
        }
        private string _Article;

        public string DetailType
        {
            get { return _DetailType; }
            set { _DetailType = value; }
        }
        private string _DetailType;


        public string DetailTypeData
        {
            get { return _DetailTypeData; }
            set { _DetailTypeData = value; }
        }
        private string _DetailTypeData;


        public string TitleLink
        {
            get { return _TitleLink; }
            set { _TitleLink = value; }
        }
        private string _TitleLink;


        public string MetaDecription
        {
            get { return _MetaDecription; }
            set { _MetaDecription = value; }
        }
        private string _MetaDecription;


        public string MetaKeywords
        {
            get { return _MetaKeywords; }
            set { _MetaKeywords = value; }
        }
        private string _MetaKeywords;


        public string MainImageTitle
        {
            get { return _MainImageTitle; }
            set { _MainImageTitle = value; }
        }
        private string _MainImageTitle;


        public string MainImageDescription
        {
            get { return _MainImageDescription; }
            set { _MainImageDescription = value; }
        }
        private string _MainImageDescription;

        /// <summary>
        /// This property is not set in the constructor, so unlike most strings here it starts as
        /// null.
        /// </summary>
        public string CleanArticleData
        {
            get { return _CleanArticleData; }
            set { _CleanArticleData = value; }
        }
        private string _CleanArticleData;


        public string TitleTag
        {
            get { return _TitleTag; }
            set { _TitleTag = value; }
        }
        private string _TitleTag;

        
        /// <summary>
        /// This is only a flag; nothing in this class reads it or removes data because of it.
        /// </summary>
        public bool IsDeleted
        {
            get { return _IsDeleted; }
            set { _IsDeleted = value; }
        }
        private bool _IsDeleted;


        /// <summary>
        /// Worked out from DetailType on every read and never stored, so a change to DetailType
        /// shows up here at once. The match is exact and case-sensitive: "Type_File" gives File,
        /// but "type_file" falls to the default.
        /// </summary>
        public ArticleDetailType ArticleDetailType
        {
        	get
        	{
        	    switch (this.DetailType)
        	    {
                    case "Type_Text":
                        return ArticleDetailType.Text;
                    case "Type_Page":
                        return ArticleDetailType.Page;
                    case "Type_File":
                        return ArticleDetailType.File;
                    case "Type_Link":
                        return ArticleDetailType.Link;
                    case "Type_None":
                        return ArticleDetailType.None;
                    // Any value not listed, including the empty string the constructor sets, maps
                    // to Page and not to None. For example, a new instance whose DetailType was
                    // never set reports Page.
                    default:
                        return ArticleDetailType.Page;
        	    }
        	}
        }

        #endregion Public Properties

    }
}
