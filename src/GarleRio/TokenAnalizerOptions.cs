using System.Web;
using System.Web.UI;
using EvriRen.Modules.GarleRio.FrameworkHelpers;

namespace EvriRen.Modules.GarleRio
{
    /// <summary>
    /// Options for token replacement. SummaryLimit is the limit used for summary content.
    /// </summary>
    public class TokenAnalizerOptions : ITokenContentLimit
    {
        public int SummaryLimit { get; set; }
        public bool UserIDInLink { get; set; }
    }
}
