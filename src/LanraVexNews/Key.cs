namespace EvriRen.Modules.LanraVexNews
{
    /// <summary>
    /// Keys the module reads by name: the query-string parameters of the article list paging
    /// (ArticleListPaging writes them), and the second hidden-strings table.
    /// </summary>
    public static class Key
    {
        public const string ModuleId = "modn4lidx";
        public const string Index = "articlepageidx";

        /// <summary>
        /// Stand-in for the module's second hidden-strings table: GetStringValue(table, id) hid
        /// the column names that NewsDataDB.GetArticlesListData reads. The table is not part of
        /// the source, so, like the stand-in of the other hidden-strings class, this decodes
        /// nothing and holds no text: every call answers an empty string.
        /// </summary>
        public static string GetStringValue(int table, int id)
        {
            return string.Empty;
        }
    }
}
