namespace CYNOTIA.Mgr.Services.PurchaseOrders.Receive.Models;

/// <summary>
/// Item details used when resolving purchase order lines for the receive-a-purchase-order use case.
/// </summary>
public class ReceiveItemInfo
{
    /// <summary>
    /// Item number.
    /// </summary>
    public string ItemNumber { get; set; } = string.Empty;

    /// <summary>
    /// Identifier of the item.
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    /// Unique identifier of the item.
    /// </summary>
    public Guid Uid { get; set; }

    /// <summary>
    /// Item description.
    /// </summary>
    public string? ItemDescription { get; set; }

    /// <summary>
    /// True when the item requires a lot number.
    /// </summary>
    public bool RequireLotNumber { get; set; }

    /// <summary>
    /// True when the item requires a production date.
    /// </summary>
    public bool RequireProductionDate { get; set; }

    /// <summary>
    /// True when the item is active.
    /// </summary>
    public bool IsActive { get; set; }

    /// <summary>
    /// True when the item is tracked as a non-inventory item.
    /// </summary>
    public bool NonInventoryItem { get; set; }
}
