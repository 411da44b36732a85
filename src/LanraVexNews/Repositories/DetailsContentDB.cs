/*
 * A repository whose Get ignores the given query parameters and returns a newly built Article.
 */
namespace EvriRen.Modules.LanraVexNews.Repositories
{
    public class DetailsContentDB : IDetailsContentRepository
    {
        public Article Get(ListContent.Params_GetEvents sqlParams)
        {
            return new Article();
        }


    }
}
