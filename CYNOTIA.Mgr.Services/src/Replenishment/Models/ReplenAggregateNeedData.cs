namespace CYNOTIA.Mgr.Services.Replenishment.Models;

/// <summary>
/// Open order sums and stock sums per item id; a missing key means zero.
/// </summary>
public class ReplenAggregateNeedData
{
    public Dictionary<int, int> OpenOrderSums { get; set; } = [];
    public Dictionary<int, InventoryQuantity> AvailableInventorySums { get; set; } = [];
}

/// <summary>
/// Stock of one item: in pick locations (available) and in replenishment locations (buffered).
/// </summary>
public class InventoryQuantity
{
    public int AvailableQuantity { get; set; }
    public int BufferedQuantity { get; set; }
}
