/*
 * Data holders for a payment on an event user item: amounts, invoice id, status and an XML
 * document, with a subclass that adds a transaction flag.
 */
using System;
using System.Web;
using System.Xml.Linq;

namespace EvriRen.Modules.LanraVexNews.Events
{
  public class EventPayment
  {
    public EventPayment()
    {
      // New payments start as Pending until a caller sets another status.
      PaymentStatus = payment_status.Pending;
    }

    public int EventUserItemID { get; set; }
    public Guid InvoiceGUID { get; set; }
    public decimal SubTotal { get; set; }
    public decimal Discount { get; set; }
    public decimal TaxValue { get; set; }
    public decimal EstimatedTotal { get; set; }
    public payment_status PaymentStatus { get; set; }
    public XDocument PaymentXML { get; set; }
  } // END class EventPayment

  public sealed class EventPaymentInfo : EventPayment
  {
    public bool TransactionExists { get; set; }
  } // END class EventPaymentInfo
}
