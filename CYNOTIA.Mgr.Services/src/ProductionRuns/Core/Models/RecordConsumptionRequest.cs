namespace CYNOTIA.Mgr.Services.ProductionRuns.Core.Models;

/// <summary>
/// Component stock used on a run line, taken either from a cart supply line
/// (AssemblyConsolidationLineId) or from a location (SourceLocationId with ComponentItemMasterId),
/// never both.
/// </summary>
public class RecordConsumptionRequest
{
    public Guid ProductionRunLineId { get; set; }
    public int Quantity { get; set; }
    public Guid? AssemblyConsolidationLineId { get; set; }
    public int? SourceLocationId { get; set; }
    public int? ComponentItemMasterId { get; set; }
    public int? LotId { get; set; }
    public int? SerialId { get; set; }
    public int? UserId { get; set; }
    public Guid? LpnActivityId { get; set; }
    public string UpdatedBy { get; set; } = string.Empty;
}
