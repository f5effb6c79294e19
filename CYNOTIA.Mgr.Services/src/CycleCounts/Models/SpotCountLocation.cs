namespace CYNOTIA.Mgr.Services.CycleCounts.Models;

/// <summary>
/// The location a spot count is taken at.
/// </summary>
public class SpotCountLocation
{
    public int LocationId { get; set; }
    public string LocationName { get; set; } = string.Empty;
    public int LocationType { get; set; }
    public string ZoneName { get; set; } = string.Empty;
}
