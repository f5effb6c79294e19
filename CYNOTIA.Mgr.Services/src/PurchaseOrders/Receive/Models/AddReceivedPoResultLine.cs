namespace CYNOTIA.Mgr.Services.PurchaseOrders.Receive.Models;

/// <summary>
/// Result for a single received purchase order line.
/// </summary>
public class AddReceivedPoResultLine
{
    /// <summary>
    /// Client line number as supplied on the request.
    /// </summary>
    public int LineNumber { get; set; }

    /// <summary>
    /// Item number.
    /// </summary>
    public string ItemNumber { get; set; } = string.Empty;

    /// <summary>
    /// Identifier of the purchase order detail line.
    /// </summary>
    public int PoDetailId { get; set; }

    /// <summary>
    /// Identifier of the purchase order detail receipt row that was received.
    /// </summary>
    public int PoDetailReceiptId { get; set; }

    /// <summary>
    /// Quantity posted to inventory.
    /// </summary>
    public int ReceivedQuantity { get; set; }

    /// <summary>
    /// Identifier of the created putaway record. Null when the PO header was not left awaiting
    /// putaway at location level (items on a finished or completed receipt).
    /// </summary>
    public int? PutawayId { get; set; }
}
