namespace CYNOTIA.Mgr.Services.ProductionRuns.Core.Models;

/// <summary>
/// Kits built on a run line and put away into a location, given by id or by a scanned location
/// name.
/// </summary>
public class RecordProductionRequest
{
    public Guid ProductionRunLineId { get; set; }
    public int Quantity { get; set; }
    public int? DestinationLocationId { get; set; }
    public string? DestinationLocationScan { get; set; }
    public int? LotId { get; set; }
    public int? SerialId { get; set; }
    public int? UserId { get; set; }
    public Guid? LpnActivityId { get; set; }
    public string UpdatedBy { get; set; } = string.Empty;
}
