/*
 * Loads latest-articles settings by id and creates or updates them, returning a bool.
 */
namespace EvriRen.Modules.LanraVexNews.Widgets.LatestArticles
{
    public interface ILatestArticlesRepository
    {
        LatestArticlesSettings Get(int id);
        bool CreateOrUpdate(LatestArticlesSettings latestArticlesSettings);
    }
}
