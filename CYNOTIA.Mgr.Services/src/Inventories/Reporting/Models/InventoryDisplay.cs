namespace CYNOTIA.Mgr.Services.Inventories.Reporting.Models;

/// <summary>
/// One row of the inventory summary: an item, and its location and lot when the report is split
/// by them.
/// </summary>
public class InventoryDisplay
{
    public int ItemId { get; set; }
    public string Item { get; set; } = string.Empty;
    public string? ItemDescription { get; set; }
    public string? Category { get; set; }
    public int? LocationId { get; set; }
    public string? Location { get; set; }
    public string? Lot { get; set; }
    public DateTime? LotExpiration { get; set; }
    public int Quantity { get; set; }
    public decimal InventoryCost { get; set; }
}
