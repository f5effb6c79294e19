/*
 * Holds the weighted scoring factors for automatic allocation in two groups: order-line factors
 * (age, ship-by deadline, item value, completion) and inventory factors (age, lot expiration,
 * quantity usage). Each sum method totals one group's weights.
 */
using CYNOTIA.Cmn.Dom.Entities.ValueObjects;
using CYNOTIA.Mgr.Dom.Entities.Abstract;

namespace CYNOTIA.Mgr.Dom.Entities;

public class AllocationInventoryAutoProcess : AllocationInventoryProcess
{
    public AllocationInventoryAutoProcess()
    {
        OrderAge = null;
        OrderShipByDeadline = null;
        ItemValue = null;
        OrderCompletion = null;
        InventoryAge = null;
        LotExpiration = null;
        QuantityUsage = null;
    }

    public ScoringFactor OrderAge { get; set; }
    public ScoringFactor OrderShipByDeadline { get; set; }
    public ScoringFactor ItemValue { get; set; }
    public ScoringFactor OrderCompletion { get; set; }
    public ScoringFactor InventoryAge { get; set; }
    public ScoringFactor LotExpiration { get; set; }
    public ScoringFactor QuantityUsage { get; set; }

    /// <summary>
    /// All four factors must be assigned first, because the constructor leaves them null. For
    /// example, weights 0.4, 0.3, 0.2 and 0.1 sum to 1.0.
    /// </summary>
    public double OrderLineWeightSum() =>
        OrderAge.Weight + OrderShipByDeadline.Weight + ItemValue.Weight + OrderCompletion.Weight;

    public double InventoryWeightSum() => InventoryAge.Weight + LotExpiration.Weight + QuantityUsage.Weight;
}
