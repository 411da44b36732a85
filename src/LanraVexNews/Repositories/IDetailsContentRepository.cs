/*
 * Loads a single Article from Params_GetEvents query parameters.
 */
using EvriRen.Modules.LanraVexNews.ListContent;

namespace EvriRen.Modules.LanraVexNews.Repositories
{
    public interface IDetailsContentRepository
    {
        Article Get(Params_GetEvents sqlParams);
    }
}
