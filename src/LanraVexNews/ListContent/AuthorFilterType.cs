/*
 * Author filter modes for lists, stored as 0 to 3.
 */
namespace EvriRen.Modules.LanraVexNews.ListContent
{
    public enum AuthorFilterType
    {
        AllAuthors = 0,
        Selection = 1,
        AuthorsSelection = 2,
        GroupsSelection = 3
    }
}
