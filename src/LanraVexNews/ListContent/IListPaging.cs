/*
 * Paging inputs for lists: the page size and the number of the starting article.
 */
namespace EvriRen.Modules.LanraVexNews.ListContent
{
    public interface IListPaging
    {
        int                     ItemsPerPage             { get; set; }
        int                     NumberOfStartingArticle  { get; set; }
    }
}
