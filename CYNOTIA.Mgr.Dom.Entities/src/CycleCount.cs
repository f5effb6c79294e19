/*
 * Records one count of an item master at a location by a user. It holds the new Quantity and the
 * OldQuantity, a unit of measure, a ByItem flag, the count time and an optional lot. The
 * navigations start null, so the required Id properties carry the links.
 */
using CYNOTIA.Mgr.Dom.Entities.Abstract;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Entities;

[Obsolete("This is used for WMS Fusion only.")]
public class CycleCount : LegacyEntity
{
    public CycleCount()
    {
        ItemMaster = null;
        Location = null;
        User = null;
    }

    public int Quantity { get; set; }
    public int OldQuantity { get; set; }
    public bool ByItem { get; set; }
    public UOM UOM { get; set; }
    public DateTime CountedDateTime { get; set; }
    public int ItemMasterId { get; set; }
    public ItemMaster ItemMaster { get; set; }
    public int LocationId { get; set; }
    public Location Location { get; set; }
    public int? LotId { get; set; }
    public Lot? Lot { get; set; }
    public int UserId { get; set; }
    public User User { get; set; }
}
