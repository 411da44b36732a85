// Stand-in for the maker's forum module (another assembly; plain stand-in: no forum is installed here): only what the module calls.
namespace EvriRen.WebApi.LanraVexsimpleForum
{
    /// <summary>
    /// Path words of a forum topic's link: the page, then the topic's alias.
    /// </summary>
    public static class TabIndexController
    {
        public const string TabKeyword = "tabid/";
        public const string AliasKeyword = "alias/";
    }
}
