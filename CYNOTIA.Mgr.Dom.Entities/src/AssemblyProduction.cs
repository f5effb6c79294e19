/*
 * Records a quantity of one item master produced for a production run line. It can optionally be
 * narrowed to a lot or serial and tied to a destination location, LPN activity and user. Only
 * ItemMasterId and ProductionRunLineId are non-nullable.
 */
using CYNOTIA.Cmn.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Entities;

public class AssemblyProduction : UniqueKeyedBaseEntity
{
    public AssemblyProduction() => ProductionRunLine = null;

    public int Quantity { get; set; }
    public int ItemMasterId { get; set; }
    public ItemMaster? ItemMaster { get; set; }
    public int? LotId { get; set; }
    public Lot? Lot { get; set; }
    public int? SerialId { get; set; }
    public Serial? Serial { get; set; }
    public Guid ProductionRunLineId { get; set; }
    public ProductionRunLine ProductionRunLine { get; set; }
    public int? DestinationLocationId { get; set; }
    public Location? DestinationLocation { get; set; }
    public Guid? LpnActivityId { get; set; }
    public LpnActivity? LpnActivity { get; set; }
    public int? UserId { get; set; }
    public User? User { get; set; }
}
