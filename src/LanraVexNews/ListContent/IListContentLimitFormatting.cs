/*
 * Character limits for the title, subtitle, summary and article text in list output.
 */
namespace EvriRen.Modules.LanraVexNews.ListContent
{
    public interface IListContentLimitFormatting
    {
        int TitleCharactersLimit { get; set; }
        int SubtitleCharactersLimit { get; set; }
        int SummaryCharactersLimit { get; set; }
        int ArticleCharactersLimit { get; set; }
    }
}
