/*
 * Selects articles, events or both for lists, stored as 0 to 2.
 */
namespace EvriRen.Modules.LanraVexNews.ListContent
{
    public enum ContentFilterType
    {
        AllContent  = 0,
        Articles    = 1,
        Events      = 2
    }
}
