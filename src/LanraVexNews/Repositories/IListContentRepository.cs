/*
 * Contract for loading content without permission filtering, in three groups: articles, events,
 * and both together. Each group has one method returning PageContentListData, one returning the
 * article list and one returning a count. The count methods take their own _Count parameter types,
 * and the combined group reuses the event parameter types.
 */
using System.Collections.Generic;
using EvriRen.Modules.LanraVexNews.ListContent;

namespace EvriRen.Modules.LanraVexNews.Repositories
{
    public interface IListContentRepository
    {
        //*** ARTICLES
        PageContentListData GetArticlesNoPermissions(Params_GetArticles sqlParams);
        IList<Article> GetArticles_NoPermissions(Params_GetArticles sqlParams);
        int GetArticles_NoPermissions_Count(Params_GetArticles_Count  sqlParams);

        //*** EVENTS
        PageContentListData GetEventsNoPermissions(Params_GetEvents sqlParams);
        IList<Article> GetEvents_NoPermissions(Params_GetEvents sqlParams);
        int GetEvents_NoPermissions_Count(Params_GetEvents_Count  sqlParams);

        //*** ARTICLES & EVENTS
        PageContentListData GetAllNoPermissions(Params_GetEvents sqlParams);
        IList<Article> GetAll_NoPermissions(Params_GetEvents sqlParams);
        int GetAll_NoPermissions_Count(Params_GetEvents_Count sqlParams);
    }
}
