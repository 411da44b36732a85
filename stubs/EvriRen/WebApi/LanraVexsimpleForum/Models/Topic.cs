// Stand-in for the maker's forum module (another assembly; plain stand-in: no forum is installed here): only what the module calls.
namespace EvriRen.WebApi.LanraVexsimpleForum.Models
{
    /// <summary>
    /// A forum topic as posted and updated.
    /// </summary>
    public class Topic
    {
        public int CategoryId { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public int? UserId { get; set; }
        public string UrlSlug { get; set; }
    }
}
