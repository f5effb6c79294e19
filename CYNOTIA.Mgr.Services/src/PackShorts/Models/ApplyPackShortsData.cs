namespace CYNOTIA.Mgr.Services.PackShorts.Models;

/// <summary>
/// Pack shorts found while packing one consolidation. One reason code, user and updatedBy cover
/// every entry.
/// </summary>
public class ApplyPackShortsData
{
    public ApplyPackShortsData()
    {
        UpdatedBy = string.Empty;
        Shorts = [];
    }

    public Guid ConsolidationId { get; set; }
    public int? ReasonCodeId { get; set; }
    public int? UserId { get; set; }
    public string UpdatedBy { get; set; }
    public List<PackShortEntry> Shorts { get; set; }
}
