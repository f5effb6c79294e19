using CYNOTIA.Mgr.Services.Abst.SystemTriggers;

namespace CYNOTIA.Mgr.Services.PurchaseOrders.Receive.Models;

/// <summary>
/// Host triggers re-fired after a receive-a-purchase-order request commits, so the receipt, put-away
/// and completion reach the warehouse host with the client PO number. Wire these to the handlers that
/// are registered against <see cref="PurchaseOrderReceive"/>, <see cref="PurchaseOrderPutaway"/> and
/// <see cref="PurchaseOrderComplete"/>.
/// </summary>
public class PoReceiveHostTriggers
{
    /// <summary>
    /// Each trigger is optional; a null action means that event is not sent to the host.
    /// </summary>
    public Action<PurchaseOrderReceive>? Receive { get; init; }
    /// <summary>
    /// Fired for the putaway step of the receipt.
    /// </summary>
    public Action<PurchaseOrderPutaway>? Putaway { get; init; }
    /// <summary>
    /// Fired when the PO reaches completion.
    /// </summary>
    public Action<PurchaseOrderComplete>? Complete { get; init; }
}
