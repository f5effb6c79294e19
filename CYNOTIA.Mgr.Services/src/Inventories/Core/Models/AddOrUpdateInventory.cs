namespace CYNOTIA.Mgr.Services.Inventories.Core.Models;

/// <summary>
/// Input for adding a quantity of one item at one location.
/// </summary>
public class AddOrUpdateInventory
{
    public int ItemId { get; set; }
    public int LocationId { get; set; }
    public int Quantity { get; set; }
    public string? LotNumber { get; set; }
    /// <summary>
    /// Kept as text; an empty string gives a new lot no expiration of its own.
    /// </summary>
    public string? LotExpirationDateTime { get; set; } = string.Empty;
    public int? UserId { get; set; }
    public string UpdatedBy { get; set; } = string.Empty;
}
