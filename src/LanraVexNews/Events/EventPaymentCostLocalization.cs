/*
 * Plain data holder that pairs a cost id with its name for one locale code.
 */
using System.Web;

namespace EvriRen.Modules.LanraVexNews.Events
{
  public sealed class EventPaymentCostLocalization
  {
    public int CostId { get; set; }
    public string LocaleCode { get; set; }
    public string Name { get; set; }
  } // END class EventPaymentCostLocalization
}
