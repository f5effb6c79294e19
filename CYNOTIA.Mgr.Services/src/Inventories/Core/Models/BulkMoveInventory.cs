namespace CYNOTIA.Mgr.Services.Inventories.Core.Models;

/// <summary>
/// Input for moving stock from several source locations to one destination.
/// </summary>
public class BulkMoveInventory
{
    public int DestLocId { get; set; }
    /// <summary>
    /// With a lot number, the moved stock is labelled with that lot at the destination.
    /// </summary>
    public bool NewlyTrackedLot { get; set; }
    public string? LotNumber { get; set; }
    public string? LotExpirationDateTime { get; set; }
    public int? UserId { get; set; }
    public string UpdatedBy { get; set; } = string.Empty;
    public IReadOnlyList<BulkMoveInventoryItem> Items { get; set; } = [];
}

/// <summary>
/// One source of a bulk move; a quantity of zero takes every row at the source.
/// </summary>
public class BulkMoveInventoryItem
{
    public int SrcLocId { get; set; }
    public int Quantity { get; set; }
}
