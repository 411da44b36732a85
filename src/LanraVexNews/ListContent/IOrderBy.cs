/*
 * Sort settings for lists: an optional custom field id, a sort column and a direction, both as
 * strings.
 */
namespace EvriRen.Modules.LanraVexNews.ListContent
{
    public interface IOrderBy
    {
        int? OrderByCustomFieldId            { get; set; }
        string ArticlesOrderBy               { get; set; }
        string ArticlesOrderByDirection      { get; set; }
    }
}
