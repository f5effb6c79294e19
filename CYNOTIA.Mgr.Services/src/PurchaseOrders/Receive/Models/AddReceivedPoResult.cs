using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Services.PurchaseOrders.Receive.Models;

/// <summary>
/// Result of receiving a purchase order: the new PO identifier and where its inventory now sits.
/// </summary>
public class AddReceivedPoResult
{
    /// <summary>
    /// Identifier of the created purchase order.
    /// </summary>
    public int PoHeaderId { get; set; }

    /// <summary>
    /// Client PO number.
    /// </summary>
    public string PoNumber { get; set; } = string.Empty;

    /// <summary>
    /// Status of the purchase order after the receive/put-away.
    /// </summary>
    public PoHeaderStatus Status { get; set; }

    /// <summary>
    /// True when the received quantity was released to storage (destination was a location); false
    /// when it sits on a cart awaiting putaway.
    /// </summary>
    public bool ReceivedToStorage { get; set; }

    /// <summary>
    /// Per-line results.
    /// </summary>
    public List<AddReceivedPoResultLine> PoLines { get; set; } = [];
}
