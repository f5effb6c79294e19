/*
 * Holds one price tier: a minimum quantity starting at 1, a unit price left null until set, and a
 * UTC effective window whose end may stay open.
 */
using CYNOTIA.Cmn.Dom.Entities;
using CYNOTIA.Cmn.Dom.Entities.ValueObjects;

namespace CYNOTIA.Mgr.Dom.Entities.Vendors;

/// <summary>
/// Price break for a <see cref="VendorItem"/> at a minimum quantity.
/// </summary>
public class VendorItemPriceTier : UniqueKeyedBaseEntity
{
    public VendorItemPriceTier()
    {
        this.VendorItem = null;
        this.UnitPrice = null;
        this.MinQty = 1;
    }

    public Guid VendorItemId { get; set; }
    public VendorItem VendorItem { get; set; }

    public int MinQty { get; set; }

    public Money UnitPrice { get; set; }

    public DateTime EffectiveFromUtc { get; set; }
    public DateTime? EffectiveThroughUtc { get; set; }
}
