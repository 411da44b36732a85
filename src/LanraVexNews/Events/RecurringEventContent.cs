namespace EvriRen.Modules.LanraVexNews.Events {
    /// <summary>
    /// Localized text of one event occurrence, keyed by article, recurrence and LocaleCode.
    /// </summary>
    public sealed class RecurringEventContent {
        /// <summary>
        /// Article primary key.
        /// </summary>
        public int ArticleID { get; set; }
        
        /// <summary>
        /// Recurring event primary key.
        /// </summary>
        public int RecurringID { get; set; }

        /// <summary>
        /// Language code.
        /// </summary>
        public string LocaleCode { get; set; }

        /// <summary>
        /// Summary of content of event.
        /// </summary>
        public string Summary { get; set; }

        /// <summary>
        /// Content of event.
        /// </summary>
        public string Article { get; set; }

        /// <summary>
        /// All locale code separated by comma for that article.
        /// </summary>
        public string ListOfLocaleCode { get; set; }
    }
}
