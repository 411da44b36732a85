/*
 * Carries a tax lookup result: a validity flag, a message, whether tax exists and its value.
 */
using System.Web;

namespace EvriRen.Modules.LanraVexNews.Events
{
  public sealed class TaxInfo
  {
    public TaxInfo()
    {
      IsValid = true;
    }

    public bool IsValid { get; set; }
    public string Message { get; set; }
    public bool TaxExists { get; set; }
    public decimal TaxValue { get; set; }
  } // END class TaxInfo
}
