/*
 * Holds the inputs for moving a quantity of one item between two locations, with optional lot
 * details and history entries; the lot expiration is carried as text, and UpdatedBy starts empty.
 */
using CYNOTIA.Cmn.Converters;

namespace CYNOTIA.Mgr.Services.Inventories.Core.Models;

public class MoveInventory
{
    public MoveInventory()
    {
        UpdatedBy = string.Empty;
    }

    public int ItemId { get; set; }
    public int SrcLocId { get; set; }
    public int DstLocId { get; set; }
    public int Quantity { get; set; }
    public bool NewlyTrackedLot { get; set; }
    public string? LotNumber { get; set; }
    public string? LotExpirationDateTime { get; set; }
    public int? UserId { get; set; }
    public string UpdatedBy { get; set; }
    public IReadOnlyList<MoveHistoryEntry>? HistoryEntries { get; set; }
}
