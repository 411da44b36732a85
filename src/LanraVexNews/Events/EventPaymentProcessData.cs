/*
 * Plain data holder for one processing record of an event user item's payment: transaction id,
 * timestamp, messages and a status kept as text.
 */
using System;
using System.Web;

namespace EvriRen.Modules.LanraVexNews.Events
{
  public sealed class EventPaymentProcessData
  {
    public int Id { get; set; }
    public int EventUserItemID { get; set; }
    public string TransactionID { get; set; }
    public DateTime ProcessDateTime { get; set; }
    public string Message { get; set; }
    public string IPNMessage { get; set; }
    public string PaymentStatus { get; set; }
  } // END class EventPaymentProcessData
}
