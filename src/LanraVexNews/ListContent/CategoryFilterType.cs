/*
 * Category filter modes for lists, stored as 0 to 3.
 */
namespace EvriRen.Modules.LanraVexNews.ListContent
{
    public enum CategoryFilterType
    {
        AllCategories = 0,
        Selection = 1,
        Cascade = 2,
        WithCurrent = 3
    }
}
