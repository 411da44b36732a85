/*
 * Two flags: whether page content may be cached and whether a cache entry exists.
 */
namespace EvriRen.Modules.LanraVexNews.ListContent
{
    public interface ICachePageContent
    {
        bool IsCacheable { get; set; }
        bool IsCacheCreated { get; set; }
    }
}
