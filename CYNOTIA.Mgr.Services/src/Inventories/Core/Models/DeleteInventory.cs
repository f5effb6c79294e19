namespace CYNOTIA.Mgr.Services.Inventories.Core.Models;

/// <summary>
/// Input for removing a quantity of one item at one location, optionally from one lot.
/// </summary>
public class DeleteInventory
{
    public int ItemId { get; set; }
    public int LocationId { get; set; }
    public int Quantity { get; set; }
    public string? LotNumber { get; set; }
    public int? UserId { get; set; }
}
