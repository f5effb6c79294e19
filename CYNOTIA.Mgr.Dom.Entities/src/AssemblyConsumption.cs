/*
 * Records a quantity of one item master consumed for a production run line. It can optionally be
 * narrowed to a lot or serial and tied to a source location, LPN activity, user and assembly
 * consolidation line. Only ItemMasterId and ProductionRunLineId are non-nullable, and the run line
 * navigation starts null.
 */
using CYNOTIA.Cmn.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Entities;

public class AssemblyConsumption : UniqueKeyedBaseEntity
{
    public AssemblyConsumption() => ProductionRunLine = null;

    public int Quantity { get; set; }
    public int ItemMasterId { get; set; }
    public ItemMaster? ItemMaster { get; set; }
    public int? LotId { get; set; }
    public Lot? Lot { get; set; }
    public int? SerialId { get; set; }
    public Serial? Serial { get; set; }
    public Guid ProductionRunLineId { get; set; }
    public ProductionRunLine ProductionRunLine { get; set; }
    public Guid? AssemblyConsolidationLineId { get; set; }
    public AssemblyConsolidationLine? AssemblyConsolidationLine { get; set; }
    public int? SourceLocationId { get; set; }
    public Location? SourceLocation { get; set; }
    public Guid? LpnActivityId { get; set; }
    public LpnActivity? LpnActivity { get; set; }
    public int? UserId { get; set; }
    public User? User { get; set; }
}
