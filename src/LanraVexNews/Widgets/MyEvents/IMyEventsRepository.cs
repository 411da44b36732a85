/*
 * Loads and saves My Events settings by id. Its CacheKeyFor enum is separate from the content
 * blocks one.
 */
namespace EvriRen.Modules.LanraVexNews.Widgets.MyEvents
{
    public enum CacheKeyFor
    {
        CategoryList,
        ArticlesByCategory
    }

    public interface IMyEventsRepository
    {
        MyEventsSettings Get(int id);
        bool CreateOrUpdate(MyEventsSettings myEventsSettings);
    }
}
