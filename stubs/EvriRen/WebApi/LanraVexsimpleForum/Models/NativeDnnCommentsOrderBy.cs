// Stand-in for the maker's forum module (another assembly; plain stand-in: no forum is installed here): only what the module calls.
namespace EvriRen.WebApi.LanraVexsimpleForum.Models
{
    public enum NativeDnnCommentsOrderBy
    {
    }
}
