namespace CYNOTIA.Mgr.Services.Replenishment.Models;

/// <summary>
/// A scanned putaway location with the lots already stored there.
/// </summary>
public class ReplenPutawayLocation
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public bool HasQuantityNotTrackedByLot { get; set; }
    public IEnumerable<ReplenInventoryLot>? ExistingLots { get; set; }
}
