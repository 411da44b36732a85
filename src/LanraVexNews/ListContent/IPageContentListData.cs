/*
 * Pairs a list of articles with an integer count named allCount.
 */
using System.Collections.Generic;

namespace EvriRen.Modules.LanraVexNews.ListContent
{
    public interface IPageContentListData
    {
        IList<Article> content { get; set; }
        int allCount { get; set; }
    }
}
