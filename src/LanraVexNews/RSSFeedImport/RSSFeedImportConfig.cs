namespace EvriRen.Modules.LanraVexNews.RSSFeedImport
{
    /// <summary>
    /// Kinds of feed an import reads; a feed's RSSType holds the number of its kind as text.
    /// </summary>
    public class RSSFeedImportConfig
    {
        public enum RSSFeedTypes
        {
            Atom = 1,
            ICal = 2,
            JSON = 3,
            Vimeo = 4
        }
    }
}
