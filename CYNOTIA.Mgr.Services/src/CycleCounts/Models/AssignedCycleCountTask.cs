using CYNOTIA.Mgr.Services.Shared.Models;

namespace CYNOTIA.Mgr.Services.CycleCounts.Models;

/// <summary>
/// A cycle count task as a device shows it: the location, the item and what stands there now.
/// </summary>
public class AssignedCycleCountTask
{
    public int Id { get; set; }
    public int LocationId { get; set; }
    public string LocationName { get; set; } = string.Empty;
    public string LocationZone { get; set; } = string.Empty;
    public int LocationType { get; set; }
    public int PickSequence { get; set; }
    public int ItemCount { get; set; }
    public int TotalCount { get; set; }
    public int ItemId { get; set; }
    public string ItemNumber { get; set; } = string.Empty;
    public string ImageUrl { get; set; } = string.Empty;
    public string ItemDescription { get; set; } = string.Empty;
    public bool RequireLotNumber { get; set; }
    public int Priority { get; set; }
    public bool IsRecount { get; set; }
    public IEnumerable<FlatItemAlias> ItemAliases { get; set; } = [];
}
