namespace CYNOTIA.Mgr.Services.CycleCounts.Models;

/// <summary>
/// A count not applied because stock moved after it was counted: what was on hand when counted,
/// what was counted, and what is on hand now.
/// </summary>
public class CycleCountConflict
{
    public int CycleCountId { get; set; }
    public int LocationId { get; set; }
    public string LocationName { get; set; } = string.Empty;
    public int ItemId { get; set; }
    public string ItemNumber { get; set; } = string.Empty;
    public int? LotId { get; set; }
    public int OriginalQuantity { get; set; }
    public int CountedQuantity { get; set; }
    public int CurrentQuantity { get; set; }
}
