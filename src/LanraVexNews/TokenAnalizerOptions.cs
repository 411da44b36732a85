/*
 * Options object holding a summary limit and a flag for putting the user ID into links.
 */
using System.Web;
using System.Web.UI;
using EvriRen.Modules.LanraVexNews.FrameworkHelpers;

namespace EvriRen.Modules.LanraVexNews
{
    public class TokenAnalizerOptions : ITokenContentLimit
    {
        public int SummaryLimit { get; set; }
        public bool UserIDInLink { get; set; }
    }
}
