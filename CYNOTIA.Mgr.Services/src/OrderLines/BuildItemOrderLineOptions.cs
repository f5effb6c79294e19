namespace CYNOTIA.Mgr.Services.OrderLines;

/// <summary>
/// Options for IItemOrderLineFactory.BuildAsync. SourceItemBomVersionId pins a BOM version for
/// bundle and kit items; when null the item's active version is used (a version local to FacilityId
/// wins over a tenant-wide one).
/// </summary>
public class BuildItemOrderLineOptions
{
    public string? Notes { get; set; }
    public string? ExternalId { get; set; }
    public string? BgColor { get; set; }
    public string? FgColor { get; set; }
    public int? LotId { get; set; }
    public Guid? KitConfigurationId { get; set; }
    public Guid? SourceItemBomVersionId { get; set; }
    public Guid? FacilityId { get; set; }
    public string? CreatedBy { get; set; }
}
