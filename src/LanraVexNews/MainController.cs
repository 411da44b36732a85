namespace EvriRen.Modules.LanraVexNews
{
    /// <summary>
    /// Markers of the related-articles list template (ArticleList). The list code skips each start
    /// marker by its length (21 for the header and footer, 30 for the item, 28 for a token name),
    /// so those lengths are part of the markers.
    /// </summary>
    public static class MainController
    {
        public const string ArticleListHeaderStart = "{{RelatedListHeader}}";
        public const string ArticleListHeaderEnd = "{{/RelatedListHeader}}";
        public const string ArticleItemStart = "{{RelatedArticleItemTemplate}}";
        public const string ArticleItemEnd = "{{/RelatedArticleItemTemplate}}";
        public const string ArticleListFooterStart = "{{RelatedListFooter}}";
        public const string ArticleListFooterEnd = "{{/RelatedListFooter}}";
        public const string ArticleTokenListStart = "{{RelatedArticlesTokenList::";
    }
}
