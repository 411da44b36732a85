// Stand-in for the maker's forum module (another assembly; plain stand-in: no forum is installed here): only what the module calls.
namespace EvriRen.WebApi.LanraVexsimpleForum.Models
{
    /// <summary>
    /// Which comments of a topic to list, and in which order.
    /// </summary>
    public class CommentsFilter
    {
        public int TopicId { get; set; }
        public bool UsePagging { get; set; }
        public int StartingPosition { get; set; }
        public int PageSize { get; set; }
        public string OrderBy { get; set; }
        public NativeDnnCommentsOrderBy NativeDnnCommentsOrderBy { get; set; }
    }
}
