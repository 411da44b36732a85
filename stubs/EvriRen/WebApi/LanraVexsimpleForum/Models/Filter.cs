// Stand-in for the maker's forum module (another assembly; plain stand-in: no forum is installed here): only what the module calls.
namespace EvriRen.WebApi.LanraVexsimpleForum.Models
{
    /// <summary>
    /// Which topics to list: a category, an order and a page.
    /// </summary>
    public class Filter
    {
        public int CategoryId { get; set; }
        public string OrderBy { get; set; }
        public PaginationFilter PaginationFilter { get; set; }
    }
}
