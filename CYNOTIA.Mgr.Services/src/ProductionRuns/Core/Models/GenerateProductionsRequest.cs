namespace CYNOTIA.Mgr.Services.ProductionRuns.Core.Models;

/// <summary>
/// Builds a number of kits on a run line in one go: the lot- or serial-tracked components are
/// named in ComponentConsumptions, the others are drawn from the station's stock; the kits go to
/// the kit destination.
/// </summary>
public class GenerateProductionsRequest
{
    public Guid ProductionRunLineId { get; set; }
    public int Quantity { get; set; }
    public IReadOnlyList<GenerateProductionsComponentConsumption> ComponentConsumptions { get; set; } = Array.Empty<GenerateProductionsComponentConsumption>();
    /// <summary>
    /// One serial per kit when the kit item requires serial numbers.
    /// </summary>
    public IReadOnlyList<int> KitSerialIds { get; set; } = Array.Empty<int>();
    public int? KitLotId { get; set; }
    public int? KitDestinationLocationId { get; set; }
    public string? KitDestinationLocationScan { get; set; }
    public int? UserId { get; set; }
    public string UpdatedBy { get; set; } = string.Empty;
}

/// <summary>
/// A tracked component supplied by the caller, from a cart supply line or from a location; a
/// serial-tracked component lists one serial per unit.
/// </summary>
public class GenerateProductionsComponentConsumption
{
    public int ComponentItemMasterId { get; set; }
    public int Quantity { get; set; }
    public Guid? AssemblyConsolidationLineId { get; set; }
    public int? SourceLocationId { get; set; }
    public int? LotId { get; set; }
    public IReadOnlyList<int> SerialIds { get; set; } = Array.Empty<int>();
}
