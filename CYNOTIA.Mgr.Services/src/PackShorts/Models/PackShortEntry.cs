namespace CYNOTIA.Mgr.Services.PackShorts.Models;

/// <summary>
/// The quantity of one consolidation line that cannot be packed.
/// </summary>
public class PackShortEntry
{
    public Guid ConsolidationLineId { get; set; }
    public int ShortedQuantity { get; set; }
}
