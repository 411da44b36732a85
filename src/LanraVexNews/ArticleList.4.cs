using DotNetNuke.Services.Exceptions;
using EvriRen.Modules.LanraVexNews.QueryStringParameters;
using EvriRen.Modules.LanraVexNews.Plugins;
using EvriRen.Modules.LanraVexNews.Data;
using EvriRen.Modules.LanraVexNews.Tokens;
using EvriRen.Modules.LanraVexNews.Documents;
using DotNetNuke.Entities.Portals;

namespace EvriRen.Modules.LanraVexNews
{
    public sealed partial class ArticleList
    {
    }
}
