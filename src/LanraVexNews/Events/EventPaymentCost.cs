/*
 * Plain data holder for a named cost with a decimal value and a byte position.
 */
using System.Web;

namespace EvriRen.Modules.LanraVexNews.Events
{
  public sealed class EventPaymentCost
  {
    public int Id { get; set; }
    public string Name { get; set; }
    public decimal Value { get; set; }
    public byte Position { get; set; }
  } // END class EventPaymentCost
}
