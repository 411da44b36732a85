/*
 * Settings repository for content blocks, with a CacheKeyFor enum. MyEvents declares a same-named
 * enum, which is a separate type because it lives in another namespace.
 */
namespace EvriRen.Modules.LanraVexNews.Widgets.ContentBlocks
{
    public enum CacheKeyFor
    {
        CategoryList,
        ArticlesByCategory
    }

    public interface IContentBolcksRepository
    {
        ContentBlockSettings Get(int id);
        bool CreateOrUpdate(ContentBlockSettings contentBlockSettings);
    }
}
