/*
 * Extends IListPaging, so implementers also supply ItemsPerPage and NumberOfStartingArticle.
 */
namespace EvriRen.Modules.LanraVexNews.ListContent
{
    public interface IListContentPagination : IListPaging
    {
        bool                 IsPaginationEnabled         { get; set; }
        MainNewsPaginationType MainNewsPaginationType      { get; set; }
        int NumberOfPaginationLinks { get; set; }

    }
}
