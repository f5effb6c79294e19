using CYNOTIA.Cmn.Dom.Entities.ValueObjects;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Services.AllocationProcesses.Models;

/// <summary>
/// Written for IAllocationProcessService (not shipped). Id is null on create. The scoring factors
/// apply to an InventoryAuto process only; the exclusions to the inventory processes only.
/// </summary>
public class AddOrUpdateAllocationProcess
{
    public Guid? Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public AllocationProcessType Type { get; set; }
    public InventoryLocationTypeExclusions? InventoryLocationTypeExclusions { get; set; }

    public ScoringFactor? OrderAge { get; set; }
    public ScoringFactor? OrderShipByDeadline { get; set; }
    public ScoringFactor? ItemValue { get; set; }
    public ScoringFactor? OrderCompletion { get; set; }
    public ScoringFactor? InventoryAge { get; set; }
    public ScoringFactor? LotExpiration { get; set; }
    public ScoringFactor? QuantityUsage { get; set; }
}
