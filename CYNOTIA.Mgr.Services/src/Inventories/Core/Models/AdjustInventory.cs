/*
 * Holds the inputs for adjusting one item's quantity at one location, with an optional lot id and
 * lot number; LotMatchById starts false and UpdatedBy starts empty rather than null.
 */
using CYNOTIA.Cmn.Converters;

namespace CYNOTIA.Mgr.Services.Inventories.Core.Models;

public class AdjustInventory
{
    public AdjustInventory()
    {
        LotMatchById = false;
        UpdatedBy = string.Empty;
    }

    public int ItemId { get; set; }
    public int LocationId { get; set; }
    public int Quantity { get; set; }
    public bool LotMatchById { get; set; }
    public int? LotId { get; set; }
    public string? LotNumber { get; set; }
    public int? UserId { get; set; }
    public string UpdatedBy { get; set; }
    public DateTime? LastCycleCountDateTime { get; set; }
}
